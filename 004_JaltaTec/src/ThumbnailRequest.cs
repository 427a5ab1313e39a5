/*
 * Holds the inputs for one thumbnail job plus the callback that receives its result. Setters are
 * protected, so outside a subclass the values are fixed at construction.
 */
using System;

public class ThumbnailRequest
{
    public string InputImagePath { get; protected set; }

    public string OutputThumbnailPath { get; protected set; }

    public int ThumbnailWidth { get; protected set; }

    public int ThumbnailHeight { get; protected set; }

    public bool UseFilter { get; protected set; }

    /// <summary>
    /// ThumbnailPlugin invokes this only when an async job finishes; the blocking path returns its
    /// response directly instead.
    /// </summary>
    public Action<ThumbnailResponse> E_OnOperationFinished;

    /// <summary>
    /// With only paths and a callback, the defaults give a 256 by 128 thumbnail with filtering on.
    /// </summary>
    public ThumbnailRequest(string inputPath, string outputPath, Action<ThumbnailResponse> e_onOperationFinished, int thumbnailWidth = 256, int thumbnailHeight = 128, bool useFilter = true)
    {
        this.InputImagePath = inputPath;
        this.OutputThumbnailPath = outputPath;
        this.ThumbnailWidth = thumbnailWidth;
        this.ThumbnailHeight = thumbnailHeight;
        this.UseFilter = useFilter;
        this.E_OnOperationFinished = e_onOperationFinished;
    }
}

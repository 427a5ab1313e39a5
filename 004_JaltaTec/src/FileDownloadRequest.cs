/*
 * Describes one file to download: source URL, destination path, media kind, and optional texture
 * scaling data. The three constructors chain, so each one adds fields on top of the shorter one.
 */
using JaltaTec.Pano;
using UnityEngine.Networking;

public class FileDownloadRequest
{
    public enum FileTypes
    {
        Unknown,
        Image,
        Audio,
        Video
    }

    public FileDownloadRequest(string url, string outputPath)
    {
        Url = url;
        OutputPath = outputPath;
    }

    /// <summary>
    /// Without this overload, FileType stays at its default, Unknown, the first enum member.
    /// </summary>
    public FileDownloadRequest(string url, string outputPath, FileTypes fileType) : this(url, outputPath)
    {
        FileType = fileType;
    }

    public FileDownloadRequest(string url, string outputPath, FileTypes fileType, string scaleParentId,
        int maxTextureSize) : this(url, outputPath, fileType)
    {
        ScaleParentId = scaleParentId;
        MaxTextureSize = maxTextureSize;
    }

    public string Url { get; }

    public string OutputPath { get; }

    public FileTypes FileType { get; }

    public string ScaleParentId { get; }

    /// <summary>
    /// Stays 4096 unless the five-argument constructor supplies another value; ScaleParentId is
    /// null in that case.
    /// </summary>
    public int MaxTextureSize { get; } = 4096;
}

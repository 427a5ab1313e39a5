/*
 * Forwards thumbnail requests to the viewer plugin's creator, passing only the two paths, and
 * relays async completion strings from that creator's event back to ThumbnailPlugin.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

public class WindowsThumbnailPlugin : IThumbnailPlugin
{
    public WindowsThumbnailPlugin()
    {
        theViewerPlugin.ThumbnailCreator.E_OnThumbnailCreatedAsync += OnThumbnailCreatedAsync;
    }

    public string CreateThumbnail(ThumbnailRequest request)
    {
        return theViewerPlugin.ThumbnailCreator.CreateThumbnail(request.InputImagePath, request.OutputThumbnailPath);
    }

    public void CreateThumbnailAsync(ThumbnailRequest request)
    {
        theViewerPlugin.ThumbnailCreator.CreateThumbnailAsync(request.InputImagePath, request.OutputThumbnailPath);
    }

    private void OnThumbnailCreatedAsync(string parameters)
    {
        // The result is handled in a thread-pool task so the frame wait can elapse before the
        // singleton is called.
        Task.Run(async () =>
        {
            //wait one frame for main thread callback
            await Awaiters.NextFrame;
            // The string must follow the success|input path|ratio-or-message layout that
            // OutputParams splits on '|'.
            ThumbnailPlugin.Instance.OnAsyncThumbnailOperationFinished(parameters);
        });
    }

    public void Dispose()
    {

    }
}

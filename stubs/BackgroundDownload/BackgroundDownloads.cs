// Stand-in for the BackgroundDownload plug-in's entry points (BackgroundDownloads, BackgroundDownloadOptions,
// IBackgroundDownloader); the plug-in's operation, status and editor downloader came with the program's files and
// sit beside this one. Like the platform's download service, a download goes on by itself: the editor downloader's
// operation (which fetches through WWW, so through the host map) is polled every frame until it is done.
using UnityEngine;

public class BackgroundDownloadOptions
{
    public string URL { get; }
    public string DestinationPath { get; private set; }

    public BackgroundDownloadOptions(string url)
    {
        URL = url;
    }

    public void SetDestinationPath(string path)
    {
        DestinationPath = path;
    }
}

public interface IBackgroundDownloader
{
    DownloadOperation StartDownload(BackgroundDownloadOptions options);
}

public static class BackgroundDownloads
{
    private static readonly IBackgroundDownloader Downloader = new EditorDownloader();

    public static DownloadOperation StartDownload(BackgroundDownloadOptions options)
    {
        var operation = Downloader.StartDownload(options);
        Poll(operation);
        return operation;
    }

    private static async void Poll(CustomYieldInstruction operation)
    {
        await operation;
    }
}

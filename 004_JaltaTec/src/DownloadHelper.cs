/*
 * Runs downloads through BackgroundDownloads. StartDownload launches one tracked download at a
 * time and returns at once. WaitForDownloaded first asks for the file's Content-Length with a HEAD
 * request. It then downloads into a tmpdw_ file beside the destination, polls that file's size
 * each frame until it reaches the length, and moves it into place. It returns quietly with no
 * finished file when the HEAD request fails, the start gives a negative ID, or a check every 10
 * seconds finds the download no longer Running; cancellation throws.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.Networking;

public class DownloadHelper
{
    public static DownloadOperation DownloadOperation;

    public static void StartDownload(string url, string destination)
    {
        // Only the latest operation is kept in the static field, and a new call is dropped while
        // that operation is unfinished.
        if (DownloadOperation != null) 
        {
            if (!DownloadOperation.IsDone) 
            {
                return;
            }
        }
        var options = new BackgroundDownloadOptions( url );
        // The destination's folder is created first so the downloader can write there.
        string path = Path.GetDirectoryName(destination);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        options.SetDestinationPath(destination);
        DownloadOperation = BackgroundDownloads.StartDownload(options);
    }

    #region Async版本

    private static async Task RequestFileSize(string url, Action<long> resut)
    {
        UnityWebRequest webRequest = UnityWebRequest.Head(url);

        webRequest.SendWebRequest();
        while (!webRequest.isDone)
            await webRequest.WaitForHeaders(1f);

        // Errors give -1; a missing Content-Length header gives null, which Convert.ToInt64 turns
        // into 0.
        if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
        {
            resut?.Invoke(-1);
        }
        else
        {
            string returnedString = webRequest.GetResponseHeader("Content-Length");
            resut?.Invoke(Convert.ToInt64(returnedString));
        }
    }

    private static int GetFileSize(UnityWebRequest request)
    {
        var headers = request.GetResponseHeaders();
        string lenth;
        if (!headers.TryGetValue("Content-Length", out lenth))
        {
            return 0;
        }
        return Convert.ToInt32(lenth);
    }

    public static async Task WaitForPausedDownload()
    {
        // Polls the static operation once a second until it is done.
        while (DownloadOperation.IsDone == false)
            await new WaitForSeconds(1);
    }

    public static async Task WaitForDownloaded( string url, string destination, string title, System.Threading.CancellationToken cancelToken )
    {
        cancelToken.ThrowIfCancellationRequested();

        var expectedFileSize = -1L;
        await RequestFileSize(url, size => expectedFileSize = size);
        if (expectedFileSize < 0) 
        {
            return;
        }

        cancelToken.ThrowIfCancellationRequested();

        string path = Path.GetDirectoryName(destination);
        if (!Directory.Exists(path)) 
        {
            Directory.CreateDirectory(path);
        }

        string psName = Path.GetFileName(destination);
        // For example, a destination of data/map.bin downloads first to data/tmpdw_map.bin.
        var tempPath = Path.Combine(path, ("tmpdw_" + psName));

        var options = new BackgroundDownloadOptions(url);
        options.SetDestinationPath(tempPath);
        var operation = BackgroundDownloads.StartDownload(options);
        if (operation.ID < 0)
        {
            return;
        }

        var startTime = Time.time;
        // Time.time is scaled game time, so the 10-second status checks slow down or stop when the
        // time scale does.
        while (!File.Exists(tempPath))
        {
            cancelToken.ThrowIfCancellationRequested();
            if (Time.time - startTime > 10)
            {
                startTime = Time.time;
                if (operation.Status != BackgroundDownload.Utils.DownloadStatus.Running)
                {
                    return;
                }
            }
            await Task.Yield();
        }

        var currentLength = new FileInfo(tempPath).Length;

        startTime = Time.time;
        // If the expected size was 0 (no length header), this loop waits for the download to end.
        while (expectedFileSize > 0 ? currentLength < expectedFileSize : !operation.IsDone)
        {
            if (Time.time - startTime > 10) 
            {
                startTime = Time.time;
                if (operation.Status != BackgroundDownload.Utils.DownloadStatus.Running) 
                {
                    return;
                }
            }
            cancelToken.ThrowIfCancellationRequested();
            await Task.Yield();
            currentLength = new FileInfo(tempPath).Length;
        }

        // File.Move throws if a file already exists at the destination.
        File.Move(tempPath, destination);
    }
    #endregion
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

using JaltaTec;
using JaltaTec.Utilities;
using System.Text;

/// <summary>
/// Downloads to a temp file, then moves it into place, so a finished OutputPath is never partially
/// written.
/// </summary>
public static class AWSDownloader
{
    private static readonly Dictionary<string, string> _awsHeaders = new Dictionary<string, string>();

    static AWSDownloader()
    {
    }

    public static async Task DownloadFile(FileDownloadRequest request, CancellationToken cancellationToken, Action<FileDownloadProgress> progressCallback = null, bool retryOnNetworkError = false)
    {
        await DownloadFile(request, null, cancellationToken, progressCallback, retryOnNetworkError);
    }

    private static int GetFileSize(UnityWebRequest request)
    {
        string contentLength;
        // A missing Content-Length yields 0, which disables progress tracking. A value above
        // int.MaxValue makes Convert.ToInt32 throw.
        if (!request.GetResponseHeaders().TryGetValue("Content-Length", out contentLength))
            return 0;
        return Convert.ToInt32(contentLength);
    }

    /// <summary>
    /// Performs a GET request on the download url and saved it to a file
    /// </summary>
    /// <param name="request">Information of the files to download and</param>
    /// <param name="extraHeaders">Optional additional headers</param>
    /// <param name="cancellationToken">Cancels the download if set</param>
    /// <param name="progressCallback">If set will track the download progress</param>
    /// <param name="retryOnNetworkError">If set when a network error(eg. timeout) occurs, it will retry the request. This is used to cater to situations such as when
    /// changing wifi connections</param>
    /// <returns></returns>
    /// <exception cref="HttpResponseException">If any http response is not 200</exception>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="UriFormatException"></exception>
    /// <exception cref="OperationCanceledException"></exception>
    /// <exception cref="HttpResponseException"></exception>
    /// <exception cref="ArgumentException"></exception>
    public static async Task DownloadFile(FileDownloadRequest request,  Dictionary<string, string> extraHeaders, CancellationToken cancellationToken, Action<FileDownloadProgress> progressCallback = null, bool retryOnNetworkError = false)
    {
        bool shouldRetry;
        do
        {
            try
            {
                await DownloadFile_Internal(request, extraHeaders, cancellationToken, progressCallback);
                shouldRetry = false;
            }
            catch (HttpResponseException httpEx)
            {
                // Status -1 marks a connection error. Those errors alone are retried, once per
                // second with no limit, until the download succeeds or the token cancels the
                // delay.
                if (httpEx.StatusCode == -1 && retryOnNetworkError)
                {
                    shouldRetry = true;
                    await Task.Delay(1000, cancellationToken);
                }
                else
                {
                    throw;
                }
            }
        } while (shouldRetry);
    }

    private static async Task DownloadFile_Internal(FileDownloadRequest request,  Dictionary<string, string> extraHeaders, CancellationToken cancellationToken, Action<FileDownloadProgress> progressCallback = null)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // When both header sets contain the same key, ToDictionary throws ArgumentException.
        Dictionary<string, string> headers = (extraHeaders == null || extraHeaders.Count == 0)
            ? _awsHeaders
            : _awsHeaders.Union(extraHeaders).ToDictionary(s => s.Key, s => s.Value);
    

        DirectoryUtils.EnsureDirectoryExistance(Path.GetDirectoryName(request.OutputPath));
        cancellationToken.ThrowIfCancellationRequested();

        UnityWebRequest webRequest = UnityWebRequest.Get(request.Url);
        foreach (var header in headers)
        {
            webRequest.SetRequestHeader(header.Key, header.Value);
        }

        //Download to a temporary location to handle a device suddenly shutting off. Otherwise it could result in corrupted files we don't know if they are corrupted or not.
        string tmpFilename = request.OutputPath + "_tmp";
        webRequest.downloadHandler = new DownloadHandlerFile(tmpFilename);
        webRequest.SendWebRequest();
        // Headers are awaited first so the file size is known before choosing progress polling or
        // a plain wait.
        await webRequest.WaitForHeaders();

        int fileSize = GetFileSize(webRequest);

        //Start tracking progress if we have a fileSize and a progressCallback
        if (progressCallback != null && fileSize > 0)
        {
            IProgress<FileDownloadProgress> progressTracker = new Progress<FileDownloadProgress>(progressCallback);
            FileDownloadProgress progressInfo = new FileDownloadProgress(fileSize, Path.GetFileName(request.OutputPath));
            // Progress is polled once per frame. The downloaded byte count is cast to int, so
            // files over 2 GB would report wrong values.
            while (!webRequest.isDone)
            {
                cancellationToken.ThrowIfCancellationRequested();
                progressInfo.UpdateBytesDownloaded((int)webRequest.downloadedBytes);
                progressTracker.Report(progressInfo);
                await Task.Yield();
            }
            // A final report at 100% is sent even when the loop ended on an error result.
            progressInfo.UpdateBytesDownloaded(fileSize);
            progressTracker.Report(progressInfo);
        }
        else //Otherwise just wait until it's done
        {
            await webRequest.WaitForFinish(cancellationToken);
        }

        if (webRequest.result == UnityWebRequest.Result.ConnectionError) //Network issues(eg. we are not connected), as opposed to a protocolError(4**)
            throw new HttpResponseException(-1, "Network error");
        if (webRequest.result == UnityWebRequest.Result.ProtocolError)
        {
            string resquestHeaders = headers.Aggregate(new StringBuilder(),
                (sb, kvp) => sb.Append(kvp.Key + ":" + kvp.Value + "\n"),
                (sb) => sb.ToString());
            throw new HttpResponseException(webRequest.responseCode, webRequest.error);
        }

        if (!webRequest.error.IsNullOrEmpty())
        {
            throw new ArgumentException(webRequest.error);
        }

        //Move the tmp download file to it's actual location
        File.Delete(request.OutputPath);
        File.Move(tmpFilename, request.OutputPath);
    }

}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public static class AudioDownloader
{
    /// <summary>
    /// True from the moment a coroutine starts until its queue is empty; while it is true, new
    /// requests are only enqueued, and the running loop picks them up.
    /// </summary>
    private static bool m_isDownloading;

    /// <summary>
    /// Cached yield instructions reused on every poll: the clip's load state is checked once per
    /// second, and the web request every half second.
    /// </summary>
    private static YieldInstruction m_audioReadyCheckInterval = new WaitForSeconds(1f);
    private static YieldInstruction m_audioDownloadCheckInterval = new WaitForSeconds(.5f);

    private static Queue<AudioRequest> m_requestQueue = new Queue<AudioRequest>(4);

    public static void DownloadAudio(AudioRequest request)
    {
        m_requestQueue.Enqueue(request);

        // Only a request that reaches an idle downloader starts the coroutine; later ones join the
        // queue it is already draining.
        if (!m_isDownloading)
        {
            m_isDownloading = true;
            Coroutiner.RunCoroutine(Download_Coroutine());
        }
    }

    private static IEnumerator Download_Coroutine()
    {
        // Keep trying to download the audio as long as the queue isn't empty and there are still requests to be handled
        while (m_requestQueue.Count > 0)
        {
            var request = m_requestQueue.Dequeue();

            AudioClip audioClip = null;
            bool successfullyLoadedClip = false;

            using (UnityWebRequest req = UnityWebRequest.Get(request.AudioUrl))
            {
                // Timeout is measured in scaled game time. With a 10 s timeout sent at Time.time
                // 3, the loop gives up at the first half-second poll after 13, so a timeout can
                // fire up to about 0.5 s late.
                var timeoutTime = Time.time + request.Timeout;

                var timedOut = false;
                req.SendWebRequest();
                while (!req.isDone)
                {
                    if (Time.time > timeoutTime)
                    {
                        timedOut = true;
                        break;
                    }

                    yield return m_audioDownloadCheckInterval;
                }

                // A timeout and a non-empty error string both lead to the failure callback below.
                if (timedOut || !string.IsNullOrEmpty(req.error))
                {
                    Debug.LogErrorFormat("Failed to download {0} due to an error: \n{1}",
                        request.AudioUrl, timedOut ? "timed out" : req.error);
                }
                else
                {
                    // The base name of a fresh Path.GetTempFileName result serves as a unique
                    // name, placed in Application.temporaryCachePath with an .mp3 extension.
                    var tempMp3FilePath = Path.Combine(Application.temporaryCachePath, $@"{Path.GetFileNameWithoutExtension(Path.GetTempFileName())}.mp3");
                    string wavFilePath = null;

                    // Short-circuit order matters: conversion runs only if the bytes were saved,
                    // and wavFilePath is only assigned when the save succeeded.
                    if (TrySaveTutorialAudio(req, tempMp3FilePath) && TryConvertTutorialAudio(req, tempMp3FilePath, out wavFilePath))
                    {
                        using (WWW fileWww = new WWW($@"file:///{wavFilePath}"))
                        {
                            while (!fileWww.isDone)
                                yield return null;

                            if (!string.IsNullOrEmpty(fileWww.error))
                                Debug.LogErrorFormat("Failed to load converted tutorial wav from {0} due to: {1}", fileWww.url, fileWww.error);
                            else
                                audioClip = fileWww.GetAudioClip();
                        }

                        if (audioClip != null)
                        {
                            // The clip may still be loading its data, so it is polled once per
                            // second until it leaves Loading; a Failed clip is destroyed and the
                            // request counts as failed.
                            while (audioClip.loadState == AudioDataLoadState.Loading)
                                yield return m_audioReadyCheckInterval;

                            if (audioClip.loadState == AudioDataLoadState.Failed)
                                UnityEngine.Object.Destroy(audioClip);
                            else
                                successfullyLoadedClip = true;
                        }
                    }
                }

            } // dispose of the request

            // The callbacks run after the using block, so the web request is already disposed when
            // user code sees the result.
            if (successfullyLoadedClip)
                request.RaiseDownloadSucceeded(audioClip);
            else
                request.RaiseDownloadFailed();

            audioClip = null;

        } // Check if there are more audio to download from the queue

        // This is cleared only once the queue is empty, so the next DownloadAudio call starts a
        // new coroutine.
        m_isDownloading = false;
    }

    /// <summary>
    /// The .wav path is the mp3 path with its extension changed, and the mp3 is deleted after a
    /// successful conversion. Any exception is logged and reported as false, with wavFilePath still
    /// set.
    /// </summary>
    private static bool TryConvertTutorialAudio(UnityWebRequest www, string mp3FilePath, out string wavFilePath)
    {
        // Convert MP3 to WAV
        wavFilePath = Path.ChangeExtension(mp3FilePath, "wav");
        try
        {
            BgmLoader.Mp3ToWav(mp3FilePath, wavFilePath);
            File.Delete(mp3FilePath);
        }
        catch (Exception ex)
        {
            Debug.LogErrorFormat("Failed to convert {0} from mp3 to wav due to an error: {1}", mp3FilePath, ex);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes the whole downloaded body in one call; any exception from the write is logged and
    /// turned into false.
    /// </summary>
    private static bool TrySaveTutorialAudio(UnityWebRequest www, string mp3FilePath)
    {
        // Save the downloaded tutorial audio
        try
        {
            File.WriteAllBytes(mp3FilePath, www.downloadHandler.data);
        }
        catch (Exception ex)
        {
            Debug.LogErrorFormat(
                "Failed to save tutorial audio to {0} due to an error: {1}", mp3FilePath, ex);

            return false;
        }

        return true;
    }

    public class AudioRequest
    {
        public readonly string AudioUrl;
        public readonly float Timeout;

        private readonly Action<AudioClip> e_downloadSucceeded;
        private readonly Action e_downloadFailed;

        /// <summary>
        /// The default int.MaxValue timeout converts to about 2.1e9 seconds, so in practice the
        /// download waits until the request finishes.
        /// </summary>
        public AudioRequest(string audioUrl, Action<AudioClip> downloadSucceededCallback,
            Action downloadFailedCallback, float timeout = int.MaxValue)
        {
            AudioUrl = audioUrl;
            Timeout = timeout;

            e_downloadSucceeded = downloadSucceededCallback;
            e_downloadFailed = downloadFailedCallback;
        }

        /// <summary>
        /// Either callback may be null; both are raised through InvokeIfNotNull.
        /// </summary>
        public void RaiseDownloadSucceeded(AudioClip clip)
        {
            e_downloadSucceeded.InvokeIfNotNull(clip);
        }

        public void RaiseDownloadFailed()
        {
            e_downloadFailed.InvokeIfNotNull();
        }
    }
}

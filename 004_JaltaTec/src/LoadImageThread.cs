/*
 * Reads a JPEG from filePath and decodes it with TurboJPEG into an RGB24 Texture2D. ReadImageAsync
 * does the work on a pool thread and builds the texture back on the main thread; ReadImage does
 * all of it synchronously. Results come back through fields: loadedTex holds the texture, done
 * turns true on success and ThreadInProgress is true while work runs. Both read paths take
 * filePath from the static Instance, which is the most recently awakened component.
 */
using System.IO;
using System.Threading;
using TurboJpegWrapper;
using UnityEngine;
using System.Runtime.CompilerServices;

public class LoadImageThread : UnityThread
{
    public bool done;
    public Texture2D loadedTex;
    public bool ThreadInProgress;
    public static LoadImageThread Instance;

    public string filePath;

    private void Awake() {
        Instance = this;
        // Sets up the main-thread dispatcher that executeInUpdate relies on later.
        initUnityThread();
    }

    public void ReadImageAsync() {
        ThreadPool.QueueUserWorkItem(delegate (object o) {
            // Set on the pool thread, so it can still read false for a short time after
            // ReadImageAsync returns.
            ThreadInProgress = true;
            try {
            var isFileLoaded = false;
            byte[] jpegImage;
            using (var sourceStream = new FileStream(
                       path: Instance.filePath,
                       mode: FileMode.Open,
                       access: FileAccess.Read,
                       share: FileShare.Read,
                       bufferSize: 4096,
                       useAsync: true)) {
                var length = (int)sourceStream.Length; // get file length
                jpegImage = new byte[length];          // create buffer
                int count;                                // actual number of bytes read
                var sum = 0;                              // total number of bytes read

                // Read may return fewer bytes than requested, so the loop continues until the
                // buffer is full (length - sum reaches 0) or the stream ends.
                while ((count = sourceStream.Read(jpegImage, sum, length - sum)) > 0) {
                    sum += count; // sum is a buffer offset for next reading
                }

                isFileLoaded = true;
            }

            var decompressor = new TJDecompressor();
            // BottomUp stores rows bottom-first, which matches the row order Texture2D expects for
            // raw data.
            DecompressedImage decompressedImage = decompressor.Decompress(jpegImage, TJPixelFormat.RGB, TJFlags.BottomUp);

            if (isFileLoaded)
                UnityThread.executeInUpdate(() => {
                    var tex = new Texture2D(decompressedImage.Width, decompressedImage.Height, TextureFormat.RGB24, false);
                    tex.LoadRawTextureData(decompressedImage.Data);
                    tex.Apply();
                    loadedTex = tex;
                    Instance.done = true;
                    ThreadInProgress = false;
                });
            else {
                ThreadInProgress = false;
            }
            } catch (System.Exception e) {
                // Clearing ThreadInProgress here means callers that poll it are never left
                // waiting; done stays false.
                Debug.LogException(e);
                ThreadInProgress = false;
            }
        });
    }
    
    #region Png updated
    public void ReadPngImageAsync() {
    }
    
    public void ReadPngImageSync() {
    }
    #endregion


    /// <summary>
    /// Does the same load as ReadImageAsync but blocks the caller and creates the texture directly,
    /// so it must be called from the main thread.
    /// </summary>
    public void ReadImage() {
        ThreadInProgress = true;
        var isFileLoaded = false;
        byte[] jpegImage;
        using (var sourceStream = new FileStream(
                   path: Instance.filePath,
                   mode: FileMode.Open,
                   access: FileAccess.Read,
                   share: FileShare.Read,
                   bufferSize: 4096,
                   useAsync: true)) {
            var length = (int)sourceStream.Length; // get file length
            jpegImage = new byte[length];          // create buffer
            int count;                                // actual number of bytes read
            var sum = 0;                              // total number of bytes read

            while ((count = sourceStream.Read(jpegImage, sum, length - sum)) > 0) {
                sum += count; // sum is a buffer offset for next reading
            }

            isFileLoaded = true;
        }
        var startProcessing = Time.realtimeSinceStartup;
        var decompressor = new TJDecompressor();
        DecompressedImage decompressedImage = decompressor.Decompress(jpegImage, TJPixelFormat.RGB, TJFlags.BottomUp);
        var endProcessing = Time.realtimeSinceStartup;
        if (isFileLoaded) {
            var tex = new Texture2D(decompressedImage.Width, decompressedImage.Height, TextureFormat.RGB24, false);
            tex.LoadRawTextureData(decompressedImage.Data);
            tex.Apply();
            loadedTex = tex;
            Instance.done = true;
        }
        ThreadInProgress = false;
    }
}

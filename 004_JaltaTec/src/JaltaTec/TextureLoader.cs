/*
 * Loads textures for pictures from disk or from Resources by several routes. LoadPicture fills a
 * PictureData in one of three ways. Asynchronous local loads go through TexturePluginsController
 * as tiles. Synchronous local loads decode the file directly, and GIFs yield only their first
 * frame. Resources loads put the same asset in every texture slot. Synchronous paths run their
 * coroutines to the end with RunCoroutineSynchronously, so the callback fires before the call
 * returns. The LoadTexture overloads offer the same sources for a single texture, either through a
 * callback or as a return value. Remote sources raise an exception.
 */
using System;
using System.Collections;
using System.IO;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace JaltaTec
{
    /// <summary>
    /// Loads either local or resources textures from given path.
    /// </summary>
    public class TextureLoader : MonoSingleton<TextureLoader>
    {
        private static readonly string FILE_PROTOCOL_PREFIX = "file:///";

        /// <summary>
        /// Callback form; the mime type is passed on only for local files. An enum value outside
        /// the three cases does nothing and never calls back.
        /// </summary>
        public void LoadTexture(PictureData textureData, bool async, bool useMipmaps, bool cleanupMemoryAfter, FilterMode filterMode, int anisoLevel, Action<Texture2D> e_onTextureLoaded)
        {
            switch (textureData.FileSource)
            {
                case FileSource.Local:
                    LoadTextureFromFile(textureData.FilePath, async, useMipmaps, cleanupMemoryAfter, filterMode, anisoLevel, e_onTextureLoaded, textureData.Mime);
                    break;

                case FileSource.Resources:
                    LoadTextureFromResources(textureData.FilePath, e_onTextureLoaded, async);
                    break;

                case FileSource.Remote:
                    throw new Exception("Trying to load texture with invalid FileSource in TextureData");
            }
        }

        /// <summary>
        /// Dispatches on the picture's source; each source-specific loader sets LoadState before
        /// invoking onPictureLoaded.
        /// </summary>
        public void LoadPicture(LoadPictureDataRequest request, Action onPictureLoaded)
        {
            switch(request.PictureData.FileSource)
            {
                case FileSource.Local:
                    LoadPictureFromFile(request, onPictureLoaded);
                    break;

                case FileSource.Resources:
                    LoadPictureFromResources(request, onPictureLoaded);
                    break;

                case FileSource.Remote:
                    throw new Exception("Trying to load PictureData with invalid FileSource");

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void LoadPictureFromFile(LoadPictureDataRequest request, Action onPictureLoaded)
        {
            // Async path: the tile counts from PictureData go to the plugin, which returns an
            // array of textures; a null array marks the picture as Error.
            if (request.IsOperationAsync)
            {
                PictureData picData = request.PictureData;
                TextureLoadSettings settings = new TextureLoadSettings(request.IsOperationAsync, request.UseMipmaps, request.CleanupMemoryAfter, request.AnisoLevel, picData.TilesCols, picData.TilesRows, request.FilterMode, picData.Mime);
                LoadTilledTextureFromFile(picData.FilePath, settings, textures =>
                {
                    picData.Textures = textures;
                    picData.LoadState = textures != null ? LoadState.Completed : LoadState.Error;
                    onPictureLoaded.InvokeIfNotNull();
                });
            }
            else
            {
                // Synchronous GIFs are decoded here rather than by the generic loader, since
                // Texture2D.LoadImage handles only PNG and JPG data.
                if(request.PictureData.Mime == "image/gif")
                {
                    LoadGif(request, onPictureLoaded);
                }
                else
                {
                    LoadTextureFromFile(request.PictureData.FilePath, request.IsOperationAsync, request.UseMipmaps, request.CleanupMemoryAfter, request.FilterMode, request.AnisoLevel, tex =>
                    {
                        // Every existing slot gets the same texture, so the caller must size
                        // Textures beforehand.
                        for (int i = 0; i < request.PictureData.Textures.Length; i++)
                        {
                            request.PictureData.Textures[i] = tex;
                        }

                        // A missing texture, or one with a side of 1 pixel or less, counts as a
                        // failed load.
                        if(tex == null || tex.width <= 1 || tex.height <= 1)
                        {
                            request.PictureData.LoadState = LoadState.Error;
                        }
                        else
                        {
                            request.PictureData.LoadState = LoadState.Completed;
                        }

                        onPictureLoaded.InvokeIfNotNull();
                    }, request.PictureData.Mime);
                }
            }
        }

        /// <summary>
        /// Copies a texture through a temporary RenderTexture so its pixels can be read even when
        /// the source is not CPU-readable; the previously active RenderTexture is restored before
        /// returning.
        /// </summary>
        private Texture2D GetReadableTexture(Texture2D tex)
        {
            //We need to blit the texture to a format that can be read
            Texture2D readableTexture = new Texture2D(tex.width, tex.height);
            RenderTexture tmp =
                   RenderTexture.GetTemporary(tex.width, tex.height, 0,
                       RenderTextureFormat.Default,
                       RenderTextureReadWrite.Linear);

            //Copy the copypixels command result to a RenderTexture
            Graphics.Blit(tex, tmp);
            //Backup the currently set RenderTexture
            RenderTexture previous = RenderTexture.active;
            //Set the current RenderTexture to the temporary one we created
            RenderTexture.active = tmp;
            //Copy the pixels from the RenderTexture to the readableTex
            readableTexture.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0);

            //Reset the active RenderTexture
            RenderTexture.active = previous;
            //Release the temporary RenderTexture
            RenderTexture.ReleaseTemporary(tmp);
            return readableTexture;
        }

        /// <summary>
        /// Reads the whole file and keeps only the first frame, clamped, storing it in the single
        /// Texture property rather than in Textures.
        /// </summary>
        private void LoadGif(LoadPictureDataRequest request, Action onPictureLoaded)
        {
            var bytes = File.ReadAllBytes(request.PictureData.FilePath);
            Texture2D tex = UniGif.GetFirstFrame(bytes, request.FilterMode, TextureWrapMode.Clamp);
            request.PictureData.LoadState = LoadState.Completed;
            request.PictureData.Texture = tex;
            onPictureLoaded.InvokeIfNotNull();
        }

        private void LoadTilledTextureFromFile(string filepath, TextureLoadSettings settings, Action<Texture2D[]> onTexturesLoaded)
        {
            MonoSingleton<TexturePluginsController>.Instance.LoadTextures(filepath, settings, onTexturesLoaded);
        }

        /// <summary>
        /// A missing resource is replaced by ErrorTexture in each slot, so the picture always ends
        /// up Completed on this path.
        /// </summary>
        private void LoadPictureFromResources(LoadPictureDataRequest request, Action onPictureLoaded)
        {
            PictureData picData = request.PictureData;

            Action<Texture2D> onTextureLoaded = tex =>
            {
                for (int i = 0; i < picData.Textures.Length; i++)
                {
                    picData.Textures[i] = tex ?? ErrorTexture;
                }

                picData.LoadState = LoadState.Completed;
                onPictureLoaded.InvokeIfNotNull();
            };

            LoadTextureFromResources(picData.FilePath, onTextureLoaded, request.IsOperationAsync);
        }

        /// <summary>
        /// Blocking form that returns the texture: local files go through UnityWebRequest and
        /// Resources through Resources.Load.
        /// </summary>
        public Texture2D LoadTexture(string texturePath, FileSource fileSource, bool useMipmaps, FilterMode filterMode)
        {
            switch (fileSource)
            {
                case FileSource.Local:
                    return LoadTextureFromFile(texturePath, useMipmaps, filterMode);

                case FileSource.Resources:
                    return LoadTextureFromResources(texturePath);

                default:
                    throw new Exception("Trying to load texture from invalid " + typeof(FileSource));
            }
        }

        private void LoadTextureFromFile(string texturePath, bool async, bool useMipmaps, bool cleanupMemoryAfter, FilterMode filterMode, int anisoLevel, Action<Texture2D> e_onTextureLoaded, string mime)
        {
            if (async)
            {
                MonoSingleton<TexturePluginsController>.Instance.LoadTexture(texturePath, mime, useMipmaps, filterMode, anisoLevel, e_onTextureLoaded);
            }
            else
            {
                // Cleanup is started here without waiting; the coroutine is told not to clean up
                // itself, so it runs to the end without yielding.
                if (cleanupMemoryAfter)
                    UnityEngine.Resources.UnloadUnusedAssets();
                var loadCoroutine = LoadTextureFromFileCoroutine(texturePath, useMipmaps, false, filterMode, anisoLevel, e_onTextureLoaded);
                RunCoroutineSynchronously(loadCoroutine);
            }
        }

        private Texture2D LoadTextureFromFile(string texturePath, bool useMipmaps, FilterMode filterMode)
        {
            var path = FILE_PROTOCOL_PREFIX + texturePath;
            WWWUtils.EnsureValidPath(ref path);

            // The request is started and then polled in a busy loop until it is done or has
            // failed, which blocks the caller.
            UnityWebRequest imageRequest = new UnityWebRequest(path, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
            imageRequest.SendWebRequest();

            while ((!imageRequest.isDone) && (string.IsNullOrEmpty(imageRequest.error)))
            {
            }

            Texture2D texture = new Texture2D(256, 256, TextureFormat.ARGB32, useMipmaps);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = filterMode;
            Texture2D downloadedTextureFromFile = ((DownloadHandlerTexture)imageRequest.downloadHandler).texture;
            imageRequest.Dispose();
            imageRequest = null;

            // Uploads the texture to the GPU and drops the CPU copy, so the result can no longer
            // be read with GetPixels.
            downloadedTextureFromFile.Apply(false, true);
            Coroutiner.UnloadUnusedAssets();
            // Named after the file; a path ending in room.jpg gives room.
            downloadedTextureFromFile.name = Path.GetFileNameWithoutExtension(texturePath);

            return downloadedTextureFromFile;
        }

        /// <summary>
        /// When async, the coroutine runs over frames; otherwise it completes before this method
        /// returns.
        /// </summary>
        private void LoadTextureFromResources(string texturePath, Action<Texture2D> e_onTextureLoaded, bool async)
        {
            var loadCoroutine = LoadTextureFromResourcesCoroutine(texturePath, e_onTextureLoaded);

            if (async)
            {
                StartCoroutine(loadCoroutine);
            }
            else
            {
                RunCoroutineSynchronously(loadCoroutine);
            }
        }

        /// <summary>
        /// The path is relative to a Resources folder and has no extension; the result is null if
        /// nothing matches.
        /// </summary>
        private Texture2D LoadTextureFromResources(string texturePath)
        {
            return UnityEngine.Resources.Load<Texture2D>(texturePath);
        }

        public IEnumerator LoadTextureFromFileCoroutine(string texturePath, bool useMipmaps, bool cleanupMemoryBefore, FilterMode filterMode, int anisoLevel, Action<Texture2D> e_onTextureLoaded)
        {
            if (cleanupMemoryBefore)
            {
                AsyncOperation operation = UnityEngine.Resources.UnloadUnusedAssets();

                while (!operation.isDone)
                    yield return null;
            }

            // Placeholder size only, because LoadImage resizes the texture to the image; if the
            // file does not exist, this blank 256x256 texture is what gets passed on.
            Texture2D texture = new Texture2D(256, 256, TextureFormat.RGB24, useMipmaps);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.anisoLevel = anisoLevel;
            texture.filterMode = filterMode;

            if (File.Exists(texturePath))
            {
                texture.LoadImage(File.ReadAllBytes(texturePath));
                texture.name = Path.GetFileNameWithoutExtension(texturePath);
            }
            texture.Apply(false, true);

            // Called on every path, including the missing-file one.
            e_onTextureLoaded(texture);
        }

        private IEnumerator LoadTextureFromResourcesCoroutine(string texturePath, Action<Texture2D> e_onTextureLoaded)
        {
            // When stepped synchronously the yield does not wait, but reading asset below finishes
            // the load on the spot.
            ResourceRequest textureRequest = UnityEngine.Resources.LoadAsync<Texture2D>(texturePath);
            yield return textureRequest;

            if (textureRequest.asset != null)
            {
                ((Texture2D)textureRequest.asset).name = Path.GetFileNameWithoutExtension(texturePath);
            }

            e_onTextureLoaded((Texture2D)textureRequest.asset);
        }

        private void RunCoroutineSynchronously(IEnumerator coroutine)
        {
            // Steps through every yield at once and ignores the yielded values, so all the work
            // happens within this call.
            while (coroutine.MoveNext())
            {
            }
        }

        /// <summary>
        /// Each read allocates a new 1x1 texture of one fixed colour, which the caller then owns.
        /// </summary>
        public static Texture2D ErrorTexture
        {
            get
            {
                var texture = new Texture2D(1, 1);
                texture.SetPixels32(new Color32[] {new Color32(235, 0, 235, 255) });
                texture.Apply();
                return texture;
            }
        }
    }

    /// <summary>
    /// Immutable bundle of options handed to TexturePluginsController; the tile columns and rows
    /// come from PictureData.
    /// </summary>
    public struct TextureLoadSettings
    {
        public TextureLoadSettings(bool async, bool mipMaps, bool cleanupMemory, int anisoLevel, int tilesCols, int tilesRows, FilterMode filterMode, string mime)
            : this()
        {
            Async = async;
            MipMaps = mipMaps;
            CleanupMemory = cleanupMemory;
            AnisoLevel = anisoLevel;
            TilesCols = tilesCols;
            TilesRows = tilesRows;
            FilterMode = filterMode;
            Mime = mime;
        }

        public bool Async { get; private set; }
        public bool MipMaps { get; private set; }
        public bool CleanupMemory { get; private set; }
        public int AnisoLevel { get; private set; }
        public int TilesCols { get; private set; }
        public int TilesRows { get; private set; }
        public FilterMode FilterMode { get; private set; }
        public string Mime { get; private set; }
    }
}

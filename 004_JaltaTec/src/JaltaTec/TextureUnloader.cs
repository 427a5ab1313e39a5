/*
 * Releases picture and texture memory according to how it was loaded: Resources assets are
 * unloaded, while local textures are destroyed or handed back to TexturePluginsController. After
 * unloading, a PictureData returns to LoadState.Initial and its callback fires. When requested,
 * memory cleanup, unloading unused assets and forcing a GC pass, runs after that.
 */
using System;
using JaltaTec.Pano;
using UnityEngine;

namespace JaltaTec
{
    /// <summary>
    /// Unloads either local or resources textures from given path.
    /// </summary>
    public class TextureUnloader : MonoSingleton<TextureUnloader>
    {
        private TexturePluginsController _texturePluginsController;

        private void Start()
        {
            // Looked up in Start; local unloads that use the plugin need Start to have run first.
            _texturePluginsController = FindObjectOfType<TexturePluginsController>();
        }

        /// <summary>
        /// Callbacks fire synchronously inside the source-specific method, so they run before the
        /// optional cleanup below. An unknown source value skips the unload but still performs the
        /// cleanup.
        /// </summary>
        public void UnloadPicture(PictureData pictureData, Action e_onPictureUnloaded = null, bool cleanupMemoryAfter = true, bool usePluginRemove = true)
        {
            switch (pictureData.FileSource)
            {
                case FileSource.Local:
                    UnloadPictureFromFile(pictureData, e_onPictureUnloaded, usePluginRemove);
                    break;

                case FileSource.Resources:
                    UnloadPictureFromResources(pictureData, e_onPictureUnloaded);
                    break;

                case FileSource.Remote:
                    throw new Exception("Trying to unload texture with invalid FileSource in TextureData");
            }

            // Frees unreferenced assets and forces a full garbage collection; both are costly, so
            // callers can skip them.
            if(cleanupMemoryAfter)
            {
                Coroutiner.UnloadUnusedAssets();
                GC.Collect();
            }
        }

        private void UnloadPictureFromResources(PictureData picData, Action onPictureUnloaded)
        {
            for (int i = 0; i < picData.Textures.Length; i++)
            {
                // Slots keep their references after unloading; only the state is reset.
                UnityEngine.Resources.UnloadAsset(picData.Textures[i]);
            }

            picData.LoadState = LoadState.Initial;
            onPictureUnloaded.InvokeIfNotNull();
        }

        private void UnloadPictureFromFile(PictureData picData, Action onPictureUnloaded, bool usePluginRemove)
        {
            for (int i = 0; i < picData.Textures.Length; i++)
            {
                // Plugin textures go back to the controller together with their mime type;
                // otherwise the texture is destroyed and its slot set to null.
                if(usePluginRemove)
                {
                    _texturePluginsController.RemoveTexture(picData.Textures[i], picData.Mime);
                }
                else
                {
                    Destroy(picData.Textures[i]);
                    picData.Textures[i] = null;
                }
            }

            picData.LoadState = LoadState.Initial;
            onPictureUnloaded.InvokeIfNotNull();
        }

        public void UnloadTexture(Texture2D texture, FileSource textureSource, bool cleanupMemoryAfter = true)
        {
            switch (textureSource)
            {
                case FileSource.Local:
                    UnloadTextureFromFile(texture);
                    break;

                case FileSource.Resources:
                    UnloadTextureFromResources(texture);
                    break;

                default:
                    throw new Exception("Trying to unload texture from invalid " + typeof(FileSource));
            }

            // Clears only this method's parameter; the caller's reference stays as it was.
            texture = null;

            if (cleanupMemoryAfter)
            {
                Coroutiner.UnloadUnusedAssets();
                GC.Collect();
            }
        }

        private void UnloadTextureFromFile(Texture2D texture, Action onTextureUnloaded = null)
        {
            // Destroyed at once rather than at the end of the frame, so the asset cleanup that
            // follows can reclaim it.
            DestroyImmediate(texture);
            onTextureUnloaded.InvokeIfNotNull();
        }

        private void UnloadTextureFromResources(Texture2D texture, Action onTextureUnloaded = null)
        {
            UnityEngine.Resources.UnloadAsset(texture);
            onTextureUnloaded.InvokeIfNotNull();
        }
    }
}

/*
 * Loads textures on platforms without a native decoder by running TextureLoader's file coroutine
 * through Coroutiner and handing its single result to the caller. Tiled requests get that one
 * texture repeated in every slot, and removal just destroys the Unity object. Progress reads -1
 * and loaded status reads false.
 */
using UnityEngine;

public class NotSupportedPlatformTexturePlugin : ITexturePlugin
{
    public bool SupportTilledTextures => false;

    public void LoadTexture(string texturePath, string mime, bool useMipmaps, FilterMode filterMode, int anisoLevel,
        System.Action<Texture2D> e_onTextureLoaded)
    {
        // Passes true where LoadTextures passes settings.CleanupMemory.
        Coroutiner.RunCoroutine(JaltaTec.TextureLoader.Instance.LoadTextureFromFileCoroutine(texturePath, useMipmaps, true, filterMode, anisoLevel,e_onTextureLoaded));
    }

    public float GetProgressPNG()
    {
        return -1;
    }

    public float GetProgressJPG()
    {
        return -1;
    }

    public bool GetIsPanoLoadedPNG()
    {
        return false;
    }

    public bool GetIsPanoLoadedJPG()
    {
        return false;
    }

    public bool GetPluginIsReadyJPG()
    {
        throw new System.NotImplementedException();
    }

    public bool GetPluginIsReadyPNG()
    {
        throw new System.NotImplementedException();
    }

    public void LoadTextures(string texturePath, JaltaTec.TextureLoadSettings settings,
        System.Action<Texture2D[]> onTexturesLoaded)
    {
        Coroutiner.RunCoroutine(JaltaTec.TextureLoader.Instance.LoadTextureFromFileCoroutine(texturePath, settings.MipMaps, settings.CleanupMemory, settings.FilterMode, settings.AnisoLevel,
            texture2D =>
            {
                // Every one of the TilesCols * TilesRows slots holds the same instance: 3 columns
                // and 2 rows give the callback 6 references to one texture, so destroying any
                // entry destroys them all.
                var textures = new Texture2D[settings.TilesCols * settings.TilesRows];
                for (int i = 0; i < textures.Length; i++)
                {
                    textures[i] = texture2D;
                }

                onTexturesLoaded.InvokeIfNotNull(textures);
            }));

    }

    public void RemoveTexFromGPU(Texture2D texture, string mime)
    {
        Object.Destroy(texture);
    }

    public void Initialize()
    {
        
    }

    public void Update()
    {
      
    }
}

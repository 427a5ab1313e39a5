/*
 * Stands in as an ITexturePlugin whose load, remove, initialize and update methods have empty
 * bodies, so no texture is produced and no callback is invoked. Its status queries report progress
 * -1 and true for loaded and ready.
 */
using UnityEngine;

public class IosTexturePlugin : ITexturePlugin
{
    /// <summary>
    /// Getter-only auto-property with no initializer, so it always reads false.
    /// </summary>
    public bool SupportTilledTextures { get; }


    public void LoadTexture(string texturePath, string mime, bool useMipmaps, FilterMode filterMode, int anisoLevel,
        System.Action<Texture2D> e_onTextureLoaded)
    {
       
    }

    public void LoadTextures(string texturePath, JaltaTec.TextureLoadSettings settings,
        System.Action<Texture2D[]> onTextureLoaded)
    {
        
    }

    public void RemoveTexFromGPU(Texture2D texture, string mime)
    {
        
    }

    public float GetProgressPNG()
    {
        return -1;
    }

    public float GetProgressJPG()
    {
        return -1;
    }

    public void Initialize()
    {
       
    }

    public void Update()
    {
        
    }

    public bool GetIsPanoLoadedPNG()
    {
        return true;
    }

    public bool GetIsPanoLoadedJPG()
    {
        return true;
    }

    public bool GetPluginIsReadyJPG()
    {
        return true;
    }

    public bool GetPluginIsReadyPNG()
    {
        return true;
    }
}

/*
 * Scene singleton that forwards every texture request to one static WindowsTexturePlugin, which
 * the field initializer creates on every platform. Unity's Start initializes that plugin, and
 * Update pumps it each frame, which is what lets its queued removals run. The query methods return
 * whatever that plugin reports.
 */
using UnityEngine;

public class TexturePluginsController : MonoSingleton<TexturePluginsController>
{
    private static readonly ITexturePlugin Plugin = new WindowsTexturePlugin();
    public bool SupportTilledTextures => Plugin != null && Plugin.SupportTilledTextures;
    private void Update()
    {
        Plugin.Update();
    }

    private void Start()
    {
        Plugin.Initialize();
    }

    public void LoadTexture(string texturePath, string mime, bool useMipmaps, FilterMode filterMode, int anisoLevel, System.Action<Texture2D> e_onTextureLoaded)
    {
        Plugin.LoadTexture(texturePath, mime, useMipmaps, filterMode, anisoLevel, e_onTextureLoaded);
    }


    public void LoadTextures(string texturePath, JaltaTec.TextureLoadSettings settings, System.Action<Texture2D[]> onTextureLoaded)
    {
        Plugin.LoadTextures(texturePath, settings, onTextureLoaded);
    }

    public void RemoveTexture(Texture2D texture, string mime)
    {
        // Unity's == also treats destroyed textures as null. The plugin is called first because it
        // reads the native pointer from the still-live texture, and Destroy then frees the Unity
        // object.
        if (texture == null)
        {
            return;
        }
        Plugin.RemoveTexFromGPU(texture, mime);
        Destroy(texture);
        texture = null;
    }

    public float GetProgressPNG()
    {
        return Plugin.GetProgressPNG();
    }

    public float GetProgressJPG()
    {
        return Plugin.GetProgressJPG();
    }

    public bool GetIsTextureLoadedPNG()
    {
        return Plugin.GetIsPanoLoadedPNG();
    }
    public bool GetIsTextureLoadedJPG()
    {
        return Plugin.GetIsPanoLoadedJPG();
    }

    public bool GetIsPluginReadyPNG()
    {
        return Plugin.GetPluginIsReadyPNG();
    }

    public bool GetIsPluginReadyJPG()
    {
        return Plugin.GetPluginIsReadyJPG();
    }
}

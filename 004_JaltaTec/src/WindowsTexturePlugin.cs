/*
 * Splits texture work between two native-backed plugins by MIME type. A case-insensitive match on
 * image/png goes to the PNG plugin, and anything else, JPEG or not, goes to the JPEG plugin.
 * Loading, tiled loading and removal are routed this way, while Initialize and Update reach both
 * plugins.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class WindowsTexturePlugin : ITexturePlugin
{
    public bool SupportTilledTextures => true;

    public void LoadTexture(string texturePath, string mime, bool useMipmaps, FilterMode filterMode, int anisoLevel,
        Action<Texture2D> e_onTextureLoaded)
    {
        // The caller's mime is the receiver of Equals, so a null value throws
        // NullReferenceException instead of falling to the JPEG branch.
        if (mime.Equals("image/png", StringComparison.OrdinalIgnoreCase))
        {
            _pluginPNG.LoadTexture(texturePath, mime, useMipmaps, filterMode, anisoLevel, e_onTextureLoaded);
        }
        else
        {
            _pluginJPEG.LoadTexture(texturePath, mime, useMipmaps, filterMode, anisoLevel, e_onTextureLoaded);
        }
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
        throw new NotImplementedException();
    }

    public bool GetIsPanoLoadedJPG()
    {
        throw new NotImplementedException();
    }
    public bool GetPluginIsReadyJPG()
    {
        throw new NotImplementedException();
    }

    public bool GetPluginIsReadyPNG()
    {
        throw new NotImplementedException();
    }

    public void LoadTextures(string texturePath, JaltaTec.TextureLoadSettings settings,
        Action<Texture2D[]> onTextureLoaded)
    {
        if (settings.Mime.Equals("image/png", StringComparison.OrdinalIgnoreCase))
        {
            _pluginPNG.LoadTextures(texturePath, settings, onTextureLoaded);
        }
        else
        {
            _pluginJPEG.LoadTextures(texturePath, settings, onTextureLoaded);
        }
    }

    /// <summary>
    /// Must be given the same MIME used to load the texture, because each plugin only releases
    /// textures recorded in its own pointer map.
    /// </summary>
    public void RemoveTexFromGPU(Texture2D texture, string mime)
    {
        if (mime.Equals("image/png", StringComparison.OrdinalIgnoreCase))
        {
            _pluginPNG.RemoveTexFromGPU(texture, mime);
        }
        else
        {
            _pluginJPEG.RemoveTexFromGPU(texture, mime);            
        }
    }

    public void Initialize()
    {   
        _pluginJPEG.Initialize();
        _pluginPNG.Initialize();

    }

    /// <summary>
    /// Runs once per frame from the controller, and each plugin may release at most one queued
    /// texture per call.
    /// </summary>
    public void Update()
    {
        _pluginJPEG.Update();
        _pluginPNG.Update();
    }

    private ITexturePlugin _pluginJPEG = new WindowsTexturePluginJPG();
    private ITexturePlugin _pluginPNG = new WindowsTexturePluginPNG();
}

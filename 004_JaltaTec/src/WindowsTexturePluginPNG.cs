/*
 * Runs a queued decode-and-wrap flow against the native library named by TEX_PLUGIN_NAME, reading
 * tile size through getPreparedBitmapTileWidth and getPreparedBitmapTileHeight and giving each
 * texture MirrorOnce wrapping. LoadTextures tasks decode one at a time, and each ends with its
 * callback and the start of the next task. Removals are released one per Update through the
 * pointer-to-handle map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JaltaTec;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class WindowsTexturePluginPNG : ITexturePlugin
{
    private bool _isBitmapInPreparation;
    private bool _isTexture2DCreated;
    private bool _isGPUReady;
    private int _anisoLevel;
    private Texture2D tex;
    private IntPtr pointer;
    private Action<Texture2D> onTexLoaded;
    private LoadTextureTask _currenLoadTextureTask;
    private const string TEX_PLUGIN_NAME = "DirectX11_LibPNG";
    /// <summary>
    /// Keyed by each created texture's Unity native pointer; the value is the library handle that
    /// removal passes back to SetTextureToRemove.
    /// </summary>
    Dictionary<IntPtr, IntPtr> shaderResourceViewPtrByTexPtr = new Dictionary<IntPtr, IntPtr>();

    [DllImport(TEX_PLUGIN_NAME)]
    private static extern IntPtr GetRenderEventFunc();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern bool CheckPNG();

    [DllImport(TEX_PLUGIN_NAME)]
    private static extern bool CheckGPU();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern bool CheckClear();

    [DllImport(TEX_PLUGIN_NAME)]
    private static extern void PrepareTexture(string fileName, bool mipmaps, int filter, int numTilesCols, int numTilesRows);
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern void SetTextureToRemove(IntPtr texId);
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern IntPtr GetTextureHandle(int tileIndex);
    [DllImport(TEX_PLUGIN_NAME)]
    static extern int getPreparedBitmapTileWidth();
    [DllImport(TEX_PLUGIN_NAME)]
    static extern int getPreparedBitmapTileHeight();

    public bool SupportTilledTextures => true;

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

    /// <summary>
    /// Starts a 1x1 decode outside the queue, once no queued file is decoding, and without RunLoadChain,
    /// so the stored callback is never called here.
    /// </summary>
    public void LoadTexture(string texturePath, string mime, bool useMipmaps, FilterMode filterMode, int anisoLevel, Action<Texture2D> e_onTextureLoaded)
    {
        _isGPUReady = false;
        onTexLoaded = e_onTextureLoaded;
        _anisoLevel = anisoLevel;
        if (_rdyToLoadNewTexture)
            PrepareTexture(texturePath, useMipmaps, (int)filterMode, 1, 1);
        else
            Coroutiner.RunCoroutine(PrepareSingleTextureWhenIdle(texturePath, useMipmaps, (int)filterMode));
    }

    private IEnumerator PrepareSingleTextureWhenIdle(string texturePath, bool useMipmaps, int filter)
    {
        // Polls once per frame until the running queued task has called back, then starts the
        // decode without marking the plugin busy.
        yield return new WaitUntil(() => _rdyToLoadNewTexture);
        PrepareTexture(texturePath, useMipmaps, filter, 1, 1);
    }

    /// <summary>
    /// Cleared when a queued task starts decoding, and set again only after its callback has run.
    /// </summary>
    private bool _rdyToLoadNewTexture = true;

    private readonly Queue<LoadTextureTask> _loadQueue = new Queue<LoadTextureTask>();
    private readonly Queue<IntPtr> _unloadQueue = new Queue<IntPtr>();

    public void LoadTextures(string texturePath, JaltaTec.TextureLoadSettings settings, Action<Texture2D[]> onTexturesLoaded)
    {
        _loadQueue.Enqueue(new LoadTextureTask(texturePath, settings, onTexturesLoaded));
        MoveLoadQueue();
    }

    private void MoveLoadQueue()
    {

        // Does nothing while a task is decoding; the running chain calls this again when it
        // finishes, so queued tasks start in order.
        if (_rdyToLoadNewTexture && _loadQueue.Count > 0)
        {
            var textureLoad = _loadQueue.Dequeue();

            PrepareTexture(textureLoad.Filepath, textureLoad.Settings.MipMaps, (int)textureLoad.Settings.FilterMode, textureLoad.Settings.TilesCols, textureLoad.Settings.TilesRows);

            _rdyToLoadNewTexture = false;

            _currenLoadTextureTask = textureLoad;
            Coroutiner.RunCoroutine(RunLoadChain());

        }
    }

    private IEnumerator RunLoadChain()
    {
        // CheckPNG and CheckGPU are polled once per frame, with render event 1 issued between
        // them. If either never turns true, this task and all later ones wait indefinitely.
        yield return new WaitUntil(CheckPNG);
        yield return CallPluginRenderEvent(1);

        // Busy loop until decoding is finished and texture can be created.
        yield return new WaitUntil(CheckGPU);

        // Create native texture and access to resource view
        var width = getPreparedBitmapTileWidth();
        var height = getPreparedBitmapTileHeight();
        // One slot per tile, so 2 columns by 2 rows gives 4 textures from handles 0 to 3.
        var texs = new Texture2D[_currenLoadTextureTask.Settings.TilesCols * _currenLoadTextureTask.Settings.TilesRows];
        // If either tile dimension is above SystemInfo.maxTextureSize, every slot gets the shared
        // error texture and nothing is added to the pointer map, so removing those textures later
        // does nothing here.
        if (width > SystemInfo.maxTextureSize || height > SystemInfo.maxTextureSize)
        {
            for (int i = 0; i < texs.Length; i++)
            {
                texs[i] = JaltaTec.TextureLoader.ErrorTexture;
            }
        }
        else
        {
            for (int i = 0; i < texs.Length; ++i)
            {
                var srv = GetTextureHandle(i);

                // Wraps the library's existing resource for tile i, so the texture stays valid
                // only as long as the library keeps that resource.
                texs[i] = Texture2D.CreateExternalTexture(width, height, TextureFormat.RGB24,
                    _currenLoadTextureTask.Settings.MipMaps, false, GetTextureHandle(i));
                texs[i].anisoLevel = _currenLoadTextureTask.Settings.AnisoLevel;
                texs[i].wrapMode = TextureWrapMode.MirrorOnce;
                shaderResourceViewPtrByTexPtr.Add(texs[i].GetNativeTexturePtr(), srv);// add srv pointer to remove it later
            }
        }
        // A frame passes before the callback, and the busy flag is cleared only afterward, so a
        // load queued from inside the callback waits and is started by the MoveLoadQueue call
        // below.
        yield return null;
        _currenLoadTextureTask.OnTexturesLoaded.InvokeIfNotNull(texs);
        _currenLoadTextureTask = null;
        _rdyToLoadNewTexture = true;
        MoveLoadQueue();
    }

    private IEnumerator CallPluginRenderEvent(int eventID)
    {
        yield return new WaitForEndOfFrame();
        // Runs after the end-of-frame wait and has Unity call the library's render-event function
        // on the render thread with eventID.
        GL.IssuePluginEvent(GetRenderEventFunc(), eventID);
    }


    public void Initialize()
    {
    }

    /// <summary>
    /// Calls made through an ITexturePlugin reference, as WindowsTexturePlugin makes, land on this
    /// explicit implementation and forward to the public Update, so both paths run the same unload
    /// step.
    /// </summary>
    void ITexturePlugin.Update()
    {
        Update();
    }

    private void Start()
    {

    }

    public void Update()
    {
        TryMoveUnloadingQueue();
    }

    public void RemoveTexFromGPU(Texture2D texture, string mime)
    {
        // The native pointer is read now, while the texture exists; the release happens later from
        // Update.
        var texturePtr = texture.GetNativeTexturePtr();
        _unloadQueue.Enqueue(texturePtr);
    }

    private void TryMoveUnloadingQueue()
    {
        // At most one removal per call, and only once CheckClear reports true; pointers not in the
        // map are dequeued and dropped.
        if (_unloadQueue.Count > 0 && CheckClear())
        {
            var texPtr = _unloadQueue.Dequeue();
            if (shaderResourceViewPtrByTexPtr.ContainsKey(texPtr))
            {
                var srvPtr = shaderResourceViewPtrByTexPtr[texPtr];
                shaderResourceViewPtrByTexPtr.Remove(texPtr);
                SetTextureToRemove(srvPtr);
                Coroutiner.RunCoroutine(CallPluginRenderEvent(2));
            }
        }
    }
}

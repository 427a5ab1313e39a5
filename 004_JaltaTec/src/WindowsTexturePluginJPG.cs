/*
 * Decodes image files through the native library named by TEX_PLUGIN_NAME and wraps the resulting
 * GPU resources as Unity textures, one request at a time. LoadTextures queues a task, and
 * MoveLoadQueue starts it only when no other task is decoding. RunLoadChain then polls the native
 * side, builds the textures, calls back and starts the next task. Removal is queued as well, and
 * Update releases at most one texture per frame through the pointer map filled during loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class WindowsTexturePluginJPG : ITexturePlugin
{
    private const string TEX_PLUGIN_NAME = "DirectX11_LibJPG";

    private LoadTextureTask _currenLoadTextureTask;
    public static string PathToLastTexture = "";
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern IntPtr GetRenderEventFunc();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern int Test();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern int GetTileWidth();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern int GetTileHeight();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern bool CheckPNG();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern bool CheckGPU();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern bool CheckClear();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern IntPtr GetTextureHandle(int texId);
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern void PrepareTexture(string fileName,bool mipmaps,int filter,int numTilesCols,int numTilesRows);
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern void SetTextureToRemove(IntPtr texId);
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern void RemoveCurrentTexture();
    [DllImport(TEX_PLUGIN_NAME)]
    private static extern void Load();

    public bool SupportTilledTextures => true;

    /// <summary>
    /// Maps each created texture's Unity native pointer to the native handle it was built from, so
    /// removal can hand the right handle back to the library.
    /// </summary>
    Dictionary<IntPtr, IntPtr> shaderResourceViewPtrByTexPtr = new Dictionary<IntPtr, IntPtr>();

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

    public void Initialize()
    {
        // Issues render event 42 once, at the end of the frame, to the library's render-event
        // function.
        Coroutiner.RunCoroutine(CallPluginRenderEvent(42));
    }

    /// <summary>
    /// False from the moment a task's decode starts until its callback has run; this flag is what
    /// keeps decodes one at a time.
    /// </summary>
    private bool _rdyToLoadNewTexture = true;

    private readonly Queue<LoadTextureTask> _loadQueue = new Queue<LoadTextureTask>();
    private readonly Queue<IntPtr> _unloadQueue = new Queue<IntPtr>();

    private void MoveLoadQueue()
    {
        if (_rdyToLoadNewTexture && _loadQueue.Count > 0)
        {
            var textureLoad = _loadQueue.Dequeue();
            PathToLastTexture = textureLoad.Filepath;
            PrepareTexture(textureLoad.Filepath, textureLoad.Settings.MipMaps, (int)textureLoad.Settings.FilterMode, textureLoad.Settings.TilesCols, textureLoad.Settings.TilesRows);

            _rdyToLoadNewTexture = false;
            _currenLoadTextureTask = textureLoad;
            Coroutiner.RunCoroutine(RunLoadChain());
        }
    }

    private IEnumerator RunLoadChain()
    {
        // Each wait polls the native flag once per frame, with render event 1 issued between the
        // two waits. A flag that never turns true leaves this task and every later one waiting.
        yield return new WaitUntil(CheckPNG);
        yield return CallPluginRenderEvent(1);

        // Busy loop until decoding is finished and texture can be created.
        yield return new WaitUntil(CheckGPU);

        // Create native texture and access to resource view
        var width = GetTileWidth();
        var height = GetTileHeight();
        // One slot per tile, so 4 columns by 2 rows gives 8 slots, filled from handles 0 to 7.
        var texs = new Texture2D[_currenLoadTextureTask.Settings.TilesCols * _currenLoadTextureTask.Settings.TilesRows];
        // A tile larger than the GPU allows in either dimension fills every slot with the shared
        // error texture instead, and none of those slots are added to the pointer map.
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

                // Wraps the existing native resource without copying pixels, so the Unity texture
                // is only valid while the library keeps that resource.
                texs[i] = Texture2D.CreateExternalTexture(width, height, TextureFormat.RGB24,
                    _currenLoadTextureTask.Settings.MipMaps, false,
                    srv);
                texs[i].UpdateExternalTexture(srv);
                texs[i].anisoLevel = _currenLoadTextureTask.Settings.AnisoLevel;
                texs[i].wrapMode = TextureWrapMode.Clamp;
                shaderResourceViewPtrByTexPtr.Add(texs[i].GetNativeTexturePtr(), srv);// add srv pointer to remove it later
            }
        }
        // One frame passes before the callback, and the busy flag is cleared only afterward, so a
        // load queued from inside the callback waits and is started by the MoveLoadQueue call
        // below.
        yield return null;
        _currenLoadTextureTask.OnTexturesLoaded.InvokeIfNotNull(texs);
        _currenLoadTextureTask = null;
        _rdyToLoadNewTexture = true;
        MoveLoadQueue();
    }

    public void LoadTexture(string texturePath, string mime, bool useMipmaps, FilterMode filterMode, int anisoLevel, Action<Texture2D> e_onTextureLoaded)
    {
        // Adapts a single-texture request to the tiled queue: only the first texture of the
        // delivered array reaches the caller.
        Action<Texture2D[]> onTexLoaded = (texs) =>
        {
            e_onTextureLoaded.InvokeIfNotNull(texs[0]);
        };

        JaltaTec.TextureLoadSettings settings = new JaltaTec.TextureLoadSettings(true, useMipmaps, false, anisoLevel, 1, 1, filterMode, mime);

        LoadTextures(texturePath, settings, onTexLoaded);
    }

    public void LoadTextures(string texturePath, JaltaTec.TextureLoadSettings settings, Action<Texture2D[]> onTexturesLoaded)
    {
        _loadQueue.Enqueue(new LoadTextureTask(texturePath, settings, onTexturesLoaded));
        MoveLoadQueue();

    }

    private IEnumerator CallPluginRenderEvent(int eventID)
    {
        yield return new WaitForEndOfFrame();
        // Runs after the end-of-frame wait; GL.IssuePluginEvent has Unity call the library's
        // render-event function on the render thread with eventID.
        GL.IssuePluginEvent(GetRenderEventFunc(), eventID);
        yield return null;
    }

    public void RemoveTexFromGPU(Texture2D texture, string mime)
    {
        // Only the pointer is stored, and it is read while the texture still exists; the resource
        // is released later from Update.
        var texturePtr = texture.GetNativeTexturePtr();
        _unloadQueue.Enqueue(texturePtr);
    }

    private void TryMoveUnloadingQueue()
    {
        // At most one removal per call, and only once CheckClear reports true. A pointer missing
        // from the map, such as the error texture's, is dequeued and dropped.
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

    public void Update()
    {
        TryMoveUnloadingQueue();
    }
}

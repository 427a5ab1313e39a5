using System;
using IBM.Cloud.SDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Lists elements which can be controlled through CustomAppSettings json
/// </summary>
[Flags]
public enum CustomSettingsElements
{
    /// <summary>
    /// Each member is its own bit, so settings can be OR-ed into one mask. There is no zero member,
    /// so an empty mask has no name. A new element should take the next free bit (1 &lt;&lt; 12)
    /// and be added at the end, so stored masks keep their meaning.
    /// </summary>
    BASE = 1 << 0,
    LOGO = 1 << 1,
    SPLASH = 1 << 2,
    LANDING_PANO = 1 << 3,
    WATERMARK = 1 << 4,
    WARP = 1 << 5,
    INFOSPOT = 1 << 6,
    IMAGESPOT = 1 << 7,
    VIDEOSPOT = 1 << 8,
    FLOORPLANSPOT = 1 << 9,
    WARP2 = 1 << 10,
    SPLASH_PORTRAIT = 1 << 11
}

public enum DepthmapSetting
{
    Min,
    Max,
    Scale
}

public enum DownloadNotificationVisibility
{
    /// <summary>
    /// These values are explicit and not in declaration order. HIDDEN is 2, and the default value 0
    /// is VISIBILITY_VISIBLE. Keep the numbers as they are when reordering members.
    /// </summary>
    VISIBILITY_HIDDEN = 2,
    VISIBILITY_VISIBLE = 0,
    VISIBILITY_VISIBLE_NOTIFY_COMPLETED = 1,
    VISIBILITY_VISIBLE_NOTIFY_ONLY_COMPLETION = 3
}

public enum DownloadStatus
{
    /// <summary>
    /// This name also exists in BackgroundDownload.Utils with different values. Qualify it wherever
    /// both namespaces are imported.
    /// </summary>
    None,
    Incomplete,
    UpdateRequired,
    Downloaded,
    NeedsToDownload = Incomplete, notStarted = None, completed = Downloaded
}

public enum SlotState
{
    /// <summary>
    /// Normal is 0, so a new SlotStateData starts in the Normal state.
    /// </summary>
    Normal,
    Loading,
    Success,
    Failure
}

public struct SlotStateData
{
    public SlotState State;
    public Sprite Icon;
    public Color ThemeColor;
}

public struct TransparentSpotPoint
{
    public string Name;
    public int Index;
    public float Longitude;
    public float Latitude;
}

/// <summary>
/// Base interface for anything that can be locked or unlocked.
/// </summary>
public interface ILockable
{
    /// <summary>
    /// True if Locks is not 0
    /// </summary>
    bool IsLocked { get; }

    /// <summary>
    /// Adds a lock to this object
    /// </summary>
    /// <param name="locks">Locks to add</param>
    void Lock(JaltaTec.Locks locks);

    /// <summary>
    /// Removes a lock from this object
    /// </summary>
    /// <param name="unlocks">Locks to remove</param>
    void Unlock(JaltaTec.Locks unlocks);
}

/// <summary>
/// Interface for something that can be shown or hidden.
/// </summary>
public interface IActivatable
{
    /// <summary>
    /// Enables this activatable
    /// </summary>
    void Enable();

    /// <summary>
    /// Disables this activatable
    /// </summary>
    void Disable();

    /// <summary>
    /// Sets state of this activatable
    /// </summary>
    void SetActive(bool isActive);
}

/// <summary>
/// Interface for something that can be removed from the screen.
/// </summary>
public interface IDismissable
{
    /// <summary>
    /// Removes this thing from the view
    /// </summary>
    void Dismiss();
}

/// <summary>
/// Interface for things that can be sorted
/// </summary>
public interface ISortable
{
    /// <summary>
    /// Index by which sorter needs to order the elements
    /// </summary>
    int Priority { get; }

    /// <summary>
    /// The lowercase name lets a MonoBehaviour meet this contract through its inherited
    /// Component.gameObject property, with no extra code.
    /// </summary>
    GameObject gameObject { get; }
}

/// <summary>
/// Object which can report whether it is valid, with an error or warning message otherwise
/// </summary>
public interface IVerifiable
{
    bool IsValid { get; }
    string InvalidityError { get; }
    string InvalidityWarning { get; }
}

/// <summary>
/// Object which can provide user-friendly info about itself
/// </summary>
public interface IViewable
{
    Picture Thumbnail { get; }
    string Name { get; }
    bool IsRemovable { get; }
}

/// <summary>
/// Action delegate with a contravariant parameter.
/// </summary>
/// <typeparam name="T">Action parameter type</typeparam>
public delegate void InAction<in T>(T arg);

/// <summary>
/// This interface extracts file downloading management in separate plugin.
/// </summary>
public interface IFileDownloader
{
    string BaseURL { get; set; }
    string OutputDir { get; set; }
    void DownloadFile(FileDownloadRequest request);
}

/// <summary>
/// Panorama untiling functionality is managed separately through PanoResizer plugin which is implementing this interface.
/// </summary>
public interface IPanoResizerPlugin : IDisposable
{
    /// <summary>
    /// Resizes given pano via console plugin.
    /// </summary>
    /// <returns>Resized pano path</returns>
    string ResizePano(PanoResizeRequest request);

    /// <summary>
    /// Resizes given pano via console plugin in async way (this means the call won't block main thread)
    /// </summary>
    void ResizePanoAsync(PanoResizeRequest request);
}


/// <summary>
/// Implemented by a class that maintains and manages a login session.
/// </summary>
public interface IAuthenticator
{

    /// <summary> Raised with the login data once authentication has completed.
    /// </summary>
    event Action<LogInData> E_OnAuthenticated;
}

/// <summary>
/// Events raised by a class that handles logging in and renewing the session.
/// </summary>
public interface ILogInHandler
{
    event Action<LogInData> E_LogInSucceed;
    event Action<LogInData> E_LogInFailed;
    event Action<LogInData> E_SessionRenewSucceeded;
    event Action<LogInData> E_SessionRenewFailed;
}

/// <summary>
/// Resizes and compresses the thumbnail located at a thumbnail request.
/// </summary>
public interface IThumbnailPlugin : IDisposable
{
    /// <summary>
    /// Creates a thumbnail for the given request.
    /// </summary>
    /// <returns>Thumbnail path</returns>
    string CreateThumbnail(ThumbnailRequest request);

    /// <summary>
    /// Creates a thumbnail in async way (this means the call won't block main thread)
    /// </summary>
    void CreateThumbnailAsync(ThumbnailRequest request);
}


/// <summary>
/// Provides default event structures that helps project with managing its fading effects and animation timings unanimously.
///
/// For objects using IFader functionalities, it's expected to extend FadeInEvents() or FadeOutEvents(), inside those functions
/// should be some Unity event within invokes is raised. (on timer completion, or by some animation's last frame, etc)
/// </summary>
public interface IFader
{
    UnityEvent OnFadedIn { get; set; }//Each object that implements IFader, has optional unity event to invoke when the object is faded
    UnityEvent OnFadedOut { get; set; }//one for fade in, one for fade out

    void FadeIn();
    void FadeOut();
}


/// <summary>
/// Individual texture loading equivalent to plugin used for Panos.
/// </summary>
public interface ITexturePlugin
{
    /// <summary>
    /// This property should be set in the constructor specifying what features are supported/not supported by the plugin
    /// </summary>
    bool SupportTilledTextures { get; }

    void LoadTexture (string texturePath, string mime, bool useMipmaps, FilterMode filterMode, int anisoLevel, Action<Texture2D> e_onTextureLoaded);

    // This method loads multiple textures and passes them to delegate in parameter "onTextureLoaded",
    // texture at position 0 is a base texture {name}_b.{ext}
    // texture at position 1 is a top mip {name}_t{current tile row}_{current tile col}.{ext}
    // other textures are hi res surface {name}_s{current tile row}_{current tile col}.{ext}
    void LoadTextures(string texturePath, JaltaTec.TextureLoadSettings settings, Action<Texture2D[]> onTextureLoaded);

    void RemoveTexFromGPU(Texture2D texture, string mime);

    /// <summary>
    /// This method should be called once from TextureLoader's Start() before StartTextureAcquiringWorker(). <br/>
    /// Use this method to set up your plugin (i.g. spawn native worker threads and pass pointers to managed code)
    /// </summary>
    void Initialize();

    /// <summary>
    /// This method proxies call to native plugin. Should be called in the Update() loop of TextureLoader, before any calls to Get methods.
    /// Native plugin will unload textures to GPU in its own worker thread.
    /// </summary>
    void Update();

    /// <summary>
    /// Returns progress [0, 1] of current PNG texture being downloaded, parsed and uploaded to GPU.
    /// </summary>
    float GetProgressPNG();

    /// <summary>
    /// Returns progress [0, 1] of current JPG texture being downloaded, parsed and uploaded to GPU.
    /// </summary>
    float GetProgressJPG();

    /// <summary>
    /// Load state is kept separately for each format, like the progress getters. Query the getter
    /// that matches the texture's format.
    /// </summary>
    bool GetIsPanoLoadedPNG();
    bool GetIsPanoLoadedJPG();


    /// <summary>
    /// Readiness is reported per format. A true value for one format says nothing about the other.
    /// </summary>
    bool GetPluginIsReadyJPG();
    bool GetPluginIsReadyPNG();
}

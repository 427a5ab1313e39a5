/*
 * Keeps the app's custom branding sprites and hotspot icons as shared static state, resolved
 * through three tiers: global, project and gallery. OnGallerySelected reloads the parent project's
 * icons only when that project differs from the one already loaded, then loads the gallery's own
 * icons. For each icon the gallery does not define, it falls back to the project sprite, then to
 * the global one. Icons are read from files under the user galleries directory by TextureLoader
 * coroutines, whose callbacks assign the resulting sprites. The wipe methods reset each tier, and
 * RevalidateIcons reapplies the fallback after a project or global sprite changes.
 */
using System.Collections;
using System.Collections.Generic;
using cakeslice;
using UnityEngine;
using JaltaTec.Pano;
using System.IO;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.EventSystems;
using JaltaTec;
public static class CustomContentManager
{
    /// <summary>
    /// Lowest tier of the icon fallback. LoadGlobalSettings and DownloadGlobalSettings replace it
    /// with an empty instance before each download starts.
    /// </summary>
    public static CustomSettings GlobalSettings = new CustomSettings();
    public static string currentProfileId;
    public static bool dlinkUser;

    public static RemoteCustomSettings GlobalSettingsInfo = new RemoteCustomSettings();
    /// <summary>
    /// Starts as null, so every fallback checks IsNull before reading its members. After any
    /// project load or wipe it is a non-null instance.
    /// </summary>
    public static CustomSettings ProjectSettings = null;
    public static RemoteCustomSettings ProjectSettingsInfo = new RemoteCustomSettings();
    /// <summary>
    /// Records which icons the current gallery overrides. RevalidateIcons reads it to decide which
    /// effective sprites it may replace.
    /// </summary>
    public static RemoteCustomSettings GallerySettingsInfo = new RemoteCustomSettings();

    public static RemoteSplashCustomContentInfo DlinkSplashInfo = new RemoteSplashCustomContentInfo();

    /// <summary>
    /// Null at startup and "" after WipeProjectSettings. Either value differs from a real gallery
    /// ParentId, so the next project gallery forces a project load.
    /// </summary>
    public static string loadedProjectId = null;
    public static string loadedGalleryId = null;

    public static Sprite Logo;
    public static Sprite SplashScreen;
    public static Sprite SplashScreenPortrait;
    public static Pano LandingPano;
    public static Sprite Watermark;

    /// <summary>
    /// Warp through FloorplanSpot are the icons in effect for the current gallery, already resolved
    /// across the gallery, project and global tiers.
    /// </summary>
    public static Sprite Warp;
    public static Sprite Warp2;
    public static Sprite ImageSpot;
    public static Sprite InfoSpot;
    public static Sprite VideoSpot;
    public static Sprite FloorplanSpot;
    public static bool HeatmapActivated = false;

    /// <summary>
    /// Resets only the global tier. The effective sprites keep any global sprite already assigned
    /// until WipeLoadedCustomSettings or a new resolution runs.
    /// </summary>
    public static void WipeGlobalSettings()
    {

        GlobalSettings = new CustomSettings();
        GlobalSettingsInfo = new RemoteCustomSettings();

    }
    /// <summary>
    /// Clears the effective sprites and the heatmap flag, but leaves the tier settings intact so a
    /// later gallery load can resolve again.
    /// </summary>
    public static void WipeLoadedCustomSettings()
    {
        Logo = null;
        SplashScreen = null;
        SplashScreenPortrait = null;
        LandingPano = null;
        Watermark = null;
        
        Warp = null;
        ImageSpot = null;
        InfoSpot = null;
        VideoSpot = null;
        FloorplanSpot = null;
        Warp2 = null;
        HeatmapActivated = false;
    }
    /// <summary>
    /// Resets every tier first and then the effective sprites, leaving the manager as it was at
    /// startup.
    /// </summary>
    public static void Wipe()
    {
        WipeGlobalSettings();
        WipeProjectSettings();
        WipeGallerySettings();
        WipeLoadedCustomSettings();
    }

    /// <summary>
    /// Stops at once when no user instance exists, so loadedGalleryId and the sprites stay
    /// unchanged.
    /// </summary>
    public static IEnumerator OnGallerySelected(Gallery gallery)
    {
        if (!UserInfo.HasInstance)
        {
            yield break;
        }

        var galleryDir = Directories.USER_GALLERIES + gallery.Id + "/";
        // A gallery without a parent wipes the project tier, so its missing icons fall straight
        // back to global sprites.
        if (gallery.ParentId.IsNullOrEmpty())
        {
            WipeProjectSettings();

            //Only load gallery icons iff gallery does not have a projectID
            yield return LoadGalleryCustomSettings(gallery.CustomSettingsInfo, galleryDir);
        }
        else
        {
            // Skips the project reload when the same project is already loaded. For example,
            // switching between two galleries of project "p1" loads p1's icons only once.
            if (gallery.ParentId != loadedProjectId)
            {
                // If we have a new Project
                var project = ContentManager.Instance.ProjectLibrary.Get(gallery.ParentId);
                var projectDir = Directories.USER_GALLERIES + project.Id + "/";

                //Only load project icons iff gallery has projectID and projectID not same as currently loaded one
                yield return LoadProjectCustomSettings(project.CustomSettingsInfo, projectDir, project.Id);
            }

            //Only load gallery icons iff gallery has projectID
            yield return LoadGalleryCustomSettings(gallery.CustomSettingsInfo, galleryDir);
        }

        // Set only after all loading finishes, so it still names the previous gallery while the
        // loads are in progress.
        loadedGalleryId = gallery.Id;
    }

    /// <summary>
    /// Starts the load on Coroutiner without waiting. Callers return before the icons are assigned.
    /// </summary>
    public static void ReloadGalleryIcons(Gallery gallery)
    {
        if (!gallery.IsNull())
        {
            Coroutiner.RunCoroutine(CustomContentManager.OnGallerySelected(gallery));
        }
    }

    /// <summary>
    /// Unlike DownloadGlobalSettings, the remote descriptors come from the caller rather than from
    /// the user profile and deep link.
    /// </summary>
    public static void LoadGlobalSettings(RemoteCustomSettings newGlobalSettings, RemoteSplashCustomContentInfo newDlinkSettings)
    {
        GlobalSettings = new CustomSettings();
        GlobalCustomContentDownloader.DownloadCustomContent(newGlobalSettings, newDlinkSettings);
    }

    /// <summary>
    /// Without a user instance, an empty descriptor is passed, so no global content is described.
    /// The deep-link descriptor is passed either way.
    /// </summary>
    public static void DownloadGlobalSettings()
    {
        RemoteCustomSettings remoteSettings = new RemoteCustomSettings();
        if (UserInfo.HasInstance)
        {
            remoteSettings = UserInfo.Instance.ProfileInfo;
        }

        GlobalSettings = new CustomSettings();

        RemoteSplashCustomContentInfo remoteDlinkSettings = DeepLink.DlinkCustomSettings;

        GlobalCustomContentDownloader.DownloadCustomContent(remoteSettings, remoteDlinkSettings);
    }

    /// <summary>
    /// A null descriptor is treated as empty, so every icon falls back. Each file path is
    /// galleryDir plus the content Id; gallery "g1" with Warp Id "w" reads USER_GALLERIES + "g1/w".
    /// </summary>
    public static IEnumerator LoadGalleryCustomSettings(RemoteCustomSettings galleryCustomSettingInfo, string galleryDir)
    {
        galleryCustomSettingInfo = galleryCustomSettingInfo.IsNull()? new RemoteCustomSettings() : galleryCustomSettingInfo;
        // Stored before loading so RevalidateIcons later skips the icons this gallery overrides.
        GallerySettingsInfo = galleryCustomSettingInfo;
        if (galleryCustomSettingInfo.Warp != null)
        {
            yield return LoadGalleryIcon(galleryDir + galleryCustomSettingInfo.Warp?.Id, CustomSettingsElements.WARP);
        }
        else
        {
            // Fallback rule shared by all five icons: use the project sprite when a project is
            // loaded and has one, otherwise use the global sprite, which may itself be null.
            Warp = (ProjectSettings.IsNull() || ProjectSettings.Warp.IsNull()) ? GlobalSettings.Warp : ProjectSettings.Warp;
        }
        if (galleryCustomSettingInfo.InfoSpot != null)
        {
            yield return LoadGalleryIcon(galleryDir + galleryCustomSettingInfo.InfoSpot?.Id, CustomSettingsElements.INFOSPOT);
        }
        else
        {
            InfoSpot = (ProjectSettings.IsNull() || ProjectSettings.InfoSpot.IsNull()) ? GlobalSettings.InfoSpot : ProjectSettings.InfoSpot;
        }
        if (galleryCustomSettingInfo.ImageSpot != null)
        {
            yield return LoadGalleryIcon(galleryDir + galleryCustomSettingInfo.ImageSpot?.Id, CustomSettingsElements.IMAGESPOT);
        }
        else
        {
            ImageSpot = (ProjectSettings.IsNull() || ProjectSettings.ImageSpot.IsNull()) ? GlobalSettings.ImageSpot : ProjectSettings.ImageSpot;
        }
        if (galleryCustomSettingInfo.VideoSpot != null)
        {
            yield return LoadGalleryIcon(galleryDir + galleryCustomSettingInfo.VideoSpot?.Id, CustomSettingsElements.VIDEOSPOT);
        }
        else
        {
            VideoSpot = (ProjectSettings.IsNull() || ProjectSettings.VideoSpot.IsNull()) ? GlobalSettings.VideoSpot : ProjectSettings.VideoSpot;
        }
        if (galleryCustomSettingInfo.FloorplanSpot != null)
        {
            yield return LoadGalleryIcon(galleryDir + galleryCustomSettingInfo.FloorplanSpot?.Id, CustomSettingsElements.FLOORPLANSPOT);
        }
        else
        {
            FloorplanSpot = (ProjectSettings.IsNull() || ProjectSettings.FloorplanSpot.IsNull()) ? GlobalSettings.FloorplanSpot : ProjectSettings.FloorplanSpot;
        }
    }

    /// <summary>
    /// Recomputes only the icons the current gallery does not override, so a changed project or
    /// global sprite reaches the effective icons. Gallery-loaded sprites are left as they are.
    /// </summary>
    public static void RevalidateIcons()
    {
        if (GallerySettingsInfo.Warp == null)
        {
            Warp = (ProjectSettings.IsNull() || ProjectSettings.Warp.IsNull()) ? GlobalSettings.Warp : ProjectSettings.Warp;
        }
        if (GallerySettingsInfo.InfoSpot == null)
        {
            InfoSpot = (ProjectSettings.IsNull() || ProjectSettings.InfoSpot.IsNull()) ? GlobalSettings.InfoSpot : ProjectSettings.InfoSpot;
        }
        if (GallerySettingsInfo.ImageSpot == null)
        {
            ImageSpot = (ProjectSettings.IsNull() || ProjectSettings.ImageSpot.IsNull()) ? GlobalSettings.ImageSpot : ProjectSettings.ImageSpot;
        }
        if (GallerySettingsInfo.VideoSpot == null)
        {
            VideoSpot = (ProjectSettings.IsNull() || ProjectSettings.VideoSpot.IsNull()) ? GlobalSettings.VideoSpot : ProjectSettings.VideoSpot;
        }
        if (GallerySettingsInfo.FloorplanSpot == null)
        {
            FloorplanSpot = (ProjectSettings.IsNull() || ProjectSettings.FloorplanSpot.IsNull()) ? GlobalSettings.FloorplanSpot : ProjectSettings.FloorplanSpot;
        }
    }

    /// <summary>
    /// ProjectSettings is replaced with an empty instance first, so icons the project does not
    /// define stay null and the gallery fallback reaches the global sprites.
    /// </summary>
    public static IEnumerator LoadProjectCustomSettings(RemoteCustomSettings projectCustomSettingInfo, string projectDir, string projectId)
    {
        ProjectSettingsInfo =  ( projectCustomSettingInfo.IsNull() )? new RemoteCustomSettings() : projectCustomSettingInfo;
        // Reassigns the parameter to the non-null value so the member checks below cannot
        // dereference null.
        projectCustomSettingInfo = ProjectSettingsInfo;
        ProjectSettings = new CustomSettings();
        if (projectCustomSettingInfo.Warp != null)
        {
            yield return LoadProjectIcon(projectDir + projectCustomSettingInfo.Warp?.Id, CustomSettingsElements.WARP);
        }
        if (projectCustomSettingInfo.InfoSpot != null)
        {
            yield return LoadProjectIcon(projectDir + projectCustomSettingInfo.InfoSpot?.Id, CustomSettingsElements.INFOSPOT);
        }
        if (projectCustomSettingInfo.ImageSpot != null)
        {
            yield return LoadProjectIcon(projectDir + projectCustomSettingInfo.ImageSpot?.Id, CustomSettingsElements.IMAGESPOT);
        }
        if (projectCustomSettingInfo.VideoSpot != null)
        {
            yield return LoadProjectIcon(projectDir + projectCustomSettingInfo.VideoSpot?.Id, CustomSettingsElements.VIDEOSPOT);
        }
        if (projectCustomSettingInfo.FloorplanSpot != null)
        {
            yield return LoadProjectIcon(projectDir + projectCustomSettingInfo.FloorplanSpot?.Id, CustomSettingsElements.FLOORPLANSPOT);
        }
        // Set last. If the coroutine is stopped partway, the next gallery of this project reloads
        // it.
        loadedProjectId = projectId;
    }

    /// <summary>
    /// Reloads one project icon from the given path while ProjectSettingsInfo still lists it, and
    /// otherwise clears that project sprite. It changes only the project tier, so the effective
    /// sprites change only after RevalidateIcons. ContentType values not listed do nothing.
    /// </summary>
    public static IEnumerator ReloadProjectCustomSettingsElement(ContentType element, string path)
    {
        switch (element)
        {
            case ContentType.WarpIcon:
                if (!ProjectSettingsInfo.Warp.IsNull())
                {
                    yield return LoadProjectIcon(path, CustomSettingsElements.WARP);
                }
                else
                {
                    ProjectSettings.Warp = null;
                }
                break;

            case ContentType.InfoSpotIcon:
                if (!ProjectSettingsInfo.InfoSpot.IsNull())
                {
                    yield return LoadProjectIcon(path, CustomSettingsElements.INFOSPOT);
                }
                else
                {
                    ProjectSettings.InfoSpot = null;
                }
                break;

            case ContentType.ImageSpotIcon:
                if (!ProjectSettingsInfo.ImageSpot.IsNull())
                {
                    yield return LoadProjectIcon(path, CustomSettingsElements.IMAGESPOT);
                }
                else
                {
                    ProjectSettings.ImageSpot = null;
                }
                break;

            case ContentType.VideoSpotIcon:
                if (!ProjectSettingsInfo.VideoSpot.IsNull())
                {
                    yield return LoadProjectIcon(path, CustomSettingsElements.VIDEOSPOT);
                }
                else
                {
                    ProjectSettings.VideoSpot = null;
                }
                break;

            case ContentType.FloorplanSpotIcon:
                if (!ProjectSettingsInfo.FloorplanSpot.IsNull())
                {
                    yield return LoadProjectIcon(path, CustomSettingsElements.FLOORPLANSPOT);
                }
                else
                {
                    ProjectSettings.FloorplanSpot = null;
                }
                break;
        }
    }

    /// <summary>
    /// Leaves a non-null empty ProjectSettings, so fallbacks read global sprites instead of testing
    /// for null. The "" id makes any later project count as new.
    /// </summary>
    public static void WipeProjectSettings()
    {
        loadedProjectId = "";
        ProjectSettings = new CustomSettings();
        ProjectSettingsInfo = new RemoteCustomSettings();
    }
    public static void WipeGallerySettings()
    {
        GallerySettingsInfo = new RemoteCustomSettings();
    }

    /// <summary>
    /// Assigns the effective sprite directly from the loader's callback, overriding any fallback.
    /// Elements not listed in the switch load nothing.
    /// </summary>
    public static IEnumerator LoadGalleryIcon(string path, CustomSettingsElements element)
    {

        var exist = File.Exists(path);
        switch (element)
            {
                case CustomSettingsElements.WARP:
                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => Warp = tex.GetSprite());
                    break;
                case CustomSettingsElements.INFOSPOT:

                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => InfoSpot = tex.GetSprite());
                    break;
                case CustomSettingsElements.IMAGESPOT:

                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => ImageSpot = tex.GetSprite());
                    break;
                case CustomSettingsElements.VIDEOSPOT:

                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => VideoSpot = tex.GetSprite());
                    break;
                case CustomSettingsElements.FLOORPLANSPOT:

                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => FloorplanSpot = tex.GetSprite());
                    break;
            }
    }

    /// <summary>
    /// Writes into ProjectSettings, so ProjectSettings must be non-null first.
    /// LoadProjectCustomSettings and WipeProjectSettings both guarantee this, and
    /// ReloadProjectCustomSettingsElement relies on one of them having run.
    /// </summary>
    public static IEnumerator LoadProjectIcon(string path, CustomSettingsElements element)
    {

        var exist = File.Exists(path);
        switch (element)
            {
                case CustomSettingsElements.WARP:
                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => ProjectSettings.Warp = tex.GetSprite());
                    break;
                case CustomSettingsElements.INFOSPOT:

                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => ProjectSettings.InfoSpot = tex.GetSprite());
                    break;
                case CustomSettingsElements.IMAGESPOT:

                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => ProjectSettings.ImageSpot = tex.GetSprite());
                    break;
                case CustomSettingsElements.VIDEOSPOT:

                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => ProjectSettings.VideoSpot = tex.GetSprite());
                    break;
                case CustomSettingsElements.FLOORPLANSPOT:

                    yield return TextureLoader.Instance.LoadTextureFromFileCoroutine(path, false, false, UnityEngine.FilterMode.Trilinear, 0, (tex) => ProjectSettings.FloorplanSpot = tex.GetSprite());
                    break;
            }
    }
}
/// <summary>
/// Describes deep-link splash content: logo, splash images, landing pano and watermark, plus tour
/// id, content URL and timestamp strings that default to "" rather than null.
/// </summary>
public class RemoteSplashCustomContentInfo
{
    public ContentInfo? Logo;
    public ContentInfo? SplashScreen;
    public ContentInfo? SplashScreenPortrait;
    public ContentInfo? LandingPano;
    public ContentInfo? Watermark;
    public string tourId = "";
    public string ContentUrl = "";
    public string Timestamp = "";
}

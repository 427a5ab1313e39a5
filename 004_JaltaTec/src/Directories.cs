/*
 * Builds the app's content folder paths under Unity's persistent data path and creates any missing
 * folders the first time the class is touched. Every path ends in "/", so callers append an id or
 * file name directly, as in USER_GALLERIES + Id + "/". Two properties are recomputed on each read
 * instead of being fixed at startup: the per-user gallery folder and the desktop folder.
 */
using System;

using UnityEngine;
using Directory = System.IO.Directory;

/// <summary>
/// Contains predefined folder for contents.
/// Also initializes the default content folders.
/// </summary>
public static class Directories
{
    static Directories()
    {
        THUMBNAILS = Application.persistentDataPath + "/Thumbnails/";
        PANOS = Application.persistentDataPath + "/Panos/";
        REMOTE_GALLERIES_BASE = Application.persistentDataPath + "/Remote/";
        PACKAGES = Application.persistentDataPath + "/Packages/";
        GDRIVE_PANOS = Application.persistentDataPath + "/GDrive/";
        USER_PROFILES = Application.persistentDataPath + "/UserProfile/";
        HEATMAPS = Application.persistentDataPath + "/Heatmaps/";
        KAFKA_CACHE_DIR = Application.persistentDataPath + "/Temp/Cache/";

        // Any IO failure is swallowed, so the path fields are still set but some folders may not
        // exist afterwards.
        try
        {
            if (!Directory.Exists(THUMBNAILS)) Directory.CreateDirectory(THUMBNAILS);

            if (!Directory.Exists(PANOS)) Directory.CreateDirectory(PANOS);

            if (!Directory.Exists(REMOTE_GALLERIES_BASE)) Directory.CreateDirectory(REMOTE_GALLERIES_BASE);

            if (!Directory.Exists(PACKAGES)) Directory.CreateDirectory(PACKAGES);

            if (!Directory.Exists(GDRIVE_PANOS)) Directory.CreateDirectory(GDRIVE_PANOS);

            if (!Directory.Exists(USER_PROFILES)) Directory.CreateDirectory(USER_PROFILES);

            if (!Directory.Exists(HEATMAPS)) Directory.CreateDirectory(HEATMAPS);

            if (!Directory.Exists(KAFKA_CACHE_DIR)) Directory.CreateDirectory(KAFKA_CACHE_DIR);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    public static readonly string THUMBNAILS;

    public static readonly string PANOS;

    public static readonly string REMOTE_GALLERIES_BASE;

    public static readonly string PACKAGES;

    /// <summary>
    ///     The Google Drive folder
    /// </summary>
    public static readonly string GDRIVE_PANOS;

    public static readonly string USER_PROFILES;

    public static readonly string HEATMAPS;

    public static readonly string KAFKA_CACHE_DIR;

    public static string USER_GALLERIES
    {
        // With a current user named "x" this gives ".../Remote/x/"; with no user instance it falls
        // back to the shared ".../Remote/".
        get { return REMOTE_GALLERIES_BASE + (UserInfo.HasInstance ? UserInfo.Instance.Name + "/" : ""); }
    }

    /// <summary>
    /// Backslashes are turned into forward slashes to match the other paths, and a trailing "/" is
    /// added.
    /// </summary>
    public static string PUBLIC_SPACE => Environment.GetFolderPath(Environment.SpecialFolder.Desktop).Replace('\\', '/') + "/";
}

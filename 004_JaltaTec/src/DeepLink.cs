/*
 * Turns a deep link or invite URI into the gallery data it names and keeps the result in static
 * state that other code reads through IsSet, UserInfo, ViewableId and E_Set. Links arrive fresh,
 * through SetFresh or an invite, or are reloaded from PlayerPrefs when an invite resolves with no
 * URI. Both coroutine paths log out, fetch galleries JSON into TempJsonPath, refuse free-tier
 * owners other than the public id "jaltaTec", then fill the state and raise E_Set.
 * IsResolvingDeeplink lets only one resolution run at a time. For premium users the link and a
 * stack of gallery queries are saved in PlayerPrefs, which Wipe and RemoveLock clear before
 * quitting.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using System.Collections;
using System.Threading.Tasks;
using JaltaTec;
using JaltaTec.Pano;
using System.Collections.Generic;

/// <summary>
/// A bridge to handle deeplink from server
/// </summary>
public static class DeepLink
{
    /// <summary>
    /// Holds the absolute URI of the last deep link kept for a premium user; RefreshCachedDeeplink
    /// reloads from it, and UpdateStack, ClearIfNotLocked, Wipe and RemoveLock remove it.
    /// </summary>
    private   static readonly string          PREFS_KEY = "dLink";
    /// <summary>
    /// Holds a JSON array of GalleriesJsonQuery, newest first, written by SetStackedQueries and
    /// read by GetStackedQueries.
    /// </summary>
    private   static readonly string          STACKED_QUERIES_KEY = "dLinkQueries";
    /// <summary>
    /// Every resolution overwrites this single file with the latest galleries JSON;
    /// LoadCachedDeeplink and GetStackedQueries read it back, and Wipe removes it along with the
    /// Temp folder.
    /// </summary>
    public    static readonly string          TempJsonPath = Application.persistentDataPath + "/Temp/temp";
    private   static          Uri             m_deepLink;
    private   static          bool            _initialized;
    /// <summary>
    /// True while a resolution coroutine runs; SetFresh drops new links meanwhile instead of
    /// queueing them.
    /// </summary>
    public    static          bool            IsResolvingDeeplink        {    get;    private set;    }
    public    static          bool            InviteStatusResolved       {    get;    private set;    }
    public    static          bool            IsSet                      {    get;    private set;    }
    public    static          bool            IsFresh                    {    get;    private set;    }
    public    static          UserInfo        UserInfo                   {    get;    private set;    }
    /// <summary>
    /// -1 after a success or a non-HTTP failure; otherwise the HTTP status of the last failed
    /// galleries request, e.g. 404.
    /// </summary>
    public    static          int             errNumber                  = -1;
    /// <summary>
    /// Set true only when a cached link auto-selects a single gallery; nothing in this class sets
    /// it back to false.
    /// </summary>
    public    static          bool            ShouldCheckSyncBeforeEnter = false;

    /// <summary>
    /// Raised after a link is applied, and also by ClearIfNotLocked when it clears one.
    /// </summary>
    public    static event Action E_Set;

    private static string _viewableId;
    public static string ViewableId
    {
        get { return _viewableId; }
        private set { _viewableId = value; }
    }

    /// <summary>
    /// Null when no link is set.
    /// </summary>
    public static string AbsoluteUrl    => m_deepLink?.AbsoluteUri;
    /// <summary>
    /// Set by any 4xx response in ResolveDeeplink and never reset here, so after one such error
    /// LoadCachedDeeplink and SetFreshDeeplink stop auto-selecting a gallery for the rest of the
    /// run.
    /// </summary>
    public static bool DoNotAutoEnterTour { get; private set; }

    public static RemoteSplashCustomContentInfo DlinkCustomSettings;

    public static void Initialize()
    {
        // Guards against subscribing OnInviteResponse twice.
        if (_initialized)
        {
            return;
        }
        _initialized = true;

        FirebaseInvitesController.SubscribeToInviteStatusResolved(OnInviteResponse);
    }

    /// <summary>
    /// Calls to this method are compiled away unless UNITY_STANDALONE is defined, so on other
    /// platforms only the Firebase subscription reaches OnInviteResponse.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_STANDALONE")]
    public static void SetWindowsInviteResponseStatus(Uri inviteUri)
    {
        OnInviteResponse(inviteUri);
    }

    private static void OnInviteResponse(Uri inviteUri)
    {

        // Only the first invite outcome counts; later ones are ignored.
        if (InviteStatusResolved)
        {
            return;
        }

        // A null URI means there is no invite link, so the link cached from an earlier premium
        // session, if any, is reloaded instead; InviteStatusResolved is set either way, even when
        // nothing is cached.
        if (inviteUri == null)
        {
            RefreshCachedDeeplink();
        }
        else
        {
            // isInvite true makes the activation log as a magic link.
            SetFresh(inviteUri, true);
        }

        InviteStatusResolved = true;
    }

    private static void RefreshCachedDeeplink()
    {
        string cachedLink = PlayerPrefs.GetString(PREFS_KEY);
        if (string.IsNullOrEmpty(cachedLink))
        {
            return;
        }
        // Set before the coroutine starts so SetFresh calls are dropped until the cached reload
        // finishes.
        IsResolvingDeeplink = true;
        LogInData.RemoveFromPrefs();
        Coroutiner.RunCoroutine(RefreshCachedDeeplinkCoroutine(new Uri(cachedLink)));
    }
    

    private static IEnumerator RefreshCachedDeeplinkCoroutine(Uri cachedDeepLink)
    {
        // ResolveDeeplink rewrites TempJsonPath and LoadCachedDeeplink then reads that file, not
        // the task result; if resolution failed, an older file left there is read if present, and
        // a missing file makes the read throw so nothing is set.
        var resolutionTask = ResolveDeeplink(cachedDeepLink);
        yield return resolutionTask.AsIEnumerator();
        yield return null;
        LoadCachedDeeplink();
        IsResolvingDeeplink = false;
    }

    private static void LoadCachedDeeplink()
    {
        string cachedLink = PlayerPrefs.GetString(PREFS_KEY);
        string galleryId = "";
        string projectId = "";
        if (string.IsNullOrEmpty(cachedLink))
        {
            return;
        }

        // Any exception here, such as a missing file, bad JSON or null UserInfo, returns silently
        // with IsSet unchanged; the calling coroutine still clears IsResolvingDeeplink.
        try
        {
            RemoteData remoteData = JsonConvert.DeserializeObject<RemoteData>(File.ReadAllText(TempJsonPath));
            // Links owned by a free-tier account are refused with an error dialog, except for the
            // public id "jaltaTec".
            if (remoteData.UserInfo.UserTier.Equals("free", StringComparison.OrdinalIgnoreCase) && !remoteData.UserInfo.PublicId.Equals("jaltaTec"))
            {
                ErrorCanvasController.ShowMCError("Requested tour belongs to free user account and can not be downloaded");
                return;
            }
            else
            {
                if (!DoNotAutoEnterTour)
                {
                    // Projects?.Count == 0 is false when Projects is null, so auto-selection needs
                    // a present, empty project list and exactly one gallery: 0 projects and 1
                    // gallery selects it, 0 projects and 2 galleries selects nothing.
                    if (remoteData.Projects?.Count == 0)
                    {
                        if (remoteData.Galleries?.Count == 1)
                        {
                            ViewableId = remoteData.Galleries[0].Id;
                            galleryId = ViewableId;
                            ShouldCheckSyncBeforeEnter = true;
                        }
                    }
                }
                if (remoteData.Projects?.Count == 1)
                {
                    projectId = remoteData.Projects[0].Id;
                }
                UserInfo = remoteData.UserInfo;
                DlinkCustomSettings = remoteData.GetDlinkCustomSettings();
                // Only the cached path passes the splash settings on to CustomContentManager.
                CustomContentManager.DlinkSplashInfo = DlinkCustomSettings;
            }
        }
        catch (Exception)
        {
            return;
        }

        m_deepLink = new Uri(cachedLink);
        // IsFresh stays false on this path, which ClearIfNotLocked uses to tell a reloaded link
        // from a freshly resolved one.
        IsSet = true;
        LogDeeplinkActivated(true, galleryId, projectId, false, m_deepLink.ToString());
        LogInData.RemoveFromPrefs();
        E_Set.InvokeIfNotNull();
    }

    public static void SetFresh(Uri freshDeepLink, bool isInvite = false)
    {
        // A link arriving while another is being resolved is dropped, not queued.
        if (IsResolvingDeeplink)
        {
            return;
        }
        IsResolvingDeeplink = true;
        LogInData.RemoveFromPrefs();
        Coroutiner.RunCoroutine(SetFreshDeeplink(freshDeepLink, isInvite));
    }

    /// <summary>
    /// Applies galleries JSON the caller already fetched and parsed: no network call, no
    /// DoNotAutoEnterTour check, no activation log, and IsResolvingDeeplink is left untouched.
    /// </summary>
    public static void SetResolvedFreshLink(Uri freshDeeplink, string json, RemoteData remoteData)
    {
        if (remoteData.UserInfo.UserTier.Equals("free", StringComparison.OrdinalIgnoreCase) && !remoteData.UserInfo.PublicId.Equals("jaltaTec"))
        {
            ErrorCanvasController.ShowMCError("Requested tour belongs to free user account and can not be downloaded");
            return;
        }
        else
        {
            m_deepLink = freshDeeplink;
            var directoryName = Path.GetDirectoryName(TempJsonPath);
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            // Writing the JSON here keeps TempJsonPath in step with the applied link, as
            // ResolveDeeplink does on the coroutine paths.
            File.WriteAllText(TempJsonPath, json);
            if (remoteData.Projects?.Count == 0)
            {
                if (remoteData.Galleries?.Count == 1)
                {
                    ViewableId = remoteData.Galleries[0].Id;
                    string galleryId = ViewableId;
                }
            }
            // When the link carries projects and a gallery is already open, that selection is
            // dropped and base content is reloaded.
            if (remoteData.Projects?.Count > 0 && ContentManager.HasInstance && ContentManager.Instance.SelectedGallery != null)
            {
                ViewableId = null;
                ContentManager.Instance.LoadBaseContent();
            }
            if (remoteData.Projects?.Count == 1)
            {
                string projectId = remoteData.Projects[0].Id;
            }
            // UserInfo must be assigned before UpdateStack, which reads UserInfo.IsPremium and
            // m_deepLink.
            UserInfo = remoteData.UserInfo.Clone();
            UserInfo.Source = UserInfo.UserInfoSource.Deeplink;
            DlinkCustomSettings = remoteData.GetDlinkCustomSettings();
            UpdateStack();
            IsFresh = true;
            IsSet = true;
            LogInData.RemoveFromPrefs();
            E_Set.InvokeIfNotNull();
        }
    }

    private static IEnumerator SetFreshDeeplink(Uri deeplink, bool isInvite)
    {
        var resolutionTask = ResolveDeeplink(deeplink);
        yield return resolutionTask.AsIEnumerator();
        string galleryId = "";
        string projectId = "";
        // Null means the request or parsing failed; state from an earlier link is kept as it was.
        var remoteData = resolutionTask.Result;
        if (remoteData == null)
        {
            IsResolvingDeeplink = false;
            yield break;
        }

        yield return Awaiters.EndOfFrame;

        if (remoteData.UserInfo.UserTier.Equals("free", StringComparison.OrdinalIgnoreCase) && !remoteData.UserInfo.PublicId.Equals("jaltaTec"))
        {
            ErrorCanvasController.ShowMCError("Requested tour belongs to free user account and can not be downloaded");
            IsResolvingDeeplink = false;
            yield break;
        }
        else
        {
            m_deepLink = deeplink;
            if (!DoNotAutoEnterTour)
            {
                if (remoteData.Projects?.Count == 0)
                {
                    if (remoteData.Galleries?.Count == 1)
                    {
                        ViewableId = remoteData.Galleries[0].Id;
                        galleryId = ViewableId;
                    }
                }
            }

            if (remoteData.Projects?.Count == 1)
            {
                projectId = remoteData.Projects[0].Id;
            }
            // The clone is tagged as coming from a deep link before it is published, so readers
            // never see an untagged copy.
            var tempUserInfo = remoteData.UserInfo.Clone();
            tempUserInfo.Source = UserInfo.UserInfoSource.Deeplink;
            UserInfo = tempUserInfo;
            DlinkCustomSettings = remoteData.GetDlinkCustomSettings();
            UpdateStack();
            IsFresh = true;
            IsSet = true;
            // Cleared before E_Set is raised, so handlers may start another SetFresh.
            IsResolvingDeeplink = false;
            // With cached false this logs only for invites; a plain fresh link logs no event.
            LogDeeplinkActivated(false, galleryId, projectId, isInvite, m_deepLink.ToString());
            LogInData.RemoveFromPrefs();
            E_Set.InvokeIfNotNull();
        }
    }

    private static async Task<RemoteData> ResolveDeeplink(Uri deeplink)
    {
        try
        {
            // Each resolution first logs out through PortalAPI, then requests galleries for the
            // query built from the link.
            await PortalAPI.Logout();

            string jsonText = await PortalAPI.GetGalleriesJSON(new GalleriesJsonQuery(deeplink));
            var directoryName = Path.GetDirectoryName(TempJsonPath);
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            // The raw JSON is written before parsing, so a response that fails to parse still
            // replaces the temp file.
            File.WriteAllText(TempJsonPath, jsonText);

            await Awaiters.EndOfFrame;

            
            errNumber = -1;
            return JsonConvert.DeserializeObject<RemoteData>(jsonText);
        }
        catch (HttpResponseException ex)
        {
            errNumber = (int) ex.StatusCode;
           
            // Example: 404 gives errNumber 404 and turns off auto-entry; 503 gives errNumber 503
            // and leaves the flag as it is.
            if (ex.StatusCode >= 400 && ex.StatusCode < 500)
            {
                DoNotAutoEnterTour = true;
            }
            
           
            await Awaiters.EndOfFrame;
            
            return null;
        }
        catch (Exception)
        {
            // Non-HTTP failures, including JSON parse errors, also return null but reset errNumber
            // to -1.
            errNumber = -1;
            
            await Awaiters.EndOfFrame;

            return null;
        }
    }

    private static void LogDeeplinkActivated(bool cached, string galleryId, string projectId, bool isInvite, string deeplink)
    {
        // An invite takes precedence over cached; when both are false no event is logged.
        if (isInvite)
        {
            KafkaAPI.LogEvent(new KafkaEvents.MagicLinkActivated(deeplink, galleryId, projectId));
            return;
        }
        if (cached)
        {
            KafkaAPI.LogEvent(new KafkaEvents.CachedDeeplinkLoaded(deeplink, galleryId, projectId));
            return;
        }
    }

    private static void ClearIfNotLocked(bool force = false)
    {
        if (!IsSet)
        {
            return;
        }
        // Clears when forced, or when a non-premium user's link was reloaded rather than freshly
        // resolved; a premium or fresh link stays unless forced.
        if (force || (!UserInfo.IsPremium && !IsFresh))
        {
            PlayerPrefs.DeleteKey(PREFS_KEY);
            PlayerPrefs.Save();
            UserInfo = null;
            DlinkCustomSettings = null;
            E_Set.InvokeIfNotNull();
            // Also removes the dLinkTemp folder under Remote.
            if (Directory.Exists(Application.persistentDataPath + "/Remote/dLinkTemp"))
            {
                Directory.Delete(Application.persistentDataPath + "/Remote/dLinkTemp", true);
            }
            IsSet = false;
            IsFresh = false;
            m_deepLink = null;
            ViewableId = null;
        }
    }
    
    private static void UpdateStack()
    {
        // Only premium users keep the link for later runs; for others the saved link is removed,
        // while the stacked queries are left as they are.
        if (UserInfo.IsPremium)
        {
            PlayerPrefs.SetString(PREFS_KEY, m_deepLink.AbsoluteUri);
            GalleriesJsonQuery galleriesJsonQuery = new GalleriesJsonQuery(m_deepLink);
            // A stackable query joins the existing stack; any other query replaces the whole stack
            // with itself.
            if (galleriesJsonQuery.MagicLinkStackable)
            {
                AddQueryToStack(galleriesJsonQuery);
            }
            else
            {
                SetStackedQueries(new List<GalleriesJsonQuery> { galleriesJsonQuery });
            }
        }
        else
        {
            PlayerPrefs.DeleteKey(PREFS_KEY);
        }
        // This one save also persists what SetStackedQueries wrote, since that method does not
        // save.
        PlayerPrefs.Save();
    }

    public static List<GalleriesJsonQuery> GetStackedQueries()
    {
        // Besides returning the stack, this copies TempJsonPath into USER_GALLERIES as "<Id>.json"
        // when an entry matches ViewableId, or as "<SharePublicId>.json" when the first entry is a
        // Project share; existing copies are never overwritten.
        string stackedQueriesJson = PlayerPrefs.GetString(STACKED_QUERIES_KEY, "");
        if (!stackedQueriesJson.IsNullOrEmpty())
        {
            List<GalleriesJsonQuery> deserializeObject = null;
            try
            {
                deserializeObject = JsonConvert.DeserializeObject<List<GalleriesJsonQuery>>(stackedQueriesJson);
                if (deserializeObject.Count > 0 && !ViewableId.IsNullOrEmpty())
                {
                    GalleriesJsonQuery galleriesJsonQuery = deserializeObject.Find((GalleriesJsonQuery p) => p.Id.Equals(ViewableId));
                    if (!galleriesJsonQuery.IsNull() && File.Exists(TempJsonPath))
                    {
                        string fileName = galleriesJsonQuery.Id + ".json";
                        string destFileName = Directories.USER_GALLERIES + fileName;
                        if (!File.Exists(destFileName))
                        {
                            File.Copy(TempJsonPath, destFileName);
                        }
                    }

                }
                else if (deserializeObject[0].ShareType.Equals("Project") && !deserializeObject[0].SharePublicId.IsNull() && File.Exists(TempJsonPath))
                {
                    string fileName = deserializeObject[0].SharePublicId + ".json";
                    string destFileName = Directories.USER_GALLERIES + fileName;
                    if (!File.Exists(destFileName))
                    {
                        File.Copy(TempJsonPath, destFileName);
                    }
                }


                return deserializeObject;
            }
            catch (Exception)
            {
                // An exception after parsing still returns the parsed list; a parse failure, or
                // JSON "null" failing at Count, falls through to a new empty list.
                if (deserializeObject != null)
                {
                    return deserializeObject;
                }
            }
        }
        return new List<GalleriesJsonQuery>(0);
    }

    private static void SetStackedQueries(List<GalleriesJsonQuery> queries)
    {
        // Null removes the key; nothing is saved to disk here.
        if (queries == null)
        {
            PlayerPrefs.DeleteKey(STACKED_QUERIES_KEY);
            return;
        }
        string value = JsonConvert.SerializeObject(queries);
        PlayerPrefs.SetString(STACKED_QUERIES_KEY, value);
    }

    private static void AddQueryToStack(GalleriesJsonQuery query)
    {
        List<GalleriesJsonQuery> list = GetStackedQueries();
        // Reading the stack may copy files as a side effect. Only the first entry with the same Id
        // is removed, then the query goes to the front: stack [A, B, C] plus B gives [B, A, C].
        GalleriesJsonQuery galleriesJsonQuery = list.Find((GalleriesJsonQuery q) => q.Id == query.Id);
        if (galleriesJsonQuery != null)
        {
            list.Remove(galleriesJsonQuery);
        }
        list.Insert(0, query);
        SetStackedQueries(list);
    }

    public static void Wipe()
    {
        // If clearing any stored key throws, Wipe returns before deleting files or quitting.
        try
        {
            PlayerPrefs.DeleteKey(UserAuthenticator.SESSION_ID_PREFS_KEY);
            PlayerPrefs.DeleteKey(UserAuthenticator.AUTH_PROVIDER_KEY);
            UserInfo.Set(null);
            LogInData.RemoveFromPrefs();
            PlayerPrefs.DeleteKey(PREFS_KEY);
            PlayerPrefs.DeleteKey(STACKED_QUERIES_KEY);
            ZPlayerPrefs.DeleteAll();           
            PlayerPrefs.Save();
            ZPlayerPrefs.Save();
		}
		catch (Exception e)
		{
            return;
		}

        if (File.Exists(DebugCredentials.GATEWAY_DEV_SETTING_FILE))
        {
            File.Delete(DebugCredentials.GATEWAY_DEV_SETTING_FILE);
        }


        string remoteFolder = Application.persistentDataPath + "/Remote";
        if (Directory.Exists(remoteFolder))
        {
            // Files are deleted one at a time with failures ignored, so one file that cannot be
            // deleted does not stop the rest before the folder itself is removed.
            foreach (string gallery in Directory.GetFiles(remoteFolder, "*", SearchOption.AllDirectories))
            {
                try
                {
                    File.Delete(gallery);
                }
                catch (Exception e)
                {
                    
                }
            }
        }
        try
        {
            if (Directory.Exists(remoteFolder))
            {
                Directory.Delete(remoteFolder, true);
            }

            // Temp is the folder that holds TempJsonPath.
            remoteFolder = Application.persistentDataPath + "/Temp";
            if (Directory.Exists(remoteFolder))
            {
                Directory.Delete(remoteFolder, true);
            }

            remoteFolder = Application.persistentDataPath + "/UserProfile";
            if (Directory.Exists(remoteFolder))
            {
                Directory.Delete(remoteFolder, true);
            }
        }
        catch (Exception e)
        {
            
        }
        
        // Application.Quit has no effect in the Unity editor.
        Application.Quit();
    }

    public static void RemoveLock()
    {
        // Does nothing unless a link is set; unlike Wipe it keeps the stacked queries and the
        // files on disk before quitting.
        if (!IsSet)
        {
            return;
        }
        PlayerPrefs.DeleteKey(UserAuthenticator.SESSION_ID_PREFS_KEY);
        PlayerPrefs.DeleteKey(UserAuthenticator.AUTH_PROVIDER_KEY);
        UserInfo.Set(null);
        LogInData.RemoveFromPrefs();
        PlayerPrefs.DeleteKey(PREFS_KEY);
        PlayerPrefs.Save();
        ZPlayerPrefs.DeleteAll();
        ZPlayerPrefs.Save();
        Application.Quit();
    }
}

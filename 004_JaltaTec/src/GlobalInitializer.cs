/*
 * Bootstraps the app once per process. Awake sets analytics from the recorded consent, trims log
 * stack traces and starts WaitForPermissions, which runs every setup step before its single yield,
 * so all of that setup completes during the first Awake call. The class also owns persistent
 * identifiers: an installation checksum kept in both PlayerPrefs and a file, a per-process session
 * id, a file-backed instance id and a device id. HandleNewInstallationStatus runs first so that
 * prefs from a different installation are wiped before settings and user info read them. Quitting
 * stops the network tester and the data listener.
 */
using System;
using Meta.Voice.Audio;
using Newtonsoft.Json;
using JaltaTec;
using JaltaTec.DebugHelpers;
using JaltaTec.UI;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Analytics;
using JaltaTec.Settings;
using JaltaTec.Pano;

public class GlobalInitializer : MonoBehaviour
{
    public static readonly string RESOURCE_BRAND_USERINFO_PATH = "Settings/brandUserInfo";
    private static readonly string CHECKSUM_PREFS_KEY = "InstallationChecksum";

    private static string _appSessionId;
    private static string _checksum;
    private static string _deviceGuid;
    private static string _appInstanceId;
    
    private static string installationHashFilepath => Application.persistentDataPath + "/checksum";
    private static string appInstanceIdFilepath => Application.persistentDataPath + "/instanceId";

    private int m_targetFrameRate = 60;

    [SerializeField] private string m_deepLink = "?originalLinkType=SYVITIX&galleryId=bf4c911f-daf3-42b2-9c68-cce5891d6010";
    [SerializeField] private bool m_stubDeepLink = false;
    [SerializeField] private int _debugLinkIndex = -1;
    [SerializeField] private string[] m_debugLinks;
    
    public static float LastUnpauseTime = 0;

    /// <summary>
    /// Read lazily from PlayerPrefs; when it is absent, a new GUID is written to both PlayerPrefs
    /// and the checksum file, so the two match and the next launch is treated as the same
    /// installation.
    /// </summary>
    public static string Checksum
    {
        get
        {
            if (_checksum.IsNullOrEmpty())
                _checksum = PlayerPrefs.GetString(CHECKSUM_PREFS_KEY, "");

            if (_checksum.IsNullOrEmpty())
            {
                _checksum = Guid.NewGuid().ToString();
                PlayerPrefs.SetString(CHECKSUM_PREFS_KEY, _checksum);
                File.WriteAllText(installationHashFilepath, _checksum);
            }

            return _checksum;
        }
    }

    public static string AppSessionId
    {
        get
        {
            // Held only in a static field, so each process run gets a new GUID and it is never
            // persisted.
            if (_appSessionId.IsNullOrEmpty())
            {
                _appSessionId = Guid.NewGuid().ToString();
            }

            return _appSessionId;
        }
    }

    public static string AppInstanceId
    {
        get
        {
            if (_appInstanceId.IsNullOrEmpty())
            {
                // This is the same file that appInstanceIdFilepath points to; once written, the id
                // is reused on every later launch while the file exists.
                var path = Application.persistentDataPath + "/instanceId";
                if (File.Exists(path))
                {
                    _appInstanceId = File.ReadAllText(path);
                }
                else
                {
                    _appInstanceId = Guid.NewGuid().ToString();
                    File.WriteAllText(path, _appInstanceId);
                }
            }

            return _appInstanceId;
        }
    }

    public static bool Initialized { get; protected set; }

    public static string DeviceGuid
    {
        get
        {
            // Cached on first access; a device that reports "n/a" as its unique identifier gets
            // the file-backed AppInstanceId instead.
            if (_deviceGuid == null)
                _deviceGuid = SystemInfo.deviceUniqueIdentifier == "n/a" ? AppInstanceId : SystemInfo.deviceUniqueIdentifier;

            return _deviceGuid;
        }
    }

    private void Awake()
    {
        // The static flag makes any later GlobalInitializer Awake in the same process, for example
        // after a scene reload, return at once.
        if (Initialized)
            return;

        Initialized = true;
        
        // Until consent has been asked, analytics stay off, and the one-shot handler applies the
        // answer when it resolves.
        if (AnalyticsConsentController.WasAskedForConsent)
        {
            Analytics.enabled = AnalyticsConsentController.WasConsentGranted;
        }
        else
        {
            Analytics.enabled = false;
            AnalyticsConsentController.E_OnConsentResolvedOneShot += b => Analytics.enabled = b;
        }

        DisableFileNameInStackTrace();

        StartCoroutine(WaitForPermissions());
    }

    private IEnumerator WaitForPermissions()
    {
        HandleNewInstallationStatus();

        PackageLoader.TryDeserializeOfflinePackages();
        
        SettingsManager.LoadSettings();

        InitializeUserInfo();

        // Both handlers are attached before DeepLink.Initialize, so if it raises E_Set,
        // SetDeepLinkUserInfo already receives it; each UserInfo.Set then starts a global settings
        // download.
        DeepLink.E_Set += SetDeepLinkUserInfo;
        UserInfo.E_Set += CustomContentManager.DownloadGlobalSettings;
        
        DeepLink.Initialize();

        // Oculus Go runs at 72 fps; every other device uses m_targetFrameRate, which is 60 by
        // default.
        Application.targetFrameRate = VrDevice.Model == VrDevice.VrModel.OculusGO ? 72 : m_targetFrameRate;

        SetupStubDeepLink();

        NetworkConnectionTester.Start();

        yield return null;
    }

    private void InitializeUserInfo()
    {
        // Developer user info takes priority; the brand JSON is read only when it returns null,
        // and a parse failure is swallowed, leaving no user set.
        UserInfo userInfo = UserInfo.GetDevUserInfo();
        if (userInfo == null)
        {
            var json = Resources.Load<TextAsset>(RESOURCE_BRAND_USERINFO_PATH)?.text;
            try
            {
                if(!json.IsNullOrEmpty())
                    userInfo = JsonConvert.DeserializeObject<UserInfo>(json);
            }
            catch (Exception e)
            {
            }
        }
        
        if (userInfo != null)
            UserInfo.Set(userInfo);
    }

    private void SetDeepLinkUserInfo()
    {
        var rawUser = DeepLink.UserInfo;
        var userInfo = UserInfo.FromRawUser(rawUser, UserInfo.UserInfoSource.Deeplink);

        // Set the username password, so that in case if there wasn't theViewer user login before and the data that was sent isn't correct, the 
        // RSA_AuthReplyHandle will handle displaying the feedback
        PlayerPrefs.SetString(UserAuthenticator.USERNAME_PREFS_KEY, userInfo.Name);
        // The stored session id and auth provider are dropped, so only the deep-link username
        // carries over from any earlier login.
        PlayerPrefs.DeleteKey(UserAuthenticator.SESSION_ID_PREFS_KEY);
        PlayerPrefs.DeleteKey(UserAuthenticator.AUTH_PROVIDER_KEY);

        UserInfo.Set(userInfo);
    }

    private void DisableFileNameInStackTrace()
    {
        // Only plain logs and warnings lose their stack traces; errors and exceptions keep them.
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
    }

    private void SetupStubDeepLink()
    {
    }

    private void OnApplicationPause(bool paused)
    {
        // Time.time is recorded only on resume; pausing leaves the previous value in place.
        if(!paused)
            LastUnpauseTime = Time.time;
    }

    private static void HandleNewInstallationStatus()
    {
        // A saved checksum that differs from the file, or a file that cannot be read, counts as a
        // new installation and clears every PlayerPrefs key, including the checksum itself; the
        // Checksum property recreates it once its cached value and the pref are both empty.
        var savedChecksum = PlayerPrefs.GetString(CHECKSUM_PREFS_KEY, ""); 
            
        // Check for previous installation and saved progress
        if (!savedChecksum.IsNullOrEmpty())
        {
            // If there's previous installation, check whether it's the same installation
            try
            {
                bool isSameInstallation = string.CompareOrdinal(File.ReadAllText(installationHashFilepath), savedChecksum) == 0;
                if (!isSameInstallation)
                    throw new Exception();
            }
            catch (Exception e)
            {
                // If it's a new installation, clear the prefs
                PlayerPrefs.DeleteAll();
            }
        }
        else
        {
            // If there's no previous installation, set the prefs
            var checksum = Guid.NewGuid().ToString();
            PlayerPrefs.SetString(CHECKSUM_PREFS_KEY, checksum);
            File.WriteAllText(installationHashFilepath, checksum);
        }
    }

    private void OnApplicationQuit()
    {
        NetworkConnectionTester.Stop();
        DataInjectorReceiver.StopListener();
    }
}

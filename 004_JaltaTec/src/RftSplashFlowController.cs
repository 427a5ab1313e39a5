/*
 * Runs the splash screen as one coroutine started when the singleton instance initializes. In
 * order, it waits for geolocation, global initialization, the custom-protocol check, analytics
 * consent, deep-link resolution, an optional session renewal and any custom content download, then
 * fades the cover screen out. When that fade ends, either the next build-index scene loads after a
 * delayed cover fade-in (login skipped), or the logo fades and the login dialog opens, with its
 * closing loading the next scene. _protocolDialogHandled is the shared flag that the protocol
 * handlers and dialog callbacks set to let the flow continue.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using Newtonsoft.Json;
using JaltaTec;
using JaltaTec.Helpers;
using JaltaTec.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

public class RftSplashFlowController : MonoSingleton<RftSplashFlowController>
{
    [SerializeField] private RftLogInDialog _logInDialog;
    [SerializeField] private GraphicTimedFader _logoFader;
    [SerializeField] private GraphicTimedFader _bgFader;
    [SerializeField] private ImageTimedFader _coverScreenFader;
    [SerializeField] private ImageTimedFader loadingIndicator;
    [SerializeField] private YesNoDialogBox _addProtocolDialog;
    [SerializeField] private GraphicTimedFader _removeHeadsetWindow;
    [SerializeField] private GameObject _sceneStartCover;

    /// <summary>
    /// Static, so it keeps its value for the rest of the app's run. AcquireGeolocation sets it on
    /// every path that finishes, so the wait loop normally runs the request once.
    /// </summary>
    private static bool geoAcquired;
    private bool _protocolExists;
    private bool _protocolDialogHandled;
    
    /// <summary>
    /// Checked twice: before trying session renewal, and again when the cover screen has faded out,
    /// to choose between the login and skip paths.
    /// </summary>
    private bool ShouldSkipLogin => !AppSettings.LoginEnabled || DeepLink.IsSet || DeepLink.IsResolvingDeeplink;

    protected override void InitializeInstance()
    {
        base.InitializeInstance();
        // Treats the last entry of Screen.resolutions as the highest and switches to it in full
        // screen. With no entries listed, index -1 throws.
        Resolution highestResolution = Screen.resolutions[Screen.resolutions.Length - 1];
        Screen.SetResolution(highestResolution.width, highestResolution.height, true);
        InitializeEvents();
        // The cover fader's fade-out handler is attached first; the flow activates that fader at
        // its end.
        StartCoroutine(FlowCoroutine());
    }

    private void InitializeEvents()
    {
        _coverScreenFader.OnFadedOut.AddListener(OnCoverScreenFadedOut);
    }

    public void LockSplashButtons()
    {
        _logInDialog.LockLoginButtons();
    }

    private static void LogStartupAnalytics()
    {
        string eventName = "AppStart";
        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            {"AppVersion", BuildInfo.Version},
            {"BundleID", Application.identifier},
            {"DeviceModel", SystemInfo.deviceModel}
        };
        AnalyticsLogger.LogEvent(eventName, parameters);
        KafkaAPI.LogEvent(new KafkaEvents.AppStart());
    }

    /// <summary>
    /// Both paths start the background and logo fades. Only the login path waits for the logo
    /// fade-out before opening the dialog.
    /// </summary>
    private void OnCoverScreenFadedOut()
    {
        if (ShouldSkipLogin)
        {
            _coverScreenFader.FadingType = FadeType.In;
            // Skip path: the cover fades back in after a 4 s delay, then the loading indicator
            // fades in, and its fade-in loads the scene at the next build index.
            _coverScreenFader.OnFadedIn.AddListener(() =>
            {
                loadingIndicator.OnFadedIn.AddListener(() => SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1));
                loadingIndicator.Activate();
            });
            _coverScreenFader.StartDelay = 4f;
            _coverScreenFader.Activate();
        }
        else
        {
            _logoFader.OnFadedOut.AddListener(OnLogoFadedOut);
        }
        _bgFader.Activate();
        _logoFader.Activate();
    }

    private void OnLogoFadedOut()
    {
        _logInDialog.E_OnClosed += OnLogInDialogClosed;
        _logInDialog.Open();
    }

    private void OnLogInDialogClosed()
    {
        OnReadyToGoToNextScene();
    }

    /// <summary>
    /// Same cover-then-indicator chain as the skip path, but with no added start delay.
    /// </summary>
    private void OnReadyToGoToNextScene()
    {
        _coverScreenFader.FadingType = FadeType.In;
        _coverScreenFader.OnFadedIn.AddListener(() =>
        {
            loadingIndicator.OnFadedIn.AddListener(() => SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1));
            loadingIndicator.Activate();
        });
        _coverScreenFader.Activate();
    }

    private IEnumerator FlowCoroutine()
    {
        // Defers the whole flow by one frame after initialization.
        yield return null;

        while (!geoAcquired)
            yield return AcquireGeolocation();

        LogStartupAnalytics();
        HelperMethods.PrintSystemInfo();

        while (!GlobalInitializer.Initialized)
        {
            yield return null;
        }

        // Conditional; in builds with none of VR_RIFT, VR_NONVRWIN or VR_HTC both calls are removed,
        // and nothing shown here sets _protocolDialogHandled, so the wait below would never end.
        HandleRiftMagiclinks();
        HandleHTCMagiclinks();
        while (!_protocolDialogHandled)
        {
            yield return null;
        }

        if (!AnalyticsConsentController.WasAskedForConsent)
        {
            // Both cover objects are hidden while the consent prompt runs and restored afterward.
            _coverScreenFader.gameObject.SetActive(false);
            _sceneStartCover.SetActive(false);
            yield return AnalyticsConsentController.AskForConsent();
            _sceneStartCover.SetActive(true);
            _coverScreenFader.gameObject.SetActive(true);
        }

        while (DeepLink.IsResolvingDeeplink)
        {
            yield return null;
        }

        if (!ShouldSkipLogin)
        {
            // When TryRenewSession returns false the loop is skipped. Otherwise it ends only when
            // the login dialog's static flag reports a login-failure or authentication outcome.
            bool waitForRenew = TryRenewSession();
            while (waitForRenew)
            {
                if (RftLogInDialog.WasSessionRenewHandled) break;
                yield return null;
            }
        }

        while (GlobalCustomContentDownloader.IsDownloading)
        {
            yield return null;
        }
        _sceneStartCover.SetActive(false);
        // Starts the fade-out whose end calls OnCoverScreenFadedOut.
        _coverScreenFader.Activate();
    }

    /// <summary>
    /// A request error, no response headers, or a JSON parse exception all still set geoAcquired,
    /// so the outer loop does not retry. Only a successful parse reaches PortalAPI.SetGeolocation.
    /// </summary>
    private static IEnumerator AcquireGeolocation()
    {
        string path = AppSettings.Gateway.Url + "/geolocation";
        UnityWebRequest request = UnityWebRequest.Get(path);
        request.SendWebRequest();
        while (!request.isDone)
            yield return null;
        
        if (!request.error.IsNullOrEmpty() || request.GetResponseHeaders().Count == 0)
        {
            geoAcquired = true;
            yield break;
        }
        
        try
        {
            var geo = JsonConvert.DeserializeObject<GeolocationResponse>(request.downloadHandler.text);
            PortalAPI.SetGeolocation(geo);
            geoAcquired = true;
        }
        catch (Exception)
        {
            geoAcquired = true;
        }
    }

    /// <summary>
    /// Renewal is attempted only when VerifyLastConnectionTime passes. The result tells the flow
    /// whether to wait for an outcome.
    /// </summary>
    private static bool TryRenewSession()
    {
        if (!UserAuthenticator.VerifyLastConnectionTime())
            return false;

        return PairDeviceController.TryRenewSession();
    }
    
    /// <summary>
    /// Compiled in only for VR_RIFT or VR_NONVRWIN builds. On a match, the link argument feeds the
    /// deep link and the flow continues at once. Otherwise the invite status is cleared and the
    /// add-protocol dialog decides when the flow continues.
    /// </summary>
    [Conditional("VR_RIFT")]
    [Conditional("VR_NONVRWIN")]
    private void HandleRiftMagiclinks()
    {
        string[] argv = Environment.GetCommandLineArgs();
        string subKeyPath = @"HKEY_CLASSES_ROOT\theViewer\Shell\Open\command";
        // For argv[0] C:\App\theViewer.exe, this builds "C:\App\theViewer.exe" "%1", each part
        // quoted. It must equal the registry value exactly.
        string originalProtocol = "\"" + argv[0] + "\" \"%1\"";

        try
        {
            // A null value name reads the key's default value. A missing key yields null, and any
            // read exception is swallowed; both leave _protocolExists false.
            var keyValue = Registry.GetValue(subKeyPath, null, null);
            if (keyValue != null)
                _protocolExists = (originalProtocol.Equals(keyValue.ToString()));
        }
        catch (Exception)
        {
            // ignored
        }

        if (_protocolExists)
        {
            Uri uriQuery = null;
            if (argv.Length > 1 && argv[1].Length >= 12)
            {
                // Drops the first 12 characters of the link argument before parsing the rest as a
                // Uri; a shorter or unparsable argument leaves it null.
                Uri.TryCreate(argv[1].Substring(12), UriKind.Absolute, out uriQuery);
            }

            DeepLink.SetWindowsInviteResponseStatus(uriQuery);
            _protocolDialogHandled = true;
            return;
        }
        
        DeepLink.SetWindowsInviteResponseStatus(null);
        DisplayAddProtocolDialog();
    }

    /// <summary>
    /// In VR_HTC builds, no registry check happens; the flow continues immediately with no invite
    /// link.
    /// </summary>
    [Conditional("VR_HTC")]
    private void HandleHTCMagiclinks()
    {
        _protocolExists = true;
        _protocolDialogHandled = true;
        DeepLink.SetWindowsInviteResponseStatus(null);
    }
    
    /// <summary>
    /// Compiled in only for UNITY_STANDALONE_WIN. Launches ProtocolCreator.exe hidden, with /a and
    /// the quoted path of theViewer.exe in the current directory. It does not wait for the process,
    /// and a failure to start it is ignored.
    /// </summary>
    [Conditional("UNITY_STANDALONE_WIN")]
    private void CreateProtocol()
    {
        try
        {
            string workDir = "\"" + Directory.GetCurrentDirectory() + @"\theViewer.exe" + "\"";
            if (workDir.IsNullOrEmpty())
                return;

            ProcessStartInfo processStartInfo = new ProcessStartInfo(@"ProtocolCreator.exe")
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = "/a " + workDir
            };
            Process.Start(processStartInfo);
        }
        catch (System.ComponentModel.Win32Exception)
        {
        }
    }

    /// <summary>
    /// No lets the flow continue at once. Yes fades in the remove-headset window; its fade-in
    /// launches the protocol creator and its fade-out lets the flow continue.
    /// </summary>
    private void DisplayAddProtocolDialog()
    {
        _addProtocolDialog.OnNoButtonClicked += () => _protocolDialogHandled = true;
        _addProtocolDialog.OnYesButtonClicked += () => _removeHeadsetWindow.Activate();
        _addProtocolDialog.ShowWindow();
        _removeHeadsetWindow.OnFadedIn.AddListener(() => CreateProtocol());
        _removeHeadsetWindow.OnFadedOut.AddListener(() => _protocolDialogHandled = true);
    }
}

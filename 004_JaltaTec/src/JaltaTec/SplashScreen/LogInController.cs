/*
 * Runs the splash-screen login dialog around device pairing. PairDeviceController reports login
 * data, which is saved to prefs unless it is a session renewal, and a UserAuthenticator then
 * checks it with the primary credential. Pairing failures and authentication results set the
 * static WasSessionRenewHandled flag. Outcomes update the skip button, show failures in a separate
 * dialog except for renewals, and release the Login lock on the loading circle. A successful fresh
 * login closes the dialog only after custom content downloads finish. Signing out calls the
 * gateway logout endpoint and clears stored login data, pairing, user info and custom content.
 */
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

namespace JaltaTec.SplashScreen
{
    public class LogInController : MonoBehaviour, IAuthenticator
    {
        /// <summary>
        /// Becomes true once a pairing failure or an authentication result arrives.
        /// </summary>
        public static bool WasSessionRenewHandled { get; protected set; }
        
        [SerializeField] private LoadingCircle _loadingCircle;
        [SerializeField] private AnimatedWindow _dialogWindow;
        [SerializeField] private Button _pairDeviceButton;
        [SerializeField] private Button _skipButton;
        [SerializeField] private LoginFailedDialog _loginFailedDialog;
        [SerializeField] private DisplayCodeDialog _displayCodeDialog;
        
        public event Action<LogInData> E_OnAuthenticated;
        public event Action E_OnClosed;
        
        private UserAuthenticator authenticator;
        private LogInData _storedLogInData;
        private bool wasDialogOpened;
        private bool _closeOnDownloaded;
        
        private void Start()
        {
            _skipButton.onClick.AddListener(Close);
            
            _pairDeviceButton.onClick.AddListener(() => PairDeviceController.PairDevice());

            authenticator = new UserAuthenticator(120f);
            authenticator.AuthenticationSucceeded += OnAuthenticationSuccess;
            authenticator.AuthenticationFailed += OnAuthenticationFailure;

            PairDeviceController.E_OnLoginSuccess += OnLogInSuccess;
            PairDeviceController.E_OnLoginFailed += OnLogInFailed;
            PairDeviceController.E_OnLoginCancelled += OnLoginCancelled;
            PairDeviceController.E_PairingCodeReceived += _displayCodeDialog.Show;
            _displayCodeDialog.E_OnCancel += PairDeviceController.CancelPairing;

            // These pair with the Disable calls in the failure paths: closing the error dialog
            // re-enables the main window, and closing the main window raises E_OnClosed.
            _dialogWindow.Closed += () => E_OnClosed.InvokeIfNotNull(); 
            _loginFailedDialog.Closed += () => _dialogWindow.Enable();
        }

        private void OnDestroy()
        {
            PairDeviceController.E_OnLoginSuccess -= OnLogInSuccess;
            PairDeviceController.E_OnLoginFailed -= OnLogInFailed;
            PairDeviceController.E_OnLoginCancelled -= OnLoginCancelled;
            PairDeviceController.E_PairingCodeReceived -= _displayCodeDialog.Show;
        }

        private void OnLoginCancelled()
        {
            //log in cancelled
        }

        public void LockLoginButtons()
        {
            _skipButton.interactable = false;
            _pairDeviceButton.interactable = false;
        }

        public void UnlockLoginButtons()
        {
            _skipButton.interactable = true;
            _pairDeviceButton.interactable = true;
        }

        /// <summary>
        /// The data is kept because both authentication handlers read _storedLogInData, so it must
        /// be set before Authenticate reports back.
        /// </summary>
        void OnLogInSuccess(LogInData logInData)
        {
            if (!logInData.IsSessionRenew)
            {
                LogInData.SaveInPrefs(logInData);
            }
            _storedLogInData = logInData;
            
            var request = new DeviceAuthRequest(logInData.PrimaryCredential);
            authenticator.Authenticate(request);
        }

        /// <summary>
        /// A failed renewal shows nothing; an interactive failure swaps the main window for the
        /// error dialog until that dialog closes.
        /// </summary>
        void OnLogInFailed(LogInData logInData)
        {
            WasSessionRenewHandled = true;
            
            if (logInData.IsSessionRenew) return;
            
            _loginFailedDialog.Show(logInData.Error, true);
            _dialogWindow.Disable();
        }

        /// <summary>
        /// The skip button reads Continue from here on; only a fresh login closes the dialog, and
        /// that waits for the download below.
        /// </summary>
        void OnAuthenticationSuccess()
        {
            WasSessionRenewHandled = true;
            _skipButton.GetComponentInChildren<Text>().text = "Continue";
            
            if (!_storedLogInData.IsSessionRenew)
            {
                _closeOnDownloaded = true;
            }

            KafkaAPI.LogEvent(new KafkaEvents.UserLoggedIn(_storedLogInData.IsSessionRenew, false));
            E_OnAuthenticated?.Invoke(_storedLogInData);
            StartCoroutine(WaitForUserProfileDownload());
        }

        /// <summary>
        /// For renewals, only status -1 has a visible effect: it relabels the button and logs a
        /// login with the second flag true, while other renewal codes return silently. Status -4
        /// signs out every account before showing the error. Other codes disable the main window
        /// after 0.1 s and show the error.
        /// </summary>
        void OnAuthenticationFailure(int statusCode, string errorMessage)
        {
            WasSessionRenewHandled = true;
            
            if (_storedLogInData.IsSessionRenew)
            {
                if (statusCode == -1)
                {
                    _skipButton.GetComponentInChildren<Text>().text = "Continue";
                    KafkaAPI.LogEvent(new KafkaEvents.UserLoggedIn(_storedLogInData.IsSessionRenew, true));
                }
                    
                return;
            }
            else if(statusCode == -4)
            {
                SignOutAllAccounts();
                _loginFailedDialog.Show(errorMessage, true);
                IndicateProcessFinished();

                return;
            }
            
            Coroutiner.InvokeDelayed(0.1f, _dialogWindow.Disable);

            _loginFailedDialog.Show(errorMessage, true);
            IndicateProcessFinished();
        }

        /// <summary>
        /// statusCode is ignored; only the message is shown.
        /// </summary>
        public void ShowErrorPopup(int statusCode, string errorMessage)
        {
            _loginFailedDialog.Show(errorMessage, false);
        }

        /// <summary>
        /// Called after each finished attempt so the window is usable again and the loading circle
        /// drops its Login lock.
        /// </summary>
        public void IndicateProcessFinished()
        {
            _dialogWindow.Enable();
            _loadingCircle.RemoveLock(LoadingCircle.LoadingLock.Login);
        }

        public void Open()
        {
            wasDialogOpened = true;
            _dialogWindow.Open();
        }

        public void Close()
        {
            _dialogWindow.Close();
        }

        public void Hide()
        {
            _dialogWindow.Hide();
        }

        
        public void SignOutAllAccounts()
        {
            // The cast sends the call to the Action overload with no callback.
            SignOutAllAccounts((Action)null);
        }

        public void SignOutAllAccounts(Action onSignedOut)
        {
            StartCoroutine(SignOutCoroutine(onSignedOut));
        }

        /// <summary>
        /// Local data is kept only when the logout request failed but still got response headers.
        /// Success, or a failure with no headers at all, clears the prefs keys, pairing, user info
        /// and custom content and logs the logout. The callback runs in either case.
        /// </summary>
        IEnumerator SignOutCoroutine(Action onSignedOut)
        {
            using (UnityWebRequest request = new UnityWebRequest($"{AppSettings.Gateway.Url}/logout"))
            {
                yield return request.SendWebRequest();

                var responseHeaders = request.GetResponseHeaders();
                if(!request.error.IsNullOrEmpty() && responseHeaders != null && responseHeaders.Count > 0)
                {
                    onSignedOut.InvokeIfNotNull();
                    yield break;
                }
                
                PlayerPrefs.DeleteKey(UserAuthenticator.AUTH_PROVIDER_KEY);
                PlayerPrefs.DeleteKey(UserAuthenticator.USERNAME_PREFS_KEY);
                PlayerPrefs.DeleteKey(UserAuthenticator.SESSION_ID_PREFS_KEY);
                PairDeviceController.UnpairDevice();
                UserInfo.Set(null);
                CustomContentManager.Wipe();
                _skipButton.GetComponentInChildren<Text>().text = "Skip";
                
                KafkaAPI.LogEvent(new KafkaEvents.UserLoggedOut());
                
                onSignedOut.InvokeIfNotNull();
                
            }
        }

        IEnumerator WaitForUserProfileDownload()
        {
            // WaitWhile checks the download flag each frame and resumes once it is false.
            yield return new WaitWhile(() =>
            {
                return GlobalCustomContentDownloader.IsDownloading;
            });
            
            IndicateProcessFinished();
            if(_closeOnDownloaded)
                Close();
        }
    }
}

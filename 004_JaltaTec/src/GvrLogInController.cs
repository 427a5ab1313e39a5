/*
 * Runs the login dialog by tying PairDeviceController's static pairing events to a
 * UserAuthenticator. The pair button starts pairing, and the pairing code is shown in
 * _displayCodeDialog. A login success, from pairing or from a stored session, becomes a
 * DeviceAuthRequest for the authenticator. The authenticator's result then drives the loading
 * circle, the failure dialog, analytics events and, after custom content finishes downloading, the
 * closing of the dialog. Session renewals go through the same handlers but stay silent, and every
 * result handler sets WasSessionRenewHandled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class GvrLogInController : MonoBehaviour, IAuthenticator {

	[SerializeField] LoadingCircle _loadingCircle;
	[SerializeField] AnimatedWindow _dialogWindow;
	[SerializeField] private Button _pairDeviceButton;
	[SerializeField] private Button _skipButton;
	[SerializeField] LoginFailedDialog _loginFailedDialog;
	[SerializeField] private DisplayCodeDialog _displayCodeDialog;

	/// <summary>
	/// Set to true by the login-failure and authentication handlers; this class never sets it back
	/// to false.
	/// </summary>
	public static bool WasSessionRenewHandled { get; protected set; }

	private UserAuthenticator _authenticator;
	private LogInData _storedLogInData;
	private bool _wasDialogOpened;
	/// <summary>
	/// Set only when a non-renewal authentication succeeds; WaitForUserProfileDownload then closes
	/// the dialog.
	/// </summary>
	private bool _closeOnDownloaded;

	public event Action E_OnClosed;
	public event Action<LogInData> E_OnAuthenticated;

	private void Start () {
		_skipButton.onClick.AddListener(Close);
		_pairDeviceButton.onClick.AddListener(() => PairDeviceController.PairDevice());

		_authenticator = new UserAuthenticator(120.0f);
		_authenticator.AuthenticationSucceeded += OnAuthenticationSuccess;
		_authenticator.AuthenticationFailed += OnAuthenticationFailure;

		PairDeviceController.E_OnLoginSuccess += OnLogInSuccess;
		PairDeviceController.E_OnLoginFailed += OnLogInFailed;
		PairDeviceController.E_OnLoginCancelled += OnLoginCancelled;
		PairDeviceController.E_PairingCodeReceived += _displayCodeDialog.Show;
		_displayCodeDialog.E_OnCancel += PairDeviceController.CancelPairing;
		
		_dialogWindow.Closed += () => E_OnClosed.InvokeIfNotNull();
		_loginFailedDialog.Closed += () => _dialogWindow.Enable();
	}

	/// <summary>
	/// The static PairDeviceController keeps its subscribers, so these handlers are removed here to
	/// stop events from reaching a destroyed instance.
	/// </summary>
	private void OnDestroy() {
		PairDeviceController.E_OnLoginSuccess -= OnLogInSuccess;
		PairDeviceController.E_OnLoginFailed -= OnLogInFailed;
		PairDeviceController.E_OnLoginCancelled -= OnLoginCancelled;
		PairDeviceController.E_PairingCodeReceived -= _displayCodeDialog.Show;
	}
	
	private void OnLoginCancelled() {

	}

	public void LockLoginButtons() {
		_skipButton.interactable = false;
		_pairDeviceButton.interactable = false;
	}

	public void Open() {
		_wasDialogOpened = true;
		_dialogWindow.Open();
	}

	public void Close() {
		_dialogWindow.Close();
	}
	/// <summary>
	/// Runs for both pairing and TryRenewSession. Renewed data came from prefs, so only a new login
	/// is saved. The data is kept for the later authentication callbacks, and the loading UI is
	/// shown only if Open was called earlier.
	/// </summary>
	private void OnLogInSuccess(LogInData logInData) {
		if (!logInData.IsSessionRenew)
			LogInData.SaveInPrefs(logInData);
		
		_storedLogInData = logInData;
		var payload = new DeviceAuthRequest(logInData.PrimaryCredential);

		_authenticator.Authenticate(payload);

		if (_wasDialogOpened) {
			_displayCodeDialog.Close();
			_dialogWindow.Disable();
			RunCircle ();
		}
	}

	private void OnLogInFailed(LogInData logInData) {
		WasSessionRenewHandled = true;
		// A failed renewal shows nothing to the user.
		if (logInData.IsSessionRenew)
			return;
		
		_loginFailedDialog.Show(logInData.Error);
		_dialogWindow.Disable();
	}
	
	private void OnAuthenticationSuccess() {
		WasSessionRenewHandled = true;
		_skipButton.GetComponentInChildren<Text>().text = "Continue";

		// A renewal leaves the dialog open after the download wait; only a new login closes it.
		if (!_storedLogInData.IsSessionRenew)
			_closeOnDownloaded = true;
		
		KafkaAPI.LogEvent(new KafkaEvents.UserLoggedIn(_storedLogInData.IsSessionRenew, false));

		E_OnAuthenticated.InvokeIfNotNull(_storedLogInData);

		StartCoroutine(WaitForUserProfileDownload());
	}	
	
	private void OnAuthenticationFailure(int statusCode, string errorMessage) {
		WasSessionRenewHandled = true;
		//check for auth error during session renew
		if (_storedLogInData.IsSessionRenew) {
			if (statusCode == -1) {
				KafkaAPI.LogEvent(new KafkaEvents.UserLoggedIn(_storedLogInData.IsSessionRenew, true));
				_skipButton.GetComponentInChildren<Text>().text = "Continue";
			}
			return;
		}

		if (statusCode == -4) {
			//log out all users
			SignOutAllAccounts();
			_loginFailedDialog.Show(errorMessage);
			IndicateProcessFinished();
			return;
		}

		KafkaAPI.LogEvent(new KafkaEvents.UserLoginFaliure());
		// The dialog is disabled after a 0.1 s delay instead of at once.
		Coroutiner.InvokeDelayed(0.1f, () => _dialogWindow.Disable());
		_loginFailedDialog.Show(errorMessage);
		IndicateProcessFinished();
	}

	/// <summary>
	/// Undoes RunCircle by releasing the Login lock, and makes the dialog usable again.
	/// </summary>
	public void IndicateProcessFinished() {
		_dialogWindow.Enable();
		_loadingCircle.RemoveLock(LoadingCircle.LoadingLock.Login);
	}

	public void RunCircle() {
		_loadingCircle.RunForProcess (LoadingCircle.LoadingLock.Login);
	}

	public void SignOutAllAccounts() {
		SignOutAllAccounts(null);
	}
	
	public void SignOutAllAccounts(Action onSignedOut) {
		StartCoroutine(SignOutCoroutine(onSignedOut));
	}
	
	/// <summary>
	/// Stored credentials and local content are kept only when the gateway answers the logout with
	/// an error; with no answer they are cleared too. The callback runs either way.
	/// </summary>
	private IEnumerator SignOutCoroutine(Action onSignedOut) {
		const string logoutPath = "/logout";
		
		using (var request = new UnityWebRequest(AppSettings.Gateway.Url + logoutPath)) {
			var operation = request.SendWebRequest();
			yield return operation;

			if (!request.error.IsNullOrEmpty()
				&& request.GetResponseHeaders() != null && request.GetResponseHeaders().Count > 0
			) {
				onSignedOut.InvokeIfNotNull();
				yield break;
			}
				
			// Clears the three auth keys, the paired LogInData, the user info and the custom
			// content, then resets the label that authentication set to "Continue".
			PlayerPrefs.DeleteKey (UserAuthenticator.AUTH_PROVIDER_KEY);
			PlayerPrefs.DeleteKey (UserAuthenticator.USERNAME_PREFS_KEY);
			PlayerPrefs.DeleteKey (UserAuthenticator.SESSION_ID_PREFS_KEY);
			PairDeviceController.UnpairDevice ();
			UserInfo.Set (null);
			CustomContentManager.Wipe ();
			_skipButton.GetComponentInChildren<Text> ().text = "Skip";
			
			KafkaAPI.LogEvent(new KafkaEvents.UserLoggedOut());
			onSignedOut.InvokeIfNotNull();
		}
	}

	/// <summary>
	/// Checks the download flag once per frame and releases the loading UI only after it turns
	/// false.
	/// </summary>
	private IEnumerator WaitForUserProfileDownload() {
		while (GlobalCustomContentDownloader.IsDownloading)
			yield return null;
		
		IndicateProcessFinished();
		
		if (_closeOnDownloaded)
			Close();
	}
}

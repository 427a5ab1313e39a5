/*
 * Drives the login dialog. A login reported by device pairing is saved to prefs unless it is a
 * session renewal, then handed to a UserAuthenticator while a loading circle runs. On success,
 * E_OnAuthenticated fires, and a non-renewal login closes the dialog once the global custom
 * content download ends. On failure, the failure dialog shows, except for renewals, which stay
 * silent. The static WasSessionRenewHandled is set by every login-failure and authentication
 * outcome, and the splash flow polls it. Sign-out calls the gateway logout endpoint and clears
 * stored keys, pairing, user info and custom content.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using JaltaTec.Helpers;

public class RftLogInDialog : MonoBehaviour, IAuthenticator
{
	[SerializeField] private LoadingCircle _loadingCircle;
	[SerializeField] private AnimatedWindow _dialogWindow;
	[SerializeField] private Button _pairDeviceButton;
	[SerializeField] private ToastPoster _toastPoster;
	[SerializeField] private Button _skipButton;
	[SerializeField] private LoginFailedDialog _loginFailedDialog;
	[SerializeField] private DisplayCodeDialog _displayCodeDialog;

	private UserAuthenticator _authenticator;
	private LogInData _storedLogInData;

	/// <summary>
	/// Set only by Open. While it is false, OnLogInSuccess authenticates without touching the code
	/// dialog, the window or the loading circle.
	/// </summary>
	private bool wasDialogOpened;
	/// <summary>
	/// Set on a successful non-renewal authentication. WaitForUserProfileDownload closes the dialog
	/// only when this is true.
	/// </summary>
	private bool _closeOnDownloaded;

	public event Action E_OnClosed;
	public event Action<LogInData> E_OnAuthenticated;
	public static bool WasSessionRenewHandled { get; protected set; }

	/// <summary>
	/// The static PairDeviceController events keep this instance referenced, so each subscription
	/// to them here is removed in OnDestroy.
	/// </summary>
	private void Start()
	{
		_skipButton.onClick.AddListener(Close);
		_pairDeviceButton.onClick.AddListener(() => PairDeviceController.PairDevice());
		// Failure paths disable the main window; it becomes usable again once the failure dialog
		// closes.
		_loginFailedDialog.Closed += () => _dialogWindow.Enable();

		_authenticator = new UserAuthenticator(120f);
		_authenticator.AuthenticationSucceeded += OnAuthenticationSuccess;
		_authenticator.AuthenticationFailed += OnAuthenticationFailure;

		PairDeviceController.E_OnLoginSuccess += OnLogInSuccess;
		PairDeviceController.E_OnLoginFailed += OnLogInFailed;
		PairDeviceController.E_OnLoginCancelled += OnLoginCancelled;

		PairDeviceController.E_PairingCodeReceived += _displayCodeDialog.Show;
		_displayCodeDialog.E_OnCancel += PairDeviceController.CancelPairing;

		_dialogWindow.Closed += () => E_OnClosed.InvokeIfNotNull();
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
	}

	public void Open()
	{
		wasDialogOpened = true;
		_dialogWindow.Open();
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
	public void Close() => _dialogWindow.Close();

	/// <summary>
	/// The login data is stored before Authenticate because both authenticator callbacks read
	/// _storedLogInData.IsSessionRenew.
	/// </summary>
	private void OnLogInSuccess(LogInData logInData)
	{
		if (!logInData.IsSessionRenew)
		{
			LogInData.SaveInPrefs(logInData);
		}

		_storedLogInData = logInData;
		AuthenticationRequest request = new DeviceAuthRequest(logInData.PrimaryCredential);
		_authenticator.Authenticate(request);

		// Dialog UI changes only when the dialog was opened. A login that arrives without Open
		// just authenticates.
		if (wasDialogOpened)
		{
			_displayCodeDialog.Close();
			_dialogWindow.Disable();
			RunCircle();
		}
	}

	private void RunCircle()
	{
		_dialogWindow.Disable();
		_loadingCircle.RunForProcess(LoadingCircle.LoadingLock.Login);
	}

	/// <summary>
	/// A renewal failure only marks the renewal as handled. Other failures show the error and
	/// disable the main window until the failure dialog closes.
	/// </summary>
	private void OnLogInFailed(LogInData logInData)
	{
		WasSessionRenewHandled = true;
		if (logInData.IsSessionRenew) return;
		_loginFailedDialog.Show(logInData.Error, true);
		_dialogWindow.Disable();
	}

	private void OnAuthenticationSuccess()
	{
		WasSessionRenewHandled = true;
		// The button reads Continue after login; SignOutCoroutine sets it back to Skip.
		_skipButton.GetComponentInChildren<Text>(true).text = "Continue";
		if (!_storedLogInData.IsSessionRenew)
		{
			_closeOnDownloaded = true;
		}
		KafkaAPI.LogEvent(new KafkaEvents.UserLoggedIn(_storedLogInData.IsSessionRenew, false));
		E_OnAuthenticated.InvokeIfNotNull(_storedLogInData);
		StartCoroutine(WaitForUserProfileDownload());
	}

	/// <summary>
	/// For a renewal, no UI appears; only status -1 relabels the button and logs a login event with
	/// its second flag true. For other logins, -4 also starts a sign-out of all accounts before
	/// showing the error.
	/// </summary>
	private void OnAuthenticationFailure(int statusCode, string errorMessage)
	{
		WasSessionRenewHandled = true;

		if (_storedLogInData.IsSessionRenew)
		{
			if (statusCode == -1)
			{
				_skipButton.GetComponentInChildren<Text>(true).text = "Continue";
				KafkaAPI.LogEvent(new KafkaEvents.UserLoggedIn(_storedLogInData.IsSessionRenew, true));
			}
			return;
		}
		if (statusCode == -4)
		{
			SignOutAllAccounts();
			_loginFailedDialog.Show(errorMessage, true);
			IndicateProcessFinished();
			return;
		}

		// The disable is deferred by 0.1 s, so it lands after IndicateProcessFinished has
		// re-enabled the window. The window stays disabled until the failure dialog's Closed
		// handler enables it.
		Coroutiner.InvokeDelayed(0.1f, _dialogWindow.Disable);
		_loginFailedDialog.Show(errorMessage, true);
		IndicateProcessFinished();
	}

	public void ShowErrorPopup(int statusCode, string errorMessage)
	{
		_loginFailedDialog.Show(errorMessage);
	}

	/// <summary>
	/// Releases the Login lock taken by RunCircle and makes the window usable again.
	/// </summary>
	private void IndicateProcessFinished()
	{
		_dialogWindow.Enable();
		_loadingCircle.RemoveLock(LoadingCircle.LoadingLock.Login);
	}

	public void SignOutAllAccounts()
	{
		SignOutAllAccounts(null);
	}

	public void SignOutAllAccounts(Action onSignedOut)
	{
		StartCoroutine(SignOutCoroutine(onSignedOut));
	}

	/// <summary>
	/// Polls the logout request once per frame. It exits early, with nothing cleared locally, only
	/// when there is an error and response headers came back. An error with no headers, where the
	/// null-conditional count compares false, still falls through and clears local state. The
	/// callback runs on both paths.
	/// </summary>
	private IEnumerator SignOutCoroutine(Action onSignedOut)
	{
		using (UnityWebRequest request = new UnityWebRequest(AppSettings.Gateway.Url + "/logout"))
		{
			request.SendWebRequest();
			while (!request.isDone)
				yield return null;
			if (!request.error.IsNullOrEmpty() && request.GetResponseHeaders()?.Count > 0)
			{
				onSignedOut?.Invoke();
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
			onSignedOut?.Invoke();
		}
	}

	/// <summary>
	/// WaitWhile re-checks IsDownloading each frame, so the close waits for the whole global
	/// content download.
	/// </summary>
	private IEnumerator WaitForUserProfileDownload()
	{
		yield return new WaitWhile(() => GlobalCustomContentDownloader.IsDownloading);

		if (_closeOnDownloaded)
		{
			Close();
		}
	}
}

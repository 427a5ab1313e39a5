/*
 * Signs a user in by posting a form to the gateway's login route while a timeout runs alongside;
 * both run as coroutines through Coroutiner. Whichever finishes first clears IsAuthenticating,
 * halts the other, raises AuthenticationFinished, and then reports success or failure. A good
 * reply stores the user name, session cookie and connection time in PlayerPrefs and sets UserInfo.
 * A refused reply drops the stored session, and no reply restores the cached user.
 * UserAuthenticatorHelper supplies the form fields and error messages.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

using Debug = UnityEngine.Debug;
using Task = System.Threading.Tasks.Task;

public class UserAuthenticator
{
    public event Action AuthenticationFinished;
    public event Action AuthenticationSucceeded;
    public event Action<int, string> AuthenticationFailed;

    private static readonly string LAST_CONNECTION_TIME_PREFS_KEY = "LastConnectionTime";

    public static readonly string LOGIN_ROUTE = "restLogin";
    public static readonly string SESSION_ID_PREFS_KEY = "SessionIdCookie";
    public static readonly string USERNAME_PREFS_KEY = "Credentials:Username";
    public static readonly string AUTH_PROVIDER_KEY = "AuthProvider";

    public bool IsAuthenticating { get; protected set; }
    public bool IsUserAuthenticated { get; protected set; }

    private IEnumerator _authenticationCoroutine;

    private IEnumerator _timeoutCoroutine;
    /// <summary>
    /// One WaitForSeconds is built here and reused by every timeout run.
    /// </summary>
    private WaitForSeconds timeoutDelay;

    public UserAuthenticator(float timeout)
    {
        timeoutDelay = new WaitForSeconds(timeout);
    }

    public void Authenticate(AuthenticationRequest authRequest)
    {
        // A call made while a sign-in is running is dropped, not queued, so its request is never
        // sent.
        if (IsAuthenticating) { return; }

        IsAuthenticating = true;
        IsUserAuthenticated = false;

        // Both coroutines are kept in fields so each can halt the other, and they are created
        // fresh for each attempt.
        _timeoutCoroutine = TimeoutCoroutine();
        _authenticationCoroutine = AuthenticationCoroutine(authRequest);

        Coroutiner.RunCoroutine(_timeoutCoroutine);
        Coroutiner.RunCoroutine(_authenticationCoroutine);
    }

    private IEnumerator AuthenticationCoroutine(AuthenticationRequest authRequest)
    {
        string authUrl = AppSettings.Gateway.Url + "/" + LOGIN_ROUTE;
        WWWForm authForm = authRequest.ToWWWForm();

        using (UnityWebRequest request = UnityWebRequest.Post(authUrl, authForm))
        {
            request.chunkedTransfer = false; //disabling chunked transfer encoding
            request.useHttpContinue = false; // disabling http continue to avoid 100 status code
            request.SendWebRequest();
            // Checks isDone once per frame until the request completes.
            while (!request.isDone)
            {
                yield return null;
            }

            // success starts true and each check can only clear it. Any of these makes it false: a
            // transport error, an empty body, a body that fails to parse, a null reply, a status
            // code other than 200, or no UserInfo.
            bool success = true;
            success &= string.IsNullOrEmpty(request.error);
            success &= !string.IsNullOrEmpty(request.downloadHandler.text);

            SignInResponse sessionData = null;
            try
            {
                sessionData = JsonConvert.DeserializeObject<SignInResponse>(request.downloadHandler.text);
                success &= ((sessionData != null) && (sessionData.StatusCode == 200)) && sessionData.UserInfo != null;
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                // The finally block runs before any outcome is handled. So AuthenticationFinished
                // listeners already see IsAuthenticating false and the timeout halted before
                // success or failure is reported.
                IsAuthenticating = false;
                Coroutiner.HaltCoroutine(_timeoutCoroutine);
                AuthenticationFinished.InvokeIfNotNull();
            }

            // sessionData can be null here, e.g. when the body failed to parse.
            AuthResponse authResponse = new AuthResponse(authRequest, success, sessionData);
            // An empty status counts as active. A status other than ACTIVE or INACTIVE goes to the
            // failure path along with the parsed reply, which drops the stored session.
            if (success && (sessionData.UserInfo.UserStatus.IsNullOrEmpty() || sessionData.UserInfo.UserStatus == "ACTIVE"))
            {
                OnAuthenticationSuccess(authResponse);
            }
            else if (sessionData?.UserInfo?.UserStatus == "INACTIVE")
            {
                //logout from any leftover session cookies in the browser
                yield return SignOut().AsIEnumerator();

                // This is reported with code 401 only after SignOut has completed.
                AuthenticationFailed.InvokeIfNotNull(401, "Your account is inactive. Please contact support on galsaLor.co for more details");
            }
            else
            {
                OnAuthenticationFailure(authResponse);
            }
        }
    }

    /// <summary>
    /// Asks the first RftLogInDialog found in the scene to sign out all accounts, then checks every
    /// 100 ms until its callback sets the flag.
    /// </summary>
    private static async Task SignOut()
    {
        bool finishedSignOut = false;
        var loginDialog = UnityEngine.Object.FindObjectOfType<RftLogInDialog>();
        if (loginDialog != null)
        {
            loginDialog.SignOutAllAccounts(() => finishedSignOut = true);
        }
        while (!finishedSignOut)
        {
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Calls to this method are compiled only in the Unity editor. It writes the raw reply to
    /// signInResponse.json on the desktop and ignores write errors.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void SaveResponseToDesktop_Editor(string response)
    {
        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string filePath = desktopPath + "/signInResponse.json";

        try
        {
            System.IO.File.WriteAllText(filePath, response);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Also editor-only. Each request goes to its own JSON file in an authRequests folder on the
    /// desktop, named from the local time down to the second.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void SaveRequestToDesktop_Editor(AuthenticationRequest request)
    {
        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string dir = desktopPath + "/authRequests";

        if (!System.IO.Directory.Exists(dir))
        {
            System.IO.Directory.CreateDirectory(dir);
        }

        string filePath = dir + "/signInRequest" + DateTime.Now.ToString("yy-MM-dd-hh-mm-ss") + ".json";

        try
        {
            System.IO.File.WriteAllText(filePath, JsonConvert.SerializeObject(request));
        }
        catch (Exception)
        { }
    }

    private void OnAuthenticationSuccess(AuthResponse response)
    {
        UserInfo userInfo = response.WebResponse.UserInfo;
        // A free tier is reported as failure code -4 before anything is stored, so
        // IsUserAuthenticated stays false.
        if (userInfo.UserTier.Equals("free", StringComparison.OrdinalIgnoreCase))
        {
            AuthenticationFailed.InvokeIfNotNull(-4,
                UserAuthenticatorHelper.FreeUserErrorMessage);
            return;
        }

        userInfo.Source = UserInfo.UserInfoSource.Login;

        // The stored name falls back from the full name to the plain name, and to "???" when both
        // are null.
        string tempUserName = userInfo.UserFullName ?? userInfo.Name ?? "???";


        PlayerPrefs.SetString(USERNAME_PREFS_KEY, tempUserName);
        // The session id is saved as a complete JSESSIONID cookie string with path and HttpOnly
        // attributes.
        PlayerPrefs.SetString(SESSION_ID_PREFS_KEY, "JSESSIONID=" + response.WebResponse.SessionId + "; Path=/; HttpOnly");

        IsUserAuthenticated = true;

        // UserInfo.Set caches the user and raises E_Set before AuthenticationSucceeded fires.
        UserInfo.Set(userInfo);
        // VerifyLastConnectionTime later reads the time saved here.
        PlayerPrefs.SetString(LAST_CONNECTION_TIME_PREFS_KEY, DateTime.Now.ToString());

        AuthenticationSucceeded.InvokeIfNotNull();
    }

    /// <summary>
    /// A parsed response means the server refused the credentials, so the stored session is
    /// dropped; no response means offline, so the cached user is restored (and with it, through
    /// UserInfo.E_Set, its settings).
    /// </summary>
    private void OnAuthenticationFailure(AuthResponse response)
    {
        SignInResponse signInResponse = response.WebResponse;
        if (signInResponse != null)
        {
            PlayerPrefs.DeleteKey(SESSION_ID_PREFS_KEY);
            //At this point the response is valid, but the credentials were not, we just want to display the message 
            AuthenticationFailed.InvokeIfNotNull(signInResponse.StatusCode, signInResponse.Message);
            return;
        }

        // LoadFromPrefs sets Instance to null when nothing is cached, so HasInstance decides
        // whether Source is updated.
        UserInfo.LoadFromPrefs();
        if (UserInfo.HasInstance)
        {
            UserInfo.Instance.Source = UserInfo.UserInfoSource.Login;
        }
        AuthenticationFailed.InvokeIfNotNull(-1, UserAuthenticatorHelper.NoConnectionErrorMessage);
    }

    private IEnumerator TimeoutCoroutine()
    {
        // Acts only if the request is still running when the delay ends. Code 7 maps to the
        // timeout message in UserAuthenticatorHelper.
        yield return timeoutDelay;
        if (IsAuthenticating)
        {
            Coroutiner.HaltCoroutine(_authenticationCoroutine);
            IsAuthenticating = false;
            AuthenticationFinished.InvokeIfNotNull();
            AuthenticationFailed.InvokeIfNotNull(7, UserAuthenticatorHelper.SignInTimeoutErrorMessage);
        }
    }

    /// <summary>
    /// Returns true when no time was ever saved. Otherwise it returns true only if the saved string
    /// parses and is at most 31 days old, so 31.5 days gives false, and so does an unparsable
    /// string.
    /// </summary>
    public static bool VerifyLastConnectionTime()
    {
        if (PlayerPrefs.HasKey(LAST_CONNECTION_TIME_PREFS_KEY))
        {
            string connectionTimeString = PlayerPrefs.GetString(LAST_CONNECTION_TIME_PREFS_KEY);
            return DateTime.TryParse(connectionTimeString, out DateTime connectionTime) &&
                (DateTime.Now - connectionTime).TotalDays <= 31;
        }
        return true;
    }
}

/// <summary>
/// Builds the login form and maps status codes to messages. Codes -1 and 7 are the ones
/// UserAuthenticator passes for no connection and for timeout.
/// </summary>
public static class UserAuthenticatorHelper
{
    private static Dictionary<int, string> errorMessageByStatus;

    public static readonly string NoConnectionErrorMessage = "We couldn't connect to the server";
    public static readonly string SignInTimeoutErrorMessage = "Error: Sign in timeout";
    public static readonly string FreeUserErrorMessage = "Tours belonging to free account can not be downloaded";

    public static WWWForm GetAuthenticationWWWForm(string primaryCredential, string secondaryCredential)
    {
        WWWForm logInForm = new WWWForm();
        logInForm.AddField("login", primaryCredential);
        logInForm.AddField("passwd", secondaryCredential);
        return logInForm;
    }

    /// <summary>
    /// An unmapped code such as 500 falls back to the generic message.
    /// </summary>
    public static string GetErrorMessageByStatusCode(int statusCode)
    {
        if (errorMessageByStatus.ContainsKey(statusCode))
        {
            return errorMessageByStatus[statusCode];
        }
        return "Sorry, we can't sign you in due to an error";
    }

    /// <summary>
    /// Static field initializers run before this constructor, so the message fields are already set
    /// when the table copies them.
    /// </summary>
    static UserAuthenticatorHelper()
    {
        errorMessageByStatus = new Dictionary<int, string>
        {
            { -1, NoConnectionErrorMessage },
            { 7, SignInTimeoutErrorMessage },
            { 403, "Invalid username/password. Please try again" }
        };
    }
}

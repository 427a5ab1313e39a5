/*
 * Starts Firebase and settles one "invite status" for the session. That status is a deep link,
 * taken either from a perfect-match dynamic link outside iOS or from InjectDeepLink, or null once
 * a launch timeout ends. Only the first publish counts, and later ones are ignored. Subscribers
 * are called once and then dropped, and anyone who subscribes after the status is settled is
 * called at once with the stored link. The timeout is 15 seconds on a first iOS launch and 2
 * seconds otherwise, with 5 more when link verification has been signalled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Firebase;
using Firebase.Analytics;
using Firebase.DynamicLinks;

using JaltaTec;

using UnityEngine;
using UnityEngine.Android;

public class FirebaseInvitesController : MonoSingleton<FirebaseInvitesController>
{
    /// <summary>
    /// Becomes true when the dependency check completes, whether or not Firebase turns out to be
    /// available.
    /// </summary>
    public static bool Initialized { get; private set; }

    private static Action<Uri> E_OnInviteStatusResolved;
    private static FirebaseApp _firebaseAppInstance;
    private static Uri _dLinkUri;

    private static bool _inviteStatusResolved;
    private static bool _waitForLinkVerification;
    private static CancellationTokenSource _initCts;
    
    /// <summary>
    /// These values are in milliseconds, as Task.Delay expects.
    /// </summary>
    const int firstTimeLaunchDelay = 15000; //15 seconds
    const int ordinaryLaunchDelay = 2000; //2 seconds
    const int deeplinkVerificationDelay = 5000; //5 seconds

    public static void SubscribeToInviteStatusResolved(Action<Uri> handleStatusChanged)
    {
        if (handleStatusChanged == null)
        {
            return;
        }

        // A null link here means the timeout settled the status without an invite.
        if (_inviteStatusResolved)
        {
            handleStatusChanged(_dLinkUri);
            return;
        }
        
        E_OnInviteStatusResolved += handleStatusChanged;
    }

    protected override void InitializeInstance()
    {
        DynamicLinks.DynamicLinkReceived += OnDynamicLink;
        _initCts = new CancellationTokenSource();
        // The null-publishing timeout starts only when the dependencies are Available. If the
        // check fails, only a link can settle the status.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith((task) =>
        {
            Initialized = true;
            if (task.Result == DependencyStatus.Available)
            {
                _firebaseAppInstance = FirebaseApp.DefaultInstance;   
                try
                {
                    // Turns on analytics if consent was already granted. Otherwise the consent
                    // decision's bool is passed to SetAnalyticsCollectionEnabled later. Exceptions
                    // are swallowed, so the timeout below still starts.
                    if (AnalyticsConsentController.HasInstance && AnalyticsConsentController.WasAskedForConsent
                        && AnalyticsConsentController.WasConsentGranted) {
                        FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
                    }
                    else
                    {
                        AnalyticsConsentController.E_OnConsentResolvedOneShot += FirebaseAnalytics.SetAnalyticsCollectionEnabled;
                    }
                   
                }
                catch (Exception)
                {
                    // ignored
                }
                
                StartNoInviteTimeout();
            }
        });
    }

    private static void StartNoInviteTimeout()
    {
        Task.Run(async () =>
        {
            await Awaiters.NextFrame;
            // A missing key means first launch. The key is written at once, so every later launch
            // uses the 2-second delay. A first iOS launch with verification signalled waits 15 + 5
            // = 20 seconds.
            var launchBool = !PlayerPrefs.HasKey("WasEverLaunched");
            PlayerPrefs.SetInt("WasEverLaunched", 1);      
            if (launchBool && Application.platform ==
                RuntimePlatform.IPhonePlayer)
            {
                await Task.Delay(firstTimeLaunchDelay);  //After first launch delay is 15 secs
            }
            else
            {
                await Task.Delay(ordinaryLaunchDelay);  //ordinary launch delay is 2 secs
            }

            // The flag is read after the first delay, so a SignalLinkVerificationStarted call
            // during that delay still adds the 5 seconds.
            if(_waitForLinkVerification)
            {
                await Task.Delay(deeplinkVerificationDelay); //if we have detected verification, need extra time for verification to finish
            }
            await Awaiters.NextFrame;
            PublishInviteStatusResolvedEvent(null);
        }, _initCts?.Token ?? CancellationToken.None);
    }

    private static void PublishInviteStatusResolvedEvent(Uri dLinkUri)
    {
        if (_inviteStatusResolved)
        {
            return;
        }

        // The flag is set before the handlers run, so any nested publish returns early.
        _inviteStatusResolved = true;

        _dLinkUri = dLinkUri;
        E_OnInviteStatusResolved.InvokeAndClear(ref E_OnInviteStatusResolved, dLinkUri);
    }

    /// <summary>
    /// Drops the pending subscribers. The static resolved flag and stored link stay as they are.
    /// </summary>
    private void OnDestroy()
    {
        _instance = null;

        E_OnInviteStatusResolved = null;
    }

    private void OnDynamicLink(object sender, EventArgs args)
    {
        var dLink = (args as ReceivedDynamicLinkEventArgs).ReceivedDynamicLink;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return;
        }
        
        // Cancels the token that was passed to the timeout's Task.Run and drops it. A link that is
        // weaker than a perfect match publishes nothing here.
        _initCts?.Cancel();
        _initCts = null;

        if (dLink.MatchStrength == LinkMatchStrength.PerfectMatch)
        {
            PublishInviteStatusResolvedEvent(dLink.Url);
        }
    }

    public static void InjectDeepLink(string deeplink)
    {
        _initCts?.Cancel();
        _initCts = null;
        // new Uri throws UriFormatException when the string is not a valid absolute URI.
        PublishInviteStatusResolvedEvent(new Uri(deeplink));
    }

    /// <summary>
    /// Takes effect only if it is called before the timeout's first delay ends.
    /// </summary>
    public static void SignalLinkVerificationStarted()
    {
        _waitForLinkVerification = true;
    }
}

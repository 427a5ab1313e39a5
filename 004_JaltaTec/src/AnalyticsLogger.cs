/*
 * Sends named analytics events with optional parameters only when the user has granted consent.
 * LogEvent checks the consent flag first, then passes the event to Unity Analytics. A second path
 * converts the parameters to Firebase types; because of its Conditional attributes, calls to it
 * are compiled only on Android or iOS builds.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Firebase.Analytics;
using UnityEngine.Analytics;

public static class AnalyticsLogger
{
    public static readonly string VRMODE_ENABLED = "VRModeEnabled";
    public static readonly string VRMODE_DISABLED = "VRModeDisabled";

    public static void LogEvent(string name, Dictionary<string, object> parameters = null)
    {
        // WasConsentGranted loads the saved choice on first use, so an event logged before any
        // dialog still respects an earlier answer.
        if (!AnalyticsConsentController.WasConsentGranted)
        {
            return;
        }

        LogEventToUnity(name, parameters);

        StringBuilder sb = new StringBuilder(name);
        if (parameters != null)
        {
            foreach (KeyValuePair<string, object> param in parameters)
            {
                sb.AppendFormat("\n\t{0} : {1}", param.Key, param.Value);
            }
        }
    }

    [Conditional("UNITY_ANDROID"), Conditional("UNITY_IOS")]
    private static void LogEventToFirebase(string name, Dictionary<string, object> parameters = null)
    {
        // Events logged before Firebase is initialized are dropped rather than queued.
        if (!FirebaseInvitesController.Initialized)
        {
            return;
        }

        if (parameters == null)
        {
            FirebaseAnalytics.LogEvent(name);

            return;
        }

        Parameter[] firebaseParameters = new Parameter[parameters.Count];
        int index = 0;
        foreach (KeyValuePair<string, object> param in parameters)
        {
            // Each value is sent as a long if its text parses as one, else as a double, else as
            // text: "42" becomes 42L, "3.5" becomes 3.5 and "abc" stays a string.
            string value = param.Value.ToString();
            long longValue;
            bool isLong = long.TryParse(value, out longValue);

            double doubleValue;
            bool isDouble = double.TryParse(value, out doubleValue);

            Parameter par;
            if (isLong)
            {
                par = new Parameter(param.Key, longValue);
            }
            else if (isDouble)
            {
                par = new Parameter(param.Key, doubleValue);
            }
            else
            {
                par = new Parameter(param.Key, value);
            }

            firebaseParameters[index++] = par;
        }

        FirebaseAnalytics.LogEvent(name, firebaseParameters);
    }

    private static void LogEventToUnity(string name, Dictionary<string, object> parameters = null)
    {
        if (parameters == null)
        {
            Analytics.CustomEvent(name);
            return;
        }

        Analytics.CustomEvent(name, parameters);
    }
}

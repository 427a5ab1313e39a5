// Stand-in for the Firebase Unity SDK (Firebase.FirebaseApp, Firebase.Analytics, Firebase.DynamicLinks) (analytics and
// invite service; see README). Dependencies are always available, analytics calls are recorded in EngineHost.FirebaseHost,
// and no dynamic link is ever received.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available = 0,
    }

    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Name;
        internal readonly object Value;

        public Parameter(string parameterName, string parameterValue) : this(parameterName, (object)parameterValue) { }
        public Parameter(string parameterName, long parameterValue) : this(parameterName, (object)parameterValue) { }
        public Parameter(string parameterName, double parameterValue) : this(parameterName, (object)parameterValue) { }

        private Parameter(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    public static class FirebaseAnalytics
    {
        public static void SetAnalyticsCollectionEnabled(bool enabled) => EngineHost.FirebaseHost.CollectionEnabled = enabled;

        public static void LogEvent(string name) => LogEvent(name, new Parameter[0]);

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var values = new Dictionary<string, object>();
            foreach (var p in parameters) values[p.Name] = p.Value;
            lock (EngineHost.FirebaseHost.Events) EngineHost.FirebaseHost.Events.Add((name, values));
        }
    }
}

namespace Firebase.DynamicLinks
{
    public enum LinkMatchStrength
    {
        NoMatch = 0,
        PerfectMatch = 3,
    }

    public class ReceivedDynamicLink
    {
        public Uri Url { get; internal set; }
        public LinkMatchStrength MatchStrength { get; internal set; }
    }

    public class ReceivedDynamicLinkEventArgs : EventArgs
    {
        public ReceivedDynamicLink ReceivedDynamicLink { get; internal set; }
    }

    public static class DynamicLinks
    {
        // Never raised: no invite link reaches this machine.
        public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived;
    }
}

namespace EngineHost
{
    // Host side of the Firebase stand-in (not a Firebase API), for tests: what analytics was told.
    public static class FirebaseHost
    {
        public static bool CollectionEnabled { get; set; }

        // Every FirebaseAnalytics.LogEvent call in order: event name and parameters (lock the list to read it off the main thread).
        public static List<(string Name, Dictionary<string, object> Parameters)> Events { get; } = new List<(string, Dictionary<string, object>)>();
    }
}

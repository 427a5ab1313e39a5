// Stand-in for Unity's UnityEngine.Analytics.Analytics (analytics service; see README): custom events are recorded in
// EngineHost.UnityAnalyticsHost while analytics is enabled, and sent nowhere.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static bool enabled { get; set; } = true;

        public static void CustomEvent(string customEventName) => CustomEvent(customEventName, null);

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled) return;
            lock (EngineHost.UnityAnalyticsHost.Events)
                EngineHost.UnityAnalyticsHost.Events.Add((customEventName, new Dictionary<string, object>(eventData ?? new Dictionary<string, object>())));
        }
    }
}

namespace EngineHost
{
    // Host side of the Unity Analytics stand-in (not a Unity API), for tests: the custom events sent while enabled.
    public static class UnityAnalyticsHost
    {
        public static List<(string Name, Dictionary<string, object> Parameters)> Events { get; } = new List<(string, Dictionary<string, object>)>();
    }
}

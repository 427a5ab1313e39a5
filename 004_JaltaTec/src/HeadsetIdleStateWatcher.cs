using UnityEngine;

/// <summary>
/// Tells analytics whether the user is in the app: a headset taken off, or a desktop window left
/// for another, takes the app's focus away, and the headset then counts as idle.
/// </summary>
public static class HeadsetIdleStateWatcher
{
    public static bool IsHeadsetActive => Application.isFocused;
}

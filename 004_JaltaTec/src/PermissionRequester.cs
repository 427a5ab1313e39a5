/*
 * Requests Android runtime permissions through a Java plugin class and reports back which of them
 * were denied. RequestPermissions stores the callback, joins the names with '|' and calls the
 * plugin's static method with the current activity. The plugin answers through a message to the
 * GameObject named by PERMISSION_GRANTER, which reaches permissionRequestCallbackInternal.
 * InitializeInstance must run before a request on a device, because it sets that name and loads
 * the Java class and the activity. In the editor the callback gets an empty array at once.
 */
using UnityEngine;
using System;

public class PermissionRequester : MonoSingleton<PermissionRequester>
{

    private static readonly string PERMISSION_GRANTED = "PERMISSION_GRANTED"; //$NON-NLS-1$
    private static readonly string PERMISSION_DENIED = "PERMISSION_DENIED"; //$NON-NLS-1$
    private static readonly string PERMISSION_GRANTER = "PermissionGranter"; //$NON-NLS-1$

    /// <summary>
    /// Only one callback is held, so a second request made before the first answer replaces it, and
    /// both answers go to the newer callback.
    /// </summary>
    private Action<string[]> _permissionRequestCallback;
    public static bool PermissionsCheckFinished { get; protected set; }

    private static AndroidJavaClass _permissionGranterClass;
    private static AndroidJavaObject _activity;
    public void RequestPermissions(string[] permissions, Action<string[]> callback)
    {
        _permissionRequestCallback = callback;
        if (Application.isEditor)
        {
            // An empty array means nothing was denied, which is the same shape the plugin's "true"
            // answer produces.
            _permissionRequestCallback.Invoke(new string[0]);
            return;
        }
        string joinedPermission = "";
        for (int i = 0; i < permissions.Length; i++)
        {
            // The '|' goes only between items, e.g. {"A", "B"} becomes "A|B".
            joinedPermission += (i == 0 ? "" : "|") + permissions[i];
        }
        _permissionGranterClass.CallStatic("grantPermissions", _activity, joinedPermission);

    }

    protected override void InitializeInstance()
    {
        base.InitializeInstance();

        if (name != PERMISSION_GRANTER)
        { //This is used in plugin to SendMessage callback. If user doesn't attach us to that specificly
            name = PERMISSION_GRANTER; //named gameobject it will use default.
        }

        if (!Application.isEditor && Application.platform == RuntimePlatform.Android)
        {
            _permissionGranterClass = new AndroidJavaClass("co.dorralor.viewerplugin.PermissionGranter");
            _activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        }
    }

    private void permissionRequestCallbackInternal(string message)
    {
        string[] resultStrings = message.Split('|');
        // The answer's first field is "true" or "false" in any letter case, and the denied names
        // follow it, split on the same '|'.
        if (resultStrings[0].Equals("true", StringComparison.OrdinalIgnoreCase))
        {
            _permissionRequestCallback.Invoke(new string[0]);
        }
        else if (resultStrings[0].Equals("false", StringComparison.OrdinalIgnoreCase))
        {
            // Holds and copies Length - 1 items, e.g. "false|A|B" gives {"A",
            // "B"}.
            string[] deniedPermissions = new string[resultStrings.Length - 1];
            Array.Copy(resultStrings, 1, deniedPermissions, 0, resultStrings.Length - 1);
            _permissionRequestCallback.Invoke(deniedPermissions);

        }
        else
        {
            // Any other first field, including an empty message, is reported as a single
            // "Exception" entry rather than as denied permissions.
            _permissionRequestCallback.Invoke(new string[] { "Exception" });
        }
    }
}

/*
 * Records when the Gear VR back button goes down, and opens the platform's confirm-quit UI no more
 * than once every 5 seconds.
 */
using System.Diagnostics;
using UnityEngine;

public class DoubleBackToQuitGVR : MonoBehaviour {
    private float lastPressTime;
    private float lastQuitMenuShownTime;

    /// <summary>
    /// Calls to methods marked Conditional are compiled only when the VR_GEARVR symbol is defined.
    /// </summary>
    [Conditional("VR_GEARVR")]
    private void Update() {
        if (OVRInput.GetDown(OVRInput.Button.Back)) {
            lastPressTime = Time.realtimeSinceStartup;
        }
    }

    [Conditional("VR_GEARVR")]
    private void ShowConfirmQuitMenu() {
        float now = Time.time;

        const float minTimeUntilNextMenu = 5f;
        // As in the Mirage Solo version, a call at scene time 3 is skipped because the last-shown
        // time starts at 0.
        if (now - lastQuitMenuShownTime < minTimeUntilNextMenu) {
            return;
        }

        lastQuitMenuShownTime = now;

        UnityEngine.Debug.Log("[PlatformUI-ConfirmQuit] Showing @ " + Time.time.ToString());
        OVRManager.PlatformUIConfirmQuit();
    }
}

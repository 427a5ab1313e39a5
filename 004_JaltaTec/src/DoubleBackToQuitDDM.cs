/*
 * On a Mirage Solo device this quits the application when ShowConfirmQuitMenu is called, at most
 * once every 5 seconds. On any other device the component disables itself in Start.
 */
using UnityEngine;

public class DoubleBackToQuitDDM : MonoBehaviour {
    private float lastPressTime;
    private float lastQuitMenuShownTime;

    private void Start() {
        if (!VrDevice.IsMirageSolo) {
            this.enabled = false;
        }
    }

    private void ShowConfirmQuitMenu() {
        if (!VrDevice.IsMirageSolo) {
            return;
        }

        // Uses scene time, so the 5 second gap pauses while timeScale is 0.
        float now = Time.time;

        const float minTimeUntilNextMenu = 5f;
        // lastQuitMenuShownTime starts at 0, so a call at scene time 3 returns early and a call at
        // 6 quits.
        if (now - lastQuitMenuShownTime < minTimeUntilNextMenu) {
            return;
        }

        lastQuitMenuShownTime = now;

        Application.Quit();
    }

}

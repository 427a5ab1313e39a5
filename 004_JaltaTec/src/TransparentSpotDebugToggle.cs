/*
 * Turns the transparent-spot debug view on or off from a UI toggle and saves the choice in the
 * current dev settings. It does nothing until a ContentManager with a transparent-spot manager
 * exists.
 */
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;

public class TransparentSpotDebugToggle : MonoBehaviour
{
    public UnityEngine.UI.Toggle _toggle;

    public void OnValueChange()
    {
        if (!ContentManager.HasInstance || ContentManager.Instance.transparentSpotManager == null)
        {
            return;
        }

        ContentManager.Instance.transparentSpotManager.EnableDebug(_toggle.isOn);

        JaltaTec.Settings.SettingsManager.CurrentDevSettings.TransparentSpotDebugEnabled = _toggle.isOn;
    }
}

/*
 * Button drawn as an on/off switch, bound to the gyro setting or to background-music muting
 * depending on isGyroToggle. Every path first writes or flips the setting, then reads isOn back
 * from user settings before Refresh redraws. This keeps the switch matching the stored state.
 */
using JaltaTec.CharacterControl;
using JaltaTec.Pano;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.UI;

public class CustomToggle : Button
{
    [SerializeField] Image m_background;
    [SerializeField] Image m_handle;

    [SerializeField] Color onColor, offColor;
    public bool isOn = false;

    public bool isGyroToggle;
    public CameraController CameraController;
    public Swipe Swipe;
    /// <summary>
    /// For the gyro, Set flips the setting whatever value it receives; for music, Set(!isOn)
    /// applies the change and the following SetBGM applies the same state again.
    /// </summary>
    public void Toggle()
    {
        interactable = true;
        Set(!isOn);
        if (isGyroToggle)
        {
            isOn = SettingsManager.CurrentUserSettings.GyroEnabled;
            Refresh();
        }
        else
        {
            isOn = !SettingsManager.CurrentUserSettings.BgmMuted;
            SetBGM(isOn);
        }
    }

    public void Initialize()
    {
        if (isGyroToggle)
        {
            // Gyro toggles find the scene's CameraController here, so Initialize has to run before
            // Set or Toggle unless the field is assigned in the inspector.
            CameraController = GameObject.FindObjectOfType<CameraController>();
            isOn = SettingsManager.CurrentUserSettings.GyroEnabled;
            Refresh();
        }
        else
        {
            isOn = !SettingsManager.CurrentUserSettings.BgmMuted;
            Refresh();
        }
    }
    public void OnEnable()
    {
        if (isGyroToggle)
        {
            isOn = SettingsManager.CurrentUserSettings.GyroEnabled;
            Refresh();
        }
        else
        {
            isOn = !SettingsManager.CurrentUserSettings.BgmMuted;
            Refresh();
        }
    }


    public void Set(bool value)
    {
        if (isGyroToggle)
        {
            ToggleGyro();
            isOn = SettingsManager.CurrentUserSettings.GyroEnabled;
        }
        else
        {
            SetBGM(value);
            isOn = !SettingsManager.CurrentUserSettings.BgmMuted;
        }
        Refresh();
    }

    public void Refresh()
    {
        m_background.color = isOn ? onColor : offColor;
        // The handle sits 25 units right when on and 25 units left when off.
        m_handle.rectTransform.anchoredPosition = isOn ? new Vector2(25f, 0f) : new Vector2(-25f, 0f);
    }

    /// <summary>
    /// A true value means music plays: the settings, the video player and the background player all
    /// get mute set to !value.
    /// </summary>
    public void SetBGM(bool value)
    {
        SettingsManager.CurrentUserSettings.BgmMuted = !value;
        MonoSingleton<ContentManager>.Instance.MuteVideoPlayer(!value);
        BgmPlayer.SetMute(!value);
    }

    public void ToggleGyro()
    {
        CameraController.ToggleGyro();
    }
}

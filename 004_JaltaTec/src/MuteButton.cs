/*
 * Button that flips the BGM mute and the video player mute together and swaps its icon. The icon
 * follows every BgmPlayer.E_MuteChanged, and the saved setting sets it at start.
 */
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class MuteButton : MonoBehaviour
{
    [SerializeField] Image m_iconImage;
    [SerializeField] Sprite m_soundOnIcon;
    [SerializeField] Sprite m_soundOffIcon;

    Button m_button;

    void Awake()
    {
        m_button = GetComponent<Button>();
        m_button.onClick.AddListener(ToggleMute);
    }

    void Start()
    {
        SetSoundIcon(SettingsManager.CurrentUserSettings.BgmMuted);
        ContentManager.Instance.MuteVideoPlayer(SettingsManager.CurrentUserSettings.BgmMuted);
        // Subscribed in Start and removed in OnDestroy, so the icon follows any mute change, including
        // ones made elsewhere.
        BgmPlayer.E_MuteChanged += SetSoundIcon;
    }

    void OnDestroy()
    {
        BgmPlayer.E_MuteChanged -= SetSoundIcon;
    }

    /// <summary>
    /// SetMute raises E_MuteChanged, so SetSoundIcon runs during this call and mutes the video a
    /// second time.
    /// </summary>
    public void ToggleMute()
    {
        bool isMuted = !BgmPlayer.IsMuted;
        BgmPlayer.SetMute(isMuted);
        ContentManager.Instance.MuteVideoPlayer(isMuted);
    }

    void SetSoundIcon(bool isMuted)
    {
        m_iconImage.sprite = isMuted ? m_soundOffIcon : m_soundOnIcon;
        ContentManager.Instance.MuteVideoPlayer(isMuted);
    }
}

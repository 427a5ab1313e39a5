/*
 * Mute toggle in the radial menu that keeps the background music, the video player, its own icon
 * and the burger menu's "toggleAudio" icon in step. It starts from the saved setting and then
 * follows BgmPlayer's E_MuteChanged, so a mute changed elsewhere also updates this icon.
 */
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Settings;
using JaltaTec.UI.BurgerMenu;
using UnityEngine.UI;

namespace JaltaTec.UI
{
    public class AudioRadialButton: RadialMenuButton
    {
        public AudioRadialButton(Image image, UnityEngine.Sprite onIcon, UnityEngine.Sprite offIcon, UltimateRadialMenu.UltimateRadialButton button)
        {
            m_iconImage = image;
            m_OnIcon = onIcon;
            m_OffIcon = offIcon;
            this.button = button;

            // Applies the saved mute state before subscribing, so the icon and video player match
            // settings from the start.
            SetIcon(SettingsManager.CurrentUserSettings.BgmMuted);
            ContentManager.Instance.MuteVideoPlayer(SettingsManager.CurrentUserSettings.BgmMuted);
            BgmPlayer.E_MuteChanged += SetIcon;
        }

        public override void PressButton()
        {
            // Toggles from the player's live state, not the saved setting; the icon update arrives
            // through E_MuteChanged.
            bool toBeMuted = !BgmPlayer.IsMuted;
            BgmPlayer.SetMute(toBeMuted);
            ContentManager.Instance.MuteVideoPlayer(toBeMuted);
        }

        public override void SetIcon(bool isMuted)
        {
            // A muted state shows the off sprite and marks the burger menu icon as off, the
            // inverse of isMuted.
            m_iconImage.sprite = isMuted ? m_OffIcon : m_OnIcon;
            BurgerMenuController.Instance.SetButtonIconState("toggleAudio", !isMuted);
            ContentManager.Instance.MuteVideoPlayer(isMuted);
        }

        /// <summary>
        /// Re-applies the saved setting to both the icon and the music player, overriding any live
        /// state that differs.
        /// </summary>
        public override void RefreshIcon()
        {
            bool isMuted = SettingsManager.CurrentUserSettings.BgmMuted;
            SetIcon(isMuted);
            BgmPlayer.SetMute(isMuted);
        }

        public override void EnableButton()
        {
            button.EnableButton();
        }

        public override void DisableButton()
        {
            button.DisableButton();
        }
    }
}

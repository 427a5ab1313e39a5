/*
 * Radial menu button that takes over the session when pressed, enabled or disabled by network
 * state. The constructor publishes itself as the static Instance and subscribes to network state
 * changes and master-client switches. Both events end in OnNetStateChanged, which decides whether
 * the button is enabled.
 */
using Networking;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using static UltimateRadialMenu;

public class PresenterRadialButton : RadialMenuButton
{
    public static PresenterRadialButton Instance;

    public PresenterRadialButton(Image image, Sprite onIcon, Sprite offIcon, UltimateRadialButton button)
    {
        Instance = this;
        targetId = 4;
        m_iconImage = image;
        m_OnIcon = onIcon;
        m_OffIcon = offIcon;
        this.button = button;
        m_iconImage.sprite = m_OnIcon;
        OnNetStateChanged(NetStateManager.CurrentStateType);
        NetStateManager.E_StateChanged += OnNetStateChanged;
        // SessionManager._sessionController must already exist when this button is built.
        SessionManager._sessionController.E_OnMasterSwitched += RefreshIcon;
    }

    public override void PressButton()
    {
        SessionManager.TakeoverSession();
    }

    public override void SetIcon(bool isOn)
    {
    }

    public override void RefreshIcon()
    {
        OnNetStateChanged(NetStateManager.CurrentStateType);
    }

    public override void EnableButton()
    {
        button.EnableButton();
    }

    public override void DisableButton()
    {
        button.DisableButton();
    }

    private void OnNetStateChanged(NetStateType state)
    {
        // The button is enabled only while in a room with user info present and takeover
        // capability. In that state it must also be a non-master client or in a FreeRoam follow
        // mode; every other case disables it.
        if (state == NetStateType.InRoom && UserInfo.HasInstance && TakeoverButton.takeoverCapable)
        {
            if (!PhotonNetwork.IsMasterClient || PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.FreeRoam)
            {
                EnableButton();
                return;
            }
        }
        DisableButton();
    }
}

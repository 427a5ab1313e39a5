/*
 * A radial menu button that turns the pointer of the shared static SessionController on or off. It
 * enables itself only while the network state is InRoom. SessionController must be assigned before
 * PressButton or RefreshIcon is called.
 */
using Networking;
using UnityEngine.UI;
using UnityEngine;

public class DrawingRadialButton : RadialMenuButton
{
    public static SessionControllerBase_Oculus SessionController;
    /// <summary>
    /// Starts with the "on" sprite whatever the pointer's state. It subscribes to a static event,
    /// and nothing shown here unsubscribes, so the event keeps each instance reachable.
    /// </summary>
    public DrawingRadialButton(Image image, Sprite onIcon, Sprite offIcon, UltimateRadialMenu.UltimateRadialButton button) {
        targetId = 3;
        m_iconImage = image;
        m_OnIcon = onIcon;
        m_OffIcon = offIcon;
        this.button = button;
        m_iconImage.sprite = m_OnIcon;

        NetStateManager.E_StateChanged += OnNetStateChanged;
    }

    /// <summary>
    /// Toggles the pointer and then passes the new state to SetIcon.
    /// </summary>
    public override void PressButton() {
        if (SessionController.isPointerOn) {
            SessionController.DisablePointer();
        } else {
            SessionController.EnablePointer();
        }

        SetIcon(SessionController.isPointerOn);
    }

    public override void SetIcon(bool isOn) {
    }

    public override void RefreshIcon() {
        SetIcon(SessionController.isPointerOn);
    }

    public override void EnableButton() {
        button.EnableButton();
    }

    public override void DisableButton() {
        button.DisableButton();
    }

    /// <summary>
    /// Every state other than InRoom disables the button.
    /// </summary>
    public void OnNetStateChanged(NetStateType state) {
        if (state == NetStateType.InRoom) {
            EnableButton();
        } else {
            DisableButton();
        }
    }
}

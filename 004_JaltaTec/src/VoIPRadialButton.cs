/*
 * Adapts VoIP toggling to a radial menu slot. A static session controller is captured whenever the
 * network state becomes InRoom, and VoipState and PressButton read and toggle its m_voipEnabled
 * flag. The four-argument constructor binds an icon and an UltimateRadialButton, applies the
 * current state at once, then follows state and VoIP change events. The parameterless constructor
 * only keeps the session controller current, for callers without a radial menu. Because the
 * controller and E_VoipStateChanged are static, all instances share them.
 */
using System;
using Networking;
using Photon.Realtime;
using JaltaTec.Settings;
using static UltimateRadialMenu;
using UnityEngine;
using UnityEngine.UI;

public class VoIPRadialButton : RadialMenuButton
{

    public static SessionControllerBase _sessionControllerBase;
    public static Action<bool> E_VoipStateChanged;

    public static bool VoipState
    {
        get
        {
            // False until some instance has seen InRoom and captured a controller.
            if (_sessionControllerBase.IsNull()) return false;
            return _sessionControllerBase.m_voipEnabled;
        }
    }

    public VoIPRadialButton(Image image, Sprite onIcon, Sprite offIcon, UltimateRadialButton button)
    {
        targetId = 1;
        m_iconImage = image;
        m_OnIcon = onIcon;
        m_OffIcon = offIcon;
        this.button = button;
        // Starts with the off icon, then applies the current network state at once, so a button
        // created while already in a room is enabled now rather than on the next state change.
        SetIcon(false);

        OnNetStateChanged(NetStateManager.CurrentStateType);
        
       
        NetStateManager.E_StateChanged += OnNetStateChanged;
        E_VoipStateChanged += OnVoipStateChanged;
    }


    public VoIPRadialButton()
    {
        OnNetStateChangedNoButton(NetStateManager.CurrentStateType);
        NetStateManager.E_StateChanged += OnNetStateChangedNoButton;
    }
    public override void PressButton()
    {
        _sessionControllerBase.ToggleVoip();
    }


    /// <summary>
    /// The on icon is drawn narrower (42.24 × 61.44) than the square off icon (61.44 × 61.44).
    /// </summary>
    public override void SetIcon(bool isOn)
    {
        m_iconImage.sprite = isOn ? m_OnIcon : m_OffIcon;
        if (isOn)
        {

            m_iconImage.rectTransform.sizeDelta = new Vector2(42.24f, 61.44f);
        }
        else
        {
            m_iconImage.rectTransform.sizeDelta = new Vector2(61.44f, 61.44f);
        }
    }

    public override void RefreshIcon()
    {
        // Reads the session flag rather than an event value, and leaves the icon size unchanged.
        m_iconImage.sprite = VoipState ? m_OnIcon : m_OffIcon;
    }

    public override void EnableButton()
    {
        button.EnableButton();
    }

    public void OnVoipStateChanged(bool voipOn)
    {
        SetIcon(voipOn);
    }

    public override void DisableButton()
    {
        button.DisableButton();
    }

    private void OnNetStateChanged(NetStateType state)
    {
        if (state == NetStateType.InRoom)
        {
            _sessionControllerBase = SessionControllerBase.Instance;
            EnableButton();
        } else
        {
            DisableButton();
        }
        RefreshIcon();
    }

    private void OnNetStateChangedNoButton(NetStateType state)
    {
        if (state == NetStateType.InRoom)
        {
            _sessionControllerBase = SessionControllerBase.Instance;
        } 
    }
}

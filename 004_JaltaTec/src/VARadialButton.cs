/*
 * Radial-menu entry that toggles the voice assistant and shows its on/off icon. Whether the button
 * is enabled follows UserInfo availability and the VoIP state, with VoIP winning, so the button
 * stays disabled while VoIP is on.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class VARadialButton : RadialMenuButton
{
    public static WhisperVoiceAssistant VoiceAssistant;
    public static Action<bool> E_VAStateChanged;  

    public VARadialButton(Image image, Sprite onIcon, Sprite offIcon, UltimateRadialMenu.UltimateRadialButton button)
    {
        targetId = 2;

        m_iconImage = image;
        m_OnIcon = onIcon;
        m_OffIcon = offIcon;
        this.button = button;
        m_iconImage.sprite = m_OffIcon;

        // The icon starts as off and changes only when E_VAStateChanged fires; it does not read
        // the assistant's current state here.
        E_VAStateChanged += OnVAStateChanged;
        VoIPRadialButton.E_VoipStateChanged += OnVoipStateChanged;

        if (UserInfo.VoiceAssistantAvailable)
        {
            EnableButton();
        }
        else
        {
            DisableButton();
        }

        UserInfo.E_Set += OnUserInfoSet;
    }

    /// <summary>
    /// Creates an instance with no image, icons, button or event subscriptions, so the icon and
    /// enable methods need those fields set before use.
    /// </summary>
    public VARadialButton()
    {
    }

    public override void PressButton()
    {
        if (!VoiceAssistant.IsNull()) { VoiceAssistant.ToggleVA(); };
    }

    public override void SetIcon(bool isOn)
    {
        m_iconImage.sprite = isOn ? m_OnIcon : m_OffIcon;
    }

    public void OnVAStateChanged(bool isOn)
    {
        SetIcon(isOn);
    }

    public void OnVoipStateChanged(bool isVoipOn)
    {
        if (isVoipOn)
        {
            DisableButton();
        }
        else
        {
            // Turning VoIP off re-enables the button only when the assistant is available, so an
            // unavailable assistant stays disabled.
            if (UserInfo.VoiceAssistantAvailable)
            EnableButton();
        }
    }

    public override void RefreshIcon()
    {
        // Unlike SetIcon, this reads the static VAenabled flag directly instead of taking the
        // state as an argument.
        m_iconImage.sprite = WhisperVoiceAssistant.VAenabled ? m_OnIcon : m_OffIcon;
    }

    public void OnUserInfoSet()
    {
        if (UserInfo.VoiceAssistantAvailable)
        {
            EnableButton();
        }
        else
        {
            DisableButton();
        }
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

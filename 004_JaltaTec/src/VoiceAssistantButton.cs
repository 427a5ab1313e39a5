/*
 * Screen button for the voice assistant. It is visible only when UserInfo reports the assistant
 * available, is greyed out while VoIP is on, and shows the enabled icon only when the VA setting
 * is on and the button is interactable. Clicks toggle the assistant registered in
 * VARadialButton.VoiceAssistant.
 */
using System.Collections;
using System.Collections.Generic;
using Networking;
using OpenAI;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class VoiceAssistantButton : MonoBehaviour
{
    public static WhisperVoiceAssistant VoiceAssistant;
    public Button Button { get; private set; }
    [SerializeField] private Image _icon;

    [SerializeField] private Sprite _enabledSprite;
    [SerializeField] private Sprite _disabledSprite;

    IEnumerator Start()
    {
        new VARadialButton();

        UserInfo.E_Set += RefreshIcon;
        VARadialButton.E_VAStateChanged += SetIcon;
        VoIPRadialButton.E_VoipStateChanged += EnableButton;
        Button = GetComponent<Button>();
        // Button is assigned before this wait, so RefreshIcon after it can read
        // Button.interactable.
        yield return null;
        RefreshIcon();
    }

    public void OnClick()
    {
        VARadialButton.VoiceAssistant.ToggleVA();
    }

    public void EnableButton(bool isVoipOn)
    {
        // VoIP and the assistant exclude each other: turning VoIP on disables this button.
        Button.interactable = !isVoipOn;
    }

    public void SetIcon(bool active)
    {
        _icon.sprite = active ? _enabledSprite : _disabledSprite;
    }

    public void RefreshIcon()
    {
        gameObject.SetActive(UserInfo.VoiceAssistantAvailable);
        bool state = JaltaTec.Settings.SettingsManager.CurrentUserSettings.VAEnabled && Button.interactable;
        _icon.sprite = state ? _enabledSprite : _disabledSprite;
    }

    private void OnDestroy()
    {
        UserInfo.E_Set -= RefreshIcon;
        VARadialButton.E_VAStateChanged -= SetIcon;
        VoIPRadialButton.E_VoipStateChanged -= EnableButton;
    }


}

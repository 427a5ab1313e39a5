/*
 * Shows a screen VoIP button only while in a room, swaps its icon on VoIP state events, and raises
 * the static E_OnButtonClicked when pressed. Start subscribes to network and VoIP events, waits
 * one frame, then applies the current network state. OnDestroy removes both subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Networking;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class VoIPButton : MonoBehaviour
{
    [SerializeField] private Image _icon;

    [SerializeField] private Sprite _enabledSprite;
    [SerializeField] private Sprite _disabledSprite;

    public static Action E_OnButtonClicked;


    private float _baseXPosition;
    private RectTransform _rectTf;

    private IEnumerator Start()
    {
        // Creates a VoIPRadialButton without a radial menu so that the shared session controller
        // is captured on entering a room.
        new VoIPRadialButton();
        _icon.sprite = _disabledSprite;
        _rectTf = GetComponent<RectTransform>();
        _baseXPosition = _rectTf.anchoredPosition.x;
        GetComponent<Button>().onClick.AddListener(()=>E_OnButtonClicked.InvokeIfNotNull());  
        NetStateManager.E_StateChanged += OnNetStateChanged;
        VoIPRadialButton.E_VoipStateChanged += SetVisualState;
        yield return null;
        OnNetStateChanged(
            NetStateManager.CurrentStateType
        );
    }

    private void OnNetStateChanged(NetStateType state)
    {
        if (Photon.Realtime.ConnectionHandler.AppQuits) return;
        gameObject.SetActive(state == NetStateType.InRoom);

        if (UserInfo.VoiceAssistantAvailable)
        {
            _rectTf.anchoredPosition = new Vector2(_baseXPosition, _rectTf.anchoredPosition.y);
        } else
        {
            // Example: with a base x of 100, the button sits at 145 when the voice assistant is
            // unavailable.
            _rectTf.anchoredPosition = new Vector2(_baseXPosition + 45, _rectTf.anchoredPosition.y); 
        }
    }

    public void SetVisualState(bool state)
    {
        _icon.sprite = state ? _enabledSprite : _disabledSprite;
    }

    private void OnDestroy()
    {
        NetStateManager.E_StateChanged -= OnNetStateChanged;
        VoIPRadialButton.E_VoipStateChanged -= SetVisualState;
    }

}

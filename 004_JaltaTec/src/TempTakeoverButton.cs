/*
 * Drives a button that is active only for a non-master client inside a Photon room whose follow
 * mode is not FreeRoam, and forwards its clicks through E_OnButtonClicked. Start adds the click
 * listener, waits one frame, then subscribes to NetStateManager state changes and applies the
 * current state once. OnDestroy removes that subscription. Hiding through
 * RefreshTempTakeoverButton also resets the icon to the disabled sprite, while RefreshVisibility
 * only toggles the object.
 */
using Networking;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TempTakeoverButton : MonoBehaviour
{
    [SerializeField]
    private Image _icon;

    [SerializeField]
    private Sprite _enabledSprite;
    [SerializeField]
    private Sprite _disabledSprite;

    public Action E_OnButtonClicked;

    IEnumerator Start()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            E_OnButtonClicked.InvokeIfNotNull();
        });


        yield return null;

        NetStateManager.E_StateChanged += OnNetStateChanged;

        // The event reports only later changes, so the state current at subscription time is
        // applied by hand.
        OnNetStateChanged(NetStateManager.CurrentStateType);
    }

    void OnNetStateChanged(NetStateType state)
    {
        RefreshTempTakeoverButton();
    }

    void OnDestroy()
    {
        NetStateManager.E_StateChanged -= OnNetStateChanged;
    }

    public void RefreshTempTakeoverButton()
    {
        if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient && PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
            // Resets the icon so a button shown again later starts with the disabled sprite.
            SetVisualState(false);
        }
    }

    public void RefreshVisibility()
    {
        if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient && PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void SetVisualState(bool state)
    {
        _icon.sprite = state ? _enabledSprite : _disabledSprite;
    }
}

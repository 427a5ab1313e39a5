/*
 * Sets up the local avatar at startup. It links the avatar to hand input, initializes the Oculus
 * platform, requests the logged-in user and later the org-scoped ID, and tracks whether hand and
 * controller visuals should show. Update hands the user ID on to the scoped ID across frames, and
 * each time the avatar's Hidden flag changes it pushes visibility to the hand and controller
 * visuals and switches hand input. Tracking and focus callbacks are subscribed in Awake and
 * removed in OnDestroy.
 */
using Oculus.Avatar2;
using Photon.Pun;
using JaltaTec.InputManagement;
using UnityEngine;
using Oculus.Interaction;
using Oculus.Interaction.Input.Visuals;
using Oculus.Platform;
using Oculus.Platform.Models;


public class LocalAvatarSpawner : MonoBehaviour
{
    public GameObject m_localAvatarObject;
    public static GameObject LocalAvatar;

    public theVLocalAvatar avatar;

    public HandInputSelector HandInputSelector;
    
    private OvrAvatarManager manager;
    public static ulong OculusScopedID;

    public static ulong OculusID = 0;
    private bool prevAvatarHidden;
    public HandVisual leftHandVisual;
    public HandVisual rightHandVisual;

    public OVRControllerVisual LeftControllerVisual;
    public OVRControllerVisual RightControllerVisual;
    public Transform controllers;


    public ulong id;
    public static LocalAvatarSpawner Instance;
    private bool appIsFocused = true;

    private bool avatarIsSet = false;

    void Awake() {
        LocalAvatar = m_localAvatarObject;
        // Requires m_localAvatarObject to carry theVLocalAvatar; later code uses avatar without
        // null checks.
        avatar = LocalAvatar.GetComponent<theVLocalAvatar>();
        HandInputSelector.LocalAvatar = avatar;

        Core.Initialize();
        Users.GetLoggedInUser().OnComplete(GetLoggedInUserCallback);
        Request.RunCallbacks();

        OVRManager.TrackingLost += OnTrackingLost;
        OVRManager.TrackingAcquired += OnTrackingAcquired;
        OVRManager.InputFocusAcquired += OnInputFocused;
        OVRManager.InputFocusLost += OnInputFocusLost;
        // The static visibility flags are set before any visual reads them, and prevAvatarHidden
        // records the starting state so Update reacts only to later changes.
        HandVisual.localAvtarIsVisible = !avatar.Hidden;
        OVRControllerVisual.localAvatarIsVisible = !avatar.Hidden;
        prevAvatarHidden = avatar.Hidden;
        Instance = this;
    }

    private bool scopedIdRequested = false;
    private bool scopedIdPublished = false;
    public ulong scopedID;
    private void GetLoggedInUserCallback(Message<User> message) {
        if (!message.IsError)
        {
            id = message.Data.ID;
            OculusID = message.Data.ID;
        }
        // The avatar is enabled even if the lookup fails; id then stays 0, so no scoped ID is ever
        // requested.
        avatar.enabled = true;
    }
    private void GetLoggedInScopedUserCallback(Message<OrgScopedID> message) {
        // Enables the avatar whether or not the scoped ID arrived.
        avatar.enabled = true;
        if (!message.IsError)
        {
            scopedID = message.Data.ID;
        }
    }

    public void GetUserCallback(Message<User> message) {
    }

    public void Update() {
        // Works across frames: it requests the scoped ID once id is known, then publishes it to
        // OculusScopedID when it arrives. scopedIdRequested and scopedIdPublished limit each call
        // to once.
        if (OculusScopedID == 0)
        {
            if (id != 0 && !scopedIdRequested)
            {
                scopedIdRequested = true;
                Users.GetOrgScopedID(id).OnComplete(GetLoggedInScopedUserCallback);
            }

            if (scopedID != 0 && !scopedIdPublished)
            {
                OculusScopedID = scopedID;
                scopedIdPublished = true;
                Users.GetUser(scopedID).OnComplete(GetUserCallback);
            }
        }


        // Comparing against the stored value refreshes the visuals once per change, not every
        // frame.
        if (prevAvatarHidden != avatar.Hidden)
        {
            HandVisual.localAvtarIsVisible = !avatar.Hidden;
            OVRControllerVisual.localAvatarIsVisible = !avatar.Hidden;
            prevAvatarHidden = avatar.Hidden;
            leftHandVisual.UpdateVisibility();
            rightHandVisual.UpdateVisibility();
            LeftControllerVisual.ForceUpdate();
            RightControllerVisual.ForceUpdate();
            HandInputSelector.ChangeHand();
        }
    }

    private void OnDestroy() {
        // OVRManager's events are static, so leaving these handlers subscribed would keep calling
        // this destroyed component.
        OVRManager.TrackingLost -= OnTrackingLost;
        OVRManager.TrackingAcquired -= OnTrackingAcquired;
        OVRManager.InputFocusAcquired -= OnInputFocused;
        OVRManager.InputFocusLost -= OnInputFocusLost;
    }

    public void OnTrackingLost() {
    }

    public void OnInputFocused() {
        appIsFocused = true;
    }

    public void OnInputFocusLost() {
        appIsFocused = false;
    }

    public void OnTrackingAcquired() {
    }

   

}

/*
 * Places a loading canvas in front of the user's head and fades it in or out through
 * ImageTimedFader, raising an event when each fade completes. The last placement is kept in static
 * fields, so a newly started indicator appears where the previous one was left.
 */
using System;
using JaltaTec;
using JaltaTec.UI;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(ImageTimedFader))]
public class LoadingIndicator : MonoBehaviour
{
    [SerializeField] private float m_headOffsetMagnitude = 2;
    [SerializeField]
    private Transform headTransform;

    public event Action E_FadedIn_OneShot;
    public event Action E_FadedOut_OneShot;

    [SerializeField] private float fadeInSpeed = 3f;
    [SerializeField] private float fadeOutSpeed = 1f;

    private Transform canvasTransform;

    static private Vector3? s_lastPosition;

    static private Quaternion? s_lastRotation;

    private ImageTimedFader fader;

    void Start()
    {
        fader = GetComponent<ImageTimedFader>();
        // Each fader callback raises its event through InvokeAndClear, with the event field passed
        // by ref.
        fader.OnFadedIn.AddListener(() => E_FadedIn_OneShot.InvokeAndClear(ref E_FadedIn_OneShot));
        fader.OnFadedOut.AddListener(() => E_FadedOut_OneShot.InvokeAndClear(ref E_FadedOut_OneShot));

        // The parent canvas is moved, not this object, so the indicator must sit under it.
        canvasTransform = transform.parent;

        SetLastPosition();
    }

    private void SetLastPosition()
    {
        if (s_lastPosition.HasValue && s_lastRotation.HasValue)
        {
            canvasTransform.position = s_lastPosition.Value;
            canvasTransform.rotation = s_lastRotation.Value;
        }
    }

    public void FadeIn() {
        // Only fade-in repositions the canvas; fade-out leaves it where it was.
        UpdatePosition();
        fader.FadingType = FadeType.FadingIn;
        fader.FadingSpeed = fadeInSpeed;
        fader.StartDelay = 0;
        fader.Activate();
    }

    public void FadeOut() {
        fader.FadingType = FadeType.FadingOut;
        fader.DelayInFrames = true;
        // Fade-out waits 4 frames before it begins.
        fader.StartDelay = 4;
        fader.FadingSpeed = fadeOutSpeed;
        fader.Activate();
    }

    private void UpdatePosition()
    {
        if (headTransform == null)
            return;

        Vector3 headForward = headTransform.forward;
        // Flattening y keeps the canvas level; even when the user looks down, it appears 2 units
        // ahead at head height.
        headForward.y = 0;
        canvasTransform.position = headTransform.position + headForward.normalized * m_headOffsetMagnitude;
        // Only yaw is copied, so the canvas turns with the head but never tilts.
        canvasTransform.eulerAngles = new Vector3(
            0,
            headTransform.eulerAngles.y,
            0);
        s_lastPosition = canvasTransform.position;
        s_lastRotation = canvasTransform.rotation;
    }
}

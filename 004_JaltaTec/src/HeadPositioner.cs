using System;
using UnityEngine;

/// <summary>
/// The player anchor above the head: its yaw is the view correction that turns the whole view,
/// for example to face the presenter in a shared session. Turns happen behind a screen fade when
/// the main camera has a ScreenFader.
/// </summary>
public class HeadPositioner : MonoSingleton<HeadPositioner>
{
    public bool IsViewCorrectionApplied { get; private set; }

    public float GetPlayerTransformRotation()
    {
        return transform.eulerAngles.y;
    }

    public Quaternion GetViewCorrection()
    {
        return transform.localRotation;
    }

    /// <summary>
    /// Darkens the screen, turns the anchor to the yaw, clears the screen again and then calls
    /// onRotated.
    /// </summary>
    public void FadeOutRotateFadeIn(float yaw, Action onRotated = null)
    {
        var camera = Camera.main;
        var fader = camera != null ? camera.GetComponent<ScreenFader>() : null;
        if (fader == null)
        {
            Rotate(yaw);
            onRotated?.Invoke();
            return;
        }

        // ScreenFader's FadeIn ramps to black and its FadeOut back to clear.
        fader.FadeIn(() =>
        {
            Rotate(yaw);
            fader.FadeOut();
            onRotated?.Invoke();
        });
    }

    public void ResetAnchor()
    {
        transform.localRotation = Quaternion.identity;
        IsViewCorrectionApplied = false;
    }

    private void Rotate(float yaw)
    {
        transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        IsViewCorrectionApplied = !Mathf.Approximately(Mathf.Repeat(yaw, 360f), 0f);
    }
}

/*
 * Shows a full-screen message on this object's CanvasGroup: ShowScreen fades it in over 0.5 s,
 * holds it for displayTime, then starts a 0.5 s fade-out and runs the caller's callback.
 * CanDisplayNewScreen works as a lock, so only one message runs at a time and requests made while
 * it is false are dropped.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class TransitionWarningScreen : MonoSingleton<TransitionWarningScreen>
{
    [SerializeField]
    Text _messageLabel = default;

    // State
    Action _onScreenDisplayFinished;

    // Cached components
    CanvasGroup _canvasGroup;

    public bool CanDisplayNewScreen { get; private set; }

    protected override void InitializeInstance()
    {
        base.InitializeInstance();

        _canvasGroup = GetComponent<CanvasGroup>();

        CanDisplayNewScreen = true;
    }

    public void ShowScreen(string message, Action onComplete, float displayTime = 4.0f)
    {
        if (!CanDisplayNewScreen)
        {
            return;
        }

        // Cleared before any tween starts and set back only when the fade-out completes, so a call
        // made during the fade-in, the hold or the fade-out returns without effect.
        CanDisplayNewScreen = false;

        _messageLabel.text = message;
        _canvasGroup.blocksRaycasts = true;

        _canvasGroup.DOFade(1.0f, 0.5f).OnComplete(() =>
        {
            StartCoroutine(DelayedCall(displayTime, onComplete));
        });
    }

    IEnumerator DelayedCall(float delay, Action action)
    {
        yield return new WaitForSeconds(delay);

        _canvasGroup.DOFade(0.0f, 0.5f).OnComplete(() =>
        {
            _canvasGroup.blocksRaycasts = false;
            CanDisplayNewScreen = true;
        });

        // Runs as the fade-out starts, not when it ends, so a ShowScreen call made from this
        // callback is still ignored.
        action.InvokeIfNotNull();
    }
}

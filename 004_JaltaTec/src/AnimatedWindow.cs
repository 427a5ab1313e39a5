/*
 * Drives a window through open, close and hide animations while gating input with the CanvasGroup.
 * Components are cached on first use and the "close" animation event is hooked up then. Close and
 * Hide block input at once and start their animations; the object is deactivated and Closed raised
 * only when the animation fires "close", and not after Hide.
 */
using System;
using UnityEngine;
using Random = System.Random;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AnimationEvent))]
[RequireComponent(typeof(CanvasGroup))]
public class AnimatedWindow : MonoBehaviour
{
    public event Action Closed;

    private bool isInitialized;
    private Animator animator;
    private AnimationEvent animationEvent;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Set by Hide, so the later "close" animation event neither deactivates the object nor raises
    /// Closed.
    /// </summary>
    private bool ishidden;

    public bool IsOpened { get; protected set; }

    /// <summary>
    /// Every public entry point calls this first, so the components are found and the "close"
    /// subscription is added exactly once.
    /// </summary>
    private void EnsureInitialization()
    {
        if (isInitialized)
        {
            return;
        }

        isInitialized = true;
        animator = GetComponent<Animator>();
        animationEvent = GetComponent<AnimationEvent>();
        canvasGroup = GetComponent<CanvasGroup>();
        animationEvent.Subscribe("close", OnClosed);
    }

    public void Enable()
    {
        EnsureInitialization();
        canvasGroup.interactable = true;
    }

    public void Disable()
    {
        EnsureInitialization();
        canvasGroup.interactable = false;
    }

    public void Open()
    {
        if (IsOpened)
        {
            return;
        }

        IsOpened = true;
        ishidden = false;

        EnsureInitialization();
        Enable();
        // The object is activated before the trigger is set, because an inactive Animator does not
        // play it.
        gameObject.SetActive(true);
        animator.SetTrigger("open");
    }

    public void Close()
    {
        if (!IsOpened)
        {
            return;
        }

        IsOpened = false;
        ishidden = false;

        EnsureInitialization();
        Disable();
        // The object stays active until the animation's "close" event reaches OnClosed.
        animator.SetTrigger("close");
    }

    public void Hide()
    {
        if (!IsOpened)
        {
            return;
        }

        IsOpened = false;
        ishidden = true;

        EnsureInitialization();
        Disable();
        animator.SetTrigger("hide");
    }

    private void OnClosed()
    {
        if (ishidden)
        {
            return;
        }

        EnsureInitialization();
        gameObject.SetActive(false);
        Closed.InvokeIfNotNull();
    }
}

/*
 * Generic singleton toast that shows queued messages one at a time with a fade. Post enqueues a
 * message, and MoveQueue starts the next one when none is showing and posting is allowed. If
 * posting is not allowed yet, MoveQueue retries every second. Each fade-out re-enters MoveQueue,
 * and an empty queue raises E_QueueEmptied.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using JaltaTec.InputManagement;
using JaltaTec.Pano;
using JaltaTec.UI;
using UnityEngine;
using UnityEngine.UI;

public class Toast<T> : MonoSingleton<T> where T : Toast<T>
{
    public static event Action E_QueueEmptied;
    
    [SerializeField] protected float m_displayTime = 2.0f;
    [SerializeField] protected float m_fadeTime = 0.5f;

    [SerializeField] protected ImageTimedFader m_sceneStartFader = null;
    [SerializeField] protected GraphicTimedFader m_sceneStartFader2 = null;
    
    protected RectTransform m_toastTransform;
    protected CanvasGroup m_canvasGroup;
    protected Text m_text;
    
    private ToastMessage _currentMessage;
    protected bool m_isDisplayingToast;
    /// <summary>
    /// Set when either scene-start fader finishes. Until then, CanPost is false unless
    /// IsAlwaysReady is set.
    /// </summary>
    protected bool m_isReadyToPost;
    
    protected Queue<ToastMessage> m_quque = new Queue<ToastMessage>();

    [SerializeField] protected bool IsAlwaysReady;
    
    protected override void InitializeInstance()
    {
        m_toastTransform = GetComponent<RectTransform>();
        m_canvasGroup = GetComponent<CanvasGroup>();
        m_text = GetComponentInChildren<Text>();
        
        if (m_sceneStartFader != null)
            m_sceneStartFader.OnFinished.AddListener(() => m_isReadyToPost = true);

        if (m_sceneStartFader2 != null)
            m_sceneStartFader2.OnFinished.AddListener(() => m_isReadyToPost = true);
    }

    public static void Post(string message, float displayTime = 0.0f)
    {
        // Messages that are empty or shorter than 6 characters are dropped.
        if (string.IsNullOrEmpty(message) || message.Length < 6) return;
        
        Instance.IPost(message, displayTime);
    }

    private void IPost(string message, float displayTime)
    {
        // The display time is never below the configured default. Example: Post(msg, 0) with
        // m_displayTime 2.0 shows for 2.0 s, and Post(msg, 3) shows for 3 s.
        m_quque.Enqueue(new ToastMessage(message, Mathf.Max(displayTime, m_displayTime)));
        MoveQueue();
    }

    void MoveQueue()
    {
        // This also fires after the last message fades out, because the animation's completion
        // calls back into this method.
        if (m_quque.Count == 0)
        {
            E_QueueEmptied.InvokeIfNotNull();
            return;
        }
        if (m_isDisplayingToast) return;
        if (!CanPost())
        {
            // Invoke calls MoveQueue by name, so renaming MoveQueue breaks this retry.
            Invoke("MoveQueue", 1.0f);
            return;
        }

        m_isDisplayingToast = true;
        _currentMessage = m_quque.Dequeue();
        m_text.text = _currentMessage.Message;
        SetToastTransform();
        RunToastAnimation();

    }

    protected virtual void SetToastTransform()
    {
        // Sizes the toast to the text width plus 100 units of padding.
        m_toastTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_text.preferredWidth + 100.0f);
    }

    protected void RunToastAnimation()
    {
        // Fade in, hold for the message's display time as the delay, then fade out. With the
        // defaults this takes 0.5 + 2 + 0.5 = 3 s. The display flag is cleared only at the very
        // end.
        m_canvasGroup.DOFade(1.0f, m_fadeTime)
            .OnComplete(() => m_canvasGroup.DOFade(0.0f, m_fadeTime)
                .SetDelay(_currentMessage.DisplayTime)
                .OnComplete(() =>
                    {
                        m_isDisplayingToast = false;
                        MoveQueue();
                    }));
    }

    bool CanPost()
    {
        // && binds tighter than ||, so IsAlwaysReady alone is enough. Otherwise the scene fader
        // must have finished, and ContentManager must be absent or ready to load content.
        return IsAlwaysReady || m_isReadyToPost && (!ContentManager.HasInstance || ContentManager.Instance.IsReadyToLoadContent());
    }
    
    protected class ToastMessage
    {
        public String Message { get; private set; }
        public float DisplayTime { get; private set; }
        
        public ToastMessage(string message, float displayTime)
        {
            Message = message;
            DisplayTime = displayTime;
        }
    }
}

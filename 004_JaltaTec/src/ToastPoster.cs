/*
 * Shows queued messages one after another on this object's Text with cross-fades. Post enqueues a
 * message and starts the display coroutine when none is running. The coroutine drains the queue
 * and then notifies EmptiedQueue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class ToastPoster: MonoBehaviour
{
    [SerializeField]
    private float messageFadeTime = 0.25f;
    [SerializeField]
    private float messageDisplayTime = 1.5f;

    private Text textLabel;
    private Queue<string> messageQueue = new Queue<string>();
    private bool isDisplayingMessage;
    /// <summary>
    /// The waits are built once in Awake, so later changes to the time fields do not affect them.
    /// </summary>
    private WaitForSeconds messageFadeWait;
    private WaitForSeconds messageDisplayWait;

    public event Action EmptiedQueue;

    /// <summary>
    /// Stopping the coroutine leaves the flag set, so it is cleared here. Pending messages are
    /// dropped and the label is hidden.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        isDisplayingMessage = false;
        textLabel.canvasRenderer.SetAlpha(0);
        messageQueue.Clear();
    }

    void Awake()
    {
        textLabel = GetComponent<Text>();
        messageFadeWait = new WaitForSeconds(messageFadeTime);
        messageDisplayWait = new WaitForSeconds(messageDisplayTime);
        textLabel.canvasRenderer.SetAlpha(0);
    }

    public void Post(string message)
    {
        // Posts made while the component is inactive are discarded.
        if(!isActiveAndEnabled)
            return;

        messageQueue.Enqueue(message);
        MovePostQueue();
    }

    private void MovePostQueue()
    {
        if (isDisplayingMessage)
            return;

        isDisplayingMessage = true;

        StartCoroutine(DisplayToastCoroutine());
    }

    private IEnumerator DisplayToastCoroutine()
    {
        // Messages posted while this loop runs join the same pass. Each takes 0.25 + 1.5 + 0.25 =
        // 2 s with the defaults.
        while (messageQueue.Count > 0)
        {
            textLabel.text = messageQueue.Dequeue();
            textLabel.CrossFadeAlpha(1f, messageFadeTime, true);
            yield return messageFadeWait;
            yield return messageDisplayWait;
            textLabel.CrossFadeAlpha(0.0f, messageFadeTime, true);
            yield return messageFadeWait;
        }

        // Subscribers are notified through InvokeAndClear with the event passed by reference.
        EmptiedQueue.InvokeAndClear(ref EmptiedQueue);

        isDisplayingMessage = false;
    }
}

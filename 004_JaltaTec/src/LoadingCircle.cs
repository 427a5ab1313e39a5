/*
 * Shows a spinning loading circle while any loading-lock flag is set. RunForProcess adds flags and
 * fades the circle in; RemoveLock clears flags and fades it out once none remain, so overlapping
 * processes keep it visible until the last one ends. Fading uses the CanvasGroup when one is
 * assigned and the Image's own alpha otherwise, and the circle rotates only while visible.
 */
using System;
using System.Collections;
using JaltaTec;
using UnityEngine;
using UnityEngine.UI;

public class LoadingCircle : MonoBehaviour
{
    /// <summary>
    /// Bit flags let several processes hold the circle at the same time; NotLoading has to stay 0.
    /// </summary>
    [Flags]
    public enum LoadingLock
    {
        NotLoading                 = 0,
        Login                      = 1 << 0,
        ContentDownload            = 1 << 1,
        ThumbnailsDownload         = 1 << 2,
        MagicCodeResolution        = 1 << 3,
        ContentSyncWasInit         = 1 << 4,
    }
    
    [SerializeField] private float fadingTime = 1f;
    [SerializeField] private float rotationSpeed = 1f;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private bool disableLogic;
    
    private Transform tForm;
    private Image circleImage;
    private IEnumerator fadingCoroutine;
    private LoadingLock loadingLock;
    private bool isRunning = false;

    /// <summary>
    /// The 0.05 threshold stops rotation once a fade-out is nearly finished.
    /// </summary>
    private bool IsVisible =>
        (canvasGroup ? canvasGroup.alpha : circleImage.canvasRenderer.GetAlpha()) > 0.05f;

    private void Awake() {
        tForm = transform;
        circleImage = GetComponent<Image>();
        
        // With disableLogic set, the authored starting alpha is left unchanged.
        if(disableLogic)
            return;

        if (canvasGroup != null) {
            canvasGroup.alpha = 0f;
        }
        else {
            circleImage.canvasRenderer.SetAlpha(0f);
        }
    }
    
    private void Update() {
        if (IsVisible)
            tForm.Rotate(0f, 0f, rotationSpeed * Time.deltaTime);
    }

    /// <summary>
    /// isRunning prevents a fade-in that is already under way from restarting when more locks
    /// arrive.
    /// </summary>
    private void Run() {
        if(isRunning)
            return;
        isRunning = true;
        
        // Halting the previous fade stops a fade-in and a fade-out from both changing alpha.
        if(fadingCoroutine != null)
            Coroutiner.HaltCoroutine(fadingCoroutine);
        fadingCoroutine = Fade(1f);
        Coroutiner.RunCoroutine(fadingCoroutine);
    }

    public void RunForProcess(LoadingLock locks) {
        if (locks != LoadingLock.NotLoading) {
            loadingLock |= locks;
            Run();
        }
    }

    public void RemoveLock(LoadingLock locks) {
        // Example: with Login | ContentDownload held, removing Login leaves ContentDownload and
        // the circle stays up; removing that too reaches NotLoading and fades it out.
        loadingLock &= ~locks;
        if (loadingLock == LoadingLock.NotLoading && isRunning) {
            Stop();
        }
    }

    private void Stop() {
        if(!isRunning)
            return;
        isRunning = false;
        
        if(fadingCoroutine != null)
            Coroutiner.HaltCoroutine(fadingCoroutine);
        fadingCoroutine = Fade(0f);
        Coroutiner.RunCoroutine(fadingCoroutine);
    }

    private IEnumerator Fade(float targetValue) {
        if (canvasGroup == null) {
            // CrossFadeAlpha animates on the renderer itself, so the coroutine can end right away.
            circleImage.CrossFadeAlpha(targetValue, fadingTime, true);
            yield break;
        }
        
        targetValue = Mathf.Clamp01(targetValue);
        var startTime = Time.time;
        while (Time.time - startTime < 1f) {
            // The lerp factor is the elapsed seconds, so alpha eases toward the target over a
            // fixed 1 s and is then set to it exactly.
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetValue, Time.time - startTime);
            yield return null;
        }
        canvasGroup.alpha = targetValue;
    }
}

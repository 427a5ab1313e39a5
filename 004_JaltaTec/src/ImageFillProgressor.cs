/*
 * Fills a UI image over time while a pointer rests on this object, and raises E_OnProgressFilled
 * once the image is full. Pointer callbacks set isPointerOver and the shared static focus.
 * SetActive arms the object and restarts the activation delay. Each frame, Update either advances
 * or rewinds a time counter, and that counter is mapped to the image's fill amount. Once filled,
 * the image stays filled and the event does not fire again until ClearProgress, or SetActive with
 * unsetFill, resets it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ImageFillProgressor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private float activationDelay = 1f;
    [SerializeField] private float loadingDelay = 0.8f;
    [SerializeField] private float loadingTime = 0.5f;
    [SerializeField] private float unloadingFactor = 1;
    [SerializeField] private Image progressImage;
    private Transform _pointer;
    private float progress;
    private float activationCounter = 0;
    private bool isPointerOver;
    private bool isActive;
    private bool isFilled;
    private bool followPointer = false;

    public event Action E_OnProgressFilled;

    private static ImageFillProgressor _lastFocused;

    /// <summary>
    /// Filling waits until activationDelay seconds have passed since the last SetActive call.
    /// During that wait, with the pointer over and the object active, neither this condition nor
    /// the decrement condition holds, so the fill simply holds where it is.
    /// </summary>
    private bool ShouldIncrementFillAmount
        => isPointerOver && isActive && activationCounter >= activationDelay && !isFilled && !GyroTrackingSetupForTesting.TestMode;

    private bool ShouldDecrementFillAmount
        => (!isPointerOver || !isActive) && !isFilled;

    /// <summary>
    /// True while some instance holds focus. Focus moves to the most recently entered instance and
    /// is cleared only by that same instance on exit or destroy.
    /// </summary>
    public static bool IsLoading => _lastFocused != null;

    private void Start() { }

    private void Update()
    {
        if (isActive)
        {
            activationCounter += Time.deltaTime;
        }

        if (followPointer)
        {
            progressImage.transform.position = _pointer.transform.position;
        }

        if (ShouldIncrementFillAmount)
        {
            IncrementFillAmount();
        }
        else if (ShouldDecrementFillAmount)
        {
            DecrementFillAmount();
        }
    }

    public void ClearProgress()
    {
        progress = 0;
        isFilled = false;
        isPointerOver = false;
        progressImage.fillAmount = 0;
    }

    public void SetActive(bool active, bool unsetFill = false)
    {
        // Every call restarts the activation delay, even when active is unchanged.
        activationCounter = 0f;
        isActive = active;

        if (!active) isPointerOver = false;

        if (unsetFill)
        {
            isFilled = false;
            // Runs one rewind step right away, so the image starts emptying in this frame.
            DecrementFillAmount();
        }
    }

    /// <summary>
    /// Progress counts seconds of hover. With loadingDelay 0.8 and loadingTime 0.5, the fill stays
    /// 0 until 0.8 s, is 0.4 at 1.0 s and reaches 1 at 1.3 s. The filled flag and the event come on
    /// the frame after the fill reaches 1.
    /// </summary>
    private void IncrementFillAmount()
    {
        if (progressImage.fillAmount >= 1)
        {
            isFilled = true;
            E_OnProgressFilled.InvokeIfNotNull();
            return;
        }

        progress += Time.deltaTime;
        progressImage.fillAmount = Mathf.Clamp((progress - loadingDelay) / loadingTime, 0, 1);
    }

    /// <summary>
    /// Rewinds progress at unloadingFactor times real time and stops once progress is no longer
    /// positive, so progress may end slightly below zero.
    /// </summary>
    private void DecrementFillAmount()
    {
        if (progress > 0)
        {
            progress -= Time.deltaTime * unloadingFactor;
            progressImage.fillAmount = Mathf.Clamp((progress - loadingDelay) / loadingTime, 0, 1);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isPointerOver = true;
        _lastFocused = this;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isPointerOver = false;

        if (_lastFocused == this) _lastFocused = null;
    }

    public void OnPointerEnterBounds()
    {
        isPointerOver = true;
        _lastFocused = this;
    }

    public void OnPointerExitBounds()
    {
        followPointer = false;
        isPointerOver = false;

        if (_lastFocused == this) _lastFocused = null;
    }

    private void OnDestroy()
    {
        if (_lastFocused == this) _lastFocused = null;
    }
}

/*
 * Runs the hand-off from VR to 2D mode behind a fading overlay. MakeTransition sets the message
 * and starts a coroutine that fades the CanvasGroup in and waits for Escape, portrait orientation
 * or the back-to-VR button. It then either fades straight out, or disables XR, runs onFinished and
 * waits for the button before re-enabling XR. IsDuringTransition blocks a new transition while a
 * running coroutine is between fade-in and fade-out.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR;

[RequireComponent(typeof(CanvasGroup))]
public class VRModeTransitionController : MonoSingleton<VRModeTransitionController> 
{
    // Fields
    [Space(10)]
    [SerializeField]
    float _fadeTime = .5f;

    [Space(5)]
    [SerializeField]
    Text _messageLabel = default;
    [SerializeField]
    Button _backToVRButton = default;

    // State
    bool _backtoVRButtonPressed = false;

    // Cached Components
    private CanvasGroup _canvasGroup;
    public bool IsDuringTransition { get; private set; }
    // Methods
    protected override void InitializeInstance()
    {
 	    base.InitializeInstance();

        _canvasGroup = GetComponent<CanvasGroup>();

        // The listener only raises a flag; the coroutine polls it each frame and resets it at the
        // start of every transition.
        _backToVRButton.onClick.AddListener(() => _backtoVRButtonPressed = true);
    }

    /// <summary>
    /// Starts the transitions from VR to 2D
    /// </summary>
    public bool MakeTransition(string warningMessage, Action onFinished)
    {
        if (IsDuringTransition)
        {
            return false;
        }

        _messageLabel.text = warningMessage;
        _backToVRButton.gameObject.SetActive(true);

        StartCoroutine(TransitionCoroutine(onFinished));
        return true;
    }

    IEnumerator TransitionCoroutine(Action onFinished)
    {        
        _backtoVRButtonPressed = false;

        // With XR already off, the coroutine ends after one frame without fading or calling
        // onFinished.
        if(XRSettings.enabled == false)
        {
            yield return null;
            yield break;
        }

        // Fade camera
        _canvasGroup.blocksRaycasts = true;
        _canvasGroup.interactable = false;

        IsDuringTransition = true;

        _canvasGroup.alpha = 0;

        while (_canvasGroup.alpha < 1)
        {
            // Alpha grows by deltaTime / _fadeTime each frame; with _fadeTime 0.5 and 0.02 s
            // frames that is 0.04 per frame, so about 25 frames to reach 1.
            _canvasGroup.alpha = Mathf.Clamp(_canvasGroup.alpha + Time.deltaTime / _fadeTime, 0, 1);
            yield return null;
        }

        _canvasGroup.interactable = true;

        // Wait for user to leave VR
        while (true)
        {
            if (Input.GetKeyDown(KeyCode.Escape) || Input.deviceOrientation == DeviceOrientation.Portrait || _backtoVRButtonPressed)
            {
                break;
            }
            else
            {
                yield return null;
            }
        }

        // A button press during the first wait skips the 2D phase and goes straight to the
        // fade-out.
        if (_backtoVRButtonPressed == false)
        {
            XRSettings.enabled = false;

            yield return new WaitForSeconds(1);

            // Turns the standalone input module back on so 2D pointer input works once XR is off;
            // one must exist in the scene.
            FindObjectOfType<StandaloneInputModule>().enabled = true;
            onFinished.InvokeIfNotNull();

            yield return null;

            _messageLabel.text = "";

            Screen.orientation = ScreenOrientation.LandscapeLeft;

            // Wait for user to return to VR
            while (_backtoVRButtonPressed == false)
            {
                yield return null;
            }

            yield return new WaitForSeconds(1);

            XRSettings.enabled = true;
        }
                
        _canvasGroup.interactable = false;

        while (_canvasGroup.alpha > 0)
        {
            _canvasGroup.alpha = Mathf.Clamp(_canvasGroup.alpha - Time.deltaTime / _fadeTime, 0, 1);
            yield return null;
        }

        _canvasGroup.blocksRaycasts = false;

        IsDuringTransition = false;

        yield return null;
    }
}

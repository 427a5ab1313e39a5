using System;
using System.IO;
using UnityEngine;

/// <summary>
/// 
/// Class that enables Gyro-based setup for headless Android.
/// 
/// Basically it enables Gyroscope usage only if TEST_MODE === true
/// 
/// 
/// TEST_MODE is enabled at Update() based on 3 conditions: 
/// 
///     1) If this code is run on Editor && "Keypad 5" button is clicked
///     
///     2) If Android storage has a file /sdcard/gyroInject.txt
///     
///     3) 4 Touches of the screen corners, in order:
///     bottom-left, top-left, top-right, bottom-right
/// 
/// </summary>
public class GyroTrackingSetupForTesting : MonoBehaviour
{
    /// <summary>
    /// Counts corners touched in the right order so far, from 0 to 4.
    /// </summary>
    private int _clickStep     = 0;
    /// <summary>
    /// Side in pixels of the square counted as a corner.
    /// </summary>
    private int _pixelAreaSize = 150;

    public static bool TestMode { get; private set; }
    public static event Action<bool> E_OnTestModeStatusChanged;

    void Start()
    {
        // Update runs only once something else enables this component.
        this.enabled = false; // Disable this script, by default;
    }

    void Update()
    {
        // In the editor a key press is the only trigger, so the file and the taps are checked only
        // outside the editor.
        if (Application.isEditor && Input.GetKeyDown(KeyCode.Keypad5))
        {
            ActivateTestMode();
        }
        else
        {
            // Checked every frame while enabled; once found, activation also disables the script.
            if (File.Exists("/sdcard/gyroInject.txt"))
            {
                ActivateTestMode();
            }
            else if (Input.touchCount == 1)
            {
                Touch touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Began)
                {
                    UpdateActivationSteps(touch.position);
                }
            }
        }
    }

    void UpdateActivationSteps(Vector2 touchPos)
    {
        bool isInCorner = false;

        switch (_clickStep)
        {
            case 0: // bottom-left
                isInCorner = (int)touchPos.x < _pixelAreaSize && (int)touchPos.y < _pixelAreaSize;
                break;
            case 1: // top-left
                isInCorner = (int)touchPos.x < _pixelAreaSize && (int)touchPos.y > Screen.height - _pixelAreaSize;
                break;
            case 2: // top-right
                isInCorner = (int)touchPos.x > Screen.width - _pixelAreaSize && (int)touchPos.y > Screen.height - _pixelAreaSize;
                break;
            case 3: // bottom-right
                isInCorner = (int)touchPos.x > Screen.width - _pixelAreaSize && (int)touchPos.y < _pixelAreaSize;
                break;
        }

        // A miss resets to step 0, so a wrong tap means starting again at bottom-left.
        if (isInCorner)
        {
            _clickStep++;
        }
        else
        {
            _clickStep = 0;
        }

        // The step is not reset here because activation disables the script.
        if (_clickStep == 4)
        {
            ActivateTestMode();
        }
    }

    void ActivateTestMode()
    {
        // TestMode is never set back to false here, and listeners always receive true.
        TestMode     = true;
        this.enabled = false; // Disable this script, by default;

        E_OnTestModeStatusChanged?.Invoke(TestMode);
    }
}

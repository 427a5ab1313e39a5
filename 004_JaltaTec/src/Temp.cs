/*
 * Switches the app between XR and non-XR viewing at runtime through Unity's XR Management loader.
 * StartXR picks one of two coroutines: the VR path initializes the loader and starts its
 * subsystems, and the non-VR path stops and deinitializes them. The _XRrunning flag keeps both
 * paths from repeating that work. The static _VRMode flag records the current mode for other code
 * to read. Awake also keeps the screen from sleeping and records the main camera's culling mask.
 */
using JaltaTec.InputManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.XR.Management;

using Valve.VR;

public class Temp : MonoBehaviour
{
    [SerializeField]
    private Camera _leftEye;
    [SerializeField]
    private Camera _rightEye;
    [SerializeField]
    private Camera _centerEye;

    [SerializeField]
    private GameObject _sceneElementCanvasObject;
    [SerializeField]
    private LaserPointer _laserPointer;
    [SerializeField]
    private NonVRCenterCursor _nvrCursor;
    [SerializeField]
    private SafeArea _safeArea;

    [SerializeField]
    private CameraController _CameraController;

    [SerializeField]
    private LayerMask _fullMask = 0;
    [SerializeField]
    private LayerMask _initialMask = 0;

    /// <summary>
    /// Static, so it is shared by every instance and reset to false by each Awake; StartVR sets it
    /// true only once subsystems are running.
    /// </summary>
    public static bool _VRMode = false;

    /// <summary>
    /// Prevents a second loader initialization and keeps StopXR from stopping subsystems that were
    /// never started.
    /// </summary>
    private bool _XRrunning = false;

    Camera mainCamera;

    private void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        mainCamera = Camera.main;

        // Replaces whatever value was serialized into _initialMask with the camera's mask at
        // startup.
        _initialMask = mainCamera.cullingMask;

        _VRMode = false;
    }

    // Update is called once per frame
    public void Update()
    {
    }

    ScreenOrientation prev_ScreenOreintation = ScreenOrientation.LandscapeRight;

    public void StartXR(bool VR)
    {
        if (VR)
        {
            StartCoroutine(StartVR());
        }
        else
        {
            StartCoroutine(StartNonVR());
        }
    }

    public IEnumerator StartVR()
    {
        yield return null;
        XRManagerSettings manager = XRGeneralSettings.Instance.Manager;
        if (!_XRrunning)
        {
            // InitializeLoader is itself a coroutine, so yielding it waits until the loader
            // attempt finishes before activeLoader is checked.
            yield return manager.InitializeLoader();
            // On failure both flags keep their values, so _XRrunning stays false and a later
            // StartVR call retries initialization.
            if (manager.activeLoader == null)
            {
                Debug.LogError("Initializing XR Failed.");
                yield break;
            }
            manager.StartSubsystems();
            _XRrunning = true;
        }
        _VRMode = true;
    }
    public IEnumerator StartNonVR()
    {
        yield return null;
        StopXR();
        _VRMode = false;
    }
    public void StopXR()
    {
        if (!_XRrunning)
            return;
        XRManagerSettings manager = XRGeneralSettings.Instance.Manager;
        manager.StopSubsystems();
        manager.DeinitializeLoader();
        _XRrunning = false;
    }

    public void RefreshSceneElementCanvasRaycasters()
    {
    }
}

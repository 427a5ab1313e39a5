using System;
using UnityEngine;

/// <summary>
/// Back button (Escape, or Back/B on a controller) as actions others hook into: a press closes an
/// open floor plan or else toggles the HUD, and a held press goes back (to the landing content).
/// It does the work of JaltaTec.BackButtonHandler through these actions, so a scene holds one of
/// the two.
/// </summary>
public class BackButtonController : MonoBehaviour
{
    private const float HoldThreshold = 0.35f;

    public static event Action BackAction;
    public static event Action ToggleHUDAction;
    public static event Action CloseFloorplanAction;

    /// <summary>
    /// Set by the floor plan viewer while its plan is open.
    /// </summary>
    public static bool OpenedFloorplan;

    private float _downPressTime;
    private bool _isPressed;

    private static bool BackButtonDown =>
        Input.GetKeyDown(KeyCode.Escape) ||
        OVRInput.GetDown(OVRInput.Button.Back, OVRInput.Controller.All) ||
        OVRInput.GetDown(OVRInput.Button.Two, OVRInput.Controller.All);

    private static bool BackButtonUp =>
        Input.GetKeyUp(KeyCode.Escape) ||
        OVRInput.GetUp(OVRInput.Button.Back, OVRInput.Controller.All) ||
        OVRInput.GetUp(OVRInput.Button.Two, OVRInput.Controller.All);

    private void Update()
    {
        if (BackButtonDown)
        {
            _isPressed = true;
            _downPressTime = Time.time;
        }

        if (!_isPressed || !BackButtonUp)
            return;

        _isPressed = false;
        if (Time.time - _downPressTime >= HoldThreshold)
            BackAction?.Invoke();
        else if (OpenedFloorplan)
            CloseFloorplanAction?.Invoke();
        else
            ToggleHUDAction?.Invoke();
    }
}

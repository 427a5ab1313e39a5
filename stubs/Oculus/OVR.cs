// Stand-in for the Oculus Integration's OVRInput, OVRManager and OVRCameraRig (device: no headset or controllers; see README).
// Buttons read as released; the tracking and focus events never fire; the rig holds its anchors at rest.
using System;
using UnityEngine;

public static class OVRInput
{
    [Flags]
    public enum Button
    {
        None = 0,
        One = 1 << 0,
        Two = 1 << 1,
        Back = 1 << 2,
        PrimaryIndexTrigger = 1 << 3,
        SecondaryIndexTrigger = 1 << 4,
        PrimaryTouchpad = 1 << 5,
        DpadDown = 1 << 6,
        DpadRight = 1 << 7,
        PrimaryThumbstickUp = 1 << 8,
        PrimaryThumbstickDown = 1 << 9,
        PrimaryThumbstickLeft = 1 << 10,
        PrimaryThumbstickRight = 1 << 11,
        SecondaryThumbstickUp = 1 << 12,
        SecondaryThumbstickDown = 1 << 13,
        SecondaryThumbstickLeft = 1 << 14,
        SecondaryThumbstickRight = 1 << 15,
    }

    [Flags]
    public enum Controller
    {
        None = 0,
        LTouch = 1 << 0,
        RTouch = 1 << 1,
        Active = 1 << 30,
        All = ~None,
    }

    public static bool Get(Button button, Controller controller = Controller.Active) => false;
    public static bool GetDown(Button button, Controller controller = Controller.Active) => false;
    public static bool GetUp(Button button, Controller controller = Controller.Active) => false;
}

public class OVRDisplay
{
    // No headset pose to recenter.
    public void RecenterPose()
    {
    }
}

public class OVRManager : MonoBehaviour
{
    public static event Action TrackingLost;
    public static event Action TrackingAcquired;
    public static event Action InputFocusAcquired;
    public static event Action InputFocusLost;

    public static OVRDisplay display { get; } = new OVRDisplay();

    // The platform's quit dialog does not exist here.
    public static void PlatformUIConfirmQuit()
    {
    }
}

// The rig's TrackingSpace and its CenterEyeAnchor are made on first use, as the rig makes them in the editor.
public class OVRCameraRig : MonoBehaviour
{
    public Transform trackingSpace => Child(transform, "TrackingSpace");
    public Transform centerEyeAnchor => Child(trackingSpace, "CenterEyeAnchor");

    private void Awake() => _ = centerEyeAnchor;

    private static Transform Child(Transform parent, string name)
    {
        Transform t = parent.Find(name);
        if (t != null) return t;
        t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }
}

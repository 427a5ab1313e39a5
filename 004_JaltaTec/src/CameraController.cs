/*
 * Splits the camera's orientation between this transform and HeadAnchor, whose local rotation
 * comes from XR center-eye tracking, and redistributes it whenever head-rotation locks change.
 * Locks are bit flags combined in _lock. Adding one folds the anchor's rotation into this
 * transform, and removing the last one rebuilds this transform's angles from tracking. Locking or
 * unlocking the shared-experience flag expires pending shake and swipe state. Swipe handlers
 * rotate this transform unless shared-experience host tracking is locked with no interrupt.
 * SetGyroMode, SetCameraLandingAngle and RecalcFOV are the entry points for the gyro setting, the
 * starting yaw and the screen shape.
 */
using UnityEngine;
using UnityEngine.XR;
using System;
using System.Collections.Generic;
using JaltaTec.CharacterControl;
using JaltaTec.Settings;
using MSP_Input;
using UnityEngine.XR.Management;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// TrackingEnabled is zero, meaning nothing is locked. TestMode's value 3 equals GyroDisabled
    /// and SharedExperienceHostTracking together, so HasFlag(TestMode) holds only when both are
    /// set.
    /// </summary>
    [Flags]
    public enum LocalHeadRotationLock
    {
        TrackingEnabled = 0,
        GyroDisabled = 1,
        SharedExperienceHostTracking = 2,
        TestMode = 3
    }

    [SerializeField] private Swipe m_swipe;

    /// <summary>
    /// True while a shake or swipe interrupt is active; swipe handlers then act even under
    /// shared-experience host tracking.
    /// </summary>
    private bool IgnoreSeHostHeadRotation => (_shakeIterrupt || _swipeIterrupt);

    private float m_rotationInterpolationFactor = 2.5f;
    private Quaternion _anchorTargetRotation = Quaternion.identity;
    private Vector2 ScreenSize;
    private bool _swipeIterrupt;
    private bool _shakeIterrupt;
    private LocalHeadRotationLock _lock;
    private bool _wasIgnoringSE = false;

    [SerializeField] public MSP_Input.OrientationSensors _OrientationSensors;
    [SerializeField] public Camera LeftEye;
    [SerializeField] public Camera RightEye;
    [SerializeField] public Camera CenterEye;
    [SerializeField] public Transform HeadAnchor;


    /// <summary>
    /// Reused buffer: InputTracking.GetNodeStates clears and refills it, so no new list is
    /// allocated per call.
    /// </summary>
    private List<XRNodeState> _nodeStates = new List<XRNodeState>();
    void Awake()
    {

    }
    /// <summary>
    /// Adds lockType to the active set. Any nonzero result calls ResetToHead; only locking with
    /// TrackingEnabled (zero) while nothing is locked reaches ResetToHorizontalOnly. For example,
    /// _lock GyroDisabled plus SharedExperienceHostTracking gives 3 and a ResetToHead.
    /// </summary>
    public void LockLocalHeadRotationTracking(LocalHeadRotationLock lockType)
    {
        _lock |= lockType;

        if (_lock != LocalHeadRotationLock.TrackingEnabled)
        {
            ResetToHead();
        }   
        else if (_lock == LocalHeadRotationLock.TrackingEnabled)
        {
            ResetToHorizontalOnly();
        }

        // Runs only when lockType itself carries the shared-experience flag, whatever else was
        // already locked.
        if ((lockType.HasFlag(LocalHeadRotationLock.SharedExperienceHostTracking)))
        {
            SE_Thresholds.ExpireShake();
            Swipe.ExpireSwipe();
        }
    }

    public void RevalidateLock()
    {
    }

    /// <summary>
    /// Clears lockType's bits. If nothing stays locked, ResetPitch rebuilds from tracking; if
    /// GyroDisabled remains, ResetToHead folds the anchor in again. For example, _lock 3 minus
    /// SharedExperienceHostTracking leaves 1 and calls ResetToHead.
    /// </summary>
    public void UnlockLocalHeadRotationTracking(LocalHeadRotationLock lockType)
    {
        _lock &= ~lockType;

        if (_lock == LocalHeadRotationLock.TrackingEnabled)
        {
            ResetPitch();
        }
        else if (_lock.HasFlag(LocalHeadRotationLock.GyroDisabled))
        { 
            ResetToHead();
        }
        else if (_lock == LocalHeadRotationLock.TrackingEnabled)
        {
             ResetToHorizontalOnly();
        }

        if (lockType.HasFlag(LocalHeadRotationLock.SharedExperienceHostTracking))
        {
            SE_Thresholds.ExpireShake();
            Swipe.ExpireSwipe();
        }
    }
    void Update()
    {
    }
    private void SwipeRotateHorizontal(float angle)
    {
        // Swipes are ignored while the shared-experience host drives the head, unless a shake or
        // swipe interrupt is active.
        if ((!IgnoreSeHostHeadRotation) && _lock.HasFlag(LocalHeadRotationLock.SharedExperienceHostTracking))
        {
            return;
        }

        // Yaw only, in local space, which is the Rotate default.
        transform.Rotate(0, angle, 0);
    }

    private void SwipeRotateTwoAxis(Vector3 eulerAngles)
    {
        if ((!IgnoreSeHostHeadRotation) && _lock.HasFlag(LocalHeadRotationLock.SharedExperienceHostTracking))
        {
            return;
        }

        // localEulerAngles returns 0..360, so pitch is wrapped to -180..180 before clamping to
        // ±85. For example, 350 plus 20 gives 370, wrapped to 10; 80 plus 10 gives 90, clamped to
        // 85. Roll is dropped.
        var angle = transform.localEulerAngles;
        angle.x += eulerAngles.x;
        angle.y += eulerAngles.y;
        if (angle.x < -180)
        {
            angle.x += 360;
        }
        if (angle.x > 180)
        {
            angle.x -= 360;
        }
        angle.x = Mathf.Clamp(angle.x, -85.0f, 85.0f);
        angle.z = 0;
        transform.localEulerAngles = angle;
    }

    public void SetHeadRotation(Quaternion angles)
    {
        _anchorTargetRotation = angles;
    }

    /// <summary>
    /// Copies the anchor's world orientation, minus roll, onto this transform and zeroes the
    /// anchor's local angles, so with the anchor under this transform its world yaw and pitch are
    /// kept. The world angles must be read before the anchor is zeroed.
    /// </summary>
    public void ResetToHead()
    {

        var headAnchorAngles = HeadAnchor.transform.eulerAngles;
        headAnchorAngles.z = 0;
        HeadAnchor.transform.localEulerAngles = Vector3.zero;
        transform.eulerAngles = headAnchorAngles;
    }

    private void ResetToHorizontalOnly()
    {
        // Captured before tracking overwrites the anchor; this is the world yaw to preserve.
        Vector3 camAngles = HeadAnchor.transform.eulerAngles;

        InputTracking.GetNodeStates(_nodeStates);
        XRNodeState headState = _nodeStates.Find(n => n.nodeType == XRNode.CenterEye);

        Quaternion headRotation;
        if (headState.TryGetRotation(out headRotation))
        {
            HeadAnchor.transform.localRotation = headRotation;
        }

        // Yaw that keeps the anchor's earlier world yaw under its new local yaw: world 90 and
        // tracked 30 give 60. Pitch and roll of this transform become zero.
        transform.localEulerAngles = new Vector3(0f, camAngles.y - HeadAnchor.transform.localEulerAngles.y, 0f);
        HeadAnchor.transform.localRotation = headRotation;
    }

    /// <summary>
    /// When the center-eye rotation is available, y minus itself and zeroed x and z leave all three
    /// local angles of this transform at zero; for example, a tracked yaw of 120 gives 120 - 120 =
    /// 0. Without a tracked rotation nothing changes.
    /// </summary>
    private void ResetPitch()
    {
        InputTracking.GetNodeStates(_nodeStates);
        XRNodeState headState = _nodeStates.Find(n => n.nodeType == XRNode.CenterEye);

        Quaternion headRotation;
        if (headState.TryGetRotation(out headRotation))
        {
            var angles = headRotation;
            var angles2 = angles.eulerAngles;
            angles2.x = 0;
            angles2.y -= angles.eulerAngles.y;
            angles2.z = 0;
            transform.localEulerAngles = angles2;
        }
    }
    /// <summary>
    /// Refreshes the orientation sensors and swallows any exception so the reset still runs. It
    /// then sets yaw only, equal to the current yaw minus the anchor's local yaw: current 40 and
    /// anchor 100 give -60.
    /// </summary>
    private void ResetPitchIOS()
    {
        try
        {
            _OrientationSensors.UpdateTransforms();
        }
        catch (System.Exception)
        {

        }
        var headAngles = HeadAnchor.localEulerAngles;
        var parentAngles = transform.localEulerAngles;

        float currY = transform.localEulerAngles.y;
        var y = HeadAnchor.transform.localEulerAngles;
        y.x = 0;
        y.y = -y.y + currY;
        y.z = 0;
        transform.localEulerAngles = y;
    }

    void OnDestroy()
    {
    }

    /// <summary>
    /// Stores the choice in user settings, then locks or unlocks GyroDisabled, which redistributes
    /// rotation as described above. It also syncs the flat menu's gyro icon when that menu instance
    /// exists.
    /// </summary>
    public void SetGyroMode(bool gyroEnabled)
    {
        SettingsManager.CurrentUserSettings.GyroEnabled = gyroEnabled;

        if (gyroEnabled)
        {
            this.UnlockLocalHeadRotationTracking(LocalHeadRotationLock.GyroDisabled);
        }
        else
        {
            this.LockLocalHeadRotationTracking(LocalHeadRotationLock.GyroDisabled);
        }

        //update Gyro flat UI button toggle state
        if (!BurgerMenuSYVITIX.Instance.IsNull())
        {
            BurgerMenuSYVITIX.Instance.SetButtonIconState("gyro", gyroEnabled);
        }
    }

    /// <summary>
    /// Zeroes roll on this transform, CenterEye and HeadAnchor while keeping pitch and yaw.
    /// </summary>
    public void ResetZAxis()
    {
        var angles = transform.localEulerAngles;
        transform.localEulerAngles = new Vector3(
            angles.x,
            angles.y,
            0);

        var centerEyeAngles = CenterEye.transform.localEulerAngles;
        CenterEye.transform.localEulerAngles = new Vector3(
            centerEyeAngles.x,
            centerEyeAngles.y,
            0);

        var headAnchorAngles = HeadAnchor.localEulerAngles;
        HeadAnchor.localEulerAngles = new Vector3(
          headAnchorAngles.x,
          headAnchorAngles.y,
          0);
    }
    /// <summary>
    /// Flips the stored gyro setting first, then asks the swipe component to pick its mode after
    /// the change.
    /// </summary>
    public void ToggleGyro()
    {
        SetGyroMode(!SettingsManager.CurrentUserSettings.GyroEnabled);
        m_swipe.SelectSwipeMode();
    }

    /// <summary>
    /// Turns the view so its yaw becomes angle. With the gyro locked out, all rotation goes onto
    /// this transform's yaw, and the eye and anchor are zeroed.
    /// </summary>
    public void SetCameraLandingAngle(float angle)
    {
        if (_lock.HasFlag(LocalHeadRotationLock.GyroDisabled))
        {
            transform.localEulerAngles = new Vector3(0f, angle, 0f);
            CenterEye.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
            HeadAnchor.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
            return;
        }

        //set 100% on gyro. center eye z is supposed to be the same as anchor z
        InputTracking.GetNodeStates(_nodeStates);
        XRNodeState headState = _nodeStates.Find(n => n.nodeType == XRNode.CenterEye);
        Quaternion headRotation;
        // Eases the anchor toward the tracked head by deltaTime × (11 − GyroSmoothing); at 60 fps
        // with smoothing 5 that is 0.1 of the way. Slerp clamps the factor to 0..1, so smoothing
        // of 11 or more leaves the anchor still.
        if (headState.TryGetRotation(out headRotation))
            HeadAnchor.transform.localRotation = Quaternion.Slerp(HeadAnchor.transform.localRotation, headRotation, Time.deltaTime * (11.0f - SettingsManager.CurrentDevSettings.GyroSmoothing));

        CenterEye.transform.localEulerAngles = new Vector3(0f, 0f, 0f);

        var localHeadEulerAngles = HeadAnchor.transform.localEulerAngles;
        HeadAnchor.transform.localEulerAngles = new Vector3(localHeadEulerAngles.x, localHeadEulerAngles.y, 0f); //force z tot 0

        // Subtracting the anchor's local yaw makes the two yaws add up to angle: angle 90 with
        // anchor 30 gives 60. The value read before roll was cleared has the same yaw.
        var headRotationZeroed = angle - localHeadEulerAngles.y; //this is the rotation that aligns the director perpedicular with the device view orientation (center eye)
        transform.localEulerAngles = new Vector3(0f, headRotationZeroed, 0f);

    }

    /// <summary>
    /// Coroutine that polls each frame until the screen is landscape-left, refreshes the sensors
    /// once and applies the same yaw alignment as SetCameraLandingAngle.
    /// </summary>
    System.Collections.IEnumerator WaitForLandscape(float angle)
    {
        while (Screen.orientation != ScreenOrientation.LandscapeLeft)
        {
            yield return null;
        }
        _OrientationSensors.UpdateTransforms();

        CenterEye.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        Vector3 localHeadEulerAngles = HeadAnchor.transform.localEulerAngles;

        var headRotationZeroed = angle - localHeadEulerAngles.y; //this is the rotation that aligns the director perpedicular with the device view orientation (center eye)
        transform.localEulerAngles = new Vector3(0f, headRotationZeroed, 0f);
    }

    /// <summary>
    /// Reapplies that alignment for 500 frames, each after the frame ends, so the yaw keeps pace
    /// with every sensor update during that span.
    /// </summary>
    System.Collections.IEnumerator ForceLanding(float angle)
    {
        for (int i = 0; i < 500; i++)
        {
            _OrientationSensors.UpdateTransforms();

            CenterEye.transform.localEulerAngles = new Vector3(0, 0f, 0f);
            Vector3 localHeadEulerAngles = HeadAnchor.transform.localEulerAngles;

            var headRotationZeroed = angle - localHeadEulerAngles.y; //this is the rotation that aligns the director perpedicular with the device view orientation (center eye)
            transform.localEulerAngles = new Vector3(0f, headRotationZeroed, 0f);
            yield return new WaitForEndOfFrame();
        }

    }
    /// <summary>
    /// Width smaller than height counts as portrait, as with 1080 × 1920, and all three cameras get
    /// a 102 degree vertical field of view; equal or wider sizes get 60.
    /// </summary>
    public void RecalcFOV(Vector2 _screenSize)
    {
        if (_screenSize.x < _screenSize.y) //portrait
        {
            LeftEye.fieldOfView = 102;
            RightEye.fieldOfView = 102;
            CenterEye.fieldOfView = 102;
        }
        else
        {
            LeftEye.fieldOfView = 60;
            RightEye.fieldOfView = 60;
            CenterEye.fieldOfView = 60;
        }
    }
}

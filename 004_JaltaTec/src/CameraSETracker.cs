/*
 * Makes this transform follow a shared-experience host's head rotation while its parent, the head
 * anchor, carries local swipe rotation. Each frame with tracking enabled, it eases toward the
 * target set by SetHeadRotation. When a shake or swipe interrupt begins, the followed rotation is
 * folded into the anchor; when the interrupt ends, the anchor returns to identity. Swipe handlers
 * turn the anchor only while tracking is off or interrupted.
 */
using UnityEngine;
using UnityEngine.XR;
using JaltaTec.CharacterControl;
using JaltaTec.Settings;
using MSP_Input;
using UnityEngine.XR.Management;

public class CameraSETracker : MonoBehaviour
{
    private bool IgnoreSeHostHeadRotation
    {
        get
        {
            return _shakeIterrupt || _swipeIterrupt;
        }
    }

    private float m_rotationInterpolationFactor = 2.5f;
    private Quaternion _anchorTargetRotation = Quaternion.identity;

    private bool _swipeIterrupt;
    private bool _shakeIterrupt;
    private Transform _headAnchor;
    private bool _wasIgnoringSE = false;

    public bool SETranckingEnabled;

    private void Awake()
    {
        // The parent is the anchor, and every swipe and reset step acts on it, so this component
        // must sit directly under it.
        _headAnchor = transform.parent;
    }
    public void Reset()
    {
        ResetToHead();
        if (SETranckingEnabled)
        {
            SE_Thresholds.ExpireShake();
            Swipe.ExpireSwipe();
        }
    }


    void Update()
    {

        if (SETranckingEnabled)
        {
            // The edge checks on _wasIgnoringSE make each reset run once per change of interrupt
            // state rather than every frame.
            if (!_wasIgnoringSE && IgnoreSeHostHeadRotation)
            {
                ResetToHead();
                _wasIgnoringSE = true;
            }
            else if (_wasIgnoringSE && !IgnoreSeHostHeadRotation)
            {
                _headAnchor.rotation = Quaternion.identity;
                _wasIgnoringSE = false;
            }

            if (!IgnoreSeHostHeadRotation)
            {
                // The fraction is deltaTime × 2.5, about 0.04 at 60 fps, so the remaining gap
                // shrinks by roughly 4% each frame.
                transform.rotation = Quaternion.Slerp(transform.rotation, _anchorTargetRotation, Time.deltaTime * m_rotationInterpolationFactor);
            }
        }
    }
    private void SwipeRotateHorizontal(float angle)
    {
        if ((!IgnoreSeHostHeadRotation) && SETranckingEnabled)
        {
            return;
        }

        _headAnchor.Rotate(0, angle, 0);
    }

    private void SwipeRotateTwoAxis(Vector3 eulerAngles)
    {

        if ((!IgnoreSeHostHeadRotation) && SETranckingEnabled)
        {
            return;
        }

        var angle = _headAnchor.localEulerAngles;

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

        _headAnchor.localEulerAngles = angle;
    }

    public void SetHeadRotation(Quaternion angles)
    {
        _anchorTargetRotation = angles;
    }

    /// <summary>
    /// Moves this transform's pitch and yaw into the anchor and zeroes this transform. Pitch is
    /// copied and yaw is added: anchor 30 and this 45 give anchor 75. Roll is dropped.
    /// </summary>
    private void ResetToHead()
    {
        var headAnchorAngles = _headAnchor.localEulerAngles;
        headAnchorAngles.x = transform.localEulerAngles.x;

        headAnchorAngles.y += transform.localEulerAngles.y;
        headAnchorAngles.z = 0;
        _headAnchor.localEulerAngles = headAnchorAngles;
        transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Removes the swipe handlers from the static swipe events, but only when XR is off.
    /// </summary>
    void OnDestroy()
    {
        if (!XRSettings.enabled)
        {
            Swipe.E_HorizontalSwipe -= SwipeRotateHorizontal;
            Swipe.E_TwoAxisSwipe -= SwipeRotateTwoAxis;
        }
    }
}

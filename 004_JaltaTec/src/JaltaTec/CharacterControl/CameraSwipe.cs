using UnityEngine;

namespace JaltaTec.CharacterControl
{
    /// <summary>
    /// The desktop camera rig: swipes turn it, with pitch kept within 85 degrees; while it follows
    /// the presenter in a shared session it eases toward the presenter's head rotation instead.
    /// </summary>
    public class CameraSwipe : MonoBehaviour
    {
        private const float FollowSpeed = 2.5f;
        private const float MaxPitch = 85f;

        private Quaternion _targetRotation = Quaternion.identity;

        /// <summary>
        /// While set, swipes are ignored and the rig follows the target rotation.
        /// </summary>
        public bool SETrackingEnabled { get; set; }

        private void OnEnable()
        {
            Swipe.E_HorizontalSwipe += RotateHorizontal;
            Swipe.E_TwoAxisSwipe += RotateTwoAxis;
        }

        private void OnDisable()
        {
            Swipe.E_HorizontalSwipe -= RotateHorizontal;
            Swipe.E_TwoAxisSwipe -= RotateTwoAxis;
        }

        public void SetTargetRotation(Quaternion rotation)
        {
            _targetRotation = rotation;
        }

        private void Update()
        {
            if (SETrackingEnabled)
                transform.localRotation = Quaternion.Slerp(transform.localRotation, _targetRotation, Time.deltaTime * FollowSpeed);
        }

        private void RotateHorizontal(float angle)
        {
            RotateTwoAxis(new Vector3(0f, angle, 0f));
        }

        private void RotateTwoAxis(Vector3 eulerAngles)
        {
            if (SETrackingEnabled)
                return;

            var angles = transform.localEulerAngles;
            // Euler x comes back in 0..360; it is moved to -180..180 before clamping.
            float pitch = angles.x > 180f ? angles.x - 360f : angles.x;
            angles.x = Mathf.Clamp(pitch + eulerAngles.x, -MaxPitch, MaxPitch);
            angles.y += eulerAngles.y;
            angles.z = 0f;
            transform.localEulerAngles = angles;
        }
    }
}

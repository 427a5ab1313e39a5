using System;
using JaltaTec.InputManagement;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.XR;

namespace JaltaTec.CharacterControl
{
    /// <summary>
    /// Turns drags of the primary mouse button that start off the UI into view rotations: yaw only
    /// while a gyro drives the pitch, both axes otherwise, and none while XR head tracking runs.
    /// </summary>
    public class Swipe : MonoBehaviour
    {
        public enum SwipeMode
        {
            Disabled,
            Horizontal,
            TwoAxis
        }

        private const float DefaultFieldOfView = 60f;

        public static SwipeMode Mode { get; private set; } = SwipeMode.TwoAxis;

        /// <summary>
        /// Yaw in degrees for a horizontal-only swipe.
        /// </summary>
        public static event Action<float> E_HorizontalSwipe;

        /// <summary>
        /// Euler angles in degrees (pitch, yaw, 0) for a two-axis swipe.
        /// </summary>
        public static event Action<Vector3> E_TwoAxisSwipe;

        private static bool _isSwiping;
        private Vector2 _lastPosition;

        private void Start()
        {
            SelectSwipeMode();
        }

        /// <summary>
        /// Ends the drag in progress; the next swipe needs a new press.
        /// </summary>
        public static void ExpireSwipe()
        {
            _isSwiping = false;
        }

        /// <summary>
        /// Chooses the mode from the XR state and the user's gyro setting; the Windows desktop has
        /// no gyro.
        /// </summary>
        public void SelectSwipeMode()
        {
            if (XRSettings.enabled)
                Mode = SwipeMode.Disabled;
            else if (SettingsManager.CurrentUserSettings.GyroEnabled && VrDevice.Model != VrDevice.VrModel.NonVRWin)
                Mode = SwipeMode.Horizontal;
            else
                Mode = SwipeMode.TwoAxis;
        }

        /// <summary>
        /// The view follows the pointer: one screen height of drag turns it by the camera's field
        /// of view.
        /// </summary>
        private void Update()
        {
            Vector2 position = Input.mousePosition;
            if (Mode == SwipeMode.Disabled || !Input.GetMouseButton(0))
            {
                _isSwiping = false;
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                var inputManager = InputManager.Instance;
                _isSwiping = !inputManager.IsOverUI && !inputManager.IsOverSpecialUI;
                _lastPosition = position;
                return;
            }

            var delta = position - _lastPosition;
            _lastPosition = position;
            if (!_isSwiping || delta == Vector2.zero || Screen.height <= 0)
                return;

            var camera = Camera.main;
            float degreesPerPixel = (camera != null ? camera.fieldOfView : DefaultFieldOfView) / Screen.height;
            float yaw = -delta.x * degreesPerPixel;

            if (Mode == SwipeMode.Horizontal)
                E_HorizontalSwipe?.Invoke(yaw);
            else
                E_TwoAxisSwipe?.Invoke(new Vector3(delta.y * degreesPerPixel, yaw, 0f));
        }
    }
}

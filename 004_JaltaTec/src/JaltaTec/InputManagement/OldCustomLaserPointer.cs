global using LaserPointer = JaltaTec.InputManagement.OldCustomLaserPointer;
using UnityEngine;

namespace JaltaTec.InputManagement
{
    /// <summary>
    /// The laser pointer, also known as LaserPointer: a ray from the controller's hand anchor, or
    /// from the camera through the mouse when no hand controller is connected, ending at what the
    /// InputManager finds under the pointer.
    /// </summary>
    public class OldCustomLaserPointer : MonoSingleton<OldCustomLaserPointer>
    {
        /// <summary>
        /// Set while the local avatar's own pointer is shown in a shared session; the laser then
        /// points at nothing.
        /// </summary>
        public static bool LocalAvatarPointerIsEnabled { get; set; }

        [SerializeField] protected Transform _leftHandAnchor;
        [SerializeField] protected Transform _rightHandAnchor;

        /// <summary>
        /// The hand controller the ray starts from; any other value means the mouse.
        /// </summary>
        protected OVRInput.Controller connectedController { get; set; }

        public Vector3 PointerTipPosition { get; private set; }
        public Vector3 PointerTipScreenPosition { get; private set; }
        public bool IsOverObject { get; private set; }

        /// <summary>
        /// Finds the hand anchors by their camera rig names when none are assigned.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (_leftHandAnchor == null)
                _leftHandAnchor = GameObject.Find("LeftHandAnchor")?.transform;
            if (_rightHandAnchor == null)
                _rightHandAnchor = GameObject.Find("RightHandAnchor")?.transform;
        }

        /// <summary>
        /// Turns the pointer off until it is enabled again.
        /// </summary>
        public void Disable()
        {
            IsOverObject = false;
            enabled = false;
        }

        private void Update()
        {
            var camera = Camera.main;
            if (camera == null)
                return;

            var inputManager = InputManager.Instance;
            var distance = inputManager.Distance;
            IsOverObject = !LocalAvatarPointerIsEnabled && inputManager.SelectedObject != null;

            var handAnchor = connectedController == OVRInput.Controller.LTouch ? _leftHandAnchor
                : connectedController == OVRInput.Controller.RTouch ? _rightHandAnchor
                : null;

            if (handAnchor != null)
            {
                PointerTipPosition = handAnchor.position + handAnchor.forward * distance;
                PointerTipScreenPosition = camera.WorldToScreenPoint(PointerTipPosition);
            }
            else
            {
                PointerTipScreenPosition = Input.mousePosition;
                PointerTipPosition = camera.ScreenPointToRay(PointerTipScreenPosition).GetPoint(distance);
            }
        }
    }
}

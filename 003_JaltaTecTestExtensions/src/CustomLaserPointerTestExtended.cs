/*
 * Exposes protected laser-pointer state to tests: the connected controller becomes readable and
 * writable, and either hand anchor can be fetched.
 */
using JaltaTec.InputManagement;
using UnityEngine;

namespace JaltaTec.TestExtensions
{
    public class CustomLaserPointerTestExtended : OldCustomLaserPointer
    {
        new protected void Awake() {
            base.Awake();
				}

        public OVRInput.Controller connectedControllerMock { get => base.connectedController; set => base.connectedController = value; }

        public Transform GetHandAnchorTransform(bool rightHand) {
            // False returns the left anchor.
            if (!rightHand) return _leftHandAnchor;
            return _rightHandAnchor;
        }
    }
}

using JaltaTec.InputManagement;
using UnityEngine;

namespace JaltaTec.UI
{
    public class CursorRotator : MonoBehaviour
    {
        /// <summary>
        /// Measured in degrees per second around the local Z axis.
        /// </summary>
        public float RotationSpeed = 10;

        Transform tForm;

        void Awake()
        {
            tForm = GetComponent<Transform>();
        }

        void Update()
        {
            RotateCursor();
        }

        void RotateCursor()
        {
            tForm.Rotate(0, 0, RotationSpeed * Time.unscaledDeltaTime); // Using unscaled time so that our loading bar still works for boot if time freezes due to assets load
        }
    }
}

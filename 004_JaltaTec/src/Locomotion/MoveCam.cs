using JaltaTec.Pano;
using UnityEngine;

namespace Locomotion
{
    /// <summary>
    /// Moves the camera a little inside a depth-map pano with the W, A, S and D keys for parallax.
    /// Moves follow the view's heading and stay within MaxOffset of the pano centre; ContentManager
    /// puts the camera back at the centre on each new depth-map pano.
    /// </summary>
    public class MoveCam : MonoBehaviour
    {
        [SerializeField] private float _speed = 0.5f;
        [SerializeField] private float _maxOffset = 0.5f;

        private void Update()
        {
            if (!IsViewingDepthmapPano())
                return;

            var input = new Vector3(Axis(KeyCode.D, KeyCode.A), 0f, Axis(KeyCode.W, KeyCode.S));
            var camera = Camera.main;
            if (input == Vector3.zero || camera == null)
                return;

            var direction = Quaternion.Euler(0f, camera.transform.eulerAngles.y, 0f) * input.normalized;
            if (transform.parent != null)
                direction = transform.parent.InverseTransformDirection(direction);

            var position = transform.localPosition + direction * (_speed * Time.deltaTime);
            transform.localPosition = Vector3.ClampMagnitude(position, _maxOffset);
        }

        private static float Axis(KeyCode positive, KeyCode negative)
        {
            return (Input.GetKey(positive) ? 1f : 0f) - (Input.GetKey(negative) ? 1f : 0f);
        }

        private static bool IsViewingDepthmapPano()
        {
            if (!ContentManager.HasInstance || ContentManager.Instance.DisableDepthmaps)
                return false;

            var pano = ContentManager.Instance.ViewedPano;
            return pano != null &&
                   (pano.PanoType == PanoType.SphericalMonoDepthmap || pano.PanoType == PanoType.SphericalStereoDepthmap);
        }
    }
}

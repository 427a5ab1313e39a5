/*
 * Places a world-space pointer image each frame, either at the tip of an active laser pointer or a
 * fixed distance in front of the head, and scales it with that distance. Start caches the
 * transform and start scale, finds the fading targets and picks initial visibility; it disables
 * the component on the non-VR Windows model, so Update never runs there. Update then sets
 * visibility, position and scale in that order. Fades use the CanvasGroup through DOTween when
 * present, otherwise the Image's CrossFadeAlpha.
 */
using JaltaTec.InputManagement;
using JaltaTec.Utilities;
using UnityEngine;
using DG.Tweening;

namespace JaltaTec.Pano
{
    public class Pointer : MonoBehaviour
    {
        [SerializeField] private Camera mainCamera;
        [SerializeField] private Transform head;
        [SerializeField] private bool shouldLockCursor;

        [SerializeField] private Sprite standardPointerSprite;

        [SerializeField] private float fadeDuration = 0.2f;
        [SerializeField] private float scaleMultiplier = 1f;
        [SerializeField] private bool shouldScalePointer = true;

        /// <summary>
        /// Found in Start among children; CrossFadeAlpha is called on it unconditionally, so a
        /// child Image must exist.
        /// </summary>
        private UnityEngine.UI.Image pointerImage;
        private CanvasGroup _canvasGroup;

        private Transform tForm;
        private Vector3 initialScale;
        
        /// <summary>
        /// Tracks the last requested fade so SetPointerState starts a fade only on a change, not
        /// every frame.
        /// </summary>
        private bool isVisible;
        private bool forceInactive;

        /// <summary>
        /// Static, so setting it keeps every Pointer instance visible even when nothing is pointed
        /// at.
        /// </summary>
        public static bool ForceVisible;

        private void Start()
        {
            tForm = transform;
            initialScale = tForm.localScale;

            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
            }

            InitializePointerImage();

            TestIfShouldBeDeactivated();

            TestIfCursorShouldBeLocked();

            if (VrDevice.Model == VrDevice.VrModel.NonVRWin)
            {
                isVisible = false;
                pointerImage.CrossFadeAlpha(0, 0, true);
                enabled = false;
            }
            else
            {
                isVisible = true;
                pointerImage.CrossFadeAlpha(1, fadeDuration, true);
            }
        }

        private void Update()
        {
            SetPointerState();
            Place();
            Scale();
        }

        private void InitializePointerImage()
        {
            pointerImage = GetComponentInChildren<UnityEngine.UI.Image>();
            pointerImage.CrossFadeAlpha(0, 0, true);
        }

        private void TestIfCursorShouldBeLocked()
        {
            if (shouldLockCursor)
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
        }

        private void TestIfShouldBeDeactivated()
        {
        }

        private void Place()
        {
            // With no active laser pointer, the pointer sits 98% of the way to the input distance
            // past the near plane: Distance 2 and near plane 0.1 give 2.1 * 0.98 = 2.058 units
            // along head.forward.
            tForm.position = OldCustomLaserPointer.HasInstance && OldCustomLaserPointer.Instance.isActiveAndEnabled
                ? OldCustomLaserPointer.Instance.PointerTipPosition
                : head.position + head.forward * (InputManager.Instance.Distance + mainCamera.nearClipPlane) * 0.98f;

            // Sets the pointer's forward axis to the opposite of the camera's view direction,
            // whatever position was chosen above.
            tForm.forward = -mainCamera.transform.forward;
        }

        private void Scale()
        {
            // While the radial menu is open the scale is left as it was last frame.
            if (RadialMenuController.MenuActive)
            {
                return;
            }
            
            var pressed = OVRInput.Get(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.Active) ||
                          OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.All) ||
                          OVRInput.Get(OVRInput.Button.SecondaryIndexTrigger, OVRInput.Controller.All) ||
                          OVRInput.Get(OVRInput.Button.One, OVRInput.Controller.All);

            if (shouldScalePointer)
            {
                // Scale grows linearly with distance: start scale 0.01, multiplier 1, Distance 2,
                // near 0.1 give 0.021, or 0.0273 while any listed button is held.
                tForm.localScale = initialScale * scaleMultiplier *
                                   (InputManager.Instance.Distance + mainCamera.nearClipPlane) * (pressed ? 1.3f : 1.0f);
            }
        }

        private void SetPointerState()
        {
            bool shouldBeVisible = OldCustomLaserPointer.HasInstance && OldCustomLaserPointer.Instance.isActiveAndEnabled &&
                                   OldCustomLaserPointer.Instance.IsOverObject;

            // Hidden while paused, while the radial menu is open, or when neither the laser
            // pointer is over an object nor ForceVisible is set; otherwise shown.
            if (forceInactive || !(shouldBeVisible || ForceVisible) || RadialMenuController.MenuActive)
            {
                if (isVisible)
                {
                    isVisible = false;
                    if (!_canvasGroup.IsNull())
                    {
                        _canvasGroup.DOFade(0, fadeDuration);
                    }

                    else
                    {
                        pointerImage.CrossFadeAlpha(0, fadeDuration, true);
                    }
                }
            }
            else
            {
                if (!isVisible)
                {
                    isVisible = true;
                    if (!_canvasGroup.IsNull())
                    {
                        _canvasGroup.DOFade(1, fadeDuration);
                    }
                    else
                    {
                        pointerImage.CrossFadeAlpha(1, fadeDuration, true);
                    }
                }
            }
        }

        public void OnApplicationPause(bool pauseStatus)
        {
            // Unity calls this on pause and resume, so the pointer fades out while the application
            // is paused and may return on the next Update.
            forceInactive = pauseStatus;
        }
    }
}

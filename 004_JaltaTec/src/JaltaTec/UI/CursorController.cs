/*
 * Places a spinning cursor object where the pointer ray hits and hides it when nothing is hit;
 * PlaceCursor needs Start to have cached the cursor transform. ShowCursor controls visibility on
 * each placement, while isCursorActive keeps the value given to Activate so the Default-to-HUD
 * state change can restore it after HUD-to-Default turned it off.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JaltaTec.UI
{
    public class CursorController : MonoBehaviour
    {
        public GameObject CursorObject;
        public float CursorAngularVelocity = 20f;

        public bool ShowCursor = true;

        private Transform cursorTransform;
        private bool isCursorActive = true;

        public void PlaceCursor(PointerEventData pointerData)
        {
            GameObject pointedObject = pointerData.pointerCurrentRaycast.gameObject;

            // Disable cursor if on nothing.
            CursorObject.SetActive(ShowCursor && pointedObject != null);

            if (CursorObject.activeInHierarchy)
            {
                Camera cam = pointerData.enterEventCamera;
                // Hit distance is applied along the camera's forward axis rather than along the
                // actual ray.
                float distance = pointerData.pointerCurrentRaycast.distance + cam.nearClipPlane;
                cursorTransform.position = cam.transform.position + cam.transform.forward * distance;
                cursorTransform.rotation = Quaternion.LookRotation(pointedObject.transform.forward, Vector3.up);
                // The roll is rebuilt from total game time on each call, e.g. 20 degrees per
                // second gives 200 degrees after 10 s.
                cursorTransform.Rotate(0,0, CursorAngularVelocity * Time.time, Space.Self);
            }
        }

        public void Activate(bool active)
        {
            ShowCursor = active;
            isCursorActive = active;
        }

        private void Start()
        {
            cursorTransform = CursorObject.transform;
            SubscribeToStateManager();
        }

        private void ActivateOnHUDEnabled()
        {
            ShowCursor = isCursorActive;
        }

        private void DeactivateOnHUDDisabled()
        {
            ShowCursor = false;
        }

        private void SubscribeToStateManager()
        {
            StateManager.Instance.SubscribeToStateChangeEvent("Default", "HUD", ActivateOnHUDEnabled);
            StateManager.Instance.SubscribeToStateChangeEvent("HUD", "Default", DeactivateOnHUDDisabled);
        }
    }
}

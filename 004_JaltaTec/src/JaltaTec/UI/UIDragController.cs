using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;

namespace JaltaTec.UI
{
    /// <summary>
    /// Handles UI dragging which is used to control the scene environment. 
    /// </summary>
    public class UIDragController : MonoBehaviour
    {
        #region Fields: private
        /// <summary>
        /// Whether or not track input hold time to track persistent UI touches.
        /// </summary>
        private bool trackInputHoldTime;

        /// <summary>
        /// Whether or not the UI is currently being dragged.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// The time the UI was constantly beeing held down until drag movement is considered.
        /// </summary>
        private float inputHoldTime;

        /// <summary>
        /// The amount of time used to trigger input triggere. If this amount is passed and the UI drag wasn't triggered, user input will be forced.
        /// </summary>
        private float inputNonDragHoldTreshold = 0.3f;
        #endregion

        #region Fields: components
        [SerializeField]
        public PointerDataEvent OnDragEvent;
        #endregion
        #region Methods: Unity specific methods
        /// <summary>
        /// Tracks the input hold time if needed.
        /// </summary>
        private void Update()
        {
            TrackInputHoldTime();
        }
        #endregion
        #region Methods: public
        /// <summary>
        /// Called when the drag UI is touched/held/pressed down. In XR mode the user input is triggered immediately.
        /// </summary>
        public void OnDown()
        {
            // In XR, input starts right away and dragging is never enabled, so OnDrag forwards
            // nothing.
            if (XRSettings.enabled)
            {
                InputManagement.InputManager.Instance.ManualInputStart();
                return;
            }

            trackInputHoldTime = true;
        }

        /// <summary>
        /// Called when the drag UI is no longer interacted with.
        /// </summary>
        public void OnUp()
        {
            // Resetting all three makes each press start a fresh hold.
            trackInputHoldTime = false;
            isDragging = false;
            inputHoldTime = 0f;
        }

        /// <summary>
        /// Called when the drag UI is dragged.
        /// </summary>
        /// <param name="data"> Drag event data information. </param>
        public void OnDrag(BaseEventData data)
        {
            // A drag that starts before the threshold turns the press into a drag and cancels the
            // forced input.
            if (trackInputHoldTime)
            {
                isDragging = true;
                trackInputHoldTime = false;
            }

            if (isDragging && OnDragEvent != null)
            {
                PointerEventData eventData = data as PointerEventData;
                if (eventData != null)
                {
                    OnDragEvent.Invoke(eventData);
                }
            }
        }
        #endregion
        #region Methods: private
        /// <summary>
        /// Tracks the input hold time on this UI. Once the <see cref="inputHoldTime"/> is bigger then the <see cref="inputNonDragHoldTreshold"/> user input is triggered.
        /// </summary>
        private void TrackInputHoldTime()
        {
            if (trackInputHoldTime && !isDragging)
            {
                inputHoldTime += Time.unscaledDeltaTime;

                // With the 0.3 s threshold, a press held still for over 0.3 s starts input once
                // and never becomes a drag.
                if (inputHoldTime > inputNonDragHoldTreshold)
                {
                    trackInputHoldTime = false;

                    InputManagement.InputManager.Instance.ManualInputStart();
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Concrete subclass so the generic UnityEvent can be serialized in the Inspector.
    /// </summary>
    [Serializable]
    public class PointerDataEvent : UnityEngine.Events.UnityEvent<PointerEventData>
    {
    }
}

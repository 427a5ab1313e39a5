using System;
using UnityEngine;

namespace JaltaTec.InputManagement
{
    /// <summary>
    /// Picks the dominant hand: the hand whose trigger was pressed last, unless the radial menu
    /// holds the choice. Hand tracking (pinches, the settings gesture) belongs to the headset
    /// builds; this build reads controllers only.
    /// </summary>
    public class HandInputSelector : MonoBehaviour
    {
        public static HandInputSelector Instance { get; private set; }

        /// <summary>
        /// Raised by the hand-tracking settings gesture, which opens and closes the HUD.
        /// </summary>
        public static event Action OnSettingsGesture;

        public static bool rightHand { get; private set; } = true;

        /// <summary>
        /// True while tracked hands, not controllers, drive the input.
        /// </summary>
        public static bool UseHands { get; private set; }

        /// <summary>
        /// Set while the radial menu is open, so the menu stays on the hand it opened on.
        /// </summary>
        public static bool RadialMenuLock { get; set; }

        public theVLocalAvatar LocalAvatar { get; set; }

        [SerializeField] private Transform _leftHandAnchor;
        [SerializeField] private Transform _rightHandAnchor;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.RTouch))
                SetDominantHand(true);
            else if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.LTouch))
                SetDominantHand(false);
        }

        public Transform GetNonDominantHandAnchor()
        {
            return rightHand ? _leftHandAnchor : _rightHandAnchor;
        }

        /// <summary>
        /// A pinch comes from tracked hands, which this build does not read, so there is none.
        /// </summary>
        public bool HandIsPinching()
        {
            return false;
        }

        /// <summary>
        /// Swaps the dominant hand, unless the radial menu holds it.
        /// </summary>
        public void ChangeHand()
        {
            SetDominantHand(!rightHand);
        }

        private void SetDominantHand(bool right)
        {
            if (RadialMenuLock)
                return;
            rightHand = right;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}

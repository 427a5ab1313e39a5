/*
 * Turns back input into HUD navigation and, on Cardboard, into quitting. Update polls Escape and
 * the OVRInput Back and Two buttons. A release within 0.35 s of the press counts as a click and
 * goes to HandlePress. HandlePress runs the single-press action, and also the double-press action
 * when the previous click came less than a second earlier. A single press returns to the base
 * content when the HUD is open, or opens the HUD when it is closed. On HTC Vive the buttons are
 * not polled; an active tracked controller object triggers HandlePress directly.
 */
using JaltaTec.Pano;
using UnityEngine;
using System.Diagnostics;
using Valve.VR;

namespace JaltaTec
{
    /// <summary>
    /// Handles back button clicks.
    /// </summary>
    public class BackButtonHandler : MonoBehaviour
    {
        /// <summary>
        /// Found once in Awake; HandleSinglePress uses both without a null check, so the scene must
        /// contain each of them.
        /// </summary>
        private HUDController hudController;
        private ContentManager contentManager;

        [SerializeField]
        private static SteamVR_TrackedObject rightController;

        [SerializeField]
        private static SteamVR_TrackedObject leftController;

        /// <summary>
        /// Seconds within which a second click counts as a double press, measured between
        /// HandlePress calls.
        /// </summary>
        private float doublePressTreshold = 1f;
        /// <summary>
        /// Longest press, in seconds, still treated as a click; a longer hold is ignored on
        /// release.
        /// </summary>
        private float noHoldTreshold = .35f;

        private float lastPressTime;
        private float downPressTime;

        /// <summary>
        /// Set by HandlePress so that Update can drop a second button-up reported in the very next
        /// frame, and one physical click is not handled twice.
        /// </summary>
        private bool wasBackButtonClickHandledInLastFrame;

        /// <summary>
        /// Time of the last platform quit prompt; it starts at 0, so no prompt is shown during the
        /// first five seconds of Time.time.
        /// </summary>
        private float lastQuitMenuShownTime;

        void Awake()
        {
            hudController = FindObjectOfType<HUDController>();
            contentManager = FindObjectOfType<ContentManager>();
        }

        private bool GetBackButtonUp
        {
            get
            {
                return
                    Input.GetKeyUp(KeyCode.Escape) ||
                    OVRInput.GetUp(OVRInput.Button.Back, OVRInput.Controller.All) ||
                    OVRInput.GetUp(OVRInput.Button.Two, OVRInput.Controller.All);
            }
        }

        private bool GetBackButtonDown
        {
            get
            {
                return
                    Input.GetKeyDown(KeyCode.Escape) ||
                    OVRInput.GetDown(OVRInput.Button.Back, OVRInput.Controller.All) ||
                    OVRInput.GetDown(OVRInput.Button.Two, OVRInput.Controller.All);
            }
        }

        private bool WasBackButtonHeld
        {
            get
            {
                // Example: down at 2.0 s and up at 2.2 s gives 0.2 < 0.35, a click; up at 2.5 s
                // gives 0.5, a hold.
                return Time.time - downPressTime >= noHoldTreshold;
            }
        }

        void Update()
        {
            if (VrDevice.Model == VrDevice.VrModel.HTCVive)
            {
                //Hack for VIVE controllers because SteamVR_TrackedController doesnt work and we cant use OVRInput
                if (rightController != null && rightController.gameObject.activeInHierarchy)
                {
                    // While either controller object is active, this branch runs on every frame:
                    // it refreshes downPressTime and calls HandlePress each time. The right
                    // controller is checked first.
                    downPressTime = Time.time;
                    HandlePress();
                    return;
                }
                else if (leftController != null && leftController.gameObject.activeInHierarchy)
                {
                    downPressTime = Time.time;
                    HandlePress();
                    return;
                }
            }
            else
            {
                // The flag below covers only the frame after a handled press.
                if (!GetBackButtonUp) wasBackButtonClickHandledInLastFrame = false;

                // if same frame there is both, ignore one
                if (GetBackButtonDown)
                {
                    // Recorded on every down, so the hold test below measures from the latest
                    // press.
                    downPressTime = Time.time;
                }

                if (GetBackButtonUp)
                {
                    if (!WasBackButtonHeld)
                    {
                        // A release already handled one frame earlier is consumed here, and the
                        // flag is cleared.
                        if (wasBackButtonClickHandledInLastFrame)
                        {
                            wasBackButtonClickHandledInLastFrame = false;
                            return;
                        }

                        HandlePress();
                    }
                }
            }
        }

        /// <summary>
        /// Calls to this method are compiled only when one of these symbols is defined; otherwise
        /// the call sites are removed.
        /// </summary>
        [Conditional("VR_GEARVR")]
        [Conditional("VR_RIFT")]
        [Conditional("VR_QUEST")]
        void ShowConfirmQuitMenu()
        {
            // don't do show attempts too soon
            const float TIMEOUT_FOR_REQUEST_ON_PLATFORM_UI = 5.0f;

            float currentTime = Time.time;

            // Throttles prompts: after a prompt at 10 s, a request at 13 s is dropped (3 < 5) and
            // one at 15.5 s goes through.
            if (currentTime - lastQuitMenuShownTime < TIMEOUT_FOR_REQUEST_ON_PLATFORM_UI)
            {
                return;
            }

            lastQuitMenuShownTime = currentTime;

            UnityEngine.Debug.Log("[PlatformUI-ConfirmQuit] Showing @ " + Time.time);
            OVRManager.PlatformUIConfirmQuit();
        }

        private void HandlePress()
        {
            // Marks the click so that Update can skip a duplicate release in the next frame.
            wasBackButtonClickHandledInLastFrame = true;

            HandleSinglePress();

            // The single press always runs first, then the double press if the last click was
            // under a second ago, e.g. clicks at 5.0 s and 5.6 s. lastPressTime starts at 0, so a
            // click within the first second of Time.time also counts as a double.
            if (Time.time - lastPressTime < doublePressTreshold)
            {
                HandleDoublePress();
            }

            lastPressTime = Time.time;
        }

        private void HandleSinglePress()
        {
            // Ignores the press while the content manager reports it is not ready to load.
            if(!contentManager.IsReadyToLoadContent())
            {
                return;
            }

            FloorPlanViewer.Instance.Close();
            if ( HUDController.IsHUDOpen )
            {
                // With the HUD open on landing content, the press only closes the floor plan.
                if (!contentManager.IsOnLandingContent())
                {
                    // Subscribed before LoadBaseContent so that the HUD reopens, with the Error
                    // lock released, when the switch reaches its midpoint.
                    ContentManager.E_OnMidPanoSwitchOneShot += () =>
                    {
                        hudController.Unlock(Locks.Error);
                        hudController.ShowHUD();
                    };

                    contentManager.LoadBaseContent();
                }
            }
            else
            {
                hudController.ShowHUD();
            }
        }

        private void HandleDoublePress()
        {
            // Only Cardboard quits on a double press; other devices keep just the single-press
            // effect.
            if( VrDevice.Model == VrDevice.VrModel.Cardboard )
            {
                Application.Quit();
            }
        }
    }
}

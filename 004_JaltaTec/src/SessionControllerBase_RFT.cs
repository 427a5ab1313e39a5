/*
 * Handles pointer drawing input for hand-tracking setups on top of the Oculus session base.
 * Drawing starts and stops on the active hand's index trigger, the K key, or a pinch. The
 * thumbsticks of the active controller step through the drawing colours.
 */
using JaltaTec;
using JaltaTec.Pano;
using Photon.Pun;
using UnityEngine;
using JaltaTec.InputManagement;

public class SessionControllerBase_RFT : SessionControllerBase_Oculus
{
    private bool wasPinching = false;
    
    protected override void HandleAvatarPointerInput()
    {
        if (isPointerOn)
        {
            bool rightHand = HandInputSelector.rightHand;
            // A frame in which handedness changes only updates the handedness, so no drawing input
            // is read in that frame.
            if (rightHand != prev_handness)
            {
                prev_handness = rightHand;
                UpdateHandness(rightHand);
            }
            else
            {
                prev_handness = rightHand;
                if (isPointerOn && ((rightHand && OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.RTouch)) ||
                                    (!rightHand && OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.LTouch)) || Input.GetKeyDown(KeyCode.K) || (!wasPinching && HandInputSelector.Instance.HandIsPinching())))
                {
                    // Stores UseHands rather than the pinch state. With hands off, a drawing
                    // started by controller or key is never ended by the pinch check. A pinch held
                    // across frames starts drawing once, and releasing it stops drawing.
                    wasPinching = HandInputSelector.UseHands;
                    StartPointerDrawing();
                }
                if ((rightHand && OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.RTouch)) ||
                    (!rightHand && OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.LTouch)) || Input.GetKeyUp(KeyCode.K) || (wasPinching && !HandInputSelector.Instance.HandIsPinching()))
                {
                    wasPinching = false;
                    StopDrawing();
                }

                if (OVRInput.GetDown((OVRInput.Button.PrimaryThumbstickRight | OVRInput.Button.SecondaryThumbstickRight), OVRInput.Controller.Active))
                {
                    NextDrawingColor();
                }
                if (OVRInput.GetDown((OVRInput.Button.PrimaryThumbstickLeft | OVRInput.Button.SecondaryThumbstickLeft), OVRInput.Controller.Active))
                {
                    PreviousDrawingColor();
                }
            }
        }
    }
}

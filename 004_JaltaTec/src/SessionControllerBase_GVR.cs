/*
 * Pointer input for the Oculus-based controller, skipped in the editor. D-pad down toggles the
 * pointer and D-pad right cycles the drawing colour. Holding the mouse past 0.2 seconds, or
 * pressing the index trigger, starts drawing while the pointer is on. Releasing either one stops
 * drawing.
 */
using Photon.Pun;
using UnityEngine;

public class SessionControllerBase_GVR : SessionControllerBase_Oculus
{
    protected override void HandleAvatarPointerInput()
    {
        if (Application.isEditor)
        {
            return;
        }

       
        if (OVRInput.GetDown(OVRInput.Button.DpadDown))
        {
            TogglePointer();
        }
        else if (OVRInput.GetDown(OVRInput.Button.DpadRight))
        {
            NextDrawingColor();
        }

        if (Input.GetMouseButton(0) && isPointerOn && !isDrawing)
        {
            if (inpHoldTime < 0.2f)
            {
                inpHoldTime += Time.deltaTime;
            }
            else
            {
                StartPointerDrawing();
            }
        }
        else if (OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger) && isPointerOn)
        {
            StartPointerDrawing();
        }

        if (Input.GetMouseButtonUp(0) || OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger))
        {
            if (isPointerOn)
            {
                StopDrawing();
            }
        }
    }
}

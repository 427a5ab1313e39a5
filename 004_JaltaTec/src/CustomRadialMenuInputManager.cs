/*
 * Radial menu input manager whose show and hide requests come from code as flags.
 * ManualShowRadialMenu and ManualHideRadialMenu only set them, and nothing here resets them. The
 * empty CustomInput override leaves every ref argument as it was passed in.
 */
using UnityEngine;
using UnityEngine.XR;

public class CustomRadialMenuInputManager : UltimateRadialMenuInputManager
{

    [SerializeField] public UltimateRadialMenu RadialMenu;

    [SerializeField] public HTCControllerHelper rightController;
    [SerializeField] public HTCControllerHelper leftController;
    [SerializeField] public RadialPointer radialPointer;

    public bool ManualShowRadialMenuSignal = false;
    public bool ManualHideRadialMenuSignal = false;



    public void ManualShowRadialMenu()
    {
        ManualShowRadialMenuSignal = true;
    }
    public void ManualHideRadialMenu()
    {
        ManualHideRadialMenuSignal = true;
    }

    public override void CustomInput(ref bool enableMenu, ref bool disableMenu, ref Vector2 input, ref float distance, ref bool inputDown, ref bool inputUp, int radialMenuIndex)
    {
       
    }

}

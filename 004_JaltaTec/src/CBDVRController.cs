/*
 * Drives the dialog where the user picks VR or flat viewing. Each choice records the mode in the
 * static VRon flag and in ModeSelected, then swaps the dialog for a loading icon. Opening the flat
 * menu stops XR through the activator, and closing it restarts XR with the recorded mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Management;


public class CBDVRController : MonoBehaviour
{
    public bool ModeSelected;
    /// <summary>
    /// Static, so the chosen mode outlives this component and is shared by every instance;
    /// FlatMenuClose passes it to StartXR.
    /// </summary>
    public static bool VRon;

    [SerializeField] private Transform Dialog;
    [SerializeField] private Transform LoadingIcon;
    [SerializeField] private Temp VRActivator;
    /// <summary>
    /// Each enable shows the choice dialog again and hides any loading icon left from an earlier
    /// choice.
    /// </summary>
    public void OnEnable()
    {
        Dialog.gameObject.SetActive(true);
        LoadingIcon.gameObject.SetActive(false);
    }
    public void ShowLoadingIcon()
    {       
        Dialog.gameObject.SetActive(false);
        LoadingIcon.gameObject.SetActive(true);
    }
    public void ClearModeSelection()
    {
        ModeSelected = false;
    }
    public void EnterVR()
    {
        VRon = true;
        ModeSelected = true;
         ShowLoadingIcon();
    }
    public void EnterNonVR()
    {
        VRon = false;
        ModeSelected = true;
         ShowLoadingIcon();
    }

    public void FlatMenuOpen()
    {
        VRActivator.StopXR();
    }
    public void FlatMenuClose()
    {
        VRActivator.StartXR(VRon);
    }

}

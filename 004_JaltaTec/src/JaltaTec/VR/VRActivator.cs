/*
 * Stores the user's VR choice from a yes/no dialog in PlayerPrefs under VR_ACTIVATION_KEY, 1 for
 * yes and 0 for no. It also holds coroutines that start the XR loader and load a named XR device.
 * Start is empty, so the dialog handlers take effect only after SubscribeToDialogBoxEvents runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.Management;
using UnityEngine.XR;
using UnityEngine.Events;
using JaltaTec.UI;

namespace JaltaTec.VR
{
    public class VRActivator : MonoBehaviour
    {

        // UI components
        public YesNoDialogBox VRActivationDialogBox;

        // Key for storing user's preferences
        public const string VR_ACTIVATION_KEY = "ActivateVR";


        void Start()
        {

        }

        void SetVRActive()
        {
            PlayerPrefs.SetInt(VR_ACTIVATION_KEY, 1);
        }

        IEnumerator StartXR()
        {
            Debug.Log("Initializing XR...");
            XRManagerSettings manager = XRGeneralSettings.Instance.Manager;
            yield return manager.InitializeLoader();

            // Waits one frame at a time until the manager reports that initialization is complete;
            // a null active loader afterward means no loader started, and that is only logged.
            while (!manager.isInitializationComplete)
            {
                Debug.Log("Initializing XR... in progress");
                yield return null;
            }


            if (XRGeneralSettings.Instance.Manager.activeLoader == null)
            {
                Debug.LogError("Initializing XR Failed.");
            }

        }

        void SetVRInactive()
        {
            PlayerPrefs.SetInt(VR_ACTIVATION_KEY, 0);
        }

        void SubscribeToDialogBoxEvents()
        {
            VRActivationDialogBox.
                OnYesButtonClicked += SetVRActive;

            VRActivationDialogBox.OnNoButtonClicked += SetVRInactive;
        }

        /// <summary>loads the given vr device</summary>
        IEnumerator LoadDevice(string newDevice)
        {
            // Kept because, as the comment below notes, loading a device resets the screen
            // orientation.
            var preVrOrientation = Screen.orientation;
            if (!XRSettings.loadedDeviceName.Equals(newDevice))
            {
                XRSettings.LoadDeviceByName(newDevice);
                // Gives the load a frame before loadedDeviceName is compared again; if the name
                // still differs, the orientation is left as it is.
                yield return null;
            }

            if (XRSettings.loadedDeviceName == newDevice)
            {
                // Restore screen orientation (device loading resets it)
                Screen.orientation = preVrOrientation;
            }

        }
    }
}

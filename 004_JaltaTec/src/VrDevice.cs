using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.XR;

public static class VrDevice
{
    public static readonly string VR_SDK_NAME_CARDBOARD = "cardboard";
    public static readonly string VR_SDK_NAME_DAYDREAM = "daydream";
    public static readonly string VR_SDK_NAME_OCULUS = "Oculus";
    /// <summary>True if the VR device is enabled in editor or built on device, false otherwise.</summary>
    public static bool VrModeEnabled => XRSettings.enabled;

    /// <summary>True if the device is a Lenovo Mirage Solo, false otherwise.</summary>
    public static bool IsMirageSolo
    {
        get
        {
            return Model == VrModel.Daydream &&
                   SystemInfo.deviceModel.StartsWith("Lenovo VR-");
        }
    }


    public static bool IsNonVRWinClient
    {
        get
        {

            // Always false here, because Model always returns NonVRWin.
            return Model == VrModel.OculusRift && VrModeEnabled == false;
        }
    }

    public static bool UsesMockedAvatar()
    {
        return UsesMockedAvatar(Model);
    }

    /// <summary>
    /// Returns whether or not the given model should use a mocked avatar.
    /// Mocked avatars are used for 'NonVRWin' and for 'OculusRift' when not running VR.
    /// </summary>
    /// <param name="model"></param>
    public static bool UsesMockedAvatar(VrModel model)
    {
        if (model == VrModel.NonVRWin)
            return true;
        if (model == VrModel.OculusRift && VrModeEnabled == false)
            return true;

        return false;
    }

    /// <summary>
    /// Always NonVRWin, so every check that uses Model behaves as on a non-VR Windows client.
    /// </summary>
    public static VrModel Model
    {
        get
        {
            return VrModel.NonVRWin;

        }
    }

    /// <summary>True if the VR model supports Social Avatars.</summary>
    /// <param name="vrModel">Optional: Value to check instead of VrDevice.Model</param>
    public static bool SupportAvatars(VrModel? vrModel = null)
    {
        bool retVal = false;
        if (vrModel != null)
        {
            switch (vrModel)
            {
                case VrModel.Unknown:
                case VrModel.Web:
                    break;

                case VrModel.GearVR:
                case VrModel.OculusRift:
                case VrModel.OculusGO:
                case VrModel.NonVRWin:
                case VrModel.OculusQuest:
                    retVal = true;
                    break;

                case VrModel.Cardboard:
                case VrModel.Daydream:
                case VrModel.HTCVive:
                    break;

                default:
                    // Any value outside the listed enum members throws instead of returning false.
                    throw new ArgumentOutOfRangeException("vrModel", vrModel, null);
            }
        }
        else
        {
            retVal = SupportAvatars(Model);
        }

        return retVal;
    }

    public static IEnumerator LoadVrDevice(string newDevice)
    {

      
        // Does nothing in the editor.
        if (Application.isEditor)
            yield break;

        // Check if we're changing the device
        ScreenOrientation preVrOrientation = Screen.orientation;

        if (!XRSettings.loadedDeviceName.Equals(newDevice))
        {
            UnityEngine.XR.XRSettings.LoadDeviceByName(newDevice);
        }

        // Transition
        yield return null;
        if (XRSettings.loadedDeviceName == newDevice)
        {
            Screen.orientation = preVrOrientation;
        }
        yield return null;
    }

    public enum VrModel
    {
        Unknown,
        GearVR,
        OculusRift,
        Cardboard,
        Daydream,
        OculusGO,
        HTCVive,
        NonVRWin,
        Web,
        OculusQuest,
    }
}

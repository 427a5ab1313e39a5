/*
 * Singleton component that, on Start, loads shared settings through a SettingsSerializer and
 * copies the stored control mode. On request it toggles the mode between CameraRotation and
 * MouseMovement. Each change updates the shared object and raises E_OnControlModeChanged, and once
 * Start has finished it also saves the settings.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace JaltaTec.Settings 
{
    public class SharedSettingsManager<T> : MonoSingleton<SharedSettingsManager<T>> 
    {
        public event Action<NonVRControlMode> E_OnControlModeChanged;

        protected SettingsSerializer settingsSerializer;

        NonVRControlMode _controlMode;
        NonVRControlMode controlMode
        {
            get => _controlMode;
            // Writes into sharedSettings, so it needs the load event from Start to have run first.
            set
            {
                _controlMode = value;
                sharedSettings.ControlMode = value;
                if(E_OnControlModeChanged != null)
                    E_OnControlModeChanged(_controlMode);
            }
        }

        SharedSettings sharedSettings;

        protected virtual void Start()
        {
            settingsSerializer = new SettingsSerializer();
            settingsSerializer.E_OnSharedSettingsLoaded += LoadSharedSettings;
            settingsSerializer.LoadSettings();

            // Subscribed after LoadSettings, so applying the loaded mode notifies listeners
            // without writing the file back.
            E_OnControlModeChanged += arg => { settingsSerializer.SaveSettings(); };
        }

        public void ChangeControlMode()
        {
            if (controlMode == NonVRControlMode.CameraRotation)
                controlMode = NonVRControlMode.MouseMovement;
            else
                controlMode = NonVRControlMode.CameraRotation;
        }
        
        void LoadSharedSettings(SharedSettings sharedSettings)
        {
            this.sharedSettings = sharedSettings;

            controlMode = sharedSettings.ControlMode;
        }
    }
}

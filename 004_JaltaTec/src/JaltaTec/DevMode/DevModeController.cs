/*
 * Hosts the developer settings panel. Ten taps on the activation button unlock it, as long as each
 * tap comes within one second of the previous one; after that, each tap shows or hides the panel.
 * Start wires the buttons and toggles to handlers that write SettingsManager.CurrentDevSettings
 * and apply side effects, such as reloading the selected pano. SetupPanels binds the numeric
 * panels through ValuePanelController. Toggle changes made while the panel is open are collected
 * in _changedValues and sent to analytics when it closes. Save persists the current settings;
 * Reset restores the defaults, refreshes the controls and reloads the pano.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaltaTec.DebugHelpers;
using JaltaTec.Pano;
using JaltaTec.Settings;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;

namespace JaltaTec.DevMode
{
    /// <summary>
    /// Keeps track of activation and controls functionality of dev mode panel.
    /// </summary>
    public class DevModeController : MonoBehaviour
    {
        [SerializeField] private GameObject m_devModePanel;
        [SerializeField] private Transform GeneralTab;
        [SerializeField] private FloatValuePanel m_renderScalePanel;
        [SerializeField] private FloatValuePanel m_renderScaleHUDPanel;
        [SerializeField] private FloatValuePanel m_renderViewPortScalePanel;
        [SerializeField] private IntValuePanel m_msaaPanel;
        [SerializeField] private FloatValuePanel m_DrawSmoothPanel;
        [SerializeField] private FloatValuePanel m_gyroSmoothingPanel;
        [SerializeField] private Toggle m_mipMapsToggle;
        [SerializeField] private Toggle m_anisoToggle;
        [SerializeField] private Toggle m_fpsToggle;
        [SerializeField] private Toggle m_pirateModeToggle;
        [SerializeField] private Toggle _loadTimesNotificationsToggle;
        [SerializeField] private Toggle _connectionStatusDisplayToggle;
        [SerializeField] private Toggle _MaxFpsModeToggle;
        [SerializeField] private Toggle _sharedExperienceToggle;
        [SerializeField] private Toggle _transparentSpotDebugToggle;
        [SerializeField] private Toggle _downloaderToggle;
        [SerializeField] private Toggle _depthmapToggle;
        [SerializeField] private GameObject m_fpsBox;
        [SerializeField] private Button _saveButton;
        [SerializeField] private Button _resetButton;
        [SerializeField] private RectTransform _warningScreen;
        [SerializeField] private Button _acknowledgeButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private GameObject _idleDebugPanel;
        [SerializeField] private Text _versionLabel;
        [SerializeField] private Text _deviceLabel;
        [SerializeField] private Text _vaSentSecondsLabel;


        /// <summary>
        /// Ten taps are needed. The count only advances while each tap follows the previous one by
        /// less than m_activationClickMaxDelay seconds.
        /// </summary>
        private readonly int m_requiredActivationClickCount = 10;
        private readonly float m_activationClickMaxDelay = 1f;

        private int m_activationClickCount;
        private float m_lastActivationClickTime;

        /// <summary>
        /// Once true it stays true, so later taps only open or close the panel.
        /// </summary>
        private bool m_isDevModeActivated;

        /// <summary>
        /// Holds the latest value for each setting name changed since the panel was last opened. It
        /// is cleared on open and reported on close.
        /// </summary>
        private readonly Dictionary<string, float> _changedValues = new Dictionary<string, float>();

        /// <summary>
        /// Dismisses the warning overlay and reveals the General tab.
        /// </summary>
        private void AcknowledgeButtonClicked()
        {
            _warningScreen.gameObject.SetActive(false);
            GeneralTab.gameObject.SetActive(true);
        }

        private void CloseDevSettings()
        {
            m_devModePanel.SetActive(false);
        }

        private void ReloadPano()
        {
            // A selection that is not a Pano, or no selection at all, makes PanoType null and
            // falls to the default case, which does nothing.
            var pano = ContentManager.Instance.SelectedPanoramic as Pano.Pano;

            switch (pano?.PanoType)
            {
                case PanoType.SphericalSingleLayer:
                case PanoType.SphericalMultipleOverlayLayers:
                case PanoType.SphericalMultipleOverlayLayersWithDepthmap:
                case PanoType.SphericalIndexed:
                    {
                        // The reload is chained: the load request is created and run only after
                        // the unload request resolves, and the pano is shown only after the load
                        // resolves. This way the load never overlaps the unload of the same pano.
                        var unloadRequest = new UnloadSphericalPanoFromMemoryRequest(pano, false);
                        unloadRequest.E_OnRequestResolved += response =>
                        {
                            var loadRequest = new LoadSphericalPanoIntoMemoryRequest(pano, true);
                            loadRequest.E_OnRequestResolved += resp =>
                                {
                                    ContentManager.Instance.PanoViewerManager.ViewPanoInstantly(pano);
                                };
                            RequestProcessor<LoadPanoIntoMemoryRequest>.Instance
                                .RunProcessFromRequest<LoadSphericalPanoIntoMemoryProcess>(loadRequest);
                        };
                        RequestProcessor<UnloadPanoFromMemoryRequest>.Instance
                            .RunProcessFromRequest<UnloadSphericalPanoFromMemoryProcess>(unloadRequest);
                        break;
                    }
                case PanoType.VstripSingleLayer:
                case PanoType.VstripMultipleOverlayLayers:
                    {
                        // Follows the same unload, then load, then view chain as the spherical
                        // case, using the Vstrip request and process types.
                        var unloadRequest = new UnloadVstripPanoFromMemoryRequest(pano, false);
                        unloadRequest.E_OnRequestResolved += response =>
                        {
                            var loadRequest = new LoadVstripPanoIntoMemoryRequest(pano, true);
                            loadRequest.E_OnRequestResolved += resp =>
                            {
                                ContentManager.Instance.PanoViewerManager.ViewPanoInstantly(pano);
                            };
                            RequestProcessor<LoadPanoIntoMemoryRequest>.Instance
                                .RunProcessFromRequest<LoadVstripPanoIntoMemoryProcess>(loadRequest);
                        };
                        RequestProcessor<UnloadPanoFromMemoryRequest>.Instance
                            .RunProcessFromRequest<UnloadVstripPanoFromMemoryProcess>(unloadRequest);
                        break;
                    }
                default:
                    break;
            }
        }

        private void Start()
        {
            _acknowledgeButton.onClick.AddListener(AcknowledgeButtonClicked);
            _cancelButton.onClick.AddListener(CloseDevSettings);
            // SetupPanels must run before RefreshLabels, which calls RefreshValueLabel on the
            // controllers SetupPanels creates.
            SetupPanels();
            // Runs before the toggle listeners below are attached, so setting isOn here does not
            // invoke their handlers.
            RefreshLabels();
            _versionLabel.text = Application.version;
            _saveButton.onClick.AddListener(SaveSettings);
            _resetButton.onClick.AddListener(ResetToDefaults);
            m_mipMapsToggle.onValueChanged.AddListener(ToggleMipMaps);
            m_anisoToggle.onValueChanged.AddListener(ToggleAnisoFiltering);
            m_fpsToggle.onValueChanged.AddListener(ToggleFpsBox);
            m_pirateModeToggle.onValueChanged.AddListener(TogglePirateMode);
              _connectionStatusDisplayToggle.onValueChanged.AddListener(ToggleConnectionStatusDisplay);


            if (_sharedExperienceToggle != null)
            {
                _sharedExperienceToggle.onValueChanged.AddListener(SetSharedExperienceEnabled);
            }

            // Load time notifications are offered only when debug credentials exist or in the
            // editor. Otherwise the toggle is hidden and gets no listener.
            if (DebugCredentials.Exists || Application.isEditor)
            {
                _loadTimesNotificationsToggle.onValueChanged.AddListener(ToggleLoadTimesNotifications);
            }
            else
            {
                _loadTimesNotificationsToggle.gameObject.SetActive(false);
            }
           
           // As the last sibling, the panel is drawn after, and so above, the other children of
           // its parent.
           m_devModePanel.transform.SetAsLastSibling();
        }

        private void SetupPanels()
        {
            // Each prefix names the child objects the controller looks up, such as RS_ValueLabel,
            // RS+, RS-, RS++ and RS--. Render scale is kept between 0.1 and 10, in steps of 0.01
            // or 0.1, and here it is only stored in the dev settings.
            m_renderScalePanel.PanelController = new ValuePanelController<float>("RS", m_renderScalePanel.transform,
                () => SettingsManager.CurrentDevSettings.RenderScale,
                x =>
                {
                    SettingsManager.CurrentDevSettings.RenderScale = x;
                },
                0.1f, 10f,
                x => x + .01f,
                x => x - .01f,
                x => x + .1f,
                x => x - .1f);

            // Viewport scale is kept between 0 and 1. Unlike render scale, it is also applied to
            // XRSettings at once.
            m_renderViewPortScalePanel.PanelController = new ValuePanelController<float>("RVPS", m_renderViewPortScalePanel.transform,
                 () => SettingsManager.CurrentDevSettings.ViewportScale,
                 x =>
                 {
                     SettingsManager.CurrentDevSettings.ViewportScale = x;

                     XRSettings.renderViewportScale = x;
                 },
                 0.0f, 1f,
                 x => x + .01f,
                 x => x - .01f,
                 x => x + .1f,
                 x => x - .1f);


            // MSAA reads the live QualitySettings value and steps through 0, 2, 4 and 8. Increment
            // maps 0 to 2 and otherwise doubles, so 8 becomes 16 and is clamped back to 8.
            // Decrement maps 2 and 0 to 0 and otherwise halves. No big steps are supplied, so no
            // ++ or -- buttons are looked up.
            m_msaaPanel.PanelController = new ValuePanelController<int>("MSAA", m_msaaPanel.transform,
                 () => QualitySettings.antiAliasing,
                 x =>
                 {
                     SettingsManager.CurrentDevSettings.Msaa = x;
                     QualitySettings.antiAliasing = x;
                 },
                 0, 8,
                 x => (x == 0) ? 2 : x * 2,
                 x =>
                 {
                     switch (x)
                     {
                         case 2:
                             return 0;
                         case 0:
                             return 0;
                         default:
                             return x / 2;
                     }
                 });
        }

        public void HandleDevActivationButtonClicked()
        {
            // After unlocking, every tap toggles the panel and the tap counter is no longer used.
            if (m_isDevModeActivated)
            {
                ToggleGameObject();
                return;
            }

            // IsDevActivated allows one to open and close the dev menu without resetting the counter
            if (Time.time - m_lastActivationClickTime < m_activationClickMaxDelay)
            {
                // Example: taps at 5.0, 5.4 and 5.9 s give counts 1, 2 and 3. A tap at 7.0 s comes
                // 1.1 s late and restarts the count at 1.
                m_activationClickCount++;
                if (m_activationClickCount >= m_requiredActivationClickCount)
                {
                    m_isDevModeActivated = true;
                    KafkaAPI.LogEvent(new KafkaEvents.DevModeActivation());
                    ToggleGameObject();
                }
            }
            else
            {
                // A slow tap counts as the first tap of a new sequence rather than as zero.
                m_activationClickCount = 1;
            }
            // Updated on every tap, so the delay is measured between consecutive taps, not from
            // the first tap.
            m_lastActivationClickTime = Time.time;
        }
        
        private void ToggleMipMaps(bool toggle)
        {
            // ToggleMipMaps and ToggleAnisoFiltering each store the flag, reload the selected pano
            // through ReloadPano, and record 1 or 0 for analytics.
            SettingsManager.CurrentDevSettings.MipMaps = toggle;
            ReloadPano();
            MarkValueChanged("Mipmaps", toggle ? 1 : 0);
        }
        
        private void ToggleAnisoFiltering(bool toggle)
        {
            SettingsManager.CurrentDevSettings.Aniso = toggle;
            ReloadPano();
            MarkValueChanged("Aniso", toggle ? 1 : 0);
        }

        private void ToggleFpsBox(bool toggle)
        {
            SettingsManager.CurrentDevSettings.FpsDisplay = toggle;
            m_fpsBox.SetActive(toggle);
            MarkValueChanged("FPSBox", toggle ? 1 : 0);
        }

        private void TogglePirateMode(bool toggle)
        {
            // Only switching off acts on the viewer immediately; switching on just stores the
            // flag.
            if (!toggle)
            {
                ContentManager.Instance.PanoViewerManager.SetPirateMode(false);
            }
            SettingsManager.CurrentDevSettings.PirateMode = toggle;
            MarkValueChanged("PirateMode", toggle ? 1 : 0);
        }


        private void ToggleDisableDepthmaps(bool toggle)
        {
            SettingsManager.CurrentDevSettings.DisableDepthmaps = toggle;
        }

        private void ToggleConnectionStatusDisplay(bool toggle)
        {
            SettingsManager.CurrentDevSettings.ConnectionStatusDisplay = toggle;
            // If FindObjectOfType finds no display, only the setting is stored.
            var display = FindObjectOfType<DebugInfoDisplayController>();
            display?.SetConnectionStatusLEDActive(toggle);

        }

        private void ToggleLoadTimesNotifications(bool toggle)
        {
            // Stores the setting, then subscribes or unsubscribes LoadTimeNotifier. The notifier's
            // own guard ignores repeated calls in the same direction.
            SettingsManager.CurrentDevSettings.NotifyLoadTimes = toggle;
            if (toggle)
            {
                LoadTimeNotifier.EnableNotifications();
            }
            else
            {
                LoadTimeNotifier.DisableNotifications();
            }
        }


        private void ToggleGameObject()
        {
            // Opening clears the change log and syncs every control with the current settings.
            // Closing reports what changed while the panel was open.
            m_devModePanel.SetActive(!m_devModePanel.activeSelf);
            if (m_devModePanel.activeSelf)
            {
                _changedValues.Clear();
                RefreshLabels();
            }
            else
            {
                LogValuesChanged();
            }

            if (m_isDevModeActivated)
            {
                // The PlayerPrefs key makes this analytics event fire only once while the key is
                // kept, recording the local time of the first panel toggle after unlocking.
                if (!PlayerPrefs.HasKey("FirstDevmodeActivation"))
                {
                    string timestamp = System.DateTime.Now.ToString();
                    PlayerPrefs.SetString("FirstDevmodeActivation", timestamp);
                    AnalyticsLogger.LogEvent("FirstDevmodeActivation", new Dictionary<string, object>() {
                        { "timestamp", timestamp }
                
                });
                }
           
            
            }
        }

        private void SaveSettings()
        {
            // Writes the in-memory dev settings to the default dev settings path.
            Settings.Settings<DevSettings>.Save(SettingsManager.CurrentDevSettings, SettingsManager.DefaultDevSettingsPath);
            KafkaAPI.LogEvent(new KafkaEvents.DevModeSettingsSaved());
        }

        private void ResetToDefaults()
        {
            // After the defaults are restored, the controls are synced and the pano is reloaded.
            // Because the listeners are attached by now, any toggle whose value flips also runs
            // its handler.
            SettingsManager.ResetDevSettingsToDefault();
            RefreshLabels();
            ReloadPano();
        }

        private void RefreshLabels()
        {
            m_renderScalePanel.PanelController.RefreshValueLabel();
            m_renderViewPortScalePanel.PanelController.RefreshValueLabel();
            m_msaaPanel.PanelController.RefreshValueLabel();
            // Assigning isOn fires onValueChanged only when the value differs. So after Start this
            // can run the matching handler, including a pano reload for mipmaps or aniso.
            m_mipMapsToggle.isOn = SettingsManager.CurrentDevSettings.MipMaps;
            m_anisoToggle.isOn = SettingsManager.CurrentDevSettings.Aniso;
            m_pirateModeToggle.isOn = SettingsManager.CurrentDevSettings.PirateMode;
            _loadTimesNotificationsToggle.isOn = SettingsManager.CurrentDevSettings.NotifyLoadTimes;
            m_fpsToggle.isOn = SettingsManager.CurrentDevSettings.FpsDisplay;
            m_fpsBox.SetActive(SettingsManager.CurrentDevSettings.FpsDisplay);
            _connectionStatusDisplayToggle.isOn = SettingsManager.CurrentDevSettings.ConnectionStatusDisplay;
            
            if (_sharedExperienceToggle != null)
            {
                _sharedExperienceToggle.isOn = SettingsManager.CurrentDevSettings.SharedExperienceEnabled;
            }
            // Called directly because the toggle's handler does not run when isOn already matched
            // the setting, and the LED display must still follow the setting.
            ToggleConnectionStatusDisplay(SettingsManager.CurrentDevSettings.ConnectionStatusDisplay);
            _transparentSpotDebugToggle.isOn = SettingsManager.CurrentDevSettings.TransparentSpotDebugEnabled;

            // Shows the seconds counter kept by WhisperVoiceAssistant. UpdateVALabel refreshes
            // only this label.
            _vaSentSecondsLabel.text = "VA: " + WhisperVoiceAssistant.sentSeconds;
        }

        public void UpdateVALabel()
        {
            _vaSentSecondsLabel.text = "VA: " + WhisperVoiceAssistant.sentSeconds;
        }

        private void MarkValueChanged(string valueName, float value)
        {
            // Remove followed by Add keeps only the latest value for a name. For example, turning
            // mipmaps on and then off leaves Mipmaps = 0.
            if (_changedValues.ContainsKey(valueName))
            {
                _changedValues.Remove(valueName);
            }
            _changedValues.Add(valueName, value);
        }

        private void LogValuesChanged()
        {
            if (_changedValues.Count > 0)
            {
                // Nothing is sent if no toggle changed. Otherwise the values are boxed into an
                // object dictionary, and the device model and bundle id are appended before both
                // analytics and Kafka are notified.
                var parameters = new Dictionary<string, object>(_changedValues.ToDictionary(item => item.Key, item => (object)item.Value));
                parameters.Add("DeviceModel", SystemInfo.deviceModel);
                parameters.Add("BundleId", Application.identifier);
                AnalyticsLogger.LogEvent("DevModeChangedValues", parameters);
                KafkaAPI.LogEvent(new KafkaEvents.DevModeChangedValues());
            }
        }

        private void ToggleMaxFpsMode(bool maxFpsEnabled)
        {
            SettingsManager.CurrentDevSettings.MaxFPSMode = maxFpsEnabled;
            // The frequency change runs as a coroutine through Coroutiner rather than on this
            // component.
            Coroutiner.RunCoroutine(VrUtils.SetFrequency(maxFpsEnabled));
        }

        private void SetSharedExperienceEnabled(bool seEnabled)
        {
            if (seEnabled)
            {
                Networking.SessionManager.EnableSharedExperience();
            }
            else
            {
                Networking.SessionManager.DisableSharedExperience();
            }
        }

        public void ToggleIdleDebugPanel()
        {
            // Does nothing when no idle debug panel is assigned.
            if (_idleDebugPanel == null)
            {
                return;
            }
            _idleDebugPanel.SetActive(!_idleDebugPanel.activeSelf);
        }
    }
}

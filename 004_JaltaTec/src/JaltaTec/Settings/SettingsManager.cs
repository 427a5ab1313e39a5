using UnityEngine;
using UnityEngine.XR;

namespace JaltaTec.Settings
{
    /// <summary>
    /// Holds the user settings and the dev settings, each loaded from its JSON file under the
    /// persistent data folder; either is loaded on first use if LoadSettings has not run yet.
    /// </summary>
    public static class SettingsManager
    {
        private static UserSettings _currentUserSettings;
        private static DevSettings _currentDevSettings;

        public static string DefaultUserSettingsPath => Application.persistentDataPath + "/Settings/UserSettings.json";
        public static string DefaultDevSettingsPath => Application.persistentDataPath + "/Settings/DevSettings.json";

        public static UserSettings CurrentUserSettings
        {
            get
            {
                if (_currentUserSettings == null)
                    _currentUserSettings = Settings<UserSettings>.Load(DefaultUserSettingsPath);
                return _currentUserSettings;
            }
        }

        public static DevSettings CurrentDevSettings
        {
            get
            {
                if (_currentDevSettings == null)
                {
                    _currentDevSettings = Settings<DevSettings>.Load(DefaultDevSettingsPath);
                    ApplyDevSettings();
                }
                return _currentDevSettings;
            }
        }

        /// <summary>
        /// Reads both files again, so values changed in memory and not saved are replaced by the
        /// saved ones, and applies the dev render settings.
        /// </summary>
        public static void LoadSettings()
        {
            _currentUserSettings = Settings<UserSettings>.Load(DefaultUserSettingsPath);
            _currentDevSettings = Settings<DevSettings>.Load(DefaultDevSettingsPath);
            ApplyDevSettings();
        }

        /// <summary>
        /// Replaces the dev settings with the defaults, saves them and applies them.
        /// </summary>
        public static void ResetDevSettingsToDefault()
        {
            _currentDevSettings = new DevSettings();
            Settings<DevSettings>.Save(_currentDevSettings, DefaultDevSettingsPath);
            ApplyDevSettings();
        }

        private static void ApplyDevSettings()
        {
            QualitySettings.antiAliasing = _currentDevSettings.Msaa;
            XRSettings.renderViewportScale = _currentDevSettings.ViewportScale;
            XRSettings.eyeTextureResolutionScale = _currentDevSettings.RenderScale;
        }
    }
}

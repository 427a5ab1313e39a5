/*
 * Stores BgmMuted, VAEnabled, GyroEnabled and RotationSensivity. Newtonsoft serializes the private
 * fields marked JsonProperty. Each property setter writes the whole object to
 * SettingsManager.DefaultUserSettingsPath.
 */
using Newtonsoft.Json;

namespace JaltaTec.Settings 
{
    public class UserSettings : Settings<UserSettings>
    {
        [JsonProperty]
        bool _bgmMuted;

        [JsonProperty]
        bool _VAenabled;

        /// <summary>
        /// Fresh objects start with gyro on and sensitivity 2, and the other two flags false.
        /// </summary>
        [JsonProperty]
        bool _gyroEnabled = true;

        [JsonProperty]
        float _rotationSensivity = 2f;

        [JsonIgnore]
        public bool BgmMuted
        {
            get => _bgmMuted;
            set
            {
                // Returning on an equal value avoids a file write when nothing changed.
                if (_bgmMuted == value)
                    return;

                _bgmMuted = value;
                Save(this, SettingsManager.DefaultUserSettingsPath);
            }
        }

        [JsonIgnore]
        public bool GyroEnabled
        {
            get => _gyroEnabled;
            set
            {
                if (_gyroEnabled == value)
                    return;

                _gyroEnabled = value;
                Save(this, SettingsManager.DefaultUserSettingsPath);
            }
        }

        public bool VAEnabled
        {
            get => _VAenabled;
            set
            {
                if (_VAenabled == value)
                    return;

                _VAenabled = value;
                Save(this, SettingsManager.DefaultUserSettingsPath);
            }
        }

        [JsonIgnore]
        public float RotationSensivity
        {
            get => _rotationSensivity;
            set
            {
                // Clamps to the range 1 to 4 and saves even when the value is unchanged: 0.5
                // becomes 1, 5 becomes 4, 2.5 stays.
                _rotationSensivity = value < 1f ? 1f : value > 4f ? 4f : value;
                ConsoleProDebug.Watch("RotationSensivity: ", $"{_rotationSensivity}");
                Save(this, SettingsManager.DefaultUserSettingsPath);
            }
        }
    }
}

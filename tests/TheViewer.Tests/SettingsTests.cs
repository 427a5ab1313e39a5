using JaltaTec.Settings;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The user's and the dev panel's settings kept in their files across starts.</summary>
    public class SettingsTests : EngineTest
    {
        [Fact]
        public void User_settings_are_saved_when_set_and_read_back_at_the_next_start()
        {
            SettingsManager.LoadSettings();
            var user = SettingsManager.CurrentUserSettings;
            Assert.Equal((false, true, false, 2f), (user.BgmMuted, user.GyroEnabled, user.VAEnabled, user.RotationSensivity));

            user.BgmMuted = true;
            user.GyroEnabled = false;
            user.VAEnabled = true;
            user.RotationSensivity = 6f;

            SettingsManager.LoadSettings();
            user = SettingsManager.CurrentUserSettings;
            Assert.Equal((true, false, true, 4f), (user.BgmMuted, user.GyroEnabled, user.VAEnabled, user.RotationSensivity));
        }

        [Fact]
        public void Dev_settings_persist_only_when_saved_and_reset_brings_back_the_defaults()
        {
            // The dev panel's Save button: Settings<DevSettings>.Save of the current settings to the default path.
            SettingsManager.LoadSettings();
            var dev = SettingsManager.CurrentDevSettings;
            dev.MipMaps = false;
            dev.Msaa = 8;
            Settings<DevSettings>.Save(dev, SettingsManager.DefaultDevSettingsPath);
            dev.FpsDisplay = true;

            SettingsManager.LoadSettings();
            dev = SettingsManager.CurrentDevSettings;
            Assert.Equal((false, 8, false), (dev.MipMaps, dev.Msaa, dev.FpsDisplay));
            Assert.Equal(8, QualitySettings.antiAliasing);

            SettingsManager.ResetDevSettingsToDefault();
            Assert.Equal(4, QualitySettings.antiAliasing);
            SettingsManager.LoadSettings();
            dev = SettingsManager.CurrentDevSettings;
            Assert.Equal((true, 4, 1f, true), (dev.MipMaps, dev.Msaa, dev.RenderScale, dev.SharedExperienceEnabled));
        }
    }
}

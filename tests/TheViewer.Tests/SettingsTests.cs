using System.Collections.Generic;
using System.IO;
using EngineHost;
using JaltaTec;
using JaltaTec.Settings;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The user's and the shared settings kept in their files across starts.</summary>
    public class SettingsTests : EngineTest
    {
        [Fact]
        public void The_gyro_and_music_switches_save_the_user_settings_at_once_and_the_next_start_shows_and_applies_them()
        {
            LoadMainScene();
            const string settings = "HUDCanvas/HUD/ViewMenuPicker/SettingsView/";
            // Escape and 3 frames open the HUD.
            Engine.Input.Press(KeyCode.Escape);
            Engine.RunFrames(3);
            Ui.Click(GameObject.Find("HUDCanvas/HUD/ViewMenuPicker/SettingsTab"));
            Ui.Click(GameObject.Find(settings + "GyroToggle"));
            Ui.Click(GameObject.Find(settings + "BGMToggle"));
            // No frame runs after the clicks, so the file must have been written during the clicks
            // themselves.
            var file = JObject.Parse(File.ReadAllText(SettingsManager.DefaultUserSettingsPath));
            // Both switches start the opposite way: gyro on, music playing.
            Assert.Equal((false, true), ((bool)file["_gyroEnabled"], (bool)file["_bgmMuted"]));

            // Without resetting the statics, the second load would reuse the settings in memory
            // instead of reading the file.
            FreshStatics(typeof(SettingsManager), typeof(BgmPlayer));
            LoadMainScene();
            Assert.True(BgmPlayer.IsMuted);
            var picker = Object.FindObjectOfType<ViewMenuPicker>();
            Assert.False(picker.transform.Find("SettingsView/GyroToggle").GetComponent<CustomToggle>().isOn);
            // The music toggle is off while the music is muted.
            Assert.False(picker.transform.Find("SettingsView/BGMToggle").GetComponent<CustomToggle>().isOn);
        }

        [Fact]
        public void The_shared_control_mode_is_written_when_changed_and_read_back_at_the_next_start()
        {
            // No scene holds a SharedSettingsManager and nothing calls ChangeControlMode on this build: the class as the engine
            // starts it. Its file is named relative to the working folder: the data folder for this test.
            string cwd = Directory.GetCurrentDirectory();
            Directory.CreateDirectory(DataFolder);
            // The settings file path is relative, so the working folder decides where it lands.
            // The finally block restores it for the tests that follow.
            Directory.SetCurrentDirectory(DataFolder);
            try
            {
                var modes = new List<NonVRControlMode>();
                var first = new GameObject("SharedSettings").AddComponent<SharedSettingsManager<SharedSettings>>();
                first.E_OnControlModeChanged += modes.Add;
                // One frame lets the component start, which reports the mode it loaded.
                Engine.RunFrames(1);
                first.ChangeControlMode();
                Object.Destroy(first.gameObject);
                FreshStatics(typeof(SharedSettingsManager<SharedSettings>));
                var next = new GameObject("SharedSettings").AddComponent<SharedSettingsManager<SharedSettings>>();
                next.E_OnControlModeChanged += modes.Add;
                Engine.RunFrames(1);

                // Start reports the default, the change reports the new mode, and the second start
                // reports the mode read back from the file.
                Assert.Equal(new[] { NonVRControlMode.CameraRotation, NonVRControlMode.MouseMovement, NonVRControlMode.MouseMovement }, modes);
                var file = JObject.Parse(File.ReadAllText("sdcard/jaltaTec/Settings/SharedSettings.json"));
                // The mode is stored as its integer value.
                Assert.Equal(NonVRControlMode.MouseMovement, (NonVRControlMode)(int)file["ControlMode"]);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }
    }
}

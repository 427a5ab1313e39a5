/*
 * Tests developer mode in the main scene, driven by clicks on the hidden DevButton and on the
 * panel's controls. Tap and Click reach those objects by their scene paths, and Panel reaches the
 * panel through its DevModeController. The first test runs from unlocking the panel through
 * applying, saving, reading back at the next start and Reset, then checks the dev events Kafka
 * holds. The other tests cover the connection status LED and the timing of the unlock taps.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using EngineHost;
using JaltaTec.DevMode;
using JaltaTec.Pano;
using JaltaTec.Settings;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Developer mode: the hidden button's taps, the panel's values and toggles, Save and Reset, in the main scene.</summary>
    public class DevModeTests : MainSceneTest
    {
        /// <summary>
        /// transform.Find also reaches an inactive child, so this works while the panel is closed,
        /// when asserting that activeSelf is false.
        /// </summary>
        private static GameObject Panel => Object.FindObjectOfType<DevModeController>().transform.Find("Panel").gameObject;

        private static void Tap(int times)
        {
            for (int i = 0; i < times; i++)
                Ui.Click(GameObject.Find("Canvas/DevMode/DevButton"));
        }

        /// <summary>
        /// Hides the inherited Click. GameObject.Find only finds active objects, so the panel must
        /// be open when this is called.
        /// </summary>
        private static new void Click(string control) => Ui.Click(GameObject.Find("Canvas/DevMode/Panel/" + control));

        [Fact]
        public void Ten_taps_open_the_panel_whose_changes_apply_are_saved_and_read_next_start_and_reset_brings_the_defaults()
        {
            // KafkaAPI's held events start empty, so the DevMode events read at the end come only
            // from this test.
            FreshStatics(typeof(KafkaAPI));
            LoadMainScene();
            var pano = (Pano)ViewLocalPano("harbour");
            // A baseline with mipmaps, so that turning the mipmaps toggle off shows up as a count
            // of 1 below.
            Assert.True(pano.Image.Texture.mipmapCount > 1);
            Tap(10);
            Assert.True(Panel.activeSelf);

            Click("RS/RS++");
            Click("m_mipMapsToggle");
            Click("_sharedExperienceToggle");
            var dev = SettingsManager.CurrentDevSettings;
            // The defaults are 1, true and true (see the Reset checks below): RS++ takes the scale
            // from 1 to 1.1, and each toggle click turns a true value off.
            Assert.Equal((1.1f, false, false), (dev.RenderScale, dev.MipMaps, dev.SharedExperienceEnabled));
            // The pano in view is loaded again, its texture now without mipmaps.
            Assert.True(Engine.RunUntil(() => pano.Image.Texture?.mipmapCount == 1 && ContentManager.Instance.IsReadyToLoadContent(), 2f));
            Assert.Same(pano, ContentManager.Instance.ViewedPano);
            Click("Save");
            var file = JObject.Parse(File.ReadAllText(SettingsManager.DefaultDevSettingsPath));
            Assert.Equal((1.1f, false, false), ((float)file["RenderScale"], (bool)file["MipMaps"], (bool)file["SharedExperienceEnabled"]));
            // The panel is already unlocked, so a single tap toggles it.
            Tap(1);   // closing the panel reports the changed values
            Assert.False(Panel.activeSelf);

            // The next start reads the file: render scale applied, the panel's labels and toggles from it.
            LoadMainScene();
            Assert.Equal(1.1f, XRSettings.eyeTextureResolutionScale, 4);
            Assert.Equal("1.1", Panel.transform.Find("RS/RS_ValueLabel").GetComponent<UnityEngine.UI.Text>().text);
            Assert.False(Panel.transform.Find("m_mipMapsToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);

            // The same unlock works again after the restart; it adds the second DevModeActivation
            // checked at the end.
            Tap(10);
            Click("Reset");
            Assert.Equal("1", Panel.transform.Find("RS/RS_ValueLabel").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(Panel.transform.Find("m_mipMapsToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
            file = JObject.Parse(File.ReadAllText(SettingsManager.DefaultDevSettingsPath));
            Assert.Equal((1f, true, true), ((float)file["RenderScale"], (bool)file["MipMaps"], (bool)file["SharedExperienceEnabled"]));

            // Kafka's dev events (held until analytics consent).
            var held = (IList)typeof(KafkaAPI).GetField("startupCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // KafkaAPI's statics are not refreshed by LoadMainScene, so events from both starts
            // stay held: activation, Save, the changed values reported on close, then activation
            // after the restart.
            Assert.Equal(new[] { "DevModeActivation", "DevModeSettingsSaved", "DevModeChangedValues", "DevModeActivation" },
                held.Cast<object>().Select(e => e.GetType().Name).Where(n => n.StartsWith("DevMode")));
        }

        // The LED shows whether the portal gateway answers NetworkConnectionTester's probes (every 10 s), not the game
        // server's state: it turns red once the gateway is gone, though the session lobby is still joined.
        [Fact]
        public void The_connection_status_toggle_shows_an_LED_that_turns_red_when_the_portal_stops_answering()
        {
            SignInAndLoadMainScene();
            Assert.True(Engine.RunUntil(() => Networking.NetStateManager.CurrentStateType == Networking.NetStateType.InLobby, 5f));
            Tap(10);
            Click("_connectionStatusDisplayToggle");
            var led = GameObject.Find("Canvas/DebugInfoDisplay/ConnectionStatusLED").GetComponent<UnityEngine.UI.Image>();
            Assert.NotEqual(Color.red, led.color);

            // Nothing listens on port 1 of the loopback address, so the gateway probes fail. The
            // 12 s wait covers one 10 s probe interval.
            HostMap.Set("gateway.vrgallery.example", "http://127.0.0.1:1");
            Assert.True(Engine.RunUntil(() => led.color.Equals(Color.red), 12f));
            Click("_connectionStatusDisplayToggle");
            Assert.False(led.gameObject.activeSelf);
        }

        [Fact]
        public void Only_ten_taps_each_within_a_second_of_the_last_unlock_the_panel_which_then_opens_and_closes_on_each_tap()
        {
            LoadMainScene();
            Tap(9);
            // Waiting 1.1 s goes past the 1 s limit between taps, so the first nine taps no longer
            // count toward the ten.
            Engine.RunFor(1.1f);
            Tap(9);
            Assert.False(Panel.activeSelf);
            // This is the tenth tap within a second of the last one, which unlocks the panel and
            // opens it.
            Tap(1);
            Assert.True(Panel.activeSelf);
            Tap(1);
            Assert.False(Panel.activeSelf);
            Tap(1);
            Assert.True(Panel.activeSelf);
        }
    }
}

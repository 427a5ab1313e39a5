using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EngineHost;
using JaltaTec.MagicLinks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>
    /// Magic codes and the free-tier link refusal: a code typed on the keyboard of Player's scenes and submitted,
    /// resolved by the loopback gateway into a tour link that the deep link opens.
    /// </summary>
    public class MagicCodeTests : SplashTest
    {
        /// <summary>
        /// The keyboard is an instantiated prefab, hence "(Clone)" in both paths.
        /// </summary>
        private const string Field = "NonVRKeyboard(Clone)/CodeText";
        private const string SubmitButton = "NonVRKeyboard(Clone)/SubmitButton";
        private readonly Servers.LoopbackServer _server;

        public MagicCodeTests()
        {
            _server = StartServers();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Special codes change the DebugCredentials state. Resetting it keeps that state from
            // reaching the next test.
            FreshStatics(typeof(DebugCredentials));
        }

        /// <summary>The user types the code in the keyboard's field (clearing what is there) and presses its submit button.</summary>
        private static void Submit(string code)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find(Field) != null, 2f));
            GameObject field = GameObject.Find(Field);
            // One backspace per character already in the field clears it before the code is typed.
            Ui.TypeText(field, new string('\b', field.GetComponent<InputField>().text.Length) + code);
            Ui.Click(GameObject.Find(SubmitButton));
        }

        /// <summary>
        /// The keyboard counts as usable when its submit button is interactable.
        /// </summary>
        private static bool KeyboardUnlocked => VRKeyboardController.Instance.SubmitButton.interactable;

        [Fact]
        public void A_known_code_on_the_splash_opens_its_tour_in_the_next_scene()
        {
            ToLogin(consent: false);
            // Real time is on only while the code is resolved through the loopback gateway.
            Engine.RealTime = true;
            Submit("harbour1");
            Assert.True(Engine.RunUntil(() => DeepLink.IsSet, 3f));
            Engine.RealTime = false;
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 5f));

            Assert.Equal("gal-harbour", DeepLink.ViewableId);
            Assert.Contains("GET /resolveShareLinkByCode/harbour1", _server.Requests);
            Assert.Contains("GET /galleries?originalLinkType=SYVITIX&shareType=Gallery&galleryId=gal-harbour&tierLevel=1000", _server.Requests);
        }

        [Fact]
        public void A_known_code_inside_a_tour_loads_its_gallery_into_the_library()
        {
            LoadMainScene();
            Click("Canvas/MagicCodePanel/_addMagicCodeButton");
            Engine.RealTime = true;
            Submit("harbour1");
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Text>().Any(t => t.name == "NameLabel" && t.text == "Harbour"), 3f));

            Assert.True(KeyboardUnlocked);
            Assert.Contains("GET /galleries?originalLinkType=SYVITIX&shareType=Gallery&galleryId=gal-harbour&tierLevel=1000", _server.Requests);
        }

        // An unknown code (the gateway answers 404) or none at all turns the field red and leaves the keyboard usable.
        [Theory]
        [InlineData("NOSUCH1")]
        [InlineData("")]
        public void An_unknown_or_empty_code_is_shown_red_and_the_keyboard_stays_usable(string code)
        {
            ToLogin(consent: false);
            Engine.RealTime = true;
            Submit(code);
            // The wait is not asserted; the checks below decide. An empty code makes no request,
            // so only the unlock is awaited.
            Engine.RunUntil(() => (code == "" || _server.Requests.Contains("GET /resolveShareLinkByCode/NOSUCH1")) && KeyboardUnlocked, 2f);

            Assert.Equal(Color.red, GameObject.Find(Field).GetComponent<Text>().color);
            Assert.True(KeyboardUnlocked);
            // A request goes out only for a non-empty code.
            Assert.Equal(code != "", _server.Requests.Contains("GET /resolveShareLinkByCode/NOSUCH1"));
            Assert.False(DeepLink.IsSet);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void A_resolve_cut_off_by_the_scene_change_leaves_the_next_scenes_keyboard_usable()
        {
            ToLogin(consent: false);
            Engine.RealTime = true;
            // Submits without waiting, then changes scene at once, so the resolve is cut off
            // before it answers.
            Ui.TypeText(GameObject.Find(Field), "harbour1");
            VRKeyboardController.Instance.CallKeyDown("submit");
            // The splash moves on (Continue, or a deep link) while the code resolves; its coroutine goes with the scene.
            SceneManager.LoadScene(1);
            Engine.RunFrames(2);

            Submit("city22");
            // The new scene's keyboard must unlock even though the earlier resolve never finished.
            Assert.True(Engine.RunUntil(() => KeyboardUnlocked, 2f));
        }

        [Fact]
        public void A_free_accounts_tour_is_refused_with_its_message_and_the_keyboard_stays_usable()
        {
            var codes = JObject.Parse(File.ReadAllText(Path.Combine(_server.DataFolder, "codes.json")));
            // Adds a code that resolves to gal-fred, the free account's tour in the server data.
            codes["FRED1"] = new JObject { ["Gallery"] = "gal-fred" };
            File.WriteAllText(Path.Combine(_server.DataFolder, "codes.json"), codes.ToString());
            ToLogin(consent: false);
            Engine.RealTime = true;
            Submit("FRED1");
            Assert.True(Engine.RunUntil(() => GameObject.Find("Canvas/LoginFailedDialog") != null, 3f));

            // The error canvas shows the specific reason, while the login dialog shows the general
            // one.
            Assert.Equal("Requested tour belongs to free user account and can not be downloaded", Text("ErrorCanvas/FailedDialog/_messageText"));
            Assert.Equal("Requested tour is not available", Text("Canvas/LoginFailedDialog/_messageText"));
            Assert.False(DeepLink.IsSet);
            Assert.True(KeyboardUnlocked);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        }

        /// <summary>The special code whose handler is the given method (the codes are the panel's own constants).</summary>
        private static string[] SpecialCodes(Func<MethodInfo, bool> handler)
        {
            // Reads the panel's private static table: each key is a code and each value is its
            // handler.
            var codes = (Dictionary<string, Action>)typeof(MagicCodePanelController).GetField("_specialCommands", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return codes.Where(c => handler(c.Value.Method)).Select(c => c.Key).ToArray();
        }

        [Fact]
        public void Special_codes_wipe_the_consent_switch_the_gateway_unlock_the_link_and_wipe_the_installation()
        {
            // A stored link makes DeepLink set on start, so RemoveLock has a lock to clear.
            PlayerPrefs.SetString("dLink", "https://vrgallery.example/tour?originalLinkType=SYVITIX&shareType=Gallery&galleryId=gal-harbour&tierLevel=1000");
            ToConsent(consent: true);
            Engine.RealTime = true;
            Assert.True(Engine.RunUntil(() => DeepLink.IsSet, 3f));
            string persistent = Path.Combine(DataFolder, "persistent");

            // Assert.Single requires exactly one code to map to this handler.
            Submit(Assert.Single(SpecialCodes(m => m.Name == nameof(AnalyticsConsentController.WipeConsent))));
            Assert.False(AnalyticsConsentController.WasAskedForConsent);

            var gateways = new List<string>();
            // The handlers declared in types nested inside the panel are the gateway switches.
            // Each writes the dev gateway file, and AppSettings must follow it at once.
            foreach (string code in SpecialCodes(m => m.DeclaringType.DeclaringType == typeof(MagicCodePanelController)))
            {
                Submit(code);
                gateways.Add(File.ReadAllText(DebugCredentials.GATEWAY_DEV_SETTING_FILE));
                Assert.Equal(gateways.Last(), AppSettings.Gateway.Url);
            }
            // Four switches, each to a different gateway.
            Assert.Equal(4, gateways.Distinct().Count());

            Submit(Assert.Single(SpecialCodes(m => m.Name == nameof(DeepLink.RemoveLock))));
            // RemoveLock clears the stored link and asks to quit, but leaves the Temp folder.
            Assert.True(Engine.QuitRequested);
            Assert.False(PlayerPrefs.HasKey("dLink"));
            Assert.True(Directory.Exists(Path.Combine(persistent, "Temp")));

            // Wipe removes the dev gateway file and the Temp folder.
            Submit(Assert.Single(SpecialCodes(m => m.Name == nameof(DeepLink.Wipe))));
            Assert.False(File.Exists(DebugCredentials.GATEWAY_DEV_SETTING_FILE));
            Assert.False(Directory.Exists(Path.Combine(persistent, "Temp")));
            // Special codes are handled locally and never reach the resolve endpoint.
            Assert.DoesNotContain(_server.Requests, r => r.StartsWith("GET /resolveShareLinkByCode/"));
        }
    }
}

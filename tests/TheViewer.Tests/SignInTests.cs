using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Linq;
using EngineHost;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>
    /// Device-pairing sign-in, silent renew with its 31 days of offline grace, sign-out: Player's splash scene
    /// with the loopback portal, from the login dialog's buttons and the splash flow's renew.
    /// </summary>
    public class SignInTests : SplashTest
    {
        private const string Device = "device-1";
        private readonly Servers.LoopbackServer _server;

        public SignInTests()
        {
            // xUnit makes a new instance for each test, so every test gets its own loopback
            // servers and data folder.
            _server = StartServers();
            // anna's profile with its watermark only: AWSDownloader waits at least 1 s for each file's headers.
            File.WriteAllText(Path.Combine(_server.DataFolder, "profiles", "prof-anna.json"), "{\"Watermark\": {\"File\": \"watermark.png\"}}");
        }

        [Fact]
        public void Pairing_shows_the_code_and_once_the_portal_pairs_it_signs_in_with_the_session_in_the_prefs()
        {
            ToLogin(consent: true);
            // The portal and the downloads answer in wall-clock time, so the engine follows real
            // time here.
            Engine.RealTime = true;
            string shown = null;
            // The user types the shown code on the portal's page as soon as it appears.
            PairDeviceController.E_PairingCodeReceived += code =>
            {
                // Read when the code arrives, before the dialog can close after pairing.
                shown = Text("Canvas/DisplayCodeDialog/_codeLabel");
                _server.Pair(code, "anna");
            };
            Click("Canvas/LogInDialog/Window/PairDeviceButton");
            Assert.True(Engine.RunUntil(() => RftLogInDialog.WasSessionRenewHandled, 3f));

            Assert.NotNull(shown);
            Assert.Equal(("anna", UserInfo.UserInfoSource.Login), (UserInfo.Instance.PublicId, UserInfo.Instance.Source));
            string session = Assert.Single(_server.Sessions).Key;
            // The whole Set-Cookie value is kept, attributes included.
            Assert.Equal("JSESSIONID=" + session + "; Path=/; HttpOnly", PlayerPrefs.GetString(UserAuthenticator.SESSION_ID_PREFS_KEY));
            Assert.Equal("0|0|||anna|", PlayerPrefs.GetString("LoginData"));
            Assert.Contains("UserLoggedIn isSessionRenew: False, isOffline: False", KafkaBatch());
        }

        [Fact]
        public void Cancelling_the_code_stops_the_pairing_without_signing_in()
        {
            ToLogin(consent: false);
            Engine.RealTime = true;
            Click("Canvas/LogInDialog/Window/PairDeviceButton");
            Click("Canvas/DisplayCodeDialog/_cancelButton");
            // Cancelling must both stop the pairing and close the code dialog.
            Assert.True(Engine.RunUntil(() => !PairDeviceController.IsPairing && GameObject.Find("Canvas/DisplayCodeDialog") == null, 3f));

            Assert.False(UserInfo.HasInstance);
            // No login request reaches the portal once the pairing is cancelled.
            Assert.DoesNotContain(_server.Requests, r => r.Contains("restLogin"));
        }

        // The portal refuses a free or inactive account, or a device its owner removed meanwhile: the failure dialog
        // shows the reason and nothing of the account stays on the device.
        [Theory]
        [InlineData("fred", false, "Tours belonging to free account can not be downloaded")]
        [InlineData("ivan", false, "Your account is inactive")]
        [InlineData("anna", true, "This device is not paired with an account")]
        public void A_refused_sign_in_shows_its_reason_and_keeps_no_session(string user, bool deviceRemoved, string reason)
        {
            ToLogin(consent: false);
            Engine.RealTime = true;
            PairDeviceController.E_PairingCodeReceived += code =>
            {
                _server.Pair(code, user);
                if (deviceRemoved)
                    File.WriteAllText(Path.Combine(_server.DataFolder, "devices.json"), "[]");
            };
            Click("Canvas/LogInDialog/Window/PairDeviceButton");
            Assert.True(Engine.RunUntil(() => Text("Canvas/LoginFailedDialog/_messageText") != null, 5f));

            // The reason only has to begin the message.
            Assert.StartsWith(reason, Text("Canvas/LoginFailedDialog/_messageText"));
            Assert.Equal("Pairing failed", Text("Canvas/LoginFailedDialog/_titleText"));
            Assert.False(UserInfo.HasInstance);
            Assert.False(PlayerPrefs.HasKey("USER_INFO"));
            Assert.False(PlayerPrefs.HasKey(UserAuthenticator.SESSION_ID_PREFS_KEY));
        }

        [Fact]
        public void A_saved_sign_in_is_renewed_at_start_without_a_dialog()
        {
            // The saved cookie names a session the portal does not know, so the start has to renew
            // it.
            SavedSignIn(daysAgo: 1);
            Engine.RealTime = true;
            ToConsent(consent: true);
            Assert.True(Engine.RunUntil(() => RftLogInDialog.WasSessionRenewHandled, 3f));

            Assert.Equal(("anna", UserInfo.UserInfoSource.Login), (UserInfo.Instance.PublicId, UserInfo.Instance.Source));
            string cookie = PlayerPrefs.GetString(UserAuthenticator.SESSION_ID_PREFS_KEY);
            // The prefs hold a session the portal issued, not the one saved before the start.
            Assert.Contains(_server.Sessions.Keys, session => cookie == "JSESSIONID=" + session + "; Path=/; HttpOnly");
            // A successful renew restamps the last connection. The value is parsed in the same
            // culture it was written in.
            Assert.True((DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("LastConnectionTime"))).TotalMinutes < 1);
            Assert.Null(GameObject.Find("Canvas/DisplayCodeDialog"));
            Assert.Null(GameObject.Find("Canvas/LoginFailedDialog"));
            Assert.Contains("UserLoggedIn isSessionRenew: True, isOffline: False", KafkaBatch());
        }

        // Offline (no gateway, no content host), the saved account and its cached branding are used for 31 days after the
        // last connection, not later.
        [Theory]
        [InlineData(30, true)]
        [InlineData(32, false)]
        public void Offline_the_saved_account_is_used_only_within_31_days(int daysAgo, bool used)
        {
            // A landing pano is added to the profile so the cached branding includes one.
            File.WriteAllText(Path.Combine(_server.DataFolder, "profiles", "prof-anna.json"), "{\"Watermark\": {\"File\": \"watermark.png\"}, \"LandingPano\": {\"File\": \"quay.jpg\"}}");
            SavedSignIn(daysAgo);
            // Port 1 on loopback refuses connections, so both hosts fail at once and the app runs
            // offline.
            HostMap.Set("gateway.vrgallery.example", "http://127.0.0.1:1");
            HostMap.Set("content.vrgallery.example", "http://127.0.0.1:1");
            Engine.RealTime = true;
            ToConsent(consent: false);
            // Real time is only needed up to the consent; the wait for the dialog then runs in
            // engine time.
            Engine.RealTime = false;
            Assert.True(Engine.RunUntil(() => GameObject.Find("Canvas/LogInDialog/Window") != null, 5f));

            Assert.Equal(used, UserInfo.Instance?.PublicId == "anna");
            // With an account in use, the skip button reads "Continue".
            Assert.Equal(used ? "Continue" : "Skip", Text("Canvas/LogInDialog/Window/SkipButton/Text"));
            Assert.Null(GameObject.Find("Canvas/LoginFailedDialog"));
        }

        // Signing out works with the gateway down too: the device forgets the account either way.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Sign_out_forgets_the_account_its_session_and_its_branding(bool gatewayUp)
        {
            SavedSignIn(daysAgo: 1);
            if (!gatewayUp)
                HostMap.Set("gateway.vrgallery.example", "http://127.0.0.1:1");
            Engine.RealTime = true;
            ToConsent(consent: true);
            // Also waits for the branding download, so the watermark is set before signing out.
            Assert.True(Engine.RunUntil(() => RftLogInDialog.WasSessionRenewHandled && !GlobalCustomContentDownloader.IsDownloading, 3f));
            Engine.RealTime = false;
            Assert.True(UserInfo.HasInstance);
            Assert.NotNull(CustomContentManager.Watermark);
            string cookie = PlayerPrefs.GetString(UserAuthenticator.SESSION_ID_PREFS_KEY);

            Click("Canvas/LogInDialog/Window/SignOutButton");
            Engine.RealTime = true;
            Assert.True(Engine.RunUntil(() => !UserInfo.HasInstance, 3f));

            foreach (string key in new[] { "LoginData", "USER_INFO", UserAuthenticator.SESSION_ID_PREFS_KEY, UserAuthenticator.USERNAME_PREFS_KEY })
                Assert.False(PlayerPrefs.HasKey(key), key);
            Assert.Null(CustomContentManager.Watermark);
            Assert.Null(CustomContentManager.GlobalSettingsInfo.Id);
            Assert.Equal("Skip", Text("Canvas/LogInDialog/Window/SkipButton/Text"));
            Assert.Contains("UserLoggedOut", KafkaBatch());
            // The logout request is sent only when the gateway is reachable. The account is
            // forgotten either way.
            Assert.Equal(gatewayUp, _server.Requests.Contains("GET /logout"));
            // The portal has dropped the old session.
            Assert.DoesNotContain(_server.Sessions.Keys, session => cookie.StartsWith("JSESSIONID=" + session + ";"));   // refused from now on
        }

        // The account's watermark is shown over the tour, and for a trial account it flashes: on for 10 s, off for 10 s.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void The_watermark_is_shown_in_the_tour_and_flashes_for_a_trial_account(bool trial)
        {
            var users = JArray.Parse(File.ReadAllText(Path.Combine(_server.DataFolder, "users.json")));
            // The trial flag goes into the portal's user list before the renew, so the account it
            // returns carries it.
            users.First(u => (string)u["PublicId"] == "anna")["Trial"] = trial;
            File.WriteAllText(Path.Combine(_server.DataFolder, "users.json"), users.ToString());
            SavedSignIn(daysAgo: 1);
            Engine.RealTime = true;
            ToConsent(consent: false);
            Assert.True(Engine.RunUntil(() => RftLogInDialog.WasSessionRenewHandled && !GlobalCustomContentDownloader.IsDownloading, 3f));
            Engine.RealTime = false;
            Click("Canvas/LogInDialog/Window/SkipButton");
            // Build index 1 is the main scene, where the tour shows the watermark.
            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 5f));
            // One frame for the watermark to be set up in the new scene.
            Engine.RunFrames(1);

            Image watermark = GameObject.Find("Canvas/Watermark").GetComponent<Image>();
            Assert.Equal((true, CustomContentManager.Watermark), (watermark.enabled, watermark.sprite));
            Engine.FrameStep = 0.1f;
            // At 0.1 s steps, 21.6 s falls in an off phase for a trial account. Without a trial,
            // the watermark stays on.
            Engine.RunFor(21.6f);
            Assert.Equal(!trial, watermark.enabled);
            // 33.2 s in total falls in an on phase at full opacity.
            Engine.RunFor(11.6f);
            Assert.Equal((true, 1f), (watermark.enabled, watermark.color.a));
        }

        /// <summary>
        /// What a sign-in some days ago left on this installation: the device paired with anna, its prefs with the account
        /// the portal gave, and that account's profile files in the profile folder.
        /// </summary>
        private void SavedSignIn(int daysAgo)
        {
            // The device must be paired with the account, or the portal refuses the device login
            // below.
            File.WriteAllText(Path.Combine(_server.DataFolder, "devices.json"), new JArray(new JObject { ["AppInstanceId"] = Device, ["User"] = "anna" }).ToString());
            JObject user;
            using (var http = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["authType"] = "DeviceAuth", ["login"] = "anna", ["appInstanceId"] = Device });
                // Signs in against the loopback portal, so the saved account is exactly what the
                // portal gives for this device.
                var answer = JObject.Parse(http.PostAsync(_server.BaseUrl + "/restLogin", form).Result.Content.ReadAsStringAsync().Result);
                user = (JObject)answer["UserInfo"];
            }
            string persistent = Path.Combine(DataFolder, "persistent");
            string profile = Path.Combine(persistent, "UserProfile", (string)user["ProfileInfo"]["Id"]);
            Directory.CreateDirectory(profile);
            // Every profile entry with an Id names a file in the portal's file folder. Each is
            // copied into the cached profile.
            foreach (var file in user["ProfileInfo"].Children<JProperty>().Select(p => p.Value).OfType<JObject>().Where(c => c["Id"] != null))
                File.Copy(Path.Combine(_server.DataFolder, "files", (string)file["Id"]), Path.Combine(profile, (string)file["Id"]));
            File.WriteAllText(Path.Combine(profile, "profileInfo.json"), user["ProfileInfo"].ToString());
            // The checksum and instance id on disk match the InstallationChecksum pref and the
            // paired device, so the saved sign-in belongs to this installation.
            File.WriteAllText(Path.Combine(persistent, "checksum"), "install-1");
            File.WriteAllText(Path.Combine(persistent, "instanceId"), Device);
            var prefs = new JObject
            {
                ["InstallationChecksum"] = "install-1",
                ["LoginData"] = "0|0|||anna|",
                ["Credentials:Username"] = "Anna Active",
                ["SessionIdCookie"] = "JSESSIONID=expired; Path=/; HttpOnly",
                ["LastConnectionTime"] = DateTime.Now.AddDays(-daysAgo).ToString(),
                ["USER_INFO"] = user.ToString(Newtonsoft.Json.Formatting.None),
            };
            File.WriteAllText(Path.Combine(DataFolder, "playerprefs.json"), prefs.ToString());
        }
    }
}

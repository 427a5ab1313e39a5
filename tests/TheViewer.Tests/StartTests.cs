using System.IO;
using EngineHost;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>App start-up: Player's scene 0 on a fresh data folder, with the loopback servers behind the host map.</summary>
    public class StartTests : EngineTest
    {
        public StartTests()
        {
            // A fresh launch: GlobalInitializer runs once per process, the splash asks geolocation once.
            FreshStatics(typeof(GlobalInitializer), typeof(RftSplashFlowController), typeof(AnalyticsConsentController), typeof(DeepLink));
            Player.Scenes.Install();
        }

        // Either answer to the protocol dialog (Yes runs the protocol creator, absent here) lets the flow go on.
        [Theory]
        [InlineData("NoButton")]
        [InlineData("YesButton")]
        public void Splash_flow_installs_loads_settings_asks_geolocation_and_reaches_the_login(string protocolAnswer)
        {
            var server = StartServers();
            Engine.Frame();   // the frames' main-thread context, not xunit's, for the program's async code
            SceneManager.LoadScene(0);
            Click("Canvas/AddProtocolDialog/" + protocolAnswer);   // the registry has no theViewer protocol here
            Click("Canvas/ConsentDialog/YesButton");
            Assert.True(Engine.RunUntil(() => GameObject.Find("Canvas/LogInDialog/Window") != null
                || SceneManager.GetActiveScene().buildIndex == 1, 5f));

            string persistent = Path.Combine(DataFolder, "persistent");
            string checksum = File.ReadAllText(Path.Combine(persistent, "checksum"));
            Assert.Equal(GlobalInitializer.AppInstanceId, File.ReadAllText(Path.Combine(persistent, "instanceId")));
            Assert.True(File.Exists(Path.Combine(persistent, "Settings", "UserSettings.json")));
            Assert.Contains(server.Requests, r => r.StartsWith("GET /geolocation"));
            Application.Quit();
            Assert.Equal(checksum, (string)JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "playerprefs.json")))["InstallationChecksum"]);
        }

        // A later start keeps the prefs while the checksum file matches them; another file marks a new install.
        [Theory]
        [InlineData("same", true)]
        [InlineData("other", false)]
        public void Next_start_keeps_prefs_only_while_the_checksum_file_matches(string file, bool kept)
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "persistent"));
            File.WriteAllText(Path.Combine(DataFolder, "persistent", "checksum"), file);
            File.WriteAllText(Path.Combine(DataFolder, "playerprefs.json"), "{\"InstallationChecksum\": \"same\", \"Mark\": 1}");

            Engine.Frame();
            new GameObject("GlobalInitializer").AddComponent<GlobalInitializer>();
            Assert.True(Engine.RunUntil(() => File.Exists(Path.Combine(DataFolder, "persistent", "Settings", "UserSettings.json")), 2f));

            Assert.Equal(kept, PlayerPrefs.HasKey("Mark"));
        }

        private static void Click(string path)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find(path) != null, 5f), path);
            Ui.Click(GameObject.Find(path));
        }
    }
}

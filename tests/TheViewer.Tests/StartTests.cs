using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EngineHost;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>J1, app start-up: Player's scene 0 on a fresh data folder, with the loopback servers behind the host map.</summary>
    public class StartTests : EngineTest
    {
        private readonly string _serverData = Path.Combine(Path.GetTempPath(), "theviewer-tests", Guid.NewGuid().ToString("N"));

        public StartTests()
        {
            // The start-up statics of an earlier start in this process (GlobalInitializer runs once per launch).
            SetStatic(typeof(GlobalInitializer), "<Initialized>k__BackingField", false);
            foreach (string id in new[] { "_checksum", "_appInstanceId", "_deviceGuid" }) SetStatic(typeof(GlobalInitializer), id, null);
            SetStatic(typeof(RftSplashFlowController), "geoAcquired", false);
            SetStatic(typeof(AnalyticsConsentController), "_initialized", false);
            Player.Scenes.Install();
        }

        [Fact]
        public void Splash_flow_installs_loads_settings_asks_geolocation_and_reaches_the_login()
        {
            CopyDirectory(Path.Combine(SampleRoot(), "stubs", "Servers", "data"), _serverData);
            using var server = Servers.LoopbackServer.Start(_serverData);
            foreach (string host in new[] { "gateway", "content", "analytics" }) HostMap.Set(host + ".vrgallery.example", server.BaseUrl);

            Engine.Frame();   // the frames' main-thread context, not xunit's, for the program's async code
            SceneManager.LoadScene(0);
            Click("Canvas/AddProtocolDialog/NoButton");   // the registry has no theViewer protocol here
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

        public override void Dispose()
        {
            base.Dispose();
            try { Directory.Delete(_serverData, true); } catch (IOException) { }
        }

        private static void Click(string path)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find(path) != null, 5f), path);
            Ui.Click(GameObject.Find(path));
        }

        private static void SetStatic(Type type, string name, object value) =>
            type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);

        private static string SampleRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "Servers", "data"))) dir = dir.Parent;
            return dir.FullName;
        }

        private static void CopyDirectory(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}

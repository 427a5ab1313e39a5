using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Offline tour packages (.tvp), unpacked at start-up and shown in the library without network.</summary>
    public class PackageTests : EngineTest
    {
        private readonly string _desktop;

        public PackageTests()
        {
            // The packages folder the program reads is on the desktop; here the desktop is a folder of the test's own.
            _desktop = Path.Combine(DataFolder, "desktop");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", _desktop);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);
            base.Dispose();
        }

        // A gallery as the portal serves it (its JSON from the loopback portal, its files beside it), packed by the program.
        private void Pack(Servers.LoopbackServer server, string galleryId, string package, DateTime? expires)
        {
            string json;
            using (var http = new HttpClient())
            {
                http.DefaultRequestHeaders.Add("X-API-KEY", "placeholder-gateway-key");
                json = http.GetStringAsync(server.BaseUrl + "/galleries?galleryId=" + galleryId).Result;
            }
            string source = Path.Combine(DataFolder, "pack") + "/";
            Directory.CreateDirectory(source + galleryId);
            File.WriteAllText(source + galleryId + ".json", json);
            foreach (string file in JObject.Parse(json).SelectTokens("$..Content.Id").Concat(JObject.Parse(json).SelectTokens("$..ThumbnailContent.Id")).Select(t => (string)t))
                File.Copy(Path.Combine(server.DataFolder, "files", file), source + galleryId + "/" + file, true);
            PackageLoader.PackGallery(source + galleryId + ".json", source, Path.Combine(_desktop, "tvp_packages", package), expires);
        }

        [Fact]
        public void A_package_is_unpacked_at_start_and_shown_offline_and_an_expired_one_is_refused()
        {
            FreshStatics(typeof(UserInfo), typeof(GlobalInitializer));
            var portal = StartServers();
            Pack(portal, "gal-museum", "museum.tvp", null);
            Pack(portal, "gal-harbour", "harbour.tvp", DateTime.Now.AddDays(-1));
            HostMap.Clear();   // no network from here on

            // Start-up unpacks what is valid into Packages/; the main scene then shows it, with nobody signed in.
            Engine.Frame();
            new GameObject("GlobalInitializer").AddComponent<GlobalInitializer>();
            Assert.True(Engine.RunUntil(() => File.Exists(Path.Combine(DataFolder, "persistent", "Settings", "UserSettings.json")), 2f));
            string packages = Path.Combine(DataFolder, "persistent", "Packages");
            Assert.True(File.Exists(Path.Combine(packages, "gal-museum", "quay.jpg")));
            Assert.False(File.Exists(Path.Combine(packages, "gal-harbour.json")));

            Player.Scenes.Install();
            SceneManager.LoadScene(1);
            Assert.True(Engine.RunUntil(() => ContentManager.HasInstance && ContentManager.Instance.MainLibrary?.GetElement("gal-museum") != null, 2f));
            var museum = ContentManager.Instance.GalleryLibrary.Get("gal-museum");
            Assert.Equal((ViewableSource.OfflinePackage, DownloadStatus.Downloaded), (museum.Source, museum.DownloadStatus));
            Assert.Contains(museum.ViewObject, ContentManager.Instance.ContentViewManager.GetComponentsInChildren<ViewableObject>());
            Assert.Null(ContentManager.Instance.MainLibrary.GetElement("gal-harbour"));
            Assert.False(RemoteContentLoaderV2.SyncEnabled);
        }

        // A package made now stays valid for 365 days: the expiry written into its head, which the unpacking reads first.
        [Fact]
        public void A_package_made_now_expires_in_365_days()
        {
            Pack(StartServers(), "gal-museum", "museum.tvp", null);
            byte[] head = new byte[8];
            using (var file = File.OpenRead(Path.Combine(_desktop, "tvp_packages", "museum.tvp")))
                file.ReadExactly(head, 0, 8);
            Assert.InRange(DateTime.FromBinary(BitConverter.ToInt64(head, 0)) - DateTime.Now, TimeSpan.FromDays(365) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(365));
            Assert.Equal("gal-museum", PackageLoader.DeserializeFromFile(Path.Combine(_desktop, "tvp_packages", "museum.tvp"), Path.Combine(DataFolder, "unpacked") + "/").Galleries[0].Id);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The library in Player's main scene, synced from the loopback portal, and browsed.</summary>
    public class LibraryTests : EngineTest
    {
        private Servers.LoopbackServer _server;
        private string Remote => Path.Combine(DataFolder, "persistent", "Remote", "anna");

        // A fresh process with this installation paired to anna's account on the portal (the sample device), signed in
        // through the program's authenticator; then scene 1 as Player loads it. Frames run at their own pace from here.
        private void SignInAndLoadMainScene(bool startServers = true)
        {
            FreshStatics(typeof(UserInfo), typeof(GlobalInitializer));
            if (startServers)
                _server = StartServers();
            Directory.CreateDirectory(Path.Combine(DataFolder, "persistent"));
            File.WriteAllText(Path.Combine(DataFolder, "persistent", "instanceId"), "sample-device-anna");
            Engine.RealTime = true;
            Engine.Frame();
            SignIn();
            Player.Scenes.Install();
            SceneManager.LoadScene(1);
        }

        private static bool Downloaded(string id) => ContentManager.HasInstance && ContentManager.Instance.MainLibrary != null
            && ContentManager.Instance.MainLibrary.GetElement(id)?.DownloadStatus == DownloadStatus.Downloaded;

        [Fact]
        public void Main_scene_syncs_the_library_downloads_its_files_then_follows_a_changed_and_a_deleted_gallery()
        {
            SignInAndLoadMainScene();
            Assert.True(Engine.RunUntil(() => Downloaded("gal-harbour") && Downloaded("gal-museum"), 5f));

            // Models under their projects; the top level of the grid holds the project's tile.
            var library = ContentManager.Instance;
            Assert.Equal("prj-city", library.GalleryLibrary.Get("gal-harbour").ParentId);
            Assert.Equal("prj-oldtown", library.GalleryLibrary.Get("gal-museum").ParentId);
            Assert.Equal("prj-city", library.ProjectLibrary.Get("prj-oldtown").ParentId);
            Assert.Equal(new[] { library.ProjectLibrary.Get("prj-city").ViewObject },
                library.ContentViewManager.GetComponentsInChildren<ViewableObject>());
            Assert.True(File.Exists(Path.Combine(Remote, "galleries.json")));
            string files = Path.Combine(_server.DataFolder, "files");
            Assert.Equal(File.ReadAllBytes(Path.Combine(files, "deck.png")), File.ReadAllBytes(Path.Combine(Remote, "gal-harbour", "deck.png")));

            // The portal's deck picture changes: the next sync fetches it again in place.
            File.Copy(Path.Combine(files, "frame1.png"), Path.Combine(files, "deck.png"), true);
            File.SetLastWriteTimeUtc(Path.Combine(files, "deck.png"), DateTime.UtcNow.AddMinutes(1));
            byte[] changed = File.ReadAllBytes(Path.Combine(files, "deck.png"));
            Assert.True(Engine.RunUntil(() => File.ReadAllBytes(Path.Combine(Remote, "gal-harbour", "deck.png")).SequenceEqual(changed), 5f));

            // The museum gallery leaves the portal: the next sync drops it from the library and deletes its files.
            string oldtown = Path.Combine(_server.DataFolder, "projects", "prj-oldtown.json");
            var project = JObject.Parse(File.ReadAllText(oldtown));
            project["Galleries"] = new JArray();
            File.WriteAllText(oldtown, project.ToString());
            File.Delete(Path.Combine(_server.DataFolder, "galleries", "gal-museum.json"));
            Assert.True(Engine.RunUntil(() => library.GalleryLibrary.Get("gal-museum") == null, 5f));
            Assert.False(Directory.Exists(Path.Combine(Remote, "gal-museum")));
            Assert.True(Downloaded("gal-harbour"));
        }

        [Fact]
        public void Tiles_open_projects_the_pop_button_steps_back_and_page_buttons_page_the_grid()
        {
            // Three more galleries of anna's beside the project: more than one page of tiles at the top level.
            _server = StartServers();
            foreach (string id in new[] { "gal-a", "gal-b", "gal-c" })
                File.Copy(Path.Combine(_server.DataFolder, "galleries", "gal-museum.json"), Path.Combine(_server.DataFolder, "galleries", id + ".json"));
            SignInAndLoadMainScene(startServers: false);
            Assert.True(Engine.RunUntil(() => new[] { "gal-a", "gal-b", "gal-c", "gal-harbour", "gal-museum" }.All(Downloaded), 8f));
            var content = ContentManager.Instance;
            // Buttons clicked as the event system clicks them (the HUD's layout is the scene builder's).
            void Click(UnityEngine.UI.Button button) { button.onClick.Invoke(); Engine.Frame(); }
            UnityEngine.UI.Button Tile(string id) => content.MainLibrary.GetElement(id).ViewObject.Button;
            string[] Grid() => content.ContentViewManager.GetComponentsInChildren<ViewableObject>().Select(v => content.MainLibrary.First(c => c.ViewObject == v).Id).ToArray();
            Assert.False(content.ProjectPopButton.gameObject.activeSelf);

            // The project's tile opens it: its sub-project and gallery; the pop button shows.
            Click(Tile("prj-city"));
            Assert.Equal(new[] { "prj-oldtown", "gal-harbour" }, Grid());
            Assert.True(content.ProjectPopButton.gameObject.activeSelf);
            Engine.RunFor(1f);   // the tiles now shown start (their buttons take clicks from then on)

            // The sub-project's tile goes one level deeper; the pop button steps back one level at a time.
            Click(Tile("prj-oldtown"));
            Assert.Equal(new[] { "gal-museum" }, Grid());
            Ui.Click(GameObject.Find("HUDCanvas/HUD/ViewMenuPicker/ProjectPopButton"));
            Assert.Equal(new[] { "prj-oldtown", "gal-harbour" }, Grid());
            Ui.Click(GameObject.Find("HUDCanvas/HUD/ViewMenuPicker/ProjectPopButton"));
            Assert.Equal(new[] { "gal-a", "gal-b", "gal-c", "prj-city" }, Grid().OrderBy(id => id, StringComparer.Ordinal));
            Assert.False(content.ProjectPopButton.gameObject.activeSelf);

            // The page buttons move through the grid's pages and back.
            var pages = content.ContentViewManager.GetComponentInParent<ScrollView.PageScroller>();
            Assert.True(Engine.RunUntil(() => GameObject.Find("PageForward") != null, 1f));
            Click(GameObject.Find("PageForward").GetComponent<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => pages.CurrentPage == 1 && GameObject.Find("PageBackward") != null, 2f));
            Engine.RunFor(1f);   // the scroll ends; a press during it is dropped
            Click(GameObject.Find("PageBackward").GetComponent<UnityEngine.UI.Button>());
            Assert.True(Engine.RunUntil(() => pages.CurrentPage == 0, 2f));
        }

        [Fact]
        public void A_gallery_the_parser_cannot_read_is_kept_aside_and_its_query_dropped()
        {
            // The portal answers with a library the gallery model cannot take (a name that is an object).
            var server = StartServers();
            string museum = Path.Combine(server.DataFolder, "galleries", "gal-museum.json");
            var record = JObject.Parse(File.ReadAllText(museum));
            record["Name"] = new JObject { ["Text"] = "Museum" };
            File.WriteAllText(museum, record.ToString());
            _server = server;
            SignInAndLoadMainScene(startServers: false);

            // The parse ends (its flag cleared), the answer is kept as corrupted.json, and the query leaves the refreshes.
            Assert.True(Engine.RunUntil(() => File.Exists(Path.Combine(Remote, "corrupted.json")), 5f));
            Assert.False(GalleryJsonParserThread.Instance.ThreadInProgress);
            Assert.Equal(0, RemoteContentLoaderV2.RefreshQueriesCount);
            int asked = server.Requests.Count(r => r.StartsWith("GET /galleries"));
            Engine.RunFor(12f);
            Assert.Equal(asked, server.Requests.Count(r => r.StartsWith("GET /galleries")));
        }

        [Fact]
        public void A_portal_server_error_during_a_sync_keeps_the_cached_library_and_its_files()
        {
            // The library is synced and downloaded, then the portal starts answering 500 to every call.
            SignInAndLoadMainScene();
            Assert.True(Engine.RunUntil(() => Downloaded("gal-harbour"), 10f));
            File.WriteAllText(Path.Combine(_server.DataFolder, "server.json"), "{ not json");
            int asked = _server.Requests.Count(r => r.StartsWith("GET /galleries"));
            Engine.RunFor(12f);
            Assert.True(_server.Requests.Count(r => r.StartsWith("GET /galleries")) > asked);
            Assert.NotNull(ContentManager.Instance.GalleryLibrary.Get("gal-harbour"));
            Assert.True(Directory.Exists(Path.Combine(Remote, "gal-harbour")));
        }

        // Which files a portal update of a cached gallery fetches, fetches again beside the live one, and deletes.
        [Fact]
        public void A_gallery_update_lists_files_missing_to_update_and_to_remove()
        {
            static RemotePanoramic Pano(string id, string file, string stamp, string depth = null, string mime = "image/jpeg") => new RemotePanoramic
            {
                Id = id,
                Type = "SphericalMonoStandard",
                Content = new ContentInfo { Id = file, Mime = mime, Timestamp = stamp },
                Depthmap = depth == null ? null : new DepthContentInfo { Content = new ContentInfo { Id = depth, Mime = "image/png", Timestamp = stamp } },
            };
            static RemoteGallery Gallery(params RemotePanoramic[] panos)
            {
                var gallery = new RemoteGallery { Id = "gal", ContentUrl = "https://content.vrgallery.example/files/galleries/",
                    ThumbnailContent = new ContentInfo { Id = "thumb.jpg", Timestamp = "1" } };
                gallery.Panos.AddRange(panos);
                return gallery;
            }
            string dir = Path.Combine(DataFolder, "Remote") + "/";
            Directory.CreateDirectory(dir + "gal");
            foreach (string file in new[] { "thumb.jpg", "kept.jpg", "changed.jpg", "gone.jpg", "gone-depth.png" })
                File.WriteAllText(dir + "gal/" + file, "old");

            // Videos are stored with ".mp4": the video scene's replaced file and the gone scene's video spot.
            var cached = Gallery(Pano("p-kept", "kept.jpg", "1"), Pano("p-changed", "changed.jpg", "1"), Pano("p-gone", "gone.jpg", "1", "gone-depth.png"),
                Pano("p-video", "clip", "1", mime: "video/mp4"));
            cached.Panos[2].VideoSpots = new() { new VideoSpotDTO { Id = "vs", Video = new ContentInfo { Id = "spot-clip", Mime = "video/mp4", Timestamp = "1" } } };
            var portal = Gallery(Pano("p-kept", "kept.jpg", "1"), Pano("p-changed", "changed.jpg", "2"), Pano("p-new", "new.jpg", "2"),
                Pano("p-video", "clip2", "2", mime: "video/mp4"));
            GalleryUpdateInfo update = cached.UpdateWith(portal, dir);

            Assert.Null(update.ThumbnailDownloadRequest);
            Assert.Equal(new[] { ("https://content.vrgallery.example/files/galleries/gal/new.jpg", dir + "gal/new.jpg"),
                ("https://content.vrgallery.example/files/galleries/gal/clip2", dir + "gal/clip2.mp4") },
                update.FilesMissing.Values.Select(r => (r.Url, r.OutputPath)));
            Assert.Equal(new[] { ("https://content.vrgallery.example/files/galleries/gal/changed.jpg", dir + "gal/up_changed.jpg") },
                update.FilesToUpdate.Values.Select(r => (r.Url, r.OutputPath)));
            Assert.Equal(new[] { dir + "gal/gone.jpg", dir + "gal/gone-depth.png", dir + "gal/spot-clip.mp4", dir + "gal/clip.mp4" }, update.FilesToRemove.Select(p => p.contentID));
        }

        // The program loads a cached gallery with no thumbnail whose picture was never downloaded.
        [Fact]
        public void A_cached_gallery_without_a_thumbnail_and_with_a_file_missing_needs_a_download()
        {
            var remote = new RemoteGallery { Id = "gal", ContentUrl = "https://content.vrgallery.example/files/galleries/",
                ThumbnailContent = new ContentInfo { Id = "" } };
            remote.Panos.Add(new RemotePanoramic { Id = "p", Type = "SphericalMonoStandard",
                Content = new ContentInfo { Id = "pano.jpg", Mime = "image/jpeg", Timestamp = "1" } });
            string dir = Path.Combine(DataFolder, "Remote") + "/";
            Directory.CreateDirectory(dir + "gal");

            Gallery gallery = CachedContentLoader.LoadGallery(remote, dir);
            Assert.Equal(DownloadStatus.NeedsToDownload, gallery.DownloadStatus);
        }
    }
}

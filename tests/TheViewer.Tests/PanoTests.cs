using System.Collections.Generic;
using System.IO;
using System.Linq;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using StbImageWriteSharp;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Panos as the viewer selects and loads them into memory.</summary>
    public class PanoTests : MainSceneTest
    {
        /// <summary>The textures the viewer's renderers show under a shader property.</summary>
        private static List<Texture> Shown(Viewer viewer, string property) => viewer.GetComponentsInChildren<MeshRenderer>(true)
            .SelectMany(r => r.sharedMaterials).Select(m => m.GetTexture(property)).Where(t => t != null).ToList();

        [Fact]
        public void A_selected_gallery_shows_its_landing_pano_then_each_kind_of_pano_on_its_viewer_unloading_the_one_before()
        {
            SignInAndLoadMainScene();
            var ready = new List<(string id, float time)>();
            ContentManager.E_ReadyToViewNewPano += p => ready.Add((p.Id, Time.time));

            OpenGallery("City Tours", "Harbour", "pano-quay");
            PanoViewerManager viewers = Content.PanoViewerManager;
            var expected = new (string id, Viewer viewer, int textures, int width, int height)[]
            {
                ("pano-quay", viewers.SphericalViewer, 1, 64, 32),      // JPEG
                ("pano-deck", viewers.SphericalViewer, 1, 64, 32),      // PNG
                ("pano-stereo", viewers.SphericalViewer, 1, 64, 64),    // both eyes in one JPEG
                ("pano-cube", viewers.VstripViewer, 6, 32, 32),         // six faces cut from the strip
                ("pano-depth", viewers.DepthmapViewer2D, 1, 64, 32),    // with its depth map
            };
            Pano previous = null;
            Viewer previousViewer = null;
            foreach (var (id, viewer, textures, width, height) in expected)
            {
                float selected = Time.time;
                bool unloadedBeforeReady = false;
                if (previous != null)
                {
                    // How a session's host or the voice assistant moves the view to another pano of the gallery. The one
                    // before stays in memory (and on its viewer) until the new one is ready to view.
                    Content.LoadPanoById(id);
                    Assert.True(Engine.RunUntil(() =>
                    {
                        unloadedBeforeReady |= previous.LoadingState == LoadingState.NotLoaded && ready.Last().id != id;
                        return Content.ViewedPano.Id == id && Content.IsReadyToLoadContent();
                    }, 5f), id);
                }
                var pano = (Pano)Content.ViewedPano;
                Assert.Equal((LoadingState.Loaded, textures), (pano.LoadingState, pano.Image.Textures.Length));
                Assert.All(pano.Image.Textures, t => Assert.Equal((width, height), (t.width, t.height)));
                Assert.Subset(Shown(viewer, "_MainTex").ToHashSet(), pano.Image.Textures.Cast<Texture>().ToHashSet());
                if (previous != null)
                {
                    // On the same viewer, the cross-fade of the gallery's style ran before the new pano was ready (half a
                    // second); another viewer takes over from the one before, which is hidden.
                    Assert.Equal(id, ready.Last().id);
                    if (viewer == previousViewer)
                        Assert.InRange(ready.Last().time - selected, 0.45f, 2f);
                    else
                        Assert.False(previousViewer.GetComponentInChildren<MeshRenderer>(true).gameObject.activeInHierarchy);
                    // Unloaded then: its textures destroyed (== null for Unity objects).
                    Assert.False(unloadedBeforeReady);
                    Assert.Equal(LoadingState.NotLoaded, previous.LoadingState);
                    Assert.True(previous.Image.Texture == null, previous.Id);
                }
                previous = pano;
                previousViewer = viewer;
            }
            Assert.Contains(((Pano)Content.ViewedPano).Depthmaps[0].Textures[0], Shown(viewers.DepthmapViewer2D, "_DepthMap"));
        }

        [Fact]
        public void With_depth_maps_turned_off_a_depth_map_pano_loads_and_shows_as_a_spherical_one()
        {
            SignInAndLoadMainScene();
            OpenGallery("City Tours", "Harbour", "pano-quay");
            SettingsManager.CurrentDevSettings.DisableDepthmaps = true;   // as the developer panel's depth-map toggle does

            Content.LoadPanoById("pano-depth");
            WaitInView("pano-depth");
            var pano = (Pano)Content.ViewedPano;
            Assert.Contains(pano.Image.Texture, Shown(Content.PanoViewerManager.SphericalViewer, "_MainTex"));
            Assert.True(pano.Depthmaps[0].Texture == null);

            // It leaves memory the way it came in.
            Content.LoadPanoById("pano-quay");
            WaitInView("pano-quay");
            Assert.Equal(LoadingState.NotLoaded, pano.LoadingState);
            Assert.True(pano.Image.Texture == null);
        }

        [Fact]
        public void A_video_pano_plays_its_mp4_on_the_spherical_viewer_for_its_length_then_opens_its_destination()
        {
            SignInAndLoadMainScene();
            var ready = new List<(string id, float time)>();
            ContentManager.E_ReadyToViewNewPano += p => ready.Add((p.Id, Time.time));
            OpenGallery("City Tours", "Harbour", "pano-quay");

            Ui.Click(WarpView("Harbour film"));
            WaitInView("video-harbour");
            var video = (VideoPano)Content.ViewedPano;
            RenderHeads.Media.AVProVideo.MediaPlayer player = video.Player;
            Assert.Equal(File.ReadAllBytes(Path.Combine(Server.DataFolder, "files", "clip.mp4")), File.ReadAllBytes(video.Data.FilePath));
            Assert.True(player.Control.IsPlaying());
            Assert.Equal(2.0, player.Info.GetDuration());
            Engine.RunFrames(2);
            Assert.Contains(player.TextureProducer.GetTexture(), Shown(Content.PanoViewerManager.SphericalViewer, "_MainTex"));

            // It plays once (its settings say no loop) and its end opens the destination pano.
            WaitInView("pano-quay");
            Assert.Equal(("video-harbour", "pano-quay"), (ready[^2].id, ready[^1].id));
            Assert.InRange(ready[^1].time - ready[^2].time, 2f, 3f);
            Assert.False(player.Control.IsPlaying());
        }

        [Fact]
        public void Every_fade_style_puts_the_next_pano_into_view_the_black_one_behind_the_cover()
        {
            SignInAndLoadMainScene();
            OpenGallery("City Tours", "Harbour", "pano-quay");
            var cover = GameObject.Find("Canvas").transform.Find("PanoCover").GetComponent<UnityEngine.UI.Image>();
            float coverAtSwitch = -1f;
            int switches = 0;
            ContentManager.E_OnMidPanoSwitch += (next, current) => { coverAtSwitch = cover.color.a; switches++; };
            string other = "pano-deck";
            foreach (FadeStyle style in new[] { FadeStyle.ToBlack, FadeStyle.RadialToBlack, FadeStyle.None, FadeStyle.Fade3D, FadeStyle.Default })
            {
                foreach (var pano in Content.SelectedGallery.Panoramics)
                    pano.FadeStyle = style;
                coverAtSwitch = -1f;
                switches = 0;
                Content.LoadPanoById(other);
                WaitInView(other);
                Assert.True(style == FadeStyle.ToBlack ? coverAtSwitch >= 1f : coverAtSwitch < 1f, $"{style}: {coverAtSwitch}");
                Assert.Equal(1, switches);
                other = other == "pano-deck" ? "pano-quay" : "pano-deck";
            }
        }

        [Fact]
        public void A_pano_made_from_a_local_picture_loads_into_memory_when_selected()
        {
            // Singletons of this process as a fresh start has them; a 2:1 JPEG written by the test.
            FreshStatics(typeof(RuntimePanoCreator), typeof(TextureLoader), typeof(TexturePluginsController));
            var pixels = new byte[128 * 64 * 3];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (byte)(i * 13);
            Directory.CreateDirectory(DataFolder);
            string path = Path.Combine(DataFolder, "harbour.jpg");
            using (var file = File.Create(path))
                new ImageWriter().WriteJpg(pixels, 128, 64, ColorComponents.RedGreenBlue, file, 90);
            SettingsManager.LoadSettings();

            // Made the way the account's custom landing pano is (hidden: no library tile).
            Pano pano = RuntimePanoCreator.Instance.Create(path, shouldNotifyListeners: false, hiddenAttribute: true);
            var memory = new PanoMemoryManager(new PanoLibrary());
            Pano loaded = null, failed = null;
            memory.E_OnSelectedPanoLoaded += p => loaded = p;
            memory.E_OnSelectedPanoNotSet += p => failed = p;
            Assert.True(memory.TrySetSelectedPano(pano));
            Assert.True(Engine.RunUntil(() => loaded != null || failed != null, 5f));

            Assert.Same(pano, loaded);
            Assert.Equal((LoadingState.Loaded, LoadState.Loaded), (pano.LoadingState, pano.Image.LoadState));
            Assert.Equal((128, 64), (pano.Image.Texture.width, pano.Image.Texture.height));
        }

        // A 2:1 picture written by the test.
        private static void Picture(string path, bool png)
        {
            var pixels = new byte[64 * 32 * 3];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (byte)(i * 7);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var file = File.Create(path);
            if (png)
                new ImageWriter().WritePng(pixels, 64, 32, ColorComponents.RedGreenBlue, file);
            else
                new ImageWriter().WriteJpg(pixels, 64, 32, ColorComponents.RedGreenBlue, file, 90);
        }

        // A fresh start of the main scene (the content loaders' statics as a new process has them), offline.
        private static void StartMainScene()
        {
            FreshStatics(typeof(UserInfo), typeof(RemoteContentLoaderV2), typeof(PanoLoader), typeof(PackageLoader), typeof(PredefinedContentLoader),
                typeof(CustomContentManager), typeof(ViewableObject), typeof(GlobalToastPoster), typeof(Picker.FilePicker), typeof(ContentLoader));
            Player.Scenes.Install();
            SceneManager.LoadScene(1);
        }

        [Fact]
        public void Pictures_in_VRTours_and_a_picked_one_become_panos_kept_for_the_next_start_and_a_text_file_is_refused()
        {
            string tours = Path.Combine(DataFolder, "downloads", "VRTours");
            Picture(Path.Combine(tours, "harbour.jpg"), false);
            Picture(Path.Combine(tours, "deck.png"), true);
            MediaHost.SetDownloadsFolder(Path.Combine(DataFolder, "downloads"));
            PlayerPrefs.SetInt("TutorialFirstLaunch", 1);   // a later launch: the first-launch tutorial has been seen
            try
            {
                StartMainScene();
                Pano Loaded(string path) => ContentManager.HasInstance && ContentManager.Instance.MainLibrary != null
                    && ContentManager.Instance.PanoLibrary.TryGetPano(path, out Pano pano) ? pano : null;
                Assert.True(Engine.RunUntil(() => Loaded(Path.Combine(tours, "harbour.jpg")) != null && Loaded(Path.Combine(tours, "deck.png")) != null, 5f));
                Assert.Equal(2, Directory.GetFiles(Path.Combine(DataFolder, "persistent", "Thumbnails")).Length);
                Assert.True(Engine.RunUntil(() => ContentManager.Instance.ViewedPano != null && ContentManager.Instance.IsReadyToLoadContent(), 3f));

                // From the add-tour view the user picks a text file (refused with the toast, as a cancel), then a picture
                // elsewhere: a pano made, shown.
                int cancelled = 0;
                ImagePicker.Instance.E_OnCancelled += () => cancelled++;
                Click("HUDCanvas/HUD/ViewMenuPicker/AddTourTab");
                Click("HUDCanvas/HUD/ViewMenuPicker/AddTourView/PickImageButton");
                Assert.True(Picker.FilePicker.IsOpen);
                string notes = Path.Combine(DataFolder, "notes.txt");
                File.WriteAllText(notes, "not a picture");
                Picker.FilePicker.Pick(notes);
                Assert.Equal(1, cancelled);
                Assert.Null(Loaded(notes));
                string bridge = Path.Combine(DataFolder, "pictures", "bridge.jpg");
                Picture(bridge, false);
                Click("HUDCanvas/HUD/ViewMenuPicker/AddTourView/PickImageButton");
                Picker.FilePicker.Pick(bridge);
                Assert.True(Engine.RunUntil(() => ContentManager.Instance.ViewedPano != null && ContentManager.Instance.ViewedPano == Loaded(bridge), 3f));
                Assert.Equal(3, Directory.GetFiles(Path.Combine(DataFolder, "persistent", "Thumbnails")).Length);

                // Next start, with the Downloads folder moved elsewhere: the remembered panos come back from the saved list alone
                // (their pictures are outside VRTours now), validated; one whose file is gone is dropped.
                File.Delete(Path.Combine(tours, "deck.png"));
                MediaHost.SetDownloadsFolder(Path.Combine(DataFolder, "elsewhere"));
                var abort = RemoteContentLoaderV2.AbortSyncAwaitable();   // the first run's sync loops end with it
                Assert.True(Engine.RunUntil(() => abort.IsCompleted, 5f));
                StartMainScene();
                Pano harbour = null;
                Assert.True(Engine.RunUntil(() => (harbour = Loaded(Path.Combine(tours, "harbour.jpg"))) != null, 3f));
                Assert.Equal((ViewableSource.FILE, "image/jpg", "harbour.jpg"), (harbour.Source, harbour.Image.Mime, harbour.Id));
                Assert.Null(Loaded(Path.Combine(tours, "deck.png")));
            }
            finally
            {
                MediaHost.SetDownloadsFolder(null);
            }
        }

        [Fact]
        public void A_corrupt_saved_pano_list_still_lets_a_picture_in_VRTours_become_a_pano()
        {
            // The saved list from a previous run is unreadable; the user has a picture in Downloads\VRTours.
            string picture = Path.Combine(DataFolder, "downloads", "VRTours", "harbour.jpg");
            Picture(picture, false);
            File.WriteAllText(LocalPanoLoader.PanoListJSONPath, "{broken");
            MediaHost.SetDownloadsFolder(Path.Combine(DataFolder, "downloads"));
            PlayerPrefs.SetInt("TutorialFirstLaunch", 1);
            try
            {
                StartMainScene();
                Assert.True(Engine.RunUntil(() => ContentManager.HasInstance && ContentManager.Instance.MainLibrary != null
                    && ContentManager.Instance.PanoLibrary.TryGetPano(picture, out _), 5f));
            }
            finally
            {
                MediaHost.SetDownloadsFolder(null);
            }
        }
    }
}

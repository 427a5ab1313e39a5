using System.IO;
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
    public class PanoTests : EngineTest
    {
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

                // The user picks a text file (refused with the toast, as a cancel), then a picture elsewhere: a pano made, shown.
                int cancelled = 0;
                ImagePicker.Instance.E_OnCancelled += () => cancelled++;
                ImagePicker.Instance.Pick();
                Assert.True(Picker.FilePicker.IsOpen);
                string notes = Path.Combine(DataFolder, "notes.txt");
                File.WriteAllText(notes, "not a picture");
                Picker.FilePicker.Pick(notes);
                Assert.Equal(1, cancelled);
                Assert.Null(Loaded(notes));
                string bridge = Path.Combine(DataFolder, "pictures", "bridge.jpg");
                Picture(bridge, false);
                ImagePicker.Instance.Pick();
                Picker.FilePicker.Pick(bridge);
                Assert.True(Engine.RunUntil(() => ContentManager.Instance.ViewedPano != null && ContentManager.Instance.ViewedPano == Loaded(bridge), 3f));
                Assert.Equal(3, Directory.GetFiles(Path.Combine(DataFolder, "persistent", "Thumbnails")).Length);

                // Next start: the remembered VRTours panos are validated; one whose file is gone is dropped.
                File.Delete(Path.Combine(tours, "deck.png"));
                var abort = RemoteContentLoaderV2.AbortSyncAwaitable();   // the first run's sync loops end with it
                Assert.True(Engine.RunUntil(() => abort.IsCompleted, 5f));
                StartMainScene();
                Assert.True(Engine.RunUntil(() => Loaded(Path.Combine(tours, "harbour.jpg")) != null, 3f));
                Assert.Equal(ViewableSource.FILE, Loaded(Path.Combine(tours, "harbour.jpg")).Source);
                Assert.Null(Loaded(Path.Combine(tours, "deck.png")));
            }
            finally
            {
                MediaHost.SetDownloadsFolder(null);
            }
        }
    }
}

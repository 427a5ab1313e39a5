using System.IO;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Settings;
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
    }
}

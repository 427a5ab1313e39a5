using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EngineHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TheViewer.Tests
{
    /// <summary>
    /// Base of the tests that run the program's classes on the engine stand-in: a fresh data folder and a
    /// reset engine per test, frames as fast as they run.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        // One data folder per test process, emptied for each test: the program keeps paths under it in static
        // fields (Directories, DeepLink.TempJsonPath...) that a real process computes once.
        private static readonly string ProcessDataFolder = Path.Combine(Path.GetTempPath(), "theviewer-tests", Guid.NewGuid().ToString("N"));
        protected readonly string DataFolder = ProcessDataFolder;

        protected EngineTest()
        {
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
            Engine.Reset(DataFolder);
            // The content folders the program makes when it first names them.
            FreshStatics(typeof(Directories));
            FreshSingletons();
            // Settings, deep link, the library's loaders and branding as a fresh process has them (a scene test leaves them
            // mid-sync; a deep link test leaves a link set, which replaces the library's own query).
            FreshStatics(typeof(JaltaTec.Settings.SettingsManager), typeof(JaltaTec.RemoteContentLoaderV2), typeof(JaltaTec.Pano.PanoLoader), typeof(PackageLoader),
                typeof(JaltaTec.Pano.PredefinedContentLoader), typeof(CustomContentManager), typeof(GlobalCustomContentDownloader),
                typeof(JaltaTec.Pano.ViewableObject), typeof(Picker.FilePicker), typeof(DeepLink), typeof(JaltaTec.Pano.ContentLoader));
            PhotonCloud.Reset();
            HostMap.Clear();
            Engine.RealTime = false;
            Engine.SceneNames.Clear();
            Engine.SceneBuilder = null;
        }

        private Servers.LoopbackServer _server;

        private bool _mainSceneLoaded;

        public virtual void Dispose()
        {
            // A main scene started the portal sync loops and holds its start-up task for 3 s: the loops stop and the task
            // ends here, or they would run on into later tests.
            if (_mainSceneLoaded || JaltaTec.RemoteContentLoaderV2.JsonSyncRunning || JaltaTec.RemoteContentLoaderV2.ContentSyncRunning)
            {
                var abort = JaltaTec.RemoteContentLoaderV2.AbortSyncAwaitable();
                Engine.FrameStep = 0.1f;
                Engine.RunUntil(() => abort.IsCompleted && !JaltaTec.Pano.ContentLoader.IsLoadingContent, 5f);
                Engine.FrameStep = 1f / 60f;
            }
            Engine.Reset(DataFolder);
            PhotonCloud.Reset();
            _server?.Dispose();
            HostMap.Clear();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Starts the loopback gateway, content host and Kafka proxy on a copy of stubs/Servers/data (under the
        /// test's data folder) and maps the three host names to it; stopped at the end of the test.
        /// </summary>
        protected Servers.LoopbackServer StartServers()
        {
            var source = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(source, "stubs", "Servers", "data")))
                source = Path.GetDirectoryName(source.TrimEnd(Path.DirectorySeparatorChar));
            source = Path.Combine(source, "stubs", "Servers", "data");
            var copy = Path.Combine(DataFolder, "server-data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            _server = Servers.LoopbackServer.Start(copy);
            foreach (var host in new[] { "gateway.vrgallery.example", "content.vrgallery.example", "analytics.vrgallery.example" })
                HostMap.Set(host, _server.BaseUrl);
            return _server;
        }

        /// <summary>
        /// This installation signs in through the program's authenticator (the sample device, paired to anna's account
        /// on the portal), frames at their real pace: the sign-in's time-out is in game time, so it races the request fairly.
        /// </summary>
        protected static void SignIn()
        {
            Engine.RealTime = true;
            var authenticator = new UserAuthenticator(120f);
            authenticator.Authenticate(new DeviceAuthRequest("anna"));
            Assert.True(Engine.RunUntil(() => !authenticator.IsAuthenticating, 3f));
            Assert.True(authenticator.IsUserAuthenticated);
            Engine.RealTime = false;
        }

        /// <summary>
        /// Player's main scene (scene 1) as the start loads it, after a fresh start of the classes there that keep their state
        /// in statics; runs until its objects have started.
        /// </summary>
        protected void LoadMainScene()
        {
            _mainSceneLoaded = true;
            FreshStatics(typeof(HUDController), typeof(JaltaTec.StateManager), typeof(JaltaTec.InputManagement.InputManager), typeof(ViewMenuPicker),
                typeof(RadialMenuController), typeof(CBDVRController), typeof(JaltaTec.Pano.RuntimePanoCreator), typeof(JaltaTec.TextureLoader),
                typeof(TexturePluginsController), typeof(JaltaTec.Pano.ViewableObject), typeof(JaltaTec.Pano.ContentManager), typeof(GalleryView),
                typeof(JaltaTec.RemoteContentLoaderV2));
            Player.Scenes.Install();
            Engine.Frame();   // the frames' main-thread context, not xunit's, for the program's async code
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
            Engine.RunFrames(3);
        }

        /// <summary>
        /// A 2:1 JPEG written under the data folder, opened as the user opens a local picture (ImagePicker), and run until
        /// it is in view; the first one opened becomes the landing content.
        /// </summary>
        protected PanoramicContent ViewLocalPano(string name)
        {
            string path = Path.Combine(DataFolder, name + ".jpg");
            using (var file = File.Create(path))
                new StbImageWriteSharp.ImageWriter().WriteJpg(new byte[128 * 64 * 3], 128, 64, StbImageWriteSharp.ColorComponents.RedGreenBlue, file, 90);
            JaltaTec.ImagePicker.Instance.Pick();
            Picker.FilePicker.Pick(path);
            var content = JaltaTec.Pano.ContentManager.Instance;
            Assert.True(Engine.RunUntil(() => content.ViewedPano?.Name == name && content.IsReadyToLoadContent(), 5f));
            return content.ViewedPano;
        }

        /// <summary>
        /// Every scene singleton of the project (SingletonBasis&lt;T&gt;) back to a fresh process's state: a destroyed instance
        /// left from an earlier test still counts as present for MonoSingleton.Instance.
        /// </summary>
        protected static void FreshSingletons()
        {
            static bool IsSingleton(Type t)
            {
                for (; t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SingletonBasis<>)) return true;
                return false;
            }
            FreshStatics(typeof(SingletonBasis<>).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters && IsSingleton(t)).ToArray());
        }

        /// <summary>
        /// Gives the project's classes (and their project base classes) the static state of a fresh process: every
        /// static field back to its default, then the static initializers run again. Project statics outlive a test.
        /// </summary>
        protected static void FreshStatics(params Type[] types)
        {
            // Every initializer has run once before any is rerun, so one that subscribes to another class's event
            // (ContentLoader's) is not left subscribed twice.
            foreach (var type in types)
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (var type in types)
            {
                for (var t = type; t != null && t.Assembly == type.Assembly; t = t.BaseType)
                {
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsLiteral && !f.IsInitOnly)
                            f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                    }
                    // (TypeInitializer.Invoke does not run an initializer that has already run.)
                    if (t.TypeInitializer != null)
                        unsafe { ((delegate*<void>)t.TypeInitializer.MethodHandle.GetFunctionPointer())(); }
                }
            }
        }
    }
}

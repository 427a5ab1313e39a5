using System.IO;
using System.Linq;
using System.Reflection;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>
    /// Base of the job tests that run in Player's main scene on the loopback servers' sample data: a fresh process
    /// whose installation the portal has paired with anna's account (the sample device).
    /// </summary>
    public abstract class MainSceneTest : EngineTest
    {
        protected Servers.LoopbackServer Server;

        // The project's singletons are fresh already (EngineTest); these classes keep the rest of a process's state. They
        // are fresh again after the test, so that no later test finds this one's.
        private static readonly System.Type[] ProcessState =
        {
            typeof(UserInfo), typeof(GlobalInitializer), typeof(AnalyticsConsentController), typeof(DeepLink), typeof(KafkaAPI),
            typeof(RemoteContentLoaderV2), typeof(PanoLoader), typeof(PackageLoader), typeof(PredefinedContentLoader),
            typeof(CustomContentManager), typeof(GlobalCustomContentDownloader), typeof(ContentLoader), typeof(ContentManager),
            typeof(PanoMemoryLoader), typeof(HUDController), typeof(ViewableObject), typeof(WarpViewObject), typeof(TransparentSpotManager),
            typeof(AudioDownloader), typeof(BgmPlayer), typeof(JaltaTec.Settings.SettingsManager), typeof(NetworkConnectionTester),
        };
        protected static ContentManager Content => ContentManager.Instance;

        /// <summary>
        /// Player's splash scene up to its consent dialog (no theViewer protocol, consent given), the sign-in through the
        /// program's authenticator and the account's custom content, then scene 1 as Player loads it. A later launch has
        /// seen the tutorial already. Frames run at their own pace after the sign-in. A test may add to the portal's data
        /// (its folder given to serverData) first.
        /// </summary>
        protected void SignInAndLoadMainScene(bool firstLaunch = false, System.Action<string> serverData = null)
        {
            FreshStatics(ProcessState);
            Server = StartServers();
            serverData?.Invoke(Server.DataFolder);
            Directory.CreateDirectory(Path.Combine(DataFolder, "persistent"));
            File.WriteAllText(Path.Combine(DataFolder, "persistent", "instanceId"), "sample-device-anna");
            Player.Scenes.Install();
            Engine.Frame();
            SceneManager.LoadScene(0);
            Click("Canvas/AddProtocolDialog/NoButton");
            Click("Canvas/ConsentDialog/YesButton");

            SignIn();
            // The account's logo, splash, landing pano and icons, fetched while the splash fades out.
            Assert.True(Engine.RunUntil(() => !GlobalCustomContentDownloader.IsDownloading, 5f));
            if (!firstLaunch)
            {
                PlayerPrefs.SetInt("TutorialFirstLaunch", 1);
            }
            SceneManager.LoadScene(1);
        }

        public override void Dispose()
        {
            // The main scene started the portal sync loops; they stop here so no later test finds them running.
            if (Server != null)
            {
                var abort = RemoteContentLoaderV2.AbortSyncAwaitable();
                Engine.RunUntil(() => abort.IsCompleted, 5f);
            }
            base.Dispose();
            FreshStatics(ProcessState);
        }

        /// <summary>
        /// Clicks the library tiles named: a project, then, once the gallery's files are downloaded and the session
        /// server's lobby is joined (the start connects to it), the gallery; then waits for its landing pano in view.
        /// Each file waits at least a second for its headers: frames step a tenth of a second meanwhile.
        /// </summary>
        protected static void OpenGallery(string project, string gallery, string landingPano)
        {
            ClickTile(project);
            Engine.FrameStep = 0.1f;
            Assert.True(Engine.RunUntil(() => Content.GalleryLibrary.FirstOrDefault<ViewableContent>(g => g.Name == gallery)?.DownloadStatus == DownloadStatus.Downloaded
                && Networking.NetStateManager.CurrentStateType == Networking.NetStateType.InLobby, 8f), gallery);
            Engine.FrameStep = 1f / 60f;
            ClickTile(gallery);
            WaitInView(landingPano);
        }

        /// <summary>The back key, as a user brings the HUD back over the pano in view.</summary>
        protected static void ShowHud()
        {
            Engine.Input.Press(KeyCode.Escape);
            Assert.True(Engine.RunUntil(() => HUDController.IsHUDOpen, 2f));
        }

        /// <summary>Clicks the button of the library tile named so.</summary>
        protected static void ClickTile(string name)
        {
            ViewableObject tile = null;
            Assert.True(Engine.RunUntil(() => (tile = Object.FindObjectsOfType<ViewableObject>()
                .FirstOrDefault(v => v.isActiveAndEnabled && v.GetComponentInChildren<Text>()?.text == name)) != null, 5f), name);
            Ui.Click(tile.Button.gameObject);
        }

        /// <summary>The view of the warp labelled so in the scene (its name, as the pano in view shows it).</summary>
        protected static GameObject WarpView(string label)
        {
            GameObject view = null;
            Assert.True(Engine.RunUntil(() => (view = Object.FindObjectsOfType<WarpViewObject>()
                .FirstOrDefault(w => w.GetComponent<Text>().text == label)?.gameObject) != null, 2f), label);
            return view;
        }

        /// <summary>Runs until the pano is in view and the content manager takes new content again.</summary>
        protected static void WaitInView(string panoId)
        {
            Assert.True(Engine.RunUntil(() => Content?.ViewedPano?.Id == panoId && Content.IsReadyToLoadContent(), 5f), panoId);
        }

        protected static void Click(string path)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find(path) != null, 5f), path);
            Ui.Click(GameObject.Find(path));
        }

        /// <summary>
        /// The analytics records KafkaAPI has taken so far: sent to the proxy, saved in batch files, and the batch it
        /// is filling (a private static of KafkaAPI).
        /// </summary>
        protected string KafkaRecords()
        {
            string sent = Path.Combine(Server.DataFolder, "kafka", "events.jsonl");
            string records = File.Exists(sent) ? File.ReadAllText(sent) : "";
            if (Directory.Exists(Directories.KAFKA_CACHE_DIR))
            {
                records += string.Concat(Directory.GetFiles(Directories.KAFKA_CACHE_DIR).Select(File.ReadAllText));
            }
            object batch = typeof(KafkaAPI).GetField("_message", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return records + (string)batch.GetType().GetMethod("SerializeMessage", System.Type.EmptyTypes).Invoke(batch, null);
        }
    }
}

using System;
using System.Linq;
using System.Reflection;
using EngineHost;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Player's splash scene (scene 0) as the sign-in and magic-code tests start it.</summary>
    public abstract class SplashTest : EngineTest
    {
        private static readonly Type[] Statics =
        {
            typeof(GlobalInitializer), typeof(RftSplashFlowController), typeof(AnalyticsConsentController), typeof(DeepLink),
            typeof(FirebaseInvitesController), typeof(UserInfo), typeof(PairDeviceController), typeof(RftLogInDialog), typeof(KafkaAPI),
            typeof(CustomContentManager), typeof(GlobalCustomContentDownloader), typeof(JaltaTec.MagicLinks.MagicCodeResolver)
        };

        /// <summary>The program's static state as a new process has it, and Player's scenes.</summary>
        protected SplashTest()
        {
            Fresh();
            Player.Scenes.Install();
        }

        /// <summary>
        /// The project's singletons, the library loaders a scene-1 test leaves mid-sync, and the start-up classes, as a new
        /// process has them.
        /// </summary>
        private static void Fresh()
        {
            FreshSingletons();
            FreshStatics(typeof(JaltaTec.RemoteContentLoaderV2), typeof(JaltaTec.Pano.PanoLoader), typeof(PackageLoader),
                typeof(JaltaTec.Pano.PredefinedContentLoader), typeof(JaltaTec.Pano.ViewableObject), typeof(JaltaTec.Pano.ContentLoader));
            FreshStatics(Statics);
        }

        /// <summary>A flow stopped half-way (a download, a pairing) leaves no state behind for the next test.</summary>
        public override void Dispose()
        {
            base.Dispose();
            Fresh();
            Engine.FrameStep = 1f / 60f;
        }

        /// <summary>Scene 0 up to the consent question, answered: the protocol dialog is refused (no registry here).</summary>
        protected static void ToConsent(bool consent)
        {
            Engine.Frame();   // the frames' main-thread context, not xunit's, for the program's async code
            SceneManager.LoadScene(0);
            Click("Canvas/AddProtocolDialog/NoButton");
            Click(consent ? "Canvas/ConsentDialog/YesButton" : "Canvas/ConsentDialog/NoButton");
        }

        /// <summary>Scene 0 up to the open login dialog.</summary>
        protected static void ToLogin(bool consent)
        {
            ToConsent(consent);
            Assert.True(Engine.RunUntil(() => GameObject.Find("Canvas/LogInDialog/Window") != null, 5f));
        }

        protected static void Click(string path)
        {
            Assert.True(Engine.RunUntil(() => GameObject.Find(path) != null, 5f), path);
            Ui.Click(GameObject.Find(path));
        }

        /// <summary>The text of the active Text at the path, or null.</summary>
        protected static string Text(string path)
        {
            return GameObject.Find(path)?.GetComponent<Text>()?.text;
        }

        /// <summary>The events in KafkaAPI's open batch (name and additional info), the next one it saves for upload.</summary>
        protected static string[] KafkaBatch()
        {
            object message = typeof(KafkaAPI).GetField("_message", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string json = (string)message.GetType().GetMethod("SerializeMessage", Type.EmptyTypes).Invoke(message, null);
            return JObject.Parse(json)["records"].Select(r => ((string)r["value"]["event_name"] + " " + (string)(r["value"]["additional_info"] as JObject)?["string"]).Trim()).ToArray();
        }
    }
}

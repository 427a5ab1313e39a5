// The scenes the program's build settings would hold, made the way Unity would load them: scene 0 (splash) and
// scene 1 (main). Each object is here because some code of the program starts, finds or wires it; references no
// code needs in a particular form are left to Engine.FillReferences' blank placeholders.
using System;
using EngineHost;
using JaltaTec;
using JaltaTec.MagicLinks;
using JaltaTec.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Scenes
    {
        public static void Install()
        {
            Engine.SceneNames.Clear();
            Engine.SceneNames.AddRange(new[] { "Splash", "Main" });
            Engine.SceneBuilder = index =>
            {
                if (index == 0) SplashScene();
                else MainScene();
            };
            Engine.PrefabLoaded = go => Engine.FillReferences(go, 2);
        }

        // Scene 0: start-up (GlobalInitializer), the splash flow with what it wires, consent, magic code, errors.
        private static void SplashScene()
        {
            Camera camera = MainCamera();
            Obj("EventSystem", null, typeof(EventSystem), typeof(StandaloneInputModule));
            Obj("GlobalInitializer", null, typeof(GlobalInitializer));
            Obj("KafkaAPI", null, typeof(KafkaAPI));
            Obj("KafkaHeatmapAPI", null, typeof(KafkaHeatmapAPI));
            Obj("FirebaseInvitesController", null, typeof(FirebaseInvitesController));

            Transform canvas = Canvas("Canvas");
            GameObject cover = Ui("SceneStartCover", canvas, typeof(Image));
            var bg = Ui("Background", canvas, typeof(Image), typeof(GraphicTimedFader)).GetComponent<GraphicTimedFader>();
            var logo = Ui("Logo", canvas, typeof(Image), typeof(GraphicTimedFader)).GetComponent<GraphicTimedFader>();
            logo.FadingType = FadeType.FadeOut;
            logo.DeactivationType = DeactivationType.Disable;
            var login = LogInDialog(canvas);
            var protocol = YesNo("AddProtocolDialog", canvas);
            var headset = Ui("RemoveHeadsetWindow", canvas, typeof(Image), typeof(GraphicTimedFader)).GetComponent<GraphicTimedFader>();
            headset.FadingType = FadeType.FadeInThenFadeOut;
            headset.DeactivationType = DeactivationType.Disable;
            var consent = YesNo("ConsentDialog", canvas);
            var coverFader = Ui("CoverScreen", canvas, typeof(Image), typeof(ImageTimedFader)).GetComponent<ImageTimedFader>();
            coverFader.FadingType = FadeType.FadeOut;
            coverFader.DeactivationType = DeactivationType.Disable;
            var loading = Ui("LoadingIndicator", canvas, typeof(Image), typeof(ImageTimedFader)).GetComponent<ImageTimedFader>();

            var flow = Obj("SplashFlow", null, typeof(RftSplashFlowController));
            Set(flow.GetComponent<RftSplashFlowController>(), "_logInDialog", login);
            Set(flow.GetComponent<RftSplashFlowController>(), "_logoFader", logo);
            Set(flow.GetComponent<RftSplashFlowController>(), "_bgFader", bg);
            Set(flow.GetComponent<RftSplashFlowController>(), "_coverScreenFader", coverFader);
            Set(flow.GetComponent<RftSplashFlowController>(), "loadingIndicator", loading);
            Set(flow.GetComponent<RftSplashFlowController>(), "_addProtocolDialog", protocol);
            Set(flow.GetComponent<RftSplashFlowController>(), "_removeHeadsetWindow", headset);
            Set(flow.GetComponent<RftSplashFlowController>(), "_sceneStartCover", cover);

            var consentController = Obj("AnalyticsConsent", null, typeof(AnalyticsConsentController));
            Set(consentController.GetComponent<AnalyticsConsentController>(), "consentDialog", consent);

            var magic = Ui("MagicCodePanel", canvas, typeof(MagicCodePanelController)).GetComponent<MagicCodePanelController>();
            magic.mainCamera = camera;
            Set(magic, "_coverScreenFader", coverFader);
            Set(magic, "_loadingIndicator", loading);

            var error = WorldCanvas("ErrorCanvas").gameObject.AddComponent<ErrorCanvasController>();
            error.HeadTransform = camera.transform;

            foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
            {
                Engine.FillReferences(root, 2);
            }
        }

        // Scene 1: the main scene.
        private static void MainScene()
        {
            MainCamera();
            Obj("EventSystem", null, typeof(EventSystem), typeof(StandaloneInputModule));
        }

        private static RftLogInDialog LogInDialog(Transform canvas)
        {
            var dialog = Ui("LogInDialog", canvas, typeof(RftLogInDialog)).GetComponent<RftLogInDialog>();
            GameObject window = Ui("Window", dialog.transform, typeof(Image), typeof(CanvasGroup), typeof(Animator), typeof(AnimationEvent), typeof(AnimatedWindow));
            window.SetActive(false);
            Set(dialog, "_dialogWindow", window.GetComponent<AnimatedWindow>());
            Set(dialog, "_pairDeviceButton", Button("PairDeviceButton", window.transform, "Pair device", 0f, 30f));
            Set(dialog, "_skipButton", Button("SkipButton", window.transform, "Skip", 0f, -30f));
            return dialog;
        }

        private static YesNoDialogBox YesNo(string name, Transform canvas)
        {
            GameObject go = Ui(name, canvas, typeof(Image), typeof(YesNoDialogBox));
            var box = go.GetComponent<YesNoDialogBox>();
            Button("YesButton", go.transform, "Yes", -60f, 0f).onClick.AddListener(box.OnButtonYesClicked);
            Button("NoButton", go.transform, "No", 60f, 0f).onClick.AddListener(box.OnButtonNoClicked);
            go.SetActive(false);
            return box;
        }

        private static Button Button(string name, Transform parent, string label, float x, float y)
        {
            GameObject go = Ui(name, parent, typeof(Image), typeof(Button));
            ((RectTransform)go.transform).sizeDelta = new Vector2(100f, 40f);
            ((RectTransform)go.transform).anchoredPosition = new Vector2(x, y);
            Ui("Text", go.transform, typeof(Text)).GetComponent<Text>().text = label;
            return go.GetComponent<Button>();
        }

        private static Camera MainCamera()
        {
            GameObject go = Obj("Main Camera", null, typeof(Camera));
            go.tag = "MainCamera";
            return go.GetComponent<Camera>();
        }

        private static Transform Canvas(string name)
        {
            return Obj(name, null, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster)).transform;
        }

        // A canvas placed in the 3D scene (the UI stand-in fits screen-space root canvases to the screen).
        private static Transform WorldCanvas(string name)
        {
            Transform t = Canvas(name);
            t.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            t.localScale = Vector3.one * 0.001f;
            return t;
        }

        private static GameObject Obj(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        private static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        // A serialized private field, set as the scene's inspector would.
        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
                .SetValue(target, value);
        }
    }
}

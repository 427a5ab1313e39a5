// The scenes the program's build settings would hold, made the way Unity would load them: scene 0 (splash) and
// scene 1 (main). Each object is here because some code of the program starts, finds or wires it; references no
// code needs in a particular form are left to Engine.FillReferences' blank placeholders.
using System;
using EngineHost;
using JaltaTec;
using JaltaTec.CharacterControl;
using JaltaTec.DevMode;
using JaltaTec.MagicLinks;
using JaltaTec.Pano;
using JaltaTec.UI;
using JaltaTec.UI.BurgerMenu;
using Locomotion;
using Networking;
using Photon.Pun;
using ScrollView;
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
            Engine.PrefabLoaded = go =>
            {
                Engine.FillReferences(go, 2);
                // The scene elements' views: a hundred units of their rects make a fifth of a metre at a pano's radius.
                if (Array.IndexOf(new[] { "WarpViewObject", "InfoSpotView", "ImageSpotView", "VideoSpotView", "TransparentSpotView" }, go.name) >= 0)
                    go.transform.localScale = Vector3.one * 0.002f;
            };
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
            // The splash art and the logo show the account's own when it has them.
            var bg = Ui("Background", canvas, typeof(Image), typeof(GraphicTimedFader), typeof(CustomizableSplash)).GetComponent<GraphicTimedFader>();
            var logo = Ui("Logo", canvas, typeof(Image), typeof(GraphicTimedFader), typeof(CustomizableLogo)).GetComponent<GraphicTimedFader>();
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

            var flow = Obj("SplashFlow", null, typeof(RftSplashFlowController)).GetComponent<RftSplashFlowController>();
            Set(flow, "_logInDialog", login);
            Set(flow, "_logoFader", logo);
            Set(flow, "_bgFader", bg);
            Set(flow, "_coverScreenFader", coverFader);
            Set(flow, "loadingIndicator", loading);
            Set(flow, "_addProtocolDialog", protocol);
            Set(flow, "_removeHeadsetWindow", headset);
            Set(flow, "_sceneStartCover", cover);

            Set(Obj("AnalyticsConsent", null, typeof(AnalyticsConsentController)).GetComponent<AnalyticsConsentController>(), "consentDialog", consent);

            var magic = Ui("MagicCodePanel", canvas, typeof(MagicCodePanelController)).GetComponent<MagicCodePanelController>();
            magic.mainCamera = camera;
            Set(magic, "_coverScreenFader", coverFader);
            Set(magic, "_loadingIndicator", loading);
            PanelKeyboard(magic);

            var error = WorldCanvas("ErrorCanvas").gameObject.AddComponent<ErrorCanvasController>();
            error.HeadTransform = camera.transform;

            foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
            {
                Engine.FillReferences(root, 2);
            }
        }

        // Scene 1: the main scene. The player rig (camera controller, main camera), the pano viewers ContentManager drives,
        // the HUD with the library grid and menus, the session objects, and the singletons whose fields the scene wires.
        private static void MainScene()
        {
            GameObject player = Obj("Player", null, typeof(CameraController), typeof(OVRCameraRig));
            Camera camera = MainCamera();
            // The rig's tracking space is what the mouse turns (CameraSwipe), and what a session host sends as its head.
            Transform trackingSpace = player.GetComponent<OVRCameraRig>().trackingSpace;
            trackingSpace.gameObject.AddComponent<CameraSwipe>();
            camera.transform.SetParent(trackingSpace, false);
            camera.gameObject.AddComponent<PhysicsRaycaster>();
            camera.gameObject.AddComponent<MoveCam>();
            var cameraController = player.GetComponent<CameraController>();
            cameraController.CenterEye = camera;
            cameraController.HeadAnchor = camera.transform;
            Obj("EventSystem", null, typeof(EventSystem), typeof(CustomInputModule));

            // The viewers: each has a primary sub-viewer with its materials (one a pano texture; six cube faces for a strip).
            var viewers = Obj("PanoViewerManager", null, typeof(PanoViewerManager)).GetComponent<PanoViewerManager>();
            viewers.SphericalViewer = Viewer<SphericalViewer, SphericalSubViewer>(viewers.transform, 1, cameraController);
            viewers.VstripViewer = Viewer<VstripViewer, VstripSubViewer>(viewers.transform, 6, cameraController);
            viewers.DepthmapViewer2D = Viewer<DepthmapViewer2D, DepthmapSubviewer2D>(viewers.transform, 1, cameraController);
            viewers.DepthmapViewer = Viewer<DepthmapViewer, DepthmapSubviewer>(viewers.transform, 1, cameraController);
            viewers.InitialViewerTransform = viewers.SphericalViewer.transform;
            // Hotspots and warps sit on this canvas (found by name), kept at the player's position.
            var spots = WorldCanvas("SceneElementsCanvas").gameObject.AddComponent<TransformSync>();
            // At unit scale, as the viewers set it for every pano: the element pools parent their views here first.
            spots.transform.localScale = Vector3.one;
            // The elements turn to face the centre (SceneElementView.SetTransform), their backs to the camera: the raycaster takes them.
            spots.GetComponent<GraphicRaycaster>().ignoreReversedGraphics = false;
            Set(spots, "m_target", player);
            Set(viewers.DepthmapViewer.PrimarySubViewerTransform.GetComponent<DepthmapSubviewer>(), "SceneElementsCanvas", spots);
            viewers.DepthmapViewer2D.PrimarySubViewerTransform.GetComponent<DepthmapSubviewer2D>().SceneElementsCanvas = spots.transform;

            // The HUD: library grid, page buttons, burger menu; the cover faders ContentManager fades panos with.
            Transform canvas = Canvas("Canvas");
            // (The HUD's canvas is in the 3D scene: HUDController puts the HUD in front of the head when it opens.)
            var hud = Ui("HUD", WorldCanvas("HUDCanvas"), typeof(CanvasGroup), typeof(HUDController)).GetComponent<HUDController>();
            hud.HUDTransform = hud.transform;
            hud.HeadTransform = camera.transform;
            hud._canvasGroup = hud.GetComponent<CanvasGroup>();
            hud.activePanelAnimator = Ui("Panel", hud.transform, typeof(Animator)).GetComponent<Animator>();
            // The library grid: a scroll view whose content holds the tiles; GalleryView pages it.
            GameObject galleryView = Ui("GalleryView", hud.activePanelAnimator.transform, typeof(ScrollRect), typeof(PageScroller), typeof(GalleryView), typeof(GallerySwipe));
            var grid = Ui("Content", galleryView.transform, typeof(ScrollViewContentManager)).GetComponent<ScrollViewContentManager>();
            ((RectTransform)galleryView.transform).sizeDelta = ((RectTransform)grid.transform).sizeDelta = new Vector2(1200f, 600f);
            grid.ScrollRect = galleryView.GetComponent<ScrollRect>();
            grid.ScrollRect.content = (RectTransform)grid.transform;
            Set(galleryView.GetComponent<GallerySwipe>(), "m_pageScroller", galleryView.GetComponent<PageScroller>());
            var pages = galleryView.GetComponent<PageScroller>();
            Set(galleryView.GetComponent<GalleryView>(), "m_scrollBackwardButton", PageButton("PageBackward", galleryView.transform, -300f, pages.ScrollBackward));
            Set(galleryView.GetComponent<GalleryView>(), "m_scrollForwardButton", PageButton("PageForward", galleryView.transform, 300f, pages.ScrollForward));
            Ui("TempTakeoverButton", hud.transform, typeof(Image), typeof(Button), typeof(TempTakeoverButton));
            TakeoverPanel(hud.transform);
            var burger = Ui("BurgerMenu", hud.transform, typeof(BurgerMenuController)).GetComponent<BurgerMenuController>();
            ((RectTransform)burger.transform).anchoredPosition = new Vector2(880f, -480f);
            burger.closeAppDialogBox = YesNo("CloseAppDialog", canvas);
            string[] commands = { "toggleMenu", "toggleFullscreen", "toggleVA", "toggleAudio", "toggleMic", "takePresenter", "toggleFloorplan", "exit" };
            for (int i = 0; i < commands.Length; i++)
            {
                GameObject b = Ui(commands[i], burger.transform, typeof(Image), typeof(BurgerMenuButton));
                Ui("Icon", b.transform, typeof(Image));
                Set(b.GetComponent<BurgerMenuButton>(), "_command", commands[i]);
                Set(b.GetComponent<BurgerMenuButton>(), "_lockedVisibility", i == 0);
            }
            GameObject cover = Ui("PanoCover", canvas, typeof(Image), typeof(ImageTimedFader), typeof(ImageTimedFader));
            ImageTimedFader[] faders = cover.GetComponents<ImageTimedFader>();
            faders[1].FadingType = FadeType.FadeOut;
            faders[1].DeactivationType = DeactivationType.Disable;

            var content = Obj("ContentManager", null, typeof(ContentManager)).GetComponent<ContentManager>();
            content.PanoViewerManager = viewers;
            content.HUDController = hud;
            content.ContentViewManager = grid;
            content._CameraController = cameraController;
            content.PlayerTransform = player.transform;
            content.moveCam = camera.GetComponent<MoveCam>();
            content.transparentSpotRaycaster = camera.GetComponent<PhysicsRaycaster>();
            content.loadingIndicator = Ui("LoadingIndicator", WorldCanvas("LoadingCanvas"), typeof(Image), typeof(ImageTimedFader), typeof(LoadingIndicator)).GetComponent<LoadingIndicator>();
            Set(content.loadingIndicator, "headTransform", camera.transform);
            // The indicator starts clear but active, so that its own Start (wiring its fader's events) runs.
            content.loadingIndicator.GetComponent<ImageTimedFader>().DisableOnAwake = false;
            Set(content, "faderIn", faders[0]);
            Set(content, "faderOut", faders[1]);
            content.bgmPlayer = Obj("BgmPlayer", null, typeof(AudioSource), typeof(AudioFader), typeof(BgmPlaylistLoader), typeof(BgmPlayer)).GetComponent<BgmPlayer>();

            // The floor plan: a canvas in front of the head with the plan image its warp markers are put on.
            Transform planCanvas = WorldCanvas("FloorPlan");
            var floorPlan = planCanvas.gameObject.AddComponent<FloorPlanViewer>();
            Set(floorPlan, "m_hudController", hud);
            Set(floorPlan, "m_headTransform", camera.transform);
            Set(floorPlan, "m_FloorplanCanvas", planCanvas.GetComponent<Canvas>());
            Set(floorPlan, "m_planImage", Ui("Plan", planCanvas, typeof(Image), typeof(CanvasGroup)).GetComponent<Image>());
            Set(floorPlan, "m_floorPlanWarpPrefab", Resources.Load<GameObject>("FloorPlan/FloorPlanWarp"));
            Set(floorPlan, "m_toggleButton", Button("m_toggleButton", planCanvas, "Close", 120f, 0f));   // beside the plan
            Obj("ViewablesBank", null, typeof(ViewablesBank));
            var imagePicker = Obj("ImagePicker", null, typeof(ImagePicker)).GetComponent<ImagePicker>();
            // While its open-file dialog is open the picker darkens this full-screen cover (clear, never in the pointer's way) and locks the HUD and the scene elements.
            var screenCover = Ui("ImagePickerCover", canvas, typeof(Image)).GetComponent<Image>();
            ((RectTransform)screenCover.transform).anchorMin = Vector2.zero;
            ((RectTransform)screenCover.transform).anchorMax = Vector2.one;
            ((RectTransform)screenCover.transform).sizeDelta = Vector2.zero;
            screenCover.color = Color.clear;
            screenCover.raycastTarget = false;
            Set(imagePicker, "_screenCover", screenCover);
            Set(imagePicker, "_hudCanvasGroup", hud._canvasGroup);
            Set(imagePicker, "_sceneElementsCanvasGroup", spots.gameObject.AddComponent<CanvasGroup>());
            var videoSpots = Obj("AnimationVideoSpotPlayer", null, typeof(AnimationVideoSpotPlayer)).GetComponent<AnimationVideoSpotPlayer>();
            Set(videoSpots, "_overlay1", viewers.SphericalViewer.PrimarySubViewerTransform.GetComponent<SubViewer>().LeftOverlay);
            Set(videoSpots, "_overlay2", viewers.SphericalViewer.PrimarySubViewerTransform.GetComponent<SubViewer>().RightOverlay);
            Obj("SpotColliders", null);
            Obj("HeatmapRecorder", null, typeof(HeatmapRecorder)).GetComponent<HeatmapRecorder>().centerEye = camera.transform;
            Obj("FpsCounter", null, typeof(FpsCounter));   // counts the frames from the start for the FPS reports ContentManager starts
            Obj("GalleryJsonParserThread", null, typeof(GalleryJsonParserThread));
            Obj("BackButtonHandler", null, typeof(BackButtonHandler));

            // The shared session: the NVW controller (its PhotonView first) that SessionManager wires, the net state and users.
            GameObject session = Obj("SessionController", null, typeof(PhotonView), typeof(SessionControllerNVW));
            Obj("SessionManager", null, typeof(SessionManager)).GetComponent<SessionManager>().SessionControllerObject = session;
            Obj("NetClient", null, typeof(NetClient));
            Obj("NetUserInitializer", null, typeof(NetUserInitializer));
            var mark = Obj("MarkController", null, typeof(MarkController)).GetComponent<MarkController>();

            // The toast (its texts wait for the scene's start cover or a black pano fade), the first-launch tutorial, the developer panel and the
            // voice assistant with what it drives.
            GameObject toast = Ui("Toast", canvas, typeof(CanvasGroup), typeof(FlatToast));
            ((RectTransform)toast.transform).anchoredPosition = new Vector2(0f, -400f);
            Ui("Text", toast.transform, typeof(Text));
            Set(toast.GetComponent<FlatToast>(), "m_sceneStartFader", faders[1]);
            Set(toast.GetComponent<FlatToast>(), "m_sceneStartFader2", SceneStartCover(canvas));
            var tutorial = Ui("Tutorial", canvas, typeof(TutorialController)).GetComponent<TutorialController>();
            Set(tutorial, "m_hudMainPanelCanvasGroup", hud._canvasGroup);
            TutorialParts(tutorial, hud, galleryView.transform, burger.transform.Find("toggleAudio"));
            var devMode = Ui("DevMode", canvas, typeof(DevModeController)).GetComponent<DevModeController>();
            GameObject devPanel = Ui("Panel", devMode.transform);
            devPanel.SetActive(false);
            Set(devMode, "m_devModePanel", devPanel);
            Set(devMode, "m_renderScalePanel", ValuePanel<FloatValuePanel>("RS", devPanel.transform, 100f));
            Set(devMode, "m_renderViewPortScalePanel", ValuePanel<FloatValuePanel>("RVPS", devPanel.transform, 0f));
            Set(devMode, "m_msaaPanel", ValuePanel<IntValuePanel>("MSAA", devPanel.transform, -100f));
            var voice = Obj("VoiceAssistant", null, typeof(WhisperVoiceAssistant)).GetComponent<WhisperVoiceAssistant>();
            Set(voice, "mark", mark);
            Set(voice, "ScreenShotCamera", camera);
            Set(voice, "HudController", hud);
            Set(voice, "SwipeController", galleryView.GetComponent<GallerySwipe>());
            Set(voice, "DevMode", devMode);
            DevModeControls(devMode, devPanel);
            // The connection-status display (DevModeController finds it): its LED, top right, shown by the panel's toggle.
            var display = Ui("DebugInfoDisplay", canvas, typeof(DebugInfoDisplayController)).GetComponent<DebugInfoDisplayController>();
            GameObject led = Ui("ConnectionStatusLED", display.transform, typeof(Image));
            ((RectTransform)led.transform).sizeDelta = new Vector2(20f, 20f);
            ((RectTransform)led.transform).anchoredPosition = new Vector2(930f, 510f);
            led.GetComponent<Image>().raycastTarget = false;
            Set(display, "_connectionStatusLED", led.GetComponent<Image>());
            Menus(hud, camera, canvas, content, imagePicker);
            // Found by the unloader in its Start: it must be in the scene before the first pano is unloaded (back to the landing pano).
            Obj("TextureUnloader", null, typeof(TextureUnloader));
            MagicCodeErrorsAndWatermark(canvas, camera);

            foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
            {
                Engine.FillReferences(root, 2);
            }
        }

        // The tutorial's narration and cue list on the content host, its narration player, its skip button and the HUD's
        // narration button, and the HUD objects its cues frame.
        private static void TutorialParts(TutorialController tutorial, HUDController hud, Transform contentPanel, Transform muteButton)
        {
            const string files = "https://content.vrgallery.example/files/app/";
            Set(tutorial, "m_tutorialUrl", files + "tutorial.mp3");
            Set(tutorial, "m_tutorialJsonUrl", files + "tutorial.json");
            var narration = Ui("m_tutorialAudioPlayer", tutorial.transform, typeof(AudioSource), typeof(TutorialAudioPlayer)).GetComponent<TutorialAudioPlayer>();
            Set(narration, "m_audio", narration.GetComponent<AudioSource>());
            Set(narration, "m_tutorialUrl", files + "tutorial.mp3");
            Set(tutorial, "m_tutorialAudioPlayer", narration);
            GameObject panel = Ui("m_tutorialPanelObject", tutorial.transform, typeof(CanvasGroup));
            panel.SetActive(false);
            Set(tutorial, "m_tutorialPanelObject", panel);
            Set(tutorial, "m_tutorialPanelCanvasGroup", panel.GetComponent<CanvasGroup>());
            Button skip = Button("m_tutorialSkipButton", panel.transform, "Skip", 0f, -200f);
            skip.onClick.AddListener(tutorial.SkipTutorial);
            Set(tutorial, "m_tutorialSkipButton", skip);
            Set(tutorial, "m_tutorialSkipButtonCanvasGroup", skip.gameObject.AddComponent<CanvasGroup>());
            Button narrationButton = Button("TutorialButton", hud.transform, "Tutorial", -760f, -480f);
            narrationButton.onClick.AddListener(narration.ToggleTutorial);
            var highlighter = Ui("m_tutorialHighglighter", tutorial.transform, typeof(TutorialHighlighter)).GetComponent<TutorialHighlighter>();
            TutorialHighlighter.UIObject Frame(TutorialHighlighter.UIObject.Name name, Transform target) =>
                new TutorialHighlighter.UIObject { Name_ = name, TForm = (RectTransform)target };
            Set(highlighter, "m_tutorialObjects", new[] { Frame(TutorialHighlighter.UIObject.Name.ContentPanel, contentPanel),
                Frame(TutorialHighlighter.UIObject.Name.MuteButton, muteButton), Frame(TutorialHighlighter.UIObject.Name.TutorialButton, narrationButton.transform) });
            Set(tutorial, "m_tutorialHighglighter", highlighter);
        }

        // The cover the scene fades in from as it starts (cross-faded panos never fade the pano cover out).
        private static GraphicTimedFader SceneStartCover(Transform canvas)
        {
            GameObject go = Ui("SceneStartCover", canvas, typeof(Image), typeof(GraphicTimedFader));
            go.GetComponent<Image>().raycastTarget = false;
            var fader = go.GetComponent<GraphicTimedFader>();
            fader.FadingType = FadeType.FadeOut;
            fader.DeactivationType = DeactivationType.Disable;
            fader.StartOnAwake = true;
            return fader;
        }

        // The shared-session panel with the button that asks the presenter's part (TakeoverButton.OnClick).
        private static void TakeoverPanel(Transform hud)
        {
            GameObject panel = Ui("SessionPanel", hud, typeof(CanvasGroup), typeof(TakeoverButton));
            Set(panel.GetComponent<TakeoverButton>(), "_sePanelCanvasGroup", panel.GetComponent<CanvasGroup>());
            GameObject button = Ui("TakeoverButton", panel.transform, typeof(Image), typeof(MultiTransitionButton));
            ((RectTransform)button.transform).anchoredPosition = new Vector2(880f, 300f);
            button.GetComponent<MultiTransitionButton>().onClick.AddListener(panel.GetComponent<TakeoverButton>().OnClick);
        }

        // The developer panel's controls: the button whose ten taps unlock the panel (outside it), the toggles, Save, Reset, Close.
        private static void DevModeControls(DevModeController devMode, GameObject panel)
        {
            Button("DevButton", devMode.transform, "", -900f, -500f).onClick.AddListener(devMode.HandleDevActivationButtonClicked);
            string[] toggles = { "m_mipMapsToggle", "m_anisoToggle", "m_fpsToggle", "_sharedExperienceToggle", "_connectionStatusDisplayToggle" };
            for (int i = 0; i < toggles.Length; i++)
            {
                GameObject toggle = Ui(toggles[i], panel.transform, typeof(Image), typeof(Toggle));
                ((RectTransform)toggle.transform).anchoredPosition = new Vector2(300f, 150f - 60f * i);
                Set(devMode, toggles[i], toggle.GetComponent<Toggle>());
            }
            Set(devMode, "_saveButton", Button("Save", panel.transform, "Save", 240f, -150f));
            Set(devMode, "_resetButton", Button("Reset", panel.transform, "Reset", 360f, -150f));
            Set(devMode, "_cancelButton", Button("Close", panel.transform, "Close", 300f, -210f));
        }

        // The HUD's view menu (tabs: tours, add tour with the button that opens the image picker, settings with the gyro and music
        // switches, VR or flat with CBDVRController and its XR activator; the project pop button that both the menu and
        // ContentManager show and hide), the canvas' VR and flat layouts, the VR-to-flat transition overlay, and the radial menu
        // (its R key takes a screenshot through the main camera).
        private static void Menus(HUDController hud, Camera camera, Transform canvas, ContentManager content, ImagePicker imagePicker)
        {
            foreach (BurgerMenuButton button in hud.GetComponentsInChildren<BurgerMenuButton>(true))
            {
                ((RectTransform)button.transform).sizeDelta = new Vector2(36f, 36f);   // the menu stacks them 40 apart
                ((RectTransform)button.transform.GetChild(0)).sizeDelta = new Vector2(30f, 30f);
                // The commands whose condition (a floor plan, a shared session) is not met at start begin hidden; the on/off ones
                // swap two icons (without them a command shown off is greyed out and takes no click).
                if (button.Command == "toggleFloorplan" || button.Command == "toggleMic" || button.Command == "takePresenter")
                    Set(button, "_visible", false);
                if (button.Command == "toggleAudio" || button.Command == "toggleVA" || button.Command == "toggleMic")
                {
                    Set(button, "EnabledIcon", Engine.BlankAssetFactory(typeof(Sprite)));
                    Set(button, "DisabledIcon", Engine.BlankAssetFactory(typeof(Sprite)));
                }
            }
            var picker = Ui("ViewMenuPicker", hud.transform, typeof(ViewMenuPicker)).GetComponent<ViewMenuPicker>();
            string[] tabs = { "ToursTab", "AddTourTab", "SettingsTab", "VRTab" };
            for (int i = 0; i < tabs.Length; i++)
            {
                int tab = i;
                Button(tabs[i], picker.transform, tabs[i], 120f * i - 180f, 470f).onClick.AddListener(() => picker.SetActiveView(tab));
            }
            Button("ViewMenuButton", picker.transform, "Menu", -880f, 470f).onClick.AddListener(picker.Toggle);
            GameObject menu = Ui("ViewMenu", picker.transform, typeof(Image), typeof(Animator));
            menu.SetActive(false);
            Set(picker, "ViewMenu", menu.transform);
            Set(picker, "MenuAnimator", menu.GetComponent<Animator>());
            Set(picker, "TourView", hud.activePanelAnimator.transform.Find("GalleryView"));
            Transform addTour = Ui("AddTourView", picker.transform).transform;
            Set(picker, "AddTourView", addTour);
            Button("PickImageButton", addTour, "Open image", 0f, 0f).onClick.AddListener(imagePicker.Pick);
            Transform settings = Ui("SettingsView", picker.transform).transform;
            Set(picker, "SettingsView", settings);
            Set(picker, "GyroToggle", Switch("GyroToggle", settings, 60f, true));
            Set(picker, "BGMToggle", Switch("BGMToggle", settings, -60f, false));
            content.ProjectPopButton = Button("ProjectPopButton", picker.transform, "Back", -540f, 330f);   // above the grid's left edge
            Set(picker, "ProjectPopButton", content.ProjectPopButton.transform);

            Transform vrAsk = Ui("VRAskView", picker.transform).transform;
            Set(picker, "VRAskView", vrAsk);
            var vr = Ui("CBDVRController", vrAsk, typeof(CBDVRController)).GetComponent<CBDVRController>();
            hud._CBDVRController = vr;
            var activator = Obj("VRActivator", null, typeof(Temp)).GetComponent<Temp>();
            Set(activator, "_centerEye", camera);
            Set(activator, "_CameraController", camera.GetComponentInParent<CameraController>());
            Set(vr, "VRActivator", activator);
            Transform dialog = Ui("Dialog", vr.transform).transform;
            Set(vr, "Dialog", dialog);
            Set(vr, "LoadingIcon", Ui("LoadingIcon", vr.transform, typeof(Image)).transform);
            var layouts = canvas.gameObject.AddComponent<CanvasVRMode>();
            Button enterVR = Button("VRButton", dialog, "VR", -60f, 0f), enterFlat = Button("FlatButton", dialog, "Flat", 60f, 0f);
            enterVR.onClick.AddListener(vr.EnterVR);
            enterVR.onClick.AddListener(vr.FlatMenuClose);
            enterVR.onClick.AddListener(layouts.LoadVRSettings);
            enterFlat.onClick.AddListener(vr.EnterNonVR);
            enterFlat.onClick.AddListener(vr.FlatMenuClose);
            enterFlat.onClick.AddListener(layouts.LoadNonVRSettings);
            // The layouts the scene keeps: the flat one as built; in VR the dialogs and toast sit closer to the centre, smaller.
            layouts.SaveAsNonVRMode();
            foreach (string name in new[] { "CloseAppDialog", "Toast" })
            {
                var rect = (RectTransform)canvas.Find(name);
                rect.anchoredPosition *= 0.5f;
                rect.localScale = Vector3.one * 0.6f;
            }
            layouts.SaveAsVRMode();
            layouts.LoadNonVRSettings();

            GameObject transition = Ui("VRModeTransition", canvas, typeof(CanvasGroup), typeof(VRModeTransitionController));
            transition.GetComponent<CanvasGroup>().alpha = 0f;
            transition.GetComponent<CanvasGroup>().blocksRaycasts = false;
            Set(transition.GetComponent<VRModeTransitionController>(), "_messageLabel", Ui("Message", transition.transform, typeof(Text)).GetComponent<Text>());
            Set(transition.GetComponent<VRModeTransitionController>(), "_backToVRButton", Button("BackToVRButton", transition.transform, "Back to VR", 0f, -100f));

            var radial = Obj("RadialMenu", null, typeof(RadialMenuController)).GetComponent<RadialMenuController>();
            radial.RadialMenu = Ui("UltimateRadialMenu", canvas, typeof(UltimateRadialMenu)).GetComponent<UltimateRadialMenu>();
            radial.rectRadialMenu = (RectTransform)radial.RadialMenu.transform;
            string[] keys = { "AudioButton", "VoipButton", "VAButton", "DrawButton", "PresButton", "FloorplanButton", "ScreenshotButton" };
            for (int i = 0; i < keys.Length; i++)
            {
                radial.RadialMenu.UltimateRadialButtonList.Add(new UltimateRadialMenu.UltimateRadialButton { key = keys[i], id = i });
            }
            Set(radial, "ScreenShotCamera", camera);
        }

        // A CustomToggle switch (gyro or music) that toggles on a click, as the scene wires its onClick.
        private static CustomToggle Switch(string name, Transform parent, float y, bool gyro)
        {
            GameObject go = Ui(name, parent, typeof(Image), typeof(CustomToggle));
            ((RectTransform)go.transform).anchoredPosition = new Vector2(0f, y);
            var toggle = go.GetComponent<CustomToggle>();
            toggle.isGyroToggle = gyro;
            Set(toggle, "m_background", go.GetComponent<Image>());
            Set(toggle, "m_handle", Ui("Handle", go.transform, typeof(Image)).GetComponent<Image>());
            toggle.onClick.AddListener(toggle.Toggle);
            return toggle;
        }

        private static PageScrollingButton PageButton(string name, Transform parent, float x, UnityEngine.Events.UnityAction scroll)
        {
            GameObject go = Ui(name, parent, typeof(Image), typeof(MultiTransitionButton), typeof(PageScrollingButton));
            ((RectTransform)go.transform).anchoredPosition = new Vector2(x, 0f);
            go.GetComponent<MultiTransitionButton>().onClick.AddListener(scroll);
            return go.GetComponent<PageScrollingButton>();
        }

        // A developer value panel: the label and step buttons ValuePanelController finds by the panel's prefix.
        private static T ValuePanel<T>(string prefix, Transform parent, float y) where T : Component
        {
            GameObject panel = Ui(prefix, parent, typeof(T));
            ((RectTransform)panel.transform).anchoredPosition = new Vector2(0f, y);
            Ui(prefix + "_ValueLabel", panel.transform, typeof(Text));
            string[] steps = { "+", "-", "++", "--" };
            for (int i = 0; i < steps.Length; i++) Button(prefix + steps[i], panel.transform, steps[i], 60f * i - 90f, 0f);
            return panel.GetComponent<T>();
        }

        private static TViewer Viewer<TViewer, TSub>(Transform parent, int materials, CameraController cameraController)
            where TViewer : Viewer where TSub : SubViewer
        {
            var viewer = Obj(typeof(TViewer).Name, parent, typeof(TViewer)).GetComponent<TViewer>();
            var sub = Obj("Primary", viewer.transform, typeof(TSub)).GetComponent<TSub>();
            Set(sub, "_cameraController", cameraController);
            sub.playerTransform = cameraController.transform;   // the rig a pano's landing angle turns
            foreach (string overlay in new[] { "_leftOverlay", "_rightOverlay" })
            {
                GameObject go = Obj(overlay, sub.transform, typeof(TestOverlay));
                go.SetActive(false);
                Set(sub, overlay, go.GetComponent<TestOverlay>());
            }
            viewer.PrimarySubViewerTransform = sub.transform;
            viewer.ViewerMaterials = new Material[materials];
            for (int i = 0; i < materials; i++) viewer.ViewerMaterials[i] = new Material(Shader.Find("Standard"));
            return viewer;
        }

        private static RftLogInDialog LogInDialog(Transform canvas)
        {
            var dialog = Ui("LogInDialog", canvas, typeof(RftLogInDialog)).GetComponent<RftLogInDialog>();
            var window = Window<AnimatedWindow>("Window", dialog.transform);
            Set(dialog, "_dialogWindow", window);
            Set(dialog, "_pairDeviceButton", Button("PairDeviceButton", window.transform, "Pair device", 0f, 30f));
            Set(dialog, "_skipButton", Button("SkipButton", window.transform, "Skip", 0f, -30f));
            // The pairing code and failure windows open over it; the sign-out button is wired to SignOutAllAccounts.
            Set(dialog, "_displayCodeDialog", Window<DisplayCodeDialog>("DisplayCodeDialog", canvas));
            Set(dialog, "_loginFailedDialog", Window<LoginFailedDialog>("LoginFailedDialog", canvas));
            Button("SignOutButton", window.transform, "Sign out", 0f, -90f).onClick.AddListener(dialog.SignOutAllAccounts);
            return dialog;
        }

        private static T Window<T>(string name, Transform parent) where T : AnimatedWindow
        {
            GameObject go = Ui(name, parent, typeof(Image), typeof(CanvasGroup), typeof(Animator), typeof(AnimationEvent), typeof(T));
            go.SetActive(false);
            return go.GetComponent<T>();
        }

        // The panel's keyboard (VRKeyboardController.Instance, from its prefab): this build types the code into the input field
        // on its code label, which shows the typed text. The prefab's unused link to a SYVITIX keyboard stays empty (a blank
        // keyboard there would answer the main scene's state changes too).
        private static void PanelKeyboard(MagicCodePanelController panel)
        {
            VRKeyboardController keyboard = VRKeyboardController.Instance;
            Set(panel, "_keyboardOverride", keyboard);
            UnityEngine.Object.DestroyImmediate(keyboard.SYVITIXKeyboard.gameObject);
            Text code = keyboard.CodeText;
            code.GetComponent<InputField>().textComponent = code;
            ((RectTransform)code.transform).sizeDelta = new Vector2(300f, 40f);
            ((RectTransform)code.transform).anchoredPosition = new Vector2(0f, -300f);
        }

        // Main scene: the magic-code panel (codes resolved inside a tour), the error canvas the link refusals show on, and
        // the user's watermark (hidden until the account's watermark or a trial account shows it).
        private static void MagicCodeErrorsAndWatermark(Transform canvas, Camera camera)
        {
            var magic = Ui("MagicCodePanel", canvas, typeof(MagicCodePanelController)).GetComponent<MagicCodePanelController>();
            magic.mainCamera = camera;
            PanelKeyboard(magic);
            WorldCanvas("ErrorCanvas").gameObject.AddComponent<ErrorCanvasController>().HeadTransform = camera.transform;
            var watermark = Ui("Watermark", canvas, typeof(Image), typeof(UserWatermark), typeof(WatermarkController)).GetComponent<Image>();
            watermark.enabled = watermark.raycastTarget = false;   // shown over the tour, never in the pointer's way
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

/*
 * Decides which panorama, gallery or project is shown in the scene. Start builds the content
 * libraries and wires their events, and each loaded item is added to the library and to the scroll
 * view. A selection is routed by content type: galleries and projects change the context, and a
 * pano selection clears the current spots and then either loads at once (no fade, cross-fade, 3D
 * fade) or first fades a cover in (to-black, radial). Still panos load through the memory manager
 * and video panos through one of two alternating media players, then enter the viewer; black fades
 * finish with a cover fade-out. Loading is possible only when the viewer is ready, isReady is set
 * and nothing is loading, and actions queued on e_readyToLoadContent run once that holds. A
 * project stack filters the content view, and two lockers gate content selection and warps.
 */
namespace JaltaTec.Pano
{
    using UI;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using Locomotion;
    using System;
    using System.IO;
    using System.Linq;
    using UnityEngine.EventSystems;
    using System.Collections;
    using Networking;
    using Photon.Pun;
    using System.Collections.Generic;
    using RenderHeads.Media.AVProVideo;

    /// <summary>
    /// Singleton that owns the libraries, the selection state and the load pipeline; other
    /// components reach it through Instance and its static events.
    /// </summary>
    public class ContentManager : MonoSingleton<ContentManager>
    {
        /// <summary>
        /// Needs an existing instance and reads SelectedPanoramic, which changes only when a loaded
        /// pano enters view, so during a switch it still describes the outgoing pano.
        /// </summary>
        public static bool IsPlayingVideo => HasInstance && Instance.SelectedPanoramic.ViewableType == ViewableType.VideoPano;

        /// <summary>
        /// Cleared the first time a pano is shown through the black-fade path; until then
        /// LoadIntoMemory skips the loading indicator and goes straight on to OnCoverFadedIn.
        /// </summary>
        private bool m_isLandingContentLoad = true;
        /// <summary>
        /// True while a still pano is being fetched by the memory manager or a video pano waits for
        /// its first frame, and IsReadyToLoadContent returns false meanwhile. The view steps and
        /// the failure handler clear it, and so does LoadPanoIntoMemory when the memory manager
        /// declines to start.
        /// </summary>
        public bool IsPanoLoadingIntoMemory { get; private set; }

        public MainLibrary MainLibrary { get; private set; }
        /// <summary>
        /// Typed views onto the single MainLibrary keyed by ViewableType; each cast assumes the
        /// library stores that sub-library type under its key.
        /// </summary>
        public GalleryLibrary GalleryLibrary => (GalleryLibrary) MainLibrary[ViewableType.Gallery];
        public PanoLibrary PanoLibrary => (PanoLibrary) MainLibrary[ViewableType.Pano];
        public VideoPanoLibrary VideoLibrary => (VideoPanoLibrary)MainLibrary[ViewableType.VideoPano];
        public ProjectLibrary ProjectLibrary => (ProjectLibrary)MainLibrary[ViewableType.Project];
        public TransparentSpotManager transparentSpotManager { get; private set; }

        /// <summary>
        /// Whether or not depthmaps have been disabled on this device.
        /// </summary>
        public bool DisableDepthmaps 
        {
            get 
            { 
                // Read from the current developer settings on every access, so a change applies
                // from the next pano selection.
                return JaltaTec.Settings.SettingsManager.CurrentDevSettings.DisableDepthmaps; 
            }
        }

        /// <summary>
        /// While any lock is held, OnWarpSelected and OnTransparentSpotSelected return without
        /// doing anything.
        /// </summary>
        readonly Locker m_warpLocker = new Locker();
        /// <summary>
        /// While any lock is held, gallery selection is skipped and pano selection is skipped
        /// unless forced.
        /// </summary>
        readonly Locker m_contentSelectLocker = new Locker();
        public string SelectedProject { get; private set; }
        public Gallery SelectedGallery { get; private set; }
        /// <summary>
        /// Reassigned only when a loaded pano is put into view, so during loading it still refers
        /// to the previous pano; analytics and mid-switch events rely on that.
        /// </summary>
        public PanoramicContent SelectedPanoramic { get; private set; }
        /// <summary>
        /// The last pano actually handed to the viewer; OnPanoSelectionFailure falls back to it.
        /// </summary>
        public PanoramicContent ViewedPano { get; private set; }
        /// <summary>
        /// The pano replaced by the latest view switch; DisposeVideoPlayer uses it to release the
        /// outgoing video's player and image spots.
        /// </summary>
        public PanoramicContent m_prevPanoramic { get; private set; }
        public static event Action E_FirstBaseContentLoaded;
        public static event Action<PanoramicContent> E_ReadyToViewNewPano;
        public static event Action E_OnBaseContentLoad;
        /// <summary>
        /// Handlers run once in OnCoverFadedIn and the event is then cleared.
        /// </summary>
        public static event Action E_OnMidPanoSwitchOneShot;
        /// <summary>
        /// Raised with the incoming pano first and the still-current SelectedPanoramic second.
        /// </summary>
        public static event Action<PanoramicContent, PanoramicContent> E_OnMidPanoSwitch;
        public static event Action<PanoramicContent> E_PanoSelected;
        public static event Action E_ContentAdded;
        public static event Action E_ContentRemoved;
        /// <summary>
        /// Raised with the old gallery and then the new one, before SelectedGallery is reassigned.
        /// </summary>
        public static event Action<Gallery, Gallery> E_OnGalleryChanged;

        /// <summary>
        /// Maps a content type to its selection handler; every element added to MainLibrary hooks
        /// its Selected event through this map, so the map must exist before the first element is
        /// added.
        /// </summary>
        private Dictionary<ViewableType, Action<ViewableContent>> contentSelectionActions;
        /// <summary>
        /// Raised by HandleCoverFadedOut; Start subscribes HandleContentLoadReadinessChange so
        /// queued actions can run once the cover is gone.
        /// </summary>
        private Action e_coverReady;
        /// <summary>
        /// Deferred actions run by HandleContentLoadReadinessChange when loading becomes possible;
        /// each subscriber is expected to remove itself when it runs.
        /// </summary>
        private Action e_readyToLoadContent;
        private bool wasHudDisabled;
        private bool m_isPanoLoadingIntoMemory;

        public bool GalleryChange;
        /// <summary>
        /// Last value passed to SetVideoVolumeMultiplier; each player event listener reapplies it,
        /// so a player opened later gets the same volume.
        /// </summary>
        private float videoVolume = 1f;
        /// <summary>
        /// Holds the projects entered before the current one; the current project itself lives in
        /// m_currentProject, not on the stack. 8 is only the initial capacity.
        /// </summary>
        private readonly Stack<Project> m_projectStack = new Stack<Project>(8);
        public MediaPlayer vidPlayerOne;
        public MediaPlayer vidPlayerTwo;
        /// <summary>
        /// True when vidPlayerOne holds the most recently opened video. LoadPanoIntoMemory flips it
        /// for each video pano, so the two players alternate and the outgoing video's player stays
        /// open until DisposeVideoPlayer closes it.
        /// </summary>
        private bool usingPlayerOne;

        public Transform PlayerTransform;
        public PhysicsRaycaster transparentSpotRaycaster; 
        public Transform LeftPlayerTransform;
        public Transform RightPlayerTransform;
        public Transform DepthSphereTransform;
        public Transform LeftDepthSphereTransform;
        public Transform RightDepthSphereTransform;
        public CameraController _CameraController;
        public UnityEngine.UI.Button ProjectPopButton;
        public PanoViewerManager PanoViewerManager;
        public HUDController HUDController;
        public ScrollViewContentManager ContentViewManager;
        public LoadingIndicator loadingIndicator;
        public int localSeat = -1;

        public BgmPlayer bgmPlayer;
        /// <summary>
        /// Separates the first LoadBaseContent, which raises E_FirstBaseContentLoaded, from later
        /// calls, which show the HUD instead.
        /// </summary>
        private bool m_wasFirstBaseContentLoaded;
        private Pano customLandingPano;
        /// <summary>
        /// Time.time of the last pano selection, used to report how long the previous pano was
        /// viewed.
        /// </summary>
        private float m_timeOnPrevPanoStart;
        /// <summary>
        /// Innermost open project; null means the top-level view is shown.
        /// </summary>
        private Project m_currentProject;
        private VideoSpotManager videoSpotManager;
        private InfoSpotManager infoManager;
        private ImageSpotManager imageSpotManager;
        private WarpManager warpManager;
        private PanoMemoryManager panoMemoryManager;
        public MoveCam moveCam;
        #region Initializers

        /// <summary>
        /// On the scene with build index 0 the component destroys itself straight after base
        /// initialization, so it skips loading settings and registering the back action.
        /// </summary>
        protected override void InitializeInstance()
        {
            base.InitializeInstance();

            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                DestroyImmediate(this);
                return;
            }
            JaltaTec.Settings.SettingsManager.LoadSettings();
            moveCam = FindObjectOfType<MoveCam>();
            BackButtonController.BackAction += BackAction;
        }

        private void Start()
        {
            // The selection map is built before the library hooks, and both before
            // ContentLoader.Load, because adding an element looks up its handler by type. The
            // viewer's spot-setup handler is registered in InitializePanoViewerManager before the
            // readiness and disposal handlers below, and the handlers run in subscription order,
            // so spots exist before deferred actions run.
            MainLibrary = new MainLibrary();
            panoMemoryManager = new PanoMemoryManager(PanoLibrary);
            warpManager = new WarpManager();
            infoManager = new InfoSpotManager();
            imageSpotManager = new ImageSpotManager();
            videoSpotManager = new VideoSpotManager();
            transparentSpotManager = new TransparentSpotManager(transparentSpotRaycaster);
            transparentSpotManager.EnableDebug(JaltaTec.Settings.SettingsManager.CurrentDevSettings.TransparentSpotDebugEnabled);

            // A completed memory load goes on to the view step; a failed one runs the failure
            // handler and also shows the HUD again.
            panoMemoryManager.E_OnSelectedPanoLoaded += LoadPanoIntoView;
            panoMemoryManager.E_OnSelectedPanoNotSet += OnPanoSelectionFailure;
            panoMemoryManager.E_OnSelectedPanoNotSet += pano => HUDController.ShowHUD();

            warpManager.E_OnWarpClicked += OnWarpSelected;
            transparentSpotManager.E_OnTransparentSpotClicked += OnTransparentSpotSelected;

            // Warps picked on the floor plan take the same path as warps clicked in the scene,
            // including the warp lock.
            FloorPlanViewer.Instance.E_WarpSelected += OnWarpSelected;
            // A picked image path is created as a local pano or, if already known, selected. A
            // successful creation is added to the library and then selected, while a failure only
            // fades the cover out.
            ImagePicker.Instance.E_OnImagePicked += CreateOrLoadPano;
            RuntimePanoCreator.Instance.E_OnPanoCreated += AddContentToLibrary;
            RuntimePanoCreator.Instance.E_OnPanoCreated += OnPanoSelected;
            RuntimePanoCreator.Instance.E_OnPanoCreationFailure += FadeOut;

            InitializeContentSelectionActions();
            InitializeContentLibrary();
            InitializePanoViewerManager();

            // The pop button starts hidden; PushProject shows it when the first project is
            // entered.
            ProjectPopButton.onClick.AddListener(PopProject);
            ProjectPopButton.gameObject.SetActive(false);

            PanoViewerManager.E_OnReadyToViewNewPano += HandleContentLoadReadinessChange;
            PanoViewerManager.E_OnReadyToViewNewPano += DisposeVideoPlayer;

            e_coverReady += HandleContentLoadReadinessChange;
            // Setting a new deep link re-arms LoadDeeplinkContent, and every gallery update offers
            // the updated gallery as possible deep-link content.
            DeepLink.E_Set += () => _wasDeeplinkContentLoaded = false;
            GalleryLibrary.E_OnGalleryUpdated += LoadDeeplinkContent;
            
            // Each loaded item arrives through OnSingleContentLoaded, and the first one triggers
            // LoadBaseContent.
            ContentLoader.E_OnSingleContentLoaded += OnSingleContentLoaded;
            ContentLoader.Load();

            FPSAnalyticsReporter.Instance.StartReporting(10f);

            // Without existing user info, an anonymous login is logged and the user is set to
            // null.
            if (!UserInfo.HasInstance)
            {
                AnalyticsLogger.LogEvent("UserLogin", new Dictionary<string, object> { { "Provider", "anonymous" }, { "Tier", "null" } });
                UserInfo.Set(null);
            }

            // CPU level is raised to 3 for the length of a pano switch and set back to 0 once the
            // new pano is ready to view. AV spot players are disposed on every pano selection.
            E_PanoSelected += content => JaltaTec.Settings.PowerManager.RequestCpuLevel(3);
            E_ReadyToViewNewPano += content => JaltaTec.Settings.PowerManager.RequestCpuLevel(0);

            E_PanoSelected += content => TryUnloadAVSpots();

            JaltaTec.Settings.SettingsManager.LoadSettings();

            StartCoroutine(AnalyticsConsentController.EventUpload());
        }
        #endregion

        /// <summary>
        /// Shows the landing content. A gallery goes through the gallery coroutine without closing
        /// the HUD, and a pano is selected forced, so the content-selection lock is ignored, also
        /// keeping the HUD open; other types select nothing. Gallery and project are cleared after
        /// the selection call is made.
        /// </summary>
        public void LoadBaseContent()
        {
            customLandingPano = CustomContentManager.LandingPano;
            var landingContent = GetLandingContent();
            if (landingContent.ViewableType == ViewableType.Gallery)
            {
                Coroutiner.RunCoroutine(OnGallerySelected(landingContent, false));
            }
            else if (landingContent.ViewableType == ViewableType.Pano)
            {
                OnPanoSelected(landingContent, false, true, true);
            }

            SelectedGallery = null;
            SelectedProject = null;
            E_OnBaseContentLoad?.InvokeIfNotNull();
            if (!m_wasFirstBaseContentLoaded)
            {
                m_wasFirstBaseContentLoaded = true;
                E_FirstBaseContentLoaded?.InvokeIfNotNull();
            }
            else
            {
                HUDController.ShowHUD();
            }
        }

        /// <summary>
        /// Stores the volume for players opened later and applies it at once to any assigned
        /// player.
        /// </summary>
        public void SetVideoVolumeMultiplier(float volume)
        {
            videoVolume = volume;

            if (vidPlayerOne != null)
            {
                vidPlayerOne.Control.SetVolume(volume);
            }

            if (vidPlayerTwo != null)
            {
                vidPlayerTwo.Control.SetVolume(volume);
            }
        }

        /// <summary>
        /// The mute state is not stored; the player event listener instead reapplies the user's
        /// background-music mute setting on every event.
        /// </summary>
        public void MuteVideoPlayer(bool mute)
        {
            if (!vidPlayerOne.IsNull())
            {
                vidPlayerOne.Control?.MuteAudio(mute);
            }
            if (!vidPlayerTwo.IsNull())
            {
                vidPlayerTwo.Control?.MuteAudio(mute);
            }
        }

        /// <summary>
        /// Selects the destination of the first warp in the selected pano whose name contains the
        /// given text, compared case-sensitively. It does nothing while isReady is false or the
        /// pano has no warps. For example, "Kit" matches "Kitchen".
        /// </summary>
        public void FindWarp(string warpToActivate)
        {
            if (SelectedPanoramic?.Warps == null || !isReady) return;
            foreach(Warp warp in SelectedPanoramic.Warps){
                if (warp.Name.Contains(warpToActivate)){
                    OnPanoSelected(warp.DestinationPanoramic);
                    return;
                }
            }
        }

        /// <summary>
        /// One-shot loader for deep-linked content. It acts only when a deep link is set, its id
        /// matches this item, the item is downloaded and it has not been handled yet. If loading is
        /// not possible yet, the action waits on e_readyToLoadContent and unsubscribes when it
        /// runs. Galleries are entered with the HUD closed, projects are pushed, and other types
        /// are ignored.
        /// </summary>
        public void LoadDeeplinkContent(ViewableContent deepLinkContent)
        {
            bool isDeepLinkContent = DeepLink.IsSet && DeepLink.ViewableId == deepLinkContent.Id;

            if (_wasDeeplinkContentLoaded || !isDeepLinkContent || deepLinkContent.DownloadStatus != DownloadStatus.Downloaded) return;

            // Set before the load actually happens, so gallery updates arriving meanwhile cannot
            // queue it a second time.
            _wasDeeplinkContentLoaded = true;

            Action loadDeepLinkContent = null;
            // Declared first and assigned afterwards so the lambda can refer to itself and
            // unsubscribe.
            loadDeepLinkContent = () =>
            {
                e_readyToLoadContent -= loadDeepLinkContent;
                if (deepLinkContent.ViewableType == ViewableType.Gallery)
                {
                    Coroutiner.RunCoroutine(OnGallerySelected(deepLinkContent, true));
                }
                else if (deepLinkContent.ViewableType == ViewableType.Project) 
                {
                    OnProjectSelected(deepLinkContent);
                }
            };

            if (!IsReadyToLoadContent()) 
            {
                e_readyToLoadContent += loadDeepLinkContent;
            } 
            else 
            {
                loadDeepLinkContent.Invoke();
            }
        }

        /// <summary>
        /// True when SelectedPanoramic is the landing pano itself, or the landing gallery's
        /// LandingPanoramic; both are compared by reference.
        /// </summary>
        public bool IsOnLandingContent()
        {
            var landingContent = GetLandingContent();
            if (landingContent.ViewableType == ViewableType.Gallery)
            {
                if (((Gallery) landingContent).LandingPanoramic == SelectedPanoramic)
                {
                    return true;
                }
            }
            else if (landingContent.ViewableType == ViewableType.Pano)
            {
                if (landingContent == SelectedPanoramic)
                {
                    return true;
                }
            }
            return false;
        }

        public ViewableContent GetLandingContent()
        {
            // A custom landing pano from CustomContentManager takes priority over the first
            // library element.
            return customLandingPano ?? MainLibrary[0];
        }

        /// <summary>
        /// Moves the current project onto the stack and makes the given one current; entering from
        /// the top level shows the pop button instead. For example, push A then B gives current B
        /// with stack [A]; PopProject then gives current A with an empty stack, and a further pop
        /// returns to the top level and hides the button.
        /// </summary>
        private void PushProject(Project project)
        {
            if (m_currentProject != null)
            {
                m_projectStack.Push(m_currentProject);
            }
            else
            {
                ProjectPopButton.gameObject.SetActive(true);
            }

            m_currentProject = project;
            KafkaAPI.LogEvent(new KafkaEvents.ProjectSelected(project.Id));
            UpdateContentView();
        }

        private void PopProject()
        {
            if (m_projectStack.Count > 0)
            {
                m_currentProject = m_projectStack.Pop();
            }
            else
            {
                m_currentProject = null;
                ProjectPopButton.gameObject.SetActive(false);
            }

            // An empty id is logged when returning to the top level.
            KafkaAPI.LogEvent(new KafkaEvents.ProjectSelected(m_currentProject.IsNull() ? "" : m_currentProject.Id));
            UpdateContentView();
        }
        

        /// <summary>
        /// Rebuilds the scroll view from scratch. Old objects are deactivated; at the top level
        /// every visible parentless element is shown, ordered by descending ViewableType enum
        /// value. Inside a project, its visible child projects are listed first and then its
        /// visible galleries, whose thumbnails are refreshed.
        /// </summary>
        private void UpdateContentView()
        {
            ContentViewManager.ClearContent((obj) => obj.SetActive(false));

            if (m_currentProject == null)
            {
                // show libraries for projects and galleries
                var childSortedMainLibrary = MainLibrary.OrderByDescending(c => c.ViewableType);
                foreach (var element in childSortedMainLibrary)
                {
                    if (element.Attribute != ContentAttribute.Hidden && string.IsNullOrEmpty(element.ParentId))
                    {
                        ContentViewManager.AddContent(element.ViewObject);
                    }
                }
            }
            else
            {
                // show galleries inside project
                foreach (var element in ProjectLibrary)
                {
                    if (element.Attribute != ContentAttribute.Hidden && element.ParentId == m_currentProject.Id)
                    {
                        ContentViewManager.AddContent(element.ViewObject);
                    }

                }

                // show panos inside project
                foreach (var element in GalleryLibrary)
                {
                    if (element.Attribute != ContentAttribute.Hidden && element.ParentId == m_currentProject.Id)
                    {
                        ContentViewManager.AddContent(element.ViewObject);
                        (element as Gallery).RefreshThumbnail();
                    }
                }
            }
        }

        public void RefreshContentView()
        {
            UpdateContentView();
        }

        /// <summary>
        /// Handles each loaded item: it computes an insertion index, replaces any existing item
        /// with the same id, refreshes the parent project's thumbnail and adds the item. It then
        /// either reruns deep-link loading or, for the very first library item, loads the base
        /// content.
        /// </summary>
        private void OnSingleContentLoaded(ViewableContent viewableContent)
        {
            var isDeepLinkContent = DeepLink.IsSet && DeepLink.ViewableId == viewableContent.Id;

            // -1 means append. A project whose ParentId equals the open project's id is placed
            // after its existing siblings, and so is a top-level project while no project is open
            // if both ids are null. With 3 siblings already in ProjectLibrary, loadOrder becomes
            // 3; an older copy of the same item still counts, because removal happens later.
            int loadOrder = -1;
            if (viewableContent.ViewableType == ViewableType.Project)
            {
                // The ordering needs to be untouched once a Gallery or Project is loaded in,
                // however, if a project is not in focus, then loading in a project or gallery
                // within the project will affect the order
                if (viewableContent.ParentId == m_currentProject?.Id)
                {
                    loadOrder = 0;
                    foreach (var v in ProjectLibrary)
                    {
                        if (v.ParentId == viewableContent.ParentId)
                        {
                            loadOrder++;
                        }
                    }
                }
            }

            // Deep-linked content always goes to the front.
            if (isDeepLinkContent) loadOrder = 0;

            // Replacing instead of adding keeps one library entry and one view object per id.
            var existingContent = MainLibrary.GetElement(viewableContent.Id);
            if (existingContent != null)
            {
                RemoveContentFromLibrary(existingContent);
            }

            if (!viewableContent.ParentId.IsNullOrEmpty())
            {
                ProjectLibrary.Get(viewableContent.ParentId)?.ForceRefreshThumbnail();
            }
            AddContentToLibrary(viewableContent, loadOrder);

            if (isDeepLinkContent)
            {
                // Clearing the flag lets LoadDeeplinkContent accept this refreshed copy.
                _wasDeeplinkContentLoaded = false; // content has been loaded again and should be reloaded into gallery
                LoadDeeplinkContent(viewableContent);
            }
            else if (MainLibrary.Count == 1)
            {
                // Load base content after first item is loaded
                LoadBaseContent();
            }
        }

        #region Handling content
        public void AddContentToLibrary(IEnumerable<ViewableContent> content)
        {
            foreach (var c in content)
            {
                AddContentToLibrary(c);
            }
        }

        public void AddContentToLibrary(ViewableContent content)
        {
            AddContentToLibrary(content, -1);
        }

        /// <summary>
        /// Adding to MainLibrary also hooks the selection and removal events through the handlers
        /// from InitializeContentLibrary; the item then goes to the view and E_ContentAdded is
        /// raised. An index above Count is clamped, so with 5 items 9 becomes 5; -1 means append.
        /// </summary>
        public void AddContentToLibrary(ViewableContent content, int index)
        {
            // Clamp index to last element
            if (index > MainLibrary.Count)
            {
                index = MainLibrary.Count;
            }

            MainLibrary.Add(content);

            if(content.Source == ViewableSource.Local)
            {
                DownloadStatus stat = content.DownloadStatus;
            }

            AddContentToView(content, index);

            E_ContentAdded?.InvokeIfNotNull();
        }

        /// <summary>
        /// Content is shown only at its own level: parentless content only at the top level, child
        /// content only inside its own open parent project. An index is honoured only for top-level
        /// content while no project is open, and children of the open project are always appended.
        /// Content that is not predefined and whose source is neither Local nor Live gets a
        /// Download lock on its view object.
        /// </summary>
        private void AddContentToView(ViewableContent content, int index = -1)
        {
            // If 'Hidden' do not show content:
            if (content.Attribute == ContentAttribute.Hidden)
            {
                return;
            }

            // If is not in a project and a project is currently selected, do not show content
            bool contentIsInProject = !String.IsNullOrEmpty(content.ParentId);
            bool inProject = m_currentProject != null && m_currentProject.Id == content.ParentId;
            if (contentIsInProject && !inProject)
            {
                return;
            }
            if (!contentIsInProject && m_currentProject != null)
            {
                return;
            }

            // Insert content at the proper index, only if in project and of order-able type
            bool validOrderableContentInProject = contentIsInProject && inProject;
            if (index > -1 && !validOrderableContentInProject)
            {
                ContentViewManager.InsertContent(content.ViewObject, index);
            }
            else
            {
                ContentViewManager.AddContent(content.ViewObject);
            }

            if (!content.IsPredefined 
                && content.Source != ViewableSource.Local 
                && content.Source != ViewableSource.Live)
            {
                content.ViewObject.Lock(ViewableLocks.Download);
            }
        }

        /// <summary>
        /// Removing from MainLibrary also detaches the element's selection and removal handlers.
        /// </summary>
        public void RemoveContentFromLibrary(ViewableContent content)
        {
            MainLibrary.Remove(content);
            ContentViewManager.RemoveContent(content.ViewObject);

            E_ContentRemoved?.InvokeIfNotNull();
        }

        /// <summary>
        /// Ties each element's Selected and RemovalRequested events to this manager while it is in
        /// MainLibrary. The selection handler is chosen by the element's ViewableType and looked up
        /// again on removal, so the same delegate is detached.
        /// </summary>
        private void InitializeContentLibrary()
        {
            MainLibrary.E_OnElementAdded += content => { content.Selected += contentSelectionActions[content.ViewableType]; };
            MainLibrary.E_OnElementAdded += content => { content.RemovalRequested += RemoveContentFromLibrary; };
            MainLibrary.E_OnElementRemoval += content => { content.Selected -= contentSelectionActions[content.ViewableType]; };
            MainLibrary.E_OnElementRemoval += content => { content.RemovalRequested -= RemoveContentFromLibrary; };
        }

        /// <summary>
        /// Looks the selected gallery up again by id in GalleryLibrary, so a gallery object
        /// replaced by a reload returns its current pano instance. Returns null when no gallery is
        /// selected, the gallery id is unknown or no pano has that id.
        /// </summary>
        public PanoramicContent GetFreshPanoramicContentFromGalleryLibrary(string panoId)
        {
            if(SelectedGallery == null)
            {
                return null;
            }

            if (GalleryLibrary.TryGetGallery(SelectedGallery.Id, out Gallery g))
            {
                return g.Panoramics.Find(pano => pano.Id.Equals(panoId));
            }

            return null;
        }

        /// <summary>
        /// Runs each time the viewer reports it can take a new pano. It unlocks the HUD, builds all
        /// spots and warps for SelectedPanoramic, raises E_ReadyToViewNewPano and logs the pano
        /// entry; the tour-entered event is logged only once after an online gallery selection.
        /// </summary>
        private void InitializePanoViewerManager()
        {
            PanoViewerManager.E_OnReadyToViewNewPano += () =>
            {
                HUDController.Unlock(Locks.ContentLoading);
                infoManager.SetupInfo(SelectedPanoramic.InfoSpots);
                imageSpotManager.SetupSpots(SelectedPanoramic.ImageSpots);
                videoSpotManager.SetupSpots(SelectedPanoramic.VideoSpots);
                warpManager.SetupWarpsByConstellation(SelectedPanoramic.Constellation);
                warpManager.EnableActiveWarps();
                transparentSpotManager.SetupTransparentSpotsByConstellation(SelectedPanoramic.Constellation);
                transparentSpotManager.EnableActiveSpots();

                E_ReadyToViewNewPano?.InvokeIfNotNull(SelectedPanoramic);

                if (_fireEventOnTourEntered)
                {
                    KafkaAPI.LogEvent(new KafkaEvents.VRTourEntered(SelectedGallery?.Id, SelectedGallery?.ParentId));
                    _fireEventOnTourEntered = false;
                }

                KafkaAPI.LogEvent(new KafkaEvents.PanoEntered(SelectedPanoramic.Id, SelectedGallery?.Id, SelectedGallery?.ParentId));
            };

            PanoViewerManager.Initialize();
        }

        private void TryUnloadAVSpots()
        {
            AnimationVideoSpotPlayer.Instance.DisposePlayers();
        }

        public void SelectGallery(ViewableContent selectGallery)
        {
            OnGallerySelected(selectGallery);
        }
        
        public void SelectPano(ViewableContent selectPano)
        {
            OnPanoSelected(selectPano);
        }
        #endregion

        #region Content Selection
        /// <summary>
        /// Each handler uses its default arguments: panos are selected with the HUD closed and not
        /// forced, and galleries start the coroutine with the HUD closed.
        /// </summary>
        private void InitializeContentSelectionActions()
        {
            contentSelectionActions = new Dictionary<ViewableType, Action<ViewableContent>>();
            contentSelectionActions.Add(ViewableType.Pano, OnPanoSelected);
            contentSelectionActions.Add(ViewableType.Gallery, OnGallerySelected);
            contentSelectionActions.Add(ViewableType.Project, OnProjectSelected);
        }

        /// <summary>
        /// Toggles the Visibility lock on every pano that has a view object and on the view objects
        /// of galleries whose SpaceType is Local; other galleries are left as they are.
        /// </summary>
        public void SetLocalContentActive(bool active)
        {
            for (int i = 0; i < PanoLibrary.Count; i++)
            {
                var pano = PanoLibrary[i];
                if (pano.ViewObject != null)
                {
                    if (active) pano.ViewObject.RemoveLock(ViewableLocks.Visibility);
                    else pano.ViewObject.Lock(ViewableLocks.Visibility);
                }
            }
            
            if (active)
            {
                for (int i = 0; i < GalleryLibrary.Count; i++)
                {
                    var g = GalleryLibrary[i];

                    if (g.SpaceType == SpaceType.Local)
                    {
                        GalleryLibrary[i].ViewObject.RemoveLock(ViewableLocks.Visibility);
                    }
                }
            }
            else
            {
                for (int i = 0; i < GalleryLibrary.Count; i++)
                {
                    var g = GalleryLibrary[i];

                    if (g.SpaceType == SpaceType.Local)
                    {
                        GalleryLibrary[i].ViewObject.Lock(ViewableLocks.Visibility);
                    }
                }
            }
        }

        /// <summary>
        /// Skips reselecting the pano with the same id; otherwise it selects with analytics on, and
        /// force bypasses the content-selection lock.
        /// </summary>
        public void LoadPanoramic(PanoramicContent panoramic, bool closeHud = true, bool force = false)
        {
            if (SelectedPanoramic.Id == panoramic.Id) return;
            OnPanoSelected(panoramic, closeHud, force, true);
        }

        public void RefreshVRVisibility()
        {
            PanoViewerManager.RefreshViewerVisibility();
        }

        /// <summary>
        /// Looks the id up across the pano, video and gallery libraries and selects the match
        /// forced, without closing the HUD; an unknown id does nothing.
        /// </summary>
        public void LoadPanoById(string panoId)
        {
            if (SelectedPanoramic.Id == panoId) return;

            if(TryGetPanoFromLibrary(panoId, out PanoramicContent pano))
            {
                OnPanoSelected(pano, false, true, true);
            }
        }

        public bool TryGetPanoFromLibrary(string panoId, out PanoramicContent pano)
        {
            // The libraries are searched in this order and the first hit wins.
            if (PanoLibrary.TryGetPanoById(panoId, out pano) || 
                VideoLibrary.TryGetPanoById(panoId, out pano) || 
                GalleryLibrary.TryGetGalleryPanoById(panoId, out pano))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loading needs the viewer ready for a new pano, no pending cover fade (isReady) and
        /// nothing loading into memory.
        /// </summary>
        public bool IsReadyToLoadContent()
        {
            return PanoViewerManager.IsReadyToViewNewPano && isReady && !IsPanoLoadingIntoMemory;
        }

        /// <summary>
        /// Called from the viewer-ready event, the cover fade-out and the view steps; queued
        /// actions run only once all three conditions hold.
        /// </summary>
        private void HandleContentLoadReadinessChange()
        {
            if (IsReadyToLoadContent())
            {
                e_readyToLoadContent?.InvokeIfNotNull();
            }
        }

        /// <summary>
        /// Also rejects null and reselecting the same pano instance.
        /// </summary>
        public bool CanLoadNextPano(PanoramicContent nextPano)
        {
            return IsReadyToLoadContent() && nextPano != null && nextPano != SelectedPanoramic;
        }
        private void OnPanoSelected(ViewableContent content)
        {
            OnPanoSelected(content, true, false, true);
        }

        /// <summary>
        /// Called before LoadPanoIntoMemory flips usingPlayerOne, so the flag still points at the
        /// selected video's player.
        /// </summary>
        private void StopCurrentVideoPlayer()
        {
            if (SelectedPanoramic != null && SelectedPanoramic.ViewableType == ViewableType.VideoPano)
            {
                MediaPlayer selectedVid = usingPlayerOne ? vidPlayerOne : vidPlayerTwo;
                selectedVid.Stop();
            }
        }

        /// <summary>
        /// After a switch away from a video pano, unloads its image spots and closes the player it
        /// used. The player is usingPlayerOne XOR (new pano is a video), because the flag has
        /// already been flipped only if the new pano is a video. Example: old video on player one
        /// and new video on player two leaves the flag false, and false XOR true picks player one.
        /// With a still pano next, the flag stays true, and true XOR false also picks player one.
        /// </summary>
        private void DisposeVideoPlayer()
        {
            if (m_prevPanoramic != null && m_prevPanoramic.ViewableType == ViewableType.VideoPano)
            {
                panoMemoryManager.UnloadVideoPanoImageSpots((VideoPano) m_prevPanoramic);
                MediaPlayer videoToUse = usingPlayerOne ^ SelectedPanoramic.ViewableType == ViewableType.VideoPano ? vidPlayerOne : vidPlayerTwo;
                videoToUse.Events.RemoveAllListeners();
                videoToUse.CloseMedia();
                ((VideoPano)m_prevPanoramic).Player = null;
            }
        }

        private void OnProjectSelected(ViewableContent content)
        {
            Project project = (Project)content;
            PushProject(project);
        }

        private void OnPanoSelected(ViewableContent content, bool shouldCloseHud, bool force = false, bool shouldLogInAnalytics = true, float? landingAngleSEOverride = null)
        {
            // Forced selections ignore the content-selection lock.
            if (m_contentSelectLocker.IsLocked && !force) return;
            PanoramicContent panoramic = (PanoramicContent)content;
            if (!CanLoadNextPano(panoramic)) 
            {
                return;
            }
            // A floor-plan pano toggles the floor-plan viewer instead of being loaded.
            if (FloorPlan.IsPanoFloorPlan(panoramic))
            {
                FloorPlanViewer.Instance.Toggle();
                return;
            }

            // The landing pano and local panos without a gallery leave any shared session and clear
            // the selected project.
            if (panoramic.Id == GetLandingContent().Id || panoramic.Source == ViewableSource.Local && panoramic.ParentId.IsNullOrEmpty())
            {
                SessionManager.Instance.JoinOrCreateSessionForGallery(null);
                SelectedProject = "";
            }
            
            // The pano stays in the current gallery when neither has a gallery or the selected
            // gallery lists it. Example: going from the parentless landing pano to a pano with a
            // ParentId makes this false, so E_OnGalleryChanged receives (null, that gallery).
            bool panoramicIsInCurrentGallery = (SelectedGallery == null && String.IsNullOrEmpty(content.ParentId))
            || (SelectedGallery != null && SelectedGallery.Panoramics.Contains(panoramic));

            Gallery newGallery = GalleryLibrary.Get(content.ParentId);

            if (!panoramicIsInCurrentGallery)
            {
                E_OnGalleryChanged?.InvokeIfNotNull(SelectedGallery, newGallery);

                if (SelectedGallery != null)
                {
                    SelectedGallery.GalleryUpdatedWhenInView = false;
                }

                SelectedGallery = newGallery;
            }

            // The outgoing pano's spots and warps are removed before loading; the viewer-ready
            // handler sets up the new ones.
            videoSpotManager.RemoveSpots();
            warpManager.SetupWarpsByConstellation(null);
            transparentSpotManager.SetupTransparentSpotsByConstellation(null);
            infoManager.RemoveInfo();
            imageSpotManager.RemoveSpots();

            FloorPlanViewer.Instance.Close();
            FloorPlanViewer.Instance.SetPlan(SelectedGallery?.MiniMap);

            if (shouldCloseHud)
            {
                HUDController.HideHUD();
            }
            // Released again in the viewer-ready handler set up by InitializePanoViewerManager.
            HUDController.Lock(Locks.ContentLoading);

            E_PanoSelected?.InvokeIfNotNull(panoramic);

            // Load and assign fade style
            var panoFadeStyle = GetPanoFadeStyle(panoramic);

            // The timer restarts on every selection, even when analytics logging is skipped.
            var curTime = Time.time;
            var timeSpentOnPrevPano = curTime - m_timeOnPrevPanoStart;
            m_timeOnPrevPanoStart = curTime;

            // Logged only when a previous pano exists and logging was requested; SelectedPanoramic
            // is still the outgoing pano at this point.
            if (SelectedPanoramic != null & shouldLogInAnalytics)
            {
                AnalyticsLogger.LogEvent("ChangedPano", new Dictionary<string, object>
                {
                    {   "panoID", content.Id },
                    {   "panoType", content.ViewableType.ToString() },
                    {   "prevPanoID", SelectedPanoramic.Id },
                    {   "timeOnPrevPano", timeSpentOnPrevPano }
                });
                KafkaAPI.LogEvent(new KafkaEvents.ChangePano(
                    content.Id, 
                    content.ViewableType.ToString(), 
                    SelectedPanoramic.Id, 
                    timeSpentOnPrevPano, 
                    SelectedPanoramic.ParentId, 
                    SelectedGallery?.ParentId
                ));
            }

            // Depthmap panos reset the camera offset and move the depth sphere to the player
            // before loading.
            if (!DisableDepthmaps)
            {
                if (panoramic.PanoType == PanoType.SphericalMonoDepthmap || panoramic.PanoType == PanoType.SphericalStereoDepthmap)
                {
                    if (!moveCam.IsNull())
                    {
                        moveCam.transform.localPosition = Vector3.zero;
                        DepthSphereTransform.position = PlayerTransform.position;
                    }
                }
            }

            // No-fade, cross-fade and 3D-fade styles go straight to OnCoverFadedIn with no cover;
            // the to-black styles first fade a cover in through LoadIntoMemory.
            switch (panoFadeStyle)
            {
                case FadeStyle.None:
                case FadeStyle.CrossFade:
                    OnCoverFadedIn(panoramic);
                    break;
                case FadeStyle.RadialToBlack:
                case FadeStyle.ToBlack:
                    LoadIntoMemory(panoramic);
                    break;
                case FadeStyle.Fade3D:
                    OnCoverFadedIn(panoramic);
                    break;
            }
        }

        private void OnGallerySelected(ViewableContent content)
        {
            Coroutiner.RunCoroutine(OnGallerySelected(content, true));
        }

        /// <summary>
        /// Skipped while content selection is locked, and a non-gallery argument only regenerates
        /// the heatmap session id. For a gallery it sets project and gallery, waits for
        /// CustomContentManager, and then either selects the landing pano directly when offline, or
        /// joins or creates the gallery's session when online and arms the one-time tour-entered
        /// log.
        /// </summary>
        private IEnumerator OnGallerySelected(ViewableContent content, bool shouldCloseHud)
        {
            if (m_contentSelectLocker.IsLocked)
            {
                yield break;
            }

            Gallery gallery = content as Gallery;

            // Generate a new HeatMap sessionid whenever the gallery is selected.
            _heatmapSessionId = System.Guid.NewGuid().ToString();

            if (gallery != null)
            {
                SelectedProject = gallery.ParentId;
                SelectedGallery = gallery;
                GalleryChange = true;

                yield return CustomContentManager.OnGallerySelected(gallery);

                if(!PhotonNetwork.IsConnected)
                {
                    SessionManager.Instance.SetTargetGalleryDuringOffline(gallery);

                    OnPanoSelected(gallery.LandingPanoramic, shouldCloseHud);
                }
                else
                {
                    SessionManager.Instance.JoinOrCreateSessionForGallery(gallery);
                    _fireEventOnTourEntered = true;
                }

                AnalyticsLogger.LogEvent("GallerySelected", new Dictionary<string, object>
                {
                    { "GalleryId", SelectedGallery.Id },
                    { "ProjectId", m_currentProject != null ? m_currentProject.Id : "null" }
                });

                KafkaAPI.LogEvent(new KafkaEvents.VRTourSelected(
                    SelectedGallery.Id,
                    SelectedGallery.ParentId
                ));
            }
        }

        /// <summary>
        /// Searches every pano of the selected gallery for a warp whose name appears inside
        /// warpName, ignoring case, and skips unnamed and floor-plan warps. Returns the first
        /// match's DestinationId, or null. For example, "take me to the kitchen" matches a warp
        /// named "Kitchen".
        /// </summary>
        public string HandleWarpsList(string warpName) {
            if (SelectedPanoramic == null || SelectedGallery?.Panoramics == null)  {
                return null;
            }

            foreach (PanoramicContent curPanorama in SelectedGallery.Panoramics)
            {
                if (curPanorama.Warps != null && curPanorama.Warps.Count >= 1)
                {
                    foreach (Warp localWarp in curPanorama.Warps)
                    {
                        if (!localWarp.Name.IsNullOrEmpty() && !(localWarp.Name.ToLower().Contains("floorplan") || localWarp.Name.ToLower().Contains("floor plan")))
                        {
                            if (warpName.Contains(localWarp.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                return localWarp.DestinationId;
                            }
                        }
                    }
                }
            }

            return null;
        }
        
        #endregion

        #region LoadWithMemory
        /// <summary>
        /// Pins the incoming pano, marks the current one removable in the memory manager and stops
        /// the current video, then starts loading. Still panos go to the memory manager, whose
        /// loaded event leads to LoadPanoIntoView. Video panos clear the memory manager's selection
        /// and open on the idle player; any other type throws.
        /// </summary>
        private void LoadPanoIntoMemory(PanoramicContent pano)
        {
            PrepareBackgroundMusic(pano);

            // Unload previous Pano
            pano.SetRemovability(false);
            panoMemoryManager.FlagCurrentPanoAsReadyForRemoval();
            StopCurrentVideoPlayer();

            if (pano.ViewableType == ViewableType.Pano)
            {
                bgmPlayer.Unpause();

                IsPanoLoadingIntoMemory = true;
                bool startedLoading = panoMemoryManager.TrySetSelectedPano((Pano)pano);
                // If the memory manager declines, the flag drops back to false and readiness is
                // checked again, since no loaded event will follow.
                IsPanoLoadingIntoMemory &= startedLoading;

                if (!IsPanoLoadingIntoMemory)
                {
                    HandleContentLoadReadinessChange();
                }
            }
            else if (pano.ViewableType == ViewableType.VideoPano)
            {
                panoMemoryManager.TrySetSelectedPano(null);

                VideoPano video = (VideoPano)pano;
                // Takes the player not holding the current video and flips the flag for it.
                MediaPlayer player = usingPlayerOne ? vidPlayerTwo : vidPlayerOne;
                usingPlayerOne = !usingPlayerOne;
                video.Player = player;

                player.Control.SetTextureProperties(FilterMode.Bilinear, TextureWrapMode.Repeat, 1);

                // Local files open by absolute path or URL and others relative to StreamingAssets,
                // without autoplay; a failure throws before the loading flag is set.
                if (!player.OpenMedia(video.Data.FileSource == FileSource.Local ? MediaPathType.AbsolutePathOrURL : MediaPathType.RelativeToStreamingAssetsFolder, video.Data.FilePath, false))
                {
                    throw new FileLoadException("Failed to load video from: " + video.Data.FilePath);
                }

                // The listener stays on the player until DisposeVideoPlayer removes all its
                // listeners.
                player.Events.AddListener((_player, eventType, errorCode) =>
                {
                    if (eventType == MediaPlayerEvent.EventType.ReadyToPlay)
                    {
                        // First frame ready callback does not work for all videos.
                        // Starting and stopping video to get a frame to apply to shader
                        // allowing video to be seen during transition.
                        player.Play();
                        player.Stop();
                    }
                    else if (eventType == MediaPlayerEvent.EventType.FirstFrameReady)
                    {
                        OnVideoPanoFirstFrameReady(pano, video, player);
                    }
                    else if (eventType == MediaPlayerEvent.EventType.FinishedPlaying)
                    {
                        // When playback ends and a destination is set, the destination pano is
                        // selected automatically. If the gallery was updated while in view, the
                        // destination is first swapped for the gallery library's current copy.
                        if (!video.Settings.Destination.IsNullOrEmpty())
                        {
                            // If non-predefined gallery is updated, then refresh pano info before triggering select again.
                            if (SelectedGallery != null && SelectedGallery.GalleryUpdatedWhenInView)
                            {
                                PanoramicContent selectedFreshPano = GetFreshPanoramicContentFromGalleryLibrary(video.Settings.DestinationPanoramic?.Id);
                                if (selectedFreshPano != null)
                                {
                                    video.Settings.DestinationPanoramic = selectedFreshPano;
                                }
                            }
                            SelectPano(video.Settings.DestinationPanoramic);
                        }
                    }

                    // Volume and mute are reapplied on every player event; mute follows the user's
                    // background-music mute setting.
                    player.Control.SetVolume(videoVolume);
                    player.Control.MuteAudio(JaltaTec.Settings.SettingsManager.CurrentUserSettings.BgmMuted);
                });

                // Stays true until LoadVideoPanoImageSpots finishes.
                IsPanoLoadingIntoMemory = true;
            }
            else
            {
                throw new ArgumentException("Invalid content type");
            }
        }

        private void OnVideoPanoFirstFrameReady(PanoramicContent pano, VideoPano video, MediaPlayer player)
        {
            Coroutiner.RunCoroutine(LoadVideoPanoImageSpots(pano, video, player));
        }

        /// <summary>
        /// Waits one frame at a time until the memory loader has resolved the image-spot request.
        /// It then pauses background music if the video has audio, sets looping, plays the video,
        /// clears the loading flag and hands the pano to the view step.
        /// </summary>
        private IEnumerator LoadVideoPanoImageSpots(PanoramicContent pano, VideoPano video, MediaPlayer player)
        {
            panoMemoryManager.TryLoadVideoPanoImageSpots(video);
            while (!PanoMemoryLoader.ResolvedVideoPanoImageSpotRequest)
            {
                yield return null;
            }

            if (player.Info.HasAudio())
            {
                bgmPlayer.Pause();
            }
            else
            {
                bgmPlayer.Unpause();
            }

            // An unset Loop means loop: null gives true, true gives true, and false gives false.
            player.Loop = !video.Settings.Loop.HasValue || (bool)video.Settings.Loop;
            player.Control.SetLooping(player.Loop);

            player.Play();

            IsPanoLoadingIntoMemory = false;
            LoadPanoIntoView(pano);
        }

        /// <summary>
        /// Also restarts heatmap recording: the previous recording is saved, and a new one starts
        /// only inside a gallery, away from the landing content, with analytics consent. The view
        /// step has already updated SelectedPanoramic when IsOnLandingContent is checked.
        /// </summary>
        private void LoadPanoIntoView(PanoramicContent pano)
        {
            // Fade3D goes the cross-fade way here, as it does on selection.
            switch (GetPanoFadeStyle(pano))
            {
                case FadeStyle.None:
                case FadeStyle.CrossFade:
                case FadeStyle.Fade3D:
                    LoadPanoIntoViewWithCrossFade(pano);
                    break;
                case FadeStyle.RadialToBlack:
                case FadeStyle.ToBlack:
                    LoadPanoIntoViewWithBlackFadeStyle(pano);
                    break;
            }

            // Heatmap feature :
            //   Stop the recording of the previous pano, and start the new pano.
            HeatmapRecorder.StopRecordingAndSave();

            // No CTA for the landing pano. So don't even start the recording.
            // Not recording when not in a gallery.
            if (!IsOnLandingContent() && SelectedGallery != null && AnalyticsConsentController.WasConsentGranted)
            {
                HeatmapRecorder.StartRecording(pano, _heatmapSessionId);
            }
        }

        private FadeStyle GetPanoFadeStyle(PanoramicContent pano)
        {
            // A Default pano style falls back to the selected gallery's style, or to None without
            // a gallery; an explicit pano style always wins.
            if (pano.FadeStyle == FadeStyle.Default)
            {
                if (SelectedGallery == null)
                {
                    return FadeStyle.None;
                }

                return SelectedGallery.FadeStyle;
            }

            return pano.FadeStyle;
        }

        private void LoadPanoIntoViewWithCrossFade(PanoramicContent pano)
        {
            // Marks the old pano removable, keeps it as m_prevPanoramic and shows the new one. No
            // cover fade-out follows, because no cover was faded in on this path.
            SelectedPanoramic?.SetRemovability(true);
            m_prevPanoramic = SelectedPanoramic;
            SelectedPanoramic = pano;
            bgmPlayer.Play();

            PanoViewerManager.ViewPano(pano);
            ViewedPano = pano;
            IsPanoLoadingIntoMemory = false;

            HandleContentLoadReadinessChange();
            
        }

        #endregion

        #region LocalPanoCreation
        // Local Storage Pano Load methods
        private void CreateOrLoadPano(string imagePath)
        {
            // A pano already created from this path is selected again, or, if it is the one shown,
            // the cover is just faded out.
            if (PanoLibrary.TryGetPano(imagePath, out Pano pano))
            {
                if(SelectedPanoramic == pano)
                {
                    FadeOut();
                }
                else
                {
                    OnPanoSelected(pano);
                }
                return;
            }

            // Each path is sent for creation at most once, even if an earlier creation has not
            // finished.
            if (LoadedLocalPanoFiles.Contains(imagePath)) return;

            RuntimePanoCreator.Instance.Create(imagePath, shouldNotifyListeners: true, hiddenAttribute: false);

            LoadedLocalPanoFiles.Add(imagePath);
        }

        /// <summary>
        /// Fills warps that lack a destination by looking up a pano keyed by localStoragePath +
        /// DestinationId + ".jpeg"; for example, "dir/" and "abc" give "dir/abc.jpeg". Existing
        /// destinations are kept.
        /// </summary>
        private void FillLocalPanoWarpDestination(Pano pano, string localStoragePath)
        {
            if (pano != null && pano.Warps != null && pano.Warps.Count > 0)
            {
                foreach (Warp warp in pano.Warps)
                {
                    if ((warp.DestinationPanoramic == null) && (PanoLibrary.TryGetPano(localStoragePath + warp.DestinationId + ".jpeg", out Pano destinationPano)))
                    {
                        warp.DestinationPanoramic = destinationPano;
                    }
                }
            }
        }
        #endregion

        #region Locking
        public void LockContentSelection(Locks locks)
        {
            // Locks accumulate in the Locker, and selection stays blocked while it reports
            // IsLocked.
            m_contentSelectLocker.Lock(locks);
        }

        public void UnlockContentSelection(Locks unlocks)
        {
            m_contentSelectLocker.Unlock(unlocks);
        }

        public void LockWarps(Locks locks)
        {
            m_warpLocker.Lock(locks);
        }

        public void UnlockWarps(Locks unlocks)
        {
            m_warpLocker.Unlock(unlocks);
        }
        #endregion

        /// <summary>
        /// Applies the warp's landing angle to the destination first, then routes by destination
        /// type. A missing destination is reported and still passed on, and OnPanoSelected then
        /// does nothing because CanLoadNextPano rejects null. Start-screen warps reload the base
        /// content and show the HUD, and unknown types are only reported.
        /// </summary>
        private void OnWarpSelected(Warp warp)
        {
            if (m_warpLocker.IsLocked)
            {
                return;
            }

            if (warp.IsAngleSet)
            {
                warp.DestinationPanoramic?.SetLandingAngleOverride(warp.LandingAngle);
            }

            switch (warp.WarpDestinationType)
            {
                case WarpDestinationType.Panorama:
                case WarpDestinationType.VideoPano:
                    if(warp.DestinationPanoramic.IsNull())
                    {
                        KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Warp error", "Warp destination pano does not exist: " + warp.DestinationId + "[gallID: " + SelectedGallery?.Id + ", panoId: " + ViewedPano.Id + ", warpID: " + warp.Id + "]"));
                    }
					
                    OnPanoSelected(warp.DestinationPanoramic);
                    break;
                case WarpDestinationType.FloorPlan:
                    FloorPlanViewer.Instance.Toggle();
                    break;
				case WarpDestinationType.StartScreen:
					LoadBaseContent();
					HUDController.Instance.ShowHUD(true);
                    break;
                default:
                    KafkaAPI.LogEvent(new KafkaEvents.ErrorReport("Warp error", "Warp has invalid destination type: " + warp.WarpDestinationType.ToString() + "[gallID: " + SelectedGallery?.Id + ", panoId: " + ViewedPano.Id + ", warpID: " + warp.Id + "]"));
					break;
            }
        }
        /// <summary>
        /// Transparent spots share the warp lock and only lead to pano or video destinations; no
        /// landing angle is applied.
        /// </summary>
        private void OnTransparentSpotSelected(TransparentSpot transparentSpot)
        {

            if (m_warpLocker.IsLocked)
            {
                return;
            }


            switch (transparentSpot.DestinationType)
            {
                case WarpDestinationType.Panorama:
                case WarpDestinationType.VideoPano:
                    OnPanoSelected(transparentSpot.DestinationPano);
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Black-fade path. It clears isReady, so nothing else loads until HandleCoverFadedOut,
        /// pins the pano and fades a cover in. Once covered, the HUD is repositioned (except on the
        /// first fade). If the landing content has already been shown and a loading indicator
        /// exists, the indicator fades in first; OnCoverFadedIn then continues the load.
        /// </summary>
        private void LoadIntoMemory(PanoramicContent pano)
        {
            isReady = false;
            PrepareBackgroundMusic(pano);

            // Unload previous Pano
            pano.SetRemovability(false);

            IFader faderToUse = GetFaderForStyle(GetPanoFadeStyle(pano), FadeType.FadeIn);
            // OnCoverFadedIn clears every OnFadedIn listener of this fader, so this listener runs
            // once; otherwise every later fade would also rerun earlier panos' callbacks.
            faderToUse.OnFadedIn.AddListener(() =>
            {
                if (!isFirstMemoryLoad)
                {
                    HUDController.UpdateHUDPosition();
                }

                isFirstMemoryLoad = false;

                if (loadingIndicator != null && !m_isLandingContentLoad)
                {
                    loadingIndicator.E_FadedIn_OneShot += () =>
                    {
                        OnCoverFadedIn(pano);
                    };
                    loadingIndicator.FadeIn();
                }
                else
                {
                    OnCoverFadedIn(pano);
                }
            });
            faderToUse.FadeIn();
        }
        
        /// <summary>
        /// The radial style uses one fader for both directions, and every other style uses faderIn
        /// or faderOut. An unknown fade type logs an error and returns null.
        /// </summary>
        private IFader GetFaderForStyle(FadeStyle style, FadeType fadeType)
        {
            switch (style)
            {
                case FadeStyle.RadialToBlack:
                    return radialFader;
                default:
                    switch (fadeType)
                    {
                        case FadeType.FadeIn:
                            return faderIn;
                        case FadeType.FadeOut:
                            return faderOut;
                        default:
                            Debug.LogErrorFormat("Invalid fade type {0} for style {1}", fadeType, style);
                            return default;
                    }
            }
        }

        private void PrepareBackgroundMusic(PanoramicContent pano)
        {
            bgmPlayer.PrepareForBgmsPlaylist(pano.BgmPlaylist, SelectedGallery?.BgmPlaylist);
        }

        #region LoadWithMemory_Fade_Callbacks
        private void OnCoverFadedIn(PanoramicContent pano)
        {
            // Expected to trigger after FadeIn()

            // Usually triggered by the next item in the gallery loop. 
            // Here we are load the pano into the memory. On finish loading, it will trigger FadeOut() 
            E_OnMidPanoSwitchOneShot?.InvokeAndClear(ref E_OnMidPanoSwitchOneShot);
            // SelectedPanoramic is still the outgoing pano when this is raised.
            E_OnMidPanoSwitch?.InvokeIfNotNull(pano, SelectedPanoramic);
            LoadPanoIntoMemory(pano);

            // Listeners are cleared after loading has started, also on the cross-fade path where
            // none were added.
            GetFaderForStyle(GetPanoFadeStyle(pano), FadeType.FadeIn).OnFadedIn.RemoveAllListeners();
        }

        /// <summary>
        /// Hides the loading indicator and fades the cover out in the selected pano's style;
        /// HandleCoverFadedOut then re-enables loading.
        /// </summary>
        private void FadeOut()
        {
            if(loadingIndicator != null)
            {
                loadingIndicator.FadeOut();
            }

            IFader faderToUse = GetFaderForStyle(GetPanoFadeStyle(SelectedPanoramic), FadeType.FadeOut);
            faderToUse.OnFadedOut.AddListener(HandleCoverFadedOut);
            faderToUse.FadeOut();
        }

        private void HandleCoverFadedOut()
        {
            // Re-enables loading, runs the readiness check through e_coverReady, then clears the
            // fade-out listeners so they do not pile up across fades.
            isReady = true;
            e_coverReady.Invoke();

            GetFaderForStyle(GetPanoFadeStyle(SelectedPanoramic), FadeType.FadeOut).OnFadedOut.RemoveAllListeners();
        }

        private void LoadPanoIntoViewWithBlackFadeStyle(PanoramicContent pano)
        {
            // When reached through LoadIntoMemory, isReady is still false here, so this check does
            // not run queued actions; they wait for the cover fade-out.
            IsPanoLoadingIntoMemory = false;
            HandleContentLoadReadinessChange();
            if (SelectedPanoramic != null) SelectedPanoramic.SetRemovability(true);
            pano.SetRemovability(false);
            m_prevPanoramic = SelectedPanoramic;
            SelectedPanoramic = pano;
            PanoViewerManager.ViewPanoInstantly(pano, true);
            ViewedPano = pano;

            m_isLandingContentLoad = false;
            bgmPlayer.Play();
            FadeOut();
        }
        #endregion

        /// <summary>
        /// Returns to the last viewed pano after a failed load. It clears the loading flags,
        /// releases the ContentLoading locks on warps and selection, and leaves the session if back
        /// on the start screen while in one. A non-predefined failed pano is dropped from library
        /// and view without raising E_ContentRemoved, and the cover is faded out.
        /// </summary>
        private void OnPanoSelectionFailure(Pano pano)
        {
            isReady = true;
            IsPanoLoadingIntoMemory = false;
            UnlockWarps(Locks.ContentLoading);
            UnlockContentSelection(Locks.ContentLoading);

            SelectedPanoramic = ViewedPano;

            if (ViewedPano.Id.Equals("StartScreen") && SessionManager.IsInSession)
            {
                SelectedGallery = null;
                SessionManager.Instance.JoinOrCreateSessionForGallery(null);
            }

            PanoViewerManager.OnLoadingPanoIntoMemoryFailure();

            if (!pano.IsPredefined)
            {
                MainLibrary.Remove(pano);
                ContentViewManager.RemoveContent(pano.ViewObject);
            }

            FadeOut();
        }

        public void WipeContent()
        {
            // Empties library and view; project, gallery and pano selection stay as they were.
            MainLibrary.RemoveAll();
            ContentViewManager.WipeContent();
        }

        /// <summary>
        /// Removing the selected gallery is refused unless forced. If the id belongs to the open
        /// project, the view returns to the top level even when no element had that id; the project
        /// stack and pop button are left unchanged.
        /// </summary>
        public void RemoveContent(string id, bool force = false)
        {
            var content = MainLibrary.GetElement(id);

            // If we're removing a Gallery, and cancel if we're in the same Gallery.
            if (!force && content is Gallery)
            {
                if (content.Id.Equals(SelectedGallery?.Id))
                {
                    return; //Do not remove.
                }
            }

            if (content != null)
            {
                RemoveContentFromLibrary(content);
            }

            // Remove project from library if project is pushed
            if (id == m_currentProject?.Id)
            {
                m_currentProject = null;
                UpdateContentView();
            }
        }

        public void ResetCurrentGallery()
        {
            OnGallerySelected(SelectedGallery);
        }

        /// <summary>
        /// Routes a hover from the network client to the matching spot manager. A floor-plan hover
        /// opens the viewer and an un-hover closes it; other spot types are ignored.
        /// </summary>
        public void CallSpotManagerSEHover(bool hover, NetClient.SpotType spotType, string id)
        {
            switch(spotType)
            {
                case NetClient.SpotType.InfoSpot:
                    infoManager.HandleInfoSpotSEHighlight(hover, id);
                    break;

                case NetClient.SpotType.ImageSpot:
                    imageSpotManager.HandleImageSpotSEHighlight(hover, id);
                    break; 

                case NetClient.SpotType.VideoSpot:
                    videoSpotManager.HandleVideoSpotSEHighlight(hover, id);
                    break;

                case NetClient.SpotType.FloorPlan:
                    if(hover)
                    {
                        FloorPlanViewer.Instance.Open();
                    }
                    else
                    {
                        FloorPlanViewer.Instance.Close();
                    }
                    break;
            }
        }

        public bool ViewIsInProject()
        {
            return m_currentProject != null;
        }

        /// <summary>
        /// Makes LoadDeeplinkContent run at most once per deep link; DeepLink.E_Set and a reload of
        /// the deep-linked item reset it.
        /// </summary>
        private bool _wasDeeplinkContentLoaded = false;

        /// <summary>
        /// Away from the landing content, the back action returns to it; on the landing content it
        /// goes to the quit confirmation instead.
        /// </summary>
        private void BackAction()
        {
            if (!IsOnLandingContent())
            {
                LoadBaseContent();
            }
            else
            {
                ShowConfirmQuitMenu();
            }
        }
        private float lastQuitMenuShownTime;
        private void ShowConfirmQuitMenu()
        {
            // A press within 5 seconds of the last recorded time is ignored; otherwise the time is
            // recorded.
            var now = Time.time;
            if (now - lastQuitMenuShownTime < 5) //requires seconds between back presses to open a new confirm quit menu.
            {
                return;
            }
            lastQuitMenuShownTime = now;
        }

        /// <summary>
        /// RadialToBlack uses radialFader in both directions, and the other styles use the timed
        /// image faders.
        /// </summary>
        [SerializeField] private RadialFader radialFader;
        [SerializeField] private ImageTimedFader faderIn;
        [SerializeField] private ImageTimedFader faderOut;

        public int localSESeatIndex;

        /// <summary>
        /// Image paths already sent to RuntimePanoCreator by CreateOrLoadPano.
        /// </summary>
        private List<string> LoadedLocalPanoFiles = new List<string>();
        
        public float localViewCorrection = 0.0f;

        /// <summary>
        /// Set by an online gallery selection; the next viewer-ready handler logs VRTourEntered
        /// once and clears it.
        /// </summary>
        private bool _fireEventOnTourEntered = false;
        /// <summary>
        /// Regenerated on each gallery selection and passed to every heatmap recording started
        /// after it.
        /// </summary>
        private string _heatmapSessionId;

        /// <summary>
        /// False from LoadIntoMemory until the cover has faded out or a load fails; FindWarp and
        /// IsReadyToLoadContent check it.
        /// </summary>
        public bool isReady = true;
        /// <summary>
        /// Skips the HUD reposition on the first cover fade-in.
        /// </summary>
        private bool isFirstMemoryLoad = true;

        #region PanoVideo

        private bool isVideoEventHooked = false;
        private PanoramicContent vidPano = null;
        #endregion
    }
}

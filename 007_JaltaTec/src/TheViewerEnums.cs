using System;

namespace JaltaTec {
    /// <summary> Determines the build command to run for the VR application build process. </summary>
    public enum BuildAttribute {
        /// <summary>
        /// SplashscreenOnly and MainSceneOnly take values 1 and 2 from their position, so inserting
        /// a member above them changes their numbers.
        /// </summary>
        None = 0,

        SplashscreenOnly,
        MainSceneOnly,
    }

    /// <summary> Determines what kind of Color Transitions we want to do on a Button object.
    /// 
    /// Text transition override and Image transitions are by default overriden by this if set. </summary>
    [Flags]
    public enum ColorTransitions {
        /// <summary>
        /// ColorTransitions has no zero member, so default(ColorTransitions) has no name and
        /// HasFlag(0) is always true. Test each bit on its own.
        /// </summary>
        Tint = 1,
        Swap = 1 << 1,
    }

    /// <summary>  The content type enumeration, defined in Viewer Content Management API. </summary>
    public enum ContentType {
        /// <summary>
        /// These numbers must match the Viewer Content Management API, so existing members must
        /// keep their values. Add new types at the end only.
        /// </summary>
        Unknown = 0,

        // Types supported by Thumbnail View.
        Thumbnail = 1,

        // Types supported by Pano View.
        Pano = 2,
        VideoPano = 3,

        // Types supported by Pano View and VR PhotoViewer.
        ImageSpot = 4,
        VideoSpot = 5,
        AnimationSpot = 6,
        AnimationVideoSpot = 7,

        // Types supported by Pano View.
        Minimap = 8,
        Bgm = 9,

        //Types supported by Autopilot and CV(computer vision)
        DepthMap = 10,

        // Types supported by Pano View and  VR PhotoViewer.
        CustomWarp = 11,
        CustomInfospot = 12,
        CustomImagespot = 13,
        CustomVideospot = 14,
        CustomFloorplanspot = 15,

        // Types supported by Pano View.
        CustomLogo = 16,
        CustomSplash = 17,
        CustomWatermark = 18,

        // Type supported by Thumbnail.
        CustomLandingPano = 19,
        PanoImage = Pano, SphereResource = Pano, PanoVideo = VideoPano, Video = VideoPano,
        HotspotImage = ImageSpot, ImageSpotTexture = ImageSpot, ImageSpotIcon = ImageSpot, HotspotVideo = VideoSpot, VideoSpotIcon = VideoSpot,
        HotspotAnimation = AnimationSpot, AnimationTexture = AnimationSpot, HotspotAnimationVideo = AnimationVideoSpot, AnimationVideo = AnimationVideoSpot,
        Audio = Bgm, Depthmap = DepthMap, Camera = DepthMap,
        HotspotWarp = CustomWarp, Warp = CustomWarp, WarpIcon = CustomWarp, HotspotInfo = CustomInfospot, InfoSpot = CustomInfospot, InfoSpotIcon = CustomInfospot,
        CustomHotspotImage = CustomImagespot, CustomHotspotVideo = CustomVideospot, HotspotFloorplan = CustomFloorplanspot, FloorplanSpot = CustomFloorplanspot, FloorplanSpotIcon = CustomFloorplanspot
    }

    /// <summary> Determines what kind of action we would want to do with a GameObject. </summary>
    public enum DeactivationType {
        Nothing,
        Disable,
        Destroy,
        DisableOnFinished = Disable, DestroyOnFinished = Destroy,
    }

    public enum DeviceModel {
        /// <summary>
        /// Unknown is 0, so a DeviceModel that was never set reads as Unknown. The models after it
        /// are numbered by their position.
        /// </summary>
        Unknown = 0,

        S6,
        S7_Exynos,
        S7_SnapDragon,
        Note4,
        S8,
        S9,
        // Autopilot Phones.
        Note8
    }

    /// <summary> A bitwised value for what platforms can be built for -albeit from a Unix command passed in as additional tags.  </summary>
    [Flags]
    public enum EssentialBuildTarget {
        /// <summary> Used for nothing. </summary> 
        None = 0,

        OSX = 1,
        iOS = 1 << 1,
        Android = 1 << 2,
        Windows = 1 << 3,
    }

    public enum FadeType {
        FadeIn,
        FadeOut,
        FadeInThenFadeOut,
        FadeOutThenFadeIn,
        In = FadeIn, FadingIn = FadeIn, InOut = FadeOut, FadingOut = FadeOut, InWizInput = FadeInThenFadeOut, Out = FadeOutThenFadeIn
    }

    public enum GallerySingleContentUpdate {
        /// <summary>
        /// GallerySingleContentUpdate numbers are not the same as ContentType numbers, for example
        /// Pano is 3 here and 2 there. Convert by name, not by casting.
        /// </summary>
        Unknown = 0,

        GalleryInfo = 1,
        Thumbnail = 2,
        Pano = 3,
        Warp = 4,
        InfoSpot = 5,
        ImageSpot = 6,
        VideoSpot = 7,
        AnimationSpot = 8,
        AnimationVideoSpot = 9,
        TransparentSpot = 10
    }

    public enum GalleryUpdateType {
        Unknown = 0,
        Add = 1,
        Update = 2,
        Remove = 3,
        Delete = Remove, ElementUpdate = Update
    }

    /// <summary> For our general Event Systems, determine which state we have been called into Begin()/End(), Tap OR Hold. </summary>
    public enum InputType {
        /// <summary> For no specific reason. </summary>
        None = 0,

        /// <summary> When we want to perform actions at the BEGINNING of an pointer/trigger press down. </summary>
        Begin,

        /// <summary> When we want to perform actions at the END of an pointer/trigger press down. </summary>
        End,

        /// <summary> When we are trying to interpret a single input, AFTER our hold threshold is passed - specific to the Gaze Event.. </summary>
        Tap,

        /// <summary> When we are trying to interpret a single input, BEFORE our hold threshold is passed - specific to the Gaze Event. </summary>
        Hold,

        /// <summary> A special case, specific to the Gaze Event. This is called when we used, or are about to perform two consecutive selections within a specified threshold. </summary>
        DoublePress,
        Select = Tap, Toggle = Tap, Activate = Hold,
    }

    /// <summary> Specifies what kind of Eqautation to use for LERP transitions</summary>
    public enum LerpType {
        /// <summary> A standard Linear Interpolation. </summary>
        Normal,

        /// <summary> A linear interpolation in terms of magnitudes. </summary>
        Exponential,

        /// <summary> Normalizes Sine from a wavelength of 0-2Pi to 0-1 in terms of seconds. </summary>
        Sine,
    }

    /// <summary> The loading lifecycle state of a resource. </summary>
    public enum LoadState {
        /// <summary>
        /// Values are set explicitly, so the order of states stays fixed if members are reordered.
        /// Stored or compared numbers rely on this.
        /// </summary>
        NotLoaded = 0,
        Loading = 1,
        Loaded = 2,
        Unloading = 3,
        Failed = 4,
        Initial = NotLoaded, LOADING = Loading, LOADED = Loaded, Completed = Loaded, Error = Failed,
    }

    /// <summary> A bitwise value for what causes a block to utilize an already created transition. </summary>
    [Flags]
    public enum Locks {
        /// <summary> No Scene Transition, if a Panorama is streaming in. </summary>
        PanoLoading = 1 << 0,

        /// <summary> No Speaker Orb Transitions, _Spectator Mode_ is enabled. </summary>
        SpectateMode = 1 << 1,

        /// <summary> No Scene Transition, _Floor Plan_ is loading or loaded and _Floor Plan_ minimap is open. </summary>
        ViewingFloorPlan = 1 << 2,

        Tutorial = 1 << 3,
        Unlocked = 0, ContentLoading = PanoLoading, Networking = 1 << 4, MultiplayerTakeover = 1 << 5, Error = 1 << 6,
    }

    /// <summary> Defines what media we are trying to preview in our _Media Viewer_. </summary>
    public enum MediaSpotType {
        /// <summary>
        /// UNKNOWN is 0, so a MediaSpotType that was never set reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0,
        IMAGE,
        VIDEO,
        /// <summary>
        /// Not only for music, but for all audio spots
        /// </summary>
        SOUND,
        TEXT
    }

    /// <summary> What kind of control scheme we use for Mobile/Windows. </summary>
    public enum NonVRControlMode {
        GyroAndTouch,
        Joysticks,
        CameraRotation = GyroAndTouch, MouseMovement = 2,
    }

    /// <summary> What type of orientation, relative to the window, for Unity's Slider GameObject. </summary>
    public enum OrientationMode {
        /// <summary> Left to Right slider. </summary>
        Horizontal = 0,

        /// <summary> Bottom to Top slider. </summary>
        Vertical = 1,
        horizontal = Horizontal,
    }

    /// <summary> For any Selectable UI element, determine what state we are occupying. </summary>
    public enum SelectionState {
        Normal,
        Highlighted,
        Pressed,
        Selected,
        Disabled,
    }

    /// <summary> What SDK the application will utilize for VR activities. </summary>
    [Flags]
    public enum TargetVR {
        /// <summary> We shouldn't need any Project Settings for VR within this Unity application. </summary>
        None = 0,

        /// <summary> Aka : The _monoscopic_ view, that we often leverage in _Catalog Explorer_. </summary>
        NonVRWin = 1,

        /// <summary> Google Cardboard for a variety of Samsung devices. </summary>
        Cardboard = 1 << 1,

        /// <summary> Oculus Integration Kit for Samsung's first line of VR GearVR products. </summary>
        GearVR = 1 << 2,

        /// <summary> Gear VR/Go with Controller Build Target (with autopilot?). </summary>
        GearVRSubmission = 1 << 3,

        /// <summary> Oculus' PC-tethered HMD. </summary>
        OculusRift = 1 << 4,

        /// <summary> Oculus Integration Kit for Oculus' new stand-alone HMD. </summary>
        OculusGO = 1 << 5,

        OculusGOSubmission = 1 << 6,

        /// <summary> Vive's main OpenVR Plugin. </summary>
        HTCVive = 1 << 7,

        /// <summary> Oculus Integration Kit for Oculus Quest. </summary>
        OculusQuest = 1 << 8,
    }

    /// <summary> What transition(s) to use when taking advantage of InputAction pointer feedback. </summary>
    [Flags]
    public enum Transitions {
        /// <summary>
        /// Transitions has no zero member either, so an unset field reads as a value with no name,
        /// not as "no transition".
        /// </summary>
        Color = 1,  // Support transitioning the color of any target Image(s).
        SpriteSwap = 1 << 1,    // Support swapping the sprite of any target Image(s).

        Animation = 1 << 2  // Support animation transitions for a parent gameObject. Warning: Requires an Animator component on the gameObject.
    }

    /// <summary> For any Event objects, determine if the VR Headset has been enabled while attempting the interaction. </summary>
    public enum VRMode {
        /// <summary>
        /// Inactive comes first and is 0, so the default VRMode is Inactive.
        /// </summary>
        Inactive,
        Active,
    }

    /// <summary> Determine if we have any special request / restrictions before performing updates and lifecycles to incoming Viewables. </summary>
    [Flags]
    public enum ViewableLocks {
        /// <summary>
        /// With Unlocked equal to 0, HasFlag(Unlocked) is true for every value. Compare with ==
        /// Unlocked to check for no locks.
        /// </summary>
        Unlocked = 0,

        /// <summary> Download status error has been found, update here. </summary>
        ContentDownloadStatus = 1,

        /// <summary> Space Type invalid has been found, update here. </summary>
        SpaceType = 1 << 1,
        None = Unlocked, Download = ContentDownloadStatus, InProgress = ContentDownloadStatus, Visibility = SpaceType
    }

    /// <summary> Determine if Viewable was retrieved locally, remotely, or via a Predefined space. </summary>
    public enum ViewableSource {
        /// <summary>
        /// Unknown is 0, so a ViewableSource that was never set reads as Unknown.
        /// </summary>
        Unknown = 0,

        // Used for Autopilot development.
        LocalStorage = 1,
        Predefined = 2,
        RemoteWebPortal = 3,
        OfflinePackage = 4,
        Local = LocalStorage, FILE = LocalStorage, predefined = Predefined, PREDEFINED = Predefined,
        Live = 5, Video = 6, RandomGenerator = 7
    }

    /// <summary> A Warp's content destination, determine if we want to load the next scene and into either a PanoView or a Gallery such as Floor Plan. </summary>
    public enum WarpDestinationType {
        Pano = 0,
        Video = 1,
        Minimap = 2,
        /// <summary>
        /// Floorplan has the same value as Minimap, so the two names cannot be told apart once
        /// stored, and a switch cannot list both as separate cases.
        /// </summary>
        Floorplan = 2,
        Lobby = 3,
        /// <summary>
        /// Cave has the same value as Lobby. Enum.ToString on either value may return either name.
        /// </summary>
        Cave = 3,
        /// <summary>
        /// 404 sits well outside the other values, so a switch or range check over 0 to 3 will
        /// never treat it as a real destination.
        /// </summary>
        Undefined = 404,
        Panorama = Pano, GalleryPath = Pano, VideoPano = Video, FloorPlan = Floorplan, StartScreen = Lobby,
        Social, Exit, Gallery, Remote, Crossroad, Other
    }
}

/*
 * Keeps one HUD panel that opens in front of the viewer's head and closes again, and tracks
 * whether it is open through the static IsHUDOpen flag. Awake ties the ContentLoader loading
 * events to a loading indicator, and ties the HUD's own open and close events to XR render-scale
 * changes, so every successful show or hide also switches the render scale. The back button and
 * the hand settings gesture both toggle the HUD. A Locker blocks non-forced showing and all hiding
 * while it is locked. Start then registers tap input for the "Default" and "HUD" states that
 * ShowHUD and HideHUDInternal switch between.
 */
using System;
using DG.Tweening;
using System.Collections;
using JaltaTec;
using JaltaTec.InputManagement;
using JaltaTec.Pano;
using JaltaTec.Settings;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.XR;

public class HUDController : MonoBehaviour, ILockable
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened HUDController is the one returned.
    /// </summary>
    public static HUDController Instance { get; private set; }
    public event Action E_OnHudOpened;
    public event Action E_OnHudClosed;
    /// <summary>
    /// Raised only by ToggleHUD, just before ShowHUD, so it still fires when the HUD is locked and
    /// ShowHUD then returns early.
    /// </summary>
    public event Action E_OnHudOpenedManually;
    /// <summary>
    /// Raised by HudFpsCoroutine one second after each ShowHUD, whether or not the HUD has been
    /// closed in the meantime.
    /// </summary>
    public event Action E_OnOneSecAfterOpen;

    /// <summary>
    /// When set, Start force-opens the HUD and then places it along world forward rather than along
    /// the head's gaze.
    /// </summary>
    [SerializeField] private bool isOpenOnStart = false;
    /// <summary>
    /// Distance from the head, in world units, at which UpdateHUDPosition places the HUD.
    /// </summary>
    public float NonVRPositionOffset = 1f;
    public float SYVITIXPositionOffset = 1f;
    public float GVRPositionOffset = 1f;

    /// <summary>
    /// Total seconds the HUD has been open; a session is added only when it closes, so the session
    /// in progress is not counted yet.
    /// </summary>
    public float UseTime { get; protected set; }

    [SerializeField]
    private RectTransform FlatUI;
    [SerializeField]
    private RectTransform safeAreaContainer;
    private Rect lastSafeArea = new Rect(0, 0, 0, 0);
    public bool UseCurvedUIinEditor;
    public Transform HeadTransform;
    [SerializeField]
    public Transform HUDTransform;
    [SerializeField] private LoadingCircle _downloadIndicator;
    [SerializeField] public CBDVRController _CBDVRController;
    [SerializeField] public BurgerMenuSYVITIX _BurgerMenuSyvitix;
    [SerializeField] public CanvasGroup _canvasGroup;

    /// <summary>
    /// Time.time of the last successful show, read by HideHUDInternal to add to UseTime.
    /// </summary>
    private float openTime;
    /// <summary>
    /// While locked, ShowHUD(false), HideHUDInternal and the pano-wait coroutine all hold off;
    /// ShowHUD(true) ignores the lock.
    /// </summary>
    private Locker m_locker = new Locker();

    /// <summary>
    /// Trigger names are hashed once so that SetTrigger takes an int on each open and close.
    /// </summary>
    private int animatorOpenStateTriggerHash = Animator.StringToHash("Open");
    private int animatorCloseStateTriggerHash = Animator.StringToHash("Close");

    public bool IsLocked => m_locker.IsLocked;

    public Animator activePanelAnimator;


    private Vector3 offsetVector = Vector3.zero;
    /// <summary>
    /// Static, so the state is shared by all instances; the waiting coroutines poll it to abort
    /// when the HUD closes.
    /// </summary>
    public static bool IsHUDOpen { get; protected set; } = false;
    private bool tapped;
    /// <summary>
    /// Seconds TapTimerCoroutine waits before clearing tapped.
    /// </summary>
    private float tapTreshold = 0.5f;
    /// <summary>
    /// Resolved in Start; tap handlers ignore special inputs that come from any other layer.
    /// </summary>
    private int specialUILayer;

    /// <summary>
    /// Cached and reused by every HudFpsCoroutine run.
    /// </summary>
    private WaitForSeconds oneSecWait = new WaitForSeconds(1);

    private void Awake()
    {
        // Falls back to the main camera, which must exist when Awake runs.
        if (HeadTransform == null)
        {
            HeadTransform = Camera.main.transform;
        }
        ContentLoader.E_LoadingStarted += () => { OnContentDownloadStatusChanged(true); };
        ContentLoader.E_LoadingFinished += () => { OnContentDownloadStatusChanged(false); };
        E_OnHudOpened += ChangeRenderScaleToHUD;
        E_OnHudClosed += ChangeRenderScaleToMain;
        
        // Covers loading that started before these subscriptions existed, and an uninitialised
        // remote loader, by taking the ContentDownload lock now.
        if (ContentLoader.IsLoadingContent || !RemoteContentLoaderV2.InitDone) OnContentDownloadStatusChanged(true);

        Instance = this;
        BackButtonController.ToggleHUDAction += ToggleHUD;
        HandInputSelector.OnSettingsGesture += ToggleHUD;
    }

    /// <summary>
    /// Adds the ContentDownload lock on the indicator when true and removes it when false; does
    /// nothing if no indicator is assigned.
    /// </summary>
    private void OnContentDownloadStatusChanged(bool downloadingStatus)
    {
        if (_downloadIndicator != null)
        {
            if(downloadingStatus) _downloadIndicator.RunForProcess(LoadingCircle.LoadingLock.ContentDownload);
            else _downloadIndicator.RemoveLock(LoadingCircle.LoadingLock.ContentDownload);
        }
    }

    private void Start()
    {
        SubscribeToStateManager();
        specialUILayer = LayerMask.NameToLayer("SpecialUIDragAndTap");

        if (isOpenOnStart)
        {
            // A forced show skips the open and lock checks; the position set inside ShowHUD is
            // then replaced with one along world forward.
            ShowHUD(true);
            UpdateHUDPosition(Vector3.forward);
        }

        // Takes a separate ContentSyncWasInit lock, which stays until UnlockContentSyncWasInit is
        // called.
        if(!RemoteContentLoaderV2.InitDone)
            _downloadIndicator.RunForProcess(LoadingCircle.LoadingLock.ContentSyncWasInit);
    }

    public void UnlockContentSyncWasInit()
    {
        _downloadIndicator.RemoveLock(LoadingCircle.LoadingLock.ContentSyncWasInit);
    }

    /// <summary>
    /// Calls to this method are compiled out unless VR_GEARVR or VR_RIFT is defined.
    /// </summary>
    [System.Diagnostics.Conditional("VR_GEARVR")]
    [System.Diagnostics.Conditional("VR_RIFT")]
    private void InitializeOvrRecenterEvent()
    {
        
    }

    public void Lock(Locks locks)
    {
        m_locker.Lock(locks);
    }

    public void Unlock(Locks unlocks)
    {
        m_locker.Unlock(unlocks);
    }
    
    public void ShowHUD()
    {
        ShowHUD(false);
    }
    
    /// <summary>
    /// Asks for portrait again every half second and keeps waiting as long as Screen.orientation
    /// does not report Portrait, then does a non-forced show.
    /// </summary>
    IEnumerator ShowHUDAfterPortrait()
    {
        SetPortrait();
        while (Screen.orientation != ScreenOrientation.Portrait)
        {
            SetPortrait();
            yield return new WaitForSeconds(0.5f);
        }
        
        ShowHUD(false);
    }

    public void StartHideWithWaitForPano(string targetPanoId)
    {
        Coroutiner.RunCoroutine(HideHUDWithWaitForPanoInView(targetPanoId));
    }
    /// <summary>
    /// Waits until the viewed pano has the target id, then until the HUD is unlocked, then hides
    /// it; it gives up if no ContentManager exists or if the HUD closes while it waits.
    /// </summary>
    private IEnumerator HideHUDWithWaitForPanoInView(string targetPanoId)
    {
        if(!ContentManager.HasInstance) yield break;

        while (ContentManager.Instance.ViewedPano.Id != targetPanoId)
        {
            if (!IsHUDOpen) yield break;
            yield return null;
        }

        while(IsLocked)
        {
            if(!IsHUDOpen) yield break;
            yield return null;
        }
        
        HideHUD();
    }
    
    /// <summary>
    /// The floor plan is closed and the HUD is placed before the state change, and the open flag
    /// and event come only after the animator has been triggered.
    /// </summary>
    public void ShowHUD(bool force)
    {
        if (!force)
        {
            if (IsHUDOpen || IsLocked)
                return;
        }

        HUDTransform.gameObject.SetActive(true);
        FloorPlanViewer.Instance.Close();
        UpdateHUDPosition();

        // Switches StateManager to the "HUD" state, which selects the input subscriptions
        // registered under that name.
        StateManager.Instance.SetState("HUD");

        // The animator's object is activated first so that the Open trigger reaches an active
        // animator.
        activePanelAnimator.gameObject.SetActive(true);
        activePanelAnimator.SetTrigger(animatorOpenStateTriggerHash);
        
        IsHUDOpen = true;
        openTime = Time.time;
        E_OnHudOpened.InvokeIfNotNull();

        Coroutiner.RunCoroutine(HudFpsCoroutine());
    }

    private IEnumerator HudFpsCoroutine()
    {
        yield return oneSecWait;
        E_OnOneSecAfterOpen.InvokeIfNotNull();
    }
    
    /// <summary>
    /// Only sets the Close trigger; HUDTransform and the animator object are left active.
    /// </summary>
    public void HideHUDInternal()
    {
        if (!IsHUDOpen || IsLocked) 
            return;

        Pointer.ForceVisible = false;

        StateManager.Instance.SetState("Default");
        activePanelAnimator.SetTrigger(animatorCloseStateTriggerHash);

        IsHUDOpen = false;
        // Example: opened at Time.time 10.0 and closed at 25.5, which adds 15.5 seconds.
        UseTime += (Time.time - openTime);
        E_OnHudClosed.InvokeIfNotNull();
    }
    
    public void HideHUD()
    {
        HideHUDInternal();
    }

    /// <summary>
    /// Hides the system keyboard up to seven times, 0.2 s apart, and stops without closing the HUD
    /// if it stays visible; if no keyboard is visible, the HUD closes at once.
    /// </summary>
    public IEnumerator EnsureSystemKeyboardHide()
    {
        int retry = 0;
        while (TouchScreenKeyboard.visible)
        {
            if (retry > 6) yield break;
            retry++;
            
            SYVITIXKeyboardController.HideKeyboard();
            
            yield return new WaitForSeconds(0.2f);
        }
        
        HideHUDInternal();
    }

    public void ToggleHUD()
    {
        if (IsHUDOpen)
        {
            HideHUD();
            return;
        }
        
        E_OnHudOpenedManually.InvokeIfNotNull();
        ShowHUD();
    }

    private void OnTap()
    {

    }

    /// <summary>
    /// StopAllCoroutines stops every coroutine started on this component, TapTimerCoroutine
    /// included.
    /// </summary>
    private void NulifyTap()
    {
        tapped = false;
        StopAllCoroutines();
    }
    
    private IEnumerator TapTimerCoroutine()
    {
        yield return new WaitForSeconds(tapTreshold);
        tapped = false;
    }

    public void Update()
    {
    }

    /// <summary>
    /// Puts the HUD in front of the given direction at head height, flattened to the horizontal.
    /// Example: forward (0, 0.6, 0.8) becomes (0, 0, 0.8), then (0, 0, 1), then times the offset 1,
    /// so the HUD sits one unit ahead and faces away from the head. A vertical forward flattens to
    /// zero, and the HUD then sits at the head position.
    /// </summary>
    public void UpdateHUDPosition(Vector3? offset = null)
    {
        offsetVector = offset ?? HeadTransform.forward;
        offsetVector.y = 0;
        offsetVector.Normalize();
        // NonVRPositionOffset is used whatever the device; SYVITIXPositionOffset and GVRPositionOffset
        // are not read here.
        offsetVector *= NonVRPositionOffset;

        HUDTransform.position = HeadTransform.position + offsetVector; 
        HUDTransform.rotation = Quaternion.LookRotation(offsetVector, Vector3.up);
    }

    private void ChangeRenderScaleToHUD()
    {
        XRSettings.eyeTextureResolutionScale = SettingsManager.CurrentDevSettings.RenderScaleHUD;
    }

    /// <summary>
    /// Leaves auto-rotation on but allows only upright portrait.
    /// </summary>
    private void SetPortrait()
    {
        Screen.orientation = ScreenOrientation.AutoRotation;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToPortrait = true;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
    }

    /// <summary>
    /// Has an effect only while VR is on, and then allows only landscape-left rotation.
    /// </summary>
    private void SetLandscape()
    {
        if (CBDVRController.VRon)
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
        }
    }
    
    private void ChangeRenderScaleToMain()
    {
        XRSettings.eyeTextureResolutionScale = SettingsManager.CurrentDevSettings.RenderScale;
    }
    
    /// <summary>
    /// The same handler is registered for both states, so taps are handled whether the HUD is open
    /// or closed.
    /// </summary>
    private void SubscribeToStateManager()
    {
        StateManager.Instance.SubscribeToStateInputEvent<InputEventArgs>(InputType.Toggle, args =>
        {
                                        if(args.IsSpecialInput && args.SpecialUILayer != specialUILayer) return;
                                        OnTap();
                                   },
                                   "Default");

        StateManager.Instance.SubscribeToStateInputEvent<InputEventArgs>(InputType.Toggle, args =>
        {
            if(args.IsSpecialInput && args.SpecialUILayer != specialUILayer) return;
            OnTap();
            },
            "HUD");
            
    }

    /// <summary>
    /// Detaches the toggle handlers added in Awake so that those static events stop calling a
    /// destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        BackButtonController.ToggleHUDAction -= ToggleHUD;
        HandInputSelector.OnSettingsGesture -= ToggleHUD;
    }
}

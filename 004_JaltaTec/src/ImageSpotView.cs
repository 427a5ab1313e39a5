/*
 * Shows an ImageSpot's texture as a UI sprite on a panorama hotspot and reacts to pointer hover,
 * clicks and global select taps. The base Initialize must run before Configure, because Configure
 * uses the animation controller that Initialize creates. Configure builds the sprite, positions
 * the element and subscribes to Select input for the Default and HUD states. Hover enables the
 * graphic raycaster and brings the parent to the front; for a presenter it also sends SpotHoverIn
 * and SpotHoverOut events carrying SpotType 2 and the spot id. A click opens the hyperlink when
 * the spot is fully visible and otherwise fires the manual highlight, which SEHighlight can also
 * drive from outside.
 */
using System;
using System.Collections;
using AngleSharp;
using AngleSharp.Dom;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec.Pano;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;
using Networking;
using StateManager = JaltaTec.StateManager;

public class ImageSpotView : SceneElementView<ImageSpot, ImageSpotView>, IPointerClickHandler
{
	/// <summary>
	/// Animator trigger ids are hashed once, so each SetTrigger call avoids a string lookup.
	/// </summary>
	private static readonly int ManualHighlightHash = Animator.StringToHash("ManualHighlight");
	private static readonly int Normal = Animator.StringToHash("Normal");
	/// <summary>
	/// This is fixed to true, so OnPointerExit skips its animator reset and an exit on its own
	/// never drops a highlight.
	/// </summary>
	private static readonly bool _ignoreFocus = true;
	/// <summary>
	/// Seconds the pointer must stay over the spot before DelayedUnlockHyperlink_Callback marks it
	/// focused.
	/// </summary>
	private static float clickDelay = 1.5f;
	/// <summary>
	/// Resolved in Configure. Taps flagged as special input are handled only when they come from
	/// this layer.
	/// </summary>
	private int specialUILayer;
    [SerializeField]
    private Image spotIcon;
    [SerializeField]
    public BoxCollider imageCollider;
    [SerializeField]
    private GraphicRaycaster graphicRaycaster;
    [SerializeField]
    public Material GammaCorrectionMaterial;
    /// <summary>
    /// While true, OnPointerExit returns early, so leaving the icon for the image keeps the hover
    /// state. SEHighlight(false) clears it.
    /// </summary>
    public bool IsOverImage;
    /// <summary>
    /// Its alpha gates link opening. A link opens only at exactly 1, so a spot partway through a
    /// fade cannot be followed.
    /// </summary>
    public CanvasGroup CanvasGroupAlpha;

    private bool _isFocused;
    /// <summary>
    /// Set on pointer enter and cleared by the delayed callback, an exit, a tap or
    /// SEHighlight(false). The callback sets _isFocused only while this is still true.
    /// </summary>
    private bool _unlockUrlPending;
    private bool _subscribed;
    /// <summary>
    /// Set by SEHighlight(true). While set, pointer exits are ignored and the next click only
    /// clears the flag instead of opening the link.
    /// </summary>
    private bool _SEHighlight;

    private ImageSpot Spot
    {
        get => sceneElement;
        set => sceneElement = value;
    }

    /// <summary>
    /// Both link paths check this before calling OpenUrl.
    /// </summary>
    public bool hasLink => !StringExtensions.IsNullOrEmpty(Spot.Hyperlink);

    public string SpotId => Spot.Id;

    /// <summary>
    /// Static, so it applies to every ImageSpotView. While true, OnTap returns at once and select
    /// taps never reset the highlight.
    /// </summary>
    private static bool noTaps = true;
    /// <summary>
    /// Exits and taps that come within 0.25 s of this time leave the animator alone, so the gesture
    /// that caused a highlight does not cancel it.
    /// </summary>
    private float _lastManualHighlightTime = 0f;

    [SerializeField]
    private Image SpotImage;

    [SerializeField]
    private CanvasGroup imageCanvas;

    public void Configure(ImageSpot spot)
    {
        specialUILayer = LayerMask.NameToLayer("SpecialUIDragAndTap");
        // Clears any previously assigned material so the image draws with the default UI material.
        SpotImage.material = null;
        SubscribeToStateManager();
        Spot = spot;
        animationController.SetAsInitialized();

        // The sprite covers the whole texture with a bottom-left pivot; a 512x256 texture gives
        // Rect(0, 0, 512, 256).
        SpotImage.sprite = Sprite.Create(Spot.Image.Texture, new Rect(0.0f, 0.0f, Spot.Image.Texture.width, Spot.Image.Texture.height), Vector2.zero);

        // The image's own CanvasGroup is cached for TestImageVisibility.
        imageCanvas = SpotImage.gameObject.GetComponent<CanvasGroup>();

        // Spot must be set first, because the base SetTransform reads the element's scale factor
        // and position.
        SetTransform();
        // A custom icon replaces the prefab's default only when one is available.
        Sprite imageSpot = CustomContentManager.ImageSpot;
        if (!imageSpot.IsNull())
        {
            spotIcon.sprite = imageSpot;
        }
    }

    /// <summary>
    /// Clears any queued ManualHighlight trigger and sets Normal, so a pending highlight does not
    /// fire when the animator runs again.
    /// </summary>
    public void BeforeDisable()
    {
        animator.ResetTrigger(ManualHighlightHash);
        animator.SetTrigger(Normal);
    }

    /// <summary>
    /// Ends an outside highlight before notifying E_OnDisabled listeners.
    /// </summary>
    private void OnDisabled()
    {
        if (_SEHighlight)
        {
            SEHighlight(false);
        }

        e_onDisabled.InvokeIfNotNull(this);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        _unlockUrlPending = true;
        // Starts the focus delay. If the pointer exits first, _unlockUrlPending is cleared and the
        // callback does nothing.
        Invoke(nameof(DelayedUnlockHyperlink_Callback), clickDelay);

        // Lets UI elements inside the spot receive pointer events while it is hovered.
        graphicRaycaster.enabled = true;

        // Moving the parent to the end of its sibling list draws this spot above its siblings.
        transform.parent.SetAsLastSibling();

        // Only the presenter broadcasts hover. SpotType 2 marks the id as an image spot; info
        // spots send 1.
        if (SessionControllerBase.IsPresenter())
        {
            var content = new ExitGames.Client.Photon.Hashtable()
            {
                { "SpotType", 2 }, { "Id", Spot.Id }
            };
            NetClient.RaiseEvent(NetClient.Event.SpotHoverIn, content);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        // An outside highlight keeps the hover state until SEHighlight(false) is called.
        if (_SEHighlight)
        {
            return;
        }

        if (IsOverImage == true)
        {
            return;
        }

        _isFocused = false;

        _unlockUrlPending = false;

        if (!_ignoreFocus && Time.time - _lastManualHighlightTime > 0.25f)
        {
            animator.ResetTrigger(ManualHighlightHash);
            animator.SetTrigger(Normal);
        }

        // Pairs with SpotHoverIn and uses the same payload.
        if (SessionControllerBase.IsPresenter())
        {
            var content = new ExitGames.Client.Photon.Hashtable()
            {
                { "SpotType", 2 }, { "Id", Spot.Id }
            };
            NetClient.RaiseEvent(NetClient.Event.SpotHoverOut, content);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click during an outside highlight only clears the flag and leaves the animator as it
        // is.
        if(_SEHighlight)
        {
            _SEHighlight = false;
            return;
        }

        // Alpha is compared with exactly 1.0, so a fade in progress blocks the link and falls
        // through to the highlight.
        if (hasLink && CanvasGroupAlpha.alpha == 1.0)
        { 
            OpenUrl(Spot.Hyperlink);
            return;
        }

        // The timestamp feeds the 0.25 s guards in OnPointerExit and OnTap.
        animator.SetTrigger(ManualHighlightHash);
        _lastManualHighlightTime = Time.time;
    }

    /// <summary>
    /// Applies the same link check as a click, without the SEHighlight or highlight branches.
    /// </summary>
    public void TryOpenLink()
    {
        if (hasLink && CanvasGroupAlpha.alpha == 1.0)
        { 
            OpenUrl(Spot.Hyperlink);
        }
    }

    /// <summary>
    /// Runs clickDelay seconds after pointer enter through Invoke, and marks focus only if the
    /// pointer has not left in between.
    /// </summary>
    private void DelayedUnlockHyperlink_Callback()
    {
        if (_unlockUrlPending)
        {
            _unlockUrlPending = false;
            _isFocused = true;
        }
    }

    private void OpenUrl(string url)
    {
        if (!url.StartsWith("http://") && !url.StartsWith("https://"))
        {
            url = "https://" + url;
        }

        // Logs the URL with the current panorama id and the gallery id, which is null when no
        // gallery is selected.
        KafkaAPI.LogEvent(new KafkaEvents.SpotLinkUsed(url, ContentManager.Instance.SelectedPanoramic.Id, ContentManager.Instance.SelectedGallery?.Id));

        Application.OpenURL(url);
    }

    /// <summary>
    /// The same handler is registered for Select input in the Default and HUD states. _subscribed
    /// lets UnsubscribeFromStateManager skip views that were never configured.
    /// </summary>
    private void SubscribeToStateManager()
    {
        _subscribed = true;
        StateManager.Instance.SubscribeToStateInputEvent<InputEventArgs>(JaltaTec.InputType.Select, EnsureShouldReactToTap, new[] { "Default" });
        StateManager.Instance.SubscribeToStateInputEvent<InputEventArgs>(JaltaTec.InputType.Select, EnsureShouldReactToTap, new[] { "HUD" });
    }

    private void UnsubscribeFromStateManager()
    {
        if (!_subscribed)
        {
            return;
        }
        StateManager.Instance.UnsubscribeFromStateInputEvent<InputEventArgs>(JaltaTec.InputType.Select, EnsureShouldReactToTap, new[] { "Default" });
        StateManager.Instance.UnsubscribeFromStateInputEvent<InputEventArgs>(JaltaTec.InputType.Select, EnsureShouldReactToTap, new[] { "HUD" });
    }

    /// <summary>
    /// Ends any outside highlight and unsubscribes. An exception from either call is caught and
    /// ignored.
    /// </summary>
    void OnDestroy()
    {
        try
        {
            SEHighlight(false);
            UnsubscribeFromStateManager();
        }
        catch (Exception e)
        {
        }
    }

    private void EnsureShouldReactToTap(InputEventArgs args)
    {
        // Ordinary taps always pass. Special-input taps pass only when their layer matches
        // specialUILayer.
        if (args.IsSpecialInput && args.SpecialUILayer != specialUILayer)
        {
            return;
        }
        OnTap();
    }

    /// <summary>
    /// Reports visible only when the image's CanvasGroup is at full opacity; any alpha below 1
    /// returns false.
    /// </summary>
    private bool TestImageVisibility()
    {
        if (imageCanvas.alpha < 1.0f)
        {
            return false;
        }

        return true;
    }

    private void OnTap()
    {
        if(noTaps)
            return;

        // Resets only when more than 0.25 s have passed since the last manual highlight, so the
        // tap that caused the highlight does not undo it.
        if (Time.time - _lastManualHighlightTime > 0.25f)
        {
            _isFocused = false;
            _unlockUrlPending = false;

            if (Time.time - _lastManualHighlightTime > 0.25f)
            {
                animator.ResetTrigger(ManualHighlightHash);
                animator.SetTrigger(Normal);
                animator.SetTrigger(Normal);
            }
        }
    }

    /// <summary>
    /// True starts an outside highlight. False clears it and also resets focus, the pending unlock
    /// and IsOverImage, returning the spot fully to rest.
    /// </summary>
    public void SEHighlight(bool hover)
    {
        if (hover)
        {
            _SEHighlight = true;
            animator.SetTrigger(ManualHighlightHash);
            _lastManualHighlightTime = Time.time;
            return;
        }

        _SEHighlight = false;
        _isFocused = false;
        _unlockUrlPending = false;
        IsOverImage = false;

        animator.ResetTrigger(ManualHighlightHash);
        animator.SetTrigger(Normal);
    }
}

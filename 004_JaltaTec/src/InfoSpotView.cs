/*
 * Displays an InfoSpot on a panorama hotspot as a text label or, when its description contains an
 * HTML image, as a loaded picture. Initialize must run before Configure, because it finds the
 * label, background and RawImage that SetLabel lays out. Configure parses the description with
 * AngleSharp, takes the first link and image, and builds the label from the title and the
 * BBCode-converted body. Images come from a cache file in the gallery folder, or from a web
 * request that fills that cache. Hover, click, tap and SEHighlight handling mirror ImageSpotView,
 * but presenter hover events carry SpotType 1 and the link comes from the parsed href.
 */
using System;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Dom;
using Photon.Realtime;
using JaltaTec.Pano;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;
using System.Collections;
using Networking;
using StateManager = JaltaTec.StateManager;
using TextureLoader = JaltaTec.TextureLoader;

public class InfoSpotView : SceneElementView<InfoSpot, InfoSpotView>, IPointerClickHandler
{
    private bool followLinkOnQuit = true;


    private static readonly int ManualHighlightHash = Animator.StringToHash("ManualHighlight");
    private static readonly int Normal = Animator.StringToHash("Normal");
    private static readonly bool _ignoreFocus = true;
    [SerializeField]
    private Image SpotIcon;

    /// <summary>
    /// Title font size is 1.6 times the label's size, cast to int; a 20 pt label gives 32.
    /// </summary>
    private int titleSize;

    /// <summary>
    /// True when the parsed body has at least one child element.
    /// </summary>
    private bool containsHtml;

    /// <summary>
    /// True when an img was found. It switches the layout, hides the text label and decides which
    /// raycaster hover enables.
    /// </summary>
    private bool hasImage;
    /// <summary>
    /// Only GetLink sets this, so it shows whether the first a element has an href. It stays false
    /// for descriptions without a link.
    /// </summary>
    public bool hasLink { get; private set; }
    private string link;

    private IDocument document;

    private bool _isFocused;
    private bool _unlockUrlPending;
    /// <summary>
    /// While true, OnPointerExit returns early. InfoSpotHtmlImage sets it while the pointer is over
    /// the image.
    /// </summary>
    public bool IsOverInfoBox;
    private bool _SEHighlight;
    public CanvasGroup CanvasGroupAlpha;

    private InfoSpot Info
    {
        get => sceneElement;
        set => sceneElement = value;
    }

    public string SpotId => Info.Id;

    /// <summary>
    /// Assigned in Initialize from the InfoBox child; null until then.
    /// </summary>
    private Text infoLabel;
    private Image labelBackground;

    private RawImage htmlImage;

    private float _lastManualHighlightTime = 0f;

    public BoxCollider imageBoxCollider;
    public GraphicRaycaster graphicRaycaster;
    public BoxCollider textBoxCollider;
    public GraphicRaycaster textGraphicRaycaster;

    public void Configure(InfoSpot info)
    {
        specialUILayer = LayerMask.NameToLayer("SpecialUIDragAndTap");
        SubscribeToStateManager();
        Info = info;
        Sprite infoSpot = CustomContentManager.InfoSpot;
        if (!infoSpot.IsNull())
        {
            SpotIcon.sprite = infoSpot;
        }
        // infoLabel is assigned in Initialize, so that call must come first.
        titleSize = (int)(infoLabel.fontSize * 1.6f);

        animationController.SetAsInitialized();

        // The parsed document is kept for SetLabel, which searches it for link and image elements.
        document = GetDocument(info.Description).Result;
        containsHtml = ContainsHtml(document);

        // The transform is set first, then the label, which needs document and containsHtml from
        // above.
        SetTransform();
        SetLabel();
    }
    /// <summary>
    /// Only the first a element in the body is used, and an img inside it takes priority over its
    /// text. Without any a, the first img in the body is used. HTML with neither a nor img keeps
    /// the raw description, tags included.
    /// </summary>
    private void SetLabel()
    {
        string text = Info.Description;

        hasImage = false;
        if (containsHtml)
        {
            var linkElement = GetLinkElement(document.Body);
            if (linkElement != null)
            {
                link = GetLink(linkElement);

                var imageElement = GetImageElement(linkElement);
                if (imageElement != null)
                {
                    hasImage = true;
                    text = "";
                    DownloadImageFromSrc(imageElement);
                }
                else
                {
                    text = GetLinkText(linkElement);
                }
            }
            else
            {
                var imageElement = GetImageElement(document.Body);
                if (imageElement != null)
                {
                    hasImage = true;
                    text = "";
                    DownloadImageFromSrc(imageElement);
                }
            }
        }

        htmlImage.gameObject.SetActive(hasImage);

        // With BreakLines the text wraps; otherwise lines run past the label width.
        infoLabel.horizontalOverflow = Info.BreakLines ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
        // The title sits on the first line at titleSize, with the body below, and a null part
        // becomes empty. With titleSize 32 and title [b]Hi[/b], the first line is
        // <size=32><b>Hi</b></size>.
        infoLabel.text = string.Format(
            "<size={0}>{1}</size>\n{2}",
            titleSize,
            Info.Title != null ? BBCodeToRichText(Info.Title) : string.Empty,
            text != null ? BBCodeToRichText(text) : string.Empty
        );

        float maxWidth = 900f;
        float width = infoLabel.preferredWidth;

        // Divides the preferred width by 2, 3 and so on until it is at most 900. A 2000-wide line
        // gives 1000 at i=2, then about 667 at i=3, which ends the loop.
        if (Info.BreakLines)
        {
            int i = 2;
            while (width > maxWidth)
            {
                width = infoLabel.preferredWidth / i;
                i++;
            }
        }

        float height = infoLabel.preferredHeight;

        if (hasImage)
        {
            // Image extents are sizeDelta times local scale. On each axis the larger of the image
            // and text extents is kept.
            float imageWidth = htmlImage.rectTransform.sizeDelta.x * htmlImage.transform.localScale.x;
            float imageHeight = htmlImage.rectTransform.sizeDelta.y * htmlImage.transform.localScale.y;
            width = imageWidth > width ? imageWidth : width;
            height = imageHeight > height ? imageHeight : height;

            infoLabel.gameObject.SetActive(false);

            // The background is sized to half the extents plus 8, but is then hidden along with
            // the label.
            labelBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width / 2f + 8);
            labelBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height / 2f + 8);
            labelBackground.gameObject.SetActive(false);
        }
        else
        {
            // In the text case the label takes the measured size and the background gets half of
            // it plus 4; a 600x100 label gives a 304x54 background.
            infoLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            infoLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

            labelBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width / 2f + 4);
            labelBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height / 2f + 4);
        }
    }

    /// <summary>
    /// Maps [b], [i], [br] and [br/] in all-lower or all-upper case to Unity rich text. Mixed case
    /// such as [Br] is left unchanged.
    /// </summary>
    private string BBCodeToRichText(string text)
    {
        return text
            .Replace("[br/]", "\n")
            .Replace("[b]", "<b>")
            .Replace("[/b]", "</b>")
            .Replace("[BR/]", "\n")
            .Replace("[B]", "<b>")
            .Replace("[/B]", "</b>")
            .Replace("[i]", "<i>")
            .Replace("[/i]", "</i>")
            .Replace("[I]", "<i>")
            .Replace("[/I]", "</i>")
            .Replace("[br]", "\n")
            .Replace("[BR]", "\n");
    }

    private void OnDisabled()
    {
        if (_SEHighlight)
        {
            SEHighlight(false);
        }

        e_onDisabled.InvokeIfNotNull(this);
    }

    public override void Initialize()
    {
        base.Initialize();
        // If the prefab has no InfoBox child, Find returns null and the next calls throw. The
        // first Text and the first Image under InfoBox become the label and background; the first
        // RawImage anywhere under this object becomes the HTML image.
        var infoBox = transform.Find("InfoBox");
        infoLabel = infoBox.GetComponentInChildren<Text>();
        htmlImage = gameObject.GetComponentInChildren<RawImage>();
        labelBackground = infoBox.GetComponentInChildren<Image>();
    }

    private void DelayedUnlockHyperlink_Callback()
    {
        if (_unlockUrlPending)
        {
            _unlockUrlPending = false;
            _isFocused = true;
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        _unlockUrlPending = true;
        // Focus unlocks after 0.25 s here, compared with 1.5 s on the image spot.
        Invoke(nameof(DelayedUnlockHyperlink_Callback), 0.25f);

        // Only the raycaster for the content that is shown gets enabled: the image's or the
        // text's.
        if (hasImage)
        {
            graphicRaycaster.enabled = true;
        }
        else
        {
            textGraphicRaycaster.enabled = true;
        }

        transform.parent.SetAsLastSibling();

        // SpotType 1 marks an info spot in the presenter's hover event.
        if (SessionControllerBase.IsPresenter())
        {
            var content = new ExitGames.Client.Photon.Hashtable()
            {
                { "SpotType", 1 }, { "Id", Info.Id }
            };
            NetClient.RaiseEvent(NetClient.Event.SpotHoverIn, content);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        if (_SEHighlight)
        {
            return;
        }

        if (IsOverInfoBox == true)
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


        if (SessionControllerBase.IsPresenter())
        {
            var content = new ExitGames.Client.Photon.Hashtable()
            {
                { "SpotType", 1 }, { "Id", Info.Id }
            };
            NetClient.RaiseEvent(NetClient.Event.SpotHoverOut, content);
        }
    }

    /// <summary>
    /// Works like the image spot's SEHighlight, except that clearing leaves IsOverInfoBox
    /// untouched.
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

        animator.ResetTrigger(ManualHighlightHash);
        animator.SetTrigger(Normal);
    }

    /// <summary>
    /// Parses the text as HTML. Plain text becomes a text node, and tags become child elements of
    /// the body.
    /// </summary>
    private static async Task<IDocument> GetDocument(string text)
    {
        var context = BrowsingContext.New(Configuration.Default);
        return await context.OpenAsync(req => req.Content(text));
    }

    private static bool ContainsHtml(IDocument document)
    {
        // Plain text, or text with only BBCode brackets, has no child elements and returns false;
        // a single <b> returns true.
        if (document.Body.Children.Length > 0)
        {
            return true;
        }

        return false;
    }

    private IElement GetLinkElement(IElement element)
    {
        var linkElement = element.QuerySelector("a");
        if (linkElement != null)
        {
            return linkElement;
        }

        return null;
    }

    private IElement GetImageElement(IElement element)
    {
        var imageElement = element.QuerySelector("img");
        if (imageElement != null)
        {
            return imageElement;
        }

        return null;
    }

    /// <summary>
    /// Also sets hasLink. An a without href leaves link empty and hasLink false.
    /// </summary>
    private string GetLink(IElement linkElement)
    {
        if (linkElement.HasAttribute("href"))
        {
            hasLink = true;
            return linkElement.GetAttribute("href");
        }

        hasLink = false;
        return "";
    }

    /// <summary>
    /// Returns the element's full text content, or an empty string when HasTextNodes reports none.
    /// </summary>
    private string GetLinkText(IElement element)
    {
        if (element.HasTextNodes())
        {
            return element.TextContent;
        }

        return "";
    }

    private void DownloadImageFromSrc(IElement element)
    {
        if (element.HasAttribute("src"))
        {
            string mediaUrl = element.GetAttribute("src");

            // The cache path is the gallery folder, then the spot id, an underscore and the src
            // file name without its extension. A src ending in photo.png on spot s1 gives
            // s1_photo.
            var outputFilePath = Directories.USER_GALLERIES + ContentManager.Instance.SelectedGallery.Id + "/" + Info.Id + "_" + Path.GetFileNameWithoutExtension(mediaUrl);

            // A cached file is loaded locally. If loading throws, the file is deleted and the
            // image is downloaded again.
            if (File.Exists(outputFilePath))
            {
                try
                {
                    htmlImage.texture = TextureLoader.Instance.LoadTexture(outputFilePath, JaltaTec.Pano.FileSource.Local, false, FilterMode.Bilinear);
                    SetImageSize(element);
                    return;
                }
                catch (Exception e)
                {
                    File.Delete(outputFilePath);
                }
            }

            // The download runs as a coroutine on this component, so it stops if the object is
            // deactivated or destroyed.
            StartCoroutine(DownloadImage(mediaUrl, element, outputFilePath));
        }
    }

    private IEnumerator DownloadImage(string MediaUrl, IElement imageElement, string outputFilePath)
    {
        UnityWebRequest request = UnityWebRequestTexture.GetTexture(MediaUrl);
        yield return request.SendWebRequest();

        // Connection and protocol errors are only logged; no texture is set and nothing is cached.
        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.Log(request.error);
        }
        else
        {
            htmlImage.texture = ((DownloadHandlerTexture)request.downloadHandler).texture;

            // The raw downloaded bytes become the cache file that DownloadImageFromSrc reads next
            // time.
            byte[] results = request.downloadHandler.data;

            File.WriteAllBytes(outputFilePath, results);

            SetImageSize(imageElement);
        }
    }

    /// <summary>
    /// Starts from the texture's native size, then applies the width and height attributes when
    /// present. A value that fails to parse becomes 0. For example, width 200 on a 400x300 texture
    /// gives 200x300.
    /// </summary>
    private void SetImageSize(IElement element)
    {
        htmlImage.SetNativeSize();

        if (element.HasAttribute("width"))
        {
            float.TryParse(element.GetAttribute("width"), out var width);
            htmlImage.rectTransform.sizeDelta = new Vector2(width, htmlImage.rectTransform.sizeDelta.y);
        }

        if (element.HasAttribute("height"))
        {
            float.TryParse(element.GetAttribute("height"), out var height);
            htmlImage.rectTransform.sizeDelta = new Vector2(htmlImage.rectTransform.sizeDelta.x, height);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(_SEHighlight)
        {
            _SEHighlight = false;
            return;
        }

        // Alpha must be exactly 1.0 for the link to open; otherwise the click falls through to the
        // highlight.
        if (hasLink && CanvasGroupAlpha.alpha == 1.0)
        { 
            OpenUrl();
            return;
        }

        animator.SetTrigger(ManualHighlightHash);
        _lastManualHighlightTime = Time.time;
    }

    /// <summary>
    /// Registers the same Default and HUD Select subscriptions as the image spot.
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
    void OnDestroy()
    {
        UnsubscribeFromStateManager();
    }
    private int specialUILayer;
    private bool _subscribed;
    private bool clickOpen;

    private void EnsureShouldReactToTap(InputEventArgs args)
    {
        if (args.IsSpecialInput && args.SpecialUILayer != specialUILayer)
        {
            return;
        }
        OnTap();
    }

    /// <summary>
    /// No noTaps gate applies here. Each select tap that comes more than 0.25 s after a manual
    /// highlight clears focus and returns the animator to Normal.
    /// </summary>
    private void OnTap()
    {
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
    /// Opens the href from the first link, adding a scheme and logging use the same way as the
    /// image spot.
    /// </summary>
    private void OpenUrl()
    {
        var url = link;
        if (!url.StartsWith("http://") && !url.StartsWith("https://"))
        {
            url = "https://" + url;
        }

        KafkaAPI.LogEvent(new KafkaEvents.SpotLinkUsed(url, ContentManager.Instance.SelectedPanoramic.Id, ContentManager.Instance.SelectedGallery?.Id));

        Application.OpenURL(url);
    }
}

/*
 * Drives the on-screen marker for one Warp. It picks the marker sprite, sizes and truncates the
 * name label, and calls the owner's click callback when the warp is used by click or by a filled
 * gaze progress bar. Initialize caches the child components and hooks both triggers, so it must
 * run before Configure, SetLabel or any hover handler. Sprites from Resources are cached in static
 * fields shared by every instance. Hovering fades the name panel in or out and, for a session
 * presenter, broadcasts the hovered warp's Id over the network client.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JaltaTec.Pano
{
    using Resources = UnityEngine.Resources;
    public class WarpViewObject : SceneElementView<Warp, WarpViewObject>
    {
        public event Action<Warp> E_OnWarpClicked;
        public static event Action<WarpUseType> E_OnAnyWarpUsed;

        /// <summary>
        /// The load flags turn true only when a sprite was found, so a missing resource is looked
        /// up again on every Configure.
        /// </summary>
        [SerializeField] Image WarpImage;

        private static bool _loadedExitWarpSprite = false;
        private static bool _loadedWarp2Sprite = false;
        private static Sprite _exitWarpSprite = null;
        private static Sprite _warp2Sprite = null;
        private CanvasGroup canvasGroup;
        private Button mainButton;
        private Text nameLabel;
        private Image labelBackground;
        private Image labelBackgroundCone;
        private ImageFillProgressor imageFillProgressor;

        Warp Warp { get => sceneElement; set => sceneElement = value; }
        /// <summary>
        /// A warp counts as usable when it has a destination panorama, or when its type is Social
        /// or Exit, which need none.
        /// </summary>
        bool IsWarpActive
        {
            get => Warp.DestinationPanoramic != null || Warp.WarpDestinationType == WarpDestinationType.Social || Warp.WarpDestinationType == WarpDestinationType.Exit;
        }

        public void Configure(Warp warp, Action<Warp> e_onWarpClicked)
        {
            if (_loadedExitWarpSprite == false)
                TryLoadExitWarpSprite();

            if (_loadedWarp2Sprite == false)
                TryLoadWarp2Sprite();

            Warp = warp;
            E_OnWarpClicked = e_onWarpClicked;
            var loadedSpecializedWarpVisual = false;
            // Sprite precedence: the exit sprite for Exit warps, else for a styled warp the custom
            // Warp2 sprite when the style equals its Id, else the bundled warp2 sprite. A custom
            // Warp sprite then replaces any of these except the custom Warp2 sprite, even for Exit
            // warps.
            if (warp.WarpDestinationType == WarpDestinationType.Exit && _loadedExitWarpSprite)
            {
                WarpImage.sprite = _exitWarpSprite;
            }
            else if (!warp.Style.IsNullOrEmpty())
            {
                if (warp.Style == CustomContentManager.GlobalSettingsInfo.Warp2?.Id && !CustomContentManager.Warp2.IsNull())
                {
                    loadedSpecializedWarpVisual = true;
                    WarpImage.sprite = CustomContentManager.Warp2;
                }
                else if (_loadedWarp2Sprite)
                {
                    WarpImage.sprite = _warp2Sprite;
                }
            }

            var warpSprite = CustomContentManager.Warp;
            if (!loadedSpecializedWarpVisual && !warpSprite.IsNull())
                WarpImage.sprite = warpSprite;

            // SetLabel and SetTransform read the warp assigned above, so Warp must be set before
            // these calls.
            animationController.SetAsInitialized();
            SetLabel();
            SetTransform();
        }

        /// <summary>
        /// Replaces the warp only; sprite and label keep showing the previous one until Configure
        /// runs again.
        /// </summary>
        public void UpdateWarpInfo(Warp warp)
        {
            Warp = warp;
        }

        private void TryLoadExitWarpSprite()
        {
            try
            {
                _exitWarpSprite = Resources.Load<Sprite>("Icons/exit_warp");
                if (_exitWarpSprite != null)
                {
                    _loadedExitWarpSprite = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void TryLoadWarp2Sprite()
        {
            try
            {
                _warp2Sprite = Resources.Load<Sprite>("Icons/zmiana");
                if (!_warp2Sprite.IsNull())
                {
                    _loadedWarp2Sprite = true;
                }
            }
            catch (Exception)
            {
            }
        }

        public override void Clear()
        {
            base.Clear();
            Warp = null;
            E_OnWarpClicked = null;
            imageFillProgressor.ClearProgress();
        }

        void SetLabel()
        {
            // An inactive warp shows "Requires " plus its DestinationId, which is never empty, so
            // the panel is hidden only when an active warp has an empty name.
            var text = IsWarpActive ? Warp.Name : "Requires " + Warp.DestinationId;
            if (string.IsNullOrEmpty(text))
            {
                nameLabel.transform.parent.gameObject.SetActive(false);
                return;
            }
            nameLabel.transform.parent.gameObject.SetActive(true);

            nameLabel.text = text;

            // Each pass removes five characters and appends "...", shrinking the text by two.
            // "Lobby Entrance" (14) becomes "Lobby Ent..." (12), then "Lobby E..." (10). If the
            // text is under six characters and still too wide, an exception is thrown.
            while (nameLabel.preferredWidth > nameLabel.rectTransform.rect.width)
            {
                if (text.Length >= 6)
                {
                    text = text.Remove(text.Length - 5, 5);
                    text = text.Insert(text.Length, "...");
                    nameLabel.text = text;
                }
                else
                    throw new Exception(string.Format("Invalid {0} label length", typeof(WarpViewObject)));
            }

            // The background gets half the label's preferred width plus 6, clamped to the label
            // rect width plus 6. A preferred width of 200 in a 150-wide label gives 106.
            var backgroundNewWidth = string.IsNullOrEmpty(nameLabel.text) ? 0 : nameLabel.preferredWidth * 0.5f + 6;
            backgroundNewWidth = Mathf.Clamp(backgroundNewWidth, 0, nameLabel.rectTransform.rect.width + 6);
            labelBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, backgroundNewWidth);
        }

        public void UpdateState()
        {
            if (IsWarpActive)
            {
                Activate();
                return;
            }
            Deactivate();
        }

        private void UseWarp(WarpUseType warpUseType)
        {
            if (!IsWarpActive)
            {
                return;
            }

            // For Gallery and Remote warps IsWarpActive has already required a destination, so
            // DestinationPanoramic.Id can be read. A fresh copy replaces it only when the gallery
            // library returns one.
            if (ContentManager.Instance.SelectedGallery != null && ContentManager.Instance.SelectedGallery.GalleryUpdatedWhenInView)
            {
                if (Warp.WarpDestinationType == WarpDestinationType.Gallery || Warp.WarpDestinationType == WarpDestinationType.Remote)
                {
                    PanoramicContent p = ContentManager.Instance.GetFreshPanoramicContentFromGalleryLibrary(Warp.DestinationPanoramic.Id);
                    if (p != null)
                        Warp.DestinationPanoramic = p;
                }
            }

            // The static any-warp event fires before this warp's own callback, and both fire for
            // each use type.
            E_OnAnyWarpUsed.InvokeIfNotNull(warpUseType);
            E_OnWarpClicked.InvokeIfNotNull(Warp);

            // Only Social warps have their gaze fill reset after use.
            if (Warp.WarpDestinationType == WarpDestinationType.Social)
            {
                imageFillProgressor.ClearProgress();
            }
        }

        public void Activate()
        {
            imageFillProgressor.SetActive(true, false);
            canvasGroup.interactable = true;
        }

        public void Deactivate()
        {
            imageFillProgressor.SetActive(false, false);
            canvasGroup.interactable = false;
        }

        public override void Disable()
        {
            canvasGroup.interactable = false;
            base.Disable();
            Deactivate();
        }

        void OnDisabled()
        {
            e_onDisabled.InvokeIfNotNull(this);
        }

        public override void SetObjectActive(bool active)
        {
            // Each time the marker is shown, the name panel starts fully transparent at once,
            // whatever its earlier hover state.
            base.SetObjectActive(active);
            if (active == true)
                SetNamePanelVisibility(0, 0);
        }

        public override void Initialize()
        {
            base.Initialize();

            canvasGroup = GetComponentInChildren<CanvasGroup>();
            mainButton = GetComponentInChildren<Button>();
            nameLabel = GetComponentInChildren<Text>();
            // Expects a child named "Label" whose first Image is the background and whose first
            // child carries the cone Image; if they are missing, these lookups throw.
            labelBackground = transform.Find("Label").GetComponentInChildren<Image>();
            labelBackgroundCone = labelBackground.transform.GetChild(0).GetComponent<Image>();
            imageFillProgressor = GetComponentInChildren<ImageFillProgressor>();
            // Gaze completion and button click both go through UseWarp, so both paths share its
            // active check and gallery refresh and differ only in the reported use type.
            imageFillProgressor.E_OnProgressFilled += () => UseWarp(WarpUseType.Gaze);
            mainButton.onClick.AddListener(() => UseWarp(WarpUseType.Click));
            SetNamePanelVisibility(0f, 0f);
        }

        void SetNamePanelVisibility(float value, float duration)
        {
            // The last CrossFadeAlpha argument makes the fade ignore Time.timeScale, so the panel
            // still fades while the game is paused.
            nameLabel.CrossFadeAlpha(value, duration, true);
            labelBackground.CrossFadeAlpha(value, duration, true);
            labelBackgroundCone.CrossFadeAlpha(value, duration, true);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            SetNamePanelVisibility(1f, 0.4f);
            // Moving the parent to the end of its siblings makes Unity UI draw this marker over
            // the other markers while hovered.
            transform.parent.SetAsLastSibling();
            if (Networking.SessionControllerBase.IsPresenter())
            {
                // Hover-in and hover-out send the same payload, the spot type and the warp Id, and
                // differ only in the event code.
                var Event = new ExitGames.Client.Photon.Hashtable{
                    { "SpotType", (int)MultiplayerMessageType.Warp},
                    { "Id", Warp.Id}
                };
                NetClient.RaiseEvent(NetClient.Event.SpotHoverIn, Event);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            SetNamePanelVisibility(0, 0.4f);
            if (Networking.SessionControllerBase.IsPresenter())
            {
                var Event = new ExitGames.Client.Photon.Hashtable{
                    { "SpotType", (int)MultiplayerMessageType.Warp},
                    { "Id", Warp.Id}
                };
                NetClient.RaiseEvent(NetClient.Event.SpotHoverOut, Event);
            }
        }
    }
}

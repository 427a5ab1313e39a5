/*
 * A UI tile that shows one viewable item. It shows a thumbnail, a name, a select button and an
 * optional removal button. Tiles are created from prefabs cached in a static map keyed by viewable
 * type and loaded on first use. Configure fills the tile from an IViewable, and lock flags decide
 * whether its button is interactive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

namespace JaltaTec.Pano
{
    using Resources = UnityEngine.Resources;
    public class ViewableObject : MonoBehaviour
    {
        public Image Thumbnail;
        public Button Button;
        public Button RemovalButton;
        public Animator Animator;
        public Text NameLabel;
        private Sprite thumbnailSprite;
        public event Action E_OnSelected;
        public event Action E_Remove;

        public ViewableSource ContentSource { get; private set; }

        public ViewableLocks Locks { get; protected set; }

        /// <summary>
        /// Shared by all tiles and filled once by InitializePrefabs.
        /// </summary>
        private static Dictionary<ViewableType, GameObject> viewablesByType = new Dictionary<ViewableType, GameObject>();
        private static readonly string PANO_VIEWABLE_RESOURCE = "Viewables/PanoViewObject";
        private static readonly string nonVR_PANO_VIEWABLE_RESOURCE = "Viewables/PanoViewObjectNonVR";
        private static readonly string GALLERY_VIEWABLE_RESOURCE = "Viewables/GalleryViewObject";
        private static readonly string nonVR_GALLERY_VIEWABLE_RESOURCE = "Viewables/GalleryViewObjectNonVR";
        private static readonly string PROJECT_VIEWABLE_RESOURCE = "Viewables/ProjectViewObject";

        private static bool arePrefabsInitialized = false;
        /// <summary>
        /// Only the non-VR pano and gallery prefabs and the project prefab are loaded. The flag
        /// keeps Add from running twice with duplicate keys.
        /// </summary>
        private static void InitializePrefabs()
        {
            var panoPrefab = Resources.Load<GameObject>(nonVR_PANO_VIEWABLE_RESOURCE);
            var galleryPrefab = Resources.Load<GameObject>(nonVR_GALLERY_VIEWABLE_RESOURCE);
            var projectPrefab = Resources.Load<GameObject>(PROJECT_VIEWABLE_RESOURCE);

            viewablesByType.Add(ViewableType.Pano, panoPrefab);
            viewablesByType.Add(ViewableType.Gallery, galleryPrefab);
            viewablesByType.Add(ViewableType.Project, projectPrefab);

            arePrefabsInitialized = true;
        }

        public void Configure(IViewable viewable)
        {
            // The sprite is created here and owned by this tile, which destroys it in OnDestroy.
            thumbnailSprite = viewable.Thumbnail.Texture.GetSprite();
            Thumbnail.sprite = thumbnailSprite;
            NameLabel.text = viewable.Name;

            var viewableContent = viewable as ViewableContent;
            if (viewableContent != null)
            {
                ContentSource = viewableContent.Source;
            }

            // Predefined content can never be removed. A viewable that is not ViewableContent
            // depends only on IsRemovable.
            SetRemovability(viewable.IsRemovable && (viewableContent == null || viewableContent.Source != ViewableSource.PREDEFINED));

            // Only GIF thumbnails with more than two textures get a GifAnimator. It is added in a
            // disabled state before Animate is called.
            if(viewable.Thumbnail.Mime == "image/gif" && viewable.Thumbnail.Textures.Length > 2) {
                var animator = Thumbnail.gameObject.AddComponent<GifAnimator>();
                animator.enabled = false;
                animator.Animate(viewable.Thumbnail, Thumbnail);
            }
        }

        public void SetRemovability(bool isRemovable)
        {
            RemovalButton.gameObject.SetActive(isRemovable);
        }

        public virtual void SetActive(bool active)
        {
            Button.interactable = active;
        }

        /// <summary>
        /// Locks are bit flags. Example: after Lock(A), Lock(B) and RemoveLock(A), flag B remains
        /// and the button stays non-interactive until B is removed too.
        /// </summary>
        public void Lock(ViewableLocks locks)
        {
            Locks |= locks;
            SetActive(Locks == ViewableLocks.None);
        }
        
        public void RemoveLock(ViewableLocks locks)
        {
            Locks &= ~locks;
            SetActive(Locks == ViewableLocks.None);
        }

        /// <summary>
        /// A type with no cached prefab causes a lookup exception from the dictionary.
        /// </summary>
        public static ViewableObject CreateFromPrefab(ViewableType type)
        {
            if(!arePrefabsInitialized)
            {
                InitializePrefabs();
            }

            return Instantiate(viewablesByType[type]).GetComponent<ViewableObject>();
        }

        private void Start()
        {
            // Listeners are added in Start, so clicks do nothing before the tile's first frame.
            Button.onClick.AddListener(() => { if (E_OnSelected != null) E_OnSelected(); });
            RemovalButton.onClick.AddListener(() => E_Remove.InvokeIfNotNull());
        }

        private void OnDestroy()
        {
            Destroy(thumbnailSprite);
        }
    }
}

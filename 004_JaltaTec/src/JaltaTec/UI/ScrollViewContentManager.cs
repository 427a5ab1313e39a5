/*
 * Lays out RectTransform items as a grid of equal cells inside the RectTransform this component
 * sits on, growing that rect along the scrolling axis as items are added. On first use
 * TryInitialize records the rect's starting size and derives one cell size that fits LinesPerView
 * lines of ElementsPerLine items into it. Each item is reparented, anchored at the top-left corner
 * and placed by its list index; inserts and removals reposition every item from the changed index
 * onward. In Vertical mode a line is a row filled left to right; in Horizontal mode a line is a
 * column filled top to bottom.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static JaltaTec.Pano.BorrowedUtils;

namespace JaltaTec.UI
{
    public class ScrollViewContentManager : MonoBehaviour
    {
        #region Vars
        /// <summary>
        /// Number of lines the current items need, rounded up: 5 items at 2 per line give 3.
        /// </summary>
        public int LineCount
        {
            get => Mathf.CeilToInt(l_contents.Count / (float)ElementsPerLine);
        }

        // Public
        [Header("Settings")]
        public int ElementsPerLine = 1;
        public float LinesPerView = 1;
        public Vector2 Spacing = new Vector2(3, 3);
        public float PaddingLeft = 10;
        public float PaddingRight = 10;
        public float PaddingTop = 10;
        public float PaddingBottom = 10;
        public Scrollbar ScrollViewScrollbar;
        public ScrollRect ScrollRect;
        /// <summary>
        /// Current normalized scroll position, horizontal then vertical, as passed to the
        /// ScrollRect's change listeners.
        /// </summary>
        public Vector2 ScrollRectPosition
        {
            get => new Vector2(ScrollRect.horizontalNormalizedPosition, ScrollRect.verticalNormalizedPosition);
        }

        public OrientationMode Orientation;
        public bool CenterElements;

        // Private
        private List<RectTransform> l_contents = new List<RectTransform>();
        /// <summary>
        /// The rect this component is on; assigned by InitializeComponents and resized to fit all
        /// lines.
        /// </summary>
        private RectTransform contentViewer;
        /// <summary>
        /// Size of contentViewer read on first initialization, before any resizing; the cell size
        /// and every reset go back to it.
        /// </summary>
        private Vector2 initialContentViewerSize;
        /// <summary>
        /// Size of one cell, shared by every item; computed by CalculateContentSize.
        /// </summary>
        private Vector2 contentSize;
        /// <summary>
        /// Cleared only by Reset; while set, TryInitialize keeps the recorded size and cell size.
        /// </summary>
        private bool isInitialized;
        #endregion

        // ---------------------
        // Public
        // ---------------------    
        public void Reset()
        {
            // The viewer is set back to its initial size and the flag cleared, so TryInitialize
            // reads that size again and recomputes the cell size; then the viewer is resized and
            // every item is placed again.
            if (isInitialized)
            {
                // Guarded because contentViewer is only assigned once initialization has run.
                contentViewer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, initialContentViewerSize.x);
                contentViewer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialContentViewerSize.y);
            }
            isInitialized = false;
            TryInitialize();
            if (l_contents.Count > 0)
            {
                // With no items the viewer keeps the restored initial size instead of a size
                // computed for zero lines.
                CalculateContentViewerSize();
            }
            UpdateContentsFromIndex(0);
        }

        public void ClearContent(System.Action<GameObject> destroyFunciton = null)
        {
            // Returning on empty also means contentViewer is only used below after an add has
            // initialized it.
            if (l_contents.Count == 0) return;

            if (destroyFunciton == null)
            {
                // The default removal is Unity's Object.Destroy; a caller can pass its own
                // function instead.
                destroyFunciton = Destroy;
            }

            for (int i = 0; i < l_contents.Count; i++)
            {
                RectTransform content = l_contents[i];

                if (!content.IsNull())
                {
                    destroyFunciton(content.gameObject);
                }
            }
            l_contents.Clear();

            // Restore content viewer to initial size
            contentViewer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, initialContentViewerSize.x);
            contentViewer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialContentViewerSize.y);

            // Reset position
            if (Orientation == OrientationMode.Vertical)
            {
                // Scrolls back to the start by zeroing the viewer's local position on the
                // scrolling axis only.
                contentViewer.localPosition = new Vector3(contentViewer.localPosition.x, 0, contentViewer.localPosition.z);
            }
            else
            {
                contentViewer.localPosition = new Vector3(0, contentViewer.localPosition.y, contentViewer.localPosition.z);
            }

            if (!ScrollRect.IsNull())
            {
                // Stops any remaining scroll inertia so the cleared view does not keep moving.
                ScrollRect.velocity = Vector2.zero;
            }

            if (!ScrollViewScrollbar.IsNull())
            {
                ScrollViewScrollbar.value = 1;
            }
        }

        public void AddContent(List<GameObject> contents)
        {
            foreach (var item in contents)
            {
                AddContent(item);
            }
        }
        public void AddContent(List<RectTransform> contents)
        {
            foreach (var item in contents)
            {
                AddContent(item);
            }
        }
        public void AddContent(GameObject newContent)
        {
            var goRect = newContent.GetComponent<RectTransform>();
            AddContent(goRect);
        }
        public void AddContent(MonoBehaviour monobehaviour)
        {
            var goRect = monobehaviour.GetComponent<RectTransform>();
            AddContent(goRect);
        }

        public void InsertContent(MonoBehaviour monoBehaviour, int index)
        {
            // An index past the end appends; items from index onward move down one slot.
            if (index > l_contents.Count)
            {
                index = l_contents.Count;
            }
            RectTransform rect = monoBehaviour.GetComponent<RectTransform>();

            TryInitialize();

            // Insert at index
            l_contents.Insert(index, rect);

            // This also positions the new item, but InitializeContent below resets its position
            // and anchors, so it is placed again afterwards.
            UpdateContentsFromIndex(index);
            CalculateContentViewerSize();
            InitializeContent(rect);
            SetContentPositions(rect, index);
        }

        public void RemoveContent(RectTransform content)
        {
            // Save index
            int i = l_contents.IndexOf(content);

            // Remove content
            l_contents.Remove(content);

            // Destroy item group
            Destroy(content.gameObject);

            // Update all elements after index (none when the content was not in the view: -1)
            if (i >= 0 && i < l_contents.Count)
            {
                UpdateContentsFromIndex(i);
            }
            CalculateContentViewerSize();
        }

        public void RemoveContent(MonoBehaviour contentObject)
        {
            var goRect = contentObject.GetComponent<RectTransform>();
            RemoveContent(goRect);
        }

        public void WipeContent()
        {
            // Iterates over a copy because RemoveContent removes from l_contents while the loop
            // runs.
            var contentsSnapshot = l_contents.ToArray();
            for (int i = 0; i < contentsSnapshot.Length; i++)
            {
                Pano.ViewableObject content = contentsSnapshot[i].GetComponent<Pano.ViewableObject>();
                // Items whose ViewableObject source is Video are kept; all others are removed and
                // destroyed, and the kept items close up the gaps in order.
                if (content != null && content.ContentSource == ViewableSource.Video)
                {
                    continue;
                }
                else
                {
                    RemoveContent(contentsSnapshot[i]);
                }
            }
        }

        // ---------------------
        // Private
        // ---------------------
        private void UpdateContentsFromIndex(int startingIndex)
        {
            for (int i = startingIndex; i < l_contents.Count; i++)
            {
                SetContentPositions(l_contents[i], i);
            }
        }

        public void AddContent(RectTransform newContent)
        {
            // The object is activated even when it is already in the list, in which case nothing
            // else changes.
            newContent.gameObject.SetActive(true);

            if (l_contents.Contains(newContent))
            {
                return;
            }

            // Initializing before the first add captures the starting size before
            // CalculateContentViewerSize grows the viewer.
            TryInitialize();

            // Add to the list
            l_contents.Add(newContent);

            // The viewer is resized with the new item already counted.
            CalculateContentViewerSize();
            InitializeContent(newContent);
            // Placement must follow InitializeContent, since anchoredPosition is measured from the
            // anchors set there.
            SetContentPositions(newContent, l_contents.Count - 1);
        }

        private void InitializeContent(RectTransform content)
        {
            // Parent to the contents viewer
            content.SetParent(contentViewer);

            // Reset position, scale and rotation
            content.localPosition = Vector3.zero;
            content.localScale = Vector3.one;
            content.localRotation = Quaternion.identity;

            // Set the anchors so it automatically resizes
            // (sets them to top, center)
            content.anchorMin = Vector2.up;
            // Anchoring at (0,1) makes anchoredPosition relative to the viewer's top-left corner,
            // so y goes negative downwards.
            content.anchorMax = Vector2.up;

            content.pivot = new Vector2(0.5f, 0.5f);
        }

        private void SetContentPositions(RectTransform newContent, int i_content)
        {
            int lineNumber = i_content / ElementsPerLine;
            int elemNumber = i_content % ElementsPerLine;

            Vector2 newPosition = Vector2.zero;
            switch (Orientation)
            {
                case OrientationMode.Horizontal:
                    if (CenterElements)
                    {
                        newPosition = new Vector2(
                            PaddingLeft + (contentSize.x * lineNumber) + (Spacing.x * (lineNumber + 1)),
                            -PaddingTop - (contentSize.y * (elemNumber + 1) + (Spacing.y * (elemNumber + 1))));
                    }
                    else
                    {
                        newPosition = new Vector2(
                            PaddingLeft + ((contentSize.x + Spacing.x) * (lineNumber)),
                            -PaddingTop - (contentSize.y + (contentSize.y + Spacing.y) * elemNumber));
                    }
                    break;
                case OrientationMode.Vertical:
                    // Centered layouts put one spacing before the first slot and line as well as
                    // between them, matching the two extra spacings CalculateContentSize removes.
                    if (CenterElements)
                    {
                        newPosition = new Vector2(
                            PaddingLeft + (contentSize.x * elemNumber) + (Spacing.x * (elemNumber + 1)),
                            -PaddingTop - (contentSize.y * (lineNumber + 1) + (Spacing.y * (lineNumber + 1))));
                    }
                    else
                    {
                        // With a 138.5 by 88.5 cell, paddings of 10 and spacing 3, index 3 at 2
                        // per line gives x = 10 + 141.5 = 151.5 and y = -10 - (88.5 + 91.5) =
                        // -190, the cell's bottom-left corner.
                        newPosition = new Vector2(
                            PaddingLeft + ((contentSize.x + Spacing.x) * (elemNumber)),
                            -PaddingTop - (contentSize.y + (contentSize.y + Spacing.y) * lineNumber));
                    }
                    break;
                default:
                    break;
            }

            // Every item is forced to the shared cell size.
            newContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentSize.x);
            newContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentSize.y);

            // Shifts from the bottom-left corner to the cell centre because the pivot is centred;
            // the example above ends at (220.75, -145.75).
            newPosition = new Vector2(newPosition.x + (contentSize.x * 0.5f), newPosition.y + (contentSize.y * 0.5f));

            newContent.anchoredPosition = newPosition;
        }

        private void CalculateContentSize()
        {
            // Gaps between lines and between slots; LinesPerView is truncated here but divided in
            // full below, so 2.5 lines count one gap.
            int linesMinus1 = Mathf.Clamp((int)LinesPerView - 1, 0, int.MaxValue);
            int elemMinus1 = Mathf.Clamp(ElementsPerLine - 1, 0, int.MaxValue);

            switch (Orientation)
            {
                case OrientationMode.Horizontal:
                    contentSize = new Vector2(
                        // X
                        (initialContentViewerSize.x - PaddingLeft - PaddingRight - (Spacing.x * (linesMinus1 + (CenterElements ? 2 : 0)))) / LinesPerView,
                        // Y
                        (initialContentViewerSize.y - PaddingTop - PaddingBottom - (Spacing.y * (elemMinus1 + (CenterElements ? 2 : 0)))) / ElementsPerLine);

                    // If the space left for the lines is zero or negative, the cell becomes
                    // square, using its height.
                    if (contentSize.x <= 0)
                    {
                        contentSize.x = contentSize.y;
                    }
                    break;
                case OrientationMode.Vertical:
                    // Example: a 300 by 200 viewer with paddings of 10, spacing 3, 2 per line and
                    // 2 lines per view gives (300-20-3)/2 = 138.5 by (200-20-3)/2 = 88.5.
                    contentSize = new Vector2(
                        // X
                        (initialContentViewerSize.x - PaddingLeft - PaddingRight - (Spacing.x * (elemMinus1 + (CenterElements ? 2 : 0)))) / ElementsPerLine,
                        // Y
                        (initialContentViewerSize.y - PaddingTop - PaddingBottom - (Spacing.y * (linesMinus1 + (CenterElements ? 2 : 0)))) / LinesPerView);

                    // Same fallback as the horizontal case, using the cell width.
                    if (contentSize.y <= 0)
                    {
                        contentSize.y = contentSize.x;
                    }
                    break;
                default:
                    break;
            }
        }

        private void CalculateContentViewerSize()
        {
            float viewerRectSize = 0;
            // Rounds up so a partly filled line still takes space.
            int lines = Mathf.CeilToInt(l_contents.Count / (float)ElementsPerLine);

            switch (Orientation)
            {
                case OrientationMode.Horizontal:
                    // Calculate size
                    viewerRectSize = (contentSize.x * lines) + (Spacing.x * (lines - (CenterElements ? -1 : 1))) + PaddingLeft + PaddingRight;

                    // Resize horizontally
                    contentViewer.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, viewerRectSize);

                    // Update position
                    ScrollRect.onValueChanged.Invoke(ScrollRectPosition);
                    break;
                case OrientationMode.Vertical:
                    // The bottom padding is overwritten with one cell height, leaving that much
                    // room below the last line; the field keeps this value afterwards.
                    PaddingBottom = contentSize.y;
                    // Calculate size
                    viewerRectSize = (contentSize.y * lines) + (Spacing.y * (lines - (CenterElements ? -1 : 1))) + PaddingTop + PaddingBottom;

                    // Resize vertically
                    Debug.Log("ViewerRect size: " + viewerRectSize.ToString());
                    // With the example cell and 5 items, 3 lines give 88.5*3 + 3*2 + 10 + 88.5 =
                    // 370.
                    contentViewer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, viewerRectSize);

                    // Update position
                    ScrollRect.onValueChanged.Invoke(ScrollRectPosition);
                    break;
                default:
                    break;
            }
        }

        private void TryInitialize()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;
            // InitializeComponents must run first, since CalculateContentSize reads the size it
            // records.
            InitializeComponents();
            CalculateContentSize();
        }
        private void InitializeComponents()
        {
            contentViewer = GetComponent<RectTransform>();
            // rect.size is the current laid-out size, so the viewer must still have its starting
            // size when the first item arrives.
            initialContentViewerSize = contentViewer.rect.size;
        }
    }
}

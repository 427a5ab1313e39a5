using JaltaTec;
using JaltaTec.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ScrollView
{

    /// <summary>
    /// Caches the page count and starting scroll position of a ScrollViewContentManager's content
    /// along its orientation. Call Update again after the viewport or content is resized.
    /// </summary>
    public class PageInfo
    {
        // Normalized values are calculated based on viewport size growth.
        // m_normalizedPageSize represents size of one scrollView page in scrollview space.
        private float m_normalizedPageSize;
        // m_normalized_paddingSize represents size of padding between pages.
        private float m_normalized_paddingSize;

        private ScrollRect m_scrollRect;
        private RectTransform m_contentRectTransform;
        private RectTransform m_viewportRectTransform;
        // This member represents to which OrientationMode scrollView is attached to.
        private OrientationMode m_scrollViewOrientation;

        // Number of pages.
        public int PageCount { get; private set; }
        // Initial normalized position of scrollView.
        public float InitialPosition { get; private set; }

        public PageInfo(ScrollViewContentManager scrollViewContentManager)
        {
            m_scrollRect = scrollViewContentManager.ScrollRect;
            m_contentRectTransform = scrollViewContentManager.GetComponent<RectTransform>();
            // The viewport is taken to be the content's direct parent RectTransform.
            m_viewportRectTransform = m_contentRectTransform.parent.GetComponent<RectTransform>();
            m_scrollViewOrientation = scrollViewContentManager.Orientation;
            Update();
        }
        /// <summary>
        /// Gets the normalized position of pageIndex-th page
        /// <para />
        /// If scrollView is attached to vertical orientation mode normalized position is calculated as normalized height between 0 and 1
        /// If scrollView is attached to horizontal orientation mode normalized position is calculated as normalized width between 0 and 1
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public float GetNormalizedPosition(int pageIndex)
        {
            return PositionTest(pageIndex);
        }

        /// <summary>
        /// Example with a 900-unit viewport: page 2 sits at 2*900 = 1800 units. Viewport 900 with
        /// content 2700 gives 1800 / 1800 = 1. Abs is used because
        /// viewport minus content is negative when content is larger.
        /// </summary>
        public float PositionTest(int pageIndex)
        {
            float viewport = m_viewportRectTransform.rect.GetDimension(m_scrollViewOrientation);
            float maxviewport = m_contentRectTransform.rect.GetDimension(m_scrollViewOrientation);
            // One page spans one viewport.
            float position = pageIndex * viewport;
            var normalized = Mathf.Abs(position / (viewport - maxviewport));
            UnityEngine.Debug.Log("Calculated pos: " + position.ToString() + " Normalized pos: " + normalized.ToString());
            // A page offset beyond the scrollable length is pinned to 1, so the last page lands on
            // the end.
            return Mathf.Clamp01(normalized);
        }
        // Recalculates parameters. Useful if scrollView has been resized.
        public void Update()
        {
            // Rounding to six decimals drops float noise from the ScrollRect's reported position.
            float initialPosition = MathHelper.Round(Vector2Extensions.GetDimension(m_scrollRect.normalizedPosition, m_scrollViewOrientation), 6);
            float viewportSize = m_viewportRectTransform.rect.GetDimension(m_scrollViewOrientation);
            float contentSize = m_contentRectTransform.rect.GetDimension(m_scrollViewOrientation);

            // Stored inverted, so a normalized position of 1 becomes 0.
            initialPosition = Mathf.Clamp01(1f - initialPosition);

            // Near-end values are snapped to exact bounds so later equality checks against 0 and 1
            // hold.
            if (Mathf.Approximately(initialPosition, 0))
                initialPosition = 0;

            if (Mathf.Approximately(initialPosition, 1))
                initialPosition = 1;

            // Viewport 900 with content 2700 gives 900 / 1800 = 0.5. If content equals viewport,
            // the division gives infinity and Clamp01 turns it into 1.
            m_normalizedPageSize = MathHelper.Round(Mathf.Clamp01(viewportSize / (contentSize - viewportSize)), 6);
            // A partial page counts as a whole one. Content 2800 with viewport 900 gives 4 pages.
            PageCount = Mathf.CeilToInt(contentSize / viewportSize);
            InitialPosition = initialPosition;

            Debug.Log("Page norm: {0} Initial pos: {1} Page size: {2}".Form(PageCount, initialPosition, m_normalizedPageSize));
            Debug.Log("Page: {0} Viewport: {1} Content size: {2}".Form(PageCount, viewportSize, contentSize));
        }
    }

}

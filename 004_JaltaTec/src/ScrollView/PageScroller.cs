/*
 * Pages a ScrollRect along the orientation of its ScrollViewContentManager child. Initialize must
 * run before any scroll call or CanScroll check, since those read m_pageInfo and m_scrollRect.
 * ScrollForward and ScrollBackward step CurrentPage, ask PageInfo for that page's normalized
 * position, raise their event, then pass the target to RunScrollingCoroutine, which starts Scroll
 * through Coroutiner. m_isScrolling is set by every scroll method and cleared only at the end of
 * Scroll, so requests made during an animation are ignored.
 */
using System.Collections;
using JaltaTec;
using JaltaTec.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ScrollView
{

    [RequireComponent(typeof(ScrollRect))]
    public class PageScroller : MonoBehaviour
    {
        /// <summary>
        /// Duration of one animated scroll in seconds; at 0 the loop in Scroll is skipped and the
        /// view jumps straight to the destination.
        /// </summary>
        [Range(0, 3)]
        [SerializeField]
        private float m_scrollingTime = 1f;

        private ScrollRect m_scrollRect;
        private OrientationMode m_scrollViewOrientation;
        // Pagination scroll view info
        private PageInfo m_pageInfo;

        private IEnumerator m_scrollingCoroutine;
        // Is scroll view scrolling; one swipe at a time.
        private bool m_isScrolling;
        // Cached normalized value; helpful for determining if scrollview can be scrolled forward.
        private float m_destinationNormalizedPosition;

        // this property represents current shown page in scrollview.
        public int CurrentPage { get; private set; }

        /// <summary>
        /// Rounding to two decimals lets a position such as 0.996 count as the end, so forward
        /// scrolling stops there; a single page never scrolls.
        /// </summary>
        public bool CanScrollForward
        {
            get { return MathHelper.Round(ViewNormalizedPosition, 2) < 1f && m_pageInfo.PageCount > 1; }
        }

        public bool CanScrollBackward
        {
            get { return MathHelper.Round(ViewNormalizedPosition, 2) > 0f && m_pageInfo.PageCount > 1; }
        }

        public event System.Action E_ScrollingForward;
        public event System.Action E_ScrollingBackward;

        /// <summary>
        /// During an animation this returns the target instead of the live position, so the
        /// CanScroll checks judge where the view is heading.
        /// </summary>
        private float ViewNormalizedPosition
        {
            get
            {
                if (m_isScrolling)
                    return m_destinationNormalizedPosition;
                else
                    return m_scrollRect.normalizedPosition.GetDimension(m_scrollViewOrientation);
            }
        }

        public void Initialize(PageInfo pageInfo)
        {
            var content = GetComponentInChildren<ScrollViewContentManager>();
            m_pageInfo = pageInfo;
            m_scrollRect = GetComponent<ScrollRect>();
            m_scrollViewOrientation = content.Orientation;
        }

        public void ScrollForward()
        {
            if (m_isScrolling || !CanScrollForward) return;

            m_isScrolling = true;
            // The clamp keeps the page inside 0..PageCount-1; with 3 pages, page 2 stays 2.
            CurrentPage = Mathf.Clamp(CurrentPage + 1, 0, m_pageInfo.PageCount - 1);
            m_destinationNormalizedPosition = m_pageInfo.GetNormalizedPosition(CurrentPage);

            // Listeners are told before the animation starts, while m_isScrolling is already true.
            if (E_ScrollingForward != null)
                E_ScrollingForward();

            RunScrollingCoroutine(m_destinationNormalizedPosition);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
                ScrollForward();
            if (Input.GetKeyDown(KeyCode.DownArrow))
                ScrollBackward();
        }

        public void ScrollToEnd()
        {
            if (m_isScrolling) return;

            m_isScrolling = true;
            CurrentPage = m_pageInfo.PageCount - 1;
            // With a single page the end and the start are both position 0.
            if (CurrentPage == 0)
            {
                RunScrollingCoroutine(0);
            }
            else
                RunScrollingCoroutine(1);
        }

        public void ScrollToBeginning()
        {
            if (m_isScrolling) return;

            m_isScrolling = true;
            CurrentPage = 0;
            RunScrollingCoroutine(0);
        }

        public void ScrollBackward()
        {
            if (m_isScrolling || !CanScrollBackward) return;

            m_isScrolling = true;
            CurrentPage = Mathf.Clamp(CurrentPage - 1, 0, m_pageInfo.PageCount - 1);
            m_destinationNormalizedPosition = m_pageInfo.GetNormalizedPosition(CurrentPage);

            if (E_ScrollingBackward != null)
                E_ScrollingBackward();

            RunScrollingCoroutine(m_destinationNormalizedPosition);
        }

        /// <summary>
        /// Any earlier animation is halted first so two coroutines never write normalizedPosition
        /// at once.
        /// </summary>
        private void RunScrollingCoroutine(float destinationNormalizedPosition)
        {
            if (m_scrollingCoroutine != null)
            {
                Coroutiner.HaltCoroutine(m_scrollingCoroutine);
            }

            m_scrollingCoroutine = Scroll(destinationNormalizedPosition);

            Coroutiner.RunCoroutine(m_scrollingCoroutine);
        }

        private IEnumerator Scroll(float destinationNormalizedPosition)
        {
            var initialNormalizedPosition =
                Mathf.Clamp(m_scrollRect.normalizedPosition.GetDimension(m_scrollViewOrientation), 0, 3);
            Debug.Log("Scroll init: " + initialNormalizedPosition.ToString() + " dest: " + destinationNormalizedPosition);
            var startTime = Time.time;
            while (Time.time - startTime < m_scrollingTime)
            {
                // The fraction runs from 0 toward 1 over m_scrollingTime; with 1 second and 0.5
                // elapsed it is 0.5, eased between start and destination.
                var normalizedPosition = MathHelper.QuadraticEaseInOut((Time.time - startTime) / m_scrollingTime,
                    initialNormalizedPosition,
                    destinationNormalizedPosition);
                m_scrollRect.normalizedPosition = m_scrollRect.normalizedPosition.SetDimension(
                    normalizedPosition, m_scrollViewOrientation);

                yield return null;
            }

            // The last loop frame stops short of fraction 1, so the destination is set exactly
            // here.
            m_scrollRect.normalizedPosition = m_scrollRect.normalizedPosition.SetDimension(
                    destinationNormalizedPosition, m_scrollViewOrientation);
            // Clearing the flag only now lets the next scroll request through.
            m_isScrolling = false;
        }
    }
}

/*
 * Singleton that ties the gallery's paged scroller to the content list. InitializeInstance builds
 * PageInfo from the content view manager and gives it to the scroller. It then subscribes, so
 * adding or removing content recomputes the pages, refreshes the arrow buttons and corrects the
 * scroll position, and every scroll refreshes the arrows. OnDestroy removes those subscriptions.
 */
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.UI;
using UnityEngine;
using ScrollView;

public class GalleryView: MonoSingleton<GalleryView>
{
    [SerializeField]
    private PageScrollingButton m_scrollBackwardButton;
    [SerializeField]
	private PageScrollingButton m_scrollForwardButton;

    private PageInfo m_pageInfo;
    private PageScroller m_pageScroller;
    private ScrollViewContentManager m_scrollViewContentManager;

    protected override void InitializeInstance()
    {
        base.InitializeInstance();

        m_scrollViewContentManager = ContentManager.Instance.ContentViewManager;
        m_pageInfo = new PageInfo(m_scrollViewContentManager);
        m_pageScroller = GetComponent<PageScroller>();
        // PageInfo must exist before the scroller is initialized with it.
        m_pageScroller.Initialize(m_pageInfo);

        InitializeEvents();
    }

    private void InitializeEvents()
    {
        ContentManager.E_ContentAdded += UpdateData;
        ContentManager.E_ContentRemoved += UpdateData;

        m_pageScroller.E_ScrollingForward += UpdateControls;
        m_pageScroller.E_ScrollingBackward += UpdateControls;
    }

    /// <summary>
    /// The order matters. Page info is recomputed first, so the button states and the position
    /// check both read the new page count.
    /// </summary>
    public void UpdateData()
    {
        m_pageInfo.Update();

        UpdateControls();

        EnsureValidPosition();
    }

    private void UpdateControls()
    {
        m_scrollForwardButton.SetActive(m_pageScroller.CanScrollForward);
        m_scrollBackwardButton.SetActive(m_pageScroller.CanScrollBackward);
    }
    
    /// <summary>
    /// Example: with PageCount 1 and InitialPosition 0.5, the second test holds and the scroller
    /// jumps to the end. Any InitialPosition above 1 does the same for any page count.
    /// </summary>
    private void EnsureValidPosition()
    {
        if (m_pageInfo.InitialPosition > 1f || (m_pageInfo.PageCount == 1 && m_pageInfo.InitialPosition > 0f))
            m_pageScroller.ScrollToEnd();
    }

    private void OnDestroy()
    {
        // The content events are static, so they are unsubscribed here to stop a destroyed view
        // from receiving updates.
        ContentManager.E_ContentAdded -= UpdateData;
        ContentManager.E_ContentRemoved -= UpdateData;

        m_pageScroller.E_ScrollingForward -= UpdateControls;
        m_pageScroller.E_ScrollingBackward -= UpdateControls;
    }
}

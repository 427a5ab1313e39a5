/*
 * Shared base for gallery swipe components. It holds the page scroller and maps a right swipe to
 * scrolling forward and a left swipe to scrolling backward. Up, down and None do nothing.
 * GallerySwipeSyvitix only adds empty drag handlers.
 */
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.EventSystems;

public class GallerySwipe : MonoBehaviour
{
    [SerializeField] protected ScrollView.PageScroller m_pageScroller;
    
    protected virtual void Awake()
    {
        // The base Awake attaches a GallerySwipeSyvitix and hands it the scroller; the subclasses
        // override Awake, so they don't.
        gameObject.AddComponent<GallerySwipeSyvitix>().m_pageScroller = m_pageScroller;
    }
    
    public void HandleSwipe(MoveDirection direction)
    {
        if (direction == MoveDirection.Right)
            m_pageScroller.ScrollForward();
        else if (direction == MoveDirection.Left)
            m_pageScroller.ScrollBackward();
    }
}

public class GallerySwipeSyvitix : GallerySwipe, IBeginDragHandler, IDragHandler
{
    
    private bool m_hasScrolled;
    
    /// <summary>
    /// This empty override also stops the component that the base Awake adds from adding yet
    /// another copy when its own Awake runs.
    /// </summary>
    protected override void Awake()
    {
        
    }
    
    public void OnDrag (PointerEventData eventData)
    {
         
    }

    public void OnBeginDrag (PointerEventData eventData)
    {

    }
}

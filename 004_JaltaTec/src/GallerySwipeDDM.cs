/*
 * Turns swipe gestures into page scrolling for a gallery. GallerySwipeDDM takes swipes from
 * InputManager and, on Cardboard devices, also from the start of a UI drag. GallerySwipeGvr routes
 * InputManager swipes to the base HandleSwipe. Both override Awake with an empty body, so the base
 * Awake does not add a GallerySwipeSyvitix.
 */
using System;
using JaltaTec.InputManagement;
using JaltaTec.Pano;
using UnityEngine.EventSystems;

public class GallerySwipeDDM : GallerySwipe, IBeginDragHandler, IDragHandler
{

    private bool m_hasScrolled;

    protected override void Awake()
    {
        
    }
    
    /// <summary>
    /// Subscribes to the static swipe event and unsubscribes when destroyed.
    /// </summary>
    void Start()
    {
        InputManager.E_Swiped += OnSwiped;
    }

    void OnDestroy()
    {
        InputManager.E_Swiped -= OnSwiped;
    }

    /// <summary>
    /// A left swipe scrolls forward and a right swipe scrolls backward, which is the reverse of the
    /// base HandleSwipe. Vertical swipes and None are ignored, and any other enum value throws.
    /// </summary>
    void OnSwiped(MoveDirection moveDirection)
    {
        switch (moveDirection)
        {
            case MoveDirection.Left:
                m_pageScroller.ScrollForward();
                break;
            case MoveDirection.Right:
                m_pageScroller.ScrollBackward();
                break;
            case MoveDirection.Up:
            case MoveDirection.Down:
            case MoveDirection.None:
                break;
            default:
                throw new ArgumentOutOfRangeException("moveDirection", moveDirection, null);
        }
    }

    public void OnDrag (PointerEventData eventData)
    {
        
    }

    public void OnBeginDrag (PointerEventData eventData)
    {
        // hack for cardboard swipes
       
        if (VrDevice.Model == VrDevice.VrModel.Cardboard)
        {
            // The value is positive when the finger moved left since the press, and the sign flips
            // when XR is enabled. Example: a press at x 300 that is now at 200 gives 100 and
            // scrolls forward, but gives -100 and scrolls backward with XR on. A value of 0 does
            // nothing.
            var xAxis = UnityEngine.XR.XRSettings.enabled ? -(eventData.pressPosition.x - eventData.position.x) : eventData.pressPosition.x - eventData.position.x;
            if (xAxis > 0)
            {
                m_pageScroller.ScrollForward();
            }
            else if (xAxis < 0)
            {
                m_pageScroller.ScrollBackward();
            }
        }
        
    }
}

public class GallerySwipeGvr : GallerySwipe
{

    protected override void Awake()
    {
        
    }
    
    /// <summary>
    /// Uses the base mapping, so a right swipe scrolls forward.
    /// </summary>
    void Start()
    {
        InputManager.E_Swiped += HandleSwipe;
    }

    void OnDestroy()
    {
        InputManager.E_Swiped -= HandleSwipe;
    }
    
}

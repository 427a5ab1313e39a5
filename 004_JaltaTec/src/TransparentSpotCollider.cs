/*
 * Turns a short press on this object into a call to spot.UseTransparentSpot, while forwarding
 * enter and exit to the spot view. A press starts CheckForSwipe, which polls the mouse each frame.
 * Moving too far, leaving the object or being disabled cancels the press, so only a release close
 * to the press point counts.
 */
using UnityEngine;
using UnityEngine.EventSystems;

//*******
// Helper to detect when an element is clicked where is not hidden
//*******
public class TransparentSpotCollider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
    IPointerDownHandler, IPointerUpHandler
{
    public TransparentSpotView spot;

    private float awakeTime;
    private bool pointerExit;
    private bool pointerUp;
    private bool swiped;
    private bool wasSwiped;
    private Vector2 pointerDownPos = Vector2.zero;
    private float swipeTreshhold = 5f;

    public void Awake()
    {
        gameObject.layer = 14;
        awakeTime = Time.time;
    }

    #region Pointer Interface

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerExit = false;
        spot.OnPointerEnter();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerExit = true;
        spot.OnPointerExit();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerUp = false;
        pointerExit = false;

        // The screen position in pixels, with z dropped on assignment to Vector2, is the origin
        // for the swipe distance.
        pointerDownPos = Input.mousePosition;

        StartCoroutine(CheckForSwipe());
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        pointerUp = true;
    }

    public System.Collections.IEnumerator CheckForSwipe()
    {
        while (!pointerExit && !pointerUp)
        {
            var ev = Input.mousePosition;

            var dist = pointerDownPos - (Vector2)ev;
            var mag = dist.magnitude;
            // Strictly greater than 5 pixels: a press at (100,100) still counts at (103,104),
            // distance 5, but is a swipe at (104,104), about 5.66.
            if (mag > swipeTreshhold)
            {
                yield break;
            }

            yield return null;
        }

        if (pointerUp)
        {
            spot.UseTransparentSpot();
        }

        yield break;
    }

    #endregion

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }
}

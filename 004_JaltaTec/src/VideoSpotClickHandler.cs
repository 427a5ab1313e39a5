/*
 * Forwards pointer click, enter and exit events from this object to the assigned VideoSpotView,
 * tracking hover in its IsOverVideo flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class VideoSpotClickHandler : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public VideoSpotView videoSpot;

    public void OnPointerClick(PointerEventData pointer)
    {
        videoSpot.Click();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        videoSpot.IsOverVideo = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Cleared before the exit is forwarded, so the view already sees the pointer as gone.
        videoSpot.IsOverVideo = false;
        videoSpot.OnPointerExit(eventData);    
    }
}

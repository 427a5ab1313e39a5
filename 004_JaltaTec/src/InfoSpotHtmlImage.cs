/*
 * Relays pointer enter and exit on the info box image to its InfoSpotView, so leaving the image
 * still runs the view's exit logic.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class InfoSpotHtmlImage : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public InfoSpotView _infoSpotView;

    public void OnPointerEnter(PointerEventData eventData)
    {
        _infoSpotView.IsOverInfoBox = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Cleared first, because the view's OnPointerExit returns early while IsOverInfoBox is
        // true.
        _infoSpotView.IsOverInfoBox = false;
        _infoSpotView.OnPointerExit(eventData);
    }
}

/*
 * Treats two clicks on this object within one second as a double tap that toggles the HUD. The
 * HUDController is found once and shared by every instance.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIClickController : MonoBehaviour, IPointerClickHandler
{
    private static HUDController _hudController;

    private static HUDController hudController {
        get {
            if (_hudController == null) {
                _hudController = FindObjectOfType<HUDController>();
            }
            return _hudController;
        }
    }

    private bool tapped = false;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (tapped)
        {
            tapped = false;
            // Stopping the timer keeps it from clearing a new tap that is armed later.
            StopAllCoroutines();
            hudController.ToggleHUD();
        }
        else
        {
            tapped = true;
            StartCoroutine(TapTimerCoroutine());
        }
    }

    private System.Collections.IEnumerator TapTimerCoroutine()
    {
        yield return new WaitForSeconds(1.0f);
        tapped = false;
    }
}

/*
 * Receives pointer enter and exit events and does nothing with them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TestCollider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }
}

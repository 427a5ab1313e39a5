/*
 * Forwards Unity's pointer enter, exit, down and up callbacks as C# events, so other code can
 * react to them without implementing the handler interfaces.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectableEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public event Action<PointerEventData> E_PointerEnter;
    public event Action<PointerEventData> E_PointerExit;
    public event Action<PointerEventData> E_PointerDown;
    public event Action<PointerEventData> E_PointerUp;

    /// <summary>
    /// Each handler passes the event data on unchanged, and does nothing when there are no
    /// subscribers.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        E_PointerDown.InvokeIfNotNull(eventData);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        E_PointerEnter.InvokeIfNotNull(eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        E_PointerExit.InvokeIfNotNull(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        E_PointerUp.InvokeIfNotNull(eventData);
    }
}

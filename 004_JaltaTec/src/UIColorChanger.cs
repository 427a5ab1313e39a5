/*
 * Swaps a UI Graphic's color to AlternativeColor while the pointer hovers over or presses it, and
 * back to the color it had at Awake otherwise. Pointer events come from the assigned
 * SelectableEvents, and each handler sets or clears one bit in a flags set before recomputing the
 * color; a Disabled bit overrides both.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIColorChanger : MonoBehaviour
{
    [Flags]
    protected enum States : int
    {
        None = 0,
        Highlighted = 1 << 0,
        Pressed = 1 << 1,
        Disabled = 1 << 2,
    }

    [SerializeField]
    protected SelectableEvents m_selectableEvents;

    public Color AlternativeColor;
    protected Graphic m_graphic;
    protected Color m_initialColor;

    protected States m_currentStates;

    private static GameObject m_pressedObject;

    protected virtual void Awake()
    {
        // Requires a Graphic on the same object and an assigned m_selectableEvents.
        m_graphic = GetComponent<Graphic>();
        m_initialColor = m_graphic.color;

        m_selectableEvents.E_PointerEnter += HandlePointerEnter;
        m_selectableEvents.E_PointerExit += HandlePointerExit;
        m_selectableEvents.E_PointerDown += HandlePointerDown;
        m_selectableEvents.E_PointerUp += HandlePointerUp;
    }

    void HandlePointerDown(PointerEventData eventData)
    {
        m_pressedObject = eventData.pointerPressRaycast.gameObject;
        SetState(States.Pressed);
    }

    void HandlePointerUp(PointerEventData eventData)
    {
        m_pressedObject = null;
        UnsetState(States.Pressed);
    }
    
    
    void HandlePointerEnter(PointerEventData eventData)
    {
        // The pressed object is shared by every instance: while a press is held elsewhere,
        // entering this element does not highlight it unless the pressed object is this one, its
        // parent, or shares its parent.
        if (m_pressedObject != null && m_pressedObject != gameObject && m_pressedObject != transform.parent.gameObject && m_pressedObject.transform.parent != transform.parent)
        {
            return;
        }
        
        SetState(States.Highlighted);
    }

    void HandlePointerExit(PointerEventData eventData)
    {
        UnsetState(States.Highlighted);
    }

    protected void SetState(States state)
    {
        m_currentStates |= state;

        UpdateColor();
    }

    protected void UnsetState(States state)
    {
        m_currentStates &= ~state;

        UpdateColor();
    }

    void UpdateColor()
    {
        // E.g. Highlighted with Disabled gives the initial color, while Pressed alone gives
        // AlternativeColor.
        bool disabled = (m_currentStates & States.Disabled) > 0;
        bool active = (m_currentStates & (States.Highlighted | States.Pressed)) > 0;

        if (!disabled && active)
        {
            m_graphic.color = AlternativeColor;
        }
        else
        {
            m_graphic.color = m_initialColor;
        }
    }
}

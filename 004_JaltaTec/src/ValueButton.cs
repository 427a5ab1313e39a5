/*
 * Receives pointer clicks and exposes a public integer ReadValue; its Awake and click handler do
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ValueButton : MonoBehaviour, IPointerClickHandler
{
    public int ReadValue;

    private void Awake()
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }
}

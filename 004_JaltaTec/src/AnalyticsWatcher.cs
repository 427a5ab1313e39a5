/*
 * Each frame enables the raycaster only while the collider's object is active in the hierarchy.
 */
using CurvedUI;
using UnityEngine;

public class AnalyticsWatcher : MonoBehaviour
{
    public Collider AnalyticsCollider;
    public CurvedUI.PointerGraphicRaycaster Raycaster;

    void Update()
    {
        Raycaster.enabled = AnalyticsCollider.gameObject.activeInHierarchy;
    }
}

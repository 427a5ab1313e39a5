/*
 * Turns the physics raycaster on at Start only when XR is enabled and never checks again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;

public class PhysRaycasterWatcher : MonoBehaviour
{
    public PhysicsRaycaster Raycaster;

    private void Start()
    {
        Raycaster.enabled = XRSettings.enabled;
    }
}

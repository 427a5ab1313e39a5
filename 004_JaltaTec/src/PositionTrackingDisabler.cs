/*
 * Declares an XR node state list alongside Awake and Update methods with empty bodies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

public class PositionTrackingDisabler : MonoBehaviour
{
    private List<XRNodeState> _nodeStates;

    private void Awake()
    {
    }

    private void Update()
    {
    }
}

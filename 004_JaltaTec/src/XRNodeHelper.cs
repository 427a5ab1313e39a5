using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// Helper class for static access to XRNodeState's position and rotation, since the
/// implementations are a little convoluted as it stands today
/// </summary>
public static class XRNodeHelper
{
    private static readonly List<XRNodeState> nodeStatesCache = new List<XRNodeState>();

    /// <summary>
    /// Returns true (and sets to position out param) on the left over right XRNodeState's position 
    /// is available. Otherwise, returns false
    /// </summary>
    public static bool TryGetNodeStatePosition(XRNode node, out Vector3 position)
    {
        // The cached list is refilled on every call to avoid allocating; this makes the helper
        // unsafe for concurrent use from several threads.
        InputTracking.GetNodeStates(nodeStatesCache);
        // The first matching node that reports a position wins; if no node reports one, the result
        // falls back to zero.
        for (int i = 0; i < nodeStatesCache.Count; i++)
        {
            var nodeState = nodeStatesCache[i];
            if (nodeState.nodeType == node)
            {
                // Attempt to change position out param and return true if success, false if not
                // (Neither param can be changed otherwise)
                if (nodeState.TryGetPosition(out position))
                {
                    return true;
                }
            }
        }

        position = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Returns true (and sets to rotation out param) on the left over right XRNodeState's rotation 
    /// is available. Otherwise, returns false
    /// </summary>
    public static bool TryGetNodeStateRotation(XRNode node, out Quaternion rotation)
    {
        InputTracking.GetNodeStates(nodeStatesCache);
        // The first matching node that reports a rotation wins; if no node reports one, the result
        // falls back to identity.
        for (int i = 0; i < nodeStatesCache.Count; i++)
        {
            var nodeState = nodeStatesCache[i];
            if (nodeState.nodeType == node)
            {
                // Attempt to change rotation out param and return true if success, false if not
                // (Neither param can be changed otherwise)
                if (nodeState.TryGetRotation(out rotation))
                {
                    return true;
                }
            }
        }

        rotation = Quaternion.identity;
        return false;
    }
}

/*
 * Positions a toast for VR two units ahead of the head on the horizontal plane and 0.8 below it,
 * turns it to face directly away from the head, and widens it to the text's preferred width plus
 * 100.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VrToast : Toast<VrToast>
{
    [SerializeField] protected Transform m_headTransform;

    protected override void SetToastTransform()
    {
        var headForward = m_headTransform.forward;
        headForward.y = 0f;
        headForward.Normalize();
        // The position is measured from the head position. Example: forward
        // +Z gives head position + (0,-0.8,2).
        m_toastTransform.position = m_headTransform.position + headForward * 2f + new Vector3(0, -0.8f);
        m_toastTransform.rotation = Quaternion.LookRotation(m_toastTransform.position - m_headTransform.position);
        m_toastTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_text.preferredWidth + 100f);
    }
}

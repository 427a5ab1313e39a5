/*
 * Polls for a headset on a coroutine that InitializeInstance starts, once every
 * m_detectionInterval seconds. It raises E_HeadsetPlugged or E_HeadsetUnplugged only when the
 * result changes. DetectHeadset.Detect always returns true, so after the first tick the state
 * turns to plugged once and stays there.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.XR;

public class DetectHeadset {
    public static bool Detect() {
        return true;
    }
}

public class HeadsetDetector : MonoSingleton<HeadsetDetector>
{
    [SerializeField]
    private float m_detectionInterval = 0.7f;

    public event Action E_HeadsetPlugged;
    public event Action E_HeadsetUnplugged;

    private IEnumerator m_detectionCoroutine;

    private WaitForSeconds m_detectionDelay;

    public bool IsHeadsetPlugged { get; protected set; }

    protected override void InitializeInstance()
    {
        // The delay object is built once and reused, so the interval is read only at start.
        m_detectionDelay = new WaitForSeconds(m_detectionInterval);

        m_detectionCoroutine = GetDetectionCoroutine();
        StartCoroutine(m_detectionCoroutine);
    }

    private IEnumerator GetDetectionCoroutine()
    {
        while (true)
        {
            yield return m_detectionDelay;
            SetHeadsetState(DetectHeadset.Detect());
        }
    }

    private void SetHeadsetState(bool isPlugged)
    {
        if (isPlugged == IsHeadsetPlugged)
            return;

        IsHeadsetPlugged = isPlugged;

        if (IsHeadsetPlugged)
        {
            E_HeadsetPlugged.InvokeIfNotNull();
        }
        else
        {
            E_HeadsetUnplugged.InvokeIfNotNull();
        }
    }
}

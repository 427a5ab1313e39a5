/*
 * Rebroadcasts Unity's RectTransform resize callback as an event carrying the new rect size.
 */
using System;
using UnityEngine;

public class RectTransformEvents : MonoBehaviour
{
    private RectTransform m_rectTransform;
    
    public event Action<Vector2> E_DimensionsChanged;
    
    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
    }
    
    private void OnRectTransformDimensionsChange()
    {
        // Fetches the RectTransform lazily in case the callback arrives before Awake has assigned
        // it.
        if (m_rectTransform == null)
            m_rectTransform = GetComponent<RectTransform>();
        E_DimensionsChanged.InvokeIfNotNull(m_rectTransform.rect.size);
    }
}

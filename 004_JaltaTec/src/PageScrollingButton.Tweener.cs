using DG.Tweening;
using UnityEngine;

public partial class PageScrollingButton
{
    /// <summary>
    /// The tweener the class requires on the same object, looked up on first use like Button and given its tween
    /// then: forward grows the button to full size (enabled), backwards shrinks it away (disabled).
    /// </summary>
    private ActivatableTweener ButtonTweener
    {
        get
        {
            if (m_buttonTweener == null)
            {
                m_buttonTweener = GetComponent<ActivatableTweener>();
                m_buttonTweener.Initialize(DOTween.To(scale => transform.localScale = Vector3.one * scale, 0f, 1f, 0.25f));
            }

            return m_buttonTweener;
        }
    }
}

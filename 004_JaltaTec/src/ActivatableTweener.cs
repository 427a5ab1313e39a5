/*
 * Wraps a DOTween tweener as an on/off switch. Initialize pauses it and turns off auto-kill so it
 * can replay both ways, and it must run before Enable or Disable, which play it forward or
 * backward.
 */
using DG.Tweening;
using UnityEngine;

public class ActivatableTweener: MonoBehaviour, IActivatable
{
    [SerializeField]
    private bool m_isEnabled;

    private Tweener m_tweener;

    public virtual void Initialize(Tweener tweener)
    {
        tweener.Pause().SetAutoKill(false);

        m_tweener = tweener;
    }

    public virtual void Enable()
    {
        m_tweener.PlayForward();
    }

    public virtual void Disable()
    {
        m_tweener.PlayBackwards();
    }

    public virtual void SetActive(bool isActive)
    {
        if (isActive) Enable(); else Disable();
    }

}

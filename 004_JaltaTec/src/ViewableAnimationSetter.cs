/*
 * On start, gives this object's Animator the non-VR controller and enables it, then marks every
 * Graphic on the object dirty so it is rebuilt. Requires an Animator on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class ViewableAnimationSetter : MonoBehaviour
{
    [SerializeField]
    private RuntimeAnimatorController m_gvrAnimController;

    [SerializeField]
    private RuntimeAnimatorController m_syvitixVrAnimController;

    [SerializeField]
    private RuntimeAnimatorController m_syvitixNonVrAnimController;

    [SerializeField]
    private RuntimeAnimatorController m_NVWAnimController;

    private void Start()
    {
        var anim = GetComponent<Animator>();
        anim.runtimeAnimatorController = m_syvitixNonVrAnimController;
        anim.enabled = true;

        var graphics = GetComponents<Graphic>();
        foreach (var graphic in graphics)
        {
            graphic.SetAllDirty();
        }
    }
}

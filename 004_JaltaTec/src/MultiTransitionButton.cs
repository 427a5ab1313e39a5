/*
 * Defines a Button whose state changes are passed to a list of GraphicTransition objects instead
 * of Unity's single transition, and a component holding one TransitionColor and one
 * GraphicTransition. The button also exposes a priority and its GameObject through ISortable.
 * Enabling or disabling it asks a HUDSettingsMenuController on its direct parent, if there is one,
 * to repaint.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using DG.Tweening;
using JaltaTec;

public class MultiTransButtonTest : MonoBehaviour {

    public TransitionColor tcolor;
    public GraphicTransition gtrans;

}

public class MultiTransitionButton : Button, ISortable {
    [SerializeField]
    GraphicTransition[] m_graphics;

    [SerializeField] private int _priority;

    public GraphicTransition[] GraphicTransitions {
        get { return this.m_graphics; }
    }

    protected override void Awake() {
        base.Awake();
    }

    /// <summary>
    /// The base method is not called, so the Button's own colour, sprite and animation transitions
    /// are not applied. Each entry in m_graphics receives the new state, and inactive objects are
    /// skipped.
    /// </summary>
    protected override void DoStateTransition(SelectionState state, bool instant) {
        if (!gameObject.activeInHierarchy)
            return;

        for (int c = 0; c < m_graphics.Length; c++) {
            m_graphics[c].SetState(state);
        }
    }

    private void DoSpriteSwap(GraphicTransition graphicTransition) {
        if (image == null)
            return;

        image.overrideSprite = null;
    }

    private void StartColorTween(Color targetColor, bool instant) {
        if (targetGraphic == null)
            return;

        // Tweens the target graphic's colour over colors.fadeDuration, or in zero time when
        // instant.
        DOTweenModuleUI.DOColor(targetGraphic, targetColor, instant ? 0f : colors.fadeDuration);
    }

    private void TriggerAnimation(string triggername) {
        if (animator == null || !animator.isActiveAndEnabled || animator.runtimeAnimatorController == null || string.IsNullOrEmpty(triggername))
            return;

        // All four state triggers are reset before the new one is set, so a trigger left pending
        // from an earlier state cannot fire after it.
        animator.ResetTrigger(animationTriggers.normalTrigger);
        animator.ResetTrigger(animationTriggers.pressedTrigger);
        animator.ResetTrigger(animationTriggers.highlightedTrigger);
        animator.ResetTrigger(animationTriggers.disabledTrigger);
        animator.SetTrigger(triggername);
    }

    public int Priority {
        get { return _priority; }
        private set { _priority = value; }
    }

    /// <summary>
    /// The explicit interface member returns this component's own GameObject.
    /// </summary>
    GameObject ISortable.gameObject {
        get { return gameObject; }
    }

    protected override void OnEnable() {
        base.OnEnable();
        TryRepaintMenu();   
    }

    protected override void OnDisable() {
        base.OnDisable();
        TryRepaintMenu();
    }

    /// <summary>
    /// Only the immediate parent is searched, so a menu higher up the hierarchy is not repainted.
    /// </summary>
    void TryRepaintMenu ()
    {
        if (transform.parent != null)
        {
            HUDSettingsMenuController menu =
                transform.parent.GetComponent<HUDSettingsMenuController>();
            if (menu != null)
            {
                menu.Repaint();
            }
        }
    }
}

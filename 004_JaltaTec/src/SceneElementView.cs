/*
 * Generic base for hotspot views. U is the concrete view type, so E_OnDisabled hands that type to
 * listeners. Initialize caches the parent transform, its starting scale and the child animator,
 * and must run before SetTransform. SetTransform scales and places the parent from the scene
 * element and turns it toward its own parent. Disable passes removal to the animation controller,
 * and Clear drops every disabled listener and moves the parent to the origin.
 */
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.EventSystems;
public abstract class SceneElementView<T, U> : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler where T : SceneElement where U : SceneElementView<T, U>
{
    protected InAction<U> e_onDisabled;
    protected Animator animator;
    protected Vector3 initialScale;
    protected Transform tForm;
    [SerializeField]
    protected RectTransform cursorCatcherTransform;
    protected SceneElementAnimationController animationController;
    [System.NonSerialized]
    protected T sceneElement;
    public event InAction<U> E_OnDisabled
    {
        add => e_onDisabled += value;
        remove => e_onDisabled -= value;
    }
    protected virtual void SetTransform()
    {
        tForm.localScale = initialScale * sceneElement.GetScaleFactor();
        tForm.localPosition = sceneElement.Position;
        // The cursor catcher undoes the element's scale and applies the radius ratio. With factor
        // 1.056 and ratio 1, its scale is about 0.947.
        cursorCatcherTransform.localScale = Vector3.one * (1f / sceneElement.GetScaleFactor()) * sceneElement.RadiusRatio;
        // Points the parent's forward axis at its own parent's position.
        tForm.LookAt(tForm.parent);
    }
    public virtual void SetObjectActive(bool active)
    {
        tForm.gameObject.SetActive(active);
    }
    public virtual void Initialize()
    {
        // The parent, not this object, is what SetTransform scales, moves and rotates.
        tForm = transform.parent;
        initialScale = tForm.localScale;
        animator = GetComponentInChildren<Animator>();
        animationController = new SceneElementAnimationController(animator);
    }
    public virtual void Disable()
    {
        animationController.SetAsUninitialized();
        animationController.TriggerRemoval();
    }
    public virtual void Clear()
    {
        e_onDisabled = null;
        tForm.position = Vector3.zero;
    }
    public abstract void OnPointerEnter(PointerEventData eventData);
    public abstract void OnPointerExit(PointerEventData eventData);
}

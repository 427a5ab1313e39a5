// Stand-in for Unity UI's selectables (UnityEngine.UI Selectable, Button, Toggle, Slider, Scrollbar,
// Dropdown; engine host, see README): interactable state from the component and the CanvasGroups above,
// selection through the EventSystem, and the events the controls raise on pointer input or value changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Automatic = 3 }

        public Mode mode;
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [Serializable]
    public class AnimationTriggers
    {
        public string normalTrigger = "Normal";
        public string highlightedTrigger = "Highlighted";
        public string pressedTrigger = "Pressed";
        public string selectedTrigger = "Selected";
        public string disabledTrigger = "Disabled";
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, Animation }

        /// <summary>Public here (protected in Unity) so that project helpers can take the state as a parameter.</summary>
        public enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        private bool isPointerInside, isPointerDown, hasSelection;

        public Transition transition = Transition.ColorTint;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Navigation navigation = Navigation.defaultNavigation;
        public AnimationTriggers animationTriggers = new AnimationTriggers();

        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public Animator animator => GetComponent<Animator>();

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable != value)
                {
                    m_Interactable = value;
                    if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                    Evaluate(false);
                }
            }
        }

        /// <summary>Interactable, and no enabled CanvasGroup above says otherwise.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled)
                    {
                        continue;
                    }
                    if (!g.interactable)
                    {
                        return false;
                    }
                    if (g.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled :
            isPointerDown ? SelectionState.Pressed :
            hasSelection ? SelectionState.Selected :
            isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        protected override void Awake()
        {
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            Evaluate(true);
        }

        protected override void OnDisable()
        {
            isPointerInside = isPointerDown = hasSelection = false;
        }

        private void Evaluate(bool instant)
        {
            if (isActiveAndEnabled)
            {
                DoStateTransition(currentSelectionState, instant);
            }
        }

        /// <summary>Colour tint sets the target's renderer colour; animation transitions set the animator's trigger.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (transition == Transition.ColorTint && m_TargetGraphic != null)
            {
                Color c = state == SelectionState.Disabled ? colors.disabledColor :
                    state == SelectionState.Pressed ? colors.pressedColor :
                    state == SelectionState.Selected ? colors.selectedColor :
                    state == SelectionState.Highlighted ? colors.highlightedColor : colors.normalColor;
                // Unity tweens to this colour over fadeDuration unless instant is set. This stub
                // sets it at once, so instant and fadeDuration have no effect here.
                m_TargetGraphic.canvasRenderer.SetColor(c * colors.colorMultiplier);
            }
            else if (transition == Transition.Animation && animator != null && animator.isActiveAndEnabled)
            {
                string trigger = state == SelectionState.Disabled ? animationTriggers.disabledTrigger :
                    state == SelectionState.Pressed ? animationTriggers.pressedTrigger :
                    state == SelectionState.Selected ? animationTriggers.selectedTrigger :
                    state == SelectionState.Highlighted ? animationTriggers.highlightedTrigger : animationTriggers.normalTrigger;
                // Unity resets the other four triggers before setting this one. This stub only
                // sets it, so triggers set earlier stay pending.
                animator.SetTrigger(trigger);
            }
        }

        public virtual void Select()
        {
            if (EventSystem.current != null && !EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            isPointerDown = true;
            Evaluate(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isPointerDown = false;
                Evaluate(false);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            Evaluate(false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            Evaluate(false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            Evaluate(false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            Evaluate(false);
        }
    }

    /// <summary>Raises onClick on a left click while active and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    /// <summary>Flips isOn on a left click and reports the new value.</summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    /// <summary>A value between minValue and maxValue (whole numbers when asked).</summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;

        public float minValue = 0f;
        public float maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();

        public virtual float value { get => m_Value; set => Set(value, true); }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, m_Value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Math.Min(minValue, maxValue), Math.Max(minValue, maxValue));
            if (wholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (notify)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>A 0..1 position with its handle size.</summary>
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value != v)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    /// <summary>The chosen option's index.</summary>
    public class Dropdown : Selectable
    {
        /// <summary>
        /// Unity's Dropdown clamps the index to its options and raises onValueChanged. Here it is a
        /// plain property with no check and no event.
        /// </summary>
        public int value { get; set; }
    }
}

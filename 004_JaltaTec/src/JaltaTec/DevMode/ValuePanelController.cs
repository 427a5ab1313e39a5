/*
 * Binds a UI panel, with a value label and step buttons, to a float or int that lives elsewhere
 * and is reached only through the supplied getter and setter. The constructor finds the label and
 * buttons as children named from the prefix and wires the buttons to Increment and Decrement. Each
 * step applies the supplied step function to the current value and clamps the result between
 * MinValue and MaxValue. The result is then assigned through Value, which calls the setter and
 * refreshes the label.
 */
using System;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec.DevMode
{
    public class ValuePanelController<T> where T: struct
    {
        /// <summary>
        /// Has no backing field: each read calls Getter, so the label shows the source's current
        /// value.
        /// </summary>
        public T Value
        {
            get
            {
                return Getter();
            }
            set
            {
                Setter(value);
                RefreshValueLabel();
            }
        }
        protected string Prefix;
        protected Transform PanelTransform;
        protected Text ValueLabel;
        protected Func<T> Getter;
        protected Action<T> Setter;
        protected T MinValue;
        protected T MaxValue;
        protected Func<T, T> SmallIncrement;
        protected Func<T, T> SmallDectement;
        protected Func<T, T> BigIncrement;
        protected Func<T, T> BigDectement;
        private readonly Button _incrementButton;
        private readonly Button _decrementButton;
        private readonly Button _bigIncrementButton;
        private readonly Button _bigDecrementButton;

        public ValuePanelController(string prefix, Transform panelTransform, Func<T> getter, Action<T> setter, T minValue, T maxValue,
            Func<T, T> smallIncrement, Func<T, T> smallDectement, Func<T, T> bigIncrement = null, Func<T, T> bigDectement = null)
        {
            // Only the type of maxValue is checked. Any T other than float or int is rejected
            // because Clamp can only cast to those two types.
            if (!(maxValue is float || maxValue is int))
            {
                throw new ArgumentException();
            }

            Prefix = prefix;
            PanelTransform = panelTransform;
            // Children are looked up by name: prefix + "_ValueLabel", "+" and "-", plus "++" and
            // "--" when big steps are given.
            ValueLabel = panelTransform.Find(prefix + "_ValueLabel").GetComponent<Text>();
            Getter = getter;
            Setter = setter;
            MinValue = minValue;
            MaxValue = maxValue;
            SmallIncrement = smallIncrement;
            SmallDectement = smallDectement;
            BigIncrement = bigIncrement;
            BigDectement = bigDectement;

            _incrementButton = panelTransform.Find(prefix + "+").GetComponent<Button>();
            _decrementButton = panelTransform.Find(prefix + "-").GetComponent<Button>();

            if (_incrementButton != null)
            {
                _incrementButton.onClick.AddListener(() => Increment());
            }

            if (_decrementButton != null)
            {
                _decrementButton.onClick.AddListener(() => Decrement());
            }            

            // The big step buttons are looked up only when their step function is supplied.
            if (BigIncrement != null)
            {
                _bigIncrementButton = panelTransform.Find(prefix + "++").GetComponent<Button>();
                _bigIncrementButton.onClick.AddListener(() => Increment(true));
            }

            if (BigDectement != null)
            {
                _bigDecrementButton = panelTransform.Find(prefix + "--").GetComponent<Button>();
                _bigDecrementButton.onClick.AddListener(() => Decrement(true));
            }
        }

        public void RefreshValueLabel()
        {
            ValueLabel.text = Value.ToString();
        }

        public void SetPanelInteractable(bool interactable)
        {
            if (_incrementButton != null)
            {
                _incrementButton.interactable = interactable;
            }

            if (_decrementButton != null)
            {
                _decrementButton.interactable = interactable;
            }

            if (_bigIncrementButton != null)
            {
                _bigIncrementButton.interactable = interactable;
            }

            if (_bigDecrementButton != null)
            {
                _bigDecrementButton.interactable = interactable;
            }
        }

        public void Increment(bool bigIncrement = false)
        {
            // A big step without a big step function falls back to the small step. Example: a
            // render scale of 9.95 with the +0.1 big step gives 10.05, which is clamped to 10.
            T value = (bigIncrement && BigIncrement != null) ? BigIncrement(Value) : SmallIncrement(Value);
            Value = Clamp(value);
        }

        public void Decrement(bool bigDecrement = false)
        {
            T value = (bigDecrement && BigDectement != null) ? BigDectement(Value) : SmallDectement(Value);
            Value = Clamp(value);
        }

        private T Clamp(T val)
        {
            if (val is float)
            {
                // Boxing through object lets the generic T be cast to float or int for Mathf.Clamp
                // and back again.
                return (T) (object) Mathf.Clamp((float) (object) val, ((float) (object)MinValue), (float) (object) MaxValue);
            }
            return (T) (object) Mathf.Clamp((int) (object) val, (int) (object) MinValue, (int) (object) MaxValue);
        }
    }
}

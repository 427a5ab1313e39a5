/*
 * Menu button variant that keeps its own on/off state, flipping it on each click and showing the
 * matching sprite, on top of the command forwarding set up by the base Start.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace JaltaTec.UI.BurgerMenu
{
    public class BurgerMenuToggleButton : BurgerMenuButton, IComparable<BurgerMenuToggleButton>
    {
        [SerializeField] private Image       _icon;
        [SerializeField] private Sprite      _enabledIcon;
        [SerializeField] private Sprite      _disabledIcon;
        [SerializeField] private bool        _state;

        public int CompareTo(BurgerMenuToggleButton other) => base.CompareTo(other);

        protected override void Start()
        {
            base.Start();
            if (_icon == null)
            {
                // Without an assigned icon, the first Image found on this object or its children
                // is used; if there is none, the button deactivates itself.
                _icon = GetComponentInChildren<Image>();
            }

            if (_icon == null)
            {
                gameObject.SetActive(false);
                return;
            }

            RefreshIcon();
            onClick.AddListener(ToggleState);
        }

        private void ToggleState()
        {
            _state = !_state;
            RefreshIcon();
        }

        private void RefreshIcon()
        {
            _icon.sprite = _state ? _enabledIcon : _disabledIcon;
        }
    }
}

/*
 * Menu button that, once started, looks up the BurgerMenuController on its parent and sends its
 * command string to that controller's CallCommand on every click. The controller sorts its buttons
 * through CompareTo and uses Visible and LockedVisibility to decide which ones it lays out.
 * SetIconState shows an enabled or disabled look, either by tinting the icon or by swapping
 * sprites.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JaltaTec.UI.BurgerMenu
{
    public class BurgerMenuButton : Button, IComparable<BurgerMenuButton>
    {
        [SerializeField] protected bool wy;
        [SerializeField] protected bool _visible = true;
        [SerializeField] protected bool _lockedVisibility;
        [SerializeField] protected string _command;
        [SerializeField] protected Sprite EnabledIcon;
        [SerializeField] protected Sprite DisabledIcon;
        [SerializeField] protected Image Icon;
        /// <summary>
        /// Orders by Priority ascending, so the controller's sort places lower values nearer the
        /// menu origin; a null other sorts first.
        /// </summary>
        public int CompareTo(BurgerMenuButton other)
        {
            if (ReferenceEquals(this, other))
                return 0;
            if (ReferenceEquals(null, other))
                return 1;

            return Priority.CompareTo(other.Priority);
        }

        public string Command
        {
            get { return _command; }
        }

        public RectTransform RectTransform
        {
            get { return GetComponent<RectTransform>(); }
        }

        public bool Visible
        {
            get { return _visible; }
            // Writes are ignored while LockedVisibility is set, so a locked button keeps its
            // current flag.
            set
            {
                if (LockedVisibility == false)
                {
                    _visible = value;
                }
            }
        }

        public bool LockedVisibility
        {
            get { return _lockedVisibility; }
            protected set { _lockedVisibility = value; }
        }

        public int Priority;

        private BurgerMenuController _menu;

        protected override void Start()
        {
            base.Start();
            // Only the immediate parent is searched; without a controller there, or with an empty
            // command, the button hides and deactivates itself.
            _menu = transform.parent.GetComponent<BurgerMenuController>();

            if (_menu == null || _command.IsNullOrEmpty())
            {
                _visible = false;
                gameObject.SetActive(false);
                return;
            }

            onClick.AddListener(() => { _menu.CallCommand(_command); });

            if (Icon.IsNull())
            {
                Icon = transform.GetChild(0).GetComponent<Image>();
            }
        }


        public void SetIconState(bool enabled)
        {
            if (EnabledIcon == null)
            {
                wy = enabled;
                interactable = enabled;
                // The disabled look is a grey tint at half alpha, and the button also stops taking
                // clicks.
                Icon.color = enabled ? Color.white : new Color(0.8f, 0.8f, 0.8f, .5f);
                return;
            }
            wy = enabled;

            if (Icon.IsNull())
            {
                Icon = transform.GetChild(0).GetComponent<Image>();
            }
            // With sprites assigned, the button stays clickable in both states and only the sprite
            // differs.
            interactable = true;
            Icon.sprite = enabled ? EnabledIcon : DisabledIcon;
        }
    }
}

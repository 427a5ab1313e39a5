/*
 * Yes/no window: ShowWindow activates it, the yes and no handlers raise their own event and then
 * OnAnyButtonClicked with true or false, and the window then closes either at once or through a
 * close animation. CloseWindow deactivates the object and raises both the C# event and the
 * UnityEvent close notifications.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace JaltaTec.UI
{
    public class YesNoDialogBox : MonoBehaviour
    {
        #region Vars
        // Events
        public event Action OnYesButtonClicked;
        public event Action OnNoButtonClicked;
        public event Action<bool> OnAnyButtonClicked;
        public event Action OnWindowClose;

        // Public
        public AnimationClip WindowOpenAnimation;
        public AnimationClip WindowCloseAnimation;
        public UnityEvent OnWindowCloseEvent;

        public Animator animator;
        #endregion

        #region MonoBehaviour
        // ---------------------
        // MonoBehaviour
        // ---------------------
        private void Awake()
        {
            CheckForAnimations();
        }
        #endregion

        // ---------------------
        // Public
        // ---------------------
        public void ShowWindow()
        {
            gameObject.SetActive(true);

            // Play the playback animation, if any
            if (!WindowOpenAnimation.IsNull())
            {
                // Animator.Play looks the name up as a state, so the animator's controller needs a
                // state named after the clip.
                animator.Play(WindowOpenAnimation.name);
            }
        }

        public void CloseWindow()
        {
            gameObject.SetActive(false);

            OnWindowClose.InvokeIfNotNull();
            OnWindowCloseEvent?.Invoke();
        }

        public void OnButtonYesClicked()
        {
            OnYesButtonClicked.InvokeIfNotNull();
            OnButtonClicked(true);
        }

        public void OnButtonNoClicked()
        {
            OnNoButtonClicked.InvokeIfNotNull();
            OnButtonClicked(false);
        }

        // ---------------------
        // Private
        // ---------------------
        private void OnButtonClicked(bool value)
        {
            OnAnyButtonClicked.InvokeIfNotNull(value);

            // With a close clip, only the animation starts here; the object stays active and this
            // method raises no close events.
            if (WindowCloseAnimation != null)
            {
                animator.Play(WindowCloseAnimation.name);
            }
            else
            {
                CloseWindow();
            }
        }

        private void CheckForAnimations()
        {
            // If the either of the animations are available
            // Get the Animator from the gameobject or add one
            if (WindowCloseAnimation != null || WindowOpenAnimation != null)
            {
                animator = GetComponent<Animator>();

                if (animator == null)
                {
                    animator = gameObject.AddComponent<Animator>();
                }
            }
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec.UI
{
    /// <summary>
    /// Class responsible for basic popup window behaviour.
    /// </summary>
    public abstract class PopupWindow<T> : MonoSingleton<T> where T : PopupWindow<T>
    {
        protected Animator animator;

        protected int windowCloseTriggerHash;
        protected int windowOpenTriggerHash;

        protected bool isOpened = false;

        /// <summary>
        /// Opens popup window.
        /// </summary>
        public virtual void Open()
        {
            if (!TryOpen())
            {
                return;
            }

            gameObject.SetActive(true);
            RunWindowOpeningAnimation();
        }

        /// <summary>
        /// Closes popup window by running closing animation.
        /// </summary>
        public virtual void Close()
        {
            // Only the closing trigger runs; DisableWindow must be called separately, for example
            // from the animation, to deactivate the object.
            if (isOpened)
            {
                isOpened = false;
                RunWindowClosingAnimation();
            }
        }

        /// <summary>
        /// Disables popup window by deactivating its gameobject.
        /// </summary>
        public virtual void DisableWindow()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Checks if window is already opened and changes its opening status.
        /// </summary>
        /// <returns><c>true</c>, if open was tryed, <c>false</c> otherwise.</returns>
        protected bool TryOpen()
        {
            if (isOpened)
            {
                return false;
            }

            isOpened = true;
            return true;
        }

        /// <summary>
        /// Runs popup window opening animation.
        /// </summary>
        protected void RunWindowOpeningAnimation()
        {
            animator.SetTrigger(windowOpenTriggerHash);
        }

        /// <summary>
        /// Runs popup window closing animation.
        /// </summary>
        protected void RunWindowClosingAnimation()
        {
            animator.SetTrigger(windowCloseTriggerHash);
        }

        protected override void InitializeInstance()
        {
            animator = GetComponent<Animator>();
            // Trigger names must match the Animator controller parameters exactly.
            windowOpenTriggerHash = Animator.StringToHash("WindowOpen");
            windowCloseTriggerHash = Animator.StringToHash("WindowClose");
        }
    }
}

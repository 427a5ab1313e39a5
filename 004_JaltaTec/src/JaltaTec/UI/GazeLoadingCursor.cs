using UnityEngine;
using UnityEngine.UI;

namespace JaltaTec.UI
{
    /// <summary>
    /// Singleton cursor shared by every GazeUIControl, so only one gaze hold can show progress at a
    /// time.
    /// </summary>
    public class GazeLoadingCursor : MonoSingleton<GazeLoadingCursor>
    {
        /// <summary>
        /// An image that allows to visualize the state of pointer hold.
        /// </summary>
        private Image loadingCircleImage;
        /// <summary>
        /// Whether or not the cursor is to be shown.
        /// </summary>
        private bool isShown = false;


        /// <summary>
        /// Gets all the required components and initializes all the values.
        /// </summary>
        protected override void InitializeInstance()
        {
            loadingCircleImage = GetComponent<Image>();
        }


        /// <summary>
        /// Shows the cursor.
        /// </summary>
        public void Show()
        {
            isShown = true;

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hide the cursor.
        /// </summary>
        public void Hide()
        {
            isShown = false;

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Updates the loading cursor based on the input pointer hold time. Only when the cursor is shown.
        /// </summary>
        /// <param name="progress"> Normalize loading progress. Range [0.0f, 1.0f]. </param>
        public void SetProgress(float progress)
        {
            // Progress sent while hidden is dropped, so a stale coroutine cannot redraw a cursor
            // another control has hidden.
            if (!isShown)
            {
                return;
            }

            // fillAmount is clamped by Unity UI to [0, 1], so an overshoot on the last frame still
            // draws as a full ring.
            loadingCircleImage.fillAmount = progress;
        }
    }
}

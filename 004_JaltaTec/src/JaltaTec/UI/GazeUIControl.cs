using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JaltaTec.UI
{
    /// <summary>
    /// Gaze button: after LoadingDelay seconds over the element the ring fills for LoadingTime
    /// seconds, then a pointer down, up and click are simulated.
    /// </summary>
    public class GazeUIControl : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        // Public members.

        /// <summary>
        /// How long must the pointer to be over the element before loading animation starts.
        /// </summary>
        public float LoadingDelay = 1;
        /// <summary>
        /// The duration of the load animation.
        /// </summary>
        public float LoadingTime = 1;

        // Private members.

        /// <summary>
        /// Reusable delay of a tenth of a second.
        /// </summary>
        private WaitForSeconds tenthSecDelay = new WaitForSeconds(0.1f);

        // Components.

        /// <summary>
        /// The interface component that allows to try executing a clicking event on this UI element.
        /// Normally required by a button.
        /// </summary>
        private IPointerClickHandler clickable;
        /// <summary>
        /// The component that provides the functionality for a UI element to become selectable.
        /// Normally required by a button.
        /// </summary>
        private Selectable selectable;

        // Coroutine variables.
        IEnumerator loadingStateCoroutine;
        IEnumerator loadingCursorProgressCoroutine;


        /// <summary>
        /// Gets all the requires components on the GameObject.
        /// </summary>
        private void Awake()
        {
            // Both must be on the same GameObject; if either is missing, the click step throws
            // once the ring completes.
            clickable = GetComponent<IPointerClickHandler>();
            selectable = GetComponent<Selectable>();
        }

        /// <summary>
        /// Tries to stop all the loading processes and star a new one. This method is called when the pointer enters the boubdaries of this UI element.
        /// </summary>
        /// <param name="eventData"> Information why invocation of this method happened. </param>
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Stopping first discards a timer left over from an earlier enter that had no matching
            // exit.
            StopLoadingState();
            StartLoadingState();
        }

        /// <summary>
        /// Tries to stop all the loading processes. This method is called when the pointer exit the boubdaries of this UI element.
        /// </summary>
        /// <param name="eventData"> Information why invocation of this method happened. </param>
        public void OnPointerExit(PointerEventData eventData)
        {
            StopLoadingState();
        }


        // Global utility methods.

        /// <summary>
        /// Starts the loading state timer coroutine.
        /// </summary>
        private void StartLoadingState()
        {
            loadingStateCoroutine = LoadingStateTimerCoroutine();
            StartCoroutine(loadingStateCoroutine);
        }

        /// <summary>
        /// Tries to stop the pointer hold progress refresh coroutine or the loading state coroutine.
        /// </summary>
        private void StopLoadingState()
        {
            if (loadingStateCoroutine != null)
            {
                StopCoroutine(loadingStateCoroutine);
                // Only runs if a hold was ever started, which keeps a first exit from hiding a
                // cursor another control may own.
                DeactivateLoadingCursor();
            }
            if (loadingCursorProgressCoroutine != null)
            {
                // Without this, a ring already filling would keep running and fire a click after
                // the pointer has left.
                StopCoroutine(loadingCursorProgressCoroutine);
            }
        }

        // Coroutine.

        /// <summary>
        /// Delays the activation of the progress loading circle.
        /// </summary>
        /// <returns> The time to delay. </returns>
        private IEnumerator LoadingStateTimerCoroutine()
        {
            float elapsedTime = 0;
            float startTime = Time.time;
            while (elapsedTime < LoadingDelay)
            {
                // Adds real time since the previous check, so elapsedTime tracks elapsed game time even
                // if frames stretch the 0.1 s wait.
                elapsedTime += Time.time - startTime;
                startTime = Time.time;

                // Checking only every 0.1 s means the delay can overrun LoadingDelay by up to
                // about one tick, for example 1.0 to 1.1 s.
                yield return tenthSecDelay;
            }

            // Stored before starting so StopLoadingState can halt the fill coroutine too.
            loadingCursorProgressCoroutine = LoadingCursorProgressCorotuine();
            ActivateLoadingCursor();
            StartCoroutine(loadingCursorProgressCoroutine);
        }

        /// <summary>
        /// Delays the exectuion of the button pressed event.
        /// </summary>
        /// <param name="pointerData"> Information to be passed to the event. </param>
        /// <returns> Delay time. </returns>
        private IEnumerator PointerClickAndUpEventCoroutine(PointerEventData pointerData)
        {
            // Down and up are split across a 0.1 s gap so the Selectable can show its pressed
            // state before the click.
            yield return tenthSecDelay;

            selectable.OnPointerUp(pointerData);
            clickable.OnPointerClick(pointerData);
        }

        /// <summary>
        /// Tries to execute the click method after the defined delay. If the pointer exit the UI element froom-then, the loading is stopped.
        /// </summary>
        /// <returns> The time to delay. </returns>
        private IEnumerator LoadingCursorProgressCorotuine()
        {
            float elapsedTime = 0;
            while (elapsedTime < LoadingTime)
            {
                // Unscaled time keeps the fill running when Time.timeScale is 0. With LoadingTime
                // 1 at 60 fps it takes about 60 frames.
                elapsedTime += Time.unscaledDeltaTime;
                GazeLoadingCursor.Instance.SetProgress(elapsedTime / LoadingTime);
                yield return null;
            }

            // Synthetic event with no position or raycast data; handlers that read those fields
            // get default values.
            PointerEventData emptyPointerData = new PointerEventData(EventSystem.current);
            selectable.OnPointerDown(emptyPointerData);
            StartCoroutine(PointerClickAndUpEventCoroutine(emptyPointerData));

            DeactivateLoadingCursor();
        }

        private void ActivateLoadingCursor()
        {
            GazeLoadingCursor.Instance.Show();
            GazeLoadingCursor.Instance.SetProgress(0);
        }

        private void DeactivateLoadingCursor()
        {
            GazeLoadingCursor.Instance.Hide();
        }
    }
}

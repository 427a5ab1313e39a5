using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace JaltaTec.UI
{
    /// <summary>
    /// Base timed element: it stays active for Duration, then either finishes or waits for a
    /// pointer down before finishing.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public class ActionTimer : MonoBehaviour
    {
        // Public Settings

        /// <summary>
        /// Event fired once the timer corutine is finished.
        /// </summary>
        public UnityEvent OnFinished;

        /// <summary>
        /// Defines the action that should be done after this element is fully done.
        /// </summary>
        public DeactivationType DeactivationType;

        /// <value> Whether or not is this timer currently active. </value>
        [HideInInspector]
        public bool IsBusy;

        /// <summary>
        /// Disable this object on awake.
        /// </summary>
        public bool DisableOnAwake = true;

        /// <summary>
        /// Whether or not this action object should start timer immediattly upon awake.
        /// </summary>
        public bool StartOnAwake;

        /// <summary>
        /// Defines wether or not to wait for user input before continuing.
        /// </summary>
        public bool WaitForUserInput;

        /// <summary>
        /// How much time the element should stay active.
        /// </summary>
        public float Duration = 1;

        // Private members

        /// <summary>
        /// Defines wether or not the timer is counting for the user input.
        /// </summary>
        protected bool waitingForInput = false;

        // Coroutine variables
        private IEnumerator durationCounterCoroutine;

        /// <summary>
        /// Coroutines run on Coroutiner, not this component, so they survive deactivation and must
        /// be halted explicitly.
        /// </summary>
        protected virtual void StopCoroutines()
        {
            Coroutiner.HaltCoroutine(durationCounterCoroutine);
        }

        /// <summary>
        /// Activate this element.
        /// </summary>
        virtual public void Activate()
        {
            gameObject.SetActive(true);

            // IsBusy stays true until OnFullyFinished, including the whole wait for input.
            IsBusy = true;

            if (durationCounterCoroutine != null)
            {
                Coroutiner.HaltCoroutine(durationCounterCoroutine);
            }

            StartDurationCounter();
        }

        /// <summary>
        /// Triggers the user input. To be used if this element is WaitForUserInput when a user input is needed.
        /// </summary>
        virtual public void TriggerInput()
        {
            // Input that arrives before the duration ends is ignored and not queued.
            if (waitingForInput)
            {
                waitingForInput = false;

                OnReadyToProceed();
            }
        }

        /// <summary>
        /// Initializes user input EventTrigger if needed and activates if needed.
        /// </summary>
        virtual protected void Start()
        {
            // The trigger is registered in Start, so WaitForUserInput changed later at runtime has
            // no listener.
            if (WaitForUserInput)
            {
                InitializeInputEventTrigger();
            }

            // StartOnAwake takes priority, so DisableOnAwake is ignored when both are set.
            if (StartOnAwake)
            {
                Activate();
            }
            else if (DisableOnAwake)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Called after the timer is done and if the timer is waiting for input and can proceed if the input is triggered.
        /// </summary>
        virtual protected void OnReadyToProceed()
        {
            OnFullyFinished();
        }

        /// <summary>
        /// Starts a timer coroutine.
        /// </summary>
        protected void StartDurationCounter()
        {
            durationCounterCoroutine = DurationCounterCoroutine();
            // Running on Coroutiner lets the timer keep counting while this GameObject is
            // inactive.
            Coroutiner.RunCoroutine(durationCounterCoroutine);
        }

        /// <summary>
        /// Called when the element is completely finished its execution.
        /// </summary>
        protected void OnFullyFinished()
        {
            switch (DeactivationType)
            {
                case DeactivationType.DisableOnFinished:
                    gameObject.SetActive(false);

                    break;
                case DeactivationType.DestroyOnFinished:
                    // Destroy is deferred to the end of the frame, so the OnFinished listeners
                    // below still run.
                    Destroy(gameObject);

                    break;
                default:
                    break;
            }

            if (OnFinished != null)
            {
                OnFinished.Invoke();
            }

            // Cleared last, so listeners invoked above still see the timer as busy.
            IsBusy = false;
        }

        // Coroutines

        /// <summary>
        /// Counts for the specified in <see cref="ActionTimer.Duration"/> duration and once it is done, if the timer is not waiting for the input, finishes the timer or sets the <see cref="ActionTimer.waitingForInput"/> to true.
        /// </summary>
        /// <returns> Wait time. </returns>
        private IEnumerator DurationCounterCoroutine()
        {
            // A zero or negative Duration finishes in the same frame, with no wait at all.
            if (Duration > 0)
            {
                yield return new WaitForSeconds(Duration);
            }

            if (!WaitForUserInput)
            {
                OnReadyToProceed();
            }
            else
            {
                waitingForInput = true;
            }
        }

        private void InitializeInputEventTrigger()
        {
            EventTrigger trigger = GetComponent<EventTrigger>();
            // Reuses an existing EventTrigger so its other entries stay in place.
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<EventTrigger>();
            }

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((eventData) => { TriggerInput(); });
            // Each call adds another entry, so a second call would make one press trigger input
            // twice.
            trigger.triggers.Add(entry);
        }
    }
}

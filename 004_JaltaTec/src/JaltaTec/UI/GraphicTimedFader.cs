using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utilities.Fading;

namespace JaltaTec.UI
{
    /// <summary>
    /// Same state machine as ImageTimedFader but for any Graphic, with Unity-owned coroutines that
    /// stop when the object is disabled.
    /// </summary>
    public class GraphicTimedFader : ActionTimer
    {
        // Public settings

        /// <summary>
        /// Whether or not the delay is in frames or in time.
        /// </summary>
        public bool DelayInFrames;

        /// <summary>
        /// Defines the time to wait before the element activation.
        /// </summary>
        public float StartDelay;

        /// <summary>
        /// Define the timer fading type.
        /// </summary>
        public FadeType FadingType;

        /// <summary>
        /// Fading speed of the image.
        /// </summary>
        public float FadingSpeed = 1;

        /// <summary>
        /// Event called after fading out is over.
        /// </summary>
        public UnityEvent OnFadedOut;
        /// <summary>
        /// Event called after fading in is over.
        /// </summary>
        public UnityEvent OnFadedIn;

        // Private members

        /// <summary>
        /// Handles image fading.
        /// </summary>
        protected SingleGraphicFader fader;

        /// <summary>
        /// Defines actions that should be done at the image activation.
        /// </summary>
        protected Dictionary<FadeType, Action> activationActions = new Dictionary<FadeType, Action>();
        /// <summary>
        /// Defines actions to be done after the image has be faded in.
        /// </summary>
        protected Dictionary<FadeType, Action> onFadedInActions = new Dictionary<FadeType, Action>();
        /// <summary>
        /// Defines actions to be done after the image has be faded in and the user is ready to proceded.
        /// </summary>
        protected Dictionary<FadeType, Action> onReadyToProceed = new Dictionary<FadeType, Action>();
        /// <summary>
        /// Defines actions to be done after the image has be faded out.
        /// </summary>
        protected Dictionary<FadeType, Action> onFadedOutActions = new Dictionary<FadeType, Action>();

        /// <summary>
        /// Unlike ImageTimedFader, this does not halt earlier coroutines, so reactivating during a
        /// fade can run two fades at once.
        /// </summary>
        public override void Activate()
        {
            gameObject.SetActive(true);

            IsBusy = true;

            if (StartDelay > 0)
            {
                // StartCoroutine needs an active GameObject, which is why SetActive comes first.
                StartCoroutine(DelayCoroutine());
            }
            else
            {
                // Every FadeType must be in each table, or the indexer throws
                // KeyNotFoundException.
                activationActions[FadingType].Invoke();
            }
        }

        IEnumerator DelayCoroutine()
        {
            if (DelayInFrames)
            {
                // StartDelay is truncated to whole frames: 2.7 waits 2 frames. A negative value
                // clamps to 0.
                for (int frame = 0, limit = (int)Mathf.Clamp(StartDelay, 0f, float.MaxValue); frame < limit; frame++)
                {
                    yield return null;
                }
            }
            else
            {
                yield return new WaitForSeconds(StartDelay);
            }

            activationActions[FadingType].Invoke();
        }

        /// <summary>
        /// Order matters: the event subscription and the actions both need the fader built first.
        /// </summary>
        protected virtual void Awake()
        {
            InitializeFader();
            SubscribeToFaderEvents();
            InitializeActions();
        }

        protected override void OnReadyToProceed()
        {
            // Replaces the base finish, so finishing goes through the FadeType table.
            onReadyToProceed[FadingType].Invoke();
        }

        private void StartFadingIn()
        {
            StartCoroutine(fader.FadeInCoroutine());
        }

        private void StartFadingOut()
        {
            StartCoroutine(fader.FadeOutCoroutine());
        }

        private void OnFadingInFinished()
        {
            if (OnFadedIn != null)
            {
                OnFadedIn.Invoke();
            }

            onFadedInActions[FadingType].Invoke();
        }

        private void OnFadingOutFinished()
        {
            if (OnFadedOut != null)
            {
                OnFadedOut.Invoke();
            }

            onFadedOutActions[FadingType].Invoke();
        }

        private void SubscribeToFaderEvents()
        {
            fader.OnFadedIn += OnFadingInFinished;
            fader.OnFadedOut += OnFadingOutFinished;
        }

        private void UnsubscribeFromFaderEvents()
        {
            fader.OnFadedIn -= OnFadingInFinished;
            fader.OnFadedOut -= OnFadingOutFinished;
        }

        private void InitializeFader()
        {
            Graphic graphic = GetComponent<Graphic>();
            // Without a Graphic, fader stays null and the subscription that follows throws.
            if (graphic == null)
            {
                Debug.Log(
                    string.Format("Graphic required by {0} was not found in this object", typeof(GraphicTimedFader)),
                    this
                );

                return;
            }

            fader = new SingleGraphicFader(graphic, FadingSpeed);
        }

        private void InitializeActions()
        {
            // Activation actions.

            activationActions.Add(FadeType.In, () => { StartFadingIn(); });
            // InOut starts visible, so it skips the fade in and counts first. Its faded-in entry
            // is therefore unreachable.
            activationActions.Add(FadeType.InOut, () => { StartDurationCounter(); });
            // InWizInput follows In, but after the duration it fades out before finishing.
            activationActions.Add(FadeType.InWizInput, () => { StartFadingIn(); });
            // Out: fade out, wait Duration, then fade back in and finish once faded in.
            activationActions.Add(FadeType.Out, () => { StartFadingOut(); });

            // On faded in finished actions.

            onFadedInActions.Add(FadeType.In, () => { StartDurationCounter(); });
            onFadedInActions.Add(FadeType.InOut, () => { Debug.Log("WARNING: This state should be impossible to reach"); });
            onFadedInActions.Add(FadeType.InWizInput, () => { StartDurationCounter(); });
            onFadedInActions.Add(FadeType.Out, () => { OnFullyFinished(); });

            // On ready to proceed actions.

            onReadyToProceed.Add(FadeType.In, () => { OnFullyFinished(); });
            onReadyToProceed.Add(FadeType.InOut, () => { StartFadingOut(); });
            onReadyToProceed.Add(FadeType.InWizInput, () => { StartFadingOut(); });
            onReadyToProceed.Add(FadeType.Out, () => { StartFadingIn(); });

            // On faded out finished actions.

            onFadedOutActions.Add(FadeType.In, () => { Debug.Log("WARNING: This state should be impossible to reach"); });
            onFadedOutActions.Add(FadeType.InOut, () => { OnFullyFinished(); });
            onFadedOutActions.Add(FadeType.InWizInput, () => { OnFullyFinished(); });
            // For Out, the duration runs while hidden, and the fade in afterwards leads to the
            // finish.
            onFadedOutActions.Add(FadeType.Out, () => { StartDurationCounter(); });
        }
    }
}

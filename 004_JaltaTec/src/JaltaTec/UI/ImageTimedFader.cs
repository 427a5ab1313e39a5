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
    /// Component that allows to play a fading animation once the object is activated. This object can be ether fade in, fade in then fade out on its own, fade in and then wait for input before fading out or simply fade out.
    /// </summary>
    public class ImageTimedFader : ActionTimer, IFader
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
        /// Alpha applied to the image when the fader is initialized.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float initialAlpha;

        /// <summary>
        /// How fast does the fade animation go.
        /// </summary>
        public float FadingSpeed = 1;

        /// <summary>
        /// Event called after fading out is over.
        /// </summary>
        [SerializeField]
        private UnityEvent m_onFadedOut;
        /// <summary>
        /// Event called after fading in is over.
        /// </summary>
        [SerializeField]
        private UnityEvent m_onFadedIn;
        /// <summary>
        /// The UnityEvents are exposed through properties to satisfy IFader.
        /// </summary>
        public UnityEvent OnFadedIn { get => m_onFadedIn; set => m_onFadedIn = value; }
        public UnityEvent OnFadedOut { get => m_onFadedOut; set => m_onFadedOut = value; }

        // Private members

        /// <summary>
        /// Handles image fading.
        /// </summary>
        protected SingleImageFader fader;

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

        // Coroutine variables
        private IEnumerator fadingInCoroutine;
        private IEnumerator fadingOutCoroutine;
        private IEnumerator delayCoroutine;


        /// <summary>
        /// FadeIn and FadeOut both just run the configured FadingType. The direction comes from
        /// FadingType, not from the method called.
        /// </summary>
        public void FadeIn()
        {
            Activate();
        }

        public void FadeOut()
        {
            Activate();
        }

        public override void Activate()
        {
            // Halting first keeps a re-activation from running two fades or timers against the
            // same image.
            StopCoroutines();

            gameObject.SetActive(true);

            IsBusy = true;

            if (StartDelay > 0)
            {
                delayCoroutine = DelayCoroutine();
                Coroutiner.RunCoroutine(delayCoroutine);
            }
            else
            {
                activationActions[FadingType].Invoke();
            }
        }

        protected override void StopCoroutines()
        {
            base.StopCoroutines();

            Coroutiner.HaltCoroutine(fadingInCoroutine);
            Coroutiner.HaltCoroutine(fadingOutCoroutine);
            Coroutiner.HaltCoroutine(delayCoroutine);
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

        protected virtual void Awake()
        {
            InitializeFader();
            SubscribeToFaderEvents();
            InitializeActions();
        }

        private void Update()
        {
            // Lets FadingSpeed be changed in the Inspector or at runtime; it takes effect on the
            // next frame. This throws if the Image was missing.
            if (FadingSpeed != fader.FadingSpeed)
            {
                fader.FadingSpeed = FadingSpeed;
            }
        }

        protected override void OnReadyToProceed()
        {
            onReadyToProceed[FadingType].Invoke();
        }

        private void StartFadingIn()
        {
            fadingInCoroutine = fader.FadeInCoroutine();
            Coroutiner.RunCoroutine(fadingInCoroutine);
        }

        private void StartFadingOut()
        {
            fadingOutCoroutine = fader.FadeOutCoroutine();
            Coroutiner.RunCoroutine(fadingOutCoroutine);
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
            Image image = GetComponent<Image>();
            // Without an Image, fader stays null and Awake throws when it subscribes.
            if (image == null)
            {
                Debug.Log(
                    string.Format("Image required by {0} was not found in this object", typeof(ImageTimedFader)),
                    this
                );

                return;
            }

            Color initialColor = image.color;
            // Alpha is forced to initialAlpha before the first fade. With the default of 0, an In
            // fader starts invisible.
            initialColor.a = initialAlpha;
            image.color = initialColor;

            fader = new SingleImageFader(image, FadingSpeed);
        }

        private void InitializeActions()
        {
            // Activation actions.

            activationActions.Add(FadeType.In, () => { StartFadingIn(); });
            // InOut starts visible, so it counts first. Its faded-in entry is therefore
            // unreachable.
            activationActions.Add(FadeType.InOut, () => { StartDurationCounter(); });
            activationActions.Add(FadeType.InWizInput, () => { StartFadingIn(); });
            // Out fades out, waits Duration, fades back in, then finishes.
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
            // Every FadeType needs an entry in each of the four tables, or the indexer throws.
            onFadedOutActions.Add(FadeType.InOut, () => { OnFullyFinished(); });
            onFadedOutActions.Add(FadeType.InWizInput, () => { OnFullyFinished(); });
            onFadedOutActions.Add(FadeType.Out, () => { StartDurationCounter(); });
        }
    }
}

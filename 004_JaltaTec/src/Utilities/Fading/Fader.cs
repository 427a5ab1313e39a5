/*
 * Base for alpha fades run as coroutines. The public methods return iterators that the caller must
 * run. Each step calls LerpAlphaToValue once and then yields. A step repeats until the subclass
 * check reports the limit reached, and then OnFadedIn or OnFadedOut is raised. Subclasses decide
 * which graphics are read and written.
 */
using System.Collections;
using UnityEngine.UI;

namespace Utilities.Fading
{
    public abstract class Fader
    {
        public float FadingSpeed { get; set; }

        public event System.Action OnFadedIn;
        public event System.Action OnFadedOut;

        public IEnumerator FadeOutAndInCoroutine(int nubmerOfFades)
        {
            return FadeInAndOut(nubmerOfFades);
        }

        public IEnumerator FadeOutCoroutine()
        {
            return FadeOut();
        }

        public IEnumerator FadeInCoroutine()
        {
            return FadeIn();
        }

        public IEnumerator FadeOutToAlphaCoroutine(float finalAlpha)
        {
            return FadeOutToValue(finalAlpha);
        }

        public IEnumerator FadeInToAlphaCoroutine(float finalAlpha)
        {
            return FadeInToValue(finalAlpha);
        }

        /// <summary>
        /// Each cycle fades fully in and then fully out, whatever the public name says; zero or
        /// fewer fades yields nothing.
        /// </summary>
        private IEnumerator FadeInAndOut(int numberOfFades)
        {
            for (int i = 0; i < numberOfFades; i++)
            {
                // Both iterators are created here, but fadeOut does no work until it is stepped
                // after fadeIn ends.
                var fadeIn = FadeIn();

                var fadeOut = FadeOut();
                while (fadeIn.MoveNext())
                {
                    yield return fadeIn.Current;
                }

                while (fadeOut.MoveNext())
                {
                    yield return fadeOut.Current;
                }
            }
        }

        private IEnumerator FadeOutToValue(float value)
        {
            while (!IsFadedOut(value))
            {
                // The lerp only closes part of the gap each step, so it would never quite reach
                // the limit. Aiming 0.1 past the limit lets the check pass in a finite number of
                // steps.
                LerpAlphaToValue(value - 0.1f);

                yield return null;
            }

            if (OnFadedOut != null)
                OnFadedOut();
        }

        private IEnumerator FadeInToValue(float value)
        {
            while (!IsFadedIn(value))
            {
                LerpAlphaToValue(value + 0.1f);

                yield return null;
            }

            if (OnFadedIn != null)
                OnFadedIn();
        }

        private IEnumerator FadeOut()
        {
            while (!IsFullyInvisible())
            {
                // Same overshoot as above: aiming at -0.1 lets alpha actually reach 0.
                LerpAlphaToValue(-0.1f);

                yield return null;
            }

            if (OnFadedOut != null)
                OnFadedOut();
        }

        private IEnumerator FadeIn()
        {
            while (!IsFullyVisible())
            {
                // Aiming at 1.1 lets alpha actually reach 1.
                LerpAlphaToValue(1.1f);

                yield return null;
            }

            if (OnFadedIn != null)
                OnFadedIn();
        }

        /// <summary>
        /// Subclasses move alpha part way toward value per call; the Is* checks compare the current
        /// alpha with 0, 1 or the given limit.
        /// </summary>
        protected abstract void LerpAlphaToValue(float value);

        protected abstract void SetAlpha(float alpha);

        protected abstract bool IsFullyVisible();

        protected abstract bool IsFullyInvisible();

        protected abstract bool IsFadedOut(float alphaLimit);

        protected abstract bool IsFadedIn(float alphaLimit);
    }

}

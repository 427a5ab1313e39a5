/*
 * Fades a single UI Image by rewriting its color with a new alpha and the same RGB. Its checks
 * compare that alpha with 0, 1 or a given limit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utilities.Fading
{
    public class SingleImageFader : Fader
    {
        UnityEngine.UI.Image imageFaded;

        public SingleImageFader(UnityEngine.UI.Image imageFaded, float fadingSpeed)
        {
            this.imageFaded = imageFaded;
            FadingSpeed = fadingSpeed;
        }

        /// <summary>
        /// Sets alpha at once, with no animation and no OnFadedIn or OnFadedOut.
        /// </summary>
        public void SetImageAlphaValue(float value)
        {
            SetAlpha(value);
        }

        protected override void LerpAlphaToValue(float value)
        {
            // Each call closes the fraction deltaTime times FadingSpeed of the gap. Alpha 0.5
            // toward 1.1 with a product of 0.1 gives 0.56.
            var imageAlpha = Mathf.Lerp(imageFaded.color.a, value, Time.deltaTime * FadingSpeed);

            SetAlpha(imageAlpha);
        }

        protected override void SetAlpha(float alpha)
        {
            imageFaded.color = new Color(imageFaded.color.r, imageFaded.color.g, imageFaded.color.b, alpha);
        }

        protected override bool IsFullyVisible()
        {
            return imageFaded.color.a >= 1f;
        }

        protected override bool IsFullyInvisible()
        {
            return imageFaded.color.a <= 0f;
        }

        protected override bool IsFadedOut(float alphaLimit)
        {
            return imageFaded.color.a <= alphaLimit;
        }

        protected override bool IsFadedIn(float alphaLimit)
        {
            return imageFaded.color.a >= alphaLimit;
        }
    }
}

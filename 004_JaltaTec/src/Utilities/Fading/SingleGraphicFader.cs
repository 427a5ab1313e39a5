/*
 * Fades one UI Graphic by rewriting its color with a new alpha and the same RGB. Its checks
 * compare that alpha with 0, 1 or a given limit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utilities.Fading
{
    public class SingleGraphicFader : Fader
    {
        Graphic graphic;

        public SingleGraphicFader(Graphic graphic, float fadingSpeed)
        {
            this.graphic = graphic;
            FadingSpeed = fadingSpeed;
        }

        /// <summary>
        /// Sets alpha at once, with no animation and no fade events.
        /// </summary>
        public void SetImageAlphaValue(float value)
        {
            SetAlpha(value);
        }

        protected override void LerpAlphaToValue(float value)
        {
            // For example, alpha 1 toward -0.1 with deltaTime 0.02 and speed 5 gives t 0.1 and
            // alpha 0.89.
            var imageAlpha = Mathf.Lerp(graphic.color.a, value, Time.deltaTime * FadingSpeed);

            SetAlpha(imageAlpha);
        }

        protected override void SetAlpha(float alpha)
        {
            graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, alpha);
        }

        protected override bool IsFullyVisible()
        {
            return graphic.color.a >= 1f;
        }

        protected override bool IsFullyInvisible()
        {
            return graphic.color.a <= 0f;
        }

        protected override bool IsFadedOut(float alphaLimit)
        {
            return graphic.color.a <= alphaLimit;
        }

        protected override bool IsFadedIn(float alphaLimit)
        {
            return graphic.color.a >= alphaLimit;
        }
    }
}

/*
 * Fades several images as one. Only the first image's alpha drives the lerp and every check, and
 * SetAlpha writes the new alpha to all images while keeping each one's RGB.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utilities.Fading
{
    public class MultiImageFader : Fader
    {
        UnityEngine.UI.Image[] imagesFaded;

        public MultiImageFader(UnityEngine.UI.Image[] imagesFaded, float fadingSpeed)
        {
            this.imagesFaded = imagesFaded;
            FadingSpeed = fadingSpeed;
        }

        protected override void LerpAlphaToValue(float value)
        {
            // The step is deltaTime times FadingSpeed. From 0 toward 1.1 with deltaTime 0.02 and
            // speed 5, t is 0.1, giving 0.11. Lerp clamps t to 1, so a larger product jumps
            // straight to the target.
            var imageAlpha = Mathf.Lerp(imagesFaded[0].color.a, value, Time.deltaTime * FadingSpeed);

            SetAlpha(imageAlpha);
        }

        protected override void SetAlpha(float alpha)
        {
            for (int i = 0; i < imagesFaded.Length; i++)
            {
                // Only alpha changes; each image keeps its own RGB.
                imagesFaded[i].color = new Color(imagesFaded[i].color.r, imagesFaded[i].color.g, imagesFaded[i].color.b, alpha);
            }
        }

        protected override bool IsFullyVisible()
        {
            return imagesFaded[0].color.a >= 1f;
        }

        protected override bool IsFullyInvisible()
        {
            return imagesFaded[0].color.a <= 0f;
        }

        protected override bool IsFadedOut(float alphaLimit)
        {
            return imagesFaded[0].color.a <= alphaLimit;
        }

        protected override bool IsFadedIn(float alphaLimit)
        {
            return imagesFaded[0].color.a >= alphaLimit;
        }
    }
}

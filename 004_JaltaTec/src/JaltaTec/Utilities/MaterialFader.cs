/*
 * Fades a material's color alpha to 1 or 0 over several frames, running the coroutines on the
 * shared MonoSingleton instance. Each public method picks a target alpha and a stop test. The
 * coroutine then lerps from the starting color toward the target each frame until the test passes,
 * and then invokes the callback. The speed variant scales elapsed time by the speed, while the
 * duration variant divides elapsed time by the duration.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;


namespace JaltaTec.Utilities
{
    public class MaterialFader : MonoSingleton<MaterialFader>
    {
        public void FadeIn(Material material, float fadingSpeed, Action e_onFadedIn)
        {
            Func<Material, bool> e_hasReachedTargetOpacity = (Material mat) => { return mat.color.a >= 1f; };
            StartCoroutine(FadeCoroutine(material, fadingSpeed, 1f, e_onFadedIn, e_hasReachedTargetOpacity));
        }

        public void FadeOut(Material material, float fadingSpeed, Action e_onFadedOut)
        {
            Func<Material, bool> e_hasReachedTargetOpacity = (Material mat) => { return mat.color.a <= 0f; };

            StartCoroutine(FadeCoroutine(material, fadingSpeed, 0f, e_onFadedOut, e_hasReachedTargetOpacity));
        }


        public void FadeInWithDuration(Material material, float fadingDuration, Action e_onFadedIn)
        {
            Func<Material, bool> e_hasReachedTargetOpacity = (Material mat) => { return mat.color.a >= 1f; };
            StartCoroutine(FadeCoroutineWithDuration(material, fadingDuration, 1f, e_onFadedIn, e_hasReachedTargetOpacity));
        }

        public void FadeOutWithDuration(Material material, float fadingDuration, Action e_onFadedOut)
        {
            Func<Material, bool> e_hasReachedTargetOpacity = (Material mat) => { return mat.color.a <= 0f; };

            StartCoroutine(FadeCoroutineWithDuration(material, fadingDuration, 0f, e_onFadedOut, e_hasReachedTargetOpacity));
        }

        IEnumerator FadeCoroutine(Material material, float fadingSpeed, float targetAlpha, Action e_onFaded, Func<Material, bool> e_hasFaded)
        {
            Color initialColor = material.color;
            Color targetColor = new Color(material.color.r, material.color.g, material.color.b, targetAlpha);
            // Time.time is scaled time, so the fade slows or stops with Time.timeScale.
            float initialTime = Time.time;

            // The test runs before any change, so a material already at the target calls back at
            // once without waiting a frame.
            while (!e_hasFaded(material))
            {
                // Half the elapsed time multiplied by the speed: speed 1 finishes in 2 seconds and
                // speed 4 in 0.5. Color.Lerp clamps at 1, so alpha lands exactly on the target and
                // the test passes.
                float delta = (Time.time - initialTime) * (1.0f / 2.0f) * fadingSpeed;

                Color currentcolor = Color.Lerp(initialColor, targetColor, delta);
                material.color = currentcolor;
                yield return null;
            }

            e_onFaded.InvokeIfNotNull();
        }

        IEnumerator FadeCoroutineWithDuration(Material material, float fadeDuration, float targetAlpha, Action e_onFaded, Func<Material, bool> e_hasFaded)
        {
            Color initialColor = material.color;
            Color targetColor = new Color(material.color.r, material.color.g, material.color.b, targetAlpha);
            float initialTime = Time.time;

            while (!e_hasFaded(material))
            {
                float delta = Time.time - initialTime;

                // With a 2 second duration, after 0.5 seconds alpha is a quarter of the way from
                // its start value to the target.
                Color currentcolor = Color.Lerp(initialColor, targetColor, delta / fadeDuration);
                material.color = currentcolor;
                yield return null;
            }

            e_onFaded.InvokeIfNotNull();
        }
    }
}

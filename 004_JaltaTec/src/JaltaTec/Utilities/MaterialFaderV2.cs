/*
 * Animates float shader properties, looked up by property ID, on one material or an array of them.
 * It also cross-fades between two pairs of materials while moving the player. Each public method
 * hands a coroutine to Coroutiner.RunCoroutine. The coroutines share one loop pattern: when the
 * duration is positive, the loop waits a frame, lerps from the starting value by elapsed time over
 * duration, and writes the value. With a zero or negative duration, the preset end value is
 * written on the first pass, so the loop ends without yielding and the callback runs at once.
 * Timing uses scaled Time.time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

namespace JaltaTec.Utilities
{
    public static class MaterialFaderV2
    {
        public static void FadeInWithDuration(Material material, int propID, float fadingDuration, Action e_onFaded) 
        {
            Coroutiner.RunCoroutine(FadeInWithDurationCoroutine(material, propID, fadingDuration, e_onFaded));
        }

        public static void FadeInWithDuration(Material[] materials, int propID, float fadingDuration, Action e_onFaded) 
        {
            Coroutiner.RunCoroutine(FadeInWithDurationCoroutine(materials, propID, fadingDuration, e_onFaded));
        }

        public static void MoveToNextDepthmapPano(Material currentMaterial, Material currentMaterialRight, Material nextMaterial, Material nextMaterialRight, int alphaPropID, int displacementPropID, float displacement, Vector3 targetPosition, Transform player, float fadingDuration, Action e_onFaded)
        {
            Coroutiner.RunCoroutine(MoveToNextDepthmapPanoCoroutine(currentMaterial, currentMaterialRight, nextMaterial, nextMaterialRight, alphaPropID, displacementPropID, displacement, targetPosition, player, fadingDuration, e_onFaded));
        }

        public static void FadeOutWithDuration(Material material, int propID, float fadingDuration, Action e_onFaded) 
        {
            Coroutiner.RunCoroutine(FadeOutWithDurationCoroutine(material, propID, fadingDuration, e_onFaded));
        }

        public static void FadeOutWithDuration(Material[] materials, int propID, float fadingDuration, Action e_onFaded) 
        {
            Coroutiner.RunCoroutine(FadeOutWithDurationCoroutine(materials, propID, fadingDuration, e_onFaded));
        }

        /// <summary>
        /// Fades the current pair (a material and its Right counterpart) out and the next pair in
        /// through the alpha property. At the same time it moves the player toward targetPosition
        /// and shifts displacement from the next pair to the current pair, all by the same elapsed
        /// fraction. The loop stops when the current material's alpha reaches 0.
        /// </summary>
        private static IEnumerator MoveToNextDepthmapPanoCoroutine(Material currentMaterial, Material currentMaterialRight, Material nextMaterial, Material nextMaterialRight, int alphaPropID, int displacementPropID, float displacement, Vector3 targetPosition, Transform player, float fadingDuration, Action e_onFaded)
        {
            float initialMatPropertyFactor = currentMaterial.GetFloat(alphaPropID);
            float initalTime = Time.time;
            Vector3 initialPlayerPosition = player.position;

            //declare variables I want to change throughout my transition
            float curMatNewFactor = 0f;
            float nextMatNewFactor = 1f;
            Vector3 playerNewPos = targetPosition;
            float displacementUpdate = 0f;

            // If the player does not move, there is no displacement effect and both ramps stay at
            // 0.
            if (initialPlayerPosition == playerNewPos)
            {
                displacement = 0f;
            }


            // A queue of 3001 draws the current pair after the next pair at 3000, which keeps the
            // fading image on top; the current pair goes back to 3000 at the end.
            currentMaterial.renderQueue = 3001;
            currentMaterialRight.renderQueue = 3001;
            nextMaterial.renderQueue = 3000;
            nextMaterialRight.renderQueue = 3000;

            while (currentMaterial.GetFloat(alphaPropID) > 0)
            {
                if (fadingDuration > 0.0f)
                {
                    yield return null;

                    float timeOffset = Time.time - initalTime;

                    // Trace with a start alpha of 1 and a duration of 2: at 0.5 s the fraction is
                    // 0.25, so the current alpha is 0.75, the next alpha 0.25, the player a
                    // quarter of the way along, the current displacement 0.25 of the total and the
                    // next 0.75. Mathf.Lerp and Vector3.Lerp clamp, so at 2 s the values end
                    // exactly at 0, 1, the target and the full displacement.
                    curMatNewFactor = Mathf.Lerp(initialMatPropertyFactor, 0f, timeOffset / fadingDuration);

                    // The next alpha is the complement of the current one, so with a start alpha
                    // of 0.8 the next pair starts near 0.2 rather than 0.
                    nextMatNewFactor = 1 - curMatNewFactor;
                    playerNewPos = Vector3.Lerp(initialPlayerPosition, targetPosition, timeOffset / fadingDuration);

                    displacementUpdate = Mathf.Lerp(0, displacement, timeOffset / fadingDuration);
                }

                currentMaterial.SetFloat(alphaPropID, curMatNewFactor);
                currentMaterialRight.SetFloat(alphaPropID, curMatNewFactor);
                nextMaterial.SetFloat(alphaPropID, nextMatNewFactor);
                nextMaterialRight.SetFloat(alphaPropID, nextMatNewFactor);

                player.position = playerNewPos;

                currentMaterial.SetFloat(displacementPropID, displacementUpdate);
                currentMaterialRight.SetFloat(displacementPropID, displacementUpdate);
                nextMaterial.SetFloat(displacementPropID, displacement - displacementUpdate);
                nextMaterialRight.SetFloat(displacementPropID, displacement - displacementUpdate);
            }

            // Displacement is cleared on all four materials once the fade is done; the next
            // materials keep renderQueue 3000.
            currentMaterial.SetFloat(displacementPropID, 0);
            currentMaterialRight.SetFloat(displacementPropID, 0);
            nextMaterial.SetFloat(displacementPropID, 0);
            nextMaterialRight.SetFloat(displacementPropID, 0);
                
            currentMaterial.renderQueue = 3000;
            currentMaterialRight.renderQueue = 3000;
            e_onFaded.InvokeIfNotNull();
        }

        private static IEnumerator FadeInWithDurationCoroutine(Material material, int propID, float fadeDuration, Action e_onFaded)
        {
            float initialMatPropertyFactor = material.GetFloat(propID);
            float initialTime = Time.time;

            //declare variables I want to change throughout my transition
            float newFactor = 1f;



            // The loop test reads the material, so a value already at 1 skips the loop and calls
            // back at once.
            while (material.GetFloat(propID) < 1)
            {
                if (fadeDuration > 0.0f)
                {
                    yield return null;
                    float deltaTime = Time.time - initialTime;

                    // For example, with a start of 0.2 and a duration of 2, the value is 0.6 after
                    // 1 s; Lerp clamps, so it reaches exactly 1 and the loop ends.
                    newFactor = Mathf.Lerp(initialMatPropertyFactor, 1, deltaTime / fadeDuration);
                }

                material.SetFloat(propID, newFactor);
            }

            e_onFaded.InvokeIfNotNull();
        }

        private static IEnumerator FadeInWithDurationCoroutine(Material[] materials, int propID, float fadeDuration, Action e_onFaded)
        {
            // A null or empty array calls back immediately.
            if (materials == null || materials.Length == 0)
            {
                e_onFaded.InvokeIfNotNull();
                yield break;
            }

            // Only the first material's value is read, both for the start and for the loop test;
            // every material then gets that same value, which pulls the others onto the first
            // one's curve.
            float initialMatPropertyFactor = materials[0].GetFloat(propID);
            float initialTime = Time.time;

            //declare variables I want to change throughout my transition
            float newFactor = 1f;



            while (materials[0].GetFloat(propID) < 1)
            {
                if (fadeDuration > 0.0f)
                {
                    yield return null;
                    float deltaTime = Time.time - initialTime;

                    newFactor = Mathf.Lerp(initialMatPropertyFactor, 1, deltaTime / fadeDuration);
                }
                for (int m = 0; m < materials.Length; m++)
                {
                    materials[m].SetFloat(propID, newFactor);
                }
            }

            e_onFaded.InvokeIfNotNull();
        }

        private static IEnumerator FadeOutWithDurationCoroutine(Material material, int propID, float fadeDuration, Action e_onFaded)
        {
            float initialMatPropertyFactor = material.GetFloat(propID);
            float initialTime = Time.time;

            //declare variables I want to change throughout my transition
            float newFactor = 0f;



            while (material.GetFloat(propID) > 0)
            {
                if (fadeDuration > 0.0f)
                {
                    yield return null;
                    float deltaTime = Time.time - initialTime;

                    // Lerp clamps, so the value reaches exactly 0 and the loop test stops.
                    newFactor = Mathf.Lerp(initialMatPropertyFactor, 0f, deltaTime / fadeDuration);
                }

                material.SetFloat(propID, newFactor);
            }

            e_onFaded.InvokeIfNotNull();
        }

        private static IEnumerator FadeOutWithDurationCoroutine(Material[] materials, int propID, float fadeDuration, Action e_onFaded)
        {
            if (materials == null || materials.Length == 0)
            {
                e_onFaded.InvokeIfNotNull();
                yield break;
            }

            // As in the fade in, the first material sets the start value and the end test for all
            // of them.
            float initialMatPropertyFactor = materials[0].GetFloat(propID);
            float initialTime = Time.time;

            //declare variables I want to change throughout my transition
            float newFactor = 0f;



            while (materials[0].GetFloat(propID) > 0f)
            {
                if (fadeDuration > 0.0f)
                {
                    yield return null;
                    float deltaTime = Time.time - initialTime;

                    newFactor = Mathf.Lerp(initialMatPropertyFactor, 0f, deltaTime / fadeDuration);
                }
                for (int m = 0; m < materials.Length; m++)
                {
                    materials[m].SetFloat(propID, newFactor);
                }
            }

            e_onFaded.InvokeIfNotNull();
        }
    }
}

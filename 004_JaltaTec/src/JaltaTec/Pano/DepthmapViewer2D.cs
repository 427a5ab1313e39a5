/*
 * Shows panoramic content through the current sub-viewer from the Viewer base class, and forwards
 * its fade and swap completions as this viewer's one-shot events. SwapPano looks up the action
 * registered for the current sub-viewer type; Initialize registers one only for Primary. That
 * action also honours a static, single-use fade-time override. It subscribes OnSwappingFinished
 * before starting the swap, so completion reaches E_OneShotOnFinishedSwapping.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
    public class DepthmapViewer2D : Viewer, IViewer
    {
        /// <summary>
        /// -1 means no override. The field is static, so a value set here applies to the next
        /// Primary swap of any DepthmapViewer2D instance.
        /// </summary>
        public static float FadeTimeOverride = -1f;

        public event Action E_OneShotOnFinishedFadeIn;
        public event Action E_OneShotOnFinishedFadeOut;
        public event Action E_OneShotOnFinishedSwapping;

        public float ViewerFadeTime;
        public float ViewerFadingSpeed = 1f;
        public Transform SphereTransform;

        Dictionary<SubViewerType, Action> d_panoSwappingActionsBySubviewerType = new Dictionary<SubViewerType, Action>();

        /// <summary>
        /// Resets the variant to 0 before swapping. Only Primary is registered, so any other
        /// sub-viewer type makes the lookup throw KeyNotFoundException.
        /// </summary>
        public void SwapPano()
        {
            CurrentVariantIndex = 0;
            d_panoSwappingActionsBySubviewerType[currentSubViewerType]();
        }

        public void SetPano(PanoramicContent pano)
        {
            _currentPanoramic = pano;
            currentSubViewer.SetPano(pano);
        }

        /// <summary>
        /// Unlike SwapPano, these swap without the override and without the swap-finished relay.
        /// Passing 0 swaps instantly.
        /// </summary>
        public void LoadViewInstantly()
        {
            LoadViewFading(0);
        }

        public void LoadViewFading()
        {
            currentSubViewer.SwapWithDuration(ViewerFadeTime);
        }

        public void LoadViewFading(float fadeTime)
        {
            currentSubViewer.SwapWithDuration(fadeTime);
        }

        /// <summary>
        /// Completion is forwarded by a lambda added to the sub-viewer's one-shot event before the
        /// fade begins.
        /// </summary>
        public void FadeIn(float duration)
        {
            currentSubViewer.E_OneShotOnFadedIn += () => E_OneShotOnFinishedFadeIn.InvokeAndClear(ref E_OneShotOnFinishedFadeIn);
            currentSubViewer.FadeInWithDuration(duration);
        }

        public void FadeOut(float duration)
        {
            currentSubViewer.E_OneShotOnFadedOut += () => E_OneShotOnFinishedFadeOut.InvokeAndClear(ref E_OneShotOnFinishedFadeOut);
            currentSubViewer.FadeOutWithDuration(duration);
        }

        void OnSwappingFinished()
        {
            E_OneShotOnFinishedSwapping.InvokeAndClear(ref E_OneShotOnFinishedSwapping);
        }

        void InitializePanoSwappingActions()
        {
            d_panoSwappingActionsBySubviewerType.Add(SubViewerType.Primary, () =>
            {
                d_subViewersByType[SubViewerType.Primary].E_OneShotOnSwapped += OnSwappingFinished;

                // Any override above -1, including 0, is used for exactly one swap and then reset.
                // For example, setting 0 makes the next swap instant and the following one use
                // ViewerFadeTime again.
                if (FadeTimeOverride > -1)
                {
                    d_subViewersByType[SubViewerType.Primary].SwapWithDuration(FadeTimeOverride);
                    FadeTimeOverride = -1;
                    return;
                }

                d_subViewersByType[SubViewerType.Primary].SwapWithDuration(ViewerFadeTime);
            });
        }

        protected override void Initialize()
        {
            base.Initialize();
            InitializePanoSwappingActions();
        }
    }
}

/*
 * Shows panoramic content by handing most work to the current sub-viewer provided by the Viewer
 * base class, and relays its fade and swap completions as this viewer's one-shot events. SwapPano
 * runs a per-sub-viewer-type action that Initialize registers, so Initialize must run first. The
 * Primary action pulls SphereTransform back to the origin while the swap runs, and
 * OnSwappingFinished moves it to z = 1 when the swap completes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
    public class DepthmapViewer : Viewer, IViewer
    {
        public event Action E_OneShotOnFinishedFadeIn;
        public event Action E_OneShotOnFinishedFadeOut;
        public event Action E_OneShotOnFinishedSwapping;

        public float ViewerFadeTime;
        public float ViewerFadingSpeed = 1f;
        public Transform SphereTransform;

        Dictionary<SubViewerType, Action> d_panoSwappingActionsBySubviewerType = new Dictionary<SubViewerType, Action>();

        /// <summary>
        /// Only Primary has an action, so for any other currentSubViewerType this dictionary lookup
        /// throws KeyNotFoundException.
        /// </summary>
        public void SwapPano()
        {
            CurrentVariantIndex = 0;
            d_panoSwappingActionsBySubviewerType[currentSubViewerType]();
        }

        public void SetPano(PanoramicContent pano)
        {
            SphereTransform.localPosition = new Vector3(0f, 0f, 0f);
            _currentPanoramic = pano;
            currentSubViewer.SetPano(pano); 
            SphereTransform.localPosition = new Vector3(0f, 0f, 0f);
        }

        /// <summary>
        /// These calls go straight to the sub-viewer without subscribing OnSwappingFinished, so
        /// E_OneShotOnFinishedSwapping does not fire and the sphere is not moved. A fade time of 0
        /// swaps instantly.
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
        /// A relay lambda is added to the sub-viewer's one-shot event before the fade starts, so
        /// completion is forwarded through InvokeAndClear on E_OneShotOnFinishedFadeIn.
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
            SphereTransform.localPosition = new Vector3(0f, 0f, 1f);
        }

        void InitializePanoSwappingActions()
        {
            d_panoSwappingActionsBySubviewerType.Add(SubViewerType.Primary, () =>
            {
                // The completion handler is attached before the swap starts, so a swap that
                // finishes at once is still reported.
                d_subViewersByType[SubViewerType.Primary].E_OneShotOnSwapped += OnSwappingFinished;
                d_subViewersByType[SubViewerType.Primary].SwapWithDuration(ViewerFadeTime);
                SphereTransform.localPosition = new Vector3(0f, 0f, 0f);
            });
        }

        protected override void Initialize()
        {
            base.Initialize();
            InitializePanoSwappingActions();
        }
    }
}

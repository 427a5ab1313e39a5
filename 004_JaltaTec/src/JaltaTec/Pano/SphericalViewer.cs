/*
 * Front for the current sub-viewer: it assigns content, starts swaps and fades with a chosen
 * duration, and turns the sub-viewer's completion events into one-shot events of its own. Each
 * completion handler is subscribed before the operation starts and the public event is cleared
 * after it fires, so a subscriber is called at most once per operation. Swapping is dispatched
 * through a dictionary keyed by sub-viewer type that Initialize fills with a Primary entry only.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace JaltaTec.Pano
{
    public class SphericalViewer : Viewer, IViewer
    {
        public float ViewerFadingSpeed = 1;
        public float ViewerFadeTime = 0.5f;

        public event Action E_OneShotOnFinishedFadeIn;
        public event Action E_OneShotOnFinishedFadeOut;
        public event Action E_OneShotOnFinishedSwapping;

        private Dictionary<SubViewerType, Action> d_panoSwappingActionsBySubviewerType = new();

        /// <summary>
        /// Builds a new one-element array on each read, holding only the primary sub-viewer's left
        /// overlay.
        /// </summary>
        public TestOverlay[] LeftOverlays => new TestOverlay[] {primarySubViewer.LeftOverlay};

        public void SwapPano()
        {
            // The variant index is reset before every swap; the lookup uses the indexer, so the
            // current sub-viewer type must have an entry.
            CurrentVariantIndex = 0;

            d_panoSwappingActionsBySubviewerType[currentSubViewerType]();
        }

        public void SetPano(PanoramicContent pano)
        {
            _currentPanoramic = pano;
            currentSubViewer.SetPano(pano);
        }

        public void LoadViewInstantly()
        {
            // A fade time of 0 makes the swap appear at once.
            LoadViewFading(0f);
        }

        public void LoadViewFading()
        {
            currentSubViewer.SwapWithDuration(ViewerFadeTime);
        }
        
        public void LoadViewFading(float fadeTime)
        {
            currentSubViewer.SwapWithDuration(fadeTime);
        }

        public void FadeIn(float duration)
        {
            // Subscribing before the fade starts means a fade that finishes within the call still
            // reaches the handler.
            currentSubViewer.E_OneShotOnFadedIn += OnFinishedFadeIn;
            currentSubViewer.FadeInWithDuration(duration);
        }

        public void FadeOut(float duration)
        {
            currentSubViewer.E_OneShotOnFadedOut += OnFinishedFadeOut;
            // Both overlays are hidden at the start of the fade-out, not when it ends.
            currentSubViewer.LeftOverlay.gameObject.SetActive(false);
            currentSubViewer.RightOverlay.gameObject.SetActive(false);
            currentSubViewer.FadeOutWithDuration(duration);
        }

        private void OnFinishedFadeIn()
        {
            E_OneShotOnFinishedFadeIn.InvokeAndClear(ref E_OneShotOnFinishedFadeIn);
        }

        private void OnFinishedFadeOut()
        {
            E_OneShotOnFinishedFadeOut.InvokeAndClear(ref E_OneShotOnFinishedFadeOut);
        }

        private void OnSwappingFinished()
        {
            E_OneShotOnFinishedSwapping.InvokeAndClear(ref E_OneShotOnFinishedSwapping);
        }

        private void InitializePanoSwappingActions()
        {
            d_panoSwappingActionsBySubviewerType.Add(SubViewerType.Primary, () =>
            {
                d_subViewersByType[SubViewerType.Primary].E_OneShotOnSwapped += OnSwappingFinished;
                d_subViewersByType[SubViewerType.Primary].SwapWithDuration(ViewerFadeTime);
            });
        }

        protected override void Initialize()
        {
            base.Initialize();
            InitializePanoSwappingActions();
            // Base initialization runs first, then the swap actions are registered and the primary
            // sub-viewer's blend factor starts at 0.
            primarySubViewer.SetBlendFactor(0f);
        }
    }
}

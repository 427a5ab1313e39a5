/*
 * Viewer that passes content, swaps and fades to the current sub-viewer and turns that
 * sub-viewer's one-shot completion events into its own. SetPano only prepares content; SwapPano or
 * a LoadView call makes it visible. SwapPano resets the variant index and runs the swap action
 * registered for the current sub-viewer type. That action hooks completion and starts a swap
 * lasting ViewerFadeTime.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class VstripViewer : Viewer, IViewer
    {
        public float ViewerFadingSpeed = 1f;
        public float ViewerFadeTime = 0.5f;

        public event Action E_OneShotOnFinishedFadeIn;
        public event Action E_OneShotOnFinishedFadeOut;
        public event Action E_OneShotOnFinishedSwapping;

        /// <summary>
        /// Builds a new one-element array on each access.
        /// </summary>
        public TestOverlay[] LeftOverlays =>
            new TestOverlay[] { this.primarySubViewer.LeftOverlay };

        private readonly Dictionary<SubViewerType, Action> _panoSwappingActionsBySubviewerType = new Dictionary<SubViewerType, Action>();


        public void SwapPano()
        {
            CurrentVariantIndex = 0;
            _panoSwappingActionsBySubviewerType[currentSubViewerType].Invoke();
        }
        
        public void SetPano(PanoramicContent pano)
        {
            _currentPanoramic = pano;
            currentSubViewer.SetPano(pano);
        } 

        /// <summary>
        /// The LoadView methods do not subscribe OnSwappingFinished, so E_OneShotOnFinishedSwapping
        /// is raised only for swaps started through SwapPano.
        /// </summary>
        public void LoadViewInstantly()
        {
            LoadViewFading(0);
        }

        public void LoadViewFading(float fadeTime)
        {
            currentSubViewer.SwapWithDuration(fadeTime);
        }

        public void LoadViewFading()
        {
            currentSubViewer.SwapWithDuration(ViewerFadeTime);
        }

        public void FadeIn(float duration)
        {
            // Subscribing before starting matters if the fader completes at once, for example with
            // a zero duration.
            currentSubViewer.E_OneShotOnFadedIn += OnFadedIn;
            currentSubViewer.FadeInWithDuration(duration);
        }

        public void FadeOut(float duration)
        {
            currentSubViewer.E_OneShotOnFadedOut += OnFadedOut;
            // Overlays are hidden at once rather than faded with the view.
            currentSubViewer.LeftOverlay.gameObject.SetActive(false);
            currentSubViewer.RightOverlay.gameObject.SetActive(false);
            currentSubViewer.FadeOutWithDuration(duration);
        }

        private void OnFadedIn()
        {
            E_OneShotOnFinishedFadeIn.InvokeAndClear(ref E_OneShotOnFinishedFadeIn);
        }
        
        private void OnFadedOut()
        {
            E_OneShotOnFinishedFadeOut.InvokeAndClear(ref E_OneShotOnFinishedFadeOut);
        }

        private void OnSwappingFinished()
        {
            
            E_OneShotOnFinishedSwapping.InvokeAndClear(ref E_OneShotOnFinishedSwapping);
        }

        private void InitializePanoSwappingActions()
        {
            _panoSwappingActionsBySubviewerType.Add(SubViewerType.Primary, () =>
            {
                d_subViewersByType[SubViewerType.Primary].E_OneShotOnSwapped += OnSwappingFinished;
                d_subViewersByType[SubViewerType.Primary].SwapWithDuration(ViewerFadeTime);
            });
        }

        protected override void Initialize()
        {
            base.Initialize();
            InitializePanoSwappingActions();
            // A blend of 0 starts the view on the primary texture; this goes through
            // SetBlendFactor, which acts on d_viewMaterialsByType.
            this.primarySubViewer.SetBlendFactor(0);
        }
    }
}

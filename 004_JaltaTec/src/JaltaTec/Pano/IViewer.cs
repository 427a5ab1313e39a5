/*
 * Controls a panorama viewer. Content is set with SetPano, then swapped, faded or loaded
 * instantly, stepped through by variant, and the viewer or a mode is toggled. Fade and swap
 * completion is reported through events whose names mark them as one-shot, though the interface
 * itself does not enforce this.
 */
using System;
using UnityEngine;

namespace JaltaTec.Pano
{
    public interface IViewer
    {
        public int Depth { get; }
        public void SetPano(PanoramicContent pano);
        
        public void SwapPano();
        public event Action E_OneShotOnFinishedFadeIn;
        public event Action E_OneShotOnFinishedFadeOut;
        public event Action E_OneShotOnFinishedSwapping;

        public void LoadViewInstantly();
        
        public void SetPirateMode(bool active);

        /// <summary>
        /// forceBothEyes defaults to false, so callers that pass only the active flag get the
        /// default behaviour.
        /// </summary>
        public void SetViewerActive(bool active, bool forceBothEyes = false);

        public void ViewVariant(int index);
        public void ViewNextVariant();
        public void ViewPreviousVariant();
        public void FadeIn(float duration);

        public void FadeOut(float duration);
    }
}

using System;
using UnityEngine;

namespace JaltaTec.Pano
{
    public interface ISubViewer
    {
        public TestOverlay LeftOverlay { get; }
        
        public TestOverlay RightOverlay { get; }

        public event Action E_OnSwapped;
        /// <summary>
        /// One-shot events are meant to fire once per subscription, unlike E_OnSwapped.
        /// </summary>
        public event Action E_OneShotOnSwapped;
        public event Action E_OneShotOnFadedOut;
        public event Action E_OneShotOnFadedIn;

        public void Initialize(Material[] panoViewerMaterials, Material overlayMaterial);
        public void SetPano(PanoramicContent pano);
        public void SetPirateMode(bool active);
        public void SwapWithDuration(float fadeTime);
        /// <summary>
        /// Blend factor and alpha override take a float intensity for the shader materials passed
        /// to Initialize.
        /// </summary>
        public void SetBlendFactor(float value);
        public void SetAlphaOverride(float value);
        public void FadeInWithDuration(float fadeTime);
        public void FadeOutWithDuration(float fadeTime);
        /// <summary>
        /// forceBothEyes keeps the subviewer shown in both eyes even when a per-eye view would
        /// apply.
        /// </summary>
        public void SetSubViewerActive(bool active, bool forceBothEyes = false);
    }
}

using System;
using JaltaTec.Utilities;
using UnityEngine;

namespace JaltaTec.Pano
{
    /// <summary>
    /// Contract for one eye-pair renderer. SetPano stages content, and the fade and swap methods
    /// reveal it with one-shot completion events.
    /// </summary>
    public interface ISubViewer : IAlphaFollower
    {
        /// <summary>
        /// One-shot events are cleared after each invoke, so each handler fires for the next
        /// completion only.
        /// </summary>
        event Action E_OneShotOnSwapped;
        event Action E_OneShotOnFadedOut;
        event Action E_OneShotOnFadedIn;

        TestOverlay LeftOverlay { get; }
        TestOverlay RightOverlay { get; }

        void Initialize(Material[] panoViewerMaterials, Material overlayMaterial);

        void SetPano(PanoramicContent pano);
        
        void SwapWithDuration(float fadeTime);
        
        void FadeInWithDuration(float fadeTime);
        
        void FadeOutWithDuration(float fadeTime);
        
        void SetBlendFactor(float value);

        void SetAlphaOverride(float value);

        void SetSubViewerActive(bool active, bool forceBothEyes = false);
        
        
        void SetPirateMode(bool active);
    }
}

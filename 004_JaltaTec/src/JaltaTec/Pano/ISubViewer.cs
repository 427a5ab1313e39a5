/*
 * Contract for one panorama display with a left-eye and a right-eye view and their overlays. It
 * loads content into a pending slot, cross-fades that content in or fades the whole view, and
 * raises one-shot events when each transition ends.
 */
using System;
using JaltaTec.Utilities;
using UnityEngine;

namespace JaltaTec.Pano
{
    public partial interface ISubViewer : IAlphaFollower
    {
        event Action E_OneShotOnSwapped;
        event Action E_OneShotOnFadedOut;
        event Action E_OneShotOnFadedIn;

        TestOverlay LeftOverlay { get; }
        TestOverlay RightOverlay { get; }

        /// <summary>
        /// Call this before any other member. SubViewer builds its per-eye material copies here.
        /// </summary>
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

/*
 * Keeps sub-viewers in a map keyed by SubViewerType, registering only the primary one at Awake,
 * and routes activation and pirate-mode requests to the current one. It also holds the current
 * panoramic content and an index into that content's animation spots used as variants.
 * currentSubViewer throws KeyNotFoundException if currentSubViewerType has no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class Viewer : MonoBehaviour
    {
        public Transform PrimarySubViewerTransform; 
        public Material[] ViewerMaterials; 
        public Material OverlayMaterial;
   
        protected Dictionary<SubViewerType, ISubViewer> d_subViewersByType = new Dictionary<SubViewerType, ISubViewer>();

        protected ISubViewer primarySubViewer;
        
        protected ISubViewer currentSubViewer => d_subViewersByType[currentSubViewerType];
        protected SubViewerType currentSubViewerType;

        protected int CurrentVariantIndex;
        
        protected PanoramicContent _currentPanoramic;


        [SerializeField] private int _depth = 1;

        public int Depth
        {
            get => _depth;
            set => _depth = value;
        }

        protected bool IsVariantVisible;

        protected virtual void Awake()
        {
            Initialize();
        }

        public void ViewNextVariant()
        {
            if (_currentPanoramic.AnimationSpots.Count == 0)
                return;

            // Wraps forward. Example: with 3 spots, index 2 moves to 0.
            ViewVariant((CurrentVariantIndex + 1) % _currentPanoramic.AnimationSpots.Count);
        }

        public void ViewPreviousVariant()
        {
            if (_currentPanoramic.AnimationSpots.Count == 0)
                return;

            // In C#, % keeps the sign of the left operand, so Count is added first.
            // From index 0 this wraps to the last variant.
            ViewVariant((CurrentVariantIndex - 1 + _currentPanoramic.AnimationSpots.Count) % _currentPanoramic.AnimationSpots.Count);
        }

        public void ViewVariant(int index)
        {
            if (index < 0)
                return;

            if (index >= _currentPanoramic.AnimationSpots.Count)
                return;
        }

        protected virtual void Initialize()
        {
            // The transform must carry an ISubViewer component. Because this runs from Awake, the
            // sub-viewer's materials exist before any SetPano.
            primarySubViewer = PrimarySubViewerTransform.GetComponent<ISubViewer>();
            primarySubViewer.Initialize(ViewerMaterials, OverlayMaterial);

            d_subViewersByType.Add(SubViewerType.Primary, primarySubViewer);
        }

        public void SetViewerActive(bool active, bool forceBothEyes = false)
        {
            currentSubViewer.SetSubViewerActive(active,forceBothEyes);
        }
  
        
        public void SetPirateMode(bool active)
        {
            // With no content loaded, the request is ignored. For content, only the listed pano
            // types pass it on.
            if (_currentPanoramic == null)
                return;
            
            if (_currentPanoramic.PanoType == PanoType.CubeStripStereoHorizontal ||
                _currentPanoramic.PanoType == PanoType.SphericalStereoStandard ||
                _currentPanoramic.PanoType == PanoType.VidSphericalStereo ||
                _currentPanoramic.PanoType == PanoType.SphericalMonoDepthmap)
                currentSubViewer.SetPirateMode(active);
        }
    }
}

/*
 * Unity component that shows panoramic content by picking a viewer for each PanoType and switching
 * from the current viewer to it. IsReadyToViewNewPano acts as a busy flag: ViewPano and
 * ViewPanoInstantly return early while it is false. OnReadyToViewNewPano sets it back to true, as
 * does OnLoadingPanoIntoMemoryFailure. A transition to the same viewer swaps panos inside it.
 * Otherwise the two viewers' Depth values decide whether the new viewer fades in or the old one
 * fades out. StateManager "HUD" and "Default" state changes switch pirate mode on and off.
 */
using System;
using System.Collections.Generic;
using JaltaTec.Settings;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class PanoViewerManager : MonoBehaviour
    {
        /// <summary>
        /// Raised every time a transition completes or a memory load fails.
        /// </summary>
        public event Action E_OnReadyToViewNewPano;
        /// <summary>
        /// Handlers are cleared after each successful transition, so each runs once; the failure
        /// path drops them without calling them.
        /// </summary>
        public event Action E_OneShonOnReadyToViewNewPano;

        public Transform InitialViewerTransform;
        public SphericalViewer SphericalViewer;
        public VstripViewer VstripViewer;
        public DepthmapViewer2D DepthmapViewer2D;
        public DepthmapViewer DepthmapViewer;

        public bool IsReadyToViewNewPano
        {
            get => _isReadyToViewNewPano;
            set => _isReadyToViewNewPano = value;
        }

        private bool _isReadyToViewNewPano = true;
        [SerializeField]
        private float _fadeTime = 0.5f;

        private IViewer currentViewer;
        /// <summary>
        /// Filled by InitializeViewersByPanoType using Add, which would throw on a second call; the
        /// _initialized guard prevents that.
        /// </summary>
        private Dictionary<PanoType, IViewer> d_viewersByPanoType = new Dictionary<PanoType, IViewer>();
        private bool _initialized = false;

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Public and guarded, so another component can initialise this one before Awake without
        /// causing double registration.
        /// </summary>
        public void Initialize()
        {
            if(_initialized)
            {
                return;
            }
            _initialized = true;

            currentViewer = InitialViewerTransform.GetComponent<IViewer>();
            StateManager.Instance.SubscribeToStateChangeEvent("HUD", () => SetPirateMode(true));
            StateManager.Instance.SubscribeToStateChangeEvent("Default", () => SetPirateMode(false));
            InitializeViewersByPanoType();
        }

        /// <summary>
        /// Marks the manager busy before the transition; one of the completion handlers clears the
        /// flag when the transition ends.
        /// </summary>
        public void ViewPano(PanoramicContent pano)
        {
            if (!IsReadyToViewNewPano)
            {
                return;
            }
            IsReadyToViewNewPano = false;
            LoadPanoIntoViewer(pano);
        }

        public void ViewVariant(int index)
        {
            currentViewer.ViewVariant(index);
        }

        public void ViewNextVariant()
        {
            currentViewer.ViewNextVariant();
        }
        public void ViewPreviousVariant()
        {
            currentViewer.ViewPreviousVariant();
        }

        /// <summary>
        /// No fade is used, so the flag is reset within this call. With useEvents false, no event
        /// is raised and pending one-shot handlers stay attached.
        /// </summary>
        public void ViewPanoInstantly(PanoramicContent pano, bool useEvents = true)
        {
            if (!IsReadyToViewNewPano)
            {
                return;
            }
            IsReadyToViewNewPano = false;

            // The dictionary indexer throws KeyNotFoundException for a PanoType that has no
            // registered viewer.
            IViewer viewer = d_viewersByPanoType[pano.PanoType];
            viewer.SetPano(pano);
            viewer.LoadViewInstantly();

            if (currentViewer != viewer)
            {
                currentViewer.SetViewerActive(false, false);
            }
            currentViewer = viewer;

            IsReadyToViewNewPano = true;
            if(useEvents)
            {
                OnReadyToViewNewPano();
            }  
        }
        private void LoadPanoIntoViewer(PanoramicContent pano)
        {
            IViewer viewer = d_viewersByPanoType[pano.PanoType];
            // With depthmaps disabled, both depthmap types use the viewer registered for
            // SphericalStereoStandard instead.
            if (SettingsManager.CurrentDevSettings.DisableDepthmaps)
            {
                if(pano.PanoType == PanoType.SphericalMonoDepthmap || pano.PanoType == PanoType.SphericalStereoDepthmap)
                {
                    viewer = d_viewersByPanoType[PanoType.SphericalStereoStandard];
                }

            }
            viewer.SetPano(pano);

            // Same viewer: its pano is swapped in place, and readiness returns when the one-shot
            // swap event fires.
            if (viewer == currentViewer)
            {
                SwapViewerPanos(viewer);
                return;
            }

            LoadPanoBasingOnViewerDepths(viewer);
        }

        private void SwapViewerPanos(IViewer viewer)
        {
            viewer.E_OneShotOnFinishedSwapping += OnReadyToViewNewPano;
            viewer.SwapPano();
        }

        /// <summary>
        /// A new viewer with lower Depth loads and fades in; with equal or higher Depth it loads
        /// instantly while the current viewer fades out.
        /// </summary>
        private void LoadPanoBasingOnViewerDepths(IViewer viewer)
        {
            if (viewer.Depth < currentViewer.Depth)
            {
                LoadPanoToViewerWithLowerDepth(viewer);
                return;
            }

            LoadPanoToViewerWithHigherDepth(viewer);
        }

        private void LoadPanoToViewerWithHigherDepth(IViewer viewer)
        {
            // The old viewer is held locally because its fade-out handler reassigns currentViewer;
            // the handler deactivates it and switches to the new viewer.
            IViewer tempCurrentViewer = currentViewer;

            tempCurrentViewer.E_OneShotOnFinishedFadeOut += () => 
            {
                currentViewer.SetViewerActive(false, false);
                currentViewer = viewer;
                OnReadyToViewNewPano();  
            };

            viewer.LoadViewInstantly();

            tempCurrentViewer.FadeOut(_fadeTime);
        }

        private void LoadPanoToViewerWithLowerDepth(IViewer viewer)
        {
            viewer.E_OneShotOnFinishedFadeIn += () =>
            {
                currentViewer.SetViewerActive(false, false);
                currentViewer = viewer;
                OnReadyToViewNewPano();
            };

            viewer.LoadViewInstantly();

            viewer.FadeIn(_fadeTime);
        }

        /// <summary>
        /// The flag is set before handlers run, so a handler can start the next ViewPano straight
        /// away.
        /// </summary>
        private void OnReadyToViewNewPano()
        {
            IsReadyToViewNewPano = true;
            E_OneShonOnReadyToViewNewPano.InvokeAndClear(ref E_OneShonOnReadyToViewNewPano);
            E_OnReadyToViewNewPano.InvokeIfNotNull();
        }

        public void OnLoadingPanoIntoMemoryFailure()
        {
            IsReadyToViewNewPano = true;
            E_OneShonOnReadyToViewNewPano = null;
            E_OnReadyToViewNewPano.InvokeIfNotNull();
        }

        private void InitializeViewersByPanoType()
        {
            d_viewersByPanoType.Add(PanoType.SphericalMonoStandard, SphericalViewer);
            d_viewersByPanoType.Add(PanoType.SphericalStereoStandard, SphericalViewer);
            d_viewersByPanoType.Add(PanoType.VidSphericalMono, SphericalViewer);
            d_viewersByPanoType.Add(PanoType.VidSphericalStereo, SphericalViewer);
            d_viewersByPanoType.Add(PanoType.CubeStripMonoHorizontal, VstripViewer);
            d_viewersByPanoType.Add(PanoType.CubeStripStereoHorizontal, VstripViewer);
            d_viewersByPanoType.Add(PanoType.SphericalMonoDepthmap, DepthmapViewer2D);
            d_viewersByPanoType.Add(PanoType.SphericalStereoDepthmap, DepthmapViewer2D);
        }

        /// <summary>
        /// Skipped on NonVRWin. Pirate mode is only turned on when no transition is in progress.
        /// </summary>
        public void SetPirateMode(bool active)
        {
            if (VrDevice.Model == VrDevice.VrModel.NonVRWin)
            {
                return;
            }

            currentViewer.SetPirateMode(active && _isReadyToViewNewPano);
        }

        /// <summary>
        /// Has no body, so calling it does nothing.
        /// </summary>
        public void RefreshViewerVisibility()
        {

        }
    }
}

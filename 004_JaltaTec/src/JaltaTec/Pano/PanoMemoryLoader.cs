/*
 * Front end for moving panos in and out of memory. It checks a pano's state, picks the request and
 * process type from the pano type, and posts the request to the matching RequestProcessor. It then
 * turns each resolution into one of its success or failure events. A load requires a NotLoaded
 * pano listed in the PanoMemoryManager's ImportantPanos, an unload requires a Loaded one, and both
 * throw otherwise. Video pano image spots take a separate path with no checks and no events, and
 * report completion only through a static flag.
 */
using System;
using System.Linq;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class PanoMemoryLoader
    {
        /// <summary>
        /// Static, so all loaders share it. It is cleared when an image-spot load starts and set
        /// when that load resolves, whether or not it succeeded.
        /// </summary>
        public static bool ResolvedVideoPanoImageSpotRequest { get; protected set; }

        //Events:
        public event Action<Pano> E_OnPanoLoadingStarted;
        public event Action<Pano> E_OnPanoLoadingSuccess;
        public event Action<Pano> E_OnPanoLoadingFailure;
        public event Action<Pano> E_OnPanoUnloadSuccess;
        public event Action<Pano> E_OnPanoUnloadFailure;

        /// <summary>
        /// Source of the ImportantPanos list checked before each load.
        /// </summary>
        private PanoMemoryManager panoMemoryManager;

        public PanoMemoryLoader(PanoMemoryManager panoMemoryManager)
        {
            this.panoMemoryManager = panoMemoryManager;
        }

        /// <summary>
        /// Parameters left at default add null, which leaves that event unchanged, so a caller can
        /// subscribe to any subset.
        /// </summary>
        public void SubscribeToEvents(
            Action<Pano> e_onPanoLoadingStarted = default,
            Action<Pano> e_onPanoLoadingSuccess = default,
            Action<Pano> e_onPanoLoadingFailure = default,
            Action<Pano> e_onPanoUnloadingSuccess = default,
            Action<Pano> e_onPanoUnloadingFailure = default)
        {
            E_OnPanoLoadingStarted += e_onPanoLoadingStarted;
            E_OnPanoLoadingSuccess += e_onPanoLoadingSuccess;
            E_OnPanoLoadingFailure += e_onPanoLoadingFailure;
            E_OnPanoUnloadSuccess += e_onPanoUnloadingSuccess;
            E_OnPanoUnloadFailure += e_onPanoUnloadingFailure;
        }

        public void LoadPanoIntoMemory(Pano pano)
        {
            // Runs first, so an invalid pano throws before the started event is raised or any
            // request is posted.
            TestValidityBeforeLoadingPano(pano);
            E_OnPanoLoadingStarted?.Invoke(pano);

            RunPanoLoadProcessBasedOnPanoType(pano);
        }
        /// <summary>
        /// No state check and no started event on this path.
        /// </summary>
        public void LoadVideoPanoImageSpots(VideoPano pano)
        {
            RunImageSpotLoad(pano);
        }
        public void UnloadPanoFromMemory(Pano pano)
        {
            // Throws unless the pano is Loaded. Unloading raises no started event.
            TestValidityBeforeUnloadingPano(pano);

            RunPanoUnloadProcessBasedOnPanoType(pano);
        }
        public void UnloadImageSpots(VideoPano pano)
        {
            RunImageSpotUnload(pano);
        }


        //Events enacted on request resolved:
        private void OnLoadingPanoRequestResolved(LoadPanoIntoMemoryResponse response)
        {
            Pano pano = response.Request.Pano;
            if (response.IsOperationSuccessful)
                E_OnPanoLoadingSuccess?.Invoke(pano);
            else
                E_OnPanoLoadingFailure?.Invoke(pano);
        }
        private void OnLoadingVideoPanoImageSpotsResolved(LoadPanoIntoMemoryResponse response)
        {
            Pano pano = response.Request.Pano;
            bool successfulOperation = response.IsOperationSuccessful;

            // The flag is set regardless of the response, and the success value raises no event.
            ResolvedVideoPanoImageSpotRequest = true;
        }

        private void OnUnloadingPanoRequestResolved(UnloadPanoFromMemoryResponse response)
        {
            Pano pano = response.Request.Pano;
            if (response.IsOperationSuccessful)
                E_OnPanoUnloadSuccess?.Invoke(pano);
            else
                E_OnPanoUnloadFailure?.Invoke(pano);
        }

        //Tests:
        private void TestValidityBeforeLoadingPano(Pano pano) 
        {
            if (pano.LoadingState != LoadingState.NotLoaded)
                throw new Exception($"Pano {pano.Name} with invalid state {pano.LoadingState} is being loaded into memory!");

            // Throws for a pano missing from ImportantPanos even when its state is NotLoaded.
            if (!panoMemoryManager.ImportantPanos.Contains(pano))
                throw new Exception($"Trying to load UNIMPORTANT pano: {pano.Name}");
        }
        private void TestValidityBeforeUnloadingPano(Pano pano)
        {
            if (pano.LoadingState != LoadingState.Loaded)
                throw new Exception($"Pano {pano.Name} with invalid state {pano.LoadingState} is being unloaded from memory!");
        }


        //Load processes:
        private void RunPanoLoadProcessBasedOnPanoType(Pano pano)
        {
            // Standard spherical panos, mono or stereo, go to LoadSphericalPanoIntoMemoryProcess,
            // and horizontal cube strips go to the Vstrip process. Depthmap panos go to
            // DepthmapPanoLoader, or to the spherical process when DisableDepthmaps is on. Any
            // other type throws, after the started event has already been raised.
            if(pano.PanoType == PanoType.SphericalStereoStandard || pano.PanoType == PanoType.SphericalMonoStandard)
            {
                LoadSphericalPanoIntoMemoryRequest request = new LoadSphericalPanoIntoMemoryRequest(pano);
                request.E_OnRequestResolved += OnLoadingPanoRequestResolved;

                RequestProcessor<LoadPanoIntoMemoryRequest>.Instance.RunProcessFromRequest<LoadSphericalPanoIntoMemoryProcess>(request);
            }
            else if(pano.PanoType == PanoType.CubeStripMonoHorizontal || pano.PanoType == PanoType.CubeStripStereoHorizontal)
            {
                LoadVstripPanoIntoMemoryRequest request = new LoadVstripPanoIntoMemoryRequest(pano);
                request.E_OnRequestResolved += OnLoadingPanoRequestResolved;

                RequestProcessor<LoadPanoIntoMemoryRequest>.Instance.RunProcessFromRequest<LoadVstripPanoIntoMemoryProcess>(request);
            }
            else if (pano.PanoType == PanoType.SphericalMonoDepthmap || pano.PanoType == PanoType.SphericalStereoDepthmap)
            {
                // With depthmaps disabled, a depthmap pano is loaded as a plain spherical pano.
                // The unload path makes the same choice, so load and unload use matching request
                // types while the setting stays unchanged.
                if (JaltaTec.Settings.SettingsManager.CurrentDevSettings.DisableDepthmaps)
                {
                    LoadSphericalPanoIntoMemoryRequest request = new LoadSphericalPanoIntoMemoryRequest(pano);
                    request.E_OnRequestResolved += OnLoadingPanoRequestResolved;

                    RequestProcessor<LoadPanoIntoMemoryRequest>.Instance.RunProcessFromRequest<LoadSphericalPanoIntoMemoryProcess>(request);
                }
                else
                {
                    LoadSphericalPanoWithDepthmapIntoMemoryRequest request = new LoadSphericalPanoWithDepthmapIntoMemoryRequest(pano);
                    request.E_OnRequestResolved += OnLoadingPanoRequestResolved;
                    RequestProcessor<LoadPanoIntoMemoryRequest>.Instance.RunProcessFromRequest<DepthmapPanoLoader>(request);
                }
            }

            else
                throw new Exception("Trying to load pano of invalid type");
        }
        private void RunPanoUnloadProcessBasedOnPanoType(Pano pano)
        {
            // Mirrors the load mapping type for type, using the unload request and process of each
            // kind.
            if (pano.PanoType == PanoType.SphericalStereoStandard || pano.PanoType == PanoType.SphericalMonoStandard)
            {
                UnloadSphericalPanoFromMemoryRequest request = new UnloadSphericalPanoFromMemoryRequest(pano);
                request.E_OnRequestResolved += OnUnloadingPanoRequestResolved;

                RequestProcessor<UnloadPanoFromMemoryRequest>.Instance.RunProcessFromRequest<UnloadSphericalPanoFromMemoryProcess>(request);
            }
            else if (pano.PanoType == PanoType.CubeStripMonoHorizontal || pano.PanoType == PanoType.CubeStripStereoHorizontal)
            {
                UnloadVstripPanoFromMemoryRequest request = new UnloadVstripPanoFromMemoryRequest(pano);
                request.E_OnRequestResolved += OnUnloadingPanoRequestResolved;

                RequestProcessor<UnloadPanoFromMemoryRequest>.Instance.RunProcessFromRequest<UnloadVstripPanoFromMemoryProcess>(request);
            }
            else if (pano.PanoType == PanoType.SphericalMonoDepthmap || pano.PanoType == PanoType.SphericalStereoDepthmap)
            {
                if (JaltaTec.Settings.SettingsManager.CurrentDevSettings.DisableDepthmaps)
                {
                    UnloadSphericalPanoFromMemoryRequest request = new UnloadSphericalPanoFromMemoryRequest(pano);
                    request.E_OnRequestResolved += OnUnloadingPanoRequestResolved;

                    RequestProcessor<UnloadPanoFromMemoryRequest>.Instance.RunProcessFromRequest<UnloadSphericalPanoFromMemoryProcess>(request);
                }
                else
                {
                    UnloadSphericalPanoWithDepthmapFromMemoryRequest request = new UnloadSphericalPanoWithDepthmapFromMemoryRequest(pano);
                    request.E_OnRequestResolved += OnUnloadingPanoRequestResolved;
                    RequestProcessor<UnloadPanoFromMemoryRequest>.Instance.RunProcessFromRequest<DepthmapPanoUnloader>(request);
                }

            }
            else
                throw new Exception("Trying to unload pano of invalid type");
        }
        private void RunImageSpotUnload(VideoPano vpano)
        {
            // Image spots are unloaded through the unload processor with a spot-only request. Its
            // resolution raises none of this class's events.
            UnloadPanoImageSpotsRequest request = new UnloadPanoImageSpotsRequest(vpano);
            request.E_OnRequestResolved += OnUnloadingPanoImageSpotsResolved;

            RequestProcessor<UnloadPanoFromMemoryRequest>.Instance.RunProcessFromRequest<UnloadPanoImageSpotsProcess>(request);
        }

        //Load video pano image spots:
        private void RunImageSpotLoad(VideoPano vpano)
        {
            // Cleared before posting, so it turns true only once this request resolves.
            ResolvedVideoPanoImageSpotRequest = false;

            LoadSphericalVideoPanoImageSpotsIntoMemoryRequest request = new LoadSphericalVideoPanoImageSpotsIntoMemoryRequest(vpano);
            request.E_OnRequestResolved += OnLoadingVideoPanoImageSpotsResolved;

            RequestProcessor<LoadPanoIntoMemoryRequest>.Instance.RunProcessFromRequest<LoadVideoPanoImageSpotsProcess>(request);
        }
        private void OnUnloadingPanoImageSpotsResolved(UnloadPanoFromMemoryResponse response)
        {
            bool successfulOperation = response.IsOperationSuccessful;
        }
    }
}

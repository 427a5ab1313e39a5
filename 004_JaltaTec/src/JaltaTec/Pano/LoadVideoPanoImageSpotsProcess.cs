/*
 * Loads only the image-spot textures of a video pano, one at a time. Each LoadPictureDataRequest
 * is posted to the shared RequestProcessor, and its resolution starts the next one. When the queue
 * empties, the request resolves with a response whose success is true only if no spot failed. The
 * pano texture itself is not loaded, and the pano's loading state is not changed here.
 */
using System.Collections;
using System.Collections.Generic;
using JaltaTec.Settings;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class LoadVideoPanoImageSpotsProcess : LoadPanoIntoMemoryProcess
    {
        protected VideoPano vpano;
        /// <summary>
        /// Re-types the base request field. The getter yields null for any other request type.
        /// </summary>
        protected new LoadSphericalVideoPanoImageSpotsIntoMemoryRequest request
        {
            get => base.request as LoadSphericalVideoPanoImageSpotsIntoMemoryRequest;
            set => base.request = value;
        }

        public override void Run(LoadPanoIntoMemoryRequest request)
        {
            Run(request as LoadSphericalVideoPanoImageSpotsIntoMemoryRequest);
        }

        private Queue<ImageSpot> _imageSpotsQueue = new Queue<ImageSpot>();        

        /// <summary>
        /// Starts true and is only ever set to false. Run does not reset it, so it covers every
        /// spot this instance has loaded.
        /// </summary>
        private bool _allImageSpotsLoaded = true;

        
        private int retry = 0;

        public void Run(LoadSphericalVideoPanoImageSpotsIntoMemoryRequest request)
        {
            retry = 0;


            this.request = request;
            this.vpano = request.VideoPano;

            LoadImageSpots();
        }

        

        private bool PluginSentResponse = false;
        

        private void LoadImageSpots()
        {
            // A null ImageSpots list is treated as empty, and the request resolves straight away.
            _imageSpotsQueue = new Queue<ImageSpot>(vpano.ImageSpots ?? new List<ImageSpot>());

            LoadNextImageSpot();
        }

        private void LoadNextImageSpot()
        {
            if (_imageSpotsQueue.Count > 0)
                LoadImageSpotTexture(_imageSpotsQueue.Dequeue());
            else
                OnAllImageSpotsLoaded();
        }

        private void LoadImageSpotTexture(ImageSpot imageSpot)
        {
            LoadPictureDataRequest loadImageSpotTextureRequest;

            // PNG spots, matched case-insensitively (e.g. image/png), are requested synchronously,
            // bilinear at level 1, regardless of the dev settings. Other images use the request's
            // async flag: MipMaps picks trilinear over bilinear, and Aniso picks 16 over 0.
            if (imageSpot.Image.Mime.ToLower().Contains("/png"))
            {
                loadImageSpotTextureRequest = new LoadPictureDataRequest(
                    imageSpot.Image,
                    false,
                    true,
                    false,
                    FilterMode.Bilinear,
                    1);
            }
            else
            {
                loadImageSpotTextureRequest = new LoadPictureDataRequest(
                    imageSpot.Image,
                    request.IsOperationAsync,
                    SettingsManager.CurrentDevSettings.MipMaps,
                    true,
                    SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear,
                    SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
            }

            loadImageSpotTextureRequest.E_OnRequestResolved += (response) =>
            {
                bool successfulOperation = response.IsOperationSuccessful;
                if (!successfulOperation)
                    _allImageSpotsLoaded = false;

                // A failed spot keeps its state, and the chain still moves on, so every spot gets
                // one attempt. Example: with three spots where the second fails, all three are
                // tried and the response reports failure.
                imageSpot.Image.LoadingState = successfulOperation ? LoadingState.Loaded : imageSpot.Image.LoadingState;

                LoadNextImageSpot();
            };
            RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(loadImageSpotTextureRequest);
        }

        private void OnAllImageSpotsLoaded()
        {
            SendResponse(_allImageSpotsLoaded);
        }

        /// <summary>
        /// Resolves the request, then calls OnProcessFinished.
        /// </summary>
        private void SendResponse(bool isOperationSuccessful)
        {
            LoadVideoImageSpotsResponse response = new LoadVideoImageSpotsResponse(request, isOperationSuccessful);
            request.Resolve(response);

            OnProcessFinished();
        }
    }
}

/*
 * Loads a vstrip pano into memory as a chain of callbacks. Run records the request and pano, marks
 * the pano IsLoading and requests the first pano image. When that image resolves, the pano's image
 * spots are queued and loaded one at a time, each request's resolved handler starting the next, so
 * the queue field holds the chain's position between callbacks. When the queue is empty, the
 * request is resolved and the process finishes.
 */
using System.Collections.Generic;
using JaltaTec.Settings;
using UnityEngine;

namespace JaltaTec.Pano
{
    public class LoadVstripPanoIntoMemoryProcess : LoadPanoIntoMemoryProcess
    {
        /// <summary>
        /// Cleared when any image spot fails to load; it starts true, so a pano with no spots
        /// leaves it set.
        /// </summary>
        private bool _allImageSpotsLoaded = true;

        protected LoadVstripPanoIntoMemoryRequest request
        {
            get => Request as LoadVstripPanoIntoMemoryRequest;
            set => Request = value;
        }
        
        protected Pano pano;

        /// <summary>
        /// Casts to the vstrip request so that the typed overload below does the work.
        /// </summary>
        public override void Run(LoadPanoIntoMemoryRequest request)
        {
            Run(request as LoadVstripPanoIntoMemoryRequest);
        }

        public void Run(LoadVstripPanoIntoMemoryRequest request)
        {
            this.request = request;

            pano = request.Pano;
            pano.LoadingState = LoadingState.IsLoading;
            LoadPanoTexture();
        }

        private void LoadPanoTexture()
        {
            // The MipMaps dev setting also picks the filter, Trilinear when on and Bilinear when
            // off, and the Aniso setting gives level 16 or 0.
            LoadPictureDataRequest panoTextureRequest = new LoadPictureDataRequest(pano.Images[0], request.IsOperationAsync, SettingsManager.CurrentDevSettings.MipMaps, true, SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear, SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
            panoTextureRequest.E_OnRequestResolved += OnPanoTextureLoaded;
            RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(
                panoTextureRequest);
        }

        private void OnPanoTextureLoaded(LoadPictureDataResponse panoTextureLoadResponse)
        {
            bool isOperationSuccessful = panoTextureLoadResponse.IsOperationSuccessful;
            // The pano's state depends only on its own texture, and the image spots are loaded
            // next whether or not this succeeded.
            pano.LoadingState = isOperationSuccessful ? LoadingState.Loaded : LoadingState.NotLoaded;
            LoadImageSpots();
        }

        private Queue<ImageSpot> _imageSpotsQueue;

        private void LoadImageSpots()
        {
            // A null spot list becomes an empty queue, so the request still resolves straight
            // away.
            _imageSpotsQueue = new Queue<ImageSpot>(pano.ImageSpots ?? new List<ImageSpot>());
            LoadNextImageSpot();
        }

        private void LoadNextImageSpot()
        {
            if (_imageSpotsQueue.Count > 0)
            {
                LoadImageSpotTexture(_imageSpotsQueue.Dequeue());
            }
            else
            {
                OnAllImageSpotsLoaded();
            }
        }
        
        private void LoadImageSpotTexture(ImageSpot imageSpot)
        {
            LoadPictureDataRequest textureRequest;
            // Lowercasing makes the check case-insensitive, so a mime of image/PNG takes the PNG
            // branch. That branch always loads synchronously, with the mipmap argument on,
            // Bilinear filtering and level 1, whatever the request or dev settings say.
            if (imageSpot.Image.Mime.ToLower().Contains("/png"))
            {
                textureRequest = new LoadPictureDataRequest(imageSpot.Image, false, true, false, FilterMode.Bilinear, 1);
            }
            else
            {
                textureRequest = new LoadPictureDataRequest(imageSpot.Image, request.IsOperationAsync, SettingsManager.CurrentDevSettings.MipMaps, true, SettingsManager.CurrentDevSettings.MipMaps ? FilterMode.Trilinear : FilterMode.Bilinear, SettingsManager.CurrentDevSettings.Aniso ? 16 : 0);
            }

            textureRequest.E_OnRequestResolved += (response) =>
            {
                if (!response.IsOperationSuccessful)
                {
                    _allImageSpotsLoaded = false;
                }

                imageSpot.Image.LoadingState =
                    response.IsOperationSuccessful ? LoadingState.Loaded : LoadingState.NotLoaded;

                LoadNextImageSpot();
            };
            RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(
                textureRequest);
        }

        private void OnAllImageSpotsLoaded()
        {
            // Success reflects only the pano texture; a failed spot changes that spot's state but
            // not this result.
            SendResponse(pano.LoadingState == LoadingState.Loaded);
        }

        private void SendResponse(bool isOperationSuccessful)
        {
            LoadVstripPanoIntoMemoryResponse response =
                new LoadVstripPanoIntoMemoryResponse(request, isOperationSuccessful);
            request.Resolve(response);

            OnProcessFinished();
        }

	}
}

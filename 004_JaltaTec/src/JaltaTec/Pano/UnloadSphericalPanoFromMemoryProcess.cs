/*
 * Unloads a spherical pano from memory as a sequential callback chain. It releases the pano
 * texture first, then each loaded image spot, then the left and right eye textures of every frame
 * in every animation spot. Each unload request's resolved handler starts the next step, so the
 * queue fields hold the chain's position between callbacks. With IsOperationAsync the chain waits
 * for the pano viewer manager's E_OneShonOnReadyToViewNewPano event; otherwise it runs at once.
 * After the last frame the response is resolved and the process finishes.
 */
using System;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
	public class UnloadSphericalPanoFromMemoryProcess : UnloadPanoFromMemoryProcess
	{
		private bool _allSpotsUnloaded = true;
		protected Pano pano;

		protected UnloadSphericalPanoFromMemoryRequest request
		{
			get => Request as UnloadSphericalPanoFromMemoryRequest;
			set => Request = value;
		}		

		public override void Run(UnloadPanoFromMemoryRequest request)
		{
			Run(request as UnloadSphericalPanoFromMemoryRequest);
		}
		
		public void Run(UnloadSphericalPanoFromMemoryRequest request)
		{
			this.request = request;
			pano = request.Pano;
			UnloadPanoTexture();
		}
		
		private void UnloadPanoTexture()
		{
			// The whole chain starts here; a missing texture counts as unloaded, and a missing pano
			// resolves the request as failed.
			Action unloadPanoTexture = () =>
			{
				try
				{
					if (pano != null && pano.Image != null && pano.Image.Texture != null)
					{
						RunUnloadPanoTextureRequest();
					}
					else if (pano != null)
					{
						pano.LoadingState = LoadingState.NotLoaded;
						UnloadImageSpots();
					}
					else
					{
						SendResponse(false);
					}
				}
				catch (Exception e)
				{
					throw;
				}
			};

			// In async mode the chain is only attached to the viewer manager's event and starts
			// when that event is raised, so Run returns before anything is unloaded.
			if (request.IsOperationAsync)
			{
				MonoSingleton<ContentManager>.Instance.PanoViewerManager.E_OneShonOnReadyToViewNewPano += unloadPanoTexture;
			}
			else
			{
				unloadPanoTexture();
			}
		}
		
		private void RunUnloadPanoTextureRequest()
		{
			UnloadPictureDataRequest unloadPanoTextureRequest = new UnloadPictureDataRequest(pano.Images[0]);
			unloadPanoTextureRequest.E_OnRequestResolved += OnPanoTextureUnloaded;
			RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(
				unloadPanoTextureRequest);
		}
		
		private void OnPanoTextureUnloaded(UnloadPictureDataResponse panoTextureUnloadResponse)
		{
			bool isOperationSuccessful = panoTextureUnloadResponse.IsOperationSuccessful;
			// A failed texture unload leaves the pano marked Loaded, which makes the final
			// response unsuccessful even if every spot and frame unloads.
			pano.LoadingState = isOperationSuccessful ? LoadingState.NotLoaded : LoadingState.Loaded;
			UnloadImageSpots();
		}

		
		private void SendResponse(bool isOperationSuccessful)
		{
			UnloadSphericalPanoFromMemoryResponse response =
				new UnloadSphericalPanoFromMemoryResponse(request, isOperationSuccessful);
			request.Resolve(response);

			OnProcessFinished();
		}
		
		private Queue<ImageSpot> _imageSpots;
		
		private void UnloadImageSpots()
		{
			// Spots are dequeued in list order; each one either waits for its unload request or,
			// if skipped, moves straight on to the next.
			_imageSpots = new Queue<ImageSpot>(pano.ImageSpots);
			UnloadNextImageSpot();
		}

		private void UnloadNextImageSpot()
		{
			if (_imageSpots.Count > 0)
			{
				UnloadImageSpot(_imageSpots.Dequeue());
			}
			else
			{
				OnAllImageSpotsUnloaded();
			}
		}

		private void UnloadImageSpot(ImageSpot imageSpot)
		{
			try
			{
				// Only spots with an image, a texture and state Loaded are unloaded; the rest are
				// skipped without a request. A failed unload keeps the spot's current state.
				if (imageSpot.Image != null && imageSpot.Image.Texture != null &&
				    imageSpot.Image.LoadingState == LoadingState.Loaded)
				{
					UnloadPictureDataRequest unloadSpotRequest = new UnloadPictureDataRequest(imageSpot.Image);
					unloadSpotRequest.E_OnRequestResolved += (response) =>
					{
						if (!response.IsOperationSuccessful)
						{
							_allSpotsUnloaded = false;
						}

						imageSpot.Image.LoadingState = response.IsOperationSuccessful
							? LoadingState.NotLoaded
							: imageSpot.Image.LoadingState;

						UnloadNextImageSpot();
					};
					RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(
						unloadSpotRequest);
				}
				else
				{
					UnloadNextImageSpot();
				}
			}
			catch (Exception e)
			{
				throw;
			}
		}

		private void OnAllImageSpotsUnloaded()
		{
            UnloadVariants();
        }

        private Queue<AnimationSpot> _variantsQueue = new Queue<AnimationSpot>();

        private void UnloadVariants()
        {
            // Variants are handled after all image spots. Each variant's frames are queued, and
            // when the frame queue empties the next variant is dequeued.
            _variantsQueue = new Queue<AnimationSpot>(pano.AnimationSpots);
            UnloadNextVariant();
        }

        private void UnloadNextVariant()
        {
	        if (_variantsQueue.Count > 0)
	        {
		        UnloadVariant(_variantsQueue.Dequeue());
	        }
	        else
	        {
		        OnAllVariantsUnloaded();
	        }
        }

        private void OnAllVariantsUnloaded()
        {
            // The result ignores spot and frame outcomes: it is true only when the pano itself
            // ended NotLoaded.
            SendResponse(pano.LoadingState == LoadingState.NotLoaded);
        }


        private Queue<AnimationFrame> _framesQueue = new Queue<AnimationFrame>();

		private void UnloadVariant(AnimationSpot variant)
		{
			_framesQueue = new Queue<AnimationFrame>(variant.Frames);
			UnloadNextFrame();
		}

		private void UnloadNextFrame()
		{
			if (_framesQueue.Count > 0)
			{
				UnloadFrame(_framesQueue.Dequeue());
			}
			else
			{
				UnloadNextVariant();
			}
		}

		private void UnloadFrame(AnimationFrame frame)
		{
			// The right-eye request is started from the left one's handler, and the next frame
			// from the right one's, with neither response checked. For example, variants with 3
			// and 0 frames produce 6 unload requests before the response.
			UnloadPictureDataRequest unloadLRequest = new UnloadPictureDataRequest(frame.LeftEyeTexture);
			unloadLRequest.E_OnRequestResolved += (Lresponse) =>
			{
				UnloadPictureDataRequest unloadRRequest = new UnloadPictureDataRequest(frame.RightEyeTexture);
				unloadRRequest.E_OnRequestResolved += (Rresponse) =>
				{
					UnloadNextFrame();
				};
				RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(unloadRRequest);
			};
			RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(unloadLRequest);
		}
    }
}

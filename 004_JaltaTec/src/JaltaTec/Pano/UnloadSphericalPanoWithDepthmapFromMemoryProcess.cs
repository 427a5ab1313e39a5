/*
 * Unloads a spherical pano that has a depthmap, following the same sequential chain as the plain
 * spherical unload: pano texture, then loaded image spots, then both eye textures of each
 * animation frame. When the pano has a texture, the first depthmap is also unloaded by a request
 * whose result is not observed, and only the pano texture request continues the chain. With
 * IsOperationAsync the chain is attached to the viewer manager's E_OneShonOnReadyToViewNewPano
 * event and runs when it is raised; otherwise it runs during Run.
 */
using System;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
	public class UnloadSphericalPanoWithDepthmapFromMemoryProcess : UnloadPanoFromMemoryProcess
	{
		private bool _allSpotsUnloaded = true;
		protected Pano pano;

		protected UnloadSphericalPanoWithDepthmapFromMemoryRequest request
		{
			get => Request as UnloadSphericalPanoWithDepthmapFromMemoryRequest;
			set => Request = value;
		}		

		public override void Run(UnloadPanoFromMemoryRequest request)
		{
			Run(request as UnloadSphericalPanoWithDepthmapFromMemoryRequest);
		}
		
		public void Run(UnloadSphericalPanoWithDepthmapFromMemoryRequest request)
		{
			this.request = request;
			pano = request.Pano;
			UnloadPanoTexture();
		}
		
		private void UnloadPanoTexture()
		{
			// A missing texture skips both texture unloads and marks the pano NotLoaded; a missing
			// pano resolves the request as failed.
			Action unloadPanoTexture = () =>
			{
				try
				{
					if (pano != null && pano.Image != null && pano.Image.Texture != null)
					{
						// The depthmap request is started before the pano texture one and nothing
						// waits on it, so the chain moves on whatever its outcome.
						RunUnloadDepthTextureRequest();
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
		
		private void RunUnloadDepthTextureRequest()
		{
			UnloadPictureDataRequest unloadDepthTextureRequest = new UnloadPictureDataRequest(pano.Depthmaps[0]);
			RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(
				unloadDepthTextureRequest);
		}
		
		private void OnPanoTextureUnloaded(UnloadPictureDataResponse panoTextureUnloadResponse)
		{
			bool isOperationSuccessful = panoTextureUnloadResponse.IsOperationSuccessful;
			// A failed pano texture unload leaves the state Loaded, so the final response will be
			// false.
			pano.LoadingState = isOperationSuccessful ? LoadingState.NotLoaded : LoadingState.Loaded;
			UnloadImageSpots();
		}

		
		private void SendResponse(bool isOperationSuccessful)
		{
			UnloadSphericalPanoWithDepthmapFromMemoryResponse response =
				new UnloadSphericalPanoWithDepthmapFromMemoryResponse(request, isOperationSuccessful);
			request.Resolve(response);

			OnProcessFinished();
		}
		
		private Queue<ImageSpot> _imageSpots;
		
		private void UnloadImageSpots()
		{
			// Image spots are unloaded one at a time; each resolved handler, or a skip, dequeues
			// the next.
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
				// Spots lacking an image or texture, or not in state Loaded, are skipped; a failed
				// unload keeps the spot's state unchanged.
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
            // Runs after the last image spot. Each variant's frames are queued in turn, and an
            // empty frame queue advances to the next variant.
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
            // Only the pano's own state decides success; spot and frame results do not affect it.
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
			// Left then right eye textures are unloaded in sequence, with neither response
			// checked, before the next frame starts. Two variants of 2 frames each give 8 requests
			// in total.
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

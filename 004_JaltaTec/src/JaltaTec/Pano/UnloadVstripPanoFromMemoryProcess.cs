/*
 * Unloads a vstrip pano: first the pano texture, then every loaded image spot, one request at a
 * time, with each resolved handler starting the next step. With IsOperationAsync the work is
 * attached to the viewer manager's E_OneShonOnReadyToViewNewPano event and runs when it is raised;
 * otherwise it runs inside Run. There are no animation frames here, and the request is resolved
 * once the image spot queue is empty.
 */
using System;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
	public class UnloadVstripPanoFromMemoryProcess : UnloadPanoFromMemoryProcess
	{
		private bool _allSpotsUnloaded = true;
		protected Pano pano;

		/// <summary>
		/// Hides the base Request with a typed view; Run must set it before UnloadPanoTexture reads
		/// IsOperationAsync.
		/// </summary>
		protected UnloadVstripPanoFromMemoryRequest Request
		{
			get => base.Request as UnloadVstripPanoFromMemoryRequest;
			set => base.Request = value;
		}		

		public override void Run(UnloadPanoFromMemoryRequest request)
		{
			Run(request as UnloadVstripPanoFromMemoryRequest);
		}
		
		public void Run(UnloadVstripPanoFromMemoryRequest request)
		{
			Request = request;
			pano = request.Pano;
			UnloadPanoTexture();
		}
		
		private void UnloadPanoTexture()
		{
			Action unloadPanoTexture = () =>
			{
				try
				{
					// A missing texture counts as unloaded; a missing pano resolves the request as
					// unsuccessful.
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

			if (Request.IsOperationAsync)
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
			// A failed texture unload keeps the pano Loaded, and the image spots are still
			// unloaded afterwards.
			pano.LoadingState = isOperationSuccessful ? LoadingState.NotLoaded : LoadingState.Loaded;
			UnloadImageSpots();
		}

		
		private void SendResponse(bool isOperationSuccessful)
		{
			UnloadVstripPanoFromMemoryResponse response =
				new UnloadVstripPanoFromMemoryResponse(Request, isOperationSuccessful);
			Request.Resolve(response);

			OnProcessFinished();
		}
		
		private Queue<ImageSpot> _imageSpots;
		
		private void UnloadImageSpots()
		{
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
				// Only spots with an image, a texture and state Loaded are sent for unloading; the
				// others are skipped. A failed unload leaves that spot's state as it was.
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
			// Success is taken from the pano's own state, and a failed spot does not change it.
			// For example, a texture that unloaded plus one failed spot still gives true.
			SendResponse(pano.LoadingState == LoadingState.NotLoaded);
		}
	}
}

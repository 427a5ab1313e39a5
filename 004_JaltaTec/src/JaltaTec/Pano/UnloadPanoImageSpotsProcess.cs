/*
 * Unloads the image spots of a video pano one at a time, each unload request's resolved handler
 * dequeuing the next spot. The request is resolved once the queue is empty. No pano texture or
 * animation frame is touched, and nothing waits for a viewer event.
 */
using System;
using System.Collections.Generic;

namespace JaltaTec.Pano
{
	public class UnloadPanoImageSpotsProcess : UnloadPanoFromMemoryProcess
	{
		private bool _allSpotsUnloaded = true;
		protected VideoPano vpano;

		protected UnloadPanoImageSpotsRequest request
		{
			get => Request as UnloadPanoImageSpotsRequest;
			set => Request = value;
		}		
		public override void Run(UnloadPanoFromMemoryRequest request)
		{
			Run(request as UnloadPanoImageSpotsRequest);
		}
		
		public void Run(UnloadPanoImageSpotsRequest request)
		{
			this.request = request;
			// Reads the VideoPano set by the request; that request leaves its Pano property null.
			vpano = request.VideoPano;
			UnloadImageSpots(); 
		}
		
		private void SendResponse(bool isOperationSuccessful)
		{
			UnloadPanoImageSpotsResponse response = new UnloadPanoImageSpotsResponse(request, isOperationSuccessful);
			request.Resolve(response);

			OnProcessFinished();
		}
		
		private Queue<ImageSpot> _imageSpots;
		
		private void UnloadImageSpots()
		{
			_imageSpots = new Queue<ImageSpot>(vpano.ImageSpots);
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
				// Spots with no image, no texture or a state other than Loaded are skipped without
				// a request and don't affect the result.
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
					RequestProcessor<UnloadPictureDataRequest>.Instance.RunProcessFromRequest<UnloadPictureDataProcess>(unloadSpotRequest);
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
			// True unless some spot's unload failed; for example, three spots with one skipped and
			// one failed give false.
			SendResponse(_allSpotsUnloaded);
		}
	}
}

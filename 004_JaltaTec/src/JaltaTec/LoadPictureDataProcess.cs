/*
 * Process that marks a picture as loading and asks TextureLoader to load it. When the callback
 * fires, it resolves the request with a success flag and an error message, then signals that it
 * has finished.
 */
using JaltaTec.Pano;
using UnityEngine;

namespace JaltaTec
{
	public class LoadPictureDataProcess : Process<LoadPictureDataRequest>
	{
		private PictureData _pictureData;

		public override void Run(LoadPictureDataRequest request)
		{
			this._request = request;
			_pictureData = request.PictureData;
			_pictureData.LoadState = LoadState.LOADING;
			TextureLoader.Instance.LoadPicture(request, OnPictureLoaded);
		}

		private void OnPictureLoaded()
		{
			SendResponse();
		}

		private void SendResponse()
		{
			// Success needs both the LOADED state and a texture in slot 0; either one alone counts
			// as a failure.
			bool success = _pictureData.LoadState == LoadState.LOADED && _pictureData.Texture != null;
			string errorMessage = success ? "" : $"{_pictureData.FileSource} texture not found at path: {_pictureData.FilePath + " or loading failed due to insufficient memory"}";
			LoadPictureDataResponse loadPictureDataResponse = new LoadPictureDataResponse(_request, success, errorMessage);
			_request.Resolve(loadPictureDataResponse);
			OnProcessFinished();
		}
	}
}

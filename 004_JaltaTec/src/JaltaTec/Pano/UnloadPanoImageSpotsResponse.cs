namespace JaltaTec.Pano
{
	/// \brief Response of a request to unload all image spots from memory
	public class UnloadPanoImageSpotsResponse : UnloadPanoFromMemoryResponse
	{
		/// \brief Get the request that generated the current response
		/// \return UnloadPanoImageSpotsRequest instance that generated the current response
		public UnloadPanoImageSpotsRequest Request
		{
			get => base.Request as UnloadPanoImageSpotsRequest;
			protected set => base.Request = value;
		}

		/// \brief Class constructor. Initializes base class instance using parameter values
		/// \param request	UnloadPanoImageSpotsRequest instance	that generated the current response
		/// \param isOperationSuccessful True if request was successfully processed
		public UnloadPanoImageSpotsResponse(UnloadPanoImageSpotsRequest request, bool isOperationSuccessful = true, string errorMessage = "", int errorCode = 0) : base(request, isOperationSuccessful, errorMessage, errorCode) { }
	}
}

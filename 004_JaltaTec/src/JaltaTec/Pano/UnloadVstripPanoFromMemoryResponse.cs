namespace JaltaTec.Pano
{
	/// \brief Response of a request to unload a vstrip pano from memory
	public class UnloadVstripPanoFromMemoryResponse : UnloadPanoFromMemoryResponse
	{
		/// \brief Get the request that generated the current response
		/// \return UnloadVstripPanoFromMemoryRequest instance that generated the current response
		public UnloadVstripPanoFromMemoryRequest Request
		{
			get => base.Request as UnloadVstripPanoFromMemoryRequest;
			protected set => base.Request = value;
		}

		/// \brief Class constructor. Initializes base class instance using parameter values
		/// \param request	UnloadVstripPanoFromMemoryRequest instance	that generated the current response
		/// \param isOperationSuccessful True if request was successfully processed
		public UnloadVstripPanoFromMemoryResponse(UnloadVstripPanoFromMemoryRequest request, bool isOperationSuccessful = true, string errorMessage = "", int errorCode = 0) : base(request, isOperationSuccessful, errorMessage, errorCode) { }
	}
}

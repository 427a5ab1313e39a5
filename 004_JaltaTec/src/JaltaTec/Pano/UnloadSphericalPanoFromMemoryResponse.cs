namespace JaltaTec.Pano
{
	/// \brief Response of a request to unload a spherical pano from memory
	public class UnloadSphericalPanoFromMemoryResponse : UnloadPanoFromMemoryResponse
	{
		/// \brief Get the request that generated the current response
		/// \return UnloadSphericalPanoFromMemoryRequest instance that generated the current response
		public UnloadSphericalPanoFromMemoryRequest Request
		{
			get => base.Request as UnloadSphericalPanoFromMemoryRequest;
			protected set => base.Request = value;
		}

		/// \brief Class constructor. Initializes base class instance using parameter values
		/// \param request	UnloadSphericalPanoFromMemoryRequest instance	that generated the current response
		/// \param isOperationSuccessful True if request was successfully processed
		public UnloadSphericalPanoFromMemoryResponse(UnloadSphericalPanoFromMemoryRequest request, bool isOperationSuccessful = true, string errorMessage = "", int errorCode = 0) : base(request, isOperationSuccessful, errorMessage, errorCode) { }
	}
}

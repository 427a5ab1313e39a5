namespace JaltaTec.Pano
{
	/// \brief Abstract class that extends Response and provides an abstract representation of a response to
	///		   unload a pano from memory that should be extended to specific pano types
	public abstract class UnloadPanoFromMemoryResponse : Response<UnloadPanoFromMemoryRequest>
	{
		/// \brief Class constructor. Initializes base class using provided parameter values
		/// \param isOperationSuccessful Boolean that specifies if the operation was successfully processed
		/// \param request UnloadPanoFromMemoryRequest instance that generated the current response instance
		public UnloadPanoFromMemoryResponse(	UnloadPanoFromMemoryRequest request, 
												                bool isOperationSuccessful = true, string errorMessage = "", int errorCode = 0) 
											: base(request, isOperationSuccessful, errorMessage, errorCode) { }
	}
}

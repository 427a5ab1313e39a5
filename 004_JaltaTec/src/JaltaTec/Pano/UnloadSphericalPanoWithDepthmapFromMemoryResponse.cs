namespace JaltaTec.Pano
{
    public class UnloadSphericalPanoWithDepthmapFromMemoryResponse : UnloadPanoFromMemoryResponse
    {
        /// \brief Get the request that generated the current response
        /// \return UnloadSphericalPanoWithDepthmapFromMemoryRequest instance that generated the current response
        public UnloadSphericalPanoWithDepthmapFromMemoryRequest Request
        {
            get => base.Request as UnloadSphericalPanoWithDepthmapFromMemoryRequest;
            protected set => base.Request = value;
        }

        /// \brief Class constructor. Initializes base class instance using parameter values
        /// \param request	UnloadSphericalPanoWithDepthmapFromMemoryRequest instance	that generated the current response
        /// \param isOperationSuccessful True if request was successfully processed
        public UnloadSphericalPanoWithDepthmapFromMemoryResponse(UnloadSphericalPanoWithDepthmapFromMemoryRequest request,
            bool isOperationSuccessful = true, string errorMessage = "", int errorCode = 0) : base(request, isOperationSuccessful, errorMessage,
            errorCode)
        {
        }
    }
}

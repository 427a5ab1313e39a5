namespace JaltaTec.Pano
{
    public class LoadVstripPanoIntoMemoryResponse : LoadPanoIntoMemoryResponse
    {
        /// \brief Get the request that generated the current response
        /// \return LoadVstripPanoIntoMemoryRequest instance that generated the current response
        public LoadVstripPanoIntoMemoryRequest Request
        {
            get => base.Request as LoadVstripPanoIntoMemoryRequest;
            protected set => base.Request = value;
        }

        /// \brief Class constructor. Initializes base class instance using parameter values
        /// \param request	LoadVstripPanoIntoMemoryRequest instance	that generated the current response
        /// \param isOperationSuccessful True if request was successfully processed
        public LoadVstripPanoIntoMemoryResponse(LoadVstripPanoIntoMemoryRequest request,
            bool isOperationSuccessful = true, string errorMessage = "", int errorCode = 0) : base(request, isOperationSuccessful, errorMessage,
            errorCode)
        {
        }
    }
}

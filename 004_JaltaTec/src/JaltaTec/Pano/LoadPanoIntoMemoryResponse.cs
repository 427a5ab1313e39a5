/*
 * Abstract base response for load-pano requests. It forwards the request, success flag, error
 * message and error code to Response, defaulting to success with no error.
 */
namespace JaltaTec.Pano
{
    public abstract class LoadPanoIntoMemoryResponse : Response<LoadPanoIntoMemoryRequest>
    {
        protected LoadPanoIntoMemoryResponse(
            LoadPanoIntoMemoryRequest request,
            bool                       isOperationSuccessful = true,
            string                     errorMessage          = "",
            int                        errorCode             = 0)
            : base(request, isOperationSuccessful, errorMessage, errorCode)
        {
        }
    }
}

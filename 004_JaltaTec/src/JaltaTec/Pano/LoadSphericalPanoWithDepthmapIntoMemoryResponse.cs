/*
 * Response for a depthmap pano load. Request hides the base property with the depthmap request
 * type through an as cast, so it reads null for any other request type. The constructor forwards
 * the request, success flag, message and code unchanged.
 */
namespace JaltaTec.Pano
{
    public class LoadSphericalPanoWithDepthmapIntoMemoryResponse : LoadPanoIntoMemoryResponse
    {
        public new LoadSphericalPanoWithDepthmapIntoMemoryRequest Request
        {
            get => base.Request as LoadSphericalPanoWithDepthmapIntoMemoryRequest;
            protected set => base.Request = value;
        }

        public LoadSphericalPanoWithDepthmapIntoMemoryResponse(
            LoadSphericalPanoWithDepthmapIntoMemoryRequest request,
            bool                                    isOperationSuccessful = true,
            string                                  errorMessage          = "",
            int                                     errorCode             = 0)
            : base(request, isOperationSuccessful, errorMessage, errorCode)
        {
        }
    }
}

/*
 * Response for the video pano image-spot load. Request hides the base property with the image-spot
 * request type through an as cast, so it reads null for other request types. The constructor
 * passes its arguments on unchanged.
 */
namespace JaltaTec.Pano
{
    public class LoadVideoImageSpotsResponse : LoadPanoIntoMemoryResponse
    {
        public new LoadSphericalVideoPanoImageSpotsIntoMemoryRequest Request
        {
            get => base.Request as LoadSphericalVideoPanoImageSpotsIntoMemoryRequest;
            protected set => base.Request = value;
        }

        public LoadVideoImageSpotsResponse(
            LoadSphericalVideoPanoImageSpotsIntoMemoryRequest request,
            bool                               isOperationSuccessful = true,
            string                             errorMessage          = "",
            int                                errorCode             = 0)
            : base(request, isOperationSuccessful, errorMessage, errorCode)
        {
        }
    }
}

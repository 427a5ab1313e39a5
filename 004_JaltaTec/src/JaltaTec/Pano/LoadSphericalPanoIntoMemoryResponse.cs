/*
 * Response for a spherical pano load. The Request property hides the base one with the spherical
 * type, cast with as, so it reads null if the base holds another request type. The constructor
 * forwards all arguments unchanged.
 */
namespace JaltaTec.Pano
{
    public class LoadSphericalPanoIntoMemoryResponse : LoadPanoIntoMemoryResponse
    {
        public new LoadSphericalPanoIntoMemoryRequest Request
        {
            get => base.Request as LoadSphericalPanoIntoMemoryRequest;
            protected set => base.Request = value;
        }

        public LoadSphericalPanoIntoMemoryResponse(
            LoadSphericalPanoIntoMemoryRequest request,
            bool                               isOperationSuccessful = true,
            string                             errorMessage          = "",
            int                                errorCode             = 0)
            : base(request, isOperationSuccessful, errorMessage, errorCode)
        {
        }
    }
}

/*
 * Request for loading only a video pano's image spots. It takes a VideoPano and an async flag that
 * defaults to true.
 */
namespace JaltaTec.Pano
{
    public class LoadSphericalVideoPanoImageSpotsIntoMemoryRequest : LoadPanoIntoMemoryRequest
    {
        public LoadSphericalVideoPanoImageSpotsIntoMemoryRequest(VideoPano pano, bool isAsync = true)
            : base(pano, isAsync)
        {
        }
    }
}

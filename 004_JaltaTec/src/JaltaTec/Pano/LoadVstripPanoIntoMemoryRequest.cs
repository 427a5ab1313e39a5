/*
 * Carries a pano and an async flag, handed unchanged to the base request.
 */
namespace JaltaTec.Pano
{
    public class LoadVstripPanoIntoMemoryRequest : LoadPanoIntoMemoryRequest
    {
        public LoadVstripPanoIntoMemoryRequest(Pano pano, bool isAsync = true) : base(pano, isAsync) { }
    }
}

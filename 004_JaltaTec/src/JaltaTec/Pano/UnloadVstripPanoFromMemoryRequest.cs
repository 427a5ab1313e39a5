/*
 * Carries the vstrip pano to unload and the async flag; VideoPano is left unset.
 */
namespace JaltaTec.Pano
{
    public class UnloadVstripPanoFromMemoryRequest : UnloadPanoFromMemoryRequest
    {
        public UnloadVstripPanoFromMemoryRequest(Pano pano, bool isAsync = true)
        {
            Pano = pano;
            IsOperationAsync = isAsync;
        }
    }
}

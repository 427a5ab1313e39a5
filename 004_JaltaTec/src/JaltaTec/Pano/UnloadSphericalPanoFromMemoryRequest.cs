/*
 * Carries the spherical pano to unload and the async flag; VideoPano is left unset.
 */
namespace JaltaTec.Pano
{
    public class UnloadSphericalPanoFromMemoryRequest : UnloadPanoFromMemoryRequest
    {
        public UnloadSphericalPanoFromMemoryRequest(Pano pano, bool isAsync = true)
        {
            Pano = pano;
            IsOperationAsync = isAsync;
        }
    }
}

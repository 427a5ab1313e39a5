/*
 * Carries the depthmap pano to unload and the async flag; VideoPano is left unset.
 */
namespace JaltaTec.Pano
{
    public class UnloadSphericalPanoWithDepthmapFromMemoryRequest : UnloadPanoFromMemoryRequest
    {
        public UnloadSphericalPanoWithDepthmapFromMemoryRequest(Pano pano, bool isAsync = true)
        {
            Pano = pano;
            IsOperationAsync = isAsync;
        }
    }
}

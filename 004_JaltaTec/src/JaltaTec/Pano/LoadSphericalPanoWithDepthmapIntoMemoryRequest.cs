/*
 * Depthmap pano load request. It passes the pano and the async flag, which defaults to true, to
 * the base.
 */
namespace JaltaTec.Pano
{
    public class LoadSphericalPanoWithDepthmapIntoMemoryRequest : LoadPanoIntoMemoryRequest
    {
        public LoadSphericalPanoWithDepthmapIntoMemoryRequest(Pano pano, bool isAsync = true)
            : base(pano, isAsync)
        {
        }
    }
}

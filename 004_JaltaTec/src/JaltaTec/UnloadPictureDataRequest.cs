/*
 * Carries a picture to unload plus two options; by default the unload is synchronous and skips
 * memory cleanup, and only subclasses can change the values after construction.
 */
using JaltaTec.Pano;
using UnityEngine;

namespace JaltaTec
{
    public class UnloadPictureDataRequest : Request<UnloadPictureDataResponse>
    {
        public PictureData PictureData { get; protected set; }
        public bool IsOperationAsync { get; protected set; }
        public bool CleanupMemoryAfter { get; protected set; }


        public UnloadPictureDataRequest(PictureData textureData, bool isOperationAsync = false, bool cleanupMemoryAfter = false)
        {
            this.PictureData = textureData;
            this.IsOperationAsync = isOperationAsync;
            CleanupMemoryAfter = cleanupMemoryAfter;
        }
    }
}

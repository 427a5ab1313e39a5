/*
 * Request carrying the PictureData to load plus texture options, settable only by the class itself
 * or its subclasses. The defaults are synchronous, mipmapped, no memory cleanup, bilinear
 * filtering and anisotropic level 1. Resolving it yields a LoadPictureDataResponse.
 */
using UnityEngine;

namespace JaltaTec
{
	public class LoadPictureDataRequest : Request<LoadPictureDataResponse>
	{
		public PictureData PictureData { get; protected set; }
		public bool IsOperationAsync { get; protected set; }
		public bool UseMipmaps { get; protected set; }
		public bool CleanupMemoryAfter { get; protected set; }
		public FilterMode FilterMode { get; protected set; }
		public int AnisoLevel { get; protected set; }

		public LoadPictureDataRequest(
			PictureData pictureData,
			bool isOperationAsync = false,
			bool useMipmaps = true,
			bool cleanupMemoryAfter = false,
			FilterMode filterMode = FilterMode.Bilinear,
			int anisoLevel = 1)
		{
			PictureData = pictureData;
			IsOperationAsync = isOperationAsync;
			UseMipmaps = useMipmaps;
			CleanupMemoryAfter = cleanupMemoryAfter;
			FilterMode = filterMode;
			AnisoLevel = anisoLevel;
		}
	}
}

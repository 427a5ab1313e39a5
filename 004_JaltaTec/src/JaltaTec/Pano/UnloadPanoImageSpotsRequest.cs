namespace JaltaTec.Pano
{
	/// \brief Handles the request to unload all the image spots from a pano
	public class UnloadPanoImageSpotsRequest : UnloadPanoFromMemoryRequest
	{
		/// \brief The constructor of unload pano image spots request class
		/// \param pano The pano to unload it's image spots
		public UnloadPanoImageSpotsRequest(VideoPano pano, bool isAsync = true)
		{
			// Only VideoPano is set; processes reading Pano from this request get null.
			Pano = null;
			VideoPano = pano;
			IsOperationAsync = isAsync;
		}
	}
}

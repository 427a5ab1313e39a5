namespace JaltaTec.Pano
{
	/// \brief Abstract class that extends Request and provides an abstract representation of a request to
	///		   unload a pano from memory that should be extended to specific pano types
	public abstract class UnloadPanoFromMemoryRequest : Request<UnloadPanoFromMemoryResponse>
	{
		/// <summary>
		/// Spherical and vstrip requests set Pano; the image spot request sets VideoPano and leaves
		/// Pano null.
		/// </summary>
		public Pano Pano { get; protected set; }
		public VideoPano VideoPano { get; protected set; }
		public bool IsOperationAsync { get; protected set; }
	}
}

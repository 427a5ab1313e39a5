namespace JaltaTec.Resources
{
	/// <summary>
	/// Carries the outcome together with the original request, so handlers can reach its callbacks.
	/// </summary>
	public class RetrieveResourceResult
	{
        /// <summary>
        /// Describes the outcome of request to retrieve a resource
        /// </summary>
        public Resource Resource { get; set; }

        public bool IsOperationSuccessful { get; set; }
        public RetrieveResourceRequest RetriveResourceRequest { get; set; }
    }
}

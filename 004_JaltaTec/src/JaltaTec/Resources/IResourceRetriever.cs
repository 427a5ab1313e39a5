/*
 * Resource retrieval contract. CanGetResource reports availability, and GetResource takes a
 * request object and returns void. ResourceType classifies what is requested.
 */
using Cysharp.Threading.Tasks;

namespace JaltaTec.Resources
{
    public interface IResourceRetriever
    {
        public void GetResource(RetrieveResourceRequest resourceRequest);
        public bool CanGetResource();
    }

    public enum ResourceType
    {
        Unknown,
        Model,
        ModelData
    }
}

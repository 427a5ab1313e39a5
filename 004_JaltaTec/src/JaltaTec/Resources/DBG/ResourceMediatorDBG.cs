/*
 * Empty logging hooks that ResourceMediator calls when a request arrives and when local or remote
 * results come back; none of them does anything.
 */
namespace JaltaTec.Resources.DBG
{
    public static class ResourceMediatorDBG
    {

        public static void LogResourceRequest(RetrieveResourceRequest resourceRequest)
        {
        }

        public static void LogLocalRetrieveResult(RetrieveResourceResult retrieveResourceResult)
        {
        }

        public static void LogRemoteRetrieveResult(RetrieveResourceResult retrieveResourceResult)
        {
        }
    }
}

// Stand-in for the cakeslice outline effect (namespace cakeslice; see README). The files only import the
// namespace, so it holds one marker type.
namespace cakeslice
{
    // CustomContentManager imports this namespace and uses none of its types; the marker makes the namespace exist.
    internal static class NamespaceMarker
    {
    }
}

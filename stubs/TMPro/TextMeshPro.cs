// Stand-in for TextMesh Pro (namespace TMPro; see README). The files only import the namespace, so it holds one
// marker type.
namespace TMPro
{
    // BurgerMenuSYVITIX imports this namespace and uses none of its types; the marker makes the namespace exist.
    internal static class NamespaceMarker
    {
    }
}

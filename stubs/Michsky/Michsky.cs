// Stand-in for Michsky's Shift UI pack (namespace Michsky.UI.Shift; see README). The files only import the
// namespace, so it holds one plain marker type.
namespace Michsky.UI.Shift
{
    public static class ShiftUI
    {
    }
}

// Stand-in for VibrantCode's VR keyboard (namespace VibrantCode.VKeyboard; see README). The files only
// import the namespace (the project's own VRKeyboardController does the work), so it holds one marker type.
namespace VibrantCode.VKeyboard
{
    public static class VKeyboard
    {
    }
}

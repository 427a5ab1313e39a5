// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle; engine host, see README). OnGUI is
// never called by the host, so these only keep their values and draw nothing.
namespace UnityEngine
{
    public class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
    }

    public static class GUILayout
    {
        public static bool Button(string text) => false;
        public static void Label(string text) { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style) => scrollPosition;
        public static void EndScrollView() { }
    }
}

// Stand-in for Unity's UnityEngine.GL, Gizmos and UnityEngine.Rendering.CompareFunction
// (renderer: plain; immediate-mode drawing is accepted and dropped, native plug-in events are delivered).
using System;

namespace UnityEngine
{
    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }

        // Unity calls the plug-in's render-event callback on its render thread; here it runs at once on the caller's.
        public static unsafe void IssuePluginEvent(IntPtr callback, int eventID)
        {
            if (callback != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<int, void>)callback)(eventID);
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireMesh(Mesh mesh) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled = 0, NotEqual = 6 }
}

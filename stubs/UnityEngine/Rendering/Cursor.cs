// Stand-in for Unity's UnityEngine.Cursor.SetCursor (engine host; see README): there is no screen to draw a cursor on.
namespace UnityEngine
{
    public static partial class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}

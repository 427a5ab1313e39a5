// Stand-in for Unity's legacy Input, KeyCode, Touch and Cursor (engine host; see README): fed by EngineHost.Engine.Input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
        KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304,
        RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        // Host side (EngineHost.InputDevice) queues events; they take effect at the start of the next frame.
        internal static readonly List<Action> s_Queue = new List<Action>();
        internal static readonly List<Action> s_NextQueue = new List<Action>();
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        private static readonly List<Touch> s_Touches = new List<Touch>();
        private static Vector3 s_Mouse, s_LastMouse, s_MouseDelta;
        internal static string s_Typed = "";

        public static Vector3 mousePosition => s_Mouse;
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static string inputString { get; private set; } = "";
        public static Vector3 acceleration { get; internal set; }
        public static DeviceOrientation deviceOrientation { get; internal set; } = DeviceOrientation.Unknown;
        public static int touchCount => s_Touches.Count;
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Count) throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                // Keys give -1, 0 or 1 at once here, as GetAxisRaw would; Unity's Horizontal and
                // Vertical axes ramp toward those values over several frames.
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return mouseScrollDelta.y * 0.1f;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        private static readonly Dictionary<string, KeyCode> s_Names = BuildNames();
        private static Dictionary<string, KeyCode> BuildNames()
        {
            var d = new Dictionary<string, KeyCode>
            {
                ["backspace"] = KeyCode.Backspace, ["tab"] = KeyCode.Tab, ["clear"] = KeyCode.Clear, ["return"] = KeyCode.Return,
                ["pause"] = KeyCode.Pause, ["escape"] = KeyCode.Escape, ["space"] = KeyCode.Space, ["delete"] = KeyCode.Delete,
                ["up"] = KeyCode.UpArrow, ["down"] = KeyCode.DownArrow, ["right"] = KeyCode.RightArrow, ["left"] = KeyCode.LeftArrow,
                ["insert"] = KeyCode.Insert, ["home"] = KeyCode.Home, ["end"] = KeyCode.End, ["page up"] = KeyCode.PageUp,
                ["page down"] = KeyCode.PageDown, ["enter"] = KeyCode.KeypadEnter, ["[.]"] = KeyCode.KeypadPeriod,
                ["[/]"] = KeyCode.KeypadDivide, ["[*]"] = KeyCode.KeypadMultiply, ["[-]"] = KeyCode.KeypadMinus,
                ["[+]"] = KeyCode.KeypadPlus, ["equals"] = KeyCode.KeypadEquals, ["numlock"] = KeyCode.Numlock,
                ["caps lock"] = KeyCode.CapsLock, ["scroll lock"] = KeyCode.ScrollLock, ["right shift"] = KeyCode.RightShift,
                ["left shift"] = KeyCode.LeftShift, ["right ctrl"] = KeyCode.RightControl, ["left ctrl"] = KeyCode.LeftControl,
                ["right alt"] = KeyCode.RightAlt, ["left alt"] = KeyCode.LeftAlt,
                ["'"] = KeyCode.Quote, [","] = KeyCode.Comma, ["-"] = KeyCode.Minus, ["."] = KeyCode.Period, ["/"] = KeyCode.Slash,
                [";"] = KeyCode.Semicolon, ["="] = KeyCode.Equals, ["["] = KeyCode.LeftBracket, ["\\"] = KeyCode.Backslash,
                ["]"] = KeyCode.RightBracket, ["`"] = KeyCode.BackQuote,
            };
            for (int i = 0; i <= 9; i++) { d[i.ToString()] = KeyCode.Alpha0 + i; d["[" + i + "]"] = KeyCode.Keypad0 + i; }
            for (char c = 'a'; c <= 'z'; c++) d[c.ToString()] = KeyCode.A + (c - 'a');
            for (int i = 1; i <= 12; i++) d["f" + i] = KeyCode.F1 + i - 1;
            for (int i = 0; i <= 6; i++) d["mouse " + i] = KeyCode.Mouse0 + i;
            return d;
        }
        private static KeyCode KeyFromName(string name) =>
            name != null && s_Names.TryGetValue(name, out var k) ? k : throw new ArgumentException("Input Key named: " + name + " is unknown");

        // --- Host feed ---
        internal static void Enqueue(Action a, bool nextFrame = false)
        {
            lock (s_Queue) (nextFrame ? s_NextQueue : s_Queue).Add(a);
        }
        internal static void Press(KeyCode k) { s_Held.Add(k); s_Down.Add(k); }
        internal static void Release(KeyCode k) { if (s_Held.Remove(k)) s_Up.Add(k); }
        internal static void MoveMouse(Vector2 p) => s_Mouse = new Vector3(p.x, p.y, 0f);
        internal static void Type(string s) => s_Typed += s;

        internal static void BeginFrame()
        {
            Action[] now;
            lock (s_Queue)
            {
                now = s_Queue.ToArray();
                s_Queue.Clear();
                s_Queue.AddRange(s_NextQueue);
                s_NextQueue.Clear();
            }
            foreach (var a in now) a();
            s_MouseDelta = s_Mouse - s_LastMouse;
            s_LastMouse = s_Mouse;
            inputString = s_Typed;
            s_Typed = "";
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            mouseScrollDelta = Vector2.zero;
            s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_Touches.Count; i++)
                if (s_Touches[i].phase == TouchPhase.Began || s_Touches[i].phase == TouchPhase.Moved)
                {
                    var t = s_Touches[i];
                    t.phase = TouchPhase.Stationary;
                    t.deltaPosition = Vector2.zero;
                    s_Touches[i] = t;
                }
        }

        internal static void Reset()
        {
            lock (s_Queue) { s_Queue.Clear(); s_NextQueue.Clear(); }
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Touches.Clear();
            s_Mouse = s_LastMouse = s_MouseDelta = Vector3.zero;
            s_Typed = inputString = "";
            mouseScrollDelta = Vector2.zero;
            acceleration = Vector3.zero;
            deviceOrientation = DeviceOrientation.Unknown;
        }
    }

    public static class TouchScreenKeyboard
    {
        /// <summary>
        /// Always false here; in Unity it tells whether the on-screen keyboard is showing.
        /// </summary>
        public static bool visible => false;
    }

    public enum CursorLockMode { None = 0, Locked = 1 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    // SetCursor(Texture2D, Vector2, CursorMode) is added by the texture stand-in (partial class).
    public static partial class Cursor
    {
        /// <summary>
        /// These setters only store the value here; in Unity they hide or lock the system cursor.
        /// </summary>
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }
}

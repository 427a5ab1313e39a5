// Host side of the Unity engine stand-in (not a Unity API): runs frames, feeds input, builds scenes. Used by Player and tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EngineHost
{
    public static class Engine
    {
        public const string DataDirVariable = "THEVIEWER_DATA_DIR";
        private static string s_DataFolder;

        // Folder holding persistent/, cache/, playerprefs.json and device-id: Reset(dataFolder), else $THEVIEWER_DATA_DIR, else LocalApplicationData/TheViewer.
        public static string DataFolder => s_DataFolder
            ?? (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(DataDirVariable)) ? null : Path.GetFullPath(Environment.GetEnvironmentVariable(DataDirVariable)))
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TheViewer");
        public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string Version { get; set; } = "1.0.0";
        public static string Identifier { get; set; } = "com.DefaultCompany.TheViewer";
        public static string ProductName { get; set; } = "TheViewer";
        public static bool LogToConsole { get; set; } = true;
        public static readonly string[] LayerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI",
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };

        public static bool RealTime { get => PlayerLoop.RealTime; set => PlayerLoop.RealTime = value; }
        public static float FrameStep { get => PlayerLoop.FrameStep; set => PlayerLoop.FrameStep = value > 0f ? value : 1f / 60f; }
        public static bool QuitRequested { get; internal set; }
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static InputDevice Input { get; } = new InputDevice();

        // Build settings: index = build index. SceneBuilder makes a scene's objects when SceneManager loads it.
        public static List<string> SceneNames { get; } = new List<string>();
        public static Action<int> SceneBuilder { get; set; }
        public static Action<GameObject> PrefabLoaded { get; set; }
        public static Func<Type, Object> BlankAssetFactory { get; set; } = MediaHost.Blank;

        // For tests: every object destroyed, scenes, queues, time, input, quit state, caches, cookies and the placeholders'
        // screen cells cleared; data folder set.
        public static void Reset(string dataFolder = null)
        {
            s_DataFolder = dataFolder == null ? null : Path.GetFullPath(dataFolder);
            PlayerLoop.Install();
            Runtime.DestroyAll();
            UnityEngine.SceneManagement.SceneManager.Reset();
            PlayerLoop.Reset();
            Time.Reset();
            UnityEngine.Input.Reset();
            Screen.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            UnityEngine.Networking.UnityWebRequest.ClearCookieCache();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            QuitRequested = false;
            lock (OpenedUrls) OpenedUrls.Clear();
            s_Cell = 0;
        }

        public static void Frame() => PlayerLoop.Frame();
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }
        // Runs until this much unscaled game time has passed.
        public static void RunFor(float gameSeconds)
        {
            float end = Time.unscaledTime + gameSeconds;
            while (Time.unscaledTime < end && !QuitRequested) Frame();
        }
        // Runs frames until the condition holds (true), the wall-clock time-out passes or quit is requested (false unless it holds).
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                if (condition()) return true;
                if (QuitRequested || sw.Elapsed.TotalSeconds > timeoutSeconds) return condition();
                Frame();
            }
        }

        // Creates objects with Awake/OnEnable held back until build returns (as a scene load does).
        public static void Build(Action build)
        {
            using (Runtime.Suspend()) build();
        }

        // Fills each null public/[SerializeField] reference field of the project's components under root with a blank
        // placeholder of the field's type, as a scene would have; placeholders are filled in turn while depth > 1.
        public static void FillReferences(GameObject root, int depth = 2)
        {
            if (root == null || depth < 1) return;
            using (Runtime.Suspend())
            {
                bool rect = root.transform is RectTransform;
                foreach (var c in root.GetComponentsInChildren<Component>(true))
                {
                    if (c is Transform || c.GetType().Assembly == typeof(Object).Assembly) continue;
                    foreach (var f in SerializedFields.Of(c.GetType()))
                    {
                        var cur = f.GetValue(c);
                        if (cur != null) continue;
                        var v = Blank(f.FieldType, f.Name, c.gameObject, rect, depth);
                        if (v != null) f.SetValue(c, v);
                    }
                }
            }
        }

        // Placeholders under a screen-space canvas each get their own small cell on the screen (row by row from the top
        // left), so that blank placeholders do not lie on top of one another or of the scene's own UI at the centre.
        private static int s_Cell;
        private static void PlaceInCell(RectTransform rt)
        {
            Transform root = null;
            for (Transform p = rt.parent; p != null; p = p.parent)
                if (p.GetComponent<Canvas>() != null) root = p;
            if (root == null || root.GetComponent<Canvas>().renderMode == RenderMode.WorldSpace) return;
            const float size = 40f;
            int cols = Math.Max(1, (int)(Screen.width / size)), n = s_Cell++ % (cols * Math.Max(1, (int)(Screen.height / size)));
            rt.sizeDelta = new Vector2(size, size);
            rt.position = root.TransformPoint(new Vector3((n % cols + 0.5f) * size - Screen.width * 0.5f, Screen.height * 0.5f - (n / cols + 0.5f) * size, 0f));
        }

        private static object Blank(Type t, string name, GameObject owner, bool rect, int depth)
        {
            if (t.IsValueType || t == typeof(string) || t.IsInterface) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t.IsAbstract || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return null;
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                // A child already named after the field (a prefab's declared child) is the placeholder.
                var go = owner.transform.Find(name)?.gameObject;
                if (go == null)
                {
                    go = new GameObject(name);
                    go.transform.SetParent(owner.transform, false);
                    if (rect) PlaceInCell(go.AddComponent<RectTransform>());
                }
                object result = t == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(t)
                    ? (t == typeof(RectTransform) ? go.AddComponent<RectTransform>() : (object)go.transform)
                    : go.GetComponent(t) ?? (object)go.AddComponent(t);
                // A UI element a scene draws (a button, or a component that needs a CanvasRenderer, such as a fader) has an
                // image: the pointer hits it and the component finds its Graphic.
                if ((result is UnityEngine.UI.Selectable || go.GetComponent<CanvasRenderer>() != null) && go.GetComponent<UnityEngine.UI.Graphic>() == null)
                {
                    var image = go.AddComponent<UnityEngine.UI.Image>();
                    if (result is UnityEngine.UI.Selectable s) s.targetGraphic = image;
                }
                if (depth > 1) FillReferences(go, depth - 1);
                return result;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                Object asset = typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : BlankAssetFactory?.Invoke(t);
                if (asset == null && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    asset = (Object)Activator.CreateInstance(t, true);
                if (asset != null) asset.name = name;
                return asset;
            }
            if (SerializedFields.Marked(t) && t.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(t);
            return null;
        }
    }

    // Mouse, keyboard and touch as the host (Player's standard input, tests) drives them. Events apply at the next frame;
    // "down"/"up" states last exactly one frame.
    public sealed class InputDevice
    {
        internal InputDevice() { }

        public void KeyDown(KeyCode key) => UnityEngine.Input.Enqueue(() => UnityEngine.Input.Press(key));
        public void KeyUp(KeyCode key) => UnityEngine.Input.Enqueue(() => UnityEngine.Input.Release(key));
        // Down in the next frame, up in the frame after.
        public void Press(KeyCode key)
        {
            KeyDown(key);
            UnityEngine.Input.Enqueue(() => UnityEngine.Input.Release(key), true);
        }
        public void MouseMove(Vector2 position) => UnityEngine.Input.Enqueue(() => UnityEngine.Input.MoveMouse(position));
        public void MouseDown(int button = 0) => KeyDown(KeyCode.Mouse0 + button);
        public void MouseUp(int button = 0) => KeyUp(KeyCode.Mouse0 + button);
        public void Click(int button = 0) => Press(KeyCode.Mouse0 + button);
        public void Click(Vector2 position, int button = 0) { MouseMove(position); Click(button); }
        public void Type(string text) => UnityEngine.Input.Enqueue(() => UnityEngine.Input.Type(text));
    }
}

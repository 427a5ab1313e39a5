// Stand-in for Unity's Resources, ScriptableObject and TextAsset (engine host; see README).
// Files come from <output>/Resources/<path>.<ext>: text files, ScriptableObject .json and .prefab component lists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public ScriptableObject() { lock (s_Live) s_Live.Add(this); }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = Create(type);
            if (so != null) Wake(so);
            return so;
        }

        internal static ScriptableObject Create(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        internal static void Wake(ScriptableObject so)
        {
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        private string m_Text;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text => m_Text ??= new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public static partial class Resources
    {
        private static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        // Lets the texture/audio stand-in load the types core does not know.
        static partial void LoadOther(string basePath, Type type, ref Object result);

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var type = systemTypeInstance ?? typeof(Object);
            var key = (path.Replace('\\', '/').Trim('/').ToLowerInvariant(), type);
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out var cached) && cached) return cached;
                var result = LoadNew(path.Replace('\\', '/').Trim('/'), type);
                if (result != null) s_Cache[key] = result;
                return result;
            }
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The file is read at once and the request is already complete on return. In Unity a
            // ResourceRequest may still be loading when it is handed back.
            var r = new ResourceRequest { m_Asset = Load(path, type) };
            r.Complete();
            return r;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only the cache entry goes, so the object stays usable and the next Load builds a new
            // one. Unity unloads the asset itself and rejects GameObjects and components.
            lock (s_Cache)
                foreach (var k in s_Cache.Where(e => ReferenceEquals(e.Value, assetToUnload)).Select(e => e.Key).ToList()) s_Cache.Remove(k);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // This drops only entries whose object was destroyed, and the operation is done at
            // once. Unity unloads every asset that nothing references, as an operation that
            // completes later.
            lock (s_Cache)
                foreach (var k in s_Cache.Where(e => !e.Value).Select(e => e.Key).ToList()) s_Cache.Remove(k);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void Reset() { lock (s_Cache) s_Cache.Clear(); }

        private static readonly string[] s_TextExtensions = { ".txt", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".bytes", ".md" };

        private static Object LoadNew(string path, Type type)
        {
            var basePath = Path.Combine(EngineHost.Engine.ResourcesFolder, path);
            var files = FindFiles(basePath);
            var prefab = files.FirstOrDefault(f => f.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase));
            var textFile = files.FirstOrDefault(f => s_TextExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()));
            Object result = null;
            if (type == typeof(GameObject) || (type == typeof(Object) && prefab != null))
                result = prefab != null ? BuildPrefab(prefab) : null;
            else if (typeof(Component).IsAssignableFrom(type))
                result = prefab != null ? ((GameObject)Load(path, typeof(GameObject)))?.GetComponent(type) : null;
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var json = files.FirstOrDefault(f => f.EndsWith(".json", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".asset", StringComparison.OrdinalIgnoreCase));
                if (json != null && ScriptableObject.Create(type) is ScriptableObject so)
                {
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(json), so);
                    ScriptableObject.Wake(so);
                    result = so;
                }
            }
            else if (type == typeof(TextAsset))
            {
                var f = textFile ?? files.FirstOrDefault(x => !x.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase));
                if (f != null) result = new TextAsset(File.ReadAllBytes(f));
            }
            else
            {
                LoadOther(basePath, type, ref result);
                if (result == null && type == typeof(Object) && textFile != null) result = new TextAsset(File.ReadAllBytes(textFile));
            }
            if (result != null && !(result is Component)) result.name = Path.GetFileName(path);
            return result;
        }

        // Files named <basePath>.<any extension>, matched without regard to case.
        internal static string[] FindFiles(string basePath)
        {
            var dir = ResolveDir(Path.GetDirectoryName(basePath));
            if (dir == null) return new string[0];
            var name = Path.GetFileName(basePath);
            return Directory.GetFiles(dir)
                .Where(f => !f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        private static string ResolveDir(string dir)
        {
            if (Directory.Exists(dir)) return dir;
            var root = EngineHost.Engine.ResourcesFolder;
            if (!Directory.Exists(root) || !Path.GetFullPath(dir).StartsWith(Path.GetFullPath(root))) return null;
            var cur = Path.GetFullPath(root);
            foreach (var part in Path.GetRelativePath(root, dir).Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == ".") continue;
                cur = Directory.GetDirectories(cur).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (cur == null) return null;
            }
            return cur;
        }

        // A .prefab file: one component type name a line ('#' starts a comment); a line ">Name" (one '>' per depth) starts
        // a child of the object one level up, and the lines after it name the child's components. The template stays
        // outside every scene.
        private static GameObject BuildPrefab(string file)
        {
            var go = new GameObject(Path.GetFileNameWithoutExtension(file), (SceneManagement.SceneData)null, typeof(Transform));
            var path = new List<GameObject> { go };
            var cur = go;
            foreach (var raw in File.ReadAllLines(file))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith(">"))
                {
                    int depth = line.Length - line.TrimStart('>').Length;
                    path.RemoveRange(Math.Min(depth, path.Count), path.Count - Math.Min(depth, path.Count));
                    cur = new GameObject(line.Substring(depth).Trim(), (SceneManagement.SceneData)null, typeof(Transform));
                    cur.transform.SetParent(path[path.Count - 1].transform, false);
                    path.Add(cur);
                    continue;
                }
                var t = ResolveType(line, typeof(Component));
                if (t == null) Debug.LogError("Prefab " + file + ": unknown component type '" + line + "'");
                else cur.AddComponent(t);
            }
            EngineHost.Engine.PrefabLoaded?.Invoke(go);
            return go;
        }

        // Full or simple type name, over all loaded assemblies.
        internal static Type ResolveType(string name, Type baseType)
        {
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out var known)) return known;
                Type found = null;
                var candidates = new List<Type>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.IsDynamic) continue;
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    foreach (var t in types)
                    {
                        if (!baseType.IsAssignableFrom(t)) continue;
                        if (t.FullName == name) { found = t; break; }
                        if (t.Name == name) candidates.Add(t);
                    }
                    if (found != null) break;
                }
                if (found == null && candidates.Count > 0)
                {
                    found = candidates[0];
                    if (candidates.Count > 1) Debug.LogWarning("Type name '" + name + "' is ambiguous; using " + found.FullName);
                }
                if (found != null) s_Types[name] = found;
                return found;
            }
        }
    }
}

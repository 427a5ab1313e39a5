// Stand-in for Unity's UnityEngine.SceneManagement (engine host; see README): scenes are built by the host's SceneBuilder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists in this stub; Unity also has Additive (1).
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    internal sealed class SceneData
    {
        private static int s_NextHandle;
        internal readonly int m_Handle = ++s_NextHandle;
        internal string m_Name;
        internal int m_BuildIndex;
        internal bool m_Loaded = true;
        internal readonly List<GameObject> m_Roots = new List<GameObject>();
        internal SceneData(string name, int buildIndex) { m_Name = name; m_BuildIndex = buildIndex; }
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly SceneData m_Data;
        internal Scene(SceneData data) { m_Data = data; }

        public int handle => m_Data?.m_Handle ?? 0;
        public int buildIndex => m_Data?.m_BuildIndex ?? -1;
        public GameObject[] GetRootGameObjects() => m_Data?.m_Roots.Where(g => g.IsAlive).ToArray() ?? new GameObject[0];

        public bool Equals(Scene other) => m_Data == other.m_Data;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
        internal static SceneData s_Active, s_DontDestroy, s_CreationScene;
        private static readonly List<(int index, LoadSceneMode mode, AsyncOperation op)> s_Pending = new List<(int, LoadSceneMode, AsyncOperation)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneData ActiveData
        {
            get
            {
                if (s_Active == null) { s_Active = new SceneData("", -1); s_Scenes.Add(s_Active); }
                return s_Active;
            }
        }

        public static Scene GetActiveScene() => new Scene(ActiveData);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        // Inside a frame the load happens at the end of the frame (as in Unity); called by the host it happens at once.
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (!ValidIndex(sceneBuildIndex)) return;
            if (PlayerLoop.s_InFrame) s_Pending.Add((sceneBuildIndex, mode, null));
            else DoLoad(sceneBuildIndex, mode);
        }

        private static bool ValidIndex(int index)
        {
            int count = EngineHost.Engine.SceneNames.Count;
            // When no scene names are registered, any non-negative index passes here. Unity logs
            // an error for an index that is not in the build settings.
            if (index >= 0 && (count == 0 || index < count)) return true;
            Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
            return false;
        }

        internal static void ProcessPending()
        {
            var list = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var p in list)
            {
                if (p.op != null && !p.op.allowSceneActivation)
                {
                    p.op.progress = 0.9f;
                    s_Pending.Add(p);
                    continue;
                }
                DoLoad(p.index, p.mode);
                p.op?.Complete();
            }
        }

        private static void DoLoad(int index, LoadSceneMode mode)
        {
            var names = EngineHost.Engine.SceneNames;
            string name = index < names.Count ? System.IO.Path.GetFileNameWithoutExtension(names[index]) : "Scene" + index;
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in s_Scenes.ToArray())
                {
                    if (s == s_DontDestroy) continue;
                    for (int pass = 0; pass < 3 && s.m_Roots.Count > 0; pass++)
                        foreach (var root in s.m_Roots.ToArray()) Runtime.DestroyNow(root);
                    s.m_Loaded = false;
                    s_Scenes.Remove(s);
                    if (s.m_BuildIndex >= 0) sceneUnloaded?.Invoke(new Scene(s));
                }
            }
            var data = new SceneData(name, index);
            s_Scenes.Add(data);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = data;
                Time.s_LevelLoad = Time.s_Time;
                activeSceneChanged?.Invoke(old, new Scene(data));
            }
            Startup.BeforeSceneLoad();
            var prev = s_CreationScene;
            using (Runtime.Suspend())
            {
                s_CreationScene = data;
                try { EngineHost.Engine.SceneBuilder?.Invoke(index); }
                catch (Exception e) { Debug.LogException(e); }
                finally { s_CreationScene = prev; }
            }
            sceneLoaded?.Invoke(new Scene(data), mode);
            Startup.AfterSceneLoad();
        }

        internal static void MoveToDontDestroy(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null || go.m_Scene == null) return;
            go = go.transform.root.gameObject;
            if (s_DontDestroy == null) { s_DontDestroy = new SceneData("DontDestroyOnLoad", -1); s_Scenes.Add(s_DontDestroy); }
            if (go.m_Scene == s_DontDestroy) return;
            go.m_Transform.Detach();
            go.m_Transform.SetSceneRecursive(s_DontDestroy);
            go.m_Transform.Attach();
        }

        internal static void Reset()
        {
            foreach (var s in s_Scenes) s.m_Loaded = false;
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Active = s_DontDestroy = s_CreationScene = null;
        }
    }
}

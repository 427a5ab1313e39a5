// Stand-in for the native side of Unity's object model (engine host; see README): components, messages, activation, destruction.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Unity messages found by name (any access level, anywhere below MonoBehaviour/ScriptableObject), cached per type.
    internal static class Messages
    {
        private static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Cache = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int maxParams = 1) =>
            s_Cache.GetOrAdd((type, name, maxParams), k =>
            {
                for (var t = k.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == k.Item2 && !m.IsAbstract && !m.IsGenericMethodDefinition && m.GetParameters().Length <= k.Item3)
                            return m;
                return null;
            });

        internal static object Call(Object target, string name, params object[] args) => Invoke(target, Find(target.GetType(), name, args.Length), args);

        internal static object Invoke(Object target, MethodInfo m, params object[] args)
        {
            if (m == null) return null;
            try
            {
                int n = m.GetParameters().Length;
                return m.Invoke(target, n == 0 ? null : args.Length >= n ? args.Take(n).ToArray() : new object[n]);
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e, target);
                return null;
            }
        }
    }

    internal static class Runtime
    {
        [ThreadStatic] internal static GameObject s_Constructing;
        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_PendingAwake = new List<MonoBehaviour>();
        internal static int s_Suspend;
        private static readonly List<(Object obj, float due)> s_DestroyQueue = new List<(Object, float)>();

        internal static SceneData CreationScene => SceneManager.s_CreationScene ?? SceneManager.ActiveData;

        internal static void Register(GameObject go) => s_Objects.Add(go);
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var go in s_Objects.ToArray())
                if (go.IsAlive && go.m_Scene != null) yield return go;
        }

        internal static Component Construct(Type t, GameObject go)
        {
            var prev = s_Constructing;
            s_Constructing = go;
            try
            {
                var c = (Component)Activator.CreateInstance(t, true);
                c.m_GameObject = go;
                return c;
            }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { s_Constructing = prev; }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (!go.IsAlive) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) return go.m_Transform as RectTransform ?? ReplaceTransform(go);
                Debug.LogError("Can't add component 'Transform' to " + go.name + " because such a component is already added.");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && !req.IsInterface && go.GetComponent(req) == null) AddComponent(go, req);
            // DisallowMultipleComponent is not checked here, so a second instance is always added.
            // Unity refuses the second instance, logs an error and returns null.
            var c = Construct(type, go);
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) Activate(mb);
            return c;
        }

        // AddComponent<RectTransform>(): the Transform is replaced, parent, children and local values kept.
        private static RectTransform ReplaceTransform(GameObject go)
        {
            var old = go.m_Transform;
            var rt = (RectTransform)Construct(typeof(RectTransform), go);
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (var c in old.m_Children) { c.m_Parent = rt; rt.m_Children.Add(c); }
            old.m_Children.Clear();
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            go.m_Transform = rt;
            go.m_Components[0] = rt;
            rt.LocalPos = old.LocalPos;
            old.m_Destroyed = true;
            return rt;
        }

        // --- Activation ---
        internal static void Activate(MonoBehaviour mb)
        {
            if (!mb.IsAlive || !mb.m_GameObject.activeInHierarchy) return;
            if (!mb.m_Awoken)
            {
                if (s_Suspend > 0) { if (!s_PendingAwake.Contains(mb)) s_PendingAwake.Add(mb); return; }
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                Messages.Call(mb, "Awake");
                if (!mb.IsAlive || !mb.m_GameObject.activeInHierarchy) return;
            }
            if (mb.m_Enabled && !mb.m_EnableCalled) DoEnable(mb);
        }

        internal static void DoEnable(MonoBehaviour mb)
        {
            mb.m_EnableCalled = true;
            Messages.Call(mb, "OnEnable");
            if (!mb.m_Started && !mb.m_StartQueued)
            {
                mb.m_StartQueued = true;
                s_StartQueue.Add(mb);
            }
        }

        internal static void DoDisable(MonoBehaviour mb)
        {
            if (!mb.m_EnableCalled) return;
            mb.m_EnableCalled = false;
            Messages.Call(mb, "OnDisable");
        }

        // Objects created while suspended (scene build, Instantiate, reference filling) wake up together afterwards.
        internal static IDisposable Suspend()
        {
            s_Suspend++;
            return new Resumer();
        }
        private sealed class Resumer : IDisposable
        {
            private bool m_Done;
            public void Dispose()
            {
                if (m_Done) return;
                m_Done = true;
                if (--s_Suspend > 0) return;
                while (s_PendingAwake.Count > 0)
                {
                    var list = s_PendingAwake.ToArray();
                    s_PendingAwake.Clear();
                    foreach (var mb in list) Activate(mb);
                }
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            var list = new List<MonoBehaviour>();
            Collect(go, list, true);
            foreach (var mb in list)
            {
                if (active) Activate(mb);
                else
                {
                    DoDisable(mb);
                    Coroutines.StopAll(mb);
                }
            }
        }

        private static void Collect(GameObject go, List<MonoBehaviour> list, bool root)
        {
            if (!root && !go.m_ActiveSelf) return;
            foreach (var c in go.m_Components) if (c is MonoBehaviour mb && mb.IsAlive) list.Add(mb);
            foreach (var ch in go.m_Transform.m_Children.ToArray()) Collect(ch.m_GameObject, list, false);
        }

        internal static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var ch in go.m_Transform.m_Children) Subtree(ch.m_GameObject, list);
        }

        internal static void ParentChanged(Transform t)
        {
            var list = new List<GameObject>();
            Subtree(t.m_GameObject, list);
            foreach (var go in list) SendToAwake(go, "OnTransformParentChanged");
        }

        internal static void RectChanged(RectTransform rt)
        {
            if (rt.m_GameObject == null || !rt.m_GameObject.activeInHierarchy) return;
            var list = new List<GameObject>();
            Subtree(rt.m_GameObject, list);
            foreach (var go in list) if (go.activeInHierarchy) SendToAwake(go, "OnRectTransformDimensionsChange");
        }

        private static void SendToAwake(GameObject go, string message)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && mb.m_Awoken && mb.IsAlive) Messages.Call(mb, message);
        }

        // Broadcast of application messages (pause, focus, quit) to every awake behaviour on an active object.
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.IsAlive && mb.m_GameObject.activeInHierarchy)
                    Messages.Invoke(mb, Messages.Find(mb.GetType(), message, args.Length), args);
        }

        // --- Destruction ---
        internal static void QueueDestroy(Object obj, float t)
        {
            lock (s_DestroyQueue) s_DestroyQueue.Add((obj, t > 0f ? Time.time + t : float.NegativeInfinity));
        }

        internal static void ProcessDestroyQueue()
        {
            List<Object> due;
            lock (s_DestroyQueue)
            {
                due = s_DestroyQueue.Where(e => e.due <= Time.time).Select(e => e.obj).ToList();
                s_DestroyQueue.RemoveAll(e => e.due <= Time.time);
            }
            foreach (var o in due) DestroyNow(o);
            s_Objects.RemoveAll(g => !g.IsAlive);
            s_Behaviours.RemoveAll(b => !b.IsAlive);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    Messages.Call(so, "OnDisable");
                    Messages.Call(so, "OnDestroy");
                    so.m_Destroyed = true;
                    lock (ScriptableObject.s_Live) ScriptableObject.s_Live.Remove(so);
                    so.OnObjectDestroyed();
                    break;
                default:
                    obj.m_Destroyed = true;
                    obj.OnObjectDestroyed();
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) DoDisable(mb);
                if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
            c.OnObjectDestroyed();
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) ActivationChanged(go, false);
            var all = new List<GameObject>();
            Subtree(go, all);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && mb.IsAlive) Messages.Call(mb, "OnDestroy");
            go.m_Transform.Detach();
            foreach (var g in all)
            {
                g.m_Destroyed = true;
                foreach (var c in g.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); }
                    c.m_Destroyed = true;
                    c.OnObjectDestroyed();
                }
                g.OnObjectDestroyed();
            }
        }

        // Engine.Reset: every object goes (with its messages), then all queues are emptied.
        internal static void DestroyAll()
        {
            // OnDestroy handlers may create objects again (lazy singletons); those go too.
            for (int pass = 0; pass < 5 && (s_Objects.Any(g => g.IsAlive) || ScriptableObject.s_Live.Count > 0); pass++)
            {
                foreach (var go in s_Objects.ToArray())
                    if (go.IsAlive && go.m_Transform.m_Parent == null) DestroyNow(go);
                foreach (var so in ScriptableObject.s_Live.ToArray()) DestroyNow(so);
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_StartQueue.Clear();
            s_PendingAwake.Clear();
            s_Suspend = 0;
            lock (s_DestroyQueue) s_DestroyQueue.Clear();
            Coroutines.Clear();
            Invokes.Clear();
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}

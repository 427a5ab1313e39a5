// Stand-in for Unity's serialization rules and Object.Instantiate's deep copy (engine host; see README).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Unity's rules: public or [SerializeField] instance fields, not [NonSerialized], readonly or const, of a serializable type.
    internal static class SerializedFields
    {
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Cache = new ConcurrentDictionary<Type, FieldInfo[]>();
        internal static readonly Assembly Engine = typeof(Object).Assembly;

        internal static bool IsBase(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component)
            || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(ValueType);

        internal static FieldInfo[] Of(Type type) => s_Cache.GetOrAdd(type, t =>
        {
            var list = new List<FieldInfo>();
            for (var k = t; !IsBase(k); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) list.Add(f);
            return list.ToArray();
        });

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
            && IsSerializableType(f.FieldType);

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            // A list whose element is itself a list or an array passes here, as does an array of
            // lists; Unity serializes none of these nested forms.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t == typeof(object)) return false;
            if (t.IsValueType) return t.Assembly == Engine || Marked(t);
            return Marked(t) && !t.IsGenericTypeDefinition && !typeof(IDictionary).IsAssignableFrom(t);
        }

        internal static bool Marked(Type t) => t.IsDefined(typeof(SerializableAttribute), false);

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
    }

    internal static class Cloner
    {
        private static readonly object Keep = new object();

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (ReferenceEquals(original, null) || !original.IsAlive)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) return CloneAsset(original);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            using (Runtime.Suspend())
            {
                var prev = SceneManagement.SceneManager.s_CreationScene;
                if (parent != null && parent.m_GameObject.m_Scene != null) SceneManagement.SceneManager.s_CreationScene = parent.m_GameObject.m_Scene;
                try { clone = CloneTree(srcGo, map, null); }
                finally { SceneManagement.SceneManager.s_CreationScene = prev; }
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                clone.name = srcGo.name + "(Clone)";
                var t = clone.m_Transform;
                if (parent != null) t.SetParent(parent, pos.HasValue ? true : worldSpace);
                if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            }
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map, Transform parent)
        {
            var g = new GameObject(src.name, parent != null ? parent.m_GameObject.m_Scene : Runtime.CreationScene, src.m_Transform.GetType());
            g.m_ActiveSelf = src.m_ActiveSelf;
            g.tag = src.tag;
            g.layer = src.layer;
            map[src] = g;
            var st = src.m_Transform;
            var t = g.m_Transform;
            map[st] = t;
            if (parent != null)
            {
                t.Detach();
                t.m_Parent = parent;
                t.Attach();
            }
            if (st is RectTransform srt) ((RectTransform)t).CopyFrom(srt); else t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            foreach (var c in src.m_Components.ToArray())
            {
                if (c is Transform || !c.IsAlive) continue;
                var cc = Runtime.Construct(c.GetType(), g);
                if (c is Behaviour b) ((Behaviour)cc).m_Enabled = b.m_Enabled;
                g.m_Components.Add(cc);
                map[c] = cc;
                if (cc is MonoBehaviour mb) Runtime.Activate(mb);
            }
            foreach (var ch in st.m_Children.ToArray()) CloneTree(ch.m_GameObject, map, t);
            return g;
        }

    
        // Project types copy their serialized fields; engine stand-in types copy all their fields but delegates and [NonSerialized].
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            for (var k = src.GetType(); !SerializedFields.IsBase(k); k = k.BaseType)
            {
                bool engine = k.Assembly == SerializedFields.Engine;
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine ? typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)
                        : !SerializedFields.IsSerialized(f)) continue;
                    var v = CopyValue(f.GetValue(src), map, depth, engine);
                    if (v != Keep) f.SetValue(dst, v);
                }
            }
        }

        private static object CopyValue(object v, Dictionary<object, object> map, int depth, bool engine)
        {
            if (v == null) return null;
            var t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (depth > 10) return Keep;
            // A UnityEvent field gets a fresh, empty event here; Unity copies its persistent
            // listeners into the clone.
            if (v is Events.UnityEventBase) return SerializedFields.New(t);
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CopyValue(a.GetValue(i), map, depth + 1, engine); na.SetValue(e == Keep ? null : e, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) { var e = CopyValue(item, map, depth + 1, engine); nl.Add(e == Keep ? null : e); }
                return nl;
            }
            if (t.IsValueType)
            {
                if (t.Assembly == SerializedFields.Engine || !SerializedFields.Marked(t)) return v;
                var box = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, box, map, depth + 1);
                return box;
            }
            if (SerializedFields.Marked(t) && !typeof(IDictionary).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t))
            {
                var n = SerializedFields.New(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return Keep;
        }

        // Assets (ScriptableObject, textures, materials...): a copy of their state under a new id.
        private static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = ScriptableObject.CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            }
            else
            {
                copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.m_InstanceID = new Object().m_InstanceID;
                copy.m_Destroyed = false;
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}

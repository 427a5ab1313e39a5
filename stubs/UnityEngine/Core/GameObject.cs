// Stand-in for Unity's UnityEngine.GameObject (engine host; see README).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;          // null: prefab template (outside every scene)
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Runtime.CreationScene, typeof(Transform)) { }
        public GameObject(string name, params Type[] components) : this(name, Runtime.CreationScene, typeof(Transform))
        {
            if (components != null)
                foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, SceneData scene, Type transformType)
        {
            this.name = name ?? "";
            m_Transform = (Transform)Runtime.Construct(transformType, this);
            m_Components.Add(m_Transform);
            m_Scene = scene;
            Runtime.Register(this);
            scene?.m_Roots.Add(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => IsAlive && m_Scene != null && ActiveChain;
        internal bool ActiveChain => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.ActiveChain);
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any non-empty string is taken as the tag here; Unity throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_Tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || !IsAlive) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was != activeInHierarchy) Runtime.ActivationChanged(this, !was);
        }

        // --- Components ---
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Runtime.AddComponent(this, componentType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
                if (c.IsAlive && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => Cast<T>(GetComponents(typeof(T)));
        public Component[] GetComponents(Type type) => m_Components.Where(c => c.IsAlive && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => Cast<T>(InChildren(typeof(T), false).ToArray());
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Cast<T>(InChildren(typeof(T), includeInactive).ToArray());

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T), false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive) => InParent(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => Cast<T>(InParent(typeof(T), false).ToArray());

        private static T[] Cast<T>(Component[] list)
        {
            var r = new T[list.Length];
            for (int i = 0; i < list.Length; i++) r[i] = (T)(object)list[i];
            return r;
        }

        // Depth-first, self first; without includeInactive only objects whose whole parent chain is active.
        private IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !ActiveChain) yield break;
            foreach (var c in GetComponents(type)) yield return c;
            foreach (var child in m_Transform.m_Children.ToArray())
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                foreach (var c in child.m_GameObject.InChildren(type, includeInactive)) yield return c;
            }
        }

        private IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.ActiveChain) continue;
                foreach (var c in t.m_GameObject.GetComponents(type)) yield return c;
            }
        }

        // --- Static finders: active scene objects only ---
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split('/');
                foreach (var go in Runtime.SceneObjects())
                {
                    if (go.m_Transform.m_Parent != null && name.StartsWith("/")) continue;
                    if (go.name != parts[0] || !go.activeInHierarchy) continue;
                    var t = go.m_Transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Runtime.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }
    }
}

// Stand-in for Unity's UnityEngine.Events and UnityEngine.Assertions (engine host; see README).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // Only runtime listeners exist here (no inspector-wired persistent calls).
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal readonly List<Delegate> m_Calls = new List<Delegate>();

        protected void Add(Delegate d) { if (d != null) lock (m_Calls) m_Calls.Add(d); }
        protected void Remove(Delegate d) { lock (m_Calls) m_Calls.Remove(d); }
        protected Delegate[] Calls() { lock (m_Calls) return m_Calls.ToArray(); }
        public void RemoveAllListeners() { lock (m_Calls) m_Calls.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction c in Calls()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> c in Calls()) c(arg0, arg1, arg2); }
    }
}

namespace UnityEngine.Assertions
{
    // The files import this namespace and use none of its types; the marker makes the namespace exist.
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for Unity's coroutines, yield instructions, AsyncOperation and MonoBehaviour.Invoke (engine host; see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                Reset();
                return false;
            }
        }
        public override void Reset() => m_Until = -1f;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Sets progress to 1 and isDone whatever allowSceneActivation holds; in Unity a scene load
        /// with it false stops at 0.9 and does not finish.
        /// </summary>
        internal void Complete()
        {
            if (isDone) return;
            progress = 1f;
            isDone = true;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Coroutine, Operation }
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal Wait m_Wait;
        internal float m_Until;
        internal int m_Frame;
        internal object m_On;
        private List<Coroutine> m_Waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            m_Owner = owner; m_Root = root;
            m_Stack.Push(root);
        }

        internal bool Ready(Wait phase)
        {
            if (m_Done) return false;
            switch (m_Wait)
            {
                case Wait.Frame: return phase == Wait.Frame && m_Frame < Time.frameCount;
                case Wait.Seconds: return phase == Wait.Frame && m_Frame < Time.frameCount && Time.time >= m_Until;
                case Wait.Coroutine: return phase == Wait.Frame && ((Coroutine)m_On).m_Done;
                case Wait.Operation: return phase == Wait.Frame && ((AsyncOperation)m_On).isDone;
                default: return phase == m_Wait;
            }
        }

        // Runs the coroutine to its next yield; nested enumerators run as sub-coroutines.
        internal void Step()
        {
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Finish();
                    Debug.LogException(e, m_Owner);
                    return;
                }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0)
                    {
                        Finish();
                        // Coroutines waiting on this one resume at once, as in Unity.
                        if (m_Waiters != null) foreach (var w in m_Waiters) if (!w.m_Done && w.m_Wait == Wait.Coroutine && w.m_On == this) w.Step();
                        return;
                    }
                    continue;
                }
                m_Frame = Time.frameCount;
                switch (top.Current)
                {
                    case WaitForSeconds w: m_Wait = Wait.Seconds; m_Until = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: m_Wait = Wait.Fixed; return;
                    case Coroutine c:
                        if (c.m_Done) continue;
                        m_Wait = Wait.Coroutine; m_On = c;
                        (c.m_Waiters ??= new List<Coroutine>()).Add(this);
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        m_Wait = Wait.Operation; m_On = op; return;
                    case IEnumerator e: m_Stack.Push(e); continue;
                    default: m_Wait = Wait.Frame; return;
                }
            }
        }

        internal void Finish()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.IsAlive || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            owner.m_Coroutines.Add(c);
            s_All.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in owner.m_Coroutines.ToArray()) if (match(c)) c.Finish();
        }

        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);

        // Resumes every coroutine whose wait is over for this phase of the frame.
        internal static void Run(Coroutine.Wait phase)
        {
            s_All.RemoveAll(c => c.m_Done);
            foreach (var c in s_All.ToArray())
            {
                if (!c.m_Owner.IsAlive) { c.Finish(); continue; }
                if (c.Ready(phase)) c.Step();
            }
        }

        internal static void Clear() => s_All.Clear();
    }

    internal static class Invokes
    {
        private sealed class Entry
        {
            public MonoBehaviour Owner; public string Name; public MethodInfo Method; public float Due, Rate; public bool Cancelled;
        }
        private static readonly List<Entry> s_All = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float time, float rate)
        {
            var m = Messages.Find(owner.GetType(), name, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_All.Add(new Entry { Owner = owner, Name = name, Method = m, Due = Time.time + Math.Max(0f, time), Rate = rate });
        }

        internal static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (var e in s_All) if (e.Owner == (object)owner && (name == null || e.Name == name)) e.Cancelled = true;
        }

        internal static void Run()
        {
            foreach (var e in s_All.ToArray())
            {
                if (e.Cancelled || !e.Owner.IsAlive) { e.Cancelled = true; continue; }
                if (Time.time < e.Due) continue;
                if (e.Rate <= 0f) e.Cancelled = true;
                else if ((e.Due += e.Rate) <= Time.time) e.Due = Time.time + e.Rate;
                Messages.Invoke(e.Owner, e.Method);
            }
            s_All.RemoveAll(e => e.Cancelled);
        }

        internal static void Clear() => s_All.Clear();
    }
}

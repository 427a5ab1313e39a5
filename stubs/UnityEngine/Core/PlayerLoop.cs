// Stand-in for Unity's player loop, UnityEngine.Time and the main-thread SynchronizationContext (engine host; see README).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_Delta, s_Unscaled, s_UnscaledDelta, s_FixedTime, s_LevelLoad;
        internal static volatile int s_Frame;
        internal static bool s_InFixed;

        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
        public static float unscaledTime => s_Unscaled;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount => s_Frame;
        // Wall clock when the host runs in real time; otherwise the unscaled game clock (tests run frames as fast as they can).
        public static float realtimeSinceStartup => PlayerLoop.RealTime ? (float)PlayerLoop.s_Wall.Elapsed.TotalSeconds : s_Unscaled;

        internal static void Reset()
        {
            s_Time = s_Delta = s_Unscaled = s_UnscaledDelta = s_FixedTime = s_LevelLoad = 0f;
            s_Frame = 0;
            s_InFixed = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }

    // Continuations of async code posted here run on the main thread at the start of a later frame.
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback d, object s)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == PlayerLoop.s_MainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }
        public override SynchronizationContext CreateCopy() => this;

        internal void Pump()
        {
            for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var w); n--)
            {
                try { w.d(w.s); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    internal static class PlayerLoop
    {
        internal static MainThreadContext s_Context = new MainThreadContext();
        internal static Thread s_MainThread;
        internal static bool s_InFrame;
        internal static readonly Stopwatch s_Wall = Stopwatch.StartNew();
        internal static bool RealTime;
        internal static float FrameStep = 1f / 60f;
        private static double s_LastWall = -1;
        private static float s_FixedAccum;

        internal static void Install()
        {
            s_MainThread = Thread.CurrentThread;
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        internal static void Reset()
        {
            s_Context = new MainThreadContext();
            s_LastWall = -1;
            s_FixedAccum = 0f;
            s_InFrame = false;
            Install();
        }

        internal static void Frame()
        {
            if (s_InFrame) throw new InvalidOperationException("A frame cannot be run from inside a frame.");
            Install();
            Startup.AfterSceneLoad();
            float dt = FrameStep;
            if (RealTime)
            {
                double now = s_Wall.Elapsed.TotalSeconds;
                if (s_LastWall >= 0)
                {
                    double target = s_LastWall + FrameStep;
                    while ((now = s_Wall.Elapsed.TotalSeconds) < target) Thread.Sleep(Math.Max(0, (int)((target - now) * 1000)));
                    dt = (float)(now - s_LastWall);
                }
                s_LastWall = now;
            }
            Time.s_UnscaledDelta = dt;
            Time.s_Unscaled += dt;
            Time.s_Delta = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.s_Time += Time.s_Delta;
            Time.s_Frame++;
            s_InFrame = true;
            try
            {
                Input.BeginFrame();
                s_Context.Pump();
                RunStarts();
                s_FixedAccum += Time.s_Delta;
                for (int n = 0; s_FixedAccum >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f; n++)
                {
                    // After ten fixed steps in one frame, the rest of the backlog is thrown away.
                    // Unity has no such step count and limits catch-up only through
                    // maximumDeltaTime.
                    if (n >= 10) { s_FixedAccum = 0f; break; }
                    s_FixedAccum -= Time.fixedDeltaTime;
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    Time.s_InFixed = true;
                    try { CallAll("FixedUpdate"); } finally { Time.s_InFixed = false; }
                    Coroutines.Run(Coroutine.Wait.Fixed);
                }
                CallAll("Update");
                Coroutines.Run(Coroutine.Wait.Frame);
                Invokes.Run();
                CallAll("LateUpdate");
                Coroutines.Run(Coroutine.Wait.EndOfFrame);
                Runtime.ProcessDestroyQueue();
                SceneManager.ProcessPending();
                Application.ProcessQuit();
            }
            finally
            {
                s_InFrame = false;
                Input.EndFrame();
            }
        }

        private static void RunStarts()
        {
            while (Runtime.s_StartQueue.Count > 0)
            {
                var list = Runtime.s_StartQueue.ToArray();
                Runtime.s_StartQueue.Clear();
                foreach (var mb in list)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Started || !mb.IsAlive || !mb.m_EnableCalled || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    if (Messages.Call(mb, "Start") is IEnumerator e && mb.IsAlive && mb.m_GameObject.activeInHierarchy)
                        Coroutines.Start(mb, e);
                }
            }
        }

        private static void CallAll(string message)
        {
            foreach (var mb in Runtime.s_Behaviours.ToArray())
            {
                if (!mb.m_Started || !mb.m_Enabled || !mb.IsAlive || !mb.m_GameObject.activeInHierarchy) continue;
                var m = Messages.Find(mb.GetType(), message, 0);
                if (m != null) Messages.Invoke(mb, m);
            }
        }
    }

    // [RuntimeInitializeOnLoadMethod] static methods: run once per process, around the first scene load (or the first frame).
    internal static class Startup
    {
        private static bool s_Before, s_After;

        internal static void BeforeSceneLoad()
        {
            if (s_Before) return;
            s_Before = true;
            Run(t => t != RuntimeInitializeLoadType.AfterSceneLoad);
        }

        internal static void AfterSceneLoad()
        {
            if (s_After) return;
            BeforeSceneLoad();
            s_After = true;
            Run(t => t == RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void Run(Func<RuntimeInitializeLoadType, bool> when)
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
                foreach (var r in entry.GetReferencedAssemblies())
                    try { Assembly.Load(r); } catch (Exception) { }
            var found = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var n = asm.GetName().Name ?? "";
                if (asm.IsDynamic || n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("Newtonsoft") || n.StartsWith("xunit")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a && when(a.loadType))
                            found.Add((a.loadType, m));
            }
            // SubsystemRegistration methods run first and AfterAssembliesLoaded second.
            // BeforeSplashScreen and BeforeSceneLoad share the last rank here, so they run in the
            // order found. Unity runs every BeforeSplashScreen method before any BeforeSceneLoad
            // one.
            foreach (var (_, m) in found.OrderBy(f => f.Item1 == RuntimeInitializeLoadType.SubsystemRegistration ? 0 : f.Item1 == RuntimeInitializeLoadType.AfterAssembliesLoaded ? 1 : 2))
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }
}

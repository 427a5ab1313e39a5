// Stand-in for the UnityThread helper (a MonoBehaviour that runs actions queued by other threads in Update).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityThread : MonoBehaviour
{
    private static UnityThread s_Instance;
    private static readonly List<Action> s_Queue = new List<Action>();

    /// <summary>Makes the object whose Update runs the queued actions (once; it outlives scene loads).</summary>
    public static void initUnityThread()
    {
        if (s_Instance != null)
            return;
        var go = new GameObject("MainThreadExecuter");
        DontDestroyOnLoad(go);
        s_Instance = go.AddComponent<UnityThread>();
    }

    /// <summary>Queues an action (from any thread) for the main thread's next Update.</summary>
    public static void executeInUpdate(Action action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));
        lock (s_Queue)
            s_Queue.Add(action);
    }

    public void Update()
    {
        if (this != s_Instance)
            return;
        Action[] actions;
        lock (s_Queue)
        {
            actions = s_Queue.ToArray();
            s_Queue.Clear();
        }
        foreach (var action in actions)
            action();
    }
}

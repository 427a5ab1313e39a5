// Stand-in for the AsyncAwaitUtil plug-in: awaiting Unity yield instructions, Awaiters, Task.AsIEnumerator (see README).
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>Yield instructions to await (or yield) in place of a frame loop.</summary>
public static class Awaiters
{
    public static WaitForUpdate NextFrame => new WaitForUpdate();
    public static WaitForEndOfFrame EndOfFrame => new WaitForEndOfFrame();
    public static WaitForSecondsRealtime SecondsRealtime(float seconds) => new WaitForSecondsRealtime(seconds);
}

/// <summary>Waits for the next frame's Update when awaited.</summary>
public class WaitForUpdate : CustomYieldInstruction
{
    public override bool keepWaiting => false;
}

/// <summary>
/// "await instruction": a coroutine on a runner object yields the instruction, then runs the rest of the
/// async method on the main thread during that frame (awaiting from another thread first hops to it).
/// </summary>
public sealed class YieldInstructionAwaiter : INotifyCompletion
{
    private readonly object _instruction;

    internal YieldInstructionAwaiter(object instruction)
    {
        _instruction = instruction;
    }

    public bool IsCompleted => false;

    public void GetResult()
    {
    }

    public void OnCompleted(Action continuation)
    {
        if (PlayerLoop.s_MainThread == null || Thread.CurrentThread == PlayerLoop.s_MainThread)
            AsyncCoroutineRunner.Instance.StartCoroutine(Wait(continuation));
        else
            PlayerLoop.s_Context.Post(_ => AsyncCoroutineRunner.Instance.StartCoroutine(Wait(continuation)), null);
    }

    private IEnumerator Wait(Action continuation)
    {
        yield return _instruction is WaitForUpdate ? null : _instruction;
        continuation();
    }
}

public static class AsyncAwaitExtensions
{
    public static YieldInstructionAwaiter GetAwaiter(this YieldInstruction instruction) => new YieldInstructionAwaiter(instruction);

    public static YieldInstructionAwaiter GetAwaiter(this IEnumerator instruction) => new YieldInstructionAwaiter(instruction);

    /// <summary>A coroutine that waits a frame at a time for the task, then rethrows its exception if it failed.</summary>
    public static IEnumerator AsIEnumerator(this Task task)
    {
        while (!task.IsCompleted)
            yield return null;
        task.GetAwaiter().GetResult();
    }
}

/// <summary>The hidden object the awaiting coroutines run on (made again after a scene reset destroys it).</summary>
internal sealed class AsyncCoroutineRunner : MonoBehaviour
{
    private static AsyncCoroutineRunner s_Instance;

    internal static AsyncCoroutineRunner Instance
    {
        get
        {
            if (s_Instance == null)
            {
                var go = new GameObject("AsyncCoroutineRunner");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<AsyncCoroutineRunner>();
            }
            return s_Instance;
        }
    }
}

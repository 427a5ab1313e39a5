using System;
using UnityEngine.XR;

/// <summary>
/// Posts a toast wherever the user is looking: the head-locked VR toast while XR runs, the flat
/// screen toast otherwise. Each toast keeps its own queue.
/// </summary>
public static class GlobalToastPoster
{
    /// <summary>
    /// Raised when the queue of either toast runs empty.
    /// </summary>
    public static event Action E_QueueEmptied;

    static GlobalToastPoster()
    {
        FlatToast.E_QueueEmptied += RaiseQueueEmptied;
        VrToast.E_QueueEmptied += RaiseQueueEmptied;
    }

    /// <summary>
    /// Shows the message for at least the toast's own display time; messages under six
    /// characters are dropped.
    /// </summary>
    public static void Post(string message, float displayTime = 0f)
    {
        if (XRSettings.enabled)
            VrToast.Post(message, displayTime);
        else
            FlatToast.Post(message, displayTime);
    }

    private static void RaiseQueueEmptied()
    {
        E_QueueEmptied?.Invoke();
    }
}

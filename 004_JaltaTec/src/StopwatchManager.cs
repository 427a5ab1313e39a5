/*
 * Gives app-wide timing from a permanent singleton: one stopwatch since startup, one restarted on
 * every scene load, and named stopwatches created on demand.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StopwatchManager : PermanentMonoSingleton<StopwatchManager>
{
    /// <summary>
    /// Seconds from whole milliseconds: 1500 ms gives 1.5.
    /// </summary>
    public static float Time => Instance.mainStopwatch.ElapsedMilliseconds / 1000f;
    public static float TimeSinceLevelLoad => Instance.levelStopwatch.ElapsedMilliseconds / 1000f;

    private Dictionary<string, Stopwatch> stopwatches = new Dictionary<string, Stopwatch>();

    private Stopwatch mainStopwatch = new Stopwatch();
    private Stopwatch levelStopwatch = new Stopwatch();


    private void HandleSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        levelStopwatch.Reset();
        levelStopwatch.Start();
    }

    protected override void InitializeInstance()
    {
        SceneManager.sceneLoaded += HandleSceneLoaded;
        mainStopwatch.Start();
        // The already loaded scene raises no sceneLoaded event for this new subscriber, so the
        // level stopwatch is started here by hand.
        HandleSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
    }

    public Stopwatch this[string key]
    {
        get
        {
            // An unknown key adds a new stopwatch that is not started, so callers must call Start
            // on it themselves.
            if (!stopwatches.ContainsKey(key))
            {
                stopwatches.Add(key, new Stopwatch());
            }

            return stopwatches[key];
        }
        // Adds the given stopwatch for a new key or replaces the existing one.
        set
        {
            if (!stopwatches.ContainsKey(key))
            {
                stopwatches.Add(key, value);
                return;
            }

            stopwatches[key] = value;
        }
    }
}

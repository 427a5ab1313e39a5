/*
 * Calls to LogMessage are left out unless DEVELOPMENT_LOGS is defined; its body is empty.
 */
using System.Diagnostics;
using UnityEngine;

public class NativeDebugLogger : MonoBehaviour
{
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogMessage(string message)
    {
    }

    private void Awake()
    {
        
    }

    private void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        
    }
}

/*
 * Logging methods with empty bodies; every call to them is discarded.
 */
using System;

internal static class MockDbg
{
    public static void LogWarning(string s) { }
    public static void LogError(string s) { }
    public static void LogError(Exception e) { }
    public static void Log(string s) { }
}

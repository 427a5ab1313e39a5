/*
 * Wraps each UnityEngine.Debug logging call so it only reaches the console when a filter approves
 * the calling class. A static constructor finds a type named LogConfigurer by reflection and binds
 * its ShouldLog method to a delegate once. Every wrapper then reads the caller's declaring type
 * from the stack, passes it to that delegate and forwards its arguments to the matching Debug
 * overload only on true. Calls are removed at compile time unless UNITY_EDITOR or DEVELOPMENT_LOGS
 * is defined.
 */
using UnityEngine;
using System.Diagnostics;
using System.Reflection;
using System;
using System.Linq;
using Debug = UnityEngine.Debug;

public static class DBG
{
    /// <summary>
    /// Set once by the static constructor and read by every wrapper; it maps a calling class to
    /// whether its messages may be printed.
    /// </summary>
    private static Func<Type, bool> shouldLogMethod;

    /// <summary>
    /// Runs before the first DBG call; if any step here throws, every later use of DBG fails with a
    /// TypeInitializationException instead of logging.
    /// </summary>
    static DBG()
    {
        // Matches on the simple name only, across all loaded assemblies, so the first type named
        // LogConfigurer in enumeration order wins regardless of namespace; First throws if there
        // is none.
        var logConfigurerType = AppDomain.CurrentDomain.GetAssemblies()
                                        .SelectMany(a => a.GetTypes())
                                        .Where(t => t.Name == "LogConfigurer")
                                        .First();

        // Returns null if there is no public ShouldLog, which makes the next line throw; more than
        // one public overload of that name makes this call throw instead.
        var shouldLogMethodInfo = logConfigurerType.GetMethod("ShouldLog");

        // Binding works only if ShouldLog is static, takes a Type and returns bool; caching the
        // delegate avoids a reflective Invoke on every log call.
        shouldLogMethod = (Func<Type, bool>)Delegate.CreateDelegate(typeof(Func<Type, bool>), shouldLogMethodInfo);
    }

    /// <summary>
    /// With two Conditional attributes the call is kept if either symbol is defined where the
    /// caller is compiled; otherwise the call and its argument expressions are dropped entirely.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void Log(object message)
    {
        // Frame 0 is this method, so frame 1 is the method that called DBG, and its declaring type
        // is the class the filter judges.
        var type = new StackFrame(1).GetMethod().DeclaringType;

        // A false result drops the message silently, with nothing reported to the caller.
        if (shouldLogMethod(type))
        {
            Debug.Log(message);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void Log(object message, UnityEngine.Object context)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.Log(message, context);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogAssertion(object message)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
#pragma warning disable 612, 618
            Debug.LogAssertion(message);
#pragma warning restore 612, 618
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogAssertion(object message, UnityEngine.Object context)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
#pragma warning disable 612, 618
            Debug.LogAssertion(message, context);
#pragma warning restore 612, 618
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogAssertionFormat(string format, params object[] args)
    {
        // Same caller lookup as the other wrappers; the extra semicolon is an empty statement.
        var type = new StackFrame(1).GetMethod().DeclaringType; ;

        if (shouldLogMethod(type))
        {
#pragma warning disable 612, 618
            Debug.LogAssertionFormat(format, args);
#pragma warning restore 612, 618
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogAssertionFormat(UnityEngine.Object context, string format, params object[] args)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
#pragma warning disable 612, 618
            Debug.LogAssertionFormat(context, format, args);
#pragma warning restore 612, 618
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogError(object message)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogError(message);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogError(object message, UnityEngine.Object context)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogError(message, context);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogErrorFormat(string format, params object[] args)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogErrorFormat(format, args);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogErrorFormat(UnityEngine.Object context, string format, params object[] args)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogErrorFormat(context, format, args);
        }
    }

    /// <summary>
    /// Exceptions pass through the same per-class filter, so a suppressed class hides its logged
    /// exceptions too.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogException(Exception exception)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogException(exception);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogException(Exception exception, UnityEngine.Object context)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogException(exception, context);
        }
    }

    /// <summary>
    /// The format string and args go to Debug.LogFormat untouched; formatting happens only if the
    /// filter passes.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogFormat(string format, params object[] args)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogFormat(format, args);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogFormat(UnityEngine.Object context, string format, params object[] args)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogFormat(context, format, args);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogWarning(object message)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogWarning(message);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogWarning(object message, UnityEngine.Object context)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogWarning(message, context);
        }
    }

    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogWarningFormat(string format, params object[] args)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogWarningFormat(format, args);
        }
    }

    /// <summary>
    /// As in every wrapper, the context object is forwarded unchanged so Unity can highlight it
    /// when the console entry is selected.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_LOGS")]
    public static void LogWarningFormat(UnityEngine.Object context, string format, params object[] args)
    {
        var type = new StackFrame(1).GetMethod().DeclaringType;

        if (shouldLogMethod(type))
        {
            Debug.LogWarningFormat(context, format, args);
        }
    }
}

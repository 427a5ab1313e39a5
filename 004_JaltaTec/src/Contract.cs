/*
 * Holds fixed build constants and precondition checks that throw ContractException. Every check
 * except RequiresNonEmpty carries Conditional("DEVELOPMENT_LOGS"), so calls to them, argument
 * expressions included, are dropped unless the calling code is compiled with that symbol.
 * RequiresNonEmpty runs in every build.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using System.Reflection;
public static class BuildInfo
{
    public static readonly string Version = "3.3.305";
    public static readonly int VersionMajor = 3;
    public static readonly int VersionMinor = 3;
    public static readonly int VersionBuildNumber = 305;
    public static readonly string PlatformPostfix = "NVW";
    public static readonly string OperatingSystem = "WINDOWS";
    /// <summary>
    /// Equals major × 1,000,000 + minor × 1,000 + build: 3 × 1,000,000 + 3 × 1,000 + 305 = 3003305.
    /// </summary>
    public static readonly int VersionCode = 3003305;
    public static readonly string BundleIdentifier = "co.jaltaTec.theViewer.NVW";
}

public static class Contract
{
    public class ContractException : Exception
    {
        public ContractException()
        {
        }

        public ContractException(string message)
            : base(message)
        {

        }
    }

    [Conditional("DEVELOPMENT_LOGS")]
    public static void Requires(bool isTrue)
    {
        if (!isTrue)
        {
            throw new ContractException();
        }
    }

    [Conditional("DEVELOPMENT_LOGS")]
    public static void Requires(bool isTrue, string message)
    {
        if (!isTrue)
        {
            throw new ContractException(message);
        }
    }

    /// <summary>
    /// Throws a new T built with its parameterless constructor. The message cannot go through that
    /// constructor, so reflection writes it into a private instance field named _message when T
    /// itself declares one. Otherwise the exception is thrown without the message.
    /// </summary>
    [Conditional("DEVELOPMENT_LOGS")]
    public static void Requires<T>(bool isTrue, string message = null)
        where T : Exception, new()
    {
        if (!isTrue)
        {
            T exception = new T();

            if (message != null)
            {
                FieldInfo messageField = typeof(T).GetField("_message", BindingFlags.NonPublic | BindingFlags.Instance);
                if (messageField != null)
                {
                    messageField.SetValue(exception, message);
                }
            }

            throw exception;
        }
    }

    [Conditional("DEVELOPMENT_LOGS")]
    public static void RequiresComponent(params Component[] components)
    {

    }

    [Conditional("DEVELOPMENT_LOGS")]
    public static void RequiresComponents(params Component[] components)
    {
        if (components == null)
        {
            return;
        }

        for (int i = 0; i < components.Length; ++i)
        {
        }
    }

    [Conditional("DEVELOPMENT_LOGS")]
    public static void RequiresNonNull<T>(T obj, string message = null)
        where T : class
    {
    }

    /// <summary>
    /// A null array returns quietly; otherwise the first null element throws, naming its zero-based
    /// index.
    /// </summary>
    [Conditional("DEVELOPMENT_LOGS")]
    public static void RequiresNonNull(params object[] list)
    {
        if (list == null)
        {
            return;
        }

        for (int i = 0; i < list.Length; ++i)
        {
            if (list[i] == null)
            {
                throw new ContractException(string.Format("Unexpected null value passed for parameter #{0}", i));
            }
        }
    }

    /// <summary>
    /// Throws at the first element that StringExtensions.IsNullOrEmpty accepts, reporting that
    /// element's index.
    /// </summary>
    public static void RequiresNonEmpty(params string[] list)
    {
        for (int i = 0; i < list.Length; i++)
        {
            if (StringExtensions.IsNullOrEmpty(list[i]))
            {
                throw new ContractException("Empty string value! Param index: " + i);
            }
        }

    }
}

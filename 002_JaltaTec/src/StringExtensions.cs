/*
 * Shorthands for strings: a null-or-empty test, a console message for null or empty strings, and
 * Form wrapping string.Format.
 */
using System;
using UnityEngine;

public static class StringExtensions
{
	public static bool IsNullOrEmpty(this string str)
	{
		return String.IsNullOrEmpty(str);
	}

	public static void LogErrorIfNullOrEmpty(this string str)
	{
		if (String.IsNullOrEmpty(str))
		{
			Debug.Log("String is null/empty");
		}
	}

	public static void LogErrorIfNullOrEmpty(this string str, string errorPrefix)
	{
		if (String.IsNullOrEmpty(str))
		{
			Debug.Log(errorPrefix + ": String is null/empty");
		}
	}

	/// <summary>
	/// str is the format string; a null str or a placeholder index past the arguments makes
	/// string.Format throw.
	/// </summary>
	public static string Form(this string str, params object[] arguments)
	{
		return string.Format(str, arguments);
	}
}

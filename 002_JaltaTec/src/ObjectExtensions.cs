/*
 * Null helpers that throw, log, test or fall back; obj is typed object, so == is a plain reference
 * check, not Unity's destroyed-object test.
 */
using UnityEngine;

public static class ObjectExtensions
{
	public static void ThrowExceptionIfNull(this object obj)
	{
		if (obj == null)
		{
			throw new System.NullReferenceException();
		}
	}

	public static void LogErrorIfNull(this object obj)
	{
		if (obj == null)
		{
			Debug.LogError("Element is null");
		}
	}

	public static bool IsNull(this object obj)
	{
		return obj == null;
	}

	public static T ThisOrDefault<T>(this object obj, T defaultObj) where T : class
	{
		// A non-null obj that is not a T gives null, not defaultObj.
		return obj == null ? defaultObj : obj as T;
	}

}

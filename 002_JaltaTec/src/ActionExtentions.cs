/*
 * Null-tolerant invoke helpers for Action delegates with zero to three arguments, plus
 * invoke-then-clear variants that run a stored delegate once and then null the caller's field.
 */
using System;
using UnityEngine;

/// <summary>
/// Системные расширения для Action
/// </summary>
public static class ActionExtentions
{
	public static void InvokeIfNotNull(this Action action)
	{
		action?.Invoke();
	}

	public static void InvokeIfNotNull<T>(this Action<T> action, T arg1)
	{
		action?.Invoke(arg1);
	}

	public static void InvokeIfNotNull<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
	{
		action?.Invoke(arg1, arg2);
	}

	public static void InvokeIfNotNull<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
	{
		action?.Invoke(arg1, arg2, arg3);
	}

	/// <summary>
	/// When called as field.InvokeAndClear(ref field), self is nulled only after the call returns;
	/// a throwing delegate leaves the field intact, and a null action leaves self untouched.
	/// </summary>
	public static void InvokeAndClear(this Action action, ref Action self)
	{
		if (action == null) return;

		action();
		self = null;
	}

	public static void InvokeAndClear<T> (this Action<T> action, ref Action<T> self, T arg1)
	{
		if (action == null) return;

		action(arg1);
		self = null;
	}

	public static void InvokeAndClear<T1, T2> (
		this Action<T1, T2> action,
		ref Action<T1, T2> self,
		T1 arg1,
		T2 arg2)
	{
		if (action == null) return;

		action(arg1, arg2);
		self = null;
	}
}

using System;
using System.Reflection;

public static class ModelHelper
{
	/// <summary>
	/// Tests properties one by one.
	/// Be aware it is not very fast because it uses reflection.
	/// </summary>
	public static bool HaveEqualProperties(object a, object b)
	{
		// Both arguments must be non-null and of the exact same runtime type, or an exception is
		// thrown.
		AssertTypeEquality(a, b);

		// Only public properties are compared; fields are ignored.
		PropertyInfo[] properties = a.GetType().GetProperties();

		foreach (var property in properties)
		{
			if (!Equals(property.GetValue(a, null), property.GetValue(b, null)))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Copies properties one by one using reflection.
	/// </summary>
	public static void CopyProperties(object source, object destination)
	{
		AssertTypeEquality(source, destination);

		PropertyInfo[] properties = source.GetType().GetProperties();

		foreach (var property in properties)
		{
			// Throws on a read-only property, since every public property is written.
			property.SetValue(destination, property.GetValue(source, null), null);
		}
	}

	private static void AssertTypeEquality(object a, object b)
	{
		if (a.GetType() != b.GetType())
		{
			throw new ArgumentException("Types mismatch");
		}
	}
}

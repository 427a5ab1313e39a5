/*
 * Reads or writes a Rect's width for horizontal orientation and its height for any other mode.
 */
using UnityEngine;

public static class RectExtensions
{
	public static float GetDimension(this Rect rect, JaltaTec.OrientationMode orientation)
	{
		return (orientation == JaltaTec.OrientationMode.horizontal) ? rect.width : rect.height;
	}

	public static Rect SetDimension(this Rect rect, float value, JaltaTec.OrientationMode orientation)
	{
		if (orientation == JaltaTec.OrientationMode.horizontal)
		{
			rect.width = value;
		}
		else
		{
			rect.height = value;
		}

		// Rect is a struct, so callers must reassign the returned copy.
		return rect;
	}
}

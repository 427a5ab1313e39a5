/*
 * Gets or sets a Vector2 axis by orientation, flipping the vertical one.
 */
using UnityEngine;

public static class Vector2Extensions
{
	public static float GetDimension(this Vector2 vector, JaltaTec.OrientationMode orientation)
	{
		// The vertical value reads as 1 - y; e.g. y 0.25 reads 0.75.
		return (orientation == JaltaTec.OrientationMode.horizontal) ? vector.x : 1 - vector.y;
	}

	public static Vector2 SetDimension(this Vector2 vector, float value, JaltaTec.OrientationMode orientation)
	{
		if (orientation == JaltaTec.OrientationMode.horizontal)
		{
			vector.x = value;
		}
		else
		{
			vector.y = 1 - value;
		}

		return vector;
	}
}

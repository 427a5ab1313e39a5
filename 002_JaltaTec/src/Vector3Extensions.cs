/*
 * Converts between (yaw, pitch, radius), with both angles in degrees, and Cartesian points. Yaw
 * runs from +Z toward +X; pitch runs up from the XZ plane.
 */
using UnityEngine;

public static class Vector3Extensions
{
	public static Vector3 CylindricalToCartesian(this Vector3 coordinates)
	{
		var x = coordinates.x;
		var y = coordinates.y;
		var z = coordinates.z;

		y *= Mathf.Deg2Rad;
		x *= Mathf.Deg2Rad;

		// E.g. (90, 0, 2) gives (2, 0, 0).
		var newX = z * Mathf.Cos(y) * Mathf.Sin(x);
		var newZ = z * Mathf.Cos(y) * Mathf.Cos(x);
		var newY = z * Mathf.Sin(y);

		return new Vector3(newX, newY, newZ);
	}

	/// <summary>
	/// Returns (yaw, pitch) in degrees; the radius is not kept.
	/// </summary>
	public static Vector2 CartesianToCylindrical(this Vector3 coordinates, bool normalize = false)
	{
		var newCoordinates = new Vector2();
		var z = new Vector2(coordinates.x, coordinates.z).magnitude;

		newCoordinates.x = Mathf.Atan2(coordinates.x, coordinates.z);
		newCoordinates.y = Mathf.Atan2(coordinates.y, z);

		newCoordinates *= Mathf.Rad2Deg;

		return newCoordinates;
	}

}

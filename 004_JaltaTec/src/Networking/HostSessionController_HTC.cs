/*
 * Host module for the HTC base that always reports identity rotation and zero look coordinates.
 */
using UnityEngine;

namespace Networking
{
	public class HostSessionController_HTC : SessionControllerHostModule<SessionControllerBase_HTC>
	{
		protected override Quaternion GetHeadRotation()
		{
			return Quaternion.identity;
		}

		protected override Vector2 GetLookLatLonCoordinates()
		{
			return Vector2.zero;
		}
	}
}

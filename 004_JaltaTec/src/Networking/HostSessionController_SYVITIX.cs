/*
 * Host module for the SYVITIX base that reads rotation and look direction from the base's head
 * transform.
 */
using JaltaTec;
using UnityEngine;

namespace Networking
{
	public class HostSessionController_SYVITIX : SessionControllerHostModule<SessionControllerBase_SYVITIX>
	{
		protected override Quaternion GetHeadRotation()
		{
			return Base.HeadTransform.rotation;
		}

		protected override Vector2 GetLookLatLonCoordinates()
		{
			return Base.HeadTransform.forward.CartesianToCylindrical();
		}
	}
}

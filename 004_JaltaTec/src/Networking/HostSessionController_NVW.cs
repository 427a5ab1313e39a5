/*
 * Host module for the NVW base that reports rotation and look direction from the camera rig's
 * tracking space rather than an eye anchor.
 */
using JaltaTec;
using UnityEngine;

namespace Networking
{
	public class HostSessionController_NVW : SessionControllerHostModule<SessionControllerBase_NVW>
	{
		public int ClientsWithAvatarsCount { get; protected set; }

		protected override Quaternion GetHeadRotation()
		{
			return Base.CameraRig.trackingSpace.rotation;
		}

		protected override Vector2 GetLookLatLonCoordinates()
		{
			return Base.CameraRig.trackingSpace.forward.CartesianToCylindrical();
		}
	}
}

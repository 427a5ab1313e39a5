/*
 * Host module for the RFT base that reads head rotation and look direction from the camera rig's
 * center eye anchor.
 */
using JaltaTec;
using UnityEngine;

namespace Networking
{
	public class HostSessionController_RFT : SessionControllerHostModule<SessionControllerBase_RFT>
	{
		public int ClientsWithAvatarsCount { get; protected set; }

		protected override Quaternion GetHeadRotation()
		{
			return Base.CameraRig.centerEyeAnchor.rotation;
		}

		protected override Vector2 GetLookLatLonCoordinates()
		{
			return Base.CameraRig.centerEyeAnchor.forward.CartesianToCylindrical();
		}
	}
}

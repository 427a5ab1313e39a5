/*
 * No-op session module that SessionController holds before joining and after leaving a room, so it
 * can forward every callback without null checks.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec.Pano;

namespace Networking
{
	public sealed class NullSessionControllerModule<T> : SessionControllerModule<T> where T : SessionControllerBase, new()
	{
		public override SessionControllerModuleType Type => SessionControllerModuleType.Null;

		public override void Update()
		{
		}

		public override void OnJoinedRoom()
		{
		}

		public override void OnLeftRoom()
		{
		}

		public override void OnPlayerEnteredRoom(Player newPlayer)
		{
		}

		public override void OnPlayerLeftRoom(Player otherPlayer)
		{
		}

		public override void OnPlayerPropertiesUpdate(Player player, Hashtable props)
		{
		}

		public override bool OnGallerySelected(Gallery gallery)
		{
			// Always false; this is what SessionController.OnGallerySelected passes on while no
			// room is joined.
			return false;
		}

		public override void TakeoverSession()
		{
		}

		public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
		}

		public override void Initialize(SessionController<T> sessionController)
		{
		}

		public override void ActivateModule()
		{
		}

		public override void DeactivateModule()
		{
		}
	}
}

/*
 * Leaves the current Photon room as a tracked session action. LeaveSession marks it in progress
 * and reports failure at once if the request is refused, and OnLeftRoom clears the flag and
 * reports success.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;

namespace Networking
{
	public class SessionLeaver : SessionAction<SessionLeaver>, IMatchmakingCallbacks
	{
		public void LeaveSession()
		{
			InProgress = true;
			if (!PhotonNetwork.LeaveRoom())
			{
				e_failed.InvokeIfNotNull();
			}
		}

		public void OnFriendListUpdate(List<FriendInfo> friendList)
		{
		}

		public void OnCreatedRoom()
		{
		}

		public void OnCreateRoomFailed(short returnCode, string message)
		{
		}

		public void OnJoinedRoom()
		{
		}

		public void OnJoinRoomFailed(short returnCode, string message)
		{
		}

		public void OnJoinRandomFailed(short returnCode, string message)
		{
		}

		public void OnLeftRoom()
		{
			InProgress = false;
			e_succeeded.InvokeIfNotNull();
		}
	}
}

/*
 * Joins a Photon room by name and reports the outcome through E_Succeeded or E_Failed once
 * Photon's matchmaking callbacks arrive. Either result clears InProgress.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;

namespace Networking
{
    using Pun = Photon.Pun;
    public class SessionJoiner : SessionAction<SessionJoiner>, IMatchmakingCallbacks
    {
        // Class API ----------------------------------------------------------------------------
        public void JoinSession(string sessionName)
        {
            InProgress = true;
            e_inProgress.InvokeIfNotNull();

            // JoinRoom returns false when the request cannot be sent. In that case only InProgress
            // is reset, and neither result event fires.
            if (!Pun.PhotonNetwork.JoinRoom(sessionName))
            {
                InProgress = false;
            }
        }

        #region IMatchmakingCallbacks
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
            // Any joined-room callback counts as success, without checking InProgress.
            InProgress = false;
            e_succeeded.InvokeIfNotNull();
        }
        public void OnJoinRoomFailed(short returnCode, string message)
        {
            InProgress = false;
            e_failed.InvokeIfNotNull();
        }
        public void OnJoinRandomFailed(short returnCode, string message)
        {
            
        }

        public void OnLeftRoom()
        {

        }
        #endregion
    }
}

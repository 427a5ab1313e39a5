/*
 * Creates a Photon room for a gallery session, named after the gallery id. The room carries
 * gallery, follow mode, guided-session key, pano id and maximum avatar seats as custom properties.
 * The result arrives through Photon matchmaking callbacks, which clear InProgress and raise
 * success or failure.
 */
using System.Collections.Generic;
using Photon.Realtime;

namespace Networking
{
    using Pun = Photon.Pun;
    public class SessionCreator : SessionAction<SessionCreator>, IMatchmakingCallbacks
    {
        // Class API ----------------------------------------------------------------------------
        public void CreateSession(string galleryId, string panoId, string guidedSessionFollowKey = "", FollowMode followMode = FollowMode.CrossTour)
        {
            InProgress = true;
            e_inProgress.InvokeIfNotNull();

            // Photon room names are unique, so a second room with the same gallery id ends in
            // OnCreateRoomFailed. Only the four keys listed for the lobby appear in the lobby's
            // room list; the seat count is readable only inside the room.
            Pun.PhotonNetwork.CreateRoom(galleryId,new RoomOptions {CustomRoomProperties = new ExitGames.Client.Photon.Hashtable 
            {
                {SessionControllerBase.GalleryIdParamKey, galleryId},
                {SessionControllerBase.FollowModeKey, followMode},
                {SessionControllerBase.GuidedSessionKey, guidedSessionFollowKey},
                {SessionControllerBase.PanoIdKey, panoId},
                {SessionControllerBase_Oculus.AVATAR_MAX_SEATS_KEY, SessionManager.MaxAvatarsInRoom}
            }, CustomRoomPropertiesForLobby = new[]
            {
                SessionControllerBase.GalleryIdParamKey,
                SessionControllerBase.FollowModeKey,
                SessionControllerBase.GuidedSessionKey,
                SessionControllerBase.PanoIdKey,
            }}, Pun.PhotonNetwork.CurrentLobby);
        }

        #region IMatchmakingCallbacks

        public void OnFriendListUpdate(List<FriendInfo> friendList)
        {

        }
        public void OnCreatedRoom()
        {
            // Only a creation started through CreateSession reports success. A created-room
            // callback arriving when nothing is in progress is ignored.
            if (!InProgress)
            {
                return;
            }

            InProgress = false;
            e_succeeded.InvokeIfNotNull();
        }
        public void OnCreateRoomFailed(short returnCode, string message)
        {
            // Failure is reported whether or not InProgress was set.
            InProgress = false;
            e_failed.InvokeIfNotNull();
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
            
        }

        #endregion
    }

}

/*
 * Represents the lobby stage of the connection state machine. While it is the active state it
 * receives Photon callbacks. It asks the manager to move to InRoom once a room is joined, or to
 * NotConnected on disconnect.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;

namespace Networking
{
    public class InLobby : NetState
    {
        public override NetStateType Type => NetStateType.InLobby;

        protected override void HandleEnter()
        {
            // Registering here and removing in HandleExit means only the active state receives
            // Photon callbacks.
            PhotonNetwork.AddCallbackTarget(this);
        }
        protected override void HandleExit()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }
        public override void OnJoinedRoom()
        {
            e_stateChangeRequested(NetStateType.InRoom);
        }
        public override void OnLeftLobby()
        {

        }

        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {

        }
        public override void OnDisconnected(DisconnectCause cause)
        {
            e_stateChangeRequested(NetStateType.NotConnected);
        }
    }
}

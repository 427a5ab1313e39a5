/*
 * Active while the client is inside a Photon room. As master client it mirrors content choices
 * into the room's custom properties: a gallery change writes the gallery id, and a pano selection
 * writes the pano id. Other players in the room can then read them. Returning to the master server
 * moves the machine to InMasterServer, and a disconnect moves it to NotConnected.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec.Pano;

namespace Networking
{
    public class InRoom : NetState
    {
        public override NetStateType Type => NetStateType.InRoom;

        protected override void HandleEnter()
        {
            PhotonNetwork.AddCallbackTarget(this);
            base.HandleEnter();
            // These static subscriptions are removed in HandleExit. Without that, the handlers
            // would still run after the client left the room.
            ContentManager.E_OnGalleryChanged += OnGalleryChanged;
            ContentManager.E_PanoSelected += OnPanoChanged;
        }

        private void OnPanoChanged(PanoramicContent obj)
        {
            // Non-master clients ignore the event, so a single client writes the shared key.
            if (PhotonNetwork.IsMasterClient)
            {
                Room currentRoom = PhotonNetwork.CurrentRoom;
                Hashtable updatedRoomProperties = new Hashtable
                {
                    {
                        SessionControllerBase.PanoIdKey, obj.Id
                    }
                };
                // Only the pano id key is sent. Other room properties keep their values.
                currentRoom.SetCustomProperties(updatedRoomProperties);
            }
        }

        public override void OnLeftRoom()
        {

        }
        public override void OnConnectedToMaster()
        {
            // Photon raises this after the client leaves a room and is back on the master server.
            if (PhotonNetwork.IsConnected)
            {
                e_stateChangeRequested(NetStateType.InMasterServer);
            }
        }
        public override void OnDisconnected(DisconnectCause cause)
        {
            e_stateChangeRequested(NetStateType.NotConnected);
        }
        private void OnGalleryChanged(Gallery prevGallery, Gallery newGallery)
        {
            // A null new gallery leaves the room's stored gallery id unchanged.
            if (PhotonNetwork.IsMasterClient && newGallery != null)
            {
                Room currentRoom = PhotonNetwork.CurrentRoom;
                Hashtable updatedRoomProperties = new Hashtable
                {
                    {
                        SessionControllerBase.GalleryIdParamKey, newGallery.Id
                    }
                };
                currentRoom.SetCustomProperties(updatedRoomProperties);
            }
        }

        protected override void HandleExit()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
            base.HandleExit();
            ContentManager.E_OnGalleryChanged -= OnGalleryChanged;
            ContentManager.E_PanoSelected -= OnPanoChanged;
        }
    }

}

/*
 * Generic base for session modules that pass Photon room callbacks on to a shared session object
 * of type T. That object is reached through the controller given to Initialize, which must run
 * before any callback because Base reads RootSessionController. Subclasses supply activation,
 * gallery handling and takeover. The base also handles presenter reconnection, with a five-second
 * wait for presenter mode that ends by clearing the reconnect flag, and it broadcasts pano
 * selections by RPC and, in followed modes, by a raised event whose payload Hashtable is reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JaltaTec;
using JaltaTec.Pano;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using Photon.Voice.PUN;
using UnityEngine;
using UnityEngine.Scripting;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Networking
{
    [Preserve]
    public abstract class SessionControllerModule<T> : ISessionControllerModule<T> where T : SessionControllerBase, new()
    {
        protected static readonly string HEAD_ROTATION_LONGITUDE_KEY = "x";
        protected static readonly string HEAD_ROTATION_LATITUDE_KEY = "y";
        /// <summary>
        /// Reused payload for head rotation events. It is prefilled with both keys set to null, so
        /// senders only overwrite the values.
        /// </summary>
        protected Hashtable m_headRotationEventData;

        public abstract SessionControllerModuleType Type { get; }

        protected static readonly string PANO_LOAD_ID_KEY = "id";
        protected Hashtable m_panoLoadEventData;

        protected SessionControllerModule()
        {
            m_headRotationEventData = new Hashtable()
            {
                { HEAD_ROTATION_LATITUDE_KEY, null },
                { HEAD_ROTATION_LONGITUDE_KEY, null },
            };

            m_panoLoadEventData = new Hashtable()
            {
                { PANO_LOAD_ID_KEY, null },
            };
        }

        public abstract void ActivateModule();
        public abstract void DeactivateModule();
        public abstract bool OnGallerySelected(Gallery gallery);
        public abstract void TakeoverSession();

        public event Action E_OnMasterSwitched;

        public void OnMasterAcquiredPresenter()
        {
        }

        /// <summary>
        /// Set only by Initialize; Base and every PUN callback below dereference it.
        /// </summary>
        public SessionController<T> RootSessionController { get; private set; }

        public T Base
        {
            get { return RootSessionController.Base; }
        }

        [Preserve]
        public virtual void Initialize(SessionController<T> sessionController)
        {
            RootSessionController = sessionController;
        }

        public virtual void Update()
        {
            Base.Update();
        }


        #region REGION -------------------  PUN CALLBACKS ---------------------------
        public virtual void OnJoinedRoom()
        {
            Base.OnJoinedRoom();
        }

        public virtual void OnLeftRoom()
        {
            Base.OnLeftRoom();
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
            Base.OnPlayerEnteredRoom(newPlayer);
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
            Base.OnPlayerLeftRoom(otherPlayer);
        }

        public virtual void OnPlayerPropertiesUpdate(Player player, Hashtable props)
        {
            Base.OnPlayerPropertiesUpdate(player, props);
        }

        public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
        {
        }

        /// <summary>
        /// The stream and message info are not read; each serialization tick only notifies Base.
        /// </summary>
        public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            Base.OnSerializationUpdate();
        }

        #endregion


        #region ------------------ Multiplayer RequestPresenter  -----------------------


        public virtual void RemoveReconnectPresenter()
        {
            // Acts only when the local player's reconnect flag exists and is true. The flag is
            // then written as null on both the PUN player and the Photon Voice client's player, so
            // the two connections match. The takeover button is revalidated in every case and is
            // enabled only for non-presenters.
            if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue(SessionControllerBase.ReconnectPresenterKey, out object _reconnectPresenter) && (bool)_reconnectPresenter)
            {
                PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable()
                {
                    {
                        SessionControllerBase.ReconnectPresenterKey,
                        null
                    }
                }, null, null);
                PhotonVoiceNetwork.Instance.Client.LocalPlayer.SetCustomProperties(new Hashtable()
                {
                    {
                        SessionControllerBase.ReconnectPresenterKey,
                        null
                    }
                }, null, null);
            }
            TakeoverButton._instance.Revalidate(!SessionControllerBase.IsPresenter());
        }


        /// <summary>
        /// Coroutine that polls once per frame for up to 5 seconds of Time.time. If
        /// PresenterModeKey appears on the local player, for example after 2 seconds, the room's
        /// follow mode is set to Sticky and polling stops. If the key never appears, the follow
        /// mode is left alone. The reconnect flag is cleared in both cases.
        /// </summary>
        public IEnumerator ReconnectPresenterTimeout()
        {
            float StartTime = Time.time;

            while (Time.time - StartTime < 5)
            {
                if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(SessionControllerBase.PresenterModeKey))
                {
                    PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable()
                        {
                            { SessionControllerBase.FollowModeKey, FollowMode.Sticky }
                        }, null, null);

                    break;
                }
                yield return null;
            }

            RemoveReconnectPresenter();
        }


        #endregion


        #region ------------------ Multiplayer GalleryBrowser/LocalPlayer --------------------------
        protected virtual void HandlePanoSelected(PanoramicContent pano)
        {
            // The RPC goes to all other clients regardless of follow mode. The raised event below
            // is sent in addition, and only when other players are present and the room is not in
            // free roam.
            RootSessionController.PhotonView.RPC("LoadPano", RpcTarget.Others, pano.Id);

            if (NetClient.IsInRoomWithPlayers && PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
            {
                // The shared payload table is overwritten in place, so its id holds the most
                // recently selected pano.
                m_panoLoadEventData[PANO_LOAD_ID_KEY] = pano.Id;
                NetClient.RaiseEvent(NetClient.Event.LoadPano, m_panoLoadEventData);
            }
        }
        #endregion
    }
}

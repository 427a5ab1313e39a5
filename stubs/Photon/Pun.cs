// Stand-in for Photon PUN (Photon.Pun): views, RPCs, serialization, callback base classes (game server: in-process stand-in; see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        AllViaServer,
        AllBufferedViaServer
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }

    public struct PhotonMessageInfo
    {
        public readonly PhotonView photonView;

        internal PhotonMessageInfo(Player sender, PhotonView view)
        {
            Sender = sender;
            photonView = view;
        }

        public Player Sender { get; }
    }

    public class PhotonStream
    {
        private readonly List<object> m_Data;
        private int m_Read;

        internal PhotonStream(bool write, object[] incoming)
        {
            IsWriting = write;
            m_Data = incoming == null ? new List<object>() : incoming.ToList();
        }

        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;

        public void SendNext(object obj)
        {
            if (IsWriting) m_Data.Add(obj);
            else Debug.LogError("Error: you cannot write/send to a stream that is in reading mode!");
        }

        public object ReceiveNext()
        {
            if (IsWriting)
            {
                Debug.LogError("Error: you cannot read this stream that you are writing!");
                return null;
            }
            return m_Read < m_Data.Count ? m_Data[m_Read++] : null;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        private int m_ViewID;

        // Scene views get a free id below 1000 when they wake (scenes here are built without ids);
        // instantiated ones get ownerActorNumber * 1000 + n.
        public int ViewID
        {
            get => m_ViewID;
            set => PhotonNetwork.RegisterView(this, ref m_ViewID, value);
        }
        public Player Owner { get; internal set; }
        // Scene views (no owner) belong to the master client, and to this client outside a room.
        public bool IsMine => Owner == null ? !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient : Owner.IsLocal;
        public byte Group { get; set; }

        public void RPC(string methodName, RpcTarget target, params object[] parameters) =>
            PhotonNetwork.Rpc(this, methodName, target, null, parameters);

        public void RPC(string methodName, Player targetPlayer, params object[] parameters) =>
            PhotonNetwork.Rpc(this, methodName, null, targetPlayer, parameters);

        protected internal void Awake()
        {
            if (m_ViewID == 0) ViewID = PhotonNetwork.FreeViewId(0);
        }

        protected internal void OnDestroy() => PhotonNetwork.RegisterView(this, ref m_ViewID, 0);
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView m_View;

        public PhotonView photonView => m_View != null ? m_View : (m_View = GetComponentInParent<PhotonView>(true));
    }

    // Registers itself as a callback target while enabled, as PUN does.
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }

    // PUN's frame-loop object ("PhotonMono"): delivers what the cloud answers on later frames and runs
    // serialization of the local player's views at 10 per second.
    public class PhotonHandler : ConnectionHandler
    {
        private float m_NextSerialize;

        private void Update() => PhotonNetwork.Dispatch();

        private void LateUpdate()
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom.PlayerCount < 2 || Time.realtimeSinceStartup < m_NextSerialize) return;
            // The interval is fixed at 0.1 s here, whereas PUN takes it from
            // PhotonNetwork.SerializationRate, which is 10 per second by default and can be set.
            m_NextSerialize = Time.realtimeSinceStartup + 0.1f;
            foreach (var view in PhotonNetwork.s_Views.Values.ToArray())
                if (view != null && view.IsMine && view.isActiveAndEnabled)
                    PhotonNetwork.Serialize(view, new PhotonStream(true, null), PhotonNetwork.LocalPlayer);
        }
    }
}

// Stand-in for Photon Realtime (Photon.Realtime): players, rooms, options, callback interfaces (game server: in-process stand-in; see README).
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        internal Room RoomReference;

        internal Player(string nickName, int actorNumber, bool isLocal)
        {
            NickName = nickName;
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; internal set; }
        public string NickName { get; set; }
        public bool IsLocal { get; }
        public bool IsMasterClient => RoomReference != null && RoomReference.MasterClientId == ActorNumber;
        public Hashtable CustomProperties { get; } = new Hashtable();

        // Outside a room the properties change at once; in a room the change arrives on a later frame with
        // OnPlayerPropertiesUpdate, as the server's answer does. A null value removes the key. expectedValues: callers pass null.
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedValues = null, WebFlags webFlags = null) =>
            PhotonNetwork.SetProperties(this, propertiesToSet, true);

        public override string ToString() => "#" + ActorNumber.ToString("00") + " '" + NickName + "'";
    }

    public class RoomInfo
    {
        internal RoomInfo(string name) => Name = name;

        public string Name { get; }
        public int PlayerCount { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool IsOpen { get; internal set; } = true;
        public bool IsVisible { get; internal set; } = true;
        public bool RemovedFromList { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        public override string ToString() => "Room '" + Name + "' " + PlayerCount + "/" + MaxPlayers;
    }

    // A room of the in-process cloud; the client's CurrentRoom is the same object.
    public class Room : RoomInfo
    {
        internal string[] PropertiesListedInLobby = new string[0];
        internal int NextActorNumber = 1;

        internal Room(string name, RoomOptions options) : base(name)
        {
            options = options ?? new RoomOptions();
            MaxPlayers = options.MaxPlayers;
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
            PhotonNetwork.Merge(CustomProperties, options.CustomRoomProperties);
        }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }

        // The change arrives on a later frame with OnRoomPropertiesUpdate. A null value removes the key.
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, WebFlags webFlags = null) =>
            PhotonNetwork.SetProperties(this, propertiesToSet, true);

        public Player GetPlayer(int id) => Players.TryGetValue(id, out var player) ? player : null;

        internal void AddPlayer(Player player)
        {
            if (player.ActorNumber < 1) player.ActorNumber = NextActorNumber++;
            Players[player.ActorNumber] = player;
            player.RoomReference = this;
            if (MasterClientId == 0 || GetPlayer(MasterClientId) == null) MasterClientId = player.ActorNumber;
            PlayerCount = Players.Count;
        }

        // Returns the new master client when the leaving player was master and someone is left.
        internal Player RemovePlayer(Player player)
        {
            Players.Remove(player.ActorNumber);
            player.RoomReference = null;
            PlayerCount = Players.Count;
            if (player.ActorNumber != MasterClientId || Players.Count == 0) return null;
            MasterClientId = Players.Keys.Min();
            return Players[MasterClientId];
        }

        // What a lobby lists: only the properties named in CustomRoomPropertiesForLobby.
        internal RoomInfo ListEntry(bool removed)
        {
            var info = new RoomInfo(Name) { PlayerCount = PlayerCount, MaxPlayers = MaxPlayers, IsOpen = IsOpen, IsVisible = IsVisible, RemovedFromList = removed };
            foreach (var key in PropertiesListedInLobby)
                if (CustomProperties.ContainsKey(key)) info.CustomProperties[key] = CustomProperties[key];
            return info;
        }
    }

    public class RoomOptions
    {
        public int MaxPlayers;    // 0: no limit
        public bool IsOpen = true;
        public bool IsVisible = true;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class TypedLobbyInfo : TypedLobby
    {
    }

    public class FriendInfo
    {
    }

    public class RegionHandler
    {
    }

    public class WebFlags
    {
    }

    /// <summary>
    /// Only these two causes exist here; Photon's enum also names timeouts, server-side disconnects
    /// and other causes.
    /// </summary>
    public enum DisconnectCause
    {
        None,
        DisconnectByClientLogic
    }

    public enum ClientState
    {
        PeerCreated,
        ConnectingToNameServer,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        JoiningLobby,
        JoinedLobby,
        Joining,
        Joined,
        Leaving,
        Disconnecting,
        Disconnected
    }

    public enum ReceiverGroup : byte
    {
        Others = 0,
        All = 1,
        MasterClient = 2
    }

    public enum EventCaching : byte
    {
        DoNotCache = 0
    }

    public class RaiseEventOptions
    {
        public byte InterestGroup;
        public ReceiverGroup Receivers;
        public EventCaching CachingOption;
        public int[] TargetActors;
    }

    public static class ParameterCode
    {
        public const byte CustomEventContent = 245;
        public const byte ActorNr = 254;
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public class LoadBalancingClient
    {
        private readonly bool m_Voice;
        internal ClientState m_State = ClientState.PeerCreated;

        internal LoadBalancingClient(bool voice)
        {
            m_Voice = voice;
            LocalPlayer = new Player("", -1, true);
        }

        public Player LocalPlayer { get; }
        // The voice client joins its room while PUN's client is in a room, and leaves with it.
        public ClientState State => !m_Voice ? m_State : PhotonNetwork.InRoom ? ClientState.Joined : ClientState.Disconnected;
        public event System.Action<EventData> EventReceived;

        internal void OnEvent(EventData ev) => EventReceived?.Invoke(ev);
    }

    // Photon's base of its frame-loop components; AppQuits turns true at application quit.
    public class ConnectionHandler : MonoBehaviour
    {
        public static bool AppQuits { get; internal set; }

        protected virtual void OnApplicationQuit() => AppQuits = true;
    }
}

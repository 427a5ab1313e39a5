// Host side of the Photon stand-in (not a Photon API): the in-process cloud's rooms and the other clients in them,
// and a log of what the local client sent. Used by tests and runs only.
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace EngineHost
{
    // One thing the local client sent. Kind: "RPC" (Name = method, Target = RpcTarget or Player, View, Content = object[] args),
    // "Event" (Code, Target = RaiseEventOptions, Content), "PlayerProperties" (Target = Player, Content = Hashtable),
    // "RoomProperties" (Content = Hashtable), "SetMasterClient" (Target = Player), "Instantiate" (Name = prefab, Content = GameObject).
    public sealed class PhotonMessage
    {
        public string Kind;
        public string Name;
        public byte Code;
        public object Target;
        public PhotonView View;
        public object Content;

        public object[] Args => Content as object[];
        public override string ToString() => Kind + " " + (Name ?? Code.ToString()) + " -> " + Target;
    }

    public static class PhotonCloud
    {
        internal static readonly Dictionary<string, Room> s_Rooms = new Dictionary<string, Room>();

        public static List<PhotonMessage> Sent { get; } = new List<PhotonMessage>();

        // A room made by another client (its only player, master), as lobbies list it and JoinRoom finds it.
        public static Room CreateRoom(string name, RoomOptions options = null, string creatorNickName = "Remote 1")
        {
            if (s_Rooms.ContainsKey(name)) throw new InvalidOperationException("Room '" + name + "' exists.");
            var room = new Room(name, options);
            room.AddPlayer(new Player(creatorNickName, room.NextActorNumber++, false));
            s_Rooms[name] = room;
            PhotonNetwork.LobbyChanged(room);
            return room;
        }

        // Another client joins the room (default: the local client's); OnPlayerEnteredRoom follows on a later frame.
        public static Player AddPlayer(string nickName = null, Hashtable properties = null, Room room = null)
        {
            room = room ?? PhotonNetwork.CurrentRoom ?? throw new InvalidOperationException("Not in a room.");
            var player = new Player(null, room.NextActorNumber++, false);
            player.NickName = nickName ?? "Remote " + player.ActorNumber;
            PhotonNetwork.Merge(player.CustomProperties, properties);
            PhotonNetwork.RemoteEntered(room, player);
            return player;
        }

        public static void SetMasterClient(Player player) =>
            PhotonNetwork.SwitchMaster(player.RoomReference ?? throw new InvalidOperationException("Player is in no room."), player);

        // As that player: OnPlayerPropertiesUpdate on a later frame (null values remove keys).
        public static void SetPlayerProperties(Player player, Hashtable properties) => PhotonNetwork.SetProperties(player, properties, false);

        // An RPC from that player to a local view, run on a later frame with PhotonMessageInfo.Sender = sender.
        public static void Rpc(Player sender, PhotonView view, string methodName, params object[] args) =>
            PhotonNetwork.Later(() => PhotonNetwork.ExecuteRpc(view, methodName, args ?? new object[0], sender));

        // An event from that player: IOnEventCallback targets and NetworkingClient.EventReceived on a later frame.
        public static void RaiseEvent(Player sender, byte eventCode, object content) => PhotonNetwork.Later(() =>
        {
            if (PhotonNetwork.InRoom && sender.RoomReference == PhotonNetwork.CurrentRoom) PhotonNetwork.DeliverEvent(eventCode, content, sender.ActorNumber);
        });

        // That player's PhotonNetwork.Instantiate arriving here: its copy, owned by it, made now.
        public static GameObject Instantiate(Player owner, string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            if (owner.RoomReference == null || owner.RoomReference != PhotonNetwork.CurrentRoom) throw new InvalidOperationException("Player is not in the local client's room.");
            return PhotonNetwork.Spawn(owner, prefabName, position, rotation, group);
        }

        // Everything back to a fresh process: disconnected, no rooms, no targets, nothing pending or logged.
        public static void Reset()
        {
            PhotonNetwork.Reset();
            s_Rooms.Clear();
            Sent.Clear();
            Photon.Voice.PUN.PhotonVoiceNetwork.s_Instance = null;
        }

        internal static void Record(string kind, string name, byte code, object target, PhotonView view, object content) =>
            Sent.Add(new PhotonMessage { Kind = kind, Name = name, Code = code, Target = target, View = view, Content = content });
    }
}

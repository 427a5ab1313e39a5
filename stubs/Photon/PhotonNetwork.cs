// Stand-in for Photon PUN's PhotonNetwork: one local client of an in-process cloud, no network (game server; see README).
// Answers arrive on later frames (PhotonHandler); rooms live in PhotonCloud; EngineHost.PhotonCloud is the host side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EngineHost;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        internal static LoadBalancingClient s_Client = new LoadBalancingClient(false);
        internal static readonly Dictionary<int, PhotonView> s_Views = new Dictionary<int, PhotonView>();
        internal static readonly List<(GameObject go, Player owner)> s_Spawned = new List<(GameObject, Player)>();
        private static readonly List<object> s_Targets = new List<object>();
        private static List<Action> s_Queue = new List<Action>();
        private static readonly HashSet<Room> s_LobbyChanges = new HashSet<Room>();
        private static PhotonHandler s_Handler;
        private static Room s_Room;
        private static int s_Gen;

        public static LoadBalancingClient NetworkingClient => s_Client;
        public static Player LocalPlayer => s_Client.LocalPlayer;
        public static bool IsConnected => State != ClientState.PeerCreated && State != ClientState.Disconnected;
        public static bool InRoom => State == ClientState.Joined;
        public static Room CurrentRoom => s_Room;
        public static TypedLobby CurrentLobby { get; private set; }
        public static bool IsMasterClient => InRoom && LocalPlayer.IsMasterClient;
        public static Player MasterClient => s_Room?.GetPlayer(s_Room.MasterClientId);
        public static Player[] PlayerList => s_Room == null ? new Player[0] : s_Room.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        public static Player[] PlayerListOthers => PlayerList.Where(p => !p.IsLocal).ToArray();

        private static ClientState State
        {
            get => s_Client.m_State;
            set => s_Client.m_State = value;
        }

        public static void AddCallbackTarget(object target)
        {
            EnsureHandler();
            if (target != null && !s_Targets.Contains(target)) s_Targets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => s_Targets.Remove(target);

        // --- Connection ---
        public static bool ConnectUsingSettings()
        {
            if (IsConnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + State);
                return false;
            }
            // No settings are read here. PUN's ConnectUsingSettings takes the app id and region
            // from PhotonServerSettings.
            State = ClientState.ConnectingToNameServer;
            Later(ClientState.ConnectingToNameServer, () =>
            {
                State = ClientState.ConnectingToMasterServer;
                Each<IConnectionCallbacks>(c => c.OnConnected());
                Later(ClientState.ConnectingToMasterServer, ToMaster);
            });
            return true;
        }

        /// <summary>
        /// The region is ignored, so this is the same as ConnectUsingSettings. PUN connects to the
        /// master server of the region given.
        /// </summary>
        public static bool ConnectToRegion(string region) => ConnectUsingSettings();

        public static void Disconnect()
        {
            if (!IsConnected) return;
            s_Gen++;
            State = ClientState.Disconnecting;
            Later(ClientState.Disconnecting, () =>
            {
                State = ClientState.Disconnected;
                CurrentLobby = null;
                bool wasInRoom = s_Room != null;
                if (wasInRoom) ExitRoom();
                if (wasInRoom) Each<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                Each<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        private static void ToMaster()
        {
            State = ClientState.ConnectedToMasterServer;
            Each<IConnectionCallbacks>(c => c.OnConnectedToMaster());
        }

        // --- Lobby and matchmaking ---
        private static bool OnMaster => State == ClientState.ConnectedToMasterServer || State == ClientState.JoinedLobby;

        public static bool JoinLobby(TypedLobby typedLobby)
        {
            if (!OnMaster) return false;
            State = ClientState.JoiningLobby;
            Later(ClientState.JoiningLobby, () =>
            {
                State = ClientState.JoinedLobby;
                CurrentLobby = typedLobby ?? TypedLobby.Default;
                s_LobbyChanges.Clear();
                Each<ILobbyCallbacks>(c => c.OnJoinedLobby());
                var list = PhotonCloud.s_Rooms.Values.Where(r => r.IsVisible).Select(r => r.ListEntry(false)).ToList();
                Later(ClientState.JoinedLobby, () => Each<ILobbyCallbacks>(c => c.OnRoomListUpdate(list)));
            });
            return true;
        }

        /// <summary>
        /// typedLobby is ignored, and JoinLobby lists the visible rooms regardless of lobby. PUN
        /// lists a room only in the lobby it was created in.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null) =>
            EnterRoom(roomName ?? Guid.NewGuid().ToString(), roomOptions, true, false);

        public static bool JoinRoom(string roomName) => EnterRoom(roomName, null, false, true);

        private static bool EnterRoom(string name, RoomOptions options, bool create, bool join)
        {
            if (!OnMaster || string.IsNullOrEmpty(name)) return false;
            var back = State;
            State = ClientState.Joining;
            Later(ClientState.Joining, () =>
            {
                PhotonCloud.s_Rooms.TryGetValue(name, out var room);
                short code = 0;
                string message = null;
                if (room != null && !join) (code, message) = (32766, "A game with the specified id already exist.");
                else if (room == null && !create) (code, message) = (32758, "Game does not exist");
                else if (room != null && !room.IsOpen) (code, message) = (32764, "Game closed");
                else if (room != null && room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers) (code, message) = (32765, "Game full");
                if (code != 0)
                {
                    State = back;
                    if (!join) Each<IMatchmakingCallbacks>(c => c.OnCreateRoomFailed(code, message));
                    else Each<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(code, message));
                    return;
                }
                bool created = room == null;
                if (created) PhotonCloud.s_Rooms[name] = room = new Room(name, options);
                State = ClientState.Joined;
                CurrentLobby = null;
                s_Room = room;
                LocalPlayer.ActorNumber = -1;
                room.AddPlayer(LocalPlayer);
                if (created) Each<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
                Each<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
            });
            return true;
        }

        /// <summary>
        /// becomeInactive is ignored, so the local player is always removed from the room. PUN
        /// keeps the player as inactive for the room's PlayerTtl when this is true.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (!InRoom) return false;
            State = ClientState.Leaving;
            Later(ClientState.Leaving, () =>
            {
                ExitRoom();
                State = ClientState.ConnectingToMasterServer;
                Each<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                Later(ClientState.ConnectingToMasterServer, ToMaster);
            });
            return true;
        }

        // The local player leaves the cloud room; objects instantiated in it are destroyed, an empty room closes.
        private static void ExitRoom()
        {
            var room = s_Room;
            s_Room = null;
            foreach (var (go, _) in s_Spawned) Object.Destroy(go);
            s_Spawned.Clear();
            room.RemovePlayer(LocalPlayer);
            LocalPlayer.ActorNumber = -1;
            if (room.PlayerCount == 0) PhotonCloud.s_Rooms.Remove(room.Name);
        }

        // --- In room ---
        public static bool SetMasterClient(Player masterClientPlayer)
        {
            if (!InRoom || masterClientPlayer == null || s_Room.GetPlayer(masterClientPlayer.ActorNumber) != masterClientPlayer) return false;
            PhotonCloud.Record("SetMasterClient", null, 0, masterClientPlayer, null, null);
            SwitchMaster(s_Room, masterClientPlayer);
            return true;
        }

        public static bool SetPlayerCustomProperties(Hashtable customProperties) => LocalPlayer.SetCustomProperties(customProperties);

        // Interest groups only filter what other clients send; every group is received here.
        public static void SetInterestGroups(byte group, bool enabled)
        {
        }

        /// <summary>
        /// sendOptions is ignored, so reliability and encryption settings make no difference here,
        /// unlike in PUN.
        /// </summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, ExitGames.Client.Photon.SendOptions sendOptions)
        {
            if (!InRoom)
            {
                Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room");
                return false;
            }
            var options = raiseEventOptions ?? new RaiseEventOptions();
            PhotonCloud.Record("Event", null, eventCode, options, null, eventContent);
            int me = LocalPlayer.ActorNumber;
            bool toMe = options.TargetActors != null ? options.TargetActors.Contains(me)
                : options.Receivers == ReceiverGroup.All || (options.Receivers == ReceiverGroup.MasterClient && IsMasterClient);
            if (toMe) Later(ClientState.Joined, () => DeliverEvent(eventCode, eventContent, me));
            return true;
        }

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            if (!InRoom)
            {
                Debug.LogError("Can not Instantiate before the client joined/created a room. State: " + State);
                return null;
            }
            var go = Spawn(LocalPlayer, prefabName, position, rotation, group);
            if (go != null) PhotonCloud.Record("Instantiate", prefabName, 0, null, null, go);
            return go;
        }

        // ===== Internals shared with Realtime's types, PhotonHandler and EngineHost.PhotonCloud =====

        internal static void EnsureHandler()
        {
            if (s_Handler != null) return;
            var go = new GameObject("PhotonMono");
            Object.DontDestroyOnLoad(go);
            s_Handler = go.AddComponent<PhotonHandler>();
        }

        // Runs the action on a later frame (never the current one).
        internal static void Later(Action action)
        {
            EnsureHandler();
            s_Queue.Add(action);
        }

        // Runs on a later frame if no connect/disconnect came between and the client is still in the given state.
        private static void Later(ClientState expected, Action action)
        {
            int gen = s_Gen;
            Later(() =>
            {
                if (gen == s_Gen && State == expected) action();
            });
        }

        internal static void Dispatch()
        {
            var batch = s_Queue;
            s_Queue = new List<Action>();
            foreach (var action in batch)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Each<T>(Action<T> call)
        {
            foreach (var target in s_Targets.ToArray())
            {
                if (!(target is T t)) continue;
                try { call(t); }
                catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
            }
        }

        internal static void Merge(Hashtable into, Hashtable changes)
        {
            if (changes == null) return;
            foreach (var pair in changes)
            {
                if (pair.Value == null) into.Remove(pair.Key);
                else into[pair.Key] = pair.Value;
            }
        }

        // Player or room properties. Outside a room they change at once; in one the change and its callback
        // come on a later frame (the room's copy is the server's; the callback only reaches this client in that room).
        internal static bool SetProperties(object owner, Hashtable changes, bool byLocalClient)
        {
            if (changes == null || changes.Count == 0) return false;
            var copy = new Hashtable();
            foreach (var pair in changes) copy[pair.Key] = pair.Value;
            var player = owner as Player;
            var room = player != null ? player.RoomReference : (Room)owner;
            if (room == null)
            {
                Merge(player.CustomProperties, copy);
                return true;
            }
            if (byLocalClient) PhotonCloud.Record(player != null ? "PlayerProperties" : "RoomProperties", null, 0, player, null, copy);
            Later(() =>
            {
                Merge(player != null ? player.CustomProperties : room.CustomProperties, copy);
                if (player == null && room.PropertiesListedInLobby.Any(copy.ContainsKey)) LobbyChanged(room);
                if (!InRoom || s_Room != room) return;
                if (player != null) Each<IInRoomCallbacks>(c => c.OnPlayerPropertiesUpdate(player, copy));
                else Each<IInRoomCallbacks>(c => c.OnRoomPropertiesUpdate(copy));
            });
            return true;
        }

        internal static void SwitchMaster(Room room, Player master) => Later(() =>
        {
            if (room.GetPlayer(master.ActorNumber) != master) return;
            room.MasterClientId = master.ActorNumber;
            if (InRoom && s_Room == room) Each<IInRoomCallbacks>(c => c.OnMasterClientSwitched(master));
        });

        // A room of the cloud changed: a client in the lobby gets the changed entries on a later frame.
        internal static void LobbyChanged(Room room)
        {
            if (State != ClientState.JoinedLobby || !s_LobbyChanges.Add(room) || s_LobbyChanges.Count > 1) return;
            Later(ClientState.JoinedLobby, () =>
            {
                var list = s_LobbyChanges.Select(r => r.ListEntry(!r.IsVisible || !PhotonCloud.s_Rooms.TryGetValue(r.Name, out var live) || live != r)).ToList();
                s_LobbyChanges.Clear();
                Each<ILobbyCallbacks>(c => c.OnRoomListUpdate(list));
            });
        }

        internal static void RemoteEntered(Room room, Player player) => Later(() =>
        {
            room.AddPlayer(player);
            LobbyChanged(room);
            if (InRoom && s_Room == room) Each<IInRoomCallbacks>(c => c.OnPlayerEnteredRoom(player));
        });

        internal static void DeliverEvent(byte code, object content, int sender)
        {
            var ev = new ExitGames.Client.Photon.EventData { Code = code };
            ev.Parameters[ParameterCode.CustomEventContent] = content;
            ev.Parameters[ParameterCode.ActorNr] = sender;
            Each<IOnEventCallback>(c => c.OnEvent(ev));
            try { s_Client.OnEvent(ev); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // --- Views, RPCs, serialization, instantiation ---
        internal static void RegisterView(PhotonView view, ref int field, int id)
        {
            if (field != 0 && s_Views.TryGetValue(field, out var known) && ReferenceEquals(known, view)) s_Views.Remove(field);
            field = id;
            if (id != 0) s_Views[id] = view;
        }

        internal static int FreeViewId(int actorNumber)
        {
            int id = actorNumber * 1000;
            while (s_Views.TryGetValue(++id, out var view) && view != null) { }
            return id;
        }

        internal static void Rpc(PhotonView view, string method, RpcTarget? target, Player player, object[] args)
        {
            args = args ?? new object[0];
            if (InRoom) PhotonCloud.Record("RPC", method, 0, player ?? (object)target, view, args);
            else Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + method + "\" gets executed locally only, if at all.");
            if (player != null ? player.IsLocal : target == RpcTarget.All || target == RpcTarget.AllBuffered || (target == RpcTarget.MasterClient && IsMasterClient))
                ExecuteRpc(view, method, args, LocalPlayer);
            else if (InRoom && (target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer))
                Later(ClientState.Joined, () => ExecuteRpc(view, method, args, LocalPlayer));
        }

        // Calls the [PunRPC] method of that name whose parameters fit, on every script of the view's object.
        internal static void ExecuteRpc(PhotonView view, string method, object[] args, Player sender)
        {
            if (view == null) return;
            var info = new PhotonMessageInfo(sender, view);
            bool found = false;
            foreach (var script in view.GetComponents<MonoBehaviour>())
            {
                foreach (var m in script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != method || !m.IsDefined(typeof(PunRPC), true)) continue;
                    var ps = m.GetParameters();
                    bool withInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                    int n = ps.Length - (withInfo ? 1 : 0);
                    if (n != args.Length || Enumerable.Range(0, n).Any(i => args[i] == null
                            ? ps[i].ParameterType.IsValueType && Nullable.GetUnderlyingType(ps[i].ParameterType) == null
                            : !ps[i].ParameterType.IsInstanceOfType(args[i])))
                        continue;
                    found = true;
                    try
                    {
                        if (m.Invoke(script, withInfo ? args.Append(info).ToArray() : args) is IEnumerator routine) script.StartCoroutine(routine);
                    }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    break;
                }
            }
            if (!found)
                Debug.LogError("PhotonView with ID " + view.ViewID + " has no (non-static) method \"" + method + "\" marked with the [PunRPC] property! Args: "
                    + string.Join(", ", args.Select(a => a?.GetType().Name ?? "null")));
        }

        // One stream for all IPunObservable scripts of the view's object, in order (as PUN's auto-found observed components).
        internal static void Serialize(PhotonView view, PhotonStream stream, Player sender)
        {
            var info = new PhotonMessageInfo(sender, view);
            foreach (var observed in view.GetComponents<IPunObservable>())
            {
                try { observed.OnPhotonSerializeView(stream, info); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // Loads the Resources prefab, clones it inactive, gives its views ids and owner, activates it, then calls
        // IPunInstantiateMagicCallback on the root's scripts.
        internal static GameObject Spawn(Player owner, string prefabName, Vector3 position, Quaternion rotation, byte group)
        {
            var prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
                return null;
            }
            bool active = prefab.activeSelf;
            prefab.SetActive(false);
            var go = Object.Instantiate(prefab, position, rotation);
            prefab.SetActive(active);
            var views = go.GetComponentsInChildren<PhotonView>(true);
            foreach (var view in views)
            {
                view.ViewID = FreeViewId(owner.ActorNumber);
                view.Owner = owner;
                view.Group = group;
            }
            s_Spawned.Add((go, owner));
            go.SetActive(active);
            var info = new PhotonMessageInfo(owner, views.FirstOrDefault());
            foreach (var callback in go.GetComponents<IPunInstantiateMagicCallback>())
            {
                try { callback.OnPhotonInstantiate(info); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return go;
        }

        internal static void Reset()
        {
            s_Gen++;
            s_Client = new LoadBalancingClient(false);
            s_Views.Clear();
            s_Spawned.Clear();
            s_Targets.Clear();
            s_Queue = new List<Action>();
            s_LobbyChanges.Clear();
            s_Room = null;
            CurrentLobby = null;
            if (s_Handler != null) Object.Destroy(s_Handler.gameObject);
            s_Handler = null;
            ConnectionHandler.AppQuits = false;
        }
    }
}

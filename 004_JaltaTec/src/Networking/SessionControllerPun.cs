/*
 * Networking types built on Photon PUN. A generic session controller interface exposes a typed
 * Base object alongside Photon-style callbacks for stream serialization, per-frame update, room
 * join and leave, and player and property changes. Enums cover connection state, the controller's
 * role (none, client or host) and combinable prerequisites for network actions.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using ExitGames.Client.Photon;
using Cysharp.Threading.Tasks;

namespace Networking
{
    using JaltaTec.Pano;

    using Debug = UnityEngine.Debug;

    /// <summary>
    /// Preserve stops Unity's code stripping from removing this interface. T must derive from
    /// SessionControllerBase and have a public parameterless constructor.
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public interface ISessionController<T> : ISessionController where T: SessionControllerBase, new()
    {
        public T Base { get; }
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
        public void Update();

        public void OnJoinedRoom();
        public void OnLeftRoom();
        public void OnPlayerEnteredRoom(Player newPlayer);
        public void OnPlayerLeftRoom(Player otherPlayer);
        public void OnPlayerPropertiesUpdate(Player player, Hashtable hashtable);
    }

    /// <summary>
    /// Each member is a distinct power of two, so requirements combine with bitwise OR. For
    /// example, LobbyConnection | UserLoggedIn is 2 + 8 = 10. There is no zero member for "no
    /// requirement".
    /// </summary>
    [Flags]
    public enum NetActionRequirementType
    {
        GalleriesDownloaded = 1,
        LobbyConnection = 2,
        UserIsPremium = 4,
        UserLoggedIn = 8,
        SpaceId = 16
    }

    public enum NetStateType
    {
        NotInitialized,
        NotConnected,
        InMasterServer,
        InLobby,
        InRoom
    }

    public enum SessionControllerModuleType
    {
        Null,
        Client,
        Host
    }
}

/*
 * Sends and receives Photon custom events for shared sessions. RaiseEvent sends reliably to other
 * players only, without caching. Each enabled instance forwards received events to HandleEvent,
 * which relays them through static events or hands spot hovers to ContentManager. LoadPano and
 * SyncPano are not dispatched here.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec.Pano;
using UnityEngine;

public class NetClient : MonoBehaviour
{
    /// <summary>
    /// Byte values because Photon event codes are bytes; the cast in HandleEvent matches them.
    /// </summary>
    public enum Event : byte
    {
        HostHeadRotation = 1,
        LoadPano = 2,
        SyncPano = 3,
        MarkPlacement = 4,
        SpotHoverIn = 5,
        SpotHoverOut = 6,
        ChangePanoRequest = 7,
    };

    public enum SpotType
    {
        UNRECOGNIZED = 0,
        InfoSpot = 1,
        ImageSpot = 2,
        VideoSpot = 3,
        FloorPlan = 4,
        /// <summary>
        /// TransparentSpotView is an alias with the same value 5.
        /// </summary>
        TransparentSpot = 5, TransparentSpotView = TransparentSpot,
        Warp = 6,
    };

    /// <summary>
    /// Keys of the spot-hover event payload; HandleSpotHover reads these.
    /// </summary>
    public static class DataKeys
    {
        public const string SpotType = "SpotType";
        public const string Id = "Id";
    }

    public static event Action<EventData> E_MarkPlacementReceived;
    public static event Action<EventData> E_ChangePanoRequestReceived;
    public static event Action<EventData> E_HostHeadRotationReceived;

    /// <summary>
    /// More than one player means at least one other player shares the room.
    /// </summary>
    public static bool IsInRoomWithPlayers =>
        PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.PlayerCount > 1;

    /// <summary>
    /// Interest group 0 reaches every player, and ReceiverGroup.Others keeps the sender from
    /// getting its own event.
    /// </summary>
    public static void RaiseEvent(Event eventType, Hashtable data = null)
    {
        RaiseEventOptions raiseEventOptions = new RaiseEventOptions
        {
            InterestGroup = 0,
            Receivers = ReceiverGroup.Others,
            CachingOption = EventCaching.DoNotCache
        };

        PhotonNetwork.RaiseEvent((byte)eventType, data, raiseEventOptions, SendOptions.SendReliable);
    }

    private static void HandleEvent(EventData eventData)
    {
        switch (eventData.Code)
        {
            case (byte)Event.MarkPlacement:
                E_MarkPlacementReceived.InvokeIfNotNull(eventData);
                break;
            case (byte)Event.ChangePanoRequest:
                E_ChangePanoRequestReceived.InvokeIfNotNull(eventData);
                break;
            case (byte)Event.HostHeadRotation:
                E_HostHeadRotationReceived.InvokeIfNotNull(eventData);
                break;
            case (byte)Event.SpotHoverIn:
                HandleSpotHover(true, eventData);
                break;
            case (byte)Event.SpotHoverOut:
                HandleSpotHover(false, eventData);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The payload is the event's Hashtable. SpotType is parsed from its string form, so a value of
    /// 3 becomes VideoSpot. A missing type or id gives UNRECOGNIZED or "not_valid", and the hover
    /// is then dropped.
    /// </summary>
    private static void HandleSpotHover(bool hover, EventData eventData)
    {
        var payload = (Hashtable)eventData[ParameterCode.CustomEventContent];
        SpotType spotType = payload.ContainsKey(DataKeys.SpotType) ? (SpotType)int.Parse(payload[DataKeys.SpotType].ToString()) : SpotType.UNRECOGNIZED;
        string id = payload.ContainsKey(DataKeys.Id) ? payload[DataKeys.Id].ToString() : "not_valid";
        if (spotType == SpotType.UNRECOGNIZED || id == "not_valid")
        {
            return;
        }

        ContentManager.Instance.CallSpotManagerSEHover(hover, spotType, id);
    }

    private void OnEnable()
    {
        PhotonNetwork.NetworkingClient.EventReceived += OnEventCall;
    }

    private void OnDisable()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= OnEventCall;
    }

    private void OnEventCall(EventData eventData)
    {
        HandleEvent(eventData);
    }
}

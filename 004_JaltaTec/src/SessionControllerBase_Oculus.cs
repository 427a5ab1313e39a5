/*
 * Runs the Oculus-specific side of a shared Photon room. Each client takes a numbered seat on a
 * circle and publishes its seat, handedness, view angle, pointer and drawing state as player
 * custom properties. Remote avatars, mocked avatars and drawing pointers are built from other
 * players' properties. OnJoinedRoom claims the lowest free seat or queues the local player;
 * TakeSeat publishes the seat and spawns players already seated; OnPlayerPropertiesUpdate and
 * OnPlayerLeftRoom keep FreeSeats, the waiting queue and the per-player dictionaries in step.
 * Poses travel as RPC byte payloads, and subclasses supply HandleAvatarPointerInput, which Update
 * calls every frame.
 */
using Networking;
using UnityEngine;
using static UnityEngine.Object;
using Photon.Pun;
using Photon.Realtime;
using Photon.Voice.Unity;
using Photon.Voice.PUN;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JaltaTec.InputManagement;
using JaltaTec.Pano;
using static KafkaEvents;

using Oculus.Avatar2;
using static Oculus.Avatar2.CAPI;

#pragma warning disable 618

/// <summary>
/// Abstract: subclasses must implement HandleAvatarPointerInput and may call the protected pointer
/// and drawing helpers from it.
/// </summary>
public abstract class SessionControllerBase_Oculus : SessionControllerBase
{
    /// <summary>
    /// Set from HandInputSelector.rightHand in Start; nothing else in this class reads it.
    /// </summary>
    protected bool prev_handness = true;

    /// <summary>
    /// Photon custom-property keys shared by every client in the room; remote clients read the same
    /// strings, so renaming one breaks interoperability with other builds.
    /// </summary>
    public static readonly string AVATAR_POSITION_KEY = "AvatarPosition";
    public static readonly string AVATAR_SEAT_INDEX_KEY = "AvatarSeatIndex";
    public static readonly string AVATAR_HAND_USED_KEY = "AvatarRightHanded";
    public static readonly string AVATAR_VIEW_CORRECTION_KEY = "AvatarViewCorrection";
    public static readonly string AVATAR_MAX_SEATS_KEY = "MaxAvatarsInRoom";
    public static readonly string DRAWING_RAY_VISIBLE_KEY = "DrawingRayVisible";
    public static readonly string IS_DRAWING_KEY = "IsDrawing";
    public static readonly string DRAWING_COLOR_INDEX_KEY = "DrawingColorIndex";
    public static readonly string MOCKED_AVATAR_KEY = "MockedAvatar";
    public static readonly string POINTER_POSITION_OFFSET = "AvatarPointerPosition";
    public static readonly string POINTER_ROTATION_OFFSET = "AvatarPointerRotation";

    /// <summary>
    /// Local offset under the remote avatar's head joint, used by LinkPointerToAvatar when the
    /// remote device does not get a hand-attached pointer.
    /// </summary>
    static readonly Vector3 POINTER_OFFSET_GEARVR = new Vector3(0.1f, -0.5f, 0f);

    /// <summary>
    /// Skeleton joints passed to GetSkeletonTransform when attaching pointers to hands, plus a
    /// joint used when either hand transform is missing.
    /// </summary>
    private const ovrAvatar2JointType LEFT_HAND_JOINT = (ovrAvatar2JointType)19;
    private const ovrAvatar2JointType RIGHT_HAND_JOINT = (ovrAvatar2JointType)23;
    private const ovrAvatar2JointType POINTER_FALLBACK_JOINT = (ovrAvatar2JointType)15;
    /// <summary>
    /// Level of detail passed to RecordStreamData when recording the local avatar pose for the
    /// UpdateAvatar RPC.
    /// </summary>
    private const OvrAvatarEntity.StreamLOD AVATAR_STREAM_LOD = (OvrAvatarEntity.StreamLOD)3;

    /// <summary>
    /// Static, so it survives controller instances; once SendMyAvatarPose has published both Oculus
    /// id properties it stays true, and nothing in this class resets it.
    /// </summary>
    public static bool avatarPropertySetupWasDone = false;

    /// <summary>
    /// Captured in Initialize and published with the seat index in TakeSeat.
    /// </summary>
    public static bool IsRightHanded { get; private set; }

    [NonSerialized]
    public OVRCameraRig CameraRig;

    /// <summary>
    /// Prefabs loaded in Initialize from the AvatarsPrefabsConfig resource; Initialize fails if
    /// that resource is absent.
    /// </summary>
    protected GameObject m_remoteAvatarPrefab;
    protected GameObject m_mockedAvatarPrefab;
    protected GameObject m_localAvatarPrefab;

    /// <summary>
    /// Either the avatar already held by LocalAvatarSpawner or a fresh instance of
    /// m_localAvatarPrefab, parented to the camera rig's tracking space.
    /// </summary>
    protected GameObject m_localAvatarObject;
    protected theVLocalAvatar m_localAvatar;

    /// <summary>
    /// The network-instantiated pointer for the local player, created once by
    /// SpawnLocalAvatarPointer.
    /// </summary>
    protected GameObject m_avatarPointerObject;
    protected AvatarPointer m_avatarPointer;

    /// <summary>
    /// Guards every local pointer and drawing method: they return early until the pointer exists.
    /// WipeAvatarsData clears it so a later join can spawn a new pointer.
    /// </summary>
    bool spawnedLocalPointer = false;

    /// <summary>
    /// Remote avatars keyed by Photon ActorNumber; the voice and pointer maps below are keyed by
    /// the Player object instead.
    /// </summary>
    private Dictionary<int, theVRemoteAvatar> m_avatarsByPlayerId = new Dictionary<int, theVRemoteAvatar>(5);
    private Dictionary<Player, Speaker> m_voiceByPlayer = new Dictionary<Player, Speaker>();
    private Dictionary<Player, AvatarPointer> m_pointerByPlayer = new Dictionary<Player, AvatarPointer>();
    /// <summary>
    /// Avatars for players whose properties contain MOCKED_AVATAR_KEY, keyed by ActorNumber;
    /// UpdateAvatar checks this map before m_avatarsByPlayerId.
    /// </summary>
    private Dictionary<int, MockedAvatar> m_mockedAvatars = new Dictionary<int, MockedAvatar>();

    /// <summary>
    /// Seat indices 0..MaxAvatars-1 not known to be taken; refilled by ResetFreeSeats on join and
    /// trimmed by seats seen in other players' properties.
    /// </summary>
    private HashSet<int> FreeSeats = new HashSet<int>();
    /// <summary>
    /// ActorNumbers of players without a seat, in arrival order. A player is removed when their
    /// avatar spawns or when they leave. The smallest number present gets a freed seat first.
    /// </summary>
    private readonly List<int> _playersAwaitingForSeat = new List<int>();
    /// <summary>
    /// -1 means no seat has been taken yet.
    /// </summary>
    private int _localSeatIndex = -1;

    private int m_packetSequence;

    private Camera _mainCamera;

    public int localSeat = -1;

    private float lastSendAvatarPose = 0;
    /// <summary>
    /// 20 sends per second gives a minimum interval of 1/20 = 0.05 s between UpdateAvatar RPCs in
    /// SendMyAvatarPose.
    /// </summary>
    int avatarUpdateSendRate = 20; //Per Second

    public int FreeSeatsCount => FreeSeats.Count;

    /// <summary>
    /// Static and read from the room in OnJoinedRoom; GetSeatPosition and PopFreeSeatIndex depend
    /// on it, so both give trivial results until a room has been joined.
    /// </summary>
    private static int MaxAvatars;

    /// <summary>
    /// True while the local player has no seat; CheckAvatarVisibilityForPlayer then hides whoever
    /// sits in the last seat, and OnPlayerLeftRoom uses it to decide whether to claim a freed seat.
    /// </summary>
    private bool _waitingForSeat = false;
    /// <summary>
    /// Set when this client yields a contested seat; it stops OnLeftRoom from fading and
    /// recentering the view.
    /// </summary>
    private bool _seatCollision = false;

    /// <summary>
    /// Stays true once the local avatar's assets have loaded, so a repeat SpawnLocalAvatar does not
    /// add another load listener.
    /// </summary>
    bool AssetLoadingWasDone = false;

    public bool isPointerOn;
    public bool isDrawing;
    /// <summary>
    /// Zeroed by StopDrawing; otherwise managed by subclass input handling.
    /// </summary>
    protected float inpHoldTime;

    /// <summary>
    /// Called once per frame from Update.
    /// </summary>
    protected abstract void HandleAvatarPointerInput();

    protected SessionControllerBase_Oculus()
    {
    }

    /// <summary>
    /// Places seats on a circle of the given radius centred at (0, 0, radius), so seat 0 sits at
    /// the origin and odd and even seats mirror each other in x. With MaxAvatars = 4 and radius 1:
    /// seat 0 gives (0,0,0); seat 1 gives (-1,0,1); seat 2 gives (1,0,1); seat 3 gives (0,0,2).
    /// </summary>
    public static Vector3 GetSeatPosition(int index, float radius = 1f)
    {
        // With fewer than two seats every player is placed at the origin.
        if (MaxAvatars < 2)
        {
            return Vector3.zero;
        }

        // Integer division pairs seats: 1 and 2 share (index+1)/2 = 1, 3 and 4 share 2, and so on,
        // each pair one step of 2π/MaxAvatars around the circle. The added π starts seat 0 on the
        // near side.
        float theta = (float)((index + 1) / 2) / MaxAvatars * 2f * Mathf.PI + Mathf.PI;
        Vector3 left = new Vector3(Mathf.Sin(theta) * radius, 0, Mathf.Cos(theta) * radius);

        // Even seats are mirrored so the two seats of a pair land on opposite sides of the circle.
        if (index % 2 == 0)
        {
            left.x *= -1;
        }

        left += new Vector3(0, 0, radius);
        return left;
    }

    /// <summary>
    /// Returns the lowest free index below MaxAvatars and removes it from FreeSeats, or -1 when all
    /// are taken.
    /// </summary>
    private int PopFreeSeatIndex()
    {
        for (int i = 0; i < MaxAvatars; i++)
        {
            if (FreeSeats.Contains(i))
            {
                FreeSeats.Remove(i);
                return i;
            }
        }

        //No Free seats were found
        return -1;
    }

    void ResetFreeSeats()
    {
        // Makes every seat 0..MaxAvatars-1 free; with MaxAvatars 0 the set is empty and
        // PopFreeSeatIndex returns -1.
        FreeSeats = new HashSet<int>(Enumerable.Range(0, MaxAvatars));
    }

    /// <summary>
    /// Claims a seat and publishes it with handedness, spawns the players already seated, then
    /// works out and publishes the local view angle. OnJoinedRoom and OnPlayerLeftRoom call it once
    /// a seat index is known.
    /// </summary>
    void TakeSeat(int seatIndex)
    {
        if (seatIndex < 0)
        {
            return;
        }

        // Seat and handedness go in one property update so remote clients receive them together.
        var customProperties = new ExitGames.Client.Photon.Hashtable
        {
            {AVATAR_SEAT_INDEX_KEY, seatIndex},
            {AVATAR_HAND_USED_KEY, IsRightHanded}
        };

        _localSeatIndex = seatIndex;

        PhotonNetwork.SetPlayerCustomProperties(customProperties);

        //Spawn all already seated players
        foreach (var player in PhotonNetwork.PlayerListOthers)
        {
            // Players who have not published a seat yet are skipped; their avatars are created
            // later from OnPlayerPropertiesUpdate.
            if (player.GetAvatarSeatIndex() < 0)
            {
                continue;
            }
            SpawnAvatarForPlayer(player, seatIndex);
        }

        // Default view angle, used unchanged when the branches below pick no other value.
        float myCurrentViewCorrection = HeadPositioner.Instance.GetPlayerTransformRotation(); // this is the global "Night Mode" position

        // The angle is applied only when the pano on screen is the one the local player's property
        // names; otherwise it is just published.
        if (ContentManager.Instance.ViewedPano.Id == PhotonNetwork.LocalPlayer.GetPanoId())
        {
            // A non-master outside free roam turns to face the master unless the room forces a
            // landing angle.
            if (!PhotonNetwork.LocalPlayer.IsMasterClient && PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
            {
                if (!PhotonNetwork.CurrentRoom.GetLandingAngleOverride().HasValue)
                {
                    Vector3 localAvatarPosition = GetSeatPosition(_localSeatIndex, 1f);
                    PhotonNetwork.MasterClient.TryGetPlayersAvatarPosition(out var pos);

                    // Adds to the current correction the yaw of the direction from this seat to
                    // the master's published avatar position.
                    myCurrentViewCorrection = HeadPositioner.Instance.GetViewCorrection().eulerAngles.y + Quaternion.LookRotation(pos - localAvatarPosition).eulerAngles.y;
                }
                else
                {
                    myCurrentViewCorrection = (float)PhotonNetwork.CurrentRoom.GetLandingAngleOverride();
                }
            }
            else // for if this is the master or freeroam
            {
                // The master, or anyone in free roam, uses the room override first, then the
                // pano's own landing angle if one is set.
                if (PhotonNetwork.CurrentRoom.GetLandingAngleOverride().HasValue)
                {
                    myCurrentViewCorrection = (float)PhotonNetwork.CurrentRoom.GetLandingAngleOverride();
                }
                else if (ContentManager.Instance.ViewedPano.IsAngleSet)
                {
                    myCurrentViewCorrection = ContentManager.Instance.ViewedPano.PanoLandingAngle;

                }
            }

            // Publishing the angle lets remote clients rotate this player's avatar in
            // SpawnAvatarForPlayer and OnPlayerPropertiesUpdate.
            var localPlayer = PhotonNetwork.LocalPlayer;
            var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
            {
                {AVATAR_VIEW_CORRECTION_KEY, myCurrentViewCorrection}
            };

            localPlayer.SetCustomProperties(customPropertiesDictionary);

            //Clients won't be freezed here because we are not in free roam
            HeadPositioner.Instance.FadeOutRotateFadeIn(myCurrentViewCorrection);
        }
        else
        {
            // In this branch the view is not rotated; only the angle is published.
            var localPlayer = PhotonNetwork.LocalPlayer;
            var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
            {
                {AVATAR_VIEW_CORRECTION_KEY, myCurrentViewCorrection} // for if we are in free roam. used to set the latest panoloadedevent
            };

            localPlayer.SetCustomProperties(customPropertiesDictionary);
        }
    }

    /// <summary>
    /// Returns false if base initialization fails or the prefab config resource is missing; in
    /// either case no prefabs, camera or event hooks are set.
    /// </summary>
    public override bool Initialize(PhotonView photonView)
    {
        if (!base.Initialize(photonView))
        {
            return false;
        }

        var avatarPrefabsConfig = UnityEngine.Resources.Load<AvatarsPrefabs>("AvatarsPrefabsConfig");

        if (avatarPrefabsConfig == null)
        {
            return false;
        }

        m_remoteAvatarPrefab = avatarPrefabsConfig.remoteAvatarPrefab;
        m_mockedAvatarPrefab = avatarPrefabsConfig.mockedAvatarPrefab;
        m_localAvatarPrefab = avatarPrefabsConfig.localAvatarPrefab;

        IsRightHanded = JaltaTec.InputManagement.HandInputSelector.rightHand;
        _mainCamera = Camera.main;

        // OVRCameraRig.trackingSpace is later used as the parent of the local avatar.
        CameraRig = FindObjectOfType<OVRCameraRig>();

        DrawingRadialButton.SessionController = this;
        // Subscribes to the mark button event; this class's HandleMarkPlacement is empty, so the
        // effect depends on the override in use.
        MarkButtonController.LeaveMarkAction += HandleMarkPlacement;

        return true;
    }

    public override void Start()
    {
        //Call the internal base Start Method
        base.Start();
        prev_handness = JaltaTec.InputManagement.HandInputSelector.rightHand;

        ContentManager.E_ReadyToViewNewPano += OnLoadedNewPano;
        // Starts the send throttle of SendMyAvatarPose from the current time.
        lastSendAvatarPose = Time.time;
    }

    public override void Update()
    {
        //Call the internal base Update Method
        base.Update();

        HandleAvatarPointerInput();
    }

    /// <summary>
    /// Handler for ContentManager.E_ReadyToViewNewPano; rechecks visibility of every player's
    /// avatar once the new pano is shown.
    /// </summary>
    void OnLoadedNewPano(PanoramicContent obj)
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }

        //Update Avatars Visibility
        foreach (var player in PhotonNetwork.PlayerList)
        {
            UpdateAvatarVisibilityForPlayer(player);
        }
    }

    /// <summary>
    /// On choosing a pano in free roam, all remote avatars are hidden until visibility is
    /// re-evaluated when the pano loads. In every mode, remote pointers are stopped and disabled
    /// and all drawings expire.
    /// </summary>
    protected override void OnPanoSelected(PanoramicContent panoramic)
    {
        base.OnPanoSelected(panoramic);

        if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.FreeRoam)
        {
            // Hidden here, and shown again by OnLoadedNewPano only for players whose pano id
            // matches.
            foreach (var avatar in m_avatarsByPlayerId)
            {
                avatar.Value.Hidden = true;
            }

            foreach (var mockedAvatar in m_mockedAvatars)
            {
                mockedAvatar.Value.ShowThirdPerson = false;
            }
        }

        // Remote pointers are disabled whatever the follow mode; HandleRemoteDrawingPointer
        // enables them again from the owner's DRAWING_RAY_VISIBLE_KEY.
        foreach (var item in m_pointerByPlayer)
        {
            item.Value.StopDrawing();

            //Disable Pointer On Pano Loaded because the avatar will not be present when coming back from freeroam
            item.Value.Disable();
        }

        //Stop all active drawers
        AvatarDrawer[] existingDrawers = GameObject.FindObjectsOfType<AvatarDrawer>();

        if (existingDrawers != null)
        {
            foreach (var drawer in existingDrawers)
            {
                drawer.Expire();
            }
        }
    }

    /// <summary>
    /// Publishes handedness; remote clients pick it up in OnPlayerPropertiesUpdate and set
    /// remoteHandness on this player's pointer.
    /// </summary>
    public void UpdateHandness(bool rightHandness)
    {
        var localPlayer = PhotonNetwork.LocalPlayer;
        var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
        {
            {AVATAR_HAND_USED_KEY, rightHandness}
        };
        localPlayer.SetCustomProperties(customPropertiesDictionary);
    }

    /// <summary>
    /// The ulong id is cast to long for the property value; OnPlayerPropertiesUpdate reverses the
    /// cast.
    /// </summary>
    public void UpdateOculusIDProperty()
    {
        var localPlayer = PhotonNetwork.LocalPlayer;
        var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
        {
            {NetUserInitializer.OCULUS_ID_KEY, (long)LocalAvatarSpawner.OculusID}
        };
        localPlayer.SetCustomProperties(customPropertiesDictionary);
    }

    public void UpdateScopedIDProperty()
    {
        var localPlayer = PhotonNetwork.LocalPlayer;
        var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
        {
            {NetUserInitializer.OCULUS_SCOPEID_KEY, (long)LocalAvatarSpawner.OculusScopedID}
        };
        localPlayer.SetCustomProperties(customPropertiesDictionary);
    }

    /// <summary>
    /// Mocked-avatar clients send their pose on every serialization tick, without the rate limit of
    /// SendMyAvatarPose.
    /// </summary>
    public override void OnSerializationUpdate()
    {
        base.OnSerializationUpdate();

        //Send Mocked Avatar Pose Periodically, in a different way.
        if (VrDevice.UsesMockedAvatar())
        {
            SendMockedAvatarPose();
        }
    }

    public override void HandleMarkPlacement()
    {

    }

    /// <summary>
    /// Subscribes to interest group 1, the group the avatar pointers are instantiated in, only on
    /// devices that support avatars.
    /// </summary>
    private void SetPlayerGroup()
    {
        if (VrDevice.SupportAvatars())
        {
            PhotonNetwork.SetInterestGroups((byte)1, true);
        }
    }

    /// <summary>
    /// Destroys every remote avatar, speaker, pointer and mocked avatar and clears all per-player
    /// state, including the local seat and pointer flags, so that a later join starts from scratch.
    /// </summary>
    private void WipeAvatarsData()
    {
        foreach (var kvp in m_avatarsByPlayerId)
        {
            if (kvp.Value != null)
            {
                Destroy(kvp.Value.gameObject);
            }
        }

        foreach (var kvp in m_voiceByPlayer)
        {
            if (kvp.Value != null)
            {
                Destroy(kvp.Value.gameObject);
            }
        }

        foreach (var kvp in m_pointerByPlayer)
        {
            if (kvp.Value != null)
            {
                Destroy(kvp.Value.gameObject);
            }
        }

        foreach (var kvp in m_mockedAvatars)
        {
            Destroy(kvp.Value.gameObject);
        }

        m_avatarsByPlayerId.Clear();
        m_voiceByPlayer.Clear();
        m_pointerByPlayer.Clear();
        m_mockedAvatars.Clear();
        _playersAwaitingForSeat.Clear();

        spawnedLocalPointer = false;

        _localSeatIndex = -1;
    }

    /// <summary>
    /// Prepares the local avatar and spawns the local pointer once its assets are ready.
    /// Mocked-avatar devices stop after clearing the waiting flag.
    /// </summary>
    private void SpawnLocalAvatar()
    {
        _waitingForSeat = false;

        if (VrDevice.UsesMockedAvatar())
        {
            return;
        }

        m_packetSequence = 0;

        // Reuses the avatar LocalAvatarSpawner created at app start when there is one; otherwise
        // instantiates the local prefab.
        if (LocalAvatarSpawner.LocalAvatar.IsNull())
        {
            m_localAvatarObject = Instantiate(m_localAvatarPrefab, Vector3.zero, Quaternion.identity);
        }
        else
        {
            m_localAvatarObject = LocalAvatarSpawner.LocalAvatar;
        }

        if (m_localAvatarObject.IsNull())
        {
            ErrorReport report = new ErrorReport("Oculus local avatar is null",
                "Oculus local avatar was not spawned on app start and failed to respawn when entering SE");
            KafkaAPI.LogEvent(report);
        }

        // Parenting to the tracking space makes the avatar follow the headset rig.
        m_localAvatarObject.transform.SetParent(CameraRig.trackingSpace);
        m_localAvatarObject.transform.localRotation = Quaternion.identity;

        m_localAvatar = m_localAvatarObject.GetComponent<theVLocalAvatar>();

        // The pointer needs the avatar's hand joints, so it is spawned now only if loading is
        // finished, and otherwise from the load event below.
        if (m_localAvatar.assetsFinishedLoading)
        {
            AssetLoadingWasDone = true;
            SpawnLocalAvatarPointer();
        }

        if (!AssetLoadingWasDone)
        {
            m_localAvatar.OnUserAvatarLoadedEvent.AddListener((OvrAvatarEntity entity) =>
            {
                AssetLoadingWasDone = true;
                SpawnLocalAvatarPointer();
            });
        }
    }

    /// <summary>
    /// Creates or repositions the avatar for one remote player, relative to the local seat, and
    /// removes that player from the waiting queue. localSeat is used only while the local player's
    /// seat property is negative.
    /// </summary>
    private void SpawnAvatarForPlayer(Player player, int localSeat)
    {
        // Example: a remote player at (1,0,1) seen from local seat 0 at (0,0,0) is placed at
        // (1,0,1) - (0,0,0) = (1,0,1); from seat 1 at (-1,0,1) it lands at (2,0,0).
        player.TryGetPlayersAvatarPosition(out Vector3 playerPosition);

        int playerSeat = PhotonNetwork.LocalPlayer.GetAvatarSeatIndex();
        Vector3 localAvatarPosition;

        if (playerSeat < 0)
        {
            localAvatarPosition = GetSeatPosition(localSeat, 1f);
        }
        else
        {
            localAvatarPosition = GetSeatPosition(playerSeat, 1f);
        }

        //Calculate rotation contribution
        player.TryGetPlayersViewCorrection(out float playerRotationContribution);

        Quaternion avatarRotation = Quaternion.Euler(0, playerRotationContribution, 0);

        //Calculate avatar position relative to ours
        Vector3 turtlePosition = playerPosition - localAvatarPosition;

        // Players flagged with MOCKED_AVATAR_KEY get a mocked avatar, whatever their device model.
        if (player.CustomProperties.ContainsKey(MOCKED_AVATAR_KEY))
        {
            if (m_mockedAvatars.ContainsKey(player.ActorNumber))
            {
                m_mockedAvatars[player.ActorNumber].gameObject.transform.position = turtlePosition;
                m_mockedAvatars[player.ActorNumber].transform.rotation = avatarRotation;
            }
            else
            {
                GameObject avatarTurtle = Instantiate(m_mockedAvatarPrefab, turtlePosition, avatarRotation);

                MockedAvatar mockedAvatar = avatarTurtle.GetComponent<MockedAvatar>();
                m_mockedAvatars.Add(player.ActorNumber, mockedAvatar);
            }

            m_mockedAvatars[player.ActorNumber].ShowThirdPerson = CheckAvatarVisibilityForPlayer(player);
            _playersAwaitingForSeat.Remove(player.ActorNumber);

            return;
        }
        else
        {
            VrDevice.VrModel deviceModel = player.GetVRDeviceModel();

            // Devices without avatar support get no remote avatar; the method returns before the
            // waiting queue is updated.
            if (!VrDevice.SupportAvatars(deviceModel))
            {
                return;
            }

            player.TryGetPlayersOculusId(out ulong avatarOculusId);

            bool avatarSpawned = m_avatarsByPlayerId.TryGetValue(player.ActorNumber, out theVRemoteAvatar avatar);

            bool shouldShowAvatar = CheckAvatarVisibilityForPlayer(player);

            if (avatarSpawned)
            {
                avatar.transform.position = turtlePosition;
                avatar.transform.rotation = avatarRotation;
            }
            else
            {
                // The ActorNumber suffix on the object name tells remote avatars apart in the
                // scene.
                GameObject avatarTurtle = Instantiate(m_remoteAvatarPrefab, turtlePosition, avatarRotation);
                avatarTurtle.transform.rotation = avatarRotation;
                avatarTurtle.name = avatarTurtle.name + "_" + player.ActorNumber;
                avatar = avatarTurtle.GetComponent<theVRemoteAvatar>();
                // Quest avatars are loaded by the scoped id, other devices by the plain Oculus id;
                // both ids come from player properties.
                if (deviceModel == VrDevice.VrModel.OculusQuest)
                {
                    ulong avatarOculusScopedId = 0;
                    player.TryGetPlayersScopedOculusId(out avatarOculusScopedId);
                    // Kept hidden until visible and loaded; OnUserAvatarLoadedEvent below shows
                    // it.
                    avatar.Hidden = !shouldShowAvatar || !avatar.assetsFinishedLoading;
                    avatar.LoadRemoteUserCdnAvatarScoped(avatarOculusScopedId);
                }
                else
                {
                    avatar.Hidden = !shouldShowAvatar || !avatar.assetsFinishedLoading;
                    avatar.LoadRemoteUserCdnAvatar(avatarOculusId);
                }
                
                m_avatarsByPlayerId.Add(player.ActorNumber, avatar);
                // Linking waits for the skeleton because pointer attachment needs joint
                // transforms. Setting skeletonLoaded lets UpdateAvatar start applying stream data.
                avatar.OnSkeletonLoadedEvent.AddListener((entity) =>
                    {
                        LinkPointerToAvatar(player);
                        LinkVoiceWithAvatar(player);
                        HandleRemoteDrawingPointer(player);
                        avatar.skeletonLoaded = true;
                });
                // Runs the links again after the full avatar loads and applies the current
                // visibility.
                avatar.OnUserAvatarLoadedEvent.AddListener((entity) =>
                    {
                        LinkPointerToAvatar(player);
                        LinkVoiceWithAvatar(player);
                        HandleRemoteDrawingPointer(player);
                        bool isVisible = CheckAvatarVisibilityForPlayer(player);
                        avatar.Hidden = !isVisible;
                    });
            }

            _playersAwaitingForSeat.Remove(player.ActorNumber);
        }

    }

    /// <summary>
    /// Packs the main camera's Euler angles as three 4-byte floats, x at offset 0, y at 4, z at 8,
    /// the layout UpdateAvatar and UpdateMockedAvatar read back. Both ends use BitConverter, so
    /// they rely on matching byte order.
    /// </summary>
    void SendMockedAvatarPose()
    {
        Vector3 rotation = _mainCamera.transform.rotation.eulerAngles;
        byte[] rotationBuffer = new byte[12]; //32 * 3

        Buffer.BlockCopy(BitConverter.GetBytes(rotation.x), 0, rotationBuffer, 0, 4);
        Buffer.BlockCopy(BitConverter.GetBytes(rotation.y), 0, rotationBuffer, 4, 4);
        Buffer.BlockCopy(BitConverter.GetBytes(rotation.z), 0, rotationBuffer, 8, 4);

        // Sent one RPC per player, and only to players whose device supports avatars.
        for (int i = 0; i < PhotonNetwork.PlayerListOthers.Length; i++)
        {
            Player player = PhotonNetwork.PlayerListOthers[i];

            if (VrDevice.SupportAvatars(player.GetVRDeviceModel()))
            {
                _photonView.RPC("UpdateMockedAvatar", player, rotationBuffer);
            }
        }
    }

    /// <summary>
    /// Applies CheckAvatarVisibilityForPlayer to whichever avatar kind the player has; for
    /// non-mocked players it also refreshes their pointer state.
    /// </summary>
    void UpdateAvatarVisibilityForPlayer(Player player)
    {
        bool shouldShowAvatar = CheckAvatarVisibilityForPlayer(player);

        if (player.CustomProperties.ContainsKey(MOCKED_AVATAR_KEY))
        {
            if (m_mockedAvatars.TryGetValue(player.ActorNumber, out MockedAvatar mockedAvatar))
            {
                mockedAvatar.ShowThirdPerson = shouldShowAvatar;
            }
        }
        else
        {
            if (m_avatarsByPlayerId.TryGetValue(player.ActorNumber, out theVRemoteAvatar avatar))
            {
                avatar.Hidden = !shouldShowAvatar;
            }

            HandleRemoteDrawingPointer(player);
        }
    }

    /// <summary>
    /// Records the local avatar and broadcasts it through the UpdateAvatar RPC at most
    /// avatarUpdateSendRate times a second. It also publishes the Oculus ids once the scoped id is
    /// non-zero.
    /// </summary>
    void SendMyAvatarPose()
    {
        if (VrDevice.UsesMockedAvatar())
        {
            return;
        }

        // Recovers the local avatar component from LocalAvatarSpawner when this controller holds
        // none.
        if (m_localAvatar.IsNull())
        {
            m_localAvatar = LocalAvatarSpawner.LocalAvatar.GetComponent<theVLocalAvatar>();
        }

        if (!avatarPropertySetupWasDone && LocalAvatarSpawner.OculusScopedID != 0)
        {
            UpdateOculusIDProperty();
            UpdateScopedIDProperty();
            avatarPropertySetupWasDone = true;
        }
        
        float currentTime = Time.time;
        float delta = 1f / avatarUpdateSendRate;

        // With rate 20, delta is 0.05 s: a frame 0.03 s after the last send is skipped and one
        // 0.06 s after it sends and resets the timer.
        if (currentTime - lastSendAvatarPose > delta)
        {
            byte[] data = m_localAvatar.RecordStreamData(AVATAR_STREAM_LOD);

            _photonView.RPC("UpdateAvatar", RpcTarget.Others, data);
            lastSendAvatarPose = currentTime;
        }
    }

    /// <summary>
    /// Stores a remote player's speaker; the local player's own voice is ignored. Dictionary.Add
    /// throws if the same player is registered twice.
    /// </summary>
    public void EnqueueAvatarVoiceLinkage(Player voipOwner, PhotonVoiceView speaker)
    {
        if (PhotonNetwork.LocalPlayer.ActorNumber == voipOwner.ActorNumber)
        {
            return;
        }

        m_voiceByPlayer.Add(voipOwner, speaker.SpeakerInUse);
    }

    private void LinkVoiceWithAvatar(Player player)
    {
        if (!m_avatarsByPlayerId.ContainsKey(player.ActorNumber))
        {
            return;
        }

        m_voiceByPlayer.TryGetValue(player, out Speaker speaker);
    }


    /// <summary>
    /// In free roam a player is visible only if their pano id is non-empty and equals the local
    /// one. While the local player waits for a seat, the player in the last seat is hidden, since
    /// OnJoinedRoom computes the waiting view from that seat's position. Otherwise every player is
    /// visible.
    /// </summary>
    private bool CheckAvatarVisibilityForPlayer(Player player)
    {
        if (PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.FreeRoam)
        {
            string playerPanoId = player.GetPanoId();
            string localPanoId = PhotonNetwork.LocalPlayer.GetPanoId();

            return !string.IsNullOrEmpty(playerPanoId) && playerPanoId.Equals(localPanoId);
        }
        else if (_waitingForSeat)
        {
            return player.GetAvatarSeatIndex() != PhotonNetwork.CurrentRoom.GetMaxAvatarsInRoom() - 1;
        }
        return true;
    }

    /// <summary>
    /// Creates the local pointer once through PhotonNetwork.Instantiate in interest group 1, so
    /// only clients subscribed by SetPlayerGroup receive it, and parents it to the hand chosen by
    /// HandInputSelector.
    /// </summary>
    protected void SpawnLocalAvatarPointer()
    {
        if (spawnedLocalPointer)
        {
            return;
        }

        m_avatarPointerObject = PhotonNetwork.Instantiate("AvatarPointer", Vector3.zero, Quaternion.identity, (byte)1);
        m_avatarPointer = m_avatarPointerObject.GetComponent<AvatarPointer>();

        m_avatarPointer.photonView.Group = 1;

        VrDevice.VrModel deviceModel = VrDevice.Model;
        if (deviceModel == VrDevice.VrModel.OculusRift || deviceModel == VrDevice.VrModel.OculusQuest)
        {
            m_avatarPointer.leftHand = m_localAvatar.GetSkeletonTransform(LEFT_HAND_JOINT);
            m_avatarPointer.rightHand = m_localAvatar.GetSkeletonTransform(RIGHT_HAND_JOINT);

            // Where should we parent the pointer, in which hand?
            m_avatarPointerObject.transform.SetParent(HandInputSelector.rightHand ? m_avatarPointer.rightHand : m_avatarPointer.leftHand);
            // Local offset and yaw of the pointer relative to the hand joint; LinkPointerToAvatar
            // applies the same values to remote pointers.
            m_avatarPointerObject.transform.localPosition = new Vector3(0, -0.025f, -0.025f);
            m_avatarPointerObject.transform.localEulerAngles = new Vector3(0, -90, 0);
        }
        else
        {
            m_avatarPointer.leftHand = m_localAvatar.GetSkeletonTransform(LEFT_HAND_JOINT);
            m_avatarPointer.rightHand = m_localAvatar.GetSkeletonTransform(RIGHT_HAND_JOINT);

            // Where should we parent the pointer, in which hand?
            m_avatarPointerObject.transform.SetParent(HandInputSelector.rightHand ? m_avatarPointer.rightHand : m_avatarPointer.leftHand);
            m_avatarPointerObject.transform.localPosition = new Vector3(0, -0.025f, -0.025f);
            m_avatarPointerObject.transform.localEulerAngles = new Vector3(0, -90, 0);
        }

        spawnedLocalPointer = true;
    }

    /// <summary>
    /// Flips between EnablePointer and DisablePointer based on isPointerOn.
    /// </summary>
    protected void TogglePointer()
    {
        if (isPointerOn)
        {
            DisablePointer();
        }
        else
        {
            EnablePointer();
        }
    }

    /// <summary>
    /// Shows the avatar pointer in place of the laser pointer, publishes DRAWING_RAY_VISIBLE_KEY
    /// for remote clients and logs a DrawingToggle event. The gallery id may be null when no
    /// gallery is selected.
    /// </summary>
    public void EnablePointer()
    {
        if (!spawnedLocalPointer)
        {
            return;
        }

        m_avatarPointer.Enable();
        LaserPointer.LocalAvatarPointerIsEnabled = true;
        LaserPointer.Instance.Disable();

        isPointerOn = true;

        var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
        {
            {DRAWING_RAY_VISIBLE_KEY, isPointerOn}
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(customPropertiesDictionary);
        KafkaAPI.LogEvent(new DrawingToggle(true, ContentManager.Instance.ViewedPano.Id, ContentManager.Instance.SelectedGallery?.Id));
    }

    /// <summary>
    /// Stops any drawing first, so IS_DRAWING_KEY false is published before the ray hides. Then it
    /// hides the pointer, publishes the ray flag and logs the toggle.
    /// </summary>
    public void DisablePointer()
    {
        if (!spawnedLocalPointer)
        {
            return;
        }

        StopDrawing();

        m_avatarPointer.Disable();
        isPointerOn = false;
        LaserPointer.LocalAvatarPointerIsEnabled = false;

        var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
        {
            {DRAWING_RAY_VISIBLE_KEY, isPointerOn}
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(customPropertiesDictionary);
        KafkaAPI.LogEvent(new DrawingToggle(false, ContentManager.Instance.ViewedPano.Id,
            ContentManager.Instance.SelectedGallery?.Id));
    }

    /// <summary>
    /// Publishes IS_DRAWING_KEY false; remote clients call StopDrawing on this player's pointer in
    /// HandleRemoteDrawingPointer.
    /// </summary>
    protected void StopDrawing()
    {
        if (!spawnedLocalPointer)
        {
            return;
        }

        inpHoldTime = 0f;

        isDrawing = false;
        m_avatarPointer.StopDrawing();

        var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
        {
            {IS_DRAWING_KEY, isDrawing}
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(customPropertiesDictionary);
    }

    /// <summary>
    /// Steps the pointer colour and publishes the resulting ColorIndex, which remote clients apply
    /// through UpdateColor.
    /// </summary>
    protected void NextDrawingColor()
    {
        if (!spawnedLocalPointer)
        {
            return;
        }

        m_avatarPointer.NextDrawingColor();

        var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
        {
            {DRAWING_COLOR_INDEX_KEY, m_avatarPointer.ColorIndex}
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(customPropertiesDictionary);
    }

    protected void PreviousDrawingColor()
    {
        if (!spawnedLocalPointer)
        {
            return;
        }

        m_avatarPointer.PreviousDrawingColor();

        var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
        {
            {DRAWING_COLOR_INDEX_KEY, m_avatarPointer.ColorIndex}
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(customPropertiesDictionary);
    }

    /// <summary>
    /// Starts drawing locally and publishes IS_DRAWING_KEY true; remote pointers draw only while
    /// their owner is also visible.
    /// </summary>
    protected void StartPointerDrawing()
    {
        if (!spawnedLocalPointer)
        {
            return;
        }

        isDrawing = true;
        m_avatarPointer.StartPointerDrawing();

        var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
        {
            {IS_DRAWING_KEY, isDrawing}
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(customPropertiesDictionary);
    }

    /// <summary>
    /// Registers a remote player's pointer and returns true if it was stored. If the avatar is not
    /// spawned yet, the pointer is only stored and linked later from the avatar's load callbacks.
    /// If a pointer is already registered, the new one is not stored, the existing one is relinked
    /// and the result is false.
    /// </summary>
    public bool EnqueueAvatarPointerLinkageToPlayer(AvatarPointer pointer, Player player)
    {
        if (!m_avatarsByPlayerId.ContainsKey(player.ActorNumber))
        {
            m_pointerByPlayer.Add(player, pointer);
            return true;
        }

        if (m_pointerByPlayer.ContainsKey(player))
        {
            LinkPointerToAvatar(player);

            return false;
        }
        else
        {
            m_pointerByPlayer.Add(player, pointer);
            LinkPointerToAvatar(player);

            return true;
        }
    }

    /// <summary>
    /// Attaches a remote pointer to that player's avatar. It needs the player's Oculus id property,
    /// a registered pointer and, through the indexer, an entry in m_avatarsByPlayerId, which every
    /// caller ensures.
    /// </summary>
    private void LinkPointerToAvatar(Player player)
    {
        if (!player.TryGetPlayersOculusId(out var playerOculusId))
        {
            return;
        }

        if (!m_pointerByPlayer.TryGetValue(player, out AvatarPointer pointer))
        {
            return;
        }

        object isRightHandObj;
        // Handedness defaults to right when the player has not published AVATAR_HAND_USED_KEY.
        bool avatarRightHanded = true;
        if(player.CustomProperties.TryGetValue(AVATAR_HAND_USED_KEY, out isRightHandObj))
        {
            avatarRightHanded = (bool)isRightHandObj;
        }

        int seIndexVersion = player.GetSEVersion();
        VrDevice.VrModel remoteDeviceModel = player.GetVRDeviceModel();

        bool attachToHands;

        // Rift and Quest pointers go on a hand. Go pointers go on a hand only from version 2 of
        // the remote player's SE version property. Every other device gets a head-mounted pointer.
        switch (remoteDeviceModel)
        {
            case VrDevice.VrModel.OculusRift:
            case VrDevice.VrModel.OculusQuest:
                attachToHands = true;
                break;
            //Attach to the hands only if the player has already updated to an index with support for new pointer
            case VrDevice.VrModel.OculusGO:
                attachToHands = seIndexVersion >= 2;
                break;
            default:
                attachToHands = false;
                break;
        }

        if (attachToHands)
        {
            pointer.leftHand = m_avatarsByPlayerId[player.ActorNumber].GetSkeletonTransform(LEFT_HAND_JOINT);
            pointer.rightHand = m_avatarsByPlayerId[player.ActorNumber].GetSkeletonTransform(RIGHT_HAND_JOINT);

            // If either hand joint is missing, both fields fall back to the same joint so the
            // parenting below always has a target.
            if (pointer.leftHand.IsNull() || pointer.rightHand.IsNull())
            {
                pointer.leftHand = m_avatarsByPlayerId[player.ActorNumber].GetSkeletonTransform(POINTER_FALLBACK_JOINT);
                pointer.rightHand = pointer.leftHand;
            }

            pointer.transform.SetParent(pointer.rightHand);
            // Where should we parent the pointer, in which hand?
            pointer.transform.SetParent(!avatarRightHanded ? pointer.leftHand : pointer.rightHand);

            // The parent that stays is the hand matching the player's handedness, with the same
            // local offset and yaw as the local pointer.
            Transform t = pointer.transform;
            t.SetParent(avatarRightHanded ? pointer.rightHand : pointer.leftHand);
            t.localPosition = new Vector3(0, -0.025f, -0.025f);
            t.localRotation = Quaternion.identity;
            t.localEulerAngles = new Vector3(0, -90, 0);
            return;
        }

        // Head-mounted pointer path: searches the avatar hierarchy for the head joint by name.
        Transform head = JaltaTec.Extensions.TransformExtensions.FindDescendant(m_avatarsByPlayerId[player.ActorNumber].transform, "head_JNT");

        // just in case for some reason the owner doesn't have a head somehow. it shouldn't happen
        if (head == null)
            return;

        //Pointer for GO and not compatibles
        Transform pointerTransform = pointer.transform;
        pointerTransform.SetParent(head);
        pointerTransform.localRotation = Quaternion.identity;
        pointerTransform.localPosition = POINTER_OFFSET_GEARVR;
    }

    /// <summary>
    /// Syncs a remote pointer with its owner's published ray, drawing and colour properties. The
    /// ray and drawing are on only if both the property and the owner's visibility say so; the
    /// colour is always applied. Keys that were never published leave the pointer untouched.
    /// </summary>
    private void HandleRemoteDrawingPointer(Player player)
    {
        if (m_pointerByPlayer.TryGetValue(player, out AvatarPointer remotePointer))
        {
            bool shouldShowPointer = CheckAvatarVisibilityForPlayer(player);

            if (player.CustomProperties.ContainsKey(DRAWING_RAY_VISIBLE_KEY))
            {
                if ((bool)player.CustomProperties[DRAWING_RAY_VISIBLE_KEY] && shouldShowPointer)
                {
                    remotePointer.Enable();
                }
                else
                {
                    remotePointer.Disable();
                }
            }

            if (player.CustomProperties.ContainsKey(IS_DRAWING_KEY))
            {
                if ((bool)player.CustomProperties[IS_DRAWING_KEY] && shouldShowPointer)
                {
                    remotePointer.StartPointerDrawing();
                }
                else
                {
                    remotePointer.StopDrawing();
                }
            }

            if (player.CustomProperties.ContainsKey(DRAWING_COLOR_INDEX_KEY))
            {
                remotePointer.UpdateColor((int)player.CustomProperties[DRAWING_COLOR_INDEX_KEY]);
            }
        }
    }
    #region Network-Related functions

    /// <summary>
    /// Applies a pose RPC from the player with this ActorNumber. A mocked avatar takes the 12-byte
    /// rotation written by SendMockedAvatarPose. A real avatar takes raw stream data, but only
    /// after its skeleton has loaded. Data for unknown players is dropped.
    /// </summary>
    public virtual void UpdateAvatar(int playerId, byte[] data)
    {
        if (m_mockedAvatars.TryGetValue(playerId, out MockedAvatar mockedAvatar))
        {
            //Get Rotation Data
            byte[] buffer = data;
            Vector3 rotation = Vector3.zero;

            rotation.x = BitConverter.ToSingle(buffer, 0);
            rotation.y = BitConverter.ToSingle(buffer, 4);
            rotation.z = BitConverter.ToSingle(buffer, 8);

            mockedAvatar.UpdateRotation(rotation);
        }
        else if (m_avatarsByPlayerId.TryGetValue(playerId, out theVRemoteAvatar avatar))
        {
            if (avatar.skeletonLoaded)
            {
                avatar.ApplyStreamData(data);
            }
        }
    }

    /// <summary>
    /// Decodes the same 12-byte x, y, z float layout written by SendMockedAvatarPose; players
    /// without a mocked avatar are ignored.
    /// </summary>
    public virtual void UpdateMockedAvatar(int playerId, byte[] data)
    {
        if (m_mockedAvatars.TryGetValue(playerId, out MockedAvatar mockedAvatar))
        {
            //Get Rotation Data
            byte[] buffer = data;
            Vector3 rotation = Vector3.zero;

            rotation.x = BitConverter.ToSingle(buffer, 0);
            rotation.y = BitConverter.ToSingle(buffer, 4);
            rotation.z = BitConverter.ToSingle(buffer, 8);

            mockedAvatar.UpdateRotation(rotation);
        }
    }

    #endregion

    #region PhotonNetworkCallbacks

    /// <summary>
    /// Rebuilds seat state from the room: resets the collision flag, joins the pointer interest
    /// group and frees every seat. It then removes the seats other players have published and
    /// claims the lowest remaining one, or queues the local player if none is free.
    /// </summary>
    public override void OnJoinedRoom()
    {
        //Call Base Implementation
        base.OnJoinedRoom();

        _seatCollision = false;

        SetPlayerGroup();

        MaxAvatars = PhotonNetwork.CurrentRoom.GetMaxAvatarsInRoom();

        ResetFreeSeats();

        for (var i = 0; i < PhotonNetwork.PlayerListOthers.Length; i++)
        {
            // A player without a seat property yields -1, and removing -1 from FreeSeats changes
            // nothing.
            var seatIndex = (int) (PhotonNetwork.PlayerListOthers[i].CustomProperties[AVATAR_SEAT_INDEX_KEY] ?? -1);
            FreeSeats.Remove(seatIndex);
        }

        var freeSeatIndex = PopFreeSeatIndex();

        if (freeSeatIndex >= 0)
        {
            // ContentManager is given the claimed seat before TakeSeat publishes it.
            ContentManager.Instance.localSeat = freeSeatIndex;
            TakeSeat(freeSeatIndex);

            TakeoverButton.UpdateTakeoverCapableState(true);
            return;
        }
        else
        {
            // Queued players cannot take over and have no seat. OnPlayerLeftRoom gives them one
            // when a seat frees up.
            TakeoverButton.UpdateTakeoverCapableState(false);

            _playersAwaitingForSeat.Add(PhotonNetwork.LocalPlayer.ActorNumber);
            _waitingForSeat = true;

            float myCurrentViewCorrection = HeadPositioner.Instance.GetPlayerTransformRotation(); // this is the global "Night Mode" position

            if (ContentManager.Instance.ViewedPano.Id == PhotonNetwork.LocalPlayer.GetPanoId())
            {
                if (!PhotonNetwork.LocalPlayer.IsMasterClient && PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
                {
                    if (!PhotonNetwork.CurrentRoom.GetLandingAngleOverride().HasValue)
                    {
                        // While waiting, the view toward the master is computed from the last
                        // seat's position rather than from a claimed seat.
                        Vector3 localAvatarPosition = GetSeatPosition(PhotonNetwork.CurrentRoom.GetMaxAvatarsInRoom() - 1,
                            1f);
                        PhotonNetwork.MasterClient.TryGetPlayersAvatarPosition(out var pos);
                        myCurrentViewCorrection = HeadPositioner.Instance.GetViewCorrection().eulerAngles.y + Quaternion.LookRotation(pos - localAvatarPosition).eulerAngles.y;
                    }
                    else
                    {
                        myCurrentViewCorrection = (float)PhotonNetwork.CurrentRoom.GetLandingAngleOverride();
                    }
                }
                else // for if this is the master or freeroam
                {
                    if (PhotonNetwork.CurrentRoom.GetLandingAngleOverride().HasValue)
                    {
                        myCurrentViewCorrection = (float)PhotonNetwork.CurrentRoom.GetLandingAngleOverride();
                    }
                    else if (ContentManager.Instance.ViewedPano.IsAngleSet)
                    {
                        myCurrentViewCorrection = ContentManager.Instance.ViewedPano.PanoLandingAngle;
                    }
                }

                var localPlayer = PhotonNetwork.LocalPlayer;
                var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
                {
                    {AVATAR_VIEW_CORRECTION_KEY, myCurrentViewCorrection}
                };

                localPlayer.SetCustomProperties(customPropertiesDictionary);

                //Clients won't be freezed here because we are not in free roam
                HeadPositioner.Instance.FadeOutRotateFadeIn(myCurrentViewCorrection);
            }
            else
            {
                var localPlayer = PhotonNetwork.LocalPlayer;
                var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
                {
                    {AVATAR_VIEW_CORRECTION_KEY, myCurrentViewCorrection} // for if we are in free roam. used to set the latest panoloadedevent
                };

                localPlayer.SetCustomProperties(customPropertiesDictionary);
            }

        }


        // Spawns every seated player. After TakeSeat has already spawned them, this pass finds the
        // existing entries and only updates their transforms. While waiting, _localSeatIndex is
        // -1, and GetSeatPosition(-1) gives (0,0,0), the same point as seat 0.
        var players = PhotonNetwork.PlayerListOthers;
        for (var i = 0; i < players.Length; i++)
        {
            if (players[i].GetAvatarSeatIndex() < 0)
            {
                continue;
            }
            SpawnAvatarForPlayer(players[i], _localSeatIndex);
        }
    }

    /// <summary>
    /// Tears down all avatar state, resets the pointer and removes this player's seat, view and
    /// drawing properties. It then fades the view back to angle 0 and recenters, unless no view
    /// correction was applied, a seat collision caused the exit, or the app is quitting.
    /// </summary>
    public override void OnLeftRoom()
    {
        //Call Base Implementation
        base.OnLeftRoom();

        WipeAvatarsData();

        // Failures while resetting the pointer are swallowed so the property cleanup below still
        // runs.
        try
        {
            DisablePointer();
            isPointerOn = false;
            isDrawing = false;
            LaserPointer.LocalAvatarPointerIsEnabled = true;
            LaserPointer.LocalAvatarPointerIsEnabled = false;
        }
        catch (Exception)
        {
        }

        try
        {
            // Setting a Photon custom property to null deletes it, so other clients stop seeing
            // this player's seat, angle and drawing state.
            var customPropertiesDictionary = new ExitGames.Client.Photon.Hashtable
            {
                {AVATAR_POSITION_KEY, null},
                {AVATAR_HAND_USED_KEY, null},
                {AVATAR_VIEW_CORRECTION_KEY, null},
                {AVATAR_SEAT_INDEX_KEY, null},
                {DRAWING_RAY_VISIBLE_KEY, null},
                {IS_DRAWING_KEY, null},
                {DRAWING_COLOR_INDEX_KEY, null}
            };

            PhotonNetwork.SetPlayerCustomProperties(customPropertiesDictionary);
        }
        catch (Exception)
        {

        }

        if (!HeadPositioner.Instance.IsViewCorrectionApplied || _seatCollision)
        {
            return;
        }

        if (ConnectionHandler.AppQuits)
        {
            return;
        }

        // Run after the fade: resets the head anchor and recenters the headset pose.
        Action recenter = () =>
        {
            HeadPositioner.Instance.ResetAnchor();
            OVRManager.display.RecenterPose();
        };

        HeadPositioner.Instance.FadeOutRotateFadeIn(0f, recenter);
    }

    /// <summary>
    /// Reacts to a remote player's property changes, checked key by key: seat, else view angle,
    /// then pano, handedness, pointer offset and Oculus ids, always ending with a pointer state
    /// refresh. Updates from the local player, and calls with null props or player, are ignored.
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Player player, ExitGames.Client.Photon.Hashtable props)
    {
        //Call Base Implementation
        base.OnPlayerPropertiesUpdate(player, props);

        if (props == null) {
            return;
        }

        // This method might also be called locally (when the local player changes a custom property) with the null target player
        if (player == null || player.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber)
        {
            return;
        }

        if (props.ContainsKey(AVATAR_SEAT_INDEX_KEY))
        {
            if (player.CustomProperties.ContainsKey(AVATAR_SEAT_INDEX_KEY))
            {
                int newSeatIndex = player.GetAvatarSeatIndex();

                // A seat still marked free is claimed for that player and their avatar is spawned.
                // Otherwise, if it is the local seat, only the higher ActorNumber yields. Example:
                // actors 3 and 5 both take seat 2; on actor 5's client 5 > 3, so it flags a
                // collision, while actor 3's client does nothing.
                if (FreeSeats.Contains(newSeatIndex))
                {
                    FreeSeats.Remove(newSeatIndex);
                    SpawnAvatarForPlayer(player, _localSeatIndex);
                }
                else if (PhotonNetwork.LocalPlayer.GetAvatarSeatIndex() == newSeatIndex
                         && PhotonNetwork.LocalPlayer.ActorNumber > player.ActorNumber)
                {
                    _seatCollision = true;
                    SessionManager.Instance.HandleSeatCollision();
                }
            }
        }
        else if (props.ContainsKey(AVATAR_VIEW_CORRECTION_KEY))
        {
            player.TryGetPlayersAvatarPosition(out Vector3 playerPosition);

            //Calculate rotation contribution
            player.TryGetPlayersViewCorrection(out float playerRotationContribution);

            Quaternion avatarRotation = Quaternion.Euler(0, playerRotationContribution, 0);

            if (m_mockedAvatars.ContainsKey(player.ActorNumber))
            {
                m_mockedAvatars[player.ActorNumber].transform.rotation = avatarRotation;
            }
            else if (m_avatarsByPlayerId.ContainsKey(player.ActorNumber))
            {
                m_avatarsByPlayerId[player.ActorNumber].transform.rotation = avatarRotation;
            }
        }

        // A changed pano id can change free-roam visibility.
        if (props.ContainsKey(SessionControllerBase.PanoIdKey))
        {
            UpdateAvatarVisibilityForPlayer(player);
        }
        //Update hand used property
        if (props.ContainsKey(AVATAR_HAND_USED_KEY))
        {
            if (player.TryGetPlayersAvatarHandness(out bool isRightHanded))
            {
                if (m_pointerByPlayer.ContainsKey(player))
                {
                    m_pointerByPlayer[player].remoteHandness = isRightHanded;
                }
            }
        }

        // A pointer offset that is present is applied; one that reads back as missing clears any
        // earlier remote offset.
        if (props.ContainsKey(POINTER_POSITION_OFFSET))
        {
            if (player.TryGetPlayersPointerOffset(out Vector3 pos, out Vector3 rot))
            {
                if (m_pointerByPlayer.ContainsKey(player))
                {
                    m_pointerByPlayer[player].SetRemoteOffset(pos, rot);
                }
            }
            else
            {
                if (m_pointerByPlayer.ContainsKey(player))
                {
                    m_pointerByPlayer[player].ClearRemoteOffset();
                }
            }
            
        }

        // Rift avatars reload from the new plain id and Quest avatars from the new scoped id; the
        // null-conditional calls skip players without a spawned avatar.
        if (props.ContainsKey(NetUserInitializer.OCULUS_ID_KEY))
        {
            VrDevice.VrModel deviceModel = player.GetVRDeviceModel();
            switch (deviceModel)
            {
                case VrDevice.VrModel.OculusRift:
                    theVRemoteAvatar avatarRift = TryGetRemoteAvatar(player.ActorNumber);
                    // Ids are stored as long in Photon properties and cast back to ulong here.
                    // An avatar that is not spawned yet reads the id when it is spawned.
                    ulong avatarUserIDRift = (ulong)(long)props[NetUserInitializer.OCULUS_ID_KEY];
                    avatarRift?.LoadRemoteUserCdnAvatar(avatarUserIDRift);
                    break;
            }
        }
        if (props.ContainsKey(NetUserInitializer.OCULUS_SCOPEID_KEY))
        {
            VrDevice.VrModel deviceModel = player.GetVRDeviceModel();

            switch (deviceModel)
            {
                case VrDevice.VrModel.OculusQuest:
                    theVRemoteAvatar avatarQuest = TryGetRemoteAvatar(player.ActorNumber);
                    ulong avatarUserIDQuest = (ulong)(long)props[NetUserInitializer.OCULUS_SCOPEID_KEY];
                    avatarQuest?.LoadRemoteUserCdnAvatarScoped(avatarUserIDQuest);
                    break;
            }
        }

        HandleRemoteDrawingPointer(player);
    }

    /// <summary>
    /// Newcomers are queued until their avatar is spawned. They also count toward the
    /// lowest-ActorNumber rule in OnPlayerLeftRoom.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        //Call Base Implementation
        base.OnPlayerEnteredRoom(newPlayer);

        _playersAwaitingForSeat.Add(newPlayer.ActorNumber);
    }

    /// <summary>
    /// Drops the leaver's voice, pointer, queue entry and avatars and frees their seat. If the
    /// local player is waiting, the room is not being changed and it has the lowest queued
    /// ActorNumber, it takes that seat. The base call comes last, after this cleanup.
    /// </summary>
    public override void OnPlayerLeftRoom(Player removedPlayer)
    {
        m_voiceByPlayer.Remove(removedPlayer);
        m_pointerByPlayer.Remove(removedPlayer);
        _playersAwaitingForSeat.Remove(removedPlayer.ActorNumber);


        if (m_avatarsByPlayerId.ContainsKey(removedPlayer.ActorNumber))
        {
            Destroy(m_avatarsByPlayerId[removedPlayer.ActorNumber].gameObject);
            m_avatarsByPlayerId.Remove(removedPlayer.ActorNumber);
        }

        if (m_mockedAvatars.ContainsKey(removedPlayer.ActorNumber))
        {
            Destroy(m_mockedAvatars[removedPlayer.ActorNumber].gameObject);
            m_mockedAvatars.Remove(removedPlayer.ActorNumber);
        }

        int seatIndex = removedPlayer.GetAvatarSeatIndex();

        if (seatIndex > -1)
        {
            FreeSeats.Add(seatIndex);
        }

        // Example: queue [4, 7] with local actor 4; Min() is 4, so actor 4 takes the freed seat
        // and actor 7 keeps waiting. The local player is in the queue while waiting, so Min() has
        // values to read.
        if (seatIndex > -1 && _waitingForSeat && !SessionManager.Instance.ChangingRoom
            && _playersAwaitingForSeat.Min() == PhotonNetwork.LocalPlayer.ActorNumber)
        {
            _playersAwaitingForSeat.Remove(PhotonNetwork.LocalPlayer.ActorNumber);
            TakeSeat(seatIndex);

            TakeoverButton.UpdateTakeoverCapableState(true);
        }

        base.OnPlayerLeftRoom(removedPlayer);
    }

    /// <summary>
    /// Returns the spawned remote avatar for an ActorNumber, or null if none exists.
    /// </summary>
    public theVRemoteAvatar TryGetRemoteAvatar(int playerId)
    {
        if (m_avatarsByPlayerId.TryGetValue(playerId, out theVRemoteAvatar avatar))
        {
            return avatar;
        }
        return null;
    }

    #endregion
}

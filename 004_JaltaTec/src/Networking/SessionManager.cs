/*
 * Drives the client's choice of Photon room for the gallery it targets: it leaves, waits for the
 * room list, then joins a matching room or creates one. Start fetches the leaver, joiner, creator,
 * searcher and state-manager singletons, registers the first three for Photon callbacks, and arms
 * a lobby-connection monitor whose callback starts the join-or-create flow. Every assignment to
 * TargetGallery bumps a change counter; the async flows capture it before awaiting and abort or
 * restart when a newer target has been set in the meantime. Join and create failures and seat
 * collisions retry with the current target, while setting user info disconnects and re-arms the
 * monitor.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec.Pano;
using JaltaTec.Settings;
using UnityEngine;
using Random=UnityEngine.Random;

namespace Networking
{
    public class SessionManager : MonoSingleton<SessionManager>
    {
        private SessionSearcher _sessionSearcher;
        private SessionLeaver _sessionLeaver;
        private SessionJoiner _sessionJoiner;
        private SessionCreator _sessionCreator;
        private NetStateManager _netStateManager;
        private NetActionRequirementsMonitor m_sessionBaseRequirementsMonitor;
        private SessionSearchRequest m_sessionSearchRequest;
        /// <summary>
        /// Static, so RegisterSessionController and TakeoverSession work without the instance;
        /// Awake overwrites anything registered before it ran.
        /// </summary>
        public static ISessionController _sessionController;

        public GameObject SessionControllerObject;
        private string _prevGallery;

        private string _targetGuidedSessionKey;

        /// <summary>
        /// Seconds that each WaitForRoomInfo call waits at most before returning.
        /// </summary>
        private static readonly float WAIT_FOR_ROOM_INFO_TIMEOUT = 5f;

        /// <summary>
        /// Incremented on every TargetGallery assignment, even of the same gallery or null; flows
        /// compare a captured copy against it to notice a newer target.
        /// </summary>
        private int targetGalleryChangeIndex = 0;
        /// <summary>
        /// Set while JoinOrCreateSessionAsync waits for its first room list, so overlapping calls
        /// return early.
        /// </summary>
        private bool _awaitingForRoomInfo = false;
        private Gallery _targetGallery;

        
        /// <summary>
        /// When true and the target gallery forces no follow mode, the next room created uses
        /// Sticky; cleared once JoinOrCreateSessionAsync reaches its end.
        /// </summary>
        public static bool HaxedStickyFollowOnNextCreateRoom = false;

        public static bool IsInSession
        {
            // Reads NetStateManager's state rather than PhotonNetwork.InRoom.
            get { return NetStateManager.CurrentStateType == NetStateType.InRoom; }
        }

        private Gallery TargetGallery
        {
            get
            {
                return _targetGallery;
            }
            set
            {
                targetGalleryChangeIndex++;
                _targetGallery = value;
            }
        }
        
        public static void RegisterSessionController(ISessionController sessionController)
        {
            _sessionController = sessionController;
        }

        public static void TakeoverSession()
        {
            _sessionController?.TakeoverSession();
        }

        private void Awake()
        {
            // Awake runs before Start, so the controller from SessionControllerObject is in place
            // before any join flow can begin.
            _sessionController = SessionControllerObject.GetComponent<ISessionController>();
        }

        private void Start()
        {
            // Components must be fetched first, because SubscribeToEvents and the requirement
            // callback use the joiner, creator, leaver and searcher.
            InitializeComponents();
            InitializeConnectionRequirements();
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            // Any change of user info drops the connection; DisconnectFromServer re-arms the lobby
            // monitor so the flow can run again once the lobby requirement is met.
            UserInfo.E_Set += DisconnectFromServer;
            // A failed join or create retries with the current TargetGallery.
            _sessionJoiner.E_Failed += JoinOrCreateSession;
            _sessionCreator.E_Failed += JoinOrCreateSession;
        }

        private void OnSessionConnectionRequirementsMet()
        {
            // Falls back to the gallery selected in ContentManager only when no target has been
            // set, for example by SetTargetGalleryDuringOffline.
            if (TargetGallery == null)
            {
                TargetGallery = MonoSingleton<ContentManager>.Instance.SelectedGallery;
            }

            // Skipped while a room change is in progress, since JoinOrCreateSession(Gallery,
            // float) finishes that change itself.
            if (TargetGallery != null  && !_changingRoom)
            {
                JoinOrCreateSessionForGallery(TargetGallery);
            }
        }

        private void InitializeComponents()
        {
            _sessionSearcher = SessionSearcher.Instance;
            _sessionLeaver = SessionLeaver.Instance;
            _sessionJoiner = SessionJoiner.Instance;
            _sessionCreator = SessionCreator.Instance;
            _netStateManager = NetStateManager.Instance;
            
            PhotonNetwork.AddCallbackTarget(_sessionLeaver);
            PhotonNetwork.AddCallbackTarget(_sessionJoiner);
            PhotonNetwork.AddCallbackTarget(_sessionCreator);
        }

        protected virtual void InitializeConnectionRequirements()
        {
            // Removing the previous monitor keeps a single active monitor when this runs again
            // after a disconnect.
            if (m_sessionBaseRequirementsMonitor != null)
                NetActionRequirements.Instance.RemoveMonitor(m_sessionBaseRequirementsMonitor);

            var requirement = NetActionRequirementType.LobbyConnection;

            m_sessionBaseRequirementsMonitor = new NetActionRequirementsMonitor(requirement, OnSessionConnectionRequirementsMet);
            NetActionRequirements.Instance.AddMonitor(m_sessionBaseRequirementsMonitor);
        }

        private void OnDestroy()
        {
            try
            {
                PhotonNetwork.RemoveCallbackTarget(_sessionLeaver);
                PhotonNetwork.RemoveCallbackTarget(_sessionJoiner);
                PhotonNetwork.RemoveCallbackTarget(_sessionCreator);
            }
            catch (Exception e)
            {
                /* 
                 * is there a running instance to remove callback target ...
                 * photon is still going to create instance and throws an exception
                 */
            }

            // Drops the lobby monitor and the retry handlers so no further callback reaches a
            // destroyed manager.
            m_sessionBaseRequirementsMonitor?.Dispose();
            _sessionJoiner.E_Failed -= JoinOrCreateSession;
            _sessionCreator.E_Failed -= JoinOrCreateSession;
        }

        public void DisconnectFromServer()
        {
            // No-op when already offline, which also leaves the existing monitor in place.
            if (PhotonNetwork.IsConnected == false)
                return;

            PhotonNetwork.Disconnect();

            InitializeConnectionRequirements();
        }
        
        public static readonly byte MaxAvatarsInRoom = 6;

        private bool _changingRoom;

        public bool ChangingRoom => _changingRoom;

        /// <summary>
        /// Moves from the current room to the target gallery's room. It requires being in a room,
        /// not already changing rooms, and a target with a different id; because the method is
        /// async void, the exceptions for these cases and for a mid-flight target change surface on
        /// Unity's synchronization context rather than at the caller.
        /// </summary>
        public async void JoinOrCreateSession(Gallery targetGallery, float waitForRoomTimeout)
        {
            if (targetGallery.Id == TargetGallery?.Id)
                throw new Exception("Already in target session!");
            if (_changingRoom)
                throw new Exception("Invalid state::changingRoom");
            if (!PhotonNetwork.InRoom)
                throw new Exception("Invalid state::not in room");
            
            TargetGallery = targetGallery;
            // Captured after the assignment above, so only a later target change aborts this flow.
            var beforeLeaveTargetIndex = targetGalleryChangeIndex;
            _changingRoom = true;
            RoomInfo availableTarget = null;
            try
            {
                _sessionLeaver.LeaveSession();
                ThrowIfTargetGalleryChanged(beforeLeaveTargetIndex);
                // Loops because WaitForRoomInfo also returns on timeout, with no list received.
                while (!_sessionSearcher.RoomInfoAvailable)
                {
                    await _sessionSearcher.WaitForRoomInfo(WAIT_FOR_ROOM_INFO_TIMEOUT);
                    ThrowIfTargetGalleryChanged(beforeLeaveTargetIndex);
                }

                // Rooms are matched by guided session key; SingleOrDefault throws if two rooms
                // share the key.
                var targetGsk = SharedExperiencePhotonExtensions.GetGuidedSessionKey(TargetGallery);

                availableTarget = _sessionSearcher.GetCurrentRoomsInfo()
                    .SingleOrDefault(r => SharedExperiencePhotonExtensions.GetGuidedSessionKey(r) == targetGsk);

                // Up to three further polls, each waiting waitForRoomTimeout plus a random 0 to 1
                // second so clients switching together are less likely to both create a room; with
                // a timeout of 2 that is 2 to 3 seconds per poll, about 6 to 9 seconds at most.
                for (int retries = 0; retries < 3; retries++)
                {
                    // Hack: avoid simultaneous room creation
                    // probably will happen even randomizing the readings of host availability?
                    if (availableTarget == null)
                    {
                        Random.InitState(DateTime.UtcNow.Millisecond);
                        await new WaitForSeconds(Random.value + waitForRoomTimeout);
                        ThrowIfTargetGalleryChanged(beforeLeaveTargetIndex);
                        availableTarget = _sessionSearcher.GetCurrentRoomsInfo()
                            .SingleOrDefault(r => SharedExperiencePhotonExtensions.GetGuidedSessionKey(r) == targetGsk);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Cleared even when a target change aborts the flow by exception, so later room
                // changes are not blocked; in that case the join below does not run.
                _changingRoom = false;
            }
            
            // With no room found, falls through to the regular flow, which may create one;
            // otherwise joins by name and shows the pano stored on that room.
            if (availableTarget == null)
                JoinOrCreateSessionForGallery(TargetGallery);
            else
            {
                _sessionJoiner.JoinSession(availableTarget.Name);
                ContentManager.Instance.LoadPanoById(
                    SharedExperiencePhotonExtensions.GetPanoId(availableTarget));
            }
        }
        
         
        /// <summary>
        /// Regular join path. A null gallery leaves any room; while in a room, the session
        /// controller decides whether the current session serves the gallery and, if not, the room
        /// is left without joining another here.
        /// </summary>
        private async void JoinOrCreateSessionAsync(Gallery gallery)
        {
            //leave only if gallery is null
            if (gallery == null)
            {
                if (PhotonNetwork.InRoom)
                    _sessionLeaver.LeaveSession();
                return;
            }

            string targetGuidedSessionKey = gallery.GetGuidedSessionKey();

            //if still inside a session and is a different gallery
            if (PhotonNetwork.InRoom)
            {
                bool inSession = _sessionController.OnGallerySelected(gallery);
                if (!inSession)
                    _sessionLeaver.LeaveSession();
                return;
            }

            // Only one caller waits for room info at a time; other calls in the meantime are
            // picked up by that caller once the wait ends.
            if (_awaitingForRoomInfo)
            {
                return;
            }
            _awaitingForRoomInfo = true;
            // If the target changed during the wait, the flow restarts for the newest target
            // instead of continuing with this one.
            var changeIndex = targetGalleryChangeIndex;
            await _sessionSearcher.WaitForRoomInfo(WAIT_FOR_ROOM_INFO_TIMEOUT);
            _awaitingForRoomInfo = false;
            if (changeIndex != targetGalleryChangeIndex)
            {
                JoinOrCreateSessionAsync(TargetGallery);
                return;
            }

            while (_sessionSearcher.RoomInfoAvailable == false)
            {
                // Gives up if the client left the lobby while waiting; DisconnectFromServer
                // re-arms the lobby monitor when still connected.
                if (NetStateManager.CurrentStateType != NetStateType.InLobby)
                {
                    DisconnectFromServer();
                    return;
                }

                await _sessionSearcher.WaitForRoomInfo(WAIT_FOR_ROOM_INFO_TIMEOUT);
                ThrowIfTargetGalleryChanged(changeIndex);
            }

            // With an empty key the search matches by gallery id, otherwise by guided session key.
            var availableSession = _sessionSearcher.GetAvailableSessionForGallery(TargetGallery.Id, targetGuidedSessionKey);

            if (availableSession == null)
            {
                // Precedence: the gallery's forced mode, then Sticky if the one-shot flag is set,
                // else FreeRoam.
                var followMode =TargetGallery.ForcedFollowMode ?? (HaxedStickyFollowOnNextCreateRoom ? FollowMode.Sticky : FollowMode.FreeRoam);
                // If a pano of the target gallery is already on screen, the room is created on
                // that pano and only the HUD is hidden; otherwise it is created on the landing
                // pano, which is then loaded.
                if (ContentManager.Instance.ViewedPano!=null && TargetGallery.Id == ContentManager.Instance.ViewedPano.ParentId)
                {
                    _sessionCreator.CreateSession(TargetGallery.Id, ContentManager.Instance.ViewedPano.Id,
                        targetGuidedSessionKey, followMode);
                    HUDController.Instance.HideHUD();
                }
                else
                {
                    _sessionCreator.CreateSession(TargetGallery.Id, TargetGallery.LandingPanoramic.Id, targetGuidedSessionKey, followMode);
                    ContentManager.Instance.LoadPanoramic(TargetGallery.LandingPanoramic, true);
                }
            }
            else
            {
                _sessionJoiner.JoinSession(availableSession.Name);
                // In FreeRoam rooms the joiner keeps its current pano of that gallery or goes to
                // the landing pano; other modes load the room's pano so the joiner sees what the
                // room shows.
                if (availableSession.GetFollowMode() == FollowMode.FreeRoam)
                {
                    if (ContentManager.Instance.ViewedPano != null && TargetGallery.Id == ContentManager.Instance.ViewedPano.ParentId)
                    {
                        HUDController.Instance.HideHUD();
                    } 
                    else 
                    ContentManager.Instance.LoadPanoramic(TargetGallery.LandingPanoramic, true);
                }
                else
                {
                    var targetPanoId = availableSession.GetPanoId();
                    ContentManager.Instance.LoadPanoById(targetPanoId);
                }
            }

            HaxedStickyFollowOnNextCreateRoom = false;
        }

        /// <summary>
        /// Only records the target; OnSessionConnectionRequirementsMet then uses it instead of the
        /// selected gallery.
        /// </summary>
        public void SetTargetGalleryDuringOffline(Gallery gallery)
        {
            TargetGallery = gallery;
        }

        public void JoinOrCreateSessionForGallery(Gallery gallery)
        {
            // Assigning only on a new reference keeps the change counter steady when the current
            // target is passed again, so an in-flight wait is not restarted.
            if (TargetGallery != gallery)
            {
                TargetGallery = gallery;
            }
            JoinOrCreateSessionAsync(TargetGallery);
        }

        /// <summary>
        /// Forwards Photon's room list to the searcher, which also wakes any pending
        /// WaitForRoomInfo.
        /// </summary>
        public void UpdateCachedRoomList(List<RoomInfo> rooms)
        {
            _sessionSearcher.OnReceivedRoomListUpdate(rooms);
        }

        private void JoinOrCreateSession()
        {
            JoinOrCreateSessionForGallery(TargetGallery);
        }

        private void ThrowIfTargetGalleryChanged(int expectedChangeIndex)
        {
            // Aborts the calling async flow; the room-change flows rely on this to stop once a
            // newer target is set.
            if (expectedChangeIndex != targetGalleryChangeIndex)
                throw new System.Exception("Changed target gallery during changing room!");
        }

        /// <summary>
        /// Retries join-or-create for the current target.
        /// </summary>
        public void HandleSeatCollision()
        {
            JoinOrCreateSession();
        }

        /// <summary>
        /// Turns the dev setting off and disconnects if connected; EnableSharedExperience mirrors
        /// it and connects to a fixed region only when offline.
        /// </summary>
        public static void DisableSharedExperience()
        {
            JaltaTec.Settings.SettingsManager.CurrentDevSettings.SharedExperienceEnabled = false;
            if (PhotonNetwork.IsConnected)
            {
                PhotonNetwork.Disconnect();
            }
        }

        public static void EnableSharedExperience()
        {
            JaltaTec.Settings.SettingsManager.CurrentDevSettings.SharedExperienceEnabled = true;
            if (!PhotonNetwork.IsConnected)
            {
                PhotonNetwork.ConnectToRegion("Eu");
            }
        }
    }
}

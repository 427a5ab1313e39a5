/*
 * Runs the presenter side of a shared panorama session. ActivateModule hooks the pano-selection
 * and pano-change-request events and marks the local player as presenter unless the room is in
 * free roam. It then starts two coroutines: one re-broadcasts the current pano and video time
 * every 1.5 s, and the other raises the host's look latitude and longitude as an event every 0.1
 * s. DeactivateModule unhooks the events, clears the presenter flag and halts both coroutines.
 * Room and player callbacks record session length and peak user count for analytics, and
 * subclasses supply the head rotation and look coordinates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon;
using ExitGames.Client.Photon;
using Photon.Pun;
using CurvedUI;
using Photon.Voice.Unity;
using Photon.Voice.PUN;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JaltaTec.Pano;
using Photon.Voice;
using ExitGames.Client.Photon.StructWrapping;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Player = Photon.Realtime.Player;
using static Networking.SessionControllerBase;

namespace Networking
{
    /// <summary>
    /// Concrete subclasses only supply GetHeadRotation and GetLookLatLonCoordinates, and may
    /// override CanPlayerJoin; the module type is sealed as Host.
    /// </summary>
    public abstract class SessionControllerHostModule<T> : SessionControllerModule<T>, ISessionControllerHostModule<T> where T : SessionControllerBase, new()
    {

        /// <summary>
        /// Handles to the running coroutines, kept so the Stop methods halt the same enumerator
        /// that was started; null until the matching Start call.
        /// </summary>
        protected IEnumerator m_panoSyncCoroutine;
        protected IEnumerator m_headTrackingSyncCoroutine;

        /// <summary>
        /// A single WaitForSeconds instance is reused on every pass of the pano sync loop and sets
        /// its 1.5 s period.
        /// </summary>
        protected WaitForSeconds m_panoSyncDelay = new WaitForSeconds(1.5f);

        /// <summary>
        /// Time.time at OnJoinedRoom; OnLeftRoom subtracts it to get the session length in seconds.
        /// </summary>
        private float _sessionTime;
        /// <summary>
        /// Both counts start at 1 for the host itself. Example: two players join (current 3, peak
        /// 3), then one leaves (current 2); the peak stays 3, and that is the value OnLeftRoom
        /// reports.
        /// </summary>
        private int _maxUsersConnected = 1;
        private int _numCurrentUsers = 1;

        public sealed override SessionControllerModuleType Type => SessionControllerModuleType.Host;

        public override void ActivateModule()
        {
            ContentManager.E_PanoSelected += HandlePanoSelected; // this pano will be set by the host 
            NetClient.E_ChangePanoRequestReceived +=
                HandleChangePanoRequest; // a pano change request is set if a client chooses another pano when the host is not in the room

            // The presenter flag is set only when the follow mode is not FreeRoam; in free roam no
            // presenter property is written here.
            if (PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam) SetPresenterModeCustomProperty(true);

            LockLocalContent();
            StartPeriodicalPanoSync();
            StartHeadTrackingSync();

        }

        /// <summary>
        /// Returns true only when the gallery's guided-session key equals the room's; in that case
        /// the room gets the new gallery id and the landing pano loads locally. A null or empty key
        /// returns false at once. On a mismatch in Sticky mode, the other players receive a
        /// ChangeRoom RPC with the gallery id and the next created room is flagged for sticky
        /// follow, but the result is still false.
        /// </summary>
        public override bool OnGallerySelected(Gallery gallery)
        {
            string galleryKey = gallery.GetGuidedSessionKey();
            if (galleryKey.IsNullOrEmpty()) return false;

            if (PhotonNetwork.CurrentRoom.GetGuidedSessionKey() == galleryKey)
            {
                var roomProperties = PhotonNetwork.CurrentRoom;
                var props = new Hashtable();
                props.Add(GalleryIdParamKey, gallery.Id);
                roomProperties.SetCustomProperties(props);
                ContentManager.Instance.LoadPanoramic(gallery.LandingPanoramic);
                return true;
            }

            if (PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.Sticky)
            {
                RootSessionController.PhotonView.RPC("ChangeRoom", RpcTarget.Others, gallery.Id);
                SessionManager.HaxedStickyFollowOnNextCreateRoom = true;
            }

            return false;
        }

        public override void DeactivateModule()
        {
            // Teardown mirrors ActivateModule; halting the coroutines relies on the handles stored
            // by the Start methods.
            ContentManager.E_PanoSelected -= HandlePanoSelected;
            NetClient.E_ChangePanoRequestReceived -= HandleChangePanoRequest;
            SetPresenterModeCustomProperty(false);
            UnlockLocalContent();
            StopPeriodicalPanoSync();
            StopHeadTrackingSync();
        }

        /// <summary>
        /// Writes Sticky into the room and drops the local presenter flag before handing master
        /// client to the given player, so the room stays in sticky follow under the new master.
        /// </summary>
        public void PassMasterClientStatus(Player player)
        {

            // retain sticky mode if we passMasterClient
            var roomProperties = PhotonNetwork.CurrentRoom;
            var props = new Hashtable();
            props.Add(FollowModeKey, FollowMode.Sticky);
            roomProperties.SetCustomProperties(props);

            SetPresenterModeCustomProperty(false);

            PhotonNetwork.SetMasterClient(player);
        }

        /// <summary>
        /// Counterpart of PassMasterClientStatus for the player taking over: it forces Sticky, sets
        /// the presenter flag, notifies the session controller and logs presenter mode with the
        /// selected gallery and pano ids.
        /// </summary>
        public override void TakeoverSession()
        {
            // retain sticky mode if we takeover the room
            var roomProperties = PhotonNetwork.CurrentRoom;
            var props = new Hashtable();
            props.Add(FollowModeKey, FollowMode.Sticky);
            roomProperties.SetCustomProperties(props);

            SetPresenterModeCustomProperty(true);
            SessionManager._sessionController.OnMasterAcquiredPresenter();
            KafkaAPI.LogEvent(new KafkaEvents.PresenterModeEnabled(ContentManager.Instance.SelectedGallery.Id, ContentManager.Instance.SelectedPanoramic.Id));
        }

        /// <summary>System event "pano change".</summary>
        private void HandleChangePanoRequest(EventData eventData)
        {
            // A request without a "pano" entry, or with an id not found in the content library, is
            // ignored. Otherwise the pano goes through the same handler as a local selection and
            // is then loaded by id.
            Hashtable content = (Hashtable) eventData.CustomData;
            if (!content.ContainsKey("pano")) return;
            // there is a user which called a pano change request
            var requestedPanoId = (string) content["pano"];
            if (ContentManager.Instance.TryGetPanoFromLibrary(requestedPanoId, out PanoramicContent requestedPano))
            {
                HandlePanoSelected(requestedPano);
                ContentManager.Instance.LoadPanoById(requestedPano.Id);
            }
        }
        
        /// <summary>
        /// Logs the session start with this app's identifier and device model, plus the room's pano
        /// and gallery ids, then stamps the start time for OnLeftRoom.
        /// </summary>
        public override void OnJoinedRoom()
        {

            var analyticsEvent = "SharedSessionStarted";
            var eventParameters = new Dictionary<string, object>()
            {
                { "HostPlatform" , Application.identifier },
                { "HostDevice" , SystemInfo.deviceModel }
            };

            AnalyticsLogger.LogEvent(analyticsEvent, eventParameters);
            KafkaAPI.LogEvent(new KafkaEvents.SharedExperienceStart(PhotonNetwork.CurrentRoom.GetPanoId(), PhotonNetwork.CurrentRoom.GetGalleryId()));

            _sessionTime = Time.time;
            base.OnJoinedRoom();
        }

        public override void OnLeftRoom()
        {
            // A host that leaves while still flagged as presenter gets the reconnect flag on both
            // the PUN and voice clients before the end-of-session analytics are sent.
            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(PresenterModeKey)) //Add property so host can reconnect with presenter property
            {
                AddReconnectPresenter();
            }

            float sessionLength = Time.time - _sessionTime;
            var sessionAnalyticsEvent = "SharedSessionEnded";
            var sessionStopParameters = new Dictionary<string, object>()
            {
                { "MaxUsers" , _maxUsersConnected },
                { "SessionTime" , sessionLength}
            };
            AnalyticsLogger.LogEvent(sessionAnalyticsEvent, sessionStopParameters);
            KafkaAPI.LogEvent(new KafkaEvents.SharedSessionEnded(_maxUsersConnected, sessionLength));

            base.OnLeftRoom();
        }

        /// <summary>
        /// Only players accepted by CanPlayerJoin reach the base handler, get an immediate pano
        /// sync and count toward the user totals. The immediate sync means the newcomer does not
        /// have to wait up to 1.5 s for the periodic one.
        /// </summary>
        public sealed override void OnPlayerEnteredRoom(Player player)
        {
            player.GetVRDeviceModel();

            if (CanPlayerJoin(player))
            {
                base.OnPlayerEnteredRoom(player);

                SyncCurrentlyViewedPano();

                _numCurrentUsers++;
                if (_numCurrentUsers > _maxUsersConnected) _maxUsersConnected = _numCurrentUsers;
            }
        }

        /// <summary>
        /// Override point for admission rules; the default admits every player.
        /// </summary>
        public virtual bool CanPlayerJoin(Player newPlayer)
        {
            return true;
        }

        public sealed override void OnPlayerLeftRoom(Player otherPlayer)
        {
            _numCurrentUsers--;
            base.OnPlayerLeftRoom(otherPlayer);
        }

        private void LockLocalContent()
        {
        }

        private void UnlockLocalContent()
        {
        }

        private void StartPeriodicalPanoSync()
        {
            m_panoSyncCoroutine = GetPanoSyncCoroutine();
            Coroutiner.RunCoroutine(m_panoSyncCoroutine);
        }

        private void StopPeriodicalPanoSync()
        {
            // The null check covers a deactivation that happens before the sync was ever started.
            if (m_panoSyncCoroutine != null) Coroutiner.HaltCoroutine(m_panoSyncCoroutine);
        }

        private void StartHeadTrackingSync()
        {
            m_headTrackingSyncCoroutine = HeadRotationSync(0.1f);
            Coroutiner.RunCoroutine(m_headTrackingSyncCoroutine);
        }

        private void StopHeadTrackingSync()
        {
            if (m_headTrackingSyncCoroutine != null) Coroutiner.HaltCoroutine(m_headTrackingSyncCoroutine);
        }

        private IEnumerator GetPanoSyncCoroutine()
        {
            // The loop ends on its own once the client is no longer in a room. Each pass waits
            // first, then skips the sync while a pano is still being loaded into memory.
            while (PhotonNetwork.InRoom)
            {
                yield return m_panoSyncDelay;
                if (!ContentManager.Instance.IsPanoLoadingIntoMemory) SyncCurrentlyViewedPano();
            }

            yield break;
        }

        protected void SyncCurrentlyViewedPano()
        {
            // Nothing is sent in free roam. Otherwise the video time is written into the room
            // properties ahead of the LoadPano RPC to the other players, and the SyncPano event
            // carrying the pano id is raised only when other players are present.
            if (PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.FreeRoam) return;

            var panoramic = ContentManager.Instance.SelectedPanoramic;
            var hostPanoId = PhotonNetwork.LocalPlayer.GetPanoId();

            WriteVideoTimeIntoRoom();
            RootSessionController.PhotonView.RPC("LoadPano", RpcTarget.Others, panoramic.Id);

            if (NetClient.IsInRoomWithPlayers && PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
            {
                m_panoLoadEventData[PANO_LOAD_ID_KEY] = panoramic.Id;
                NetClient.RaiseEvent(NetClient.Event.SyncPano, m_panoLoadEventData);
            }
        }
        /// <summary>
        /// The head rotation is written after whatever the base writes, so readers must consume
        /// values in the same order. Any exception is printed to the console and rethrown.
        /// </summary>
        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            base.OnPhotonSerializeView(stream, info);

            if (stream.IsWriting)
            {
                try
                {
                    stream.SendNext(GetHeadRotation());
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    throw;
                }
            }
        }

        protected abstract Quaternion GetHeadRotation();
        /// <summary>
        /// HeadRotationSync sends x as longitude and y as latitude.
        /// </summary>
        protected abstract Vector2 GetLookLatLonCoordinates();

        /// <summary>
        /// Never finishes on its own; only StopHeadTrackingSync ends it. Each pass sends the look
        /// coordinates when other players are present and the room is not in free roam, then waits
        /// interval seconds, so 0.1 gives about ten events a second.
        /// </summary>
        private IEnumerator HeadRotationSync(float interval)
        {
            YieldInstruction yld = new WaitForSeconds(interval);

            while (true)
            {
                if (NetClient.IsInRoomWithPlayers && PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
                {
                    // -- new version as event, because if photon events IDs overlap,
                    // RPC calls will trigger native lazy methods
                    Vector2 coordinatesLatLong = GetLookLatLonCoordinates();
                    m_headRotationEventData[HEAD_ROTATION_LATITUDE_KEY] = coordinatesLatLong.y;
                    m_headRotationEventData[HEAD_ROTATION_LONGITUDE_KEY] = coordinatesLatLong.x;
                    NetClient.RaiseEvent(NetClient.Event.HostHeadRotation, m_headRotationEventData);
                }

                yield return yld;
            }
        }
        
        /// <summary>
        /// true is stored as true and false as null, which Photon treats as deleting the property.
        /// The same value is set on the voice client's player unless the app is quitting.
        /// </summary>
        private void SetPresenterModeCustomProperty(bool modeEnabled)
        {

            bool? roomPresenter = modeEnabled ? true : (bool?)null;
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable() { { PresenterModeKey, roomPresenter } });
            if (!ConnectionHandler.AppQuits)
            {
                PhotonVoiceNetwork.Instance.Client.LocalPlayer.SetCustomProperties(new Hashtable() { { PresenterModeKey, roomPresenter } });
            }
        }

        /// <summary>
        /// Returns 0 when the selected pano is not a VideoPano; otherwise returns the player's
        /// current time from GetCurrentTimeFrames.
        /// </summary>
        public float GetVidTime()
        {
            VideoPano vid = ContentManager.Instance.SelectedPanoramic as VideoPano;
            if (vid == null)
                return 0;

            return vid.Player.Control.GetCurrentTimeFrames();
        }
        /// <summary>
        /// Stores the current video time under VideoTimeKey in the room properties; this runs on
        /// every pano sync.
        /// </summary>
        public void WriteVideoTimeIntoRoom()
        {
            float time = GetVidTime();
            var roomProperties = PhotonNetwork.CurrentRoom;
            var props = new Hashtable();
            props.Add(VideoTimeKey, time);
            roomProperties.SetCustomProperties(props);
        }

        /// <summary>
        /// Marks the local player with ReconnectPresenterKey on the PUN client and, unless the app
        /// is quitting, on the voice client too.
        /// </summary>
        public void AddReconnectPresenter()
        {
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable() { { ReconnectPresenterKey, true } });
            if (!ConnectionHandler.AppQuits)
            {
                PhotonVoiceNetwork.Instance.Client.LocalPlayer.SetCustomProperties(new Hashtable() { { ReconnectPresenterKey, true } });
            }
        }
    }
}

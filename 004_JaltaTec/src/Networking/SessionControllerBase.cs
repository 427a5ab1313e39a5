/*
 * Runs the voice-chat and room-state side of a shared Photon session. A subclass calls Initialize
 * with its PhotonView, and Initialize must come before a room is joined because joining spawns the
 * voice prefab it loads. Photon then drives the IInRoomCallbacks members. Joining shows the mic
 * button and spawns a networked voice object. Toggling voice turns the recorder on or off and sets
 * or clears a "VoIP_sending" player property. Each change to the player list or to that property
 * rescans every player, and a flip in the shared talking state mutes or restores background music
 * and video. Selecting a pano publishes its id, and on the master client also its landing angle.
 */
using System;
using System.Collections;
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.Settings;
using JaltaTec.UI.BurgerMenu;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using Photon.Pun;
using Photon.Realtime;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using UnityEngine;
using UnityEngine.Scripting;

namespace Networking
{
    /// <summary>
    /// Preserve keeps Unity's code stripping from removing the type. Awake registers the instance
    /// with Photon so the callbacks below receive room events, and OnDestroy removes that
    /// registration.
    /// </summary>
    [Preserve]
    public abstract class SessionControllerBase : IInRoomCallbacks
    {
        public static readonly int SharedExperienceVersionCode = 3;

        /// <summary>
        /// These are key names for Photon room and player custom properties. The getters in
        /// SharedExperiencePhotonExtensions read values stored under them.
        /// </summary>
        public static readonly string GalleryIdParamKey = "galleryId";
        public static readonly string GuidedSessionKey = "guidedSession";

        public static readonly string PanoIdKey = "panoId";
        public static readonly string FollowModeKey = "followMode";
        /// <summary>
        /// Set to true only at the end of VoipEnableAsync. DisableVoip clears it first, before any
        /// step that could throw.
        /// </summary>
        public bool m_voipEnabled { get; protected set; } = false;
        /// <summary>
        /// Static and shared by all instances. It is true when at least one player in the room has
        /// "VoIP_sending" in its custom properties, as last found by CheckIfAnyoneIsTalking.
        /// </summary>
        public static bool IsAnyoneTalking { get; protected set; } = false;

        public static readonly string PresenterModeKey = "presenterMode";

        public static readonly string VideoTimeKey = "videoTime";
        public static readonly string ReconnectPresenterKey = "ReconnectPresenter";
        public static readonly string LandingAngleKey = "LandingAngle";
        public float? CurrentLandingAngleOverride = null;

        /// <summary>
        /// Found in the scene by Initialize. It is refreshed whenever the master client's
        /// properties change.
        /// </summary>
        public TempTakeoverButton _tempTakeoverButton;

        protected MarkController m_markController;
        protected GameObject m_voipPrefab;
        protected GameObject m_voipInstance;
        protected AudioClip m_voipOnClip;
        protected AudioClip m_voipOffClip;
        protected AudioSource m_audio;

        protected PhotonView _photonView;

        /// <summary>
        /// Lets Initialize run once per instance. Later calls return false and change nothing.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Raised by CheckIfAnyoneIsTalking only when IsAnyoneTalking flips. Initialize subscribes
        /// the volume handler, and being static, the handler list is shared by all instances.
        /// </summary>
        private static Action E_RoomVoIPStateChanged;

        /// <summary>
        /// Holds the most recently initialized controller.
        /// </summary>
        public static SessionControllerBase Instance;

        /// <summary>
        /// Left to each subclass. The protected PlaceMark helpers forward to the MarkController
        /// found in Initialize.
        /// </summary>
        public abstract void HandleMarkPlacement();

        /// <summary>
        /// Turns voice off if it is on, otherwise tries to turn it on. Does nothing while the app
        /// is quitting.
        /// </summary>
        public void ToggleVoip()
        {
            if (ConnectionHandler.AppQuits)
            {
                return;
            }

            if (m_voipEnabled)
            {
                DisableVoip();
                // One second after voice goes off, the voice assistant restarts, but only if its
                // setting is still enabled.
                Coroutiner.InvokeDelayed(1, () =>
                {
                    if (SettingsManager.CurrentUserSettings.VAEnabled)
                    {
                        VARadialButton.VoiceAssistant.StartAssistant();
                    }
                });
                return;
            }

            // Without a headset, voice is refused and the user sees a toast instead.
            if (!HeadsetDetector.Instance.IsHeadsetPlugged)
            {
                GlobalToastPoster.Post("Please connect a headset");
                return;
            }

            // The assistant is stopped first, and voice comes up one second later, once the
            // microphone is free. Its setting is kept, so that it comes back when voice goes off.
            bool vaEnabled = SettingsManager.CurrentUserSettings.VAEnabled;
            VARadialButton.VoiceAssistant.StopAssistant();
            SettingsManager.CurrentUserSettings.VAEnabled = vaEnabled;
            Coroutiner.InvokeDelayed(1, () => EnableVoip());
        }

        protected void PlaceMark()
        {
            m_markController.PlaceMark();
        }

        protected void PlaceMarkAt(Vector3 position)
        {
            m_markController.PlaceMarkAt(position);
        }

        /// <summary>
        /// Also runs when a headset is unplugged (see Start). Any exception in the body is
        /// swallowed, which skips the remaining steps but leaves the flag false.
        /// </summary>
        public void DisableVoip()
        {
            m_voipEnabled = false;

            try
            {
                // RecorderInUse can be null. In that case only the sound, property and menu steps
                // run.
                var recorder = m_voipInstance.GetComponent<PhotonVoiceView>().RecorderInUse;
                if (recorder != null)
                {
                    recorder.enabled = false;
                    recorder.TransmitEnabled = false;
                }

                m_audio.clip = m_voipOffClip;
                m_audio.Play();

                var hashtable = new PhotonHashtable();
                // Setting the property to null deletes it from the player. Other clients then see
                // the key change in OnPlayerPropertiesUpdate.
                hashtable.Add("VoIP_sending", null);
                PhotonNetwork.SetPlayerCustomProperties(hashtable);
                KafkaAPI.LogEvent(new KafkaEvents.VoipToggle(false));
                VoIPRadialButton.E_VoipStateChanged?.InvokeIfNotNull(false);

                BurgerMenuController.Instance.SetButtonIconState("toggleMic", false);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Checks the headset again because the plug state can change during ToggleVoip's
        /// one-second delay, and because SetupVoip calls this directly.
        /// </summary>
        public void EnableVoip()
        {
            if (!HeadsetDetector.Instance.IsHeadsetPlugged)
            {
                GlobalToastPoster.Post("Please connect a headset");
                return;
            }

            Coroutiner.RunCoroutine(VoipEnableAsync());
        }

        /// <summary>
        /// Yields one frame at a time until the voice client reports Joined. m_voipEnabled is set
        /// only after the recorder, sound, property and event steps succeed, so an exception leaves
        /// it false.
        /// </summary>
        private IEnumerator VoipEnableAsync()
        {
            while (PhotonVoiceNetwork.Instance.ClientState != ClientState.Joined)
            {
                yield return null;
            }

            try
            {
                // Adds a Recorder if the spawned voice object has none.
                var recorder = m_voipInstance.GetOrAddComponent<Recorder>();

                recorder.enabled = true;
                recorder.TransmitEnabled = true;
                m_audio.clip = m_voipOnClip;
                m_audio.Play();

                var hashtable = new PhotonHashtable();
                // Any value marks the player as talking, because CheckIfAnyoneIsTalking only tests
                // whether the key is present.
                hashtable.Add("VoIP_sending", 1);
                PhotonNetwork.SetPlayerCustomProperties(hashtable);
                VoIPRadialButton.E_VoipStateChanged?.InvokeIfNotNull(true);
                m_voipEnabled = true;
                KafkaAPI.LogEvent(new KafkaEvents.VoipToggle(true));

                BurgerMenuController.Instance.SetButtonIconState("toggleMic", true);
            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Resets the shared talking flag, spawns the "VoIP" prefab by name through
        /// PhotonNetwork.Instantiate, and shows the mic button. If TeardownVoip found voice on at
        /// the last leave, voice is re-enabled here without ToggleVoip's one-second wait.
        /// </summary>
        private void SetupVoip()
        {
            IsAnyoneTalking = false;
            m_voipInstance = PhotonNetwork.Instantiate(m_voipPrefab.name, Vector3.zero, Quaternion.identity);

            BurgerMenuController.Instance.SetButtonVisibility("toggleMic", true);

            if (shouldReconnectToVoip)
            {
                shouldReconnectToVoip = false;
                // Reports the assistant as off to its listeners before voice comes back on.
                VARadialButton.E_VAStateChanged?.InvokeIfNotNull(false);
                EnableVoip();
            }
        }

        /// <summary>
        /// Carries the voice-on state from TeardownVoip to the next SetupVoip.
        /// </summary>
        private bool shouldReconnectToVoip;

        /// <summary>
        /// If voice is on, it is toggled off (which also schedules the assistant restart) and
        /// marked for reconnection. While quitting, ToggleVoip returns at once, so voice is only
        /// marked. The voice object is then destroyed, and the mic button is hidden unless the app
        /// is quitting.
        /// </summary>
        private void TeardownVoip()
        {
            if (m_voipEnabled)
            {
                shouldReconnectToVoip = true;
                ToggleVoip();
            }

            UnityEngine.Object.Destroy(m_voipInstance);

            if (!ConnectionHandler.AppQuits)
            {
                BurgerMenuController.Instance.SetButtonVisibility("toggleMic", false);
            }
        }

        /// <summary>
        /// Captures the PhotonView, finds scene objects, and loads the voice prefab and on/off
        /// clips from Resources. It also creates a non-looping speaker and hooks the voice button
        /// and the room talking event. Returns true only on the first call, so overrides can use
        /// the result to skip their own setup.
        /// </summary>
        public virtual bool Initialize(PhotonView photonView)
        {
            if (_initialized)
            {
                return false;
            }

            _initialized = true;
            Instance = this;
            _photonView = photonView;

            m_markController = UnityEngine.Object.FindObjectOfType<MarkController>();
            m_voipPrefab = Resources.Load<GameObject>("VoIP");
            _tempTakeoverButton = UnityEngine.Object.FindObjectOfType<TempTakeoverButton>();
            m_voipOnClip = Resources.Load<AudioClip>("voipOnClip");
            m_voipOffClip = Resources.Load<AudioClip>("voipOffClip");
            m_audio = new GameObject("SharedExperienceSpeaker").AddComponent<AudioSource>();
            m_audio.playOnAwake = false;
            m_audio.loop = false;

            VoIPButton.E_OnButtonClicked += ToggleVoip;
            // When anyone is talking, background music and video drop to silence. When nobody is,
            // they return to full level.
            E_RoomVoIPStateChanged += () => { SetBgmAndVideoVolume(IsAnyoneTalking); };

            return true;
        }

        [Preserve]
        public void Awake()
        {
            // Registers this object for the Photon callbacks implemented below.
            PhotonNetwork.AddCallbackTarget(this);
        }

        /// <summary>
        /// Multiplier 0 silences music and video, and 1 restores them. MutedForVoip on the music
        /// player follows the same flag.
        /// </summary>
        private void SetBgmAndVideoVolume(bool tuneDown)
        {
            if (ConnectionHandler.AppQuits)
            {
                return;
            }

            if (tuneDown)
            {
                BgmPlayer.Instance.MutedForVoip = true;
                BgmPlayer.SetVolumeMultiplier(0);
                ContentManager.Instance.SetVideoVolumeMultiplier(0);
            }
            else
            {
                BgmPlayer.Instance.MutedForVoip = false;
                ContentManager.Instance.SetVideoVolumeMultiplier(1);
                BgmPlayer.SetVolumeMultiplier(1);
            }
        }


        /// <summary>
        /// Hooks headset unplug to DisableVoip and hooks pano selection. The mic and presenter
        /// buttons stay hidden until OnJoinedRoom shows them.
        /// </summary>
        public virtual void Start()
        {
            HeadsetDetector.Instance.E_HeadsetUnplugged += DisableVoip;
            ContentManager.E_PanoSelected += OnPanoSelected;

            // Needed for crosstour to be rehooked up to changes in current pano.
            OnPanoSelected(ContentManager.Instance.SelectedPanoramic);

            // Button setup is skipped when no burger menu instance exists.
            if (!BurgerMenuController.Instance.IsNull())
            {
                BurgerMenuController.Instance.SetButtonVisibility("toggleMic", false);
                BurgerMenuController.Instance.SetButtonIconState("toggleMic", false);
                BurgerMenuController.Instance.SetButtonVisibility("takePresenter", false);
            }

        }

        /// <summary>
        /// Every client publishes its current pano id on its own player properties. Only the master
        /// client also writes the room's landing angle.
        /// </summary>
        protected virtual void OnPanoSelected(PanoramicContent panoramic)
        {
            // PhotonNetwork silently fails if the current room isn't synced.
            if (PhotonNetwork.LocalPlayer != null && panoramic != null)
            {
                if (PhotonNetwork.LocalPlayer.IsMasterClient)
                {
                    // Example: a pano with IsAngleSet and angle 90 publishes 90. If
                    // OverridePanoLandingAngle is also true, the override value replaces it. With
                    // neither, null is written, which removes the key, so GetLandingAngleOverride
                    // returns null.
                    float? landingAngle = null;
                    if (panoramic.IsAngleSet)
                    {
                        landingAngle = panoramic.PanoLandingAngle;
                    }

                    if (panoramic.OverridePanoLandingAngle)
                    {
                        landingAngle = panoramic.GetLandingAngleOverride();
                    }
                    
                    if (landingAngle == null)
                    {
                        PhotonNetwork.CurrentRoom.SetCustomProperties(new PhotonHashtable { { LandingAngleKey, null } }); // Calls OnRoomPropertiesUpdate
                    }
                    else
                    {
                        PhotonNetwork.CurrentRoom.SetCustomProperties(new PhotonHashtable { { LandingAngleKey, landingAngle } }); // Calls OnRoomPropertiesUpdate
                    }
                }

                PhotonNetwork.LocalPlayer.SetCustomProperties(new PhotonHashtable { { PanoIdKey, panoramic.Id } }); // Calls player.OnPlayerPropertiesUpdate
            }
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// Undoes the Awake and Start subscriptions. The headset detector is touched only if an
        /// instance still exists.
        /// </summary>
        public virtual void OnDestroy()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
            if (HeadsetDetector.HasInstance)
            {
                HeadsetDetector.Instance.E_HeadsetUnplugged -= DisableVoip;
            }
            ContentManager.E_PanoSelected -= OnPanoSelected;
        }

        /// <summary>
        /// Spawns voice, hides the HUD, takes the talking state from players already present, and
        /// shows the presenter button.
        /// </summary>
        public virtual void OnJoinedRoom()
        {
            SetupVoip();

            HUDController.Instance.HideHUD();
            CheckIfAnyoneIsTalking();

            BurgerMenuController.Instance.SetButtonIconState("takePresenter", true);
            BurgerMenuController.Instance.SetButtonVisibility("takePresenter", true);
        }

        /// <summary>
        /// Tears voice down and recomputes the talking state from the remaining player list. Button
        /// changes are skipped while the app quits.
        /// </summary>
        public virtual void OnLeftRoom()
        {           
            TeardownVoip();
            CheckIfAnyoneIsTalking();
            CheckIfAnyoneIsTalking();

            if (ConnectionHandler.AppQuits)
            {
                return;
            }

            BurgerMenuController.Instance.SetButtonIconState("takePresenter", false);
            BurgerMenuController.Instance.SetButtonVisibility("takePresenter", false);
        }
        
        /// <summary>
        /// Entering or leaving players change the list that is scanned for "VoIP_sending".
        /// </summary>
        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
            CheckIfAnyoneIsTalking();
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
            CheckIfAnyoneIsTalking();
        }
        
        public void OnRoomPropertiesUpdate(PhotonHashtable propertiesThatChanged)
        {
            /*
             * This is mostly just here to ensure props changed by other clients don't get applied to the room client side
             * and then subsequently attempted to be sent back via PhotonNetwork.CurrentRoom.SynchronizeProperties() hence the blank code.
             */
        }
        
        /// <summary>
        /// Rescans the talking state only when the changed set includes the voice key. Any property
        /// change on the master client refreshes the takeover button and the presenter icon.
        /// </summary>
        public virtual void OnPlayerPropertiesUpdate(Player player, PhotonHashtable props)
        {
            if (props != null && props.ContainsKey("VoIP_sending"))
            {
                CheckIfAnyoneIsTalking();
            }

            if (!player.IsNull() && player.IsMasterClient)
            {
                _tempTakeoverButton.RefreshVisibility();
                RefreshPresenterIcon();
            }
        }

        public void OnMasterClientSwitched(Player newMasterClient)
        {
            RefreshPresenterIcon();
        }

        /// <summary>
        /// The icon state is the inverse of presenter status. It is true when the local player is
        /// not presenter or is not in a room.
        /// </summary>
        public void RefreshPresenterIcon()
        {
            var isPresenter = IsPresenter() && PhotonNetwork.InRoom;
            BurgerMenuController.Instance.SetButtonIconState("takePresenter", !isPresenter);
        }
        
        /// <summary>
        /// Scans PlayerList, local player included, and stops at the first player with the key. The
        /// event fires only on a change. Example: if one of two players holds the key and
        /// IsAnyoneTalking is already true, nothing is raised.
        /// </summary>
        private void CheckIfAnyoneIsTalking()
        {
            var isSomeoneTalking = false;

            for (var i = 0; i < PhotonNetwork.PlayerList.Length; i++)
            {
                if (PhotonNetwork.PlayerList[i].CustomProperties.ContainsKey("VoIP_sending"))
                {
                    isSomeoneTalking = true;
                    break;
                }
            }

            if (IsAnyoneTalking != isSomeoneTalking)
            {
                IsAnyoneTalking = isSomeoneTalking;
                E_RoomVoIPStateChanged?.InvokeIfNotNull();
            }
        }

        public virtual void OnSerializationUpdate()
        {
        }

        /// <summary>
        /// A missing or null presenterMode property counts as not presenter. Otherwise the stored
        /// value must be a boxed bool.
        /// </summary>
        public static bool IsPresenter()
        {
            object presenterModeObj;

            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue(PresenterModeKey, out presenterModeObj);

            return presenterModeObj != null && (bool) presenterModeObj;
        }
    }
}

using System.IO;
using System.Linq;
using EngineHost;
using ExitGames.Client.Photon;
using JaltaTec;
using JaltaTec.Pano;
using Networking;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>
    /// Multi-user tour session, voice chat and voice assistant: Player's main scene signed in as the sample
    /// account, its session objects on the Photon stand-in's in-process cloud (other users are that cloud's remote players),
    /// the microphone stand-in playing a WAV that espeak-ng speaks and the OpenAI stand-in's pocketsphinx transcribes.
    /// </summary>
    public class SessionTests : EngineTest
    {
        private Gallery _gallery;
        private PhotonView _controllerView;

        // Signed in as the sample account's paired device with its branding downloaded (where the splash leaves the user),
        // then scene 1 until the library holds the gallery, the landing pano is shown and the net state is in the lobby.
        private void StartMainSceneInLobby(int tierLevel = 0, string forcedFollowMode = null)
        {
            // (Project singletons, settings, deep link and the library's loaders are fresh already: EngineTest.)
            FreshStatics(typeof(UserInfo), typeof(GlobalInitializer), typeof(FirebaseInvitesController), typeof(SessionControllerBase_NVW), typeof(VoIPButton),
                typeof(VoIPRadialButton), typeof(VARadialButton), typeof(TakeoverButton), typeof(NetClient));
            Player.Scenes.Install();
            var server = StartServers();
            if (tierLevel > 0 || forcedFollowMode != null)
            {
                string users = Path.Combine(server.DataFolder, "users.json");
                var list = JArray.Parse(File.ReadAllText(users));
                var anna = list.Single(u => (string)u["PublicId"] == "anna");
                if (tierLevel > 0)
                    anna["TierLevel"] = tierLevel;
                if (forcedFollowMode != null)
                    anna["ForcedFollowMode"] = forcedFollowMode;
                File.WriteAllText(users, list.ToString());
            }
            Directory.CreateDirectory(Path.Combine(DataFolder, "persistent"));
            File.WriteAllText(Path.Combine(DataFolder, "persistent", "instanceId"), "sample-device-anna");
            Engine.RealTime = true;
            Engine.Frame();
            Engine.Build(() => new GameObject("GlobalInitializer").AddComponent<GlobalInitializer>());
            SignIn();
            Assert.True(Engine.RunUntil(() => CustomContentManager.LandingPano != null, 5f));
            PlayerPrefs.SetInt("TutorialFirstLaunch", 1);   // a later launch: the tutorial was seen
            SceneManager.LoadScene(1);
            Assert.True(Engine.RunUntil(() => ContentManager.HasInstance && ContentManager.Instance.MainLibrary?.GetElement("gal-harbour")?.DownloadStatus == DownloadStatus.Downloaded
                && ContentManager.Instance.ViewedPano != null && ContentManager.Instance.IsReadyToLoadContent() && NetStateManager.CurrentStateType == NetStateType.InLobby, 10f));
            _gallery = ContentManager.Instance.GalleryLibrary.Get("gal-harbour");
            _controllerView = GameObject.Find("SessionController").GetComponent<PhotonView>();
        }

        public override void Dispose()
        {
            base.Dispose();
            // No signed-in user left for later tests.
            FreshStatics(typeof(UserInfo));
        }

        private PanoramicContent Pano(string id) => _gallery.Panoramics.Single(p => p.Id == id);

        private static bool Viewing(string panoId) => ContentManager.Instance.ViewedPano?.Id == panoId && ContentManager.Instance.IsReadyToLoadContent();

        // The burger menu opened if need be, then the command's button, as the event system clicks them (the HUD's layout is the
        // scene builder's).
        private static void ClickBurger(string command)
        {
            if (GameObject.Find("HUDCanvas/HUD/BurgerMenu/" + command) == null)
                GameObject.Find("HUDCanvas/HUD/BurgerMenu/toggleMenu").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Engine.Frame();
            GameObject.Find("HUDCanvas/HUD/BurgerMenu/" + command).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }

        // The user opens the project's tile, then the gallery's, as the grid shows them (their buttons, as the event system clicks them).
        private static void OpenTheGallery()
        {
            ContentManager.Instance.MainLibrary.GetElement("prj-city").ViewObject.Button.onClick.Invoke();
            Engine.RunFor(1f);   // the tiles now shown start (their buttons take clicks from then on)
            ContentManager.Instance.MainLibrary.GetElement("gal-harbour").ViewObject.Button.onClick.Invoke();
        }

        // The user opens the gallery: nobody is in its room yet, so this user's client makes it.
        private void OpenGalleryRoom(int tierLevel = 0)
        {
            StartMainSceneInLobby(tierLevel);
            OpenTheGallery();
            Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom && Viewing(_gallery.LandingPanoramic.Id), 3f));
        }

        // Another user presents the gallery in its room (sticky: everyone follows), on the deck; the local user opens the gallery.
        private Photon.Realtime.Player JoinPresentersRoom()
        {
            StartMainSceneInLobby();
            var room = PhotonCloud.CreateRoom("gal-harbour", new RoomOptions
            {
                CustomRoomProperties = new Hashtable
                {
                    { "galleryId", "gal-harbour" }, { "followMode", FollowMode.Sticky }, { "guidedSession", "gal-harbour" }, { "panoId", "pano-deck" },
                    { "MaxAvatarsInRoom", (byte)6 },
                },
                CustomRoomPropertiesForLobby = new[] { "galleryId", "followMode", "guidedSession", "panoId" },
            }, "Presenter");
            Engine.Frame();
            OpenTheGallery();
            Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom && Viewing("pano-deck"), 3f));
            Assert.False(PhotonNetwork.IsMasterClient);
            return room.GetPlayer(room.MasterClientId);
        }

        [Fact]
        public void Opening_a_gallery_online_creates_its_room_on_the_gallerys_landing_pano()
        {
            StartMainSceneInLobby();

            OpenTheGallery();

            Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom && Viewing(_gallery.LandingPanoramic.Id), 3f));
            Room room = PhotonNetwork.CurrentRoom;
            Assert.Equal("gal-harbour", room.Name);
            Assert.True(PhotonNetwork.IsMasterClient);
            Assert.Equal("gal-harbour", room.GetGalleryId());
            Assert.Equal("gal-harbour", room.GetGuidedSessionKey());
            Assert.Equal(_gallery.LandingPanoramic.Id, room.GetPanoId());
            Assert.Equal(FollowMode.FreeRoam, room.GetFollowMode());
        }

        [Fact]
        public void Under_a_forced_sticky_mode_opening_a_gallery_joins_the_organisations_session_in_another_gallerys_room()
        {
            StartMainSceneInLobby(forcedFollowMode: "Sticky");
            // A colleague presents the museum in the organisation's session: the room is the museum's, keyed by the organisation's space.
            PhotonCloud.CreateRoom("gal-museum", new RoomOptions
            {
                CustomRoomProperties = new Hashtable { { "galleryId", "gal-museum" }, { "followMode", FollowMode.Sticky }, { "guidedSession", "space-harbour" }, { "panoId", "pano-hall" } },
                CustomRoomPropertiesForLobby = new[] { "galleryId", "followMode", "guidedSession", "panoId" },
            }, "Presenter");
            Engine.Frame();

            // The user opens the harbour gallery.
            OpenTheGallery();

            Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom, 3f));
            Assert.Equal("gal-museum", PhotonNetwork.CurrentRoom.Name);
        }

        [Fact]
        public void The_client_follows_the_presenters_view_and_pano_changes_while_its_own_choices_are_locked()
        {
            var presenter = JoinPresentersRoom();
            int joined = PhotonNetwork.LocalPlayer.ActorNumber;

            // The user's own pick is ignored while following.
            ContentManager.Instance.SelectPano(Pano("pano-stereo"));
            Engine.RunFrames(30);
            Assert.True(Viewing("pano-deck"));

            // The view turns to where the presenter looks (its head events: longitude x, latitude y).
            PhotonCloud.RaiseEvent(presenter, (byte)NetClient.Event.HostHeadRotation, new Hashtable { { "x", 90f }, { "y", 10f } });
            Engine.RunFor(3f);
            Vector3 view = Object.FindObjectOfType<JaltaTec.CharacterControl.CameraSwipe>().transform.eulerAngles;
            Assert.Equal((350f, 90f), ((float)System.Math.Round(view.x), (float)System.Math.Round(view.y)));

            PhotonCloud.Rpc(presenter, _controllerView, "LoadPano", "pano-stereo");
            Assert.True(Engine.RunUntil(() => Viewing("pano-stereo"), 3f));
            // Still the same member of the room: it has not left (and come back) on the way.
            Assert.Equal(joined, PhotonNetwork.LocalPlayer.ActorNumber);
        }

        [Fact]
        public void A_plain_participant_asking_everyone_to_change_room_does_not_move_the_client()
        {
            JoinPresentersRoom();
            int joined = PhotonNetwork.LocalPlayer.ActorNumber;

            // Another participant (neither the master client nor a temporary presenter) asks everyone to go to another gallery.
            var guest = PhotonCloud.AddPlayer("Guest");
            PhotonCloud.Rpc(guest, _controllerView, "ChangeRoom", "gal-museum");
            Engine.RunFor(3f);

            Assert.True(PhotonNetwork.InRoom);
            Assert.Equal("gal-harbour", PhotonNetwork.CurrentRoom.Name);
            Assert.Equal(joined, PhotonNetwork.LocalPlayer.ActorNumber);
        }

        [Fact]
        public void Takeover_asks_the_master_client_and_then_makes_the_local_user_the_presenter_whose_view_is_sent()
        {
            var presenter = JoinPresentersRoom();
            PhotonCloud.Sent.Clear();

            ClickBurger("takePresenter");
            Engine.RunFrames(2);
            var request = Assert.Single(PhotonCloud.Sent, m => m.Kind == "RPC");
            Assert.Equal(("AssignNewMasterClient", (object)RpcTarget.MasterClient, _controllerView), (request.Name, request.Target, request.View));

            // The presenter's client hands the master client over (PassMasterClientStatus).
            PhotonCloud.SetMasterClient(PhotonNetwork.LocalPlayer);
            Assert.True(Engine.RunUntil(() => SessionControllerBase.IsPresenter(), 2f));
            Assert.True(PhotonNetwork.IsMasterClient);

            // Now the local user's choices go, and are sent to the others, with where the user looks.
            ContentManager.Instance.SelectPano(Pano("pano-stereo"));
            Assert.True(Engine.RunUntil(() => Viewing("pano-stereo"), 3f));
            Assert.Contains(PhotonCloud.Sent, m => m.Name == "LoadPano" && Equals(m.Target, RpcTarget.Others) && (string)m.Args[0] == "pano-stereo");
            Object.FindObjectOfType<JaltaTec.CharacterControl.CameraSwipe>().transform.localEulerAngles = new Vector3(0f, 45f, 0f);
            PhotonCloud.Sent.Clear();
            Assert.True(Engine.RunUntil(() => PhotonCloud.Sent.Any(m => m.Code == (byte)NetClient.Event.HostHeadRotation), 2f));
            var head = (Hashtable)PhotonCloud.Sent.First(m => m.Code == (byte)NetClient.Event.HostHeadRotation).Content;
            Assert.Equal((45f, 0f), ((float)System.Math.Round((float)head["x"]), (float)System.Math.Round((float)head["y"])));
        }

        [Fact]
        public void Voice_chat_turns_the_recorder_on_marks_the_player_talking_and_ducks_the_music_while_anyone_talks()
        {
            OpenGalleryRoom();
            var voice = PhotonNetwork.LocalPlayer.CustomProperties;

            ClickBurger("toggleMic");
            var recorder = Assert.IsType<GameObject>(PhotonCloud.Sent.Single(m => m.Name == "VoIP").Content);
            Assert.True(Engine.RunUntil(() => voice.ContainsKey("VoIP_sending") && BgmPlayer.Instance.MutedForVoip, 3f));
            Assert.True(recorder.GetComponent<Photon.Voice.Unity.Recorder>().TransmitEnabled);
            Assert.Equal(0f, BgmPlayer.VolumeMultiplier);

            ClickBurger("toggleMic");
            Assert.True(Engine.RunUntil(() => !voice.ContainsKey("VoIP_sending") && !BgmPlayer.Instance.MutedForVoip, 3f));
            Assert.False(recorder.GetComponent<Photon.Voice.Unity.Recorder>().TransmitEnabled);
            Assert.Equal(1f, BgmPlayer.VolumeMultiplier);

            // Another user talking ducks it too.
            var other = PhotonCloud.AddPlayer("Guest");
            PhotonCloud.SetPlayerProperties(other, new Hashtable { { "VoIP_sending", 1 } });
            Assert.True(Engine.RunUntil(() => BgmPlayer.Instance.MutedForVoip, 2f));
            PhotonCloud.SetPlayerProperties(other, new Hashtable { { "VoIP_sending", null } });
            Assert.True(Engine.RunUntil(() => !BgmPlayer.Instance.MutedForVoip, 2f));
        }

        [Fact]
        public void A_voice_assistant_that_was_on_before_voice_chat_is_on_again_after_it()
        {
            OpenGalleryRoom(tierLevel: 2000);
            ClickBurger("toggleVA");
            ClickBurger("toggleMic");
            Assert.True(Engine.RunUntil(() => PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("VoIP_sending"), 3f));

            ClickBurger("toggleMic");
            Assert.True(Engine.RunUntil(() => JaltaTec.Settings.SettingsManager.CurrentUserSettings.VAEnabled && Microphone.IsRecording(null), 3f));
        }

        [Fact]
        public void A_headset_users_avatar_takes_its_seat_and_is_sent_the_desktop_users_head_turns()
        {
            OpenGalleryRoom();
            var quest = PhotonCloud.AddPlayer("Quest", new Hashtable { { "Platform", "OculusQuest" }, { "IsNativeUser", true }, { "OculusScopeID", 123L } });
            Engine.Frame();   // it enters
            PhotonCloud.SetPlayerProperties(quest, new Hashtable { { "AvatarSeatIndex", 1 } });
            PhotonCloud.Instantiate(quest, "VoIP", Vector3.zero, Quaternion.identity);

            // Six seats on a unit circle through this user's seat 0: seat 1 is a sixth of the way round, to the left.
            Assert.True(Engine.RunUntil(() => GameObject.Find("RemoteAvatar(Clone)_" + quest.ActorNumber) != null, 2f));
            Vector3 seat = GameObject.Find("RemoteAvatar(Clone)_" + quest.ActorNumber).transform.position;
            Assert.Equal((-0.866f, 0f, 0.5f), ((float)System.Math.Round(seat.x, 3), seat.y, (float)System.Math.Round(seat.z, 3)));

            // The desktop user has no avatar of its own: its head's turn goes to avatar devices as a mocked avatar's pose.
            Object.FindObjectOfType<JaltaTec.CharacterControl.CameraSwipe>().transform.localEulerAngles = new Vector3(0f, 30f, 0f);
            PhotonCloud.Sent.Clear();
            Assert.True(Engine.RunUntil(() => PhotonCloud.Sent.Any(m => m.Name == "UpdateMockedAvatar"), 2f));
            var pose = PhotonCloud.Sent.Last(m => m.Name == "UpdateMockedAvatar");
            Assert.Same(quest, pose.Target);
            Assert.Equal(Camera.main.transform.eulerAngles.y, System.BitConverter.ToSingle((byte[])pose.Args[0], 4), 3);
        }

        private static string ToastText => GameObject.Find("Canvas/Toast/Text").GetComponent<UnityEngine.UI.Text>().text;

        [Fact]
        public void The_voice_assistant_hears_a_warps_name_and_takes_the_user_there()
        {
            // The assistant's button is there for accounts of tier 2000 and up.
            OpenGalleryRoom(tierLevel: 2000);
            string wav = Path.Combine(DataFolder, "command.wav");
            using (var speak = System.Diagnostics.Process.Start("espeak-ng", new[] { "-v", "en-us", "-s", "130", "-w", wav, "the bedroom" }))
                Assert.True(speak.WaitForExit(5000));
            System.Environment.SetEnvironmentVariable("THEVIEWER_MIC_WAV", wav);
            try
            {
                ClickBurger("toggleVA");

                // The gallery's warp named Bedroom (on the hold) goes to the cabin.
                Assert.True(Engine.RunUntil(() => Viewing("pano-depth"), 5f));
                Assert.True(Engine.RunUntil(() => ToastText == "Warp: the bedroom", 2f), ToastText);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("THEVIEWER_MIC_WAV", null);
            }
        }

        // What the transcription gave: a command acts; other text is reported, unless it is one of the transcriber's usual
        // outputs for noise ("you", "bye"). ("Hide" is too short a message for a toast.)
        [Theory]
        [InlineData("hide", false, "")]
        [InlineData("the ah with you", true, "Unrecognized: the ah with you")]
        [InlineData("you", true, "")]
        public void Transcribed_text_runs_its_command_or_is_reported_as_unrecognised(string text, bool hudOpen, string toast)
        {
            StartMainSceneInLobby();
            HUDController.Instance.ShowHUD();
            Engine.RunFrames(2);
            Assert.True(HUDController.IsHUDOpen);

            Object.FindObjectOfType<WhisperVoiceAssistant>().RecognizeCommand(text);

            Engine.RunFor(2f);
            Assert.Equal(hudOpen, HUDController.IsHUDOpen);
            Assert.Equal(toast, ToastText);
        }
    }
}

/*
 * Photon-facing controller that owns a platform base object plus a client module and a host
 * module. It routes room callbacks, serialization and gallery requests to whichever module is
 * current. Joining a room or a master switch picks the host module for the master client and the
 * client module otherwise, while leaving falls back to a shared null module. RPCs let the master,
 * or a player holding TempTakeover, move others to another gallery or pano.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine.Scripting;

namespace Networking
{
	[Preserve]
	public abstract class SessionController<T> : MonoBehaviourPunCallbacks, IPunObservable, ISessionController<T>, ISessionController where T : SessionControllerBase, new()
	{
		/// <summary>
		/// Static, so one no-op instance is shared by all controllers with the same T; it is also
		/// the starting value of CurrentControllerModule.
		/// </summary>
		private static readonly SessionControllerModule<T> _nullModule = new NullSessionControllerModule<T>();

		private bool AwakeErrorWorkaround;

		private bool wasUpdateAtLeastOnce;

		public T Base { get; private set; }

		public PhotonView PhotonView => base.photonView;

		protected SessionControllerClientModule<T> ClientModule { get; private set; }

		protected SessionControllerHostModule<T> HostModule { get; private set; }

		private SessionControllerModule<T> CurrentControllerModule { get; set; } = _nullModule;

		public event global::System.Action E_OnMasterSwitched;

		private void SetModuleActive(SessionControllerModule<T> module)
		{
			// Switching to the module already active does nothing, so its event handlers are not
			// added twice; otherwise the old module is deactivated before the new one activates.
			if (module != CurrentControllerModule)
			{
				CurrentControllerModule.DeactivateModule();
				CurrentControllerModule = module;
				module.ActivateModule();
			}
		}

		public SessionControllerBase GetCurrentControllerModuleBase()
		{
			return (object)CurrentControllerModule as SessionControllerBase_RFT;
		}

		[Preserve]
		protected virtual void Awake()
		{
			// Base exists and is initialized with the PhotonView before either module is created
			// and initialized.
			if (Base == null)
			{
				Base = new T();
			}
			Base.Initialize(base.photonView);
			ClientModule = SessionControllersFactory<T>.GetClientController();
			ClientModule.Initialize(this);
			HostModule = SessionControllersFactory<T>.GetHostController();
			HostModule.Initialize(this);
			SessionManager.RegisterSessionController(this);
			Base.Awake();
			PhotonNetwork.AddCallbackTarget(this);
		}

		protected virtual void EnableVoip()
		{
			Base.EnableVoip();
		}

		protected virtual void DisableVoip()
		{
			Base.DisableVoip();
		}

		[Preserve]
		protected virtual void Start()
		{
			Base.Start();
			Base.Start();
		}

		protected virtual void OnDestroy()
		{
			PhotonNetwork.RemoveCallbackTarget(this);
			Base.OnDestroy();
		}

		public virtual void Update()
		{
			wasUpdateAtLeastOnce = true;
			CurrentControllerModule.Update();
		}

		public virtual bool OnGallerySelected(Gallery gallery)
		{
			return CurrentControllerModule.OnGallerySelected(gallery);
		}

		public virtual void TakeoverSession()
		{
			CurrentControllerModule.TakeoverSession();
		}

		public sealed override void OnJoinedRoom()
		{
			if (PhotonNetwork.IsMasterClient)
			{
				SetModuleActive(HostModule);
			}
			else
			{
				SetModuleActive(ClientModule);
			}
			// Runs after SetModuleActive, so the chosen module is already activated when it
			// handles the join.
			CurrentControllerModule.OnJoinedRoom();
			// A reconnect-presenter key on the local player starts the module's timeout coroutine.
			if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(SessionControllerBase.ReconnectPresenterKey))
			{
				Coroutiner.RunCoroutine(CurrentControllerModule.ReconnectPresenterTimeout());
			}
		}

		public override void OnRoomListUpdate(List<RoomInfo> roomList)
		{
			List<RoomInfo> list = new List<RoomInfo>();
			// Only rooms not flagged RemovedFromList are passed on to SessionManager's cache.
			foreach (RoomInfo room in roomList)
			{
				if (!room.RemovedFromList)
				{
					list.Add(room);
				}
			}
			MonoSingleton<SessionManager>.Instance.UpdateCachedRoomList(list);
		}

		public sealed override void OnLeftRoom()
		{
			// The module handles leaving first; switching to the null module then deactivates it.
			CurrentControllerModule.OnLeftRoom();
			SetModuleActive(_nullModule);
		}

		public override void OnMasterClientSwitched(Player newMasterClient)
		{
			// Raised before the switch, so listeners such as the takeover button refresh while the
			// old module is still active.
			this.E_OnMasterSwitched.InvokeIfNotNull();
			if (newMasterClient.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber)
			{
				SetModuleActive(HostModule);
			}
			else
			{
				SetModuleActive(ClientModule);
			}
		}

		public void OnMasterAcquiredPresenter()
		{
			this.E_OnMasterSwitched.InvokeIfNotNull();
		}

		public override void OnPlayerEnteredRoom(Player newPlayer)
		{
			CurrentControllerModule.OnPlayerEnteredRoom(newPlayer);
		}

		public override void OnPlayerLeftRoom(Player otherPlayer)
		{
			CurrentControllerModule.OnPlayerLeftRoom(otherPlayer);
		}

		public override void OnPlayerPropertiesUpdate(Player player, Hashtable props)
		{
			CurrentControllerModule.OnPlayerPropertiesUpdate(player, props);
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			CurrentControllerModule.OnPhotonSerializeView(stream, info);
		}

		public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
		{
			// A follow mode change reuses the master-switched event so its listeners refresh too.
			if (propertiesThatChanged.ContainsKey(SessionControllerBase.FollowModeKey))
			{
				this.E_OnMasterSwitched.InvokeIfNotNull();
			}
		}

		[PunRPC]
		public void ChangeRoom(string galleryId, PhotonMessageInfo info)
		{
			// Ignored unless the sender is master or holds a TempTakeover property; an unknown
			// gallery id shows a toast instead of joining.
			if (!info.Sender.IsMasterClient && !info.Sender.CustomProperties.ContainsKey("TempTakeover"))
			{
				return;
			}
			Gallery gallery = global::JaltaTec.Pano.ContentManager.Instance.GalleryLibrary.Get(galleryId);
			if (gallery == null)
			{
				GlobalToastPoster.Post("Can't follow host: Missing tour", 0f);
				return;
			}
			MonoSingleton<SessionManager>.Instance.JoinOrCreateSession(gallery, 2f);
		}

		[PunRPC]
		public void LoadPano(string panoId, PhotonMessageInfo info)
		{
			// Ignored in FreeRoam and from senders without master or takeover status; otherwise it
			// goes to ClientModule even when the host module is current.
			if (!(PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.FreeRoam) && (info.Sender.IsMasterClient || info.Sender.CustomProperties.ContainsKey("TempTakeover")))
			{
				ClientModule.LoadPano(panoId);
			}
		}

		[PunRPC]
		public void AssignNewMasterClient(PhotonMessageInfo info)
		{
			// Only the current master acts on this, handing master status to the RPC's sender.
			if (info.Sender != null && PhotonNetwork.IsMasterClient)
			{
				HostModule.PassMasterClientStatus(info.Sender);
			}
		}

		private void OnDisable()
		{
			// If disabled before any Update has run, re-enables this component, its PhotonView and
			// its GameObject once; the flag keeps this from repeating.
			if (!AwakeErrorWorkaround && !wasUpdateAtLeastOnce)
			{
				base.enabled = true;
				PhotonView component = GetComponent<PhotonView>();
				if (component != null)
				{
					component.enabled = true;
				}
				if (!base.gameObject.activeSelf)
				{
					base.gameObject.SetActive(true);
				}
				AwakeErrorWorkaround = true;
			}
		}
	}
}

/*
 * Head following for the SYVITIX client outside VR mode. In a Sticky room, host rotation events
 * update a target that Update hands to the CameraController while local head tracking is locked.
 * The local player's TempTakeover custom property marks a temporary takeover. Starting one unlocks
 * content selection and warps and stops following; ending one resumes following and re-locks them
 * according to follow mode. Picking a pano during a takeover ends it.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec;
using JaltaTec.CharacterControl;
using JaltaTec.Pano;
using UnityEngine;

namespace Networking
{
	public class ClientSessionController_SYVITIX : SessionControllerClientModule<SessionControllerBase_SYVITIX>
	{
		private CameraController _cameraController;

		private Quaternion m_targetRotation;

		private float m_rotationInterpolationFactor = 2.5f;

		private TempTakeoverButton _tempTakeoverButton;

		private bool _trackHostHeadRotation;

		/// <summary>
		/// True while the local player's properties contain the TempTakeover key, whatever its
		/// value.
		/// </summary>
		private bool TakeoverEnabled => PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("TempTakeover");

		public override void Initialize(SessionController<SessionControllerBase_SYVITIX> sessionController)
		{
			base.Initialize(sessionController);
			_tempTakeoverButton = Object.FindObjectOfType<TempTakeoverButton>();
			_tempTakeoverButton.RefreshTempTakeoverButton();
			_tempTakeoverButton.E_OnButtonClicked += ToggleTempTakeover;
			_cameraController = Object.FindObjectOfType<CameraController>();
			sessionController.E_OnMasterSwitched += _tempTakeoverButton.RefreshTempTakeoverButton;
		}

		public override void Update()
		{
			if (_trackHostHeadRotation)
			{
				_cameraController.SetHeadRotation(m_targetRotation);
			}
		}

		public override void OnPlayerPropertiesUpdate(Player player, Hashtable props)
		{
			base.OnPlayerPropertiesUpdate(player, props);
			// Same retry as on activation, but skipped in VR mode; the flag check prevents a
			// second subscription.
			if (!_trackHostHeadRotation && !VrDevice.VrModeEnabled && !player.IsNull() && props.ContainsKey(SessionControllerBase.PresenterModeKey))
			{
				EnableHostHeadRotationTracking();
			}
		}

		public override void ActivateModule()
		{
			base.ActivateModule();
			global::JaltaTec.Pano.ContentManager.E_PanoSelected += HandlePanoSelected;
			if (!VrDevice.VrModeEnabled)
			{
				EnableHostHeadRotationTracking();
			}
			// Outside VR mode, a takeover flag still set at activation is toggled off, which
			// restores following and the locks.
			if (TakeoverEnabled)
			{
				ToggleTempTakeover();
			}
			_tempTakeoverButton.RefreshTempTakeoverButton();
		}

		public override void DeactivateModule()
		{
			base.DeactivateModule();
			global::JaltaTec.Pano.ContentManager.E_PanoSelected -= HandlePanoSelected;
			if (!VrDevice.VrModeEnabled)
			{
				DisableHostHeadRotationTracking();
			}
			_tempTakeoverButton.gameObject.SetActive(false);
		}

		private void ToggleTempTakeover()
		{
			// In VR mode toggling does nothing, so the property and the locks are left as they
			// are.
			if (VrDevice.VrModeEnabled)
			{
				return;
			}
			if (TakeoverEnabled)
			{
				Player localPlayer = PhotonNetwork.LocalPlayer;
				Hashtable hashtable = new Hashtable();
				// Ends the takeover by writing null for the key. Following then resumes; content
				// selection is locked in Sticky mode, and warps are locked in any mode except
				// FreeRoam.
				hashtable.Add("TempTakeover", null);
				localPlayer.SetCustomProperties(hashtable);
				EnableHostHeadRotationTracking();
				if (PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.Sticky)
				{
					global::JaltaTec.Pano.ContentManager.Instance.LockContentSelection(Locks.MultiplayerTakeover);
				}
				if (PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
				{
					global::JaltaTec.Pano.ContentManager.Instance.LockWarps(Locks.MultiplayerTakeover);
				}
			}
			else
			{
				Player localPlayer = PhotonNetwork.LocalPlayer;
				Hashtable hashtable = new Hashtable();
				// Starts a takeover with value 1 and releases both locks under the same owner that
				// the other branch uses, before following stops.
				hashtable.Add("TempTakeover", 1);
				localPlayer.SetCustomProperties(hashtable);
				global::JaltaTec.Pano.ContentManager.Instance.UnlockContentSelection(Locks.MultiplayerTakeover);
				global::JaltaTec.Pano.ContentManager.Instance.UnlockWarps(Locks.MultiplayerTakeover);
				DisableHostHeadRotationTracking();
			}
			_tempTakeoverButton.SetVisualState(TakeoverEnabled);
		}

		public void EnableHostHeadRotationTracking()
		{
			if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.Sticky)
			{
				return;
			}
			_tempTakeoverButton.RefreshVisibility();
			// Locks local head rotation under the shared-experience owner so the host rotation can
			// drive the camera; DisableHostHeadRotationTracking releases the same owner.
			_cameraController.LockLocalHeadRotationTracking(CameraController.LocalHeadRotationLock.SharedExperienceHostTracking);
			NetClient.E_HostHeadRotationReceived += OnHostHeadRotationReceived;
			_trackHostHeadRotation = true;
		}

		private void DisableHostHeadRotationTracking()
		{
			_tempTakeoverButton.RefreshVisibility();
			_tempTakeoverButton.RefreshTempTakeoverButton();
			_cameraController.UnlockLocalHeadRotationTracking(CameraController.LocalHeadRotationLock.SharedExperienceHostTracking);
			_trackHostHeadRotation = false;
			NetClient.E_HostHeadRotationReceived -= OnHostHeadRotationReceived;
		}

		private void OnHostHeadRotationReceived(EventData eventData)
		{
			Hashtable hashtable = (Hashtable)eventData[ParameterCode.CustomEventContent];
			if (hashtable.ContainsKey(HEAD_ROTATION_LONGITUDE_KEY) && hashtable.ContainsKey(HEAD_ROTATION_LATITUDE_KEY))
			{
				// Same mapping as the NVW client: latitude 30 and longitude 90 give Euler(-30, 90,
				// 0).
				m_targetRotation = Quaternion.Euler(0f - (float)hashtable[HEAD_ROTATION_LATITUDE_KEY], (float)hashtable[HEAD_ROTATION_LONGITUDE_KEY], 0f);
			}
		}

		protected override void HandlePanoSelected(PanoramicContent pano)
		{
			if (TakeoverEnabled)
			{
				// Selections made outside a takeover are ignored. During one, the base handler
				// runs and the toggle then ends the takeover.
				base.HandlePanoSelected(pano);
				ToggleTempTakeover();
			}
		}
	}
}

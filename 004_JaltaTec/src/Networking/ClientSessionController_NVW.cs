/*
 * Makes a non-host device's pano camera follow the host's head direction while the room is in
 * Sticky follow mode. Host rotation events set a target quaternion that Update pushes to the
 * CameraSwipe each frame while tracking is on. The takeover button toggles the camera's tracking
 * flag so the user can look around freely.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec.CharacterControl;
using JaltaTec.Pano;
using UnityEngine;

namespace Networking
{
	public class ClientSessionController_NVW : SessionControllerClientModule<SessionControllerBase_NVW>
	{
		public CameraSwipe _cameraController;

		private TempTakeoverButton _tempTakeoverButton;

		private Quaternion target;

		/// <summary>
		/// True only between a successful EnableHostHeadRotationTracking and the next
		/// DisableHostHeadRotationTracking; it gates Update and stops OnPlayerPropertiesUpdate from
		/// subscribing a second time.
		/// </summary>
		private bool _trackHostHeadRotation;

		public override void Update()
		{
			if (_trackHostHeadRotation)
			{
				_cameraController.SetTargetRotation(target);
			}
		}

		public override void Initialize(SessionController<SessionControllerBase_NVW> sessionController)
		{
			base.Initialize(sessionController);
			_cameraController = Object.FindObjectOfType<CameraSwipe>();
			_tempTakeoverButton = Object.FindObjectOfType<TempTakeoverButton>();
			_tempTakeoverButton.RefreshTempTakeoverButton();
			_tempTakeoverButton.E_OnButtonClicked += ToggleTempTakeover;
			sessionController.E_OnMasterSwitched += _tempTakeoverButton.RefreshTempTakeoverButton;
		}

		public override void ActivateModule()
		{
			base.ActivateModule();
			global::JaltaTec.Pano.ContentManager.E_PanoSelected += HandlePanoSelected;
			EnableHostHeadRotationTracking();
			_tempTakeoverButton.RefreshVisibility();
			_tempTakeoverButton.SetVisualState(_cameraController.SETrackingEnabled);
		}

		public override void DeactivateModule()
		{
			base.DeactivateModule();
			global::JaltaTec.Pano.ContentManager.E_PanoSelected -= HandlePanoSelected;
			DisableHostHeadRotationTracking();
			_tempTakeoverButton.gameObject.SetActive(false);
		}

		private void EnableHostHeadRotationTracking()
		{
			// Outside a room, or in any mode other than Sticky, nothing is subscribed and tracking
			// stays off.
			if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.Sticky)
			{
				return;
			}
			_tempTakeoverButton.RefreshVisibility();
			NetClient.E_HostHeadRotationReceived += OnHostHeadRotationReceived;
			_trackHostHeadRotation = true;
			_cameraController.SETrackingEnabled = true;
		}

		public override void OnPlayerPropertiesUpdate(Player player, Hashtable props)
		{
			base.OnPlayerPropertiesUpdate(player, props);
			// Retries enabling when a player's changed properties carry the presenter key and
			// tracking is still off; the flag check keeps the handler from being added twice.
			if (!_trackHostHeadRotation && !player.IsNull() && props.ContainsKey(SessionControllerBase.PresenterModeKey))
			{
				EnableHostHeadRotationTracking();
			}
		}

		private void DisableHostHeadRotationTracking()
		{
			_tempTakeoverButton.RefreshVisibility();
			_tempTakeoverButton.RefreshTempTakeoverButton();
			_cameraController.SETrackingEnabled = false;
			_trackHostHeadRotation = false;
			NetClient.E_HostHeadRotationReceived -= OnHostHeadRotationReceived;
		}

		private void OnHostHeadRotationReceived(EventData eventData)
		{
			Hashtable hashtable = (Hashtable)eventData[ParameterCode.CustomEventContent];
			if (hashtable.ContainsKey(HEAD_ROTATION_LONGITUDE_KEY) && hashtable.ContainsKey(HEAD_ROTATION_LATITUDE_KEY))
			{
				// Negated latitude becomes pitch and longitude becomes yaw, so latitude 30 and
				// longitude 90 give Euler(-30, 90, 0). The unboxing casts need both values to be
				// boxed floats.
				target = Quaternion.Euler(0f - (float)hashtable[HEAD_ROTATION_LATITUDE_KEY], (float)hashtable[HEAD_ROTATION_LONGITUDE_KEY], 0f);
			}
		}

		private void ToggleTempTakeover()
		{
			// Flips only the camera's flag; the host rotation subscription stays in place, so
			// Update keeps calling SetTargetRotation either way.
			_cameraController.SETrackingEnabled = !_cameraController.SETrackingEnabled;
			_tempTakeoverButton.RefreshVisibility();
			_tempTakeoverButton.SetVisualState(_cameraController.SETrackingEnabled);
		}
	}
}

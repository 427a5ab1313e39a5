/*
 * Client side of a networked session. On activation it hides the HUD and locks content choices
 * according to the room's follow mode, and on deactivation it lifts those locks. An incoming pano
 * load is applied only outside free roam, and video playback is then aligned with the room's
 * shared video time. A takeover request goes to the master client as an RPC.
 */
using System;
using JaltaTec;
using JaltaTec.Pano;
using Photon.Pun;
using Photon.Voice.Unity;
using UnityEngine;


namespace Networking
{
    public abstract class SessionControllerClientModule<T> : SessionControllerModule<T>, ISessionControllerClientModule<T> where T : SessionControllerBase, new()
    {
        public sealed override SessionControllerModuleType Type => SessionControllerModuleType.Client;

        public override void OnJoinedRoom()
        {
            base.OnJoinedRoom();
        }

        /// <summary>
        /// Sticky mode locks both content selection and warps, any other mode except free roam
        /// locks only warps, and free roam locks nothing. Both locks use the Locks.Networking key,
        /// so DeactivateModule can release them without checking which were taken.
        /// </summary>
        public override void ActivateModule()
        {
            HUDController.Instance.HideHUD();

            if (PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.Sticky)
            {
                ContentManager.Instance.LockContentSelection(Locks.Networking);
            }

            if (PhotonNetwork.CurrentRoom.GetFollowMode() != FollowMode.FreeRoam)
            {
                ContentManager.Instance.LockWarps(Locks.Networking);
            }
        }

        public override void DeactivateModule()
        {
            ContentManager.Instance.UnlockContentSelection(Locks.Networking);
            ContentManager.Instance.UnlockWarps(Locks.Networking);
        }

        public void LoadPano(string panoId)
        {
            // The guards run in order: free roam ignores the presenter's choice, a missing
            // ContentManager cannot load anything, and a pano that is already being viewed is not
            // reloaded. An id that is not in the library leaves the view unchanged.
            if (PhotonNetwork.CurrentRoom.GetFollowMode() == FollowMode.FreeRoam) return;
            if (!ContentManager.HasInstance) return;
            if (ContentManager.Instance.ViewedPano.Id == panoId) return;

            ContentManager.Instance.TryGetPanoFromLibrary(panoId, out PanoramicContent pano);

            if (pano != null)
            {
                ContentManager.Instance.LoadPanoramic(pano, true, true);
                SyncVideoTime(PhotonNetwork.CurrentRoom.GetVideoTime());
            }
        }

        public override bool OnGallerySelected(Gallery gallery)
        {
            return false;
        }

        public override void TakeoverSession()
        {
            RootSessionController.PhotonView.RPC("AssignNewMasterClient", RpcTarget.MasterClient);
        }

        protected void SyncVideoTime(float time)
        {
            VideoPano video = ContentManager.Instance.SelectedPanoramic as VideoPano;
            if (video == null) return;

            // Seeks only when the drift is above 500 in the units GetCurrentTimeFrames returns.
            // For example, local 1000 and room 1400 differ by 400 and are left alone, while room
            // 1600 differs by 600 and seeks to frame 1600.
            if (Math.Abs(time - GetVidTime()) > 500f)
            {
                video.Player.Control.SeekToFrame((int)time);
            }
        }

        public float GetVidTime()
        {
            VideoPano video = ContentManager.Instance.SelectedPanoramic as VideoPano;
            if (video != null)
                return video.Player.Control.GetCurrentTimeFrames();
            return 0f;
        }
    }
}

/*
 * Caches the latest Photon room list and lets async flows wait, up to a timeout, for a fresh one.
 * Any net-state change marks the cache as stale, while a room-list update replaces it, marks it
 * fresh and cancels the pending wait; callers recheck RoomInfoAvailable after each wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Networking
{
    public class SessionSearcher : MonoSingleton<SessionSearcher>
    {
        /// <summary>
        /// Shared by every waiter started while one is pending, so a single list update wakes them
        /// all.
        /// </summary>
        private CancellationTokenSource _cts;

        protected override void InitializeInstance()
        {
            base.InitializeInstance();
            NetStateManager.E_StateChanged += OnNetStateChanged;
        }

        private void OnNetStateChanged(NetStateType state)
        {
            // Only the flag is reset; m_rooms keeps the old rooms until the next update.
            RoomInfoAvailable = false;
        }

        public bool RoomInfoAvailable
        {
            get;
            private set;
        }

        private RoomInfo[] m_rooms = new RoomInfo[0];

        public RoomInfo[] GetCurrentRoomsInfo()
        {
            return m_rooms;
        }

        public event Action E_OnRoomsUpdatedOneShot;

        /// <summary>
        /// Returns at once when info is available; otherwise waits until the timeout or a list
        /// update, swallows the cancellation, then yields one more frame. Returning does not mean
        /// that a list arrived.
        /// </summary>
        public async Task WaitForRoomInfo(float timeout)
        {
            if (RoomInfoAvailable == false)
            {
                if (_cts == null)
                {
                    _cts = new CancellationTokenSource();
                }

                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(timeout), _cts.Token);
                }
                catch (OperationCanceledException e)
                {
                }
                catch (Exception e)
                {
                }
                finally
                {
                    _cts = null;
                }
                
                await Awaiters.NextFrame;
            }
        }

        public void OnReceivedRoomListUpdate(List<RoomInfo> roomList)
        {
            m_rooms = roomList.ToArray();
            RoomInfoAvailable = true;
            _cts?.Cancel();

            E_OnRoomsUpdatedOneShot.InvokeAndClear(ref E_OnRoomsUpdatedOneShot);
        }

        public RoomInfo GetAvailableSessionForGallery(string galleryId, string guidedSessionKey = "")
        {
            // SingleOrDefault throws if more than one room matches. With a session key, rooms are
            // matched by their guided session key.
            if (string.IsNullOrEmpty(guidedSessionKey))
                return m_rooms.SingleOrDefault(r => r.GetGalleryId() == galleryId);
            return m_rooms.SingleOrDefault(r => r.GetGuidedSessionKey() == guidedSessionKey);
        }
    }
}

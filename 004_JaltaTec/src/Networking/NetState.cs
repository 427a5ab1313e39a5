/*
 * Base for the four connection states of the network state machine. NetStatesByType maps each
 * state enum value to its component type, and NetStateManager builds one GameObject per entry. A
 * state asks for a transition by invoking e_stateChangeRequested; the manager then calls Exit on
 * it and Enter on the next state. Every Photon callback here is a virtual no-op, so a subclass
 * overrides only those it handles and registers as a callback target while active.
 */
using System;
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Networking
{
    using Pun = Photon.Pun;
    public abstract class NetState : Pun.MonoBehaviourPun, IConnectionCallbacks, ILobbyCallbacks, IMatchmakingCallbacks
    {   
        /// <summary>
        /// The keys decide which states exist. A requested NetStateType without an entry makes the
        /// manager's dictionary lookup throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<NetStateType, Type> NetStatesByType = new Dictionary<NetStateType, Type>
        {
            { NetStateType.NotConnected,     typeof(NotConnected)  },
            { NetStateType.InMasterServer,   typeof(InMasterServer)},
            { NetStateType.InLobby,          typeof(InLobby)       },
            { NetStateType.InRoom,           typeof(InRoom)        }
        };

        // Events -------------------------------------------------------------------------------
        protected Action<NetStateType> e_stateChangeRequested;
        /// <summary>
        /// Explicit add and remove over the protected field let subclasses invoke the delegate
        /// while other code can only subscribe.
        /// </summary>
        public event Action<NetStateType> E_StateChangeRequested
        {
            add => e_stateChangeRequested += value;
            remove => e_stateChangeRequested -= value;
        }

        // Accessors ----------------------------------------------------------------------------
        public abstract NetStateType Type { get; }
        
        // Class API ----------------------------------------------------------------------------
        protected virtual void HandleExit()
        {
            
        }
        protected virtual void HandleEnter()
        {
            
        }
        public virtual void Initialize()
        {
            
        }
        public void Enter()
        {
            // The GameObject is activated before HandleEnter because Unity starts coroutines only
            // on active objects, and some states start retry coroutines there.
            gameObject.SetActive(true);
            HandleEnter();
        }
        public void Exit()
        {
            // HandleExit runs while the object is still active. The deactivation that follows
            // stops any coroutines the state started.
            HandleExit();

            // Any exception from deactivation is swallowed so Exit returns and the manager can
            // finish the switch.
            try
            {
                gameObject.SetActive(false);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #region IConnectionCallbacks
        public virtual void OnConnected()
        {
            
        }
        public virtual void OnConnectedToMaster()
        {
            
        }
        public virtual void OnDisconnected(DisconnectCause cause)
        {
            
        }
        public virtual void OnRegionListReceived(RegionHandler regionHandler)
        {
            
        }
        public virtual void OnCustomAuthenticationResponse(Dictionary<string, object> data)
        {
            
        }
        public virtual void OnCustomAuthenticationFailed(string debugMessage)
        {
            
        }
        #endregion

        #region ILobbyCallbacks
        public virtual void OnJoinedLobby()
        {
            
        }
        public virtual void OnLeftLobby()
        {
            
        }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            
        }
        public virtual void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
        {
            
        }
        public virtual void OnFriendListUpdate(List<FriendInfo> friendList)
        {
            
        }
        #endregion
        
        #region IMatchmakingCallbacks
        public virtual void OnCreatedRoom()
        {
            
        }
        public virtual void OnCreateRoomFailed(short returnCode, string message)
        {
            
        }
        public virtual void OnJoinedRoom()
        {
            
        }
        public virtual void OnJoinRoomFailed(short returnCode, string message)
        {
            
        }
        public virtual void OnJoinRandomFailed(short returnCode, string message)
        {
            
        }
        public virtual void OnLeftRoom()
        {
            
        }
        #endregion
    }
}

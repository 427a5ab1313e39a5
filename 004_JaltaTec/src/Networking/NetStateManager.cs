/*
 * Owns the connection state machine. On Start it creates one child GameObject per NetState type,
 * wires each state's change requests to ChangeState and enters NotConnected. From then on,
 * transitions happen only when a state requests one. The current state and the lookup table are
 * static, so CurrentStateType and the events are used without an instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Realtime;
using JaltaTec.Settings;
using UnityEngine;

namespace Networking
{
    using Pun = Photon.Pun;

    public class NetStateManager : MonoSingleton<NetStateManager>
    {
        public static event Action<NetStateType> E_StateChanged;
        public static event Action<NetStateType> E_StateExited;

        public static readonly string PROTOCOL_VERSION = "0.0.1";

        private static NetActionRequirementsMonitor _startRequirementsMonitor = null;

        private static Dictionary<NetStateType, NetState> _netStatesByType = null;
        private static NetState _state = null;
        private static bool _isInitialized = false;

        // Accessors ----------------------------------------------------------------------------
        public static NetStateType CurrentStateType => _state != null ? _state.Type : NetStateType.NotInitialized;

        // Unity API ----------------------------------------------------------------------------
        private void Start()
        {
            InitializeNetStates();
        }

        // Helper Methods -----------------------------------------------------------------------
        private void InitializeNetStates()
        {
            // The static flag stops the states from being built twice, even by a second manager
            // instance.
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;
            _netStatesByType = new Dictionary<NetStateType, NetState>(NetState.NetStatesByType.Count);
            foreach (var netState in NetState.NetStatesByType.Keys)
            {
                GameObject go = new GameObject(netState.ToString())
                {
                    transform =
                    {
                        parent = transform
                    }
                };
                // AddComponent creates the mapped type. The cast exposes it through the NetState
                // base.
                NetState state = go.AddComponent(NetState.NetStatesByType[netState]) as NetState;
                state.Initialize();
                state.E_StateChangeRequested += ChangeState;
                E_StateChanged += HandleNotConnectedState;
                // Each state starts inactive, and only the entered state is active.
                go.SetActive(false);
                // Keyed by the component's own Type, so each map key must agree with the Type its
                // class reports.
                _netStatesByType.Add(state.Type, state);
            }

            // NotConnected is entered first and schedules the first connection attempt.
            _state = _netStatesByType[NetStateType.NotConnected];
            _state.Enter();
        }
        
        private void ChangeState(NetStateType nextStateType)
        {
            if (ConnectionHandler.AppQuits) //we don't want to try to change state if we are quitting
                return;
            
            // Order: the old state exits and unregisters its callbacks, E_StateExited reports the
            // old type, the current state is swapped, E_StateChanged reports the new type, and
            // only then does the new state enter. E_StateChanged listeners see CurrentStateType
            // already updated, but before the new state has registered its callbacks.
            _state.Exit();
            E_StateExited?.Invoke(_state.Type);
            _state = _netStatesByType[nextStateType];
            E_StateChanged?.Invoke(nextStateType);
            _state.Enter();
        }

        private void HandleNotConnectedState(NetStateType nextState)
        {
        }
        
        private IEnumerator Reconnection()
        {
            while (true)
            {
                yield return null;
            }
        }
    }
}

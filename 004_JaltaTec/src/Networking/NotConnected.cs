/*
 * Starting state of the machine. On enter it disconnects, then calls ConnectUsingSettings after a
 * 5 s wait. Each disconnect callback schedules another attempt 5 s later, so failed connections
 * retry at that pace. Once the master server connection succeeds, it requests InMasterServer.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using JaltaTec.Settings;
using UnityEngine;

namespace Networking
{
    public class NotConnected : NetState
    {
        public override NetStateType Type => NetStateType.NotConnected;

        private IEnumerator m_connectionRetryCoroutine;
        private float m_connectRetryInterval = 5;
        private WaitForSeconds m_connectRetryDelay;
        private string m_region;

        private void Awake()
        {
            // The WaitForSeconds is created once and reused for every retry.
            m_connectRetryDelay = new WaitForSeconds(m_connectRetryInterval);
            m_region = "EU";
        }

        protected override void HandleEnter()
        {
            // Disconnecting first means each attempt starts from the disconnected state.
            PhotonNetwork.Disconnect();
            PhotonNetwork.AddCallbackTarget(this);
            ReconnectToTheMasterServer(m_region);
        }
        protected override void HandleExit()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        private void ConnectToMasterServer(string region)
        {
            // When shared experience is disabled, this returns without attempting a connection,
            // and the machine stays in NotConnected.
            if (!SettingsManager.CurrentDevSettings.SharedExperienceEnabled)
                return;
            
            m_region = region;
            PhotonNetwork.ConnectUsingSettings();
        }
        private void ReconnectToTheMasterServer(string region)
        {
            // Cancelling a pending attempt first prevents repeated disconnects from stacking
            // several timers.
            StopReconnectionCoroutine();
            StartReconnectionCoroutine(region);
        }

        #region Coroutines

        private void StartReconnectionCoroutine(string region)
        {
            m_connectionRetryCoroutine = GetConnectionRetryCoroutine(region);
            StartCoroutine(m_connectionRetryCoroutine);
        }
        private void StopReconnectionCoroutine()
        {
            if (m_connectionRetryCoroutine != null)
            {
                StopCoroutine(m_connectionRetryCoroutine);
            }
        }
        private IEnumerator GetConnectionRetryCoroutine(string region)
        {
            yield return m_connectRetryDelay;
            ConnectToMasterServer(region);
        }

        #endregion

        public override void OnConnectedToMaster()
        {
            e_stateChangeRequested(NetStateType.InMasterServer);
        }
        public override void OnConnected()
        {
        }

        public override void OnDisconnected(DisconnectCause cause)
        {
            // Calls Disconnect again, then schedules a fresh attempt after the 5 s delay.
            PhotonNetwork.Disconnect();
            ReconnectToTheMasterServer(m_region);
        }
    }
}

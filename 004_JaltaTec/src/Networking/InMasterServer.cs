/*
 * Joins the default Photon lobby after a master-server connection and hands over to InLobby once
 * the join is confirmed. If JoinLobby refuses the request, a coroutine retries it every half
 * second until it is accepted. A disconnect at any point sends the machine back to NotConnected.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using UnityEngine;

namespace Networking
{
    public class InMasterServer : NetState
    {
        public override NetStateType Type => NetStateType.InMasterServer;

        private IEnumerator m_connectionRetryCoroutine;
        /// <summary>
        /// Built from the static interval below. Static fields are initialized before any instance
        /// field, so this delay is 0.5 s despite the declaration order.
        /// </summary>
        private readonly WaitForSeconds m_connectRetryDelay = new WaitForSeconds(m_connectRetryInterval);
        private static readonly float m_connectRetryInterval = .5f;

        private TypedLobby m_lobby;

        protected override void HandleEnter()
        {
            PhotonNetwork.AddCallbackTarget(this);
            ConnectToTheLobby();
        }
        protected override void HandleExit()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }


        private void ConnectToTheLobby()
        {
            // Kept in a field so the retry coroutine asks for the same lobby.
            m_lobby = TypedLobby.Default;

            // JoinLobby returns false when the request could not be sent. A request that was sent
            // is answered later through OnJoinedLobby.
            if (!PhotonNetwork.JoinLobby(m_lobby))
            {
                ReconnectToTheLobby();
            }
        }
        private void ReconnectToTheLobby()
        {
            // Stopping any running loop first keeps at most one retry loop alive.
            StopReconnectionCoroutine();
            StartReconnectionCoroutine();
        }

        #region Coroutines

        private void StartReconnectionCoroutine()
        {
            m_connectionRetryCoroutine = GetConnectionRetryCoroutine();
            StartCoroutine(m_connectionRetryCoroutine);
        }
        private void StopReconnectionCoroutine()
        {
            if (m_connectionRetryCoroutine != null)
            {
                StopCoroutine(m_connectionRetryCoroutine);
            }
        }
        private IEnumerator GetConnectionRetryCoroutine()
        {
            // The first retry comes one frame after the refused call, then one every 0.5 s until
            // JoinLobby accepts. Exit deactivates the GameObject, which ends the loop in Unity.
            yield return null;
            while (!PhotonNetwork.JoinLobby(m_lobby))
            {
                yield return m_connectRetryDelay;
            }
        }

        #endregion

        public override void OnJoinedLobby()
        {
            e_stateChangeRequested(NetStateType.InLobby);
        }
        public override void OnLeftLobby()
        {

        }
        public override void OnDisconnected(DisconnectCause cause)
        {
            e_stateChangeRequested(NetStateType.NotConnected);
        }
    }
}

/*
 * Switches which of two session controller behaviours is enabled, host or client. It acts only
 * while the local client is inside a Photon room.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

namespace Networking
{
    public class NetInitializer : MonoBehaviour
    {
        [SerializeField] private Button _sessionButton;

        [SerializeField]
        private GameObject m_sessionPanel;

        // Components
        private MonoBehaviour m_hostSessionController;
        private MonoBehaviour m_clientSessionController;

        public void SetSessionControllerActive(bool host)
        {
            // Outside a room the call does nothing, and both controllers keep their current
            // enabled state.
            if (PhotonNetwork.InRoom)
            {
                if (host)
                {
                    // The other controller is disabled before the requested one is enabled. After
                    // the call, only the requested controller of the two is enabled.
                    DeactivateClientController();
                    ActivateHostController();
                }
                else
                {
                    DeactivateHostController();
                    ActivateClientController();
                }
            }
        }

        private void ActivateClientController()
        {
            bool currentlyActive = m_clientSessionController.enabled;
            m_clientSessionController.enabled = true;
        }

        private void DeactivateClientController()
        {
            m_clientSessionController.enabled = false;
        }

        private void ActivateHostController()
        {
            bool currentlyActive = m_hostSessionController.enabled;
            m_hostSessionController.enabled = true;
        }

        private void DeactivateHostController()
        {
            m_hostSessionController.enabled = false;
        }
    }
}

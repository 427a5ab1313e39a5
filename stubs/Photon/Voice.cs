// Stand-in for Photon Voice (Photon.Voice.Unity, Photon.Voice.PUN): no audio; the voice client follows PUN's room (game server; see README).
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Voice.Unity
{
    // Holds the transmit state only; no microphone is opened.
    public class Recorder : MonoBehaviour
    {
        public bool TransmitEnabled { get; set; }
    }

    public class Speaker : MonoBehaviour
    {
    }
}

namespace Photon.Voice.PUN
{
    using Photon.Voice.Unity;

    public class PhotonVoiceNetwork : ConnectionHandler
    {
        internal static PhotonVoiceNetwork s_Instance;
        private LoadBalancingClient m_Client;

        // Made on first use if the scene holds none, as Photon Voice does.
        public static PhotonVoiceNetwork Instance
        {
            get
            {
                if (s_Instance != null) return s_Instance;
                s_Instance = FindObjectOfType<PhotonVoiceNetwork>();
                if (s_Instance == null)
                {
                    var go = new GameObject("PhotonVoiceNetwork");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<PhotonVoiceNetwork>();
                }
                return s_Instance;
            }
        }

        public LoadBalancingClient Client => m_Client ?? (m_Client = new LoadBalancingClient(true));
        public ClientState ClientState => Client.State;
    }

    public class PhotonVoiceView : MonoBehaviourPun
    {
        public Recorder RecorderInUse => GetComponent<Recorder>();
        public Speaker SpeakerInUse => GetComponent<Speaker>();
    }
}

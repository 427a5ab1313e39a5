using Photon.Pun;
using JaltaTec;
using JaltaTec.Networking;
using UnityEngine;


public class SharedExperienceRPCAgent : MonoBehaviourPun
{
}

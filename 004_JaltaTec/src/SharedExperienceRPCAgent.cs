/*
 * A Photon-aware MonoBehaviour that declares no members of its own.
 */
using Photon.Pun;
using JaltaTec;
using UnityEngine;


public class SharedExperienceRPCAgent : MonoBehaviourPun
{
}

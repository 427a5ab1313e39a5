/*
 * Exposes a string and a Photon Hashtable as public fields, both null until assigned.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;

public class PlayerCustomPropsDebug : MonoBehaviour
{
    public string PropsValue = null;
    public ExitGames.Client.Photon.Hashtable Props = null;
}

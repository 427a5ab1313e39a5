/*
 * Concrete NVW session controller; all of its behavior, including the avatar RPCs, comes from the
 * Oculus controller bound to the NVW base type.
 */
using System.Collections;
using Oculus.Avatar2;
using Photon;
using ExitGames;
using ExitGames.Client;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Player = Photon.Realtime.Player;

namespace Networking
{
    public class SessionControllerNVW : SessionControllerOculus<SessionControllerBase_NVW>
    {
    }
}

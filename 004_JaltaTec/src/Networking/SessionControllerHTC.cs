/*
 * Binds the generic session controller to the HTC base type and declares the two avatar RPC
 * endpoints, which accept avatar bytes but do nothing with them on this platform.
 */
using System.Collections;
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
    public class SessionControllerHTC : SessionController<SessionControllerBase_HTC>
    {
        [PunRPC]
        public void UpdateAvatar(byte[] data, PhotonMessageInfo info)
        {
        }

        [PunRPC]
        public void UpdateMockedAvatar(byte[] data, PhotonMessageInfo info)
        {
        }

    }
}

/*
 * Shared controller for Oculus-based platforms. Its two avatar RPCs forward the received bytes,
 * keyed by the sender's actor number from the Photon message info, to the matching methods of the
 * platform base object.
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
    public abstract class SessionControllerOculus<T> : SessionController<T> where T : SessionControllerBase_Oculus, new()
    {
        [PunRPC]
        public void UpdateAvatar(byte[] data, PhotonMessageInfo info)
        {
            Base.UpdateAvatar(info.Sender.ActorNumber, data);
        }

        [PunRPC]
        public void UpdateMockedAvatar(byte[] data, PhotonMessageInfo info)
        {
            Base.UpdateMockedAvatar(info.Sender.ActorNumber, data);
        }
    }
}

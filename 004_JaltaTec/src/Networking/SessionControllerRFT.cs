/*
 * RFT controller on the Oculus path. Its Awake override runs the inherited Awake first and then
 * the base object's own Awake.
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
    public class SessionControllerRFT : SessionControllerOculus<SessionControllerBase_RFT>
    {
        protected override void Awake()
        {
            base.Awake();
            Base.Awake();

        }
    }
}

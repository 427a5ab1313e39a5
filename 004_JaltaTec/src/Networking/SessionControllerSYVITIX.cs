using System.Collections;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec;
using JaltaTec.Settings;
using JaltaTec.UI;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using UnityEngine;

namespace Networking
{
    /// <summary>
    /// Uses SessionControllerBase_SYVITIX as its base type argument.
    /// </summary>
    public class SessionControllerSYVITIX : SessionController<SessionControllerBase_SYVITIX>
    {
    }
}

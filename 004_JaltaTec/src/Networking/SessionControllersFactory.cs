/*
 * Maps a session-controller base type to its platform-specific client and host module classes by
 * comparing T against each of four known base types in turn.
 */
using System;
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
    internal static class SessionControllersFactory<T> where T : SessionControllerBase, new()
    {
        /// <summary>
        /// The match uses typeof equality, so a subclass of a listed base type does not match and
        /// falls through to the exception. The 'as' cast yields null if the created class does not
        /// derive from SessionControllerClientModule&lt;T&gt;.
        /// </summary>
        public static SessionControllerClientModule<T> GetClientController()
        {
            if (typeof(T) == typeof(SessionControllerBase_SYVITIX))
                return new ClientSessionController_SYVITIX() as SessionControllerClientModule<T>;
            if (typeof(T) == typeof(SessionControllerBase_RFT))
                return new ClientSessionController_RFT() as SessionControllerClientModule<T>;
            if (typeof(T) == typeof(SessionControllerBase_HTC))
                return new ClientSessionController_HTC() as SessionControllerClientModule<T>;
            if (typeof(T) == typeof(SessionControllerBase_NVW))
                return new ClientSessionController_NVW() as SessionControllerClientModule<T>;

            // Any T outside the four listed types throws an ArgumentException with no message.
            throw new System.ArgumentException();
        }

        /// <summary>
        /// Same mapping as GetClientController, but for host modules; the two lists must be kept in
        /// step whenever a platform is added.
        /// </summary>
        public static SessionControllerHostModule<T> GetHostController()
        {
            if (typeof(T) == typeof(SessionControllerBase_SYVITIX))
                return new HostSessionController_SYVITIX() as SessionControllerHostModule<T>;
            if (typeof(T) == typeof(SessionControllerBase_RFT))
                return new HostSessionController_RFT() as SessionControllerHostModule<T>;
            if (typeof(T) == typeof(SessionControllerBase_HTC))
                return new HostSessionController_HTC() as SessionControllerHostModule<T>;
            if (typeof(T) == typeof(SessionControllerBase_NVW))
                return new HostSessionController_NVW() as SessionControllerHostModule<T>;
            throw new System.ArgumentException();
        }
    }
}

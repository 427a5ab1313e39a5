/*
 * Publishes the local player's profile to Photon as custom player properties and sets a nickname.
 * This runs one frame after Start and again each time UserInfo raises E_Set, until the component
 * is destroyed.
 */
using System;
using System.Collections;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Networking
{
    public class NetUserInitializer : MonoBehaviour
    {
        public static readonly string GALLERIES_KEY = "Galleries";
        public static readonly string OCULUS_ID_KEY = "OculusID";
        public static readonly string OCULUS_SCOPEID_KEY = "OculusScopeID";
        public static readonly string VR_MODEL_KEY = "Platform";
        public static readonly string SE_VERSION_KEY = "SEVersion";
        public static readonly string IS_NATIVE_USER = "IsNativeUser";

        private IEnumerator Start()
        {
            yield return null; //waiting one frame makes sure all the components are initialized.

            RefreshCurrentNetUser();
            UserInfo.E_Set += RefreshCurrentNetUser;
        }

        private void RefreshCurrentNetUser()
        {
            // The version code and device model are sent on every refresh. The mocked-avatar flag
            // is added only for devices that use it, and the native-user flag is always added.
            Hashtable userProperties = new Hashtable
            {
                {SE_VERSION_KEY, SessionControllerBase.SharedExperienceVersionCode},
                {VR_MODEL_KEY, VrDevice.Model.ToString()}
            };

            if (VrDevice.UsesMockedAvatar())
            {
                userProperties.Add(SessionControllerBase_Oculus.MOCKED_AVATAR_KEY, 1);
            }
            
            userProperties.Add(IS_NATIVE_USER, true);

            PhotonNetwork.LocalPlayer.SetCustomProperties(userProperties);
            
            // The nickname is the checksum followed by the local time as 12-hour hour, minutes,
            // seconds and milliseconds. For example, 14:05:09.123 gives the suffix 020509123.
            PhotonNetwork.LocalPlayer.NickName = GlobalInitializer.Checksum + DateTime.Now.ToString("hhmmssfff");
        }

        /// <summary>
        /// Because of the Conditional attributes, calls to this method are compiled only when
        /// VR_RIFT or VR_QUEST is defined; in other builds the calls are removed.
        /// </summary>
        [System.Diagnostics.Conditional("VR_RIFT")]
        [System.Diagnostics.Conditional("VR_QUEST")]
        private void SetPlayerOculusId(Hashtable userProperties)
        {
            // Both ids are added only when OculusID is nonzero. The setup flag additionally needs
            // a nonzero scoped id.
            if (LocalAvatarSpawner.OculusID != 0)
            {
                userProperties.Add(OCULUS_ID_KEY, (Int64) LocalAvatarSpawner.OculusID);
                userProperties.Add(OCULUS_SCOPEID_KEY, (Int64) LocalAvatarSpawner.OculusScopedID);

                if (LocalAvatarSpawner.OculusScopedID != 0)
                {
                    SessionControllerBase_Oculus.avatarPropertySetupWasDone = true;
                }
            }
        }

        void OnDestroy()
        {
            // Unsubscribing keeps E_Set from reaching a destroyed component.
            UserInfo.E_Set -= RefreshCurrentNetUser;
        }
    }
}

/*
 * Reads typed values back out of Photon player and room custom properties stored under the key
 * constants of the session controllers and NetUserInitializer. Most getters look up one key, cast
 * the boxed value, and fall back to a default such as -1, 0, an empty string, Sticky or Unknown
 * when the key is missing. Several also catch cast errors and return that default. Seat lookups
 * pass the stored seat index, or the room's last seat, to
 * SessionControllerBase_Oculus.GetSeatPosition. The last method maps a gallery to a guided-session
 * key string, choosing by forced follow mode and then by space type.
 */
using System;
using JaltaTec.Pano;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Networking
{
    public static class SharedExperiencePhotonExtensions
    {
        /// <summary>
        /// Returns -1 when the seat key is absent or its value is not a boxed int. The failed cast
        /// is caught and -1 is kept.
        /// </summary>
        public static int GetAvatarSeatIndex(this Player player)
        {
            var seatIndex = -1;

            try
            {
                if (player.CustomProperties.ContainsKey(SessionControllerBase_Oculus.AVATAR_SEAT_INDEX_KEY))
                {
                    seatIndex = (int) player.CustomProperties[SessionControllerBase_Oculus.AVATAR_SEAT_INDEX_KEY];
                }
            }
            catch (Exception e)
            {
            }

            return seatIndex;
        }

        /// <summary>
        /// Never returns false. With no seat index, the last seat is used: GetMaxAvatarsInRoom() -
        /// 1, for example seat 3 in a four-seat room. That path reads PhotonNetwork.CurrentRoom.
        /// </summary>
        public static bool TryGetPlayersAvatarPosition(this Player player, out Vector3 position)
        {
            var seatIndex = player.GetAvatarSeatIndex();

            if (seatIndex > -1)
            {
                position = SessionControllerBase_Oculus.GetSeatPosition(seatIndex);
            }
            else
            {
                position = SessionControllerBase_Oculus.GetSeatPosition(PhotonNetwork.CurrentRoom.GetMaxAvatarsInRoom() - 1);
            }

            return true;
        }

        /// <summary>
        /// When the key is missing, rightHandness is left true and the method returns false.
        /// </summary>
        public static bool TryGetPlayersAvatarHandness(this Player player, out bool rightHandness)
        {
            rightHandness = true;
            object avatarHandnessObj;
            if (!player.CustomProperties.TryGetValue(SessionControllerBase_Oculus.AVATAR_HAND_USED_KEY, out avatarHandnessObj))
            {
                return false;
            }

            rightHandness = (bool) avatarHandnessObj;

            return true;
        }

        /**
         * If the player's already re-centered, this will be filled out
         * with the amount they've rotated.
         */
        public static bool TryGetPlayersViewCorrection(this Player player, out float correctionAngle)
        {
            // Returns false and 0 when the key is absent. A stored value must be a boxed float.
            correctionAngle = 0;
            object correctionAngleObj;
            if (!player.CustomProperties.TryGetValue(SessionControllerBase_Oculus.AVATAR_VIEW_CORRECTION_KEY, out correctionAngleObj))
            {
                return false;
            }

            correctionAngle = (float) correctionAngleObj;

            return true;
        }

        /**
         * If the player has an assigned Oculus ID, this will be filled out
         * with that ID number.
         */
        public static bool TryGetPlayersOculusId(this Player player, out ulong oculusId)
        {
            // Returns true even when the key is absent, so the result alone does not show whether
            // an ID was found. In that case oculusId is 0.
            oculusId = 0;
            object oculusIdObj;
            if (!player.CustomProperties.TryGetValue(NetUserInitializer.OCULUS_ID_KEY, out oculusIdObj))
            {
                return true;
            }

            // Unboxing must match the stored type exactly, so the value comes out as long before
            // conversion. A negative long wraps to a large ulong.
            oculusId = (ulong) (long) oculusIdObj;

            return true;
        }

        /// <summary>
        /// Both keys must be present, otherwise both outputs are zero and false is returned. Stored
        /// values must be boxed Vector3s.
        /// </summary>
        public static bool TryGetPlayersPointerOffset(this Player player, out Vector3 positionOffset, out Vector3 rotationOffset)
        {
            object positionObj;
            if (!player.CustomProperties.TryGetValue(SessionControllerBase_Oculus.POINTER_POSITION_OFFSET, out positionObj))
            {
                positionOffset = Vector3.zero;
                rotationOffset = Vector3.zero;
                return false;
            }

            object rotationObj;
            if (!player.CustomProperties.TryGetValue(SessionControllerBase_Oculus.POINTER_ROTATION_OFFSET, out rotationObj))
            {
                positionOffset = Vector3.zero;
                rotationOffset = Vector3.zero;
                return false;
            }

            positionOffset = (Vector3) positionObj;
            rotationOffset = (Vector3) rotationObj;

            return true;
        }
        
        /// <summary>
        /// Follows the same rule as TryGetPlayersOculusId, but for the scoped ID key.
        /// </summary>
        public static bool TryGetPlayersScopedOculusId(this Player player, out ulong oculusId)
        {
            oculusId = 0;
            object oculusIdObj;
            if (!player.CustomProperties.TryGetValue(NetUserInitializer.OCULUS_SCOPEID_KEY, out oculusIdObj))
            {
                return true;
            }

            oculusId = (ulong) (long) oculusIdObj;

            return true;
        }
        
        /// <summary>
        /// Falls back to SessionManager.MaxAvatarsInRoom when the key is missing or its value is
        /// not a boxed byte.
        /// </summary>
        public static byte GetMaxAvatarsInRoom(this RoomInfo roomInfo)
        {
            try
            {
                object outValue;
                if (roomInfo.CustomProperties.TryGetValue(SessionControllerBase_Oculus.AVATAR_MAX_SEATS_KEY, out outValue))
                {
                    return (byte) outValue;
                }
            }
            catch (Exception e)
            {
            }

            return SessionManager.MaxAvatarsInRoom;
        }

        /// <summary>
        /// A missing or non-int version value leaves 1 through the catch.
        /// SessionControllerBase.SharedExperienceVersionCode is 3.
        /// </summary>
        public static int GetSEVersion(this Player player)
        {
            int version = 1;
            try
            {
                version = (int) player.CustomProperties[NetUserInitializer.SE_VERSION_KEY];
            }
            catch (Exception e)
            {
                // ignored
            }

            return version;
        }
        
        /// <summary>
        /// A null player gives Unknown. A stored model string is parsed by enum name, and a null or
        /// unknown name leaves Unknown. With no model key, players not flagged as native users are
        /// reported as Web, and native users as Unknown.
        /// </summary>
        public static VrDevice.VrModel GetVRDeviceModel(this Player player)
        {
            if (player == null)
            {
                return VrDevice.VrModel.Unknown;
            }

            var model = VrDevice.VrModel.Unknown;
            object modelObj;

            if (player.CustomProperties.TryGetValue(NetUserInitializer.VR_MODEL_KEY, out modelObj))
            {
                var modelString = modelObj as string;
                try
                {
                    model = (VrDevice.VrModel)Enum.Parse(typeof(VrDevice.VrModel), modelString);
                }
                catch 
                {
                }
            }
            else 
            {
                object isNativeUserObj;
                if (!player.CustomProperties.TryGetValue(NetUserInitializer.IS_NATIVE_USER, out isNativeUserObj) || !(bool)isNativeUserObj)
                {
                    return VrDevice.VrModel.Web;
                }
            }

            return model;
        }

        /// <summary>
        /// An empty string means the player has published no pano. OnPanoSelected in
        /// SessionControllerBase writes this key.
        /// </summary>
        public static string GetPanoId(this Player player)
        {
            object panoIdObj;

            if (!player.CustomProperties.TryGetValue(SessionControllerBase.PanoIdKey, out panoIdObj))
            {
                return "";
            }

            return (string) panoIdObj;
        }

        /// <summary>
        /// A missing key gives Sticky. A value boxed as another numeric type fails the int unbox
        /// and is retried with Convert.ToInt32, so a boxed byte 2 becomes (FollowMode)2. Any other
        /// failure also gives Sticky.
        /// </summary>
        public static FollowMode GetFollowMode(this RoomInfo roomInfo)
        {
            try
            {
                var followModeIndex = (int) FollowMode.Sticky;
                object followModeObj;
                var keyFound = roomInfo.CustomProperties.TryGetValue(SessionControllerBase.FollowModeKey, out followModeObj);

                try
                {
                    followModeIndex = (int) followModeObj;
                }
                catch (InvalidCastException e)
                {
                    followModeIndex = Convert.ToInt32(followModeObj);
                }

                return keyFound ? (FollowMode) followModeIndex : FollowMode.Sticky;
            }
            catch (Exception e)
            {

            }

            return FollowMode.Sticky;
        }

        /// <summary>
        /// The room getters below share one pattern: a missing key gives an empty string (0 for
        /// video time), and a present value is cast without a catch.
        /// </summary>
        public static string GetGalleryId(this RoomInfo roomInfo)
        {
            object galleryIdObj;

            if (!roomInfo.CustomProperties.TryGetValue(SessionControllerBase.GalleryIdParamKey, out galleryIdObj))
            {
                return "";
            }

            return (string) galleryIdObj;
        }

        public static string GetPanoId(this RoomInfo roomInfo)
        {
            object panoIdObj;

            if (!roomInfo.CustomProperties.TryGetValue(SessionControllerBase.PanoIdKey, out panoIdObj))
            {
                return "";
            }

            return (string) panoIdObj;
        }

        public static string GetGuidedSessionKey(this RoomInfo roomInfo)
        {
            object guidedSessionObj;

            if (!roomInfo.CustomProperties.TryGetValue(SessionControllerBase.GuidedSessionKey, out guidedSessionObj))
            {
                return "";
            }

            return (string) guidedSessionObj;
        }

        public static float GetVideoTime(this RoomInfo roomInfo)
        {
            object videoTimeObj;

            if (!roomInfo.CustomProperties.TryGetValue(SessionControllerBase.VideoTimeKey, out videoTimeObj))
            {
                return 0;
            }

            return (float) videoTimeObj;
        }
        
        /// <summary>
        /// Gives null both when the key is absent and when it holds null, which is how
        /// OnPanoSelected clears the angle. A value that is not a boxed float is caught and also
        /// gives null.
        /// </summary>
        public static float? GetLandingAngleOverride(this RoomInfo roomInfo)
        {
            try
            {
                object landingAngleObj;

                if (roomInfo.CustomProperties.TryGetValue(SessionControllerBase.LandingAngleKey, out landingAngleObj))
                {
                    if (landingAngleObj != null)
                    {
                        return (float)landingAngleObj;
                    }
                }
            }
            catch(Exception e)
            {

            }

            return null;
        }


        /**
         * We gate off the gallery ID to guided session key conversion here, because guided sessions
         * are not currently supported in free-roam SE.
         */
        public static string GetGuidedSessionKey(this Gallery gallery)
        {
            // Precedence is the gallery's own forced mode, then the user's forced mode, then the
            // space type. Example: a gallery forced to CrossTour returns its ParentId if one is
            // set, otherwise its own Id. FreeRoam gives an empty string.
            FollowMode? followMode = gallery.ForcedFollowMode;
            
            // prefer a server specified followmode
            if (followMode != null)
            {
                if(followMode == FollowMode.FreeRoam)
                {
                    return "";
                }

                if (followMode == FollowMode.CrossTour)
                {
                    return gallery.ParentId.IsNullOrEmpty() ? gallery.Id : gallery.ParentId;
                }

                return gallery.Id;
            }
            
            // A user forced to Sticky gets the main organization's space id instead of the gallery
            // id. Other user-forced modes, except FreeRoam, fall through to the gallery id.
            if (UserInfo.HasInstance && UserInfo.Instance.ForcedFollowMode != null)
            {
                switch (UserInfo.Instance.ForcedFollowMode.Value)
                {
                    case FollowMode.Sticky:
                    {
                        return UserInfo.Instance.MainOrganization.SpaceId;
                    }
                    case FollowMode.FreeRoam:
                    {
                        return "";
                    }
                }

                return gallery.Id;
            }

            // Public spaces with no forced mode get no guided-session key.
            if (gallery.SpaceType == SpaceType.PublicSpace)
            {
                return "";
            }

            return gallery.Id;
        }
    }
}

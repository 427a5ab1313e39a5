/*
 * Holds the remote account payload read by Newtonsoft.Json: galleries, projects, tier and user
 * info. Setting UserInfo makes that user the Owner of each gallery already in the list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JaltaTec.Pano
{
    [Serializable]
    public class RemoteData
    {
        UserInfo _userInfo;

        public int StatusCode { get; set; }
        public List<RemoteGallery> Galleries { get; set; }
        public List<RemoteProject> Projects { get; set; }

        /// <summary>
        /// JsonProperty maps the JSON key "Tier" and lets the serializer fill this private setter.
        /// </summary>
        [JsonProperty("Tier")]
        public string UserTier
        {
            get;
            private set;

        }

        [JsonProperty]
        public UserInfo UserInfo
        {
            // The owner is pushed only to galleries present when UserInfo is set; a Galleries list
            // assigned afterwards keeps whatever Owner its items had.
            get => _userInfo; set
            {
                _userInfo = value;
                if (Galleries != null)
                {
                    foreach (var g in Galleries)
                    {
                        g.Owner = _userInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Prefers the first project's splash info, then the first gallery's. A null or empty list
        /// is skipped, and null is returned when both are.
        /// </summary>
        public RemoteSplashCustomContentInfo GetDlinkCustomSettings()
        {
            if(Projects?.Count > 0)
            {
                return Projects[0].GetSplashInfo();
            }

            if(Galleries?.Count > 0)
            {
                return Galleries[0].GetSplashInfo();
            }

            return null;
        }
    }
}

/*
 * Decides whether a remote player's gallery content matches this client's, as a prerequisite for
 * sharing a session. The local side builds a snapshot of its public-space and group-space
 * galleries, each as an id, a timestamp and the ordered ids and timestamps of its panoramics, and
 * serializes it to JSON with Json.NET. IsFulfilledForPlayer reads such a JSON string from the
 * player's custom properties, deserializes it and requires every local gallery to appear among the
 * player's with equal value. The nested match types carry the value equality that this comparison
 * relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using JaltaTec.Pano;
using UnityEngine;

namespace Networking
{
    public class SessionJoinPrerequisite
    {
        /// <summary>
        /// Ignores the player and always returns true.
        /// </summary>
        [Obsolete]
        public static bool AreAllFulfilledForPlayer(Player player)
        {
            return true;
        }
    }

    public class GalleriesMatch : SessionJoinPrerequisite
    {
        private class MatchData
        {
            [JsonProperty]
            public List<GalleryMatchData> Galleries { get; private set; }

            /// <summary>
            /// Parameterless constructors let Json.NET create these types during deserialization,
            /// and the [JsonProperty] attributes let it fill the private and protected setters.
            /// </summary>
            public MatchData()
            {
            }

            public MatchData(List<Gallery> galleries)
            {
                Galleries = galleries.Select(gallery => new GalleryMatchData(gallery)).ToList();
            }
        }

        public class GalleryMatchData : ContentMatchData
        {
            [JsonProperty]
            public List<ContentMatchData> Panos { get; private set; }

            public GalleryMatchData()
            {
            }

            public GalleryMatchData(string id, string timestamp, List<ContentMatchData> panos) : base(id, timestamp)
            {
                Panos = panos;
            }

            /// <summary>
            /// Panoramics keep their source order, which matters because gallery equality compares
            /// the pano lists in sequence.
            /// </summary>
            public GalleryMatchData(Gallery gallery) : base(gallery.Id, gallery.Timestamp)
            {
                Panos = gallery.Panoramics.Select(pano => new ContentMatchData(pano)).ToList();
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                return Equals(obj as GalleryMatchData);
            }

            /// <summary>
            /// Two galleries are equal only when ids and timestamps match and their pano lists hold
            /// equal entries in the same order; a null argument fails in the base check before
            /// Panos is touched.
            /// </summary>
            public bool Equals(GalleryMatchData p)
            {
                return base.Equals(p) && Panos.SequenceEqual(p.Panos);
            }

            /// <summary>
            /// Hashes only id and timestamp, which equal galleries always share, so Except in
            /// TestGalleriesMatch still groups equal galleries together.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        public class ContentMatchData
        {
            [JsonProperty]
            public string Id { get; protected set; }

            [JsonProperty]
            public string Timestamp { get; protected set; }


            public ContentMatchData()
            {
            }


            public ContentMatchData(string id, string timestamp)
            {
                Id = id;
                Timestamp = timestamp;
            }

            public ContentMatchData(PanoramicContent panoramic)
            {
                Id = panoramic.Id;
                Timestamp = panoramic.Timestamp;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                return Equals(obj as ContentMatchData);
            }

            public bool Equals(ContentMatchData p)
            {
                if (p == null)
                    return false;
                return Id == p.Id && 
                       Timestamp == p.Timestamp;
            }

            public override int GetHashCode()
            {
                // Null parts hash to 0, so entries with a missing id or timestamp can still be
                // hashed.
                return (Id == null ? 0 : Id.GetHashCode()) ^
                       (Timestamp == null ? 0 : Timestamp.GetHashCode());
            }
        }

        public static bool IsFulfilledForPlayer(Player player)
        {
            // A player without the key fails without any parsing; the stored value is cast to
            // string, so it must be the JSON text itself.
            return player.CustomProperties.ContainsKey(NetUserInitializer.GALLERIES_KEY)
                   && TestMatch((string) player.CustomProperties[NetUserInitializer.GALLERIES_KEY]);
        }

        private static MatchData GetLocalMatchData()
        {
            GalleryLibrary galleryLibrary = ContentManager.Instance.GalleryLibrary;
            List<Gallery> localGalleries = galleryLibrary.GetBySpaceType(SpaceType.PublicSpace);
            // Public-space galleries come first, then group-space ones; only these two space types
            // take part in matching.
            localGalleries.AddRange(galleryLibrary.GetBySpaceType(SpaceType.GroupSpace));
            return new MatchData(localGalleries);
        }

        public static string GetMatchDataJson()
        {
            return JsonConvert.SerializeObject(GetLocalMatchData());
        }

        public static bool TestMatch(string matchDataJson)
        {
            MatchData otherData = null;
            // Malformed JSON makes the match fail instead of throwing.
            try
            {
                otherData = JsonConvert.DeserializeObject<MatchData>(matchDataJson);
            }
            catch (Exception e)
            {
                return false;
            }

            MatchData localData = GetLocalMatchData();
            return TestGalleriesMatch(otherData.Galleries, localData.Galleries);
        }

        private static bool TestGalleriesMatch(List<GalleryMatchData> providedGalleries,
            List<GalleryMatchData> requiredGalleries)
        {
            // Passes when no required (local) gallery is absent from the provided ones, and extra
            // provided galleries are ignored. Example: local A and B against provided A, B and C
            // leaves nothing missing and gives true; provided A alone leaves B missing and gives
            // false.
            List<GalleryMatchData> missing = requiredGalleries.Except(providedGalleries).ToList();
            return !missing.Any();
        }
    }
}

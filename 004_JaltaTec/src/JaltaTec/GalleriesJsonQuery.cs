using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JaltaTec
{
    /// <summary>
    /// The query a deep link (share or magic link) puts on the portal's <c>/galleries</c> request: the
    /// link's whole query string, plus the parameters the loader reads from it. Saved as JSON in the
    /// stack of premium links.
    /// </summary>
    public class GalleriesJsonQuery
    {
        /// <summary>The link's query string with its leading '?', or "" when the link has none.</summary>
        [JsonProperty] public string FullQuery { get; private set; } = "";
        /// <summary>What the link opens: its gallery id, else its shared public id; null for other links.</summary>
        [JsonProperty] public string Id { get; private set; }
        [JsonProperty] public string GalleryId { get; private set; }
        /// <summary>"Gallery" or "Project"; a gallery link without the parameter is "Gallery", a link naming no tour "".</summary>
        [JsonProperty] public string ShareType { get; private set; } = "";
        [JsonProperty] public string SharePublicId { get; private set; }
        /// <summary>A stackable link joins the links saved before it instead of replacing them.</summary>
        [JsonProperty] public bool MagicLinkStackable { get; private set; }
        /// <summary>The tour owner's tier level (-1/100/500/1000/2000); -1 when the link has none.</summary>
        [JsonProperty] public int TierLevel { get; private set; } = -1;

        [JsonConstructor]
        private GalleriesJsonQuery()
        {
        }

        public GalleriesJsonQuery(Uri deepLink) : this(deepLink == null ? null : deepLink.IsAbsoluteUri ? deepLink.AbsoluteUri : deepLink.OriginalString)
        {
        }

        /// <summary>
        /// Takes an absolute link or a bare "?key=value&amp;..." query. Keys are matched without regard to
        /// case; values are URL-decoded.
        /// </summary>
        public GalleriesJsonQuery(string deepLink)
        {
            var start = deepLink?.IndexOf('?') ?? -1;
            if (start < 0)
                return;
            var end = deepLink.IndexOf('#', start);
            FullQuery = end < 0 ? deepLink.Substring(start) : deepLink.Substring(start, end - start);
            if (FullQuery.Length <= 1)
            {
                FullQuery = "";
                return;
            }

            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in FullQuery.Substring(1).Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var split = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(split < 0 ? pair : pair.Substring(0, split));
                if (!parameters.ContainsKey(key))
                    parameters[key] = split < 0 ? "" : Uri.UnescapeDataString(pair.Substring(split + 1).Replace('+', ' '));
            }

            GalleryId = Get(parameters, "galleryId");
            ShareType = Get(parameters, "shareType") ?? (GalleryId != null ? "Gallery" : "");
            SharePublicId = Get(parameters, "sharePublicId");
            Id = GalleryId ?? SharePublicId;
            var stackable = Get(parameters, "magicLinkStackable");
            MagicLinkStackable = stackable == "1" || (bool.TryParse(stackable, out var isStackable) && isStackable);
            if (int.TryParse(Get(parameters, "tierLevel"), out var tierLevel))
                TierLevel = tierLevel;
        }

        private static string Get(Dictionary<string, string> parameters, string key)
        {
            return parameters.TryGetValue(key, out var value) && value.Length > 0 ? value : null;
        }

        /// <summary>The suffix PortalAPI appends to <c>/galleries</c>.</summary>
        public override string ToString()
        {
            return FullQuery ?? "";
        }
    }
}

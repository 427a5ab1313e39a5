// Host side of the UnityWebRequest stand-in (not a Unity API): which host names go to this machine.
using System;
using System.Collections.Generic;

namespace EngineHost
{
    /// <summary>
    /// Maps host names to loopback base URLs. Read once from the environment variable THEVIEWER_HOSTS
    /// ("name=http://127.0.0.1:port;name2=http://127.0.0.1:port2"); Set/Clear change it at run time.
    /// A request for http(s)://name/path?query goes to base + /path?query, with the original host in an
    /// X-Forwarded-Host header. Any other host that is not loopback is refused without touching the
    /// network, so no run or test reaches another address.
    /// </summary>
    public static class HostMap
    {
        private static readonly Dictionary<string, Uri> Map = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);

        static HostMap()
        {
            Parse(Environment.GetEnvironmentVariable("THEVIEWER_HOSTS"));
        }

        /// <summary>Adds pairs in the environment variable's form.</summary>
        public static void Parse(string pairs)
        {
            foreach (var pair in (pairs ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var i = pair.IndexOf('=');
                if (i > 0)
                    Set(pair.Substring(0, i).Trim(), pair.Substring(i + 1).Trim());
            }
        }

        public static void Set(string host, string baseUrl)
        {
            lock (Map)
                Map[host] = new Uri(baseUrl);
        }

        public static void Clear()
        {
            lock (Map)
                Map.Clear();
        }

        /// <summary>The address actually contacted for <paramref name="uri"/>, or null when it is refused.</summary>
        public static Uri Route(Uri uri)
        {
            Uri target;
            lock (Map)
                Map.TryGetValue(uri.Host, out target);
            if (target != null)
                uri = new Uri(target.GetLeftPart(UriPartial.Authority) + target.AbsolutePath.TrimEnd('/') + uri.PathAndQuery);
            return uri.IsLoopback && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) ? uri : null;
        }
    }
}

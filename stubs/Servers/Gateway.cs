// Stand-in for the portal gateway (AppSettings.Gateway.Url): sign-in, sessions, device pairing, galleries,
// profiles, geolocation and magic-code resolution, answered from the data folder (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed partial class LoopbackServer
    {
        private sealed class Pairing
        {
            public string Code;
            public string AppInstanceId;
            public string User;
            public DateTime Issued;
        }

        private static readonly TimeSpan PairingLifetime = TimeSpan.FromMinutes(10);
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, Pairing> _pairings = new Dictionary<string, Pairing>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Session id to user public id, for the sessions open now.</summary>
        public IReadOnlyDictionary<string, string> Sessions
        {
            get { lock (_lock) return new Dictionary<string, string>(_sessions); }
        }

        private Response Route(Request r)
        {
            var s = r.Path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            switch (s[0])
            {
                case "restLogin" when s.Length == 1: return RestLogin(r);
                case "logout" when s.Length == 1: return Logout(r);
                case "generatePairingCodeV2" when s.Length == 1: return Post(r) ?? GeneratePairingCode(r);
                case "exchangeCredentialsV2" when s.Length == 1: return Post(r) ?? ExchangeCredentials(r);
                case "galleries" when s.Length == 1: return Galleries(r);
                case "profile" when s.Length == 2: return Profile(r, s[1]);
                case "geolocation" when s.Length == 1: return Geolocation(r);
                case "resolveShareLinkByCode" when s.Length == 2: return ResolveCode(s[1]);
                case "files" when s.Length >= 3: return ContentFile(r, s);
                case "topics" when s.Length == 2: return Topic(r, s[1]);
                case "_admin" when s.Length == 3 && s[1] == "pair": return Post(r) ?? AdminPair(r, s[2]);
            }
            return Error(404, "No route for " + r.Path);
        }

        private static Response Post(Request r)
        {
            return r.Method == "POST" ? null : Error(405, "Use POST").With("Allow", "POST");
        }

        /// <summary>The portal's answer shape (PortalResponse: StatusCode, Status, Message) with the same HTTP status.</summary>
        private static Response Error(int status, string message)
        {
            return Response.Json(status, Portal(status, message));
        }

        private static JObject Portal(int status, string message)
        {
            var text = status == 200 ? "OK" : status == 202 ? "PENDING" : status == 401 ? "UNAUTHORIZED" : status == 403 ? "FORBIDDEN" : status == 404 ? "NOT_FOUND" : "ERROR";
            return new JObject { ["StatusCode"] = status, ["Status"] = text, ["Message"] = message };
        }

        /// <summary>Calls carrying PortalAPI's default headers must bring a known X-API-KEY (when server.json lists keys).</summary>
        private Response CheckApiKey(Request r, Data data)
        {
            var keys = data.Config["ApiKeys"] as JArray;
            if (keys == null || keys.Count == 0)
                return null;
            var key = r.Header("X-API-KEY");
            return key != null && keys.Any(k => (string)k == key) ? null : Error(403, "Invalid or missing API key");
        }

        // ---- sign-in and sessions ----------------------------------------------------------------------------

        /// <summary>
        /// DeviceAuth sign-in, as a POST form (UserAuthenticator) or a GET query (PortalAPI.Authenticate): login is the
        /// account's public id given by the credential exchange, and appInstanceId must be a device paired with it.
        /// </summary>
        private Response RestLogin(Request r)
        {
            var data = new Data(DataFolder);
            var authType = r.Arg("authType");
            var login = r.Arg("login");
            var instance = r.Arg("appInstanceId");
            if (authType != "DeviceAuth")
                return Error(400, "Unsupported authType: " + authType);
            if (string.IsNullOrEmpty(login))
                return Error(400, "Missing login");
            var user = data.User(login);
            if (user == null || string.IsNullOrEmpty(instance) || !data.Devices().Any(d => (string)d["AppInstanceId"] == instance && (string)d["User"] == login))
                return Error(403, "This device is not paired with an account. Please pair it again");

            var answer = Portal(200, "Signed in");
            answer["AppId"] = data.Config["AppId"];
            answer["UserInfo"] = data.BuildUserInfo(user);
            answer["GlobalCustomSettings"] = answer["UserInfo"]["ProfileInfo"].DeepClone();
            var status = (string)user["UserStatus"];
            if (!string.IsNullOrEmpty(status) && status != "ACTIVE")
            {
                // No session for an account that is not active; the app reads UserStatus and refuses it.
                answer["Message"] = "Account is " + status;
                return Response.Json(200, answer);
            }
            var sessionId = RandomId(16);
            lock (_lock)
                _sessions[sessionId] = login;
            answer["SessionId"] = sessionId;
            return Response.Json(200, answer).With("Set-Cookie", "JSESSIONID=" + sessionId + "; Path=/; HttpOnly");
        }

        private Response Logout(Request r)
        {
            var sessionId = SessionId(r);
            lock (_lock)
            {
                if (sessionId != null)
                    _sessions.Remove(sessionId);
            }
            return Response.Json(200, Portal(200, "Signed out")).With("Set-Cookie", "JSESSIONID=; Path=/; Max-Age=0; HttpOnly");
        }

        private static string SessionId(Request r)
        {
            foreach (var part in (r.Header("Cookie") ?? "").Split(';', ','))
            {
                var pair = part.Trim();
                if (pair.StartsWith("JSESSIONID=", StringComparison.Ordinal) && pair.Length > 11)
                    return pair.Substring(11);
            }
            return null;
        }

        private string SessionUser(Request r)
        {
            var sessionId = SessionId(r);
            lock (_lock)
                return sessionId != null && _sessions.TryGetValue(sessionId, out var user) ? user : null;
        }

        // ---- device pairing --------------------------------------------------------------------------------

        private Response GeneratePairingCode(Request r)
        {
            var data = new Data(DataFolder);
            var denied = CheckApiKey(r, data);
            if (denied != null)
                return denied;
            var instance = r.Arg("appInstanceId");
            if (string.IsNullOrEmpty(instance))
                return Error(400, "Missing appInstanceId");
            // A device the data folder already pairs gets a code that is confirmed at once.
            var device = data.Devices().FirstOrDefault(d => (string)d["AppInstanceId"] == instance && data.User((string)d["User"]) != null);
            var pairing = new Pairing { AppInstanceId = instance, User = (string)device?["User"], Issued = DateTime.UtcNow };
            lock (_lock)
            {
                foreach (var old in _pairings.Values.Where(p => p.AppInstanceId == instance).ToList())
                    _pairings.Remove(old.Code);
                do
                    pairing.Code = RandomCode(6);
                while (_pairings.ContainsKey(pairing.Code));
                _pairings[pairing.Code] = pairing;
            }
            var answer = Portal(200, "Enter this code on the portal to pair the device");
            answer["PairingCode"] = pairing.Code;
            return Response.Json(200, answer);
        }

        /// <summary>202 while the code waits for the portal, 200 with the account's public id once paired (the code is then used up).</summary>
        private Response ExchangeCredentials(Request r)
        {
            var denied = CheckApiKey(r, new Data(DataFolder));
            if (denied != null)
                return denied;
            var code = r.Arg("pairingCode");
            if (string.IsNullOrEmpty(code))
                return Error(400, "Missing pairingCode");
            lock (_lock)
            {
                if (!_pairings.TryGetValue(code, out var pairing))
                    return Error(404, "Unknown pairing code");
                if (DateTime.UtcNow - pairing.Issued > PairingLifetime)
                {
                    _pairings.Remove(code);
                    return Error(410, "Pairing code expired");
                }
                if (pairing.User == null)
                    return Error(202, "Waiting for the code to be entered on the portal");
                _pairings.Remove(code);
                var answer = Portal(200, "Device paired");
                answer["PublicId"] = pairing.User;
                return Response.Json(200, answer);
            }
        }

        /// <summary>Admin: pairs the device that asked for <paramref name="code"/> with account "user" (query or form).</summary>
        private Response AdminPair(Request r, string code)
        {
            var user = r.Arg("user");
            var error = Pair(code, user);
            if (error != null)
                return Error(404, error);
            return Response.Json(200, new JObject { ["PairingCode"] = code, ["User"] = user });
        }

        /// <summary>
        /// What the portal does when a user enters a pairing code: the code's device is paired with the account
        /// (written to devices.json) and the next credential exchange succeeds. Returns an error text or null.
        /// </summary>
        public string Pair(string code, string user)
        {
            var data = new Data(DataFolder);
            if (string.IsNullOrEmpty(user) || data.User(user) == null)
                return "Unknown user: " + user;
            lock (_lock)
            {
                if (code == null || !_pairings.TryGetValue(code, out var pairing))
                    return "Unknown pairing code: " + code;
                pairing.User = user;
                var devices = data.Devices();
                foreach (var old in devices.Where(d => (string)d["AppInstanceId"] == pairing.AppInstanceId).ToList())
                    old.Remove();
                devices.Add(new JObject { ["AppInstanceId"] = pairing.AppInstanceId, ["User"] = user });
                File.WriteAllText(Path.Combine(DataFolder, "devices.json"), devices.ToString(Formatting.Indented) + "\n");
            }
            return null;
        }

        // ---- galleries, profiles, geolocation, magic codes ------------------------------------------------

        /// <summary>
        /// RemoteData for a shared link named in the query (galleryId, or shareType + sharePublicId), else for the
        /// session's own account (cookie JSESSIONID).
        /// </summary>
        private Response Galleries(Request r)
        {
            var data = new Data(DataFolder);
            var denied = CheckApiKey(r, data);
            if (denied != null)
                return denied;
            var galleryId = r.Arg("galleryId");
            var shareId = r.Arg("sharePublicId");
            if (!string.IsNullOrEmpty(galleryId) || !string.IsNullOrEmpty(shareId))
            {
                var shareType = r.Arg("shareType");
                JObject tour = null;
                var isProject = false;
                if (!string.IsNullOrEmpty(galleryId))
                    tour = data.Raw("galleries", galleryId);
                else if (!"Project".Equals(shareType, StringComparison.OrdinalIgnoreCase))
                    tour = data.Raw("galleries", shareId);
                if (tour == null && string.IsNullOrEmpty(galleryId) && !"Gallery".Equals(shareType, StringComparison.OrdinalIgnoreCase))
                    isProject = (tour = data.Raw("projects", shareId)) != null;
                var owner = tour == null ? null : data.User((string)tour["Owner"]);
                if (owner == null)
                    return Error(404, "The shared tour does not exist");
                if (!IsActive(owner))
                    return Error(403, "The shared tour is not available");
                var id = (string)tour["Id"];
                return Response.Json(200, data.BuildRemoteData(owner, isProject ? new string[0] : new[] { id }, isProject ? new[] { id } : new string[0]));
            }

            var login = SessionUser(r);
            var user = login == null ? null : data.User(login);
            if (user == null)
                return Error(401, "Not signed in or the session has ended");
            if (!IsActive(user))
                return Error(403, "Account is not active");
            var projects = data.Ids("projects").Where(p => (string)data.Raw("projects", p)["Owner"] == login).ToList();
            var children = projects.SelectMany(p => data.Raw("projects", p)["Projects"]?.Values<string>() ?? new string[0]).ToList();
            var inProjects = projects.SelectMany(p => data.Raw("projects", p)["Galleries"]?.Values<string>() ?? new string[0]).ToList();
            var galleries = data.Ids("galleries").Where(g => (string)data.Raw("galleries", g)["Owner"] == login && !inProjects.Contains(g));
            return Response.Json(200, data.BuildRemoteData(user, galleries.ToList(), projects.Where(p => !children.Contains(p)).ToList()));
        }

        private static bool IsActive(JObject user)
        {
            var status = (string)user["UserStatus"];
            return string.IsNullOrEmpty(status) || status == "ACTIVE";
        }

        private Response Profile(Request r, string profileId)
        {
            var data = new Data(DataFolder);
            var denied = CheckApiKey(r, data);
            if (denied != null)
                return denied;
            var profile = data.BuildProfile(profileId, new Files());
            return profile == null ? Error(404, "Unknown profile") : Response.Json(200, profile);
        }

        /// <summary>The location of the caller's address from geolocation.json ("*" for any other address).</summary>
        private Response Geolocation(Request r)
        {
            var places = new Data(DataFolder).Json("geolocation.json") as JObject;
            var place = places?[r.RemoteIp] ?? places?["*"];
            return place == null ? Error(404, "No location for " + r.RemoteIp) : Response.Json(200, place);
        }

        /// <summary>302 to the share link of the tour a magic code (codes.json, any case) names; 404 for an unknown code.</summary>
        private Response ResolveCode(string code)
        {
            var data = new Data(DataFolder);
            var codes = data.Json("codes.json") as JObject;
            var entry = codes?.Properties().FirstOrDefault(p => p.Name.Equals(code, StringComparison.OrdinalIgnoreCase))?.Value as JObject;
            var galleryId = (string)entry?["Gallery"];
            var projectId = (string)entry?["Project"];
            var tour = galleryId != null ? data.Raw("galleries", galleryId) : projectId != null ? data.Raw("projects", projectId) : null;
            var owner = tour == null ? null : data.User((string)tour["Owner"]);
            if (owner == null)
                return Error(404, "Unknown code");
            var link = (string)data.Config["ShareLinkBase"] + "?originalLinkType=SYVITIX"
                + (galleryId != null ? "&shareType=Gallery&galleryId=" + Uri.EscapeDataString(galleryId) : "&shareType=Project&sharePublicId=" + Uri.EscapeDataString(projectId))
                + "&tierLevel=" + (int?)owner["TierLevel"]
                + ((bool?)entry["Stackable"] == true ? "&magicLinkStackable=true" : "");
            return new Response(302).With("Location", link);
        }

        private static string RandomId(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        private static string RandomCode(int length)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            return new string(Enumerable.Range(0, length).Select(_ => letters[RandomNumberGenerator.GetInt32(letters.Length)]).ToArray());
        }
    }
}

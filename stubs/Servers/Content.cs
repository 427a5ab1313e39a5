// Stand-in for the portal's content store and its file host: reads the data folder and builds the UserInfo,
// profile (RemoteCustomSettings), gallery, project and RemoteData JSON the program parses; serves the files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed partial class LoopbackServer
    {
        /// <summary>
        /// GET/HEAD of a content file: files/galleries/{galleryId}/[{spotId}/]{file}, files/profiles/{profileId}/{file},
        /// files/custom/{profileId}/{tourId}/{file} or files/app/{file} (the application's own files, such as the
        /// tutorial's). Only files the gallery, profile, tour or server.json's AppFiles refer to are served (from the
        /// data folder's files/); "{file}-stereo" falls back to {file} when no such file exists.
        /// </summary>
        private Response ContentFile(Request r, string[] s)
        {
            if (r.Method != "GET" && r.Method != "HEAD")
                return Error(405, "Use GET or HEAD").With("Allow", "GET, HEAD");
            var data = new Data(DataFolder);
            var files = new Files();
            var known = s[1] == "galleries" && s.Length >= 4 ? data.BuildGallery(s[2], files, new Files()) != null
                : s[1] == "profiles" && s.Length == 4 ? data.BuildProfile(s[2], files) != null
                : s[1] == "custom" && s.Length == 5 ? data.CustomFiles(s[3], files)
                : s[1] == "app" && s.Length == 3 && data.AppFiles(files);
            if (!known)
                return Error(404, "Unknown " + s[1] + " path " + r.Path);
            var name = s[s.Length - 1];
            if (!files.Names.Contains(name))
            {
                var stereo = name.EndsWith("-stereo", StringComparison.Ordinal) ? name.Substring(0, name.Length - 7) : null;
                if (stereo == null || !files.Names.Contains(stereo))
                    return Error(404, "No file " + name + " in " + string.Join("/", s.Skip(1).Take(s.Length - 2)));
                if (!File.Exists(data.FilePath(name)))
                    name = stereo;
            }
            var info = new FileInfo(data.FilePath(name));
            // HEAD gets the same Content-Length as GET; the body is just not sent (Response.Write).
            var response = new Response(200) { Body = File.ReadAllBytes(info.FullName) };
            return response.With("Content-Type", Data.Mime(name)).With("Last-Modified", info.LastWriteTimeUtc.ToString("r", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>The files one gallery, project or profile refers to: names, newest change and total size.</summary>
    internal sealed class Files
    {
        public readonly HashSet<string> Names = new HashSet<string>(StringComparer.Ordinal);
        public long LastMs;
        public long Size;
    }

    /// <summary>One request's view of the data folder (read afresh on every request, so tests can change it).</summary>
    internal sealed class Data
    {
        private readonly string _root;
        private readonly Dictionary<string, JObject> _raw = new Dictionary<string, JObject>();
        public readonly JObject Config;

        public Data(string root)
        {
            _root = root;
            Config = Json("server.json") as JObject ?? new JObject();
            if (Config["ContentHost"] == null)
                Config["ContentHost"] = "https://content.vrgallery.example";
            if (Config["ShareLinkBase"] == null)
                Config["ShareLinkBase"] = "https://vrgallery.example/tour";
        }

        private string Host => ((string)Config["ContentHost"]).TrimEnd('/');

        public JToken Json(string relative)
        {
            var path = Path.Combine(_root, relative);
            return File.Exists(path) ? JToken.Parse(File.ReadAllText(path)) : null;
        }

        public JObject User(string publicId)
        {
            return (Json("users.json") as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(u => publicId != null && (string)u["PublicId"] == publicId);
        }

        public JArray Devices()
        {
            return Json("devices.json") as JArray ?? new JArray();
        }

        public IEnumerable<string> Ids(string folder)
        {
            var dir = Path.Combine(_root, folder);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal) : new string[0];
        }

        private static bool IsName(string name)
        {
            return !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(new[] { '/', '\\' }) < 0;
        }

        /// <summary>The data record {folder}/{id}.json, with "Id" set to the file name; null when absent.</summary>
        public JObject Raw(string folder, string id)
        {
            if (!IsName(id))
                return null;
            var key = folder + "/" + id;
            if (!_raw.TryGetValue(key, out var raw))
            {
                raw = Json(key + ".json") as JObject;
                if (raw != null)
                {
                    raw["Id"] = id;
                    raw["_ms"] = Ms(File.GetLastWriteTimeUtc(Path.Combine(_root, key + ".json")));
                }
                _raw[key] = raw;
            }
            return raw;
        }

        public string FilePath(string name)
        {
            return Path.Combine(_root, "files", name);
        }

        private static long Ms(DateTime utc)
        {
            return new DateTimeOffset(utc).ToUnixTimeMilliseconds();
        }

        public static string Mime(string name)
        {
            switch (Path.GetExtension(name).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".mp4": return "video/mp4";
                case ".wav": return "audio/wav";
                case ".mp3": return "audio/mpeg";
                default: return "application/octet-stream";
            }
        }

        /// <summary>A ContentInfo for files/{name}: id and name are the file name, dates and size from the file.</summary>
        private JObject ContentInfo(string name, JObject reference, Files files)
        {
            var info = new FileInfo(FilePath(name));
            if (!IsName(name) || !info.Exists)
                throw new InvalidDataException("Data folder: missing content file files/" + name);
            var ms = Ms(info.LastWriteTimeUtc);
            files.Names.Add(name);
            files.LastMs = Math.Max(files.LastMs, ms);
            files.Size += info.Length;
            var mime = Mime(name);
            return new JObject
            {
                ["Id"] = name,
                ["OrigId"] = reference["OrigId"] ?? name,
                ["Type"] = mime.Substring(0, mime.IndexOf('/')),
                ["Mime"] = mime,
                ["VersionId"] = info.Length.ToString("x") + "-" + ms.ToString("x"),
                ["Timestamp"] = ms.ToString(CultureInfo.InvariantCulture),
                ["OriginalName"] = reference["OriginalName"] ?? name,
                ["Name"] = name,
                ["Size"] = info.Length,
                ["CreationDate"] = Math.Min(ms, Ms(info.CreationTimeUtc)),
                ["LastUpdateDate"] = ms
            };
        }

        /// <summary>Replaces every file reference {"File": name[, "OrigId", "OriginalName"]} under token by its ContentInfo.</summary>
        private JToken Expand(JToken token, Files files)
        {
            if (token is JObject o)
            {
                if (o["File"]?.Type == JTokenType.String && o.Properties().All(p => p.Name == "File" || p.Name == "OrigId" || p.Name == "OriginalName"))
                    return ContentInfo((string)o["File"], o, files);
                foreach (var p in o.Properties().ToList())
                {
                    var value = Expand(p.Value, files);
                    if (!ReferenceEquals(value, p.Value))
                        p.Value = value;
                }
            }
            else if (token is JArray a)
            {
                for (var i = 0; i < a.Count; i++)
                {
                    var value = Expand(a[i], files);
                    if (!ReferenceEquals(value, a[i]))
                        a[i] = value;
                }
            }
            return token;
        }

        /// <summary>RemoteCustomSettings of a gallery/project/profile record: Id, ContentUrl and Timestamp first.</summary>
        private JObject Settings(string id, string contentUrl, JObject raw, Files files)
        {
            var settings = new JObject { ["Id"] = id, ["ContentUrl"] = Host + contentUrl, ["Timestamp"] = null };
            foreach (var p in raw.Properties().Where(p => settings[p.Name] == null && p.Name != "_ms"))
                settings[p.Name] = Expand(p.Value.DeepClone(), files);
            settings["Timestamp"] = Math.Max(files.LastMs, (long?)raw["_ms"] ?? 0).ToString(CultureInfo.InvariantCulture);
            return settings;
        }

        /// <summary>UserInfo as the program parses it: the users.json record with TierLevel as text and ProfileInfo built.</summary>
        public JObject BuildUserInfo(JObject user)
        {
            var info = new JObject();
            foreach (var p in user.Properties().Where(p => p.Name != "ProfileId"))
                info[p.Name] = p.Value.DeepClone();
            info["TierLevel"] = ((int?)user["TierLevel"] ?? 0).ToString(CultureInfo.InvariantCulture);
            if (info["MainOrganization"] == null)
                info["MainOrganization"] = new JObject();
            var profileId = (string)user["ProfileId"] ?? (string)user["PublicId"];
            info["ProfileInfo"] = BuildProfile(profileId, new Files()) ?? new JObject { ["Id"] = profileId, ["ContentUrl"] = Host + "/files/profiles/", ["Timestamp"] = "0" };
            return info;
        }

        public JObject BuildProfile(string id, Files files)
        {
            var raw = Raw("profiles", id);
            return raw == null ? null : Settings(id, "/files/profiles/", raw, files);
        }

        /// <summary>The files a gallery's or project's CustomSettings refer to; false for an unknown tour.</summary>
        /// <summary>The application's own files (server.json AppFiles).</summary>
        public bool AppFiles(Files files)
        {
            files.Names.UnionWith(Config["AppFiles"]?.Values<string>() ?? Enumerable.Empty<string>());
            return true;
        }

        public bool CustomFiles(string tourId, Files files)
        {
            var raw = Raw("galleries", tourId) ?? Raw("projects", tourId);
            if (raw?["CustomSettings"] is JObject custom)
                Settings(tourId, "/files/custom/", custom, files);
            return raw != null;
        }

        /// <summary>
        /// RemoteGallery: the record (without Owner) with file references expanded, plus ContentUrl, Timestamp (newest
        /// change of the record or any of its files), Size (bytes of its files), BGM ContentId/Timestamp, pano Size.
        /// </summary>
        public JObject BuildGallery(string id, Files files, Files customFiles)
        {
            var raw = Raw("galleries", id);
            if (raw == null)
                return null;
            var gallery = new JObject { ["Id"] = id, ["Name"] = raw["Name"], ["ContentUrl"] = Host + "/files/galleries/", ["Timestamp"] = null, ["Size"] = 0 };
            foreach (var p in raw.Properties().Where(p => gallery[p.Name] == null && p.Name != "Owner" && p.Name != "_ms"))
                gallery[p.Name] = p.Name == "CustomSettings" ? Settings(id, "/files/custom/", (JObject)p.Value, customFiles) : Expand(p.Value.DeepClone(), files);
            foreach (var list in new[] { "Panos", "Videos", "Bgm" })
                if (!(gallery[list] is JArray))
                    gallery[list] = new JArray();
            if (gallery["SpaceType"] == null)
                gallery["SpaceType"] = "UserSpace";
            if (gallery["FadeStyle"] == null)
                gallery["FadeStyle"] = "None";
            foreach (var bgm in gallery["Bgm"].Concat(gallery["Panos"].Concat(gallery["Videos"]).SelectMany(p => p["Bgm"] as JArray ?? new JArray())).OfType<JObject>())
            {
                bgm["ContentId"] = bgm["Content"]?["Id"];
                bgm["Timestamp"] = bgm["Content"]?["Timestamp"];
            }
            foreach (var pano in gallery["Panos"].Concat(gallery["Videos"]).OfType<JObject>())
            {
                pano["Size"] = pano["Content"]?["Size"];
                if (pano["Depthmap"] is JObject depth)
                {
                    depth["OrigId"] = depth["OrigId"] ?? depth["Content"]?["OrigId"];
                    depth["Timestamp"] = depth["Content"]?["Timestamp"];
                }
            }
            if (gallery["MiniMap"] is JObject map && map["OrigId"] == null)
                map["OrigId"] = map["Content"]?["OrigId"];
            gallery["Timestamp"] = new[] { files.LastMs, customFiles.LastMs, (long)raw["_ms"] }.Max().ToString(CultureInfo.InvariantCulture);
            gallery["Size"] = files.Size + customFiles.Size;
            return gallery;
        }

        /// <summary>RemoteProject: Id first (its Galleries setter stamps ParentId), nested galleries and sub-projects built.</summary>
        public JObject BuildProject(string id, string parentId, HashSet<string> seen)
        {
            var raw = Raw("projects", id);
            if (raw == null || !seen.Add(id))
                return null;
            var project = new JObject { ["Id"] = id, ["Name"] = raw["Name"] };
            var galleries = new JArray((raw["Galleries"]?.Values<string>() ?? new string[0]).Select(g => BuildGallery(g, new Files(), new Files())).Where(g => g != null));
            var projects = new JArray((raw["Projects"]?.Values<string>() ?? new string[0]).Select(p => BuildProject(p, id, seen)).Where(p => p != null));
            project["ThumbnailId"] = galleries.Count > 0 ? galleries[0]["ThumbnailContent"]?["Id"] : null;
            project["ThumbnailTimestamp"] = galleries.Count > 0 ? galleries[0]["ThumbnailContent"]?["Timestamp"] : null;
            project["ParentId"] = parentId;
            if (raw["CustomSettings"] is JObject custom)
                project["CustomSettings"] = Settings(id, "/files/custom/", custom, new Files());
            foreach (var p in raw.Properties().Where(p => project[p.Name] == null && p.Name != "Owner" && p.Name != "_ms" && p.Name != "Galleries" && p.Name != "Projects"))
                project[p.Name] = p.Value.DeepClone();
            project["Galleries"] = galleries;
            project["Projects"] = projects;
            return project;
        }

        /// <summary>RemoteData: galleries and projects before UserInfo, whose setter stamps the owner on the galleries read so far.</summary>
        public JObject BuildRemoteData(JObject owner, IList<string> galleries, IList<string> projects)
        {
            var seen = new HashSet<string>();
            return new JObject
            {
                ["StatusCode"] = 200,
                ["Tier"] = owner["Tier"],
                ["Galleries"] = new JArray(galleries.Select(g => BuildGallery(g, new Files(), new Files())).Where(g => g != null)),
                ["Projects"] = new JArray(projects.Select(p => BuildProject(p, null, seen)).Where(p => p != null)),
                ["UserInfo"] = BuildUserInfo(owner)
            };
        }
    }
}

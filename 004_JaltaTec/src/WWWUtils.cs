/*
 * Helpers around UnityWebRequest: saving a downloaded body to disk, escaping a path's file name,
 * and reading the numeric status from the STATUS response header.
 */
using System;
using System.IO;
using UnityEngine.Networking;
using JaltaTec.Utilities;

public static class WWWUtils
{
    /// <summary>
    /// Creates the parent directory, then writes the body. Any exception, including an IO error,
    /// returns false instead of throwing.
    /// </summary>
    public static bool TrySaveFile(this UnityWebRequest request, string filePath)
    {
        try
        {
            var dirName = Path.GetDirectoryName(filePath);
            DirectoryUtils.EnsureDirectoryExistance(dirName);
            File.WriteAllBytes(filePath, request.downloadHandler.data);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Escapes only the file name, then turns every + into %20. For example, a/my file.png becomes
    /// a/my+file.png and then a/my%20file.png. Replace acts on every match, so a + elsewhere in the
    /// path also changes.
    /// </summary>
    public static void EnsureValidPath(ref string path)
    {
        var fileName = Path.GetFileName(path);
        path = path.Replace(fileName, UnityWebRequest.EscapeURL(fileName));
        path = path.Replace("+", "%20");
    }

    /// <summary>
    /// A missing header collection, a missing STATUS key or any exception returns false with code
    /// -1.
    /// </summary>
    public static bool TryGetResponseCode(UnityWebRequest request, out int code)
    {
        code = -1;
        try
        {
            var headers = request.GetResponseHeaders();
            if (headers == null) return false;

            if (!headers.ContainsKey("STATUS"))
            {
                string dbg = "";
                foreach (var item in headers)
                    dbg += (item.Key + "::" + item.Value + "\n");
                return false;
            }

            var status = headers["STATUS"];
            return TryParseResponseCode(status, out code);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Splits on spaces and needs at least three parts with an integer second. "HTTP/1.1 200 OK"
    /// gives 200. "HTTP/2 200" has two parts, so it fails with -1. A non-numeric second part fails
    /// with 0, since TryParse resets code.
    /// </summary>
    private static bool TryParseResponseCode(string statusLine, out int code)
    {
        code = -1;

        var split = statusLine.Split(' ');

        if (split.Length < 3) return false;
        if (!Int32.TryParse(split[1], out code)) return false;

        return true;
    }
}

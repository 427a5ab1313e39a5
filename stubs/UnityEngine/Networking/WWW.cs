// Stand-in for Unity's WWW, WWWForm, UnityWebRequestTexture and UnityWebRequestMultimedia (see README).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>The old download class: a GET through UnityWebRequest, started by the constructor.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest _request;

        public WWW(string url)
        {
            _request = UnityWebRequest.Get(url);
            _request.SendWebRequest();
        }

        public string url => _request.url;
        public bool isDone => _request.isDone;
        public string error => _request.error;
        public float progress => _request.downloadProgress;
        public byte[] bytes => _request.downloadHandler.data;
        public override bool keepWaiting => !_request.isDone;

        public AudioClip GetAudioClip() => AudioClip.FromWav(bytes, System.IO.Path.GetFileNameWithoutExtension(url));

        public void Dispose() => _request.Dispose();
    }

    /// <summary>Form fields sent URL-encoded (application/x-www-form-urlencoded), as Unity does for text fields.</summary>
    public class WWWForm
    {
        private readonly List<string> _fields = new List<string>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(UnityWebRequest.EscapeURL(fieldName) + "=" + UnityWebRequest.EscapeURL(value));
        }

        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", _fields));

        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}

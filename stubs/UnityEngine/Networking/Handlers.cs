// Stand-in for Unity's UnityEngine.Networking download/upload/certificate handlers (see README).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Receives a response body; Begin, Receive and Complete run on the transfer's thread.</summary>
    public abstract class DownloadHandler
    {
        internal virtual void Begin(long length)
        {
        }

        internal abstract void Receive(byte[] buffer, int count);

        internal virtual void Complete()
        {
        }

        public virtual byte[] data => null;
        public virtual string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream _body = new MemoryStream();

        internal override void Receive(byte[] buffer, int count)
        {
            lock (_body)
                _body.Write(buffer, 0, count);
        }

        public override byte[] data
        {
            get
            {
                lock (_body)
                    return _body.ToArray();
            }
        }
    }

    /// <summary>Writes the body to the file as it arrives (the file is made when the response starts).</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string _path;
        private FileStream _file;

        public DownloadHandlerFile(string path)
        {
            _path = path;
        }

        internal override void Begin(long length) => _file = new FileStream(_path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

        internal override void Receive(byte[] buffer, int count)
        {
            _file.Write(buffer, 0, count);
            _file.Flush();
        }

        internal override void Complete() => _file?.Dispose();
    }

    /// <summary>Keeps the bytes; the texture is decoded (Texture2D.LoadImage) on first use, null if not an image.</summary>
    public class DownloadHandlerTexture : DownloadHandlerBuffer
    {
        private Texture2D _texture;
        private bool _decoded;

        public Texture2D texture
        {
            get
            {
                if (!_decoded)
                {
                    _decoded = true;
                    var texture = new Texture2D(2, 2);
                    if (texture.LoadImage(data))
                        _texture = texture;
                    else
                        Object.Destroy(texture);
                }
                return _texture;
            }
        }
    }

    /// <summary>Keeps the bytes; the clip is made from WAV data on first use (a Failed clip for anything else).</summary>
    public class DownloadHandlerAudioClip : DownloadHandlerBuffer
    {
        private readonly string _name;
        private AudioClip _clip;

        public DownloadHandlerAudioClip(string url, AudioType audioType)
        {
            _name = Path.GetFileNameWithoutExtension(url);
        }

        public AudioClip audioClip => _clip ??= AudioClip.FromWav(data, _name);

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
    }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
        /// <summary>Sent as Content-Type unless the request sets that header itself.</summary>
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    /// <summary>Checks a server certificate; no request here uses one (all traffic is loopback).</summary>
    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;
    }
}

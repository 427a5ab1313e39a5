// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest (real HTTP through HttpClient, file:// read
// from disk, named hosts sent to loopback by the host map; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// The transfer runs on the thread pool. Response code and headers show as soon as they arrive;
    /// isDone turns true (after the handler has all the data) as soon as the transfer ends, so code that
    /// spins on isDone without running frames still finishes, as in Unity; the operation's completed
    /// event is raised on the main thread during a frame. Cookies a host sets are kept for the process and
    /// sent back to that host (by name), unless the code sets a Cookie header itself.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";

        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false, AllowAutoRedirect = false, UseProxy = false
        }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private static CookieContainer s_Cookies = new CookieContainer();

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private volatile Dictionary<string, string> _responseHeaders;
        private volatile bool _done, _aborted;
        private long _code, _received, _length = -1;
        private string _error;
        private Result _result;
        private UnityWebRequestAsyncOperation _operation;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        /// <summary>Seconds for the whole transfer; 0 waits forever.</summary>
        public int timeout { get; set; }
        /// <summary>Redirects followed before failing with "Redirect limit exceeded" (0: none followed).</summary>
        public int redirectLimit { get; set; } = 32;
        /// <summary>Kept as set; the client never sends "Expect: 100-continue" nor chunked bodies.</summary>
        public bool useHttpContinue { get; set; } = true;
        public bool chunkedTransfer { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static void ClearCookieCache() => s_Cookies = new CookieContainer();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD, null, null);

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            foreach (var header in formData.headers)
                request.SetRequestHeader(header.Key, header.Value);
            return request;
        }

        /// <summary>Sends the fields URL-encoded, as Unity does for a dictionary of fields.</summary>
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = string.Join("&", formFields.Select(f => EscapeURL(f.Key) + "=" + EscapeURL(f.Value)));
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body)) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        /// <summary>UTF-8 bytes; letters, digits and -_.()*~ kept, space as "+", the rest as lower-case %xx.</summary>
        public static string EscapeURL(string s)
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s ?? ""))
            {
                if (b == ' ')
                    sb.Append('+');
                else if (b < 33 || b > 126 || "@&;:<>=?\"'/\\!#%+$,{}|^[]`".IndexOf((char)b) >= 0)
                    sb.Append('%').Append(b.ToString("x2"));
                else
                    sb.Append((char)b);
            }
            return sb.ToString();
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Cannot set a request header with an empty name");
            _requestHeaders[name] = value ?? throw new ArgumentNullException(nameof(value));
        }

        public bool isDone => _done;
        public Result result => _done ? _result : Result.InProgress;
        public string error => _done ? _error : null;
        public long responseCode => Interlocked.Read(ref _code);
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref _received);

        public float downloadProgress
        {
            get
            {
                var length = Interlocked.Read(ref _length);
                return _done ? 1f : length > 0 ? Math.Min(1f, Interlocked.Read(ref _received) / (float)length) : 0f;
            }
        }

        /// <summary>Null until a response's headers have arrived.</summary>
        public Dictionary<string, string> GetResponseHeaders() => _responseHeaders;

        public string GetResponseHeader(string name)
        {
            var headers = _responseHeaders;
            return headers != null && headers.TryGetValue(name, out var value) ? value : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            _operation = new UnityWebRequestAsyncOperation(this);
            if (timeout > 0)
                _cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            var body = uploadHandler?.data;
            var contentType = _requestHeaders.TryGetValue("Content-Type", out var type) ? type : uploadHandler?.contentType ?? "application/octet-stream";
            var headers = _requestHeaders.Where(h => !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)).ToList();
            Task.Run(() => Run(url, method, body, contentType, headers));
            return _operation;
        }

        /// <summary>Stops a running transfer: it ends with "Request aborted". Does nothing once done.</summary>
        public void Abort()
        {
            if (_operation == null || _done)
                return;
            _aborted = true;
            _cts.Cancel();
        }

        public void Dispose()
        {
            // Only aborts here; Unity's Dispose also disposes the handlers by default and leaves
            // the request unusable.
            Abort();
        }

        private async Task Run(string address, string verb, byte[] body, string contentType, List<KeyValuePair<string, string>> headers)
        {
            try
            {
                if (address.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                    await ReadFile(address);
                else
                    await Fetch(new Uri(address), verb, body, contentType, headers);
            }
            catch (Exception e)
            {
                _result = Result.ConnectionError;
                _error = e is OperationCanceledException ? (_aborted ? "Request aborted" : "Request timeout")
                    : e is HostRefusedException || (e.InnerException as SocketException)?.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host"
                    : e is HttpRequestException ? "Cannot connect to destination host"
                    : e is UriFormatException ? "Malformed URL"
                    : "Unknown Error";
            }
            finally
            {
                try
                {
                    downloadHandler?.Complete();
                }
                catch (Exception e)
                {
                    _result = Result.DataProcessingError;
                    _error = e.Message;
                }
                _done = true;
                _operation.Finish();
            }
        }

        private async Task ReadFile(string address)
        {
            // "file:///" + "/abs/path" gives four slashes; any number of them is taken as the root.
            var path = Uri.UnescapeDataString(address.Substring(5)).TrimStart('/');
            if (!(path.Length > 1 && path[1] == ':'))
                path = "/" + path;
            if (!File.Exists(path))
                throw new HttpRequestException(path);
            var bytes = await File.ReadAllBytesAsync(path, _cts.Token);
            Interlocked.Exchange(ref _length, bytes.Length);
            Interlocked.Exchange(ref _code, 200);
            _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Content-Length"] = bytes.Length.ToString() };
            downloadHandler?.Begin(bytes.Length);
            downloadHandler?.Receive(bytes, bytes.Length);
            Interlocked.Exchange(ref _received, bytes.Length);
            _result = Result.Success;
        }

        private async Task Fetch(Uri target, string verb, byte[] body, string contentType, List<KeyValuePair<string, string>> headers)
        {
            for (var redirects = 0; ; redirects++)
            {
                var routed = EngineHost.HostMap.Route(target) ?? throw new HostRefusedException();
                using var message = new HttpRequestMessage(new HttpMethod(verb), routed);
                // Unity sends no X-Forwarded-Host header; here it carries the requested host
                // whenever the host map routes to another authority.
                if (!routed.Authority.Equals(target.Authority, StringComparison.OrdinalIgnoreCase))
                    message.Headers.TryAddWithoutValidation("X-Forwarded-Host", target.Authority);
                if (body != null)
                {
                    message.Content = new ByteArrayContent(body);
                    message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                foreach (var header in headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        (message.Content ??= new ByteArrayContent(Array.Empty<byte>())).Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                var cookies = s_Cookies.GetCookieHeader(target);
                if (cookies.Length > 0 && !message.Headers.Contains("Cookie"))
                    message.Headers.TryAddWithoutValidation("Cookie", cookies);

                using var response = await Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, _cts.Token);
                if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                    foreach (var setCookie in setCookies)
                        s_Cookies.SetCookies(target, setCookie);
                var code = (int)response.StatusCode;
                Interlocked.Exchange(ref _code, code);
                var location = response.Headers.Location;
                var redirect = code >= 300 && code < 400 && location != null;
                if (redirect && redirects < redirectLimit)
                {
                    target = new Uri(target, location);
                    if (code == 303 || ((code == 301 || code == 302) && verb == kHttpVerbPOST))
                    {
                        verb = kHttpVerbGET;
                        body = null;
                    }
                    continue;
                }

                _responseHeaders = response.Headers.Concat(response.Content.Headers)
                    .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)), StringComparer.OrdinalIgnoreCase);
                var length = response.Content.Headers.ContentLength ?? -1;
                Interlocked.Exchange(ref _length, length);
                downloadHandler?.Begin(length);
                using (var stream = await response.Content.ReadAsStreamAsync(_cts.Token))
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, _cts.Token)) > 0)
                    {
                        downloadHandler?.Receive(buffer, read);
                        Interlocked.Add(ref _received, read);
                    }
                }

                if (redirect)
                {
                    _result = Result.ConnectionError;
                    _error = "Redirect limit exceeded";
                }
                else if (code >= 400)
                {
                    _result = Result.ProtocolError;
                    _error = $"HTTP/{response.Version.Major}.{response.Version.Minor} {code} {response.ReasonPhrase}";
                }
                else
                {
                    _result = Result.Success;
                }
                return;
            }
        }

        private sealed class HostRefusedException : Exception
        {
        }
    }

    /// <summary>What <see cref="UnityWebRequest.SendWebRequest"/> returns: yieldable in coroutines.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        /// <summary>The operation (isDone, completed) finishes on the main thread at the start of a frame.</summary>
        internal void Finish() => PlayerLoop.s_Context.Post(_ => Complete(), null);
    }
}

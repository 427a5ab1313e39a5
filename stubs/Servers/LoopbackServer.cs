// Stand-in for the hosts the program talks to (portal gateway, content file host, Kafka REST proxy):
// one small HTTP/1.1 server bound to 127.0.0.1 that routes by path only (see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    /// <summary>
    /// The loopback server. HttpListener is not used: it matches its prefixes against the Host header, and
    /// accepting every host name (the host map sends gateway, content and analytics names here) would need a
    /// wildcard prefix, which binds every interface. This listens on 127.0.0.1 only and ignores Host.
    /// </summary>
    public sealed partial class LoopbackServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly ConcurrentDictionary<TcpClient, bool> _clients = new ConcurrentDictionary<TcpClient, bool>();
        private readonly ConcurrentQueue<string> _requests = new ConcurrentQueue<string>();
        private readonly object _lock = new object();
        private volatile bool _stopped;

        public string DataFolder { get; }
        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port;
        /// <summary>"METHOD /path?query" of every request served so far, oldest first.</summary>
        public IReadOnlyList<string> Requests => _requests.ToArray();

        private LoopbackServer(string dataFolder, int port)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            if (!Directory.Exists(DataFolder))
                throw new DirectoryNotFoundException(DataFolder);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        /// <summary>Starts serving <paramref name="dataFolder"/>; port 0 picks a free loopback port.</summary>
        public static LoopbackServer Start(string dataFolder, int port = 0)
        {
            return new LoopbackServer(dataFolder, port);
        }

        public void Stop()
        {
            if (_stopped)
                return;
            _stopped = true;
            _listener.Stop();
            foreach (var client in _clients.Keys)
                client.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    if (_stopped)
                        return;
                    continue;
                }
                _clients[client] = true;
                _ = Serve(client);
            }
        }

        private async Task Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var reader = new HttpReader(stream);
                    var remoteIp = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                    while (!_stopped)
                    {
                        var request = await reader.ReadRequest(stream, remoteIp);
                        if (request == null)
                            return;
                        _requests.Enqueue(request.Method + " " + request.Target);
                        Response response;
                        try
                        {
                            response = Route(request);
                        }
                        catch (Exception e)
                        {
                            response = Response.Json(500, new Newtonsoft.Json.Linq.JObject { ["StatusCode"] = 500, ["Status"] = "ERROR", ["Message"] = e.Message });
                        }
                        var keepAlive = request.KeepAlive;
                        await response.Write(stream, request.Method == "HEAD", keepAlive);
                        if (!keepAlive)
                            return;
                    }
                }
            }
            catch (Exception)
            {
                // The client went away or sent something that is not HTTP; the connection is dropped.
            }
            finally
            {
                _clients.TryRemove(client, out _);
            }
        }
    }

    /// <summary>One parsed HTTP request.</summary>
    internal sealed class Request
    {
        public string Method;
        public string Target;
        public string Path;
        public string Query = "";
        public string Version;
        public string RemoteIp;
        public byte[] Body = new byte[0];
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _args;

        public bool KeepAlive
        {
            get
            {
                var connection = Header("Connection") ?? "";
                if (connection.IndexOf("close", StringComparison.OrdinalIgnoreCase) >= 0)
                    return false;
                return Version != "HTTP/1.0" || connection.IndexOf("keep-alive", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        public string Header(string name)
        {
            return Headers.TryGetValue(name, out var value) ? value : null;
        }

        public string BodyText => Encoding.UTF8.GetString(Body);

        /// <summary>A query or url-encoded form argument (keys without regard to case; the query wins).</summary>
        public string Arg(string name)
        {
            if (_args == null)
            {
                _args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                AddPairs(_args, Query);
                var type = Header("Content-Type") ?? "";
                if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                    AddPairs(_args, BodyText);
            }
            return _args.TryGetValue(name, out var value) ? value : null;
        }

        private static void AddPairs(Dictionary<string, string> args, string text)
        {
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var split = pair.IndexOf('=');
                var key = Decode(split < 0 ? pair : pair.Substring(0, split));
                if (!args.ContainsKey(key))
                    args[key] = split < 0 ? "" : Decode(pair.Substring(split + 1));
            }
        }

        public static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }

    /// <summary>A response: status, headers and body.</summary>
    internal sealed class Response
    {
        public int Status;
        public byte[] Body = new byte[0];
        public readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

        public Response(int status)
        {
            Status = status;
        }

        public Response With(string name, string value)
        {
            Headers.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        public static Response Json(int status, Newtonsoft.Json.Linq.JToken body, string contentType = "application/json")
        {
            var response = new Response(status) { Body = Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None)) };
            return response.With("Content-Type", contentType + "; charset=utf-8");
        }

        public async Task Write(Stream stream, bool head, bool keepAlive)
        {
            var text = new StringBuilder();
            text.Append("HTTP/1.1 ").Append(Status).Append(' ').Append(Reason(Status)).Append("\r\n");
            foreach (var header in Headers)
                text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            text.Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
            text.Append("Content-Length: ").Append(Body.Length).Append("\r\n");
            text.Append("Connection: ").Append(keepAlive ? "keep-alive" : "close").Append("\r\n\r\n");
            var bytes = Encoding.ASCII.GetBytes(text.ToString());
            await stream.WriteAsync(bytes, 0, bytes.Length);
            if (!head)
                await stream.WriteAsync(Body, 0, Body.Length);
            await stream.FlushAsync();
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 202: return "Accepted";
                case 302: return "Found";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 403: return "Forbidden";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                case 406: return "Not Acceptable";
                case 410: return "Gone";
                case 415: return "Unsupported Media Type";
                case 422: return "Unprocessable Entity";
                default: return status >= 500 ? "Internal Server Error" : "Status " + status;
            }
        }
    }

    /// <summary>Reads requests (request line, headers, Content-Length or chunked body) off one connection.</summary>
    internal sealed class HttpReader
    {
        private readonly Stream _stream;
        private readonly byte[] _buffer = new byte[16384];
        private int _pos;
        private int _len;

        public HttpReader(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>Null when the connection closed before a new request.</summary>
        public async Task<Request> ReadRequest(Stream output, string remoteIp)
        {
            var line = await ReadLine();
            while (line == "")
                line = await ReadLine();
            if (line == null)
                return null;
            var parts = line.Split(' ');
            if (parts.Length != 3)
                throw new IOException("Bad request line");
            var request = new Request { Method = parts[0].ToUpperInvariant(), Target = parts[1], Version = parts[2], RemoteIp = remoteIp };
            string header;
            while (!string.IsNullOrEmpty(header = await ReadLine()))
            {
                var colon = header.IndexOf(':');
                if (colon <= 0)
                    continue;
                var name = header.Substring(0, colon).Trim();
                var value = header.Substring(colon + 1).Trim();
                request.Headers[name] = request.Headers.TryGetValue(name, out var old) ? old + ", " + value : value;
            }
            var target = request.Target;
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var slash = target.IndexOf('/', target.IndexOf("//", StringComparison.Ordinal) + 2);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            var question = target.IndexOf('?');
            request.Path = question < 0 ? target : target.Substring(0, question);
            request.Query = question < 0 ? "" : target.Substring(question + 1);

            if ((request.Header("Expect") ?? "").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                var interim = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                await output.WriteAsync(interim, 0, interim.Length);
            }
            if ((request.Header("Transfer-Encoding") ?? "").IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var body = new MemoryStream();
                while (true)
                {
                    var size = int.Parse((await ReadLine()).Split(';')[0].Trim(), NumberStyles.HexNumber);
                    if (size == 0)
                        break;
                    body.Write(await ReadExactly(size), 0, size);
                    await ReadLine();
                }
                while (!string.IsNullOrEmpty(await ReadLine()))
                {
                }
                request.Body = body.ToArray();
            }
            else if (long.TryParse(request.Header("Content-Length"), out var length) && length > 0)
            {
                request.Body = await ReadExactly((int)length);
            }
            return request;
        }

        private async ValueTask<bool> Fill()
        {
            if (_pos < _len)
                return true;
            _pos = 0;
            _len = await _stream.ReadAsync(_buffer, 0, _buffer.Length);
            return _len > 0;
        }

        private async Task<string> ReadLine()
        {
            var line = new StringBuilder();
            while (true)
            {
                if (!await Fill())
                    return line.Length == 0 ? null : line.ToString();
                var b = _buffer[_pos++];
                if (b == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append((char)b);
                if (line.Length > 65536)
                    throw new IOException("Header line too long");
            }
        }

        private async Task<byte[]> ReadExactly(int count)
        {
            var result = new byte[count];
            var done = 0;
            while (done < count)
            {
                if (!await Fill())
                    throw new IOException("Body cut short");
                var n = Math.Min(count - done, _len - _pos);
                Array.Copy(_buffer, _pos, result, done, n);
                _pos += n;
                done += n;
            }
            return result;
        }
    }
}

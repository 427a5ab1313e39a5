using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EngineHost;
using JaltaTec;
using Servers;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Content files downloaded from the content host (the loopback server) by AWSDownloader.</summary>
    public class DownloadTests : EngineTest
    {
        private const string Files = "https://content.vrgallery.example/files/galleries/gal-harbour/";
        private readonly LoopbackServer _server;

        public DownloadTests()
        {
            _server = StartServers();
            HostMap.Clear();   // the content host unreachable until a test maps it
        }

        private static Task Download(string file, string output, bool retry, Action<FileDownloadProgress> progress = null)
        {
            return AWSDownloader.DownloadFile(new FileDownloadRequest(Files + file, output), CancellationToken.None, progress, retry);
        }

        [Fact]
        public void Downloads_a_file_into_place_reporting_progress()
        {
            HostMap.Set("content.vrgallery.example", _server.BaseUrl);
            string output = Path.Combine(DataFolder, "cache", "thumb.jpg");
            var reports = new List<int>();

            Task task = Download("thumb-harbour.jpg", output, false, p => reports.Add(p.Percentage));
            Assert.True(Engine.RunUntil(() => task.IsCompleted, 5f));

            task.GetAwaiter().GetResult();
            Assert.Equal(File.ReadAllBytes(Path.Combine(_server.DataFolder, "files", "thumb-harbour.jpg")), File.ReadAllBytes(output));
            Assert.False(File.Exists(output + "_tmp"));
            Assert.Equal(100, reports.Last());
        }

        [Fact]
        public void Only_network_errors_are_retried_when_asked()
        {
            string output = Path.Combine(DataFolder, "cache", "deck.png");

            // The content host unreachable (refused by the host map): without retrying the download fails with -1.
            Task task = Download("deck.png", output, false);
            Assert.True(Engine.RunUntil(() => task.IsCompleted, 5f));
            Assert.Equal(-1, Assert.Throws<HttpResponseException>(() => task.GetAwaiter().GetResult()).StatusCode);

            // With retrying it tries again a second later, and succeeds once the host is reachable.
            var clock = Stopwatch.StartNew();
            task = Download("deck.png", output, true);
            Engine.RunUntil(() => task.IsCompleted, 0.3f);
            HostMap.Set("content.vrgallery.example", _server.BaseUrl);
            Assert.True(Engine.RunUntil(() => task.IsCompleted, 5f));
            task.GetAwaiter().GetResult();
            Assert.InRange(clock.Elapsed.TotalSeconds, 0.9, 5.0);   // a 1 s retry delay (timer granularity aside)
            Assert.True(File.Exists(output));

            // An HTTP error (404: a file the gallery does not refer to) is not retried.
            int served = _server.Requests.Count;
            task = Download("missing.jpg", Path.Combine(DataFolder, "cache", "missing.jpg"), true);
            Assert.True(Engine.RunUntil(() => task.IsCompleted, 5f));
            Assert.Equal(404, Assert.Throws<HttpResponseException>(() => task.GetAwaiter().GetResult()).StatusCode);
            Assert.Equal(served + 1, _server.Requests.Count);
            Assert.False(File.Exists(Path.Combine(DataFolder, "cache", "missing.jpg")));
        }
    }
}

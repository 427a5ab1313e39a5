using System;
using System.IO;
using System.Linq;
using EngineHost;
using Servers;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Share and magic links resolved through the portal, and the premium links the app keeps.</summary>
    public class DeepLinkTests : EngineTest
    {
        private readonly LoopbackServer _server;

        public DeepLinkTests()
        {
            // The sample portal (anna: premium; projects prj-city and prj-oldtown, gallery gal-harbour), copied since it writes.
            string data = Path.Combine(DataFolder, "server");
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "ServerData"), "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(data, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "ServerData"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            _server = LoopbackServer.Start(data);
            HostMap.Set("gateway.vrgallery.example", _server.BaseUrl);
            // The folder of the user's galleries the app made at its first start.
            Directory.CreateDirectory(Directories.USER_GALLERIES);
        }

        public override void Dispose()
        {
            _server.Dispose();
            base.Dispose();
        }

        private static void Open(string query)
        {
            DeepLink.SetFresh(new Uri("https://vrgallery.example/tour?originalLinkType=SYVITIX&tierLevel=1000&" + query));
            Assert.True(Engine.RunUntil(() => !DeepLink.IsResolvingDeeplink, 5f));
        }

        [Fact]
        public void Stackable_premium_links_pile_up_newest_first_and_a_plain_link_replaces_them()
        {
            Open("shareType=Project&sharePublicId=prj-city&magicLinkStackable=true");
            Open("shareType=Project&sharePublicId=prj-oldtown&magicLinkStackable=true");
            Assert.Equal(new[] { "prj-oldtown", "prj-city" }, DeepLink.GetStackedQueries().Select(q => q.Id));
            Assert.Contains(_server.Requests, r => r.Contains("/galleries?originalLinkType=SYVITIX&tierLevel=1000&shareType=Project&sharePublicId=prj-oldtown"));

            Open("shareType=Gallery&galleryId=gal-harbour");
            var stacked = Assert.Single(DeepLink.GetStackedQueries());
            Assert.Equal(("gal-harbour", "Gallery", false), (stacked.Id, stacked.ShareType, stacked.MagicLinkStackable));
            Assert.Equal("gal-harbour", DeepLink.ViewableId);
        }
    }
}

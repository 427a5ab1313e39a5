using System;
using System.Linq;
using EngineHost;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The deep-link flow: the invite wait, the cached premium link, and the premium links the app keeps.</summary>
    public class DeepLinkTests : EngineTest
    {
        [Fact]
        public void No_invite_after_the_time_out_reloads_the_cached_link_from_the_gateway()
        {
            FreshStatics(typeof(FirebaseInvitesController), typeof(DeepLink));
            var server = StartServers();
            const string cached = "https://vrgallery.example/tour?originalLinkType=SYVITIX&shareType=Gallery&galleryId=gal-harbour&tierLevel=1000";
            PlayerPrefs.SetString("dLink", cached);
            DeepLink.Initialize();
            Assert.NotNull(FirebaseInvitesController.Instance);

            // Firebase waits 2 s (wall clock) for a link that never comes, then publishes "no invite".
            Assert.True(Engine.RunUntil(() => DeepLink.InviteStatusResolved && !DeepLink.IsResolvingDeeplink, 5f));

            Uri late = new Uri("https://late.example/");
            FirebaseInvitesController.SubscribeToInviteStatusResolved(uri => late = uri);
            Assert.Null(late);
            Assert.True(DeepLink.IsSet);
            Assert.Equal(cached, DeepLink.AbsoluteUrl);
            Assert.Equal("gal-harbour", DeepLink.ViewableId);
            Assert.Equal("anna", DeepLink.UserInfo.PublicId);
            Assert.Contains("GET /galleries?originalLinkType=SYVITIX&shareType=Gallery&galleryId=gal-harbour&tierLevel=1000", server.Requests);
        }

        private static void Open(string query)
        {
            DeepLink.SetFresh(new Uri("https://vrgallery.example/tour?originalLinkType=SYVITIX&tierLevel=1000&" + query));
            Assert.True(Engine.RunUntil(() => !DeepLink.IsResolvingDeeplink, 5f));
        }

        [Fact]
        public void Stackable_premium_links_pile_up_newest_first_and_a_plain_link_replaces_them()
        {
            // Nobody signed in on this device; anna (premium) owns projects prj-city and prj-oldtown and gallery
            // gal-harbour in the sample portal.
            FreshStatics(typeof(DeepLink), typeof(UserInfo));
            var server = StartServers();

            Open("shareType=Project&sharePublicId=prj-city&magicLinkStackable=true");
            Open("shareType=Project&sharePublicId=prj-oldtown&magicLinkStackable=true");
            Assert.Equal(new[] { "prj-oldtown", "prj-city" }, DeepLink.GetStackedQueries().Select(q => q.Id));
            Assert.Contains("GET /galleries?originalLinkType=SYVITIX&tierLevel=1000&shareType=Project&sharePublicId=prj-oldtown&magicLinkStackable=true", server.Requests);

            Open("shareType=Gallery&galleryId=gal-harbour");
            var stacked = Assert.Single(DeepLink.GetStackedQueries());
            Assert.Equal(("gal-harbour", "Gallery", false), (stacked.Id, stacked.ShareType, stacked.MagicLinkStackable));
            Assert.Equal("gal-harbour", DeepLink.ViewableId);
        }

        [Fact]
        public void A_stackable_link_opened_without_the_user_galleries_folder_keeps_the_links_stacked_before()
        {
            // The user opens a stackable premium link, the galleries folder disappears, then a second stackable link is opened.
            FreshStatics(typeof(DeepLink), typeof(UserInfo));
            StartServers();

            Open("shareType=Project&sharePublicId=prj-city&magicLinkStackable=true");
            System.IO.Directory.Delete(Directories.USER_GALLERIES, true);
            Open("shareType=Project&sharePublicId=prj-oldtown&magicLinkStackable=true");
            System.IO.Directory.CreateDirectory(Directories.USER_GALLERIES);   // back, so reading the stack can copy again
            Assert.Equal(new[] { "prj-oldtown", "prj-city" }, DeepLink.GetStackedQueries().Select(q => q.Id));
        }
    }
}

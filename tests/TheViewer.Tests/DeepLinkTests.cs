using System;
using EngineHost;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The deep-link flow at start-up: the invite wait and the cached premium link.</summary>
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
    }
}

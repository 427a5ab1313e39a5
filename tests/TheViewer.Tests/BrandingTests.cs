using System.Collections.Generic;
using System.IO;
using System.Linq;
using EngineHost;
using JaltaTec;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>
    /// The account's branding (profile custom content) downloaded when the user is set, shown on Player's splash
    /// scene, changed, and wiped.
    /// </summary>
    public class BrandingTests : SplashTest
    {
        [Fact]
        public void Signing_in_downloads_the_profiles_branding_a_changed_icon_replaces_the_old_and_no_user_wipes_it()
        {
            var server = StartServers();
            Directory.CreateDirectory(Path.Combine(DataFolder, "persistent"));
            // Written before ToLogin, so start-up finds an instance id already on disk.
            File.WriteAllText(Path.Combine(DataFolder, "persistent", "instanceId"), "sample-device-anna");
            // Start-up hooks the user's branding to UserInfo.E_Set; the splash has shown its default art and logo.
            ToLogin(consent: true);
            Transform canvas = GameObject.Find("Canvas").transform;
            Image splash = canvas.Find("Background").GetComponent<Image>(), logo = canvas.Find("Logo").GetComponent<Image>();
            var raised = new List<string>();
            // The listeners are added only after the splash has shown its defaults, so raised
            // records only what signing in and signing out cause.
            GlobalCustomContentDownloader.E_OnLogoUpdated += () => raised.Add("logo");
            GlobalCustomContentDownloader.E_OnSplashUpdated += () => raised.Add("splash");
            GlobalCustomContentDownloader.E_OnWatermarkUpdated += () => raised.Add("watermark");
            string profile = Path.Combine(DataFolder, "persistent", "UserProfile", "prof-anna");

            SignIn();
            // Waits for both the download to end and Warp to be set, for at most 3 seconds.
            Assert.True(Engine.RunUntil(() => !GlobalCustomContentDownloader.IsDownloading && CustomContentManager.Warp != null, 3f));
            foreach (string file in new[] { "logo.png", "splash.jpg", "watermark.png", "icon-warp.png", "icon-info.png", "icon-floorplan.png" })
                Assert.Equal(File.ReadAllBytes(Path.Combine(server.DataFolder, "files", file)), File.ReadAllBytes(Path.Combine(profile, file)));
            // The events must come once each, in this order: logo, splash, watermark.
            Assert.Equal(new[] { "logo", "splash", "watermark" }, raised);
            Assert.NotNull(CustomContentManager.Logo);
            Assert.Equal((CustomContentManager.Logo, CustomContentManager.SplashScreen), (logo.sprite, splash.sprite));
            Assert.Same(CustomContentManager.GlobalSettings.Warp, CustomContentManager.Warp);

            // The portal's profile takes another warp icon: signing in again fetches it, drops the old file and revalidates.
            string settings = Path.Combine(server.DataFolder, "profiles", "prof-anna.json");
            var record = JObject.Parse(File.ReadAllText(settings));
            record["Warp"] = new JObject { ["File"] = "frame2.png" };
            File.WriteAllText(settings, record.ToString());
            Sprite oldWarp = CustomContentManager.Warp;
            SignIn();
            // IsDownloading alone may already be false before the second download starts. Waiting
            // for a different Warp sprite proves the new icon arrived.
            Assert.True(Engine.RunUntil(() => CustomContentManager.Warp != oldWarp && !GlobalCustomContentDownloader.IsDownloading, 3f));
            Assert.True(File.Exists(Path.Combine(profile, "frame2.png")));
            Assert.False(File.Exists(Path.Combine(profile, "icon-warp.png")));
            Assert.Same(CustomContentManager.GlobalSettings.Warp, CustomContentManager.Warp);

            // Nobody signed in: the branding is wiped and its listeners told.
            raised.Clear();
            // The wipe and its events happen within Set, because the checks below run no frames.
            UserInfo.Set(null);
            Assert.Equal(new[] { "logo", "splash", "watermark" }, raised);
            Assert.Null(CustomContentManager.Logo);
            Assert.Null(CustomContentManager.Warp);
            Assert.Equal((null, null), (logo.sprite, splash.sprite));
        }

        // What a new profile record changes, against the one cached on disk (profileInfo.json).
        [Theory]
        [InlineData("prof-anna", "1", "1", (CustomSettingsElements)0)]
        [InlineData("prof-anna", "2", "1", CustomSettingsElements.LOGO)]
        [InlineData("prof-other", "1", "1", CustomSettingsElements.BASE | CustomSettingsElements.LOGO | CustomSettingsElements.SPLASH
            | CustomSettingsElements.LANDING_PANO | CustomSettingsElements.WATERMARK | CustomSettingsElements.WARP | CustomSettingsElements.INFOSPOT
            | CustomSettingsElements.IMAGESPOT | CustomSettingsElements.VIDEOSPOT | CustomSettingsElements.FLOORPLANSPOT | CustomSettingsElements.WARP2)]
        public void The_change_mask_names_what_differs_from_the_cached_profile(string id, string logoStamp, string profileStamp, CustomSettingsElements expected)
        {
            // The profile's Timestamp stays "1" only for prof-anna with logo stamp "1". Any other
            // id or logo stamp gives "2", so the record counts as changed.
            RemoteCustomSettings Profile(string profileId, string logo) => new RemoteCustomSettings
            {
                Id = profileId,
                Timestamp = profileId == "prof-anna" && logo == "1" ? "1" : "2",
                Logo = new ContentInfo { Id = "logo.png", Timestamp = logo },
                Warp = new ContentInfo { Id = "warp.png", Timestamp = profileStamp },
            };
            Directory.CreateDirectory(Path.Combine(DataFolder, "persistent", "UserProfile", "prof-anna"));
            // Caches prof-anna with logo stamp "1" as the baseline each case compares against.
            GlobalCustomContentDownloader.UpdateGlobalCustomSettings(Profile("prof-anna", "1"));

            Assert.Equal(expected, GlobalCustomContentDownloader.UpdateGlobalCustomSettings(Profile(id, logoStamp)));
        }
    }
}

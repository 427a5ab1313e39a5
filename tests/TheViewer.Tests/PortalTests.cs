using System.IO;
using System.Threading.Tasks;
using EngineHost;
using JaltaTec;
using JaltaTec.MagicLinks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The portal gateway as the program calls it: the signed-in library and magic codes.</summary>
    public class PortalTests : EngineTest
    {
        [Fact]
        public void GetGalleriesJSON_needs_the_sign_in_session_and_then_parses_into_the_users_library()
        {
            FreshStatics(typeof(UserInfo));
            var server = StartServers();
            // The portal has paired this installation with anna's account.
            var devices = JArray.Parse(File.ReadAllText(Path.Combine(server.DataFolder, "devices.json")));
            devices.Add(new JObject { ["AppInstanceId"] = GlobalInitializer.AppInstanceId, ["User"] = "anna" });
            File.WriteAllText(Path.Combine(server.DataFolder, "devices.json"), devices.ToString());

            var refused = PortalAPI.GetGalleriesJSON(null);
            Assert.True(Engine.RunUntil(() => refused.IsCompleted, 3f));
            Assert.Equal(401, Assert.Throws<HttpResponseException>(() => refused.GetAwaiter().GetResult()).StatusCode);
            Assert.True(PortalAPI.GalleryJsonHttpReponseError);

            // The sign-in's time-out is in game time: frames at their real pace, so that it races the request fairly.
            Engine.RealTime = true;
            var authenticator = new UserAuthenticator(120f);
            authenticator.Authenticate(new DeviceAuthRequest("anna"));
            Assert.True(Engine.RunUntil(() => !authenticator.IsAuthenticating, 3f));
            Assert.True(authenticator.IsUserAuthenticated);

            Task<string> json = PortalAPI.GetGalleriesJSON(null);
            Assert.True(Engine.RunUntil(() => json.IsCompleted, 3f));
            var parser = new GameObject("GalleryJsonParser").AddComponent<GalleryJsonParserThread>();
            parser.SetJsonString(json.Result);
            parser.ParseJson();
            Assert.True(Engine.RunUntil(() => !parser.ThreadInProgress, 3f));

            var data = parser.resultRemoteData;
            Assert.False(PortalAPI.GalleryJsonHttpReponseError);
            Assert.Equal("anna", data.UserInfo.PublicId);
            var city = Assert.Single(data.Projects);
            Assert.Equal("prj-city", city.Id);
            Assert.Equal("gal-harbour", Assert.Single(city.Galleries).Id);
            Assert.Equal("gal-museum", Assert.Single(Assert.Single(city.Projects).Galleries).Id);
        }

        [Fact]
        public void MagicCodeResolver_gives_the_link_of_a_known_code_and_fails_an_unknown_one()
        {
            FreshStatics(typeof(MagicCodeResolver));
            StartServers();
            (bool ok, string link)? known = null, unknown = null;

            MagicCodeResolver.ResolveCode("harbour1", (ok, link) => known = (ok, link));
            Assert.True(Engine.RunUntil(() => known != null, 3f));
            MagicCodeResolver.ResolveCode("NOSUCH1", (ok, link) => unknown = (ok, link));
            Assert.True(Engine.RunUntil(() => unknown != null, 3f));

            Assert.Equal((true, "https://vrgallery.example/tour?originalLinkType=SYVITIX&shareType=Gallery&galleryId=gal-harbour&tierLevel=1000"), known);
            Assert.Equal((false, ""), unknown);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace TheViewer.Tests
{
    /// <summary>The hotspots of a pano in view, as the spot managers set them up, and their clicks.</summary>
    public class HotspotTests : MainSceneTest
    {
        private static T Spot<T>(System.Func<T, bool> which) where T : Component
        {
            T spot = null;
            Assert.True(Engine.RunUntil(() => (spot = Object.FindObjectsOfType<T>().FirstOrDefault(which)) != null, 2f), typeof(T).Name);
            return spot;
        }

        [Fact]
        public void The_spots_of_the_pano_in_view_show_their_texts_pictures_and_videos_and_their_clicks_open_links_and_panos()
        {
            SignInAndLoadMainScene();
            OpenGallery("City Tours", "Harbour", "pano-quay");

            // Info spots: BBCode as rich text under the title; a described picture downloaded, sized and cached.
            var text = Spot<InfoSpotView>(v => v.SpotId == "info-text");
            Assert.Equal("<size=22><b>Harbour</b></size>\nShips dock here.\nOpen <i>daily</i>.", text.GetComponentInChildren<Text>().text);
            var link = Spot<InfoSpotView>(v => v.SpotId == "info-link");
            var picture = link.GetComponentInChildren<RawImage>();
            Assert.True(Engine.RunUntil(() => picture.texture != null, 2f));
            Assert.Equal((16, 16, new Vector2(16f, 16f)), (picture.texture.width, picture.texture.height, picture.rectTransform.sizeDelta));
            Assert.Equal(File.ReadAllBytes(Path.Combine(Server.DataFolder, "files", "spot.png")),
                File.ReadAllBytes(Path.Combine(Directories.USER_GALLERIES, "gal-harbour", "info-link_spot")));

            // The image spot shows its picture; the video spot has its first frame from its MP4.
            var image = Spot<ImageSpotView>(v => v.SpotId == "media-spot");
            Texture2D shown = image.transform.Find("SpotImage").GetComponent<Image>().sprite.texture;
            Assert.Same(Content.ViewedPano.ImageSpots.Single().Image.Texture, shown);
            Assert.Equal((16, 16), (shown.width, shown.height));
            var video = Spot<VideoSpotView>(v => v.SpotId == "video-spot");
            Assert.True(Engine.RunUntil(() => video._image.sprite != null, 2f));
            Assert.Equal(1.0, video.Player.Info.GetDuration());

            // The pano's animated video spot plays on the viewer's overlay.
            var overlay = Content.PanoViewerManager.SphericalViewer.PrimarySubViewerTransform.GetComponent<SubViewer>().LeftOverlay;
            Assert.True(Engine.RunUntil(() => overlay.gameObject.activeSelf, 2f));

            // Links open in the browser, each use logged for analytics.
            Ui.Click(link.gameObject);
            Ui.Click(image.gameObject);
            Assert.Equal(new[] { "https://vrgallery.example/harbour", "https://vrgallery.example/photo" }, Engine.OpenedUrls);
            string records = KafkaRecords();
            Assert.Equal(2, records.Split("\"event_name\":\"SpotLinkUsed\"").Length - 1);
            Assert.Contains("https://vrgallery.example/photo", records);

            // The transparent polygon is triangulated into its collider (two triangles, both faces); a click goes there.
            var gangway = Spot<TransparentSpotView>(v => v.TransparentSpot?.Label == "Gangway");
            var collider = gangway.TransparentSpotColliders.GetComponentsInChildren<MeshCollider>().Single(c => c.GetComponent<TransparentSpotCollider>().spot == gangway);
            Assert.Equal(12, collider.sharedMesh.triangles.Length);
            Ui.Click(collider.gameObject);
            WaitInView("pano-deck");
        }

        /// <summary>Twice the signed area of a polygon (shoelace), in the XY plane the triangulator works in.</summary>
        private static float Area2(params Vector3[] p) => Enumerable.Range(0, p.Length).Sum(i => p[i].x * p[(i + 1) % p.Length].y - p[(i + 1) % p.Length].x * p[i].y);

        // Convex and concave outlines, in both windings: n - 2 triangles that cover the outline exactly.
        [Theory]
        [InlineData("0,0 2,0 2,1 0,1")]
        [InlineData("0,1 2,1 2,0 0,0")]
        [InlineData("0,0 2,0 2,1 1,1 1,2 0,2")]
        [InlineData("0,2 1,2 1,1 2,1 2,0 0,0")]
        [InlineData("0,0 4,0 4,3 3,1 2,3 1,1 0,3")]
        public void Triangulator_cuts_a_spot_outline_into_triangles_that_cover_it(string outline)
        {
            var points = outline.Split(' ').Select(p => p.Split(',')).Select(p => new Vector3(float.Parse(p[0]), float.Parse(p[1]), 2f)).ToList();

            var indices = Triangulator.TriangulatePolygon(points);

            Assert.Equal(3 * (points.Count - 2), indices.Count);
            var triangles = indices.Chunk(3).Select(t => Area2(points[t[0]], points[t[1]], points[t[2]])).ToList();
            Assert.All(triangles, a => Assert.Equal(Math.Sign(Area2(points.ToArray())), Math.Sign(a)));
            Assert.Equal(Math.Abs(Area2(points.ToArray())), Math.Abs(triangles.Sum()), 3);
        }

        // Upper-case tags and the self-closing break are converted, mixed case is left as text; a link's text stands
        // for the HTML description around it; a missing title leaves its line empty.
        [Theory]
        [InlineData("[B]Deck[/B]", "[I]Mind[/I] the gap[BR/]Thanks", "<size=22><b>Deck</b></size>\n<i>Mind</i> the gap\nThanks")]
        [InlineData("Deck", "One[Br]two[br/]three", "<size=22>Deck</size>\nOne[Br]two\nthree")]
        [InlineData("Crane", "See <a href=\"vrgallery.example/crane\">the [b]crane[/b] page</a> online", "<size=22>Crane</size>\nthe <b>crane</b> page")]
        [InlineData(null, "Only text", "<size=22></size>\nOnly text")]
        public void An_info_spot_shows_its_bbcode_title_and_description_as_rich_text(string title, string description, string label)
        {
            Player.Scenes.Install();   // prefabs come with their references filled, as in Player

            new InfoSpotManager().SetupInfo(new List<InfoSpot> { new InfoSpot { Id = "spot", Title = title, Description = description } });

            var view = Spot<InfoSpotView>(v => v.SpotId == "spot");

            Assert.Equal(label, view.transform.Find("InfoBox").GetComponentInChildren<Text>().text);
            Assert.Equal(description.Contains("href"), view.hasLink);
        }
    }
}

using System.IO;
using System.Linq;
using EngineHost;
using JaltaTec.Pano;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Moving through a gallery by its warps and its floor plan.</summary>
    public class NavigationTests : MainSceneTest
    {
        [Fact]
        public void Warps_open_their_pano_by_click_or_gaze_the_floor_plan_and_the_start_screen()
        {
            SignInAndLoadMainScene();
            OpenGallery("City Tours", "Harbour", "pano-quay");
            Transform rig = Content._CameraController.transform;

            // A click on a warp in view opens its pano, turned to the warp's landing angle.
            Ui.Click(WarpView("To the deck"));
            WaitInView("pano-deck");
            Assert.Equal(180f, rig.eulerAngles.y, 1);

            // The pointer resting on a warp in view (the gaze) fills it, and a full warp is used.
            Assert.True(Ui.ScreenPoint(WarpView("Back to the..."), out Vector2 point));
            Engine.Input.MouseMove(point);
            WaitInView("pano-quay");

            // The floor plan warp (behind the view) shows the gallery's plan; the start screen warp goes back to the landing
            // content with the HUD.
            Ui.Click(WarpView("Floor plan"));
            Assert.True(FloorPlanViewer.IsShowingFloorplan);
            Ui.Click(WarpView("Start screen"));
            WaitInView(CustomContentManager.LandingPano.Id);
            Assert.True(HUDController.IsHUDOpen);
            Assert.False(FloorPlanViewer.IsShowingFloorplan);
        }

        [Fact]
        public void The_burger_menu_shows_the_floor_plan_with_its_markers_and_a_marker_click_opens_its_pano_or_reports_a_missing_one()
        {
            // The plan has a marker, with a landing angle, to a pano the gallery no longer has.
            SignInAndLoadMainScene(serverData: data =>
            {
                string file = Path.Combine(data, "galleries", "gal-harbour.json");
                var gallery = JObject.Parse(File.ReadAllText(file));
                ((JArray)gallery["MiniMap"]["Warps"]).Add(JObject.FromObject(new { Id = "mw-gone", Name = "Gone", Longitude = 180, Latitude = -90,
                    DestinationType = "Pano", DestinationId = "pano-gone", LandingAngle = 90 }));
                File.WriteAllText(file, gallery.ToString());
            });
            OpenGallery("City Tours", "Harbour", "pano-quay");

            ShowHud();
            Click("HUDCanvas/HUD/BurgerMenu/toggleMenu");
            Click("HUDCanvas/HUD/BurgerMenu/toggleFloorplan");
            Assert.True(FloorPlanViewer.IsShowingFloorplan);
            var plan = GameObject.Find("FloorPlan/Plan").GetComponent<Image>();
            Assert.Equal((64, 64), (plan.sprite.texture.width, plan.sprite.texture.height));
            // One marker a warp of the plan, placed by its longitude and latitude on the (square) plan.
            var markers = plan.GetComponentsInChildren<FloorPlanWarp>();
            Assert.Equal(new[] { "Quay", "Deck", "Gone" }, markers.Select(m => m.Name));
            Assert.Equal(new Vector2(0.25f, 0.5f), ((RectTransform)markers[0].transform).anchorMin);
            Assert.Equal(new Vector2(0.75f, 0.75f), ((RectTransform)markers[1].transform).anchorMin);
            Assert.Contains("\"event_name\":\"FloorplanToggled\"", KafkaRecords());

            // The marker to the missing pano is reported, and nothing changes.
            Ui.Click(markers[2].gameObject);
            Assert.Contains("Warp destination pano does not exist: pano-gone", KafkaRecords());
            Assert.True(FloorPlanViewer.IsShowingFloorplan);
            WaitInView("pano-quay");

            Ui.Click(markers[1].gameObject);
            WaitInView("pano-deck");
            Assert.False(FloorPlanViewer.IsShowingFloorplan);
        }
    }
}

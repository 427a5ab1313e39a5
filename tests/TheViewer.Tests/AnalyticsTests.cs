using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using JaltaTec.UI;
using Newtonsoft.Json.Linq;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>
    /// Analytics events, the consent audit record, FPS reports and gaze heat points held until consent, then
    /// batched into the cache and POSTed to the Kafka REST replacement. The upload loops pass every 5 s (10 s after a
    /// failure) of wall-clock time, so the tests that wait for a POST take that long.
    /// </summary>
    public class AnalyticsTests : EngineTest
    {
        private const string Proxy = "analytics.vrgallery.example";
        private static readonly Type[] Analytics =
        {
            typeof(KafkaAPI), typeof(KafkaHeatmapAPI), typeof(AnalyticsConsentController), typeof(HeatmapRecorder),
            typeof(FPSAnalyticsReporter), typeof(FpsCounter)
        };

        private readonly LoopbackServer _server;
        private GameObject _yes, _no;

        public AnalyticsTests()
        {
            _server = StartServers();
            StartProgram();
        }

        public override void Dispose()
        {
            Engine.FrameStep = 1f / 60f;
            base.Dispose();
            FreshStatics(Analytics);
        }

        /// <summary>A start of the program: its static state fresh (a new process), and the objects its scenes hold.</summary>
        private void StartProgram()
        {
            FreshStatics(Analytics);
            PortalAPI.SetGeolocation(null);
            Engine.Build(() =>
            {
                new GameObject("KafkaAPI").AddComponent<KafkaAPI>();
                new GameObject("KafkaHeatmapAPI").AddComponent<KafkaHeatmapAPI>();
                // The consent dialog (Yes/No buttons wired to it) is the controller's consentDialog.
                var consent = new GameObject("AnalyticsConsent");
                var dialog = new GameObject("consentDialog");
                dialog.transform.SetParent(consent.transform);
                var box = dialog.AddComponent<YesNoDialogBox>();
                _yes = Button("Yes", dialog, box.OnButtonYesClicked);
                _no = Button("No", dialog, box.OnButtonNoClicked);
                dialog.SetActive(false);
                consent.AddComponent<AnalyticsConsentController>();
                Engine.FillReferences(consent);
            });
        }

        private static GameObject Button(string name, GameObject parent, UnityEngine.Events.UnityAction onClick)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            go.AddComponent<Button>().onClick.AddListener(onClick);
            return go;
        }

        /// <summary>The splash flow's consent question, answered on the dialog.</summary>
        private void AnswerConsent(bool yes)
        {
            AnalyticsConsentController.Instance.StartCoroutine(AnalyticsConsentController.AskForConsent());
            Engine.RunFrames(1);
            Ui.Click(yes ? _yes : _no);
        }

        private static string[] Cached(string extension)
        {
            return Directory.GetFiles(Directories.KAFKA_CACHE_DIR, "*." + extension).Where(f => f.EndsWith("." + extension)).ToArray();
        }

        /// <summary>The records of the one batch in the cache (null while there is none, or it is being written).</summary>
        private static JObject[] Batch(string extension)
        {
            try
            {
                return JObject.Parse(File.ReadAllText(Cached(extension).Single()))["records"].Select(r => (JObject)r["value"]).ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The values the replacement stored on a topic (after checking them against the schema sent with them).</summary>
        private JObject[] Stored(string topic)
        {
            try
            {
                return File.ReadAllLines(Path.Combine(_server.DataFolder, "kafka", topic + ".jsonl")).Select(l => (JObject)JObject.Parse(l)["value"]).ToArray();
            }
            catch (Exception)
            {
                return new JObject[0];
            }
        }

        [Fact]
        public void Events_held_until_consent_are_batched_and_stored_on_the_events_topic_with_the_audit_record()
        {
            // The gateway's geolocation for an address it cannot place in a city (as the splash flow sets it).
            PortalAPI.SetGeolocation(new GeolocationResponse { Continent = "EU", ContinentName = "Europe", CountryCode = "NL", CountryName = "Netherlands", Lat = 52f, Lon = 5f });
            KafkaAPI.LogEvent(new KafkaEvents.AppStart());
            AnswerConsent(true);
            for (int i = 0; i < 99; i++)
            {
                KafkaAPI.LogEvent(new KafkaEvents.PanoEntered("pano-" + i, "gal-harbour", null));
            }

            Assert.True(Engine.RunUntil(() => Stored("events").Length == 100, 8f));
            JObject[] events = Stored("events");
            Assert.Equal("AppStart", (string)events[0]["event_name"]);
            Assert.Equal("pano-98", (string)events[99]["pano_id"]["string"]);
            Assert.Equal("NL", (string)events[99]["country_code"]["string"]);
            Assert.Equal(JTokenType.Null, events[99]["city"].Type);
            Assert.Equal(JTokenType.Null, events[99]["project_id"].Type);
            Assert.True(Engine.RunUntil(() => Cached("skm").Length == 0, 1f));
            // The consent audit record.
            Assert.Equal("AnalyticsConsentGranted", (string)Assert.Single(Stored("analyticsAudit"))["event_name"]);
            Assert.True(File.Exists(Application.persistentDataPath + "/analyticsConsentPayload.sent"));
        }

        [Fact]
        public void Nothing_is_cached_or_sent_when_consent_is_refused()
        {
            KafkaAPI.LogEvent(new KafkaEvents.AppStart());
            AnswerConsent(false);
            for (int i = 0; i < 150; i++)
            {
                KafkaAPI.LogEvent(new KafkaEvents.PanoEntered("pano-" + i, "gal-harbour", null));
            }
            Engine.RunUntil(() => false, 0.5f);

            Assert.Empty(Cached("skm"));
            Assert.DoesNotContain(_server.Requests, r => r.Contains("/topics/"));
            Assert.False(AnalyticsConsentController.WasConsentGranted);
        }

        [Fact]
        public void Only_the_first_ten_events_before_consent_are_kept()
        {
            for (int i = 0; i < 12; i++)
            {
                KafkaAPI.LogEvent(new KafkaEvents.MagicCodeEntered("early-" + i));
            }
            AnswerConsent(true);
            for (int i = 0; i < 90; i++)
            {
                KafkaAPI.LogEvent(new KafkaEvents.MagicCodeEntered("late-" + i));
            }

            Assert.True(Engine.RunUntil(() => Batch("skm") != null, 2f));
            string[] codes = Batch("skm").Select(r => (string)r["magic_code"]["string"]).ToArray();
            Assert.Equal(Enumerable.Range(0, 10).Select(i => "early-" + i).Concat(Enumerable.Range(0, 90).Select(i => "late-" + i)), codes);
        }

        [Fact]
        public void A_batch_the_proxy_did_not_take_is_sent_again_once_it_is_reachable()
        {
            HostMap.Clear();
            AnswerConsent(true);
            for (int i = 0; i < 100; i++)
            {
                KafkaAPI.LogEvent(new KafkaEvents.PanoEntered("pano-" + i, "gal-harbour", null));
            }
            Assert.True(Engine.RunUntil(() => Cached("skm").Length == 1, 2f));

            // The next start (consent on file): the upload loop's first pass finds the proxy unreachable.
            Engine.Reset(DataFolder);
            StartProgram();
            Engine.RunUntil(() => false, 0.5f);
            Assert.Single(Cached("skm"));
            Assert.Empty(Stored("events"));

            HostMap.Set(Proxy, _server.BaseUrl);
            Assert.True(Engine.RunUntil(() => Stored("events").Length == 100, 12f));
            Assert.True(Engine.RunUntil(() => Cached("skm").Length == 0, 1f));
        }

        [Fact]
        public void FPS_reports_are_logged_every_sixty_seconds_once_started()
        {
            AnswerConsent(true);
            // Frames of a third of a second (the longest step Unity's scaled clock takes).
            Engine.FrameStep = 1f / 3f;
            // As ContentManager.Start does; the hundredth report (at 10 s + 99 min) fills a batch.
            FPSAnalyticsReporter.Instance.StartReporting(10f);

            Engine.RunFor(10f + 99 * 60f - 5f);
            Assert.Empty(Cached("skm"));
            Engine.RunFor(60f);
            Assert.True(Engine.RunUntil(() => Batch("skm") != null, 1f));
            JObject[] reports = Batch("skm");
            Assert.Equal(100, reports.Length);
            Assert.All(reports, r => Assert.Equal("PerformanceReport", (string)r["event_name"]));
            Assert.InRange((float)reports[99]["fps_count"]["float"], 2.9f, 3.1f);
        }

        private static Pano ViewedPano(string id)
        {
            return new Pano(id) { ParentId = "gal-harbour", BoundingBoxes = new List<BoundingBox> { new BoundingBox { Label = "ships", LonMin = 0f, LonMax = 60f, LatMin = -20f, LatMax = 20f } } };
        }

        private static Transform Head()
        {
            var head = new GameObject("Main Camera");
            head.AddComponent<Camera>();
            head.tag = "MainCamera";
            return head.transform;
        }

        [Fact]
        public void Heat_points_of_a_viewed_pano_are_stored_on_the_heatpoints_topic_with_the_boxes_looked_at()
        {
            Transform head = Head();
            AnswerConsent(true);
            head.rotation = Quaternion.Euler(0f, 30f, 0f);
            HeatmapRecorder.StartRecording(ViewedPano("pano-quay"), "session-1");
            Engine.RunFor(10f);
            head.rotation = Quaternion.Euler(0f, 120f, 0f);
            // Viewed for 25 s: one point each 0.2 s (a frame or so more), and a batch of the first 100.
            Engine.RunFor(15f);
            HeatmapRecorder.StopRecordingAndSave();

            Assert.True(Engine.RunUntil(() => Stored("heatpoints").Length == 100, 8f));
            JObject[] points = Stored("heatpoints");
            Assert.All(points, p => Assert.Equal("pano-quay", (string)p["pano_id"]));
            JObject first = points[0], last = points[99];
            Assert.Equal(30f, (float)first["longitude"], 3);
            Assert.Equal("ships", (string)first["bb_label"]["string"]);
            Assert.Equal(120f, (float)last["longitude"], 3);
            Assert.Equal(JTokenType.Null, last["bb_label"].Type);
        }

        [Fact]
        public void A_pano_change_keeps_one_sampling_loop()
        {
            Head();
            AnswerConsent(true);
            HeatmapRecorder.StartRecording(ViewedPano("pano-quay"), "session-1");
            Engine.RunFrames(1);
            // As ContentManager.LoadPanoIntoView does on each pano change.
            HeatmapRecorder.StopRecordingAndSave();
            HeatmapRecorder.StartRecording(ViewedPano("pano-deck"), "session-1");

            // The second pano viewed for 25 s: a point each 0.2 s (a frame or so more) fills one batch of 100.
            Engine.RunFor(25f);
            HeatmapRecorder.StopRecordingAndSave();
            Engine.RunUntil(() => Cached("skh").Length > 1, 0.5f);
            Assert.Single(Cached("skh"));
            Assert.True(Engine.RunUntil(() => Batch("skh") != null, 1f));
            Assert.Equal(99, Batch("skh").Count(p => (string)p["pano_id"] == "pano-deck"));
        }
    }
}

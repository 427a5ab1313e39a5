using System.IO;
using System.Linq;
using EngineHost;
using JaltaTec.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Analytics behind the consent gate: the consent dialog, then Kafka batches on the REST proxy.</summary>
    public class AnalyticsTests : EngineTest
    {
        [Fact]
        public void After_consent_KafkaAPI_posts_a_full_batch_with_the_events_held_before_it()
        {
            FreshStatics(typeof(AnalyticsConsentController), typeof(KafkaAPI));
            var server = StartServers();
            var topic = Path.Combine(server.DataFolder, "kafka", "events.jsonl");
            YesNoDialogBox dialog = null;
            Engine.Build(() =>
            {
                var consent = new GameObject("AnalyticsConsent").AddComponent<AnalyticsConsentController>();
                Engine.FillReferences(consent.gameObject);
                dialog = consent.GetComponentInChildren<YesNoDialogBox>(true);
                dialog.gameObject.SetActive(false);
            });
            var yes = new GameObject("Yes", typeof(RectTransform)).AddComponent<Button>();
            yes.transform.SetParent(dialog.transform, false);
            yes.onClick.AddListener(dialog.OnButtonYesClicked);
            Assert.NotNull(KafkaAPI.Instance);
            KafkaAPI.LogEvent(new KafkaEvents.AppStart());

            Coroutiner.RunCoroutine(AnalyticsConsentController.AskForConsent());
            Engine.RunFrames(2);
            Assert.True(dialog.gameObject.activeSelf);
            Assert.False(File.Exists(topic));
            Ui.Click(yes.gameObject);
            Assert.True(AnalyticsConsentController.WasConsentGranted);

            // A batch is saved once it holds 100 records; the upload loop sends saved batches every 5 s.
            for (int i = 0; i < 99; i++)
                KafkaAPI.LogEvent(new KafkaEvents.VoipToggle(i % 2 == 0));
            Assert.True(Engine.RunUntil(() => File.Exists(topic) && File.ReadAllLines(topic).Length == 100, 8f));

            var lines = File.ReadAllLines(topic);
            Assert.Contains("\"event_name\":\"AppStart\"", lines[0]);
            Assert.Equal(99, lines.Count(l => l.Contains("\"event_name\":\"MicrophoneToggled\"")));
            Assert.Contains(server.Requests, r => r == "POST /topics/analyticsAudit");
        }
    }
}

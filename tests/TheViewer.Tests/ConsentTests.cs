using System.IO;
using System.Linq;
using EngineHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Analytics consent: the splash flow's consent question in Player's scene 0, and the audit record.</summary>
    public class ConsentTests : SplashTest
    {
        private readonly Servers.LoopbackServer _server;

        public ConsentTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own loopback
            // servers.
            _server = StartServers();
        }

        private string Persistent(string file) => Path.Combine(DataFolder, "persistent", file);

        // The answer is stored, resolves the one-shot consent event (analytics follow it) and is not asked again.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void The_consent_answer_is_stored_switches_analytics_and_is_asked_once(bool yes)
        {
            bool? resolved = null;
            AnalyticsConsentController.E_OnConsentResolvedOneShot += b => resolved = b;
            ToLogin(consent: yes);

            Assert.Equal(yes, resolved);
            // The answer is stored as a single byte: 1 for yes, 0 for no.
            Assert.Equal(new[] { (byte)(yes ? 1 : 0) }, File.ReadAllBytes(Persistent("analyticsConsent")));
            Assert.Equal(yes, UnityEngine.Analytics.Analytics.enabled);
            // With no, nothing is sent, so the wait ends at once.
            Engine.RunUntil(() => !yes || File.Exists(Persistent("analyticsConsentPayload.sent")), 2f);
            Assert.Equal(yes, File.Exists(Persistent("analyticsConsentPayload.sent")));
            Assert.Equal(yes, _server.Requests.Contains("POST /topics/analyticsAudit"));
            // Only the audit record is posted, never an analytics event.
            Assert.DoesNotContain(_server.Requests, r => r.StartsWith("POST /topics/events"));

            // The next start: the stored answer holds, no question.
            FreshStatics(typeof(GlobalInitializer), typeof(RftSplashFlowController), typeof(AnalyticsConsentController), typeof(DeepLink));
            SceneManager.LoadScene(0);
            Click("Canvas/AddProtocolDialog/NoButton");
            Assert.True(Engine.RunUntil(() => GameObject.Find("Canvas/LogInDialog/Window") != null, 5f));
            Assert.False(GameObject.Find("Canvas/ConsentDialog"));
            Assert.Equal(yes, UnityEngine.Analytics.Analytics.enabled);
        }

        [Fact]
        public void An_audit_record_the_proxy_refuses_is_kept_as_failed()
        {
            // Points the analytics host at the server's refused path.
            HostMap.Set("analytics.vrgallery.example", _server.BaseUrl + "/refused");
            ToConsent(consent: true);

            Assert.True(Engine.RunUntil(() => File.Exists(Persistent("analyticsConsentPayload.failed")), 2f));
            Assert.False(File.Exists(Persistent("analyticsConsentPayload")));
            Assert.False(File.Exists(Persistent("analyticsConsentPayload.sent")));
        }

        [Fact]
        public void An_audit_record_the_proxy_fails_on_with_a_server_error_is_kept_for_retry()
        {
            // The proxy cannot store records (its kafka folder is a file), so it answers 500; the user consents.
            File.WriteAllText(Path.Combine(_server.DataFolder, "kafka"), "");
            ToConsent(consent: true);

            // No .failed file may appear within the 2 seconds. A server error keeps the record for
            // retry, unlike a refusal.
            Assert.False(Engine.RunUntil(() => File.Exists(Persistent("analyticsConsentPayload.failed")), 2f));
            Assert.Contains("POST /topics/analyticsAudit", _server.Requests);
            Assert.True(File.Exists(Persistent("analyticsConsentPayload")));
        }
    }
}

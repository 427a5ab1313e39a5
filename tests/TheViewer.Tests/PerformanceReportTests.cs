using System.Globalization;
using System.Text.RegularExpressions;
using EngineHost;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The FPS report from Player's main scene.</summary>
    public class PerformanceReportTests : MainSceneTest
    {
        [Fact]
        public void The_first_FPS_report_ten_seconds_after_the_start_counts_the_frames_shown()
        {
            SignInAndLoadMainScene();
            // At 0.1 s per frame, 10 s of engine time is 100 frames, so the report should say
            // about 10 a second.
            Engine.FrameStep = 0.1f;   // ten frames a second
            Match report = null;
            // The count sits in an object keyed "float" in the recorded JSON. The invariant
            // culture parse below matches its dot decimal.
            Assert.True(Engine.RunUntil(() => (report = Regex.Match(KafkaRecords(), "\"fps_count\":\\{\"float\":([0-9.E+-]+)")).Success, 10f));
            // Restored to 60 frames a second before the assert, so a failure does not leave the
            // slow step set.
            Engine.FrameStep = 1f / 60f;
            Assert.InRange(float.Parse(report.Groups[1].Value, CultureInfo.InvariantCulture), 9.5f, 10.5f);
        }
    }
}

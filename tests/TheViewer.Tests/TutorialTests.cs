using System.IO;
using System.Linq;
using System.Reflection;
using EngineHost;
using JaltaTec.Pano;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>The first-launch tutorial and its narration.</summary>
    public class TutorialTests : MainSceneTest
    {
        [Fact]
        public void The_first_launch_narrates_the_tutorial_framing_its_cues_then_frees_the_hud_and_later_the_narration_button_replays_it()
        {
            SignInAndLoadMainScene(firstLaunch: true);
            var tutorial = Object.FindObjectOfType<TutorialController>(true);
            var narration = tutorial.GetComponentInChildren<TutorialAudioPlayer>(true).GetComponent<AudioSource>();
            var panel = tutorial.transform.Find("m_tutorialPanelObject").gameObject;

            // Once the landing content is in, the HUD waits while the narration (an MP3 from the content host, turned into
            // a WAV) plays and its cues frame the HUD's objects in turn; the music is lowered meanwhile.
            Assert.True(Engine.RunUntil(() => narration.isPlaying, 5f));
            Assert.True(panel.activeSelf);
            Assert.True(Content.HUDController.IsLocked);
            Assert.Equal((1, 22050), (narration.clip.channels, narration.clip.frequency));
            Assert.Equal(BgmPlayer.MinVolumeMultiplier, BgmPlayer.VolumeMultiplier);
            var frames = Object.FindObjectsOfType<RectTransform>(true).Where(t => t.name == "Highlighter").ToList();
            Assert.True(Engine.RunUntil(() => frames.Any(f => f.gameObject.activeSelf && f.parent == GameObject.Find("HUDCanvas/HUD/Panel").transform), 2f));

            // The narration's end finishes the tutorial: the HUD is free again, the music back to its level.
            Assert.True(Engine.RunUntil(() => !narration.isPlaying && !panel.activeSelf, 5f));
            Assert.False(Content.HUDController.IsLocked);
            Assert.Equal(1f, BgmPlayer.VolumeMultiplier);
            Assert.Equal(1, PlayerPrefs.GetInt("TutorialFirstLaunch"));

            // The HUD's narration button plays it again.
            Click("HUDCanvas/HUD/TutorialButton");
            Assert.True(Engine.RunUntil(() => narration.isPlaying, 2f));
        }

        // The narration is missing from the content host at its first download; it is back before the retry five seconds
        // later, and the HUD's narration button then plays it.
        [Fact]
        public void A_narration_download_that_failed_is_retried_and_the_narration_button_then_plays_it()
        {
            string mp3 = null;
            SignInAndLoadMainScene(serverData: data => File.Move(mp3 = Path.Combine(data, "files", "tutorial.mp3"), mp3 + ".away"));
            var narration = Object.FindObjectOfType<TutorialAudioPlayer>(true).GetComponent<AudioSource>();
            Assert.True(Engine.RunUntil(() => Server.Requests.Any(r => r.EndsWith("/tutorial.mp3")), 5f));
            Engine.RunFor(1f);
            File.Move(mp3 + ".away", mp3);
            Engine.RunFor(7f);

            Click("HUDCanvas/HUD/TutorialButton");
            Assert.True(Engine.RunUntil(() => narration.isPlaying, 2f));
        }

        // On a first launch the user skips the tutorial while its cue list is still downloading: the narration stays silent.
        [Fact]
        public void Skipping_the_tutorial_while_its_cue_list_downloads_keeps_the_narration_from_starting()
        {
            SignInAndLoadMainScene(firstLaunch: true);
            var narration = Object.FindObjectOfType<TutorialAudioPlayer>(true).GetComponent<AudioSource>();
            Assert.True(Engine.RunUntil(() => Server.Requests.Any(r => r.EndsWith("/tutorial.json")), 10f));
            Click("Canvas/Tutorial/m_tutorialPanelObject/m_tutorialSkipButton");
            Assert.False(Engine.RunUntil(() => narration.isPlaying, 3f));
        }

        // The tutorial waits for the first landing content on a first launch only (the launch marks it seen); a forced run
        // ignores the mark; a disabled tutorial neither runs nor marks.
        [Theory]
        [InlineData(false, false, false, true, true)]
        [InlineData(true, false, false, false, true)]
        [InlineData(true, true, false, true, true)]
        [InlineData(false, false, true, false, false)]
        public void The_tutorial_runs_on_the_first_launch_only_unless_forced_or_disabled(bool seen, bool forced, bool disabled, bool runs, bool marked)
        {
            FreshStatics(typeof(ContentManager));
            if (seen)
                PlayerPrefs.SetInt("TutorialFirstLaunch", 1);

            Engine.Build(() =>
            {
                var tutorial = new GameObject("Tutorial", typeof(RectTransform)).AddComponent<TutorialController>();
                typeof(TutorialController).GetField("m_forceRunTutorial", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tutorial, forced);
                typeof(TutorialController).GetField("m_tutorialDisabled", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tutorial, disabled);
                Engine.FillReferences(tutorial.gameObject);
            });

            // Waiting means listening for the content manager's first landing content.
            var waiting = (System.Delegate)typeof(ContentManager).GetField("E_FirstBaseContentLoaded", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal((runs, marked), (waiting != null, PlayerPrefs.HasKey("TutorialFirstLaunch")));
        }
    }
}

using System;
using System.IO;
using EngineHost;
using JaltaTec.Pano;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Background music in Player's main scene.</summary>
    public class MusicTests : MainSceneTest
    {
        [Fact]
        public void The_default_clip_then_the_gallerys_mp3_and_wav_tracks_play_in_order_with_fades_and_the_mute_is_kept()
        {
            // The harbour gallery's playlist starts with a one-second MP3 (a 440 Hz tone) before its WAV theme.
            SignInAndLoadMainScene(serverData: data =>
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "tone.mp3"), Path.Combine(data, "files", "tone.mp3"));
                string path = Path.Combine(data, "galleries", "gal-harbour.json");
                var gallery = JObject.Parse(File.ReadAllText(path));
                ((JArray)gallery["Bgm"]).Insert(0, JObject.FromObject(new { Id = "bgm-tone", Name = "Tone", Content = new { File = "tone.mp3" }, Volume = 0.5, FadeDuration = 0.5, LoopCount = 0 }));
                File.WriteAllText(path, gallery.ToString());
            });
            AudioSource audio = null;
            Assert.True(Engine.RunUntil(() => (audio = BgmPlayer.HasInstance ? BgmPlayer.Instance.GetComponent<AudioSource>() : null)?.isPlaying == true, 5f));
            // The landing content has no music: the default clip loops.
            Assert.Equal(("defaultBgm", true), (audio.clip.name, audio.loop));

            OpenGallery("City Tours", "Harbour", "pano-quay");
            Assert.True(Engine.RunUntil(() => audio.clip.name == "Tone" && audio.isPlaying, 5f));
            Assert.True(File.Exists(Path.Combine(Directories.USER_GALLERIES, "gal-harbour", "tone.wav")));
            Assert.Equal((1, 22050), (audio.clip.channels, audio.clip.frequency));
            Assert.True(Engine.RunUntil(() => Math.Abs(audio.volume - 0.5f) < 0.01f, 2f));
            // The tone ends after a second; the theme follows, fading to its own volume.
            Assert.True(Engine.RunUntil(() => audio.clip.name == "Harbour theme" && audio.isPlaying, 3f));
            Assert.True(Engine.RunUntil(() => Math.Abs(audio.volume - 0.8f) < 0.01f, 3f));

            ShowHud();
            Click("HUDCanvas/HUD/BurgerMenu/toggleMenu");
            Click("HUDCanvas/HUD/BurgerMenu/toggleAudio");
            Assert.True(audio.mute);
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "persistent", "Settings", "UserSettings.json")));
            Assert.True((bool)settings["_bgmMuted"]);
            Assert.Contains("\"event_name\":\"BGMAudioMuted\"", KafkaRecords());
        }

        /// <summary>A short mono WAV (8 kHz, 16 bit) of the given length, written by the test.</summary>
        private string Wav(string name, float seconds)
        {
            int samples = (int)(8000 * seconds);
            var wav = new MemoryStream();
            var w = new BinaryWriter(wav);
            w.Write("RIFF"u8.ToArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt "u8.ToArray());
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
            w.Write("data"u8.ToArray()); w.Write(samples * 2);
            for (int i = 0; i < samples; i++) w.Write((short)(3000 * Math.Sin(i * 0.3)));
            Directory.CreateDirectory(DataFolder);
            string path = Path.Combine(DataFolder, name + ".wav");
            File.WriteAllBytes(path, wav.ToArray());
            return path;
        }

        // Each track plays its LoopCount + 1 times in order (-1: for ever); a track that cannot be loaded is left out. After
        // the last track the first comes back once more (the index stops only past the count), then the music stops.
        [Theory]
        [InlineData("A:1 B:missing C:0", "A A C A -")]
        [InlineData("A:-1 C:0", "A A A A A")]
        public void A_playlist_plays_its_tracks_in_order_each_its_loop_count_and_skips_one_that_fails(string tracks, string heard)
        {
            var player = new GameObject("BgmPlayer", typeof(AudioSource), typeof(AudioFader), typeof(BgmLoader), typeof(BgmPlaylistLoader), typeof(BgmPlayer)).GetComponent<BgmPlayer>();
            var audio = player.GetComponent<AudioSource>();
            var playlist = new System.Collections.Generic.List<Bgm>();
            foreach (string track in tracks.Split(' '))
            {
                string[] t = track.Split(':');
                bool missing = t[1] == "missing";
                string path = missing ? Path.Combine(DataFolder, t[0] + ".wav") : Wav(t[0], 0.2f);
                playlist.Add(new Bgm { Id = t[0], Name = t[0], FilePath = path, FileSource = FileSource.Local, Volume = 1f, LoopCount = missing ? 0 : int.Parse(t[1]) });
            }

            player.PrepareForBgmsPlaylist(playlist);
            player.Play();

            var order = new System.Collections.Generic.List<string>();
            float last = -1f;
            Engine.RunUntil(() =>
            {
                // A new play starts the clip from its beginning: its time goes back.
                if (audio.isPlaying && (order.Count == 0 || audio.time < last)) order.Add(audio.clip.name);
                last = audio.isPlaying ? audio.time : float.MaxValue;
                return order.Count == 5 || Time.time > 3f;
            }, 3f);
            if (order.Count < 5) order.Add("-");
            Assert.Equal(heard, string.Join(" ", order));
        }

        // The music is paused, asked to play with no playlist (the default clip), then resumed: the default clip is heard.
        [Fact]
        public void The_default_clip_asked_for_while_paused_plays_once_unpaused()
        {
            var player = new GameObject("BgmPlayer", typeof(AudioSource), typeof(AudioFader), typeof(BgmLoader), typeof(BgmPlaylistLoader), typeof(BgmPlayer)).GetComponent<BgmPlayer>();
            var audio = player.GetComponent<AudioSource>();
            player.Pause();
            player.Play();
            player.Unpause();
            Assert.True(Engine.RunUntil(() => audio.isPlaying && audio.clip.name == "defaultBgm", 2f));
        }
    }
}

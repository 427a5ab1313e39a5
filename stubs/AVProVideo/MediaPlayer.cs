// Stand-in for RenderHeads AVProVideo (v2 API): MediaPlayer with its events, control, info and texture producer.
// Renderer: plain. It "plays" a local file for the real length read from its MP4 header, advancing with unscaled
// game time; the texture is a blank one of the video's size.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType { AbsolutePathOrURL, RelativeToProjectFolder, RelativeToStreamingAssetsFolder, RelativeToDataFolder, RelativeToPersistentDataFolder }

    public enum ErrorCode { None = 0, LoadFailed = 100 }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error }
    }

    public interface IMediaControl
    {
        void Stop();
        void SeekFast(double time);
        void SeekToFrame(int frame);
        bool IsPlaying();
        bool IsFinished();
        void SetLooping(bool looping);
        int GetCurrentTimeFrames(double offset = 0.0);
        void SetVolume(float volume);
        void MuteAudio(bool mute);
        void SetTextureProperties(FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, int anisoLevel = 0);
        void CloseMedia();
    }

    public interface IMediaInfo
    {
        double GetDuration();
        bool HasAudio();
    }

    public interface ITextureProducer
    {
        Texture GetTexture(int index = 0);
        int GetTextureFrameCount();
    }

    public class MediaPlayer : MonoBehaviour
    {
        public bool Loop;
        public TextureWrapMode TextureWrapMode = TextureWrapMode.Clamp;
        public FilterMode TextureFilterMode = FilterMode.Bilinear;
        public int TextureAnisoLevel = 0;

        readonly Playback playback;

        public MediaPlayer()
        {
            playback = new Playback(this);
        }

        public MediaPlayerEvent Events { get; } = new MediaPlayerEvent();
        public IMediaControl Control { get { return playback; } }
        public IMediaInfo Info { get { return playback; } }
        public ITextureProducer TextureProducer { get { return playback; } }

        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            switch (pathType)
            {
                case MediaPathType.RelativeToStreamingAssetsFolder: path = Path.Combine(Application.streamingAssetsPath, path); break;
                case MediaPathType.RelativeToDataFolder: path = Path.Combine(Application.dataPath, path); break;
                case MediaPathType.RelativeToPersistentDataFolder: path = Path.Combine(Application.persistentDataPath, path); break;
                case MediaPathType.RelativeToProjectFolder: path = Path.GetFullPath(Path.Combine(Application.dataPath, "..", path)); break;
            }
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(new Uri(path).LocalPath);
            }
            playback.CloseMedia();
            playback.Open(path, autoPlay);
            return true;
        }

        public void CloseMedia() { playback.CloseMedia(); }
        public void Play() { playback.Play(); }
        public void Stop() { playback.Stop(); }

        public void Rewind(bool pause)
        {
            if (pause)
            {
                playback.Pause();
            }
            playback.Seek(0);
        }

        void Update()
        {
            playback.Tick();
        }

        void OnDestroy()
        {
            playback.CloseMedia();
        }

        void Raise(MediaPlayerEvent.EventType type, ErrorCode code = ErrorCode.None)
        {
            Events.Invoke(this, type, code);
        }

        sealed class Playback : IMediaControl, IMediaInfo, ITextureProducer
        {
            readonly MediaPlayer owner;
            public string path;
            Mp4Header header;
            bool opening, autoPlay, playing, finished, played, firstFrame, startedRaised;
            double position, start; // position while not playing; clock time of position 0 while playing
            int frameCount, lastFrame = -1;
            Texture2D texture;

            public Playback(MediaPlayer owner)
            {
                this.owner = owner;
            }

            static double Now { get { return Time.unscaledTime; } }

            public void Open(string file, bool autoStart)
            {
                path = file;
                opening = true;
                autoPlay = autoStart;
            }

            // Runs each frame: finishes an open, then raises the events that playback reaches.
            public void Tick()
            {
                if (opening)
                {
                    opening = false;
                    try
                    {
                        // A remote URL is never an existing file here, so it raises Error with
                        // LoadFailed, unlike AVPro, which can stream from URLs.
                        header = File.Exists(path) ? Mp4Header.Read(path) : null;
                    }
                    catch (Exception)
                    {
                        header = null;
                    }
                    if (header == null)
                    {
                        owner.Raise(MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                        return;
                    }
                    owner.Raise(MediaPlayerEvent.EventType.MetaDataReady);
                    owner.Raise(MediaPlayerEvent.EventType.ReadyToPlay);
                    if (autoPlay)
                    {
                        Play();
                    }
                    return;
                }
                if (header == null)
                {
                    return;
                }
                if (played && !firstFrame)
                {
                    firstFrame = true;
                    texture = new Texture2D(Math.Max(1, header.Width), Math.Max(1, header.Height), TextureFormat.RGBA32, false)
                    {
                        name = Path.GetFileName(path),
                        wrapMode = owner.TextureWrapMode,
                        filterMode = owner.TextureFilterMode,
                        anisoLevel = owner.TextureAnisoLevel,
                    };
                    frameCount = 1;
                    owner.Raise(MediaPlayerEvent.EventType.FirstFrameReady);
                }
                if (playing && !startedRaised)
                {
                    startedRaised = true;
                    owner.Raise(MediaPlayerEvent.EventType.Started);
                }
                if (playing)
                {
                    double t = Now - start;
                    if (t >= header.Duration)
                    {
                        if (owner.Loop)
                        {
                            start += Math.Floor(t / header.Duration) * header.Duration;
                        }
                        else
                        {
                            playing = false;
                            finished = true;
                            position = header.Duration;
                            owner.Raise(MediaPlayerEvent.EventType.FinishedPlaying);
                        }
                    }
                    int frame = GetCurrentTimeFrames();
                    if (firstFrame && frame != lastFrame)
                    {
                        lastFrame = frame;
                        frameCount++;
                    }
                }
            }

            public void Play()
            {
                if (header == null || playing)
                {
                    return;
                }
                if (finished && !owner.Loop)
                {
                    position = 0;
                }
                finished = false;
                playing = played = true;
                start = Now - position;
            }

            public void Pause()
            {
                if (playing)
                {
                    position = GetCurrentTime();
                    playing = false;
                }
            }

            // AVPro's Stop leaves the position where it is, like Pause.
            public void Stop()
            {
                Pause();
            }

            public void Seek(double time)
            {
                if (header == null)
                {
                    return;
                }
                time = Math.Clamp(time, 0, header.Duration);
                finished = false;
                if (playing)
                {
                    start = Now - time;
                }
                else
                {
                    position = time;
                }
            }

            public void SeekFast(double time) { Seek(time); }
            public void SeekToFrame(int frame) { Seek(frame / FrameRate()); }
            public bool IsPlaying() { return playing; }
            public bool IsFinished() { return finished; }
            public void SetLooping(bool looping) { owner.Loop = looping; }

            public double GetCurrentTime()
            {
                if (header == null)
                {
                    return 0;
                }
                return playing ? Math.Clamp(Now - start, 0, header.Duration) : position;
            }

            public int GetCurrentTimeFrames(double offset = 0.0)
            {
                return (int)Math.Floor((GetCurrentTime() + offset) * FrameRate());
            }

            // No sound is made, so volume and mute have nothing to act on.
            public void SetVolume(float value) { }
            public void MuteAudio(bool mute) { }

            public void SetTextureProperties(FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, int anisoLevel = 0)
            {
                owner.TextureFilterMode = filterMode;
                owner.TextureWrapMode = wrapMode;
                owner.TextureAnisoLevel = anisoLevel;
                if (texture != null)
                {
                    texture.filterMode = filterMode;
                    texture.wrapMode = wrapMode;
                    texture.anisoLevel = anisoLevel;
                }
            }

            public void CloseMedia()
            {
                if (header != null || opening)
                {
                    owner.Raise(MediaPlayerEvent.EventType.Closing);
                }
                if (texture != null)
                {
                    Destroy(texture);
                }
                texture = null;
                header = null;
                path = null;
                opening = playing = finished = played = firstFrame = startedRaised = false;
                position = 0;
                frameCount = 0;
                lastFrame = -1;
            }

            public double GetDuration() { return header?.Duration ?? 0; }
            float FrameRate() { return header == null ? 0f : header.FrameRate > 0 ? (float)header.FrameRate : 30f; }
            public bool HasAudio() { return header != null && header.HasAudio; }
            public Texture GetTexture(int index = 0) { return index == 0 ? texture : null; }
            public int GetTextureFrameCount() { return frameCount; }
        }
    }
}

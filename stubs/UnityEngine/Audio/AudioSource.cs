// Stand-in for Unity's UnityEngine.AudioSource (no sound is made; playback state and position follow the clip's
// length in unscaled game time).
using System;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        AudioClip m_clip;
        bool playing, paused;
        float start;    // clock time at which the clip's position 0 is (or would have been) played
        float position; // position while not playing
        float m_volume = 1f;

        static float Now { get { return Time.unscaledTime; } }

        public AudioClip clip
        {
            get { return m_clip; }
            set
            {
                if (value != m_clip)
                {
                    Stop();
                }
                m_clip = value;
            }
        }

        public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        float Length { get { return m_clip != null ? m_clip.length : 0f; } }

        void Advance()
        {
            if (playing && !loop && (Now - start) * pitch >= Length)
            {
                playing = false;
                position = 0f;
            }
        }

        public bool isPlaying
        {
            get
            {
                Advance();
                return playing && m_clip != null;
            }
        }

        public float time
        {
            get
            {
                Advance();
                if (!playing)
                {
                    return position;
                }
                float t = Math.Max(0f, (Now - start) * pitch);
                return Length > 0 ? t % Length : 0f;
            }
            set
            {
                float t = Mathf.Clamp(value, 0f, Length);
                if (playing)
                {
                    start = Now - t / pitch;
                }
                else
                {
                    position = t;
                }
            }
        }

        // Play starts from `time`: 0 after Stop or the clip's end, the paused point after Pause; a playing source restarts.
        public void Play()
        {
            Advance();
            if (m_clip == null)
            {
                return;
            }
            start = Now - (playing ? 0f : position) / pitch;
            playing = true;
            paused = false;
        }

        public void Stop()
        {
            playing = paused = false;
            position = 0f;
        }

        public void Pause()
        {
            if (playing)
            {
                position = time;
                playing = false;
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                Play();
            }
        }

        void OnEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }
    }
}

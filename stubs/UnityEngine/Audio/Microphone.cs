// Stand-in for Unity's UnityEngine.Microphone: "records" the WAV file named by the environment variable
// THEVIEWER_MIC_WAV (mixed to mono, resampled to the asked rate), else silence, at the pace of unscaled game time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Microphone
    {
        const string Device = "Stand-in Microphone";

        sealed class Recording
        {
            public AudioClip clip;
            public float[] source;
            public float start;
            public bool loop;
            public long written; // samples written into the clip so far
        }

        static readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();

        static string Key(string deviceName)
        {
            return string.IsNullOrEmpty(deviceName) ? Device : deviceName;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (Key(deviceName) != Device)
            {
                Debug.LogError($"Starting microphone failed. Unknown device \"{deviceName}\"");
                return null;
            }
            End(deviceName);
            var rec = new Recording
            {
                clip = AudioClip.Create("Microphone", Math.Max(1, lengthSec) * frequency, 1, frequency, false),
                source = ReadSource(frequency),
                start = Time.unscaledTime,
                loop = loop,
            };
            rec.clip.beforeRead = () => Fill(rec);
            recordings[Device] = rec;
            return rec.clip;
        }

        static float[] ReadSource(int frequency)
        {
            string path = Environment.GetEnvironmentVariable("THEVIEWER_MIC_WAV");
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
            {
                return new float[0];
            }
            var wav = AudioClip.FromWavFile(path);
            if (wav == null)
            {
                return new float[0];
            }
            var all = new float[wav.samples * wav.channels];
            wav.GetData(all, 0);
            var mono = new float[(long)wav.samples * frequency / wav.frequency];
            for (int i = 0; i < mono.Length; i++)
            {
                int s = (int)((long)i * wav.frequency / frequency);
                float sum = 0f;
                for (int c = 0; c < wav.channels; c++)
                {
                    sum += all[s * wav.channels + c];
                }
                mono[i] = sum / wav.channels;
            }
            return mono;
        }

        static long Recorded(Recording rec)
        {
            long n = (long)((Time.unscaledTime - rec.start) * rec.clip.frequency);
            return rec.loop ? n : Math.Min(n, rec.clip.samples);
        }

        // Writes the samples recorded since the last read into the clip's ring buffer.
        static void Fill(Recording rec)
        {
            long upTo = Recorded(rec);
            int len = rec.clip.samples;
            long from = Math.Max(rec.written, upTo - len);
            if (upTo <= from)
            {
                return;
            }
            var block = new float[upTo - from];
            for (long n = from; n < upTo; n++)
            {
                block[n - from] = n < rec.source.Length ? rec.source[n] : 0f;
            }
            rec.clip.SetData(block, (int)(from % len));
            rec.written = upTo;
        }

        static Recording Get(string deviceName)
        {
            return recordings.TryGetValue(Key(deviceName), out var rec) ? rec : null;
        }

        public static bool IsRecording(string deviceName)
        {
            var rec = Get(deviceName);
            return rec != null && (rec.loop || Recorded(rec) < rec.clip.samples);
        }

        public static int GetPosition(string deviceName)
        {
            var rec = Get(deviceName);
            if (rec == null)
            {
                return 0;
            }
            Fill(rec);
            long n = Recorded(rec);
            return rec.loop ? (int)(n % rec.clip.samples) : (int)n;
        }

        public static void End(string deviceName)
        {
            var rec = Get(deviceName);
            if (rec != null)
            {
                Fill(rec);
                rec.clip.beforeRead = null;
                recordings.Remove(Device);
            }
        }
    }
}

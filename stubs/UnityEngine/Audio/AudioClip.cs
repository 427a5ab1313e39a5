// Stand-in for Unity's UnityEngine.AudioClip, AudioType and AudioDataLoadState (sample data kept in memory as
// interleaved floats; WAV files read for Resources and download handlers).
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public enum AudioType
    {
        UNKNOWN = 0, WAV = 20
    }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        internal Action beforeRead; // lets a recording fill in what was recorded up to now

        AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                throw new ArgumentException($"AudioClip.Create: length {lengthSamples}, channels {channels} and frequency {frequency} must be positive");
            }
            // The stream flag is ignored, and every clip keeps all its samples in memory; Unity
            // treats a clip made with stream true as streamed.
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        // Reads data.Length values from sample offsetSamples on, wrapping round the clip's end as Unity does.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0 || offsetSamples < 0)
            {
                return false;
            }
            beforeRead?.Invoke();
            int start = offsetSamples % samples * channels;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(start + i) % this.data.Length];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0 || offsetSamples < 0)
            {
                return false;
            }
            int start = offsetSamples % samples * channels;
            for (int i = 0; i < data.Length; i++)
            {
                this.data[(start + i) % this.data.Length] = data[i];
            }
            return true;
        }

        // A clip from WAV file bytes (PCM 8/16/24/32-bit or 32-bit float); a clip whose loadState is Failed when the
        // bytes are not such a file.
        internal static AudioClip FromWav(byte[] bytes, string name)
        {
            var clip = ReadWav(bytes);
            if (clip == null)
            {
                return new AudioClip { name = name, loadState = AudioDataLoadState.Failed };
            }
            clip.name = name;
            return clip;
        }

        static AudioClip ReadWav(byte[] b)
        {
            if (b == null || b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
            {
                return null;
            }
            int fmt = 0, ch = 0, rate = 0, bits = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, p, 4);
                int size = BitConverter.ToInt32(b, p + 4), body = p + 8;
                if (size < 0)
                {
                    return null;
                }
                if (id == "fmt " && size >= 16)
                {
                    fmt = BitConverter.ToUInt16(b, body);
                    ch = BitConverter.ToUInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToUInt16(b, body + 14);
                    if (fmt == 0xFFFE && size >= 26)
                    {
                        fmt = BitConverter.ToUInt16(b, body + 24); // WAVE_FORMAT_EXTENSIBLE: sub-format GUID starts with the tag
                    }
                }
                else if (id == "data" && ch > 0 && rate > 0 && bits >= 8)
                {
                    int bps = bits / 8, count = Math.Min(size, b.Length - body) / (bps * ch);
                    if (count <= 0 || (fmt != 1 && !(fmt == 3 && bits == 32)))
                    {
                        return null;
                    }
                    var clip = Create("", count, ch, rate, false);
                    for (int i = 0; i < count * ch; i++)
                    {
                        int o = body + i * bps;
                        clip.data[i] = fmt == 3 ? BitConverter.ToSingle(b, o)
                            : bits == 8 ? (b[o] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(b, o) / 32768f
                            : bits == 24 ? ((b[o] << 8 | b[o + 1] << 16 | b[o + 2] << 24) >> 8) / 8388608f
                            : BitConverter.ToInt32(b, o) / 2147483648f;
                    }
                    return clip;
                }
                p = body + size + (size & 1);
            }
            return null;
        }

        internal static AudioClip FromWavFile(string path)
        {
            var clip = ReadWav(File.ReadAllBytes(path));
            if (clip != null)
            {
                clip.name = Path.GetFileNameWithoutExtension(path);
            }
            return clip;
        }
    }
}

// Stand-in for the OpenAI-Unity client (OpenAI.OpenAIApi and the transcription request/response types) and its Whisper
// sample's SaveWav (AI service; see README). No OpenAI server is reached: CreateAudioTranscription hands the request's
// WAV to Debian's offline recogniser pocketsphinx (packages pocketsphinx and pocketsphinx-en-us) and returns its text.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace OpenAI
{
    public struct FileData
    {
        public byte[] Data;
        public string Name;
    }

    public sealed class CreateAudioTranscriptionsRequest
    {
        public FileData FileData { get; set; }
        public string Model { get; set; }
        public string Language { get; set; }
    }

    public struct CreateAudioResponse
    {
        public string Text { get; set; }
    }

    public class OpenAIApi
    {
        private const string Recogniser = "pocketsphinx_continuous";
        private const int RecogniserRate = 16000;

        /// <summary>
        /// The key is ignored and never checked. The OpenAI-Unity client needs one, taken from this
        /// argument or from its stored configuration.
        /// </summary>
        public OpenAIApi(string apiKey = null)
        {
        }

        // The text heard, or "" (with a warning) when the audio is unreadable or the recogniser is missing or fails.
        public async Task<CreateAudioResponse> CreateAudioTranscription(CreateAudioTranscriptionsRequest request)
        {
            string wav = Path.Combine(Path.GetTempPath(), "theviewer-transcription-" + Guid.NewGuid().ToString("N") + ".wav");
            try
            {
                // The request's Model and Language are ignored here. The OpenAI-Unity client sends
                // both with the file to the transcription endpoint.
                float[] samples = Wav.ReadMono(request.FileData.Data, out int rate);
                File.WriteAllBytes(wav, Wav.Write(Wav.Resample(samples, rate, RecogniserRate), RecogniserRate, 1));
                var start = new ProcessStartInfo(Recogniser)
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                foreach (string arg in new[] { "-infile", wav, "-logfn", "/dev/null" }) start.ArgumentList.Add(arg);
                using (var process = Process.Start(start))
                {
                    Task<string> output = process.StandardOutput.ReadToEndAsync();
                    Task<string> errors = process.StandardError.ReadToEndAsync();
                    await process.WaitForExitAsync().ConfigureAwait(false);
                    if (process.ExitCode != 0) throw new InvalidOperationException(Recogniser + " failed: " + (await errors).Trim());
                    string[] lines = (await output).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    return new CreateAudioResponse { Text = string.Join(" ", lines) };
                }
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is InvalidOperationException || e is InvalidDataException || e is IOException)
            {
                Debug.LogWarning("Transcription failed (needs Debian's pocketsphinx and pocketsphinx-en-us): " + e.Message);
                return new CreateAudioResponse { Text = "" };
            }
            finally
            {
                File.Delete(wav);
            }
        }
    }

    // 16-bit PCM (or 32-bit float) RIFF WAV reading and writing, and resampling to the recogniser's rate.
    internal static class Wav
    {
        public static float[] ReadMono(byte[] data, out int rate)
        {
            if (data == null || data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
                throw new InvalidDataException("The audio is not a WAV file.");
            int format = 0, channels = 0, bits = 0;
            rate = 0;
            for (int pos = 12; pos + 8 <= data.Length;)
            {
                string id = Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(data, body);
                    channels = BitConverter.ToUInt16(data, body + 2);
                    rate = BitConverter.ToInt32(data, body + 4);
                    bits = BitConverter.ToUInt16(data, body + 14);
                }
                else if (id == "data")
                {
                    bool pcm16 = format == 1 && bits == 16, float32 = format == 3 && bits == 32;
                    if (channels < 1 || rate < 1 || !(pcm16 || float32)) throw new InvalidDataException("Only 16-bit PCM or 32-bit float WAV is read.");
                    int width = bits / 8, frames = Math.Min(size, data.Length - body) / (width * channels);
                    var mono = new float[frames];
                    for (int i = 0; i < frames; i++)
                    {
                        float sum = 0f;
                        for (int c = 0; c < channels; c++)
                        {
                            int at = body + (i * channels + c) * width;
                            sum += pcm16 ? BitConverter.ToInt16(data, at) / 32768f : BitConverter.ToSingle(data, at);
                        }
                        mono[i] = sum / channels;
                    }
                    return mono;
                }
                pos = body + size + (size & 1);
            }
            throw new InvalidDataException("The WAV file has no audio data.");
        }

        // Linear interpolation (a windowed-sinc low-pass was tried: pocketsphinx recognised synthetic speech less well after it).
        public static float[] Resample(float[] x, int inRate, int outRate)
        {
            if (inRate == outRate || x.Length < 2) return x;
            double step = (double)inRate / outRate;
            var y = new float[(int)((x.Length - 1) / step)];
            for (int i = 0; i < y.Length; i++)
            {
                double t = i * step;
                int k = (int)t;
                y[i] = (float)(x[k] + (x[k + 1] - x[k]) * (t - k));
            }
            return y;
        }

        // Interleaved samples as a 16-bit PCM WAV file.
        public static byte[] Write(float[] samples, int rate, int channels)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + samples.Length * 2);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)channels);
                w.Write(rate);
                w.Write(rate * channels * 2);
                w.Write((short)(channels * 2));
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(samples.Length * 2);
                foreach (float s in samples) w.Write((short)Math.Round(Math.Clamp(s, -1f, 1f) * 32767f));
                w.Flush();
                return ms.ToArray();
            }
        }
    }
}

// From the package's Whisper sample: the clip as WAV bytes (16-bit PCM) to send for transcription.
public static class SaveWav
{
    public static byte[] Save(string filename, AudioClip clip)
    {
        var samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        return OpenAI.Wav.Write(samples, clip.frequency, clip.channels);
    }
}

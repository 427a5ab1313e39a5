// Stand-in for NAudio's Mp3FileReader and WaveFileWriter (NAudio's MP3 reader needs Windows' ACM codecs): the MP3 is
// decoded by the served NLayer package and written out as a 16-bit PCM WAV.
using System;
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : IDisposable
    {
        private readonly MpegFile _mpeg;

        public Mp3FileReader(string mp3FileName)
        {
            _mpeg = new MpegFile(mp3FileName);
        }

        public int SampleRate => _mpeg.SampleRate;
        public int Channels => _mpeg.Channels;

        // Reads interleaved 16-bit samples into the buffer; returns the bytes read (0 at the end).
        public int Read(byte[] buffer, int offset, int count) => _mpeg.ReadSamplesInt16(buffer, offset, count);

        public void Dispose() => _mpeg.Dispose();
    }

    public static class WaveFileWriter
    {
        public static void CreateWaveFile(string filename, Mp3FileReader reader)
        {
            using (var file = new FileStream(filename, FileMode.Create))
            using (var w = new BinaryWriter(file))
            {
                w.Write(new byte[44]);
                var buffer = new byte[reader.SampleRate * reader.Channels * 2];
                int read, total = 0;
                while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    w.Write(buffer, 0, read);
                    total += read;
                }
                file.Position = 0;
                w.Write("RIFF".ToCharArray());
                w.Write(36 + total);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1);
                w.Write((short)reader.Channels);
                w.Write(reader.SampleRate);
                w.Write(reader.SampleRate * reader.Channels * 2);
                w.Write((short)(reader.Channels * 2));
                w.Write((short)16);
                w.Write("data".ToCharArray());
                w.Write(total);
            }
        }
    }
}

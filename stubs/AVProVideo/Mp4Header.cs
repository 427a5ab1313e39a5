// Part of the RenderHeads AVProVideo stand-in: reads an MP4/MOV file's `moov` box (mvhd duration and timescale,
// version 0 and 1; each track's handler, size, sample count and duration) without decoding any media.
using System;
using System.IO;
using System.Text;

namespace RenderHeads.Media.AVProVideo
{
    internal sealed class Mp4Header
    {
        public double Duration;   // seconds, from mvhd
        public int Width, Height; // of the first video track, from tkhd
        public double FrameRate;  // of the first video track: samples / (mdhd duration / timescale)
        public bool HasVideo, HasAudio;

        public static Mp4Header Read(string path)
        {
            using var f = File.OpenRead(path);
            var head = new byte[16];
            long pos = 0;
            while (pos + 8 <= f.Length)
            {
                f.Position = pos;
                if (f.Read(head, 0, 16) < 8)
                {
                    break;
                }
                long size = BE(head, 0, 4), hdr = 8;
                if (size == 1)
                {
                    size = BE(head, 8, 8);
                    hdr = 16;
                }
                else if (size == 0)
                {
                    size = f.Length - pos;
                }
                if (size < hdr)
                {
                    break;
                }
                if (Encoding.ASCII.GetString(head, 4, 4) == "moov")
                {
                    var moov = new byte[size - hdr];
                    f.Position = pos + hdr;
                    f.ReadExactly(moov);
                    var h = new Mp4Header();
                    h.Walk(moov, 0, moov.Length, null);
                    return h.Duration > 0 ? h : null;
                }
                pos += size;
            }
            return null;
        }

        static long BE(byte[] b, int o, int n)
        {
            long v = 0;
            for (int i = 0; i < n; i++)
            {
                v = v << 8 | b[o + i];
            }
            return v;
        }

        sealed class Track
        {
            public string Handler;
            public int Width, Height;
            public long Samples, Duration, Timescale;
        }

        void Walk(byte[] b, int start, int end, Track track)
        {
            for (int p = start; p + 8 <= end;)
            {
                long size = BE(b, p, 4);
                int hdr = 8;
                if (size == 1 && p + 16 <= end)
                {
                    size = BE(b, p + 8, 8);
                    hdr = 16;
                }
                else if (size == 0)
                {
                    size = end - p;
                }
                if (size < hdr || p + size > end)
                {
                    return;
                }
                string type = Encoding.ASCII.GetString(b, p + 4, 4);
                int body = p + hdr, v1 = b[body] == 1 ? 1 : 0;
                switch (type)
                {
                    case "trak":
                        var t = new Track();
                        Walk(b, body, p + (int)size, t);
                        Finish(t);
                        break;
                    case "mdia":
                    case "minf":
                    case "stbl":
                        Walk(b, body, p + (int)size, track);
                        break;
                    case "mvhd":
                        long scale = BE(b, body + 4 + 16 * v1 + 8 * (1 - v1), 4);
                        long dur = BE(b, body + 4 + 20 * v1 + 12 * (1 - v1), 4 + 4 * v1);
                        Duration = scale > 0 ? (double)dur / scale : 0;
                        break;
                    case "tkhd" when track != null:
                        int wh = body + 4 + (v1 == 1 ? 32 : 20) + 52;
                        track.Width = (int)(BE(b, wh, 4) >> 16);
                        track.Height = (int)(BE(b, wh + 4, 4) >> 16);
                        break;
                    case "mdhd" when track != null:
                        track.Timescale = BE(b, body + 4 + 16 * v1 + 8 * (1 - v1), 4);
                        track.Duration = BE(b, body + 4 + 20 * v1 + 12 * (1 - v1), 4 + 4 * v1);
                        break;
                    case "hdlr" when track != null:
                        track.Handler = Encoding.ASCII.GetString(b, body + 8, 4);
                        break;
                    case "stts" when track != null:
                        long entries = BE(b, body + 4, 4);
                        for (int i = 0; i < entries && body + 16 + i * 8 <= p + size; i++)
                        {
                            track.Samples += BE(b, body + 8 + i * 8, 4);
                        }
                        break;
                }
                p += (int)size;
            }
        }

        void Finish(Track t)
        {
            if (t.Handler == "soun")
            {
                HasAudio = true;
            }
            else if (t.Handler == "vide" && !HasVideo)
            {
                HasVideo = true;
                Width = t.Width;
                Height = t.Height;
                if (t.Samples > 0 && t.Duration > 0 && t.Timescale > 0)
                {
                    FrameRate = t.Samples / ((double)t.Duration / t.Timescale);
                }
            }
        }
    }
}

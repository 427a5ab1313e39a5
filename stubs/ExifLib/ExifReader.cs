// Stand-in for ExifLib's ExifReader: reads the EXIF tags of a JPEG file (APP1 "Exif" TIFF block, both byte
// orders; IFD0, the EXIF sub-IFD and the GPS IFD). ExifLib's IFD enum lives with the project (004_JaltaTec).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExifLib
{
    public class ExifReader : IDisposable
    {
        readonly Dictionary<ushort, (ushort type, byte[] value)> tags = new Dictionary<ushort, (ushort, byte[])>();
        byte[] tiff;
        bool little;

        public ExifReader(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                tiff = FindExif(new BinaryReader(stream));
                if (tiff == null)
                {
                    throw new ExifLibException("Unable to locate EXIF content");
                }
                little = tiff[0] == (byte)'I';
                if (!little && tiff[0] != (byte)'M' || U16(2) != 42)
                {
                    throw new ExifLibException("Malformed TIFF header in EXIF block");
                }
                ReadIfd(U32(4));
            }
        }

        // Walks the JPEG markers up to the start of scan; returns the TIFF data of the first APP1 Exif segment.
        static byte[] FindExif(BinaryReader r)
        {
            if (r.ReadByte() != 0xFF || r.ReadByte() != 0xD8)
            {
                throw new ExifLibException("File is not a valid JPEG");
            }
            while (true)
            {
                int b = r.ReadByte();
                if (b != 0xFF)
                {
                    return null;
                }
                int marker;
                while ((marker = r.ReadByte()) == 0xFF)
                {
                }
                if (marker == 0xD9 || marker == 0xDA)
                {
                    return null;
                }
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                {
                    continue;
                }
                int length = r.ReadByte() << 8 | r.ReadByte();
                byte[] seg = r.ReadBytes(length - 2);
                if (marker == 0xE1 && seg.Length > 6 && Encoding.ASCII.GetString(seg, 0, 4) == "Exif" && seg[4] == 0 && seg[5] == 0)
                {
                    return seg.AsSpan(6).ToArray();
                }
            }
        }

        ushort U16(long o)
        {
            return little ? (ushort)(tiff[o] | tiff[o + 1] << 8) : (ushort)(tiff[o] << 8 | tiff[o + 1]);
        }

        uint U32(long o)
        {
            return little ? (uint)(tiff[o] | tiff[o + 1] << 8 | tiff[o + 2] << 16 | tiff[o + 3] << 24)
                : (uint)(tiff[o] << 24 | tiff[o + 1] << 16 | tiff[o + 2] << 8 | tiff[o + 3]);
        }

        static readonly int[] TypeSizes = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };

        readonly HashSet<uint> visited = new HashSet<uint>();

        void ReadIfd(uint offset)
        {
            if (offset == 0 || offset + 2 > tiff.Length || !visited.Add(offset))
            {
                return;
            }
            int count = U16(offset);
            for (int i = 0; i < count; i++)
            {
                long e = offset + 2 + i * 12;
                if (e + 12 > tiff.Length)
                {
                    return;
                }
                ushort tag = U16(e), type = U16(e + 2);
                uint n = U32(e + 4);
                if (type == 0 || type >= TypeSizes.Length)
                {
                    continue;
                }
                long size = (long)TypeSizes[type] * n, at = size <= 4 ? e + 8 : U32(e + 8);
                if (at + size > tiff.Length)
                {
                    continue;
                }
                var value = tiff.AsSpan((int)at, (int)size).ToArray();
                tags.TryAdd(tag, (type, value));
                if (tag == 0x8769 || tag == 0x8825)
                {
                    ReadIfd(U32(e + 8)); // EXIF and GPS sub-IFDs
                }
            }
        }

        // Strings come from ASCII tags, from the Windows XP tags (UTF-16 bytes) and from UserComment (8-byte charset
        // prefix); numbers (the first value) from BYTE/SHORT/LONG/RATIONAL and their signed forms; byte[] gives the raw value.
        public bool GetTagValue<T>(ushort tagID, out T result)
        {
            result = default;
            if (!tags.TryGetValue(tagID, out var t))
            {
                return false;
            }
            byte[] v = t.value;
            object value;
            if (typeof(T) == typeof(string))
            {
                value = ToText(tagID, t.type, v);
            }
            else if (typeof(T) == typeof(byte[]))
            {
                value = v;
            }
            else
            {
                if (v.Length < TypeSizes[t.type])
                {
                    return false;
                }
                value = Convert.ChangeType(Number(t.type, v, 0), typeof(T));
            }
            result = (T)value;
            return true;
        }

        string ToText(ushort tagID, ushort type, byte[] v)
        {
            if (tagID >= 0x9C9B && tagID <= 0x9C9F)
            {
                return Encoding.Unicode.GetString(v).TrimEnd('\0');
            }
            if (tagID == 0x9286 && v.Length >= 8)
            {
                string code = Encoding.ASCII.GetString(v, 0, 8).TrimEnd('\0');
                var enc = code == "UNICODE" ? (little ? Encoding.Unicode : Encoding.BigEndianUnicode) : Encoding.UTF8;
                return enc.GetString(v, 8, v.Length - 8).TrimEnd('\0', ' ');
            }
            if (type == 2 || type == 1 || type == 7)
            {
                return Encoding.UTF8.GetString(v).TrimEnd('\0');
            }
            var parts = new List<string>();
            for (int o = 0; o + TypeSizes[type] <= v.Length; o += TypeSizes[type])
            {
                parts.Add(Convert.ToString(Number(type, v, o), System.Globalization.CultureInfo.InvariantCulture));
            }
            return string.Join(" ", parts);
        }

        object Number(ushort type, byte[] v, int o)
        {
            var save = tiff;
            tiff = v;
            try
            {
                switch (type)
                {
                    case 1: case 7: return v[o];
                    case 6: return (sbyte)v[o];
                    case 3: return U16(o);
                    case 8: return (short)U16(o);
                    case 4: return U32(o);
                    case 9: return (int)U32(o);
                    case 5: return U32(o + 4) == 0 ? 0.0 : (double)U32(o) / U32(o + 4);
                    case 10: return (int)U32(o + 4) == 0 ? 0.0 : (double)(int)U32(o) / (int)U32(o + 4);
                    default: throw new ExifLibException($"EXIF type {type} is not read as a number");
                }
            }
            finally
            {
                tiff = save;
            }
        }

        /// <summary>
        /// Dispose only drops the buffer, because the constructor has already read every tag and
        /// closed the file. ExifLib instead keeps its stream open until Dispose.
        /// </summary>
        public void Dispose()
        {
            tiff = null;
        }
    }

    public class ExifLibException : Exception
    {
        public ExifLibException(string message) : base(message)
        {
        }
    }
}

// Stand-in for Unity's UnityEngine.Texture2D and ImageConversion (pixels kept in memory; JPEG/PNG decoded with
// StbImageSharp, JPEG encoded with StbImageWriteSharp; rows are stored bottom-up as in Unity).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        bool mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Init(width, height, textureFormat, mipChain);
        }

        void Init(int width, int height, TextureFormat textureFormat, bool mips)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Texture dimensions must be non-negative");
            }
            w = width;
            h = height;
            format = textureFormat;
            mipChain = mips;
            rgba = new byte[w * h * 4];
        }

        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;
        public int mipmapCount
        {
            get { return mipChain ? (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(w, h)), 2)) + 1 : 1; }
        }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            if (nativeTex == IntPtr.Zero)
            {
                throw new ArgumentException("nativeTex can not be null");
            }
            var t = new Texture2D(width, height, format, mipChain, linear);
            t.nativePtr = nativeTex;
            return t;
        }

        public void UpdateExternalTexture(IntPtr nativeTex)
        {
            // Only the pointer changes, and the pixels kept in memory stay as they were.
            nativePtr = nativeTex;
        }

        void CheckReadable()
        {
            if (!isReadable)
            {
                throw new UnityException($"Texture '{name}' is not readable, the texture memory can not be accessed from scripts.");
            }
        }

        Color32 Pixel(int x, int y)
        {
            x = Wrap(x, w);
            y = Wrap(y, h);
            int i = (y * w + x) * 4;
            return new Color32(rgba[i], rgba[i + 1], rgba[i + 2], rgba[i + 3]);
        }

        int Wrap(int v, int size)
        {
            if (size == 0)
            {
                return 0;
            }
            return wrapMode == TextureWrapMode.Repeat ? ((v % size) + size) % size : Math.Clamp(v, 0, size - 1);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), tx);
            Color b = Color.Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }

        void Put(int i, Color32 c)
        {
            rgba[i] = c.r;
            rgba[i + 1] = c.g;
            rgba[i + 2] = c.b;
            rgba[i + 3] = c.a;
        }

        // Mip level m is a nearest-sampled reduction of level 0 (only level 0 is stored).
        int MipSize(int size, int m)
        {
            return Math.Max(1, size >> m);
        }

        public Color32[] GetPixels32(int miplevel = 0)
        {
            CheckReadable();
            int mw = MipSize(w, miplevel), mh = MipSize(h, miplevel);
            var result = new Color32[mw * mh];
            for (int y = 0; y < mh; y++)
            {
                for (int x = 0; x < mw; x++)
                {
                    result[y * mw + x] = Pixel(x * w / mw, y * h / mh);
                }
            }
            return result;
        }

        public Color[] GetPixels(int miplevel = 0)
        {
            return Array.ConvertAll(GetPixels32(miplevel), c => (Color)c);
        }

        public void SetPixels32(Color32[] colors, int miplevel = 0)
        {
            CheckReadable();
            // Other mip levels are ignored without error, while Unity writes the given level.
            if (miplevel != 0)
            {
                return;
            }
            if (colors.Length != w * h)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int i = 0; i < colors.Length; i++)
            {
                Put(i * 4, colors[i]);
            }
        }

        public void SetPixels(Color[] colors, int miplevel = 0)
        {
            SetPixels32(Array.ConvertAll(colors, c => (Color32)c), miplevel);
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            CheckReadable();
            // Pixels live only in memory, so updateMipmaps changes nothing, while Unity uploads
            // the pixels to the GPU here.
            if (makeNoLongerReadable)
            {
                isReadable = false;
            }
        }

        public void LoadRawTextureData(byte[] data)
        {
            CheckReadable();
            int bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 || format == TextureFormat.R8 ? 1 : 4;
            if (data == null || data.Length < w * h * bpp)
            {
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int p = 0; p < w * h; p++)
            {
                int s = p * bpp, d = p * 4;
                if (bpp == 1)
                {
                    rgba[d] = rgba[d + 1] = rgba[d + 2] = format == TextureFormat.Alpha8 ? (byte)255 : data[s];
                    rgba[d + 3] = format == TextureFormat.Alpha8 ? data[s] : (byte)255;
                }
                else if (format == TextureFormat.ARGB32)
                {
                    rgba[d] = data[s + 1]; rgba[d + 1] = data[s + 2]; rgba[d + 2] = data[s + 3]; rgba[d + 3] = data[s];
                }
                else if (format == TextureFormat.BGRA32)
                {
                    rgba[d] = data[s + 2]; rgba[d + 1] = data[s + 1]; rgba[d + 2] = data[s]; rgba[d + 3] = data[s + 3];
                }
                else
                {
                    rgba[d] = data[s]; rgba[d + 1] = data[s + 1]; rgba[d + 2] = data[s + 2];
                    rgba[d + 3] = bpp == 4 ? data[s + 3] : (byte)255;
                }
            }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            RenderTexture src = RenderTexture.active;
            byte[] from = src?.Pixels;
            if (from == null)
            {
                return; // screen buffer: the plain renderer draws nothing, so the pixels stay as they are
            }
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= src.width || sy >= src.height || dx < 0 || dy < 0 || dx >= w || dy >= h)
                    {
                        continue;
                    }
                    Buffer.BlockCopy(from, (sy * src.width + sx) * 4, rgba, (dy * w + dx) * 4, 4);
                }
            }
        }

        // Decodes JPEG/PNG bytes; the texture takes the image's size (RGBA32 for PNG, RGB24 for JPEG).
        internal bool Decode(byte[] data)
        {
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (img == null || img.Data == null)
            {
                return false;
            }
            bool png = data.Length > 4 && data[0] == 0x89 && data[1] == (byte)'P';
            Init(img.Width, img.Height, png ? TextureFormat.RGBA32 : TextureFormat.RGB24, mipChain);
            isReadable = true;
            int row = w * 4;
            for (int y = 0; y < h; y++)
            {
                Buffer.BlockCopy(img.Data, (h - 1 - y) * row, rgba, y * row, row);
            }
            return true;
        }

        // RGB rows top-down, as image files store them.
        internal byte[] TopDownRgb()
        {
            const int comps = 3;
            var o = new byte[w * h * comps];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int s = ((h - 1 - y) * w + x) * 4, d = (y * w + x) * comps;
                    for (int c = 0; c < comps; c++)
                    {
                        o[d + c] = rgba[s + c];
                    }
                }
            }
            return o;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null)
            {
                throw new ArgumentNullException(nameof(tex));
            }
            if (data == null || !tex.Decode(data))
            {
                return false;
            }
            tex.Apply(true, markNonReadable);
            return true;
        }

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            var ms = new MemoryStream();
            new ImageWriter().WriteJpg(tex.TopDownRgb(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, Math.Clamp(quality, 1, 100));
            return ms.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            return EncodeToJPG(tex, 75);
        }
    }
}

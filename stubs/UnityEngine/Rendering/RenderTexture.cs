// Stand-in for Unity's UnityEngine.RenderTexture and Graphics (renderer: plain; Blit copies pixels, scaled nearest).
using System;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            w = width;
            h = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        internal byte[] Pixels
        {
            get { return rgba ??= new byte[w * h * 4]; }
        }

        public void Release()
        {
            rgba = null;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            // This always makes a new texture, while Unity's GetTemporary reuses a pooled one of
            // matching size and format when it has one.
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (active == temp)
            {
                active = null;
            }
            temp?.Release();
        }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, null);
        }

        // The material's shader is not run: the plain renderer copies the source pixels.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            byte[] from = source is RenderTexture rs ? rs.Pixels : source?.rgba;
            if (dest == null || from == null || source.width == 0 || source.height == 0)
            {
                return;
            }
            byte[] to = dest.Pixels;
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width, sy = y * source.height / dest.height;
                    Buffer.BlockCopy(from, (sy * source.width + sx) * 4, to, (y * dest.width + x) * 4, 4);
                }
            }
        }
    }
}

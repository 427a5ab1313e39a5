// Stand-in for Unity's UnityEngine.Texture and its enums (renderer: plain; sizes and sampler state kept).
using System;
using System.Threading;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, MirrorOnce = 3 }

    public enum TextureFormat
    {
        Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14, R8 = 63
    }

    public class Texture : Object
    {
        static long s_nextNativePtr = 0x10000;
        internal IntPtr nativePtr;
        internal int w, h;
        internal byte[] rgba; // RGBA32 pixels, row 0 = bottom row (what the GPU would hold)

        protected Texture()
        {
            nativePtr = (IntPtr)Interlocked.Add(ref s_nextNativePtr, 0x100);
        }

        public virtual int width { get { return w; } }
        public virtual int height { get { return h; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;

        public IntPtr GetNativeTexturePtr()
        {
            return nativePtr;
        }
    }
}

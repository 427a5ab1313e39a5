/*
 * Declares TurboJpeg wrapper enums and a filter delegate: only types and numbers, no behaviour.
 */
using System;

namespace TurboJpegWrapper
{
    public delegate int CustomFilter(IntPtr coeffs, IntPtr arrayRegion, IntPtr planeRegion, int componentIndex, int transformIndex, IntPtr transform);

    public enum TJColorSpace
    {
        RGB,
        YCbCr,
        Gray,
        CMYK,
        YCCK
    }

    [Flags]
    public enum TJFlags
    {
        None = 0,
        BottomUp = 2,
        FastUpsample = 256,
        NoRealloc = 1024,
        FastDct = 2048,
        AccurateDct = 4096
    }

    public enum TJPixelFormat
    {
        RGB,
        BGR,
        RGBX,
        BGRX,
        XBGR,
        XRGB,
        Gray,
        RGBA,
        BGRA,
        ABGR,
        ARGB,
        CMYK
    }

    public enum TJSubsamplingOption
    {
        Chrominance444,
        Chrominance422,
        Chrominance420,
        Gray,
        Chrominance440,
        Chrominance411
    }

    public enum TJTransformOperation
    {
        None,
        HFlip,
        VFlip,
        Transpose,
        Transverse,
        Rot90,
        Rot180,
        Rot270
    }

    [Flags]
    public enum TJTransformOptions
    {
        Perfect = 1,
        Trim = 2,
        Crop = 4,
        Gray = 8,
        NoOutput = 16
    }
}

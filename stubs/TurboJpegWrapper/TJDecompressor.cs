// Stand-in for the TurboJpegWrapper library's decompressor (libjpeg-turbo is not here): the JPEG is decoded by the
// served StbImageSharp package. The wrapper's enums (TJEnums.cs) came with the program's files.
using System;
using StbImageSharp;

namespace TurboJpegWrapper
{
    public class DecompressedImage
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public byte[] Data { get; internal set; }
    }

    public class TJDecompressor
    {
        public DecompressedImage Decompress(byte[] jpegBuf, TJPixelFormat destPixelFormat, TJFlags flags)
        {
            ColorComponents components = destPixelFormat switch
            {
                TJPixelFormat.RGB => ColorComponents.RedGreenBlue,
                TJPixelFormat.RGBA => ColorComponents.RedGreenBlueAlpha,
                TJPixelFormat.Gray => ColorComponents.Grey,
                _ => throw new NotSupportedException("Pixel format " + destPixelFormat)
            };
            var image = ImageResult.FromMemory(jpegBuf, components);
            return new DecompressedImage { Width = image.Width, Height = image.Height, Data = image.Data };
        }
    }
}

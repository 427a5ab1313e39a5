using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using StbImageSharp;
using StbImageWriteSharp;

namespace theViewerPlugin
{
    /// <summary>
    /// The Windows thumbnail plug-in: decodes a pano image, writes a 256x128 JPEG thumbnail and
    /// answers "True|inputPath|width/height ratio", or "False|inputPath|error" on failure.
    /// </summary>
    public static class ThumbnailCreator
    {
        private const int ThumbnailWidth = 256;
        private const int ThumbnailHeight = 128;
        private const int JpegQuality = 90;

        /// <summary>
        /// Raised from a worker thread with the answer of each CreateThumbnailAsync call.
        /// </summary>
        public static event Action<string> E_OnThumbnailCreatedAsync;

        public static string CreateThumbnail(string inPath, string outPath)
        {
            try
            {
                // Asking for RedGreenBlue gives exactly 3 bytes per pixel, the layout that
                // Downscale indexes.
                var image = ImageResult.FromMemory(File.ReadAllBytes(inPath), StbImageSharp.ColorComponents.RedGreenBlue);
                // Width over height: 4096x2048 gives 2. This value is also sent back in the
                // answer.
                float ratio = (float)image.Width / image.Height;

                // A 1:1 pano is stereo top-bottom: the thumbnail shows the top (left eye) half.
                int sourceHeight = Math.Abs(ratio - 1f) < 0.01f ? image.Height / 2 : image.Height;
                // Only the first sourceHeight rows are read, which keeps the top half in the
                // stereo case. The output is always 256x128, whatever the ratio.
                var pixels = Downscale(image.Data, image.Width, sourceHeight, ThumbnailWidth, ThumbnailHeight);

                var directory = Path.GetDirectoryName(outPath);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                using (var stream = File.Create(outPath))
                {
                    new ImageWriter().WriteJpg(pixels, ThumbnailWidth, ThumbnailHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, JpegQuality);
                }

                // A bool formats as True or False. Invariant culture keeps a dot as the decimal
                // separator.
                return $"{true}|{inPath}|{ratio.ToString(CultureInfo.InvariantCulture)}";
            }
            catch (Exception e)
            {
                // Pipes are replaced so that the answer still splits into exactly three fields.
                return $"{false}|{inPath}|{e.Message.Replace('|', '/')}";
            }
        }

        public static void CreateThumbnailAsync(string inPath, string outPath)
        {
            // The answer arrives on a thread-pool thread. CreateThumbnail catches its own
            // exceptions, so each call raises one answer.
            Task.Run(() => E_OnThumbnailCreatedAsync?.Invoke(CreateThumbnail(inPath, outPath)));
        }

        /// <summary>
        /// Averages each block of source RGB pixels that falls on one target pixel.
        /// </summary>
        private static byte[] Downscale(byte[] source, int sourceWidth, int sourceHeight, int width, int height)
        {
            var target = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                int y0 = y * sourceHeight / height;
                // Max keeps at least one source row when the source has fewer rows than the
                // target, so count is never zero.
                int y1 = Math.Max(y0 + 1, (y + 1) * sourceHeight / height);
                for (int x = 0; x < width; x++)
                {
                    // For example, 4096 source columns onto 256 gives blocks of 16 columns.
                    int x0 = x * sourceWidth / width;
                    int x1 = Math.Max(x0 + 1, (x + 1) * sourceWidth / width);
                    long r = 0, g = 0, b = 0;
                    for (int sy = y0; sy < y1; sy++)
                    {
                        int row = sy * sourceWidth * 3;
                        for (int sx = x0; sx < x1; sx++)
                        {
                            int i = row + sx * 3;
                            r += source[i];
                            g += source[i + 1];
                            b += source[i + 2];
                        }
                    }

                    int count = (y1 - y0) * (x1 - x0);
                    int t = (y * width + x) * 3;
                    target[t] = (byte)(r / count);
                    target[t + 1] = (byte)(g / count);
                    target[t + 2] = (byte)(b / count);
                }
            }

            return target;
        }
    }
}

/*
 * Builds small media files on disk and feeds them to the program's loaders. WriteImage encodes a
 * 64x32 JPEG and can splice an APP1 segment into it, whose payload ExifBlock builds. The picture
 * test sends a load request through the request processor and pumps the engine until the response
 * event fires. The warp test reads warps back out of the spliced EXIF. The music test drives
 * BgmLoader through a good, a missing and a corrupt MP3.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EngineHost;
using JaltaTec;
using JaltaTec.Pano;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

namespace TheViewer.Tests
{
    /// <summary>Pictures, EXIF warps and background music as the program loads them from local files.</summary>
    public class MediaTests : EngineTest
    {
        /// <summary>A 64x32 picture written by the test as JPEG (with an optional APP1 block after SOI).</summary>
        private string WriteImage(string name, byte[] app1 = null)
        {
            var pixels = new byte[64 * 32 * 3];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (byte)(i * 7);
            }
            var stream = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, 64, 32, ColorComponents.RedGreenBlue, stream, 90);
            byte[] bytes = stream.ToArray();
            if (app1 != null)
            {
                // The JPEG length field is big-endian and counts its own two bytes plus the
                // payload, but not the FF E1 marker. A 40-byte payload gives 42, written as 0x00
                // 0x2A.
                var segment = new byte[] { 0xFF, 0xE1, (byte)((app1.Length + 2) >> 8), (byte)(app1.Length + 2) };
                // The segment goes right after the first two bytes, the SOI marker, so it comes
                // before every segment the encoder wrote.
                bytes = bytes.Take(2).Concat(segment).Concat(app1).Concat(bytes.Skip(2)).ToArray();
            }
            Directory.CreateDirectory(DataFolder);
            string path = Path.Combine(DataFolder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void A_picture_loads_into_textures_of_its_size(bool async)
        {
            // Async loads go through the native texture plug-in in tiles (2 columns here); sync ones decode one texture.
            string path = WriteImage("pano.jpg");
            // The two async tiles split the width, so each texture is 32x32; a sync load gives one
            // 64x32 texture.
            int cols = async ? 2 : 1;
            var picture = new PictureData(path, FileSource.Local, "image/jpeg", cols, 1);
            var request = new LoadPictureDataRequest(picture, async);
            LoadPictureDataResponse response = null;
            // The handler is attached before the process starts so that an early resolution is not
            // missed.
            request.E_OnRequestResolved += r => response = r;

            RequestProcessor<LoadPictureDataRequest>.Instance.RunProcessFromRequest<LoadPictureDataProcess>(request);
            // RunUntil advances engine frames until the condition holds or five seconds pass, and
            // returns whether it held.
            Assert.True(Engine.RunUntil(() => response != null, 5f));

            Assert.True(response.IsOperationSuccessful, response.ErrorMessage);
            Assert.Equal(LoadState.Loaded, picture.LoadState);
            Assert.Equal(cols, picture.Textures.Length);
            Assert.All(picture.Textures, t => Assert.Equal((64 / cols, 32), (t.width, t.height)));
        }

        /// <summary>A TIFF block ("Exif\0\0" header) holding one IFD0 entry: a BYTE (XP) or ASCII tag.</summary>
        private static byte[] ExifBlock(ushort tag, ushort type, byte[] value)
        {
            var b = new MemoryStream();
            // Little-endian, as the "II" byte order written next declares.
            void U16(int v) => b.Write(new[] { (byte)v, (byte)(v >> 8) });
            void U32(int v) => b.Write(BitConverter.GetBytes(v));
            b.Write(Encoding.ASCII.GetBytes("Exif\0\0II"));
            U16(42);
            // The IFD0 offset is counted from the start of the TIFF header, just after "Exif\0\0".
            U32(8);
            U16(1);
            U16(tag);
            U16(type);
            // Both BYTE and ASCII elements are one byte each, so the count equals the byte length.
            U32(value.Length);
            // 8 header bytes, 2 for the entry count, 12 for the entry and 4 for the next-IFD link
            // put the value at 26, right after the IFD.
            U32(8 + 2 + 12 + 4);
            // Zero as the next-IFD offset ends the chain after IFD0.
            U32(0);
            b.Write(value);
            return b.ToArray();
        }

        [Theory]
        [InlineData(40091)]
        [InlineData(270)]
        [InlineData(0)]
        public void Warps_come_from_the_jpeg_exif_title_or_description(int tag)
        {
            // The XP title (UTF-16) is read first, the image description (ASCII) next; a JPEG without EXIF has no warps.
            const string warps = "$Deck%pano-deck%90%10%5%1.5%45$broken%x";
            // The XP title holds UTF-16LE text under type BYTE, while the description is
            // NUL-terminated ASCII.
            byte[] exif = tag == 40091 ? ExifBlock(40091, 1, Encoding.Unicode.GetBytes(warps + "\0"))
                : tag == 270 ? ExifBlock(270, 2, Encoding.ASCII.GetBytes(warps + "\0"))
                : null;
            string path = WriteImage("warps.jpg", exif);

            var found = WarpCreator.GetWarpsFromJPEGFile(path);

            if (exif == null)
            {
                Assert.Empty(found);
                return;
            }
            // The string holds two entries, and the malformed "broken" one must be dropped,
            // leaving one warp.
            var warp = Assert.Single(found);
            Assert.Equal(("Deck", "pano-deck", 90f, 10f, 5f, 1.5f, 45f),
                (warp.Name, warp.DestinationId, warp.Longitude, warp.Latitude, warp.Radius, warp.Size, warp.LandingAngle));
        }

        [Fact]
        public void BgmLoader_turns_an_mp3_into_a_playable_clip()
        {
            // Data/tone.mp3: one second of a 440 Hz tone, 22050 Hz mono.
            Directory.CreateDirectory(DataFolder);
            string mp3 = Path.Combine(DataFolder, "tone.mp3");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "tone.mp3"), mp3);
            var loader = new GameObject("Bgm").AddComponent<BgmLoader>();
            Bgm loaded = null, failed = null;
            loader.E_LoadingSucceeded += b => loaded = b;
            loader.E_LoadingFailed += b => failed = b;

            loader.Load(new Bgm { Name = "Theme", FilePath = mp3, FileSource = FileSource.Local });

            Assert.Null(failed);
            Assert.NotNull(loaded);
            Assert.True(File.Exists(Path.ChangeExtension(mp3, "wav")));
            AudioClip clip = loaded.Clip;
            Assert.Equal(("Theme", 1, 22050, AudioDataLoadState.Loaded), (clip.name, clip.channels, clip.frequency, clip.loadState));
            Assert.InRange(clip.length, 0.95f, 1.2f);

            // The asserts follow Load directly, so this test expects its events to fire before
            // Load returns.
            loader.Load(new Bgm { Name = "Missing", FilePath = Path.Combine(DataFolder, "none.mp3"), FileSource = FileSource.Local });
            Assert.Equal("Missing", failed?.Name);

            // A corrupt MP3 (a few junk bytes) is reported as failed, and the loader then still loads a good one.
            string bad = Path.Combine(DataFolder, "bad.mp3");
            File.WriteAllBytes(bad, new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A });
            loader.Load(new Bgm { Name = "Bad", FilePath = bad, FileSource = FileSource.Local });
            // Checking the name tells this failure apart from the earlier "Missing" one still held
            // in failed.
            Assert.Equal("Bad", failed?.Name);
            loader.Load(new Bgm { Name = "Again", FilePath = mp3, FileSource = FileSource.Local });
            // Likewise, the name tells this load apart from "Theme", so the assert shows the
            // loader still works after a failure.
            Assert.Equal("Again", loaded?.Name);
        }
    }
}

/*
 * Writes test pictures with SkiaSharp to temporary files, has ResizeImageAndroid.Resize rewrite
 * each file in place, then decodes the result to check that it became PNG and has the expected
 * size and, for a turned photo, where its red half ended up. CalculateInSampleSize is checked on
 * its own, using BitmapFactory.Options that carry only the source size. Blank, missing and
 * unreadable paths are expected to make Resize return false, not throw.
 */
using Android.Graphics;
using DaldeVel.Droid.Controls;
using SkiaSharp;
using Xunit;

namespace DaldeVel.Tests
{
    /// <summary>J23: the head's photo resize (ResizeImageAndroid) on real pictures.</summary>
    public class HeadRulesTests
    {
        /// <summary>
        /// Draws a blue picture with a red left half and encodes it at quality 90. When
        /// exifOrientation is not zero, it inserts the Exif segment right after the first two
        /// bytes, which are the start-of-image marker of a JPEG. A resize that ignores the
        /// orientation would leave red on the left, where the tests don't expect it.
        /// </summary>
        internal static string Picture(int width, int height, SKEncodedImageFormat format, int exifOrientation = 0)
        {
            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Blue);
                canvas.DrawRect(0, 0, width / 2, height, new SKPaint { Color = SKColors.Red });
            }
            var bytes = bitmap.Encode(format, 90).ToArray();
            if (exifOrientation != 0)
            {
                // APP1 "Exif" segment with one IFD entry: Orientation (0x0112, SHORT).
                byte[] app1 = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                    (byte)'I', (byte)'I', 0x2A, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)exifOrientation, 0, 0, 0, 0, 0, 0, 0 };
                bytes = bytes.Take(2).Concat(app1).Concat(bytes.Skip(2)).ToArray();
            }
            // Each call gets a fresh file name in the temp folder, so tests never write over each
            // other's pictures.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".img");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Fails the test unless the file on disk is now PNG, whatever format went in, then decodes
        /// it for the size and pixel checks.
        /// </summary>
        static SKBitmap Saved(string path)
        {
            using var codec = SKCodec.Create(path);
            Assert.Equal(SKEncodedImageFormat.Png, codec.EncodedFormat);
            return SKBitmap.Decode(codec);
        }

        [Fact]
        public async Task A_large_turned_photo_is_sampled_scaled_to_the_limit_turned_and_saved_as_png()
        {
            // 4000x3000 asked at 1000x750: halves of 2000x1500 still fit twice, so 4.
            Assert.Equal(4, ResizeImageAndroid.CalculateInSampleSize(new BitmapFactory.Options { OutWidth = 4000, OutHeight = 3000 }, 1000, 750));
            // A source already at the asked size needs no sampling, so 1.
            Assert.Equal(1, ResizeImageAndroid.CalculateInSampleSize(new BitmapFactory.Options { OutWidth = 300, OutHeight = 200 }, 300, 200));

            // Left half red; EXIF 6 (Rotate90) turns it clockwise, so red ends on top.
            var path = Picture(1200, 800, SKEncodedImageFormat.Jpeg, exifOrientation: 6);
            // The 1200x800 photo at 100 percent with a limit of 300 comes out 300x200, then turns
            // 90 degrees to 200x300, as the next assert expects.
            Assert.True(await new ResizeImageAndroid().Resize(path, 1f, 300, 80));
            using var saved = Saved(path);
            Assert.Equal((200, 300), (saved.Width, saved.Height));
            // (100, 30) lies near the top and (100, 270) near the bottom. Red above and blue below
            // shows the clockwise turn moved the left half to the top.
            Assert.True(saved.GetPixel(100, 30).Red > 200 && saved.GetPixel(100, 30).Blue < 60);
            Assert.True(saved.GetPixel(100, 270).Blue > 200 && saved.GetPixel(100, 270).Red < 60);
        }

        [Fact]
        public async Task A_photo_within_the_limit_takes_the_percent_and_blank_or_unreadable_paths_fail()
        {
            var path = Picture(500, 100, SKEncodedImageFormat.Png);
            // 500x100 is within the 1000 limit, so only the percent applies: 0.5 gives 250x50.
            Assert.True(await new ResizeImageAndroid().Resize(path, 0.5f, 1000, 80));
            using (var saved = Saved(path))
                Assert.Equal((250, 50), (saved.Width, saved.Height));

            // A blank path, a missing file and a text file that is no picture each give false.
            Assert.False(await new ResizeImageAndroid().Resize(" ", 1f, 1000, 80));
            Assert.False(await new ResizeImageAndroid().Resize(path + ".missing", 1f, 1000, 80));
            var text = System.IO.Path.GetTempFileName();
            File.WriteAllText(text, "no picture");
            Assert.False(await new ResizeImageAndroid().Resize(text, 1f, 1000, 80));
        }
    }
}

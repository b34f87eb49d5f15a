// Stands for Android.Graphics (Color, Bitmap, BitmapFactory, Matrix) and Android.Media's
// ExifInterface: the image work is done by SkiaSharp, with Android's meanings (sample size,
// bounds-only decoding, a matrix turn that grows the bitmap to the turned bounds).
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }

        public static Color Argb(int a, int r, int g, int b) => new Color((a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff));

        public static Color Rgb(int r, int g, int b) => Argb(255, r, g, b);

        public static implicit operator int(Color c) => c.argb;
    }

    public class Matrix
    {
        internal SKMatrix Value = SKMatrix.Identity;

        /// <summary>Turns by degrees (clockwise on screen) about the origin, after what is set.</summary>
        public bool PostRotate(float degrees)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }

    public class Bitmap : IDisposable
    {
        internal SKBitmap Skia;

        internal Bitmap(SKBitmap skia) { Skia = skia; }

        public int Width => Skia.Width;
        public int Height => Skia.Height;

        public class CompressFormat
        {
            internal readonly SKEncodedImageFormat Format;

            CompressFormat(SKEncodedImageFormat format) { Format = format; }

            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
            public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src.Skia.Resize(new SKImageInfo(dstWidth, dstHeight, src.Skia.ColorType, src.Skia.AlphaType), sampling));
        }

        /// <summary>The (x, y, width, height) part of source drawn through m; the result is as big
        /// as the drawn part's bounds, which start at (0, 0).</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var bounds = m.Value.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap(new SKImageInfo((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source.Skia.ColorType, source.Skia.AlphaType));
            using (var canvas = new SKCanvas(result))
            using (var image = SKImage.FromBitmap(source.Skia))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(m.Value);
                var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest);
                canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), sampling);
            }
            return new Bitmap(result);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream) => Skia.Encode(stream, format.Format, quality);

        public void Recycle() => Dispose();

        public void Dispose()
        {
            Skia?.Dispose();
            Skia = null;
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Null when the file is no picture. Bounds-only: sets OutWidth/OutHeight and returns
        /// null. A sample size n (rounded down to a power of two) decodes 1/n of each side.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            opts.OutWidth = opts.OutHeight = -1;
            using var codec = File.Exists(pathName) ? SKCodec.Create(pathName) : null;
            if (codec == null) return null;
            int sample = 1;
            while (sample * 2 <= opts.InSampleSize) sample *= 2;
            // JPEG scales natively (its sides round up); other formats are subsampled (rounded down).
            var size = codec.GetScaledDimensions(1f / sample);
            if (sample > 1 && size == codec.Info.Size)
                size = new SKSizeI(Math.Max(1, size.Width / sample), Math.Max(1, size.Height / sample));
            int width = size.Width, height = size.Height;
            opts.OutWidth = width;
            opts.OutHeight = height;
            if (opts.InJustDecodeBounds) return null;
            var full = SKBitmap.Decode(codec);
            if (full == null) return null;
            if (sample == 1) return new Bitmap(full);
            using (full)
                return new Bitmap(full.Resize(new SKImageInfo(width, height, full.ColorType, full.AlphaType), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None)));
        }
    }
}

namespace Android.Media
{
    public enum Orientation { Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8 }

    /// <summary>The EXIF tags of a picture file; SetAttribute changes them in memory only
    /// (SaveAttributes writes them on Android).</summary>
    public class ExifInterface
    {
        public const string TagOrientation = "Orientation";

        readonly System.Collections.Generic.Dictionary<string, string> tags = new System.Collections.Generic.Dictionary<string, string>();

        public ExifInterface(string filename)
        {
            using var file = File.OpenRead(filename);
            using var codec = SKCodec.Create(file);
            // Skia reads the EXIF orientation; an absent tag reads as TopLeft (Normal).
            if (codec != null && codec.EncodedOrigin != SKEncodedOrigin.TopLeft)
                tags[TagOrientation] = ((int)codec.EncodedOrigin).ToString();
        }

        public int GetAttributeInt(string tag, int defaultValue) =>
            tags.TryGetValue(tag, out var v) && int.TryParse(v, out var i) ? i : defaultValue;

        public void SetAttribute(string tag, string value) => tags[tag] = value;
    }
}

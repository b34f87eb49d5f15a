/*
 * Shrinks an image file in place, applies its EXIF rotation to the pixels, and rewrites it as PNG,
 * reporting success as a Task<bool>. Resize reads the EXIF orientation and the image bounds, then
 * derives target dimensions from percent or from max. CalculateInSampleSize then picks a
 * power-of-two subsampling so the decode stays small. The decoded bitmap is scaled exactly and
 * rotated if needed before it overwrites the original path. Failures inside the background work
 * come back as false rather than as exceptions.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using DaldeVel.Controls;
using System;
using System.IO;
using System.Threading.Tasks;
using Stream = System.IO.Stream;

[assembly: Xamarin.Forms.Dependency(typeof(DaldeVel.Droid.Controls.ResizeImageAndroid))]
namespace DaldeVel.Droid.Controls
{
    class ResizeImageAndroid : IResizeImage
    {
        public Task<bool> Resize(string filePath, float percent, int max, int quality)
        {

            // A null or blank path returns false at once, without starting background work.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return Task.FromResult(false);
            }
            try
            {

                // The decode and encode run on the thread pool. The inner catch turns any failure
                // there into false, while the outer catch only covers scheduling the task.
                return Task.Run(() =>
                {
                    try
                    {
                        // do we need to scale it ?
                        var exif = new ExifInterface(filePath);
                        var rotation = 0;
                        // A missing tag reads as Normal. Mirrored or transposed orientations also
                        // fall to the default, so they get no rotation.
                        var orientation = (Android.Media.Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Android.Media.Orientation.Normal);

                        switch (orientation)
                        {
                            case Android.Media.Orientation.Rotate90:
                                rotation = 90;
                                break;
                            case Android.Media.Orientation.Rotate180:
                                rotation = 180;
                                break;
                            case Android.Media.Orientation.Rotate270:
                                rotation = 270;
                                break;
                            default:
                                rotation = 0;
                                break;
                        }

                        var opts = new BitmapFactory.Options
                        {
                            InJustDecodeBounds = true
                        };
                        // With InJustDecodeBounds set, only the width and height are read into
                        // opts; no pixels are loaded.
                        BitmapFactory.DecodeFile(filePath, opts);
                        var width = opts.OutWidth;
                        var height = opts.OutHeight;

                        // Example: 4000x3000 with max 1000 gives percent 0.25 and a target of
                        // 1000x750. When the longer side is already within max, the caller's
                        // percent is kept, so 800x600 at 0.5 becomes 400x300.
                        var longerSide = Math.Max(width, height);
                        if (longerSide > max)
                            percent = (float)max / longerSide;


                        var targetWidth = (int)(width * percent);
                        var targetHeight = (int)(height * percent);

                        // The sampled decode can still come out larger than the target, which is
                        // why an exact scale follows.
                        opts.InSampleSize = CalculateInSampleSize(opts, targetWidth, targetHeight);
                        opts.InJustDecodeBounds = false;

                        var bmp = BitmapFactory.DecodeFile(filePath, opts);
                        // DecodeFile gives null for data it can't decode, and the method then
                        // reports false.
                        if (bmp == null)
                        {
                            return false;
                        }

                        // resize to desired dimensions
                        if (targetWidth != bmp.Width || targetHeight != bmp.Height)
                        {
                            bmp = Bitmap.CreateScaledBitmap(bmp, targetWidth, targetHeight, true);
                        }

                        if (rotation % 180 == 90)
                        {
                            var temp = targetWidth;
                            targetWidth = targetHeight;
                            targetHeight = temp;
                        }

                        if (rotation != 0)
                        {
                            var matrix = new Matrix();
                            matrix.PostRotate(rotation);

                            // The rotated copy has its width and height swapped for 90 and 270:
                            // 1000x750 rotated by 90 becomes 750x1000.
                            using (var rotatedBmp = Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, matrix, true))
                            {
                                // FileMode.Create truncates the source file, so the original image
                                // is replaced. For PNG, Android ignores the quality value.
                                using (Stream fs = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite))
                                {
                                    rotatedBmp.Compress(Bitmap.CompressFormat.Png, quality, fs);
                                    fs.Close();
                                }
                                rotatedBmp.Recycle();
                            }

                            exif?.SetAttribute(ExifInterface.TagOrientation, Java.Lang.Integer.ToString((int)Android.Media.Orientation.Normal));
                        }
                        else
                        {
                            using (Stream fs = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite))
                            {
                                bmp.Compress(Bitmap.CompressFormat.Png, quality, fs);
                                fs.Close();

                            }
                        }
                        // Recycle frees the native pixel memory now instead of waiting for
                        // finalization.
                        bmp.Recycle();
                        bmp.Dispose();
                        GC.Collect();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                });


            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }
        /// <summary>
        /// Doubles the sample size while the halved raw size, divided by it, still meets the
        /// request in both dimensions, so the decoded image never drops below the request. Example:
        /// raw 4000x3000 with a request of 1000x750 gives halves 2000 and 1500. The size goes 1 to
        /// 2 (2000&gt;=1000, 1500&gt;=750), then to 4 (1000&gt;=1000, 750&gt;=750), and stops at
        /// 500&lt;1000, returning 4. An image no larger than the request returns 1.
        /// </summary>
        internal static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            if (height > reqHeight || width > reqWidth)
            {
                int heightRatio = height / 2;
                int widthRatio = width / 2;

                while ((heightRatio / inSampleSize) >= reqHeight && (widthRatio / inSampleSize) >= reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }        
    }
}

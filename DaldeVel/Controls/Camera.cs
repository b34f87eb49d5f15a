/*
 * Captures a photo with the device camera, resizes the captured file through a platform-provided
 * IResizeImage service, then copies it into the app cache directory and records that copy's path
 * in PhotoPath. TakePhotoAsync runs the whole sequence and calls LoadPhotoAsync for the copy. The
 * resizer is looked up again on each capture. Failures are caught and not rethrown, so callers get
 * back whatever FileResult capture produced, or null.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DaldeVel.Controls
{
    public class Camera
    {
        /// <summary>
        /// Set once when the class is first initialized and not re-checked on later reads.
        /// </summary>
        public static bool CameraSupported = MediaPicker.IsCaptureSupported;
        
        static string PhotoPath;

        static IResizeImage resizer { get; set; }

        public static async Task<FileResult> TakePhotoAsync(float percent = 0.6f, int max = 1080, int quality = 75)
        {
            resizer = DependencyService.Get<IResizeImage>();

            FileResult photo = null;
            try
            {
                photo = await MediaPicker.CapturePhotoAsync();
                // Resize runs on the file at FullPath before LoadPhotoAsync copies it.
                await resizer.Resize(photo.FullPath, percent, max, quality);
                await LoadPhotoAsync(photo);
            }
            catch (FeatureNotSupportedException)
            {
                // Feature is not supported on the device
            }
            catch (PermissionException)
            {
                // Permissions not granted
            }
            catch (Exception ex)
            {
                Console.WriteLine("CapturePhotoAsync THREW: " + ex.Message);
            }

            // An exception leaves photo as it was at the moment of failure, so a failure after
            // capture still returns the captured file.
            return photo;
        }

        public static async Task LoadPhotoAsync(FileResult photo)
        {
            // canceled
            if (photo == null)
            {
                // A null photo means capture was canceled; clearing PhotoPath keeps it from naming
                // an earlier capture.
                PhotoPath = null;
                return;
            }
            // save the file into the cache directory
            var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
            using (var stream = await photo.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

            // Assigned only after the copy completes; if the copy throws, PhotoPath keeps its
            // previous value.
            PhotoPath = newFile;
        }
    }
}

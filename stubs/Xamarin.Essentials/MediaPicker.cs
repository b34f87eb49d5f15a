// Stands for Xamarin.Essentials' MediaPicker: the phone's camera takes the picture it was given
// (PhoneState.NextPicture) into a new file in the cache; none given means the user cancelled.
namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        public static bool IsCaptureSupported => true;

        public static async Task<FileResult> CapturePhotoAsync()
        {
            if (await Permissions.CheckStatusAsync<Permissions.Camera>() != PermissionStatus.Granted)
                await Permissions.RequestAsync<Permissions.Camera>();
            if (PhoneState.NextPicture == null)
                return null;
            // In a folder of its own under the cache, as Essentials does: the app copies it to the cache by its name.
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(FileSystem.CacheDirectory, "camera")).FullName,
                Guid.NewGuid().ToString("N") + Path.GetExtension(PhoneState.NextPicture));
            File.Copy(PhoneState.NextPicture, path);
            return new FileResult(path);
        }
    }
}

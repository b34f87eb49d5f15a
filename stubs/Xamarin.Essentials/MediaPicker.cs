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
            var path = Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString("N") + Path.GetExtension(PhoneState.NextPicture));
            File.Copy(PhoneState.NextPicture, path);
            return new FileResult(path);
        }
    }
}

// Stands for the app's private storage that Xamarin.Forms' Android platform hands out
// (GetUserStoreForApplication): UriImageSource keeps its downloaded image cache there. Here it is
// a folder in the phone's data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class AppStore : IIsolatedStorageFile
    {
        static string At(string path) => Path.Combine(PhoneState.DataFolder, "store", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(At(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(At(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(At(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(At(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(At(path), mode, access, share));
    }
}

// Stands for Xamarin.Essentials' SecureStorage and FileSystem: the app's files under the phone's
// data folder (PhoneState.DataFolder); secure storage is one JSON file there.
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object gate = new object();
        static string FilePath => Path.Combine(PhoneState.DataFolder, "securestorage.json");

        /// <summary>
        /// Values are kept as plain JSON in one file; Essentials encrypts them with a key kept in
        /// the Android KeyStore.
        /// </summary>
        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
                return Task.FromResult(Load().TryGetValue(key, out var v) ? v : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (gate)
            {
                var all = Load();
                if (!all.Remove(key))
                    return false;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
                return true;
            }
        }
    }

    public static class FileSystem
    {
        static string Folder(string name) => Directory.CreateDirectory(Path.Combine(PhoneState.DataFolder, name)).FullName;

        public static string CacheDirectory => Folder("cache");
        public static string AppDataDirectory => Folder("files");
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }
        public string FileName { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}

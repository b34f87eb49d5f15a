// Stand-in only (no Xamarin.Essentials counterpart): the phone's side that the Essentials
// stand-in reads (data folder, position, GPS switch, permission grants, camera, manifest, event
// lines). stubs/Phone sets it.
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class PhoneState
    {
        static string dataFolder;
        static string manifestPath;

        /// <summary>The app's data folder; default $HOME/.daldevel, created on first use.</summary>
        public static string DataFolder
        {
            get
            {
                dataFolder ??= Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), ".daldevel");
                Directory.CreateDirectory(dataFolder);
                return dataFolder;
            }
            set => dataFolder = value;
        }

        /// <summary>The phone's position; null = no fix yet.</summary>
        public static Location Position { get; set; }

        public static bool GpsOn { get; set; } = true;

        static Dictionary<string, PermissionStatus> grants;
        static string GrantsPath => Path.Combine(DataFolder, "permissions.json");

        /// <summary>
        /// Key: permission class name, e.g. "LocationWhenInUse". Kept in the data folder, as Android
        /// keeps an app's grants across its starts (SaveGrants writes them).
        /// </summary>
        public static Dictionary<string, PermissionStatus> Grants => grants ??= File.Exists(GrantsPath)
            ? JsonSerializer.Deserialize<Dictionary<string, PermissionStatus>>(File.ReadAllText(GrantsPath))
            : new Dictionary<string, PermissionStatus>();

        public static void SaveGrants() => File.WriteAllText(GrantsPath, JsonSerializer.Serialize(Grants));

        /// <summary>Path of the picture the camera sees next; null = capture cancelled.</summary>
        public static string NextPicture { get; set; }

        public static string ManifestPath
        {
            get => manifestPath ?? Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            set => manifestPath = value;
        }

        /// <summary>Prints one event line.</summary>
        public static Action<string> Show { get; set; } = Console.WriteLine;
    }
}

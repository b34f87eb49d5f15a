// Stands for Xamarin.Essentials' AppInfo, VersionTracking, DeviceInfo and DevicePlatform: the
// app's name and version from the head's manifest (PhoneState.ManifestPath), an Android 11 device.
using System.Xml.Linq;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Values come from the XML file at PhoneState.ManifestPath and are null when that file is
    /// missing or lacks the attribute; Essentials reads them from the installed package.
    /// </summary>
    public static class AppInfo
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        static string Manifest(string element, string attribute)
        {
            if (!File.Exists(PhoneState.ManifestPath))
                return null;
            var root = XDocument.Load(PhoneState.ManifestPath).Root;
            var node = element == root.Name.LocalName ? root : root.Element(element);
            return (string)node?.Attribute(android + attribute);
        }

        public static string Name => Manifest("application", "label");
        public static string VersionString => Manifest("manifest", "versionName");
        public static string BuildString => Manifest("manifest", "versionCode");
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
        public static string CurrentBuild => AppInfo.BuildString;
    }

    public readonly record struct DevicePlatform(string Name)
    {
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => Name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        /// <summary>
        /// Always 11.0, where Essentials gives the device's Android version.
        /// </summary>
        public static Version Version => new Version(11, 0);
    }
}

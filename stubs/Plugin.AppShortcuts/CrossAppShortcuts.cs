// Stands for Plugin.AppShortcuts: the launcher's app shortcuts (the phone lists Shortcuts and
// opens a tapped one's Uri as a link). The launcher keeps them across the app's starts (a file in
// the phone's data folder).
using System.Text.Json;
using Plugin.AppShortcuts.Icons;
using Xamarin.Essentials;

namespace Plugin.AppShortcuts.Icons
{
    public class CustomIcon
    {
        public CustomIcon(string iconName) { IconName = iconName; }

        public string IconName { get; }
    }
}

namespace Plugin.AppShortcuts
{
    public class Shortcut
    {
        public string ShortcutId { get; set; } = Guid.NewGuid().ToString();
        public string Label { get; set; }
        public string Description { get; set; }
        public CustomIcon Icon { get; set; }
        public string Uri { get; set; }
    }

    public static class CrossAppShortcuts
    {
        public static bool IsSupported => true;

        public static AppShortcutsImplementation Current { get; } = new AppShortcutsImplementation();
    }

    public class AppShortcutsImplementation
    {
        /// <summary>The app's shortcuts as the launcher keeps them.</summary>
        public List<Shortcut> Shortcuts { get; } = File.Exists(FilePath)
            ? JsonSerializer.Deserialize<List<Shortcut>>(File.ReadAllText(FilePath)) : new List<Shortcut>();

        static string FilePath => Path.Combine(PhoneState.DataFolder, "shortcuts.json");

        public Task<List<Shortcut>> GetShortcuts()
        {
            lock (Shortcuts)
                return Task.FromResult(Shortcuts.ToList());
        }

        public Task AddShortcut(Shortcut shortcut)
        {
            lock (Shortcuts)
            {
                Shortcuts.Add(shortcut);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Shortcuts));
            }
            return Task.CompletedTask;
        }
    }
}

// Stands for Xamarin.Essentials' Browser, Launcher, PhoneDialer, Email, Share and Vibration: each
// is shown by the phone (PhoneState.Show) as one line of what the phone would do.
namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }
    public enum BrowserTitleMode { Default, Show, Hide }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
    }

    public static class Browser
    {
        /// <summary>
        /// The options are ignored and true is returned for every URI; Essentials opens a browser
        /// or custom tab as LaunchMode says.
        /// </summary>
        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            PhoneState.Show($"[browser] {uri}");
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(string uri) => TryOpenAsync(new Uri(uri));

        public static Task<bool> TryOpenAsync(Uri uri) => Browser.OpenAsync(uri, null);
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => PhoneState.Show($"[dialer] {number}");
    }

    public static class Email
    {
        public static Task ComposeAsync(string subject, string body, params string[] to)
        {
            PhoneState.Show($"[email] {string.Join(", ", to)}: {subject}");
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            PhoneState.Show($"[share] {request.Text} {request.Uri}");
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate() => PhoneState.Show("[vibrate]");
    }
}

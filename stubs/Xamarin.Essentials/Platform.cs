// Stands for Xamarin.Essentials' Platform.Init: on a phone it hooks Essentials to the activity's
// lifecycle; this stand-in reads the phone's state directly, so there is nothing to hook.
// (object, not Activity/Bundle: Essentials cannot reference the Android stand-in.)
namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(object activity, object bundle) { }
    }
}

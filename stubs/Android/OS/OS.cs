// Stands for Android.OS (Build, Bundle, Handler, Looper, IBinder) and Android.Runtime's pieces the
// generated Resource class and the Application constructor name.
using System;
using Android.Stand;

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, P = 28, Q = 29, R = 30 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The phone runs Android 11.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public class Bundle { }

    public interface IBinder { }

    public sealed class Looper
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Posts to the app's main loop, the only looper this phone has.</summary>
    public class Handler
    {
        public Handler(Looper looper) { }

        public bool PostDelayed(Action action, long delayMillis)
        {
            MainLoop.Post(action, delayMillis);
            return true;
        }

        public void RemoveCallbacks(Action action) => MainLoop.Cancel(action);
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public static class ResourceIdManager
    {
        /// <summary>Maps library resource ids to the app's; the head is one assembly, so none move.</summary>
        public static void UpdateIdValues() { }
    }
}

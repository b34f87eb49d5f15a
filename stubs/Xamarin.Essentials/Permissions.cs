// Stands for Xamarin.Essentials' Permissions: the phone's runtime grants (PhoneState.Grants, kept
// across starts); a request asks like Android's permission dialog, which is allowed.
namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            string Name => GetType().Name;

            public virtual Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(PhoneState.Grants.TryGetValue(Name, out var s) ? s : PermissionStatus.Denied);

            /// <summary>
            /// Grants at once and saves the grant, with no choice made; Essentials shows Android's
            /// dialog and returns what the user picked.
            /// </summary>
            public virtual Task<PermissionStatus> RequestAsync()
            {
                PhoneState.Show($"[permission] {Name} allowed");
                PhoneState.Grants[Name] = PermissionStatus.Granted;
                PhoneState.SaveGrants();
                return Task.FromResult(PermissionStatus.Granted);
            }
        }

        public class LocationWhenInUse : BasePermission { }
        public class LocationAlways : BasePermission { }
        public class Camera : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => new T().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => new T().RequestAsync();
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }
}

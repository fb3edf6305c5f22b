// Stand-in for Plugin.Permissions (package Plugin.Permissions, not served): the app checks and asks for permissions; the
// phone's user answers a request through CrossPermissions.SetAnswer (granted until the phone says otherwise).
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        LocationWhenInUse,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;

        /// <summary>
        /// The phone's entry point: what its user answers when the app next asks for the permission.
        /// </summary>
        public static void SetAnswer(Permission permission, PermissionStatus answer)
        {
            PermissionsImplementation.Current.SetAnswer(permission, answer);
        }
    }

    /// <summary>
    /// The permissions of the app on the phone: Unknown until asked, then what the user answered.
    /// </summary>
    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        readonly object _lock = new object();
        readonly Dictionary<Permission, PermissionStatus> _statuses = new Dictionary<Permission, PermissionStatus>();
        readonly Dictionary<Permission, PermissionStatus> _answers = new Dictionary<Permission, PermissionStatus>();

        internal void SetAnswer(Permission permission, PermissionStatus answer)
        {
            lock (_lock)
                _answers[permission] = answer;
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_lock)
                return Task.FromResult(_statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            lock (_lock)
            {
                foreach (var permission in permissions)
                {
                    // A permission once granted is not asked again.
                    if (!_statuses.TryGetValue(permission, out var status) || status != PermissionStatus.Granted)
                        _statuses[permission] = _answers.TryGetValue(permission, out var answer) ? answer : PermissionStatus.Granted;
                    results[permission] = _statuses[permission];
                }
            }
            return Task.FromResult(results);
        }
    }
}

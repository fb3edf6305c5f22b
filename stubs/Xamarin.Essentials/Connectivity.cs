// Stand-in for Xamarin.Essentials.Connectivity (package Xamarin.Essentials, whose netstandard assembly only throws):
// the phone's network access, which the phone reports through SetNetworkAccess (it goes online and offline).
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess _networkAccess = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => _networkAccess;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// The phone's entry point: its network access changed. ConnectivityChanged is raised when it differs from
        /// the current one.
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (access == _networkAccess)
                return;
            _networkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}

// Stand-in for Xamarin.Essentials.Connectivity and Battery: the phone's network and charge,
// set by the host.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess _networkAccess = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess
        {
            get => _networkAccess;
            set
            {
                if (_networkAccess == value) return;
                _networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public static class Battery
    {
        /// <summary>The phone's charge, 0.0 to 1.0.</summary>
        public static double ChargeLevel { get; set; } = 1.0;
    }
}

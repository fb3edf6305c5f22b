// Stand-in for Plugin.Geolocator (package Plugin.Geolocator, not served): the phone's GPS fixes positions through
// CrossGeolocator.PositionFixed; the app reads the last one, waits for the next one, or listens for changes.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Holds only latitude and longitude in this stub; the plugin's Position also carries accuracy,
    /// altitude, heading, speed and a timestamp.
    /// </summary>
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }

        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;

        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static GeolocatorImplementation Implementation = new GeolocatorImplementation();

        public static IGeolocator Current => Implementation;

        /// <summary>
        /// A fresh GPS for a new run of the phone in the same process: no position fixed yet, nobody listening.
        /// </summary>
        public static void Reset() => Implementation = new GeolocatorImplementation();

        /// <summary>
        /// The phone's entry point: its GPS has fixed this position.
        /// </summary>
        public static void PositionFixed(double latitude, double longitude) => Implementation.PositionFixed(latitude, longitude);
    }

    class GeolocatorImplementation : IGeolocator
    {
        const double EarthRadiusMeters = 6371000;

        readonly object _lock = new object();
        Position _lastKnown;
        Position _lastReported;
        double _minimumDistance;
        TaskCompletionSource<Position> _nextFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);

        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening { get; private set; }

        // The phone has a GPS receiver and it is switched on.
        public bool IsGeolocationAvailable => true;

        public bool IsGeolocationEnabled => true;

        public event EventHandler<PositionEventArgs> PositionChanged;

        // Raised by no input of the phone.
#pragma warning disable CS0067
        public event EventHandler<PositionErrorEventArgs> PositionError;
#pragma warning restore CS0067

        public Task<Position> GetLastKnownLocationAsync()
        {
            lock (_lock)
                return Task.FromResult(_lastKnown == null ? null : new Position(_lastKnown.Latitude, _lastKnown.Longitude));
        }

        /// <summary>
        /// Waits for the next fix; throws TimeoutException when none comes within the timeout.
        /// </summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            // includeHeading is ignored here, since this Position has no heading to fill in.
            Task<Position> nextFix;
            lock (_lock)
                nextFix = _nextFix.Task;

            var delay = Task.Delay(timeout ?? Timeout.InfiniteTimeSpan, token ?? CancellationToken.None);
            if (await Task.WhenAny(nextFix, delay) != nextFix)
            {
                token?.ThrowIfCancellationRequested();
                throw new TimeoutException("No position was fixed in time.");
            }
            return await nextFix;
        }

        /// <summary>
        /// minimumTime is ignored in this stub, so every fix far enough away is reported at once;
        /// the plugin passes that interval to the platform's location updates.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance)
        {
            lock (_lock)
            {
                if (IsListening)
                    return Task.FromResult(false);
                IsListening = true;
                _minimumDistance = minimumDistance;
                _lastReported = null;
            }
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (_lock)
            {
                if (!IsListening)
                    return Task.FromResult(true);
                IsListening = false;
            }
            return Task.FromResult(true);
        }

        internal void PositionFixed(double latitude, double longitude)
        {
            TaskCompletionSource<Position> fixWaiters;
            bool report;
            lock (_lock)
            {
                _lastKnown = new Position(latitude, longitude);
                fixWaiters = _nextFix;
                _nextFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);

                // While listening, a fix closer than the minimum distance to the last one reported is not reported.
                report = IsListening && (_lastReported == null || DistanceInMeters(_lastReported, _lastKnown) >= _minimumDistance);
                if (report)
                    _lastReported = _lastKnown;
            }

            fixWaiters.TrySetResult(new Position(latitude, longitude));
            if (report)
                PositionChanged?.Invoke(this, new PositionEventArgs(new Position(latitude, longitude)));
        }

        static double DistanceInMeters(Position from, Position to)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            double dLatitude = ToRadians(to.Latitude - from.Latitude);
            double dLongitude = ToRadians(to.Longitude - from.Longitude);
            double a = Math.Sin(dLatitude / 2) * Math.Sin(dLatitude / 2)
                + Math.Cos(ToRadians(from.Latitude)) * Math.Cos(ToRadians(to.Latitude)) * Math.Sin(dLongitude / 2) * Math.Sin(dLongitude / 2);
            return 2 * EarthRadiusMeters * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}

using System;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System.Threading.Tasks;


namespace Evrovo.Xamarin.Shared
{
    /// <summary>
    /// Static state, so a mocked position applies to every caller in the process until
    /// ClearMockedPosition is called.
    /// </summary>
    public static class Location
    {
        private static Position _fixedPosition;
        private static bool _locationMocked = false;

        /// <summary>
        /// Manually sets the current location to a location of your chosing.
        /// This will be returned as the result of GetCurrentLocationAsync until
        /// ClearMockedPosition is called.
        /// </summary>
        /// <param name="position"></param>
        public static void MockLocation(Position position)
        {
            _fixedPosition = position;
            _locationMocked = true;
        }

        /// <summary>
        /// Clear the position that was set with MockLocation. After calling this,
        /// GetCurrentLocationAsync will once again return the location from Xamarin.
        /// </summary>
        public static void ClearMockedPosition()
        {
            _fixedPosition = null;
            _locationMocked = false;
        }

        /// <summary>
        /// Use the cross-platform GPS to locate the current position.
        /// If a value has been set for MockLocation, that will be
        /// returned regardless of the context in which this method is invoked.
        /// </summary>
        /// <returns></returns>
        public async static Task<Position> GetCurrentLocationAsync()
        {
            // A mock set to null still returns null here rather than falling through to the GPS.
            if (_locationMocked)
            {
                return _fixedPosition;
            }

            try
            {
                var locator = CrossGeolocator.Current;
                // A cached fix is preferred even if stale; only when none exists is the hardware
                // queried.
                var result = await locator.GetLastKnownLocationAsync();
                if (result != null)
                    return result;

                if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                {
                    //not available or enabled
                    return null;
                }

                // Waits up to 20 seconds for a fresh fix; a timeout or any other exception ends in
                // the catch below and yields null.
                result = await locator.GetPositionAsync(new TimeSpan(0, 0, 20), null, true);

                return result;
            }
            catch
            { return null; }
        }
    }
}

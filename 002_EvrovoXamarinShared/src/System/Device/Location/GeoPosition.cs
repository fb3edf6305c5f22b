/*
 * Pairs a location value of any type with the time it was recorded; the parameterless constructor
 * leaves both at their defaults.
 */
using System;

namespace System.Device.Location
{
    public class GeoPosition<T>
    {
        public GeoPosition() { }
        public GeoPosition(DateTimeOffset timestamp, T location)
        {
            Timestamp = timestamp;
            Location = location;
        }

        /// <summary>
        /// Gets the geographical location.
        /// </summary>
        public T Location { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }
}

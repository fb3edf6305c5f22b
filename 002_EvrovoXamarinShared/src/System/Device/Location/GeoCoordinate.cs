// Stands in for System.Device.Location.GeoCoordinate (.NET Framework's System.Device, not available to netstandard2.0):
// the missing sibling of GeoPosition.cs, with what the callers use.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        /// <summary>
        /// Mean radius of the earth in metres.
        /// </summary>
        const double EarthRadius = 6371000;

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Gets the distance to the other coordinate in metres, along the earth's surface (haversine formula).
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double lat1 = Latitude * Math.PI / 180;
            double lat2 = other.Latitude * Math.PI / 180;
            double dLat = lat2 - lat1;
            double dLon = (other.Longitude - Longitude) * Math.PI / 180;

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}

using System;

namespace System.Device.Location
{
    /// <summary>
    /// A point on the earth in degrees, beside GeoPosition.
    /// </summary>
    public class GeoCoordinate
    {
        /// <summary>
        /// Mean radius of the earth in metres.
        /// </summary>
        const double EarthRadius = 6371000d;

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>
        /// Great-circle distance in metres (haversine formula).
        /// </summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            double lat1 = Latitude * Math.PI / 180d;
            double lat2 = other.Latitude * Math.PI / 180d;
            double dLat = lat2 - lat1;
            double dLon = (other.Longitude - Longitude) * Math.PI / 180d;

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}

// Stand-in for Xamarin.Forms.Maps.MapSpan (package Xamarin.Forms.Maps, not served): the region a map shows, a centre and
// the degrees of latitude and longitude it spans.
using System;

namespace Xamarin.Forms.Maps
{
    public sealed class MapSpan
    {
        const double EarthRadiusKilometers = 6371;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// The span that shows a circle of the given radius around the centre.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = 2 * radius.Kilometers / EarthRadiusKilometers * 180 / Math.PI;
            double longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }
}

// Stand-in for Xamarin.Forms.Maps (not served here): geographic values and the span a map shows.
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        /// <summary>
        /// This stub keeps the values as given; Xamarin.Forms.Maps clamps latitude to -90..90 and
        /// longitude to -180..180.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        private const double MetersPerMile = 1609.344;

        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public sealed class MapSpan
    {
        private const double MetersPerDegree = 111320;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Meters / MetersPerDegree;
            var longitudeDegrees = latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }

        /// <summary>
        /// The same center, showing 1/zoomFactor of the span.
        /// </summary>
        public MapSpan WithZoom(double zoomFactor)
        {
            return new MapSpan(Center, LatitudeDegrees / zoomFactor, LongitudeDegrees / zoomFactor);
        }
    }
}

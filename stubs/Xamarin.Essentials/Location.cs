// Stand-in for Xamarin.Essentials (device part): a position on the earth.
namespace Xamarin.Essentials
{
    /// <summary>
    /// Holds only a position; the Location in Xamarin.Essentials also carries altitude, accuracy
    /// and a timestamp.
    /// </summary>
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class Placemark
    {
        public Location Location { get; set; }

        public string CountryName { get; set; }

        public string PostalCode { get; set; }

        public string Thoroughfare { get; set; }

        public string SubThoroughfare { get; set; }

        public string Locality { get; set; }

        public string SubAdminArea { get; set; }
    }
}

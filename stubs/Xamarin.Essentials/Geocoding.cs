// Stand-in for Xamarin.Essentials (device part): reverse geocoding answers with the nearest place of
// the places file named by the setting GALDELIN_PLACES_FILE (a JSON list of placemarks); with no file
// or no places, the answer is empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            return GetPlacemarksAsync(location.Latitude, location.Longitude);
        }

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var file = Environment.GetEnvironmentVariable("GALDELIN_PLACES_FILE");
            var places = string.IsNullOrEmpty(file) || !File.Exists(file)
                ? new List<Placemark>()
                : JsonConvert.DeserializeObject<List<Placemark>>(File.ReadAllText(file));

            var nearest = places
                .OrderBy(p => Math.Pow(p.Location.Latitude - latitude, 2) + Math.Pow(p.Location.Longitude - longitude, 2))
                .Take(1);
            return Task.FromResult(nearest);
        }
    }
}

// Stand-in for Xamarin.Essentials (device part): the device's last known location is the setting
// GALDELIN_DEVICE_LOCATION, "latitude,longitude" in invariant numbers; with none set there is no fix,
// and "off" means the location services are off, so the call throws.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var setting = Environment.GetEnvironmentVariable("GALDELIN_DEVICE_LOCATION");
            if (string.IsNullOrWhiteSpace(setting))
                return Task.FromResult<Location>(null);
            if (setting == "off")
                return Task.FromException<Location>(new InvalidOperationException("Location services are not enabled on the device."));

            var parts = setting.Split(',');
            return Task.FromResult(new Location(
                double.Parse(parts[0], CultureInfo.InvariantCulture),
                double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }
}

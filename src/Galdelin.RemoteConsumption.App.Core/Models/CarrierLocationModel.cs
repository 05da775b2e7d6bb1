namespace Galdelin.RemoteConsumption.App.Core.Models
{
    /// <summary>
    /// A carrier's position for the map; Location is null when the carrier has none.
    /// </summary>
    public class CarrierLocationModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public LocationModel Location { get; set; }
    }

    public class LocationModel
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}

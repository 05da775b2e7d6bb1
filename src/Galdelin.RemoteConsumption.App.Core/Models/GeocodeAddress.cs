namespace Galdelin.RemoteConsumption.App.Core.Models
{
    /// <summary>
    /// The address the backend's reverse geocoding gives for a position.
    /// </summary>
    public class GeocodeAddress
    {
        public string Street { get; set; }

        public string HouseNumber { get; set; }

        public string PostalCode { get; set; }

        public string City { get; set; }

        public string Country { get; set; }
    }
}

// Stand-in for the app's backend: its data, in memory, seeded from a JSON file.
using System.Text.Json;

namespace Galdelin.Api
{
    public class Address
    {
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }

        public override string ToString() => $"{Street} {HouseNumber}, {ZipCode} {City}";
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class User
    {
        public string Username { get; set; }
        public string Pin { get; set; }
        public bool Active { get; set; }
        public string CompanyName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public Address Address { get; set; }
    }

    public class Booking
    {
        public decimal Amount { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    public class Carrier
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string SerialNumber { get; set; }
        public string Description { get; set; }
        public string StockDescription { get; set; }
        public int PossessionDays { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal ConsumptionAmount { get; set; }
        public Location Location { get; set; }
        public Address Address { get; set; }
        public Address CollectionAddress { get; set; }
        public List<Booking> Bookings { get; set; } = new List<Booking>();
    }

    public class Store
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<Carrier> Carriers { get; set; } = new List<Carrier>();

        /// <summary>Login tokens and the user each belongs to.</summary>
        public Dictionary<string, User> Tokens { get; } = new Dictionary<string, User>();

        /// <summary>Names of known users that asked for a new PIN, in order.</summary>
        public List<string> PinResetRequests { get; } = new List<string>();

        public static Store Load(string path)
        {
            return JsonSerializer.Deserialize<Store>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }
    }
}

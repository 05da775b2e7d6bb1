// Stand-in for the app's backend (ASP.NET Core minimal API, bound to 127.0.0.1): only the routes that
// ApiClient calls. It checks name and PIN, hands out a token and requires it, books and undoes
// consumption, records returns with their address, changes the PIN, keeps user details, records PIN
// reset requests and reverse geocodes from its carriers' addresses. A refusal answers with its message
// as plain text.
using System.Globalization;
using System.Text.Json;
using System.Xml.Linq;

namespace Galdelin.Api
{
    public static class Backend
    {
        public record Credentials(string Username, string Password);
        public record Consumption(decimal Amount);
        public record Returned(Address CollectionAddress);
        public record PinChange(string OldPincode, string NewPincode);
        public record UserInfo(string CompanyName, string FirstName, string LastName, string Email, string PhoneNumber, Address Address);

        /// <summary>
        /// Builds the backend; the setting "data" names the seed file (default: data.json beside it).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            var store = Store.Load(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();

            app.MapPost("/api/login", (Credentials c) =>
            {
                lock (store)
                {
                    var user = store.Users.FirstOrDefault(u => u.Username == c.Username);
                    if (user == null || user.Pin != c.Password)
                        return Fail(401, "Gebruikersnaam of pincode is onjuist.");
                    var token = Guid.NewGuid().ToString("N");
                    store.Tokens[token] = user;
                    return Results.Json(token);
                }
            });

            app.MapPost("/api/user/pinreset", (Credentials c) =>
            {
                lock (store)
                {
                    if (store.Users.Any(u => u.Username == c.Username))
                        store.PinResetRequests.Add(c.Username);
                    return Results.Ok();
                }
            });

            app.MapGet("/api/user/allowed", (HttpRequest r) => WithUser(store, r, u => Results.Json(u.Active)));

            app.MapGet("/api/user", (HttpRequest r) => WithUser(store, r, u =>
                Results.Json(new UserInfo(u.CompanyName, u.FirstName, u.LastName, u.Email, u.PhoneNumber, u.Address))));

            app.MapPut("/api/user", (HttpRequest r, UserInfo info) => WithUser(store, r, u =>
            {
                u.FirstName = info.FirstName;
                u.LastName = info.LastName;
                u.Email = info.Email;
                u.PhoneNumber = info.PhoneNumber;
                u.Address = info.Address;
                return Results.Ok();
            }));

            app.MapPost("/api/user/credentials", (HttpRequest r, PinChange change) => WithUser(store, r, u =>
            {
                if (u.Pin != change.OldPincode)
                    return Fail(400, "De huidige pincode is onjuist.");
                u.Pin = change.NewPincode;
                return Results.Ok();
            }));

            app.MapGet("/api/carriers", (HttpRequest r) => WithUser(store, r, u =>
                Results.Json(store.Carriers.Where(c => c.CollectionAddress == null).Select(c => ToModel(c, c.Address)))));

            app.MapGet("/api/carriers/returned", (HttpRequest r) => WithUser(store, r, u =>
                Results.Json(store.Carriers.Where(c => c.CollectionAddress != null).Select(c => ToModel(c, c.CollectionAddress)))));

            app.MapGet("/api/carriers/locations", (HttpRequest r) => WithUser(store, r, u =>
                Results.Json(store.Carriers.Where(c => c.CollectionAddress == null).Select(c => new { c.Id, c.Name, c.Location }))));

            app.MapGet("/api/carriers/{id:int}/undo", (HttpRequest r, int id) => WithCarrier(store, r, id, (u, c) =>
            {
                var last = c.Bookings.LastOrDefault();
                return Results.Json(new { CanUndo = last != null, last?.Amount, last?.CreatedBy, last?.CreatedOn });
            }));

            app.MapPost("/api/carriers/{id:int}/undo", (HttpRequest r, int id) => WithCarrier(store, r, id, (u, c) =>
            {
                var last = c.Bookings.LastOrDefault();
                if (last == null)
                    return Fail(400, "Er is geen verbruik om ongedaan te maken.");
                c.Bookings.Remove(last);
                c.ConsumptionAmount -= last.Amount;
                return Results.Ok();
            }));

            app.MapPost("/api/carriers/{id:int}/consumption", (HttpRequest r, int id, Consumption consumption) => WithCarrier(store, r, id, (u, c) =>
            {
                if (consumption.Amount <= 0 || consumption.Amount > c.TotalAmount - c.ConsumptionAmount)
                    return Fail(400, "De verbruikshoeveelheid is ongeldig.");
                c.ConsumptionAmount += consumption.Amount;
                c.Bookings.Add(new Booking { Amount = consumption.Amount, CreatedBy = $"{u.FirstName} {u.LastName}", CreatedOn = DateTime.Now });
                return Results.Ok();
            }));

            app.MapPost("/api/carriers/{id:int}/return", (HttpRequest r, int id, Returned returned) => WithCarrier(store, r, id, (u, c) =>
            {
                var a = returned.CollectionAddress;
                if (a == null || new[] { a.Street, a.HouseNumber, a.ZipCode, a.City }.Any(string.IsNullOrWhiteSpace))
                    return Fail(400, "Het ophaaladres is onvolledig.");
                c.CollectionAddress = a;
                return Results.Ok();
            }));

            // gpsPosition is "N<latitude>,E<longitude>"; the answer is the address as JSON inside an XML string.
            app.MapGet("/ReverseGeocode.asmx/GetAddressAsJson", (string gpsPosition) =>
            {
                var parts = gpsPosition.Split(",E");
                double latitude = double.Parse(parts[0].TrimStart('N'), CultureInfo.InvariantCulture);
                double longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
                Carrier nearest;
                lock (store)
                {
                    nearest = store.Carriers.Where(c => c.Location != null)
                        .OrderBy(c => Math.Pow(c.Location.Latitude - latitude, 2) + Math.Pow(c.Location.Longitude - longitude, 2))
                        .FirstOrDefault();
                }
                var a = nearest?.Address ?? new Address();
                var json = JsonSerializer.Serialize(new { a.Street, a.HouseNumber, PostalCode = a.ZipCode, a.City, a.Country });
                return Results.Content(new XElement(XName.Get("string", "http://tempuri.org/"), json).ToString(), "text/xml");
            });

            return app;
        }

        private static object ToModel(Carrier c, Address address) => new
        {
            c.Id, c.Name, c.Barcode, c.SerialNumber, c.Description, c.StockDescription, c.PossessionDays,
            CollectionAddressText = address?.ToString(),
            CurrentConsumption = new { c.TotalAmount, c.ConsumptionAmount }
        };

        private static IResult Fail(int status, string message) => Results.Text(message, statusCode: status);

        private static IResult WithUser(Store store, HttpRequest request, Func<User, IResult> action)
        {
            var token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
            lock (store)
            {
                return store.Tokens.TryGetValue(token, out var user) ? action(user) : Fail(401, "Niet ingelogd.");
            }
        }

        private static IResult WithCarrier(Store store, HttpRequest request, int id, Func<User, Carrier, IResult> action)
        {
            return WithUser(store, request, u =>
            {
                var carrier = store.Carriers.FirstOrDefault(c => c.Id == id);
                return carrier == null ? Fail(404, "Haspel niet gevonden.") : action(u, carrier);
            });
        }
    }
}

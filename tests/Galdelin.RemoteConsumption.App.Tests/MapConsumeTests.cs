/*
 * Exercises the map and consume pages through a `Session` whose `Store` carriers and `Backend` the
 * tests read and change directly. Most tests start with `LoggedIn`, which sets
 * `GALDELIN_PLACES_FILE` before it constructs the `Session`. With the places file, pins show
 * street addresses; without it (null), they say "Onbekend". `Dispose` clears the variable after
 * each test. All reads of page and map state go through `session.Phone.Run`, and waits use
 * `session.Phone.WaitUntil`.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Galdelin.Api;
using Galdelin.RemoteConsumption.App.Core.Models;
using Galdelin.RemoteConsumption.App.Core.Pages.MainPages;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace Galdelin.RemoteConsumption.App.Tests
{
    /// <summary>
    /// xUnit builds one instance per test and disposes it afterwards, so the environment variable
    /// set by `LoggedIn` never leaks into the next test.
    /// </summary>
    public class MapConsumeTests : IDisposable
    {
        [Fact]
        public void BekijkShowsCarrierPinsWithAddressesAndCentresOnTheCarrier()
        {
            using (var session = LoggedIn(Session.PlacesFile))
            {
                ShowOnMap(session, 1);
                // Carriers with a collection address are left off the expected pins.
                // `Assert.Equal` compares the two sequences item by item, so the pins must also
                // come in store order.
                var located = session.Store.Carriers.Where(c => c.Location != null && c.CollectionAddress == null);
                Assert.Equal(located.Select(c => (c.Name, AddressText(c.Address), Position(c))),
                    session.Phone.Run(() => Map(session).Pins.Select(p => (p.Label, p.Address, p.Position)).ToList()));
                // After "Bekijk" on carrier 1, the map is centred exactly on that carrier's
                // coordinates.
                Assert.Equal(Position(Carrier(session, 1)), Region(session).Center);
            }
        }

        [Fact]
        public void MapRecentresOnLaterVisitsZoomsToClickedPinAndHoldsRefreshBack()
        {
            using (var session = LoggedIn(Session.PlacesFile))
            {
                var clears = 0;
                // The first tab visit and the refresh tap both happen while the store is locked.
                // This keeps the refresh tap inside the first load, as the comment below says.
                lock (session.Store)
                {
                    session.Tab("Kaart");
                    // Each load is detected as a `Reset` of the pin collection. More than one
                    // reset therefore means the refresh started a second load.
                    session.Phone.Run(() => Map(session).Pins.CollectionChanged += (s, e) => clears += e.Action == NotifyCollectionChangedAction.Reset ? 1 : 0);
                    session.Toolbar("Refresh_White.png"); // while the first load runs: no second load
                }
                WaitForLoad(session);
                // `WaitUntil` gives up after 1000 ms and returns false, which is the passing case
                // here.
                Assert.False(session.Phone.WaitUntil(() => clears > 1, 1000), "a second load ran");
                // The region before the pin click is kept so the zoom can be checked as a smaller
                // latitude span.
                var wide = Region(session);
                var pinned = Carrier(session, 2);
                session.Phone.Run(() => Map(session).Pins.Single(p => p.Label == pinned.Name).SendClicked());
                // Clicking a pin centres on that carrier and zooms in.
                Assert.Equal(Position(pinned), Region(session).Center);
                Assert.True(Region(session).LatitudeDegrees < wide.LatitudeDegrees);

                session.Tab("Overzicht");
                // Opening the map again from the overview recentres it on the new carrier, even
                // though the map page was shown before.
                ShowOnMap(session, 3);
                Assert.Equal(Position(Carrier(session, 3)), Region(session).Center);

                session.Toolbar("Refresh_White.png");
                Assert.True(session.Phone.WaitUntil(() => session.Phone.Alerts.Count == 1));
                // The message must match exactly, and only the number of seconds may vary.
                var wait = Regex.Match(session.Phone.Alerts[0], "^Niet beschikbaar: U moet nog (\\d+) seconden wachten$");
                // The accepted range of 55 to 65 seconds allows for timing slack in the reported
                // wait.
                Assert.InRange(int.Parse(wait.Groups[1].Value), 55, 65);
            }
        }

        [Fact]
        public void PinsWithoutKnownPlaceSayOnbekend()
        {
            // With a null places file, no address can be found for any pin.
            using (var session = LoggedIn(null))
            {
                session.Tab("Kaart");
                WaitForLoad(session);
                Assert.All(session.Phone.Run(() => Map(session).Pins.ToList()), p => Assert.Equal("Onbekend", p.Address));
            }
        }

        [Fact]
        public void FailedMapLoadAlerts()
        {
            using (var session = LoggedIn(Session.PlacesFile))
            {
                // Stopping the backend before the map tab first loads makes that load fail.
                session.Backend.StopAsync().Wait();
                session.Tab("Kaart");
                session.WaitForAlert("Fout: Kon haspels niet laden.");
                // A failed load leaves the map without pins. `WaitForLoad` would time out here, so
                // it is not used.
                Assert.Empty(session.Phone.Run(() => Map(session).Pins.ToList()));
            }
        }

        [Fact]
        public void GetPlacemarksGivesTheBackendsAddressOnADutchPhone()
        {
            using (var session = LoggedIn(null))
            {
                session.Tab("Kaart");
                WaitForLoad(session);
                // The page is cast so that `GetPlacemarks` can be called on it directly.
                var map = (MapPage)session.Page;
                var carrier = Carrier(session, 1);
                var lookup = session.Phone.Run(() =>
                {
                    // The culture is switched to nl-NL only for this call and restored in
                    // `finally`. This keeps the phone thread's culture unchanged for later steps,
                    // even if the call throws.
                    var culture = CultureInfo.CurrentCulture;
                    CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
                    try { return map.GetPlacemarks(carrier.Location.Latitude, carrier.Location.Longitude); }
                    finally { CultureInfo.CurrentCulture = culture; }
                });
                // `GetPlacemarks` returns a task; the test waits up to 10 seconds for it.
                Assert.True(lookup.Wait(10000));
                var a = carrier.Address;
                // The lookup must return the backend's stored address for the carrier's
                // coordinates. The store's `ZipCode` is compared with the result's `PostalCode`.
                Assert.Equal((a.Street, a.HouseNumber, a.ZipCode, a.City, a.Country),
                    (lookup.Result.Street, lookup.Result.HouseNumber, lookup.Result.PostalCode, lookup.Result.City, lookup.Result.Country));
            }
        }

        [Fact]
        public void ConsumptionIsBookedAndCanBeUndone()
        {
            using (var session = LoggedIn(null))
            {
                var carrier = Carrier(session, 1);
                // The stored amount is read before booking, so the checks below are relative to
                // it.
                var consumed = carrier.ConsumptionAmount;
                var fresh = OpenConsume(session, 1);
                // `UndoModel` is filled after the page opens. Until then `CanUndo` cannot be
                // checked.
                Assert.True(session.Phone.WaitUntil(() => fresh.UndoModel != null));
                Assert.False(fresh.UndoModel.CanUndo);
                Assert.False(session.Phone.Run(() => fresh.ToolbarItems.Single(i => i.Text == "Ongedaan maken").IsEnabled));
                // With nothing to undo, neither previous-consumption label may be visible.
                Assert.False(Shows(session, fresh.PreviousConsumptionText) || Shows(session, fresh.PreviousConsumptionByText));
                session.Type("ConsumeAmountEntry", "25");
                session.Click("Opslaan");
                session.WaitForAlert("Succes: Succesvol bijgewerkt");
                session.WaitFor<OverviewPage>();
                // `carrier` is the store's own object, so its amount shows what the backend
                // booked: for example, 100 before gives 125 after.
                Assert.Equal(consumed + 25, carrier.ConsumptionAmount);

                var page = OpenConsume(session, 1);
                // On a second visit the page finds the new booking and enables undo.
                Assert.True(session.Phone.WaitUntil(() => page.UndoModel?.CanUndo == true));
                session.Toolbar("Ongedaan maken");
                session.WaitFor<OverviewPage>();
                Assert.Equal(consumed, carrier.ConsumptionAmount);
            }
        }

        [Fact]
        public void ConsumePageShowsAmountsAndBooksNothingUnlessValid()
        {
            // A plain `Session` is created so the carrier can be changed before logging in, and
            // the page then sees the extra booking.
            using (var session = new Session())
            {
                var carrier = Carrier(session, 1);
                // Raising the amount and adding a matching 20 m booking gives the page a previous
                // consumption to show.
                carrier.ConsumptionAmount += 20;
                carrier.Bookings.Add(new Booking { Amount = 20, CreatedBy = "Jan de Vries", CreatedOn = DateTime.Now });
                var consumed = carrier.ConsumptionAmount;
                var available = carrier.TotalAmount - consumed;
                session.LogIn("jdevries", "12345");

                var page = OpenConsume(session, 1);
                Assert.True(session.Phone.WaitUntil(() => page.UndoModel != null));
                // `Shows` compares label text exactly, so the expected text is formatted with the
                // same "0.0" pattern and the current culture.
                Assert.True(Shows(session, $"Resterend: {available:0.0}m"));
                Assert.True(Shows(session, $"Vorig verbruik: {20m:0.0}m"));

                // The confirmation is answered "no": only the warning alert appears, and the
                // booking stays, as `Assert.Single` checks at the end.
                session.Phone.AlertAnswer = false;
                session.Toolbar("Ongedaan maken");
                Assert.True(session.Phone.WaitUntil(() => session.Phone.Alerts.Count == 1));
                Assert.StartsWith("Waarschuwing: ", session.Phone.Alerts[0]);

                var entry = session.Find<Entry>("ConsumeAmountEntry");
                // The amount is typed with the invariant culture so it carries a decimal point.
                // Typing `available + 50` must leave -50 remaining: for example, 400 available and
                // 450 typed.
                session.Type("ConsumeAmountEntry", (available + 50).ToString(CultureInfo.InvariantCulture));
                Assert.True(Shows(session, $"Resterend: {-50m:0.0}m"));
                Assert.Equal(Color.Red, session.Phone.Run(() => entry.TextColor));
                session.Click("Opslaan");
                session.WaitForAlert("Fout: Er kan niet meer verbruikt worden dan beschikbaar is.");

                session.Type("ConsumeAmountEntry", "-5");
                // A negative amount does not turn the entry red, because nothing is overdrawn, but
                // saving still reports it as invalid.
                Assert.NotEqual(Color.Red, session.Phone.Run(() => entry.TextColor));
                session.Click("Opslaan");
                session.WaitForAlert("Fout: De verbruikshoeveelheid is ongeldig.");

                // Zero saves without an alert and returns to the overview. The three alerts are
                // the warning and the two errors above.
                session.Type("ConsumeAmountEntry", "0");
                session.Click("Opslaan");
                session.WaitFor<OverviewPage>();
                Assert.Equal(3, session.Phone.Alerts.Count);
                // Nothing was booked: the amount is unchanged and the only booking is the one
                // added here.
                Assert.Equal(consumed, carrier.ConsumptionAmount);
                Assert.Single(carrier.Bookings);
            }
        }

        public void Dispose() => Environment.SetEnvironmentVariable("GALDELIN_PLACES_FILE", null);

        private static Session LoggedIn(string placesFile)
        {
            // The variable is set before `new Session()`, so the session starts with this places
            // file, or none for null.
            Environment.SetEnvironmentVariable("GALDELIN_PLACES_FILE", placesFile);
            var session = new Session();
            session.LogIn("jdevries", "12345");
            return session;
        }

        /// <summary>
        /// `Single` throws if the store holds no carrier, or more than one, with this id.
        /// </summary>
        private static Carrier Carrier(Session session, int id) => session.Store.Carriers.Single(c => c.Id == id);

        /// <summary>
        /// This only works while the current page is the `OverviewPage`, because the model is taken
        /// from its `Models`.
        /// </summary>
        private static CarrierModel Model(Session session, int id) => session.Phone.Run(() => ((OverviewPage)session.Page).Models.Single(m => m.Id == id));

        private static void ShowOnMap(Session session, int id)
        {
            // Tapping the item's "Bekijk" button opens the map, and the helper waits until its
            // pins have loaded.
            session.TapItem(Model(session, id), "Bekijk");
            session.WaitFor<MapPage>();
            WaitForLoad(session);
        }

        /// <summary>
        /// A load counts as finished only when the page is not busy and has at least one pin. A
        /// load that yields no pins times out here.
        /// </summary>
        private static void WaitForLoad(Session session) => Assert.True(session.Phone.WaitUntil(() => !session.Page.IsBusy && Map(session).Pins.Count > 0));

        private static ConsumePage OpenConsume(Session session, int id)
        {
            session.TapItem(Model(session, id), "Verbruik");
            session.WaitFor<ConsumePage>();
            return (ConsumePage)session.Page;
        }

        /// <summary>
        /// The map is found on the current page by its name "MapControl", so that page must be the
        /// map page.
        /// </summary>
        private static Map Map(Session session) => session.Page.FindByName<Map>("MapControl");

        private static MapSpan Region(Session session) => session.Phone.Run(() => Map(session).VisibleRegion);

        private static Position Position(Carrier carrier) => new Position(carrier.Location.Latitude, carrier.Location.Longitude);

        /// <summary>
        /// This is the address text expected on a pin: "Street HouseNumber, ZipCode, City,
        /// Country".
        /// </summary>
        private static string AddressText(Address a) => $"{a.Street} {a.HouseNumber}, {a.ZipCode}, {a.City}, {a.Country}";

        /// <summary>
        /// Only visible `Label`s anywhere under the current page count, and the text must match
        /// exactly.
        /// </summary>
        private static bool Shows(Session session, string text) =>
            session.Phone.Run(() => Session.Descendants(session.Page).OfType<Label>().Any(l => l.IsVisible && l.Text == text));
    }
}

/*
 * Shows carrier locations as pins on a Xamarin.Forms map. The first appearance of the page calls
 * LoadData, which fetches carriers from ApiClient, reverse-geocodes at most 50 of them per load
 * with Xamarin.Essentials to build pin addresses, and adds pins that zoom the map to themselves
 * when clicked. FocusOnCarrier and LoadData share _carriers and _carrierToFocus, so a focus
 * request made before the data arrives is applied when the load ends. Reloads from the toolbar are
 * gated by isAvailable, which a one-shot 65-second timer started at the end of each load sets back
 * to true. GetPlacemarks is a separate lookup against a geocode web service that returns JSON
 * wrapped in XML.
 */
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Controls;
using Galdelin.RemoteConsumption.App.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Stays null until the first successful fetch, and FocusOnCarrier uses that null to decide
        /// whether to defer.
        /// </summary>
        ObservableCollection<CarrierLocationModel> _carriers;
        /// <summary>
        /// Cleared in LoadData's finally block whether or not focusing worked, so a failed load
        /// drops the pending request.
        /// </summary>
        private int? _carrierToFocus;

        /// <summary>
        /// Counts appearances so that only the first one loads data; later appearances keep the
        /// existing pins.
        /// </summary>
        private int count { get; set; }
        private DateTime timerStart { get; set; }
        private string timerSeconds { get; set; }
        /// <summary>
        /// Starts true so the first toolbar reload is allowed; it is false from the end of each
        /// load until the timer fires.
        /// </summary>
        private bool isAvailable { get; set; } = true;
        /// <summary>
        /// Caps reverse geocoding at 50 calls per load. Any carrier with a location that comes
        /// after the 50th lookup gets the address "Onbekend". The count is reset in finally.
        /// </summary>
        private int GeoCounter { get; set; }

        /// <summary>
        /// Applied in the constructor, so the map shows this 70-mile area before any carriers
        /// arrive.
        /// </summary>
        private static readonly MapSpan DefaultRegion = MapSpan.FromCenterAndRadius(new Position(52.155499, 5.38774),
                    Distance.FromMiles(70));

        public MapPage()
        {
            InitializeComponent();
            MapControl.MoveToRegion(DefaultRegion);
        }

        /// <summary>
        /// Shows the busy indicator, fetches every carrier, rebuilds all pins and then applies any
        /// pending focus. It always ends in the 65-second cooldown, even when loading fails. While a
        /// load runs, another is not started.
        /// </summary>
        public async void LoadData()
        {
            // This early return happens outside the try, so it skips the finally block and starts
            // no new cooldown.
            if (IsBusy) return;
            try
            {
                IsBusy = true;

                try
                {
                    // When this fails, the inner catch alerts and returns, but the finally block
                    // still runs; _carriers and the old pins stay as they were.
                    _carriers = await ApiClient.GetCarrierLocations();
                }
                catch
                {
                    await DisplayAlert("Fout", "Kon haspels niet laden.", "Ok");
                    return;
                }
                // Cleared first so that a reload does not add duplicate pins.
                MapControl.Pins.Clear();

                foreach (var carrier in _carriers)
                {
                    // A carrier without a location gets no pin.
                    if (carrier.Location != null)
                    {
                        Placemark placemark = null;

                        if (GeoCounter < 50)
                        {
                            var placemarks = await Xamarin.Essentials.Geocoding.GetPlacemarksAsync(carrier.Location.Latitude, carrier.Location.Longitude);

                            // A null or empty result leaves placemark null, which gives the
                            // address "Onbekend".
                            placemark = placemarks?.FirstOrDefault();

                            // If the lookup throws, the outer catch shows an alert and the
                            // remaining carriers get no pin.
                            GeoCounter++;
                        }

                        // Null placemark parts become empty text in the concatenation; for
                        // example, a missing SubThoroughfare gives "Street , 1234AB, Town,
                        // Country".
                        var pin = new Pin()
                        {
                            Type = PinType.Place,
                            Position = new Position(carrier.Location.Latitude, carrier.Location.Longitude),
                            Label = carrier.Name,
                            Address = placemark == null ? "Onbekend" : placemark.Thoroughfare + " " + placemark.SubThoroughfare + ", " + placemark.PostalCode + ", " + placemark.Locality + ", " + placemark.CountryName
                        };

                        pin.Clicked += Pin_ClickedHandler;
                        MapControl.Pins.Add(pin);
                    }
                }

                // Runs after all pins are added, so the focus uses the freshly loaded list.
                if (_carrierToFocus.HasValue)
                {
                    FocusOnCarrierInternal(_carrierToFocus.Value);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Fout", "Kon de kaart niet laden.", "Ok");
            }
            finally
            {
                _carrierToFocus = null;
                IsBusy = false;
                isAvailable = false;
                timerStart = DateTime.Now;
                GeoCounter = 0;
                // The callback returns false, so the timer fires once and sets isAvailable back to
                // true.
                Device.StartTimer(TimeSpan.FromSeconds(65), () =>
                {
                    isAvailable = true;
                    return false;
                });
            }
        }

        /// <summary>
        /// Gets the region of the map that should be focused on
        /// </summary>
        /// <param name="position">The position to focus on</param>
        /// <returns>The region focus</returns>
        private MapSpan GetRegionFocus(Position position)
        {
            // Builds a 1-mile radius around the position, then zooms by a factor of 2.
            return MapSpan.FromCenterAndRadius(position, Distance.FromMiles(1)).WithZoom(2);
        }

        /// <summary>
        /// Moves the map at once when the carriers are loaded. Before that, it only records the id
        /// for the first LoadData, which OnAppearing runs the first time the page appears.
        /// </summary>
        public void FocusOnCarrier(int carrierId)
        {
            if (_carriers != null)
                FocusOnCarrierInternal(carrierId);
            else
                _carrierToFocus = carrierId;
        }

        public bool FocusOnCarrierInternal(int carrierId)
        {
            // Gives null when no carrier has this id or its Location is null, and the method then
            // returns false.
            var position = _carriers.Where(x => x.Id == carrierId).Select(x => x.Location).FirstOrDefault();

            if (position is null)
            {
                return false;
            }

            MapControl.MoveToRegion(GetRegionFocus(new Position(position.Latitude, position.Longitude)));
            return true;
        }


        protected override void OnAppearing()
        {
            if (count == 0)
                LoadData();
            count++;
            base.OnAppearing();
        }

        private void Pin_ClickedHandler(object sender, EventArgs e)
        {
            if (!(sender is Pin pin))
            {
                return;
            }

            MapControl.MoveToRegion(GetRegionFocus(new Position(pin.Position.Latitude, pin.Position.Longitude)));
        }

        private async void ResetMapToolbarItem_ClickedHandler(object sender, EventArgs e)
        {
            if (isAvailable)
            {
                LoadData();
            }
            else
            {
                // For example, pressing reload 20.4 seconds after a load ended rounds to 20 passed
                // seconds, so 45 are left.
                var passedSeconds = Convert.ToInt32((DateTime.Now - timerStart).TotalSeconds);
                var secondsLeft = 65 - passedSeconds;
                await DisplayAlert("Niet beschikbaar", $"U moet nog {secondsLeft} seconden wachten", "OK");
            }
        }

        public async Task<GeocodeAddress> GetPlacemarks(double latitude, double longitude)
        {
            // The service expects each coordinate with a hemisphere letter in front, for example
            // "N52.1,E5.3". The number is formatted with the invariant culture.
            var lat = 'N' + latitude.ToString(CultureInfo.InvariantCulture);
            var lon = 'E' + longitude.ToString(CultureInfo.InvariantCulture);
            var str = await ApiClient.GetGeocode($"ReverseGeocode.asmx/GetAddressAsJson?gpsPosition={lat},{lon}");
            // The response is parsed as XML, and the root's first child node, turned into a
            // string, is deserialized as JSON.
            var xml = XElement.Parse(str);
            var address = xml.FirstNode;
            return JsonConvert.DeserializeObject<GeocodeAddress>(address.ToString());
        }
    }
}

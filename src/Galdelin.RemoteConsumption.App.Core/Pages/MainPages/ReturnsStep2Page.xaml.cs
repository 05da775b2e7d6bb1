/*
 * Collects a collection address for returning one carrier and submits it. The constructor stores
 * the carrier, starts an empty address with a fixed country, and chains Entry completion so each
 * field passes focus to the next. The address is filled either from the device's last known
 * location, reverse-geocoded to its first placemark, or by hand after the other-location button
 * opens the form; both paths clear the address first. The return button runs Validate and, only
 * when it passes, ReturnCarrier, which posts the address and navigates back to the root.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnsStep2Page : ContentPage
    {
        private CarrierModel _carrierModel;
        private AddressModel _addressModel;
        private bool _isLoadingLocation;
        private bool _showLocationForm;
        private string _validationError;
        private bool _showValidationError;

        public CarrierModel CarrierModel
        {
            get => _carrierModel;
            set
            {
                _carrierModel = value;
                OnPropertyChanged();
            }
        }

        public AddressModel AddressModel
        {
            get => _addressModel;
            set
            {
                _addressModel = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoadingLocation
        {
            get => _isLoadingLocation;
            set
            {
                _isLoadingLocation = value;
                OnPropertyChanged();
            }
        }

        public bool ShowLocationForm
        {
            get => _showLocationForm;
            set
            {
                _showLocationForm = value;
                OnPropertyChanged();
            }
        }

        public string ValidationError
        {
            get => _validationError;
            set
            {
                _validationError = value;
                // ShowValidationError follows the message, so null, empty or whitespace hides the
                // error; setting null is how other methods clear it.
                ShowValidationError = !String.IsNullOrWhiteSpace(value);
                OnPropertyChanged();
            }
        }

        public bool ShowValidationError
        {
            get => _showValidationError;
            set
            {
                _showValidationError = value;
                OnPropertyChanged();
            }
        }

        public ReturnsStep2Page(CarrierModel carrierModel)
        {
            CarrierModel = carrierModel;
            // The model must exist before ClearAddress runs, since ClearAddress writes into its
            // fields.
            AddressModel = new AddressModel();
            ClearAddress();

            InitializeComponent();

            // Completing one entry moves focus along street, house number, zip code, city,
            // country; the country entry gets no handler here.
            entryStreet.EntryCompleted += (s, e) => entryHouseNumber.SetFocus();
            entryHouseNumber.EntryCompleted += (s, e) => entryZipCode.SetFocus();
            entryZipCode.EntryCompleted += (s, e) => entryCity.SetFocus();
            entryCity.EntryCompleted += (s, e) => entryCountry.SetFocus();
        }

        /// <summary>
        /// Mutates the existing AddressModel instead of replacing it, and leaves ShowLocationForm
        /// unchanged, so a form that was already open stays open.
        /// </summary>
        private void ClearAddress()
        {
            ValidationError = null;
            AddressModel.Street = null;
            AddressModel.HouseNumber = null;
            AddressModel.ZipCode = null;
            AddressModel.City = null;
            AddressModel.Country = "Nederland";
        }

        private async Task FillCurrentPosition()
        {
            // Uses only the cached last location, with no fresh fix; when none is known the
            // address stays cleared.
            var position = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
            if (position == null)
                return;

            var results = await Xamarin.Essentials.Geocoding.GetPlacemarksAsync(position);

            // Only the first placemark is used; a null or empty result leaves the address cleared.
            var result = results?.FirstOrDefault();
            if (result == null)
                return;

            AddressModel.Street = result.Thoroughfare;
            AddressModel.HouseNumber = result.SubThoroughfare;
            AddressModel.ZipCode = result.PostalCode;
            // City comes from SubAdminArea, and the country is overwritten with the fixed value
            // whatever the placemark says; the form opens only when a placemark was found.
            AddressModel.City = result.SubAdminArea;
            AddressModel.Country = "Nederland";
            ShowLocationForm = true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so one message shows at a time: with
        /// street and house number both empty, only the street message appears. Country is not
        /// checked.
        /// </summary>
        private bool Validate()
        {
            if (!ShowLocationForm)
            {
                ValidationError = "Geef eerst een adres op.";
                return false;
            }

            if (String.IsNullOrWhiteSpace(AddressModel?.Street))
            {
                ValidationError = "De straat is verplicht.";
                return false;
            }

            if (String.IsNullOrWhiteSpace(AddressModel?.HouseNumber))
            {
                ValidationError = "Het huisnummer is verplicht.";
                return false;
            }

            if (String.IsNullOrWhiteSpace(AddressModel?.ZipCode))
            {
                ValidationError = "De postcode is verplicht.";
                return false;
            }

            if (String.IsNullOrWhiteSpace(AddressModel?.City))
            {
                ValidationError = "De stad is verplicht.";
                return false;
            }

            return true;
        }

        private async Task ReturnCarrier()
        {
            try
            {
                // Reset in finally, so the busy state ends whether the call succeeds or throws.
                IsBusy = true;
                await ApiClient.ReturnCarrier(CarrierModel.Id, new CarrierReturnedModel{CollectionAddress = AddressModel});
                // The enclosing MainPage is taken before popping to the root, which cuts this page
                // from its parents; after the pop it shows the overview. If the parent chain holds
                // no MainPage, only the pop happens.
                var mainPage = Parent?.Parent as MainPage;
                await Navigation.PopToRootAsync();
                mainPage?.SwitchToOverview();
            }
            catch
            {
                // Any exception, from the API call or the navigation, gives the same alert and
                // keeps this page open for another try.
                await DisplayAlert("Fout", "Er is iets fout gegaan.", "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void CurrentLocationButton_ClickedHandler(object sender, EventArgs e)
        {
            ClearAddress();
            try
            {
                await FillCurrentPosition();
            }
            catch
            {
                // No location permission, location services off, or no network for the geocoding.
                await DisplayAlert("Fout", "Er is iets fout gegaan.", "Ok");
            }
        }

        private void OtherLocationButton_ClickedHandler(object sender, EventArgs e)
        {
            ClearAddress();
            ShowLocationForm = true;
        }

        /// <summary>
        /// Focusing any form entry hides a shown validation message.
        /// </summary>
        private void LocationFormEntry_EntryFocussedHandler(object sender, FocusEventArgs e)
        {
            ValidationError = null;
        }

        private async void ReturnButton_ClickedHandler(object sender, EventArgs e)
        {
            // When Validate fails it has already set the message, and nothing is sent.
            if (Validate())
                await ReturnCarrier();
        }
    }
}

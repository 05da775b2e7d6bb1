using System;
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Galdelin.RemoteConsumption.App.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using System.Linq;
using System.Threading.Tasks;
using ZXing.Mobile;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OverviewPage : ContentPage
    {
        private ZXingScannerPage _scannerPage;

        private string _searchValue;

        private ObservableCollection<CarrierModel> _allModels = new ObservableCollection<CarrierModel>();

        private bool FirstLoad = true;

        public OverviewPage()
        {
            InitializeComponent();
        }

        public Command SearchCommand => new Command(Search);

        public string SearchValue
        {
            get => _searchValue;
            set
            {
                _searchValue = value;
                // Clearing the search box restores the full list at once, without waiting for the
                // search command. Non-empty text filters only when Search runs.
                if (string.IsNullOrEmpty(value)) RefreshData();
                OnPropertyChanged();
            }
        }

        private ObservableCollection<CarrierModel> _models = new ObservableCollection<CarrierModel>();
        public ObservableCollection<CarrierModel> Models
        {
            get => _models;
            set
            {
                _models = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaces the full list and reapplies the current search to it. On failure the old list
        /// stays and an alert is shown. IsBusy drives the busy indicator and is always reset.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                IsBusy = true;
                _allModels = await ApiClient.GetCarriers();
                RefreshData();
            }
            catch (Exception e)
            {
                await DisplayAlert("Fout", "Kon haspels niet laden.", "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void Search()
        {
            SearchBar1.Unfocus();
            RefreshData();
        }

        /// <summary>
        /// Filters the last loaded carriers by the current search text. Empty or whitespace text
        /// shows the full list, in the loaded order as the same collection instance, with no copy.
        /// Otherwise a new collection is built, so filtering never alters _allModels. Contains is
        /// ordinal and case-sensitive, and a null field never matches.
        /// </summary>
        private void RefreshData()
        {
            var searchText = SearchValue;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                Models = Order(_allModels);
                return;
            }

            Models = Order(_allModels.Where(x =>
                (string.IsNullOrWhiteSpace(searchText)
                    || (x.Name?.Contains(searchText) == true
                        || x.SerialNumber?.Contains(searchText) == true
                        || x.Description?.Contains(searchText) == true
                        || x.StockDescription?.Contains(searchText) == true
                        || x.CollectionAddressText?.Contains(searchText) == true
                   ))));
        }

        /// <summary>
        /// Applies the consumption-percentage order chosen on OverviewFilterPage. The consumption
        /// percentage rises as ConsumptionProgress, the part left, falls. "Geen" or no choice keeps
        /// the loaded order.
        /// </summary>
        private ObservableCollection<CarrierModel> Order(IEnumerable<CarrierModel> models)
        {
            Application.Current.Properties.TryGetValue("verbruikpercentageFilter", out var filter);
            switch (filter as string)
            {
                case "Oplopend":
                    return new ObservableCollection<CarrierModel>(models.OrderByDescending(x => x.ConsumptionProgress));
                case "Aflopend":
                    return new ObservableCollection<CarrierModel>(models.OrderBy(x => x.ConsumptionProgress));
                default:
                    return models as ObservableCollection<CarrierModel> ?? new ObservableCollection<CarrierModel>(models);
            }
        }

        /// <summary>
        /// Loads only on the first appearance, so coming back from map, consumption, return or
        /// filter pages keeps the current list and search, in the order last chosen. The refresh
        /// toolbar item reloads on demand.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Skips loading while a load is already running.
            if (IsBusy) return;
            if (FirstLoad) await LoadData();
            else RefreshData();
            FirstLoad = false;
        }

        /// <summary>
        /// Stops the camera before dropping the scanner reference. It then closes the modal scanner
        /// and returns this page's stack to its root.
        /// </summary>
        public async void Cleanup()
        {
            if (_scannerPage != null)
            {
                _scannerPage.IsScanning = false;
                _scannerPage.IsAnalyzing = false;
                _scannerPage = null;
            }
            await Navigation.PopModalAsync();
            await Navigation.PopToRootAsync();
        }

        private async void ScanToolbarItem_ClickedHandler(object sender, EventArgs e)
        {
            try
            {
                var options = new MobileBarcodeScanningOptions
                {
                    AutoRotate = false,
                    UseFrontCameraIfAvailable = false,
                    TryHarder = true
                };

                var overlay = new ZXingDefaultOverlay
                {
                    TopText = "Scan de barcode.",
                    BottomText = "Richt de rode streep op de barcode."
                };

                _scannerPage = new ZXingScannerPage(options, overlay);
                _scannerPage.OnScanResult += ScannerPage_OnScanResultHandler;

                var navPage = new NavigationPage(_scannerPage);
                navPage.BackgroundColor = Color.FromHex("#244b90");
                navPage.BarBackgroundColor = Color.FromHex("#244b90");
                navPage.BarTextColor = Color.White;
                navPage.Title = "Scan barcode";

                var toolbarItem = new ToolbarItem
                {
                    IconImageSource = "Delete_50"
                };

                // Stops scanning before closing, so no result arrives after the user cancels.
                toolbarItem.Clicked += (s, ea) =>
                {
                    _scannerPage.IsScanning = false;
                    Device.BeginInvokeOnMainThread(async () => await Navigation.PopModalAsync());
                };
                navPage.ToolbarItems.Add(toolbarItem);

                await Navigation.PushModalAsync(navPage);
            }
            catch
            {
                await DisplayAlert("Fout", "Er ging iets fout.", "Ok");
            }
        }

        /// <summary>
        /// Raised by the scanner off the UI thread, for each frame it reads until scanning stops, so
        /// the work is queued to the main thread and done for the first result only. The search text
        /// is set before the scanner closes, so this page, shown again, refreshes with that text.
        /// </summary>
        private void ScannerPage_OnScanResultHandler(ZXing.Result result)
        {
            var barcode = result.Text;
            Device.BeginInvokeOnMainThread(() =>
            {
                // A later result, queued before Cleanup stopped the scanner, finds it closed.
                if (_scannerPage == null)
                    return;
                SearchValue = barcode;
                Search();
                Cleanup();
            });
        }

        private async void RefreshToolbarItem_ClickedHandler(object sender, EventArgs e)
        {
            await LoadData();
        }

        private async void FilterToolbarItem_ClickedHandler(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new OverviewFilterPage());
        }

        private void MapButton_ClickedHandler(object sender, EventArgs e)
        {
            // Each list item's buttons take the CarrierModel as their binding context.
            var id = ((CarrierModel)((Element)sender).BindingContext).Id;

            (Parent?.Parent as MainPage)?.SwitchToMap(id);
        }

        public void ConsumeButton_ClickedHandler(object sender, EventArgs e)
        {
            var carrier = ((CarrierModel)((Element)sender).BindingContext);
            Navigation.PushAsync(new ConsumePage(carrier));
        }

        private async void ReturnsButton_ClickedHandler(object sender, EventArgs e)
        {
            var carrier = ((CarrierModel)((Element)sender).BindingContext);
            await Navigation.PushAsync(new ReturnsStep2Page(carrier));
        }
    }
}

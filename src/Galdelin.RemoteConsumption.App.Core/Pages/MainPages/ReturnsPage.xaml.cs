/*
 * Lets the user pick a carrier for a return, either from a list the view model loads or by
 * scanning a barcode, and then moves on to the second return step with that carrier. A scan opens
 * a modal scanner page, whose result is sent back to the main thread, passed to the view model and
 * followed by Cleanup, which closes the scanner. The _scannerPage field links the scan button, the
 * result handler and Cleanup. All work on carriers is left to ReturnViewModel.
 */
using Galdelin.RemoteConsumption.App.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnsPage : ContentPage
    {
        /// <summary>
        /// Set when the scan button opens a scanner and cleared by Cleanup; the result handler
        /// reads null as a closed scanner.
        /// </summary>
        private ZXingScannerPage _scannerPage;
        private bool FirstLoad = true;

        public ReturnsPage()
        {
            InitializeComponent();
            // Every handler below casts BindingContext back to ReturnViewModel, so any other type
            // here would make them throw InvalidCastException.
            BindingContext = new ReturnViewModel();
        }

        public async void Cleanup()
        {
            // The field is cleared before the first await, so results still queued while the modal
            // closes already find null and are ignored.
            if (_scannerPage != null)
            {
                _scannerPage.IsScanning = false;
                _scannerPage.IsAnalyzing = false;
                _scannerPage = null;
            }
            await Navigation.PopModalAsync();
            await Navigation.PopToRootAsync();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            ReturnViewModel viewModel = (ReturnViewModel)BindingContext;
            // Carriers load only while nothing is selected, so coming back from the scanner or
            // from step 2 keeps the current choice.
            if (viewModel.SelectedCarrier == null)
            {
                viewModel.GetCarriers();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void SelectCarrier(int CarrierId)
        {
            ((ReturnViewModel)BindingContext).SetSelectedCarrierById(CarrierId);
        }

        private async void ScanButton_ClickedHandler(object sender, EventArgs e)
        {
            try
            {
                // TryHarder spends more decoding effort on each frame; the back camera and a fixed
                // orientation are used.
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
                // A new scanner page and handler are made on each click, and the old one is
                // dropped.
                _scannerPage.OnScanResult += ScannerPage_OnScanResultHandler;

                var scanNavigation = new NavigationPage(_scannerPage)
                {
                    BackgroundColor = Color.FromHex("#244b90"),
                    BarBackgroundColor = Color.FromHex("#244b90"),
                    BarTextColor = Color.White,
                    Title = "Scan barcode"
                };

                // The NavigationPage wrapper gives the scanner a title bar, and it is the modal
                // that Cleanup pops.
                await Navigation.PushModalAsync(scanNavigation);
            }
            catch
            {
                await DisplayAlert("Fout", "Er ging iets fout.", "Ok");
            }
        }

        /// <summary>
        /// The scanner raises this on a background thread, for each frame it reads until scanning
        /// stops; every UI call here must be marshalled through Device.BeginInvokeOnMainThread, and
        /// only the first result is used.
        /// </summary>
        private void ScannerPage_OnScanResultHandler(ZXing.Result result)
        {
            // The text is read on the scanner thread, and only this string goes to the main
            // thread.
            var scanResult = result.Text;
            Device.BeginInvokeOnMainThread(() =>
            {
                // A later result, queued before Cleanup stopped the scanner, finds it closed.
                if (_scannerPage == null)
                    return;
                var viewModel = (ReturnViewModel)BindingContext;
                viewModel.SetSelectedCarrier(scanResult);
                // Cleanup runs only once the carrier is selected, so this page, shown again when
                // the scanner closes, keeps the selection instead of reloading the carriers.
                Cleanup();
                // Cleanup returns at its first await, so this alert is asked for while the scanner
                // is still closing.
                if (viewModel.SelectedCarrier == null)
                {
                    DisplayAlert("Scan", "Geen resultaat gevonden.", "Ok");
                }
            });
        }

        private async void NextButton_ClickedHandler(object sender, EventArgs args)
        {
            ReturnViewModel viewModel = (ReturnViewModel)BindingContext;
            // Step 2 takes the selected carrier, so leaving without one is blocked here.
            if (viewModel.SelectedCarrier == null)
            {
                await DisplayAlert("Fout", "Selecteer eerst een haspel.", "Ok");
                return;
            }
            await Navigation.PushAsync(new ReturnsStep2Page(viewModel.SelectedCarrier));
        }
    }
}

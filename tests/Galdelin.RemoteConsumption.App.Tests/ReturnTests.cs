/*
 * Runs the return flow across three pages. On the first page a carrier is chosen by picker, scan
 * or id. On the second, an address is typed or looked up from the device location and sent. The
 * third lists returned carriers. The tests steer outside inputs through the
 * `GALDELIN_DEVICE_LOCATION` and `GALDELIN_PLACES_FILE` environment variables. Tests that set them
 * call `Reset` in `finally`, which also clears `GALDELIN_SCANNER_FRAME`. `MarkReturned` and
 * clearing `Store.Tokens` change backend state directly under the store lock, to set up returned
 * carriers or a failing request.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Galdelin.RemoteConsumption.App.Core.Pages.MainPages;
using Galdelin.RemoteConsumption.App.Core.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.RemoteConsumption.App.Tests
{
    public class ReturnTests
    {
        /// <summary>
        /// This is the name of the carrier picker on the returns page.
        /// </summary>
        private const string PickerName = "SylevexTagPicker";
        /// <summary>
        /// The entries are listed in the same order as the required-field messages checked in
        /// `AddressFormRulesAndBackendFailure`.
        /// </summary>
        private static readonly string[] Fields = { "entryStreet", "entryHouseNumber", "entryZipCode", "entryCity" };

        [Fact]
        public void ReturnByPickingSendsTypedAddressAndShowsOverview()
        {
            using (var s = new Session())
            {
                var vm = OpenReturns(s);
                // Picker index 1 is carrier 2, which is also `Store.Carriers[1]`, as the next
                // assertion confirms.
                s.Phone.Run(() => s.Find<Picker>(PickerName).SelectedIndex = 1);
                var stored = s.Store.Carriers[1];
                Assert.Equal(2, s.Phone.Run(() => vm.SelectedCarrier.Id));
                var texts = s.Phone.Run(() => Session.Descendants(s.Page).OfType<Label>().Select(l => l.Text).ToList());
                Assert.Contains(stored.StockDescription, texts);
                Assert.Contains(s.Phone.Run(() => vm.SelectedCarrier.ConsumptionState), texts);
                // This `ProgressBar` is the Xamarin.Forms one. It shows the part left, compared to
                // three decimals after converting the decimal ratio to double.
                Assert.Equal((double)((stored.TotalAmount - stored.ConsumptionAmount) / stored.TotalAmount), s.Find<ProgressBar>("ProgressBar").Progress, 3);

                s.Click("Volgende");
                s.WaitFor<ReturnsStep2Page>();
                s.Click("Handmating een adres opgeven.");
                s.Type("entryStreet", "Kade");
                s.Type("entryHouseNumber", "7a");
                s.Type("entryZipCode", "1011 AB");
                s.Type("entryCity", "Amsterdam");
                // The typed fields are sent without a country, yet the stored collection address
                // gets "Nederland".
                s.Click("Stuur retour");

                var main = (TabbedPage)s.Phone.App.MainPage;
                Assert.True(s.Phone.WaitUntil(() => main.CurrentPage.Title == "Overzicht"), "overview tab not shown");
                var a = stored.CollectionAddress;
                Assert.Equal(new[] { "Kade", "7a", "1011 AB", "Amsterdam", "Nederland" }, new[] { a.Street, a.HouseNumber, a.ZipCode, a.City, a.Country });
                // After sending, the "Retour" tab is back at its root page with only one page on
                // its stack.
                Assert.Equal(1, s.Phone.Run(() => main.Children.Single(p => p.Title == "Retour").Navigation.NavigationStack.Count));
            }
        }

        [Fact]
        public void ReturnByScanningFillsAddressFromCurrentLocation()
        {
            using (var s = new Session())
            {
                try
                {
                    OpenReturns(s);
                    Scan(s, "SN-1001");
                    Assert.True(s.Phone.WaitUntil(() => (s.Find<Picker>(PickerName).SelectedItem as Core.Models.CarrierModel)?.Id == 1));

                    s.Click("Volgende");
                    s.WaitFor<ReturnsStep2Page>();
                    // The location and places file are set only after step 2 is shown, just before
                    // tapping "Ik sta bij de haspel.".
                    Environment.SetEnvironmentVariable("GALDELIN_DEVICE_LOCATION", "52.0907,5.1214");
                    Environment.SetEnvironmentVariable("GALDELIN_PLACES_FILE", Session.PlacesFile);
                    s.Click("Ik sta bij de haspel.");
                    var page = (ReturnsStep2Page)s.Page;
                    Assert.True(s.Phone.WaitUntil(() => FormShown(page)));
                    var stored = s.Store.Carriers[0];
                    // The lookup of those coordinates is expected to fill the form with carrier
                    // 1's stored address.
                    var expected = new[] { stored.Address.Street, stored.Address.HouseNumber, stored.Address.ZipCode, stored.Address.City };
                    Assert.Equal(expected, Fields.Select(n => s.Find<Entry>(n).Text));

                    s.Click("Stuur retour");
                    // The send has finished once the address is stored and the page is no longer
                    // busy.
                    Assert.True(s.Phone.WaitUntil(() => stored.CollectionAddress != null && !page.IsBusy));
                    var a = stored.CollectionAddress;
                    Assert.Equal(expected, new[] { a.Street, a.HouseNumber, a.ZipCode, a.City });
                }
                finally
                {
                    // `Reset` runs even when an assertion fails, so these variables do not reach
                    // other tests.
                    Reset();
                }
            }
        }

        [Fact]
        public void ReturnedListShowsBackendReturnsAfterRefresh()
        {
            using (var s = new Session())
            {
                var page = OpenReturned(s);
                // Before any change, carrier 5 is the only returned carrier.
                Assert.True(s.Phone.WaitUntil(() => !page.IsBusy && Ids(page) == "5"));

                MarkReturned(s, 2);
                s.Toolbar("Refresh_White.png");
                Assert.True(s.Phone.WaitUntil(() => !page.IsBusy && Ids(page) == "3 5"));
                // `MarkReturned` copies the address, so the shown collection address equals the
                // carrier's own address text.
                Assert.Equal(s.Store.Carriers[2].Address.ToString(), s.Phone.Run(() => page.Models.Single(m => m.Id == 3).CollectionAddressText));
            }
        }

        [Fact]
        public void PickingRulesNoCarrierScanMissAndSelectById()
        {
            using (var s = new Session())
            {
                try
                {
                    var vm = OpenReturns(s);
                    s.Click("Volgende");
                    // Without a selection, "Volgende" alerts and the page stays on `ReturnsPage`.
                    s.WaitForAlert("Fout: Selecteer eerst een haspel.");
                    Assert.IsType<ReturnsPage>(s.Page);

                    // A scan matches a carrier's name as well as its serial number.
                    Scan(s, "Haspel 1003");
                    Assert.True(s.Phone.WaitUntil(() => vm.SelectedCarrier?.Id == 3));

                    // An unknown code gives exactly one alert and clears the earlier selection.
                    Scan(s, "SN-4040");
                    s.WaitForAlert("Scan: Geen resultaat gevonden.");
                    Assert.Single(s.Phone.Alerts, "Scan: Geen resultaat gevonden.");
                    Assert.Null(s.Phone.Run(() => vm.SelectedCarrier));

                    Assert.True(s.Phone.WaitUntil(() => s.Find<Picker>(PickerName).Items.Count == 4)); // the reload on reappearing
                    // `SelectCarrier` selects by carrier id, not by picker index.
                    s.Phone.Run(() => ((ReturnsPage)s.Page).SelectCarrier(4));
                    s.Click("Volgende");
                    s.WaitFor<ReturnsStep2Page>();
                    Assert.Equal(4, s.Phone.Run(() => ((ReturnsStep2Page)s.Page).CarrierModel.Id));
                }
                finally
                {
                    Reset();
                }
            }
        }

        [Fact]
        public void AddressFormRulesAndBackendFailure()
        {
            using (var s = new Session())
            {
                // With no device location set, tapping the location button neither opens the form
                // nor, going by the next steps, alerts.
                Environment.SetEnvironmentVariable("GALDELIN_DEVICE_LOCATION", null);
                OpenReturns(s);
                s.Phone.Run(() => ((ReturnsPage)s.Page).SelectCarrier(1));
                s.Click("Volgende");
                s.WaitFor<ReturnsStep2Page>();
                var page = (ReturnsStep2Page)s.Page;

                s.Click("Ik sta bij de haspel.");
                Assert.False(s.Phone.Run(() => FormShown(page)));
                // "off" makes the location lookup fail with an error alert, and the form stays
                // hidden.
                Environment.SetEnvironmentVariable("GALDELIN_DEVICE_LOCATION", "off");
                s.Click("Ik sta bij de haspel.");
                s.WaitForAlert("Fout: Er is iets fout gegaan.");
                Environment.SetEnvironmentVariable("GALDELIN_DEVICE_LOCATION", null);
                Assert.False(s.Phone.Run(() => FormShown(page)));
                // The alerts are cleared under a lock on the list itself, so the following checks
                // start from an empty list.
                lock (s.Phone.Alerts)
                    s.Phone.Alerts.Clear();
                s.Click("Stuur retour");
                // With no address given, the send shows a validation message on the page instead
                // of an alert.
                Assert.Equal("Geef eerst een adres op.", Error(s, page));

                s.Click("Handmating een adres opgeven.");
                Assert.True(s.Phone.Run(() => FormShown(page)));
                Assert.Null(Error(s, page));
                // Opening the form clears the error, and every entry starts with null text.
                Assert.All(Fields, n => Assert.Null(s.Find<Entry>(n).Text));

                var messages = new[] { "De straat", "Het huisnummer", "De postcode", "De stad" };
                // Each send reports the first empty field in `Fields` order. Typing "x" into it
                // hides the message again, so the next send moves on to the next field.
                for (var i = 0; i < 4; i++)
                {
                    s.Click("Stuur retour");
                    Assert.Equal(messages[i] + " is verplicht.", Error(s, page));
                    s.Type(Fields[i], "x");
                    Assert.Null(Error(s, page));
                }

                // Clearing the tokens makes the send fail. The test then checks the alert, that
                // the page is not busy, that it stays open and that no address was stored.
                lock (s.Store)
                    s.Store.Tokens.Clear();
                s.Click("Stuur retour");
                s.WaitForAlert("Fout: Er is iets fout gegaan.");
                Assert.False(s.Phone.Run(() => page.IsBusy));
                Assert.Same(page, s.Page);
                Assert.Null(s.Store.Carriers[0].CollectionAddress);
            }
        }

        [Fact]
        public void ReturnedListSearchKeepsFilterOnRefreshAndFailedLoadAlerts()
        {
            using (var s = new Session())
            {
                // Carrier 3 is marked before the page opens, so the first load already shows 3 and
                // 5.
                MarkReturned(s, 2);
                var page = OpenReturned(s);
                Assert.True(s.Phone.WaitUntil(() => !page.IsBusy && Ids(page) == "3 5"));
                var search = s.Find<SearchBar>("SearchBar1");
                s.Phone.Run(() => { search.Text = "Rotterdam"; search.OnSearchButtonPressed(); });
                Assert.Equal("3", s.Phone.Run(() => Ids(page)));

                // After carrier 1 is returned and the list refreshed, the "Rotterdam" search still
                // filters the new list.
                MarkReturned(s, 0);
                s.Toolbar("Refresh_White.png");
                Assert.True(s.Phone.WaitUntil(() => !page.IsBusy));
                Assert.Equal("3", s.Phone.Run(() => Ids(page)));

                // Emptying the search text alone shows all three returned carriers, without
                // pressing search.
                s.Phone.Run(() => search.Text = "");
                Assert.Equal("1 3 5", s.Phone.Run(() => Ids(page)));

                // Clearing the tokens makes the refresh fail with an alert, and the page is no
                // longer busy afterwards.
                lock (s.Store)
                    s.Store.Tokens.Clear();
                s.Toolbar("Refresh_White.png");
                s.WaitForAlert("Fout: Kon haspels niet laden.");
                Assert.False(s.Phone.Run(() => page.IsBusy));
            }
        }

        private static ReturnViewModel OpenReturns(Session s)
        {
            s.LogIn("jdevries", "12345");
            s.Tab("Retour");
            s.WaitFor<ReturnsPage>();
            var vm = s.Phone.Run(() => (ReturnViewModel)s.Page.BindingContext);
            // The view model and the picker fill separately, so the helper waits until both hold
            // four carriers.
            Assert.True(s.Phone.WaitUntil(() => vm.Carriers?.Count == 4 && s.Find<Picker>(PickerName).Items.Count == 4));
            return vm;
        }

        private static ReturnsOverviewPage OpenReturned(Session s)
        {
            s.LogIn("jdevries", "12345");
            s.Tab("Retour Overzicht");
            s.WaitFor<ReturnsOverviewPage>();
            return s.Phone.Run(() => (ReturnsOverviewPage)s.Page);
        }

        /// <summary>Points the camera at the code, taps the scan button, waits for the scanner to close.</summary>
        private static void Scan(Session s, string code)
        {
            // As in the overview scan test, a change on the view model from any thread other than
            // the `Phone.Run` thread is recorded. The handler is removed once the scanner has
            // closed.
            var main = s.Phone.Run(() => Thread.CurrentThread);
            var vm = s.Phone.Run(() => (ReturnViewModel)s.Page.BindingContext);
            var offMain = false;
            PropertyChangedEventHandler check = (o, e) => offMain |= Thread.CurrentThread != main;
            vm.PropertyChanged += check;
            Session.PointCameraAt(code);
            // The main thread is busy while the camera reads several frames.
            s.Phone.Run(() =>
            {
                // The scan button is found by its image file, "Camera_White".
                Session.Descendants(s.Page).OfType<Button>().Single(b => (b.ImageSource as FileImageSource)?.File == "Camera_White").SendClicked();
                Thread.Sleep(350);
            });
            // The scanner counts as closed when no modal page is left and the returns page is on
            // top.
            Assert.True(s.Phone.WaitUntil(() => s.Phone.App.MainPage.Navigation.ModalStack.Count == 0 && s.Page is ReturnsPage), "scanner did not close");
            vm.PropertyChanged -= check;
            Assert.False(offMain, "the selection changed off the main thread");
        }

        /// <summary>
        /// The ids are sorted and joined with spaces, so the checks do not depend on list order:
        /// for example, "3 5".
        /// </summary>
        private static string Ids(ReturnsOverviewPage page) => string.Join(" ", page.Models.Select(m => m.Id).OrderBy(i => i));

        /// <summary>
        /// The form counts as shown when the parent of the street entry is visible.
        /// </summary>
        private static bool FormShown(ReturnsStep2Page page) => ((VisualElement)page.FindByName<Entry>("entryStreet").Parent).IsVisible;

        /// <summary>
        /// The result is null while the page hides its validation message.
        /// </summary>
        private static string Error(Session s, ReturnsStep2Page page) => s.Phone.Run(() => page.ShowValidationError ? page.ValidationError : null);

        private static void MarkReturned(Session s, int index)
        {
            lock (s.Store)
                s.Store.Carriers[index].CollectionAddress = s.Store.Carriers[index].Address;
        }

        private static void Reset()
        {
            // All three variables the return tests may set are cleared, whichever of them a test
            // used.
            foreach (var name in new[] { "GALDELIN_DEVICE_LOCATION", "GALDELIN_PLACES_FILE", "GALDELIN_SCANNER_FRAME" })
                Environment.SetEnvironmentVariable(name, null);
        }
    }
}

/*
 * Drives the overview tab after logging in and checks the carrier list it builds. The tests cover
 * free-text search, barcode scanning, ordering by consumption percentage, tab and item navigation,
 * refresh with its busy indicator, and the colour of each item's progress bar. `Open` logs in and
 * returns the overview page. `Ids` reads the ids in the order the page's `Models` currently holds
 * them, so every order check depends on that list. Page state is read and changed inside
 * `session.Phone.Run`, and asynchronous results are awaited with `WaitUntil`.
 */
using System.Linq;
using System.Threading;
using Galdelin.RemoteConsumption.App.Core.Controls;
using Galdelin.RemoteConsumption.App.Core.Pages;
using Galdelin.RemoteConsumption.App.Core.Pages.MainPages;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.RemoteConsumption.App.Tests
{
    public class OverviewTests
    {
        [Fact]
        public void SearchFiltersOnEachFieldAndClearingRestores()
        {
            using (var session = new Session())
            {
                var overview = Open(session);
                // Unfiltered, the list holds all four carriers in id order.
                Assert.Equal(new[] { 1, 2, 3, 4 }, Ids(session, overview));

                // Each search replaces the previous filter rather than narrowing it: the serial
                // search finds 2 right after the name search found only 3.
                Search(session, overview, "Haspel 1003");       // name
                Assert.Equal(new[] { 3 }, Ids(session, overview));
                Search(session, overview, "SN-1002");           // serial number
                Assert.Equal(new[] { 2 }, Ids(session, overview));
                Search(session, overview, "haspel 800");        // description
                Assert.Equal(new[] { 4 }, Ids(session, overview));
                Search(session, overview, "YMvK");              // stock description
                Assert.Equal(new[] { 1, 4 }, Ids(session, overview));
                Search(session, overview, "Rotterdam");         // address
                Assert.Equal(new[] { 3 }, Ids(session, overview));

                // Clearing the box restores the list without the search button.
                session.Phone.Run(() => overview.FindByName<SearchBar>("SearchBar1").Text = "");
                Assert.Equal(new[] { 1, 2, 3, 4 }, Ids(session, overview));
            }
        }

        [Fact]
        public void ScanningABarcodeFiltersTheListAndClosesTheScanner()
        {
            using (var session = new Session())
            {
                var overview = Open(session);
                // The thread that `Phone.Run` runs on is taken as the main thread, for the check
                // below.
                var main = session.Phone.Run(() => Thread.CurrentThread);
                var offMain = false;
                // `|=` keeps the flag set once any property change arrives on another thread.
                overview.PropertyChanged += (s, e) => offMain |= Thread.CurrentThread != main;
                // `PointCameraAt` sets the code the scanner will see once it is opened.
                Session.PointCameraAt("SN-1003");
                // The main thread is busy while the camera reads several frames.
                session.Phone.Run(() => { session.Toolbar("Camera_White"); Thread.Sleep(350); });
                // The scanner closes once: the overview is on top again, filtered on the decoded text
                // on the main thread.
                Assert.True(session.Phone.WaitUntil(() => session.Page == overview && overview.Models.Count == 1),
                    $"shown: {session.Page.GetType().Name}");
                Assert.Equal(new[] { 3 }, Ids(session, overview));
                // The decoded code is written into the search bar, not only applied as a filter.
                Assert.Equal("SN-1003", session.Phone.Run(() => overview.FindByName<SearchBar>("SearchBar1").Text));
                Assert.False(offMain, "the list changed off the main thread");
            }
        }

        [Fact]
        public void FilterOrdersTheOverviewByConsumptionPercentage()
        {
            using (var session = new Session())
            {
                var overview = Open(session);
                // Used part: 1: 20 %, 2: 93 %, 3: 80 %, 4: 0 %.
                Choose(session, "Oplopend");
                // The choice is stored in the application properties under
                // "verbruikpercentageFilter".
                Assert.Equal("Oplopend", session.Phone.Run(() => Application.Current.Properties["verbruikpercentageFilter"]));
                // Ascending by used part: 4 (0 %), 1 (20 %), 3 (80 %), 2 (93 %).
                Assert.Equal(new[] { 4, 1, 3, 2 }, Ids(session, overview));

                Choose(session, "Aflopend");
                Assert.Equal(new[] { 2, 3, 1, 4 }, Ids(session, overview));
                // A search on top of the order keeps the descending order and drops carrier 2.
                Search(session, overview, "Houten");
                Assert.Equal(new[] { 3, 1, 4 }, Ids(session, overview));

                // The page shows the stored choice again, and confirming keeps it.
                session.Toolbar("Filter");
                session.WaitFor<OverviewFilterPage>();
                Assert.Equal("Aflopend", session.Find<Picker>("verbruikPercentage").SelectedItem);
                session.Click("Wijzig");
                session.WaitFor<OverviewPage>();
                Assert.Equal(new[] { 3, 1, 4 }, Ids(session, overview));

                // Choosing "Geen" alone is not enough to get id order back; the search is also
                // cleared before checking.
                Choose(session, "Geen");
                Search(session, overview, "");
                Assert.Equal(new[] { 1, 2, 3, 4 }, Ids(session, overview));
            }
        }

        [Fact]
        public void TabsShowTheirPagesAndItemButtonsOpenMapConsumeAndReturn()
        {
            using (var session = new Session())
            {
                var overview = Open(session);
                // Each tab is a `NavigationPage`, written here as "Title:RootPageType" so the
                // order and root pages are checked together.
                var tabs = session.Phone.Run(() => ((MainPage)session.Phone.App.MainPage).Children
                    .Select(t => $"{t.Title}:{((NavigationPage)t).RootPage.GetType().Name}").ToArray());
                Assert.Equal(new[] { "Overzicht:OverviewPage", "Kaart:MapPage", "Retour:ReturnsPage",
                    "Retour Overzicht:ReturnsOverviewPage", "Instellingen:SettingsPage" }, tabs);

                session.Tab("Retour Overzicht");
                session.WaitFor<ReturnsOverviewPage>();
                // The returns overview loads on appearing, without a refresh, and holds a single
                // returned carrier.
                Assert.True(session.Phone.WaitUntil(() => !session.Page.IsBusy && Session.Descendants(session.Page)
                    .OfType<ItemsView>().Single().ItemsSource?.Cast<object>().Count() == 1), "returned carriers not loaded on appearing");
                session.Tab("Overzicht");

                var carrier2 = session.Phone.Run(() => overview.Models.Single(m => m.Id == 2));
                session.TapItem(carrier2, "Bekijk");
                session.WaitFor<MapPage>();
                // The map for carrier 2 is centred on its latitude, compared exactly as a double.
                Assert.True(session.Phone.WaitUntil(() => ((Xamarin.Forms.Maps.Map)session.Page.FindByName("MapControl")).VisibleRegion.Center.Latitude == 52.3702));

                session.Tab("Overzicht");
                session.TapItem(carrier2, "Verbruik");
                session.WaitFor<ConsumePage>();
                // The consume page receives the same model instance as the overview item.
                Assert.Same(carrier2, session.Phone.Run(() => ((ConsumePage)session.Page).Model));

                // The consume page is popped first, so the "Retour" tap below is made from the
                // overview.
                session.Phone.Run(() => overview.Navigation.PopAsync());
                session.WaitFor<OverviewPage>();
                session.TapItem(carrier2, "Retour");
                session.WaitFor<ReturnsStep2Page>();
                // The "Retour" item opens step 2 of the return flow with the same model instance.
                Assert.Same(carrier2, session.Phone.Run(() => ((ReturnsStep2Page)session.Page).CarrierModel));
            }
        }

        [Fact]
        public void RefreshReloadsShowingTheBusyIndicatorAndADownBackendSaysSo()
        {
            using (var session = new Session())
            {
                var overview = Open(session);
                // The busy indicator is found among the overview's descendants and is hidden while
                // nothing loads.
                var busy = session.Phone.Run(() => Session.Descendants(overview).OfType<BusyIndicator>().Single());
                Assert.False(session.Phone.Run(() => busy.IsVisible));

                // Giving carrier 4 a collection address marks it as returned. The refresh tapped
                // inside the store lock still shows the busy indicator while the lock is held.
                lock (session.Store)
                {
                    session.Store.Carriers.Single(c => c.Id == 4).CollectionAddress = new Api.Address { Street = "Damrak" };
                    session.Toolbar("Refresh_White");
                    Assert.True(session.Phone.Run(() => busy.IsVisible));
                }
                // Once the lock is released, the reload finishes and carrier 4 has left the list.
                Assert.True(session.Phone.WaitUntil(() => !busy.IsVisible && overview.Models.Count == 3));

                // With the backend stopped, the refresh alerts, hides the indicator and keeps the
                // three carriers from the last good load.
                session.Backend.StopAsync().Wait();
                session.Toolbar("Refresh_White");
                session.WaitForAlert("Fout: Kon haspels niet laden.");
                Assert.True(session.Phone.WaitUntil(() => !busy.IsVisible));
                Assert.Equal(new[] { 1, 2, 3 }, Ids(session, overview));
            }
        }

        [Fact]
        public void ItemProgressBarTakesTheColourOfItsBand()
        {
            using (var session = new Session())
            {
                lock (session.Store)
                {
                    session.Store.Carriers.Single(c => c.Id == 1).ConsumptionAmount = 350; // 0.3 left: much
                    session.Store.Carriers.Single(c => c.Id == 4).ConsumptionAmount = 180; // 0.1 left: medium
                }
                var overview = Open(session);
                var bars = session.Phone.Run(() => overview.Models.Select(model =>
                {
                    // A fresh item view is built from the template and bound to each model, so
                    // each bar's value and colour come from the template's own bindings.
                    var view = (View)Session.Descendants(overview).OfType<ItemsView>().Single().ItemTemplate.CreateContent();
                    view.BindingContext = model;
                    var bar = Session.Descendants(view).OfType<Galdelin.RemoteConsumption.App.Core.Controls.ProgressBar>().Single();
                    return (bar.Progress, bar.ProgressColor.ToHex());
                }).ToArray());

                // `Progress` is the part left: 150/500, 20/300, 0.2 and 20/200. The checks place
                // band limits between 20/300 and 0.1, and between 0.2 and 0.3, without fixing them
                // more exactly.
                Assert.Equal(new[] { (0.3, "#FF28A745"), (20 / 300d, "#FFDC3545"), (0.2, "#FFFFC107"), (0.1, "#FFFFC107") }, bars);
            }
        }

        private static OverviewPage Open(Session session)
        {
            // After login the current page is expected to be the overview, so the cast must
            // succeed.
            session.LogIn("jdevries", "12345");
            return (OverviewPage)session.Page;
        }

        /// <summary>
        /// The ids are returned in the page's current order, not sorted.
        /// </summary>
        private static int[] Ids(Session session, OverviewPage overview) => session.Phone.Run(() => overview.Models.Select(m => m.Id).ToArray());

        /// <summary>Types the text into the search bar and presses its search button.</summary>
        private static void Search(Session session, OverviewPage overview, string text) => session.Phone.Run(() =>
        {
            var bar = overview.FindByName<SearchBar>("SearchBar1");
            bar.Text = text;
            bar.OnSearchButtonPressed();
        });

        /// <summary>Opens the filter page from the overview, picks the order and confirms it.</summary>
        private static void Choose(Session session, string order)
        {
            session.Toolbar("Filter");
            session.WaitFor<OverviewFilterPage>();
            session.Phone.Run(() =>
            {
                var picker = session.Page.FindByName<Picker>("verbruikPercentage");
                // The option is chosen by its text. If the text is not in the list, `IndexOf`
                // gives -1, which leaves the picker with no selection.
                picker.SelectedIndex = picker.Items.IndexOf(order);
            });
            session.Click("Wijzig");
            // "Wijzig" confirms the choice and returns to the overview.
            session.WaitFor<OverviewPage>();
        }
    }
}

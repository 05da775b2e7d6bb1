/*
 * Tests the login screens end to end: each test opens a Session, types into entries and taps
 * buttons through it, then checks the page shown, the text of ErrorBox_Label and what the
 * backend's Store recorded. Anything that happens after a tap is awaited with Phone.WaitUntil,
 * which re-checks a condition on the app's main thread every 20 ms and returns false after 10
 * seconds, so a broken flow fails an assert instead of hanging. Backend addresses are the static
 * ApiClient.DevBaseAddress and ProdBaseAddress, so the tests that point them at another backend
 * change them for the whole process.
 */
using System;
using System.Linq;
using Galdelin.Api;
using Galdelin.Host;
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Enums;
using Galdelin.RemoteConsumption.App.Core.Pages;
using Galdelin.RemoteConsumption.App.Core.Pages.MainPages;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.RemoteConsumption.App.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginOpensMainScreenAndNextStartAsksOnlyThePin()
        {
            using (var session = new Session())
            {
                session.LogIn("jdevries", "12345");
                // Username is static on Core.App, so it is read through Run on the main thread,
                // where the app sets it.
                Assert.Equal("jdevries", session.Phone.Run(() => Core.App.Username));

                // Sleep waits for the app to save its properties to the session's file, and the
                // second Phone.Start points PropertiesStore at that same file, so the new app
                // starts from what the first one saved.
                session.Phone.Sleep();
                // The first Phone is not stopped; the new one becomes current for alerts and
                // shares the same static main thread.
                var next = Phone.Start(session.PropertiesFile);
                Assert.True(next.WaitUntil(() => next.CurrentPage is LoginPinPage));
                Assert.Equal("jdevries", next.Run(() => next.CurrentPage.FindByName<Label>("usernameLabel").Text));
            }
        }

        [Fact]
        public void PinLoginOpensMainScreen()
        {
            using (var session = new Session("jdevries"))
            {
                session.Type("passwordEntry", "12345");
                session.Click("Login");
                session.WaitFor<OverviewPage>();
                // Reaching OverviewPage is not enough, because its models arrive afterwards, so
                // the count is polled until it reaches four.
                Assert.True(session.Phone.WaitUntil(() => ((OverviewPage)session.Page).Models.Count == 4));
            }
        }

        [Fact]
        public void ForgotPinSendsResetRequestThenBackAndOtherUserForgetsName()
        {
            using (var session = new Session("jdevries"))
            {
                session.Click("Pincode vergeten?");
                session.WaitFor<ForgotPinPage>();
                session.Type("usernamePinForgotEntry", "jdevries");
                session.Click("Nieuwe pin opvragen");
                // The request reaches the backend after the tap returns, so the Store is polled
                // rather than checked once.
                Assert.True(session.Phone.WaitUntil(() => session.Store.PinResetRequests.Contains("jdevries")));
                Assert.True(session.Find<Frame>("PinLinkSend").IsVisible);

                session.Click("Terug");
                session.WaitFor<LoginPinPage>();
                Assert.Equal("jdevries", session.Find<Label>("usernameLabel").Text);

                // Switching user has to clear Core.App.Username as well as open LoginPage, as the
                // assert below checks.
                session.Click("Andere gebruiker");
                session.WaitFor<LoginPage>();
                Assert.Null(session.Phone.Run(() => Core.App.Username));
            }
        }

        [Fact]
        public void LogOutOpensPinLogin()
        {
            using (var session = new Session())
            {
                session.LogIn("jdevries", "12345");
                session.Tab("Instellingen");
                session.Click("Uitloggen");
                session.WaitFor<LoginPinPage>();
                Assert.Equal("jdevries", session.Find<Label>("usernameLabel").Text);
            }
        }

        [Fact]
        public void LoginRefusesEmptyFieldsWrongPinAndInactiveUser()
        {
            using (var session = new Session())
            {
                // Login is tapped with both fields empty, then the PIN entry is completed with
                // only the PIN filled; each must show the empty-field message without starting a
                // login.
                session.Click("Login");
                AssertRefusedAtOnce(session);
                session.Type("passwordEntry", "12345");
                // Typing into a field hides the error box again.
                Assert.False(session.Find<Grid>("ErrorBox").IsVisible);
                // SendCompleted raises the entry's Completed event as the keyboard's return key
                // would, and it is called on the main thread through Run.
                session.Phone.Run(() => session.Find<Entry>("passwordEntry").SendCompleted());
                AssertRefusedAtOnce(session);

                session.Type("usernameEntry", "jdevries");
                Assert.False(session.Find<Grid>("ErrorBox").IsVisible);
                // A wrong PIN must show its error and empty the PIN entry.
                session.Type("passwordEntry", "99999");
                session.Click("Login");
                AssertError(session, "Pincode is incorrect.");
                Assert.Equal("", session.Find<Entry>("passwordEntry").Text);

                // An inactive user is refused: the app stays on LoginPage and no username is kept.
                session.Type("usernameEntry", "pbakker");
                session.Type("passwordEntry", "11111");
                session.Phone.Run(() => session.Find<Entry>("passwordEntry").SendCompleted());
                AssertError(session, "Gebruiker is inactief.");
                Assert.IsType<LoginPage>(session.Page);
                Assert.Null(session.Phone.Run(() => Core.App.Username));

                // The last attempt gets an answer to the login call but finds the network gone for
                // the next call, and must show the generic error and stay on LoginPage.
                session.Type("passwordEntry", "11111");
                LogInThenNetworkDrops(session);
                AssertError(session, "Er is iets fout gegaan.");
                Assert.IsType<LoginPage>(session.Page);
            }
        }

        [Fact]
        public void PinLoginRefusesEmptyAndWrongPinAndInactiveUser()
        {
            using (var session = new Session("pbakker"))
            {
                // The same refusals on the PIN login page, where only the PIN is typed; after each
                // one the app must stay on LoginPinPage.
                session.Phone.Run(() => session.Find<Entry>("passwordEntry").SendCompleted());
                AssertRefusedAtOnce(session);

                session.Type("passwordEntry", "99999");
                session.Click("Login");
                AssertError(session, "Pincode is incorrect.");
                Assert.Equal("", session.Find<Entry>("passwordEntry").Text);

                session.Type("passwordEntry", "11111");
                session.Click("Login");
                AssertError(session, "Gebruiker is inactief.");
                Assert.IsType<LoginPinPage>(session.Page);

                session.Type("passwordEntry", "11111");
                LogInThenNetworkDrops(session);
                AssertError(session, "Er is iets fout gegaan.");
                Assert.IsType<LoginPinPage>(session.Page);
            }
        }

        [Fact]
        public void WavinAppUserIsServedByDevBackendAnyoneElseByProd()
        {
            using (var session = new Session())
            {
                // The inactive user is served by Prod, so its token lands in the session's Store
                // and the Dev backend gets none.
                WithDevBackend(session, dev =>
                {
                    session.Type("usernameEntry", "pbakker");
                    session.Type("passwordEntry", "11111");
                    session.Click("Login");
                    AssertError(session, "Gebruiker is inactief.");
                    Assert.Contains(session.Store.Tokens.Values, u => u.Username == "pbakker");
                    Assert.Empty(dev.Tokens);

                    // The other user must be served by Dev only: its token is in Dev's Store and
                    // not in Prod's.
                    session.LogIn("wavinappuser", "54321");
                    Assert.Contains(dev.Tokens.Values, u => u.Username == "wavinappuser");
                    Assert.DoesNotContain(session.Store.Tokens.Values, u => u.Username == "wavinappuser");
                });
            }

            using (var session = new Session("wavinappuser"))
            {
                // A fresh app process starts in Prod mode; the PIN login must pick Dev itself.
                session.Phone.Run(() => Core.App.Mode = AppMode.Prod);
                WithDevBackend(session, dev =>
                {
                    session.Type("passwordEntry", "54321");
                    session.Click("Login");
                    session.WaitFor<OverviewPage>();
                    // Waiting until the page is no longer busy, and not only for the models, lets
                    // the login's calls finish before the Stores are checked.
                    Assert.True(session.Phone.WaitUntil(() => !session.Page.IsBusy && ((OverviewPage)session.Page).Models.Count == 4));
                    Assert.Contains(dev.Tokens.Values, u => u.Username == "wavinappuser");
                    Assert.Empty(session.Store.Tokens);
                });
            }
        }

        /// <summary>Points the Dev address at a second backend for the action; Prod stays the session's.</summary>
        private static void WithDevBackend(Session session, Action<Store> action)
        {
            var dev = Session.StartBackend();
            try
            {
                ApiClient.DevBaseAddress = dev.Urls.First();
                action(dev.Services.GetRequiredService<Store>());
            }
            finally
            {
                // The backend is stopped even when the action's asserts fail, so none is left
                // running.
                dev.StopAsync().Wait();
            }
        }

        /// <summary>Taps Login; the backend answers the login, then the network is gone for the active check.</summary>
        private static void LogInThenNetworkDrops(Session session)
        {
            // A backend that is started and stopped at once leaves a URL with nothing behind it,
            // which serves as a network that is gone.
            var down = Session.StartBackend();
            down.StopAsync().Wait();
            // The tap and the switch of ProdBaseAddress both happen while the lock on
            // session.Store is held, so anything the backend does under that lock waits until
            // later calls already go to the stopped address.
            lock (session.Store)
            {
                session.Click("Login");
                ApiClient.ProdBaseAddress = down.Urls.First();
            }
        }

        /// <summary>The empty-field message shows at once, and no login is under way.</summary>
        private static void AssertRefusedAtOnce(Session session) => session.Phone.Run(() =>
        {
            // All three values are read in one Run on the main thread with no waiting, so the
            // message must already show and IsBusy must already be false when the tap returns.
            Assert.True(session.Page.FindByName<Grid>("ErrorBox").IsVisible);
            Assert.Equal("Vul een gebruikersnaam en wachtwoord in.", session.Page.FindByName<Label>("ErrorBox_Label").Text);
            Assert.False(session.Page.IsBusy);
        });

        /// <summary>
        /// Polls until the label holds the message and the page is not busy; on timeout, the
        /// failure text names the message that was shown instead.
        /// </summary>
        private static void AssertError(Session session, string message) =>
            Assert.True(session.Phone.WaitUntil(() => session.Page.FindByName<Label>("ErrorBox_Label").Text == message && !session.Page.IsBusy),
                $"no error '{message}'; shown: '{session.Find<Label>("ErrorBox_Label").Text}'");
    }
}

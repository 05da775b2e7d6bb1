/*
 * Drives the app through Session against the in-process backend. Each test logs in as jdevries
 * with pin 12345, opens the Instellingen tab and then edits either the user details or the pin.
 * The tests check both what the page shows and what the backend Store then holds. The private
 * helpers act inside Phone.Run, or wait through Phone.WaitUntil, to find pages, type keys and read
 * the busy indicator or error box.
 */
using System.Linq;
using Galdelin.Api;
using Galdelin.RemoteConsumption.App.Core.Controls;
using Galdelin.RemoteConsumption.App.Core.Pages;
using Galdelin.RemoteConsumption.App.Core.Pages.MainPages;
using Xamarin.Forms;
using Xunit;

namespace Galdelin.RemoteConsumption.App.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The order must match Stored. Shown and Stored are compared element by element, and
        /// edited[i] is typed into Fields[i].
        /// </summary>
        private static readonly string[] Fields = { "SPFirstName", "SPLastname", "SPEmail", "SPPhoneNumber", "SPStreet", "SPHouseNumber", "SPpostalCode", "SPCity", "SPCountry" };

        [Fact]
        public void UserDetailsAreShownAndSaved()
        {
            using (var session = new Session())
            {
                var user = session.Store.Users.Single(u => u.Username == "jdevries");
                session.LogIn("jdevries", "12345");
                session.Tab("Instellingen");
                OpenUserInfo(session);
                Assert.Equal(user.CompanyName, session.Find<Label>("SPCompanyName").Text);
                Assert.Equal(Stored(user), Shown(session));

                // Each stored value gets " 2" appended, so a first name "Jan" is typed as "Jan 2".
                var edited = Stored(user).Select(v => v + " 2").ToArray();
                for (var i = 0; i < Fields.Length; i++)
                    session.Type(Fields[i], edited[i]);
                session.Click("Opslaan");
                session.WaitFor<SettingsPage>();
                // The same user object is read again after the save, so the store must now hold
                // the typed values.
                Assert.Equal(edited, Stored(user));

                // Reopening the page reloads the details, so the edited values come back to the
                // form.
                OpenUserInfo(session);
                Assert.Equal(edited, Shown(session));
            }
        }

        [Fact]
        public void SavingUserDetailsShowsBusyThenTheBackendFailure()
        {
            using (var session = new Session())
            {
                session.LogIn("jdevries", "12345");
                session.Tab("Instellingen");
                OpenUserInfo(session);
                session.Type("SPFirstName", "Johan");
                // The tokens are cleared so the save runs without a login. Inside the lock, the
                // busy indicator must already show.
                lock (session.Store)
                {
                    session.Store.Tokens.Clear();
                    session.Click("Opslaan");
                    Assert.True(session.Phone.Run(() => Busy(session).IsVisible));
                }
                Assert.True(session.Phone.WaitUntil(() => Error(session) == "Niet ingelogd."));
                Assert.False(session.Phone.Run(() => Busy(session).IsVisible));
                Assert.IsType<SettingsUserInfoPage>(session.Page);
                // "Johan" was typed, but after the failure the store still holds "Jan".
                Assert.Equal("Jan", session.Store.Users.Single(u => u.Username == "jdevries").FirstName);
            }
        }

        [Fact]
        public void ChangedPinIsUsedAtTheNextLogin()
        {
            using (var session = new Session())
            {
                OpenChangePin(session, login: true);
                // The digits are the current pin 12345, the new pin 54321 and its repeat 54321,
                // typed one key at a time.
                Key(session, "12345" + "54321" + "54321");
                session.WaitFor<SettingsPage>();

                session.Click("Uitloggen");
                session.WaitFor<LoginPinPage>();
                session.Type("passwordEntry", "12345");
                session.Click("Login");
                // After the change, the old pin is refused.
                Assert.True(session.Phone.WaitUntil(() => Error(session) == "Pincode is incorrect."));
                session.Type("passwordEntry", "54321");
                session.Click("Login");
                session.WaitFor<OverviewPage>();
            }
        }

        [Fact]
        public void WrongPinChangeShowsItsMessageAndChangesNothing()
        {
            using (var session = new Session())
            {
                OpenChangePin(session, login: true);
                // The boxes are captured before typing so that the focus can later be compared by
                // reference.
                var boxes = session.Phone.Run(() => Session.Descendants(session.Page).OfType<Entry>().ToList());
                Key(session, "1");
                // One digit in the first box moves the focus to the second.
                Assert.Same(boxes[1], session.Phone.Focused);
                // This finishes 12345, then types a new pin 54321 whose repeat 54322 differs.
                Key(session, "2345" + "54321" + "54322");
                Assert.Equal("De nieuwe pincodes komen niet overeen.", Error(session));
                // Emptying the focused box replaces the mismatch message with the empty-field
                // message.
                session.Phone.Run(() => ((Entry)session.Phone.Focused).Text = "");
                Assert.Equal("Vul alle velden in.", Error(session));

                // This goes back to the settings page and opens the page anew, with empty boxes.
                OpenChangePin(session, login: false);
                Key(session, "12345" + "12345" + "12345");
                // The new pin equals the current one.
                Assert.Equal("De nieuwe pincode moet anders zijn dan de huidige.", Error(session));

                OpenChangePin(session, login: false);
                // A wrong current pin 99999 gets the generic error from the backend. The page
                // stays open and the stored pin stays 12345.
                Key(session, "99999" + "54321" + "54321");
                Assert.True(session.Phone.WaitUntil(() => Error(session) == "Er is iets fout gegaan."));
                Assert.IsType<SettingsChangePinPage>(session.Page);
                Assert.Equal("12345", session.Store.Users.Single(u => u.Username == "jdevries").Pin);
            }
        }

        /// <summary>Logs in and opens the page from the settings tab, or goes back to the settings page and opens it anew.</summary>
        private static void OpenChangePin(Session session, bool login)
        {
            // Without a login, the shown page must have been pushed on top of SettingsPage for the
            // pop to return there.
            if (login)
            {
                session.LogIn("jdevries", "12345");
                session.Tab("Instellingen");
            }
            else
                session.Phone.Run(() => session.Page.Navigation.PopAsync());
            session.Click("Pincode wijzigen");
            session.WaitFor<SettingsChangePinPage>();
        }

        private static void OpenUserInfo(Session session)
        {
            session.Click("Informatie wijzigen");
            session.WaitFor<SettingsUserInfoPage>();
            // The details load while the page is busy, so reading before then could see empty
            // entries.
            Assert.True(session.Phone.WaitUntil(() => !session.Page.IsBusy));
        }

        /// <summary>Types the digits one by one into the box that has the focus, as the keyboard does.</summary>
        private static void Key(Session session, string digits)
        {
            // Each key replaces the whole text of whichever box has the focus now, so focus moves
            // between keys are followed.
            foreach (var digit in digits)
                session.Phone.Run(() => ((Entry)session.Phone.Focused).Text = digit.ToString());
        }

        private static string[] Shown(Session session) => session.Phone.Run(() => Fields.Select(f => session.Page.FindByName<Entry>(f).Text).ToArray());

        private static string[] Stored(User u) => new[] { u.FirstName, u.LastName, u.Email, u.PhoneNumber, u.Address.Street, u.Address.HouseNumber, u.Address.ZipCode, u.Address.City, u.Address.Country };

        /// <summary>
        /// Single requires exactly one BusyIndicator on the page.
        /// </summary>
        private static BusyIndicator Busy(Session session) => Session.Descendants(session.Page).OfType<BusyIndicator>().Single();

        /// <summary>The text of the shown error box (a visible grid of a box and a label), or null.</summary>
        private static string Error(Session session) => session.Phone.Run(() => Session.Descendants(session.Page).OfType<Label>()
            .SingleOrDefault(l => l.Parent is Grid g && g.IsVisible && g.Children[0] is BoxView)?.Text);
    }
}

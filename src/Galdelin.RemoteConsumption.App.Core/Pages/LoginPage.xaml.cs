using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            usernameEntry.Completed += (s, e) =>
            {
                passwordEntry.Focus();
            };
            passwordEntry.Completed += (s, e) =>
            {
                // Pressing enter in the PIN field checks the fields as the login button does.
                TryLogin();
            };
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so returning to this page refocuses the user name.
            usernameEntry.Focus();
        }

        void OnLoginButtonClicked(object sender, EventArgs e)
        {
            TryLogin();
        }

        void EntryFocussed(object sender, EventArgs e)
        {
            // Focusing either entry hides the error box and clears its text.
            ThrowUiError(false);
        }

        private void TryLogin()
        {
            // Validate if username and password are filled in
            if (string.IsNullOrWhiteSpace(usernameEntry.Text) || string.IsNullOrWhiteSpace(passwordEntry.Text))
            {
                ThrowUiError(true, "Vul een gebruikersnaam en wachtwoord in.");
                return;
            }

            DoLogin();
        }

        private void ThrowUiError(bool showError, string errorMessage = "")
        {
            // Show the error box
            ErrorBox.IsVisible = showError;

            // Update error message
            ErrorBox_Label.Text = errorMessage;
        }

        /// <summary>
        /// The PIN field is cleared on every outcome, success included. IsBusy is reset after all
        /// three branches and after a failed active check.
        /// </summary>
        private async void DoLogin()
        {
            // Create user out of data
            UserModel user = new UserModel
            {
                Username = usernameEntry.Text,
                Password = passwordEntry.Text
            };

            // The page's IsBusy drives the BusyIndicator through the x:Reference binding in the
            // XAML.
            IsBusy = true;

            try
            {
                // Do login
                if (!await AreCredentialsCorrect(user))
                {
                    // Credentials are incorrect
                    ThrowUiError(true, "Pincode is incorrect.");
                }
                else if (!await ApiClient.IsAllowed())
                {
                    // User is inactive
                    ThrowUiError(true, "Gebruiker is inactief.");
                }
                else
                {
                    // Finish loader
                    IsBusy = false;
                
                    // Credentials are correct, go to the main screen
                    usernameEntry.Unfocus();
                    passwordEntry.Unfocus();

                    // The user name is stored only after both the login and the active check succeed.
                    App.Username = user.Username;
                    App.GotoMainScreen();
                }
            }
            catch
            {
                // The active check failed, by the network or the server.
                ThrowUiError(true, "Er is iets fout gegaan.");
            }

            // Finish loader
            IsBusy = false;

            // Empty the password
            passwordEntry.Text = string.Empty;
        }

        private async Task<bool> AreCredentialsCorrect(UserModel user)
        {
            try
            {
                // The app mode is set from the user name before the backend login. An exception
                // from either call counts as wrong credentials.
                App.SetAppMode(user.Username);
                await ApiClient.Login(user, false);
                return true;
            }
            catch
            {
                // Every failure, not only a rejected PIN, ends here and shows "Pincode is
                // incorrect."
                return false;
            }
        }
    }
}

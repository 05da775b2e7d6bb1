/*
 * Logs in the remembered user in two steps, the login and then the active check. Each step has its
 * own try, so a failure in either shows its own message. IsBusy stays raised across both steps,
 * and the entry is cleared afterwards in every outcome. Pressing Enter in the entry runs the same
 * handler as the login button.
 */
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages
{
    /// <summary>
    /// The login of the remembered user: only the PIN is typed. It takes the same ApiClient.Login and
    /// IsAllowed path as LoginPage, with the same messages.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPinPage : ContentPage
    {
        public LoginPinPage()
        {
            InitializeComponent();
            usernameLabel.Text = App.Username;
            passwordEntry.Completed += (s, e) => OnLoginButtonClicked(s, e);
        }

        protected override void OnAppearing()
        {
            // Focus returns to the PIN entry each time the page appears.
            passwordEntry.Focus();
        }

        private void EntryFocussed(object sender, EventArgs e)
        {
            // Focusing the entry hides any earlier error and clears its text.
            ThrowUiError(false);
        }

        private void ThrowUiError(bool showError, string errorMessage = "")
        {
            ErrorBox.IsVisible = showError;
            ErrorBox_Label.Text = errorMessage;
        }

        private async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            // Input that is empty or only whitespace never reaches the backend.
            if (string.IsNullOrWhiteSpace(passwordEntry.Text))
            {
                ThrowUiError(true, "Vul een gebruikersnaam en wachtwoord in.");
                return;
            }

            IsBusy = true;
            try
            {
                // Runs before Login, so whatever it sets is in place when ApiClient builds the
                // login request.
                App.SetAppMode(App.Username);
                await ApiClient.Login(new UserModel { Password = passwordEntry.Text }, true);
            }
            catch
            {
                // Any exception, whether from a wrong PIN or from a network failure, gives this
                // message.
                ThrowUiError(true, "Pincode is incorrect.");
                IsBusy = false;
                passwordEntry.Text = string.Empty;
                return;
            }

            try
            {
                // If the user is inactive, the page stays open while the token that Login stored
                // is kept.
                if (!await ApiClient.IsAllowed())
                {
                    ThrowUiError(true, "Gebruiker is inactief.");
                }
                else
                {
                    passwordEntry.Unfocus();
                    App.GotoMainScreen();
                }
            }
            catch
            {
                ThrowUiError(true, "Er is iets fout gegaan.");
            }

            // Also reached after a successful switch to the main screen, so the entry is emptied
            // in that case too.
            IsBusy = false;
            passwordEntry.Text = string.Empty;
        }

        private void OnForgotPinClicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new ForgotPinPage
            {
                BackgroundColor = Color.FromHex("#244B90")
            };
        }

        private void OnOtherUserClicked(object sender, EventArgs e)
        {
            // Forgets the remembered name, so the next start opens the full login too.
            App.Username = null;
            App.GotoLoginScreen();
        }
    }
}

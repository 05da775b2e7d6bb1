using System;

using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.CustomRenders;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPinPage : ContentPage
    {
        public ForgotPinPage()
        {
            InitializeComponent();
            BindingContext = this;
        }

        public string UsernamePinForgot { get; set; }

        /// <summary>
        /// Sends the name as a PIN reset request to the backend that the name belongs to. The page
        /// shows "Link is verzonden" whatever the answer, so a failed request is not reported.
        /// </summary>
        public Command SubmitPinCommand => new Command(async () =>
        {
            try
            {
                App.SetAppMode(UsernamePinForgot);
                await ApiClient.RequestPinReset(UsernamePinForgot);
            }
            catch
            {
            }
        });

        protected override void OnAppearing()
        {
            base.OnAppearing();
            usernamePinForgotEntry.Focus();
        }

        private void OnSendNewPinButtonClicked(object sender, EventArgs e)
        {
            // Shown on every click whatever SubmitPinCommand does, and never hidden again while
            // this page lives.
            PinLinkSend.IsVisible = true;
        }

        private void OnBackToLoginPinClicked(object sender, EventArgs e)
        {
            // Replaces the root page rather than popping, so this page leaves the navigation
            // history.
            Application.Current.MainPage = new LoginPinPage();
        }
    }
}

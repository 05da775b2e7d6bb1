using System;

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
        }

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

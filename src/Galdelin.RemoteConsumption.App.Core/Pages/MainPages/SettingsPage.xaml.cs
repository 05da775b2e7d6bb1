/*
 * Settings screen whose buttons push user-info or PIN-change pages onto the current navigation
 * stack, or hand logout to App.
 */
using System;
using Galdelin.RemoteConsumption.App.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
        
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {

        public SettingsPage()
        {
            // Builds the controls declared in the page's XAML, so it runs before any handler can
            // fire.
            InitializeComponent();
        }

        #region Button event handlers
        private void ChangeUserInfoButton_ClickedHandler(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns before the pushed page
            // appears.
            Navigation.PushAsync(new SettingsUserInfoPage());
        }
        private void ChangeUserSettingsButton_ClickedHandler(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsUserInfoPage());
        }
        private void ChangePinButton_ClickedHandler(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsChangePinPage());
        }
        private void LogoutButton_ClickedHandler(object sender, EventArgs e)
        {
            // Logout goes through the static App method instead of Navigation.
            App.GotoLoginPinScreen();
        }
        #endregion
    }
}

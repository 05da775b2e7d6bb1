/*
 * Loads the logged-in user's profile from the API into the page's fields each time the page
 * appears, and sends the edited fields back when Save is clicked. Both paths go through Run, which
 * sets IsBusy, hides the error box, and shows any exception's message instead of letting it
 * propagate. Saving sends no company name.
 */
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsUserInfoPage : ContentPage
    {
        public SettingsUserInfoPage()
        {
            // Builds the XAML tree; named controls such as SPFirstName stay null until this runs.
            InitializeComponent();
        }

        /// <summary>
        /// Fills the company label and the fields with the logged-in user's details.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Run(async () =>
            {
                // This runs on every appearance, so coming back to the page fetches again and
                // overwrites any unsaved edits.
                var user = await ApiClient.GetUserInfo();
                // A user with no address gets a new AddressModel, so the address fields take its
                // values and nothing dereferences null.
                var address = user.Address ?? new AddressModel();
                SPCompanyName.Text = user.CompanyName;
                SPFirstName.Text = user.FirstName;
                SPLastname.Text = user.LastName;
                SPEmail.Text = user.Email;
                SPPhoneNumber.Text = user.PhoneNumber;
                SPStreet.Text = address.Street;
                SPHouseNumber.Text = address.HouseNumber;
                SPpostalCode.Text = address.ZipCode;
                SPCity.Text = address.City;
                SPCountry.Text = address.Country;
            });
        }

        private async void SaveButton_ClickedHandler(object sender, EventArgs e)
        {
            await Run(async () =>
            {
                // CompanyName is left unset, so what is sent for it depends on UserInfoModel's own
                // default.
                await ApiClient.SaveUserInfo(new UserInfoModel
                {
                    FirstName = SPFirstName.Text,
                    LastName = SPLastname.Text,
                    Email = SPEmail.Text,
                    PhoneNumber = SPPhoneNumber.Text,
                    Address = new AddressModel
                    {
                        Street = SPStreet.Text,
                        HouseNumber = SPHouseNumber.Text,
                        ZipCode = SPpostalCode.Text,
                        City = SPCity.Text,
                        Country = SPCountry.Text
                    }
                });
                // This is inside the same call, so the page closes only if SaveUserInfo succeeded;
                // on failure it stays open with the error shown.
                await Navigation.PopAsync();
            });
        }

        /// <summary>
        /// Runs a backend call with the busy indicator shown; a failure shows its message in the
        /// error box.
        /// </summary>
        private async Task Run(Func<Task> call)
        {
            try
            {
                IsBusy = true;
                // Hiding the box first clears the previous call's error before a new attempt.
                ErrorBox.IsVisible = false;
                await call();
            }
            catch (Exception ex)
            {
                ErrorBox_Label.Text = ex.Message;
                ErrorBox.IsVisible = true;
            }
            finally
            {
                // Runs on success and failure alike, so the busy state is always cleared.
                IsBusy = false;
            }
        }
    }
}

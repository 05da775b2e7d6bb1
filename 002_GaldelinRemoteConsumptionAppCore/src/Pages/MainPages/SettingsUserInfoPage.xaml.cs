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
    }
}

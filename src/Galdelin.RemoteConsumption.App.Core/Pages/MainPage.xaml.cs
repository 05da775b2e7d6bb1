using Galdelin.RemoteConsumption.App.Core.Pages.MainPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages
{
    /// <summary>
    /// The main screen: a tab for each main page, each in its own NavigationPage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        public void SwitchToMap(int carrierId)
        {
            ((MapPage)MapTab.RootPage).FocusOnCarrier(carrierId);
            CurrentPage = MapTab;
        }

        public void SwitchToOverview()
        {
            CurrentPage = OverviewTab;
        }
    }
}

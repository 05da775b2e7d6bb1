/*
 * Code-behind for a XAML resource dictionary; the constructor loads its compiled XAML content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            InitializeComponent();
        }
    }
}

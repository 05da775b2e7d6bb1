/*
 * Restores a saved consumption-percentage picker choice from the app's Properties dictionary,
 * tracks the picker's selection, and on button click stores it back under the same key before
 * popping the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OverviewFilterPage : ContentPage
    {
        public OverviewFilterPage()
        {
            InitializeComponent();

            if (Application.Current.Properties.ContainsKey("verbruikpercentageFilter"))
            {
                var pickerItemSelected = Application.Current.Properties["verbruikpercentageFilter"];
                // A stored value missing from the picker's items gives -1, which leaves the picker
                // unselected.
                var index = verbruikPercentage.Items.IndexOf(Convert.ToString(pickerItemSelected));
                verbruikPercentage.SelectedIndex = index;
            }
        }
        /// <summary>
        /// Stays null until the picker's selection changes, so saving without a selection stores
        /// null.
        /// </summary>
        private string verbruikpercentageFilter;
        private void VerbruikPercentage_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = sender as Picker;
            verbruikpercentageFilter = Convert.ToString(picker.SelectedItem);
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Application.Current.Properties["verbruikpercentageFilter"] = verbruikpercentageFilter;
            Navigation.PopAsync();
        }
    }
}

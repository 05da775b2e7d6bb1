/*
 * Loads returned carriers from the API once, keeps them as a master list, and shows either that
 * list or a filtered copy of it in the bound Models collection. OnAppearing triggers the first
 * load, and the toolbar refresh triggers every later load. Changing the search text filters again
 * only when the text is cleared or when SearchCommand runs, and filtering always works from the
 * master list.
 */
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnsOverviewPage : ContentPage
    {
        /// <summary>
        /// Holds the full result of the last successful load. It is never filtered, so each search
        /// starts from the complete set.
        /// </summary>
        private ObservableCollection<CarrierModel> _allModels = new ObservableCollection<CarrierModel>();
        private bool FirstLoad = true;
        public Command SearchCommand => new Command(Search);

        private string _searchValue;
        public string SearchValue
        {
            get
            {
                return _searchValue;
            }
            set
            {
                _searchValue = value;

                // Only empty text refreshes right away. Typed text waits for the search command,
                // and so does whitespace-only text, although RefreshData treats it as empty.
                if (string.IsNullOrEmpty(value))
                {
                    RefreshData();
                }

                OnPropertyChanged(nameof(SearchValue));
            }
        }

        private ObservableCollection<CarrierModel> _models = new ObservableCollection<CarrierModel>();
        public ObservableCollection<CarrierModel> Models
        {
            get
            {
                return _models;
            }
            set
            {
                _models = value;

                OnPropertyChanged(nameof(Models));
            }
        }

        public ReturnsOverviewPage()
        {
            InitializeComponent();
        }

        private void Search()
        {
            SearchBar1.Unfocus();
            RefreshData();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Skips loading while a load is in progress.
            if (IsBusy == true)
            {
                return;
            }

            if (FirstLoad == true)
            {
                await LoadData();
            }

            // Cleared even when the load failed, so later appearances do not retry. Only the
            // toolbar refresh loads again.
            FirstLoad = false;
        }

        private async Task LoadData()
        {
            try
            {
                IsBusy = true;

                // If this throws, _allModels and Models keep their previous contents.
                _allModels = await ApiClient.GetReturnedCarriers();

                RefreshData();
            }
            catch
            {
                await DisplayAlert("Fout", "Kon haspels niet laden.", "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void RefreshData()
        {
            if (string.IsNullOrWhiteSpace(SearchValue))
            {
                // Models becomes the same instance as _allModels, not a copy.
                Models = _allModels;
                return;
            }

            // Uses a case-sensitive ordinal match on any of five fields, and a null field counts
            // as no match. For example, searching "ab" matches Name "Xab" but not "AB".
            Models = new ObservableCollection<CarrierModel>(_allModels.Where(x =>
                    (string.IsNullOrWhiteSpace(SearchValue) ||
                        ((x.Name?.Contains(SearchValue) ?? false) ||
                        (x.SerialNumber?.Contains(SearchValue) ?? false) ||
                        (x.Description?.Contains(SearchValue) ?? false) ||
                        (x.StockDescription?.Contains(SearchValue) ?? false) ||
                        (x.CollectionAddressText?.Contains(SearchValue) ?? false)))));
        }

        private async void RefreshToolbarItem_ClickedHandler(object sender, EventArgs e)
        {
            await LoadData();
        }
    }
}

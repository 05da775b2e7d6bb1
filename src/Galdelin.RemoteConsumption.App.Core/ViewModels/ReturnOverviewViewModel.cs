/*
 * View model holding the list of returned carriers fetched through ApiClient; assigning
 * ReturnedCarriers calls NotifyPropertyChanged with its name so bound views can refresh.
 */
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Models;
using Galdelin.RemoteConsumption.App.Core.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Galdelin.RemoteConsumption.App.Core.ViewModels
{
    public class ReturnOverviewViewModel : ModelBase
    {
        private ObservableCollection<CarrierModel> _returnedCarriers { get; set; }
        public ObservableCollection<CarrierModel> ReturnedCarriers
        {
            get
            {
                return _returnedCarriers;
            }
            set
            {
                _returnedCarriers = value;
                NotifyPropertyChanged("ReturnedCarriers");
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it; ReturnedCarriers is replaced only when the fetch
        /// completes and keeps its previous value until then.
        /// </summary>
        public async void GetReturnedCarriers()
        {
            ReturnedCarriers = await ApiClient.GetReturnedCarriers();
        }
    }
}

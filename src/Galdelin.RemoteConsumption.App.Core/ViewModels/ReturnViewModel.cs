/*
 * View model for picking a carrier from a list fetched through ApiClient, either by a scanned
 * value or by id. Every path that changes the list or the selection ends by calling
 * ShowCarrierInformation, which keeps ShowCarrierInfo in step with whether SelectedCarrier is set.
 * Each property setter calls NotifyPropertyChanged with its property name.
 */
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Models;
using Galdelin.RemoteConsumption.App.Core.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Galdelin.RemoteConsumption.App.Core.ViewModels
{
    public class ReturnViewModel : ModelBase
    {
        private ObservableCollection<CarrierModel> _carriers { get; set; }
        public ObservableCollection<CarrierModel> Carriers
        {
            get
            {
                return _carriers;
            }
            set
            {
                _carriers = value;
                NotifyPropertyChanged("Carriers");
            }
        }

        private CarrierModel _selectedCarrier { get; set; }
        public CarrierModel SelectedCarrier
        {
            get
            {
                return _selectedCarrier;
            }
            set
            {
                _selectedCarrier = value;
                NotifyPropertyChanged("SelectedCarrier");
            }
        }
        private bool _showCarrierInfo { get; set; }
        public bool ShowCarrierInfo
        {
            get
            {
                return _showCarrierInfo;
            }
            set
            {
                _showCarrierInfo = value;
                NotifyPropertyChanged("ShowCarrierInfo");
            }
        }

        /// <summary>
        /// After the fetch, ShowCarrierInfo is recomputed, but the current selection is kept even
        /// if that carrier is not in the new list.
        /// </summary>
        public async void GetCarriers()
        {
            Carriers = await ApiClient.GetCarriers();
            ShowCarrierInformation();
        }

        public void SetSelectedCarrier(string scannedValue)
        {
            // Barcode matches rank above name-only matches, because true sorts after false and the
            // order is descending. For a scanned "X1", a carrier with Barcode "X1" wins over one
            // named "X1". Ties keep list order, and no match leaves SelectedCarrier null.
            SelectedCarrier = Carriers
                .Where(x => x.Name == scannedValue || x.Barcode == scannedValue)
                .OrderByDescending(x => x.Barcode == scannedValue)
                .ThenByDescending(x => x.Name == scannedValue)
                .FirstOrDefault();
            ShowCarrierInformation();
        }

        public void SetSelectedCarrierById(int carrierId)
        {
            // Picks the first carrier with that id; an unknown id clears the selection and hides
            // the info.
            SelectedCarrier = Carriers.FirstOrDefault(x => x.Id == carrierId);
            ShowCarrierInformation();
        }

        public void ResetSelectedCarrier()
        {
            SelectedCarrier = null;
            ShowCarrierInformation();
        }

        /// <summary>
        /// Shows the info panel while a carrier is selected and hides it otherwise.
        /// </summary>
        public void ShowCarrierInformation()
        {
            ShowCarrierInfo = SelectedCarrier != null;
        }
    }
}

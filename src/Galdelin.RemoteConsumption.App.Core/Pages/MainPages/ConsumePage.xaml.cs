/*
 * Lets the user enter an amount to consume from a carrier, shows the remaining amount and progress
 * as they type, saves the consumption through ApiClient, and can undo the previous consumption.
 * The constructor sets Model, starts loading undo info without awaiting it, and then builds the
 * controls. Because that load can finish before or after InitializeComponent, both the UndoModel
 * setter and the constructor set the undo toolbar item's enabled state. Save and Undo set IsBusy
 * during their API calls and pop back to the root page on success.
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
    public partial class ConsumePage : ContentPage
    {
        private CarrierModel _model;
        private CanUndoConsumptionModel _undoModel;
        private decimal _consumeAmount;

        public CarrierModel Model
        {
            get => _model;
            set
            {
                _model = value;
                OnPropertyChanged(nameof(Model));
                // The other computed properties read Model, so bindings to them are notified
                // whenever it changes.
                OnPropertyChanged(nameof(ConsumptionProgress));
                OnPropertyChanged(nameof(AvailableAmount));
                OnPropertyChanged(nameof(AvailableAmountText));
            }
        }

        public CanUndoConsumptionModel UndoModel
        {
            get => _undoModel;
            set
            {
                _undoModel = value;
                // A toolbar item's IsEnabled only passes its own value to a binding, so it is set
                // here, once InitializeComponent has created it.
                if (UndoToolbarItem != null)
                    UndoToolbarItem.IsEnabled = value?.CanUndo == true;
                OnPropertyChanged(nameof(UndoModel));
                OnPropertyChanged(nameof(PreviousConsumptionText));
                OnPropertyChanged(nameof(PreviousConsumptionByText));
            }
        }

        /// <summary>
        /// This is the fraction left after the saved and pending consumption. For example, with
        /// total 100, consumed 30 and pending 20, (100 - 50) / 100 gives 0.5. Without a current
        /// consumption it is 0.
        /// </summary>
        public double ConsumptionProgress => Model?.CurrentConsumption != null ? (double)((Model.CurrentConsumption.TotalAmount - (Model.CurrentConsumption.ConsumptionAmount + ConsumeAmount)) / Model.CurrentConsumption.TotalAmount) : 0;

        /// <summary>
        /// This can go negative when the pending amount exceeds what is available. For example,
        /// 12.5 available minus 15 pending gives -2.5, which the entry shows in red.
        /// </summary>
        public decimal AvailableAmount => Model == null ? decimal.Zero : Model.AvailableAmount - ConsumeAmount;

        public string AvailableAmountText => $"Resterend: {AvailableAmount:0.0}m";

        public string PreviousConsumptionText => $"Vorig verbruik: {UndoModel?.Amount ?? decimal.Zero:0.0}m";

        public string PreviousConsumptionByText => $"Door {UndoModel?.CreatedBy}, op {UndoModel?.CreatedOn:dd MMM, HH:mm}.";

        public decimal ConsumeAmount
        {
            get => _consumeAmount;
            set
            {
                // Changing the pending amount updates the remaining figures through bindings.
                _consumeAmount = value;
                OnPropertyChanged(nameof(ConsumeAmount));
                OnPropertyChanged(nameof(AvailableAmount));
                OnPropertyChanged(nameof(AvailableAmountText));

                // The progress bar is assigned directly rather than notified, and it is null until
                // InitializeComponent has run.
                if (ProgressBar != null)
                    ProgressBar.Progress = ConsumptionProgress;
            }
        }

        public ConsumePage(CarrierModel model)
        {
            Model = model;

            // This is not awaited, so it runs up to its first await before the controls exist; its
            // result is applied later through the UndoModel setter.
            LoadUndoInfo();

            InitializeComponent();
            // The undo info can load before the toolbar item exists; the setter skips it then.
            if (UndoModel != null)
                UndoToolbarItem.IsEnabled = UndoModel.CanUndo;
        }

        private async Task LoadUndoInfo()
        {
            try
            {
                IsBusy = true;

                // If the call fails, the exception is swallowed and UndoModel stays unset, so Undo
                // returns early.
                UndoModel = await ApiClient.CanUndoConsumption(Model.Id);
            }
            catch
            {

            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task Undo()
        {
            // Undo only proceeds with loaded undo info that allows it, and only after the user
            // confirms below.
            if (Model == null || UndoModel == null || !UndoModel.CanUndo)
                return;

            if (!await DisplayAlert("Waarschuwing", $"Weet je zeker dat je het verbruiken van de vorige {UndoModel?.Amount ?? decimal.Zero:0.0}m ongedaan wil maken?", "Ja", "Nee"))
                return;

            try
            {
                IsBusy = true;

                await ApiClient.UndoConsumption(Model.Id);

                await Navigation.PopToRootAsync();
            }
            catch
            {
                await DisplayAlert("Fout", "Kon vorig verbruik niet ongedaan maken.", "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task Save()
        {
            if (Model == null)
                return;

            // Negative amounts are rejected before any API call.
            if (ConsumeAmount < decimal.Zero)
            {
                await DisplayAlert("Fout", "De verbruikshoeveelheid is ongeldig.", "Ok");
                return;
            }

            // This compares against Model.AvailableAmount, the amount before the pending
            // subtraction, so an amount equal to it is allowed.
            if (ConsumeAmount > Model.AvailableAmount)
            {
                await DisplayAlert("Fout", "Er kan niet meer verbruikt worden dan beschikbaar is.", "Ok");
                return;
            }

            try
            {
                IsBusy = true;

                // A zero amount skips the API call and only navigates back.
                if (ConsumeAmount != decimal.Zero)
                {
                    await ApiClient.ConsumeCarrier(Model.Id, new CreateConsumptionModel
                    {
                        Amount = ConsumeAmount
                    });

                    await DisplayAlert("Succes", "Succesvol bijgewerkt", "Ok");
                }

                await Navigation.PopToRootAsync();
            }
            catch
            {
                await DisplayAlert("Fout", "Kon verbruik niet opslaan.", "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ConsumeAmountEntry_TextChangedHandler(object sender, TextChangedEventArgs e)
        {
            // The color is checked on every keystroke, using the bound ConsumeAmount to derive
            // AvailableAmount.
            ConsumeAmountEntry.TextColor = AvailableAmount < decimal.Zero ? Color.Red : Color.FromHex("#244B90");
        }

        private async void UndoToolbarItem_ClickedHandler(object sender, EventArgs e)
        {
            await Undo();
        }

        private async void ConsumeAmountEntry_CompletedHandler(object sender, EventArgs e)
        {
            // Pressing return in the entry saves, just as the save button does.
            await Save();
        }

        private async void SaveButton_ClickedHandler(object sender, EventArgs e)
        {
            await Save();
        }
    }
}

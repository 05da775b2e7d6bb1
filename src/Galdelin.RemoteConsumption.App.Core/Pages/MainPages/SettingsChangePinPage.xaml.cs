/*
 * Runs a change-PIN page with three rows of five single-character entries: the current PIN, the
 * new PIN and the new PIN repeated. Each typed character moves focus along one flat list of all
 * fifteen entries, using a shared index. The focus handlers reset that index when the user taps
 * into a row. Once every field is filled, validation runs and a valid pair is sent to the API,
 * after which the page closes.
 */
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Galdelin.RemoteConsumption.App.Core.Models;
using Galdelin.RemoteConsumption.App.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.RemoteConsumption.App.Core.Pages.MainPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsChangePinPage : ContentPage
    {
        /// <summary>
        /// Joins the row's entry texts in order; string.Concat treats a null Text as empty.
        /// </summary>
        private string currentPin => string.Concat(currentEntries.Select(i => i.Text));
        private string newPin => string.Concat(newEntries.Select(i => i.Text));
        private string newExtraPin => string.Concat(newExtraEntries.Select(i => i.Text));

        private List<Entry> currentEntries;
        private List<Entry> newEntries;
        private List<Entry> newExtraEntries;

        /// <summary>
        /// All fifteen entries in row order, so pinIndex maps straight to the entry that takes
        /// focus next.
        /// </summary>
        private List<Entry> entries;

        private int pinIndex = 0;
        /// <summary>
        /// Set just before focus is moved in code, so the next focus handler skips its reset once
        /// and clears the flag.
        /// </summary>
        private bool _focusMutex = false;

        public SettingsChangePinPage()
        {
            InitializeComponent();

            currentEntries = new List<Entry>()
            {
                CurrentPin1,
                CurrentPin2,
                CurrentPin3,
                CurrentPin4,
                CurrentPin5,
            };

            newEntries = new List<Entry>()
            {
                NewPin1,
                NewPin2,
                NewPin3,
                NewPin4,
                NewPin5,
            };

            newExtraEntries = new List<Entry>()
            {
                NewPinExtra1,
                NewPinExtra2,
                NewPinExtra3,
                NewPinExtra4,
                NewPinExtra5,
            };

            entries = new List<Entry>(currentEntries.Count + newEntries.Count + newExtraEntries.Count);
            entries.AddRange(currentEntries);
            entries.AddRange(newEntries);
            entries.AddRange(newExtraEntries);
        }

        protected override void OnAppearing()
        {
            CurrentPin1.Focus();
            base.OnAppearing();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            TryChangingPin();
        }

        private void CurrentPinFocus(object sender, FocusEventArgs e)
        {
            if (_focusMutex) { _focusMutex = false; return; }

            // Tapping into a row restarts typing at its first entry and clears that row.
            pinIndex = 0;
            CurrentPin1.Focus();
            currentEntries.ForEach(i => i.Text = string.Empty);
        }

        private void NewPinFocus(object sender, FocusEventArgs e)
        {
            if (_focusMutex) { _focusMutex = false; return; }

            pinIndex = currentEntries.Count;
            NewPin1.Focus();
            newEntries.ForEach(i => i.Text = string.Empty);
        }

        private void NewExtraPinFocus(object sender, FocusEventArgs e)
        {
            if (_focusMutex) { _focusMutex = false; return; }

            pinIndex = currentEntries.Count + newEntries.Count;
            NewPinExtra1.Focus();
            newExtraEntries.ForEach(i => i.Text = string.Empty);
        }

        private void Pin_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit hides the error, and the button stays enabled only while all checks pass.
            ThrowUiError(false, "");
            btnWijzig.IsEnabled = ValidatePin() == PinError.NoError;

            // Deleting a character leaves the index where it is, so focus returns to the same
            // entry.
            if (e.NewTextValue != string.Empty)
                pinIndex++;

            // This also fires when every field is filled but the index is not at the end, for
            // example after a row was edited out of order.
            if (pinIndex >= entries.Count ||
                ValidatePin() != PinError.EmptyFields)
            {
                TryChangingPin();

                return;
            }

            _focusMutex = true;


            // Example: the fifth current digit raises pinIndex from 4 to 5, which equals
            // currentEntries.Count, so the new row is cleared before NewPin1 takes focus.
            if(pinIndex == currentEntries.Count)
            {
                newEntries.ForEach(i => i.Text = string.Empty);
            }

            if (pinIndex == currentEntries.Count + newEntries.Count)
            {
                newExtraEntries.ForEach(i => i.Text = string.Empty);
            }

            entries[pinIndex].Focus();
        }

        private async void TryChangingPin()
        {
            // A save still running is not started again.
            if (IsBusy) return;

            // Only the first failing check is reported, in the order set by ValidatePin.
            if (ValidatePin() != PinError.NoError)
            {
                ThrowUiError(true, ValidatePin().GetDescription());

                return;
            }

            await ChangePinApi(new EditCredentialsModel()
            {
                NewPincode = newPin,
                OldPincode = currentPin
            });
        }

        private async Task ChangePinApi(EditCredentialsModel editCredentials)
        {
            try
            {
                // Stays set until the call ends, so TryChangingPin ignores repeat taps meanwhile.
                IsBusy = true;

                await ApiClient.SaveCredentials(editCredentials);
                // The page closes only after the save succeeded.
                await Navigation.PopAsync();
            }
            catch
            {
                // Any failure from the save or the navigation shows the same fixed message.
                ThrowUiError(true, "Er is iets fout gegaan.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private PinError ValidatePin()
        {
            // Blank fields are checked first, so the mismatch and same-PIN checks only run on a
            // complete form.
            if (entries.Any(i => string.IsNullOrWhiteSpace(i.Text)))
            {
                return PinError.EmptyFields;
            }

            if(newPin != newExtraPin)
            {
                return PinError.NoMatch;
            }

            // Example: current 12345, new 12345 and repeat 12345 match each other, so the result
            // is NoNewPin.
            if(currentPin == newPin)
            {
                return PinError.NoNewPin;
            }

            return PinError.NoError;
        }

        /// <summary>
        /// Calling it with false and an empty text hides the box and clears its message.
        /// </summary>
        public void ThrowUiError(bool showError, string errorText = "")
        {
            ErrorBox.IsVisible = showError;
            ErrorBox_Label.Text = errorText;
        }
    }
}

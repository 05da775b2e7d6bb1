using System;
using Xamarin.Forms;

namespace Galdelin.RemoteConsumption.App.Core.Controls
{
    /// <summary>
    /// An entry with a border colour that passes its focus and Enter on as EntryFocussed and
    /// EntryCompleted.
    /// </summary>
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtendedEntry), Color.Default);

        public event EventHandler<FocusEventArgs> EntryFocussed;
        public event EventHandler EntryCompleted;

        public ExtendedEntry()
        {
            Focused += (s, e) => EntryFocussed?.Invoke(this, e);
            Completed += (s, e) => EntryCompleted?.Invoke(this, e);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public void SetFocus()
        {
            Focus();
        }
    }
}

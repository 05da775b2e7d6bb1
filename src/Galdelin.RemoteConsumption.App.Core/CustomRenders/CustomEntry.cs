/*
 * Adds two bindable colours to Entry, each defaulting to Color.Default and stored through GetValue
 * and SetValue, so XAML, styles and bindings can set them.
 */
using Xamarin.Forms;

namespace Galdelin.RemoteConsumption.App.Core.CustomRenders
{
    /// <summary>
    /// An entry with the background and text colours that the iOS renderer applies.
    /// </summary>
    public class CustomEntry : Entry
    {
        /// <summary>
        /// Registered with CustomEntry as owner, so only this entry type carries it.
        /// </summary>
        public static readonly BindableProperty IosBackgroundColorProperty =
            BindableProperty.Create(nameof(IosBackgroundColor), typeof(Color), typeof(CustomEntry), Color.Default);

        public static readonly BindableProperty IosTextColorProperty =
            BindableProperty.Create(nameof(IosTextColor), typeof(Color), typeof(CustomEntry), Color.Default);

        public Color IosBackgroundColor
        {
            get => (Color)GetValue(IosBackgroundColorProperty);
            set => SetValue(IosBackgroundColorProperty, value);
        }

        public Color IosTextColor
        {
            get => (Color)GetValue(IosTextColorProperty);
            set => SetValue(IosTextColorProperty, value);
        }
    }
}

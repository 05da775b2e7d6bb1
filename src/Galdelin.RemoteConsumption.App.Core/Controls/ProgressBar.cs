/*
 * Adds bindable colours and thresholds to the platform progress bar, and recomputes
 * BackgroundColor and ProgressColor from them in OnPropertyChanged whenever any other property
 * changes, including Progress itself. Each property is registered through the private Create
 * helper with this ProgressBar as its owner.
 */
using Xamarin.Forms;

namespace Galdelin.RemoteConsumption.App.Core.Controls
{
    /// <summary>
    /// A progress bar with its own background and foreground colours. With
    /// DynamicProgressColorsEnabled the foreground takes the colour of the band that Progress falls in:
    /// below ProgressLittleValue the little colour, below ProgressMuchValue the medium colour, else the
    /// much colour.
    /// </summary>
    public class ProgressBar : Xamarin.Forms.ProgressBar
    {
        public static readonly BindableProperty CornerRadiusProperty = Create(nameof(CornerRadius), typeof(int), 0);
        /// <summary>
        /// Both thresholds default to 0, and Progress cannot drop below 0, so with the dynamic
        /// colours on and no thresholds set, the much colour is always chosen.
        /// </summary>
        public static readonly BindableProperty ProgressLittleValueProperty = Create(nameof(ProgressLittleValue), typeof(double), 0d);
        /// <summary>
        /// It only matters above ProgressLittleValue: with little 0.2 and much 0.6, Progress 0.1
        /// gives the little colour, 0.4 the medium one and 0.8 the much one. If it is at or below
        /// the little value, the medium colour never shows.
        /// </summary>
        public static readonly BindableProperty ProgressMuchValueProperty = Create(nameof(ProgressMuchValue), typeof(double), 0d);
        public static readonly BindableProperty DynamicProgressColorsEnabledProperty = Create(nameof(DynamicProgressColorsEnabled), typeof(bool), false);
        public static readonly BindableProperty ProgressBackgroundColorProperty = Create(nameof(ProgressBackgroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ProgressForegroundColorProperty = Create(nameof(ProgressForegroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ProgressLittleColorProperty = Create(nameof(ProgressLittleColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ProgressMediumColorProperty = Create(nameof(ProgressMediumColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ProgressMuchColorProperty = Create(nameof(ProgressMuchColor), typeof(Color), Color.Default);

        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double ProgressLittleValue { get => (double)GetValue(ProgressLittleValueProperty); set => SetValue(ProgressLittleValueProperty, value); }
        public double ProgressMuchValue { get => (double)GetValue(ProgressMuchValueProperty); set => SetValue(ProgressMuchValueProperty, value); }
        public bool DynamicProgressColorsEnabled { get => (bool)GetValue(DynamicProgressColorsEnabledProperty); set => SetValue(DynamicProgressColorsEnabledProperty, value); }
        public Color ProgressBackgroundColor { get => (Color)GetValue(ProgressBackgroundColorProperty); set => SetValue(ProgressBackgroundColorProperty, value); }
        public Color ProgressForegroundColor { get => (Color)GetValue(ProgressForegroundColorProperty); set => SetValue(ProgressForegroundColorProperty, value); }
        public Color ProgressLittleColor { get => (Color)GetValue(ProgressLittleColorProperty); set => SetValue(ProgressLittleColorProperty, value); }
        public Color ProgressMediumColor { get => (Color)GetValue(ProgressMediumColorProperty); set => SetValue(ProgressMediumColorProperty, value); }
        public Color ProgressMuchColor { get => (Color)GetValue(ProgressMuchColorProperty); set => SetValue(ProgressMuchColorProperty, value); }

        /// <summary>
        /// Runs for every property change, including the base class's own, such as Progress.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Changes to the two outputs are skipped, because the assignments below raise
            // OnPropertyChanged again and would re-enter this method.
            if (propertyName == nameof(ProgressColor) || propertyName == nameof(BackgroundColor))
                return;

            // Applied on every other change, so a BackgroundColor set directly is overwritten at
            // the next change of any other property.
            BackgroundColor = ProgressBackgroundColor;
            // When the dynamic colours are off, the thresholds and band colours are ignored.
            if (!DynamicProgressColorsEnabled)
                ProgressColor = ProgressForegroundColor;
            else if (Progress < ProgressLittleValue)
                ProgressColor = ProgressLittleColor;
            else if (Progress < ProgressMuchValue)
                ProgressColor = ProgressMediumColor;
            else
                ProgressColor = ProgressMuchColor;
        }

        /// <summary>
        /// Fixes the owner type to this class, not to Xamarin.Forms.ProgressBar.
        /// </summary>
        private static BindableProperty Create(string name, System.Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(ProgressBar), defaultValue);
        }
    }
}

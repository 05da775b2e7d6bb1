using Xamarin.Forms;

namespace Galdelin.RemoteConsumption.App.Core.Controls
{
    /// <summary>
    /// A dimmed overlay with a running spinner; pages bind its IsVisible to their IsBusy.
    /// </summary>
    public class BusyIndicator : ContentView
    {
        public BusyIndicator()
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);
            Content = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }
    }
}

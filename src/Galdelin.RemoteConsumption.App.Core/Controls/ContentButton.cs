using System;
using Xamarin.Forms;

namespace Galdelin.RemoteConsumption.App.Core.Controls
{
    /// <summary>
    /// A button whose face is any content; a tap raises Clicked.
    /// </summary>
    public class ContentButton : ContentView
    {
        public event EventHandler Clicked;

        public ContentButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Clicked?.Invoke(this, e);
            GestureRecognizers.Add(tap);
        }
    }
}

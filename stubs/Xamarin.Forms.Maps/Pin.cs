// Stand-in for Xamarin.Forms.Maps (not served here): a pin that a renderer would draw and report taps on.
using System;

namespace Xamarin.Forms.Maps
{
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin : Element
    {
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        public event EventHandler Clicked;

        /// <summary>
        /// What the renderer calls when the user taps the pin.
        /// </summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Android entry renderer that keeps EntryRenderer's behaviour unchanged and adds nothing of its
 * own.
 */
using System;

using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Galdelin.RemoteConsumption.App.Droid.CustomRenders
{
    /// <summary>
    /// Lets the obsolete parameterless base constructor be called without raising an
    /// obsolete-member diagnostic.
    /// </summary>
    [Obsolete]
    internal class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer() { }
    }
}

using System;
using System.IO;
using System.Linq;
using Galdelin.Api;
using Galdelin.Host;
using Galdelin.RemoteConsumption.App.Core.Controls;
using Galdelin.RemoteConsumption.App.Core.Pages.MainPages;
using Galdelin.RemoteConsumption.App.Core.ApiCalls;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galdelin.RemoteConsumption.App.Tests
{
    /// <summary>
    /// A backend stand-in on a free 127.0.0.1 port, and the app started on the host stand-in against
    /// it with a fresh properties file.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public Session(string storedUsername = null)
        {
            Backend = StartBackend();
            ApiClient.DevBaseAddress = ApiClient.ProdBaseAddress = Backend.Urls.First();
            PropertiesFile = Path.GetTempFileName();
            File.WriteAllText(PropertiesFile, storedUsername == null ? "{}" : $"{{\"Username\":\"{storedUsername}\"}}");
            Phone = Phone.Start(PropertiesFile);
        }

        public WebApplication Backend { get; }

        public Store Store => Backend.Services.GetRequiredService<Store>();

        public Phone Phone { get; }

        public string PropertiesFile { get; }

        public Page Page => Phone.CurrentPage;

        /// <summary>The places file of the Xamarin.Essentials stand-in, for GALDELIN_PLACES_FILE.</summary>
        public static readonly string PlacesFile = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Xamarin.Essentials/places.json"));

        public static WebApplication StartBackend()
        {
            var backend = Galdelin.Api.Backend.Build(new[] { "--urls", "http://127.0.0.1:0" });
            backend.StartAsync().Wait();
            return backend;
        }

        public T Find<T>(string name) where T : Element => Phone.Run(() => Page.FindByName<T>(name));

        public void Click(string buttonText) => Phone.Run(() => Descendants(Page).OfType<Button>().Single(b => b.Text == buttonText).SendClicked());

        /// <summary>Types into the entry, as the keyboard does: it takes the focus, then the text.</summary>
        public void Type(string entryName, string text) => Phone.Run(() =>
        {
            var entry = Page.FindByName<Entry>(entryName);
            entry.Focus();
            entry.Text = text;
        });

        public void WaitFor<T>() where T : Page => Assert.True(Phone.WaitUntil(() => Page is T), $"{typeof(T).Name} not shown; shown: {Page.GetType().Name}");

        public void WaitForAlert(string alert) => Assert.True(Phone.WaitUntil(() => Phone.Alerts.Contains(alert)), $"no alert '{alert}'; alerts: {string.Join(" | ", Phone.Alerts)}");

        /// <summary>Logs in on LoginPage and waits for the overview's carriers.</summary>
        public void LogIn(string username, string pin)
        {
            Type("usernameEntry", username);
            Type("passwordEntry", pin);
            Click("Login");
            WaitFor<OverviewPage>();
            Assert.True(Phone.WaitUntil(() => !Page.IsBusy && ((OverviewPage)Page).Models.Count > 0));
        }

        /// <summary>Taps the toolbar item of the shown page with this text or icon.</summary>
        public void Toolbar(string textOrIcon) => Phone.Run(() =>
        {
            var item = Page.ToolbarItems.Single(i => i.Text == textOrIcon || (i.IconImageSource as FileImageSource)?.File == textOrIcon);
            Assert.True(item.IsEnabled, textOrIcon + " is disabled");
            ((IMenuItemController)item).Activate();
        });

        /// <summary>Shows the tab with this title, as a tap on it does.</summary>
        public void Tab(string title) => Phone.Run(() =>
        {
            var main = (TabbedPage)Phone.App.MainPage;
            main.CurrentPage = main.Children.Single(p => p.Title == title);
        });

        /// <summary>Taps the button with this label in the item view that the list's template makes for the model.</summary>
        public void TapItem(object model, string label) => Phone.Run(() =>
        {
            var list = Descendants(Page).OfType<ItemsView>().Single();
            var view = (View)list.ItemTemplate.CreateContent();
            view.BindingContext = model;
            var button = Descendants(view).OfType<ContentButton>().Single(b => Descendants(b).OfType<Label>().Any(l => l.Text == label));
            ((TapGestureRecognizer)button.GestureRecognizers[0]).SendTapped(button);
        });

        /// <summary>Puts a Code 128 barcode of the text in front of the scanner's camera: a PGM frame file.</summary>
        public static void PointCameraAt(string text)
        {
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_128, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 120, Margin = 10 } };
            var pixels = writer.Write(text);
            var file = Path.Combine(Path.GetTempPath(), "galdelin-frame.pgm");
            using (var stream = File.Create(file))
            {
                var header = System.Text.Encoding.ASCII.GetBytes($"P5\n{pixels.Width} {pixels.Height}\n255\n");
                stream.Write(header, 0, header.Length);
                for (var i = 0; i < pixels.Pixels.Length; i += 4)
                    stream.WriteByte(pixels.Pixels[i]);
            }
            Environment.SetEnvironmentVariable("GALDELIN_SCANNER_FRAME", file);
        }

        public static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        public void Dispose()
        {
            Backend.StopAsync().Wait();
            Assert.Empty(Phone.Errors);
            File.Delete(PropertiesFile);
        }
    }
}

// Stand-in for the phone platform's services to Xamarin.Forms (what Forms.Init registers on a phone):
// the main thread, timers, named sizes, the device's screen, system resources and the store of the
// application's properties, a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galdelin.Host
{
    internal class Platform : IPlatformServices
    {
        private readonly UiThread _ui;

        public Platform(UiThread ui)
        {
            _ui = ui;
        }

        public bool IsInvokeRequired => !_ui.IsCurrent;

        /// <summary>
        /// Always Light in this stub; on a phone, Forms reads the system's dark or light setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new TimerTicker(_ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws in this stub; on a phone, Forms hands out the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this host.");

        public void OpenUriAction(Uri uri) => Console.WriteLine($"open: {uri}");

        /// <summary>
        /// Runs the callback on the main thread after each interval for as long as it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _ui.Post(__ =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Console.WriteLine("quit");

        /// <summary>
        /// Every view measures 100 by 40 in this stub, whatever its content or constraints; on a
        /// phone, the native control is measured.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        private class TimerTicker : Ticker
        {
            private readonly UiThread _ui;
            private Timer _timer;

            public TimerTicker(UiThread ui)
            {
                _ui = ui;
            }

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => _ui.Post(__ => SendSignals(), null), null, 0, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
            }
        }
    }

    /// <summary>
    /// A fixed 360 by 640 screen at scale 3 in this stub; on a phone, these values come from the
    /// device.
    /// </summary>
    internal class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    internal class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Keeps Application.Properties in the JSON file named by PropertiesFile.
    /// </summary>
    internal class PropertiesStore : IDeserializer
    {
        public static string PropertiesFile { get; set; }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(PropertiesFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PropertiesFile))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(PropertiesFile, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}

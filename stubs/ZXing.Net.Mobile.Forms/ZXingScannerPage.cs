// Stand-in for ZXing.Net.Mobile.Forms (not served here): the camera scanner page. The camera is a
// device; its frame is the binary PGM (P5) image named by the setting GALDELIN_SCANNER_FRAME. While the
// page scans, it decodes that frame with ZXing.Net and raises OnScanResult off the UI thread for each
// frame it reads, every 100 ms, until scanning or analyzing stops, as the real scanner does.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing.Common;
using ZXing.Mobile;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        private readonly MobileBarcodeScanningOptions _options;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            _options = options ?? new MobileBarcodeScanningOptions();
            Content = customOverlay;
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public bool IsAnalyzing { get; set; } = true;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            Task.Run(async () =>
            {
                var result = Decode(Environment.GetEnvironmentVariable("GALDELIN_SCANNER_FRAME"));
                while (result != null && IsScanning && IsAnalyzing)
                {
                    OnScanResult?.Invoke(result);
                    await Task.Delay(100);
                }
            });
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        private Result Decode(string framePath)
        {
            if (string.IsNullOrEmpty(framePath) || !File.Exists(framePath))
                return null;

            var bytes = File.ReadAllBytes(framePath);
            // Header: "P5", width, height and maximum grey value, each followed by one white-space byte.
            var header = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 64));
            var fields = header.Split(new[] { ' ', '\n', '\r', '\t' }, 5);
            if (fields.Length < 5 || fields[0] != "P5")
                return null;
            int width = int.Parse(fields[1]), height = int.Parse(fields[2]);
            var offset = bytes.Length - width * height;
            var luminances = bytes.Skip(offset).ToArray();

            var reader = new BarcodeReaderGeneric { AutoRotate = _options.AutoRotate ?? false };
            reader.Options = new DecodingOptions { TryHarder = _options.TryHarder ?? false };
            return reader.Decode(new RGBLuminanceSource(luminances, width, height, RGBLuminanceSource.BitmapFormat.Gray8));
        }
    }
}

// Stand-in for ZXing.Net.Mobile (not served here): the options the scanner page decodes with.
namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }

        public bool? UseFrontCameraIfAvailable { get; set; }

        public bool? TryHarder { get; set; }
    }
}

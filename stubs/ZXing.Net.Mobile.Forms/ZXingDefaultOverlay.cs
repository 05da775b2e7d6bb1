// Stand-in for ZXing.Net.Mobile.Forms (not served here): the texts shown over the camera view.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>
    /// This stub has two labels only; the library's overlay also has a flash button.
    /// </summary>
    public class ZXingDefaultOverlay : StackLayout
    {
        private readonly Label _top = new Label();
        private readonly Label _bottom = new Label { VerticalOptions = LayoutOptions.EndAndExpand };

        public ZXingDefaultOverlay()
        {
            Children.Add(_top);
            Children.Add(_bottom);
        }

        public string TopText
        {
            get => _top.Text;
            set => _top.Text = value;
        }

        public string BottomText
        {
            get => _bottom.Text;
            set => _bottom.Text = value;
        }
    }
}

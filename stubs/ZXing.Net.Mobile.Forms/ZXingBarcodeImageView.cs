// Stand-in for ZXing.Net.Mobile.Forms' ZXingBarcodeImageView: an Image whose picture is the
// barcode of BarcodeValue, encoded with ZXing.Net (as PNG) each time the value, format or options
// change.
using System.IO;
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeFormatProperty =
            BindableProperty.Create(nameof(BarcodeFormat), typeof(BarcodeFormat), typeof(ZXingBarcodeImageView),
                BarcodeFormat.QR_CODE, propertyChanged: OnBarcodeChanged);

        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView),
                default(string), propertyChanged: OnBarcodeChanged);

        public static readonly BindableProperty BarcodeOptionsProperty =
            BindableProperty.Create(nameof(BarcodeOptions), typeof(EncodingOptions), typeof(ZXingBarcodeImageView),
                new EncodingOptions(), propertyChanged: OnBarcodeChanged);

        public BarcodeFormat BarcodeFormat
        {
            get => (BarcodeFormat)GetValue(BarcodeFormatProperty);
            set => SetValue(BarcodeFormatProperty, value);
        }

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public EncodingOptions BarcodeOptions
        {
            get => (EncodingOptions)GetValue(BarcodeOptionsProperty);
            set => SetValue(BarcodeOptionsProperty, value);
        }

        static void OnBarcodeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ZXingBarcodeImageView)bindable).Regenerate();
        }

        void Regenerate()
        {
            if (string.IsNullOrEmpty(BarcodeValue))
            {
                Source = null;
                return;
            }
            // Sizes missing from both the options and the view fall back to 220 pixels, and a
            // fractional request such as 150.7 is cut to 150.
            var options = BarcodeOptions ?? new EncodingOptions();
            // As on the phone, a view without a size in its options takes its requested size.
            if (options.Width <= 0)
                options.Width = WidthRequest > 0 ? (int)WidthRequest : 220;
            if (options.Height <= 0)
                options.Height = HeightRequest > 0 ? (int)HeightRequest : 220;
            var png = BarcodePng.Encode(BarcodeValue, BarcodeFormat, options);
            Source = ImageSource.FromStream(() => new MemoryStream(png));
        }
    }
}

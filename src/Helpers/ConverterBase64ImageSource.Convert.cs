/*
 * Turns a base64 string into a Xamarin.Forms image source for bindings; converting back always
 * yields null.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;


namespace lanreTor.Helpers
{
    partial class ConverterBase64ImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Decoding happens inside the stream factory, so a null value or bad base64 throws
            // only when the image loads.
            return ImageSource.FromStream(() => new MemoryStream(System.Convert.FromBase64String(value.ToString())));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}

// BoolToColorConverter: the visGridData resource that colours a row by a bool (selected rows
// LightSteelBlue, as the serial dashboard marks its selected item, others white).
using System;
using System.Globalization;
using Xamarin.Forms;

namespace lanreTor.Controls
{
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool b && b) ? Color.LightSteelBlue : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

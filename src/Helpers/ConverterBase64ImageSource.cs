using Newtonsoft.Json;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Essentials;
using lanreTor.ViewModels;
using lanreTor.Helpers;
using System.Net.Http;

namespace lanreTor.Helpers
{
    /// <summary>
    /// Despite its name, this converter passes values through unchanged in both directions; a bound
    /// value reaches the target exactly as the source holds it.
    /// </summary>
    public class ConverterBase64ImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
           CultureInfo culture)
        {
           
    
                return value;
            

        }
    }
}

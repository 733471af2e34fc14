// The int-flag converters the serial pages register as resources (IntToBoolConverter,
// IntToBoolTextConverter, IntToBoolVisibilityConverter, IntToColorConverter): they read the
// 0/1 flags of a serial row (IsBlocked, IsHide) as true/false.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace lanreTor.Helpers
{
    /// <summary>
    /// 1 (any non-zero value) is true, 0 is false; back again true gives 1 and false 0, so a
    /// check box can write the flag.
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt32(value ?? 0) != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool b && b) ? 1 : 0;
        }
    }

    /// <summary>
    /// Shows a flag as the text of its bool value (True for non-zero, False for 0).
    /// </summary>
    public class IntToBoolTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (System.Convert.ToInt32(value ?? 0) != 0).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return bool.TryParse(value?.ToString(), out bool b) && b ? 1 : 0;
        }
    }

    /// <summary>
    /// For IsVisible: a non-zero flag shows the element, 0 hides it.
    /// </summary>
    public class IntToBoolVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt32(value ?? 0) != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool b && b) ? 1 : 0;
        }
    }

    /// <summary>
    /// A set flag (a reserved serial) shows red, a clear one black.
    /// </summary>
    public class IntToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt32(value ?? 0) != 0 ? Color.Red : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

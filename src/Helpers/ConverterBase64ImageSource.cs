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
    /// Turns a base64 string into an image source for bindings (registered as
    /// "Base64ToImageConverter"); the conversion is in ConverterBase64ImageSource.Convert.cs.
    /// </summary>
    public partial class ConverterBase64ImageSource : IValueConverter
    {
    }
}

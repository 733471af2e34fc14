// TranslateExtension: the XAML markup extension {translator:Translate Key} (and
// new TranslateExtension { Text = key }.ProvideValue(null) in code) that reads the
// AppResources string of that key for the current culture.
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Res;

namespace lanreTor.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        /// <summary>
        /// Returns the translated text of the key in Text; a key with no entry shows as itself.
        /// The service provider is not used, so code may pass null.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            return AppResources.ResourceManager.GetString(Text, CultureInfo.CurrentUICulture) ?? Text;
        }
    }
}

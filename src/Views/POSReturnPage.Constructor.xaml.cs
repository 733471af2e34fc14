/*
 * Builds the page's XAML controls, sets its title through the translation markup extension, then
 * runs the page's own setup step last.
 */
using Acr.UserDialogs;

namespace lanreTor.Views
{
    using System; using System.Collections.Generic; using System.ComponentModel; using System.Linq; using System.Text; using System.Threading.Tasks; using Xamarin.Forms; using Xamarin.Forms.Xaml; 
    public partial class POSReturnPage : ContentPage 
    { 
        public POSReturnPage() 
        { 
            InitializeComponent(); 
            // The markup extension is called directly in code, so no XAML service provider exists
            // and null is passed.
            this . Title = ( string ) new lanreTor . Extensions . TranslateExtension { Text = "POSReturn" } . ProvideValue ( null ) ; 
            SetupPage();
        } 
    } 
}

/*
 * Builds the page's view model with the page's navigation and binds it, sets right-to-left layout
 * for Arabic cultures, asks a platform service for the device serial, then clears the view model's
 * log indicator.
 */
using System.Globalization;
using lanreTor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerPage : ContentPage
    {
        ServerPageModel _viewModel;
        string lang = "en";

        public ServerPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new ServerPageModel(Navigation);
            lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // Regional cultures such as ar-SA also report "ar", so they get right-to-left too.
            visServerPage.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // Any failure in resolving or calling the service is swallowed, so the constructor
            // still finishes and the log indicator is still cleared; the serial's return value is
            // discarded.
            try
            {
                var print = DependencyService.Get<IWebPrintService>();
                print.GetDeviceSerial();
            }
            catch (System.Exception)
            {
            }
            _viewModel.LogIndecator = false;
        }
    }
}

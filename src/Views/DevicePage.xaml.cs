/*
 * Code-behind for a device page that fills a country picker from a shared lookup list, binds the
 * page to a new DevicePageModel and lays the form out right-to-left when the current culture is
 * Arabic. The constructor then reads the device serial through DependencyService, shows it, hands
 * it to the view model and asks the view model to load device information from the server. When
 * the user picks a country, the selected lookup item is copied into the view model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.ViewModels;
namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePage : ContentPage
    {
        /// <summary>
        /// The same instance is the page's BindingContext, so values set here reach the XAML
        /// bindings.
        /// </summary>
        DevicePageModel _viewModel;

        /// <summary>
        /// Rebuilds the shared clsCommon.CountryList each time a page is built. Id runs 0 to 35 in
        /// list order, so a picker index matches the item's Id.
        /// </summary>
        void FillCountriesList()
        {
            //Calling her to fill Country list

            clsCommon.CountryList = new List<VisLookup>()
            {
                new VisLookup {Id = 0, Text = "Not selected"},
                new VisLookup {Id = 1, Text = "Algeria"},
                new VisLookup {Id = 2, Text = "Australia"},
                new VisLookup {Id = 3, Text = "Bahrain"},
                new VisLookup {Id = 4, Text = "Canada"},
                new VisLookup {Id = 5, Text = "China"},
                new VisLookup {Id = 6, Text = "Egypt"},
                new VisLookup {Id = 7, Text = "France"},
                new VisLookup {Id = 8, Text = "Germany"},
                new VisLookup {Id = 9, Text = "Iraq"},
                new VisLookup {Id = 10, Text = "Italy"},
                new VisLookup {Id = 11, Text = "Japan"},
                new VisLookup {Id = 12, Text = "Jordan"},
                new VisLookup {Id = 13, Text = "Kuwait"},
                new VisLookup {Id = 14, Text = "Lebanon"},
                new VisLookup {Id = 15, Text = "Libya"},
                new VisLookup {Id = 16, Text = "Morocco"},
                new VisLookup {Id = 17, Text = "Oman"},
                new VisLookup {Id = 18, Text = "Pakistan"},
                new VisLookup {Id = 19, Text = "palestine"},
                new VisLookup {Id = 20, Text = "Qatar"},
                new VisLookup {Id = 21, Text = "Saudi Arabia"},
                new VisLookup {Id = 22, Text = "South Africa"},
                new VisLookup {Id = 23, Text = "Sudan"},
                new VisLookup {Id = 24, Text = "Syria"},
                new VisLookup {Id = 25, Text = "Tunisia"},
                new VisLookup {Id = 26, Text = "Turkey"},
                new VisLookup {Id = 27, Text = "Ukraine"},
                new VisLookup {Id = 28, Text = "United Arab Emirates"},
                new VisLookup {Id = 29, Text = "United Kingdom"},
                new VisLookup {Id = 30, Text = "United States"},
                new VisLookup {Id = 31, Text = "Yemen"},
                new VisLookup {Id = 32, Text = "Somalia"},
                new VisLookup {Id = 33, Text = "Sweden"},
                new VisLookup {Id = 34, Text = "Spain"},
                new VisLookup {Id = 35, Text = "Russia"}

            };
            // The picker keeps a reference to this particular list, so a later reassignment of
            // clsCommon.CountryList does not change what it shows.
            MyCountryList.ItemsSource = clsCommon.CountryList;
        }

        /// <summary>
        /// Holds "en" only until the constructor replaces it with the current culture's two-letter
        /// code.
        /// </summary>
        string lang = "en";
        public DevicePage()
        {
            InitializeComponent();
            // Runs after InitializeComponent because MyCountryList exists only once the XAML has
            // been loaded.
            FillCountriesList();

            BindingContext = _viewModel = new DevicePageModel(Navigation);

            //check app language
            lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            //if the app uses arabic then  change layout direction
            visDeviceForm.FlowDirection = (lang == "ar") ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            _viewModel.LogIndecator = false;

            //getting device ID
            try
            {
                // If no IWebPrintService implementation is registered, Get returns null and this
                // call throws. Any exception here or in the next three lines is caught below, so
                // the remaining steps are skipped and the page still opens.
                var serialNum = DependencyService.Get<IWebPrintService>().GetDeviceSerial();
                MyDeviceId.Text = serialNum;
                _viewModel.MyDeviceId = serialNum;
                // Called only after the serial has been stored on the view model.
                _viewModel.GetDeviceInfoFromServer();
            }
            catch (Exception) { }
        }


        void OnCountryChanged(System.Object sender,System.EventArgs e)
        {
            if (MyCountryList.SelectedIndex == -1) return;//no country is selected then return without doing anything 
            // Because Id matches list position, the selected index and the item's Id agree; for
            // example, index 4 yields the item with Id 4, "Canada".
            _viewModel.CountrySelected = (VisLookup)MyCountryList.SelectedItem;
        }//country was changed from the GUI

    }
}

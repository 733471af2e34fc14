using lanreTor.Models;
using Xamarin.Essentials;

namespace lanreTor.ViewModels
{
    /// <summary>
    /// View model of the sale invoice screens (SaleTabsForm, POSPage). It is the invoice view
    /// model the return screen uses, on the sale invoice property, plus the serial row picked in
    /// the serial grid and the image of the item being entered.
    /// </summary>
    public class POSViewModel : POSReturnViewModel
    {
        public POSViewModel()
        {
            // The return screen reads ReturnSalePropId; a sale invoice numbers and looks up its
            // property by the sale one.
            GetPropId = clsDbase.ToInt32(Preferences.Get("SalePropId", "0"));
        }

        private clsMatSerial _mySerialItemSelected;
        private string _invImage;

        public clsMatSerial MySerialItemSelected { get => _mySerialItemSelected; set { _mySerialItemSelected = value; OnPropertyChanged("MySerialItemSelected"); } }

        /// <summary>
        /// Base64 image of the current item ("" when it has none).
        /// </summary>
        public string InvImage { get => _invImage; set { _invImage = value; OnPropertyChanged("InvImage"); } }
    }
}

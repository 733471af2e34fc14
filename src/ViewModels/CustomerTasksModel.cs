/*
 * Holds the state of a selected customer for binding: the chosen account plus balance, credit
 * limit, discount limit, tax number and mobile. Each value property raises a change notification
 * in its setter so that bound views refresh. The constructor does no work, so every value keeps
 * its field default until a caller sets it.
 */
using Xamarin.Forms;
using lanreTor.Views;
using lanreTor.Models;
using lanreTor.ServicesDB;
using System;
using lanreTor.Services;
using Newtonsoft.Json;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using zxing = ZXing.Net.Mobile.Forms;
using System.Text.Json;

namespace lanreTor.ViewModels
{
    public class CustomerTasksModel : BaseViewModel
    {
        private VisAccounts _customerListSelected;
        private double _custBalance = 0;
        private double _custMaxCredit = 0;
        private double _custMaxDiscount = 0;
        private string _custTaxNumber;
        private string _custMobile;

        /// <summary>
        /// Plain auto-property, so assigning it raises no change notification, unlike the
        /// properties below.
        /// </summary>
        public VisMobileCustomer CustomerSelected { get; set; }

        /// <summary>
        /// SetProperty runs only when the reference differs, so assigning the same account again
        /// raises no notification.
        /// </summary>
        public VisAccounts CustomerListSelected { get { return _customerListSelected; } set { if (_customerListSelected != value) { SetProperty(ref _customerListSelected, value); } } }
        public double CustBalance { get => _custBalance; set { _custBalance = value; OnPropertyChanged("CustBalance"); } }
        public double CustMaxCredit { get => _custMaxCredit; set { _custMaxCredit = value; OnPropertyChanged("CustMaxCredit"); } }
        public double CustMaxDiscount { get => _custMaxDiscount; set { _custMaxDiscount = value; OnPropertyChanged("CustMaxDiscount"); } }
        public string CustTaxNumber { get => _custTaxNumber; set { _custTaxNumber = value; OnPropertyChanged("CustTaxNumber"); } }
        public string CustMobile { get => _custMobile; set { _custMobile = value; OnPropertyChanged("CustMobile"); } }

        public CustomerTasksModel()
        {
            try
            {

            }
            catch (Exception ex)
            {
            }

        }
    }
}

/*
 * Backs a voucher form. It holds a bindable number, date, time, amount, cash or bank choice and
 * selected customer, plus font sizes from preferences. The constructor picks a voucher property id
 * from preferences, then starts LoadVoucherProperty. That method fills the shared
 * clsCommon.VoucherPropertyList and CurrencyList caches when they are empty and stores the entry
 * matching the id in entProp. OnNewVoucherCommandClicked depends on entProp: it asks the service
 * for the next number in that entry's book and resets the date, time and amount.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using lanreTor.Models;
using lanreTor.Services;
using System.Linq;
using lanreTor.Services.Interfaces;
using System.Globalization;
using Xamarin.Essentials;

namespace lanreTor.ViewModels
{
    public class VoucherViewModel : BaseViewModel
    {
        IMainService appService;

        private string _voNumber;
        public string VoNumber { get => _voNumber; set { _voNumber = value; OnPropertyChanged("VoNumber"); } }

        private DateTime _voDate;
        public DateTime VoDate
        { get => _voDate; set { _voDate = value; OnPropertyChanged("VoDate"); } }

        private string _voTime;
        public string VoTime { get => _voTime; set { _voTime = value; OnPropertyChanged("VoTime"); } }

        private decimal _voAmount;
        public decimal VoAmount { get => _voAmount; set { _voAmount = value; OnPropertyChanged("VoAmount"); } }

        private bool _voCashChecked;
        public bool VoCashChecked { get => _voCashChecked; set { _voCashChecked = value; OnPropertyChanged("VoCashChecked"); } }

        private bool _voBankChecked;
        public bool VoBankChecked { get => _voBankChecked; set { _voBankChecked = value; OnPropertyChanged("VoBankChecked"); } }

        private double b_font_Size;
        public double Font_Size { get => b_font_Size; set { b_font_Size = value; OnPropertyChanged("Font_Size"); } }

        private double _lblStyleSize;
        public double LblStyleSize { get => _lblStyleSize; set { _lblStyleSize = value; OnPropertyChanged("LblStyleSize"); } }

        private VisMobileCustomer _customerListSelected;
        public VisMobileCustomer CustomerListSelected
        {
            get => _customerListSelected;
            set
            {
                if (_customerListSelected != value)
                {
                    SetProperty(ref _customerListSelected, value);

                }
            }
        }

        /// <summary>
        /// Holds the voucher property record whose GetZPRID equals GetPropId. It stays null until
        /// LoadVoucherProperty finds a match, and GetTp is copied from it.
        /// </summary>
        public VisPropVoucherList entProp;

        public Command OnSaveVoucherCommand { get; }
        public Command OnNewVoucherCommand { get; }

        /// <summary>
        /// GetTp and GetPropId are passed together with entProp.GetBook whenever a new voucher
        /// number is requested.
        /// </summary>
        public int GetTp { get; set; }
        public int GetPropId { get; set; }

       
        public VisMobileCustomer CustomerSelected { get; set; }

        public bool IsArab { get; set; }
        private string lang = "en";

        public VoucherViewModel()
        {
            try
            {
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                IsArab = (lang == "ar") ? true : false;

                appService = DependencyService.Get<IMainService>();

                // Cash starts selected and bank cleared; nothing in this class changes one flag
                // when the other is set.
                VoCashChecked = true;
                VoBankChecked = false;

                var tmpFontSize = Preferences.Get("SLSFontSize", "16");
                Font_Size = clsCommon.ToDouble(tmpFontSize);
                var tmpStyleSize = Preferences.Get("SLSLblStyleSize", "16");
                LblStyleSize = clsCommon.ToDouble(tmpStyleSize);

                // The commands are created inside the try, so if an earlier step throws, both stay
                // null and the buttons bind to no command.
                OnSaveVoucherCommand = new Command(OnSaveVoucherCommandClicked);
                OnNewVoucherCommand = new Command(OnNewVoucherCommandClicked);

                try
                {
                    // The user's UReceivePropId is tried first, then the device's ReceivePropId; a
                    // missing or unreadable value leaves GetPropId at 0 instead of failing the page.
                    var tmpZprId = Preferences.Get("UReceivePropId", "0");
                    GetPropId = clsDbase.ToInt32(tmpZprId);
                    if (GetPropId == 0)
                        GetPropId = clsDbase.ToInt32(Preferences.Get("ReceivePropId", "0"));

                }
                catch (Exception)
                {
                }
                // Neither call is awaited, so OnNewVoucherCommandClicked can run before entProp is
                // set. In that case it does nothing, and LoadVoucherProperty calls it again once
                // entProp is loaded.
                LoadVoucherProperty();
                OnNewVoucherCommandClicked();
            }
            catch (Exception ec)
            {
                string zz = ec.Message;
                zz = zz.Replace(@"203.0.113.10,1803", "Server 3").Replace(@"<db-user>", "User").Replace(@"<db-password>", "Pass");

                Application.Current.MainPage.DisplayAlert("Error", zz, "Ok");
            }
        }
        async void LoadVoucherProperty()
        {
            try
            {
                // The property lookup runs only while entProp is null; after that, later calls
                // only check the currency cache.
                if (entProp == null)
                {
                    // A non-empty shared list is reused without reloading; a null list throws on
                    // Count and ends in the error dialog below.
                    if (clsCommon.VoucherPropertyList.Count == 0)
                    {
                        clsCommon.VoucherPropertyList = await appService.LoadAllVoucherProperty();
                    }

                    if (clsCommon.VoucherPropertyList.Count > 0)
                    {
                        // With GetPropId 0, or with no matching GetZPRID, FirstOrDefault returns
                        // null and reading GetTp throws; the catch then shows an error and the
                        // currency load is skipped.
                        entProp = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == GetPropId).FirstOrDefault();
                        GetTp = entProp.GetTp;
                        OnNewVoucherCommandClicked();
                    }
                }

                // Currencies are loaded only when the shared list is null or empty, and only after
                // the property step has finished without throwing.
                if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
                {
                    clsCommon.CurrencyList = await appService.LoadCurrencyList();
                }

            }
            catch (Exception ec)
            {
                // Each catch in this file replaces the same fixed substrings in the message with
                // generic labels before showing it.
                string zz = ec.Message;
                zz = zz.Replace(@"203.0.113.10,1803", "Server 3").Replace(@"<db-user>", "User").Replace(@"<db-password>", "Pass");

                await Application.Current.MainPage.DisplayAlert("Error", zz, "Ok");
            }
        }
      
        async void OnNewVoucherCommandClicked()
        {
            try
            {
                // Returning early leaves every field untouched, so the form keeps its defaults
                // until entProp is loaded.
                if (entProp == null)
                {
                    return;
                }
                // The next number is requested for the property's book, type and id with the fixed
                // argument "1". A failure jumps to the catch, so the date, time and amount keep
                // their previous values.
                VoNumber = (await appService.GetMaxNumVoucher(entProp.GetBook, GetTp, GetPropId, "1")).ToString();

                VoDate = DateTime.Now.Date;
                VoTime = DateTime.Now.ToString("HH:mm");
                VoAmount = 0.0M;
               
                // The selection is replaced by a placeholder with Aid 0 only when there is no
                // current customer; otherwise the previous selection stays.
                if (clsCommon.CurrentCustomerInfo == null)
                {
                    CustomerListSelected = new VisMobileCustomer { Aid = 0, Number = "", NameEnglish = "Not selected", NameOther = "غير محدد" };
                }


            }
            catch (Exception ec)
            {
                string zz = ec.Message;
                zz = zz.Replace(@"203.0.113.10,1803", "Server 3").Replace(@"<db-user>", "User").Replace(@"<db-password>", "Pass");

                await Application.Current.MainPage.DisplayAlert("Error", zz, "Ok");
            }
        }
       

        private async void OnSaveVoucherCommandClicked()
        {

        }
    }
}

/*
 * Backs a payment voucher screen. Bindable properties hold the voucher number, date, time, amount,
 * cash or bank choice, chosen customer and font sizes read from Preferences. The constructor
 * resolves the voucher property id, then starts LoadVoucherProperty, which fills the shared
 * clsCommon caches and picks entProp. Once entProp is set, OnNewVoucherCommandClicked resets the
 * form and asks MainService for the next voucher number. Until then it returns without changing
 * anything.
 */
using Acr.UserDialogs;
using System;
using System.Globalization;
using System.Linq;
using lanreTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor.ViewModels
{
    public class PaymentViewModel :BaseViewModel
    {
        private MainService appService;
        string lang = "en";

        private string _voNumber;
        private DateTime _voDate;
        private string _voTime;
        private Decimal _voAmount;

        private bool _voCashChecked;
        private bool _voBankChecked;

        private double b_font_Size;

        private double _lblStyleSize;

        private VisAccounts _customerListSelected;

        /// <summary>
        /// Stays null until LoadVoucherProperty finds a cached property whose GetZPRID equals
        /// GetPropId. While it is null, new-voucher resets do nothing.
        /// </summary>
        public VisPropVoucherList entProp;
        public string VoNumber
        {
            get { return _voNumber; }
            set
            {
                _voNumber = value;
                OnPropertyChanged(nameof(VoNumber));
            }
        }
        public DateTime VoDate
        {
            get { return _voDate; }
            set
            {
                _voDate = value;
                OnPropertyChanged(nameof(VoDate));
            }
        }
        public string VoTime
        {
            get { return _voTime; }
            set
            {
                _voTime = value;
                OnPropertyChanged(nameof(VoTime));
            }
        }
        public Decimal VoAmount
        {
            get { return _voAmount; }
            set
            {
                _voAmount = value;
                OnPropertyChanged(nameof(VoAmount));
            }
        }

        public bool VoCashChecked
        {
            get { return _voCashChecked; }
            set
            {
                _voCashChecked = value;
                OnPropertyChanged(nameof(VoCashChecked));
            }
        }

       
        public bool VoBankChecked
        {
            get { return _voBankChecked; }
            set
            {
                _voBankChecked = value;
                OnPropertyChanged(nameof(VoBankChecked));
            }
        }

        public double Font_Size
        {
            // Size of font fot the buttons
            get { return b_font_Size; }
            set
            {
                b_font_Size = value;
                OnPropertyChanged(nameof(Font_Size));
            }
        }
        public double LblStyleSize
        {
            get { return _lblStyleSize; }
            set
            {
                _lblStyleSize = value;
                OnPropertyChanged(nameof(LblStyleSize));
            }
        }

        public VisAccounts CustomerListSelected
        {
            get { return _customerListSelected; }
            set
            {
                // Assigning the value already held skips SetProperty, so no change notification is
                // raised for it.
                if (_customerListSelected != value)
                {
                    SetProperty(ref _customerListSelected, value);
                }
            }
        }

        public bool IsArab { get; set; }

        public VisAccounts CustomerSelected { get; set; }

        public Command OnSaveVoucherCommand { get; }
        public Command OnNewVoucherCommand { get; }

        /// <summary>
        /// Copied from entProp.GetTp and passed to GetMaxNumVoucher when a new number is requested.
        /// </summary>
        public int GetTp { get; set; }
        public int GetPropId { get; set; }

        public PaymentViewModel()
        {
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
           
            // TwoLetterISOLanguageName drops the region, so cultures such as ar-SA or ar-EG both
            // give "ar" and set IsArab.
            IsArab = lang == "ar" ? true : false;

            appService = DependencyService.Get<MainService>();
            // A new form starts with cash selected and bank cleared.
            VoCashChecked = true;
            VoBankChecked = false;

            // Missing keys fall back to "16" for both the button font and the label style size.
            string sfontSize = Preferences.Get("SLSFontSize", "16");
            Font_Size = clsCommon.ToDouble(sfontSize);

            string strlblstylesize = Preferences.Get("SLSLblStyleSize", "16");
            LblStyleSize = clsCommon.ToDouble(strlblstylesize);

            OnSaveVoucherCommand = new Command(OnSaveVoucherCommandClicked);
            OnNewVoucherCommand = new Command(OnNewVoucherCommandClicked);

            // The user's UPaymentPropId wins over the device's PaymentPropId. A missing key gives
            // "0", and if ToInt32 throws, GetPropId keeps its default of 0.
            try
            {
                string spid = Preferences.Get("UPaymentPropId", "0");

                GetPropId = clsDbase.ToInt32(spid);
                if (GetPropId == 0)
                    GetPropId = clsDbase.ToInt32(Preferences.Get("PaymentPropId", "0"));
            }
            catch (Exception)
            {

            }

            // LoadVoucherProperty is async void and is not awaited, so the constructor carries on
            // once that method reaches its first await. The call below only acts if entProp is
            // already set, which happens when the property list was cached and no await was
            // reached before the match.
            LoadVoucherProperty();
            OnNewVoucherCommandClicked();


        }

        private async void LoadVoucherProperty()
        {
            if (entProp == null)
            {
                // VoucherPropertyList is a static cache on clsCommon, so the service is asked for
                // it only by the first view model that finds it empty.
                if (clsCommon.VoucherPropertyList.Count == 0)
                {
                    clsCommon.VoucherPropertyList = await appService.LoadAllVoucherProperty();
                }

                if (clsCommon.VoucherPropertyList.Count > 0)
                {
                    // Picks the first property whose GetZPRID matches GetPropId.
                    entProp = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == GetPropId).FirstOrDefault();
                    if (entProp != null)
                    {
                        // The type from the matched property is stored before resetting, since the
                        // voucher number request reads GetTp.
                        GetTp = entProp.GetTp;
                        OnNewVoucherCommandClicked();
                    }

                }
            }

            // Currencies go into the same shared cache and are loaded when it is null or empty.
            // This runs even when entProp was already set.
            if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
            {
                clsCommon.CurrencyList = await appService.LoadCurrencyList();
            }

        }


        private async void OnNewVoucherCommandClicked()
        {
            // Without a voucher property there is no book or type to number from, so the form is
            // left untouched.
            if (entProp == null)
            {
                return;
            }
            // The service returns the next number for this book, type and property id, turned into
            // text for display.
            VoNumber = (await appService.GetMaxNumVoucher(entProp.GetBook, this.GetTp, GetPropId, "1")).ToString();
            // The date keeps only the day, at midnight. The time is 24-hour hours and minutes,
            // e.g. 14:05 rather than 2:05 PM.
            VoDate = DateTime.Now.Date;
            VoTime = DateTime.Now.ToString("HH:mm");
            VoAmount = 0;
            // A placeholder account with Aid 0 and an empty number stands for "no customer yet",
            // with English and Arabic names for either layout.
            CustomerListSelected = new VisAccounts()
            {
                Aid = 0,
                ANo = "",
                ENa = "Not selected",
                ANa = "غير محدد",                
            };
        }

        private async void OnSaveVoucherCommandClicked()
        {

        }


    }
}

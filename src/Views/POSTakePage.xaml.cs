/*
 * Runs a receipt-voucher entry page: it picks the property id from preferences, sets up the view
 * model and services, applies language direction and font sizes, and starts loading lookup lists
 * and the voucher property without waiting for them. Lookup data lives in static lists on
 * clsCommon. Most lists are fetched from IMainService only when empty and are given a FullName in
 * the current language, but customer lists are fetched again on every load. OnAppearing refreshes
 * the voucher number and customers each time the page shows. PrintCommand copies the form fields,
 * and PrintVoucher sends the receipt through the Bluetooth service in four separately printed
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.ViewModels;
using lanreTor.Models;
using lanreTor.Services;
using lanreTor.Views;
using Xamarin.Essentials;
using System.Resources;
using System.Text;

namespace lanreTor.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class POSTakePage : ContentPage {
        /// <summary>
        /// View model set as the binding context in the constructor and again in OnAppearing; it
        /// carries the property id, the selected customer and the matched voucher property entProp.
        /// </summary>
        POSTakeViewModel _viewModel;
        public Nullable<Guid> InvGuid;

        private List<ToolbarItem> invToolBar = new List<ToolbarItem>();
        private IMainService appService;

        #region bluetooth printer
        /// <summary>
        /// Resolved only after the property id check in the constructor passes, so it is unset when
        /// the constructor returns early.
        /// </summary>
        private readonly IBlueToothService _blueToothService;

        private int itemRowNumber;
        /// <summary>
        /// Two-letter culture code. "ar" switches the form to right-to-left, and print labels
        /// compare against "en", so any language other than English gets the Arabic print labels.
        /// </summary>
        private string lang = "en";

        private double pFontSize = 18;
        private double bFont_Size = 18;

        protected System.Text.ASCIIEncoding m_encoding = new System.Text.ASCIIEncoding();

        /// <summary>
        /// Created lazily as an empty ObservableCollection on first read; printer selection in this
        /// page reads clsCommon.DeviceList instead.
        /// </summary>
        public IList<String> DeviceList {
            get {
                if (_deviceList == null) {
                    _deviceList = new ObservableCollection<string>();
                }

                return _deviceList;
            }
            set { _deviceList = value; }
        }
        private IList<String> _deviceList;

        private string _selectedDevice;
        public string SelectedDevice {
            get { return _selectedDevice; }
            set { _selectedDevice = value; }
        }
        #endregion

        #region from Xmal
        /// <summary>
        /// These setters store the value and raise a property-change notification under the
        /// property's own name; IsPrinting stores without notifying.
        /// </summary>
        public double labelStyle {
            get { return _labelStyle; }
            set {
                _labelStyle = value;
                OnPropertyChanged("labelStyle");
            }
        }
        public double Btn_Font_Size {
            get { return _btn__font_Size; }
            set {
                _btn__font_Size = value;
                OnPropertyChanged("Btn_Font_Size");
            }
        }
        public double PageWidth {
            get { return _pageWidth; }
            set {
                _pageWidth = value;
                OnPropertyChanged("PageWidth");
            }
        }
        public double DetailTabletSize {
            get { return _detailTabletSize; }
            set {
                _detailTabletSize = value;
                OnPropertyChanged("DetailTabletSize");
            }
        }
        public int IsPrinting {
            get { return _isPrinting; }
            set { _isPrinting = value; }
        }
        public double Font_Size {
            get { return _font_Size; }
            set {
                _font_Size = value;
                OnPropertyChanged("Font_Size");
            }
        }

        private double _pageWidth;
        private double _detailTabletSize;

        public Entry TextPrinting { get; set; }
        private int _isPrinting;
        private double _labelStyle = 16;
        private double _btn__font_Size = 16;
        private double _font_Size = 16;

        private long rptOpt;
        private bool GetEdit;

        private int GetPropId {get;set;}
        private string base64Header = "";
        private string base64Footer = "";
        private string HeaderLeft = "";
        private string HeaderCenter = "";
        private string HeaderRight = "";
        private string FooterLeft = "";
        private string FooterCenter = "";
        private string FooterRight = "";
        string colsTitle = "";
        private int PropAccDC;
        /// <summary>
        /// Set to true in the constructor when bit 3 (value 8) of the voucher property's GetOpt2 is
        /// set.
        /// </summary>
        bool ToPrinter = false;
        bool EditPrzs = true;
        bool IsAdmin = true;
        /// <summary>
        /// The enabled state voucherBtn2 is restored to after each print attempt, whatever the
        /// outcome.
        /// </summary>
        bool AllowPrint = true;
        public int GetTp { get; set; }
        private int HowBillProp;
        bool DelegateIsUser = false;
        bool PriceIncludeTax = false;
        int DelegateId = 0;
        #endregion

        /// <summary>
        /// Setup runs in stages, each with its own catch, so a failure in one stage is shown and
        /// later stages still run; only a missing property id stops the constructor early.
        /// </summary>
        public POSTakePage(Nullable<Guid> iGuid = default(Nullable<Guid>)) {
            InitializeComponent();
            try {
                GetTp = 23;
                GetPropId = 0;
               try {
                    appService = DependencyService.Get<IMainService>();
                    BindingContext = new PrintPageViewModel();
                    // The second assignment replaces the first, so POSTakeViewModel is the binding
                    // context that remains.
                    BindingContext = _viewModel = new POSTakeViewModel();
                } catch (Exception) {
                   
                }
                try {
                    int getPid = 0;
                    GetPropId = 0;
                    try {
                       // The user-specific id is tried first and ReceivePropId is the fallback;
                       // for example UReceivePropId "0" and ReceivePropId "7" give property id 7.
                       getPid = clsDbase.ToInt32(Preferences.Get("UReceivePropId", "0"));
                    } catch (Exception) {
                        
                    }
                    if (getPid == 0) { getPid = clsDbase.ToInt32(Preferences.Get("ReceivePropId", "0")); }
                    GetPropId = clsDbase.ToInt32(getPid);
                    _viewModel.GetPropId = clsDbase.ToInt32(getPid);

                } catch (Exception ex) {
                    DisplayAlert("Error", ex.Message, "Ok");
                }
                // Returning here skips everything below, including language setup, printer
                // selection, the Bluetooth service and list loading.
                if(GetPropId == 0 || _viewModel.GetPropId == 0) { DisplayAlert("Error", "Property not defined", "Ok"); return;}
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                this.visTakeForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                clsCommon.IsArabic = lang == "ar" ? true : false;
                MyDate.Date = DateTime.Now;
                MyTime.Time = DateTime.Now.TimeOfDay;

                // Preferences.Get returns "InnerPrinter" only when the key is missing; a stored
                // empty name falls through to the first known device, which is saved back, and
                // last to "InnerPrinter".
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
                if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0)) {
                    SelectedDevice = clsCommon.DeviceList[0];
                    Preferences.Set("SLSPrinterName", SelectedDevice);
                }
                if (string.IsNullOrEmpty(SelectedDevice)) { SelectedDevice = "InnerPrinter"; }

                _blueToothService = DependencyService.Get<IBlueToothService>();
                IsPrinting = 0;
                // The chained assignment sets the shared clsCommon.Font_Size to 18 and copies it
                // into pFontSize; bFont_Size is then published as the application resource
                // "bFont_Size".
                pFontSize = (double)(clsCommon.Font_Size = 18);
                bFont_Size = clsCommon.Font_Size;
                Application.Current.Resources["bFont_Size"] = bFont_Size;
                _viewModel.MyItemSelected = null;
                // LoadAllLists is async void and not awaited, so the constructor continues as soon
                // as that method reaches its first pending await.
                LoadAllLists();

                // A stored page width of 100 or less is not used; for example 80 gives 360.
                if (clsCommon.Page_Width > 100)
                    PageWidth = clsCommon.Page_Width;
                else
                    PageWidth = 360;

                // Tests bit 3 (value 8) of SLSSettingsOptions: a value of 12 has the bit set and
                // skips reading report data, while 4 reads it.
                if (!Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 3))))
                    ReadReportData();
                 // The navigation bar is green while the user is logged in online and blue
                 // otherwise.
                 if (clsModule.UserLoginOnline) {
                     ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).BarBackgroundColor = Color.MediumSeaGreen;
                 } else {
                     ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).BarBackgroundColor = Color.DodgerBlue;
                 }

                // Date, time, language and direction are set a second time here; _font_Size is
                // assigned to the field directly, so no change notification is raised for it.
                try {
                    MyDate.Date = DateTime.Now;
                    MyTime.Time = DateTime.Now.TimeOfDay;
                    lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                    this.visTakeForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                    clsCommon.IsArabic = lang == "ar" ? true : false;
                    _font_Size = clsCommon.Font_Size;
                } catch (Exception ex) {
                    DisplayAlert("Error", ex.Message, "Ok");
                }
                try {

                    // Second call of LoadAllLists; because customer lists are reset on each call,
                    // this fetches customers again.
                    LoadAllLists();
                    _font_Size = clsCommon.Font_Size;
                    // Both sizes are read as strings from preferences with "16" as the default and
                    // parsed to double.
                    double lstSize = clsCommon.ToDouble(Preferences.Get("SLSLblStyleSize", "16"));
                    double fSize = clsCommon.ToDouble(Preferences.Get("SLSFontSize", "16"));
                    Font_Size = fSize;
                    SetLabelsFontSize(lstSize, fSize);
                    // Not awaited; it loads the voucher property and voucher number only while
                    // entProp is still null.
                    LoadVoucherProperty();
                } catch (Exception ex) {
                    DisplayAlert("Error", ex.Message, "Ok");
                }

                // The print button starts from AllowPrint and may then be disabled by bit 4 of the
                // voucher property below.
                voucherBtn2.IsEnabled = AllowPrint;
                try {
                    if (clsModule.UserLoginOnline) {
                        ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).BarBackgroundColor = Color.MediumSeaGreen;
                    } else {
                        ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).BarBackgroundColor = Color.DodgerBlue;
                    }

                    int accDC = 0;
                    if (clsCommon.VoucherPropertyList.Count > 0) {
                        // Matches the voucher property whose GetZPRID equals this page's property
                        // id; its GetOpt2 flags drive the two checks below.
                        _viewModel.entProp = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == GetPropId).FirstOrDefault();
                        if (_viewModel.entProp != null) { accDC = _viewModel.entProp.GetOpt2; }
                    }
                    // Example: GetOpt2 = 24 (8 + 16) sets ToPrinter and also disables voucherBtn2,
                    // while 8 only sets ToPrinter.
                    if (Convert.ToBoolean(accDC & Convert.ToInt64(Math.Pow(2, 3)))) { ToPrinter = true; }
                    if (Convert.ToBoolean(accDC & Convert.ToInt64(Math.Pow(2, 4)))) { voucherBtn2.IsEnabled = false; }
                    MyCustomerList.IsEnabled = true;
                    CustomerCode.IsEnabled = true;
                    // With a current customer set, the picker selects the entry whose Aid equals
                    // that customer's Id (the last match wins), then the picker and code entry are
                    // locked. If the customer load has not completed yet, the list scanned here
                    // can still be empty and nothing is selected.
                    if (clsCommon.CurrentCustomerInfo != null) {
                        for (int i = 0; i < clsCommon.CustomerList.Count; i++) {
                            if (clsCommon.CustomerList[i].Aid == clsCommon.CurrentCustomerInfo.Id) {
                                MyCustomerList.SelectedIndex = i;
                                _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                            }
                        }
                        MyCustomerList.IsEnabled = false;
                        CustomerCode.IsEnabled = false;
                    }

                } catch (Exception ex) {
                    DisplayAlert("Error", ex.Message, "Ok");
                }

            } catch (Exception ex) {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Finds the voucher property for the view model's property id, copies its GetTp, and asks
        /// the service for the next voucher number using the property's book, the type, the
        /// property id and "1". The voucher property list is fetched only when empty, and
        /// currencies are fetched when missing.
        /// </summary>
        async void LoadVoucherProperty()  {
            try {
                if (_viewModel.entProp == null) {
                    if (clsCommon.VoucherPropertyList.Count == 0) {
                        clsCommon.VoucherPropertyList = await appService.LoadAllVoucherProperty();
                    }
                    if (clsCommon.VoucherPropertyList.Count > 0) {
                        _viewModel.entProp = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == _viewModel.GetPropId).FirstOrDefault();
                        _viewModel.GetTp = _viewModel.entProp.GetTp;
                        MyNumber.Text = (await appService.GetMaxNumVoucher(_viewModel.entProp.GetBook, _viewModel.GetTp, _viewModel.GetPropId, "1")).ToString();
                    }
                }
                if(clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0) {
                    clsCommon.CurrencyList = await appService.LoadCurrencyList();
                }
            }
            catch (Exception ex) {
                // Fixed substrings of the error message are replaced with short labels before the
                // message is shown.
                string serror = ex.Message;
                serror = serror.Replace("203.0.113.10,1803", "Server 3");
                serror = serror.Replace("DB_USER_PLACEHOLDER", "User");
                serror = serror.Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                await App.Current.MainPage.DisplayAlert("Error", serror, "Ok");
            }
        }

        /// <summary>
        /// Queued on the main thread instead of set directly in the handler; it places the cursor
        /// at the start and selects the whole text, or nothing when the text is null.
        /// </summary>
        void MyAmount_Focused(object sender, FocusEventArgs e) {
            this.Dispatcher.BeginInvokeOnMainThread(() => {
                MyAmount.CursorPosition = 0;
                MyAmount.SelectionLength = MyAmount.Text == null ? 0 : MyAmount.Text.Length;
            });
        }

        /// <summary>
        /// Looks up an item by Id in the shared item list, first through LINQ and then by a linear
        /// scan; returns null when no item matches.
        /// </summary>
        VisMobileItem GetItemData(int Mid)
        {
            VisMobileItem getItem = null;
            if (clsCommon.ItemList != null) {
                getItem = clsCommon.ItemList.Where(x => x.Id == Mid)
                    .FirstOrDefault();
            }
            if (getItem == null) {
                for (int i = 0; i < clsCommon.ItemList.Count; i++) {
                    if (clsCommon.ItemList[i].Id == Mid) {
                        getItem = clsCommon.ItemList[i];break;
                    }
                }
            }
            return getItem;
        }

        /// <summary>
        /// Same lookup pattern as GetItemData, matching units by Uid in the shared units list.
        /// </summary>
        VisMatUnits GetItemUnitData(int getUID) {
            VisMatUnits getUnit = null;
            if (clsCommon.ItemUnitsList != null) {
                getUnit = clsCommon.ItemUnitsList.Where(u => u.Uid == getUID)
                       .FirstOrDefault();
            }
            if (getUnit == null) {
                for (int i = 0; i < clsCommon.ItemUnitsList.Count; i++) {
                    if (clsCommon.ItemUnitsList[i].Uid == getUID) {
                        getUnit = clsCommon.ItemUnitsList[i]; break;
                    }
                }
            }
            return getUnit;
        }

        /// <summary>
        /// Makes sure the shared item and unit lists are loaded, fetching each only when it is
        /// empty, and gives units their language-specific FullName.
        /// </summary>
        async void ReadInvData(Nullable<Guid> invGuid) {
            VisMobileItem getItem = new VisMobileItem();
            VisMatUnits getUnit = new VisMatUnits();
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0) {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }

            if (clsCommon.ItemUnitsList.Count == 0) {
                clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                foreach (var item in clsCommon.ItemUnitsList) {
                    item.FullName = clsCommon.IsArabic ? item.uANa : item.uENa;
                }
            }

        }

        void GetFieldState() {
            // Number, date, time and customer fields are editable only when the view model is not
            // editing an existing voucher.
            bool IsEdit = _viewModel.GetEdit ? false : true;
            MyNumber.IsEnabled = IsEdit;
            MyDate.IsEnabled = IsEdit;
            MyTime.IsEnabled = IsEdit;
            CustomerCode.IsEnabled = IsEdit;
            MyCustomerList.IsEnabled = IsEdit;
        }

        /// <summary>
        /// Fills the shared lookup lists in order: accounts, customers, delegate customers,
        /// currencies and item units. Each list gets FullName from its Arabic field when
        /// clsCommon.IsArabic is true, otherwise from its English field. Any failure stops the
        /// remaining loads and is reported through the main page.
        /// </summary>
        async void LoadAllLists() {
            try {
                if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0) {
                    clsCommon.AccountsList = await appService.LoadAccountsList();
                }

                if (clsCommon.AccountsList.Count > 0) {
                    foreach (var item in clsCommon.AccountsList) {
                        item.FullName = clsCommon.IsArabic ? item.ANa : item.ENa;
                    }
                }

                // The list is replaced with a new empty one first, so the check below always
                // passes and customers are fetched on every call.
                clsCommon.CustomerList = new List<VisMobileCustomer>();
                if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0) {
                    clsCommon.CustomerList = await appService.LoadCustomersList();
                }

                if (clsCommon.CustomerList.Count > 0) {
                    foreach (var item in clsCommon.CustomerList) {
                        item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                    }
                }
                clsCommon.DelegateCustomerList = new List<VisMobileCustomer>();
                if (clsCommon.DelegateCustomerList == null || clsCommon.DelegateCustomerList.Count == 0) {
                    // Delegate customers are fetched for clsModule.PropDelegateID; the list is
                    // reset first in the same way, so it is fetched on every call.
                    clsCommon.DelegateCustomerList = await appService.LoadDelegateCustomersList(clsModule.PropDelegateID);
                }
                if (clsCommon.DelegateCustomerList.Count > 0) {
                    foreach (var item in clsCommon.DelegateCustomerList) {
                        item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                    }
                }
                // When the delegate has any customers, they replace the full customer list, so the
                // picker offers only the delegate's customers.
                if (clsCommon.DelegateCustomerList.Count > 0) { clsCommon.CustomerList = clsCommon.DelegateCustomerList; }

                if (clsCommon.CustomerList != null) { MyCustomerList.ItemsSource = clsCommon.CustomerList; }

                if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0) {
                    clsCommon.CurrencyList = await appService.LoadCurrencyList();
                }
                if (clsCommon.CurrencyList.Count > 0) {
                    foreach (var item in clsCommon.CurrencyList) {
                        item.FullName = clsCommon.IsArabic ? item.ANa : item.ENa;
                    }
                }

                if (clsCommon.ItemUnitsList == null || clsCommon.ItemUnitsList.Count == 0) {
                    clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                }
                if (clsCommon.ItemUnitsList.Count > 0) {
                    foreach (var item in clsCommon.ItemUnitsList) {
                        item.FullName = clsCommon.IsArabic ? item.uANa : item.uENa;
                    }
                }
            }
            catch (Exception ex) {
                string serror = ex.Message;
                serror = serror.Replace("203.0.113.10,1803", "Server 3");
                serror = serror.Replace("DB_USER_PLACEHOLDER", "User");
                serror = serror.Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                await App.Current.MainPage.DisplayAlert("Error", serror, "Ok");
            }
        }

        /// <summary>
        /// fs sizes the labels, inputs and customer picker, while btnSize applies only to
        /// voucherBtn1.
        /// </summary>
        private void SetLabelsFontSize(double fs, double btnSize) {
            try {
                voucherLabel1.FontSize = fs;
                voucherLabel2.FontSize = fs;
                voucherLabel3.FontSize = fs;
                voucherLabel4.FontSize = fs;
                voucherLabel5.FontSize = fs;
                MyNumber.FontSize = fs;
                MyDate.FontSize = fs;
                MyTime.FontSize = fs;
                MyAmount.FontSize = fs;
                MyNumber.FontSize = fs;
                voucherBtn1.FontSize = btnSize;
                MyCustomerList.FontSize = fs;
            } catch (Exception ex) {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so it does not pop this
            // page.
            return true;
        }

        protected override async void OnAppearing()
        {
            try {
                base.OnAppearing();
                // The voucher number is fetched again each time the page appears. If entProp is
                // still null because LoadVoucherProperty has not finished, LoadVoucherProperty
                // fills the number once it has loaded entProp.
                if (_viewModel.entProp != null) MyNumber.Text = (await appService.GetMaxNumVoucher(_viewModel.entProp.GetBook, _viewModel.GetTp, _viewModel.GetPropId, "1")).ToString();
                // Customers and delegate customers are reset and fetched on every appearance, with
                // delegate customers replacing the full list when any exist, as in LoadAllLists.
                clsCommon.CustomerList = new List<VisMobileCustomer>();
                if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0) {
                    clsCommon.CustomerList = await appService.LoadCustomersList();
                }
                if (clsCommon.CustomerList.Count > 0) {
                    foreach (var item in clsCommon.CustomerList) {
                        item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                    }
                }
                clsCommon.DelegateCustomerList = new List<VisMobileCustomer>();
                if (clsCommon.DelegateCustomerList == null || clsCommon.DelegateCustomerList.Count == 0) {
                    clsCommon.DelegateCustomerList = await appService.LoadDelegateCustomersList(clsModule.PropDelegateID);
                }
                if (clsCommon.DelegateCustomerList.Count > 0) {
                    foreach (var item in clsCommon.DelegateCustomerList) {
                        item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                    }
                }
                if (clsCommon.DelegateCustomerList.Count > 0) { clsCommon.CustomerList = clsCommon.DelegateCustomerList; }

                // Restores the view model as binding context.
                BindingContext = _viewModel;
            } catch (Exception ex) {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// An empty search box restores the full customer list; otherwise the picker shows
        /// customers whose English name, other name or code contains the text, compared
        /// case-sensitively.
        /// </summary>
        private void OnCommandSearchCustomers(object sender, EventArgs e)
        {
            try {
                var textValue = CustomerCode.Text;
                if (textValue == null || textValue == "") {
                    this.MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }
                var filtered = clsCommon.CustomerList.Where(x => x.NameEnglish.Contains(textValue) ||
                                                                 x.NameOther.Contains(textValue) ||
                                                                  x.Code.Contains(textValue)).ToList();
                this.MyCustomerList.ItemsSource = filtered;
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Copies the number, amount, customer name, customer tax number and note into the vMy
        /// fields and passes them to PrintVoucher. Returns false only when an exception reaches
        /// this method's own catch.
        /// </summary>
        async Task<bool> PrintCommand(string invNumber, string invAmount, string invTax, string invDiscount, string invRowDis)
        {
            try {
                // The print button is disabled while printing, to block repeat presses, and the
                // finally block resets it to AllowPrint in every case.
                voucherBtn2.IsEnabled = false;
                vMyNumber = MyNumber.Text;
                vMyAmount = MyAmount.Text;
                // With no customer selected, the agent name and tax number are left empty.
                vMyAgent = "";
                vMyTaxNumber = "";
                if (_viewModel.CustomerSelected != null) {
                    // The English customer name is used only when lang is "en"; every other
                    // language gets NameOther.
                    vMyAgent = lang == "en" ? _viewModel.CustomerSelected.NameEnglish : _viewModel.CustomerSelected.NameOther;
                    vMyTaxNumber = _viewModel.CustomerSelected.TaxIdNumber;
                }
                vMyNote = MyNote.Text;
                await PrintVoucher(vMyNumber, vMyAmount, vMyAgent, vMyTaxNumber, vMyNote);
                return true;
            } catch (Exception ex) {
                await DisplayAlert("Error", ex.Message, "Ok");
                return false;
            } finally {

                voucherBtn2.IsEnabled = AllowPrint;
            }

        }

        /// <summary>
        /// Values captured from the form for the most recent print.
        /// </summary>
        string vMyNumber = "";
        string vMyAmount = "";
        string vMyAgent = "";
        string vMyTaxNumber = "";
        string vMyNote = "";


        /// <summary>
        /// Builds the receipt as four text blocks and sends each with its own call to the Bluetooth
        /// service, each with different formatting arguments: company header, title, body, and
        /// signature with footer. Any exception is shown with the title "Error,1" and makes the
        /// method return false.
        /// </summary>
        async Task<bool> PrintVoucher(string voNumber, string voAmount, string voCustName, string voCustTax, string voNote)
        {
            string tData = "";
            string voTitle = "";
            string usrName = "";
            string c_name = "";
            string taxNumber = "";
            try {
                if (lang == "en") {
                    voTitle = voTitle.PadRight(10, ' ');
                    
                } else {
                    voTitle = voTitle.PadRight(10, ' ');
                }
      
                try {
                    c_name = Preferences.Get("SLSCompanyName", "");
                    taxNumber = Preferences.Get("SLSVATNumber", "");
                    var c_addrs = Preferences.Get("SLSAddress", "");
                    usrName = Preferences.Get("visUserName", "");
                } catch (Exception) { }

                // Printer selection repeats the constructor's rule: stored name, then the first
                // known device (saved back), then "InnerPrinter".
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
                if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0)) {
                    SelectedDevice = clsCommon.DeviceList[0];
                    Preferences.Set("SLSPrinterName", SelectedDevice);
                }
                if (string.IsNullOrEmpty(SelectedDevice)) { SelectedDevice = "InnerPrinter"; }

                tData += Environment.NewLine;

                // The company name and VAT number lines are added only when the stored preferences
                // are non-empty.
                if (!string.IsNullOrEmpty(c_name)) {
                    tData += c_name + Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(taxNumber)) {
                    tData += (lang == "en" ? "VAT Number: " : "الرقم الضريبي: ") + Environment.NewLine;
                    tData += taxNumber + Environment.NewLine;
                }
                // tData starts with a newline, so this block is never empty and is always sent,
                // even with no company data.
                if (!string.IsNullOrEmpty(tData)) {
                    await _blueToothService.Print(SelectedDevice, tData, 1, 2, 1);
                }

                // Environment.NewLine is never null, so each later block likewise starts with a
                // newline and its emptiness check always passes.
                tData = Environment.NewLine ?? "";
                tData += (lang == "en" ? "Receipt" : "سند قبض") + Environment.NewLine;
                tData += (lang == "en" ? "Copy" : "نسخة") + Environment.NewLine;
                if (!string.IsNullOrEmpty(tData)) {
                    await _blueToothService.Print(SelectedDevice, tData, 1, 3, 1);
                }

                tData = Environment.NewLine ?? "";
                tData += (lang == "en" ? "Number: " : "الرقم: ") + voNumber + Environment.NewLine;
                // The printed date and time come from the clock at print time, not from the page's
                // date and time pickers.
                tData += (lang == "en" ? "Date: " : "التاريخ: ") + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + Environment.NewLine;
                // This label is chosen by clsCommon.IsArabic, unlike the others, which compare
                // lang with "en". The amount text is parsed and formatted with two decimals in the
                // current culture; for example "1234.5" prints as 1,234.50 under an English
                // culture.
                tData += (clsCommon.IsArabic ? "المبلغ" : "Amount") + "= " + clsDbase.ToDouble(voAmount).ToString("n2") + Environment.NewLine;
                tData += (lang == "en" ? "Received from Mr." : "استلمنا من السيد.") + Environment.NewLine;
                tData += (lang == "en" ? "Customer: " : "العميل: ") + voCustName + Environment.NewLine;
                // The customer tax line pair is printed only when the customer has a tax number.
                if (!string.IsNullOrEmpty(voCustTax)) {
                    tData += (lang == "en" ? "Tax number" : "الرقم الضريبي") + Environment.NewLine;
                    tData += voCustTax + Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(voNote)) {
                    tData += (lang == "en" ? "Note: " : "البيان: ") + voNote + Environment.NewLine;
                }
                // The recipient is the stored login name from visUserName.
                tData += (lang == "en" ? "Recipient: " : "المستلم: ") + usrName + Environment.NewLine;
                tData += Environment.NewLine;
                if (!string.IsNullOrEmpty(tData)) {
                    await _blueToothService.Print(SelectedDevice, tData, 2, 1, 1);
                }

                tData = Environment.NewLine ?? "";
                // The signature label is followed by four blank lines to leave space for signing.
                tData += (lang == "en" ? "Signature: " : "التوقيع: ") + Environment.NewLine;
                tData += Environment.NewLine;
                tData += Environment.NewLine;
                tData += Environment.NewLine;
                tData += Environment.NewLine;

                // The footer text from SLSPageFooterText is appended with two trailing newlines
                // only when it is set.
                string ttc = Preferences.Get("SLSPageFooterText", "");
                if (!string.IsNullOrEmpty(ttc)) {
                    tData += ttc;
                    tData += Environment.NewLine;
                    tData += Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(tData)) {
                    await _blueToothService.Print(SelectedDevice, tData, 1, 3, 1);
                }
                return true;
            } catch (Exception ex) {
                await DisplayAlert("Error,1", ex.Message, "Ok");
                return false;
            }
        }

        /// <summary>
        /// Copies the header and footer images and texts, report options and column titles from
        /// clsCommon.GetReportDataAsync into this page's fields. A null result keeps the empty
        /// defaults, and any exception is ignored.
        /// </summary>
        async void ReadReportData()
        {
            try {
                var getRptDate = await clsCommon.GetReportDataAsync();
                if (getRptDate != null) {
                    base64Header = getRptDate.HeaderImage;
                    HeaderLeft = getRptDate.HeaderLeft;
                    HeaderCenter = getRptDate.HeaderCenter;
                    HeaderRight = getRptDate.HeaderRight;
                    base64Footer = getRptDate.FooterImage;
                    FooterLeft = getRptDate.FooterLeft;
                    FooterCenter = getRptDate.FooterCenter;
                    FooterRight = getRptDate.FooterRight;
                    rptOpt = getRptDate.ReportOptions;
                    colsTitle = getRptDate.ColumnsTitle;
                }
            } catch (Exception) {
            }
        }
    }
}

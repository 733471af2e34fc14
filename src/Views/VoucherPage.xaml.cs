/*
 * Runs a voucher entry screen. The constructor finds the voucher property id in preferences, loads
 * shared lookup lists into static clsCommon collections, and reads option bit flags that decide
 * admin rights and printing. It may also lock the customer picker to the current customer. The
 * user picks a customer, types an amount and saves; SaveVoucherData checks the form, builds one
 * VisTakePaymentInfo with a single detail line, fetches a fresh voucher number and sends it
 * through IMainService. After a successful save it adds a visit record, may print the voucher
 * through IBlueToothService in several separate blocks, and resets the view model for the next
 * entry. Values captured at save time stay in fields so the reprint button can print the last
 * voucher again.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using lanreTor.Services;
using lanreTor.ViewModels;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ZXing;
using System.Text.RegularExpressions;
using System.Globalization;
using lanreTor.Models;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoucherPage : ContentPage
    {
        /// <summary>
        /// Also used as the BindingContext. The property record (entProp), the type (GetTp), the
        /// property id and the form values read during a save all come from this instance.
        /// </summary>
        VoucherViewModel _viewModel;
        public static readonly byte[] QR_CODE = { 0x1B, 0x5A, 0x00, 0x02, 0x06, 0x17, 0x00 };
        protected System.Text.ASCIIEncoding m_encoding = new System.Text.ASCIIEncoding();
        private IMainService appService;
        private readonly IBlueToothService _blueToothService;

        /// <summary>
        /// Printer name passed to every IBlueToothService.Print call. It is resolved in the
        /// constructor and again at the start of each print.
        /// </summary>
        private string _selectedDevice;
        public string SelectedDevice
        {
            set
            {
                _selectedDevice = value;
            }
            get
            {
                return _selectedDevice;
            }
        }

        private int _isPrinting;
        public int IsPrinting
		{
            set
            {
                _isPrinting = value;
            }
            get
            {
                return _isPrinting;
            }
        }

        /// <summary>
        /// The setter raises its change notification under the name "labelStyle", so bindings must
        /// use that exact string.
        /// </summary>
        private double _labelStyle = 16;
        public double labelStyle
        {
            get
            {
                return _labelStyle;
            }
            set
            {
                _labelStyle = value;
                OnPropertyChanged("labelStyle");
            }
        }
		/// <summary>
		/// The constructor sometimes writes this backing field directly, which raises no change
		/// notification; only assignments through Font_Size notify bindings.
		/// </summary>
		private double _font_Size = 16;
        public double Font_Size
		{
            get
            {
                return _font_Size;
            }
            set
            {
                _font_Size = value;
                OnPropertyChanged("Font_Size");
            }
        }

        //------------------Start Language---------------------
        string lang = "en";
        //------------------End Language---------------------

        //------------------------------------ParamVoucher--------------------------------------------
        private string vMyNumber = "";
        /// <summary>
        /// These vMy* fields, with vMyNumber above, hold the values captured during the last save.
        /// PrintVoucher gets them both right after saving and on reprint, so they outlive the reset
        /// of the form.
        /// </summary>
        private string vMyAmount = "";
        private string vMyAgent = "";
        private string vMyTaxNumber = "";
        private string vMyNote = "";
        /// <summary>
        /// Starts true. The constructor may clear it from the property option bits or from the user
        /// block flag, and it decides whether the reprint button is enabled.
        /// </summary>
        private bool AllowPrint = true;
        /// <summary>
        /// When true, the voucher is printed right after a successful save. It is set from property
        /// option bit 3, or at save time from a settings preference bit.
        /// </summary>
        private bool ToPrinter = false;
        /// <summary>
        /// Overwritten in the constructor from bit 1 of the UOpt1PropId preference.
        /// </summary>
        private bool IsAdmin = true;
        /// <summary>
        /// Voucher property id resolved from preferences. Zero means no property, and the
        /// constructor then stops early.
        /// </summary>
        private int GetPropId { get; set; }
        /// <summary>
        /// Type and GUID of the last saved voucher. They are the key used when counting and
        /// recording prints.
        /// </summary>
        private int entGetTp = 0;
        private string entGetGUID = "";
        /// <summary>
        /// Blocks a second save from starting while one is still running. Only voucherBtn1_Clicked
        /// sets and clears it.
        /// </summary>
        private bool isSaving = false;

        /// <summary>
        /// Print header and footer taken from the selected property. When they are empty,
        /// PrintVoucher falls back to the company name and VAT preferences, and to the footer
        /// preference.
        /// </summary>
        private string invPropHeader = "";
        private string invPropFooter = "";


        /// <summary>
        /// Each setup step runs in its own try block, so a failure in one step shows an alert (not
        /// awaited) and the next step still runs. The only early exit is a missing property id.
        /// </summary>
        public VoucherPage ()
		{
            // Set before InitializeComponent, so the value is already in place while the XAML is
            // built.
            clsCommon.TransactionTypeCode = 1001;
            InitializeComponent();
            try
			{
                appService = DependencyService.Get<IMainService>();
                // This PrintPageViewModel is replaced on the next line; the page ends up bound to
                // the VoucherViewModel, which is also kept in _viewModel.
                BindingContext = new lanreTor.ViewModels.PrintPageViewModel();
                BindingContext = _viewModel = new VoucherViewModel();
            }
            catch (Exception ex)
			{
                DisplayAlert("Error", ex.Message, "Ok");
            }
            //-------------------------------------------------------------
            try
            {
                // The stored printer name is used, defaulting to "InnerPrinter" when the key is
                // absent. If an empty name was stored, the first known device is used and saved
                // back. If there are no devices, "InnerPrinter" is used without saving.
                // PrintVoucher repeats these same steps before each print.
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
                if (string.IsNullOrEmpty(SelectedDevice) == true)
				{
                    if (clsCommon.DeviceList.Count > 0)
					{
                        SelectedDevice = clsCommon.DeviceList[0];
                        Preferences.Set("SLSPrinterName", SelectedDevice);
                    }
                }
                if (string.IsNullOrEmpty(SelectedDevice) == true)
				{
                    SelectedDevice = "InnerPrinter";
                }
                _blueToothService = DependencyService.Get<IBlueToothService>();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
            //------------------------------------------------------------
            try
            {
                // The user key UReceivePropId is read first, and ReceivePropId is used only when
                // that gives 0. A conversion failure on the first key is ignored so the fallback
                // still runs. Example: UReceivePropId "0" and ReceivePropId "5" give 5.
                int iPropId = 0;
                GetPropId = 0;
                try
				{
                    iPropId = clsDbase.ToInt32(Preferences.Get("UReceivePropId", "0"));
				}
                catch (Exception)
				{
				}
                if (iPropId == 0)
				{
                    iPropId = clsDbase.ToInt32(Preferences.Get("ReceivePropId", "0"));
                }
                GetPropId = clsDbase.ToInt32(iPropId);
                _viewModel.GetPropId = clsDbase.ToInt32(iPropId);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
            // Without a property id the rest of the constructor is skipped, so no dates, language,
            // lists, options or customer lock are set up.
            if (GetPropId == 0 || _viewModel.GetPropId == 0)
			{
                DisplayAlert("Error", "Property not defined", "Ok");
                return;
            }
            //----------------------------------------------------
            try
            {
                // The date and time pickers start at the current moment. The visit record later
                // reads its date and time from them.
                MyDate.Date = System.DateTime.Now;
                MyTime.Time = System.DateTime.Now.TimeOfDay;
                // Only the two-letter code "ar" switches to right-to-left and Arabic names; every
                // other language counts as non-Arabic. lang also picks the English or Arabic
                // printed labels, and SaveVoucherData compares it with "en" to choose the customer
                // name.
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                slsVoucherForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                clsCommon.IsArabic = lang == "ar" ? true : false;
                clsModule.Sty_Ar = clsCommon.IsArabic;
                _font_Size = clsCommon.Font_Size;
            }
            catch (Exception ex)
			{
                DisplayAlert("Error", ex.Message, "Ok");
            }
            //-------------------------------------------
            try
            {
                // LoadAllLists and LoadVoucherProperty are async void, so the constructor does not
                // wait for them. Each runs synchronously up to its first awaited service call, and
                // the rest finishes later, after the constructor has moved on.
                LoadAllLists();
                _font_Size = clsCommon.Font_Size;
                // Labels take SLSLblStyleSize and the save button takes SLSFontSize; both default
                // to 16 when the preference is missing.
                double fs = clsCommon.ToDouble(Preferences.Get("SLSLblStyleSize", "16"));
                double btnSize = clsCommon.ToDouble(Preferences.Get("SLSFontSize", "16"));
                Font_Size = btnSize;
                SetLabelsFontSize(fs, btnSize);

                // If the property list is already cached, this sets entProp synchronously, before
                // the option checks below run.
                LoadVoucherProperty();
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
            ////-------------------------------------------
            try
            {
                // Bit 1 (value 2) of UOpt1PropId marks an admin. Example: 6 (binary 110) & 2 = 2,
                // so admin; 5 (binary 101) & 2 = 0, so not admin.
                if (Convert.ToBoolean(clsDbase.ToInt32(Preferences.Get("UOpt1PropId", "0")) & Convert.ToInt64(Math.Pow(2, 1))))
                {
                    IsAdmin = true;
                }
                else IsAdmin = false;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
            //-------------------------------------------
            try
            {
                // The navigation bar colour shows whether the user is logged in online
                // (MediumSeaGreen) or not (DodgerBlue). The cast assumes the main page is a
                // NavigationPage.
                if (clsModule.UserLoginOnline == true)
                {
                    NavigationPage _page = (NavigationPage)Application.Current.MainPage;
                    _page.BarBackgroundColor = Color.MediumSeaGreen;
                }
                else
                {
                    NavigationPage _page = (NavigationPage)Application.Current.MainPage;
                    _page.BarBackgroundColor = Color.DodgerBlue;
                }

                // iPropOp2 stays 0 if the property is not found. That leaves every option bit off:
                // ToPrinter stays false and the property blocks no printing.
                int iPropOp2 = 0;
                if (clsCommon.VoucherPropertyList.Count > 0)
                {
                    // entProp is looked up again in the cached list by GetPropId, and the print
                    // header and footer are copied from it.
                    _viewModel.entProp = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == GetPropId).FirstOrDefault();
                    if (_viewModel.entProp != null)
                    {
                        iPropOp2 = _viewModel.entProp.GetOpt2;

                        invPropHeader = _viewModel.entProp.PrnHeader;
                        invPropFooter = _viewModel.entProp.PrnFooter;
                    }
                }
                // Bit 3 (value 8) of the property's second option word turns on printing after
                // save. Example: GetOpt2 = 24 has bits 3 and 4 set, so it prints automatically
                // and, for non-admins, also disables reprinting.
                if (Convert.ToBoolean(iPropOp2 & Convert.ToInt64(Math.Pow(2, 3))))
                {
                    ToPrinter = true;
                }


                if (!IsAdmin)
                {
                    // For non-admins, bit 4 (value 16) disables printing; admins always keep it.
                    if (Convert.ToBoolean(iPropOp2 & Convert.ToInt64(Math.Pow(2, 4))))
                    {
                        AllowPrint = false;
                    }
                }
                else AllowPrint = true;
                //-------------------------
                if (AllowPrint)
                {
                    // The user-level block overrides both cases, admins included.
                    AllowPrint = clsModule.PropUserBlockNewPrint ? false : true;
                }
                // Only the reprint button follows AllowPrint. Printing right after a save is
                // governed by ToPrinter instead.
                voucherBtn2.IsEnabled = AllowPrint;
                //-------------------------
                MyCustomerList.IsEnabled = true;
                CustomerCode.IsEnabled = true;
                // When a current customer is already set, the picker is moved to that customer,
                // and both the picker and the search box are locked so vouchers go to that
                // customer. If the id appears more than once, the last match wins.
                if (clsCommon.CurrentCustomerInfo != null)
                {
                    // Find Customer 
                    for (int i = 0; i < clsCommon.CustomerList.Count; i++)
                    {
                        if (clsCommon.CustomerList[i].Aid == clsCommon.CurrentCustomerInfo.Id)
                        {
                            MyCustomerList.SelectedIndex = i;
                            _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                        }
                    }

                    MyCustomerList.IsEnabled = false;
                    CustomerCode.IsEnabled = false;
                }

                // Session info is fetched only when none is cached. GetSessionInfo is not awaited;
                // the clsModule session fields are filled when it completes.
                if (clsModule.GetSessionId == 0)
				{
                    GetSessionInfo();
				}

            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Looks up the POS session for the current user and caches its id, name and date in
        /// clsModule, where SaveVoucherData and visitSave_Clicked read the id. A null result or any
        /// exception leaves the cached values unchanged and shows no message.
        /// </summary>
        private async void GetSessionInfo()
        {
            try
            {
                VisMobileSession infSession = await clsDbase.GetPOSSession(0, clsModule.GetUID);
                if (infSession != null)
				{
                    clsModule.GetSessionId = infSession.GetSessionId;
                    clsModule.GetSessionName = infSession.GetSessionName;
                    clsModule.GetSessionDate = infSession.GetSessionDate;
                }

            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Fills the shared property and currency lists only when they are empty, so later uses
        /// reuse what is cached in clsCommon. It sets entProp and GetTp only while entProp is still
        /// null.
        /// </summary>
        private async void LoadVoucherProperty()
		{
            try
            {
                if (_viewModel.entProp == null)
                {
                    if (clsCommon.VoucherPropertyList.Count == 0)
                    {
                        clsCommon.VoucherPropertyList = await appService.LoadAllVoucherProperty();
                    }
                    if (clsCommon.VoucherPropertyList.Count > 0)
                    {
                        _viewModel.entProp = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == _viewModel.GetPropId).FirstOrDefault();
                        // GetTp is set only here. SaveVoucherData later labels type 7 as a receipt
                        // and any other value as a payment voucher.
                        _viewModel.GetTp = _viewModel.entProp.GetTp;
                    }
                }
                if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
				{
                    clsCommon.CurrencyList = await appService.LoadCurrencyList();
                }
            }
            catch (Exception ex)
            {
                // Certain substrings of the error text are replaced with the short labels "Server
                // 3", "User" and "Pass" before it is shown. The other error handlers in this page
                // use the same replacement.
                string strErr = ex.Message;
                strErr = strErr.Replace("203.0.113.10,1803", "Server 3").
                    Replace("DB_USER_PLACEHOLDER", "User").
                    Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", strErr, "Ok");
            }
        }
        /// <summary>
        /// Loads the shared lookup lists into clsCommon and sets each item's FullName to its Arabic
        /// or English name, following clsCommon.IsArabic. Accounts, currencies and units are loaded
        /// only when missing or empty; customers are reloaded every time.
        /// </summary>
        private async void LoadAllLists()
		{
            try
            {
                if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
				{
                    clsCommon.AccountsList = await appService.LoadAccountsList();
                }
                if (clsCommon.AccountsList.Count > 0)
				{
                    foreach (VisAccounts itm in clsCommon.AccountsList)
					{
                        itm.FullName = clsCommon.IsArabic ? itm.ANa : itm.ENa;
                    }
                }
                // The list is replaced with an empty one just before the empty check, so the
                // customer list is fetched from the service on every call. Delegate customers
                // below, and both lists in OnAppearing, follow the same pattern.
                clsCommon.CustomerList = new List<VisMobileCustomer>();
                if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
                {
                    clsCommon.CustomerList = await appService.LoadCustomersList();
                }

                if (clsCommon.CustomerList.Count > 0)
                {
                    foreach (VisMobileCustomer itm in clsCommon.CustomerList)
                    {
                        itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                    }
                }

                clsCommon.DelegateCustomerList = new List<VisMobileCustomer>();
                if (clsCommon.DelegateCustomerList == null || clsCommon.DelegateCustomerList.Count == 0)
                {
                    clsCommon.DelegateCustomerList = await appService.LoadDelegateCustomersList(clsModule.PropDelegateID);
                }

                if (clsCommon.DelegateCustomerList.Count > 0)
                {
                    foreach (VisMobileCustomer itm in clsCommon.DelegateCustomerList)
                    {
                        itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                    }
                }
                // A non-empty delegate list replaces the full customer list, so only the delegate
                // list is used in the picker and in both searches.
                if (clsCommon.DelegateCustomerList.Count > 0)
                {
                    clsCommon.CustomerList = clsCommon.DelegateCustomerList;
                }
                
                // Binds the picker to the final list. When a current customer is set, it selects
                // that customer by matching Aid against the current customer's Id.
                if (clsCommon.CustomerList != null)
				{
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    if (clsCommon.CurrentCustomerInfo != null)
                    {
                        for (int i = 0; i < clsCommon.CustomerList.Count; i++)
                        {
                            if (clsCommon.CustomerList[i].Aid == clsCommon.CurrentCustomerInfo.Id)
                            {
                                MyCustomerList.SelectedIndex = i;
                                _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                            }
                        }
                    }
                }
                if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
                {
                    clsCommon.CurrencyList = await appService.LoadCurrencyList();
                }
                if (clsCommon.CurrencyList.Count > 0)
                {
                    foreach (VisCurrencyInfo itm in clsCommon.CurrencyList)
                    {
                        itm.FullName = clsCommon.IsArabic ? itm.ANa : itm.ENa;
                    }
                }
                if (clsCommon.ItemUnitsList == null || clsCommon.ItemUnitsList.Count == 0)
				{
                    clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                }
                if (clsCommon.ItemUnitsList.Count > 0)
				{
                    foreach (VisMatUnits itm in clsCommon.ItemUnitsList)
                    {
                        itm.FullName = clsCommon.IsArabic ? itm.uANa : itm.uENa;
                    }
                }
            }
            catch (Exception ex)
            {
                string strErr = ex.Message;
                strErr = strErr.Replace("203.0.113.10,1803", "Server 3").
                    Replace("DB_USER_PLACEHOLDER", "User").
                    Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", strErr, "Ok");
            }
        }

        /// <summary>
        /// Applies fs to the labels, the number, date, time and amount fields and the customer
        /// picker; btnSize goes only to the save button.
        /// </summary>
        private void SetLabelsFontSize(double fs, double btnSize)
        {
            try
            {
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
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Each time the page appears, it fetches the next voucher number for the property's book,
        /// type and id and shows it in MyNumber. It also reloads the customer and delegate lists as
        /// LoadAllLists does. A null entProp makes the first call throw, and the error is shown in
        /// an alert.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // The final "1" argument is passed the same way in every GetMaxNumVoucher call in
                // this page.
                MyNumber.Text = await appService.GetMaxNumVoucher(_viewModel.entProp.GetBook, _viewModel.GetTp, _viewModel.GetPropId, "1");

                clsCommon.CustomerList = new List<VisMobileCustomer>();
                if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
                {
                    clsCommon.CustomerList = await appService.LoadCustomersList();
                }

                if (clsCommon.CustomerList.Count > 0)
                {
                    foreach (VisMobileCustomer itm in clsCommon.CustomerList)
                    {
                        itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                    }
                }

                clsCommon.DelegateCustomerList = new List<VisMobileCustomer>();
                if (clsCommon.DelegateCustomerList == null || clsCommon.DelegateCustomerList.Count == 0)
                {
                    clsCommon.DelegateCustomerList = await appService.LoadDelegateCustomersList(clsModule.PropDelegateID);
                }

                if (clsCommon.DelegateCustomerList.Count > 0)
                {
                    foreach (VisMobileCustomer itm in clsCommon.DelegateCustomerList)
                    {
                        itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                    }
                }
                if (clsCommon.DelegateCustomerList.Count > 0)
                {
                    clsCommon.CustomerList = clsCommon.DelegateCustomerList;
                }
                BindingContext = _viewModel;

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back button, so this page cannot be left with it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Adds ten text entries, "Customer 0" through "Customer 9", straight into the picker's
        /// Items.
        /// </summary>
        private void FullCustomerList()
		{
            for (int i = 0; i < 10; i++)
            {
                MyCustomerList.Items.Add("Customer " + i.ToString());
            }
        }

        /// <summary>
        /// Selects all of the amount text when the field gains focus, so typing replaces it. The
        /// selection is posted to the main thread rather than set inside the focus event. Null text
        /// gives a zero-length selection.
        /// </summary>
        void MyAmount_Focused(object sender, FocusEventArgs e)
		{
            Device.BeginInvokeOnMainThread(() =>
            {
                MyAmount.CursorPosition = 0;
                MyAmount.SelectionLength = MyAmount.Text != null ? MyAmount.Text.Length : 0;
            });
        }

        /// <summary>
        /// Keeps the entry to an unsigned decimal. Commas become dots, and the text must then be
        /// digits with at most one dot; otherwise the previous text is restored. Example: "12,5"
        /// becomes "12.5", while "1.2.3" or "-4" is rejected. Writing entry.Text here with a
        /// different value raises TextChanged again.
        /// </summary>
        private void DecimalEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var entry = (Entry)sender;
                string newValue = e.NewTextValue.Replace(',', '.'); // تحويل الفاصلة إلى نقطة عشرية
                if (System.Text.RegularExpressions.Regex.IsMatch(newValue, @"^\d*\.?\d*$"))
                {
                    entry.Text = newValue;
                }
                else
                {
                    entry.Text = e.OldTextValue;
                }

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// On completion the amount is reformatted in the invariant culture to two decimals with
        /// thousands separators; text that does not parse is left unchanged. Example: "1234.5"
        /// becomes "1,234.50".
        /// </summary>
        private void Entry_Completed(object sender, EventArgs e)
        {
            var entry = (Entry)sender;
            var culture = CultureInfo.InvariantCulture; // دائما استخدم النقطة كفاصل عشري
            if (!double.TryParse(entry.Text, NumberStyles.Float | NumberStyles.AllowThousands, culture, out var myNumber))
                return;
            string myString = myNumber.ToString("N2", culture);
            entry.Text = myString;
        }
        /// <summary>
        /// A cleared selection (-1) leaves the previously selected customer in the view model.
        /// </summary>
        void OnCustomerChanged(object sender, EventArgs e)
        {
            try
            {
                if (MyCustomerList.SelectedIndex == -1)
                    return;
                _viewModel.CustomerSelected = (VisMobileCustomer)MyCustomerList.SelectedItem;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Filters the picker as the search text changes. Empty text restores the full list, one or
        /// two characters do nothing, and three or more filter by a case-insensitive substring
        /// match on either name.
        /// </summary>
        void OnSearchPressedCommand(object sender, TextChangedEventArgs e)
        {
            List<VisMobileCustomer> embox = new List<VisMobileCustomer>();
            try
            {
                if (string.IsNullOrEmpty(CustomerCode.Text))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }
                // Length is checked before trimming, so "  a" passes this check and then searches
                // for "a".
                if (CustomerCode.Text.Length <= 2)
                {
                    return;
                }
                //---------------------------------

                String itmSearch = CustomerCode.Text.Trim().ToLower();
                if (string.IsNullOrEmpty(itmSearch))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                }
                else
                {
                    // Both name fields are lowercased; a null English name counts as empty, as in
                    // the loop below.
                    embox = clsCommon.CustomerList.Where
                    (x => (x.NameOther.ToLower().Contains(itmSearch) || (x.NameEnglish ?? "").ToLower().Contains(itmSearch))
                    ).ToList();

                    MyCustomerList.ItemsSource = embox;
                    // Every entry in embox already matched the filter, so this loop ends with the
                    // last entry selected. Example: three matches leave SelectedIndex at 2.
                    for (int i = 0; i < embox.Count; i++)
                    {
                        string itm1 = embox[i].NameOther.ToLower();
                        string itm2 = string.IsNullOrEmpty(embox[i].NameEnglish) ? itm1 : embox[i].NameEnglish.ToLower();
                        if (itm1.Contains(itmSearch) || itm2.Contains(itmSearch))
                        {
                            MyCustomerList.SelectedIndex = i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// isSaving and the disabled button together prevent a double submission. The finally block
        /// always re-enables the button, even after a validation failure or an error.
        /// </summary>
        private async void voucherBtn1_Clicked(object sender, EventArgs e)
        {
            if (isSaving)
                return;
            isSaving = true;
            voucherBtn1.IsEnabled = false;
            try
            {
                await SaveVoucherData();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Failed to save data: " + ex.Message, "OK");
            }
            finally
            {
                isSaving = false;
                voucherBtn1.IsEnabled = true;
            }
        }
        /// <summary>
        /// Checks the form, builds a voucher header with one detail line, refreshes the voucher
        /// number and sends the voucher. On success it records a visit, may print, and resets the
        /// view model for the next voucher. A failed check shows an alert and returns without
        /// saving.
        /// </summary>
        private async Task SaveVoucherData()
        {
            //-----------------------------------------------------------
            VisTakePaymentInfo Ent = new VisTakePaymentInfo();
            List<VisEntryDetailsInfo> EntColl = new List<VisEntryDetailsInfo>();
            VisEntryDetailsInfo DetColl = new VisEntryDetailsInfo();
            int I = 0;
            int i;
            string strErr = "";
            string Mynotes, Num, str = "";
            double Tax1, Tax2, Tax3, Tax1balance, Tax2balance, Tax3balance;
            string Tag;
            //---------------
            double Tot = 0, Dis = 0, CustLimit, cMainValue = 1;
            string Note, vzerow = "";
            //---------------
            string BookNo;
            int Credit = 0, Debt = 0, EDtype = 2;
            int ProjId = 0;
            double Total = 0, Tot1, Tot2, TotalDis, LocalValue, rate;
            double baltot, balTotal;
            //-------------------------
            try
            {
                await Task.Delay(400);
                UserDialogs.Instance.ShowLoading("Please wait... Saving");
                // The form values are copied into the vMy* fields before the checks below, so they
                // hold this attempt's values even if it is rejected.
                vMyNumber = MyNumber.Text;
                vMyAmount = MyAmount.Text;
                VisMobileCustomer _cust = null;
                if (_viewModel.CustomerSelected != null)
                {
                    vMyAgent = lang == "en" ? _viewModel.CustomerSelected.NameEnglish : _viewModel.CustomerSelected.NameOther;
                    vMyTaxNumber = _viewModel.CustomerSelected.TaxIdNumber;
                }
                vMyNote = MyNote.Text;

                // Three checks, in this order: a customer in the view model, a selected picker
                // item, and a VoAmount above zero in the view model.
                if (_viewModel.CustomerSelected == null)
				{
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert("Error saving", _viewModel.IsArab ? " ?الزبون غير محدد" : "Customer not selected ?", "Ok");
                    return;
                }
                if (MyCustomerList.SelectedIndex == -1)
                {
                    UserDialogs.Instance.HideLoading();
                    string msg = (clsCommon.IsArabic) ? "الحساب غير محدد ؟" : "Account not selected ?";
                    await Application.Current.MainPage.DisplayAlert("Error saving:", msg, "Ok");
                    return;
                }

                if (_viewModel.VoAmount <= default(decimal))
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert("Error saving", _viewModel.IsArab ? "قيمة السند غير صحيحة ؟" : "Amount not currect?", "Ok");
                    return;
                }

                var CustAid = _viewModel.CustomerSelected.Aid;
                var VoCashChecked = _viewModel.VoCashChecked;
                //---------------------------Start Get Value------------------
                rate = 1;
                if (rate <= 0)
                    rate = 1;
                //-------------------
                if (clsCommon.CurrencyList != null)
                {
                    // cMainValue is the price of the currency flagged IsMain. A missing currency
                    // or a non-positive price falls back to 1.
                    var drr = clsCommon.CurrencyList.Where(x => x.IsMain == 1).FirstOrDefault();
                    if (drr != null)
                    {
                        cMainValue = drr.Price;
                    }
                }
                if (cMainValue <= 0)
                {
                    cMainValue = 1;
                }
                //---------
                LocalValue = string.IsNullOrEmpty(MyAmount.Text) ? 0 : Convert.ToDouble(MyAmount.Text, CultureInfo.InvariantCulture);
                var total = clsDbase.ToDouble(LocalValue / cMainValue);
                //---------------------------------
                if (MyCustomerList.SelectedIndex != -1)
                {
                    _cust = (VisMobileCustomer)MyCustomerList.SelectedItem;
                }
                // The voucher currency is the property's GetCID. First throws if it is not in the
                // list, and the catch below shows the error. Its price becomes the exchange rate,
                // with non-positive prices replaced by 1. Example: price 3.75 gives rate 3.75;
                // price 0 gives rate 1.
                VisCurrencyInfo attCur = clsCommon.CurrencyList.First(c => c.CID == _viewModel.entProp.GetCID);
                rate = clsDbase.ToDouble(attCur.Price);
                var rate2 = clsDbase.ToDouble(attCur.Price / cMainValue);
                if (rate <= 0)
                    rate = 1;
                //-------------------------
                Ent.GetGUID = Guid.NewGuid();
                Dis = 0;
                i = _viewModel.entProp.GetCID;
                Num = _viewModel.VoNumber;
                Tag = "";
                // Type 7 labels the note as a receipt and any other type as a payment voucher,
                // followed by the number shown in MyNumber.
                if (_viewModel.GetTp == 7)
                {
                    Note = (clsModule.Sty_Ar ? "سند قبض " : "Receipt ") + MyNumber.Text;
                }
                else
                {
                    Note = (clsModule.Sty_Ar ? "سند صرف " : "Payment voucher ") + MyNumber.Text;
                }
                BookNo = _viewModel.entProp.GetBook;

                ProjId = _viewModel.entProp.GetProjId;

                // The header total is the amount as typed, not divided by the main currency price.
                Ent.GetTotal = LocalValue;
                Ent.GetCID = i;
                // This number from the view model is replaced by a freshly fetched one just before
                // sending.
                Ent.GetPnum = Num;
                Ent.GetPdoc = Tag.Length > 160 ? Tag.Substring(1, 160) : Tag;
                Ent.GetPDate = MyDate.Date;
                Ent.GetNote = Note;
                Ent.GetCValue = rate;
                Ent.GetBook = BookNo;
                Ent.GetCheckNo = "";
                Ent.GetCheckDate = "";
                Ent.GetBank = "";
                Ent.GetTp = _viewModel.GetTp;
                Ent.GetAcc181 = _viewModel.entProp.GetAIDbox;
                Ent.GetAccDis = _viewModel.entProp.GetAIDdis;
                Ent.GetTotDis = Dis;
                Ent.GetLic = 0;
                Ent.GetMyNum = 0;
                Ent.GetPropID = _viewModel.entProp.GetZPRID;
                Ent.GetBranchID = _viewModel.entProp.GetBranchID;
                Ent.GetFUserID = clsModule.GetUID;
                Ent.GetTUserID = 0;
                Ent.GetDState = 0;
                Ent.GetDrem = "";
                //---------------
                Ent.GetSessionID = clsModule.GetSessionId;
                Ent.MyVersion = AppInfo.VersionString;
                //-------------------------
                str = "";
                Mynotes = "";
                Tax1 = 0;
                Tax2 = 0;
                Tax3 = 0;
                Tax1balance = 0;
                Tax2balance = 0;
                Tax3balance = 0;
                strErr = "";
                string _Numb, _book;
                int _tp;
                double _dept;
                Tot = 0;
                Tot1 = 0;
                Tot2 = 0;
                //-------------Start Line Append---------------------------
                Tot1 = LocalValue;
                if (Tot1 > 0)
                {
                    Tot1 = LocalValue;
                    Credit = _viewModel.entProp.GetAIDbox;
                    Debt = _cust.Aid;
                    EDtype = 1;
                }

                var tlocale = "";
                if ((Mynotes.Length + tlocale.Length) <= 255)
                    Mynotes = Mynotes + " " + tlocale;

                vzerow = "";
                TotalDis = 0;

                //------------------------------------
                ProjId = 0;
                if (ProjId <= 0)
                {
                    ProjId = -1;
                }
                var PlanId = 0;
                if (PlanId <= 0)
                {
                    PlanId = -1;
                }
                // The voucher is not tied to an invoice. Header and detail both get invoice number
                // and book "0", type 0 and last payment 0.
                _Numb = "0";
                _book = "0";
                _tp = 0;
                _dept = 0;
                Ent.GetInvNum = _Numb;
                Ent.GetInvBook = _book;
                Ent.GetInvType = _tp;
                Ent.GetLastPay = _dept;
                //--------------------------
                DetColl = new VisEntryDetailsInfo();
                DetColl.GetTag = "";
                DetColl.GetNote = MyNote.Text;
                DetColl.GetDis = TotalDis;
                DetColl.GetEDtype = EDtype;
                DetColl.GetEType = _viewModel.GetTp;
                DetColl.GetEID = 0;
                DetColl.GetOrd = I;
                DetColl.GetCID = i;
                DetColl.GetMtotal = 0;
                DetColl.GetLtotal = 0;
                DetColl.GetTotal = Tot1;
                DetColl.GetAIDcredit = Credit;
                DetColl.GetAIDdebt = Debt;
                DetColl.GetAIDdis = _viewModel.entProp.GetAIDdis;
                DetColl.GetEDID = 0;
                DetColl.GetLic = 0;
                DetColl.GetANo = "";
                DetColl.GetANa = "";
                DetColl.GetENa = "";
                DetColl.GetdisANa = "";
                DetColl.GetdisENa = "";
                DetColl.GetdisAno = "";
                DetColl.GetProjId = ProjId;
                DetColl.GetASID = 0;
                DetColl.GetIsFinal = 0;
                DetColl.GetInvNum = _Numb;
                DetColl.GetInvBook = _book;
                DetColl.GetInvType = _tp;
                DetColl.GetLastPay = _dept;
                DetColl.GetMt = 0;
                DetColl.GetLColor = 0;
                DetColl.GetPlanID = PlanId;
                DetColl.GetDt2 = System.DateTime.Now;
                DetColl.GetCID2 = 0;
                DetColl.GetCid_Rate = 0;
                DetColl.GetDelegateID = clsModule.PropDelegateID;
                DetColl.GetGUID = Ent.GetGUID;

                EntColl.Add(DetColl);
                Ent.Details = EntColl;
                //-------------------------------------
                MyNumber.Text = await appService.GetMaxNumVoucher(_viewModel.entProp.GetBook, _viewModel.GetTp, _viewModel.GetPropId, "1");
                Ent.GetPnum = MyNumber.Text;
                vMyNumber = MyNumber.Text;

                UserDialogs.Instance.ShowLoading("Please wait... Saving");
                await Task.Delay(400);
                voucherBtn1.IsEnabled = false;
                // Calls the overload that returns the service result, or 0 on any exception; only
                // a positive result counts as saved.
                int _Res = await SaveVoucherData(Ent);
                if (_Res > 0)
                {
                    entGetGUID = clsDbase.ToString(Ent.GetGUID);
                    entGetTp = DetColl.GetEType;
                    // The visit note carries Num, the number read from the view model at the start
                    // of the save.
                    await visitSave_Clicked(Num, _cust.Aid);

                    UserDialogs.Instance.HideLoading();
                    // If the property did not turn printing on, bit 4 (value 16) of the
                    // SLSSettingsOptions preference can. Once set, ToPrinter stays true for later
                    // saves on this page.
                    if (ToPrinter == false)
                    {
                        if (Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) &
                                    Convert.ToInt64(Math.Pow(2, 4))) == true)
                        {
                            ToPrinter = true;
                        }
                    }

                    //Print Invoice
                    if (ToPrinter == true)
                    {
                        // The first copy is printed and recorded. A second copy, also recorded, is
                        // printed only if the user agrees. Both records are keyed by the saved
                        // voucher's GUID and type.
                        await PrintVoucher(vMyNumber, vMyAmount, vMyAgent, vMyTaxNumber, vMyNote,1);
                        await appService.AddInvoicePrint(entGetGUID, entGetTp);
                        await Task.Delay(500);
                        str = clsCommon.IsArabic ? "هل تريد طباعة نسخة ثانية؟" : "Do you want to print a second copy?";
                        
                        if (await DisplayAlert("Visual", str, "Yes", "No"))
                        {
                            await PrintVoucher(vMyNumber, vMyAmount, vMyAgent, vMyTaxNumber, vMyNote, 2);
                            await appService.AddInvoicePrint(entGetGUID, entGetTp);
                        }
                    }
                    //------------------------
                    _viewModel.VoNumber = await appService.GetMaxNumVoucher(_viewModel.entProp.GetBook, _viewModel.GetTp, _viewModel.GetPropId, "1");
                    _viewModel.VoDate = DateTime.Now.Date;
                    _viewModel.VoTime = DateTime.Now.Date.ToString("HH:mm");
                    _viewModel.VoAmount = 0;
                    // Without a current customer, the view model's list selection is set to a
                    // placeholder customer with Aid 0.
                    if (clsCommon.CurrentCustomerInfo == null)
					{
                        _viewModel.CustomerListSelected = new VisMobileCustomer
                        {
                            Aid = 0,
                            Number = "Not selected",
                            NameEnglish = "غير محدد",
                            NameOther = ""
                        };
                    }
                    // After the first voucher saved for a real customer, that customer becomes the
                    // current customer; the next time the page is constructed, the picker is
                    // locked to them.
                    if (clsCommon.CurrentCustomerInfo == null && _cust.Aid > 0)
                    {
                        clsCommon.CurrentCustomerInfo  = await appService.LoadCurrentCustomerData(_cust.Aid);
                    }

                    voucherBtn1.IsEnabled = true;
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert("Error saving", clsCommon.IsArabic ? "لم يتم حفظ السند ؟" : "Voucher not saved ?", "Ok");
                }
            }
            catch (Exception ex)
            {
                // The button is re-enabled here, and the finally block hides the loading dialog in
                // every case.
                string strErr1 = ex.Message;
                strErr1 = strErr1.Replace("203.0.113.10,1803", "Server 3").
                    Replace("DB_USER_PLACEHOLDER", "User").
                    Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", strErr1, "Ok");
                voucherBtn1.IsEnabled = true;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Records a visit for the voucher's customer, with the device location, the current
        /// session and delegate, and state 4. Failures, including a zero result from SaveVisitData,
        /// are shown in an alert and not rethrown, so the save goes on to printing.
        /// </summary>
        private async Task visitSave_Clicked(string invNum, int aid)
        {
            VisVisitDataInfo vis = new VisVisitDataInfo();

            //-------------------------------------------
            try
            {
                (double latitude, double longitude) = await _blueToothService.GetLocationAsync();

                // The visit number is written into MyNumber and replaces the voucher number on
                // screen. Printing uses vMyNumber, which was captured before this.
                MyNumber.Text = await appService.GetMaxNumVisit("1");
                vis.Number = MyNumber.Text;
                vis.Did = clsModule.GetUID;
                vis.Aid = aid;
                vis.BranchID = 0;
                // Location is stored as longitude then latitude, joined by "~", e.g. 46.7~24.6.
                vis.Location = longitude.ToString() + "~" + latitude.ToString();
                string attNote = clsCommon.IsArabic ? "زيارة تتضمن سند قبض رقم: " + invNum : "Visit includes receipt number: " + invNum;
                vis.Note = attNote;
                vis.State = 4;
                // Date and time come from the form's pickers, which the constructor set to the
                // moment the page was built.
                vis.VDate = MyDate.Date;
                vis.VTime = MyTime.Time.ToString();
                vis.GetSessionID = clsModule.GetSessionId;
                vis.BranchID = _viewModel.entProp.GetBranchID;
                vis.DelegateID = clsModule.PropDelegateID;
                if (await SaveVisitData(vis) == 0)
                    throw new Exception("Visit was not saved.");
            }
            catch (Exception ex)
            {
                string strErr = ex.Message;
                strErr = strErr.Replace("203.0.113.10,1803", "Server 3").
                    Replace("DB_USER_PLACEHOLDER", "User").
                    Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", strErr, "Ok");
            }
        }

        /// <summary>
        /// Any failure returns 0, which the visit flow reports as an error.
        /// </summary>
        public async Task<int> SaveVisitData(VisVisitDataInfo vis)
        {
            try
            {
                return await appService.AddVisit(vis);
            }
			catch (Exception)
			{
                return 0;
            }
        }

        //-------------------------
        private async Task<bool> PrintVoucher(string voNumber, string voAmount, string voCustName, string voCustTax, string voNote, int pCnt)
        {
            // Prints one copy as a series of separate Print calls: the header, the title with the
            // copy number, the voucher details, the print date and version, then the signature and
            // footer. It returns false after an alert if any step throws, and true otherwise.
            string strFmt = "";
            string strBooth = "";
            string usrName = "";
            string strCompanyName = "";
            string strTaxVAT = "";
            try
            {
                if (lang == "en")
                {
                    strBooth = strBooth.PadRight(10, ' ');
                }
                else
                {
                    strBooth = strBooth.PadRight(10, ' ');
                }
                //------
                try
				{
                    // Company name, VAT number and user name come from preferences; a failure
                    // reading them leaves empty strings.
                    strCompanyName = Preferences.Get("SLSCompanyName", "");
                    strTaxVAT = Preferences.Get("SLSVATNumber", "");
                    string addr = Preferences.Get("SLSAddress", "");
                    usrName = Preferences.Get("visUserName","");
                }
                catch (Exception)
				{
				}
                //--------------------------------------
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
                if (string.IsNullOrEmpty(SelectedDevice) == true)
                {
                    if (clsCommon.DeviceList.Count > 0)
                    {
                        SelectedDevice = clsCommon.DeviceList[0];
                        Preferences.Set("SLSPrinterName", SelectedDevice);
                    }
                }
                if (string.IsNullOrEmpty(SelectedDevice) == true)
                {
                    SelectedDevice = "InnerPrinter";
                }
                strFmt += Environment.NewLine;

                // A property header replaces the whole company-name and VAT block.
                if (!string.IsNullOrEmpty(invPropHeader))
                {
                    await _blueToothService.Print(SelectedDevice, invPropHeader,1,2, 1);
                }
				else
				{
                    //------------------Main Header-----------------
                    if (!string.IsNullOrEmpty(strCompanyName))
                    {
                        strFmt += strCompanyName;
                        strFmt += Environment.NewLine;
                    }

                    if (!string.IsNullOrEmpty(strTaxVAT))
                    {
                        strFmt += lang == "en" ? "VAT Number: " : "الرقم الضريبي: ";
                        strFmt += Environment.NewLine;
                        strFmt += strTaxVAT;
                        strFmt += Environment.NewLine;
                    }

                    if (!string.IsNullOrEmpty(strFmt))
                    {
                        await _blueToothService.Print(SelectedDevice, strFmt,1,1, 1);
                    }
                }

                // The title is the receipt label whatever the voucher type. The copy number
                // follows the word directly, e.g. "Copy2".
                strFmt = Environment.NewLine??"";
                strFmt += lang == "en" ? "Receipt" : "سند قبض";
                strFmt += Environment.NewLine;
                strFmt += lang == "en" ? "Copy" : "نسخة";
                strFmt += pCnt.ToString();
                strFmt += Environment.NewLine;
                if (!string.IsNullOrEmpty(strFmt))
                {
                    await _blueToothService.Print(SelectedDevice, strFmt,1,3, 1);
                }

                strFmt = Environment.NewLine??"";
                strFmt += lang == "en" ? "Number: " : "الرقم: ";
                strFmt += voNumber;
                strFmt += Environment.NewLine;
                strFmt += lang == "en" ? "Date: " : "التاريخ: ";
                strFmt += DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                strFmt += Environment.NewLine;
                strFmt += clsCommon.IsArabic ? "المبلغ" : "Amount";
                strFmt += "= " + clsDbase.ToDouble(voAmount).ToString("n2");
                strFmt += Environment.NewLine;

                // Most labels follow lang, but the amount label follows clsCommon.IsArabic; both
                // come from the same "ar" check in the constructor.
                strFmt += lang == "en" ? "Received from Mr." : "استلمنا من السيد.";
                strFmt += Environment.NewLine;
                strFmt += lang == "en" ? "Customer: " : "العميل: ";
                strFmt += voCustName;
                strFmt += Environment.NewLine;
                if (!string.IsNullOrEmpty(voCustTax))
                {
                    strFmt += lang == "en" ? "Tax number" : "الرقم الضريبي";
                    strFmt += Environment.NewLine;
                    strFmt += voCustTax;
                    strFmt += Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(voNote))
                {
                    strFmt += lang == "en" ? "Note: " : "البيان: ";
                    strFmt += voNote;
                    strFmt += Environment.NewLine;
                }
                strFmt += lang == "en" ? "Recipient: " : "المستلم: ";
                strFmt += usrName;
                strFmt += Environment.NewLine;

                strFmt += Environment.NewLine;
                if (!string.IsNullOrEmpty(strFmt))
                {
                    await _blueToothService.Print(SelectedDevice, strFmt,2, 1, 1);
                }

                //-------------------------------------
                string myDate = System.DateTime.Now.ToString();
                // The print date and the app version are sent as separate lines after the body.
                await _blueToothService.Print(SelectedDevice, (lang == "en" ? "Printing date:" : "تاريخ الطباعة:") + myDate,2, 0, 1);
                await _blueToothService.Print(SelectedDevice, (lang == "en" ? "Version:" : "الاصدار:") + AppInfo.VersionString,2, 0, 1);
                //----------------------------------------

                strFmt = Environment.NewLine??""; 
                strFmt += lang == "en" ? "Signature: " : "التوقيع: ";
                strFmt += Environment.NewLine;

                strFmt += Environment.NewLine;
                strFmt += Environment.NewLine;
                strFmt += Environment.NewLine;
                strFmt += Environment.NewLine;

                // The property footer takes priority; the SLSPageFooterText preference is used
                // only when that footer is empty.
                string strFoot = string.IsNullOrEmpty(invPropFooter) ? Preferences.Get("SLSPageFooterText","") : invPropFooter;
                if (!string.IsNullOrEmpty(strFoot))
                {
                    strFmt += strFoot;
                    strFmt += Environment.NewLine;
                    strFmt += Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(strFmt))
                {
                    await _blueToothService.Print(SelectedDevice, strFmt,1, 1, 1);
                }
                return true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error,1", ex.Message, "Ok");
                return false;
            }
        }

        /// <summary>
        /// Reprints the last saved voucher unless the user is blocked from printing. Before any
        /// save, the cached fields are still empty strings. Any error is ignored and no message is
        /// shown.
        /// </summary>
        private async void voucherBtn2_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (clsModule.PropUserBlockNewPrint == true)
                {
                    return;
                }
                // The values cached at the last save are printed, not what is currently in the
                // form (which the save has reset for the next voucher).
                // The copy number printed on the receipt is the count from before this print is
                // recorded.
                int iCnt = await appService.GetCountInvoicePrint(entGetGUID, entGetTp);
                await PrintVoucher(vMyNumber, vMyAmount, vMyAgent, vMyTaxNumber, vMyNote,iCnt);
                await appService.AddInvoicePrint(entGetGUID, entGetTp);
                // The button state is set again from AllowPrint after each reprint.
                voucherBtn2.IsEnabled = AllowPrint;

            }
            catch (Exception ex)
            {
            }
        }

        //-------------
        public async Task<int> SaveVoucherData(VisTakePaymentInfo inv)
        {
            try
            {
                return await appService.AddVoucher(inv);
            }
            catch (Exception)
            {
                return 0;
            }
        }


        /// <summary>
        /// A second customer filter. Unlike the text-changed search, it needs no minimum length and
        /// matches case-sensitively; errors are ignored.
        /// </summary>
        void OnCommandSearchCustomers(object sender, EventArgs e)
        {
            try
            {
                var txtStr = CustomerCode.Text;
                if (string.IsNullOrEmpty(txtStr))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }
                MyCustomerList.ItemsSource = clsCommon.CustomerList.Where
                (x => x.NameOther.Contains(txtStr) || x.NameEnglish.Contains(txtStr)).ToList();
            }
            catch (Exception ex)
            {
            }
        }

    }
}

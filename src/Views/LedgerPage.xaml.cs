/*
 * Shows a customer's account statement for the past month with posted, unposted and total
 * balances, and reprints a tapped statement row as a sales invoice, a sales return or a voucher.
 * The constructor wires the services and view model, sets layout direction from the UI language,
 * resolves the printer name and starts filling the shared lookup lists in clsCommon. OnEditClicked
 * runs ReadData, which loads ledger rows for clsCommon.CurrentCustomerInfo and then calls
 * ReadCustomerData to colour the balance labels. Tapping a row stores it in MyItemSelected, which
 * OnPrintClicked later reads to find the movement GUID, choose print header and footer text, fetch
 * the document and hand it to PrintSaleInvoice or PrintVoucher. PrintSaleInvoice fills the inv*
 * fields, picks an HTML web print, InvoiceToPrint_En or a Bluetooth print from bit flags in stored
 * settings, and then records the print on the server.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using lanreTor.Helpers;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Services;
using lanreTor.ViewModels;
using lanreTor.Views;
using System.Globalization;
using lanreTor.ServicesDB;
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using System.Net.Http;
using lanreTor.Models;

#endregion

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LedgerPage : ContentPage
    {
        #region Members

        /// <summary>
        /// Raises PropertyChanged so XAML bindings can follow the width; the constructor sets it
        /// from clsCommon.Page_Width, or to 360 when that value is 100 or less.
        /// </summary>
        public double PageWidth
        {
            get { return _pageWidth; }
            set
            {
                _pageWidth = value;
                OnPropertyChanged("PageWidth");
            }
        }

        /// <summary>
        /// Holds the printer name used by the Bluetooth print path; setting it raises no change
        /// notification.
        /// </summary>
        public string SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; }
        }

        #endregion Members

        #region Members
        private LedgerPageModel _viewModel;
        protected IDatabase database;
        protected System.Text.ASCIIEncoding m_encoding = new System.Text.ASCIIEncoding();
        private IMainService appService;
        private string lang = "en";
        private double _pageWidth;
        private double pFontSize = 18;
        private double bFont_Size = 18;
        private double _labelStyle = 16;
        private string _selectedDevice;
        /// <summary>
        /// Replaced in PrintSaleInvoice by a customer lookup whose FirstOrDefault can leave it null
        /// when no account matches.
        /// </summary>
        private VisMobileCustomer _cust = new VisMobileCustomer();
        /// <summary>
        /// Filled from the invoice in PrintSaleInvoice and kept as strings because the print
        /// helpers take text; they keep the last printed invoice's values until the next print.
        /// </summary>
        string invDate = "", invTime = "", invNumber = "", invToken = "", invAmount = "", invTax = "", invDiscount = "", invRowDis = "";
        /// <summary>
        /// Defaults to a sale and is overwritten with GetIType for each invoice printed.
        /// </summary>
        int invType = (int)MatInvoiceType.Sale;
        string base64Header = "", base64Footer = "";
        string HeaderLeft = "", HeaderCenter = "", HeaderRight = "";
        string FooterLeft = "", FooterCenter = "", FooterRight = "";
        int HeaderHi = 200, FooterHi = 200;
        string colsTitle = "";
        string colsName = "";
        private readonly IBlueToothService _blueToothService;


        string voNumber = "", voAmount = "", voCustName = "", voCustTax = "", voNote = "";

        private int GetTp;

        string entGetGUID = "";
        int entGetTp = 0;

        /// <summary>
        /// Set by gridItemSelected when a row is tapped; while it is null, OnPrintClicked does
        /// nothing.
        /// </summary>
        clsLedger MyItemSelected;

        /// <summary>
        /// Set in OnPrintClicked from the matching invoice or voucher property; when no property
        /// matches, the previous print's header and footer stay in place.
        /// </summary>
        string invPropHeader = "";
        string invPropFooter = "";

        /// <summary>
        /// Derived from GetHowBill in PrintSaleInvoice: 1 sets InvOnCash, 2 sets InvOnCreate, 3
        /// sets InvOnBank, and any other value leaves all three false.
        /// </summary>
        bool InvOnCash = false, InvOnCreate = false, InvOnBank = false;

        long rptOpt = 0;

        int voType;
        #endregion

        #region CTOR
        public LedgerPage()
        {
            InitializeComponent();
            // The statement rows use the cell built in LedgerPage.RowTemplate.
            lstUserItems.ItemTemplate = CreateLedgerItemTemplate();

            // Any exception in this block is caught by the outer handler, so the rest of the setup
            // after the failing step is skipped without a message.
            try
            {
                appService = DependencyService.Get<IMainService>();
                database = DependencyService.Get<IDatabase>();

                // Binding data 
                BindingContext = new PrintPageViewModel();

                // Starting VM
                BindingContext = this._viewModel = new LedgerPageModel();

                // The two-letter code drives layout direction, clsCommon.IsArabic,
                // clsModule.Sty_Ar and the language of later alerts and printed names.
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

                visLedgerForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

                clsCommon.IsArabic = (lang == "ar" ? true : false);
                clsModule.Sty_Ar = clsCommon.IsArabic;


                // A stored width of 100 or less is treated as unset and replaced by 360.
                if (clsCommon.Page_Width > 100.0)
                {
                    PageWidth = clsCommon.Page_Width;
                }
                else
                {
                    PageWidth = 360;
                }

                // Shrinks the grid by 160 units from whatever height the XAML requested.
                InvoiceGrid.HeightRequest = InvoiceGrid.HeightRequest - 160;

                // Set visual control.
                if (clsModule.UserLoginOnline == true)
                {
                    ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.MediumSeaGreen;
                }
                else
                {
                    ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.DodgerBlue;
                }

                // LoadAllLists is async void, so the constructor does not wait for it and the
                // cached lists may still be loading when the page first appears.
                LoadAllLists();

                // Part 2 is the same report part that every report button below shows.
                _viewModel.ShowReportPart(2);

                // initialize all variables

                try
                {
                    // The printer is resolved in order: the stored SLSPrinterName preference, then
                    // the first discovered device (saved back to preferences), then
                    // "InnerPrinter". PrintSaleInvoice repeats the same order before printing.
                    SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");

                    if (string.IsNullOrEmpty(SelectedDevice))
                    {
                        if (clsCommon.DeviceList.Count > 0)
                        {
                            SelectedDevice = clsCommon.DeviceList[0];
                            Preferences.Set("SLSPrinterName", SelectedDevice);
                        }
                    }

                    if (string.IsNullOrEmpty(SelectedDevice))
                    {
                        SelectedDevice = "InnerPrinter";
                    }

                    // The Bluetooth service is readonly and can only be assigned here; if this
                    // block throws earlier, it stays null and the Bluetooth print path fails
                    // later.
                    _blueToothService = DependencyService.Get<IBlueToothService>(); ;
                }
                catch (Exception ex)
                {
                    DisplayAlert("Error", ex.Message, "Ok");
                }

                // Runs once now and again on every size change of the main page; the handler is
                // attached to the application's main page, not to this page.
                AdjustColumnWidth();

                // Register the SizeChanged event handler
                Application.Current.MainPage.SizeChanged += (sender, e) => AdjustColumnWidth();
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// Sizes column 4 of SSGrid, so the grid needs at least five columns. For example, 800x400
        /// is landscape and gets one star; 600x900 is portrait but wider than 500 and also gets one
        /// star; 360x640 gets a fixed 300 units.
        /// </summary>
        private void AdjustColumnWidth()
        {
            // Get the new size of the page
            var width = Application.Current.MainPage.Width;
            var height = Application.Current.MainPage.Height;

            // Access the column widths collection and adjust the width of column 4
            ColumnDefinition qtyDefinition = SSGrid.ColumnDefinitions[4];

            if (width > height)
            {
                // Landscape mode
                qtyDefinition.Width = new GridLength(1, GridUnitType.Star);
            }
            else if (width > 500)
            {
                // Wide portrait mode
                qtyDefinition.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                // Narrow portrait mode
                qtyDefinition.Width = new GridLength(300);
            }
        }


        /// <summary>
        /// Fills the shared caches in clsCommon and sets each entry's FullName to the Arabic or
        /// English name according to clsCommon.IsArabic. Accounts, items and the two property lists
        /// are fetched only when they are empty, while both customer lists are reset first and so
        /// are fetched on every call. Any exception, including a service returning null, ends the
        /// load silently.
        /// </summary>
        private async void LoadAllLists()
        {
            try
            {
            // Account List
            if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
            {
                clsCommon.AccountsList = await appService.LoadAccountsList();
            }

            if (clsCommon.AccountsList.Count > 0)
            {
                foreach (VisAccounts obj in clsCommon.AccountsList)
                {
                    obj.FullName = clsCommon.IsArabic ? obj.ANa : obj.ENa;
                }
            }


            // CustomerList
            clsCommon.CustomerList = new List<VisMobileCustomer>();

            if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
            {
                clsCommon.CustomerList = await appService.LoadCustomersList();
            }

            if (clsCommon.CustomerList.Count > 0)
            {
                foreach (VisMobileCustomer obj in clsCommon.CustomerList)
                {
                    obj.FullName = clsCommon.IsArabic ? obj.NameOther : obj.NameEnglish;
                }
            }

            // Delegate customers are loaded for clsModule.PropDelegateID, and this list is also
            // reset before the check.
            clsCommon.DelegateCustomerList = new List<VisMobileCustomer>();

            if (clsCommon.DelegateCustomerList == null || clsCommon.DelegateCustomerList.Count == 0)
            {
                clsCommon.DelegateCustomerList = await appService.LoadDelegateCustomersList(clsModule.PropDelegateID);
            }

            if (clsCommon.DelegateCustomerList.Count > 0)
            {
                foreach (VisMobileCustomer obj in clsCommon.DelegateCustomerList)
                {
                    obj.FullName = clsCommon.IsArabic ? obj.NameOther : obj.NameEnglish;
                }
            }

            // When the delegate has customers, they replace the full customer list, so the
            // customer lookup in PrintSaleInvoice sees only that delegate's customers.
            if (clsCommon.DelegateCustomerList.Count > 0)
            {
                clsCommon.CustomerList = clsCommon.DelegateCustomerList;
            }


            // Items are fetched with argument 0 and each item also gets a localized unit name in
            // UFullName.
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }


            if (clsCommon.ItemList.Count > 0)
            {
                foreach (VisMobileItem obj in clsCommon.ItemList)
                {
                    obj.FullName = clsCommon.IsArabic ? obj.NameOther : obj.NameEnglish;
                    obj.UFullName = clsCommon.IsArabic ? obj.UnitNameOther : obj.UnitNameEnglish;
                }
            }


            // These two checks read Count directly, so a null property list throws here and the
            // exception is swallowed by the catch below.
            if (clsCommon.InvoicePropertyList.Count == 0)
            {
                clsCommon.InvoicePropertyList = await appService.LoadAllInvoiceProperty();
            }


            if (clsCommon.VoucherPropertyList.Count == 0)
            {
                clsCommon.VoucherPropertyList = await appService.LoadAllVoucherProperty();
            }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the statement for clsCommon.CurrentCustomerInfo covering one month back to today,
        /// for example from 15 February to 15 March, and shows the rows in lstUserItems. A 400 ms
        /// pause follows the loading dialog, and the dialog is hidden in finally on every path.
        /// Nothing happens when no customer is current.
        /// </summary>
        private async void ReadData()
        {
            int dTimePattern = 0;
            UserDialogs.Instance.ShowLoading("Please wait...");
            await Task.Delay(400);

            try
            {
                if (clsCommon.CurrentCustomerInfo != null)
                {
                    int nCustAID = clsCommon.CurrentCustomerInfo.Id;
                    string SQLCondition = " (tblTeacher.AIDcredit IN(" + nCustAID.ToString() + ") Or tblTeacher.AIDdebt IN(" + nCustAID.ToString() + ") Or tblTeacher.AID IN(" + nCustAID.ToString() + "))";

                    DateTime dtTo = System.DateTime.Today;
                    DateTime dtFrom = dtTo.AddMonths(-1);
                    dTimePattern = clsDbase.GetDatetimePattern();

                    if (clsDbase.IsDate(dtFrom) && clsDbase.IsDate(dtTo))
                    {
                        if (SQLCondition == "")
                        {
                            SQLCondition = "(TDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(dtFrom).ToShortDateString() + " 00:00:00', " + dTimePattern + ")) AND" +
                                           "(TDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(dtTo).ToShortDateString() + " 23:59:59', " + dTimePattern + "))";
                        }
                        else
                        {
                            SQLCondition = SQLCondition + " AND(TDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(dtFrom).ToShortDateString() + " 00:00:00', " + dTimePattern + ")) AND" +
                                                        "(TDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(dtTo).ToShortDateString() + " 23:59:59', " + dTimePattern + "))";
                        }
                    }

                    // The ledger rows come from the service for the date range and account id and
                    // are bound to the list as returned.
                    List<clsLedger> _data = await appService.LoadLedgerData(dtFrom, dtTo, nCustAID);

                    lstUserItems.ItemsSource = _data;
                    // Ends any pull-to-refresh animation on the list.
                    lstUserItems.EndRefresh();

                    // Balances are read only after the ledger rows are shown, inside the same try
                    // block, so its errors are reported by the same alert.
                    await ReadCustomerData();
                }
            }
            catch (Exception ex)
            {
                // The loading dialog is hidden before the alert is shown; the finally block hides
                // it again, which is harmless.
                UserDialogs.Instance.HideLoading();
                // Replaces fixed server and login substrings in the exception text with generic
                // words before displaying it.
                string Ermsg = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<DB_USER>", "User").Replace("<DB_PASSWORD>", "Pass");
                await DisplayAlert("Error", Ermsg, "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Resets the posted and unposted labels to "0", then fills all three balance labels from
        /// the server. Values above zero are green, and zero or below are red. For example, Balance
        /// 1500.5 and Unposted -200 give a green "1,500.50", a red "-200.00" and a green total of
        /// "1,300.50"; the n2 separators follow the current culture. The fresh data then replaces
        /// clsCommon.CurrentCustomerInfo. Errors are swallowed.
        /// </summary>
        private async Task ReadCustomerData()
        {
            try
            {
                // clear fields
                CustPostedVal.Text = "0";
                CustUnpostedVal.Text = "0";

                if (clsCommon.CurrentCustomerInfo == null) return;

                int nCustAID = clsCommon.CurrentCustomerInfo.Id;

                VisCurrentCustomerData data = await appService.LoadCurrentCustomerData(nCustAID);

                if (data != null)
                {
                    if (data.Balance > 0)
                    {
                        CustPostedVal.Text = data.Balance.ToString("n2");
                        CustPostedVal.TextColor = Color.Green;
                    }
                    else
                    {
                        CustPostedVal.Text = data.Balance.ToString("n2");
                        CustPostedVal.TextColor = Color.Red;
                    }

                    if (data.Unposted > 0)
                    {
                        CustUnpostedVal.Text = data.Unposted.ToString("n2");
                        CustUnpostedVal.TextColor = Color.Green;
                    }
                    else
                    {
                        CustUnpostedVal.Text = data.Unposted.ToString("n2");
                        CustUnpostedVal.TextColor = Color.Red;
                    }

                    CustBalanceVal.Text = (data.Balance + data.Unposted).ToString("n2");

                    if ((data.Balance + data.Unposted) > 0)
                    {
                        CustBalanceVal.TextColor = Color.Green;
                    }
                    else
                    {
                        CustBalanceVal.TextColor = Color.Red;
                    }

                    clsCommon.CurrentCustomerInfo = data;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void OnPart2Clicked(object sender, EventArgs e)
        {
        }

        private void gridTransSelected(object sender, ItemTappedEventArgs e)
        {
        }


        private void OnTotalsClicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reloads the statement and balances for the current customer.
        /// </summary>
        private void OnEditClicked(object sender, EventArgs e)
        {
            ReadData();
        }

        /// <summary>
        /// Each report button only switches the view model to report part 2.
        /// </summary>
        private void OnReciveClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
        }

        private void OnPaymentsClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
        }

        private void OnOrdersClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
        }

        private void OnRetSalesClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
        }

        private void OnSalesClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(2);
        }

        private void OldBalance_Focused(object sender, FocusEventArgs e)
        {
        }

        private void OnOldBalanceChanged(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// Reprints the tapped ledger row according to its type code: 22 (sales) and 23 (return
        /// sales) go to PrintSaleInvoice, 7 goes to PrintVoucher, and 37 and any other code do
        /// nothing. Exceptions are swallowed, so a failed print shows no message from this method.
        /// </summary>
        private async void OnPrintClicked(object sender, EventArgs e)
        {
            int tp = 0, iid = 0, propId = 0;

            try
            {
                clsLedger obj = MyItemSelected;
                Guid g_GUID;
                if (obj != null)
                {
                    tp = obj.GetTP;
                    iid = obj.GetIID;
                    propId = obj.GetPropId;

                    // The movement GUID is looked up from the row's id and type and is needed by
                    // both document fetches below.
                    g_GUID = clsDbase.ToGuid(await appService.GetGuidMovement(iid, tp));

                    switch (tp)
                    {
                        case 22: // sales

                            if (clsCommon.InvoicePropertyList.Count > 0)
                            {
                                // The invoice property is matched on ZPRID, and its print header
                                // and footer go to invPropHeader and invPropFooter.
                                VisPropInvoiceList prop = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == propId).FirstOrDefault();

                                if (prop != null)
                                {
                                    invPropHeader = prop.PrnHeader;
                                    invPropFooter = prop.PrnFooter;
                                }
                            }

                            VisInvoiceInfo invSalesInfo = await appService.GetInvoiceByGuidAsync(g_GUID);

                            // Item and unit names are localized according to clsModule.Sty_Ar
                            // before printing; this loop reads Details before PrintSaleInvoice
                            // checks it for null.
                            foreach (VisMatMoves obj1 in invSalesInfo.Details)
                            {
                                obj1.GetItemName = (clsModule.Sty_Ar == true ? obj1.GetANa : obj1.GetENa);
                                obj1.UnitName = (clsModule.Sty_Ar == true ? obj1.GetUANa : obj1.GetUENa);
                            }

                            await PrintSaleInvoice(invSalesInfo);

                            break;

                        case 7:

                            if (clsCommon.VoucherPropertyList.Count > 0)
                            {
                                // Voucher properties are matched on GetZPRID rather than ZPRID.
                                VisPropVoucherList prop = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == propId).FirstOrDefault();

                                if (prop != null)
                                {
                                    invPropHeader = prop.PrnHeader;
                                    invPropFooter = prop.PrnFooter;
                                }
                            }

                            VisTakePaymentInfo paymentInfo = await appService.GetVoucherByGuidAsync(g_GUID);

                            await PrintVoucher(paymentInfo);

                            break;

                        case 23: // return sales

                            if (clsCommon.InvoicePropertyList.Count > 0)
                            {
                                VisPropInvoiceList prop = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == propId).FirstOrDefault();

                                if (prop != null)
                                {
                                    invPropHeader = prop.PrnHeader;
                                    invPropFooter = prop.PrnFooter;
                                }
                            }

                            VisInvoiceInfo invReturnInfo = await appService.GetInvoiceByGuidAsync(g_GUID);

                            foreach (VisMatMoves obj1 in invReturnInfo.Details)
                            {
                                obj1.GetItemName = (clsModule.Sty_Ar == true ? obj1.GetANa : obj1.GetENa);
                                obj1.UnitName = (clsModule.Sty_Ar == true ? obj1.GetUANa : obj1.GetUENa);
                            }

                            await PrintSaleInvoice(invReturnInfo);

                            break;

                        case 37:

                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The as cast gives null for any item that is not a clsLedger, which disables printing
        /// until a ledger row is tapped.
        /// </summary>
        private void gridItemSelected(object sender, ItemTappedEventArgs e)
        {
            try
            {
                MyItemSelected = e.Item as clsLedger;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Fills the invoice fields, checks that the invoice has detail lines, finds the customer,
        /// builds or reuses the QR code and prints through one of three paths. It then records the
        /// print on the server. A null invoice returns silently; other errors are shown as an
        /// alert.
        /// </summary>
        private async Task PrintSaleInvoice(VisInvoiceInfo info)
        {
            try
            {
                if (info == null) return;

                invNumber = info.GetINum;
                invToken = "";
                invDate = info.GetIDate.ToShortDateString();
                invTime = info.GetC_Time;
                // Amount is line total minus discount plus tax; for example, 100 - 10 + 13.5 gives
                // "103.5".
                invAmount = (clsDbase.ToDouble(info.GetLTotal) - clsDbase.ToDouble(info.GetDis) + clsDbase.ToDouble(info.GetTaxTotal)).ToString();
                invTax = info.GetTaxTotal.ToString();
                invDiscount = info.GetDis.ToString();
                invRowDis = info.GetTotDis.ToString();

                InvOnCash = info.GetHowBill == 1 ? true : false;
                InvOnCreate = info.GetHowBill == 2 ? true : false;
                InvOnBank = info.GetHowBill == 3 ? true : false;

                invType = info.GetIType;

                // The server's existing print count plus one is the number of the print being
                // made; AddInvoicePrint at the end records it.
                int cPrintCount = await appService.GetCountInvoicePrint(clsDbase.ToString(info.GetGUID), invType) + 1;

                // The detail lines are copied into the view model's grid collection.
                _viewModel.UserGridList = new ObservableCollection<VisMatMoves>(info.Details);

                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");

                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    if (clsCommon.DeviceList.Count > 0)
                    {
                        SelectedDevice = clsCommon.DeviceList[0];
                        Preferences.Set("SLSPrinterName", SelectedDevice);
                    }
                }

                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    SelectedDevice = "InnerPrinter";
                }

                // A null or empty detail list shows an alert and returns before anything prints,
                // so no print is recorded.
                if (info.Details == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", (lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?"), "Ok");
                    return;
                }

                if (info.Details.Count <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", (lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?"), "Ok");
                    return;
                }


                // For a sale, the customer is found by the invoice's debit account; for any other
                // type, it is found by the credit account.
                if (info.GetIType == (int)MatInvoiceType.Sale)
                {
                    if (clsCommon.CustomerList != null)
                    {
                        if (clsCommon.CustomerList.Count > 0)
                        {
                            _cust = clsCommon.CustomerList.Where(c => c.Aid == info.GetDebt).FirstOrDefault();
                        }
                    }
                }
                else
                {
                    if (clsCommon.CustomerList != null)
                    {
                        if (clsCommon.CustomerList.Count > 0)
                        {
                            _cust = clsCommon.CustomerList.Where(c => c.Aid == info.GetCredit).FirstOrDefault();
                        }
                    }
                }

                string companyName = Preferences.Get("SLSCompanyName", "");
                string vatNum = Preferences.Get("SLSVATNumber", "");
                string address = Preferences.Get("SLSAddress", "");

                // Settings are bit flags in which each PrintingOptions value is a bit position,
                // tested with a mask of 2 to that power. For example, a position of 1 gives mask
                // 2. The restaurant flag is checked before the normal flag, and when neither is
                // set, the Bluetooth print runs.
                int settingsOptions = Preferences.Get("SLSSettingsOptions", 0);

                string saleDate = _viewModel.GetDateString(invDate + " " + invTime);
                // The QR code stored on the invoice is used when present; otherwise one is built
                // from the date, amount and tax.
                string qrCodeString = info.QrCode64;

                if (string.IsNullOrEmpty(qrCodeString))
                {
                    qrCodeString = _viewModel.GetQRCodeString(saleDate, invAmount, invTax);
                }

                if (Convert.ToBoolean(settingsOptions & Convert.ToInt64(Math.Pow(2, (int)PrintingOptions.RestaurantPrint))))
                {
                    WebView wv = new WebView();
                    IWebPrintService iPrint = DependencyService.Get<IWebPrintService>();

                    // The QR image is rendered at 220 by 220 and passed into the HTML invoice that
                    // the web view prints.
                    var qrCodeBytes = iPrint.ConvertImageStream(qrCodeString, 220, 220);

                    HtmlWebViewSource Html_Source = new HtmlWebViewSource();
                    Html_Source = await HTML_Invoice(qrCodeBytes);

                    wv.Source = Html_Source;
                    iPrint.Print(wv);
                }
                else if (Convert.ToBoolean(settingsOptions & Convert.ToInt64(Math.Pow(2, (int)PrintingOptions.BkNormalPrint))))
                {
                    InvoiceToPrint_En(companyName, vatNum, address, invNumber, invAmount, invTax, invDiscount, invRowDis, cPrintCount);
                }
                else
                {
                    // With lang "en", the English customer name and a final argument of 0 are
                    // used; for any other language, the other name and 1 are used. A null _cust
                    // throws here, and the error is reported by the catch below.
                    await _blueToothService.Print(SelectedDevice, _viewModel.Print_Invoice_Data(companyName,
                                                 address, vatNum,
                                                 invAmount,
                                                 invTax, invNumber,
                                                 Convert.ToDateTime(invDate),
                                                 invTime.ToString(),
                                                 lang == "en" ? _cust.NameEnglish : _cust.NameOther), 0, 0, lang == "en" ? 0 : 1);
                }

                // Runs after whichever print path was taken, so the print count grows by one for
                // each completed print.
                await appService.AddInvoicePrint(clsDbase.ToString(info.GetGUID), info.GetIType);
            }
            catch (Exception ex)
            {
                // Errors from any step, including the print and the record call, are shown under
                // the title "Error,1".
                await DisplayAlert("Error,1", ex.Message, "Ok");
            }
        }
    }
}

/*
 * Runs a point-of-sale sale screen. The constructors pick the sale property, printer and language,
 * and start LoadAllLists to fill the shared clsCommon caches; they also call ReadReportData for
 * the HTML report layout unless a settings bit turns it off. The Guid constructor then loads a
 * stored invoice through ReadInvData and locks its header fields. ShowInvoicePart switches between
 * the invoice, line editor, payment, print area and item-list panels, and FullItemsFromCat and
 * GetSearchResult refill the item list, both replacing the shared clsCommon.ItemList. PrintCommand
 * picks one of three outputs from the SLSSettingsOptions bits: an HTML page built by HTML_Invoice
 * from the header, detail and footer builders, a line-by-line receipt from InvoiceToPrint_En, or
 * one text block from the view model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using lanreTor.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using lanreTor.Models;
using lanreTor.Services;
using lanreTor.ViewModels;

namespace lanreTor.Views
{
    public partial class POSPage : ContentPage
    {
        #region Fields
        // The page state the pieces share: view model, services, invoice property, printer and
        // report layout. Set by the constructors and by LoadAllLists/ReadReportData.
        POSViewModel _viewModel;
        /// <summary>
        /// Stays null for a new sale; the Guid constructor sets it to the invoice being edited.
        /// </summary>
        public Nullable<Guid> InvGuid;
        private IMainService appService;
        private IBlueToothService _blueToothService;
        /// <summary>
        /// Holds the toolbar items taken off slsInvoiceForm while the print area is shown;
        /// OnPrnStatusChanged puts them back and empties it.
        /// </summary>
        private List<ToolbarItem> invToolBar = new List<ToolbarItem>();
        /// <summary>
        /// Two-letter culture code, replaced in the constructor; "ar" selects right-to-left layout
        /// and the Arabic print labels, and any other value selects the English ones.
        /// </summary>
        private string lang = "en";
        /// <summary>
        /// Printer name from the SLSPrinterName preference. It is re-read before each print,
        /// falling back to the first clsCommon.DeviceList entry and then to "InnerPrinter".
        /// </summary>
        private string SelectedDevice;
        /// <summary>
        /// Result of appService.Print in DoPrintArea; reset to 0 before each call.
        /// </summary>
        public int IsPrinting { get; set; }

        /// <summary>
        /// Bit flags from the report data. HTML_Invoice tests bit 9 (value 512) for the QR code,
        /// bit 4 (16) for the header image and bit 7 (128) for the footer image.
        /// </summary>
        private long rptOpt;
        /// <summary>
        /// True only when the page was opened for an existing invoice; it keeps LoadAllLists from
        /// fetching a new invoice number.
        /// </summary>
        private bool GetEdit;
        /// <summary>
        /// Sale property id from the USalePropId preference, or from SalePropId when that gives 0;
        /// it selects the entry of clsCommon.InvoicePropertyList.
        /// </summary>
        private int GetPropId { get; set; }
        /// <summary>
        /// Invoice type passed to NextInvoiceNumber; the constructor sets 22.
        /// </summary>
        public int GetTp { get; set; }
        /// <summary>
        /// Header image as a data:image/png;base64 URI once ReadReportData has prefixed it;
        /// GetReportHeader uses it as an img src.
        /// </summary>
        private string base64Header = "";
        private string base64Footer = "";
        /// <summary>
        /// Header text columns, each a '~'-separated list of lines; GetReportHeader pairs the left
        /// and right lists as the two cells of each row.
        /// </summary>
        private string HeaderLeft = "";
        private string HeaderCenter = "";
        private string HeaderRight = "";
        /// <summary>
        /// Footer text lists, '~'-separated; GetReportFooter chains left, center and right into one
        /// centred column.
        /// </summary>
        private string FooterLeft = "";
        private string FooterCenter = "";
        private string FooterRight = "";
        /// <summary>
        /// Image heights in pixels for GetReportHeader and GetReportFooter; ReadReportData resets
        /// any value outside 60 to 500 to 200.
        /// </summary>
        private int HeaderHi = 200;
        private int FooterHi = 200;
        /// <summary>
        /// Column titles and column keys of the report, '~'-separated and matched by position in
        /// GetReportDetails.
        /// </summary>
        string colsTitle = "";
        string colsName = "";
        /// <summary>
        /// When not empty, invPropHeader replaces the company name, address and VAT lines of the
        /// line-by-line receipt, and invPropFooter replaces the SLSPageFooterText footer.
        /// </summary>
        private string invPropHeader = "";
        private string invPropFooter = "";
        private int PropAccDC;
        bool ToPrinter = false;
        bool MsgPrinter = false;
        /// <summary>
        /// The value the print button posBTN8 is set back to, also after each PrintCommand.
        /// </summary>
        bool AllowPrint = true;
        /// <summary>
        /// Payment way read by SetHowBill.
        /// </summary>
        private int HowBillProp;
        bool DelegateIsUser = false;
        bool SaleZeroBal = false;
        /// <summary>
        /// Key and type under which PrintCommand records a print through AddInvoicePrint.
        /// </summary>
        private string entGetGUID = "";
        private int entGetTp = 0;

        // Values of the invoice being printed (PrintCommand).
        private string iMyNumber = "";
        private string iMyDate = "";
        private string iMyTime = "";
        private string iMyAmount = "";
        private string iMyRowDis = "";
        private string iMyDiscount = "";
        private string iMyTax = "";
        private string iMyNote = "";
        private VisMobileCustomer iAgentInfo;
        #endregion

        #region Page set-up
        /// <summary>
        /// Sale invoice (type 22) of the user's sale property: view model, printer and cached lists,
        /// set up as on SaleTabsForm.
        /// </summary>
        public POSPage()
        {
            // Must run before any named control such as MyDate or posBTN8 is used below.
            InitializeComponent();
            GetTp = 22;
            appService = DependencyService.Get<IMainService>();
            BindingContext = _viewModel = new POSViewModel();
            // Preference values are strings that clsDbase.ToInt32 turns into numbers, so a missing
            // USalePropId ("0") falls through to SalePropId.
            int getPid = clsDbase.ToInt32(Preferences.Get("USalePropId", "0"));
            if (getPid == 0) { getPid = clsDbase.ToInt32(Preferences.Get("SalePropId", "0")); }
            GetPropId = getPid;
            // Sets lang and clsCommon.IsArabic together; LoadAllLists and the print code read
            // IsArabic to pick NameOther over NameEnglish.
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            clsCommon.IsArabic = lang == "ar";
            // A new invoice starts at the current date and time; ReadInvData overwrites both for a
            // stored one.
            MyDate.Date = DateTime.Now;
            MyTime.Time = DateTime.Now.TimeOfDay;

            // Same fallback order as in InvoiceToPrint_En and PrintCommand: the preference, then
            // the first known device, then "InnerPrinter".
            SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
            if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0)) { SelectedDevice = clsCommon.DeviceList[0]; }
            if (string.IsNullOrEmpty(SelectedDevice)) { SelectedDevice = "InnerPrinter"; }
            _blueToothService = DependencyService.Get<IBlueToothService>();
            IsPrinting = 0;
            // When clsModule.PropUserBlockNewPrint is set, the print button stays disabled for the
            // life of the page, because PrintCommand restores posBTN8 only to AllowPrint.
            AllowPrint = clsModule.PropUserBlockNewPrint ? false : true;
            posBTN8.IsEnabled = AllowPrint;

            // The templates are set before LoadAllLists assigns ItemsSource; each item card gets
            // this page as its parent value.
            lstUserItems.ItemTemplate = new DataTemplate(() => new SaleLineTemplate().LoadDataTemplate());
            itemListGrid.ItemTemplate = new DataTemplate(() => new ItemCardTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
            // LoadAllLists is async void, so the constructor goes on as soon as LoadAllLists
            // reaches its first pending await, and the lists fill in later.
            LoadAllLists();
            // Bit 3 of "SLSSettingsOptions" turns off loading of the report header and footer.
            if (!Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 3))))
                ReadReportData();
        }

        /// <summary>
        /// Opens a stored sale invoice (ReportsPage) for editing and reprinting.
        /// </summary>
        public POSPage(Guid invGuid) : this()
        {
            // Runs after this(), so LoadAllLists has started but may not have finished when
            // ReadInvData begins; ReadInvData therefore loads ItemList and ItemUnitsList itself if
            // they are empty.
            InvGuid = invGuid;
            GetEdit = true;
            // GetFieldState reads the view model's flag, not the page field, so both are set.
            _viewModel.GetEdit = true;
            ReadInvData(invGuid);
            // Locks the number, date, time, discount, payment and customer fields for the stored
            // invoice.
            GetFieldState();
        }

        /// <summary>
        /// Fills the cached items, units, customers and categories, and the sale property with its
        /// next invoice number.
        /// </summary>
        private async void LoadAllLists()
        {
            try
            {
                // Each shared clsCommon list is fetched only when it is empty, so later pages
                // reuse what an earlier page loaded.
                if (clsCommon.CategoryList == null || clsCommon.CategoryList.Count == 0)
                {
                    clsCommon.CategoryList = await appService.GetItemCategories();
                }
                if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemUnitsList.Count == 0)
                {
                    clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                }
                // Display names are set on every call, cached or not: uANa in Arabic and uENa
                // otherwise.
                foreach (VisMatUnits dt in clsCommon.ItemUnitsList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.uANa : dt.uENa;
                }
                // Items get both a display name and a unit display name in the current language,
                // read by the item card template through FullName and UFullName.
                foreach (VisMobileItem dtItm in clsCommon.ItemList)
                {
                    dtItm.FullName = clsCommon.IsArabic ? dtItm.NameOther : dtItm.NameEnglish;
                    dtItm.UFullName = clsCommon.IsArabic ? dtItm.UnitNameOther : dtItm.UnitNameEnglish;
                }
                if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
                {
                    clsCommon.CustomerList = await appService.LoadCustomersList();
                }
                // Customer display names follow the same language rule as the items above.
                foreach (VisMobileCustomer dt in clsCommon.CustomerList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.NameOther : dt.NameEnglish;
                }
                if (clsCommon.AccountDefList == null || clsCommon.AccountDefList.Count == 0)
                {
                    clsCommon.AccountDefList = await appService.LoadAccountDefList();
                }
                if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
                {
                    clsCommon.CurrencyList = await appService.LoadCurrencyList();
                }

                // The grid and pickers are bound to the cache lists themselves; FullItemsFromCat
                // and GetSearchResult later rebind itemListGrid to their own result list.
                itemListGrid.ItemsSource = clsCommon.ItemList;
                _viewModel.ItemListImage = clsCommon.ItemList;
                _viewModel.InvCustomerList = clsCommon.CustomerList;
                MyCustomerList.ItemsSource = clsCommon.CustomerList;
                MyCategoryList.ItemsSource = clsCommon.CategoryList;

                if (clsCommon.InvoicePropertyList.Count == 0)
                {
                    clsCommon.InvoicePropertyList = await appService.LoadAllInvoiceProperty();
                }
                // Picks the property whose ZPRID equals GetPropId; with no match invProp stays
                // null and no invoice number is fetched.
                _viewModel.invProp = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == GetPropId).FirstOrDefault();
                if (_viewModel.invProp != null && !GetEdit)
                {
                    // Asks the service for the next number in the property's book for type GetTp
                    // and copies it into the view model's PayNumber as well.
                    MyNumber.Text = await appService.NextInvoiceNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;
                }
                // Leaves 90 units for the rest of the page, e.g. a Page_Height of 700 gives 610; a
                // Page_Height of 100 or less keeps the grid's own height.
                if (clsCommon.Page_Height > 100)
                {
                    InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
                }
            }
            catch (Exception ex)
            {
                // A failure in any load above stops the remaining steps, including the bindings,
                // and is shown as an alert.
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Shows one part of the screen: 1 the invoice with its lines, 2 the line editor, 3 payment,
        /// 4 the print area, 5 the item list.
        /// </summary>
        private void ShowInvoicePart(int part)
        {
            // Part 1 or lower shows only InvoiceGrid. Parts 2 to 5 hide it and show exactly one
            // panel, e.g. 3 shows InvoiceRowPayment alone, and parts above 5 hide everything.
            InvoiceGrid.IsVisible = part > 1 ? false : true;
            InvoiceRowData.IsVisible = part == 2 ? true : false;
            InvoiceRowPayment.IsVisible = part == 3 ? true : false;
            MyPrintArea.IsVisible = part == 4 ? true : false;
            ShowItemListView.IsVisible = part == 5 ? true : false;
        }

        /// <summary>
        /// Locks the payment choice to HowBillProp: 1 cash, 2 credit, 3 bank, each enabling only
        /// its own check box and amount entry and checking it in the view model. A value above 3
        /// matches no branch and leaves the controls as they are, while 0 or less enables all three
        /// and checks cash.
        /// </summary>
        private void SetHowBill()
        {
            if (HowBillProp > 0)
            {
                if (HowBillProp == 1)
                {
                    InvOnCash.IsEnabled = true;
                    InvOnCreate.IsEnabled = false;
                    InvOnBank.IsEnabled = false;
                    InvCashValue.IsEnabled = true;
                    InvCreateValue.IsEnabled = false;
                    InvBankValue.IsEnabled = false;
                    _viewModel.InvOnCashChecked = true;
                    _viewModel.InvOnCreateChecked = false;
                    _viewModel.InvOnBankChecked = false;
                }

                if (HowBillProp == 2)
                {
                    InvOnCash.IsEnabled = false;
                    InvOnCreate.IsEnabled = true;
                    InvOnBank.IsEnabled = false;
                    InvCashValue.IsEnabled = false;
                    InvCreateValue.IsEnabled = true;
                    InvBankValue.IsEnabled = false;
                    _viewModel.InvOnCashChecked = false;
                    _viewModel.InvOnCreateChecked = true;
                    _viewModel.InvOnBankChecked = false;
                }

                if (HowBillProp == 3)
                {
                    InvOnCash.IsEnabled = false;
                    InvOnCreate.IsEnabled = false;
                    InvOnBank.IsEnabled = true;
                    InvCashValue.IsEnabled = false;
                    InvCreateValue.IsEnabled = false;
                    InvBankValue.IsEnabled = true;
                    _viewModel.InvOnCashChecked = false;
                    _viewModel.InvOnCreateChecked = false;
                    _viewModel.InvOnBankChecked = true;
                }
            }
            else
            {
                InvOnCash.IsEnabled = true;
                InvOnCreate.IsEnabled = true;
                InvOnBank.IsEnabled = true;
                InvCashValue.IsEnabled = true;
                InvCreateValue.IsEnabled = true;
                InvBankValue.IsEnabled = true;
                _viewModel.InvOnCashChecked = true;
                _viewModel.InvOnCreateChecked = false;
                _viewModel.InvOnBankChecked = false;
            }
        }

        /// <summary>
        /// Enables the header, payment and customer fields for a new invoice and disables them when
        /// the view model is in edit mode.
        /// </summary>
        private void GetFieldState()
        {
            // blnIsEdit is true when not editing, so GetEdit true gives false and every field
            // below is disabled.
            bool blnIsEdit = _viewModel.GetEdit == false ? true : false;

            MyNumber.IsEnabled = blnIsEdit;
            MyDate.IsEnabled = blnIsEdit;
            MyTime.IsEnabled = blnIsEdit;
            MyDiscount.IsEnabled = blnIsEdit;

            InvOnCash.IsEnabled = blnIsEdit;
            InvOnCreate.IsEnabled = blnIsEdit;
            InvOnBank.IsEnabled = blnIsEdit;
            InvCashValue.IsEnabled = blnIsEdit;
            InvCreateValue.IsEnabled = blnIsEdit;
            InvBankValue.IsEnabled = blnIsEdit;

            CustomerCode.IsEnabled = blnIsEdit;
            MyCustomerList.IsEnabled = blnIsEdit;
        }

        /// <summary>
        /// Returns the first item in clsCommon.ItemList whose Id equals Mid, or null when none
        /// matches; ReadInvData skips a detail line when it gets null.
        /// </summary>
        private VisMobileItem GetItemData(int Mid)
        {
            VisMobileItem m = null;
            if (clsCommon.ItemList != null)
                m = clsCommon.ItemList.Where(x => x.Id == Mid).FirstOrDefault();

            if (m == null)
            {
                for (int i = 0; i < (clsCommon.ItemList.Count); i++)
                {
                    if (clsCommon.ItemList[i].Id == Mid)
                    {
                        m = clsCommon.ItemList[i];
                        break;
                    }
                }
            }
            return m;
        }

        /// <summary>
        /// Returns the first cached unit whose Uid equals getUID, or null; ReadInvData reads it
        /// with null-conditional access, so a missing unit leaves the unit name null.
        /// </summary>
        private VisMatUnits GetItemUnitData(int getUID)
        {
            VisMatUnits uom = null;
            if (clsCommon.ItemUnitsList != null)
                uom = clsCommon.ItemUnitsList.Where(u => u.Uid == getUID).FirstOrDefault();


            if (uom == null)
            {
                for (int i = 0; i < (clsCommon.ItemUnitsList.Count); i++)
                {
                    if (clsCommon.ItemUnitsList[i].Uid == getUID)
                    {
                        uom = clsCommon.ItemUnitsList[i];
                        break;
                    }
                }
            }
            return uom;
        }

        /// <summary>
        /// Loads a stored invoice into the page: header values into the entry fields, the customer
        /// for credit invoices, and rebuilt lines into a new UserGridList. It fetches ItemList and
        /// ItemUnitsList first when they are empty, because each detail is matched against them by
        /// item and unit id. It runs as async void, so callers go on before it finishes.
        /// </summary>
        private async void ReadInvData(Guid? invGuid)
        {
            VisMobileItem dtlItem = new VisMobileItem();
            VisMatUnits itemUom = new VisMatUnits();

            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await clsCommon.appService.LoadItemsList(0);
            }

            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await clsCommon.appService.LoadItemUnitsList();

                foreach (var units in clsCommon.ItemUnitsList)
                {
                    units.FullName = clsCommon.IsArabic ? units.uANa : units.uENa;
                }
            }

            VisInvoiceInfo invDta = await clsCommon.appService.GetInvoiceByGuidAsync(invGuid.Value);

            if (invDta != null)
            {
                MyNumber.Text = invDta.GetINum;
                MyDate.Date = invDta.GetIDate;
                // GetC_Time is converted to a DateTime and only its time of day is kept for the
                // picker.
                var mystartTime = Convert.ToDateTime(invDta.GetC_Time).TimeOfDay;
                MyTime.Time = Convert.ToDateTime(invDta.GetC_Time).TimeOfDay;
                MyDiscount.Text = invDta.GetDis.ToString();
                MyTax.Text = invDta.GetTaxTotal.ToString();
                MyAmount.Text = invDta.GetTotal.ToString();
                MyRowDis.Text = _viewModel.ItemsRowDisTot.ToString();

                // Only credit invoices (HowBill 2) select a customer: the one whose Aid equals the
                // invoice's GetDebt. With no match the picker keeps its previous selection.
                if (invDta.GetHowBill == 2 ) //Acc from invoice
                {
                    for (int i = 0; i < (clsCommon.CustomerList.Count); i++)
                    {
                        if(clsCommon.CustomerList[i].Aid == invDta.GetDebt)
                        {
                            MyCustomerList.SelectedIndex = i;
                            _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                            break;
                        }
                    }
                }
                // Row numbers count only the lines kept, e.g. details for items 5, 9 and 7, with 9
                // missing from ItemList, become rows 1 and 2.
                int rowNumber = 1;
                // A new collection replaces the earlier one, so lines from a previous load are not
                // mixed in; RefreshItemListGrid rebinds the list to it.
                _viewModel.UserGridList = new ObservableCollection<VisMatMoves>();
                foreach (VisMatMoves dtl in invDta.Details)
                {
                    dtlItem = GetItemData(dtl.GetMID);
                    if (dtlItem != null)
                    {
                        itemUom = GetItemUnitData(dtl.GetUID);

                        VisMatMoves m = new VisMatMoves();

                        m.GetMID = dtl.GetMID;
                        m.GetENa = dtlItem.NameEnglish;
                        m.GetUENa = (clsCommon.IsArabic ? itemUom?.uANa : itemUom?.uENa);
                        // In Arabic the name is NameOther alone; otherwise it is NameEnglish
                        // followed by the unit in brackets, e.g. "Water [Box]".
                        m.GetItemName = (clsCommon.IsArabic ? dtlItem.NameOther : dtlItem.NameEnglish + " [" + (clsCommon.IsArabic ? itemUom?.uANa : itemUom?.uENa) + "]");
                        m.GetQuant = dtl.GetQuant;
                        m.GetPrice = dtl.GetPrice;
                        // The line total is recomputed as quantity times price, e.g. 3 × 2.5 =
                        // 7.5, rather than taken from the stored detail.
                        m.GetTotal = dtl.GetQuant * dtl.GetPrice;
                        m.GetTaxRate = dtl.GetTaxRate;
                        m.GetOrd = rowNumber;
                        m.PriceIncludeTax = dtl.PriceIncludeTax;
                        m.GetCode = dtl.GetCode;
                        m.GetCu = dtl.GetCu;
                        m.GetUnit = dtl.GetUnit;
                        m.GetCh = dtl.GetCh;
                        m.GetPrice01 = dtl.GetPrice01;
                        m.GetPrice02 = dtl.GetPrice02;
                        m.GetPrice03 = dtl.GetPrice03;
                        // The stored fourth price becomes the line's sale price.
                        m.GetSalePrice= dtl.GetPrice04;

                        m.GetOpt1 = dtl.GetOpt1;
                        m.GetOpt2 = dtl.GetOpt2;
                        m.GetUID = dtl.GetUID;
                        m.GetWID = dtl.GetWID;
                        m.GetTaxRateLn = dtl.GetTaxRateLn;
                        m.GetDisPcent = dtl.GetDisPcent;
                        m.GetClassTax = dtl.GetClassTax;
                        m.GetDis = dtl.GetDis;
                        m.GetRate = dtl.GetRate;
                        m.GetMatClass = dtl.GetMatClass;

                        _viewModel.UserGridList.Add(m);
                        rowNumber++;
                    }
                }
                // The count and totals are recomputed in the view model from the rebuilt lines.
                _viewModel.ItemsCount = _viewModel.UserGridList.Count;
                _viewModel.SetSummaryInvoice();
                _viewModel.UpdateItemsSummary();
            }
        }

        /// <summary>
        /// Sends a receipt to SelectedDevice line by line through the Bluetooth service, then
        /// prints the QR code. For lang "ar" it uses the Arabic labels, otherwise the English ones.
        /// The lines are: header (invPropHeader, or company name, address and VAT number),
        /// invoice-type title, number with token, date, payment way, user, copy number when pCnt is
        /// above 0, the item block from the view model, footer, print time and app version.
        /// </summary>
        private async void InvoiceToPrint_En(
                       string CompanyName,
           string VATNumber,
           string MyAddress,
           string invNumber,
           string invAmount,
           string invTax,
           string invDiscount,
           string invRowDis, int pCnt
           )
        {
            try
            {
                // Cash is the default, so hBill keeps the cash text when no payment box is
                // checked.
                var hBill = (clsCommon.IsArabic ? "نقدا" : "Cash") + System.Environment.NewLine;
                if (InvOnCash.IsChecked == true)
                {
                    hBill = (clsCommon.IsArabic ? "نقدا" : "Cash") + System.Environment.NewLine;
                }
                else if (InvOnCreate.IsChecked == true)
                {
                    // For credit, the customer's details are appended, each on its own line and
                    // only when present; e.g. a customer with only a city adds just the City line.
                    hBill = (clsCommon.IsArabic ? "على الحساب" : "On credit") + System.Environment.NewLine;

                    if (_viewModel.CustomerSelected != null)
                    {
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.NameOther) ? _viewModel.CustomerSelected.NameEnglish + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber) ? _viewModel.CustomerSelected.TaxIdNumber + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.CityName) ? "City: " + _viewModel.CustomerSelected.CityName + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.DistrictName) ? " District: " + _viewModel.CustomerSelected.DistrictName + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.StreetName) ? "Street: " + _viewModel.CustomerSelected.StreetName + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.AddStreetNumber) ? " Add: " + _viewModel.CustomerSelected.AddStreetNumber + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.PostalCode) ? "POBox: " + _viewModel.CustomerSelected.PostalCode + System.Environment.NewLine : "");
                        hBill += (!string.IsNullOrEmpty(_viewModel.CustomerSelected.BuildingNumber) ? " Build: " + _viewModel.CustomerSelected.BuildingNumber + System.Environment.NewLine : "");



                    }
                }
                else if (InvOnBank.IsChecked == true)
                {
                    hBill = (clsCommon.IsArabic ? "بنك" : "Bank") + System.Environment.NewLine;
                }

                // If the preference read throws, the user line is left out.
                string usrName = "";
                try
                {
                    usrName = Preferences.Get("visUserName", "");
                }
                catch (Exception)
                {
                }

                // invPropFooter wins when set; otherwise the SLSPageFooterText preference is used,
                // and when that is empty too no footer line is printed.
                string pfooter = (string.IsNullOrEmpty(invPropFooter) ? Preferences.Get("SLSPageFooterText", "") : invPropFooter);

                var myText = "";


                // Row discounts and the invoice discount are added before the item block is built,
                // e.g. "2" and "3.5" give 5.5.
                var _myInvDis = clsDbase.ToDouble(invRowDis) + clsDbase.ToDouble(invDiscount);
                myText = _viewModel.PrintItems(invAmount, invTax, _myInvDis, clsModule.Sty_Ar);

                // Re-read here, so a printer chosen after the page opened is the one used.
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");

                if (string.IsNullOrEmpty(SelectedDevice) && clsCommon.DeviceList.Count > 0)
                {
                    SelectedDevice = clsCommon.DeviceList[0];
                }
                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    SelectedDevice = "InnerPrinter";
                }



                if (SelectedDevice == null)
                {
                    await DisplayAlert("Error", "Please select the printer, and try again.", "Ok");

                    return;
                }
                if (lang == "ar")
                {
                    if (!string.IsNullOrEmpty(invPropHeader))
                    {
                        // A property header replaces the company block entirely, so the VAT line
                        // below is not printed either.
                        await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CompanyName)) await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 1);
                        if (!string.IsNullOrEmpty(MyAddress)) await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 1);

                        await _blueToothService.Print(SelectedDevice, "الرقم الضريبي: " + VATNumber, 1, 1, 1);
                    }
                    if (_viewModel.CustomerSelected != null)
                    {
                        // With no customer, or a customer without a tax id, the simplified-invoice
                        // title is printed. A tax id longer than 12 characters gives the
                        // tax-invoice title, and a shorter one prints no title line.
                        if (string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber))
                        {
                            await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية مبسطة", 1, 1, 1);
                        }
                        else
                        {
                            if (_viewModel.CustomerSelected.TaxIdNumber.Length > 12)
                            {
                                await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية", 1, 1, 1);
                            }
                        }
                    }
                    else
                    {
                        await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية مبسطة", 1, 1, 1);
                    }


                    await _blueToothService.Print(SelectedDevice, "الرقم: " + invNumber + " / " + MyToken.Text, 2, 1, 1);

                    // TimeSpan.ToString gives hh:mm:ss plus any fraction, e.g. "14:05:09.1234567",
                    // and Substring(0, 8) keeps "14:05:09".
                    var Time = MyTime.Time.ToString().Substring(0, 8);

                    var myDate = MyDate.Date.ToShortDateString() + " " + Time;
                    await _blueToothService.Print(SelectedDevice, "التاريخ: " + myDate, 2, 1, 1);
                    if (!string.IsNullOrEmpty(hBill))
                    {
                        await _blueToothService.Print(SelectedDevice, "الطريقة: " + hBill, 1, 1, 1);
                    }

                    if (!string.IsNullOrEmpty(usrName))
                    {
                        await _blueToothService.Print(SelectedDevice, "المستخدم: " + usrName, 1, 1, 1);
                    }
                    if (pCnt > 0)
                    {
                        await _blueToothService.Print(SelectedDevice, "نسخة: " + pCnt.ToString(), 1, 1, 1);
                    }
                    // The item block built by PrintItems above goes out as one call.
                    await _blueToothService.Print(SelectedDevice, myText, 2, 0, 1);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 2, 1);
                    }
                    // The print time is taken from the device clock at printing, unlike the
                    // invoice date above, which comes from the pickers.
                    var pDateTime = DateTime.Now.ToString();
                    await _blueToothService.Print(SelectedDevice, "تاريخ الطباعة:" + pDateTime, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "الاصدار:" + AppInfo.VersionString, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 1);

                }
                else
                {
                    // The English branch prints the same sequence as the Arabic one with English
                    // labels; several lines pass different values in the last Print arguments.
                    if (!string.IsNullOrEmpty(invPropHeader))
                    {
                        await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CompanyName)) await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 0);
                        if (!string.IsNullOrEmpty(MyAddress)) await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 0);

                        await _blueToothService.Print(SelectedDevice, "VAT Number: " + VATNumber, 1, 1, 0);
                    }
                    if (_viewModel.CustomerSelected != null)
                    {
                        if (string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber))
                        {
                            await _blueToothService.Print(SelectedDevice, "Simplified vat sale invoice", 1, 1, 0);
                        }
                        else
                        {
                            // Same title rule as in the Arabic branch: tax id longer than 12
                            // characters for the tax-invoice title, none for 1 to 12.
                            if (_viewModel.CustomerSelected.TaxIdNumber.Length > 12)
                            {
                                await _blueToothService.Print(SelectedDevice, "Tax sale invoice", 1, 1, 0);
                            }
                        }
                    }
                    else
                    {
                        await _blueToothService.Print(SelectedDevice, "Simplified vat sale invoice", 1, 1, 0);
                    }

                    await _blueToothService.Print(SelectedDevice, "Number: " + invNumber + " / " + MyToken.Text, 0, 1, 0);
                    var Time = MyTime.Time.ToString().Substring(0, 8);
                    var myDate = MyDate.Date.ToShortDateString() + " " + Time;

                    await _blueToothService.Print(SelectedDevice, "Date: " + myDate, 0, 1, 0);
                    if (!string.IsNullOrEmpty(hBill))
                    {
                        await _blueToothService.Print(SelectedDevice, "Type: " + hBill, 2, 1, 1);
                    }
                    if (!string.IsNullOrEmpty(usrName))
                    {
                        await _blueToothService.Print(SelectedDevice, "User: " + usrName, 2, 1, 1);
                    }
                    if (pCnt > 0)
                    {
                        await _blueToothService.Print(SelectedDevice, "Copy: " + pCnt.ToString(), 1, 1, 1);
                    }
                    await _blueToothService.Print(SelectedDevice, myText, 0, 0, 0);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 0);
                    }
                    var pDateTime = DateTime.Now.ToString();
                    await _blueToothService.Print(SelectedDevice, "Printing date:" + pDateTime, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "Version:" + AppInfo.VersionString, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 0);

                }
                // The QR payload is built from the picker date and time with the amount and tax
                // passed in, and is printed after all text lines.
                var PrintDate = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                var PrintQR = _viewModel.GetQRCodeString(PrintDate, invAmount, invTax);

                await _blueToothService.PrintQR_Sunmi(SelectedDevice, PrintQR);
                myText = myText + Environment.NewLine;


            }
            catch (Exception ex)
            {
                await DisplayAlert("Error,2", ex.Message, "Ok");
            }
        }
        #endregion

        /// <summary>
        /// Prints the current invoice by one of three routes chosen from SLSSettingsOptions, then
        /// records the print with AddInvoicePrint. It returns false when there are no lines or when
        /// anything throws (after an alert), and true otherwise. The print button is disabled while
        /// it runs and restored to AllowPrint in finally.
        /// </summary>
        private async Task<bool> PrintCommand(string invNumber, string invAmount, string invTax, string invDiscount, string invRowDis, int pCnt)
        {
            try
            {
                posBTN8.IsEnabled = false;

                // An empty printer name is replaced by the first known device, which is also saved
                // as the preference so later prints use it.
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


                // A null line list and an empty one both stop here with the same alert, before any
                // printer call.
                if (_viewModel.UserGridList == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return false;
                }

                if (_viewModel.UserGridList.Count <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return false;
                }


                MyPrintArea.HorizontalOptions = lang == "en" ? LayoutOptions.StartAndExpand : LayoutOptions.StartAndExpand;

                // Without a picker selection, a newly created VisMobileCustomer supplies the name
                // passed to Print_Invoice_Data below.
                var customer = new VisMobileCustomer();
                if (MyCustomerList.SelectedIndex != -1)
                {
                    customer = (VisMobileCustomer)MyCustomerList.SelectedItem;
                }


                string prnCompanyName = Preferences.Get("SLSCompanyName", "");
                string prnVatNo = Preferences.Get("SLSVATNumber", "");
                string prnAddress = Preferences.Get("SLSAddress", "");
                int prnSettings = Preferences.Get("SLSSettingsOptions", (int)0);

                // The view model normalises the picker date and time text; together with amount
                // and tax it gives the QR payload for the web route.
                string invDateTime = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());


                string qrString = _viewModel.GetQRCodeString(invDateTime, invAmount, invTax);


                // Bit 5 (value 32) is tested before bit 3 (value 8), so settings of 40 take the
                // web route. That route renders HTML_Invoice in a new WebView and hands it to the
                // web print service with a 220×220 QR image.
                if (Convert.ToBoolean(prnSettings & Convert.ToInt64(Math.Pow(2, 5)))) //Print as web
                {
                    var browser = new WebView();
                    var printService = DependencyService.Get<IWebPrintService>();
                    var qrArray = printService.ConvertImageStream(qrString, 220, 220);
                    var source = new HtmlWebViewSource();

                    source = await HTML_Invoice(qrArray);
                    browser.Source = source;

                    printService.Print(browser);
                }
                else if (Convert.ToBoolean(prnSettings & Convert.ToInt64(Math.Pow(2, 3))))
                {
                    // With bit 3 set, the constructor skipped ReadReportData and the receipt goes
                    // out line by line. InvoiceToPrint_En is async void and not awaited, so
                    // AddInvoicePrint and the finally block run while lines are still being sent,
                    // and its errors are shown by its own alert.
                    InvoiceToPrint_En(prnCompanyName, prnVatNo, prnAddress, invNumber, invAmount, invTax, invDiscount, invRowDis, pCnt);
                }
                else
                {
                    // Otherwise the view model formats the whole invoice as one text block; the
                    // last argument is 0 for English and 1 for any other language.
                    await _blueToothService.Print(SelectedDevice, _viewModel.Print_Invoice_Data(prnCompanyName, prnAddress, prnVatNo, invAmount, invTax, invNumber, MyDate.Date, MyTime.Time.ToString(), (lang == "en" ? customer.NameEnglish : customer.NameOther)), 0, 0, lang == "en" ? 0 : 1);
                }


                // Runs after every route that did not throw, including the web route, whose
                // printing is left to the service.
                await appService.AddInvoicePrint(entGetGUID, entGetTp);

                return true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error,1", ex.Message, "Ok");
                return false;
            }
            finally
            {
                posBTN8.IsEnabled = AllowPrint;
            }
        }
        /// <summary>
        /// Loads the report chosen in SLSSaleReportPropId into the layout fields used by the HTML
        /// builders. With no report chosen it alerts and returns, and a null report returns
        /// quietly. Any exception, such as a malformed id in new Guid, ends in the empty catch. In
        /// each of these cases the fields keep what they held before, e.g. 200-pixel images.
        /// </summary>
        async void ReadReportData()
        {
            try
            {
                string ReportId = Preferences.Get("SLSSaleReportPropId", "");
                if (string.IsNullOrEmpty(ReportId))
                {
                    await DisplayAlert("Error", "The invoice report not selected ?", "Ok");
                    return;
                }
                Guid repGuid = new Guid(ReportId);

                var rptData = await appService.GetReportDataAsync(repGuid);

                if (rptData == null)
                    return;



                {
                    base64Header = rptData.HeaderImage;
                    if (!string.IsNullOrEmpty(base64Header))
                    {
                        // Turns the raw base64 into a data URI that an img tag can load directly.
                        base64Header = "data:image/png;base64," + base64Header;
                    }

                    HeaderLeft = rptData.HeaderLeft;
                    HeaderCenter = rptData.HeaderCenter;
                    HeaderRight = rptData.HeaderRight;

                    base64Footer = rptData.FooterImage;
                    FooterLeft = rptData.FooterLeft;
                    FooterCenter = rptData.FooterCenter;
                    FooterRight = rptData.FooterRight;



                    rptOpt = rptData.ReportOptions;
                    colsTitle = rptData.ColumnsTitle;
                    if (!string.IsNullOrEmpty(colsTitle))
                    {
                        // Drops the last character; for a list stored as "code~name~total~" this
                        // leaves "code~name~total".
                        colsTitle = colsTitle.Remove(colsTitle.Length - 1, 1);
                    }



                    colsName = rptData.ColumnsName;
                    if (!string.IsNullOrEmpty(colsName))
                    {
                        colsName = colsName.Remove(colsName.Length - 1, 1);
                    }




                    base64Footer = rptData.FooterImage;
                    if (!string.IsNullOrEmpty(base64Footer))
                    {
                        base64Footer = "data:image/png;base64," + base64Footer;
                    }


                    HeaderHi = rptData.HeaderHi;
                    FooterHi = rptData.FooterHi;

                    // Heights outside 60 to 500 fall back to 200, e.g. 40 or 600 become 200 while
                    // 300 stays.
                    if (HeaderHi > 500 || HeaderHi < 60)
                    {
                        HeaderHi = 200;
                    }

                    if (FooterHi > 500 || FooterHi < 60)
                    {
                        FooterHi = 200;
                    }
                }




            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Returns the report header HTML: the header image at HeaderHi height when headerImage is
        /// true, otherwise a two-column table that pairs HeaderLeft and HeaderRight lines by
        /// position. A &lt;br&gt; follows in both cases.
        /// </summary>
        private string GetReportHeader(bool headerImage)
        {
            string rHtml = "";
            int imgHi = HeaderHi;
            if (headerImage)
            {
                rHtml += "<div>" + Environment.NewLine;
                rHtml += "<img src='" + base64Header + $"' width='100%'; height='{imgHi}'; alt = 'Header' /> " + Environment.NewLine;
                rHtml += "</div>" + Environment.NewLine;
            }
            else
            {
                string[] headLeftDtl = HeaderLeft.Split('~');
                string[] headRightDtl = HeaderRight.Split('~');
                // The row count is the longer list's length minus one, so the last segment is
                // skipped. E.g. "A~B~" and "C~" split into 3 and 2 parts and give 2 rows: A with
                // C, and B with an empty cell.
                int rCnt = headLeftDtl.Length - 1;
                if ((headRightDtl.Length - 1) > rCnt)
                {
                    rCnt = headRightDtl.Length - 1;
                }
                rHtml += "<table style='width:100%; '>" + Environment.NewLine;
                for (int a = 0; a < rCnt; a++)
                {
                    rHtml += "<tr style='width:100%'>" + Environment.NewLine;
                    // Where one list is shorter, its cells are left empty.
                    rHtml += "<td style='width:50%; text-align: left;'>" + (a < headLeftDtl.Length ? headLeftDtl[a] : "") + "</td>" + Environment.NewLine;
                    rHtml += "<td style='width:50%; text-align: right;'>" + (a < headRightDtl.Length ? headRightDtl[a] : "") + "</td>" + Environment.NewLine;
                    rHtml += "</tr>" + Environment.NewLine;
                }
                rHtml += "</table>" + Environment.NewLine;
            }
            if (!string.IsNullOrEmpty(rHtml))
                rHtml += "<br>" + Environment.NewLine;
            return rHtml;
        }
        /// <summary>
        /// Returns a table with the invoice number, the date and time, and the customer when one
        /// with a non-zero Id is selected; labels and alignment follow clsCommon.IsArabic.
        /// </summary>
        private string GetPageHeader()
        {
            string rHtml = "";
            // Same hh:mm:ss cut as in InvoiceToPrint_En.
            string prnTime = MyTime.Time.ToString().Substring(0, 8);
            string prnDate = MyDate.Date.ToShortDateString() + " " + prnTime;
            var align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");
            var customer = new VisMobileCustomer();
            if (MyCustomerList.SelectedIndex != -1)
            {
                customer = (VisMobileCustomer)MyCustomerList.SelectedItem;
            }
            rHtml += "<table style='width:100%; '>" + Environment.NewLine;
            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                rHtml += "<td style='width:100%; " + align + "'>الرقم :" + MyNumber.Text + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>Number :" + MyNumber.Text + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;

            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                rHtml += "<td style='width:100%; " + align + "'>التاريخ :" + prnDate + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>Date :" + prnDate + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;


            // A newly created customer, used when nothing is selected, is left out by the Id test.
            if (customer != null && customer.Id != 0)
            {
                rHtml += "<tr style='width:100%'>" + Environment.NewLine;
                if (clsCommon.IsArabic)
                {
                    rHtml += "<td style='width:100%; " + align + "'>العميل :" + customer.NameOther + "</td>" + Environment.NewLine;
                }
                else
                {
                    rHtml += "<td style='width:100%; " + align + "'>Customer :" + customer.NameEnglish + "</td>" + Environment.NewLine;
                }
                rHtml += "</tr>" + Environment.NewLine;
            }



            rHtml += "</table>" + Environment.NewLine;
            if (!string.IsNullOrEmpty(rHtml))
                rHtml += "<br>" + Environment.NewLine;
            return rHtml;
        }
        /// <summary>
        /// Returns the report footer HTML: the footer image at FooterHi height when footerImage is
        /// true, otherwise one centred column of footer lines.
        /// </summary>
        private string GetReportFooter(bool footerImage)
        {
            string rHtml = "";
            int imgHei = FooterHi;
            if (footerImage)
            {
                rHtml += "<div>" + Environment.NewLine;
                rHtml += "<img src='" + base64Footer + $"' width='100%'; height='{imgHei}'; alt = 'Header' /> " + Environment.NewLine;
                rHtml += "</div>" + Environment.NewLine;
            }
            else
            {
                // Left, center and right texts are chained in that order into one list, each
                // appended to the joined text so far; e.g. left "A~" and center "B~" give "A~B~",
                // which splits into A, B and an empty last part.
                string[] footDtl = null;
                if (FooterLeft != null)
                {
                    footDtl = FooterLeft.Split('~');
                }
                if (FooterCenter != null)
                {
                    footDtl = ((footDtl != null ? string.Join("~", footDtl) : "") + FooterCenter).Split('~');
                }
                if (FooterRight != null)
                {
                    footDtl = ((footDtl != null ? string.Join("~", footDtl) : "") + FooterRight).Split('~');
                }
                int rCnt = 0;

                if (footDtl != null)
                {
                    // The last part is skipped, so that example prints two rows, A and B.
                    rCnt = footDtl.Length - 1;

                    rHtml += "<table style='width:100%; '>" + Environment.NewLine;
                    for (int a = 0; a < rCnt; a++)
                    {
                        rHtml += "<tr style='width:100%'>" + Environment.NewLine;
                        rHtml += "<td style='width:100%; text-align: center;'>" + footDtl[a] + "</td>" + Environment.NewLine;
                        rHtml += "</tr>" + Environment.NewLine;
                    }
                }
                rHtml += "</table>" + Environment.NewLine;





            }
            return rHtml;
        }
        /// <summary>
        /// Returns the totals table: subtotal, total as subtotal plus tax, and tax, each in "n2"
        /// format; e.g. 100 and 15 give 100.00, 115.00 and 15.00. The currency in the labels is
        /// fixed text.
        /// </summary>
        private string GetPageFooter()
        {
            string rHtml = "";
            var align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");
            rHtml += "<table style='width:100%; '>" + Environment.NewLine;
            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                rHtml += "<td style='width:100%; " + align + "'>مجموع جزئي(ريال) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>Sub Total(SR) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;

            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                rHtml += "<td style='width:100%; " + align + "'>الاجمالي(ريال) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>Total(SR) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;

            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                rHtml += "<td style='width:100%; " + align + "'>الضريبة(ريال) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>TAX(SR) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;

            rHtml += "</table>" + Environment.NewLine;
            return rHtml;
        }
        /// <summary>
        /// Returns the item table: a header row and one row per line of UserGridList, with the
        /// columns named in colsName and titled from colsTitle. The keys code, name, quantity,
        /// price and total add columns; stock, expDate, tax, note and discount are accepted but add
        /// none.
        /// </summary>
        private string GetReportDetails()
        {
            string rHtml = "";
            var align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");
            var dir = (clsCommon.IsArabic ? "dir='rtl'" : "dir='ltr'");
            bool itemCode = false;
            bool itemName = false;
            bool itemQnt = false;
            bool itemUnit = false;
            bool itemPrice = false;
            bool itemTotal = false;
            bool invoiceBorder = false;

            itemCode = false;
            itemName = false;
            itemQnt = false;
            itemUnit = false;
            itemPrice = false;
            itemTotal = false;

            // With no column list every part is empty, so the table has no cells. The "~~~~~~"
            // value is written back into the field, so later calls reuse it.
            if (string.IsNullOrEmpty(colsName))
            {
                colsName = "~~~~~~";
            }
            string[] colDtl = colsName.Split('~');
            foreach (var col in colDtl)
            {
                if (!string.IsNullOrEmpty(col))
                {
                    switch (col)
                    {
                        case "stock":
                            break;
                        case "expDate":
                            break;
                        case "tax":
                            break;
                        case "note":
                            break;
                        case "code":
                            itemCode = true;
                            break;
                        case "name":
                            itemName = true;
                            break;
                        case "quantity":
                            itemQnt = true;
                            break;
                        case "price":
                            itemPrice = true;
                            break;
                        case "discount":
                            break;
                        case "total":
                            itemTotal = true;
                            break;
                        default:
                            break;
                    }
                }
            }

            if (string.IsNullOrEmpty(colsTitle))
            {
                colsTitle = "~~~~~~";
            }
            string itemCodeT = "";
            string itemNameT = "";
            string itemQntT = "";
            string itemUnitT = "";
            string itemPriceT = "";
            string itemTotalT = "";
            // Titles are matched by position, using the index where the key first appears in
            // colDtl. E.g. keys "code~name~total" with titles "Code~Item~Sum" give Code, Item and
            // Sum; a missing title gives an empty header cell.
            string[] titleDtl = colsTitle.Split('~');
            foreach (var col in colDtl)
            {
                if (!string.IsNullOrEmpty(col))
                {
                    int idx = Array.IndexOf(colDtl, col);
                    string title = idx < titleDtl.Length ? titleDtl[idx] : "";
                    switch (col)
                    {
                        case "stock":
                            break;
                        case "expDate":
                            break;
                        case "tax":
                            break;
                        case "note":
                            break;
                        case "code":
                            itemCodeT = title;
                            break;
                        case "name":
                            itemNameT = title;
                            break;
                        case "quantity":
                            itemQntT = title;
                            break;
                        case "price":
                            itemPriceT = title;
                            break;
                        case "total":
                            itemTotalT = title;
                            break;
                        default:
                            break;
                    }
                }
            }
            // invoiceBorder stays false in this method, so cells get a 0px border and the table
            // sits between hr rules.
            string invBorder = invoiceBorder ? "border:1px solid black;" : "border:0px solid black;";
            if (!invoiceBorder)
            {
                rHtml += "<hr>";
            }
            rHtml += "<table style='width:100%; ' " + dir + ">" + Environment.NewLine;

            // The header row is shaded WhiteSmoke; the column widths add up to 100% only when all
            // five shown columns are on.
            rHtml += "<tr style='width:100%; " + invBorder + " background: WhiteSmoke;'>" + Environment.NewLine;
            if (itemCode)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemCodeT + "</th>" + Environment.NewLine;
            }
            if (itemName)
            {
                rHtml += "<th style='width:50%;" + invBorder + align + "'>" + itemNameT + "</th>" + Environment.NewLine;
            }
            if (itemQnt)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemQntT + "</th>" + Environment.NewLine;
            }
            if (itemUnit)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemUnitT + "</th>" + Environment.NewLine;
            }
            if (itemPrice)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemPriceT + "</th>" + Environment.NewLine;
            }
            if (itemTotal)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemTotalT + "</th>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;
            // One row per line, in the order of UserGridList.
            for (int a = 0; a < _viewModel.UserGridList.Count; a++)
            {
                // The price column shows price times GetCu when GetCu is above 1, e.g. price 5
                // with GetCu 12 shows 60. The total column multiplies that by quantity, so
                // quantity 2 shows 120.
                var total = _viewModel.UserGridList[a].GetCu > 1 ? _viewModel.UserGridList[a].GetPrice * _viewModel.UserGridList[a].GetCu : _viewModel.UserGridList[a].GetPrice;
                rHtml += "<tr style='width:100%; " + invBorder + "'>" + Environment.NewLine;
                if (itemCode)
                {
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + _viewModel.UserGridList[a].GetCode + "</td>" + Environment.NewLine;
                }
                if (itemName)
                {
                    rHtml += "<td style='width:50%; " + invBorder + align + "'>" + _viewModel.UserGridList[a].GetItemName + "</td>" + Environment.NewLine;
                }
                if (itemQnt)
                {
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + _viewModel.UserGridList[a].GetQuant.ToString() + "</td>" + Environment.NewLine;
                }
                if (itemUnit)
                {
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + _viewModel.UserGridList[a].GetUnitName + "</td>" + Environment.NewLine;
                }
                if (itemPrice)
                {
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + total.ToString() + "</td>" + Environment.NewLine;
                }
                if (itemTotal)
                {
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + (_viewModel.UserGridList[a].GetQuant * total).ToString() + "</td>" + Environment.NewLine;
                }
                rHtml += "</tr>" + Environment.NewLine;
            }


            rHtml += "</table>" + Environment.NewLine;
            if (!invoiceBorder)
            {
                rHtml += "<hr>";
            }
            return rHtml;
        }

        /// <summary>
        /// Builds the full HTML page for web printing inside one container div: report header, page
        /// header, item table, totals, optional QR image, a rule and the report footer. rptOpt
        /// decides which header, footer and QR parts are used; the QR image is qrArray as a base64
        /// PNG.
        /// </summary>
        private async Task<HtmlWebViewSource> HTML_Invoice(byte[] qrArray)
        {
            string base64Image;
            var customer = new VisMobileCustomer();
            if (MyCustomerList.SelectedIndex != -1)
            {
                customer = (VisMobileCustomer)MyCustomerList.SelectedItem;
            }


            base64Image = "";


            string invDateTime = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());

            // The on-screen prnQRCode and _viewModel.QrBarcode get a payload built from the
            // MyAmount and MyTax fields, while the printed image comes from the qrArray built by
            // the caller.
            string qrString = _viewModel.GetQRCodeString(invDateTime, MyAmount.Text, MyTax.Text);

            prnQRCode.BarcodeValue = qrString;

            var src = prnQRCode.Source;

            bool reportHeader = false;
            bool reportFooter = false;
            bool qrCode = false;
            bool invoiceBorder = false;

            long rptOptions = rptOpt;
            // Bit 9 (512) shows the QR code, bit 4 (16) uses the header image and bit 7 (128) the
            // footer image; e.g. rptOpt 528 gives the QR code and header image with the text
            // footer.
            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 9))))
            {
                qrCode = true;
            }
            else
            {
                qrCode = false;
            }
            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 4))))
            {
                reportHeader = true;
            }
            else
            {
                reportHeader = false;
            }
            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 7))))
            {
                reportFooter = true;
            }
            else
            {
                reportFooter = false;
            }


            // The 220×220 image from the caller is embedded and drawn at 300×300.
            base64Image = System.Convert.ToBase64String(qrArray);
            base64Image = "data:image/png;base64," + base64Image;

            _viewModel.QrBarcode = qrString;



            HtmlWebViewSource htmlSource = new HtmlWebViewSource();

            // The order of the appends below is the printed order from top to bottom.
            htmlSource.Html = "<html>" + Environment.NewLine;
            htmlSource.Html = htmlSource.Html + "<div class='container' style='width:100%'>" + Environment.NewLine;
            htmlSource.Html += GetReportHeader(reportHeader);
            htmlSource.Html += GetPageHeader();
            htmlSource.Html += GetReportDetails();
            htmlSource.Html += GetPageFooter();
            if (qrCode)
            {
                htmlSource.Html = htmlSource.Html + "<div style='text-align:center'; height: 320px;>" + Environment.NewLine;
                htmlSource.Html = htmlSource.Html + "<img src=' " + base64Image + "' style='width: 300px; height: 300px;'  alt = 'QrCode' /> " + Environment.NewLine;
                htmlSource.Html = htmlSource.Html + @"</div>" + Environment.NewLine;
            }
            // invoiceBorder is false here, so a rule always separates the body from the report
            // footer.
            if (!invoiceBorder)
            {
                htmlSource.Html += "<hr>";
            }

            htmlSource.Html += GetReportFooter(reportFooter);
            htmlSource.Html = htmlSource.Html + @"</div>" + Environment.NewLine;
            htmlSource.Html += "</html>";

            return htmlSource;
        }



        /// <summary>
        /// Switches to the print area on a plain white background, moves the toolbar items into
        /// invToolBar and awaits appService.Print, storing its result in IsPrinting;
        /// OnPrnStatusChanged undoes the screen changes.
        /// </summary>
        private async void DoPrintArea()
        {
            ShowInvoicePart(4);
            invMainLayout.BackgroundColor = Color.White;
            BackgroundImageSource = null;
            // The items are copied before Clear so they can be put back; clearing the collection
            // while a foreach walks it would throw.
            foreach (var item in this.slsInvoiceForm.ToolbarItems)
            {
                invToolBar.Add(item);
            }
            this.slsInvoiceForm.ToolbarItems.Clear();


            IsPrinting = 0;
            IsPrinting = await appService.Print();
        }
        /// <summary>
        /// Restores the normal screen when prnStatus reads 1: dark background and image, toolbar
        /// items back from invToolBar, then the payment panel. Any other number leaves the print
        /// area showing.
        /// </summary>
        void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
        {
            if (Convert.ToInt32(prnStatus.Text) == 1)
            {
                invMainLayout.BackgroundColor = Color.DarkSlateGray;
                BackgroundImageSource = "background.jpg";
                foreach (var item in invToolBar)
                {
                    this.slsInvoiceForm.ToolbarItems.Add(item);
                }
                // Emptied after the items are restored, so the next DoPrintArea does not add them
                // twice.
                invToolBar.Clear();
                ShowInvoicePart(3);
            }
        }

        /// <summary>
        /// Shows whatever clsCommon.ItemList now holds; after a category pick or a search, that is
        /// the result of that load.
        /// </summary>
        void OnShowItemListViewCommand(object sender, EventArgs e)
        {
            itemListGrid.ItemsSource = clsCommon.ItemList;
            ShowInvoicePart(5);
        }
        void OnCloseItemListView(object sender, EventArgs e)
        {
            ShowInvoicePart(1);
        }
        void OnPaymentClicked(object sender, EventArgs e)
        {
            // Part 3 is the payment panel, where cash, credit or bank is chosen.
            ShowInvoicePart(3);
        }
        /// <summary>
        /// Keeps the tapped line in the view model; a tap on anything other than a VisMatMoves
        /// stores null.
        /// </summary>
        void gridItemSelected(object sender, ItemTappedEventArgs e)
        {
            VisMatMoves itemSelected = e.Item as VisMatMoves;
            _viewModel.MyItemSelected = itemSelected;
        }
        /// <summary>
        /// Rebinds the line list to the view model's current collection, which ReadInvData replaces
        /// with a new one, and ends the pull-to-refresh indicator.
        /// </summary>
        public void RefreshItemListGrid()
        {
            lstUserItems.ItemsSource = _viewModel.UserGridList;
            lstUserItems.EndRefresh();
        }

        /// <summary>
        /// Queued on the main thread so the selection is set after focus handling has run. It
        /// selects the whole quantity text, or nothing when the text is null, so typing replaces
        /// it.
        /// </summary>
        void ItemQty_Focused(object sender, FocusEventArgs e)
        {
            this.Dispatcher.BeginInvokeOnMainThread(() =>
           {
               ItemQty.CursorPosition = 0;
               ItemQty.SelectionLength = ItemQty.Text != null ? ItemQty.Text.Length : 0;
           });
        }
        /// <summary>
        /// Same whole-text selection as ItemQty_Focused, for the price entry.
        /// </summary>
        void ItemPrice_Focused(object sender, FocusEventArgs e)
        {
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ItemPrice.CursorPosition = 0;
                ItemPrice.SelectionLength = ItemPrice.Text != null ? ItemPrice.Text.Length : 0;
            });
        }

        /// <summary>
        /// Same as OnShowItemListViewCommand.
        /// </summary>
        void btnAddItem2(object sender, EventArgs e)
        {

            itemListGrid.ItemsSource = clsCommon.ItemList;
            ShowInvoicePart(5);
        }

        void lstUserItems_Refreshing(object sender, EventArgs e)
        {
            RefreshItemListGrid();
        }
        /// <summary>
        /// An index of -1 means no selection and keeps the previous CustomerSelected.
        /// </summary>
        void OnCustomerChanged(object sender, EventArgs e)
        {
            if (MyCustomerList.SelectedIndex == -1)
                return;
            _viewModel.CustomerSelected = (VisMobileCustomer)MyCustomerList.SelectedItem;
        }
        /// <summary>
        /// Loads the items of the picked category. With no selection, a new blank category's Id is
        /// passed on, and FullItemsFromCat loads every item when that Id is 0.
        /// </summary>
        void OnCategoryChanged(object sender, EventArgs e)
        {
            if (clsCommon.CategoryList == null || !clsCommon.CategoryList.Any())
                return;
            var ctg = new VisMobileItemCategory();
            if (MyCategoryList.SelectedIndex != -1)
            {
                ctg = (VisMobileItemCategory)MyCategoryList.SelectedItem;
            }
            if (ctg == null)
            {
                // Reached only when SelectedItem itself is null; the first cached category is
                // used.
                ctg = clsCommon.CategoryList[0];
            }
            if (ctg == null)
                return;
            if (ctg != null)
            {
                FullItemsFromCat(ctg.Id);

            }
        }

        /// <summary>
        /// Refills the item grid for one category, or with every item when cat is 0. It replaces
        /// the shared clsCommon.ItemList, which GetItemData and LoadAllLists also read, so after a
        /// category pick that cache holds only the category's items. clsCommon.Items gets
        /// language-adjusted copies, and the grid is bound to Items in finally, even after a
        /// failure.
        /// </summary>
        private async void FullItemsFromCat(int cat)
        {
            VisMobileItem item;
            try
            {
                // A new Items list is created before any load, so a failed load leaves the grid
                // bound to an empty list.
                clsCommon.Items = new List<VisMobileItem>();
                item = new VisMobileItem();
                if (cat!=0)
                {
                    clsCommon.ItemList = await appService.LoadItemsListFromCategory(cat);

                }
                else 
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var c in clsCommon.ItemList)
                    {
                        c.FullName = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                        c.UFullName = clsCommon.IsArabic ? c.UnitNameOther : c.UnitNameEnglish;
                    }
                }
                if (clsCommon.ItemList != null)
                {
                    foreach (var c in clsCommon.ItemList)
                    {
                        item = new VisMobileItem();
                        item.Id = c.Id;
                        item.NameEnglish = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                        // In Arabic the copy's NameEnglish holds NameOther and the reverse, so
                        // NameEnglish of each copy always holds the current language's name; the
                        // unit names are swapped the same way.
                        item.NameOther = clsCommon.IsArabic ? c.NameEnglish : c.NameOther;
                        item.Image = c.Image;
                        item.Price = c.Price;
                        item.UnitNameEnglish = clsCommon.IsArabic ? c.UnitNameOther : c.UnitNameEnglish;
                        item.UnitNameOther = clsCommon.IsArabic ? c.UnitNameEnglish : c.UnitNameOther;
                        item.CategoryId = c.CategoryId;
                        clsCommon.Items.Add(item);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }
                return;
            }
            catch (Exception ex)
            {
                // Errors are dropped here; finally still binds whatever Items holds.
                return;
            }
            finally
            {
                itemListGrid.ItemsSource = clsCommon.Items;
            }
        }

        private void EditUserItem(object sender, EventArgs e)
        {

        }
        void Button_Clicked(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Loads the items matching itemListSearch2, or every item when the box is empty, into
        /// clsCommon.ItemList and copies them into clsCommon.Items the same way FullItemsFromCat
        /// does. When clsModule.GetBranchId is above 0, it then removes the categories listed for
        /// that branch with Kind 0 from Items, CategoryList and ItemList. The grid is bound to
        /// Items in finally.
        /// </summary>
        private async void GetSearchResult()
        {
            VisMobileItem item;
            // The grid is cleared first, so it shows nothing while the load runs.
            itemListGrid.ItemsSource = null;
            string searchScr = itemListSearch2.Text;
            if (!string.IsNullOrEmpty(searchScr))
                searchScr.ToLower();
            try
            {
                clsCommon.Items = new List<VisMobileItem>();
                item = new VisMobileItem();
                // The typed text goes to the service as it is; an empty box loads the full list.
                if (!string.IsNullOrEmpty(searchScr))
                {
                    clsCommon.ItemList = await appService.LoadItemsListFromSearch(searchScr);
                }
                else
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var c in clsCommon.ItemList)
                    {
                        c.FullName = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                        c.UFullName = clsCommon.IsArabic ? c.UnitNameOther : c.UnitNameEnglish;
                    }
                }
                if (clsCommon.ItemList != null)
                {
                    foreach (var c in clsCommon.ItemList)
                    {
                        item = new VisMobileItem();
                        item.Id = c.Id;
                        item.NameEnglish = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                        item.NameOther = clsCommon.IsArabic ? c.NameEnglish : c.NameOther;
                        item.Image = c.Image;
                        item.Price = c.Price;
                        item.UnitNameEnglish = clsCommon.IsArabic ? c.UnitNameOther : c.UnitNameEnglish;
                        item.UnitNameOther = clsCommon.IsArabic ? c.UnitNameEnglish : c.UnitNameOther;
                        item.CategoryId = c.CategoryId;
                        clsCommon.Items.Add(item);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }

                //Check Permissions
                if (clsModule.GetBranchId > 0)
                {
                    // Each permission row with Com equal to the branch and Kind 0 names a category
                    // in Tp; e.g. Tp 7 drops every item of category 7.
                    var catIds = clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();
                    foreach (var dtl in catIds)
                    {
                        clsCommon.Items.RemoveAll(a => a.CategoryId == dtl.Tp);
                        var remove = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                        if (remove != null)
                        {
                            // The cache lists are trimmed only when the category exists in
                            // CategoryList, while Items is trimmed either way.
                            clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                            clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);

                        }
                    }
                    itemListGrid.ItemsSource = null;
                }





                return;
            }
            catch (Exception ex)
            {
                // Errors are dropped; the finally binding still runs.
                return;
            }
            finally
            {
                // Items is filtered by the permission list above, so the grid shows only the
                // allowed items.
                itemListGrid.ItemsSource = clsCommon.Items;
            }
        }
        /// <summary>
        /// GetSearchResult is async void, so the handler returns at once and the grid updates when
        /// the load finishes.
        /// </summary>
        void SearchButton_Clicked(object sender, EventArgs e)
        {
            GetSearchResult();
        }
    }
}

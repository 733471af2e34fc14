/*
 * Drives a daily activity screen: the constructor resolves services, applies language and layout
 * settings, makes sure a session and the shared lookup lists are loaded, picks a printer name and
 * defines the grid columns. ReadData fetches the last month of ledger rows for the current session
 * and fills the grid and the per-type count and total labels. OnPrintClicked takes the selected
 * row and, by its type code, loads the matching voucher or invoice with its print header and
 * footer before printing it. Much of the state, such as session ids, language flags and cached
 * lists, lives in static clsModule and clsCommon members that other screens share.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using lanreTor.Models;
using lanreTor.ServicesDB;
using Acr.UserDialogs;
using Xamarin.Forms;
using lanreTor.Res;
using Xamarin.Forms.Xaml;
using static lanreTor.clsModule;
using System.Threading.Tasks;
using Xamarin.Essentials;
using lanreTor.Services;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using System.Text.Json;
using lanreTor.Controls;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyPage : ContentPage
    {
        private lanreTor.ViewModels.DailyPageModel _viewModel;
        protected IDatabase database;
        private IMainService appService;
        /// <summary>
        /// Backing value for PageWidth; the setter raises PropertyChanged so bindings on the page
        /// pick up a new width.
        /// </summary>
        private double _pageWidth;
        public double PageWidth
        {
            get => _pageWidth;
            set
            {
                _pageWidth = value;
                OnPropertyChanged(nameof(PageWidth));
            }
        }
        string _selectedDevice;
        public string SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
            }
        }
        private readonly IBlueToothService _blueToothService;
        protected System.Text.ASCIIEncoding m_encoding = new System.Text.ASCIIEncoding();
        string lang = "en";
        double pFontSize = 18;
        double bFont_Size = 18;

        private double _labelStyle = 16;
        private int GetTp;
        /// <summary>
        /// Row whose document OnPrintClicked prints; while it is null, pressing print does nothing.
        /// </summary>
        private clsLedger MyItemSelected;
        bool InvOnCash = false;
        bool InvOnCreate = false;
        bool InvOnBank = false;
        private VisMobileCustomer _cust = new VisMobileCustomer();
        private string invDate = "";
        private string invTime = "";
        private string invNumber = "";
        private string invToken = "";
        private string invAmount = "";
        private string invTax = "";
        private string invDiscount = "";
        private string invRowDis = "";
        private int invType = 22;
        string invGuid = "";
        string base64Header = "";
        string base64Footer = "";
        string HeaderLeft = "";
        string HeaderCenter = "";
        string HeaderRight = "";
        string FooterLeft = "";
        string FooterCenter = "";
        string FooterRight = "";
        int HeaderHi = 200;
        int FooterHi = 200;
        string colsTitle = "";
        string colsName = "";
        string voNumber = "";
        string voAmount = "";
        string voCustName = "";
        string voCustTax = "";
        string voNote = "";
        /// <summary>
        /// Header and footer text taken from the matched invoice or voucher property in
        /// OnPrintClicked. When no property matches, the values from the previous print stay in
        /// place.
        /// </summary>
        string invPropHeader = "";
        string invPropFooter = "";
        int entGetTp;
        string entGetGUID = "";
        long rptOpt = 0;
        int voType = 7;
        private VisInvoiceInfo MyInvoice = new VisInvoiceInfo();
        private VisInvoiceInfo MyInvoiceRet = new VisInvoiceInfo();
        private VisTakePaymentInfo MyVoucher = new VisTakePaymentInfo();

        public DailyPage()
        {
            InitializeComponent();

            // Every failure in this block lands in the empty catch at the end and skips the
            // remaining setup. For example, if the view model could not be created, the
            // ShowReportPart call below throws, so the printer, grid columns and tap handler are
            // never set.
            try
            {
                database = DependencyService.Get<IDatabase>();
                try
                {
                    appService = DependencyService.Get<IMainService>();
                    BindingContext = _viewModel = new lanreTor.ViewModels.DailyPageModel();
                }
                catch (Exception ex)
                {
                    DisplayAlert("Error", ex.Message, "Ok");
                }

                // The language has to be known here, before LoadAllLists runs, because the lists
                // pick their display names from clsCommon.IsArabic. OnPrintClicked also reads
                // clsModule.Sty_Ar when it localises invoice lines.
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                visDailyForm.FlowDirection = (lang == "ar") ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                clsCommon.IsArabic = lang == "ar";
                clsModule.Sty_Ar = clsCommon.IsArabic;

                // Any stored width of 100 or less, including an unset zero, falls back to 360.
                if (clsCommon.Page_Width > 100)
                {
                    PageWidth = clsCommon.Page_Width;
                }
                else
                {
                    PageWidth = 360;
                }

                if (clsModule.UserLoginOnline)
                {
                    (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.MediumSeaGreen;
                }
                else
                {
                    (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.DodgerBlue;
                }

                // GetSessionInfo is async void and is not awaited. The session labels set a few
                // lines below can still show 0 and an empty name if the lookup has not finished by
                // then.
                if (clsModule.GetSessionId == 0)
                {
                    GetSessionInfo();
                }

                LoadAllLists();
                CustPostedVal.Text = clsModule.GetSessionId.ToString();
                CustUnpostedVal.Text = clsModule.GetSessionName;

                // The page starts on report part 1; OnTotalsClicked and OnReportClicked switch
                // between parts 2 and 1.
                _viewModel.ShowReportPart(1);
                try
                {
                    // Preferences.Get returns the default only when the key is missing. An empty
                    // stored value is replaced by the first discovered device, which is saved, or
                    // else by the built-in name.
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
                    _blueToothService =
                    DependencyService.Get<IBlueToothService>();
                }
                catch (Exception ex)
                {
                    DisplayAlert("Error", ex.Message, "Ok");
                }

                AdjustColumnWidth();
                Application.Current.MainPage.SizeChanged += (sender, e) => AdjustColumnWidth();
                // Columns are defined after the rest of the setup. Rows from ReadData bind to them
                // by property name.
                ReadVisGridData();

                MyGridControl.ItemTapped += gridItemSelected;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Sets up the grid's columns. The four zero-width columns are never visible, yet they bind
        /// each row's id, type code, guid and property id. The star-width note column takes
        /// whatever width the fixed columns leave.
        /// </summary>
        private void ReadVisGridData()
        {
            MyGridControl.DataFontSize = 16;
            MyGridControl.HeaderFontSize = 16;
            MyGridControl.HeaderBackgroundColor = Color.Silver;
            MyGridControl.Columns = new System.Collections.Generic.List<lanreTor.Models.GridDataColumnDefinition>
            {
                new lanreTor.Models.GridDataColumnDefinition {
                    HeaderText= AppResources.Number,
                    BindingPath = "GetNumber",
                    Width = new GridLength(100)
                },
                new lanreTor.Models.GridDataColumnDefinition {
                    HeaderText= AppResources.Date,
                    BindingPath = "GetDate",
                    Width = new GridLength(100)
                },
                new lanreTor.Models.GridDataColumnDefinition {
                    HeaderText= AppResources.Total,
                    BindingPath = "GetBalance",
                    Width = new GridLength(100)
                },
                new lanreTor.Models.GridDataColumnDefinition {
                    HeaderText= AppResources.Account,
                    BindingPath = "GetStatment",
                    Width = new GridLength(160)
                },
                new lanreTor.Models.GridDataColumnDefinition {
                    HeaderText= AppResources.Note,
                    BindingPath = "GetNote",
                    Width = new GridLength(1, GridUnitType.Star)
                },
                new lanreTor.Models.GridDataColumnDefinition {
                    HeaderText= "IID",
                    BindingPath = "GetIID",
                    Width = new GridLength(0)
                },
                new lanreTor.Models.GridDataColumnDefinition {
                    HeaderText= "GetTP",
                    BindingPath = "GetTP",
                    Width = new GridLength(0)
                },

                new lanreTor.Models.GridDataColumnDefinition {
                    HeaderText= "IGuid",
                    BindingPath = "IGuid",
                    Width = new GridLength(0)
                },
                new lanreTor.Models.GridDataColumnDefinition {
                    HeaderText= "PropID",
                    BindingPath = "GetPropId",
                    Width = new GridLength(0)
                }
            };
        }
        private void MyGridControl_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item;
        }
        private void AdjustColumnWidth()
        {
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }
        /// <summary>
        /// Looks up the user's current session and copies its id, name and date into the shared
        /// clsModule fields. When nothing comes back or the call fails, GetSessionId stays 0, and
        /// ReadData then shows an empty grid with zero totals.
        /// </summary>
        private async void GetSessionInfo()
        {
            try
            {
                VisMobileSession zSession = await clsDbase.GetPOSSession(0, clsModule.GetUID);
                if (zSession != null)
                {
                    clsModule.GetSessionId = zSession.GetSessionId;
                    clsModule.GetSessionName = zSession.GetSessionName;
                    clsModule.GetSessionDate = zSession.GetSessionDate;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Fills the shared lists in a fixed order and sets each entry's FullName from the Arabic
        /// or English name. A single catch covers the whole method, so a failure at any step
        /// silently skips every list after it.
        /// </summary>
        async void LoadAllLists()
        {
            try
            {
            if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
            {
                clsCommon.AccountsList = await appService.LoadAccountsList();
            }
            // If the service returns null here, Count throws. The exception is caught at the end
            // of this method.
            if (clsCommon.AccountsList.Count > 0)
            {
                foreach (var item in clsCommon.AccountsList)
                {
                    item.FullName = clsCommon.IsArabic ? item.ANa : item.ENa;
                }
            }
            // The customer list is replaced with an empty one just before the check, so the check
            // always passes and customers are reloaded from the service on every call.
            clsCommon.CustomerList = new System.Collections.Generic.List<VisMobileCustomer>();
            if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
            {
                clsCommon.CustomerList = await appService.LoadCustomersList();
            }
            if (clsCommon.CustomerList.Count > 0)
            {
                foreach (var item in clsCommon.CustomerList)
                {
                    item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                }
            }
            clsCommon.DelegateCustomerList = new System.Collections.Generic.List<VisMobileCustomer>();
            if (clsCommon.DelegateCustomerList == null || clsCommon.DelegateCustomerList.Count == 0)
            {
                clsCommon.DelegateCustomerList = await appService.LoadDelegateCustomersList(clsModule.PropDelegateID);
            }
            if (clsCommon.DelegateCustomerList.Count > 0)
            {
                foreach (var item in clsCommon.DelegateCustomerList)
                {
                    item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                }
            }
            // When the delegate has customers of their own, that list replaces the general
            // customer list shared through clsCommon.
            if (clsCommon.DelegateCustomerList.Count > 0)
            {
                clsCommon.CustomerList = clsCommon.DelegateCustomerList;
            }
            // Each item also gets UFullName, its unit name in the same language as FullName.
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }
            if (clsCommon.ItemList.Count > 0)
            {
                foreach (var item in clsCommon.ItemList)
                {
                    item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                    item.UFullName = clsCommon.IsArabic ? item.UnitNameOther : item.UnitNameEnglish;
                }
            }
            // Neither property list is checked for null, so these two steps need lists that have
            // already been created.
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
        /// Loads the ledger rows for the current session and recomputes each label pair. Every type
        /// code is filtered separately, and a label pair gets the count of rows with that code and
        /// the sum of their balances to two decimals.
        /// </summary>
        async void ReadData()
        {
            int exPattern = 0;
            int GetUID = clsModule.GetUID;
            string _exp = "";
            int aid = 0;


            // The loading dialog goes up first. The awaited 400 ms pause yields before any query
            // work starts.
            UserDialogs.Instance.ShowLoading("Please wait...");
            await Task.Delay(400);
            try
            {
                // Without a session, the grid is bound to an empty list, so every count reads 0
                // and every total reads 0.00 in the current culture's number format.
                if (clsModule.GetSessionId == 0)
                {
                    var zList = new List<clsLedger>();
                    MyGridControl.ItemsSource = zList;
                    totSale.Text = zList.Where(item => item.GetTP == 22).Sum(d => clsDbase.ToDouble(d.GetBalance)).ToString("n2");
                    cntSale.Text = zList.Where(item => item.GetTP == 22).Count().ToString();
                    totRetSale.Text = zList.Where(item => item.GetTP == 23).Sum(d => clsDbase.ToDouble(d.GetBalance)).ToString("n2");
                    cntRetSale.Text = zList.Where(item => item.GetTP == 23).Count().ToString();
                    totReceive.Text = zList.Where(item => item.GetTP == 7).Sum(d => clsDbase.ToDouble(d.GetBalance)).ToString("n2");
                    cntReceive.Text = zList.Where(item => item.GetTP == 7).Count().ToString();
                    totOrdSale.Text = zList.Where(item => item.GetTP == 37).Sum(d => clsDbase.ToDouble(d.GetBalance)).ToString("n2");
                    cntOrdSale.Text = zList.Where(item => item.GetTP == 37).Count().ToString();
                    totVisit.Text = "0";
                    cntVisit.Text = zList.Where(item => item.GetTP == 77).Count().ToString();

                    return;
                }


                // aid stays 0 when no customer is selected. It is passed on to LoadDailyData as
                // the account filter.
                if (clsCommon.CurrentCustomerInfo != null)
                {
                    aid = clsCommon.CurrentCustomerInfo.Id;
                    _exp = " (tblTeacher.AIDcredit IN(" + aid
                            .ToString() + ") Or tblTeacher.AIDdebt IN("
                            + aid.ToString() + ") Or tblTeacher.AID IN("
                            + aid.ToString() + "))";
                }

                // The range runs from one month before today up to today. AddMonths clamps the
                // day, so from the 31st of a month it lands on the last day of a shorter previous
                // month.
                DateTime dt2 = DateTime.Today;
                DateTime dt1 = dt2.AddMonths(-1);


                exPattern = clsDbase.GetDatetimePattern();
                if (clsDbase.IsDate(dt1) && clsDbase.IsDate(dt2))
                {
                    if (_exp == "")
                    {
                        _exp = "(TDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(dt1)
                        .ToShortDateString() + " 00:00:00', " + exPattern.ToString()
                        + ")) AND(TDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(dt2)
                        .ToShortDateString() + " 23:59:59', " + exPattern.ToString()
                        + "))";
                    }
                    else
                    {
                        _exp = _exp + " AND(TDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(dt1)
                         .ToShortDateString() + " 00:00:00', " + exPattern.ToString()
                         + ")) AND(TDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(dt2)
                         .ToShortDateString() + " 23:59:59', " + exPattern.ToString()
                        + "))";
                    }
                }

                var cList = await appService.LoadDailyData(dt1, dt2, aid, clsModule.GetSessionId);
                // Clearing the source first makes the grid drop its old rows and rebind, even if
                // the service hands back the same list instance.
                MyGridControl.ItemsSource = null;
                MyGridControl.ItemsSource = cList;
                totSale.Text = cList.Where(item => item.GetTP == 22).Sum(d => clsDbase.ToDouble(d.GetBalance)).ToString("n2");
                cntSale.Text = cList.Where(item => item.GetTP == 22).Count().ToString();
                totRetSale.Text = cList.Where(item => item.GetTP == 23).Sum(d => clsDbase.ToDouble(d.GetBalance)).ToString("n2");
                cntRetSale.Text = cList.Where(item => item.GetTP == 23).Count().ToString();
                totReceive.Text = cList.Where(item => item.GetTP == 7).Sum(d => clsDbase.ToDouble(d.GetBalance)).ToString("n2");
                cntReceive.Text = cList.Where(item => item.GetTP == 7).Count().ToString();
                totOrdSale.Text = cList.Where(item => item.GetTP == 37).Sum(d => clsDbase.ToDouble(d.GetBalance)).ToString("n2");
                cntOrdSale.Text = cList.Where(item => item.GetTP == 37).Count().ToString();
                // The visit total is fixed at 0; only the number of visit-type rows is counted.
                totVisit.Text = "0";
                cntVisit.Text = cList.Where(item => item.GetTP == 77).Count().ToString();
            }
            catch (Exception ex)
            {
                // The dialog is hidden before the alert so it does not cover the message. Certain
                // substrings of the error text are swapped for generic labels before it is shown.
                // The finally block calls HideLoading again.
                UserDialogs.Instance.HideLoading();
                string err = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await DisplayAlert("Error", err, "Ok");
                return;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// Starts a reload without awaiting it. ReadData handles its own errors and the loading
        /// dialog.
        /// </summary>
        void OnEditClicked(object sender, EventArgs e)
        {
            ReadData();
        }
        void OnTotalsClicked(object sender, EventArgs e)
        {
			_viewModel.ShowReportPart(2);
        }
        void OnReportClicked(object sender, EventArgs e)
        {
            _viewModel.ShowReportPart(1);
        }
        /// <summary>
        /// Prints the document behind the selected row. Type 7 looks up a voucher property by
        /// GetZPRID, while types 22 and 23 look up an invoice property by ZPRID and share the same
        /// invoice path. Any other type code prints nothing. Errors, such as a lookup that returns
        /// no invoice, are swallowed without a message.
        /// </summary>
        async void OnPrintClicked(object sender, EventArgs e)
        {
            int TP = 0;
            int propId = 0;
            try
            {
                var _currentItem = MyItemSelected;
                if (_currentItem != null)
                {
                    TP = _currentItem.GetTP;
                    var IID = _currentItem.GetIID;
                    var Iguid = _currentItem.IGuid;
                    propId = _currentItem.GetPropId;
                    switch (TP)
                    {
                        case 7:
                            {
                                if (clsCommon.VoucherPropertyList.Count > 0)
                                {
                                    // The row's property id picks the voucher property whose
                                    // header and footer go into invPropHeader and invPropFooter.
                                    var getProperty = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == propId).FirstOrDefault();
                                    if (getProperty != null)
                                    {
                                        invPropHeader = getProperty.PrnHeader;
                                        invPropFooter = getProperty.PrnFooter;
                                    }
                                }
                                var getVoucher = await appService.GetVoucherByGuidAsync(Iguid);
                                await PrintVoucher(getVoucher);
                                break;
                            }
                        case 22:
                            {
                                if (clsCommon.InvoicePropertyList.Count > 0)
                                {
                                    var getProperty = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == propId).FirstOrDefault();
                                    if (getProperty != null)
                                    {
                                        invPropHeader = getProperty.PrnHeader;
                                        invPropFooter = getProperty.PrnFooter;
                                    }
                                }
                                var getInvoice = await appService.GetInvoiceByGuidAsync(Iguid);
                                // Each invoice line gets its item and unit names in the interface
                                // language before printing. This uses the Sty_Ar flag set in the
                                // constructor.
                                foreach (var item in getInvoice.Details)
                                {
                                    item.GetItemName = clsModule.Sty_Ar ? item.GetANa : item.GetENa;
                                    item.UnitName = clsModule.Sty_Ar ? item.GetUANa : item.GetUENa;
                                }
                                await PrintSaleInvoice(getInvoice);
                                break;
                            }
                        case 23:
                            {
                                if (clsCommon.InvoicePropertyList.Count > 0)
                                {
                                    var getProperty = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == propId).FirstOrDefault();
                                    if (getProperty != null)
                                    {
                                        invPropHeader = getProperty.PrnHeader;
                                        invPropFooter = getProperty.PrnFooter;
                                    }
                                }
                                // Type 23 rows go through the same lookup, localisation and
                                // PrintSaleInvoice call as type 22.
                                var getInvoice = await appService.GetInvoiceByGuidAsync(Iguid);
                                foreach (var item in getInvoice.Details)
                                {
                                    item.GetItemName = clsModule.Sty_Ar ? item.GetANa : item.GetENa;
                                    item.UnitName = clsModule.Sty_Ar ? item.GetUANa : item.GetUENa;
                                }
                                await PrintSaleInvoice(getInvoice);
                                break;
                            }
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}

/*
 * Code-behind for a point-of-sale sale-order page: it loads the shared lookup lists, binds items,
 * customers and categories to the page, and fills order lines in one of three ways. The lines come
 * from a stored order (ReadInvData), from picked serials (LoadSerialLines), or from items the user
 * searches, picks a unit for and prices. SetupPage resolves the services, reads the user's
 * preferences and starts LoadAllLists. LoadAllLists, OnAppearing and the constructor's loaders are
 * async void and run interleaved, so they all read and replace the same static lists in clsCommon.
 * The view model holds the order lines, totals, the chosen order property (invProp) and the edit
 * flag that decides whether a new order number is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Resources;
using lanreTor.ViewModels;
using lanreTor.Services;
using lanreTor.Models;
using Xamarin.Essentials;

namespace lanreTor.Views
{
    public partial class POSOrderPage : ContentPage
    {
        #region Fields
        // The page state the pieces share: view model, services, order property, printer and
        // report layout. Set by the constructors, LoadAllLists and ReadReportData.
        POSOrderViewModel _viewModel;
        /// <summary>
        /// Data service from DependencyService; every list load and every order-number request on
        /// this page goes through it.
        /// </summary>
        private IMainService appService;
        private IBlueToothService _blueToothService;
        private List<ToolbarItem> invToolBar = new List<ToolbarItem>();
        /// <summary>
        /// Replaced in SetupPage by the current culture's two-letter code; "ar" switches the form
        /// to right-to-left and Arabic names.
        /// </summary>
        private string lang = "en";
        /// <summary>
        /// Printer name from the SLSPrinterName preference, with the fallbacks chosen in SetupPage.
        /// </summary>
        private string SelectedDevice;
        /// <summary>
        /// Reset to 0 in SetupPage.
        /// </summary>
        public int IsPrinting { get; set; }
        private int itemRowNumber;

        /// <summary>
        /// Set in OnAppearing from the SLSDetailTabletSize preference (default "16"); the setter
        /// raises a change notification so anything bound to this page property updates.
        /// </summary>
        public double DetailTabletSize
        {
            get { return _detailTabletSize; }
            set
            {
                _detailTabletSize = value;
                OnPropertyChanged("DetailTabletSize");
            }
        }
        private double _detailTabletSize;

        // Serial numbers ordered from SerialDashboardPage (GetLevel 1) or SerialFormPage
        // (GetLevel 2); null for an order typed in here.
        private List<clsMatSerial> serList;
        private int GetLevel;

        private long rptOpt;
        /// <summary>
        /// Order property id read from preferences in SetupPage and matched against PRID to pick
        /// the view model's invProp; also passed to NextOrderNumber.
        /// </summary>
        private int GetPropId { get; set; }
        /// <summary>
        /// Order type passed to NextOrderNumber; SetupPage sets it to 37.
        /// </summary>
        public int GetTp { get; set; }
        private string base64Header = "";
        private string base64Footer = "";
        private string HeaderLeft = "";
        private string HeaderCenter = "";
        private string HeaderRight = "";
        private string FooterLeft = "";
        private string FooterCenter = "";
        private string FooterRight = "";
        string colsTitle = "";
        #endregion


        /// <summary>
        /// Opens a stored order: it makes sure units, order properties and items are cached,
        /// fetches the order by its guid and copies the header into the form fields. It then
        /// rebuilds the view model's lines and totals from the order's details. invGuid must hold a
        /// value, since .Value is read without a check; the constructor calls it only when invGuid
        /// is not null.
        /// </summary>
        private async void ReadInvData(Guid? invGuid)
        {
            var itm = new VisMobileItem();
            var unt = new VisMatUnits();
            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                foreach (VisMatUnits dt in clsCommon.ItemUnitsList)
                {
                    // Unit names follow the language chosen in SetupPage.
                    dt.FullName = clsCommon.IsArabic ? dt.uANa :
                        dt.uENa;
                }
            }
            // The order type must be loaded before UpdateItemsSummary below reads it.
            if (clsCommon.OrderPropertiesList.Count == 0)
            {
                clsCommon.OrderPropertiesList = await appService.LoadAllOrdersProperty();
            }
            _viewModel.invProp = clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault();

            // The order is fetched by guid; a null result leaves the form untouched.
            var invToEdit = await appService.GetOrderByGuidAsync(invGuid.Value);
            // LoadAllLists empties and reloads the shared item list meanwhile, so it is checked
            // after the last wait, right before the lines look their items up.
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }
            if (invToEdit != null)
            {
                MyNumber.Text = invToEdit.GetONum;
                MyDate.Date = invToEdit.GetODate1;
                MyDiscount.Text = invToEdit.GetDis.ToString();
                // Tax is always shown as 0 for a reopened order.
                MyTax.Text = "0";
                MyAmount.Text = invToEdit.GetTotal.ToString();

                // The loop does not stop at the first match, so if the same Aid appears more than
                // once, the last matching customer is the one selected.
                for (int i = 0; i < clsCommon.CustomerList.Count; i++)
                {
                    if (clsCommon.CustomerList[i].Aid == invToEdit.GetAID)
                    {
                        MyCustomerList.SelectedIndex = i;
                        _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                    }
                }

                // Line numbers count only rows that are kept: details for items 5, 9 and 7, with
                // item 9 missing from the cache, become rows 1 and 2.
                int itmOrd = 1;
                _viewModel.UserGridList = new ObservableCollection<VisMatMoves>();
                foreach (VisOrderTafInfo dt in invToEdit.Details)
                {
                    itm = GetItemData(dt.GetMID);
                    // Details whose item is not in the cached item list are skipped.
                    if (itm != null)
                    {
                        unt = GetItemUnitData(dt.GetUID);
                        var row = new VisMatMoves();
                        row.GetMID = dt.GetMID;
                        row.GetENa = itm.NameEnglish;
                        row.GetUENa = clsCommon.IsArabic ? unt.uANa : unt.uENa;
                        // The language test governs the whole expression: in Arabic the line shows
                        // only NameOther, otherwise the English name with the unit in brackets,
                        // for example "Pen [Box]".
                        row.GetItemName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish + " [" + (clsCommon.IsArabic ? unt.uANa : unt.uENa) + "]";
                        row.GetQuant = dt.GetQuant1;
                        row.GetPrice = dt.GetPrice;
                        // The line total is recomputed as quantity times price, for example 3 ×
                        // 2.5 = 7.5; line discount and percentage are reset to 0 and the rate to
                        // 1.
                        row.GetTotal = dt.GetQuant1 * dt.GetPrice;
                        row.GetTaxRate = dt.GetTaxRateLn;
                        row.GetOrd = itmOrd;
                        row.PriceIncludeTax = false;
                        row.GetCode = dt.GetCode;
                        row.GetCu = dt.GetCu;
                        row.GetUnit = dt.GetUID;
                        row.GetCh = 0;
                        row.GetPrice01 = 0;
                        row.GetPrice02 = 0;
                        row.GetPrice03 = 0;
                        row.GetSalePrice = 0;
                        row.GetOpt1 = dt.GetOpt1;
                        row.GetOpt2 = dt.GetOpt2;
                        row.GetUID = dt.GetUID;
                        row.GetWID = dt.GetWID;
                        row.GetTaxRateLn = dt.GetTaxRateLn;
                        row.GetDisPcent = 0; 
                        row.GetClassTax = dt.GetClassTax;
                        row.GetDis = 0;
                        row.GetRate = 1;
                        row.GetMatClass = 0;
                        _viewModel.UserGridList.Add(row);
                        itmOrd++;
                    }
                }
                // The count is set first, then the invoice summary, then the items summary, which
                // depends on invProp set above.
                _viewModel.ItemsCount = _viewModel.UserGridList.Count;
                _viewModel.SetSummaryInvoice();
                _viewModel.UpdateItemsSummary();
            }
        }

        #region Page set-up
        /// <summary>
        /// Opens a stored order (ReportsPage: invGuid, no serials, level 0) or a new order for the
        /// serials chosen on SerialDashboardPage (level 1) or SerialFormPage (level 2).
        /// </summary>
        public POSOrderPage(Guid? invGuid, List<clsMatSerial> serials, int level) : this()
        {
            serList = serials;
            GetLevel = level;
            // When both an order guid and serials are given, both loaders start; each is async
            // void, so their work interleaves after their first awaits.
            if (invGuid != null)
            {
                // GetEdit is read by the order-number requests in LoadAllLists and OnAppearing and
                // by GetFieldState; true keeps the stored order's number and locks the header
                // fields.
                _viewModel.GetEdit = true;
                ReadInvData(invGuid);
            }
            if (serList != null)
            {
                LoadSerialLines();
            }
        }

        /// <summary>
        /// Constructor work after InitializeComponent: sale order (type 37) of the user's order
        /// property, view model, printer and cached lists.
        /// </summary>
        private void SetupPage()
        {
            GetTp = 37;
            appService = DependencyService.Get<IMainService>();
            BindingContext = _viewModel = new POSOrderViewModel();
            // The user-level UOrderPropId preference wins; when it gives 0, the general
            // OrderPropId preference is used.
            int getPid = clsDbase.ToInt32(Preferences.Get("UOrderPropId", "0"));
            if (getPid == 0) { getPid = clsDbase.ToInt32(Preferences.Get("OrderPropId", "0")); }
            GetPropId = getPid;
            // IsArabic is global, so every FullName computed after this line, here or on other
            // pages, follows this page's culture.
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            visSaleOrderForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            clsCommon.IsArabic = lang == "ar";
            MyDate.Date = DateTime.Now;
            MyTime.Time = DateTime.Now.TimeOfDay;

            // The stored printer name is used as is; when it is an empty string, the first entry
            // of clsCommon.DeviceList is taken, and when that list is empty too, "InnerPrinter".
            SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
            if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0)) { SelectedDevice = clsCommon.DeviceList[0]; }
            if (string.IsNullOrEmpty(SelectedDevice)) { SelectedDevice = "InnerPrinter"; }
            _blueToothService = DependencyService.Get<IBlueToothService>();
            IsPrinting = 0;

            // Each order line in lstUserItems is drawn by CreateOrderItemCell.
            lstUserItems.ItemTemplate = new DataTemplate(CreateOrderItemCell);
            // LoadAllLists is not awaited, so setup continues while lists load. The report test
            // that follows masks the options with 2^3 = 8: a stored value of 10 (binary 1010) has
            // that bit and skips ReadReportData, while 5 (binary 0101) reads it.
            LoadAllLists();
            // Bit 3 of "SLSSettingsOptions" turns off loading of the report header and footer.
            if (!Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 3))))
                ReadReportData();
            // The first value comes from SLSLblStyleSize and the second from SLSFontSize, both
            // defaulting to "16"; SetLabelsFontSize applies the second to the ten POS buttons.
            SetLabelsFontSize(clsCommon.ToDouble(Preferences.Get("SLSLblStyleSize", "16")), clsCommon.ToDouble(Preferences.Get("SLSFontSize", "16")));
        }

        /// <summary>
        /// One order line per serial, at the serial's quantity and price; the serial itself is kept
        /// on the line as JSON, the way the sale invoice stores picked serials.
        /// </summary>
        private async void LoadSerialLines()
        {
            try
            {
                // The caches are loaded here too, because this method may run before LoadAllLists
                // has refilled them.
                if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemUnitsList.Count == 0)
                {
                    clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                }
                if (clsCommon.OrderPropertiesList.Count == 0)
                {
                    clsCommon.OrderPropertiesList = await appService.LoadAllOrdersProperty();
                }
                // An invProp already found by ReadInvData or LoadAllLists is kept.
                if (_viewModel.invProp == null)
                {
                    _viewModel.invProp = clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault();
                }
                foreach (clsMatSerial ser in serList)
                {
                    VisMobileItem itm = GetItemData(ser.MID);
                    // Serials whose item is not in the cached item list add no line.
                    if (itm == null)
                        continue;
                    VisMatUnits unt = GetItemUnitData(itm.UID);
                    // The unit name comes from the unit list when the item's base unit is found
                    // there, else from the item's own unit names; the conversion then falls back
                    // to 1.
                    string unitName = unt != null ? (clsCommon.IsArabic ? unt.uANa : unt.uENa) : (clsCommon.IsArabic ? itm.UnitNameOther : itm.UnitNameEnglish);
                    double conv = unt != null ? unt.Cu : 1;
                    _viewModel.UnitIdData = itm.UID;
                    // The line total is quantity times price, for example 2 × 15 = 30; the view
                    // model's UnitIdData was set to the item's base unit just before.
                    _viewModel.AddUserItemListRow(Guid.NewGuid(), itm, ser.Quant, ser.Price, ser.Quant * ser.Price, itm.TaxRate, itm.Image, false, conv, itm.UID, unitName);
                    // The row just added is taken as the last row, and its one-element serial list
                    // ties each line to exactly one serial.
                    if (_viewModel.UserGridList.Count > 0)
                    {
                        _viewModel.UserGridList[_viewModel.UserGridList.Count - 1].SerialJSON = System.Text.Json.JsonSerializer.Serialize(new List<clsMatSerial> { ser });
                    }
                }
                _viewModel.SetSummaryInvoice();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// First cached item whose Id equals mid, or null when none does.
        /// </summary>
        private VisMobileItem GetItemData(int mid)
        {
            return clsCommon.ItemList.Where(i => i.Id == mid).FirstOrDefault();
        }

        /// <summary>
        /// First cached unit whose Uid equals uid, or null; the lookup is by unit id alone, not by
        /// item.
        /// </summary>
        private VisMatUnits GetItemUnitData(int uid)
        {
            return clsCommon.ItemUnitsList.Where(u => u.Uid == uid).FirstOrDefault();
        }
        #endregion

        /// <summary>
        /// A stored order being edited gets its number, date, time, discount and customer fields
        /// disabled; a new order gets them enabled.
        /// </summary>
        private void GetFieldState()
        {
            bool fldState = _viewModel.GetEdit ? false : true;
            MyNumber.IsEnabled = fldState;
            MyDate.IsEnabled = fldState;
            MyTime.IsEnabled = fldState;
            MyDiscount.IsEnabled = fldState;
            CustomerCode.IsEnabled = fldState;
            MyCustomerList.IsEnabled = fldState;
        }

        /// <summary>
        /// Fills the shared caches one await at a time, reusing any list already loaded except the
        /// item list, and sets each entry's display name in the current language. It then drops
        /// categories blocked for the current branch, binds the lists to the page and requests the
        /// next order number for a new order.
        /// </summary>
        private async void LoadAllLists()
        {
            if (clsCommon.BranchsPermissionList == null || clsCommon.BranchsPermissionList.Count == 0)
            {
                clsCommon.BranchsPermissionList = await appService.LoadBranchPermissionList();
            }
            if (clsCommon.CategoryList == null || clsCommon.CategoryList.Count == 0)
            {
                clsCommon.CategoryList = await appService.GetItemCategories();
            }
            // The item list is replaced by an empty one, so the check below always passes and
            // items are always fetched anew. ReadInvData, LoadSerialLines and OnAppearing may see
            // the empty list meanwhile and load their own copy.
            clsCommon.ItemList = new List<VisMobileItem>();
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }
            // Items are bound early so the item list shows before the remaining lists arrive.
            if (clsCommon.ItemList.Count > 0)
            {
                foreach (var itm in clsCommon.ItemList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                };
                lstItemsPOS.ItemsSource = clsCommon.ItemList;
            }

            if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
            {
                clsCommon.AccountsList = await appService.LoadAccountsList();
            }
            if (clsCommon.AccountsList.Count > 0)
            {
                foreach (VisAccounts dt in clsCommon.AccountsList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.ANa : dt.ENa;
                }
           }

            if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
            {
                clsCommon.CustomerList = await appService.LoadCustomersList();
            }
            if (clsCommon.CustomerList.Count > 0)
            {
                foreach (VisMobileCustomer dt in clsCommon.CustomerList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.NameOther : dt.NameEnglish;
                }
            }
            if (clsCommon.AccountDefList == null || clsCommon.AccountDefList.Count == 0)
            {
                clsCommon.AccountDefList = await appService.LoadAccountDefList();
            }
            if (clsCommon.UsersAccountsList.Count == 0)
            {
                clsCommon.UsersAccountsList = await appService.LoadAllUserAccountsList();
            }
            if (clsCommon.UsersPermissionList.Count == 0)
            {
                clsCommon.UsersPermissionList = await appService.LoadAllUserPermissionList();
            }
            if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
            {
                clsCommon.CurrencyList = await appService.LoadCurrencyList();
            }
            if (clsCommon.CurrencyList.Count > 0)
            {
                foreach (VisCurrencyInfo dt in clsCommon.CurrencyList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.ANa : dt.ENa;
                }
            }
            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
            }
            if (clsCommon.ItemUnitsList.Count > 0)
            {
                foreach (VisMatUnits dt in clsCommon.ItemUnitsList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.uANa :
                        dt.uENa;
                }
            }
            // A second pass over the items adds unit names (UFullName) alongside the item names.
            if (clsCommon.ItemList.Count > 0)
            {
                foreach (VisMobileItem dtItm in clsCommon.ItemList)
                {
                    dtItm.FullName = clsCommon.IsArabic ? dtItm.NameOther :
                        dtItm.NameEnglish;
                    dtItm.UFullName = clsCommon.IsArabic ? dtItm.UnitNameOther :
                        dtItm.UnitNameEnglish;
                }
            }
            // With a branch selected, permission rows of Kind 0 for that branch (Com) name
            // category ids in Tp. For branch 2 and a row with Com 2, Kind 0, Tp 4, category 4 and
            // every item with CategoryId 4 are removed from the shared lists, so other pages see
            // them removed too.
            if (clsModule.GetBranchId > 0)
            {
                var perList = clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();
                if (perList != null)
                {
                    foreach (var dtl in perList)
                    {
                        var mc = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                        if (mc != null)
                        {
                            clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                            clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
                        }
                    }
                }
            }
            // The lists are rebound after the branch filtering so the page shows only permitted
            // categories and items.
            lstItemsPOS.ItemsSource = clsCommon.ItemList;
            itemListGrid.ItemsSource = clsCommon.ItemList;
            _viewModel.ItemListImage = clsCommon.ItemList;
            _viewModel.InvCustomerList = clsCommon.CustomerList;
            MyCustomerList.ItemsSource = clsCommon.CustomerList;
            MyCategoryList.ItemsSource = clsCommon.CategoryList;
            // When the properties are not cached, they are fetched first and then the property
            // whose PRID matches GetPropId is looked up. If no property matches, invProp stays
            // null and the order number is left as it was. A stored order opened for editing
            // keeps its own number.
            if (clsCommon.OrderPropertiesList.Count == 0)
            {
                clsCommon.OrderPropertiesList = await appService.LoadAllOrdersProperty();
                _viewModel.invProp = clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault();
                if ((clsCommon.OrderPropertiesList.Count > 0) && (_viewModel.invProp != null) && !_viewModel.GetEdit)
                {
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;
                }
            }
            else
            {
                _viewModel.invProp = clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault();
                if (_viewModel.invProp != null && !_viewModel.GetEdit)
                {
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;
                }
            }
            // This request repeats whenever a property is found and no stored order is being
            // edited, so MyNumber and PayNumber end with the value from this last call.
            if ((clsCommon.OrderPropertiesList.Count > 0) && (_viewModel.invProp != null) && !_viewModel.GetEdit)
            {
                MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                _viewModel.PayNumber = MyNumber.Text;
            }
            // Only a known page height over 100 resizes the grid, leaving 90 for the rest: a
            // height of 800 gives 710.
            if( clsCommon.Page_Height > 100)
            {
                InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
            }
        }

        /// <summary>
        /// Same loading and binding as LoadAllLists, with these differences: a cached item list is
        /// kept, branch permissions and unit names on items are not applied, and the order number
        /// is requested without checking GetEdit.
        /// </summary>
        private async void LoadAllLists2()
        {
            if (clsCommon.CategoryList == null || clsCommon.CategoryList.Count == 0)
            {
                clsCommon.CategoryList = await appService.GetItemCategories();
            }
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }
            if (clsCommon.ItemList.Count > 0)
            {
                foreach (var itm in clsCommon.ItemList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                };
                lstItemsPOS.ItemsSource = clsCommon.ItemList;
            }

            if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
            {
                clsCommon.AccountsList = await appService.LoadAccountsList();
            }
            if (clsCommon.AccountsList.Count > 0)
            {
                foreach (VisAccounts dt in clsCommon.AccountsList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.ANa : dt.ENa;
                }
            }

            if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
            {
                clsCommon.CustomerList = await appService.LoadCustomersList();
            }
            if (clsCommon.CustomerList.Count > 0)
            {
                foreach (VisMobileCustomer dt in clsCommon.CustomerList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.NameOther : dt.NameEnglish;
                }
            }
            if (clsCommon.AccountDefList == null || clsCommon.AccountDefList.Count == 0)
            {
                clsCommon.AccountDefList = await appService.LoadAccountDefList();
            }
            if (clsCommon.UsersAccountsList.Count == 0)
            {
                clsCommon.UsersAccountsList = await appService.LoadAllUserAccountsList();
            }
            if (clsCommon.UsersPermissionList.Count == 0)
            {
                clsCommon.UsersPermissionList = await appService.LoadAllUserPermissionList();
            }
            if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
            {
                clsCommon.CurrencyList = await appService.LoadCurrencyList();
            }
            if (clsCommon.CurrencyList.Count > 0)
            {
                foreach (VisCurrencyInfo dt in clsCommon.CurrencyList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.ANa : dt.ENa;
                }
            }
            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
            }
            if (clsCommon.ItemUnitsList.Count > 0)
            {
                foreach (VisMatUnits dt in clsCommon.ItemUnitsList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.uANa :
                        dt.uENa;
                }
            }
            lstItemsPOS.ItemsSource = clsCommon.ItemList;
            itemListGrid.ItemsSource = clsCommon.ItemList;
            _viewModel.ItemListImage = clsCommon.ItemList;
            _viewModel.InvCustomerList = clsCommon.CustomerList;
            MyCustomerList.ItemsSource = clsCommon.CustomerList;
            MyCategoryList.ItemsSource = clsCommon.CategoryList;
            if (clsCommon.OrderPropertiesList.Count == 0)
            {
                clsCommon.OrderPropertiesList = await appService.LoadAllOrdersProperty();
                _viewModel.invProp = clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault();
                if ((clsCommon.OrderPropertiesList.Count > 0) && (_viewModel.invProp != null))
                {
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;
                }
            }
            else
            {
                _viewModel.invProp = clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault();
                if (_viewModel.invProp != null)
                {
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text; 
                }
            }
            if ((clsCommon.OrderPropertiesList.Count > 0) && (_viewModel.invProp != null))
            {
                MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                _viewModel.PayNumber = MyNumber.Text;
            }
            if (clsCommon.Page_Height > 100)
            {
                InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
            }
        }

        /// <summary>
        /// Sets the font size of the ten POS buttons (posBTN1 to posBTN10) to btnSize.
        /// </summary>
        void SetLabelsFontSize(double fs, double btnSize)
        {
            posBTN1.FontSize = btnSize;
            posBTN2.FontSize = btnSize;
            posBTN3.FontSize = btnSize;
            posBTN4.FontSize = btnSize;
            posBTN5.FontSize = btnSize;
            posBTN6.FontSize = btnSize;
            posBTN7.FontSize = btnSize;
            posBTN8.FontSize = btnSize;
            posBTN9.FontSize = btnSize;
            posBTN10.FontSize = btnSize;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so it never leaves this page.
            return true;
        }

        /// <summary>
        /// Runs each time the page is shown: categories are fetched again every time, while items
        /// and customers are loaded only when their cached lists are empty. It then rebinds the
        /// lists, applies the stored detail size and may request a fresh order number.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                clsCommon.CategoryList = await appService.GetItemCategories();
                if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemList != null)
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                }
                if (clsCommon.Page_Height > 100)
                {
                    InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
                }
                _viewModel.ItemListImage = clsCommon.ItemList;
                if (clsCommon.CustomerList.Count == 0)
                {
                    clsCommon.CustomerList = await appService.LoadCustomersList();
                    // LoadAllLists may be loading the list at the same time; this copy is named too.
                    foreach (VisMobileCustomer dt in clsCommon.CustomerList)
                        dt.FullName = clsCommon.IsArabic ? dt.NameOther : dt.NameEnglish;
                }
                _viewModel.InvCustomerList = clsCommon.CustomerList;
                string tst = Preferences.Get("SLSDetailTabletSize", "16");
                DetailTabletSize = clsCommon.ToDouble(tst);
                // A new order number is requested only when a property was already chosen during
                // an earlier load and no stored order is being edited.
                if ((clsCommon.OrderPropertiesList.Count > 0) && (_viewModel.invProp != null) && !_viewModel.GetEdit)
                {
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;
                }

                // The view model is set again as the binding context so bindings pick up the lists
                // assigned above.
                this.BindingContext = _viewModel;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Selects the row of lstItemsPOS at the position of the first item with this id in the
        /// full shared item list.
        /// </summary>
        private void SetItemSelected(int id)
        {
            try
            {
                for (int i = 0; i < clsCommon.ItemList.Count; i++)
                {
                    if (clsCommon.ItemList[i].Id == id)
                    {
                        lstItemsPOS.SelectedIndex = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Applies the typed quantity and price to the view model's selected line, then returns to
        /// the invoice grid and refreshes the totals.
        /// </summary>
        private void btnUpdateItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (lstItemsPOS.SelectedIndex == -1)
                {
                    DisplayAlert("Error", "Please select the item.", "Ok");
                    return;
                }
                // An empty or non-positive quantity becomes 1 and an empty or negative price
                // becomes 0: "-3" as quantity becomes "1". Text that is not a number throws from
                // Convert.ToDecimal and is shown in the alert.
                if (string.IsNullOrEmpty(ItemQty.Text))
                {
                    ItemQty.Text = "1";
                }
                if (Convert.ToDecimal(ItemQty.Text) <= 0)
                {
                    ItemQty.Text = "1";
                }
                if (string.IsNullOrEmpty(ItemPrice.Text))
                {
                    ItemPrice.Text = "0";
                }
                if (Convert.ToDecimal(ItemPrice.Text) <= 0)
                {
                    ItemPrice.Text = "0";
                }

                var dtQty = clsCommon.ToDouble(ItemQty.Text);
                var dtPrice = clsCommon.ToDouble(ItemPrice.Text);
                _viewModel.UpdateItemListRow(_viewModel.MyItemSelected, dtQty, dtPrice);
                // The two item panels always show opposite states; here the second one is shown.
                _viewModel.VisItemsP1 = false;
                _viewModel.VisItemsP2 = !_viewModel.VisItemsP1;
                ShowInvoicePart(1);
                _viewModel.SetSummaryInvoice();
                this.BindingContext = _viewModel;
                ShowInvoicePart(1);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Shows one area of the page: 1 or less shows only the invoice grid, 2 row data, 3
        /// payment, 4 the print area and 5 the item list; any value above 5 hides all five.
        /// </summary>
        void ShowInvoicePart(int part)
        {
            InvoiceGrid.IsVisible = part > 1 ? false : true;
            InvoiceRowData.IsVisible = part == 2 ? true : false;
            InvoiceRowPayment.IsVisible = part == 3 ? true : false;
            MyPrintArea.IsVisible = part == 4 ? true : false;
            ShowItemListView.IsVisible = part == 5 ? true : false;
        }

        /// <summary>
        /// When an item is picked, its units are loaded and its price and tax are copied into the
        /// entry fields. The price box is disabled when the item's EditPriceOutputTransaction flag
        /// is true.
        /// </summary>
        void OnItemListSelectedCommand(object sender, EventArgs e)
        {
            try
            {
                if (lstItemsPOS.SelectedIndex == -1)
                {
                    return;
                }
                var itm = (VisMobileItem)lstItemsPOS.SelectedItem;
                LoadItemUnits(itm.Id);
                ItemPrice.Text = itm.Price.ToString();
                ItemTax.Text = itm.Tax.ToString();
                ItemPrice.IsEnabled = itm.EditPriceOutputTransaction ? false : true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// A unit with its own price (Prz) above 0 sets the price, for example a unit with Prz 12
        /// shows "12"; with Prz 0 the item's price is used. The unit's conversion, id and Arabic
        /// name are stored on the view model for the next line.
        /// </summary>
        void OnUnitItemListSelectedCommand(object sender, EventArgs e)
        {
            try
            {
                if (lstItemsPOS.SelectedIndex == -1)
                {
                    return;
                }
                var itm = (VisMobileItem)lstItemsPOS.SelectedItem;
                if (lstItemsUnits.SelectedIndex == -1)
                {
                    return;
                }
                var itmUnit = (VisMatUnits)lstItemsUnits.SelectedItem;
                if (itmUnit.Prz > 0)
                {
                    ItemPrice.Text = itmUnit.Prz.ToString();
                }
                else
                {
                    ItemPrice.Text = itm.Price.ToString();
                }
                ItemConversion.Text = itmUnit.Cu.ToString();
                _viewModel.ConversionData = itmUnit.Cu;
                _viewModel.UnitIdData = itmUnit.Uid;
                _viewModel.ItemUnitData = itmUnit.uANa;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Takes the units of item Mid from the cache, sorted by Ord, into ItemUnitsTempList and
        /// binds them. The first unit becomes the default conversion, unit id and unit name until
        /// the user picks another.
        /// </summary>
        async void LoadItemUnits(int Mid)
        {
            try
            {
                if (clsCommon.ItemUnitsList.Count == 0)
                {
                    clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                }
                clsCommon.ItemUnitsTempList = clsCommon.ItemUnitsList.Where(u => u.Mid == Mid).OrderBy(x => x.Ord).ToList();
                lstItemsUnits.ItemsSource = clsCommon.ItemUnitsTempList;
                if (clsCommon.ItemUnitsTempList.Count > 0)
                {
                    _viewModel.lstItemUnitsPOSData = clsCommon.ItemUnitsTempList[0];
                    _viewModel.ConversionData = clsCommon.ItemUnitsTempList[0].Cu;
                    _viewModel.UnitIdData = clsCommon.ItemUnitsTempList[0].Uid;
                    _viewModel.ItemUnitData = clsCommon.ItemUnitsTempList[0].uANa;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Filters the item list as a barcode or name is typed: empty text restores the full list,
        /// and text of two characters or fewer changes nothing. The length is checked before
        /// trimming, so "  a" passes and searches for "a".
        /// </summary>
        void OnBarcodePressedCommand(object sender, EventArgs e)
        {
            var itmFilter = new List<VisMobileItem>();
            try
            {
                if (string.IsNullOrEmpty(ItemCode.Text))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                    return;
                }
                if (clsCommon.ItemList.Count == 0)
                {
                    return;
                }
                if (ItemCode.Text.Length <= 2)
                {
                    return;
                }
                var txtInp = ItemCode.Text;
                var itmSearch = txtInp.Trim().ToLower();
                if (string.IsNullOrEmpty(itmSearch))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                    return;
                }
                // Item names and codes are matched without regard to case. A null name in either
                // language throws, and the error is shown in the alert.
                itmFilter = clsCommon.ItemList.Where(x => x.NameOther.ToLower().Contains(itmSearch)
                    || x.NameEnglish.ToLower().Contains(itmSearch)
                    || (x.ItemCode?.ToLower().Contains(itmSearch) ?? false)).ToList();
                // The filtered list replaces the full one as the list's source until the text is
                // cleared.
                lstItemsPOS.ItemsSource = itmFilter;

                for (int i = 0; i < itmFilter.Count; i++)
                {
                    var nameEng = itmFilter[i].NameEnglish.ToLower();
                    var name = string.IsNullOrEmpty(itmFilter[i].NameOther) ? nameEng :
                        itmFilter[i].NameOther.ToLower();
                    // The first item that matches the code exactly or contains the text in its
                    // name is selected. The code comparison uses the lowered and trimmed input
                    // against the lowered code, so case does not matter.
                    if (itmSearch == itmFilter[i].ItemCode?.ToLower() || nameEng.Contains(itmSearch) || name.Contains(itmSearch))
                    {
                        lstItemsPOS.SelectedIndex = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Unlike the barcode handler, this filter starts from the first character, does not trim,
        /// and also needs a non-null ItemCode on every item it checks.
        /// </summary>
        void OnCommandSearchItems(object sender, EventArgs e)
        {
            try
            {
                var txtStr = ItemCode.Text;
                if (string.IsNullOrEmpty(txtStr))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                    return;
                }
                txtStr = txtStr.ToLower();
                lstItemsPOS.ItemsSource = clsCommon.ItemList.Where(x => x.NameEnglish.ToLower().Contains(txtStr) ||
                             x.NameOther.ToLower().Contains(txtStr) ||
                            x.ItemCode.ToLower().Contains(txtStr)
                             ).ToList();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Filters customers by either name once more than two characters are typed, following the
        /// same rules as the item barcode handler.
        /// </summary>
        void OnBarcodePressedCommand2(object sender, EventArgs e)
        {
            var itmFilter = new List<VisMobileCustomer>();
            try
            {
                if (string.IsNullOrEmpty(CustomerCode.Text))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }
                if (CustomerCode.Text.Length <= 2)
                {
                    return;
                }
                var txtInp = CustomerCode.Text;
                var itmSearch = txtInp.Trim().ToLower();
                if (string.IsNullOrEmpty(itmSearch))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }
                itmFilter = clsCommon.CustomerList.Where(x => x.NameOther.ToLower().Contains(itmSearch)
                     || x.NameEnglish.ToLower().Contains(itmSearch)).ToList();
                MyCustomerList.ItemsSource = itmFilter;

                // Every customer in the filtered list passes this test again and the loop does not
                // stop, so the last filtered customer ends selected.
                for (int i = 0; i < itmFilter.Count; i++)
                {
                    var nameEng = itmFilter[i].NameOther.ToLower();
                    var name = string.IsNullOrEmpty(itmFilter[i].NameEnglish) ? nameEng :
                        itmFilter[i].NameEnglish.ToLower();
                    if (nameEng.Contains(itmSearch) || name.Contains(itmSearch))
                    {
                        MyCustomerList.SelectedIndex = i;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Matches the raw text against English name, other name and Code with case-sensitive
        /// Contains, without trimming and from the first character.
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
                MyCustomerList.ItemsSource = clsCommon.CustomerList.Where(x => x.NameEnglish.Contains(txtStr) ||
                            x.NameOther.Contains(txtStr) ||
                           x.Code.Contains(txtStr)).ToList();
            }
            catch (Exception ex)
            {
            }
        }
    }
}

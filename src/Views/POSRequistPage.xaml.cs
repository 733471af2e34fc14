/*
 * Runs an internal requisition screen. The constructor reads the requisition property id, the
 * language, the printer and the display preferences, then starts LoadAllLists. LoadAllLists fills
 * the shared clsCommon caches through IMainService, replaces the customer list with warehouse
 * stocks, drops the categories barred for the branch and fetches the next order number.
 * OnAppearing refreshes the categories, items and number whenever the page appears. Choosing an
 * item loads its units and price, choosing a unit sets the price and conversion, and the update
 * button passes quantity and price to the view model, which rebuilds the summary.
 */
using System;
using System.Linq;
using lanreTor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Acr.UserDialogs;
using lanreTor.Services;
using Xamarin.Essentials;

namespace lanreTor.Views
{
    public partial class POSRequistPage : ContentPage
    {
        #region Fields
        // The page state the pieces share: view model, services, order property, printer and
        // report layout. Set by the constructor, LoadAllLists and ReadReportData.
        ViewModels.POSRequistViewModel _viewModel;
        /// <summary>
        /// Resolved once in the constructor. Every list load and order-number request on this page
        /// goes through it.
        /// </summary>
        private IMainService appService;
        private IBlueToothService _blueToothService;
        private List<ToolbarItem> invToolBar = new List<ToolbarItem>();
        private string lang = "en";
        /// <summary>
        /// Printer name read from preferences, falling back to the first known device and then to
        /// "InnerPrinter". No string it holds is ever empty once the constructor finishes.
        /// </summary>
        private string SelectedDevice;
        public int IsPrinting { get; set; }
        private int itemRowNumber;

        /// <summary>
        /// Raises the property-changed notification on every set, so bindings to it refresh.
        /// OnAppearing sets it from the "SLSDetailTabletSize" preference each time the page shows.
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

        // The requisition goes to a warehouse: the customer picker lists the stocks.
        private bool UseUserStock = true;
        private bool IsPending = false;

        private long rptOpt;
        private int GetPropId { get; set; }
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
        /// Internal requisition (an order, type 37) of the user's requisition property: view model,
        /// printer and cached lists, as the other order screens set up theirs.
        /// </summary>
        public POSRequistPage()
        {
            // Must run before anything else here, because the following steps write to XAML-named
            // elements such as visRequistForm, MyDate and MyTime.
            InitializeComponent();
            GetTp = 37;
            appService = DependencyService.Get<IMainService>();
            // The page and the field share one view model instance, so later writes through
            // _viewModel are seen by the bindings.
            BindingContext = _viewModel = new ViewModels.POSRequistViewModel();
            // clsModule.PropRequist takes precedence, as in TasksPage.OpenRequistForm.
            int getPid = clsModule.PropRequist;
            // Used only when clsModule.PropRequist is 0. A missing preference yields "0", and
            // GetPropId then stays 0, which matches no order property unless one has PRID 0.
            if (getPid == 0) { getPid = clsDbase.ToInt32(Preferences.Get("URequistPropId", "0")); }
            GetPropId = getPid;
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            visRequistForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            // Must be set before LoadAllLists runs, since every FullName it builds picks the
            // Arabic or English name from this flag. For example, a culture of "ar-SA" gives "ar",
            // so the layout is right-to-left and names come from NameOther.
            clsCommon.IsArabic = lang == "ar";
            MyDate.Date = DateTime.Now;
            MyTime.Time = DateTime.Now.TimeOfDay;

            SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
            // An empty stored name falls to the first entry of clsCommon.DeviceList when there is
            // one. The next line covers an empty device list.
            if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0)) { SelectedDevice = clsCommon.DeviceList[0]; }
            if (string.IsNullOrEmpty(SelectedDevice)) { SelectedDevice = "InnerPrinter"; }
            _blueToothService = DependencyService.Get<IBlueToothService>();
            IsPrinting = 0;

            lstUserItems.ItemTemplate = new DataTemplate(CreateRequestLineCell);
            itemListGrid.ItemTemplate = new DataTemplate(CreateRequestItemCell);
            // LoadAllLists is async void and is not awaited. The constructor goes straight on to
            // the report data and font sizes while the lists are still loading, and exceptions
            // raised inside it are not caught here.
            LoadAllLists();
            // Bit 3 of "SLSSettingsOptions" turns off loading of the report header and footer.
            if (!Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 3))))
                ReadReportData();
            // Both sizes come from preferences as strings with "16" as the default. Only the
            // second one is applied to the buttons.
            SetLabelsFontSize(clsCommon.ToDouble(Preferences.Get("SLSLblStyleSize", "16")), clsCommon.ToDouble(Preferences.Get("SLSFontSize", "16")));
        }

        /// <summary>
        /// Fills each shared clsCommon cache only when it is null or empty, so data loaded by other
        /// screens is reused. It names items, units, currencies and stocks in the current language
        /// and binds the pickers. Last, it fetches the next order number for the requisition
        /// property. Because the lists are static, any removal made here is also seen by every
        /// other screen that reads them.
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
            // The item list is replaced with an empty list just before the check below, so that
            // check passes and items are reloaded from the service on every call.
            clsCommon.ItemList = new List<VisMobileItem>();

            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }
            if(clsCommon.ItemList.Count > 0)
            {
                foreach(var itm in clsCommon.ItemList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                }
                lstItemsPOS.ItemsSource = clsCommon.ItemList;
            }
            if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
            {
                clsCommon.CustomerList = await appService.LoadCustomersList();
            }
            if (clsCommon.CustomerList.Count > 0)
            {
                foreach (var itm in clsCommon.CustomerList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                }
            }

            // With UseUserStock set, the customer list just built is discarded. Each stock becomes
            // a VisMobileCustomer whose Id is the warehouse Wid, so a selection in MyCustomerList
            // yields a warehouse id.
            if (UseUserStock)
            {
                clsCommon.CustomerList = new List<VisMobileCustomer>();
                if (clsCommon.StocksList == null || clsCommon.StocksList.Count == 0)
                {
                    clsCommon.StocksList = await appService.LoadStocksList(0);
                }
                if (clsCommon.StocksList.Count > 0)
                {
                    foreach (var itm in clsCommon.StocksList)
                    {
                        itm.FullName = clsCommon.IsArabic ? itm.ANa : itm.ENa;
                        VisMobileCustomer stk = new VisMobileCustomer();
                        stk.Aid = itm.Aid;
                        stk.NameOther = itm.ANa;
                        stk.NameEnglish = itm.ENa;
                        stk.FullName = itm.FullName;
                        stk.Id = itm.Wid;
                        clsCommon.CustomerList.Add(stk);
                    }
                }
            }
            if (clsCommon.AccountDefList == null || clsCommon.AccountDefList.Count == 0)
            {
                clsCommon.AccountDefList = await appService.LoadAccountDefList();
            }
            // Unlike the lists around it, this count check has no null test, so it relies on
            // UsersAccountsList already holding a list. The same holds for UsersPermissionList and
            // ItemUnitsList below.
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
            if(clsCommon.CurrencyList.Count > 0)
            {
                foreach(var c in clsCommon.CurrencyList)
                {
                    c.FullName = clsCommon.IsArabic ? c.ANa : c.ENa;
                }
            }
            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
            }
            if(clsCommon.ItemUnitsList.Count > 0)
            {
                foreach (var itm in clsCommon.ItemUnitsList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.uANa : itm.uENa;
                }
            }
            // Runs again after the units are loaded so that every item also gets UFullName, its
            // unit name in the chosen language.
            if (clsCommon.ItemList.Count > 0)
            {
                foreach (var itm in clsCommon.ItemList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                    itm.UFullName = clsCommon.IsArabic ? itm.UnitNameOther : itm.UnitNameEnglish;
                }
            }
            // For the current branch, each permission row with Kind 0 names a category through Tp
            // that is removed with all its items. For example, with branch 2 and a row Com=2,
            // Kind=0, Tp=5, category 5 and every item with CategoryId 5 disappear.
            if (clsModule.GetBranchId > 0)
            {
                foreach (var dtl in clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList())
                {
                    var itmTemp = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                    if (itmTemp != null)
                    {

                        clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                        clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
                    }
                }

            }
            lstItemsPOS.ItemsSource = clsCommon.ItemList;
            this.itemListGrid.ItemsSource = clsCommon.ItemList;
            _viewModel.ItemListImage = clsCommon.ItemList;
            _viewModel.InvCustomerList = clsCommon.CustomerList;
            MyCustomerList.ItemsSource = clsCommon.CustomerList;
            MyCategoryList.ItemsSource = clsCommon.CategoryList;


            // When the order properties are not cached yet, they are loaded first. The property
            // whose PRID equals GetPropId becomes invProp. If no property matches, invProp is null
            // and MyNumber keeps its text.
            if (clsCommon.OrderPropertiesList.Count == 0)
            {
                clsCommon.OrderPropertiesList = await appService.LoadAllOrdersProperty();

                _viewModel.invProp = clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault();
                if (clsCommon.OrderPropertiesList.Count > 0 && _viewModel.invProp != null)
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

            // Requests the number once more whenever invProp was found. The number from this last
            // call is the one shown and kept in PayNumber.
            if (clsCommon.OrderPropertiesList.Count > 0 && _viewModel.invProp != null)
            {
                MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                _viewModel.PayNumber = MyNumber.Text;
            }
            // The grid is sized from the cached page height minus 90. For example, a height of 800
            // gives 710, and a height of 100 or less leaves the grid's size alone.
            if (clsCommon.Page_Height > 100)
            {
                this.InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
            }

        }
        /// <summary>
        /// Loads the same caches as LoadAllLists and also the accounts list. It keeps the real
        /// customer list, skips the branch category filter and also sizes the grid's width.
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
                foreach(var itm in clsCommon.ItemList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                }
                lstItemsPOS.ItemsSource = clsCommon.ItemList;
            }

            if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
            {
                clsCommon.AccountsList = await appService.LoadAccountsList();
            }
            if (clsCommon.AccountsList.Count > 0)
            {
                foreach (var itm in clsCommon.AccountsList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.ANa : itm.ENa;
                }
            }
            if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
            {
                clsCommon.CustomerList = await appService.LoadCustomersList();
            }
            if (clsCommon.CustomerList.Count > 0)
            {
                foreach (var itm in clsCommon.CustomerList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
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
                foreach (var c in clsCommon.CurrencyList)
                {
                    c.FullName = clsCommon.IsArabic ? c.ANa : c.ENa;
                }
            }
            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
            }
            if (clsCommon.ItemUnitsList.Count > 0)
            {
                foreach (var itm in clsCommon.ItemUnitsList)
                {
                    itm.FullName = clsCommon.IsArabic ? itm.uANa : itm.uENa;
                }
            }
            lstItemsPOS.ItemsSource = clsCommon.ItemList;
            this.itemListGrid.ItemsSource = clsCommon.ItemList;
            _viewModel.ItemListImage = clsCommon.ItemList;
            _viewModel.InvCustomerList = clsCommon.CustomerList;
            MyCustomerList.ItemsSource = clsCommon.CustomerList;
            MyCategoryList.ItemsSource = clsCommon.CategoryList;
            

            if (clsCommon.OrderPropertiesList.Count == 0)
            {
                clsCommon.OrderPropertiesList = await appService.LoadAllOrdersProperty();

                _viewModel.invProp = clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault();
                if (clsCommon.OrderPropertiesList.Count > 0 && _viewModel.invProp != null)
                {
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book,GetTp,GetPropId,"1");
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

            if (clsCommon.OrderPropertiesList.Count > 0 && _viewModel.invProp != null)
            {
                MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                _viewModel.PayNumber = MyNumber.Text;
            }
            // A cached width of 400 gives a width request of 380. Widths of 300 or less leave the
            // grid unchanged.
            if (clsCommon.Page_Width > 300)
            {
                this.InvoiceGrid.WidthRequest = clsCommon.Page_Width - 20;
            }
            if (clsCommon.Page_Height > 100)
            {
                this.InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
            }
        }
     
        /// <summary>
        /// Applies btnSize to the ten posBTN buttons, all of which are named in XAML.
        /// </summary>
        private void SetLabelsFontSize(double fs,double btnSize)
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
            // Return true to stop normal back-button processing.
            return true;
        }
        /// <summary>
        /// Reloads the categories on every appearance, but reuses the items and customers when the
        /// cache is not empty. The number is refreshed here only when invProp is already set, so on
        /// the first appearance it may still be waiting for LoadAllLists. Any failure is shown as
        /// an alert instead of escaping the async void method.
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
                if (clsCommon.Page_Width > 300)
                {
                    this.InvoiceGrid.WidthRequest = clsCommon.Page_Width - 20;
                }
                if (clsCommon.Page_Height > 100)
                {
                    this.InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
                }
                _viewModel.ItemListImage = clsCommon.ItemList;
                if (clsCommon.CustomerList.Count == 0)
                {
                    clsCommon.CustomerList = await appService.LoadCustomersList();
                }
                _viewModel.InvCustomerList = clsCommon.CustomerList;


                string ds = Preferences.Get("SLSDetailTabletSize", "16");

                DetailTabletSize = clsCommon.ToDouble(ds);


                if (clsCommon.OrderPropertiesList.Count > 0 && _viewModel.invProp != null)
                {
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;
                }
                this.BindingContext = _viewModel;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Finds the first position in the full clsCommon.ItemList whose Id matches and selects
        /// that index in lstItemsPOS. When no Id matches, the selection stays as it was.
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
                var ivm = this.BindingContext;
            }
            catch(Exception ex)
            {
                this.DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Quantity must be positive and price must not be negative before the row update. For
        /// example, a quantity of "-2" becomes "1", an empty price becomes "0", and text that is
        /// not a number makes Convert.ToDecimal throw, which ends in the error alert.
        /// </summary>
        private void btnUpdateItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (lstItemsPOS.SelectedIndex == -1)
                {
                    this.DisplayAlert("Error", "Please select the item.", "Ok");
                    return;
                }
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

                double q = clsCommon.ToDouble(ItemQty.Text);
                double p = clsCommon.ToDouble(ItemPrice.Text);



                // The view model updates the row of the selected item with the cleaned quantity
                // and price. The summary is recalculated afterwards, so totals reflect the new
                // values.
                _viewModel.UpdateItemListRow(_viewModel.MyItemSelected, q, p);
                _viewModel.VisItemsP1 = false;
                _viewModel.VisItemsP2 = !_viewModel.VisItemsP1;

                ShowInvoicePart(1);

                _viewModel.SetSummaryInvoice();
                this.BindingContext = _viewModel;
                ShowInvoicePart(1);
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Part 1 shows only InvoiceGrid, and parts 2 to 5 hide it and show one panel each. For
        /// example, part 3 shows only InvoiceRowPayment. A part of 0 or below shows the grid with
        /// no panel.
        /// </summary>
        private void ShowInvoicePart(int part)
        {
            if (part > 1)
                InvoiceGrid.IsVisible = false;
            else
                InvoiceGrid.IsVisible = true;
            InvoiceRowData.IsVisible = part == 2;
            InvoiceRowPayment.IsVisible = part == 3;
            MyPrintArea.IsVisible = part == 4;
            ShowItemListView.IsVisible = part == 5;

        }

        /// <summary>
        /// Selecting an item loads its units and copies its price and tax into the entry boxes.
        /// Price editing is disabled when the item's EditPriceOutputTransaction flag is set.
        /// </summary>
        private void OnItemListSelectedCommand(object sender, EventArgs e)
        {
            try
            {
                if (lstItemsPOS.SelectedIndex == -1) return;
                var item = (VisMobileItem)lstItemsPOS.SelectedItem;
                LoadItemUnits(item.Id);
                ItemPrice.Text = item.Price.ToString();
                ItemTax.Text = item.Tax.ToString();
                ItemPrice.IsEnabled = !item.EditPriceOutputTransaction;

            }catch(Exception ex)
            {
                this.DisplayAlert("Error", ex.Message, "Ok");
            }
           
        }

        /// <summary>
        /// A unit price above zero overrides the item price, and a zero or negative unit price
        /// falls back to the item's own price. The unit's conversion factor, id and Arabic unit
        /// name are passed on to the view model.
        /// </summary>
        private void OnUnitItemListSelectedCommand(object sender, EventArgs e)
        {
            try
            {
                if (lstItemsPOS.SelectedIndex == -1) return;
                var item = (VisMobileItem)lstItemsPOS.SelectedItem;
                if (lstItemsUnits.SelectedIndex == -1) return;
                var iUnit = (VisMatUnits)lstItemsUnits.SelectedItem;
                if (iUnit.Prz > 0)
                {
                    ItemPrice.Text = iUnit.Prz.ToString();
                }
                else
                {
                    ItemPrice.Text = item.Price.ToString();
                }
              
                ItemConversion.Text = iUnit.Cu.ToString();
                _viewModel.ConversionData = iUnit.Cu;
                
                _viewModel.UnitIdData = iUnit.Uid;
                _viewModel.ItemUnitData = iUnit.uANa;
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error", ex.Message, "Ok");
            }

        }
        /// <summary>
        /// Keeps only the units of item Mid, sorted by Ord. The first unit becomes the view model's
        /// default until the user chooses another. Any exception leaves the unit list and defaults
        /// as they were, with no message.
        /// </summary>
        private async void LoadItemUnits(int Mid)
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
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Search text of one or two characters changes nothing, and empty text restores the full
        /// item list. Longer text is trimmed and lowercased, and the list is filtered to items
        /// whose English or Arabic name contains it or whose ItemCode equals it.
        /// </summary>
        private void OnBarcodePressedCommand(object sender, EventArgs e)
        {
            List<VisMobileItem> itemsResult = new List<VisMobileItem>();
            try
            {
                if (string.IsNullOrEmpty(ItemCode.Text))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                    return;
                }
                if (clsCommon.ItemList.Count == 0) return;
                if (ItemCode.Text.Length <= 2) return;

                string itmSearch = ItemCode.Text.Trim().ToLower();
     
                if (string.IsNullOrEmpty(itmSearch))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                }
                else
                {
                    // Matching is case-insensitive on both names, and an exact ItemCode match is
                    // also kept so the code check below can see it.
                    itemsResult = clsCommon.ItemList.Where(x => x.NameOther.ToLower().Contains(itmSearch) || x.NameEnglish.ToLower().Contains(itmSearch) || itmSearch == x.ItemCode?.ToLower()).ToList();
                    lstItemsPOS.ItemsSource = itemsResult;

                    // Every filtered item passed one of these same tests, so in practice the first
                    // result is selected. An item with an empty NameOther is compared on its
                    // English name twice.
                    for (int i = 0; i < itemsResult.Count; i++)
                    {
 
                        string itmBarecode = itemsResult[i].NameEnglish.ToLower();
                        string itmBarecode2 = string.IsNullOrEmpty(itemsResult[i].NameOther) ? itmBarecode : itemsResult[i].NameOther.ToLower();
                        if (itmSearch == itemsResult[i].ItemCode?.ToLower() || itmBarecode.Contains(itmSearch) || itmBarecode2.Contains(itmSearch))
                        {
                            lstItemsPOS.SelectedIndex = i;
                            break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Unlike the handler above, this one has no minimum length. It also matches ItemCode as a
        /// substring, not as a whole value. Errors leave the list unchanged without any alert.
        /// </summary>
        private  void OnCommandSearchItems(object sender, EventArgs e)
        {
            try
            {
                string txtStr = ItemCode.Text;
                if (string.IsNullOrEmpty(txtStr))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                    return;
                }
                txtStr = txtStr.ToLower();
                

                lstItemsPOS.ItemsSource = clsCommon.ItemList.Where(x=>x.NameEnglish.ToLower().Contains(txtStr) || x.NameOther.ToLower().Contains(txtStr) || x.ItemCode.ToLower().Contains(txtStr)).ToList();
                

            }
            catch(Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Filters the warehouse or customer list the same way as the item search, on both names
        /// only, and ignores text of two characters or fewer.
        /// </summary>
        private void OnBarcodePressedCommand2(object sender, EventArgs e)
        {
            List<VisMobileCustomer> itemsResult = new List<VisMobileCustomer>();
            try
            {
                if (string.IsNullOrEmpty(CustomerCode.Text))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }
                if (CustomerCode.Text.Length <= 2) return;

                string itmSearch = CustomerCode.Text.Trim().ToLower();

                if (string.IsNullOrEmpty(itmSearch))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                }
                else
                {
                    itemsResult = clsCommon.CustomerList.Where(x => x.NameOther.ToLower().Contains(itmSearch) || x.NameEnglish.ToLower().Contains(itmSearch)).ToList();
                    MyCustomerList.ItemsSource = itemsResult;
                    // The loop does not stop at the first match, and each result passes the same
                    // name test. The selection therefore ends on the last one; for example, three
                    // matches select index 2.
                    for (int i = 0; i < itemsResult.Count; i++)
                    {
                        string itmBarecode = itemsResult[i].NameOther.ToLower();
                        string itmBarecode2 = string.IsNullOrEmpty(itemsResult[i].NameEnglish) ? itmBarecode : itemsResult[i].NameEnglish.ToLower();
                        if (itmBarecode.Contains(itmSearch) || itmBarecode2.Contains(itmSearch))
                        {
                            MyCustomerList.SelectedIndex = i;
                           
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// This comparison is case-sensitive, unlike the other searches, and it also matches on
        /// Code. Failures such as a null name or code leave the list unchanged without an alert.
        /// </summary>
        private void OnCommandSearchCustomers(object sender, EventArgs e)
        {
            try
            {
                string txtStr = CustomerCode.Text;
                if (string.IsNullOrEmpty(txtStr))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }
                MyCustomerList.ItemsSource = clsCommon.CustomerList.Where(x =>x.NameEnglish.Contains(txtStr) ||x.NameOther.Contains(txtStr) ||x.Code.Contains(txtStr)).ToList();

            }
            catch (Exception ex)
            {

            }
        }
    }
}

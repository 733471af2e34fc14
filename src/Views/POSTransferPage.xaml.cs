/*
 * Code-behind for a stock transfer page. Items are picked from a catalog list, priced with sliders
 * and added to a grid held by POSTransferViewModel, and stored transfers can be loaded by GUID so
 * they can be received. LoadAllLists fills the shared clsCommon caches through IMainService,
 * removes items the branch may not use, fetches the next transfer number and sets the from and to
 * user pickers. OnAppearing refreshes categories and items, reads the tablet size preference and
 * binds the view model. Selecting a catalog item sets up the price and discount sliders, and
 * btnUpdateItem_Clicked writes quantity, price and discount back to the selected grid row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;


using System.Xml.Serialization;
using System.Text.Json;
using System.Net.Http;
using System.Data;
using System.Web;

using ZXing;
using ZXing.Net.Mobile.Forms;

using Xamarin.Forms;
using Xamarin.Essentials;


using lanreTor;
using lanreTor.Views;
using lanreTor.Models;


namespace lanreTor.Views
{
    public partial class POSTransferPage : ContentPage
    {
        #region Fields
        // The page state the pieces share: view model, services, transfer property, printer and
        // report layout. Set by the constructor, LoadAllLists, OnTransferChanged and ReadReportData.
        ViewModels.POSTransferViewModel _viewModel;
        /// <summary>
        /// Service that every load goes through. OnAppearing, LoadAllLists and ReadTransferData use
        /// it without a null check, so it must be set before any of them runs.
        /// </summary>
        private Services.IMainService appService;
        private Services.IBlueToothService _blueToothService;
        private List<ToolbarItem> invToolBar = new List<ToolbarItem>();
        private string lang = "en";
        private string SelectedDevice;
        public int IsPrinting { get; set; }
        private int itemRowNumber;
        private bool isSaving;

        /// <summary>
        /// Raises OnPropertyChanged on every set, even when the value does not change. OnAppearing
        /// sets it from a stored preference.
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

        // A stored transfer opened from MyTransferList is edited (received) instead of added.
        private bool GetEdit;
        private int GetID;
        private int OrderID;
        private bool chkPending = true;  // a sent transfer waits for the receiver until delivered
        private bool AllowDis;
        private bool AllowPrint = true;
        // Transfer property values: receiving user, transit warehouse, option bits and accounts.
        private int PropToUser;
        private int PropWIDWay;
        private int PropOpt;
        private int GetAccRecID;
        private int GetAccDebt;
        private int GetAccCredit;

        private long rptOpt;
        private int GetPropId { get; set; }
        private string base64Header = "";
        private string base64Footer = "";
        private string HeaderLeft = "";
        private string HeaderCenter = "";
        private string HeaderRight = "";
        private string FooterLeft = "";
        private string FooterCenter = "";
        private string FooterRight = "";
        string colsTitle = "";
        private string invPropHeader = "";
        private string invPropFooter = "";
        private string entGetGUID = "";
        private int entGetTp = 0;
        #endregion

        /// <summary>
        /// Returns the first cached item whose Id matches, or null when none does. ReadTransferData
        /// skips lines whose item comes back null.
        /// </summary>
        private Models.VisMobileItem GetItemData(int mid)
        {
            return clsCommon.ItemList.Where(i => i.Id == mid).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first cached unit whose Uid matches, or null when none does.
        /// </summary>
        private VisMatUnits GetItemUnitData(int uid)
        {
            return clsCommon.ItemUnitsList.Where(u => u.Uid == uid).FirstOrDefault();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. It returns at its first await, and the
        /// fields and grid are filled in later. invGuid must be non-null, because .Value is read
        /// without a check. The item caches are reloaded when empty, but UsersList must already be
        /// filled so the receiving user can be picked.
        /// </summary>
        private async void ReadTransferData(Guid? invGuid)
        {
            VisMobileItem _item = new VisMobileItem();
            VisMatUnits _uitem = new VisMatUnits();


            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0) { clsCommon.ItemList = await appService.LoadItemsList(0); }
            // Unlike ItemList, ItemUnitsList is only tested for Count, so it must already be a
            // non-null list.
            if (clsCommon.ItemUnitsList.Count == 0) { clsCommon.ItemUnitsList = await appService.LoadItemUnitsList(); foreach (VisMatUnits item1 in clsCommon.ItemUnitsList) { item1.FullName = clsCommon.IsArabic ? item1.uANa : item1.uENa; } }

         
            clsMatTransferInfo GetlsTranInfo = await appService.GetTransferByGuidAsync(invGuid.Value);
            // If no transfer matches the GUID, the page is left as it was.
            if (GetlsTranInfo != null)
            {
                MyNumber.Text = GetlsTranInfo.GetRNo;
                MyDate.Date = GetlsTranInfo.GetRDate;
                // Transfers are shown with zero discount and tax. The amount comes straight from
                // the stored total.
                MyDiscount.Text = "0";
                MyTax.Text = "0";
                MyAmount.Text = GetlsTranInfo.GetTotal.ToString();
                // The sender of the loaded transfer, which OnTransferChanged locks as the from user.
                PropToUser = GetlsTranInfo.GetFUserID;
                

                // Selects the entry whose Id equals the transfer's GetTUserID and locks the
                // picker. If no user matches, the current selection stays.
                for (int i1 = 0; i1 < clsCommon.UsersList.Count; i1++)
                {
                    if (clsCommon.UsersList[i1].Id == GetlsTranInfo.GetTUserID)
                    {
                        MyUsers1List.SelectedIndex = i1;
                        MyUsers1List.IsEnabled = false;
                        break;
                    }
                }
                // The second picker starts at the first user and stays editable.
                MyUsers2List.SelectedIndex = 0;
                MyUsers2List.IsEnabled = true;

                // Row order starts at 1 and grows only for lines that are added. If a transfer has
                // three lines and the second item is not cached, the added rows get orders 1 and
                // 2.
                int rows = 1;
                // A new collection replaces whatever the grid held, so rows from an earlier
                // transfer do not remain.
                _viewModel.UserGridList = new ObservableCollection<VisMatMoves>();
                foreach (clsMatTransferDetailsInfo itm in GetlsTranInfo.GetMats_LS)
                {
                    _item = GetItemData(itm.GetMID);
                    if (_item != null)
                    {
                        // Each line's unit id is expected in ItemUnitsList, because the unit names
                        // are read from the result directly.
                        _uitem = GetItemUnitData(itm.GetUID);

                        VisMatMoves _input = new VisMatMoves();
                        _input.GetMID = itm.GetMID;
                        _input.GetENa = _item.NameEnglish;
                        _input.GetUENa = clsCommon.IsArabic ? _uitem.uANa : _uitem.uENa;
                        // The conditional operator binds looser than +. So the Arabic name is
                        // NameOther alone, while the English name gets the unit in brackets, such
                        // as "Sugar [Kg]".
                        _input.GetItemName = clsCommon.IsArabic ? _item.NameOther : _item.NameEnglish + " [" + (clsCommon.IsArabic ? _uitem.uANa : _uitem.uENa) + "]";
                        _input.GetQuant = itm.GetQuant;
                        _input.QtyDelivery = itm.QtyDelivery;
                        _input.GetPrice = itm.GetPrice;
                        // Line total is quantity times price; for example, 4 × 2.5 gives 10.
                        _input.GetTotal = itm.GetQuant * itm.GetPrice;
                        _input.GetTaxRate = 0;
                        _input.GetOrd = rows;
                        _input.PriceIncludeTax = false;
                        _input.GetCode = itm.GetCode;
                        _input.GetCu = itm.GetCu;
                        _input.GetUnit = itm.GetUnit;
                        _input.GetCh = 0;
                        _input.GetPrice01 = itm.GetPrice;
                        _input.GetPrice02 = 0;
                        _input.GetPrice03 = 0;
                        _input.GetSalePrice = 0;
                        _input.GetOpt1 = itm.GetOpt1;
                        _input.GetOpt2 = itm.GetOpt2;
                        _input.GetUID = itm.GetUID;
                        // The stored out-warehouse goes to GetWID and the stored in-warehouse goes
                        // to GetWIDout.
                        _input.GetWID = itm.GetWidOut;
                        _input.GetWIDout = itm.GetWidIn;
                        _input.GetTaxRateLn = 0;
                        _input.GetDisPcent = 0;
                        _input.GetClassTax = 0;
                        _input.GetDis = 0;
                        _input.GetRate = 0;
                        _input.GetMatClass = 0;

                        _viewModel.UserGridList.Add(_input);
                        rows++;
                    }
                }

                // The count and summaries are recomputed only after every line is added, so the
                // totals match the loaded rows.
                _viewModel.ItemsCount = _viewModel.UserGridList.Count;
                _viewModel.SetSummaryInvoice();
                _viewModel.UpdateItemsSummary();
            }

        }

        /// <summary>
        /// Number, date, time and discount are editable only when the view model's GetEdit is
        /// false. This reads the view model flag, not the page field of the same name.
        /// </summary>
        private void GetFieldState()
        {
            bool editAllow = _viewModel.GetEdit ? false : true;

            MyNumber.IsEnabled = editAllow;
            MyDate.IsEnabled = editAllow;
            MyTime.IsEnabled = editAllow;
            MyDiscount.IsEnabled = editAllow;

        }

        /// <summary>
        /// Declared async void, so it returns at its first await. The caches are static members of
        /// clsCommon, so other readers share them. Users are loaded before the pickers are filled,
        /// and invProp is resolved before PropOpt is read from it.
        /// </summary>
        private async void LoadAllLists()
        {


            if (clsCommon.BranchsPermissionList == null || clsCommon.BranchsPermissionList.Count == 0) { clsCommon.BranchsPermissionList = await appService.LoadBranchPermissionList(); }


            if (clsCommon.CategoryList == null || clsCommon.CategoryList.Count == 0)
            {
                clsCommon.CategoryList = await appService.GetItemCategories();
            }
            


            // Assigning an empty list first makes the following check pass, so the catalog is
            // reloaded from the service on each call. The same pattern reloads prices, customers,
            // delegate customers and transfer properties.
            clsCommon.ItemList = new List<VisMobileItem>();
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0) { clsCommon.ItemList = await appService.LoadItemsList(0); }
            clsCommon.AccItemPricesList = new List<clsItemPriceList>();
            if (clsCommon.AccItemPricesList.Count == 0)
            {
                // Prices are loaded for the current customer's id, or 0 when there is no current
                // customer, together with the delegate id.
                clsCommon.AccItemPricesList = await appService.LoadAccItemPricesList(clsCommon.CurrentCustomerInfo?.Id ?? 0, clsModule.PropDelegateID);
            }
            if (clsCommon.ItemList.Count > 0)
            { foreach (VisMobileItem item1 in clsCommon.ItemList) { item1.FullName = clsCommon.IsArabic ? item1.NameOther : item1.NameEnglish; } lstItemsPOS.ItemsSource = clsCommon.ItemList; }

            
            
            if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0) { clsCommon.AccountsList = await appService.LoadAccountsList(); }
            if (clsCommon.AccountsList.Count > 0)
            { foreach (VisAccounts item1 in clsCommon.AccountsList) { item1.FullName = clsCommon.IsArabic ? item1.ANa : item1.ENa; } }

            
            
            clsCommon.CustomerList = new List<VisMobileCustomer>();
            if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
            { clsCommon.CustomerList = await appService.LoadCustomersList(); }
            
            if (clsCommon.CustomerList.Count > 0)
            { foreach (VisMobileCustomer item1 in clsCommon.CustomerList) { item1.FullName = clsCommon.IsArabic ? item1.NameOther : item1.NameEnglish; } }
            
            
            clsCommon.DelegateCustomerList = new List<VisMobileCustomer>();
            if (clsCommon.DelegateCustomerList == null || clsCommon.DelegateCustomerList.Count == 0)
            { clsCommon.DelegateCustomerList = await appService.LoadDelegateCustomersList(clsModule.PropDelegateID); }
            
            if (clsCommon.DelegateCustomerList.Count > 0)
            { foreach (VisMobileCustomer item1 in clsCommon.DelegateCustomerList) { item1.FullName = clsCommon.IsArabic ? item1.NameOther : item1.NameEnglish; } }
            // When the delegate has any customers, they replace the full customer list.
            if (clsCommon.DelegateCustomerList.Count > 0)
            { clsCommon.CustomerList = clsCommon.DelegateCustomerList; }

            if (clsCommon.AccountDefList == null || clsCommon.AccountDefList.Count == 0) { clsCommon.AccountDefList = await appService.LoadAccountDefList(); }
            // These three lists are only tested for Count, so they must already be non-null.
            if (clsCommon.UsersAccountsList.Count == 0) { clsCommon.UsersAccountsList = await appService.LoadAllUserAccountsList(); }
            if (clsCommon.UsersPermissionList.Count == 0) { clsCommon.UsersPermissionList = await appService.LoadAllUserPermissionList(); }
            if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0) { clsCommon.CurrencyList = await appService.LoadCurrencyList(); }
            if (clsCommon.CurrencyList.Count > 0)
            { foreach (VisCurrencyInfo item1 in clsCommon.CurrencyList) { item1.FullName = clsCommon.IsArabic ? item1.ANa : item1.ENa; } }

            if (clsCommon.ItemUnitsList.Count == 0) { clsCommon.ItemUnitsList = await appService.LoadItemUnitsList(); }
            if (clsCommon.ItemUnitsList.Count > 0)
            { foreach (VisMatUnits item1 in clsCommon.ItemUnitsList) { item1.FullName = clsCommon.IsArabic ? item1.uANa : item1.uENa; } }
            // Sets both the item name and the unit name to the active language.
            if (clsCommon.ItemList.Count > 0)
            {
                foreach (VisMobileItem item1 in clsCommon.ItemList)
                {
                    item1.FullName = clsCommon.IsArabic ? item1.NameOther : item1.NameEnglish;
                    item1.UFullName = clsCommon.IsArabic ? item1.UnitNameOther : item1.UnitNameEnglish;
                }
            }

            // For each permission of the current branch with Kind 0, Tp is treated as a category
            // id. For example, a row with Tp 5 removes category 5 and every item with CategoryId
            // 5. Removal happens only if that category is present in CategoryList, and the shared
            // cached lists themselves are shrunk.
            if (clsModule.GetBranchId > 0)
            {
                var perms = clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();
                foreach (var dtl in perms)
                {
                    var category = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                    if (category != null)
                    {
                        clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                        clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
                    }
                }
            }

            // Rebinds after filtering, so removed items disappear from both item lists.
            lstItemsPOS.ItemsSource = clsCommon.ItemList;
            
            itemListGrid.ItemsSource = clsCommon.ItemList;
            _viewModel.ItemListImage = clsCommon.ItemList;
            _viewModel.InvCustomerList = clsCommon.CustomerList;


            MyCategoryList.ItemsSource = clsCommon.CategoryList;
            clsCommon.TransferPropertyList = new List<VisPropMatTransList>();
            if (clsCommon.TransferPropertyList.Count == 0)
            {
                clsCommon.TransferPropertyList = await appService.GetAllPropMatTransferList();
                // The transfer property whose ZPRID equals GetPropId, or null when none matches.
                _viewModel.invProp = clsCommon.TransferPropertyList.Where(p => p.ZPRID == GetPropId).FirstOrDefault();
                if (clsCommon.InvoicePropertyList.Count > 0 && _viewModel.invProp != null)
                {
                    // The next number comes from the service using "1", the property's Book and
                    // GetPropId. It is shown in MyNumber and copied to PayNumber.
                    MyNumber.Text = await appService.GetMaxTransferNum("1", _viewModel.invProp.Book, GetPropId);
                    _viewModel.PayNumber = MyNumber.Text;
                }
            }
            else
            {
                _viewModel.invProp = clsCommon.TransferPropertyList.Where(p => p.ZPRID == GetPropId).FirstOrDefault();
                if (_viewModel.invProp != null)
                {
                    MyNumber.Text = await appService.GetMaxTransferNum("1", _viewModel.invProp.Book, GetPropId);
                    _viewModel.PayNumber = MyNumber.Text;
                }

            }
            // The transfer type's option bits (bit 28: a full delivery clears the pending flag).
            PropOpt = _viewModel.invProp != null ? _viewModel.invProp.Opt1 : 0;



            if (clsCommon.InvoicePropertyList.Count > 0 && _viewModel.invProp != null)
            {
                MyNumber.Text = await appService.GetMaxTransferNum("1", _viewModel.invProp.Book, GetPropId);
                _viewModel.PayNumber = MyNumber.Text;
            }




            // Once the page height exceeds 100, the grid takes that height minus 90; for example,
            // 800 gives 710.
            if (clsCommon.Page_Height > 100)
            { InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90; }

            // The current user's transfers are reloaded on every call, so MyTransferList reflects
            // the server each time.
            clsCommon.UserTransferList = await appService.LoadUserTransferListAsync(clsModule.GetUID);

            MyTransferList.ItemsSource = clsCommon.UserTransferList;


            
            if (clsCommon.TransferPropertyList.Count == 0) { clsCommon.TransferPropertyList = await appService.GetAllPropMatTransferList(); }
            if (clsCommon.UsersList.Count == 0) { clsCommon.UsersList = await appService.GetUsersList(); }

            
            
            
            MyUsers1List.ItemsSource = clsCommon.UsersList;
            MyUsers2List.ItemsSource = clsCommon.UsersList;
            MyUsers1List.IsEnabled = true;
            MyUsers2List.IsEnabled = true;
            // For a new transfer, the from picker is locked to the logged-in user, and the to
            // picker is locked to PropToUser when that is set. When editing, only the from picker
            // is set to the logged-in user.
            if (GetEdit == false)
            {
                for (int i1 = 0; i1 < clsCommon.UsersList.Count; i1++)
                {
                    if (clsCommon.UsersList[i1].Id == clsModule.GetUID)
                    { MyUsers1List.SelectedIndex = i1; MyUsers1List.IsEnabled = false; }
                }

                if (PropToUser > 0)
                {
                    for (int i2 = 0; i2 < clsCommon.UsersList.Count; i2++)
                    {
                        if (clsCommon.UsersList[i2].Id == PropToUser)
                        { MyUsers2List.SelectedIndex = i2; MyUsers2List.IsEnabled = false; break; }
                    }
                }
            }
            else
            {
                for (int i1 = 0; i1 < clsCommon.UsersList.Count; i1++)
                {
                    if (clsCommon.UsersList[i1].Id == clsModule.GetUID)
                    { MyUsers1List.SelectedIndex = i1; MyUsers1List.IsEnabled = false; break; }
                }
            }
        }



        /// <summary>
        /// Applies btnSize to the ten posBTN buttons. Any error is shown in an alert instead of
        /// propagating.
        /// </summary>
        private void SetLabelsFontSize(double fs, double btnSize)
        {
            try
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
            catch (Exception ex) { DisplayAlert("Error", ex.Message, "Ok"); }

        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page is not popped by it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            return true;
        }

        /// <summary>
        /// Runs each time the page appears. Categories are reloaded every time, items only when the
        /// cache is empty. Errors from any await are caught and shown in an alert.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();


                
                clsCommon.CategoryList = await appService.GetItemCategories();
                

                if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0) { clsCommon.ItemList = await appService.LoadItemsList(0); }
                if (clsCommon.ItemList != null)
                { lstItemsPOS.ItemsSource = clsCommon.ItemList; }

                if (clsCommon.Page_Height > 100)
                { InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90; }

                _viewModel.ItemListImage = clsCommon.ItemList;

                if (clsCommon.CustomerList.Count == 0) { clsCommon.CustomerList = await appService.LoadCustomersList(); }
                _viewModel.InvCustomerList = clsCommon.CustomerList;



                string ImgValue = Xamarin.Essentials.Preferences.Get("SLSDetailTabletSize", "16");
                DetailTabletSize = clsCommon.ToDouble(ImgValue);
                
                if (clsCommon.InvoicePropertyList.Count > 0 && _viewModel.invProp != null)
                {
                    MyNumber.Text = await appService.GetMaxTransferNum("1", _viewModel.invProp.Book, GetPropId);
                    _viewModel.PayNumber = MyNumber.Text;
                }

                // Bindings resolve against the view model from here on.
                this.BindingContext = _viewModel;

                // The discount slider is switched off on each appearance, and AllowDis follows it.
                DisSlider.IsEnabled = false;
                AllowDis = false;

                // VisItemsP2 is always set as the opposite of VisItemsP1, so exactly one of the
                // two item views is shown.
                _viewModel.VisItemsP1 = false;
                _viewModel.VisItemsP2 = !_viewModel.VisItemsP1;
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
        }


        /// <summary>
        /// Linear search for the item's position in ItemList, which is also lstItemsPOS's source,
        /// so the indexes line up. Nothing changes when the id is absent.
        /// </summary>
        private void SetItemSelected(int id)
        {
            try
            {
                for (int x = 0; x < clsCommon.ItemList.Count; x++)
                {
                    if (clsCommon.ItemList[x].Id == id)
                    { lstItemsPOS.SelectedIndex = x; break; }
                }
            }
            catch (Exception ex) { DisplayAlert("Error", ex.Message, "Ok"); }
        }

        private void btnUpdateItem_Clicked(object sender, EventArgs e)
        {

            try
            {
               


                // An item must be selected in the catalog list before a row can be updated.
                if (lstItemsPOS.SelectedIndex == -1)
                {

                    DisplayAlert("Error", "Please select the item.", "Ok");

                    return;
                }


                // An empty or non-positive quantity becomes 1. Non-numeric text makes
                // Convert.ToDecimal throw, and the outer catch shows that as an alert.
                if (string.IsNullOrEmpty(ItemQty.Text)) { ItemQty.Text = "1"; }
                if (Convert.ToDecimal(ItemQty.Text) <= 0) { ItemQty.Text = "1"; }


                // An empty or non-positive price becomes 0.
                if (string.IsNullOrEmpty(ItemPrice.Text)) { ItemPrice.Text = "0"; }
                if (Convert.ToDecimal(ItemPrice.Text) <= 0) { ItemPrice.Text = "0"; }


                if (clsDbase.ToDouble(ItemRowDis.Text) <= 0) { ItemRowDis.Text = "0"; DisSlider.Value = 0; }

                double GetItemQuant = clsCommon.ToDouble(ItemQty.Text);
                double GetItemPrice = clsCommon.ToDouble(ItemPrice.Text);
                // The slider price replaces the typed price only when the slider is above zero and
                // its label lies between 0 and three times the typed price. With a typed price of
                // 10, a label of 25 is used, but a label of 35 keeps 10.
                if (PrzSlider.Value > 0 && clsDbase.ToDouble(labelPrzVal.Text) <= GetItemPrice * 3 && clsDbase.ToDouble(labelPrzVal.Text) > 0)
                { GetItemPrice = clsDbase.ToDouble(labelPrzVal.Text); }


                // The discount is read from labelDisVal, not from ItemRowDis.
                double GetItemDisc = clsCommon.ToDouble(labelDisVal.Text);

                // Updates the grid row selected in the view model, MyItemSelected, not the catalog
                // item.
                _viewModel.UpdateItemListRow(_viewModel.MyItemSelected, GetItemQuant, GetItemPrice, GetItemDisc);

                _viewModel.VisItemsP1 = false;
                _viewModel.VisItemsP2 = !_viewModel.VisItemsP1;

                // Switches back to the grid view before the summary is recomputed.
                ShowInvoicePart(1);
                _viewModel.SetSummaryInvoice();

                this.BindingContext = _viewModel;
            }
            catch (Exception ex) { DisplayAlert("Error", ex.Message, "Ok"); }
        }

        /// <summary>
        /// Parts 1 or lower show only the grid. Parts 2 to 5 each show one panel and hide the grid.
        /// Larger values hide every panel.
        /// </summary>
        private void ShowInvoicePart(int part)
        {
            InvoiceGrid.IsVisible = part > 1 ? false : true;
            InvoiceRowData.IsVisible = part == 2 ? true : false;
            InvoiceRowPayment.IsVisible = part == 3 ? true : false;
            MyPrintArea.IsVisible = part == 4 ? true : false;
            ShowItemListView.IsVisible = part == 5 ? true : false;
        }

        private void OnItemListSelectedCommand(object sender, EventArgs e)
        {
            // eventNo becomes 1 once the zero-discount branch runs; any later error is then not
            // alerted. priceFound becomes 1 when a customer-specific price exists.
            int eventNo = 0;
            int priceFound = 0;
            try
            {


                try
                {
                    // Price scores and slider bounds are reset first. Empty catches let the reset
                    // go on if one assignment fails.
                    _viewModel.PrzScoreMin = 0; _viewModel.PrzScore = 0; _viewModel.PrzScoreMax = 0;
                }
                catch (Exception) { }
                try
                {
                    _viewModel.PrzScoreMin = 0; _viewModel.PrzScore = 0; _viewModel.PrzScoreMin = 0;
                    _viewModel.PrzScoreMax = 0; labelPrzVal.Text = "0"; labelDisVal.Text = "0";
                    PrzSlider.Minimum = 0; DisSlider.Minimum = 0; PrzSlider.Maximum = 0;
                }
                catch (Exception) { }

                // With nothing selected, the method stops after the reset.
                if (lstItemsPOS.SelectedIndex == -1)
                {; return; }


                VisMobileItem _item = (VisMobileItem)lstItemsPOS.SelectedItem;
                LoadItemUnits(_item.Id);

                if (clsCommon.AccItemPricesList.Count > 0)
                {
                    // A customer-specific price overrides the item's price, discount and price
                    // band. It changes the cached item object in place, so the override stays in
                    // ItemList. CurrentCustomerInfo must be set whenever AccItemPricesList is
                    // non-empty.
                    var priceItm = clsCommon.AccItemPricesList.Where(i => i.Mid == _item.Id && i.Aid == clsCommon.CurrentCustomerInfo.Id).FirstOrDefault();
                    if (priceItm != null)
                    { _item.Price = priceItm.Price; _item.Price4 = priceItm.Price; _item.GetSaleDis = priceItm.Discount; _item.PriceDn = priceItm.PriceDn; _item.PriceUp = priceItm.PriceUp; priceFound = 1; }
                }
                _item.Price4 = _item.Price;
                // The lower bound is capped at the price; for example, Price 10 with PriceDn 12
                // becomes 10.
                if (_item.PriceDn > _item.Price) { _item.PriceDn = _item.Price; }

                try
                {
                    // When price, upper bound and lower bound are equal, the price is fixed, and
                    // the score range collapses to that one value.
                    if (_item.Price == _item.PriceUp && _item.Price == _item.PriceDn)
                    {
                        _viewModel.PrzScoreMax = _item.PriceUp;
                        _viewModel.PrzScore = _item.Price;
                        _viewModel.PrzScoreMin = _item.PriceDn;
                    }
                }
                catch (Exception) { }

                _viewModel.PrzScore = _item.Price;

                try
                {
                    // A positive upper or lower bound sets the matching score limit. When both are
                    // zero, the range collapses to the price. For Price 10, PriceUp 12 and PriceDn
                    // 8, the range is 8 to 12 with a score of 10.
                    if (_item.PriceUp > 0) { _viewModel.PrzScoreMax = _item.PriceUp; }
                }
                catch (Exception) { }

                try 
                { if (_item.PriceDn > 0) { _viewModel.PrzScoreMin = _item.PriceDn; } }
                catch (Exception) { }

                try
                {
                    if (_item.PriceUp == 0 && _item.PriceDn == 0)
                    { _viewModel.PrzScoreMax = _item.Price; _viewModel.PrzScoreMin = _item.Price; }
                }
                catch (Exception) { }

                //PriceSlider
                try
                {
                    if (PrzSlider.Maximum < PrzSlider.Value) { PrzSlider.Maximum = _item.PriceUp; }
                    if (PrzSlider.Minimum > PrzSlider.Value) { PrzSlider.Minimum = PrzSlider.Value; }
                }
                catch (Exception) { }



                try
                {
                    if (PrzSlider.Value < PrzSlider.Minimum)
                    { PrzSlider.Maximum = _item.PriceUp; PrzSlider.Value = _item.Price; PrzSlider.Minimum = _item.PriceDn; }
                }
                catch (Exception) { }

                try
                {
                    // A positive upper bound becomes the slider maximum.
                    if (_item.PriceUp > 0) { _viewModel.PrzScoreMax = _item.PriceUp; PrzSlider.Maximum = _item.PriceUp; _viewModel.PrzScoreMax = _item.PriceUp; }
                }
                catch (Exception) { }

                try
                {
                    // A positive lower bound raises the slider value to it when the value is
                    // below, and then becomes the slider minimum.
                    if (_item.PriceDn > 0) { _viewModel.PrzScoreMin = _item.PriceDn; if (_item.PriceDn > PrzSlider.Value) { PrzSlider.Value = _item.PriceDn; } PrzSlider.Minimum = _item.PriceDn; _viewModel.PrzScoreMin = _item.PriceDn; }
                }
                catch (Exception) { }


                ItemTax.Text = _item.Tax.ToString();
                // The price entry is disabled when the item's EditPriceOutputTransaction flag is
                // true.
                ItemPrice.IsEnabled = !_item.EditPriceOutputTransaction;


                //DiscSlider
                DisSlider.Minimum = 0;
                DisSlider.IsEnabled = true;

                // With no sale discount, the discount slider is zeroed and switched off.
                // Otherwise, its value and maximum are both set to that discount.
                if (_item.GetSaleDis == 0)
                {
                    try
                    { DisSlider.IsEnabled = false; eventNo = 1; ItemRowDis.Text = "0"; DisSlider.Value = 0; DisSlider.Maximum = 0; }
                    catch (Exception) { }
                }
                else
                {
                    DisSlider.IsEnabled = true;

                    DisSlider.Value = _item.GetSaleDis;
                    DisSlider.Maximum = _item.GetSaleDis;

                    ItemRowDis.Text = _item.GetSaleDis.ToString();
                    // Xamarin Slider clamps Value to its Minimum and Maximum. The first assignment
                    // can be cut by the old maximum, so the value is set again after Maximum is
                    // raised.
                    DisSlider.Value = _item.GetSaleDis;
                }

                //price Slider
                PrzSlider.IsEnabled = true;
                // With no price band, the slider is off and shows Price4. Without a customer
                // price, a missing or inverted upper bound falls back to Price4, and a negative
                // lower bound becomes 0. For Price 10, PriceUp 0 and PriceDn 8, the slider range
                // is 8 to 10.
                if (_item.PriceDn == 0 && _item.PriceUp == 0)
                {
                    try
                    { PrzSlider.IsEnabled = false; PrzSlider.Value = _item.Price4; labelPrzVal.Text = _item.Price4.ToString("n2"); }
                    catch (Exception) { }
                }
                else if (priceFound == 0)
                {
                    try
                    {
                        if (_item.PriceUp <= 0 || _item.PriceUp <= _item.PriceDn) { _item.PriceUp = _item.Price4; }
                        PrzSlider.Maximum = _item.PriceUp; _viewModel.PrzScoreMax = _item.PriceUp;
                    }
                    catch (Exception) { }
                    try
                    {
                        if (_item.PriceDn < 0) { _item.PriceDn = 0; }
                        PrzSlider.Minimum = _item.PriceDn; _viewModel.PrzScoreMin = _item.PriceDn;
                    }
                    catch (Exception) { }

                    PrzSlider.Value = _item.Price4;

                    PrzSlider.IsEnabled = true;

                    PrzSlider.Value = _item.Price4;
                    _viewModel.PrzScore = _item.Price4;
                    PrzSlider.Value = _item.Price4;
                    labelPrzVal.Text = _item.Price4.ToString("n2");

                }

                //disable not editable
                try
                {
                    // A fixed price, or a positive price with no band, leaves the price slider
                    // disabled.
                    if (_item.Price == _item.PriceUp && _item.Price == _item.PriceDn) { PrzSlider.IsEnabled = false; }
                }
                catch (Exception) { }

                try
                {
                    if (_item.Price > 0 && _item.PriceUp == 0 && _item.PriceDn == 0) { PrzSlider.IsEnabled = false; }
                }
                catch (Exception) { PrzSlider.IsEnabled = false; }

                // The discount slider and AllowDis end up off whatever the discount branch above
                // decided.
                DisSlider.IsEnabled = false;
                AllowDis = false;


                // The add and remove buttons and the value labels follow their slider's enabled
                // state.
                labelPrzValAdd.IsEnabled = PrzSlider.IsEnabled;
                labelPrzVal.IsEnabled = PrzSlider.IsEnabled;
                labelPrzValDel.IsEnabled = PrzSlider.IsEnabled;

                labelDisValAdd.IsEnabled = DisSlider.IsEnabled;
                labelDisVal.IsEnabled = DisSlider.IsEnabled;
                labelDisValDel.IsEnabled = DisSlider.IsEnabled;

                // When a stored transfer is selected, meaning its Id is positive, every price and
                // discount control is locked.
                if (_viewModel.TransListSelected != null && _viewModel.TransListSelected.Id > 0)
                {
                    labelPrzValAdd.IsEnabled = false;
                    labelPrzVal.IsEnabled = false;
                    labelPrzValDel.IsEnabled = false;

                    labelDisValAdd.IsEnabled = false;
                    labelDisVal.IsEnabled = false;
                    labelDisValDel.IsEnabled = false;
                }

            }
            catch (Exception ex) { if (eventNo == 0) { DisplayAlert("Error", ex.Message, "Ok"); } }

        }



    }


}

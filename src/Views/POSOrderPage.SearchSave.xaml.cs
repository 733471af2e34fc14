/*
 * Provides the order page's item search, line editing, discount spreading and order saving.
 * GetSearchResult fills the shared clsCommon item lists and binds the item grid to the display
 * copies in clsCommon.Items. SaveOrderData validates the page, builds a VisOrdersInfo header plus
 * one VisOrderTafInfo per grid line with an item, and sends it through the SaveOrderData(inv)
 * overload to appService.AddOrder. On success the page is either reset for a new order or popped
 * off the navigation stack, depending on serList and GetLevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using lanreTor.Models;
using lanreTor.ViewModels;
using lanreTor.Services;
using Xamarin.Essentials;

namespace lanreTor.Views
{
    public partial class POSOrderPage : ContentPage
    {
        /// <summary>
        /// Runs as async void, so callers cannot await it. Whatever happens in the try, the finally
        /// rebinds the grid to clsCommon.Items, which is reset to an empty list at the start.
        /// </summary>
        private async void GetSearchResult()
        {
            // Unbinds the grid first so it shows nothing while the service call is pending.
            itemListGrid.ItemsSource = null;
            string txt = itemListSearch2.Text;
            if (!string.IsNullOrEmpty(txt))
                txt.ToLower();
            try
            {
                clsCommon.Items = new List<VisMobileItem>();
                VisMobileItem clrItem = new VisMobileItem();

                // Non-empty text goes to the search call; empty text loads the full list through
                // LoadItemsList(0).
                if (!string.IsNullOrEmpty(txt))
                {
                    clsCommon.ItemList = await appService.LoadItemsListFromSearch(txt);
                }
                else
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }

                if (clsCommon.ItemList.Count > 0)
                {
                    // Sets the display names on the shared ItemList from the language flag: Arabic
                    // takes the Other fields, otherwise the English ones.
                    foreach (VisMobileItem m in clsCommon.ItemList)
                    {
                        m.FullName = clsCommon.IsArabic ? m.NameOther : m.NameEnglish;
                        m.UFullName = clsCommon.IsArabic ? m.UnitNameOther : m.UnitNameEnglish;
                    }
                }
                if (clsCommon.ItemList != null)
                {
                    foreach (VisMobileItem c in clsCommon.ItemList)
                    {
                        // Each grid copy has its English and Other names swapped when Arabic is
                        // on, so the grid can show NameEnglish for either language. The originals
                        // in ItemList keep their names.
                        clrItem = new VisMobileItem
                        {
                            Id = c.Id,
                            NameEnglish = clsCommon.IsArabic ? c.NameOther : c.NameEnglish,
                            NameOther = clsCommon.IsArabic ? c.NameEnglish : c.NameOther,
                            Image = c.Image,
                            Price = c.Price,
                            UnitNameEnglish = clsCommon.IsArabic ? c.UnitNameOther : c.UnitNameEnglish,
                            UnitNameOther = clsCommon.IsArabic ? c.NameEnglish : c.UnitNameOther,
                            CategoryId = c.CategoryId
                        };
                        clsCommon.Items.Add(clrItem);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }

                // Categories barred for this branch (permission Kind 0) are removed from
                // CategoryList, and their items from ItemList and from the grid copies in Items.
                if (clsModule.GetBranchId > 0)
                {
                    var clrPerm = clsCommon.BranchsPermissionList
                             .Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();
                    foreach (var dtl in clrPerm)
                    {
                        clsCommon.Items.RemoveAll(a => a.CategoryId == dtl.Tp);
                        clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
                        var vi = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                        if (vi != null)
                        {
                            clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                        }
                    }
                    // Unbinds the grid so the finally block's rebinding makes it re-read the
                    // filtered Items list.
                    itemListGrid.ItemsSource = null;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                itemListGrid.ItemsSource = clsCommon.Items;
            }
        }
        private void SearchButton_Clicked(object sender, EventArgs e)
        {
            // Fire-and-forget: the search runs asynchronously after the click handler returns.
            GetSearchResult();
        }
        /// <summary>
        /// Puts the selected order line back into the entry fields for editing and switches the
        /// page to part 2.
        /// </summary>
        private void editRow(object sender, EventArgs e)
        {
            // Returns at once when no grid line is selected.
            if (_viewModel.MyItemSelected == null) return;

            SetItemSelected(_viewModel.MyItemSelected.GetMID);

            ItemQty.Text = _viewModel.MyItemSelected.GetQuant.ToString();
            ItemPrice.Text = _viewModel.MyItemSelected.GetPrice.ToString();
            ItemTax.Text = _viewModel.MyItemSelected.GetTaxRate.ToString();

            // Stores the line's ordinal so a later update can find the same row.
            itemRowNumber = _viewModel.MyItemSelected.GetOrd;
            ItemCode.Text = "";

            _viewModel.VisItemsP1 = false;
            // P2 is derived from P1, so the two panels are never visible together here.
            _viewModel.VisItemsP2 = !_viewModel.VisItemsP1;
            ShowInvoicePart(2);
        }
        private void OnSaveCommand(object sender, EventArgs e)
        {
            try
            {
                // Tests bit 4 (value 16) of the saved options. For example, a stored value of 21
                // (binary 10101) gives 21 & 16 = 16, which is non-zero, so the order prints before
                // it is saved. A value of 15 gives 0 and skips printing.
                if (Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 4))))
                {
                    OnPrintCommand(null, null);
                }
            }
            catch (Exception) { }
            // Runs after the print attempt. Because errors in the print block are swallowed, the
            // save still starts. It is not awaited.
            SaveOrderData();
        }
        /// <summary>
        /// Any exception thrown after the checks start, including a missing invoice currency, ends
        /// in the catch at the bottom as an alert.
        /// </summary>
        private async void SaveOrderData()
        {
            VisOrdersInfo inv = new VisOrdersInfo();
            int GetMyNum = 0;

            string GetNote = "";
            int CurrencyId = 0;
            string GetNum = ""; string CurrencyName1 = ""; string Book = "";
            string GetSalesManSCode = ""; string AccName = ""; DateTime GetDate1; DateTime GetDate2; int GetProjID = 0;
            int GetBranchId = 0;

            double makePrice = 1, pCurrencyPrice = 0;
            VisMobileCustomer custData = null;
            double GetInvDiscount = 0;
            int customerId = 0;
            string customerName = "";
            string agMobile = "";

            int ProjId = 0;


            try
            {
                // Stops before anything else when no warehouse is set. CheckInvoiceInfo has
                // already queued the alert.
                if (!CheckInvoiceInfo()) { return; }

                /* Accounts */
                if (clsCommon.AccountDefList != null)
                {
                    var accounts = clsCommon.AccountDefList.Where(x => x.ANa == "acc181").FirstOrDefault();
                    if (accounts != null)
                    {
                       var _GetPayAccCal = accounts.Aid;
                    }
                    accounts = clsCommon.AccountDefList.Where(x => x.ANa == "acc412").FirstOrDefault();
                    if (accounts != null)
                    {
                        var _GetBenefitAcc = accounts.Aid;
                    }
                    accounts = clsCommon.AccountDefList.Where(x => x.ANa == "acc504").FirstOrDefault();
                    if (accounts != null)
                    {
                        var _GetSellAcc = accounts.Aid;
                    }
                }
                /* Accounts */

                /* Currency */
                if (clsCommon.CurrencyList != null)
                {
                    // makePrice is the main currency's rate. It stays 1 when there is no main
                    // currency or its rate is not positive, so the division below never uses zero.
                    var objCurrency = clsCommon.CurrencyList.Where(x => x.IsMain == 1).FirstOrDefault();
                    if (objCurrency != null)
                        makePrice = objCurrency.Price;
                }
                if (makePrice <= 0) { makePrice = 1; }
                /* Currency */

                if (!clsDbase.IsNumeric(MyNumber.Text))
                {
                    await App.Current.MainPage.DisplayAlert("Error saving", "Error Number format ?", "Ok");
                    // After the alert, the number field gets a fresh number from the service, and
                    // the save ends. The user must save again.
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, MyNumber.Text);
                    return;
                }
                if (!clsDbase.IsDate(MyDate.Date))
                {
                    await App.Current.MainPage.DisplayAlert("Error saving", "Error date format ?", "Ok");
                    // Resets an invalid date to today and ends the save.
                    MyDate.Date = DateTime.Today;
                    return;
                }
                /* Customer Info */
                if (MyCustomerList.SelectedIndex != -1)
                {
                    custData = (VisMobileCustomer)MyCustomerList.SelectedItem;
                    customerId = custData.Aid;
                    // A selected customer supplies the id, the name in the module's language and
                    // the mobile number. Otherwise the free-text name and mobile are used and
                    // customerId stays 0.
                    customerName = clsModule.Sty_Ar ? custData.NameOther : custData.NameEnglish;
                    agMobile = custData.Mobile;
                }
                else
                {
                    customerName = CustomerText.Text;
                    agMobile = MobileText.Text;
                }
                /* Customer Info */

                if (serList == null)
                {
                    // Without serList, an order must have a selected customer account. Free text
                    // alone is refused.
                    if (customerId == 0)
                    {
                        await App.Current.MainPage.DisplayAlert("Error saving", clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?", "Ok");
                        return;
                    }
                }

                double planCost = clsDbase.ToDouble(MyAmount.Text);
                // With no line added yet the grid is still null; the details check below refuses it.
                _viewModel.UserGridList = _viewModel.UserGridList ?? new System.Collections.ObjectModel.ObservableCollection<VisMatMoves>();
                int myqty = _viewModel.UserGridList.Count;

                // totQty counts grid lines, not the sum of their quantities.
                double totQty = _viewModel.UserGridList.Count;
                GetNote = _viewModel.invProp.ENa + " " + MyNumber.Text;

                // First throws when no currency matches the invoice CID. The outer catch then
                // shows that exception's message.
                VisCurrencyInfo curData = clsCommon.CurrencyList.First(c=>c.CID==_viewModel.invProp.CID);

                /* Invoice */
                GetInvDiscount = clsCommon.ToDouble(MyDiscount.Text);
                /* Invoice */

                pCurrencyPrice = clsDbase.ToDouble(curData.Price);
                // pPrice converts the invoice currency into main-currency units. Example: currency
                // rate 3.75 with main rate 1.25 gives pPrice 3. With planCost 100, Ltotal becomes
                // 375 and Mtotal becomes 300.
                var pPrice = clsDbase.ToDouble(curData.Price/ makePrice);
                if (pCurrencyPrice <= 0)
                    pCurrencyPrice = 1;
                CurrencyId = _viewModel.invProp.CID;
                GetNum = MyNumber.Text;
                CurrencyName1 = clsCommon.IsArabic ? _viewModel.invProp.ANa : _viewModel.invProp.ENa;
                Book = _viewModel.invProp.Book;
                GetMyNum = 0;
                GetSalesManSCode = clsModule.GetUserName;
                GetDate1 = MyDate.Date;
                GetDate2 = MyDate.Date;
                GetProjID = 0;

                GetBranchId = _viewModel.invProp.BranchID;
                
                // Re-reads the customer. For a selected customer the name now comes from FullName,
                // replacing the language-based name picked above.
                if (MyCustomerList.SelectedIndex != -1)
                {
                    custData = (VisMobileCustomer)MyCustomerList.SelectedItem;
                    customerId = custData.Aid;
                    customerName = custData.FullName;
                    agMobile = custData.Mobile;
                }
                else
                {
                    customerName = CustomerText.Text;
                    agMobile = MobileText.Text;
                }

                // A new GUID is generated on every save attempt. Each detail line copies it below
                // to tie itself to this header.
                inv.GetGUID = System.Guid.NewGuid();
                inv.GetONum = GetNum;
                inv.GetODate1 = MyDate.Date;
                inv.GetODate2 = MyDate.Date;
                inv.GetOdoc = CurrencyName1;
                inv.GetOtype = GetTp;
                inv.GetCID = CurrencyId;
                inv.GetBook = Book;
                inv.GetTotQuant = totQty;
                inv.GetDis = GetInvDiscount;
                inv.GetAID = customerId;
                inv.GetTotal = planCost;
                inv.GetLtotal = planCost * pCurrencyPrice;
                inv.GetMtotal = planCost * pPrice;
                inv.GetIsOrder = _viewModel.InvOnUsedChecked ? 1 : 0;
                inv.GetIsFinish = _viewModel.InvOnFinishedChecked ? 1 : 0;
                inv.GetIsStop = _viewModel.InvOnStopChecked ? 1 : 0;
                inv.GetIsReady = _viewModel.InvOnReadyChecked ? 1 : 0;
                inv.GetMyNum = GetMyNum;
                inv.GetNote = GetNote;
                inv.GetTag = "";
                inv.GetCValue = pCurrencyPrice;
                inv.GetSName = GetSalesManSCode;
                inv.GetDName = AccName;
                inv.GetCName = "";
                inv.GetPropID = GetPropId;
                inv.GetProjId = GetProjID;
                inv.GetCustID = 0;
                inv.GetSuppID = 0;
                inv.GetIsInternal = 0;
                inv.GetMatTransId = 0;
                inv.GetMatTransTg = "";
                inv.GetFUserID = clsModule.GetUID;
                inv.GetTUserID = 0;
                inv.GetDState = 0;
                inv.GetDrem = "";
                inv.GetBranchID = GetBranchId;
                inv.GetSessionID = clsModule.GetSessionId;
                inv.GetTp = 0;
                inv.GetDelegateID = clsModule.PropDelegateID;
                inv.GetIsBlocked = 1;
                inv.GetIsPending = 0;
                inv.AgentName = customerName;
                inv.Phone = agMobile;

                VisOrderTafInfo trd = new VisOrderTafInfo();
                List<VisOrderTafInfo> listOrderItems = new List<VisOrderTafInfo>();
                /* Details */

                for (int ii = 0; ii < _viewModel.UserGridList.Count; ii++)
                {
                    // Only grid lines with a positive item id become details. GetOrd keeps the
                    // grid index, so skipped lines leave gaps. For example, lines with ids 5, 0
                    // and 7 get ordinals 0 and 2.
                    if (_viewModel.UserGridList[ii].GetMID > 0)
                    {
                        /* take Order details */
                        trd = new VisOrderTafInfo();

                        trd.LnGuid = Guid.NewGuid().ToString();
                        trd.GetTag = "";
                        trd.GetNote = "";
                        trd.GetLic = 0;
                        trd.GetProjId = ProjId;
                        trd.GetOrd = ii;
                        trd.GetOID = inv.GetOID;
                        trd.GetGUID = inv.GetGUID;
                        trd.GetCu = _viewModel.UserGridList[ii].GetCu;
                        trd.GetUID = _viewModel.UserGridList[ii].GetUID;
                        trd.GetWeightPrice = 0;
                        trd.GetWeight = 0;
                        trd.GetMPrice = 0;
                        trd.GetLPrice = 0;
                        trd.GetPrice = _viewModel.UserGridList[ii].GetPrice;
                        // Quant3 and Quant1 both carry the line quantity; Quant2 is zero.
                        trd.GetQuant3 = _viewModel.UserGridList[ii].GetQuant;
                        trd.GetQuant2 = 0;
                        trd.GetQuant1 = _viewModel.UserGridList[ii].GetQuant;
                        trd.GetWID = _viewModel.invProp.WID;
                        trd.GetMID = clsDbase.ToInt32(_viewModel.UserGridList[ii].GetMID);
                        trd.GetOTID = 0;
                        trd.GetVID = 0;
                        trd.GetOpt1 = _viewModel.UserGridList[ii].GetOpt1;
                        trd.GetOpt2 = _viewModel.UserGridList[ii].GetOpt2;
                        trd.GetCode = "";
                        trd.GetUna = "";
                        trd.GetNa = "";
                        trd.GetNum = "";
                        trd.GetAcc2 = 0;
                        trd.GetVol2 = 0;
                        trd.GetPer2 = 0;
                        trd.GetAcc3 = 0;
                        trd.GetVol3 = 0;
                        trd.GetPer3 = 0;
                        trd.GetCn = 0;
                        trd.GetSz = 0;
                        trd.GetFPrnt = "";
                        trd.GetMatG = 0;
                        trd.GetMatOp = 1;
                        trd.GetLength = 0;
                        trd.GetWidth = 0;
                        trd.GetHeight = 0;
                        trd.GetVolume = 1;
                        trd.GetRDate = 0;
                        trd.GetSubCode = "";
                        trd.GetCPrice = 0;
                        trd.GetOOid = 0;
                        trd.GetMatAcc = 0;
                        trd.GetCostAcc = 0;
                        trd.GetPlanAcc = 0;
                        trd.GetCostPrice = 0;
                        trd.GetRem2 = "";
                        trd.GetRem3 = "";
                        trd.GetTaxRateLn = _viewModel.UserGridList[ii].GetTaxRateLn;
                        trd.GetDis2 = _viewModel.UserGridList[ii].GetDis2;
                        trd.GetClassTax = _viewModel.UserGridList[ii].GetClassTax;
                        trd.SerialJSON = _viewModel.UserGridList[ii].SerialJSON;
                        listOrderItems.Add(trd);
                    }
                }
                inv.Details = listOrderItems;
                // An order whose grid holds no line with an item is refused here, after the header
                // is built but before any service call.
                if (inv.Details.Count == 0)
                {
                    await App.Current.MainPage.DisplayAlert("Error saving:", "there are no details ?", "Ok");
                    return;
                }
                // The overload returns 0 on any exception. A failed add therefore leaves the page
                // as it is and shows an error.
                if (await SaveOrderData(inv) > 0)
                {
                    // For a plain order (no serList), the page is cleared for the next order: new
                    // invoice state, part 1, the next number from the service and an unselected
                    // customer.
                    if (serList == null)
                    {
                        _viewModel.OnNewInvoiceCommandClicked();
                        ShowInvoicePart(1);
                        MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, MyNumber.Text);
                        _viewModel.PayNumber = MyNumber.Text;
                        _viewModel.CustomerListSelected = new VisAccounts { Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = "" };
                    }
                    else
                    {
                        // When opened from another flow, level 2 first removes the SerialFormPage
                        // beneath this page and then pops, so both pages leave the stack. Level 1
                        // pops only this page.
                        if (GetLevel == 2)
                        {
                            Page SerialFormPageToRemove = Navigation.NavigationStack.FirstOrDefault(p => p is SerialFormPage);
                            if (SerialFormPageToRemove != null)
                            {
                                Navigation.RemovePage(SerialFormPageToRemove);
                            }
                            await Navigation.PopAsync();
                        }
                        else if (GetLevel == 1)
                        {
                            await Navigation.PopAsync();
                        }
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert("Error saving", "Order was not saved ?", "Ok");
                }

            }
            catch (Exception ex)
            {
                // Replaces three fixed substrings of the exception text with generic labels before
                // the message is shown.
                string remessage = ex.Message
                .Replace("203.0.113.10,1803", "Server 3")
                .Replace("DB_USER_PLACEHOLDER", "User")
                .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                await App.Current.MainPage.DisplayAlert("Error saving", remessage, "Ok");
                return;
            }
        }


        /// <summary>
        /// Turns any exception from AddOrder into 0. The caller treats any result not above 0 as a
        /// failed save.
        /// </summary>
        public async System.Threading.Tasks.Task<int> SaveOrderData(VisOrdersInfo inv)
        {
            try
            {
                return await appService.AddOrder(inv);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns false only when the invoice property has no warehouse (WID ≤ 0). The alert is
        /// not awaited, so the method returns while it is still showing.
        /// </summary>
        private bool CheckInvoiceInfo()
        {
            bool x = true;
            if (_viewModel.invProp.WID <= 0)
            {
                x = false;
                App.Current.MainPage.DisplayAlert("Error saving:", clsCommon.IsArabic ? "المستودع غير محدد ؟" : "Warehouse not selected ?", "Ok");
                return x;
            }
            return x;
        }

        /// <summary>
        /// Mirrors the order overload for invoices: any exception from AddInvoice becomes false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
        {
            try
            {
                return await appService.AddInvoice(inv);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #region OnInfoButtonLabelTabGestureRecognizer_Tapped
        private void OnInvListClicked(object sender, EventArgs e)
        {
            // Sizes the invoice item list to the invoice grid's requested height minus 190 units.
            InvItemsHi.HeightRequest = InvoiceGrid.HeightRequest - 190;
        }
        #endregion OnInfoButtonLabelTabGestureRecognizer_Tapped
        #region OnPressAddItemsClicked
        private void OnPressAddItemsClicked(object sender, EventArgs e)
        {
            _viewModel.OnAddItemListViewClicked();

            // In multi-select mode the grid is rebound to ItemList, the language-adjusted
            // originals, instead of the Items copies. Setting it to null first forces the refresh.
            if (_viewModel.IsMultiSelected)
            {
                itemListGrid.ItemsSource = null;
                itemListGrid.ItemsSource = clsCommon.ItemList;
            }
        }
        #endregion OnPressAddItemsClicked
        #region DiscountTextChanged
        /// <summary>
        /// Spreads an invoice-level discount over all lines as a percentage. Any error, including a
        /// grid list that is still null, is swallowed.
        /// </summary>
        private void OnDiscountTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            try
            {
                double xVal = 0; double GetInvDiscount = 0;

                GetInvDiscount = clsCommon.ToDouble(MyDiscount.Text);
                if (_viewModel.invTotal > 0 && GetInvDiscount > 0)
                {
                    // Gives the discount as a percentage of the invoice total. Example: total 200
                    // with discount 10 gives 200 / 10 = 20, then 100 / 20 = 5, so every line gets
                    // 5 percent. A zero total or discount leaves 0.
                    xVal = 100 / (_viewModel.invTotal / GetInvDiscount);
                }
                foreach (VisMatMoves itm in _viewModel.UserGridList)
                {
                    itm.GetDis2 = xVal;
                }
                // Keeps the raw amount typed in the changed entry before the summary is recomputed
                // from the updated lines.
                _viewModel.ItemsDiscount = clsDbase.ToDouble(entry.Text);

                _viewModel.UpdateItemsSummary();
            }
            catch (Exception)
            {
            }
        }
        #endregion DiscountTextChanged
    }
}

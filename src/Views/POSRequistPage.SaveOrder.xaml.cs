/*
 * Saves an order request from the point-of-sale page and holds a few of the page's helpers.
 * SaveOrderData validates the warehouse, order number, date and account, then builds one
 * VisOrdersInfo header with a VisOrderTafInfo line for each grid row that has a material id. It
 * sends the order through appService.AddOrder and, once saved, optionally prints and resets the
 * page for the next order. Every step reads shared state from _viewModel (invProp, UserGridList,
 * totals and check flags) and from clsCommon's currency and stock lists. The other handlers spread
 * an entered discount across the lines, size the item list, refresh the item picker, and build a
 * printable item grid page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.ViewModels;
using SQLite;
using lanreTor.Models;
using lanreTor.Services;
using Xamarin.Essentials;
using System.Linq;


namespace lanreTor.Views
{
    public partial class POSRequistPage : ContentPage
    {
        /// <summary>
        /// Runs the checks in a fixed order (warehouse, number, date, account), and each failure
        /// shows an alert and returns without saving. Any exception thrown while building or
        /// saving, including one from a currency lookup, is caught at the end and its message is
        /// shown.
        /// </summary>
        async void SaveOrderData()
        {

            VisOrderTafInfo detail = new VisOrderTafInfo();
            List<VisOrderTafInfo> details = new List<VisOrderTafInfo>();
            int GetProjId;
            int GetCompanyID;

            double GetCurrencyValue;
            double CurrInv = 1;
            VisCurrencyInfo curr;
            VisMobileCustomer cust = null;
            double DiscountVal2 = 0;
            int GetAid = 0;
            int GetUid = 0;
            try
            {
                // CheckInvoiceInfo shows its own alert, so a false result only needs to stop the
                // save here.
                bool isSave = CheckInvoiceInfo();
                if (!isSave)
                {
                    return;
                }

                // The main currency's price (the one flagged IsMain) is later used as a divisor
                // when the order's currency rate is converted into the main-currency total.
                if (clsCommon.CurrencyList != null)
                {
                    curr = clsCommon.CurrencyList.Where(x => x.IsMain == 1).FirstOrDefault();
                    if (curr != null)
                    {
                        CurrInv = curr.Price;
                    }
                }
                if (CurrInv <= 0)
                {
                    CurrInv = 1;
                }


                // A non-numeric number is replaced by the service's next order number before
                // returning, so the user can save again with a valid value.
                if (!clsDbase.IsNumeric(MyNumber.Text))
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", "Error Number format ?", "Ok");
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, MyNumber.Text);
                    return;
                }

                if (!clsDbase.IsDate(MyDate.Date))
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", "Error date format ?", "Ok");
                    MyDate.Date = DateTime.Today;
                    return;
                }

                #region GetWareHouse/GetAccount

                if (MyCustomerList.SelectedIndex != -1)
                {
                    cust = (VisMobileCustomer)MyCustomerList.SelectedItem;
                    GetAid = cust.Aid;
                }

                // The save needs a chosen customer account, and GetAid stays 0 when nothing is
                // selected.
                if (GetAid == 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", (clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?"), "Ok");
                    return;
                }


                #endregion



                #region Summation Items Block
                double Gettotal = clsDbase.ToDouble(MyAmount.Text);
                // With no line added yet the grid is still null; the details check below refuses it.
                _viewModel.UserGridList = _viewModel.UserGridList ?? new System.Collections.ObjectModel.ObservableCollection<VisMatMoves>();
                // This counts grid rows rather than summing quantities, and it includes rows whose
                // material id is 0, which are left out of the details below.
                int GetTotQuant = _viewModel.UserGridList.Count;
                string GetNote = _viewModel.invProp.ENa + " " + MyNumber.Text;
                GetNote = ((clsModule.Sty_Ar? "طلب احتياج " : "Order requist ") + MyNumber.Text);
                // First throws when no currency matches invProp.CID, and the outer catch then
                // shows that error instead of saving.
                VisCurrencyInfo tmpCurr = clsCommon.CurrencyList.First(c => c.CID == _viewModel.invProp.CID);
                DiscountVal2 = clsCommon.ToDouble(MyDiscount.Text);
                GetCurrencyValue = clsDbase.ToDouble(tmpCurr.Price);
                // For example, an order-currency price of 3.75 with a main price of 1 gives
                // CurrInv 3.75, and with a main price of 2 it gives 1.875.
                CurrInv = clsDbase.ToDouble(tmpCurr.Price / CurrInv);
                // Only the local-total rate is floored to 1 here, because CurrInv was already
                // derived from the raw price above.
                if (GetCurrencyValue <= 0)
                {
                    GetCurrencyValue = 1;
                }
                #endregion

                #region GetInvoice
                int GetCID = _viewModel.invProp.CID;
                string GetONum = MyNumber.Text;
                string GetOdoc = (clsCommon.IsArabic ? _viewModel.invProp.ANa : _viewModel.invProp.ENa);
                string GetBook = _viewModel.invProp.Book;
                int GetMyNum = 0;
                string GetTag = "";
                string GetCName = "";

                string GetSName = clsModule.GetUserName;
                string GetDName = "";
                DateTime GetODate1 = MyDate.Date;
                DateTime GetODate2 = MyDate.Date;
                GetProjId = 0;
                GetCompanyID = _viewModel.invProp.BranchID;

                #endregion

                // The selected account is also matched against the stock list, and the first stock
                // with the same Aid supplies GetUid, which is stored as the order's target user.
                // GetUid stays 0 when no stock matches.
                if (MyCustomerList.SelectedIndex != -1)
                {
                    cust = (VisMobileCustomer)MyCustomerList.SelectedItem;
                    GetAid = cust.Aid;
                    if (clsCommon.StocksList.Count > 0)
                    {
                        VisStocks stk = clsCommon.StocksList.Where(u => u.Aid == GetAid).FirstOrDefault();
                        if (stk != null)
                        {
                            GetUid = stk.Uid;
                        }
                    }
                }

                // A fresh GUID identifies the order, and each detail line copies it to link back
                // to this header. With a total of 100, a currency value of 3.75 and CurrInv 3.75,
                // both GetLtotal and GetMtotal come to 375. The status flags are taken from the
                // view model's check states as 1 or 0.
                VisOrdersInfo ord = new VisOrdersInfo()
                {
                    GetGUID = Guid.NewGuid(),
                    GetONum = GetONum,
                    GetODate1 = GetODate1,
                    GetODate2 = GetODate2,
                    GetOdoc = GetOdoc,
                    GetOtype = GetTp,
                    GetCID = GetCID,
                    GetBook = GetBook,
                    GetTotQuant = GetTotQuant,
                    GetDis = DiscountVal2,
                    GetAID = GetAid,
                    GetIsPending = (IsPending ? 1 : 0),
                    GetTotal = Gettotal,
                    GetLtotal = Gettotal * GetCurrencyValue,
                    GetMtotal = Gettotal * CurrInv,
                    GetIsOrder = (_viewModel.InvOnUsedChecked ? 1 : 0),
                    GetIsFinish = (_viewModel.InvOnFinishedChecked ? 1 : 0),
                    GetIsStop = (_viewModel.InvOnStopChecked ? 1 : 0),
                    GetIsReady = (_viewModel.InvOnReadyChecked ? 1 : 0),
                    GetMyNum = GetMyNum,
                    GetNote = GetNote,
                    GetTag = GetTag,
                    GetCValue = GetCurrencyValue,
                    GetSName = GetSName,
                    GetDName = GetDName,
                    GetCName = GetCName,
                    GetPropID = GetPropId,
                    GetProjId = GetProjId,
                    GetCustID = 0,
                    GetSuppID = 0,
                    GetIsInternal = 1,
                    GetMatTransId = 0,
                    GetMatTransTg = "",
                    GetFUserID = clsModule.GetUID,
                    GetTUserID = GetUid,
                    GetDState = 0,
                    GetDrem = "",
                    GetBranchID = GetCompanyID,
                    GetSessionID = clsModule.GetSessionId,
                    GetTp = 0,
                    GetDelegateID = clsModule.PropDelegateID
                };
                // howBill is set only for a positive account id, and otherwise it keeps whatever
                // default VisOrdersInfo gives it.
                if (GetAid > 0)
                {
                    ord.howBill = 2;
                }

                #region GetInvoiceDetails

                detail = new VisOrderTafInfo();
                details = new List<VisOrderTafInfo>();
                // Rows with no material id are skipped, but GetOrd keeps the grid index. If row 1
                // of three has GetMID 0, the saved lines carry GetOrd 0 and 2.
                for (int i = 0; i < _viewModel.UserGridList.Count; i++)
                {
                    if (_viewModel.UserGridList[i].GetMID > 0)
                    {
                        detail = new VisOrderTafInfo();
                        detail.GetTag = "";
                        detail.GetNote = "";
                        detail.GetLic = 0;
                        detail.GetProjId = GetProjId;
                        detail.GetOrd = i;
                        detail.GetOID = ord.GetOID;
                        detail.GetGUID = ord.GetGUID;
                        detail.GetCu = _viewModel.UserGridList[i].GetCu;
                        detail.GetUID = _viewModel.UserGridList[i].GetUID;
                        detail.GetWeightPrice = 0;
                        detail.GetWeight = 0;
                        detail.GetMPrice = 0;
                        detail.GetLPrice = 0;
                        detail.GetPrice = _viewModel.UserGridList[i].GetPrice;
                        // The grid quantity is written to both GetQuant3 and GetQuant1, while
                        // GetQuant2 stays 0.
                        detail.GetQuant3 = _viewModel.UserGridList[i].GetQuant;
                        detail.GetQuant2 = 0;
                        detail.GetQuant1 = _viewModel.UserGridList[i].GetQuant;
                        // Every line takes the page's single warehouse (invProp.WID), which
                        // CheckInvoiceInfo has already required to be positive.
                        detail.GetWID = _viewModel.invProp.WID;
                        detail.GetMID = clsDbase.ToInt32(_viewModel.UserGridList[i].GetMID);
                        detail.GetOTID = 0;
                        detail.GetVID = 0;
                        detail.GetOpt1 = _viewModel.UserGridList[i].GetOpt1;
                        detail.GetOpt2 = _viewModel.UserGridList[i].GetOpt2;
                        detail.GetCode = "";
                        detail.GetUna = "";
                        detail.GetNa = "";
                        detail.GetNum = "";
                        detail.GetAcc2 = 0;
                        detail.GetVol2 = 0;
                        detail.GetPer2 = 0;
                        detail.GetAcc3 = 0;
                        detail.GetVol3 = 0;
                        detail.GetPer3 = 0;
                        detail.GetCn = 0;
                        detail.GetSz = 0;
                        detail.GetFPrnt = "";
                        detail.GetMatG = 0;
                        detail.GetMatOp = 1;
                        detail.GetLength = 0;
                        detail.GetWidth = 0;
                        detail.GetHeight = 0;
                        detail.GetVolume = 1;
                        detail.GetRDate = 0;
                        detail.GetSubCode = "";
                        detail.GetCPrice = 0;
                        detail.GetOOid = 0;
                        detail.GetMatAcc = 0;
                        detail.GetCostAcc = 0;
                        detail.GetPlanAcc = 0;
                        detail.GetCostPrice = 0;
                        detail.GetRem2 = "";
                        detail.GetRem3 = "";
                        detail.GetTaxRateLn = _viewModel.UserGridList[i].GetTaxRateLn;
                        detail.GetDis2 = _viewModel.UserGridList[i].GetDis2;
                        detail.GetClassTax = _viewModel.UserGridList[i].GetClassTax;

                        details.Add(detail);
                    }
                }

                ord.Details = details;

                #endregion

                // The list is empty when the grid has no rows or when no row has a material id.
                if (ord.Details.Count == 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving:", "there are no details ?", "Ok");
                    return;
                }


                // A result above zero counts as saved. The wrapper below turns a service exception
                // into 0, so a failed save falls through silently with no alert.
                if (await SaveOrderData(ord) > 0)
                {
                    try
                    {
                        // Bit 4 (value 16) of the stored options turns on printing after a save. A
                        // stored value of 18 gives 18 & 16 = 16 and prints, while 2 gives 0 and
                        // skips printing.
                        if (Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 4))))
                        {//print invoice
                            // Print errors are swallowed so that the page still resets after a
                            // successful save.
                            OnPrintCommand(null, null);

                        }
                    }
                    catch (Exception)
                    {
                    }

                    _viewModel.OnNewInvoiceCommandClicked();
                    ShowInvoicePart(1);
                    // The next number is requested only after the view model has reset, and it is
                    // copied to PayNumber so the view model holds the same number.
                    MyNumber.Text = await appService.NextOrderNumber(_viewModel.invProp.Book, GetTp, GetPropId, MyNumber.Text);
                    _viewModel.PayNumber = MyNumber.Text;
                    // This puts back the placeholder account with Aid 0, shown as "Not selected"
                    // or its Arabic label.
                    _viewModel.CustomerListSelected = new VisAccounts {Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = ""};


                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error saving", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Passes the service's result through unchanged and maps any exception to 0, which callers
        /// read as not saved.
        /// </summary>
        public async System.Threading.Tasks.Task<int> SaveOrderData(VisOrdersInfo inv)
        {
            try
            {
                return await appService.AddOrder(inv);
            }
            catch (System.Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns false only when the view model's warehouse id is zero or negative. The alert is
        /// started without awaiting, so the method returns while the alert is still showing.
        /// </summary>
        bool CheckInvoiceInfo()
        {
            bool skip = true;


            if (_viewModel.invProp.WID <= 0)
            {
                skip = false;
                Application.Current.MainPage.DisplayAlert("Error saving:", (clsCommon.IsArabic ? "المستودع غير محدد ؟" : "Warehouse not selected ?"), "Ok");
                return skip;
            }

            return skip;
        }

        /// <summary>
        /// Passes on AddInvoice's result, and returns false instead of throwing when the call
        /// fails.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
        {
            try
            {
                return await appService.AddInvoice(inv);
            }
            catch (System.Exception)
            {
                return false;
            }
        }


        void OnInvListClicked(object sender, System.EventArgs e)
        {
            // Sets the item list's height to 190 units less than the invoice grid's requested
            // height.
            InvItemsHi.HeightRequest = InvoiceGrid.HeightRequest - 190;
        }

        void OnPressAddItemsClicked(object sender, System.EventArgs e)
        {
            // After a multi-select, ItemsSource is cleared first, so assigning clsCommon.ItemList
            // again makes the list reload instead of keeping its old binding.
            _viewModel.OnAddItemListViewClicked();
            if (_viewModel.IsMultiSelected)
            {
                itemListGrid.ItemsSource = null;
                itemListGrid.ItemsSource = clsCommon.ItemList;
            }
        }

        /// <summary>
        /// Turns the discount amount into a percentage of the view model's invTotal and writes it
        /// to every line's GetDis2, then stores the entered amount and recomputes the summary. With
        /// a total of 200 and a discount of 20, Percent is 100 / (200 / 20) = 10. A zero total or
        /// discount leaves Percent at 0, and any exception, such as a null grid list, ends the
        /// update with no message.
        /// </summary>
        void OnDiscountTextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            try
            {
                double Percent = 0;
                double Value = 0;
                Value = clsCommon.ToDouble(MyDiscount.Text);
                if (_viewModel.invTotal > 0 && Value > 0)
                {
                    Percent = 100 / (_viewModel.invTotal / Value);
                }

                foreach(VisMatMoves itm in _viewModel.UserGridList)
                {
                    itm.GetDis2 = Percent;
                }
                _viewModel.ItemsDiscount = clsDbase.ToDouble(entry.Text);
                _viewModel.UpdateItemsSummary();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds a four-column grid of items and pushes it as a new page. RightToLeft mirrors the
        /// column order, so Name moves to the last, double-width column.
        /// </summary>
        public void PrintItems(List<ItemPrint> items, PrintDirection direction = PrintDirection.LeftToRight)
        {
            Grid grid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 2,
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            if (direction == PrintDirection.LeftToRight)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }); // Name
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Qty
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Price
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Total
            }
            else
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Total
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Price
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Qty
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }); // Name
            }

            int row = 0;
            // Add headers
            if (direction == PrintDirection.LeftToRight)
            {
                grid.Children.Add(new Label { Text = "Name", FontAttributes = FontAttributes.Bold }, 0, row);
                grid.Children.Add(new Label { Text = "Qty", FontAttributes = FontAttributes.Bold }, 1, row);
                grid.Children.Add(new Label { Text = "Prz", FontAttributes = FontAttributes.Bold }, 2, row);
                grid.Children.Add(new Label { Text = "Total", FontAttributes = FontAttributes.Bold }, 3, row);
            }
            else
            {
                grid.Children.Add(new Label { Text = "Total", FontAttributes = FontAttributes.Bold }, 0, row);
                grid.Children.Add(new Label { Text = "Prz", FontAttributes = FontAttributes.Bold }, 1, row);
                grid.Children.Add(new Label { Text = "Qty", FontAttributes = FontAttributes.Bold }, 2, row);
                grid.Children.Add(new Label { Text = "Name", FontAttributes = FontAttributes.Bold }, 3, row);
            }
            row++;

            // Add items
            foreach (var item in items)
            {
                if (direction == PrintDirection.LeftToRight)
                {
                    grid.Children.Add(new Label { Text = item.Name }, 0, row);
                    row++;
                    grid.Children.Add(new Label { Text = item.Qty.ToString() }, 1, row);
                    grid.Children.Add(new Label { Text = item.Prz.ToString("C") }, 2, row);
                    grid.Children.Add(new Label { Text = item.Total.ToString("C") }, 3, row);
                }
                else
                {
                    grid.Children.Add(new Label { Text = item.Total.ToString("C") }, 0, row);
                    row++;
                    grid.Children.Add(new Label { Text = item.Prz.ToString("C") }, 1, row);
                    grid.Children.Add(new Label { Text = item.Qty.ToString() }, 2, row);
                    grid.Children.Add(new Label { Text = item.Name }, 3, row);
                }

                row++;
            }

            var printPage = new ContentPage
            {
                Content = new ScrollView { Content = grid }
            };

            // Show the print page
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.Navigation.PushAsync(printPage);
            });
        }
    }
}

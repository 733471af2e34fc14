/*
 * Partial page code for a sales invoice screen. It saves visits and invoices through
 * clsCommon.appService, adjusts line prices and discounts, and lets the user pick serials and
 * XCenter data for the selected invoice line. Panels are switched with ShowInvoicePart. In the
 * serial flow, OnSerialClicked fills matSerials and shows part 6, the tap and check handlers mark
 * rows, and OnSerialOkClicked writes the chosen rows back to the line as JSON and returns to part
 * 1. The view model holds the shared state: MyItemSelected is the line being edited,
 * MySerialItemSelected is the tapped serial row, and UserGridList holds the lines bound to
 * MyGridControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lanreTor.Controls;
using lanreTor.Models;
using lanreTor.Res;
using lanreTor.Services;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class SaleTabsForm : ContentPage
    {
        /// <summary>
        /// Builds and stores a visit record tied to invoice invNum and the account aid. Any
        /// failure, including a save that returns 0, ends in an alert instead of an exception, so
        /// callers cannot tell whether the visit was stored.
        /// </summary>
        private async Task visitSave_Clicked(string invNum,int aid)
        {
            VisVisitDataInfo vis = new VisVisitDataInfo();
            try
            {
                double latitude;
                double longitude;
                (latitude, longitude) = await _blueToothService.GetLocationAsync();

                string num;
                // The visit number is the value GetMaxNumVisit returns for the argument "1",
                // converted to text.
                num = (await clsCommon.appService.GetMaxNumVisit("1")).ToString();

                vis.Number = num;
                vis.Did = clsModule.GetUID;
                vis.Aid = aid;
                // This 0 is overwritten a few lines below by the branch of the current invoice, so
                // the invoice branch is the one stored.
                vis.BranchID = 0;
                // Location is stored longitude first, joined by a tilde: longitude 36.2 and
                // latitude 33.5 become "36.2~33.5", each using the current culture's number
                // format.
                vis.Location = longitude.ToString() + "~" + latitude.ToString();
                // The note text follows the UI language and embeds the invoice number.
                var IsArabic = clsCommon.IsArabic ? $"زيارة تتضمن فاتورة مبيع رقم: {invNum}" : $"Visit includes sales invoice number: {invNum}";
                vis.Note =IsArabic; 
                vis.State = 1;
                // Date and time come from the page's date and time pickers, not from the clock, so
                // a visit can carry a user-chosen moment.
                vis.VDate = MyDate.Date;
                vis.VTime = MyTime.Time.ToString();
                vis.GetSessionID = clsModule.GetSessionId;
                vis.BranchID = _viewModel.invProp.BranchID;
                vis.DelegateID = clsModule.PropDelegateID;
                vis.MyVersion = AppInfo.VersionString;
                // SaveVisitData turns any failure into 0, so a 0 here is reported as an error.
                if (await SaveVisitData(vis) == 0)
                    throw new Exception("Visit was not saved.");

            }
            catch (Exception ex)
            {
                // Fixed substrings in the error text are replaced with short labels before the
                // message is shown to the user.
                var msg = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<DB_USER>", "User").Replace("<DB_PASSWORD>", "Pass");
                await Application.Current.MainPage.DisplayAlert($"Error saving", msg, "Ok");
            }
        }

        /// <summary>
        /// Returns the id AddVisit gives back, or 0 when the call throws, so 0 is the only failure
        /// signal callers get.
        /// </summary>
        public async Task<int> SaveVisitData(VisVisitDataInfo vis)
        {
            try
            {
                int lastId = 0;
                lastId = await clsCommon.appService.AddVisit(vis);
                return lastId;
            }
            catch (Exception)
            {
                return 0;
            }

        }
        /// <summary>
        /// Validates the invoice before saving; for now the only rule is that a warehouse (WID
        /// greater than 0) is chosen.
        /// </summary>
        private bool CheckInvoiceInfo()
        {
            bool isTrue=true;
            
            if (_viewModel.invProp.WID <= 0)
            {
                isTrue = false;
                var IsArabic = clsCommon.IsArabic ? $"المستودع غير محدد ؟" : $"Warehouse not selected ?";
                // The alert is not awaited, so the method returns false at once while the message
                // is still on screen.
                Application.Current.MainPage.DisplayAlert($"Error saving:", IsArabic, "Ok");
                return isTrue;
            }
            return isTrue;
        }
        /// <summary>
        /// Returns AddInvoice's result, or false if the call throws, so a thrown error and a
        /// rejected save look the same.
        /// </summary>
        public async Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
        {
            try
            {
                return await clsCommon.appService.AddInvoice(inv);
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Integer variant of the save: an exception is turned into 0, matching SaveVisitData's
        /// convention.
        /// </summary>
        public async Task<int> SaveInvoiceDataAsync(VisInvoiceInfo inv)
        {
            try
            {
                return await clsCommon.appService.AddInvoiceAsync(inv);
            }
            catch (Exception )
            {
               return 0;
            }
        }
        private void OnInvListClicked(object sender, EventArgs e)
        {
            // Sizes the item list to the invoice grid's requested height minus a fixed 190 units;
            // if the grid has no height request (-1), the result is negative.
            InvItemsHi.HeightRequest = InvoiceGrid.HeightRequest - 190;
        }
        private void OnNewInvoiceCommand(object sender, EventArgs e)
        {
            // After the view model resets the invoice, field states and the billing mode are
            // reapplied so the controls match the new blank invoice.
            _viewModel.OnNewInvoiceCommandClicked();
            GetFieldState();
            SetHowBill();
        }
        private void OnPaymentClicked(object sender, EventArgs e)
        {
            // Part 3 is the payment panel, where cash, credit or bank is chosen.
            ShowInvoicePart(3);
        }
        private void OnPressAddItemsClicked(object sender, EventArgs e)
        {
            // Adding items is blocked while GetEdit is set.
            if(GetEdit) return;
            _viewModel.OnAddItemListViewClicked();
            if (_viewModel.IsMultiSelected)
            {
                // Setting ItemsSource to null before reassigning forces the list to rebuild its
                // rows, even when the same list instance is assigned again.
                itemListGrid.ItemsSource = null;
                itemListGrid.ItemsSource = clsCommon.ItemList;
            }
        }
        /// <summary>
        /// Turns the amount typed in MyDiscount into a percentage of the invoice total and spreads
        /// it to every line. For example, total 200 and discount 20 give 20 / 200 * 100 = 10, so
        /// each line gets GetDis2 = 10.
        /// </summary>
        private void OnDiscountTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry _enty = (Entry)sender;
            try
            {
                double GetDis1 = 0;
                double GetDis2 = 0;
                GetDis2 = clsCommon.ToDouble(MyDiscount.Text);
                // With a zero total or no discount, the percentage stays 0, which also avoids
                // dividing by zero.
                if (_viewModel.invTotal > 0 && GetDis2 > 0)
                {
                    GetDis1 = GetDis2 / _viewModel.invTotal * 100;
                }
                foreach (var _item in _viewModel.UserGridList)
                {
                    _item.GetDis2 = GetDis1;
                }
                // The raw amount is read from the sender entry, not from MyDiscount, and the
                // summary is then recomputed from it.
                _viewModel.ItemsDiscount = clsDbase.ToDouble(_enty.Text);
                _viewModel.UpdateItemsSummary();

            }
            catch (Exception)
            {
            }
        }
        private void OnBarcodePressedCommand2(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// Keeps only digit characters in a quantity entry. "12a" becomes "12", and "1.5" becomes
        /// "15" because the point is dropped too.
        /// </summary>
        private void ItemQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (sender is not Entry entry)
                    return;

                if (e == null)
                    return;

                if (e.NewTextValue is null) return;

                var filteredText = new string(e.NewTextValue.Where(char.IsDigit).ToArray());

                 // Writing Text raises TextChanged again. On that second pass the text is already
                 // filtered, so this check stops the loop.
                 if (entry.Text != filteredText)
                 {
                     entry.Text = filteredText;
                 }

            }
            catch (Exception ) { }
           
        }
        /// <summary>
        /// Lowers the bound item's list price by 0.1 with no lower limit, unlike
        /// OnListDecrementClicked, which stops at PriceDn.
        /// </summary>
        private void OnDecrementClicked(object sender, EventArgs e)
        {
            if (((Button)sender).CommandParameter is not VisMobileItem selectedItem)
                return;

            selectedItem.ListPrice -= 0.1;
        }

        private void OnIncrementClicked(object sender, EventArgs e)
        {
            if (((Button)sender).CommandParameter is not VisMobileItem selectedItem)
                return;

            selectedItem.ListPrice += 0.1;
        }
        private void OnPrzValChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Steps the discount score down by 0.1 but never below the slider minimum. With score 0.05
        /// and minimum 0, 0.05 - 0.1 is below 0, so the score is set to 0.
        /// </summary>
        private void OnDisDecrementClicked(object sender, EventArgs e)
        {
            if (_viewModel.DisScore - 0.1 >= DisSlider.Minimum)
            {
                _viewModel.DisScore = _viewModel.DisScore - 0.1;
            }
            else
            {
                _viewModel.DisScore = DisSlider.Minimum;
            }
        }

        /// <summary>
        /// Steps the discount score up by 0.1, clamped to the slider maximum in the same way.
        /// </summary>
        private void OnDisIncrementClicked(object sender, EventArgs e)
        {
            if (_viewModel.DisScore + 0.1 <= DisSlider.Maximum)
            {
                _viewModel.DisScore = _viewModel.DisScore + 0.1;
            }
            else
            {
                _viewModel.DisScore = DisSlider.Maximum;
            }
        }

        private void OnDisValChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void PrzVal_Focused(object sender, FocusEventArgs e)
        {
            // Selection is set on the next main-thread pass so it applies after focus handling has
            // finished. It selects the whole text, or nothing when Text is null.
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
               labelPrzVal.CursorPosition = 0;
               labelPrzVal.SelectionLength = labelPrzVal.Text != null ? labelPrzVal.Text.Length : 0;
            });
        }
        private void DisVal_Focused(object sender, FocusEventArgs e)
        {
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                labelDisVal.CursorPosition = 0;
                labelDisVal.SelectionLength = labelDisVal.Text != null ? labelDisVal.Text.Length : 0;
            });
        }

        private void OnAddItemToList(object sender, EventArgs e)
        {
            // Rebinds the line grid to UserGridList so a newly added line appears.
            MyGridControl.ItemsSource = null;
            MyGridControl.ItemsSource = _viewModel.UserGridList;
        }
        private void OnAddQtyEvent(object sender, EventArgs e)
        {
            // Same rebind as above, so a changed quantity is redrawn.
            MyGridControl.ItemsSource = null;
            MyGridControl.ItemsSource = _viewModel.UserGridList;
        }
        private void OnColorChanged(object sender, EventArgs e)
        {
        }
        private void OnSizeChanged(object sender, EventArgs e)
        {
        }
        private void OnLocationChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Sets up the serial grid columns. The first column is a checkbox bound to Selected, and
        /// the last four have zero width, so ColorID, SizeID, GetLocation and GetXCenter stay on
        /// each row without being shown.
        /// </summary>
        private void ReadSerialGridData()
        {
            MySerialGridControl.DataFontSize = 16;
            MySerialGridControl.HeaderFontSize = 16;
            MySerialGridControl.HeaderBackgroundColor = Color.SandyBrown;
            MySerialGridControl.Columns = new List<GridDataColumnDefinition>
            {
                new(){HeaderText = "..", BindingPath = "Selected",  ColumnType = "Bool",  Width=new GridLength(30) },
                new(){HeaderText = AppResources.Serial, BindingPath = "Serial",  ColumnType = "Text",Width=new GridLength(140) },
                new(){HeaderText = AppResources.Color, BindingPath = "ColorTxt",  ColumnType = "Text",Width=new GridLength(120) },
                new(){HeaderText = AppResources.Size, BindingPath = "SizeTxt",  ColumnType = "Text",Width=new GridLength(120) },
                new(){HeaderText = AppResources.Location, BindingPath = "Location",  ColumnType = "Text",Width=new GridLength(120)},
                new(){HeaderText = AppResources.Note, BindingPath = "Note", ColumnType = "Text", Width=new GridLength(1, GridUnitType.Star) },
                new(){HeaderText = AppResources.Color, BindingPath = "ColorID",  Width=new GridLength(0) },
                new(){HeaderText = AppResources.Size, BindingPath = "SizeID",  Width=new GridLength(0) },
                new(){HeaderText = AppResources.Location, BindingPath = "GetLocation",  Width=new GridLength(0) },
                new(){HeaderText = AppResources.XCenter, BindingPath = "GetXCenter",  Width=new GridLength(0) }
            };
        }

        /// <summary>
        /// Opens the serial panel for the selected line. If the line already has SerialJSON, the
        /// list is rebuilt from it with every row marked selected. Otherwise, rows are loaded from
        /// the service for the line's material and warehouse. With no selected line, the ids stay 0
        /// and the guid stays empty.
        /// </summary>
        private async void OnSerialClicked(object sender, EventArgs e)
        {
            string GetLnGuid = "";
            string serialJSON0 = "";
            int GetWid = 0;
            int GetMid = 0;
            // An absent invoice guid is passed on as an empty string.
            string iGuid = InvGuid != null ? InvGuid.ToString() : "";
            if (_viewModel.MyItemSelected != null)
            {
                GetLnGuid = _viewModel.MyItemSelected.LnGuid.ToString();
                GetWid = _viewModel.MyItemSelected.GetWID;
                GetMid = _viewModel.MyItemSelected.GetMID;    
                
                 serialJSON0 = _viewModel.MyItemSelected.SerialJSON;
            }
                try
                {
                // The full material serial list is reloaded into GetMatSerLs on every open,
                // whichever branch fills matSerials.
                GetMatSerLs = await clsCommon.appService.LoadMatSerialList();
                if (!string.IsNullOrEmpty(serialJSON0))
                {
                    matSerials = new List<clsMatSerial>();
                    // Property names are matched case-insensitively, so JSON written by
                    // OnSerialOkClicked with the default serializer reads back into clsMatSerial.
                    var _items = System.Text.Json.JsonSerializer.Deserialize<List<clsMatSerial>>(serialJSON0, new System.Text.Json.JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });
                    if (_items!=null)
                    {
                        foreach (var _ritem in _items)
                        {
                                clsMatSerial ItemSelected = new clsMatSerial();
                                // Rows restored from the line's JSON were chosen earlier, so they
                                // start checked.
                                ItemSelected.Selected = true;
                                ItemSelected.WID = _ritem.WID;
                                ItemSelected.IID = _ritem.IID;
                                ItemSelected.IID2 = _ritem.IID2;
                                ItemSelected.Serial = _ritem.Serial;
                                ItemSelected.ColorID = _ritem.ColorID;
                                ItemSelected.SizeID = _ritem.SizeID;
                                ItemSelected.ColorTxt = _ritem.ColorTxt;
                                ItemSelected.SizeTxt = _ritem.SizeTxt;
                                ItemSelected.Location = _ritem.Location;
                                ItemSelected.Quant = _ritem.Quant;
                                ItemSelected.MID = _ritem.MID;
                                // The first document's date, number, type text and days are copied
                                // only when its type code is positive; the second document uses
                                // IType2 in the same way.
                                if (_ritem.Itype > 0)
                                {
                                    ItemSelected.Sdate1 = _ritem.Sdate1;
                                    ItemSelected.INum = _ritem.INum;
                                    ItemSelected.InvoiceType = clsDbase.ACCgetType(_ritem.Itype, clsModule.Arab_Style);
                                    ItemSelected.WDays = _ritem.WDays;
                                }
                                if (_ritem.IType2 > 0)
                                {
                                    ItemSelected.Sdate2 = _ritem.Sdate2;
                                    ItemSelected.INum2 = _ritem.INum2;
                                    ItemSelected.InvoiceType2 = clsDbase.ACCgetType(_ritem.IType2, clsModule.Arab_Style);
                                    ItemSelected.WDays2 = _ritem.WDays2;
                                }

                                // Note is filled with the type text for Itype, replacing any note
                                // the stored row had.
                                ItemSelected.Note = clsDbase.ACCgetType(_ritem.Itype, clsModule.Arab_Style);
                                ItemSelected.GetXCenter = _ritem.GetXCenter;
                                ItemSelected.GetLocation = _ritem.GetLocation;
                                // Each row is tied to the current line through its LnGuid, not the
                                // guid stored in the JSON.
                                ItemSelected.LnGuid = GetLnGuid;
                                ItemSelected.OnOrder = _ritem.OnOrder;
                                ItemSelected.Blocked = _ritem.Blocked;
                                ItemSelected.OBuyID = _ritem.OBuyID;
                                ItemSelected.OSaleID = _ritem.OSaleID;
                                ItemSelected.TransID = _ritem.TransID;

                                ItemSelected.RetBuyID = _ritem.RetBuyID;
                                ItemSelected.RetSaleID = _ritem.RetSaleID;
                                ItemSelected.Itype = _ritem.Itype;
                                ItemSelected.Tp = _ritem.Tp;
                                // This later assignment replaces the Sdate1 copied above with a
                                // short date string, or with an empty string when the stored value
                                // is not a date.
                                ItemSelected.Sdate1 = clsDbase.IsDate(_ritem.Sdate1) ? Convert.ToDateTime(_ritem.Sdate1).ToShortDateString() : "";
                                ItemSelected.Sdate2 = clsDbase.IsDate(_ritem.Sdate2) ? Convert.ToDateTime(_ritem.Sdate2).ToShortDateString() : "";
                                ItemSelected.MSID = _ritem.MSID;
                                ItemSelected.PropID = _ritem.PropID;
                                ItemSelected.PropID2 = _ritem.PropID2;
                                ItemSelected.QIn = _ritem.QIn;
                                ItemSelected.QOut = _ritem.QOut;
                                ItemSelected.RetBuyID = _ritem.RetBuyID;
                                ItemSelected.RetSaleID = _ritem.RetSaleID;
                                ItemSelected.Price = _ritem.Price;
                                ItemSelected.Expense = _ritem.Expense;
                                ItemSelected.SaleVal = _ritem.SaleVal;
                                matSerials.Add(ItemSelected);
                        }
                    }
                   
                }
                else
                {
                    // With no saved JSON, the service call gets the edit flag, invoice guid,
                    // material id, warehouse, GetTp and GetOrderId to choose which serials to
                    // list.
                    matSerials = await clsCommon.appService.LoadMatSerialList(GetEdit, iGuid, GetMid, GetWid,GetTp,GetOrderId);
                }
                // A null result becomes an empty list, so later handlers can count and enumerate
                // matSerials.
                if (matSerials == null)
                    matSerials = new List<clsMatSerial>();
                MySerialGridControl.ItemsSource = null;
                MySerialGridControl.ItemsSource = matSerials;
                // The panel is switched only after the grid is bound. An exception skips this, and
                // the user stays on the current panel.
                ShowInvoicePart(6);
            }
            catch (Exception )
            {
                
            }
        }
        /// <summary>
        /// Remembers the tapped serial row. The check, uncheck and serial XCenter handlers act on
        /// it.
        /// </summary>
        private void MySerialGridControl_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var selectedItem = e.Item as clsMatSerial;
            _viewModel.MySerialItemSelected= selectedItem;
        }

        /// <summary>
        /// Marks the tapped row selected, then rebinds the grid so the checkbox redraws. With no
        /// tapped row, only the redraw happens.
        /// </summary>
        private void OnSerialChecked(object sender, EventArgs e)
        {
            if (_viewModel.MySerialItemSelected != null) _viewModel.MySerialItemSelected.Selected = true;
            MySerialGridControl.ItemsSource = null;
            MySerialGridControl.ItemsSource = matSerials;
        }

        private void OnSerialUnChecked(object sender, EventArgs e)
        {
            if (_viewModel.MySerialItemSelected != null) _viewModel.MySerialItemSelected.Selected = false;
            MySerialGridControl.ItemsSource = null;
            MySerialGridControl.ItemsSource = matSerials;
        }
        /// <summary>
        /// Writes the checked serials back to the selected line as JSON. The quantity becomes the
        /// number of checked rows, and the totals become quantity times price: 3 serials at price
        /// 25 give GetQuant 3 and GetTotal and GetTot 75.
        /// </summary>
        private void OnSerialOkClicked(object sender, EventArgs e)
        {
            List<clsMatSerial> ListNew = new List<clsMatSerial>();
            if(_viewModel.MyItemSelected!=null)
            {
                // This reads matSerials.Count, so it relies on OnSerialClicked having assigned the
                // list first.
                if(matSerials.Count>0)
                {
                    foreach (var item in matSerials)
                    {
                        if(item.Selected)
                        {
                            ListNew.Add(item);
                        }
                    }
                    if(ListNew.Count>0)
                    {
                        string jsonString = System.Text.Json.JsonSerializer.Serialize(ListNew);
                        _viewModel.MyItemSelected.SerialJSON = jsonString;
                        _viewModel.MyItemSelected.GetQuant = ListNew.Count;
                        _viewModel.MyItemSelected.GetTotal = _viewModel.MyItemSelected.GetQuant * _viewModel.MyItemSelected.GetPrice;
                        _viewModel.MyItemSelected.GetTot = _viewModel.MyItemSelected.GetTotal;

                        MyGridControl.ItemsSource= null;
                        MyGridControl.ItemsSource = _viewModel.UserGridList;
                    }
                    else
                    {
                        // With nothing checked, the JSON is cleared, but quantity and totals keep
                        // their earlier values.
                        _viewModel.MyItemSelected.SerialJSON = "";
                    }
                    
                }
                else
                {
                    _viewModel.MyItemSelected.SerialJSON = "";
                }
            }
            // The page returns to the invoice panel, and the summary is recomputed whether or not
            // the line changed.
            ShowInvoicePart(1);
            _viewModel.SetSummaryInvoice();
        }
        /// <summary>
        /// Opens the XCenter editor for the selected line. It passes the line's saved XCenter text
        /// and the XCenterList of the first item in clsCommon.ItemList whose Id matches the line's
        /// material. With no line, the id is 0 and the text empty, and the list is null if no item
        /// matches.
        /// </summary>
        private void OnXCenterClicked(object sender, EventArgs e)
        {
            int GetMid = 0;
            string GetXCenter = "";
            if (_viewModel.MyItemSelected != null)
            {
                GetMid = _viewModel.MyItemSelected.GetMID;
                GetXCenter = _viewModel.MyItemSelected.GetXCenter;
            }

            string XCList = (from i in clsCommon.ItemList
                             where i.Id == GetMid
                             select i.XCenterList).FirstOrDefault();

            MyXCenterGridControl.GetMid = GetMid;
            MyXCenterGridControl.JsonsText = GetXCenter;
            MyXCenterGridControl.XCentList = XCList;
            // Refresh is called after all three inputs are set, so the editor builds from the
            // current values.
            MyXCenterGridControl.RefreshXCenterData();
            ShowInvoicePart(7);
        }
        /// <summary>
        /// Collects the editor's data as one string and returns to the invoice panel.
        /// </summary>
        private void OnXCenterOkClicked(object sender, EventArgs e)
        {
            string getXCenter = MyXCenterGridControl.GetXCenterAllData();
            // The allocation is stored only when a line is selected, as in the opening handler.
            if (_viewModel.MyItemSelected != null)
                _viewModel.MyItemSelected.GetXCenter = getXCenter;
            ShowInvoicePart(1);
        }
        /// <summary>
        /// Same setup as OnXCenterClicked, but the starting text comes from the tapped serial row,
        /// or "" when no row is tapped. The editor opens on part 8.
        /// </summary>
        private void OnSerialXCenterClicked(object sender, EventArgs e)
        {         
            int GetMid = 0;
            string GetXCenter = "";
            if (_viewModel.MyItemSelected != null)
            {
                GetMid = _viewModel.MyItemSelected.GetMID;
                GetXCenter = _viewModel.MySerialItemSelected?.GetXCenter ?? "";
            }

            string XCList = (from i in clsCommon.ItemList
                             where i.Id == GetMid
                             select i.XCenterList).FirstOrDefault();

            MySerialXCenterGridControl.GetMid = GetMid;
            MySerialXCenterGridControl.JsonsText = GetXCenter;
            MySerialXCenterGridControl.XCentList = XCList;
            MySerialXCenterGridControl.RefreshXCenterData();
            ShowInvoicePart(8);
        }
        /// <summary>
        /// Closing the serial XCenter editor returns to the serial panel without saving.
        /// </summary>
        private void OnSerialXCenterClose(object sender, EventArgs e)
        {
            ShowInvoicePart(6);
        }
        /// <summary>
        /// Stores the editor data on the tapped serial row, if there is one, then returns to the
        /// serial panel. The row's new value goes into SerialJSON when OnSerialOkClicked serializes
        /// the checked rows.
        /// </summary>
        private void OnSerialXCenterOkClicked(object sender, EventArgs e)
        {
            if (_viewModel.MySerialItemSelected != null)
            {
                string getXCenter = MySerialXCenterGridControl.GetXCenterAllData();
                _viewModel.MySerialItemSelected.GetXCenter = getXCenter;
            }
            ShowInvoicePart(6);
        }

        /// <summary>
        /// Only rebinds the line grid when the button carries a VisMobileItem; the item itself is
        /// not changed here.
        /// </summary>
        private void OnAddItemToCartClicked(object sender, EventArgs e)
        {
            try
            {
                if (((Button)sender).CommandParameter is not VisMobileItem selectedItem) return;

                MyGridControl.ItemsSource = null;
                MyGridControl.ItemsSource = _viewModel.UserGridList;
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Lowers the list price by 0.1, stopping at PriceDn. With price 5.05 and PriceDn 5, 4.95
        /// would be below the floor, so the price is set to 5. Nothing changes when the page is
        /// read-only.
        /// </summary>
        private void OnListDecrementClicked(object sender, EventArgs e)
        {
            if (IsRead) return;

            try
            {
                if (((Button)sender).CommandParameter is not VisMobileItem selectedItem)
                    return;

                if (selectedItem.ListPrice - 0.1 >= selectedItem.PriceDn)
                {
                    selectedItem.ListPrice -= 0.1;
                }
                else
                {
                    selectedItem.ListPrice = selectedItem.PriceDn;
                }

                // The clamped price is passed on to HandleSliderValueChanged, which assigns it to
                // the same item again.
                HandleSliderValueChanged(selectedItem.ListPrice, selectedItem);
            }
            catch (Exception ) { }
        }
        private void HandleSliderValueChanged(double newValue, VisMobileItem item)
        {
            item.ListPrice = newValue;
        }

        /// <summary>
        /// Raises the list price by 0.1, capped at PriceUp. With price 9.95 and PriceUp 10, 10.05
        /// is over the cap, so the price becomes 10.
        /// </summary>
        private void OnListIncrementClicked(object sender, EventArgs e)
        {
            if (IsRead) return;

            try
            {
                if (((Button)sender).CommandParameter is not VisMobileItem selectedItem)
                    return;

                if (selectedItem.ListPrice + 0.1 <= selectedItem.PriceUp)
                {
                    selectedItem.ListPrice += 0.1;
                }
                else
                {
                    selectedItem.ListPrice = selectedItem.PriceUp;
                }

                HandleSliderValueChanged(selectedItem.ListPrice, selectedItem);
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Keeps a price stepper within its item's PriceDn to PriceUp range by putting the old
        /// value back when a step goes past a bound in that direction. Writing Value raises this
        /// event again in the opposite direction, and that second call passes both checks as long
        /// as the old value was in range.
        /// </summary>
        private void ListPrzSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (IsRead) return;
            try
            {
                if (sender is not Stepper slider)
                    return;

                if (slider.BindingContext is not VisMobileItem selectedItem)
                    return;

                var oldValue = e.OldValue;
                var newValue = e.NewValue;

                // The direction test means a value already outside the range can still move back
                // toward it: only moves that go further past a bound are undone.
                if (oldValue > newValue && e.NewValue < selectedItem.PriceDn)
                {
                    slider.Value = e.OldValue;
                }
                if (newValue > oldValue && e.NewValue > selectedItem.PriceUp)
                {
                    slider.Value = e.OldValue;
                }
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Same range guard as ListPrzSlider_ValueChanged, but it also runs when the page is
        /// read-only.
        /// </summary>
        private void ListPrzSlider_ValueChanged2(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (sender is not Stepper slider)
                    return;

                if (slider.BindingContext is not VisMobileItem selectedItem)
                    return;

                var oldValue = e.OldValue;
                var newValue = e.NewValue;

                if (oldValue > newValue && e.NewValue < selectedItem.PriceDn)
                {
                    slider.Value = e.OldValue;
                }
                if (newValue > oldValue && e.NewValue > selectedItem.PriceUp)
                {
                    slider.Value = e.OldValue;
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Expands only the chosen item in ItemsWithImagesList and collapses the rest, using
        /// reference equality. It then makes the item's first unit the current unit, if it has any
        /// units.
        /// </summary>
        private void itemListGrid_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem is VisMobileItem selectedItem)
                {
                    foreach (var item in clsCommon.ItemsWithImagesList)
                    {
                        item.IsExpanded = item == selectedItem;
                    }

                    if (selectedItem.UnitList != null && selectedItem.UnitList.Any())
                    {
                        selectedItem.lstItemUnitsPOSData = selectedItem.UnitList.First();
                    }
                }
            }
            catch (Exception ) { }
        }

        private void LoadItemListSelectedData(VisMobileItem _item)
        {
        }



    }
}

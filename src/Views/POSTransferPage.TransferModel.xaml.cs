/*
 * Turns the transfer page's state into a material-transfer record and handles the page's events.
 * GetTransferModel reads the two user pickers, the view model's header (invProp) and its grid
 * lines (UserGridList), and packs them into a clsMatTransferInfo with one detail row per real
 * item. SaveTransferDataAsync or UpdateTransferDataAsync then passes that record to appService.
 * OnTransferChanged sets the page and view-model edit flags and loads an existing transfer, so
 * GetTransferModel keeps that transfer's GUID instead of making a new one. The other handlers
 * spread the discount over the lines, step the two slider scores, select entry text and record a
 * visit with the device location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanreTor.ViewModels;
using lanreTor.Models;
using lanreTor.Services;
using ZXing.Net.Mobile.Forms;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Globalization;
using Newtonsoft.Json;

namespace lanreTor.Views
{
    public partial class POSTransferPage : ContentPage
    {
        /// <summary>
        /// Any exception, such as a null picker selection or a currency list with no entry for the
        /// chosen CID, shows an alert and returns the partly filled record rather than null, so
        /// callers always get an object.
        /// </summary>
        private clsMatTransferInfo GetTransferModel()
        {            
            int vType=31; int j = 0;
            string foNote = "";
            string foNote1 = "";


            string foDate = "";
            string foDoc = "";
            int cid = 0;
            string footer = "";
            double CValue = 0;
            int BranchID1 = 0;
            int BranchID2 = 0;

            clsMatTransferInfo inv = new clsMatTransferInfo();
            try
            {                 
                int Num = 0;

                VisLookupUser fu = (VisLookupUser)MyUsers1List.SelectedItem;
                VisLookupUser tu = (VisLookupUser)MyUsers2List.SelectedItem;

                int MaT = _viewModel.UserGridList.Count;
                double MyQty = _viewModel.UserGridList.Sum(m=>m.GetQuant);

                foNote = _viewModel.invProp.ENa + " " + MyNumber.Text;

                foNote = (clsModule.Sty_Ar ? "فاتورة مبيعات " : "Sale invoice ") + MyNumber.Text;
               
                // A header with no currency falls back to CID 1. The lookup below then needs a
                // currency with that ID, or First throws and the catch path runs.
                if (_viewModel.invProp.CID==0)
                {
                    _viewModel.invProp.CID = 1;
                }

                var C = clsCommon.CurrencyList.First(c => c.CID == _viewModel.invProp.CID);               
                cid = _viewModel.invProp.CID;
                footer = MyNumber.Text;

                double MainValue = 0;
                // MainValue is the price of the currency flagged IsMain. It becomes 1 when there
                // is no such currency or its price is zero or negative, so the division below
                // cannot divide by zero.
                if (clsCommon.CurrencyList!=null)
                {
                    VisCurrencyInfo curMain = clsCommon.CurrencyList.Where(x => x.IsMain == 1).FirstOrDefault();
                    if (curMain != null)
                    {
                        MainValue = curMain.Price;
                    }
                }

                if (MainValue<=0)
                {
                    MainValue=1;
                }

                double TotalQty = 0;
                int qqt;
                // TotDelivery is the plain sum of QtyDelivery over every grid line, including
                // lines that are later left out of the detail list because their MID is not
                // positive.
                for (qqt = 0; qqt < _viewModel.UserGridList.Count; qqt++)
                {
                    TotalQty += _viewModel.UserGridList[qqt].QtyDelivery;
                }

                double SumT = _viewModel.GetMyTotal;

                CValue = clsDbase.ToDouble(C.Price);
                var mys = clsDbase.ToDouble(C.Price / MainValue);

                // A missing or non-positive currency price is stored as a rate of 1. For example,
                // a price of 0 gives GetCValue 1.
                if (CValue <= 0)
                {
                    CValue = 1;
                }

               
                foDoc = _viewModel.invProp.Book;
                footer = MyNumber.Text;
                foNote1 = clsModule.Sty_Ar ? _viewModel.invProp.ANa : _viewModel.invProp.ENa;                
                foNote = _viewModel.invProp.ENa + " " + MyNumber.Text;
                foNote = (clsModule.Sty_Ar ? "مناقلة مواد" : "Transfer ") + MyNumber.Text;


                // An empty number box gives 0; any other text goes through clsDbase.ToInt32.
                Num = string.IsNullOrEmpty(MyNumber.Text) ? 0 : clsDbase.ToInt32(MyNumber.Text);
                foDate = Convert.ToDateTime(MyDate.Date).ToShortDateString();

                // A picked user with a positive Id gives its BranchID; an Id of 0 or less stores
                // branch 0. The same rule applies to the receiving user below.
                if (fu.Id>0)
                {
                    BranchID1 = fu.BranchID;
                }
                else
                {
                    BranchID1 = 0;
                }

                if (tu.Id > 0)
                {
                    BranchID2 = tu.BranchID;
                }
                else
                {
                    BranchID2 = 0;
                }


                // A new transfer gets a fresh brace-formatted GUID and the app version. When
                // editing, both keep the values loaded by ReadTransferData, which
                // OnTransferChanged calls before it sets GetEdit.
                if (!GetEdit)
                {
                    inv.GetGUID = Guid.NewGuid().ToString("B");
                    inv.MyVersion = AppInfo.VersionString;
                }
              
                inv.GetRNo = footer;
                inv.howBill = j;
                inv.GetRDate = System.Convert.ToDateTime(foDate);
                // The current time is turned into a short time string and parsed back with the
                // current culture. This keeps the time as the short format shows it, usually hours
                // and minutes, on today's date.
                inv.GetITime = DateTime.Parse(DateTime.Now.ToShortTimeString(), CultureInfo.CurrentCulture);
                inv.GetRDoc = foNote1;

                inv.GetCID = cid;
                inv.GetBook = foDoc;
                // Both counts use the full grid size, so lines skipped below for a non-positive
                // MID are still counted.
                inv.GetMatTotal = _viewModel.UserGridList.Count;
                inv.GetMatCnt = MaT;
                inv.GetPayment = 0;
                inv.GetAIDNum = GetAccRecID;
                inv.GetAIDdebt = GetAccDebt;
                inv.GetAIDcredit = GetAccCredit;
                inv.GetTotal = SumT;
                inv.TotDelivery = TotalQty;
                inv.GetLtotal = 0;
                inv.GetMtotal= 0;

                inv.GetOrderID = OrderID;
                inv.GetProjID1 = 0;
                inv.GetProjID2 = 0;
                inv.GetMyNum = Num;
                inv.GetLic = 0;
                inv.GetNote = foNote;
                inv.GetTag ="";
                inv.GetCValue = CValue;
                inv.GetIID = 0;
                inv.GetWid = _viewModel.invProp.WID;

                inv.GetWithEntry = 1;                              
                inv.GetIsPending = chkPending ? 1 : 0;
                inv.GetPropID = GetPropId;
                inv.GetOpt1 = PropOpt;
                inv.GetBranchID1 = BranchID1;
                inv.GetBranchID2 = BranchID2;
                inv.GetFUserID = fu.Id;
                inv.GetTUserID = tu.Id;
                inv.GetDState = 1;
                inv.GetDrem = "";                
                inv.GetItype = vType;
                inv.XCenter = "";
                inv.GetSessionID = clsModule.GetSessionId;

                List<clsMatTransferDetailsInfo> matList = new List<clsMatTransferDetailsInfo>();
                clsMatTransferDetailsInfo li;
                int ord = 1;

                // Only lines with MID > 0 become detail rows. GetOrd numbers the kept rows one
                // after another from 1; for example, MIDs 5, 0 and 7 give rows with order 1 and 2.
                foreach (VisMatMoves m in _viewModel.UserGridList)
                {
                    if (m.GetMID > 0)
                    {
                        li = new clsMatTransferDetailsInfo();
                        li.GetTag = "";
                        li.GetProjID2 = 0;
                        li.GetProjID1 = 0;
                        li.GetVidOut = 0;
                        li.GetVidIn = 0;
                        li.GetMID = m.GetMID;
                        // Each row keeps its own source (GetWIDout) and destination (GetWID)
                        // warehouses, while the in-transit warehouse comes from the page-wide
                        // PropWIDWay.
                        li.GetWidOut = m.GetWIDout;
                        li.GetWidIn = m.GetWID;
                        li.GetWidWay = PropWIDWay;
                        li.GetLic = 0;
                        li.GetNote = m.GetNote;
                        li.GetOrd = ord;
                        li.GetRID = 0;
                        li.GetMPrice = 0;
                        li.GetLPrice = 0;
                        li.GetPrice = m.GetPrice;
                        li.GetQuant = m.GetQuant;
                        li.GetTtid = 0;
                        li.GetWeight = m.GetWeight;
                        li.GetWeightPrice = m.GetWeightPrice;
                        li.GetOpt1 = m.GetOpt1;
                        li.GetOpt2 = m.GetOpt2;
                        li.GetUID = m.GetUID;
                        li.GetUnit = m.GetUnit;
                        li.GetCu = m.GetCu;
                        li.GetSupID = m.GetSupID;
                        li.GetLength = m.GetLength;
                        li.GetWidth = m.GetWidth;
                        li.GetHeight = m.GetHeight;
                        li.GetANa = "";
                        li.GetENa = "";
                        li.GetCode = "";
                        li.GetNum = "";
                        li.GetUANa = "";
                        li.GetUENa = "";
                        li.GetLoc = m.GetLoc;
                        li.GetOOid = m.GetOrderOrd;
                        li.GetExpDate = m.GetExpDate;
                        li.GetSubCode = m.GetSubCode;
                        li.GetSubCodeID = m.GetSupID;
                        li.QtyDelivery = m.QtyDelivery;
                        li.GetXCenter = "";
                        // Each detail row gets a new line GUID every time the model is built,
                        // including when an existing transfer is edited.
                        li.LnGuid = Guid.NewGuid().ToString();
                        li.SerialJSON = "";
                        li.GetItype = vType;

                        matList.Add(li);
                        ord++;
                    }
                }

                inv.GetMats_LS = matList;
                // No serials are sent; the list is set empty rather than left unset.
                inv.GetMatSerials = new List<clsMatSerial>();

                return inv;
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Error saving", ex.Message, "Ok");

                return inv;
            }
        }

        /// <summary>
        /// Returns the 1-based index of the first grid line whose requested quantity, in base
        /// units, exceeds what the service reports as still available against Ret_Inv. It returns 0
        /// when every line passes, and also when any call throws, because the exception is
        /// swallowed.
        /// </summary>
        private async Task<int> CheckInvReturnQty(VisInvoiceInfo Info, int Ret_Inv)
        {
            int Mid = 0;
            double lQty = 0;
            double nQty = 0;

            int QtyLn = 0;
            try
            {
                for (int I = 0; I < _viewModel.UserGridList.Count; I++)
                {
                    Mid = _viewModel.UserGridList[I].GetMID;
                    // The requested quantity is quantity times the unit factor, rounded to 3
                    // places. For example, 4 units with factor 3 give 12.
                    nQty = Math.Round((_viewModel.UserGridList[I].GetQuant * _viewModel.UserGridList[I].GetCu), 3);
                    lQty = await appService.GetInvQtyDate(Ret_Inv, Mid, Info.GetIType);

                    lQty = Math.Round(lQty, 3);

                    // When an existing invoice is being changed, only the increase over its stored
                    // quantity is checked. In the example, 12 requested against 5 already on the
                    // invoice leaves 7.
                    if (Info.GetIID > 0)
                    {
                        double oldQty = nQty;
                        double oldInvQty = await appService.GetOldInvQtyDate(Info.GetIID, Mid, Info.GetIType);
                        nQty = oldQty - oldInvQty;
                    }

                    // An available quantity of exactly -1 from the service marks the line as
                    // failing at once, before any comparison.
                    if (lQty == -1)
                    {
                        QtyLn = I + 1;
                        break;
                    }

                    // For example, 10 available against 12 requested gives -2, so this line's
                    // number is returned. Against the 7 left after the edit adjustment it passes.
                    if ((lQty - nQty) < 0)
                    {
                        QtyLn = I + 1;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return QtyLn;
        }

        /// <summary>
        /// Returns the service's result unchanged, or 0 when the call throws, so callers must treat
        /// 0 as failure.
        /// </summary>
        public async Task<int> SaveTransferDataAsync(clsMatTransferInfo inv)
        {
            try
            {
                return await appService.AddTransferAsync(inv);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same contract as SaveTransferDataAsync: the service result, or 0 on any exception.
        /// </summary>
        public async Task<int> UpdateTransferDataAsync(clsMatTransferInfo inv)
        {
            try
            {
                return await appService.EditTransferAsync(inv);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// The page's number box is overwritten with the next visit number, so after this runs
        /// MyNumber.Text no longer holds the document number.
        /// </summary>
        async Task visitSave_Clicked(string invNum, int aid)
        {
            VisVisitDataInfo vis = new VisVisitDataInfo();
            try
            {
                var position = await _blueToothService.GetLocationAsync();
                var latitude = position.Item1;
                var longitude = position.Item2;


                MyNumber.Text = (await appService.GetMaxNumVisit("1")).ToString();
                vis.Number = MyNumber.Text;
                vis.Did = clsModule.GetUID;
                vis.Aid = aid;
                vis.BranchID = 0;
                // The location is stored as longitude first, then latitude, joined by a tilde.
                vis.Location = longitude.ToString() + "~" + latitude.ToString();

                string addText = clsCommon.IsArabic ? "زيارة تتضمن فاتورة مرتجع مبيع رقم: " + invNum : "Visit includes sales return invoice number: " + invNum;
                vis.Note = addText;
                vis.State = 3;
                vis.VDate = MyDate.Date;
                vis.VTime = MyTime.Time.ToString();
                vis.GetSessionID = clsModule.GetSessionId;
                // The BranchID of 0 set above is replaced here by the header's branch.
                vis.BranchID = _viewModel.invProp.BranchID;
                vis.DelegateID = clsModule.PropDelegateID;

                // A zero result from SaveVisitData is turned into an exception so it reaches the
                // same alert as a thrown error.
                if (await SaveVisitData(vis) == 0)
                    throw new Exception("Visit was not saved.");
               
            }
            catch (Exception ex)
            {
                // Before the message is shown, certain substrings are replaced with generic
                // labels.
                string text = ex.Message.Replace("203.0.113.10,1803", "Server 3")
                              .Replace("<db-user>", "User")
                              .Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", text, "Ok");
            }
        }

        //save visit data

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

        /// <summary>
        /// Only the header warehouse is checked: a WID of zero or less shows an alert and fails.
        /// The alert is not awaited, so the result comes back at once.
        /// </summary>
        private bool CheckInvoiceInfo()
        {
            bool isCheckPass = true;

            if (_viewModel.invProp.WID <=0)
            {                
                isCheckPass = false;
                Application.Current.MainPage.DisplayAlert("Error saving:", clsCommon.IsArabic ? "المستودع غير محدد ؟" : "Warehouse not selected ?", "Ok");
                return isCheckPass;                
            }            
            return isCheckPass;
        }

        public async Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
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

        void OnInvListClicked(object sender, EventArgs e)
        {           
            // The item list is sized to 190 units less than the invoice grid's requested height.
            InvItemsHi.HeightRequest = InvoiceGrid.HeightRequest - 190;
        }


        void OnPressAddItemsClicked(object sender, EventArgs e)
        {
            _viewModel.OnAddItemListViewClicked();

            if(_viewModel.IsMultiSelected)
            {
                // Clearing ItemsSource first makes the list rebind even though the same ItemList
                // instance is assigned again.
                itemListGrid.ItemsSource = null;
                itemListGrid.ItemsSource = clsCommon.ItemList;
            }
        }


        /// <summary>
        /// Turns the discount amount in MyDiscount into a percentage of the invoice total and
        /// writes it to every line's GetDis2. Then it stores the sender's text as the view model's
        /// discount and recalculates the totals. Parse or update errors are ignored.
        /// </summary>
        private void OnDiscountTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry ent = (Entry)sender;            
            try
            {                
                double vat = 0, DPerc = 0;
                DPerc = clsCommon.ToDouble(MyDiscount.Text);
                // 100 / (total / discount) equals discount × 100 / total. For example, a total of
                // 200 and a discount of 20 give 200 / 20 = 10, and 100 / 10 = 10 percent. A zero
                // total or discount leaves the percentage at 0 and avoids dividing by zero.
                if (_viewModel.invTotal > 0 && DPerc>0)
                {
                    vat = 100 / (_viewModel.invTotal / DPerc);
                }

                foreach (var item in _viewModel.UserGridList)
                {
                    item.GetDis2 = vat;
                }

                _viewModel.ItemsDiscount = clsDbase.ToDouble(ent.Text);
                _viewModel.UpdateItemsSummary();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Lowers the score by 0.1 but never below the slider minimum. For example, 0.05 with a
        /// minimum of 0 becomes 0, not -0.05.
        /// </summary>
        void OnDecrementClicked(object sender, EventArgs e)
        {
            if (_viewModel.PrzScore - 0.1 >= PrzSlider.Minimum)
            {
                _viewModel.PrzScore -= 0.1;
            }
            else
            {
                _viewModel.PrzScore = PrzSlider.Minimum;
            }

        }
        /// <summary>
        /// Raises the score by 0.1, clamped to the slider maximum in the same way.
        /// </summary>
        void OnIncrementClicked(object sender, EventArgs e)
        {
            if (_viewModel.PrzScore + 0.1 <= PrzSlider.Maximum)
            {
                _viewModel.PrzScore += 0.1;
            }
            else
            {
                _viewModel.PrzScore = PrzSlider.Maximum;
            }

        }

        void OnPrzValChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The discount score steps down by 0.1, clamped to DisSlider's minimum.
        /// </summary>
        void OnDisDecrementClicked(object sender, EventArgs e)
        {
            if (_viewModel.DisScore - 0.1 >= DisSlider.Minimum)
            {
                _viewModel.DisScore -= 0.1;
            }
            else
            {
                _viewModel.DisScore = DisSlider.Minimum;
            }

        }
        /// <summary>
        /// The discount score steps up by 0.1, clamped to DisSlider's maximum.
        /// </summary>
        void OnDisIncrementClicked(object sender, EventArgs e)
        {
            if (_viewModel.DisScore + 0.1 <= DisSlider.Maximum)
            {
                _viewModel.DisScore += 0.1;
            }
            else
            {
                _viewModel.DisScore = DisSlider.Maximum;
            }

        }

        void OnDisValChanged(object sender, TextChangedEventArgs e)
        {
        }


        void PrzVal_Focused(object sender, FocusEventArgs e)
        {
            // Display whole text in Entry when focused.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The selection change is queued on the main thread, so it runs after the focus
                // event has been handled.
                labelPrzVal.CursorPosition = 0;
                labelPrzVal.SelectionLength = labelPrzVal.Text == null ? 0 : labelPrzVal.Text.Length;
            });
        }
        void DisVal_Focused(object sender, FocusEventArgs e)
        {
            // Display whole text in Entry when focused.
            Device.BeginInvokeOnMainThread(() =>
            {
                labelDisVal.CursorPosition = 0;
                labelDisVal.SelectionLength = labelDisVal.Text == null ? 0 : labelDisVal.Text.Length;
            });
        }

        /// <summary>
        /// This handler does nothing.
        /// </summary>
        async void OnInvoiceChanged(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Loads the picked transfer for editing and locks both user pickers to the stored sender
        /// and to the current user. A SelectedIndex of -1 means nothing is picked, so the handler
        /// stops. Both pickers are re-enabled first, so a transfer without a GUID leaves them free.
        /// </summary>
        async void OnTransferChanged(object sender, EventArgs e)
        {
            if (MyTransferList.SelectedIndex == -1)
            {
                return;
            }
            _viewModel.TransListSelected = (UserTasksItem)MyTransferList.SelectedItem;
            
            MyUsers1List.IsEnabled = true;
            MyUsers2List.IsEnabled = true;
            if (_viewModel.TransListSelected!=null)
            {
                Guid guid = Guid.Empty;
                if (!string.IsNullOrEmpty(_viewModel.TransListSelected.iGuid))
                {
                    // Guid.Parse throws on text that is not a GUID. The edit flags are set on both
                    // the page and the view model, because GetTransferModel reads the page's
                    // GetEdit.
                    guid = Guid.Parse(_viewModel.TransListSelected.iGuid);
                    GetEdit = true; GetID = _viewModel.TransListSelected.Id;
                    _viewModel.GetEdit = true;_viewModel.GetID= _viewModel.TransListSelected.Id;
                    _viewModel.InvGuid = guid;
                    ReadTransferData(guid);

                    // The index in clsCommon.UsersList is used as the picker index, so the picker
                    // must list the users in the same order. PropToUser is read only after
                    // ReadTransferData has returned.
                    for (int i = 0; i < clsCommon.UsersList.Count; i++)
                    {
                        if (clsCommon.UsersList[i].Id == PropToUser)
                        {
                            MyUsers1List.SelectedIndex = i;
                            MyUsers1List.IsEnabled = false;
                            break;
                        }
                    }
                    // The receiving picker is locked to the signed-in user only when the loaded
                    // transfer has a positive PropToUser.
                    if (PropToUser > 0)
                    {
                        for (int i = 0; i < clsCommon.UsersList.Count; i++)
                        {
                            if (clsCommon.UsersList[i].Id == clsModule.GetUID)
                            {
                                MyUsers2List.SelectedIndex = i;
                                MyUsers2List.IsEnabled = false;
                                break;
                            }
                        }
                    }                    

                }
            }
        }
    }
}

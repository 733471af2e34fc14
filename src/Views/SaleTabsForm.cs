/*
 * Validates and saves a sale invoice built from the page's controls and its view model. The save
 * button handler awaits SaveInvoiceData, which checks the edit flag, stock, customer, credit limit
 * and accounts before it builds a VisInvoiceInfo header. It also builds one VisMatMoves row per
 * grid line that has a material. The header and rows are handed to SaveInvoiceDataAsync. After a
 * successful save it records a visit, optionally prints one or two copies, and resets the page for
 * a new invoice with a fresh number. Every early exit hides the loading dialog first, and the
 * catch block re-enables the save button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Sockets;
using ZXing.Net.Mobile;
using ZXing.Net.Mobile.Forms;
using ZXing.Common;
using lanreTor.Models;

namespace lanreTor.Views
{
    public partial class SaleTabsForm : ContentPage
    {
        /// <summary>
        /// The save button (posBTN7): runs the invoice save, which disables and re-enables the button
        /// itself.
        /// </summary>
        private async void OnSaveCommand(object sender, EventArgs e)
        {
            await SaveInvoiceData();
        }

        /// <summary>
        /// Each validation failure hides the loading dialog, shows a bilingual message and returns
        /// before the save button is disabled. Only the actual save call runs with posBTN7
        /// disabled. The invoice id is requested before the invoice number, and both come from
        /// clsCommon.appService.
        /// </summary>
        async Task SaveInvoiceData()
        {
            
            VisInvoiceInfo Info = new VisInvoiceInfo();
            VisMatMoves e = new VisMatMoves();
            List<VisMatMoves> mats_ls = new List<VisMatMoves>();

            // Holds the invoice id from NextInvoiceId. It becomes the header IID and is copied
            // into every line, tying the rows to the header.
            int g = (Int32)0;

            // Payment kind: 1 cash, 2 credit, 3 bank. It is set from the radio buttons below and
            // copied into each line's GetMatKind.
            int Howbill = 1;

            string Rm = "";

            Double Cv = 0;

            System.Int32 MyNum = 0;

            System.Int32 ProjID = 0;

            String Due = "";

            // Account id looked up by the code "acc181". It is used as a line's account when no
            // customer is selected.
            int AidCash = 0;
            var str = "";
            string custName = "";
            double g4 = 0;
            double s = 0;
            Double fp = 0;

            // Price of the main currency. It starts at 1 so that dividing by it stays defined when
            // no main currency is found.
            double cMainValue = 1;

            // Account id looked up by the code "acc412". It is used as the credit account when the
            // invoice properties give 0 for AIDsale.
            int AidSale = 0;

            VisMobileCustomer _cust = null;

            try
            {
               
                iMyNumber = MyNumber.Text+" :: "+MyToken.Text;
                iMyDate = MyDate.Date.ToShortDateString();
                iMyTime = MyTime.Time.ToString();
                iMyAmount = MyAmount.Text;
                iAgentInfo = _viewModel.CustomerSelected;
                iMyRowDis = MyRowDis.Text;
                iMyDiscount = MyDiscount.Text;
                iMyTax = MyTax.Text;
                iMyNote = "";

                await Task.Delay(400);

                UserDialogs.Instance.ShowLoading("Please wait... Saving");

                // When the page is in edit mode, this method saves nothing and returns without a
                // message.
                if (GetEdit)
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                if (!CheckInvoiceInfo())
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }


                // The stock check runs only when SaleZeroBal is set. It stops at the first line
                // whose quantity exceeds its stock balance and reports that line's 1-based
                // position. For example, quantity 5 against a balance of 3 on the second row gives
                // "Line[2]".
                if( SaleZeroBal == true )
                {
                    for (int idd = 0; idd < _viewModel.UserGridList.Count; idd++)
                    {
                        if (_viewModel.UserGridList[idd].GetQuant > _viewModel.UserGridList[idd].GetMatBalance)
                        {
                            UserDialogs.Instance.HideLoading();
                            str = clsCommon.IsArabic ? "الكمية أكبر من رصيد المخزون !" : "Quantity is larger than stock !";
                            str = str + string.Format(" Line[{0}]", (idd + 1 ));
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", str, "Ok");
                            return;
                        }
                    }
                }

               

                // A credit sale (HowBillProp 2) needs a chosen customer. The same test is repeated
                // below for the InvOnCreate radio button.
                if (HowBillProp == 2 & MyCustomerList.SelectedIndex == -1)
                {
                    UserDialogs.Instance.HideLoading();
                    str = clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", str, "Ok");
                    return;
                }


                // The debt limit is enforced only for a cached customer whose MaxCredit is above
                // zero. The invoice amount from MyAmount is compared with the customer's
                // ReMaining. For example, with 500 remaining, an amount of 600 is refused and 500
                // is accepted.
                if (clsCommon.CurrentCustomerInfo != null)
                {
                    if (clsCommon.CurrentCustomerInfo.MaxCredit > 0)
                    {
                        var GT = clsDbase.ToDouble(MyAmount.Text);
                        var dis = clsDbase.ToDouble(MyRowDis.Text);
                        var dis2 = clsDbase.ToDouble(MyDiscount.Text);
                        double rem = 0;
                        rem = clsCommon.CurrentCustomerInfo.ReMaining;

                        if (GT > rem)
                        {
                            UserDialogs.Instance.HideLoading();
                            str = clsCommon.IsArabic ? "تجاوز حد الدين ؟" : "Exceeding the debt limit ?";
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", str, "Ok");
                            return;
                        }
                    }
                }
                var db3 = new VisAccountDef();
                if (clsCommon.AccountDefList != null)
                {
                    // FirstOrDefault leaves AidCash at 0 when no definition has this code, and the
                    // same applies to the next two lookups.
                    db3 = clsCommon.AccountDefList.Where(x => x.ANa == "acc181").FirstOrDefault();
                    if (db3 != null)
                    {
                        AidCash = db3.Aid;
                    }

                   VisAccountDef db2 = clsCommon.AccountDefList.Where(x => x.ANa == "acc412").FirstOrDefault();
                    if (db2 != null)
                    {
                        AidSale = db2.Aid;
                    }
                    var db5 = new VisAccountDef();
                    db5 = clsCommon.AccountDefList.Where(x => x.ANa == "acc504").FirstOrDefault();
                    if (db5 != null)
                    {
                        // fp takes this account id here, but inside the line loop fp is reassigned
                        // to each line's unit factor.
                        fp = db5.Aid;
                    }

                }
               
                if (clsCommon.CurrencyList != null)
                {
                    // The currency flagged IsMain supplies cMainValue. A missing main currency
                    // keeps the default of 1, and a non-positive price is reset to 1 just below.
                    var db10 = clsCommon.CurrencyList.Where(x => x.IsMain == 1).FirstOrDefault();
                    if (db10 != null)
                    {
                        cMainValue = db10.Price;
                    }
                }

                if (cMainValue <= 0)
                {
                    cMainValue = 1;
                }

                Double Tot;
                // The invoice total comes from the view model, not from the amount text box.
                // MyAmount is read separately for the net total and the credit-limit check.
                Tot = _viewModel.GetMyTotal;
                // With no line added yet the grid is still null; the details check below refuses it.
                _viewModel.UserGridList = _viewModel.UserGridList ?? new System.Collections.ObjectModel.ObservableCollection<VisMatMoves>();
                int Cnt = _viewModel.UserGridList.Count;
                Double MTot;
                // MTot is the sum of the raw grid quantities, before any unit factor is applied.
                MTot = _viewModel.UserGridList.Sum(m => m.GetQuant);


                Rm = ( clsModule.Sty_Ar ? "فاتورة مبيعات " : "Sale invoice ") + MyNumber.Text;

                // First throws InvalidOperationException when no currency matches the invoice's
                // CID. The catch block below reports that as a save error.
                var _Currency = clsCommon.CurrencyList.Where(c => c.CID == _viewModel.invProp.CID).First();
                String Num = MyNumber.Text;

                // Cv is the invoice currency's own price, and Cv_Main is that price divided by the
                // main currency's price. For example, a price of 3.75 with a main price of 1 gives
                // Cv 3.75 and Cv_Main 3.75. A total of 100 is then stored as 375 in the local and
                // main totals.
                Cv = clsDbase.ToDouble(_Currency.Price);
                double Cv_Main = clsDbase.ToDouble(_Currency.Price / cMainValue);

                // Cv is floored at 1 only after Cv_Main has been computed, so a currency price of
                // 0 gives Cv 1 but Cv_Main 0.
                if (Cv <= 0)
                {
                    Cv = 1;
                }


                // Due is today's date in MM/dd/yyyy. Assigning it to GetDueDate further down
                // replaces the invoice-date value set a few lines later.
                Due = DateTime.Now.ToString("MM/dd/yyyy");
                Info.GetPubNum = 0;

                // Bit 24 of Opt1 (16777216) gives PropAccDC 1, and bit 25 (33554432) gives 2. It
                // is 0 when neither is set. When both bits are set, the first test wins and the
                // result is 1.
                if (Convert.ToBoolean(_viewModel.invProp.Opt1 & Convert.ToInt64(Math.Pow(2, 24))))
                {
                    PropAccDC = 1;
                }
                else if (Convert.ToBoolean(_viewModel.invProp.Opt1 & Convert.ToInt64(Math.Pow(2, 25))))
                {
                    PropAccDC = 2;
                }
                else
                {
                    PropAccDC = 0;
                }

                int IsPending = 0;
                // Bit 24 of Opt7 marks the invoice as pending.
                if (Convert.ToBoolean(_viewModel.invProp.Opt7 & Convert.ToInt64(Math.Pow(2, 24))))
                {
                    IsPending = 1;
                }
                int tUser = _viewModel.invProp.ToUser;

                 // A new invoice id is fetched on every save attempt that passes the checks above.
                 // The GUID set next gives the header and its lines a shared identity.
                 g = await clsCommon.appService.NextInvoiceId();

                Info.GetGUID = Guid.NewGuid();
                Info.GetInvCv_Main = Cv_Main;
                Info.GetIID = g;
                Info.GetNumOrder = "";
                Info.GetLocOrder = "";
                Info.GetDateOrder = "";
                Info.GetCSName = "";
                Info.GetPropAccDC = PropAccDC;
                Info.GetINum = MyNumber.Text;
                Info.GetIDate = MyDate.Date;
                Info.GetDueDate = MyDate.Date.ToString("MM/dd/yyyy");
                Info.GetIDoc = clsModule.Sty_Ar ? _viewModel.invProp.ANa : _viewModel.invProp.ENa;
                Info.GetIType = GetTp;
                Info.GetCID = _viewModel.invProp.CID;
                Info.GetBook = _viewModel.invProp.Book;

                // The radio buttons are tested in order: cash, credit (InvOnCreate), then bank. If
                // none is checked, the invoice falls back to cash.
                if (InvOnCash.IsChecked)
                {
                    Howbill = 1;
                    Info.GetHowBill = 1;
                }
                else if (InvOnCreate.IsChecked)
                {
                    Info.GetHowBill = 2;
                    Howbill = 2;
                    if (MyCustomerList.SelectedIndex == -1)
                    {
                        UserDialogs.Instance.HideLoading();
                        str = clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?";
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", str, "Ok");
                        return;
                    }
                }
                else if (InvOnBank.IsChecked)
                {
                    Info.GetHowBill = 3;
                    Howbill = 3;
                }
                else
                {
                    Info.GetHowBill = 1;
                    Howbill = 1;
                }

                

                Info.GetMatTotal = MTot;
                Info.GetMatCnt = Cnt;
                Info.GetRate = 0;

                // GetDis starts as the items discount but is replaced after the lines are built by
                // the sum of the two discount text boxes.
                Info.GetDis = _viewModel.ItemsDiscount;
                Info.GetProjId = ProjID;
                Info.GetTotDis = _viewModel.ItemsDiscount;
                Info.GetTotDis2 = 0;
                Info.GetProfit = 0;

                Info.GetFUserID = clsModule.GetUID;
                Info.GetTUserID = tUser;

                Info.GetDState = 0;
                Info.GetDrem = "";
                Info.GetRetInv_ID = 0;
                Info.GetIsPending = IsPending;
                Info.GetOpt = (int)_viewModel.invProp.Opt1;
                Info.GetBranchID = _viewModel.invProp.BranchID;
                Info.GetAccDis = _viewModel.invProp.AIDdis;
                // The credit account is the invoice properties' AIDsale, or the "acc412" account
                // when that is 0. The no-customer branch below sets it back to AIDsale without
                // this fallback.
                Info.GetCredit = _viewModel.invProp.AIDsale == 0 ? AidSale : _viewModel.invProp.AIDsale;
                Info.GetTotal = Tot;

                // The local total converts with Cv and the main total with Cv_Main. Tot is taken
                // as being in the invoice currency.
                Info.GetLTotal = (Tot) * (Cv);
                Info.GetMTotal = (Tot) * (Cv_Main);

                Info.GetSnd = 0;
                Info.GetOrderID = 0;
                Info.GetDRNoteID = 0;
                Info.GetDueDate = Due;

                Info.GetTaxID = _viewModel.invProp.AIDTaxLn;
                Info.GetTaxTotal = clsDbase.ToDouble(MyTax.Text);
                Info.GetTaxLtotal = clsDbase.ToDouble(MyTax.Text) * Cv;
                // The tax total is taken from MyTax.Text as entered. The local and main-currency
                // taxes are converted with Cv and Cv_Main.
                Info.GetTaxMtotal = clsDbase.ToDouble(MyTax.Text) * Cv_Main;
                Info.GetTaxRate = 0;
                Info.GetTax = _viewModel.invProp.AIDTaxLn;

                Info.GetMyNum = MyNum;
                Info.GetLic = 0;
                Info.GetNote = Rm;
                Info.GetTag = "";
                Info.GetCValue = Cv;
                Info.GetInvTaxID = _viewModel.invProp.TaxID;

                // With a customer chosen, a credit sale debits the customer's account; any other
                // payment kind debits the cash box account AIDbox. Without a customer, AIDbox is
                // debited and the payment equals ItemsSummary.
                if (MyCustomerList.SelectedIndex != -1)
                {
                    _cust = (VisMobileCustomer)MyCustomerList.SelectedItem;
                    Info.GetCSAID = _cust.Id;
                    Info.GetCSName = clsCommon.IsArabic ? _cust.NameOther : _cust.NameEnglish;
                    Info.GetCSEmail = _cust.Email;
                    Info.GetCSTaxNum = _cust.TaxIdNumber;

                    if (InvOnCreate.IsChecked) { Info.GetDebt = _cust.Aid; }
                    else { Info.GetDebt = _viewModel.invProp.AIDbox; }

                    Info.GetAccDis = _viewModel.invProp.AIDdis;
                    Info.GetTax = _viewModel.invProp.AIDTaxLn;
                }
                else
                {
                    Info.GetCSAID = 0;
                    Info.GetDebt = _viewModel.invProp.AIDbox;
                    Info.GetCredit = _viewModel.invProp.AIDsale;
                    Info.GetAccDis = _viewModel.invProp.AIDdis;
                    Info.GetTax = _viewModel.invProp.AIDTaxLn;

                    Info.GetPayment = clsDbase.ToDouble(_viewModel.ItemsSummary);

                }
                Info.GetSPwithSalePoint = false;
                Info.GetSName = clsModule.GetUserName;
                if (DelegateIsUser)
                {
                    Info.GetDName = clsModule.GetUserName;
                }
                Info.GetPropID = GetPropId;
                Info.GetUserInvName = clsModule.GetUserName;
                Info.GetBranchID = _viewModel.invProp.BranchID;
                Info.GetNoEntry = 0;
                Info.GetInsuranceID = 0;
                Info.GetInsuranceDis = 0;
                Info.GetInsuranceTXT = "";
                Info.GetInsuranceCompany = "";
                Info.GetAIDVisa = _viewModel.invProp.AIDVisa;
                Info.GetAIDBank = _viewModel.invProp.AIDBank;
                Info.GetLvisa = 0;
                Info.GetLbank = 0;
                Info.GetNetTot = clsDbase.ToDouble(MyAmount.Text);
                Info.GetTotTax = clsDbase.ToDouble(MyTax.Text);
                Info.GetMatAcc1 = _viewModel.invProp.MatAcc1;
                Info.GetMatAcc2 = _viewModel.invProp.MatAcc2;
                Info.GetMatAcc3 = _viewModel.invProp.MatAcc3;
                Info.GetMatAcc4 = _viewModel.invProp.MatAcc4;
                Info.GetMatAcc5 = _viewModel.invProp.MatAcc5;
                Info.GetMatAcc6 = _viewModel.invProp.MatAcc6;

                Info.GetApiCode = "";
                Info.GetApiNumber = "";
                Info.GetSessionID = clsModule.GetSessionId;

                // The VAT address fields come from the view model's CustomerSelected, not from
                // MyCustomerList. An empty identity type is stored as "CRN".
                if (_viewModel.CustomerSelected != null)
                {
                    Info.VatPoBox = clsDbase.ToStringTrim(_viewModel.CustomerSelected.PostalCode);
                    Info.VatBuildNo = clsDbase.ToStringTrim(_viewModel.CustomerSelected.BuildingNumber);
                    Info.VatBuildAddNo = clsDbase.ToStringTrim(_viewModel.CustomerSelected.AddStreetNumber);
                    Info.VatCRN = clsDbase.ToStringTrim(_viewModel.CustomerSelected.IdentityType);
                    if (string.IsNullOrEmpty(Info.VatCRN))
                    {
                        Info.VatCRN = "CRN";
                    }
                    Info.VatStreetName = clsDbase.ToStringTrim(_viewModel.CustomerSelected.StreetName);
                    Info.VatCityName = clsDbase.ToStringTrim(_viewModel.CustomerSelected.CityName);
                    Info.VatDistrictName = clsDbase.ToStringTrim(_viewModel.CustomerSelected.DistrictName);
                    Info.VatIdentityNumber = clsDbase.ToStringTrim(_viewModel.CustomerSelected.IdentityNumber);
                    Info.GetCSTaxNum = clsDbase.ToStringTrim(_viewModel.CustomerSelected.TaxIdNumber);
                    Info.GetCSPhone1 = clsDbase.ToStringTrim(_viewModel.CustomerSelected.Mobile);
                }
                Info.MyVersion = AppInfo.VersionString;

                int Mode = 0;
                int Aid = 0;
                
                // The document type picks the account and mode written into every line. Types 20,
                // 42 and 23 use the credit account with mode 1. Types 21, 22 and 43 use the debit
                // account with mode 10. Any other type leaves both at 0.
                switch (GetTp)
                {
                    case 20:
                    case 42:
                        Aid = Info.GetCredit;
                        Mode = 1;
                        break;
                    case 21:
                        Aid = Info.GetDebt;
                        Mode = 10;
                        break;
                    case 22:
                        Aid = Info.GetDebt;
                        Mode = 10;
                        break;
                    case 43:
                        Aid = Info.GetDebt;
                        Mode = 10;
                        break;
                    case 23:
                        Aid = Info.GetCredit;
                        Mode = 1;
                        break;
                }

                // The number is renumbered by the service from the current text just before
                // saving. Num was captured earlier, so the visit recorded after saving uses the
                // pre-renumbering text.
                MyNumber.Text = await clsCommon.appService.NextInvoiceNumber(_viewModel.invProp.Book, GetTp, GetPropId, MyNumber.Text);

                _viewModel.PayNumber = MyNumber.Text;
                Info.GetINum = MyNumber.Text;
                Info.GetC_Time = DateTime.Now.ToShortTimeString();

                int iiss;

                // Rows whose material id is not positive are skipped. GetOrd still uses the grid
                // position, so with valid rows at positions 1 and 3 the saved orders are 1 and 3.
                for (iiss = 0; iiss < _viewModel.UserGridList.Count; iiss++)
                {
                    if (clsDbase.ToInt32(_viewModel.UserGridList[iiss].GetMID) > 0)
                    {

                        e = new VisMatMoves();
                        e.GetMID = clsDbase.ToInt32(_viewModel.UserGridList[iiss].GetMID);
                        e.GetIID = Info.GetIID;
                        e.GetGUID = Info.GetGUID;
                        e.GetAIDsale = _viewModel.invProp.AIDsale;
                        e.GetMAcc1 = _viewModel.invProp.MatAcc1;
                        e.GetMAcc2 = _viewModel.invProp.MatAcc2;
                        e.GetMAcc3 = _viewModel.invProp.MatAcc3;
                        e.GetMAcc4 = _viewModel.invProp.MatAcc4;
                        e.GetMAcc5 = _viewModel.invProp.MatAcc5;
                        e.GetMAcc6 = _viewModel.invProp.MatAcc6;
                        e.GetOrd = (iiss + 1);
                        e.GetUID = _viewModel.UserGridList[iiss].GetUID;
                        e.GetCh = 0;
                        e.GetCode = _viewModel.UserGridList[iiss].GetCode;

                        e.GetOpt1 = _viewModel.UserGridList[iiss].GetOpt1;
                        e.GetOpt2 = _viewModel.UserGridList[iiss].GetOpt2;

                        e.GetDis = _viewModel.UserGridList[iiss].GetDis;
                        e.GetWeightPrice = 0;
                        e.GetWeight = 0;
                        // The expiry date is the invoice date, stored both as MM/dd/yyyy text and
                        // in the numeric form from MyDateToNum.
                        e.GetExpDate = MyDate.Date.ToString("MM/dd/yyyy");
                        e.GetExpDate2 = clsDbase.MyDateToNum(MyDate.Date.ToString("MM/dd/yyyy"));
                        e.GetCu = _viewModel.UserGridList[iiss].GetCu;
                        e.GetUnit = _viewModel.UserGridList[iiss].GetUnit;
                        e.GetPrice = _viewModel.UserGridList[iiss].GetPrice;
                        // The line price is converted with the same factors as the header totals:
                        // price times Cv for local and price times Cv_Main for main.
                        e.GetLPrice = e.GetPrice * Cv;
                        e.GetMPrice = e.GetPrice * Cv_Main;
                        e.GetNote = _viewModel.UserGridList[iiss].GetNote;

                        g4 = 0;
                        // The stored quantity is the absolute grid quantity times the line's unit
                        // factor GetCu, with a factor of 0 or less treated as 1. For example, a
                        // quantity of -3 with a factor of 12 is saved as 36.
                        s = _viewModel.UserGridList[iiss].GetQuant;
                        s = Math.Abs(s);
                        fp = _viewModel.UserGridList[iiss].GetCu;
                        if (fp <= 0) { fp = 1; }
                        s = s * fp;
                        g4 = g4 * fp;

                        e.GetQuant = s + g4;

                        // A line without its own warehouse uses the invoice's default warehouse.
                        if (_viewModel.UserGridList[iiss].GetWID > 0)
                        {
                            e.GetWID = _viewModel.UserGridList[iiss].GetWID;
                        }
                        else
                        {
                            e.GetWID = _viewModel.invProp.WID;
                        }
                        e.GetRate = _viewModel.UserGridList[iiss].GetRate;

                        e.GetLength = 0;
                        e.GetWidth = 0;
                        e.GetHeight = 0;
                        e.GetVolume = 1;
                        e.GetLread = 0;
                        e.GetCread = 0;

                        e.GetProjId = ProjID;
                        e.GetCPrice = 0;
                        e.GetColorID = 0;
                        e.GetSizeID = 0;
                        // The account chosen here (customer account or cash account) is replaced
                        // further down by the Aid picked from the document type.
                        if (_cust != null)
                        {
                            custName = string.IsNullOrEmpty(_cust.NameEnglish) ? "" : _cust.NameEnglish.Trim();
                            if (custName.Length > 100)
                            {
                                custName = clsDbase.Left(custName, 100);
                            }
                            e.GetAID = _cust.Aid;
                        }
                        else
                        {
                            e.GetAID = AidCash;
                        }

                        e.GetExp1 = 0;
                        e.GetExp2 = 0;
                        e.GetExp3 = 0;
                        e.GetExp4 = 0;
                        e.GetcOpt2 = _viewModel.UserGridList[iiss].GetMatClass;
                        e.GetAddPcent = 0;
                        e.GetAddtot = 0;
                        e.GetDisPcent = 0;
                        e.GetDistot = 0;
                        e.GetProjID1 = 0;
                        e.GetVID = 0;
                        e.GetAcc2 = 0;
                        e.GetVol2 = 0;
                        e.GetPer2 = 0;
                        e.GetAcc3 = 0;
                        e.GetVol3 = 0;
                        e.GetPer3 = 0;
                        e.GetMatGrp = 0;
                        e.GetSalePrice = _viewModel.UserGridList[iiss].GetSalePrice;
                        e.GetMatKind = Howbill;
                        e.GetSupID = 0;
                        e.GetTect = "";
                        e.GetDesPrice = 0;
                        e.GetDesId = 0;
                        e.GetFPrnt = "";
                        e.GetSalePrice2 = 0;
                        e.GetIIgnore = 0;
                        e.GetPropOpt3 = _viewModel.invProp.Opt3;
                        e.GetPropOpt4 = _viewModel.invProp.Opt4;
                        e.GetPropOpt5 = _viewModel.invProp.Opt5;
                        e.GetcAid = 0;
                        e.GetOrderDate = 0;
                        e.GetRDNote = 0;
                        e.GetOrderOrd = 0;
                        e.GetSubCode = "";
                        e.GetPlan = 0;
                        e.GetInvRentFDate = "";
                        e.GetInvRentTDate = "";
                        e.GetMyNum = (Int32)MyNum;

                        e.GetMatAcc = 0;
                        e.GetSubCodeID = 0;
                        e.GetPrice01 = _viewModel.UserGridList[iiss].GetPrice01;
                        e.GetPrice02 = _viewModel.UserGridList[iiss].GetPrice02;
                        e.GetPrice03 = _viewModel.UserGridList[iiss].GetPrice03;

                        e.GetOpt1 = _viewModel.UserGridList[iiss].GetOpt1;
                        e.GetOpt2 = _viewModel.UserGridList[iiss].GetOpt2;

                        e.GetInsurancePer = 0;
                        e.GetBonus = 0;
                        e.GetDisLs2 = 0;
                        e.GetDisLs3 = 0;
                        e.GetPrice04 = _viewModel.UserGridList[iiss].GetSalePrice;
                        e.GetSuppCode = "";
                        // Bit 18 of Opt3 (262144) sets GetAID1 to 1 on every line.
                        if (Convert.ToBoolean(_viewModel.invProp.Opt3 & Convert.ToInt64(Math.Pow(2, 18))))
                        {
                            e.GetAID1 = 1;
                        }
                        else
                        {
                            e.GetAID1 = 0;
                        }
                        e.GetOrderID = 0;
                        e.GetTaxRateLn = _viewModel.UserGridList[iiss].GetTaxRateLn;
                        e.GetDis2 = _viewModel.UserGridList[iiss].GetDis2;
                        e.GetClassTax = _viewModel.UserGridList[iiss].GetClassTax;
                        e.GetMatTax = _viewModel.UserGridList[iiss].GetMatTax;
                        e.GetTermTax = _viewModel.UserGridList[iiss].GetTermTax;
                        e.GetDoc = _viewModel.invProp.ENa;
                        e.GetcOpt2 = _viewModel.UserGridList[iiss].GetMatClass;
                        e.GetTaxTotal = _viewModel.UserGridList[iiss].GetTaxTotal;

                        e.LnGuid = _viewModel.UserGridList[iiss].LnGuid;
                        e.GetAID = Aid;
                        e.GetMode = Mode;
                        e.SerialJSON = _viewModel.UserGridList[iiss].SerialJSON;
                        e.GetXCenter = _viewModel.UserGridList[iiss].GetXCenter;

                        mats_ls.Add(e);

                    }
                }

                Info.Details = mats_ls;

                // An invoice with no rows that have a material is refused before any account
                // checks.
                if (Info.Details.Count == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    var ss = clsCommon.IsArabic ? "التفاصيل غير متوفرة" : "Details not available";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", ss, "Ok");
                    return;

                }

              



                // The discount checked against the discount account is the sum of the invoice
                // discount and the row discount text boxes.
                Info.GetDis = clsDbase.ToDouble(MyDiscount.Text) + clsDbase.ToDouble(MyRowDis.Text);
                Info.GetDelegateID = clsModule.PropDelegateID;
                // Profit is the sum of the grid rows' RowProfit, including rows skipped above, and
                // is floored at 0.
                s = _viewModel.UserGridList.Sum(m => m.RowProfit);
                Info.GetProfit = s < 0 ? 0 : s;

                // The debit and credit accounts must be positive. The discount and tax accounts
                // are required only when there is a discount or tax to post.
                if (Info.GetDebt <= 0)
                {
                    UserDialogs.Instance.HideLoading();
                    str = clsCommon.IsArabic ? "حساب المدين غير محدد !" : "Debit account not defined !";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", str, "Ok");
                    return;
                }
                if (Info.GetCredit <= 0)
                {
                    UserDialogs.Instance.HideLoading();
                    str = clsCommon.IsArabic ? "حساب الدائن غير محدد !" : "Credit account not defined !";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", str, "Ok");
                    return;
                }
                if (Info.GetAccDis <= 0 && Info.GetDis > 0)
                {
                    UserDialogs.Instance.HideLoading();
                    str = clsCommon.IsArabic ? "حساب الخصم غير محدد !" : "Discount account not defined !";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", str, "Ok");
                    return;
                }
                if (Info.GetTax <= 0 && Info.GetTotTax > 0)
                {
                    UserDialogs.Instance.HideLoading();
                    str = clsCommon.IsArabic ? "حساب الضريبة غير محدد !" : "Tax account not defined !";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", str, "Ok");
                    return;
                }
                
                


                UserDialogs.Instance.ShowLoading("Please wait... Saving");

                await Task.Delay(400);

                // The save button stays disabled during the save. It is enabled again once the
                // save returns or after an exception.
                posBTN7.IsEnabled = false;

                // A positive result counts as a successful save. Anything else shows "Invoice not
                // saved" and re-enables the button.
                var xr = await SaveInvoiceDataAsync(Info);

                if (xr > 0)
                {

                    // The saved invoice's GUID and type are kept in page fields before the visit
                    // is recorded. The visit gets account 0 when no customer was chosen.
                    entGetGUID = clsDbase.ToString(Info.GetGUID);
                    entGetTp = Info.GetIType;

                    // The visit names the customer's account when a customer was chosen, and 0
                    // otherwise.
                    await visitSave_Clicked(Num, _cust != null ? _cust.Aid : 0);

                    UserDialogs.Instance.HideLoading();

                    var ok = true;

                    // ok starts true, so without the MsgPrinter prompt printing depends only on
                    // ToPrinter.
                    if (MsgPrinter)
                    {
                        var ss = clsCommon.IsArabic ? "هل تريد طباعة ؟" : "Do you want to print?";
                        ok = await DisplayAlert("Visual", ss, "Yes", "No");
                    }

                    // When ToPrinter is off, bit 4 (value 16) of the stored SLSSettingsOptions
                    // preference turns it on. This method does not turn it off again.
                    if (ToPrinter == false)
                    {
                        if (Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 4))))
                        {
                            ToPrinter = true;
                        }
                    }

                    if (ToPrinter & ok)
                    {
                        await Task.Delay(400);

                        UserDialogs.Instance.ShowLoading("Please wait... Printing");

                        // A second copy is offered only when the first print call returns true.
                        if (await PrintCommand(MyNumber.Text, MyAmount.Text, MyTax.Text, MyDiscount.Text, MyRowDis.Text, 1))
                        {
                            string s2 = clsCommon.IsArabic ? "هل تريد طباعة نسخة ثانية؟" : "Do you want to print a second copy?";
                            var ok2 = await DisplayAlert("Visual", s2, "Yes", "No");
                            if (ok2)
                            {
                                await PrintCommand(MyNumber.Text, MyAmount.Text, MyTax.Text, MyDiscount.Text, MyRowDis.Text, 2);

                            }
                        }
                        UserDialogs.Instance.HideLoading();
                    }

                    GetEdit = false;

                    // After a successful save the page starts a new invoice. Its number is
                    // requested with "1" as the starting text rather than the saved number.
                    _viewModel.OnNewInvoiceCommandClicked();
                    ShowInvoicePart(1);
                    MyNumber.Text = await clsCommon.appService.NextInvoiceNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;


                    // With no cached customer, the customer picker is reset to a "Not selected"
                    // placeholder with account 0.
                    if (clsCommon.CurrentCustomerInfo == null)
                    {
                        _viewModel.CustomerListSelected = new VisAccounts() { Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = "" };
                    }
                    SetHowBill();

                    // The customer's data is loaded only when none is cached and a customer was
                    // chosen on this invoice.
                    if (clsCommon.CurrentCustomerInfo == null && _cust != null && _cust.Aid > 0)
                    {
                        // The customer's data is loaded once after the save so that later invoices
                        // can run the credit-limit check.
                        clsCommon.CurrentCustomerInfo = await clsCommon.appService.LoadCurrentCustomerData(_cust.Aid);

                    }
                    posBTN7.IsEnabled = true;

                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert("Error saving", clsCommon.IsArabic ? "لم يتم حفظ الفاتورة ؟" : "Invoice not saved ?", "Ok");
                    posBTN7.IsEnabled = true;
                }

            }
            catch (Exception y)
            {
                // Before the exception message is shown, some fixed server and credential text in
                // it is replaced with the words "Server 3", "User" and "Pass".
                var ss = y.Message;
                ss = ss.Replace("203.0.113.10,1803", "Server 3").Replace("DB_USER_PLACEHOLDER", "User").Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                UserDialogs.Instance.HideLoading();
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", ss, "Ok");
                posBTN7.IsEnabled = true;
            }
        }

    }

}

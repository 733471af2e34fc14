/*
 * Saves the current point-of-sale invoice after validating it. It checks the grid lines and the
 * customer input, then builds one VisInvoiceInfo header and a VisMatMoves row for each grid line
 * whose material id is positive. It takes values from the on-screen fields, the view model's
 * invProp settings, and the shared account and currency lists in clsCommon, then passes the header
 * to SaveInvoiceDataAsync. On a positive result it logs a visit, may print one or two copies, and
 * resets the page to a fresh invoice with a new number. A loading dialog stays up while it works,
 * and posBTN7 is disabled only around the save call and what follows it.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZXing;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using static lanreTor.clsModule;
using Xamarin.Essentials;
using lanreTor.Models;


namespace lanreTor.Views
{
    public partial class POSPage : ContentPage
    {
        /// <summary>
        /// The save button (posBTN7): runs the invoice save, which disables and re-enables the button
        /// itself.
        /// </summary>
        private async void OnSaveCommand(object sender, EventArgs e)
        {
            // SaveInvoiceData catches every exception raised inside its try block and shows it in
            // an alert, so an error thrown there does not escape this async void handler.
            await SaveInvoiceData();
        }

        /// <summary>
        /// Works through a chain of checks and stops at the first one that fails. Each early exit
        /// hides the loading dialog first. Exits after the GetEdit check and the CheckInvoiceInfo
        /// check also show an Error saving alert.
        /// </summary>
        async Task SaveInvoiceData()
        {
            VisInvoiceInfo Info = new VisInvoiceInfo();
            VisMatMoves oRow = new VisMatMoves();
            List<VisMatMoves> mats_ls = new List<VisMatMoves>();
            int OpID = 15;
            // Howbill holds the payment mode (1 cash, 2 credit, 3 bank) and is copied into every
            // detail row's GetMatKind.
            int Howbill = 1;
            string Rm = "";
            // Qu is reused for each row's converted quantity. Cv is the invoice currency's price,
            // which multiplies the header totals and line prices into local amounts.
            double Qu = 0, Cv = 0;
            // MyNum and ProjID stay 0 and are written unchanged into the header and every row.
            int MyNum = 0;
            int ProjID = 0;
            string Num;
            string Due = "";
            int AidCash = 0;
            string Sname = "";
            double dblSumreqbn = 0;
            // cMainValue is the main currency's price and is used only as the divisor for Cv_Main.
            // Its default of 1 leaves the ratio equal to the raw price when no main currency is
            // found.
            double cMainValue = 1;
            double sum_qu = 0;
            int AidSale = 0;
            VisMobileCustomer _cust = null;
            int Aid = 0;
            int Mode = 0;
            int IsPending = 0;
            int tUser = 0;
            try
            {
                // The screen values are copied into the i-prefixed fields before any check, so
                // those fields reflect this attempt even when the save stops early.
                iMyNumber = MyNumber.Text + " :: " + MyToken.Text;
                iMyDate = MyDate.Date.ToShortDateString();
                iMyTime = MyTime.Time.ToString();
                iMyAmount = MyAmount.Text;
                iAgentInfo = _viewModel.CustomerSelected;
                iMyRowDis = MyRowDis.Text;
                iMyDiscount = MyDiscount.Text;
                iMyTax = MyTax.Text;
                iMyNote = "";
                await Task.Delay(400);
                // Every return path below must call HideLoading before leaving, or this dialog
                // would stay on screen.
                UserDialogs.Instance.ShowLoading("Please wait... Saving");

                // While GetEdit is set the save stops here with no message. GetEdit is cleared to
                // false only after a successful save further down.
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

                // With SaleZeroBal on, a line's quantity may not exceed its stock balance. The
                // grid index is shown one-based, so a failure at index 2 reads Line[3]. The
                // comparison uses the raw grid quantity, before the unit factor is applied.
                if (SaleZeroBal)
                {
                    for (int ii = 0; ii < _viewModel.UserGridList.Count; ii++)
                    {
                        if (_viewModel.UserGridList[ii].GetQuant > _viewModel.UserGridList[ii].GetMatBalance)
                        {
                            UserDialogs.Instance.HideLoading();
                            string Cancel = clsCommon.IsArabic ? "الكمية أكبر من رصيد المخزون !" : "Quantity is larger than stock !";
                            Cancel += string.Format(" Line[{0}]", ii + 1);
                            await Application.Current.MainPage.DisplayAlert("Error saving:", Cancel, "Ok");
                            return;
                        }
                    }
                }

                // Under HowBillProp 2 a customer must be picked from MyCustomerList before
                // anything else is built.
                if (HowBillProp == 2)
                {
                    if (MyCustomerList.SelectedIndex == -1)
                    {
                        UserDialogs.Instance.HideLoading();
                        string Cancel = clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?";
                        await Application.Current.MainPage.DisplayAlert("Error saving:", Cancel, "Ok");
                        return;
                    }
                }

                // For a cached customer with a positive MaxCredit, the typed amount is compared
                // with the cached ReMaining value. For example, an amount of 500 against 300
                // remaining stops the save. A MaxCredit of 0 or less skips the check.
                if (clsCommon.CurrentCustomerInfo != null)
                {
                    if (clsCommon.CurrentCustomerInfo.MaxCredit > 0)
                    {
                        double cLt = clsDbase.ToDouble(MyAmount.Text);
                        double cdis = clsDbase.ToDouble(MyRowDis.Text) + clsDbase.ToDouble(MyDiscount.Text);
                        double cmain = 0;
                        cmain = clsCommon.CurrentCustomerInfo.ReMaining;
                        if (cLt > cmain)
                        {
                            UserDialogs.Instance.HideLoading();
                            string Cancel = clsCommon.IsArabic ? "تجاوز حد الدين ؟" : "Exceeding the debt limit ?";
                            await Application.Current.MainPage.DisplayAlert("Error saving:", Cancel, "Ok");
                            return;
                        }
                    }
                }


                // Account ids are found by matching the ANa key. A missing entry leaves the
                // default: 0 for AidCash and AidSale, and 15 for OpID.
                if (clsCommon.AccountDefList != null)
                {
                    var acc181 = clsCommon.AccountDefList.Where(x => x.ANa == "acc181").FirstOrDefault();
                    if (acc181 != null)
                    {
                        AidCash = acc181.Aid;
                    }

                    var acc412 = clsCommon.AccountDefList.Where(x => x.ANa == "acc412").FirstOrDefault();
                    if (acc412 != null)
                    {
                        AidSale = acc412.Aid;
                    }

                    var acc504 = clsCommon.AccountDefList.Where(x => x.ANa == "acc504").FirstOrDefault();
                    if (acc504 != null)
                    {
                        OpID = acc504.Aid;
                    }
                }

                // The entry flagged IsMain == 1 supplies the main currency price. Only the first
                // such entry is used.
                if (clsCommon.CurrencyList != null)
                {
                    var cinfo = clsCommon.CurrencyList.Where(x => x.IsMain == 1).FirstOrDefault();
                    if (cinfo != null)
                    {
                        cMainValue = cinfo.Price;
                    }
                }
                // Any non-positive price is replaced with 1, because cMainValue is a divisor
                // below.
                if (cMainValue <= 0)
                {
                    cMainValue = 1;
                }
                // Cnt and MTot cover every grid line, including lines whose material id is not
                // positive and so get no detail row.
                double Tot = _viewModel.GetMyTotal;
                int Cnt = _viewModel.UserGridList.Count;
                double MTot = _viewModel.UserGridList.Sum(m => m.GetQuant);
                Rm = _viewModel.invProp.ENa + " " + MyNumber.Text;
                // The header note becomes "Sale invoice " plus the number, or its Arabic form when
                // Sty_Ar is set.
                Rm = (clsModule.Sty_Ar ? "فاتورة مبيعات " : "Sale invoice ") + MyNumber.Text;
                int Del = 0;
                // First throws when no currency has the invoice's CID, or when CurrencyList is
                // null. The catch block below then shows that error instead of saving.
                VisCurrencyInfo SelItem = clsCommon.CurrencyList.First(c => c.CID == _viewModel.invProp.CID);
                int Cid = _viewModel.invProp.CID;
                Num = MyNumber.Text;
                Cv = clsDbase.ToDouble(SelItem.Price);
                // Cv_Main is the invoice currency price relative to the main currency. For
                // example, a price of 3.75 with a main price of 1 gives 3.75, and equal prices
                // give 1.
                double Cv_Main = clsDbase.ToDouble(SelItem.Price / cMainValue);
                // A non-positive currency price falls back to 1, so local amounts equal the
                // invoice amounts.
                if (Cv <= 0)
                {
                    Cv = 1;
                }
                string Book = _viewModel.invProp.Book;
                // Due is today's date in MM/dd/yyyy form and is what the header's due date is
                // given after the other header fields are set.
                Due = DateTime.Now.ToString("MM/dd/yyyy");
                Info.GetPubNum = 0;
                // Opt1 is read as bit flags. Bit 24 (value 16777216) gives PropAccDC 1, otherwise
                // bit 25 gives 2, otherwise 0. When both bits are set, bit 24 wins.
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

                // Bit 24 of Opt7 marks the invoice as pending.
                if (Convert.ToBoolean(_viewModel.invProp.Opt7 & Convert.ToInt64(Math.Pow(2, 24))))
                {
                    IsPending = 1;
                }

                tUser= _viewModel.invProp.ToUser;

                // A fresh invoice id and a new GUID are taken here. Both are later copied into
                // every detail row to tie the rows to this header.
                int iid = await appService.NextInvoiceId();
                Info.GetGUID=Guid.NewGuid();
                Info.GetInvCv_Main = Cv_Main;
                Info.GetIID = iid;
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
                Info.GetCID = Cid;
                Info.GetBook = Book;
                // The checked radio button sets the payment mode: cash 1, credit 2, bank 3. When
                // none is checked, it falls back to cash. Credit also requires a picked customer.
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
                        string Cancel = clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?";
                        await Application.Current.MainPage.DisplayAlert("Error saving:", Cancel, "Ok");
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
                Info.GetOpt = _viewModel.invProp.Opt1;
                Info.GetBranchID = _viewModel.invProp.BranchID;
                Info.GetAccDis = _viewModel.invProp.AIDdis;
                // The credit account is invProp.AIDsale, or the acc412 account when AIDsale is 0.
                Info.GetCredit = _viewModel.invProp.AIDsale == 0 ? AidSale : _viewModel.invProp.AIDsale;
                Info.GetTotal = Tot;
                // Local and main totals scale the grid total by the currency factors. For example,
                // Tot 100 with Cv 3.75 gives a local total of 375.
                Info.GetLTotal = Tot * Cv;
                Info.GetMTotal = Tot * Cv_Main;
                Info.GetSnd = Del;
                Info.GetOrderID = 0;
                Info.GetDRNoteID = 0;
                Info.GetDueDate = Due;
                Info.GetTaxID = _viewModel.invProp.AIDTaxLn;
                Info.GetTaxTotal = clsDbase.ToDouble(MyTax.Text);
                // The local tax total is the typed tax times Cv, like the local total.
                Info.GetTaxLtotal = clsDbase.ToDouble(MyTax.Text) * Cv;
                Info.GetTaxMtotal = clsDbase.ToDouble(MyTax.Text) * Cv_Main;
                Info.GetTaxRate = 0;
                Info.GetTax = _viewModel.invProp.AIDTaxLn;
                Info.GetMyNum = MyNum;
                Info.GetLic = 0;
                Info.GetNote = Rm;
                Info.GetTag = "";
                Info.GetCValue = Cv;
                Info.GetInvTaxID = _viewModel.invProp.TaxID;


                // With a picked customer, the debit account is the customer's own account on a
                // credit sale and the invProp cash box (AIDbox) otherwise.
                if (MyCustomerList.SelectedIndex != -1)
                {
                    _cust = (VisMobileCustomer)MyCustomerList.SelectedItem;
                    {
                        Info.GetCSAID = _cust.Id;
                        Info.GetCSName = clsCommon.IsArabic ? _cust.NameOther : _cust.NameEnglish;
                        Info.GetCSEmail = _cust.Email;
                        Info.GetCSTaxNum = _cust.TaxIdNumber;
                        if (InvOnCreate.IsChecked)
                        {
                            Info.GetDebt = _cust.Aid;
                        }
                        else
                        {
                            Info.GetDebt = _viewModel.invProp.AIDbox;
                        }
                        Info.GetAccDis = _viewModel.invProp.AIDdis;
                        Info.GetTax = _viewModel.invProp.AIDTaxLn;
                    }
                }
                else
                {
                    Info.GetCSAID = 0;
                    Info.GetDebt = _viewModel.invProp.AIDbox;
                    // Without a customer the credit account is taken from invProp.AIDsale alone.
                    // The acc412 fallback is not applied, so an AIDsale of 0 leads to the credit
                    // account check failing below.
                    Info.GetCredit = _viewModel.invProp.AIDsale;
                    Info.GetAccDis = _viewModel.invProp.AIDdis;
                    Info.GetTax = _viewModel.invProp.AIDTaxLn;
                    // Only in the no-customer case is the payment amount taken from ItemsSummary.
                    Info.GetPayment = clsDbase.ToDouble(_viewModel.ItemsSummary);
                }
                Info.GetSPwithSalePoint = false;
                Info.GetSName = clsModule.GetUserName;
                // When DelegateIsUser is set, the delegate name is the signed-in user's name.
                // Otherwise GetDName is left as it was.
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

                
                // The VAT address comes from the view model's CustomerSelected, not from
                // MyCustomerList. Because this runs after the picker block, its tax number
                // replaces the one set there. An empty identity type defaults to "CRN".
                if(_viewModel.CustomerSelected != null)
                {
                    Info.VatPoBox = clsDbase.ToStringTrim(_viewModel.CustomerSelected.PostalCode);
                    Info.VatBuildNo = clsDbase.ToStringTrim(_viewModel.CustomerSelected.BuildingNumber);
                    Info.VatBuildAddNo = clsDbase.ToStringTrim(_viewModel.CustomerSelected.AddStreetNumber);
                    Info.VatCRN = clsDbase.ToStringTrim(_viewModel.CustomerSelected.IdentityType);
                    if (string.IsNullOrEmpty(Info.VatCRN)) { Info.VatCRN = "CRN"; }
                    Info.VatStreetName = clsDbase.ToStringTrim(_viewModel.CustomerSelected.StreetName);
                    Info.VatCityName = clsDbase.ToStringTrim(_viewModel.CustomerSelected.CityName);
                    Info.VatDistrictName = clsDbase.ToStringTrim(_viewModel.CustomerSelected.DistrictName);
                    Info.VatIdentityNumber = clsDbase.ToStringTrim(_viewModel.CustomerSelected.IdentityNumber);
                    Info.GetCSTaxNum = clsDbase.ToStringTrim(_viewModel.CustomerSelected.TaxIdNumber);
                    Info.GetCSPhone1 = clsDbase.ToStringTrim(_viewModel.CustomerSelected.Mobile);
                }
                 


                // The running app's version string is stored on the header.
                Info.MyVersion = AppInfo.VersionString;  

                // The invoice type picks the account and mode written to every row. Types 20, 42
                // and 23 use the credit account with mode 1, and types 21, 22 and 43 use the debit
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
                    case 43:
                        Aid = Info.GetDebt;
                        Mode = 10;
                        break;
                    case 23:
                        Aid = Info.GetCredit;
                        Mode = 1;
                        break;
                }

                // The number is asked for again just before saving, and the result replaces both
                // the shown number and the header's number. Num still holds the text read earlier
                // and is what the visit receives after the save.
                MyNumber.Text = await appService.NextInvoiceNumber(_viewModel.invProp.Book, GetTp, GetPropId, MyNumber.Text);
                _viewModel.PayNumber = MyNumber.Text;

                Info.GetINum = MyNumber.Text;

                // The creation time is the device clock's short time string at this moment.
                Info.GetC_Time = DateTime.Now.ToShortTimeString();

                // Only lines with a positive material id become detail rows. GetOrd follows the
                // grid position, so valid lines at indexes 0 and 2 are saved with orders 1 and 3.
                for (var i = 0; i < _viewModel.UserGridList.Count; i++)
                {
                    
                    if (clsDbase.ToInt32(_viewModel.UserGridList[i].GetMID) > 0)
                    {
                        // A new object is needed for each row because the list stores references.
                        // Reusing one object would add the same row repeatedly.
                        oRow = new VisMatMoves();

                        oRow.GetMID = clsDbase.ToInt32(_viewModel.UserGridList[i].GetMID);
                        oRow.GetIID = Info.GetIID;
                        oRow.GetGUID=Info.GetGUID;
                        oRow.GetAIDsale = _viewModel.invProp.AIDsale;
                        oRow.GetMAcc1 = _viewModel.invProp.MatAcc1;
                        oRow.GetMAcc2 = _viewModel.invProp.MatAcc2;
                        oRow.GetMAcc3 = _viewModel.invProp.MatAcc3;
                        oRow.GetMAcc4 = _viewModel.invProp.MatAcc4;
                        oRow.GetMAcc5 = _viewModel.invProp.MatAcc5;
                        oRow.GetMAcc6 = _viewModel.invProp.MatAcc6;
                        oRow.GetOrd = i + 1;
                        oRow.GetUID = _viewModel.UserGridList[i].GetUID;
                        oRow.GetCh = 0;
                        oRow.GetCode = _viewModel.UserGridList[i].GetCode;
                        oRow.GetOpt1 = _viewModel.UserGridList[i].GetOpt1;
                        oRow.GetOpt2 = _viewModel.UserGridList[i].GetOpt2;
                        oRow.GetDis = _viewModel.UserGridList[i].GetDis;
                        oRow.GetWeightPrice = 0;
                        oRow.GetWeight = 0;
                        // The expiry date is set to the invoice date, both as MM/dd/yyyy text and
                        // as the number MyDateToNum derives from it.
                        oRow.GetExpDate = MyDate.Date.ToString("MM/dd/yyyy");
                        oRow.GetExpDate2 = clsDbase.MyDateToNum(MyDate.Date.ToString("MM/dd/yyyy"));
                        oRow.GetCu = _viewModel.UserGridList[i].GetCu;
                        oRow.GetUnit = _viewModel.UserGridList[i].GetUnit;
                        oRow.GetPrice = _viewModel.UserGridList[i].GetPrice;
                        // Line prices are scaled the same way as the header totals, by Cv for
                        // local and Cv_Main for main.
                        oRow.GetLPrice = oRow.GetPrice * Cv;
                        oRow.GetMPrice = oRow.GetPrice * Cv_Main;
                        sum_qu = 0;
                        Qu = 0;
                        // The stored quantity is the absolute grid quantity times the unit factor,
                        // with a factor of 0 or less treated as 1. For example, a quantity of -2
                        // with Cu 12 is saved as 24.
                        Qu = _viewModel.UserGridList[i].GetQuant;
                        if (Qu < 0) { Qu *= -1; }
                        {
                            double Cu = _viewModel.UserGridList[i].GetCu;
                            if (Cu <= 0) { Cu = 1; }
                            Qu *= Cu;
                            sum_qu *= Cu;
                        }
                       
                        oRow.GetQuant = Qu + sum_qu;
                        // A line's own warehouse is used when positive. Otherwise the invoice's
                        // default WID is used.
                        if (_viewModel.UserGridList[i].GetWID > 0)
                        {
                            oRow.GetWID = _viewModel.UserGridList[i].GetWID;
                        }
                        else
                        {
                            oRow.GetWID = _viewModel.invProp.WID;
                        }
                        oRow.GetRate = _viewModel.UserGridList[i].GetRate;
                        oRow.GetNote = "";
                        oRow.GetLength = 0;
                        oRow.GetWidth = 0;
                        oRow.GetHeight = 0;
                        oRow.GetVolume = 1;
                        oRow.GetLread = 0;
                        oRow.GetCread = 0;
                        oRow.GetProjId = ProjID;
                        oRow.GetCPrice = 0;
                        oRow.GetColorID = 0;
                        oRow.GetSizeID = 0;

                        if (_cust != null)
                        {
                            Sname = string.IsNullOrEmpty(_cust.NameEnglish) ? "" : _cust.NameEnglish.Trim();
                            if (Sname.Length > 100) { Sname = clsDbase.Left(Sname, 100); }
                            oRow.GetAID = _cust.Aid;
                        }
                        else
                        {
                            oRow.GetAID = AidCash;
                        }
                        oRow.GetExp1 = 0;
                        oRow.GetExp2 = 0;
                        oRow.GetExp3 = 0;
                        oRow.GetExp4 = 0;
                        oRow.GetcOpt2 = _viewModel.UserGridList[i].GetMatClass;
                        oRow.GetAddPcent = 0;
                        oRow.GetAddtot = 0;
                        oRow.GetDisPcent = 0;
                        oRow.GetDistot = 0;
                        oRow.GetProjID1 = 0;
                        oRow.GetVID = 0;
                        oRow.GetAcc2 = 0;
                        oRow.GetVol2 = 0;
                        oRow.GetPer2 = 0;
                        oRow.GetAcc3 = 0;
                        oRow.GetVol3 = 0;
                        oRow.GetPer3 = 0;
                        oRow.GetMatGrp = 0;
                        oRow.GetSalePrice = _viewModel.UserGridList[i].GetSalePrice;
                        oRow.GetMatKind = Howbill;
                        oRow.GetSupID = 0;
                        oRow.GetTect = "";
                        oRow.GetDesPrice = 0;
                        oRow.GetDesId = 0;
                        oRow.GetFPrnt = "";
                        oRow.GetSalePrice2 = 0;
                        oRow.GetIIgnore = 0;
                        oRow.GetPropOpt3 = _viewModel.invProp.Opt3;
                        oRow.GetPropOpt4 = _viewModel.invProp.Opt4;
                        oRow.GetPropOpt5 = _viewModel.invProp.Opt5;
                        oRow.GetcAid = 0;
                        oRow.GetOrderDate = 0;
                        oRow.GetRDNote = 0;

                        oRow.GetOrderOrd = 0;
                        oRow.GetSubCode = "";
                        oRow.GetPlan = 0;
                        oRow.GetInvRentFDate = "";
                        oRow.GetInvRentTDate = "";
                        oRow.GetMyNum = MyNum;
                        oRow.GetMatAcc = 0;
                        oRow.GetSubCodeID = 0;

                        oRow.GetPrice01 = _viewModel.UserGridList[i].GetPrice01;
                        oRow.GetPrice02 = _viewModel.UserGridList[i].GetPrice02;
                        oRow.GetPrice03 = _viewModel.UserGridList[i].GetPrice03;
                        oRow.GetOpt1 = _viewModel.UserGridList[i].GetOpt1;
                        oRow.GetOpt2 = _viewModel.UserGridList[i].GetOpt2;
                        oRow.GetInsurancePer = 0;
                        oRow.GetBonus = 0;
                        oRow.GetDisLs2 = 0;
                        oRow.GetDisLs3 = 0;
                        oRow.GetPrice04 = _viewModel.UserGridList[i].GetSalePrice;
                        oRow.GetSuppCode = "";
                        // Bit 18 of invProp.Opt3 sets GetAID1 to 1 on every row, and to 0 when the
                        // bit is clear.
                        if (Convert.ToBoolean(_viewModel.invProp.Opt3 & Convert.ToInt64(Math.Pow(2, 18))))
                        {
                            oRow.GetAID1 = 1;
                        }
                        else
                        {
                            oRow.GetAID1 = 0;
                        }
                        oRow.GetOrderID = 0;
                        oRow.GetTaxRateLn = _viewModel.UserGridList[i].GetTaxRateLn;
                        oRow.GetDis2 = _viewModel.UserGridList[i].GetDis2;
                        oRow.GetClassTax = _viewModel.UserGridList[i].GetClassTax;
                        oRow.GetMatTax = _viewModel.UserGridList[i].GetMatTax;
                        oRow.GetTermTax = _viewModel.UserGridList[i].GetTermTax;

                        oRow.GetDoc = _viewModel.invProp.ENa;
                        oRow.GetcOpt2 = _viewModel.UserGridList[i].GetMatClass;
                        oRow.GetTaxTotal = _viewModel.UserGridList[i].GetTaxTotal;
                        // The row's account and mode come from the GetTp switch. For example, type
                        // 21 gives the header's debit account with mode 10.
                        oRow.GetAID = Aid;
                        oRow.GetMode = Mode;

                        mats_ls.Add(oRow);
                    }
                }

                Info.Details = mats_ls;
                int DetailsCount = Info.Details.Count;
                // If no grid line had a positive material id, there is nothing to save and the
                // user is told the details are missing.
                if (DetailsCount == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    string Cancel = clsCommon.IsArabic ? "التفاصيل غير متوفرة" : "Details not available";
                    await Application.Current.MainPage.DisplayAlert("Error saving:", Cancel, "Ok");
                    return;
                }
                // The header discount is replaced by the typed invoice discount plus the row
                // discount. For example, 5 and 10 give 15, and this sum decides whether a discount
                // account is required below.
                Info.GetDis = clsDbase.ToDouble(MyDiscount.Text) + clsDbase.ToDouble(MyRowDis.Text);

                Info.GetDelegateID = clsModule.PropDelegateID;

                // Summed row profits are clamped at zero, so a total of -20 is stored as 0.
                dblSumreqbn = _viewModel.UserGridList.Sum(m => m.RowProfit);
                Info.GetProfit = dblSumreqbn < 0 ? 0 : dblSumreqbn;

                // The debit and credit accounts must both be positive ids before saving.
                if (Info.GetDebt <= 0)
                {
                    UserDialogs.Instance.HideLoading();
                    string Cancel = clsCommon.IsArabic ? "حساب المدين غير محدد !" : "Debit account not defined !";
                    await Application.Current.MainPage.DisplayAlert("Error saving:", Cancel, "Ok");
                    return;
                }

                if (Info.GetCredit <= 0)
                {
                    UserDialogs.Instance.HideLoading();
                    string Cancel = clsCommon.IsArabic ? "حساب الدائن غير محدد !" : "Credit account not defined !";
                    await Application.Current.MainPage.DisplayAlert("Error saving:", Cancel, "Ok");
                    return;
                }
                // A discount account is required only when the invoice carries a positive
                // discount.
                if(Info.GetAccDis <= 0 && Info.GetDis > 0) 
                {
                    UserDialogs.Instance.HideLoading();
                    string Cancel = clsCommon.IsArabic ? "حساب الخصم غير محدد !" : "Discount account not defined !";
                    await Application.Current.MainPage.DisplayAlert("Error saving:", Cancel, "Ok");
                    return;
                }
                // A tax account is required only when the typed tax is positive.
                if(Info.GetTax <= 0 && Info.GetTotTax > 0)
                {
                    UserDialogs.Instance.HideLoading();
                    string Cancel = clsCommon.IsArabic ? "حساب الضريبة غير محدد !" : "Tax account not defined !";
                    await Application.Current.MainPage.DisplayAlert("Error saving:", Cancel, "Ok");
                    return;
                }

                UserDialogs.Instance.ShowLoading("Please wait... Saving");
                await Task.Delay(400);
                // The save button stays disabled until the save call returns or an exception is
                // caught.
                posBTN7.IsEnabled = false;
                // A result above zero counts as saved. Zero or a negative value takes the "not
                // saved" branch, which re-enables the button.
                if (await SaveInvoiceDataAsync(Info) > 0)
                {
                    // The GUID and invoice type are kept in page fields so that print logging can
                    // refer to this invoice.
                    entGetGUID = clsDbase.ToString(Info.GetGUID);
                    entGetTp = Info.GetIType;
                    // The visit names the customer's account when a customer was chosen, and 0
                    // otherwise.
                    await  visitSave_Clicked(Num, _cust != null ? _cust.Aid : 0);
                    UserDialogs.Instance.HideLoading();
                    bool ok = true;
                    // With MsgPrinter on, the user is asked before printing, and answering No
                    // keeps anything from printing.
                    if (MsgPrinter)
                    {
                        string Cancel = clsCommon.IsArabic ? "هل تريد طباعة ؟" : "Do you want to print?";
                        ok = await DisplayAlert("Visual", Cancel, "Yes", "No");
                    }
                    // Bit 4 of the SLSSettingsOptions preference turns printing on. Once set here,
                    // ToPrinter is not cleared in this method.
                    if (!ToPrinter)
                    {
                        if (Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 4))))
                        {
                            ToPrinter = true;
                        }
                    }
                    // The first copy is printed with copy flag 1. A second copy (flag 2) is
                    // offered only when the first print reports success.
                    if (ToPrinter & ok)
                    {
                        await Task.Delay(400);
                        UserDialogs.Instance.ShowLoading("Please wait... Printing");
                        Task<bool> t = PrintCommand(MyNumber.Text, MyAmount.Text, MyTax.Text, MyDiscount.Text, MyRowDis.Text, 1);
                        // Each copy that prints well is logged once through AddInvoicePrint.
                        await t;
                        if (t.Result)
                        {
                            await appService.AddInvoicePrint(entGetGUID, entGetTp);
                            string msg = clsCommon.IsArabic ? "هل تريد طباعة نسخة ثانية؟" : "Do you want to print a second copy?";

                            if (await DisplayAlert("Visual", msg, "Yes", "No"))
                            {
                                Task<bool> t1 = PrintCommand(MyNumber.Text, MyAmount.Text, MyTax.Text, MyDiscount.Text, MyRowDis.Text, 2);
                                await t1;
                                if (t1.Result)
                                {
                                    await appService.AddInvoicePrint(entGetGUID, entGetTp);
                                }
                            }
                        }
                        UserDialogs.Instance.HideLoading();
                    }
                    // After a successful save the page is reset for a new invoice, and its number
                    // is requested again with "1" as the starting text.
                    GetEdit = false;
                    _viewModel.OnNewInvoiceCommandClicked();
                    ShowInvoicePart(1);

                    MyNumber.Text = await appService.NextInvoiceNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;

                    if (clsCommon.CurrentCustomerInfo == null)
                    {
                        // With no cached customer, the account picker gets a placeholder entry
                        // with Aid 0.
                        _viewModel.CustomerListSelected = new VisAccounts() { Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = "" };
                    }
                    SetHowBill();
                    // The customer's data is loaded when none is cached and a customer was
                    // chosen on this invoice.
                    if (clsCommon.CurrentCustomerInfo == null)
                    {
                        if (_cust != null && _cust.Aid > 0)
                        {
                            clsCommon.CurrentCustomerInfo = await appService.LoadCurrentCustomerData(_cust.Aid);
                        }
                    }
                    // The button is re-enabled only after the reset, printing and customer reload
                    // have finished.
                    posBTN7.IsEnabled = true;

                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert("Error saving", clsCommon.IsArabic ? "لم يتم حفظ الفاتورة ؟" : "Invoice not saved ?", "Ok");
                    posBTN7.IsEnabled = true;
                }

            }
            catch (Exception ex)
            { 
                var MyErr = ex.Message;
                // Server and credential text is masked in the shown message. The loading note is
                // hidden and the button re-enabled so the user can try again.
                MyErr = MyErr.Replace("203.0.113.10,1803", "Server 3").Replace("<DB_USER>", "User").Replace("<DB_PASSWORD>", "Pass");
                UserDialogs.Instance.HideLoading();
                // The masked exception message is shown as the save error, in place of the usual
                // "not saved" text.
                await Application.Current.MainPage.DisplayAlert("Error saving", MyErr, "Ok");
                posBTN7.IsEnabled = true;
            }
        }
    }
}

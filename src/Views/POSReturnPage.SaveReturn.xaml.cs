/*
 * Saves a sales-return invoice from the POS return page. SaveInvoiceData validates the form and
 * builds a VisInvoiceInfo header plus one VisMatMoves line for each grid row that has a material
 * id. It posts the invoice through appService, records a visit, optionally prints, and then resets
 * the page for the next invoice. The header and its lines share one invoice id and one new GUID.
 * Amounts are converted with the selected currency's price and with that price's ratio to the main
 * currency. The smaller members wrap service calls so that failures come back as 0 or false, check
 * the warehouse and returned quantities, and refresh the item-list layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Dynamic;
using lanreTor.Models;

namespace lanreTor.Views
{
    public partial class POSReturnPage : ContentPage
    {
        /// <summary>
        /// Runs the whole save as one sequence: checks, account and currency lookup, header, detail
        /// lines, account checks, post, then visit, print and reset. Every early return hides the
        /// loader before showing its alert. The finally block hides it again on every exit path.
        /// </summary>
        private async Task SaveInvoiceData()
        {
            VisInvoiceInfo Info = new VisInvoiceInfo();
            VisMatMoves d = new VisMatMoves();
            List<VisMatMoves> mats_ls = new List<VisMatMoves>();
            int invId = 0;
            int Howbill = 1;
            string cTitle = "", Rm = "";

            double Tot = 0, MTot = 0;
            int Cnt = 0;
            double Cv = 0;
            int MyNum = 0;
            string DName = "";
            int ProjID = 0;
            string Due = "";

            int AidCash = 0;
            int IsVtrans = 0;
            string gStamp = "";
            double dQty = 0, dQty2 = 0;
            double Cu = 0, cMainValue = 1;
            int AidSale = 0;

            VisMobileCustomer _cust=null;

            // Aid and Mode are set by the switch on GetTp further down and are copied into every
            // detail line. If GetTp matches no case, both stay 0.
            int Aid = 0, Mode = 0;
            string Num;
            try
            {
                await Task.Delay(400);
                UserDialogs.Instance.ShowLoading($"Please wait... Saving");

                // CheckInvoiceInfo shows its own alert, so a failure here only needs to hide the
                // loader and stop.
                if (!CheckInvoiceInfo())
                {
                    UserDialogs.Instance.HideLoading();
                    return;
                }
                // When the page's bill mode property is 2, a customer must be chosen before
                // anything is built.
                if (HowBillProp == 2)
                {
                    if (MyCustomerList.SelectedIndex == -1)
                    {
                        UserDialogs.Instance.HideLoading();
                        cTitle = clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?";
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                        return;
                    }
                }
                // For a return against a source invoice, that invoice must be selected with an Id
                // above 0. No grid line may return more than its remaining balance. The error
                // names the line by its 1-based position, so a failure on the third row appends "
                // Line[3]".
                if (SourceInvoice == true)
                {
                    if (_viewModel.InvoiceListSelected == null)
                    {
                        UserDialogs.Instance.HideLoading();
                        cTitle = clsCommon.IsArabic ? "فاتورة الاصل غير محددة ؟" : "Srouce invoice not selected ?";
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                        return;
                    }
                    if (_viewModel.InvoiceListSelected != null)
                    {
                        if (_viewModel.InvoiceListSelected.Id <= 0)
                        {
                            UserDialogs.Instance.HideLoading();
                            cTitle = clsCommon.IsArabic ? "فاتورة الاصل غير محددة ؟" : "Srouce invoice not selected ?";
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                            return;
                        }
                    }
                    for (int I = 0; I < _viewModel.UserGridList.Count; I++)
                    {
                        if (_viewModel.UserGridList[I].GetQuant > _viewModel.UserGridList[I].GetMatBalance)
                        {
                            UserDialogs.Instance.HideLoading();
                            cTitle = clsCommon.IsArabic ? "كمية المرتجع اكبر من الاصل !" : "Returned quantity is greater than the original !";
                            cTitle += $" Line[{I + 1}]";
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                            return;
                        }
                    }
                }
                // Looks up three named entries in the account definitions and keeps each one's
                // Aid. A missing entry leaves its value at 0. AidSale is used later as the debit
                // account when the invoice property has none.
                if (clsCommon.AccountDefList != null)
                {
                    VisAccountDef _def = clsCommon.AccountDefList?.Where(x => x.ANa == "acc181").FirstOrDefault();
                    if (_def != null) { AidCash = _def.Aid; }
                    _def = clsCommon.AccountDefList?.Where(x => x.ANa == "acc415").FirstOrDefault();
                    if (_def != null) { AidSale = _def.Aid; }
                    _def = clsCommon.AccountDefList?.Where(x => x.ANa == "acc504").FirstOrDefault();
                    if (_def != null) { IsVtrans = _def.Aid; }
                }
                if (clsCommon.CurrencyList != null)
                {
                    VisCurrencyInfo _CMain = clsCommon.CurrencyList?.Where(x => x.IsMain == 1).FirstOrDefault();
                    if (_CMain != null)
                    {
                        cMainValue = _CMain.Price;
                    }
                }
                // Keeps the main-currency divisor positive. A main price of 0 or less, or no main
                // currency at all, gives 1, so Cv_Main equals the invoice currency price.
                if (cMainValue <= 0) { cMainValue = 1; }

                Tot = clsDbase.ToDouble(MyAmount.Text);
                Cnt = _viewModel.UserGridList.Count;
                MTot = _viewModel.UserGridList.Count;

                Rm = _viewModel.invProp.ENa + " " + MyNumber.Text;
                Rm = clsModule.Sty_Ar ? "فاتورة مرتجع مبيعات " + MyNumber.Text : "Sale return invoice " + MyNumber.Text;

                // First throws when no currency matches invProp.CID. That exception lands in the
                // catch block below and is shown to the user.
                var _currency = clsCommon.CurrencyList.First(c => c.CID == _viewModel.invProp.CID);
                int? CurrencyID = _viewModel.invProp.CID;
                Num = MyNumber.Text;
                Cv = clsDbase.ToDouble(_currency.Price);
                // Gives the ratio of the invoice currency to the main currency. For example, a
                // price of 3.75 against a main price of 1.25 gives 3. Cv is the raw price, clamped
                // to 1 when it is 0 or less.
                double Cv_Main = clsDbase.ToDouble(_currency.Price / cMainValue);
                if (Cv <= 0) { Cv = 1; }
                string PropBook = _viewModel.invProp.Book;
                Due = DateTime.Now.ToString("MM/dd/yyyy");
                Info.GetPubNum = 0;
                // Reads two bit flags of Opt1 in order. If bit 24 is set, PropAccDC is 1.
                // Otherwise, if bit 25 is set, it is 2. Otherwise it is 0. When both bits are set,
                // the result is 1, because bit 24 is tested first.
                if (Convert.ToBoolean(_viewModel.invProp.Opt1 & (Convert.ToInt64(Math.Pow(2, 24)))))
                {
                    PropAccDC = 1;
                }
                else if (Convert.ToBoolean(_viewModel.invProp.Opt1 & (Convert.ToInt64(Math.Pow(2, 25)))))
                {
                    PropAccDC = 2;
                }
                else { PropAccDC = 0; }

                // The new invoice id and GUID are copied into every detail line below, which is
                // what ties the lines to this header.
                invId = await appService.NextInvoiceId();
                Info.GetGUID = Guid.NewGuid();
                Info.GetInvCv_Main = Cv_Main;
                Info.GetIID = invId;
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
                // The bill mode comes from the radio buttons: cash is 1, credit is 2, bank is 3,
                // and no choice falls back to 1. Credit mode again requires a selected customer.
                // Howbill is later stored on each line as GetMatKind.
                if (InvOnCash.IsChecked == true)
                {
                    Howbill = 1;
                    Info.GetHowBill = 1;
                }
                else if (InvOnCreate.IsChecked == true)
                {
                    Info.GetHowBill = 2;
                    Howbill = 2;
                    if (MyCustomerList.SelectedIndex == -1)
                    {
                        UserDialogs.Instance.HideLoading();
                        cTitle = clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?";
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                        return;
                    }
                }
                else if (InvOnBank.IsChecked == true)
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
                Info.GetTUserID = 0;
                Info.GetDState = 0;
                Info.GetDrem = "";
                Info.GetRetInv_ID = 0;
                Info.GetOpt = _viewModel.invProp.Opt1;
                Info.GetBranchID = _viewModel.invProp.BranchID;
                Info.GetAccDis = _viewModel.invProp.AIDdis;
                // The debit account is the invoice property's sale account, or AidSale from the
                // account definitions when that property is 0. It is checked later and must be
                // above 0.
                Info.GetDebt = _viewModel.invProp.AIDsale == 0 ? AidSale : _viewModel.invProp.AIDsale;
                Info.GetTotal = Tot;
                // LTotal converts with the raw currency price and MTotal with the main-currency
                // ratio. With Tot 100, Cv 3.75 and Cv_Main 3, they become 375 and 300. The tax
                // totals below follow the same pattern.
                Info.GetLTotal = Tot * Cv;
                Info.GetMTotal = Tot * Cv_Main;
                Info.GetSnd = 0;
                Info.GetOrderID = 0;
                Info.GetDRNoteID = 0;
                // This assignment replaces the one made from MyDate above, so the stored due date
                // is today's date, formatted as MM/dd/yyyy.
                Info.GetDueDate = Due;
                Info.GetTaxID = _viewModel.invProp.AIDTaxLn;
                Info.GetTaxTotal = clsDbase.ToDouble(MyTax.Text);
                Info.GetTaxLtotal = clsDbase.ToDouble(MyTax.Text) * Cv;
                Info.GetTaxMtotal = clsDbase.ToDouble(MyTax.Text) * Cv_Main;
                Info.GetTaxRate = 0;
                Info.GetTax = _viewModel.invProp.AIDTaxLn;
                Info.GetMyNum = MyNum;
                Info.GetLic = 0;
                Info.GetNote = Rm;
                Info.GetTag = "";
                Info.GetCValue = Cv;
                Info.GetInvTaxID = _viewModel.invProp.AIDTaxLn;
                // With a customer selected, the credit account is that customer's Aid in credit
                // mode, and otherwise the property's box account. With no customer, the box
                // account is used and the full amount is recorded as the payment.
                if (MyCustomerList.SelectedIndex != -1)
                {
                    _cust = (VisMobileCustomer)MyCustomerList.SelectedItem;
                    Info.GetCSAID = _cust.Id;
                    Info.GetCSName = clsCommon.IsArabic ? _cust.NameOther : _cust.NameEnglish;
                    Info.GetCSEmail = _cust.Email;
                    Info.GetCSTaxNum = _cust.TaxIdNumber;
                    if (InvOnCreate.IsChecked == true)
                    {
                        Info.GetCredit = _cust.Aid;
                    }
                    else
                    {
                        Info.GetCredit = _viewModel.invProp.AIDbox;
                    }
                }
                else
                {
                    Info.GetCSAID = 0;
                    Info.GetCredit = _viewModel.invProp.AIDbox;
                    Info.GetPayment = clsDbase.ToDouble(MyAmount.Text);
                }
                Info.GetSPwithSalePoint = false;
                Info.GetSName = clsModule.GetUserName;
                Info.GetDName = DName;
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
                // Links the return to the selected source invoice, or 0 when none is selected.
                Info.GetRetInv_ID = _viewModel.InvoiceListSelected != null ? _viewModel.InvoiceListSelected.Id : 0;
                Info.GetApiCode = "";
                Info.GetApiNumber = "";
                Info.GetSessionID = clsModule.GetSessionId;
                // Picks the account and mode that every detail line receives. Types 20, 42 and 23
                // use the credit account with mode 1. Types 21, 22 and 43 use the debit account
                // with mode 10.
                switch (GetTp)
                {
                    case 20:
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
                    case 42:
                        Aid = Info.GetCredit;
                        Mode = 1;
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
                Info.MyVersion = AppInfo.VersionString;
                // A fresh invoice number is fetched just before the lines are built, and it
                // replaces the number set on the header earlier. Num still holds the text read
                // before this call, and that earlier text is what the visit note receives.
                MyNumber.Text = await appService.NextInvoiceNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                _viewModel.PayNumber = MyNumber.Text;
                Info.GetINum = MyNumber.Text;
                Info.GetC_Time = DateTime.Now.ToShortTimeString();
                for (int dr = 0; dr < _viewModel.UserGridList.Count; dr++)
                {
                    // Rows whose material id is 0 or less are skipped. GetOrd still follows the
                    // grid position, so if row 0 is skipped, the next saved line has Ord 2.
                    if (clsDbase.ToInt32(_viewModel.UserGridList[dr].GetMID) > 0)
                    {
                        d = new VisMatMoves();
                        d.GetMID = clsDbase.ToInt32(_viewModel.UserGridList[dr].GetMID);
                        d.GetIID = Info.GetIID;
                        d.GetGUID = Info.GetGUID;
                        d.GetAIDsale = _viewModel.invProp.AIDsale;
                        d.GetMAcc1 = _viewModel.invProp.MatAcc1;
                        d.GetMAcc2 = _viewModel.invProp.MatAcc2;
                        d.GetMAcc3 = _viewModel.invProp.MatAcc3;
                        d.GetMAcc4 = _viewModel.invProp.MatAcc4;
                        d.GetMAcc5 = _viewModel.invProp.MatAcc5;
                        d.GetMAcc6 = _viewModel.invProp.MatAcc6;
                        d.GetOrd = dr + 1;
                        d.GetUID = _viewModel.UserGridList[dr].GetUID;
                        d.GetCh = 0;
                        d.GetCode = _viewModel.UserGridList[dr].GetCode;
                        d.GetOpt1 = _viewModel.UserGridList[dr].GetOpt1;
                        d.GetOpt2 = _viewModel.UserGridList[dr].GetOpt2;
                        d.GetDis = _viewModel.UserGridList[dr].GetDis;
                        d.GetWeightPrice = 0;
                        d.GetWeight = 0;
                        d.GetExpDate = MyDate.Date.ToString("MM/dd/yyyy");
                        d.GetExpDate2 = clsDbase.MyDateToNum(MyDate.Date.ToString("MM/dd/yyyy"));
                        d.GetCu = _viewModel.UserGridList[dr].GetCu;
                        d.GetUnit = _viewModel.UserGridList[dr].GetUnit;
                        d.GetPrice = _viewModel.UserGridList[dr].GetPrice;
                        d.GetLPrice = d.GetPrice * Cv;
                        d.GetMPrice = d.GetPrice * Cv_Main;
                        dQty2 = 0;
                        // The stored quantity is always positive and in base units: the absolute
                        // grid quantity multiplied by the unit factor. A factor of 0 or less
                        // counts as 1. For example, -3 with a factor of 12 stores 36.
                        dQty = _viewModel.UserGridList[dr].GetQuant;
                        dQty = Math.Abs(dQty);
                        Cu = _viewModel.UserGridList[dr].GetCu;
                        if (Cu <= 0) { Cu = 1; }
                        dQty = dQty * Cu;
                        dQty2 = dQty2 * Cu;
                        d.GetQuant = dQty + dQty2;
                        // A line's own warehouse is used when it is above 0. Otherwise the invoice
                        // property's warehouse is used, which CheckInvoiceInfo guarantees is above
                        // 0.
                        if (_viewModel.UserGridList[dr].GetWID > 0)
                        {
                            d.GetWID = _viewModel.UserGridList[dr].GetWID;
                        }
                        else
                        {
                            d.GetWID = _viewModel.invProp.WID;
                        }
                        d.GetRate = _viewModel.UserGridList[dr].GetRate;
                        d.GetNote = "";
                        d.GetLength = 0;
                        d.GetWidth = 0;
                        d.GetHeight = 0;
                        d.GetVolume = 1;
                        d.GetLread = 0;
                        d.GetCread = 0;
                        d.GetProjId = ProjID;
                        d.GetCPrice = 0;
                        d.GetColorID = 0;
                        d.GetSizeID = 0;
                        if (_cust != null)
                        {
                            gStamp = String.IsNullOrEmpty(_cust.NameEnglish) ? "" : _cust.NameEnglish.Trim();
                            if (gStamp.Length > 100)
                            {
                                gStamp = clsDbase.Left(gStamp, 100);
                            }
                            d.GetAID = _cust.Aid;
                        }
                        else
                        {
                            d.GetAID = AidCash;
                        }
                        d.GetExp1 = 0;
                        d.GetExp2 = 0;
                        d.GetExp3 = 0;
                        d.GetExp4 = 0;
                        d.GetcOpt2 = _viewModel.UserGridList[dr].GetMatClass;
                        d.GetAddPcent = 0;
                        d.GetAddtot = 0;
                        d.GetDisPcent = 0;
                        d.GetDistot = 0;
                        d.GetProjID1 = 0;
                        d.GetVID = 0;
                        d.GetAcc2 = 0;
                        d.GetVol2 = 0;
                        d.GetPer2 = 0;
                        d.GetAcc3 = 0;
                        d.GetVol3 = 0;
                        d.GetPer3 = 0;
                        d.GetMatGrp = 0;
                        d.GetSalePrice = _viewModel.UserGridList[dr].GetSalePrice;
                        d.GetMatKind = Howbill;
                        d.GetSupID = 0;
                        d.GetTect = "";
                        d.GetDesPrice = 0;
                        d.GetDesId = 0;
                        d.GetFPrnt = "";
                        d.GetSalePrice2 =0;
                        d.GetIIgnore =0;
                        d.GetPropOpt3 = _viewModel.invProp.Opt3;
                        d.GetPropOpt4 = _viewModel.invProp.Opt4;
                        d.GetPropOpt5 = _viewModel.invProp.Opt5;
                        d.GetcAid = 0;
                        d.GetOrderDate = 0;
                        d.GetRDNote = 0;
                        d.GetOrderOrd = 0;
                        d.GetSubCode = "";
                        d.GetPlan = 0;
                        d.GetInvRentFDate = "";
                        d.GetInvRentTDate = "";
                        d.GetMyNum = MyNum;
                        d.GetMatAcc = 0;
                        d.GetSubCodeID = 0;
                        d.GetPrice01 = _viewModel.UserGridList[dr].GetPrice01;
                        d.GetPrice02 = _viewModel.UserGridList[dr].GetPrice02;
                        d.GetPrice03 = _viewModel.UserGridList[dr].GetPrice03;
                        d.GetOpt1 = _viewModel.UserGridList[dr].GetOpt1;
                        d.GetOpt2 = _viewModel.UserGridList[dr].GetOpt2;
                        d.GetInsurancePer = 0;
                        d.GetBonus = 0;
                        d.GetDisLs2 = 0;
                        d.GetDisLs3 = 0;
                        d.GetPrice04 = _viewModel.UserGridList[dr].GetSalePrice;
                        d.GetSuppCode = "";
                        // Bit 18 of the property's Opt3 sets GetAID1 to 1 on every line, and
                        // clears it to 0 when the bit is not set.
                        if (Convert.ToBoolean(_viewModel.invProp.Opt3 & (Convert.ToInt64(Math.Pow(2, 18)))))
                        {
                            d.GetAID1 = 1;
                        }
                        else { d.GetAID1 = 0; }
                        d.GetOrderID = 0;
                        d.GetTaxRateLn = _viewModel.UserGridList[dr].GetTaxRateLn;
                        d.GetDis2 = _viewModel.UserGridList[dr].GetDis2;
                        d.GetClassTax = _viewModel.UserGridList[dr].GetClassTax;
                        d.GetMatTax = _viewModel.UserGridList[dr].GetMatTax;
                        d.GetTermTax = _viewModel.UserGridList[dr].GetTermTax;
                        d.GetDoc = _viewModel.invProp.ENa;
                        d.GetcOpt2 = _viewModel.UserGridList[dr].GetMatClass;
                        // This final assignment sets the line account to Aid from the switch
                        // above, replacing the customer or cash account assigned earlier in the
                        // loop.
                        d.GetAID = Aid;
                        d.GetMode = Mode;
                        mats_ls.Add(d);
                    }
                }
                Info.Details = mats_ls;
                // An empty grid, or one where every row has a material id of 0 or less, leaves no
                // details, and the save stops here.
                if (Info.Details.Count == 0)
                {
                    UserDialogs.Instance.HideLoading();

                    cTitle = clsCommon.IsArabic ? "التفاصيل غير متوفرة" : "Details not available";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                    return;

                }

                // The header discount becomes the sum of the discount and row-discount fields,
                // replacing ItemsDiscount. This sum is what the discount-account check below
                // tests.
                Info.GetDis = clsDbase.ToDouble(MyDiscount.Text) + clsDbase.ToDouble(MyRowDis.Text);
                Info.GetDelegateID = clsModule.PropDelegateID;

                // These checks run after the lines are built, because debit and credit are only
                // final once the customer and bill mode are applied. The discount and tax accounts
                // are required only when their amounts are above 0.
                if (Info.GetDebt <= 0)
                {
                    UserDialogs.Instance.HideLoading();

                    cTitle = clsCommon.IsArabic ? "حساب المدين غير محدد !" : "Debit account not defined !";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                    return;

                }
                if (Info.GetCredit <= 0)
                {
                    UserDialogs.Instance.HideLoading();

                    cTitle = clsCommon.IsArabic ? "حساب الدائن غير محدد !" : "Credit account not defined !";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                    return;

                }
                if (Info.GetAccDis <= 0 && Info.GetDis > 0)
                {
                    UserDialogs.Instance.HideLoading();

                    cTitle = clsCommon.IsArabic ? "حساب الخصم غير محدد !" : "Discount account not defined !";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                    return;

                }
                if (Info.GetInvTaxID<=0 && Info.GetTotTax>0)
                {
                    UserDialogs.Instance.HideLoading();

                    cTitle = clsCommon.IsArabic ? "حساب الضريبة غير محدد !" : "Tax account not defined !";
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", cTitle, "Ok");
                    return;

                }
                await Task.Delay(400);
                UserDialogs.Instance.ShowLoading($"Please wait... Saving");

                // The save button is disabled while saving, so a second tap cannot post the
                // invoice twice. It is turned back on after the save call returns and in the catch
                // block.
                posBTN7.IsEnabled = false;

                // SaveInvoiceDataAsync returns 0 on any exception. In that case the user is told,
                // the save button is turned back on, and the finally block hides the loader.
                if (await SaveInvoiceDataAsync(Info) > 0)
                {
                   
                    // After a successful post, the GUID and invoice type are kept in page fields,
                    // and a visit is recorded for the customer's account, or 0 for a cash sale.
                    entGetGUID = clsDbase.ToString(Info.GetGUID);
                    entGetTp = Info.GetIType;
                    await visitSave_Clicked(Num, _cust != null ? _cust.Aid : 0);
                    UserDialogs.Instance.HideLoading();
                    bool isOk = true;
                    // When MsgPrinter is set, the user is asked first, and a "No" suppresses
                    // printing.
                    if (MsgPrinter)
                    {
                        string Mmsg = clsCommon.IsArabic ? "هل تريد طباعة ؟" : "Do you want to print?";
                        isOk = await DisplayAlert("Visual", Mmsg, "Yes", "No");
                    }
                    // Bit 4 of the stored SLSSettingsOptions preference turns ToPrinter on.
                    // Because ToPrinter is a page field, it stays on for later saves.
                    if (ToPrinter == false && Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & (System.Convert.ToInt64(Math.Pow(2, 4)))) == true)
                    {
                        ToPrinter = true;
                    }

                    if (ToPrinter && isOk)
                    {
                        // A second copy is offered only when the first print call returns true.
                        if (await PrintCommand(MyNumber.Text, MyAmount.Text, MyTax.Text, MyDiscount.Text, MyRowDis.Text, 1))
                        {
                            string msg = clsCommon.IsArabic ? "هل تريد طباعة نسخة ثانية؟" : "Do you want to print a second copy?";
                            
                            if (await DisplayAlert("Visual", msg, "Yes", "No"))
                            {
                                await PrintCommand(MyNumber.Text, MyAmount.Text, MyTax.Text, MyDiscount.Text, MyRowDis.Text, 2);
                               
                            }
                        }
                    }
                    // Resets the view model, shows the first part of the invoice view, and fetches
                    // the next number so the page is ready for a new invoice.
                    _viewModel.OnNewInvoiceCommandClicked();
                    ShowInvoicePart(1);

                    MyNumber.Text = await appService.NextInvoiceNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;
                    // With no current customer, the selection is reset to a placeholder with Aid
                    // 0. If the just-saved invoice had a real customer, that customer's data is
                    // then loaded as the current customer.
                    if (clsCommon.CurrentCustomerInfo == null)
                    {
                        _viewModel.CustomerListSelected = new VisAccounts { Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = ""
                        }; ;
                    }
                    if (clsCommon.CurrentCustomerInfo == null && _cust != null && _cust.Aid > 0)
                    {
                        clsCommon.CurrentCustomerInfo = await appService.LoadCurrentCustomerData(_cust.Aid);
                    }
                    MyInvoicesList.SelectedIndex = 0;
                    posBTN7.IsEnabled = true;
                    UserDialogs.Instance.HideLoading();
                    posBTN7.IsEnabled = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", clsCommon.IsArabic ? "لم يتم حفظ الفاتورة ؟" : "Invoice not saved ?", "Ok");
                    posBTN7.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // The exception text is rewritten with fixed replacements before being shown. The
                // save button is turned back on so the user can retry.
                var Orign = ex.Message.Replace("203.0.113.10,1803", "Server 3");
                Orign = Orign.Replace("<DB_USER>", "User");
                Orign = Orign.Replace("<DB_PASSWORD>", "Pass");
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", Orign, "Ok");
                posBTN7.IsEnabled = true;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }

        }
        /// <summary>
        /// Checks, line by line, that the source invoice still has enough quantity for the return.
        /// It returns the 1-based number of the first failing line, or 0 when every line passes.
        /// Any exception is swallowed, and the line number found so far is returned.
        /// </summary>
        private async Task<int> CheckInvReturnQty(VisInvoiceInfo Info, int Ret_Inv)
        {
            int QtyLn = 0, Mid = 0;
            double lQty = 0, nQty = 0;
            try
            {
                for (int I = 0; I < _viewModel.UserGridList.Count; I++)
                {
                    Mid = _viewModel.UserGridList[I].GetMID;
                    // Quantities are compared in base units, rounded to 3 decimals. For example, 2
                    // units with a factor of 6 gives 12.
                    nQty = Math.Round(_viewModel.UserGridList[I].GetQuant * _viewModel.UserGridList[I].GetCu, 3);
                    lQty = await appService.GetInvQtyDate(Ret_Inv, Mid, Info.GetIType);
                    lQty = Math.Round(lQty, 3);
                    // When the invoice already has an id, the quantity that invoice already holds
                    // is subtracted first, so editing does not count it twice. With 6 requested, 2
                    // already held and 5 available, the remaining need is 4, and 5 - 4 passes.
                    if (Info.GetIID > 0)
                    {
                        double MyNewQty = nQty;
                        double MyHoldQty = await appService.GetOldInvQtyDate(Info.GetIID, Mid, Info.GetIType);
                        nQty = MyNewQty - MyHoldQty;
                    }
                    // A service result of -1 fails the line outright. Otherwise the line fails
                    // when the available quantity minus the needed quantity is below 0, such as 5
                    // - 6.
                    if (lQty == -1)
                    {
                        QtyLn = I + 1;
                        break;
                    }
                    else if (((lQty) - nQty) < 0)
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
        /// Returns whatever AddInvoiceAsync returns. The caller treats any value above 0 as a
        /// successful post.
        /// </summary>
        public async Task<int> SaveInvoiceDataAsync(VisInvoiceInfo inv)
        {
            try
            {
                return await appService.AddInvoiceAsync(inv);
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Records a visit with state 3 for the saved return, stamped with the device location, the
        /// next visit number, the picked date and time, the session and the delegate. Any failure,
        /// including a save result of 0, is shown as an alert and not rethrown, so the invoice flow
        /// that called it continues.
        /// </summary>
        private async Task visitSave_Clicked(string invNum, int aid)
        {
            VisVisitDataInfo vis = new VisVisitDataInfo();
            try
            {
                (double latitude, double longitude) = await _blueToothService.GetLocationAsync();

                string invNumber = await appService.GetMaxNumVisit("1");
                vis.Number = invNumber;
                vis.Did = clsModule.GetUID;
                vis.Aid = aid;
                vis.BranchID = 0;
                // The location is stored as "longitude~latitude", with longitude first.
                vis.Location = longitude.ToString() + "~" + latitude.ToString();
                string CVDate = clsCommon.IsArabic ? "زيارة تتضمن فاتورة مرتجع مبيع رقم: " + invNum : "Visit includes sales return invoice number: " + invNum;
                vis.Note = CVDate;
                vis.State = 3;
                vis.VDate = MyDate.Date;
                vis.VTime = MyTime.Time.ToString();
                vis.GetSessionID = clsModule.GetSessionId;
                vis.BranchID = _viewModel.invProp.BranchID;
                vis.DelegateID = clsModule.PropDelegateID;
                if (await SaveVisitData(vis) == 0)
                    throw new Exception("Visit was not saved.");
            }
            catch (Exception ex)
            {

                var Orign = ex.Message.Replace("203.0.113.10,1803", "Server 3");
                Orign = Orign.Replace("<DB_USER>", "User");
                Orign = Orign.Replace("<DB_PASSWORD>", "Pass");
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", Orign, "Ok");
            }
        }
        /// <summary>
        /// Returns AddVisit's result, or 0 on any exception. visitSave_Clicked turns that 0 into an
        /// error.
        /// </summary>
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
        /// Only the warehouse is checked: invProp.WID must be above 0. The alert is not awaited, so
        /// the method returns false while the alert is still being shown.
        /// </summary>
        private bool CheckInvoiceInfo()
        {
            bool isOk = true;
            if (_viewModel.invProp.WID <= 0)
            {
                isOk = false;
                string txt = clsCommon.IsArabic ? "المستودع غير محدد ؟" : "Warehouse not selected ?";
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving:", txt, "Ok");
                return (isOk);
            }
            return isOk;
        }
        /// <summary>
        /// Overload of the name that posts through AddInvoice and reports success as a bool, with
        /// false on any exception.
        /// </summary>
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
        private void OnInvListClicked(object sender,EventArgs e)
        {
            // Sizes the item list from the invoice grid's requested height. A grid height of 600
            // gives 410.
            InvItemsHi.HeightRequest = InvoiceGrid.HeightRequest - 190;
        }
        private void OnPressAddItemsClicked(object sender,EventArgs e)
        {
            _viewModel.OnAddItemListViewClicked();

            if (_viewModel.IsMultiSelected)
            {
                // Clearing ItemsSource before assigning the same list makes the list view rebind.
                // Assigning the identical reference alone would not raise a change.
                itemListGrid.ItemsSource = null;
                itemListGrid.ItemsSource = clsCommon.ItemList;
            }
        }
    }
}

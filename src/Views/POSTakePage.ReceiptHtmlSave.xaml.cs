/*
 * Builds the HTML pieces of a printed receipt and saves a voucher for the POS take page. The
 * report header and footer come either from a base64 image or from '~'-separated text turned into
 * table rows. The page header, item table and totals read the page's controls and the view model's
 * UserGridList, ItemsSummary and ItemsTax, and Arabic mode switches labels and alignment.
 * SaveTakeData validates the customer and amount, builds a VisTakePaymentInfo with one detail
 * line, fetches a fresh voucher number, saves through appService, records a visit and can print.
 * The vMy* fields are shared between saving and printing and hold the values the receipt shows.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Models;

namespace lanreTor.Views
{
    public partial class POSTakePage : ContentPage
    {
        /// <summary>
        /// With headerImage the header is only the base64Header data in an img tag. Otherwise
        /// HeaderLeft and HeaderRight are split on '~' and paired row by row, with the left cell
        /// aligned left and the right cell aligned right. Both strings must be non-null in text
        /// mode, since Split is called on them directly.
        /// </summary>
        string GetReportHeader(bool headerImage)
        {
            string r;

            r = "";

            if (headerImage)
            {
                r = r + "<div>" + Environment.NewLine;
                r = r + "<img src='" + base64Header + "' style='max-width: 100%;' alt = 'Header' /> " + Environment.NewLine;
                r = r + "</div>" + Environment.NewLine;
            }

            else
            {
                string[] HeaderLeftArr = HeaderLeft.Split('~');
                string[] HeaderRightArr = HeaderRight.Split('~');

                // li is the larger of the two last indexes and the loop stops before it. With
                // HeaderLeft 'A~B~' (three pieces) and HeaderRight 'X~' (two pieces), li is 2 and
                // the rows are A|X and B|empty. The shorter array is padded with empty cells.
                int li = HeaderLeftArr.Length - 1;

                if (HeaderRightArr.Length - 1 > li)
                    li = HeaderRightArr.Length - 1;

                r = r + "<table style='width:100%; '>" + Environment.NewLine;

                for (int i = 0; i < li; i++)
                {
                    r = r + "<tr style='width:100%'>" + Environment.NewLine;
                    r = r + "<td style='width:50%; text-align: left;'>" + (i < HeaderLeftArr.Length ? HeaderLeftArr[i] : "") + "</td>" + Environment.NewLine;
                    r = r + "<td style='width:50%; text-align: right;'>" + (i < HeaderRightArr.Length ? HeaderRightArr[i] : "") + "</td>" + Environment.NewLine;
                    r = r + "</tr>" + Environment.NewLine;
                }
                r = r + "</table>" + Environment.NewLine;
            }

            // Both branches have already written markup, so r is never empty here and the trailing
            // line break is always added.
            if (!string.IsNullOrEmpty(r))
            {
                r = r + "<br>" + Environment.NewLine;
            }

            return r;
        }
        /// <summary>
        /// Builds a table of the voucher number and the date plus time. When the selected customer
        /// has a nonzero Id it also adds the customer name: NameOther in Arabic mode, NameEnglish
        /// otherwise.
        /// </summary>
        string GetPageHeader()
        {
            string r;
            r = "";

            // The TimeSpan text starts as hh:mm:ss, so the first eight characters drop any
            // fractional seconds; for example 14:05:30.5000000 becomes 14:05:30.
            string hh = MyTime.Time.ToString().Substring(0, 8);

            string ll = MyDate.Date.ToShortDateString() + " " + hh;

            string align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");

            // Starts from a new customer instead of null, so the Id check below can run when
            // nothing is selected in MyCustomerList.
            VisMobileCustomer _cust = new VisMobileCustomer();

            if (MyCustomerList.SelectedIndex != -1)
                _cust = (VisMobileCustomer)MyCustomerList.SelectedItem;

            r = r + "<table style='width:100%; '>" + Environment.NewLine;
            r = r + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                r = r + "<td style='width:100%; " + align + "'>" + "الرقم :" + MyNumber.Text + "</td>" + Environment.NewLine;
            else
                r = r + "<td style='width:100%; " + align + "'>" + "Number :" + MyNumber.Text + "</td>" + Environment.NewLine;
            r = r + "</tr>" + Environment.NewLine;
            r = r + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                r = r + "<td style='width:100%; " + align + "'>" + "التاريخ :" + ll + "</td>" + Environment.NewLine;
            else
                r = r + "<td style='width:100%; " + align + "'>" + "Date :" + ll + "</td>" + Environment.NewLine;
            r = r + "</tr>" + Environment.NewLine;
            if (_cust!=null && _cust.Id != 0)
            {
                r = r + "<tr style='width:100%'>" + Environment.NewLine;
                if (clsCommon.IsArabic)
                    r = r + "<td style='width:100%; " + align + "'>" + "العميل :" + _cust.NameOther + "</td>" + Environment.NewLine;
                else
                    r = r + "<td style='width:100%; " + align + "'>" + "Customer :" + _cust.NameEnglish + "</td>" + Environment.NewLine;
                r = r + "</tr>" + Environment.NewLine;
            }
            r = r + "</table>" + Environment.NewLine;

            if (!string.IsNullOrEmpty(r))
            {
                r = r + "<br>" + Environment.NewLine;
            }

            return r;
        }
        /// <summary>
        /// With footerImage this mirrors the header image. Otherwise the left, center and right
        /// footer strings are combined into one '~'-separated list, and each piece becomes one
        /// centered row.
        /// </summary>
        string GetReportFooter(bool footerImage)
        {
            string r;
            r = "";

            if (footerImage)
            {
                r = r + "<div>" + Environment.NewLine;
                r = r + "<img src='" + base64Footer + "' style='max-width: 100%;' alt = 'Header' /> " + Environment.NewLine;
                r = r + "</div>" + Environment.NewLine;
            }
            else
            {
                string[] FooterArr = null;
                // The non-null footer strings are joined in the order left, center, right.
                if (FooterLeft != null)
                {
                    FooterArr = FooterLeft.Split('~');
                }
                if (FooterCenter != null)
                {
                    // Joining back with '~' restores the previous text, and the next string is
                    // appended with no separator. FooterLeft 'A~B~' plus FooterCenter 'C~' gives
                    // 'A~B~C~', which splits into A, B, C and a final empty piece.
                    FooterArr = ((FooterArr != null ? string.Join("~", FooterArr) : "") + FooterCenter).Split('~');
                }
                if (FooterRight != null)
                {
                    FooterArr = ((FooterArr != null ? string.Join("~", FooterArr) : "") + FooterRight).Split('~');
                }

                int li = 0;
                if (FooterArr != null)
                {
                    // The loop stops before the last piece, so for the four pieces above three
                    // rows are written: A, B and C.
                    li = FooterArr.Length - 1;

                    r = r + "<table style='width:100%; '>" + Environment.NewLine;

                    for (int i = 0; i < li; i++)
                    {
                        r = r + "<tr style='width:100%'>" + Environment.NewLine;
                        r = r + "<td style='width:100%; text-align: center;'>" + FooterArr[i] + "</td>" + Environment.NewLine;
                        r = r + "</tr>" + Environment.NewLine;
                    }
                }
                r = r + "</table>" + Environment.NewLine;
            }

            return r;
        }

        /// <summary>
        /// Writes sub total, total and tax rows from the view model, formatted with two decimals in
        /// the current culture. The total is ItemsSummary plus ItemsTax, so 100 and 15 give 115.00.
        /// </summary>
        string GetPageFooter()
        {
            string r;
            r = "";

            string align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");

            r = r + "<table style='width:100%; '>" + Environment.NewLine;
            r = r + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                r = r + "<td style='width:100%; " + align + "'>" + "مجموع جزئي(ريال) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            else
                r = r + "<td style='width:100%; " + align + "'>" + "Sub Total(SR) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            r = r + "</tr>" + Environment.NewLine;
            r = r + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                r = r + "<td style='width:100%; " + align + "'>" + "الاجمالي(ريال) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            else
                r = r + "<td style='width:100%; " + align + "'>" + "Total(SR) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            r = r + "</tr>" + Environment.NewLine;
            r = r + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                r = r + "<td style='width:100%; " + align + "'>" + "الضريبة(ريال) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            else
                r = r + "<td style='width:100%; " + align + "'>" + "TAX(SR) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            r = r + "</tr>" + Environment.NewLine;
            r = r + "</table>" + Environment.NewLine;

            return r;
        }
        /// <summary>
        /// Renders the item table: a header row of column titles, then one row per UserGridList
        /// entry, showing only the columns that rptOpt enables.
        /// </summary>
        string GetReportDetails()
        {
            string r;
            r = "";

            string align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");
            string pp = (clsCommon.IsArabic ? "dir='rtl'" : "dir='ltr'");

            bool code = false;
            bool desc = true;
            bool qty = true;
            bool unit = false;
            bool price = false;
            bool total = true;
            bool inBorder = false;

            // rptOpt is a bit mask and is read only when positive: bit 1 code, bit 2 description,
            // bit 3 quantity, bit 4 unit, bit 5 price, bit 6 total, bit 16 borders. For example 78
            // (2+4+8+64) shows code, description, quantity and total without borders. Zero or a
            // negative value keeps the defaults set above: description, quantity and total.
            long ll = rptOpt;
            if (rptOpt > 0)
            {
                code = (Convert.ToBoolean(ll & (Convert.ToInt64(Math.Pow(2, 1)))) ? true : false);
                desc = (Convert.ToBoolean(ll & (Convert.ToInt64(Math.Pow(2, 2)))) ? true : false);
                qty = (Convert.ToBoolean(ll & (Convert.ToInt64(Math.Pow(2, 3)))) ? true : false);
                unit = (Convert.ToBoolean(ll & (Convert.ToInt64(Math.Pow(2, 4)))) ? true : false);
                price = (Convert.ToBoolean(ll & (Convert.ToInt64(Math.Pow(2, 5)))) ? true : false);
                total = (Convert.ToBoolean(ll & (Convert.ToInt64(Math.Pow(2, 6)))) ? true : false);
                inBorder = (Convert.ToBoolean(ll & (Convert.ToInt64(Math.Pow(2, 16)))) ? true : false);
            }

            // colsTitle holds custom column titles split on '~' and is read at indexes 1 to 6 in
            // the order code, description, quantity, unit, price, total; index 0 is not read. It
            // must yield at least seven pieces, and an empty piece falls back to the built-in
            // title in the current language. The default of six tildes gives seven empty pieces,
            // so every title is then the built-in one, and the field keeps that default
            // afterwards.
            if (string.IsNullOrEmpty(colsTitle))
                colsTitle = "~~~~~~";

            string[] colsArr = colsTitle.Split('~');
            string code_n = "";
            if (colsArr[1].Length > 0)
                code_n = colsArr[1].Trim();
            else
                code_n = clsCommon.IsArabic ? "رمز" : "CODE";

            string desc_n = "";
            if (colsArr[2].Length > 0)
                desc_n = colsArr[2].Trim();
            else
                desc_n = clsCommon.IsArabic ? "الصنف" : "DESCRIPTION";

            string qty_n = "";
            if (colsArr[3].Length > 0)
                qty_n = colsArr[3].Trim();
            else
                qty_n = clsCommon.IsArabic ? "كمية" : "QTY";

            string unit_n = "";
            if (colsArr[4].Length > 0)
                unit_n = colsArr[4].Trim();
            else
                unit_n = clsCommon.IsArabic ? "وحدة" : "UNIT";

            string price_n = "";
            if (colsArr[5].Length > 0)
                price_n = colsArr[5].Trim();
            else
                price_n = clsCommon.IsArabic ? "سعر" : "PRICE";

            string total_n = "";
            if (colsArr[6].Length > 0)
                total_n = colsArr[6].Trim();
            else
                total_n = clsCommon.IsArabic ? "اجمالي" : "TOTAL";

            // When borders are on, every header and data cell gets a one-pixel black border. When
            // they are off, horizontal rules above and below the table take their place.
            string bb = (inBorder ? "border:1px solid black;" : "border:0px solid black;");

            if (!inBorder)
                r = r + "<hr>";

            // pp sets the table direction, so the columns run right to left in Arabic mode.
            r = r + "<table style='width:100%; ' " + pp + ">" + Environment.NewLine;
            r = r + "<tr style='width:100%; " + bb + " background: WhiteSmoke;'>" + Environment.NewLine;

            // The description column is 50% wide and each other column 10%, so with all six shown
            // the widths add up to 100%.
            if (code)
                r = r + "<th style='width:10%;" + bb + align + "'>" + code_n + "</th>" + Environment.NewLine;
            if (desc)
                r = r + "<th style='width:50%;" + bb + align + "'>" + desc_n + "</th>" + Environment.NewLine;
            if (qty)
                r = r + "<th style='width:10%;" + bb + align + "'>" + qty_n + "</th>" + Environment.NewLine;
            if (unit)
                r = r + "<th style='width:10%;" + bb + align + "'>" + unit_n + "</th>" + Environment.NewLine;
            if (price)
                r = r + "<th style='width:10%;" + bb + align + "'>" + price_n + "</th>" + Environment.NewLine;
            if (total)
                r = r + "<th style='width:10%;" + bb + align + "'>" + total_n + "</th>" + Environment.NewLine;



            r = r + "</tr>" + Environment.NewLine;

            // The total cell is quantity times price, computed here; for example 3 at 2.5 shows
            // 7.5. It uses the default ToString, not the two-decimal format of the page footer.
            for (int i = 0; i < _viewModel.UserGridList.Count; i++)
            {
                r = r + "<tr style='width:100%; " + bb + "'>" + Environment.NewLine;
                if (code)
                    r = r + "<td style='width:10%; " + bb + align + "'>" + _viewModel.UserGridList[i].GetCode + "</td>" + Environment.NewLine;
                if (desc)
                    r = r + "<td style='width:50%; " + bb + align + "'>" + _viewModel.UserGridList[i].GetItemName + "</td>" + Environment.NewLine;
                if (qty)
                    r = r + "<td style='width:10%; " + bb + align + "'>" + _viewModel.UserGridList[i].GetQuant.ToString() + "</td>" + Environment.NewLine;
                if (unit)
                    r = r + "<td style='width:10%; " + bb + align + "'>" + _viewModel.UserGridList[i].GetUnitName + "</td>" + Environment.NewLine;
                if (price)
                    r = r + "<td style='width:10%; " + bb + align + "'>" + _viewModel.UserGridList[i].GetPrice.ToString() + "</td>" + Environment.NewLine;
                if (total)
                    r = r + "<td style='width:10%; " + bb + align + "'>" + ((_viewModel.UserGridList[i].GetQuant * _viewModel.UserGridList[i].GetPrice)).ToString() + "</td>" + Environment.NewLine;
                r = r + "</tr>" + Environment.NewLine;
            }
            r = r + "</table>" + Environment.NewLine;

            if (!inBorder)
                r = r + "<hr>";

            return r;
        }
        /// <summary>
        /// Turns a comma into a dot and accepts the text only if it is digits with at most one dot.
        /// For example '12,5' becomes '12.5', while '1.2.3' puts the previous text back. Empty text
        /// and a lone dot both match the pattern. Any exception, such as a sender that is not an
        /// Entry, is ignored.
        /// </summary>
        private void DecimalEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                Entry entry = (Entry)sender;
                string newText = e.NewTextValue.Replace(',', '.');

                if (System.Text.RegularExpressions.Regex.IsMatch(newText, @"^\d*\.?\d*$"))
                    entry.Text = newText;
                else
                    entry.Text = e.OldTextValue;
            }
            catch (Exception) { }
        }

        private void EditUserItem(object sender, EventArgs e)
        {

        }

        private void Button_Clicked(object sender, EventArgs e)
        {

           
        }

        /// <summary>
        /// Starts the save. SaveTakeData is async void, so this handler returns before the save
        /// finishes.
        /// </summary>
        private void OnSaveCommand(object sender, EventArgs e)
        {
            SaveTakeData();
        }
        /// <summary>
        /// The checks run in this order: customer in the view model, then a selected row in
        /// MyCustomerList, then VoAmount above zero. Each failure shows an alert and returns before
        /// anything is saved. After a successful save, a visit is recorded, the receipt may be
        /// printed and the view model is reset for the next voucher.
        /// </summary>
        private async void SaveTakeData()
        {
            VisTakePaymentInfo Ent = new VisTakePaymentInfo();
            List<VisEntryDetailsInfo> Details = new List<VisEntryDetailsInfo>();
            VisEntryDetailsInfo detailsInfo = new VisEntryDetailsInfo();
             
            string PNote;
            string PDoc;
            double Total;

            // These defaults stay in effect when the amount is not positive: EDtype 2 and both
            // account ids 0.
            double disavTotal = 0;
            string PNum;
            double CValue = 1;
            string Book;
            int DebitAccIDbox = 0;
            int CustAccId = 0;
            int EDtype = 2;
            int ExpId = 0;
            int PDebitProjID;
            int DebitPlanID;

            //check-info
            string checkNo = "";
            string checkDate = "";
            string checkBank = "";

            string InvNum = "0";
            string InvBook = "0";
            int InvType = 0;
            double LastPay = 0.00;

            VisMobileCustomer _cust = null;

            try
            {
                // The vMy* fields are captured before validation, so a rejected save still updates
                // the values that a later print from voucherBtn2 may reuse.
                vMyNumber = MyNumber.Text;
                vMyAmount = MyAmount.Text;
                if (_viewModel.CustomerSelected != null)
                {
                    vMyAgent = lang == "en" ? _viewModel.CustomerSelected.NameEnglish : _viewModel.CustomerSelected.NameOther;
                    vMyTaxNumber = _viewModel.CustomerSelected.TaxIdNumber;
                }
                vMyNote = MyNote.Text;

                if (_viewModel.CustomerSelected == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", _viewModel.IsArab ? " ?الزبون غير محدد" : "Customer not selected ?", "Ok");
                    return;
                }

                if (MyCustomerList.SelectedIndex == -1)
                {
                    string ss;
                    ss = clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?";
                    await Application.Current.MainPage.DisplayAlert("Error saving:", ss, "Ok");
                    return;
                }
                if (_viewModel.VoAmount <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", _viewModel.IsArab ? "قيمة السند غير صحيحة ؟" : "Amount not currect?", "Ok");
                    return;
                }

                CValue = 1;

                if (CValue <= 0)
                    CValue = 1;

                // The amount is parsed with the invariant culture, so a dot is the decimal
                // separator and empty text gives 0. Text that cannot be parsed throws and lands in
                // the catch below.
                double TAmount = (string.IsNullOrEmpty(MyAmount.Text) ? 0 : Convert.ToDouble(MyAmount.Text, System.Globalization.CultureInfo.InvariantCulture));

                if (MyCustomerList.SelectedIndex != -1)
                    _cust = (VisMobileCustomer)MyCustomerList.SelectedItem;


                // First throws when clsCommon.CurrencyList has no currency with the entry's CID,
                // which ends in the catch alert. A rate that is not positive falls back to 1; for
                // example a price of 0 stores CValue 1.
                VisCurrencyInfo currItem = clsCommon.CurrencyList.First(c => c.CID == _viewModel.entProp.GetCID);
                CValue = clsDbase.ToDouble(currItem.Price);
                if (CValue <= 0)
                    CValue = 1;


                // Header Info
                Ent.GetGUID = Guid.NewGuid();


                double TDISAmount = 0;

                int CID = _viewModel.entProp.GetCID;
                PNum = _viewModel.VoNumber;
                PDoc = "";
                PNote = "";

                Book = _viewModel.entProp.GetBook;


                {
                    Ent.GetTotal = TAmount;
                    Ent.GetCID = CID;
                    Ent.GetPnum = PNum;
                    Ent.GetPdoc = (PDoc.Length > 160 ? PDoc.Substring(1, 160) : PDoc);
                    Ent.GetPDate = MyDate.Date;
                    Ent.GetNote = PNote;
                    Ent.GetCValue = CValue;
                    Ent.GetBook = Book;
                    Ent.GetCheckNo = checkNo;
                    Ent.GetCheckDate = checkDate;
                    Ent.GetBank = checkBank;
                    Ent.GetTp = _viewModel.GetTp;
                    Ent.GetAcc181 = _viewModel.entProp.GetAIDbox;
                    Ent.GetAccDis = _viewModel.entProp.GetAIDdis;
                    Ent.GetTotDis = TDISAmount;
                    Ent.GetLic = 0;
                    Ent.GetMyNum = 0;
                    Ent.GetPropID = _viewModel.entProp.GetZPRID;
                    Ent.GetBranchID = _viewModel.entProp.GetBranchID;

                    Ent.GetFUserID = clsModule.GetUID;
                    Ent.GetTUserID = 0;
                    Ent.GetDState = 0;
                    Ent.GetDrem = "";


                    Total = TAmount;

                    // Only a positive amount fills in the accounts. The entry's box account goes
                    // to GetAIDcredit and the customer's account to GetAIDdebt, with EDtype 1. An
                    // empty amount field gives TAmount 0 even when VoAmount passed its check; the
                    // detail then keeps EDtype 2 and both accounts 0.
                    if (Total > 0)
                    {
                        Total = TAmount;
                        DebitAccIDbox = _viewModel.entProp.GetAIDbox;
                        CustAccId = _cust.Aid;
                        EDtype = 1;
                    }

                    disavTotal = 0;

                    // Project and plan ids of 0 or less are stored as -1.
                    PDebitProjID = 0;
                    if (PDebitProjID <= 0)
                        PDebitProjID = -1;

                    DebitPlanID = 0;
                    if (DebitPlanID <= 0)
                        DebitPlanID = -1;

                    InvNum = "0";
                    InvBook = "0";
                    InvType = 0;
                    LastPay = 0.00;

                    Ent.GetInvNum = InvNum;
                    Ent.GetInvBook = InvBook;
                    Ent.GetInvType = InvType;
                    Ent.GetLastPay = LastPay;

                    // A fresh detail object replaces the one created at the top of the method.
                    detailsInfo = new VisEntryDetailsInfo();

                    detailsInfo.GetTag = "";
                    detailsInfo.GetNote = MyNote.Text;
                    detailsInfo.GetDis = disavTotal;
                    detailsInfo.GetEDtype = EDtype;
                    detailsInfo.GetEType = _viewModel.GetTp;
                    detailsInfo.GetEID = ExpId;
                    detailsInfo.GetOrd = 0;

                    detailsInfo.GetCID = CID;
                    detailsInfo.GetMtotal = 0;
                    detailsInfo.GetLtotal = 0;
                    detailsInfo.GetTotal = Total;
                    detailsInfo.GetAIDcredit = DebitAccIDbox;
                    detailsInfo.GetAIDdebt = CustAccId;
                    detailsInfo.GetAIDdis = _viewModel.entProp.GetAIDdis;
                    detailsInfo.GetEDID = 0;
                    detailsInfo.GetLic = 0;
                    detailsInfo.GetANo = "";
                    detailsInfo.GetANa = "";
                    detailsInfo.GetENa = "";
                    detailsInfo.GetdisANa = "";
                    detailsInfo.GetdisENa = "";
                    detailsInfo.GetdisAno = "";
                    detailsInfo.GetProjId = PDebitProjID;
                    detailsInfo.GetASID = 0;
                    detailsInfo.GetIsFinal = 0;

                    detailsInfo.GetInvNum = InvNum;
                    detailsInfo.GetInvBook = InvBook;
                    detailsInfo.GetInvType = InvType;
                    detailsInfo.GetLastPay = LastPay;

                    detailsInfo.GetMt = 0;
                    detailsInfo.GetLColor = 0;
                    detailsInfo.GetPlanID = DebitPlanID;

                    detailsInfo.GetDt2 = DateTime.Now;
                    detailsInfo.GetCID2 = 0;
                    detailsInfo.GetCid_Rate = 0;
                    detailsInfo.GetDelegateID = 0;
                    // The detail shares the header's GUID, which links the line to this voucher.
                    detailsInfo.GetGUID = Ent.GetGUID;

                    Details.Add(detailsInfo);


                }

                Ent.Details = Details;

                // GetMaxNumVoucher is called with the entry's book, the take type, the property id
                // and "1". Its result replaces whatever number the page showed.
                MyNumber.Text = await appService.GetMaxNumVoucher(_viewModel.entProp.GetBook, _viewModel.GetTp, _viewModel.GetPropId, "1");
                Ent.GetPnum = MyNumber.Text;
                vMyNumber = MyNumber.Text;

                // The button stays disabled for the whole save so a second tap cannot submit the
                // same voucher again. It is re-enabled on success, on a failed save or in the catch.
                voucherBtn1.IsEnabled = false;
                // SaveVoucherData turns any exception into 0, so only a positive result counts as
                // saved.
                if (await SaveVoucherData(Ent) > 0)
                {
                    // PNum still holds the view model number read before the fresh number was
                    // fetched, and it is what goes into the visit note. visitSave_Clicked handles
                    // its own errors with an alert and does not stop the rest of this branch.
                    await visitSave_Clicked(PNum, _cust.Aid);

                    // Printing is also switched on when bit 4 (value 16) of the stored
                    // SLSSettingsOptions preference is set. Once set, ToPrinter stays true for
                    // later saves, since nothing in this file clears it.
                    if (!ToPrinter)
                        if (Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 4))))
                            ToPrinter = true;

                    if (ToPrinter)
                    {
                        // The printed values were captured at the start of the method, and the
                        // number again just before saving. The receipt therefore shows the number
                        // stored with the voucher.
                        Task<bool> task = PrintVoucher(vMyNumber, vMyAmount, vMyAgent, vMyTaxNumber, vMyNote);
                        await task;
                        // A second copy is offered only when the first print reports success. The
                        // result of the second print is not acted on.
                        if (task.Result)
                        {
                            string msg = clsCommon.IsArabic ? "هل تريد طباعة نسخة ثانية؟" : "Do you want to print a second copy?";
                            bool answer = await base.DisplayAlert("Visual", msg, "Yes", "No");

                            if (answer)
                            {
                                Task<bool> task2 = PrintVoucher(vMyNumber, vMyAmount, vMyAgent, vMyTaxNumber, vMyNote);
                                await task2;
                                bool a = task2.Result;
                            }
                        }
                    }

                    // After a save the form is reset: the next voucher number, today's date, the
                    // current time as HH:mm and a zero amount.
                    _viewModel.VoNumber = await appService.GetMaxNumVoucher(_viewModel.entProp.GetBook, _viewModel.GetTp, _viewModel.GetPropId, "1");
                    _viewModel.VoDate = DateTime.Now.Date;
                    _viewModel.VoTime = DateTime.Now.ToString("HH:mm");
                    _viewModel.VoAmount = 0;

                    // With no current customer, the picker selection is replaced by a placeholder
                    // with Aid 0. The customer just used is then loaded as the current customer if
                    // its Aid is positive.
                    if (clsCommon.CurrentCustomerInfo == null)
                    {
                        _viewModel.CustomerListSelected = new VisMobileCustomer() { Aid = 0, Number = "Not selected", NameEnglish = "غير محدد", NameOther = "" };
                    }

                    if (clsCommon.CurrentCustomerInfo == null)
                    {
                        if (_cust.Aid > 0)
                        {
                            clsCommon.CurrentCustomerInfo = await appService.LoadCurrentCustomerData(_cust.Aid);
                        }
                    }

                    voucherBtn1.IsEnabled = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", clsCommon.IsArabic ? "لم يتم حفظ السند" : "Voucher not saved", "Ok");
                    voucherBtn1.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure above, including parsing, the currency lookup or fetching the
                // number, ends here with an alert showing the exception message.
                string ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", ss, "Ok");
                voucherBtn1.IsEnabled = true;
            }
        }

        /// <summary>
        /// Copies the picker selection into the view model's CustomerSelected, which SaveTakeData
        /// checks first. A cleared selection (-1) leaves the previous customer in place.
        /// </summary>
        private void OnCustomerChanged(object sender, EventArgs e)
        {
            try
            {
                if (MyCustomerList.SelectedIndex == -1)
                    return;

                _viewModel.CustomerSelected = (VisMobileCustomer)MyCustomerList.SelectedItem;
            }
            catch (Exception ex)
            {
                base.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Once the search text is longer than two characters, filters clsCommon.CustomerList
        /// case-insensitively on NameOther or NameEnglish. An empty box restores the full list, and
        /// one or two characters leave the list as it is.
        /// </summary>
        private void OnSearchPressedCommand(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            List<VisMobileCustomer> _cust = new List<VisMobileCustomer>();
            try
            {
                if (string.IsNullOrEmpty(CustomerCode.Text))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }

                if (CustomerCode.Text.Length > 2)
                {
                    string itmSearch = this.CustomerCode.Text.Trim().ToLower();
                    if (string.IsNullOrEmpty(itmSearch))
                        MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    else
                    {
                        // NameOther is lowered without a null guard, so every customer needs a
                        // non-null NameOther here; a missing NameEnglish counts as empty.
                        _cust = clsCommon.CustomerList.Where(x => x.NameOther.ToLower().Contains(itmSearch) || (x.NameEnglish ?? "").ToLower().Contains(itmSearch)).ToList();
                        MyCustomerList.ItemsSource = _cust;


                        // Every filtered customer matches this test, so each pass moves
                        // SelectedIndex and the loop leaves the last match selected. For example,
                        // three matches end at index 2.
                        for (int i = 0; i < _cust.Count; i++)
                        {
                            string name1 = _cust[i].NameOther.ToLower();
                            string name2 = string.IsNullOrEmpty(_cust[i].NameEnglish) ? name1 : _cust[i].NameEnglish.ToLower();

                            if (name1.Contains(itmSearch) || name2.Contains(itmSearch))
                            {
                                MyCustomerList.SelectedIndex = i;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base.DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Any exception from appService.AddVoucher becomes 0, which SaveTakeData treats as not
        /// saved.
        /// </summary>
        public async Task<int> SaveVoucherData(VisTakePaymentInfo inv)
        {
            try
            {
                return await appService.AddVoucher(inv);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Records a visit for the customer account with the device location, the next visit number
        /// and a note naming the invoice number. All errors, including a zero result from
        /// SaveVisitData, end in an alert here and are not passed to the caller.
        /// </summary>
        private async Task visitSave_Clicked(string invNum, int aid)
        {
            VisVisitDataInfo vis = new VisVisitDataInfo();
            try
            {
                var _cords = await _blueToothService.GetLocationAsync();
                double latitude = _cords.Item1;
                double longitude = _cords.Item2;


                // MyNumber.Text now shows the visit number. The voucher number to print was
                // already captured in vMyNumber, and SaveTakeData later replaces VoNumber.
                MyNumber.Text = await appService.GetMaxNumVisit("1");
                vis.Number = MyNumber.Text;
                vis.Did = clsModule.GetUID;

                vis.Aid =  aid;
                vis.BranchID = 0;
                // Location is stored as longitude then latitude, joined by '~', with the numbers
                // written in the current culture.
                vis.Location = longitude.ToString() + "~" + latitude.ToString();

                string note = "";
                note = clsCommon.IsArabic ? "زيارة تتضمن فاتورة مرتجع مبيع رقم: " + invNum : "Visit includes sales return invoice number: " + invNum;

                vis.Note = note;
                vis.State = 3;
                vis.VDate = MyDate.Date;
                vis.VTime = MyTime.Time.ToString();


                if (await SaveVisitData(vis) == 0)
                    throw new Exception("Visit was not saved.");
            }
            catch (Exception ex)
            {
                string ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", ss, "Ok");
            }
        }
        /// <summary>
        /// Exceptions are swallowed and 0 is returned; the caller reports a 0 as a failed visit save.
        /// </summary>
        public async Task<int> SaveVisitData(VisVisitDataInfo vis)
        {
            try
            {
                return await appService.AddVisit(vis);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns false and shows an alert, without awaiting it, when the invoice properties have
        /// no warehouse (WID 0 or less); otherwise returns true.
        /// </summary>
        bool CheckInvoiceInfo()
        {
            bool ret = true;
            if (_viewModel.invProp.WID <= 0)
            {
                ret = false;
                Application.Current.MainPage.DisplayAlert("Error saving:", clsCommon.IsArabic ? "المستودع غير محدد ؟" : "Warehouse not selected ?", "Ok");
                return ret;
            }
            return ret;
        }
        /// <summary>
        /// Any exception from AddInvoice gives false.
        /// </summary>
        public async Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
        {
            try
            {
                return await appService.AddInvoice(inv);
            }
            catch (Exception ex)
            {
                return false;
            }
        }


        /// <summary>
        /// Prints the current form without saving. The vMy* fields are refreshed first, but with no
        /// selected customer vMyAgent and vMyTaxNumber keep whatever an earlier save or print left
        /// in them.
        /// </summary>
        private async void voucherBtn2_Clicked(object sender, EventArgs e)
        {
            vMyNumber = MyNumber.Text;
            vMyAmount = MyAmount.Text;
            if (_viewModel.CustomerSelected != null)
            {
                vMyAgent = lang == "en" ? _viewModel.CustomerSelected.NameEnglish : _viewModel.CustomerSelected.NameOther;
                vMyTaxNumber = _viewModel.CustomerSelected.TaxIdNumber;
            }
            vMyNote = MyNote.Text;

            await PrintVoucher(vMyNumber, vMyAmount, vMyAgent, vMyTaxNumber, vMyNote);
        }
        /// <summary>
        /// Works like OnSaveCommand and starts SaveTakeData without awaiting it.
        /// </summary>
        private void voucherBtn1_Clicked(object sender, EventArgs e)
        {
            SaveTakeData();
        }

    }

}

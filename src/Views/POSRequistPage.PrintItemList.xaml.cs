/*
 * Produces a sales invoice in two ways and handles the page's item list and row editing.
 * InvoiceToPrint_En sends the invoice line by line to a Bluetooth printer and then sends a QR
 * code. HTML_Invoice builds an HTML receipt out of several helpers: a report header, a page
 * header, an item table, a totals footer, an optional QR image and a report footer. The helpers
 * read layout fields that ReadReportData fills, so ReadReportData has to finish first or those
 * fields keep their earlier values. DoPrintArea puts the page into print mode and
 * OnPrnStatusChanged takes it back out. The item handlers load, search and filter the shared
 * clsCommon.ItemList and clsCommon.Items lists and bind them to itemListGrid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lanreTor.Models;
using lanreTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.QrCode;
namespace lanreTor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class POSRequistPage : ContentPage
    {
        /// <summary>
        /// Prints to the printer named in the "SLSPrinterName" preference. The order is: company
        /// name, address, VAT line, invoice title, number, date, the view model's body text, the
        /// optional footer, a blank line, then the QR code. The three integer arguments to Print
        /// change from line to line. The last one is 1 on every Arabic call and 0 on every English
        /// call. The language is chosen by the lang field, not by clsCommon.IsArabic.
        /// </summary>
        private async void InvoiceToPrint_En(string CompanyName, string VATNumber, string MyAddress)
        {
            try
            {
                // An empty string is the default, so when no footer is stored the footer step
                // below is skipped.
                var pfooter = Xamarin.Essentials.Preferences.Get("SLSPageFooterText", "");
                string myText = "";
                // The body text is built before the printer check, so when no printer is
                // configured this work is thrown away.
                if (lang == "ar")
                {
                    // The Arabic and English builders take the same arguments, in the order
                    // company, address, VAT, amount, tax, number, date and time. Only the language
                    // of the text they return differs.
                    myText += _viewModel.Invoice_Print_Ar_Text(CompanyName, MyAddress, VATNumber, MyAmount.Text, MyTax.Text, MyNumber.Text, MyDate.Date, MyTime.Time.ToString());
                }
                else
                {
                    myText += _viewModel.Invoice_Print_En_Text(CompanyName, MyAddress, VATNumber, MyAmount.Text, MyTax.Text, MyNumber.Text, MyDate.Date, MyTime.Time.ToString());

                }

                // SelectedDevice is read again from preferences on every call. This means a
                // printer change in settings takes effect on the next print without reopening the
                // page.
                SelectedDevice = Xamarin.Essentials.Preferences.Get("SLSPrinterName", "");
                // A missing printer ends the method after the alert and before anything is sent,
                // so nothing is printed partially.
                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    await DisplayAlert("Error", "Please select the printer, and try again.", "Ok");
                    return;
                }

                if (lang == "ar")
                {
                    // The company name and address lines are sent only when they are non-empty.
                    // The VAT line is always sent, so an empty VATNumber still prints its label.
                    if (!string.IsNullOrEmpty(CompanyName))
                    {
                        await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 1);
                    }
                    if (!string.IsNullOrEmpty(MyAddress))
                    {
                        await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 1);
                    }
                    await _blueToothService.Print(SelectedDevice, "الرقم الضريبي: " + VATNumber, 1, 1, 1);
                    await _blueToothService.Print(SelectedDevice, "فاتورة ضريبية مبسطة", 1, 1, 1);
                    // Joins the invoice number and token with " / ". For example, number "1024"
                    // and token "7" print as "1024 / 7".
                    await _blueToothService.Print(SelectedDevice, "الرقم: " + MyNumber.Text + " / " + MyToken.Text, 2, 1, 1);

                    // TimeSpan.ToString for a time of day starts with "hh:mm:ss", so the first
                    // eight characters drop any fraction. For example, 14:05:09.1234567 becomes
                    // "14:05:09".
                    var sTime = MyTime.Time.ToString().Substring(0, 8);
                    string DateAndTime = MyDate.Date.ToShortDateString() + " " + sTime;

                    await _blueToothService.Print(SelectedDevice, "التاريخ: " + DateAndTime, 2, 1, 1);
                    // The view model's body text goes out as one Print call after the header
                    // lines. Its content is whatever Invoice_Print_Ar_Text or
                    // Invoice_Print_En_Text returned.
                    await _blueToothService.Print(SelectedDevice, myText, 2, 0, 1);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 1);
                    }
                    // A lone newline goes last so the paper feeds past the text before the QR code
                    // follows.
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 1);
                }
                else
                {
                    if (!string.IsNullOrEmpty(CompanyName))
                    {
                        await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 0);
                    }
                    if (!string.IsNullOrEmpty(MyAddress))
                    {
                        await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 0);
                    }
                    await _blueToothService.Print(SelectedDevice, "VAT Number: " + VATNumber, 1, 1, 0);
                    await _blueToothService.Print(SelectedDevice, "Simplified vat invoice", 1, 1, 0);
                    await _blueToothService.Print(SelectedDevice, "Number: " + MyNumber.Text + " / " + MyToken.Text, 0, 1, 0);
                    var sTime = MyTime.Time.ToString().Substring(0, 8);
                    string DateAndTime = MyDate.Date.ToShortDateString() + " " + sTime;
                    await _blueToothService.Print(SelectedDevice, "Date: " + DateAndTime, 0, 1, 0);
                    await _blueToothService.Print(SelectedDevice, myText, 0, 0, 0);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 0);
                    }
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 0);
                };

                // The QR payload is built from the date plus the untruncated time string, passed
                // through GetDateString, and then combined with the amount and tax. HTML_Invoice
                // builds its QR data from the same inputs.
                var qrInput = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                var qrCode = _viewModel.GetQRCodeString(qrInput, MyAmount.Text, MyTax.Text);
                // The QR code is sent after the text in both language branches, so it always lands
                // at the bottom of the printed slip.
                await _blueToothService.PrintQR_Sunmi(SelectedDevice, qrCode);


                myText += System.Environment.NewLine;




            }
            catch (Exception ex)
            {
                // The method is async void, so this catch is the only place a printer or
                // formatting exception is seen. Its message is shown to the user and the remaining
                // lines are not sent.
                await DisplayAlert("Error", ex.Message, "Ok");
            }

        }
        private async void OnPrintCommand(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Copies the stored report layout into the page fields that the HTML helpers read. When
        /// GetReportDataAsync returns null or throws, every field keeps its previous value.
        /// </summary>
        private async void ReadReportData()
        {
            try
            {
                lanreTor.Models.VisMobileReportData rptData = new Models.VisMobileReportData();
                rptData = await lanreTor.clsCommon.GetReportDataAsync();

                if (rptData != null)
                {
                    // The header and footer images go straight into img src attributes, and the
                    // text parts are '~'-separated strings that GetReportHeader and
                    // GetReportFooter split.
                    base64Header = rptData.HeaderImage;
                    HeaderLeft = rptData.HeaderLeft;
                    HeaderCenter = rptData.HeaderCenter;
                    HeaderRight = rptData.HeaderRight;
                    base64Footer = rptData.FooterImage;
                    FooterLeft = rptData.FooterLeft;
                    FooterCenter = rptData.FooterCenter;
                    FooterRight = rptData.FooterRight;
                    // rptOpt is a bit mask tested by GetReportDetails and HTML_Invoice. colsTitle
                    // holds the column titles separated by '~'.
                    rptOpt = rptData.ReportOptions;
                    colsTitle = rptData.ColumnsTitle;
                }

            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Returns either a single image block or a two-column text table built from HeaderLeft and
        /// HeaderRight. In the text case both strings must be non-null, because Split is called on
        /// them directly.
        /// </summary>
        private string GetReportHeader(bool headerImage)
        {
            string HeaderStr = "";
            if (headerImage)
            {
                HeaderStr += "<div>" + System.Environment.NewLine;
                HeaderStr += "<img src='" + base64Header + "' style='max-width: 100%;' alt = 'Header' /> " + System.Environment.NewLine;
                HeaderStr += "</div>" + System.Environment.NewLine;
            }
            else
            {
                string[] arrHeaderLeft = HeaderLeft.Split('~');
                string[] arrHeaderRight = HeaderRight.Split('~');
                // The row count is the number of pieces minus one, so each header entry is
                // expected to end with '~'. For example, "A~B~" splits into ["A","B",""] and gives
                // two rows. The longer side sets the count.
                int numRows = arrHeaderLeft.Length - 1;
                if (arrHeaderRight.Length - 1 > numRows)
                {
                    numRows = arrHeaderRight.Length - 1;
                }
                HeaderStr += "<table style='width:100%; '>" + System.Environment.NewLine;

                for (int i = 0; i < numRows; i++)
                {
                    HeaderStr += "<tr style='width:100%'>" + System.Environment.NewLine;
                    // The index guards fill the shorter side with empty cells. For example, left
                    // "A~B~C~" and right "X~" give three rows, with the right cells of rows two
                    // and three left blank.
                    HeaderStr += "<td style='width:50%; text-align: left;'>" + (i < (arrHeaderLeft.Length) ? (arrHeaderLeft[i]) : "") + "</td>" + System.Environment.NewLine;
                    HeaderStr += "<td style='width:50%; text-align: right;'>" + (i < (arrHeaderRight.Length) ? (arrHeaderRight[i]) : "") + "</td>" + System.Environment.NewLine;
                    HeaderStr += "</tr>" + System.Environment.NewLine;
                }
                HeaderStr += "</table>" + System.Environment.NewLine;
            }
            // Both branches above always add markup, so this break is always appended and
            // separates the header from the page header.
            if (!string.IsNullOrEmpty(HeaderStr))
            {
                HeaderStr += "<br>" + System.Environment.NewLine;
            }
            return HeaderStr;
        }
        /// <summary>
        /// Builds a one-column table with the invoice number, date and time, and a customer row.
        /// Labels and alignment follow clsCommon.IsArabic.
        /// </summary>
        private string GetPageHeader()
        {
            string PageHeaderStr = "";
            var sTime = MyTime.Time.ToString().Substring(0, 8);
            string DateAndTime = MyDate.Date.ToShortDateString() + " " + sTime;
            // With nothing selected, this fresh instance stays in place, and the Id check below
            // decides whether a customer row is written.
            var customer = new lanreTor.Models.VisMobileCustomer();
            if (MyCustomerList.SelectedIndex != -1)
            {
                // The cast expects the picker's items to be VisMobileCustomer. Any other type
                // raises InvalidCastException here.
                customer = (lanreTor.Models.VisMobileCustomer)MyCustomerList.SelectedItem;
            }

            // Arabic output aligns cells right and other output aligns them left. The same pair of
            // values is used in GetPageFooter and GetReportDetails.
            string textDirection = !clsCommon.IsArabic ? "text-align:left;" : "text-align:right;";
            PageHeaderStr += "<table style='width:100%; '>" + System.Environment.NewLine;
            PageHeaderStr += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                PageHeaderStr += "<td style='width:100%; " + textDirection + "'>" + "الرقم :" + MyNumber.Text + "</td>" + System.Environment.NewLine;
            }
            else
            {
                PageHeaderStr += "<td style='width:100%; " + textDirection + "'>" + "Number :" + MyNumber.Text + "</td>" + System.Environment.NewLine;
            }
            PageHeaderStr += "</tr>" + System.Environment.NewLine;

            PageHeaderStr += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                PageHeaderStr += "<td style='width:100%; " + textDirection + "'>" + "التاريخ :" + DateAndTime + "</td>" + System.Environment.NewLine;
            }
            else
            {
                PageHeaderStr += "<td style='width:100%; " + textDirection + "'>" + "Date :" + DateAndTime + "</td>" + System.Environment.NewLine;
            }
            PageHeaderStr += "</tr>" + System.Environment.NewLine;
            if (customer != null)
            {
                // A customer with Id 0 gets no row. The Arabic table shows NameOther and the
                // English table shows NameEnglish.
                if (customer.Id != 0)
                {
                    PageHeaderStr += "<tr style='width:100%'>" + System.Environment.NewLine;
                    if (clsCommon.IsArabic)
                    {
                        PageHeaderStr += "<td style='width:100%; " + textDirection + "'>" + "العميل :" + customer.NameOther + "</td>" + System.Environment.NewLine;
                    }
                    else
                    {
                        PageHeaderStr += "<td style='width:100%; " + textDirection + "'>" + "Customer :" + customer.NameEnglish + "</td>" + System.Environment.NewLine;
                    }
                    PageHeaderStr += "</tr>" + System.Environment.NewLine;
                }
            }
            PageHeaderStr += "</table>" + System.Environment.NewLine;
            // The string always holds the table at this point, so the trailing break is always
            // added.
            if (!string.IsNullOrEmpty(PageHeaderStr))
            {
                PageHeaderStr += "<br>" + System.Environment.NewLine;
            }
            return PageHeaderStr;
        }
        /// <summary>
        /// Returns either the footer image or a table of centred lines. The lines come from
        /// FooterLeft, FooterCenter and FooterRight split on '~'.
        /// </summary>
        private string GetReportFooter(bool footerImage)
        {
            string FooterStr = "";
            if (footerImage)
            {
                FooterStr += "<div>" + System.Environment.NewLine;
                FooterStr += "<img src='" + base64Footer + "' style='max-width: 100%;' alt = 'Header' /> " + System.Environment.NewLine;
                FooterStr += "</div>" + System.Environment.NewLine;
            }
            else
            {
                // The non-null parts of FooterLeft, FooterCenter and FooterRight are joined in
                // that order, and their lines are all centred.
                string[] arrFooter = null;

                if (FooterLeft != null)
                {
                    arrFooter = FooterLeft.Split('~');
                }
                if (FooterCenter != null)
                {
                    // Joining the earlier split array with '~' restores its text, so this step
                    // simply appends the next part. For example, "A~B~" plus "C~" gives "A~B~C~",
                    // which is ["A","B","C",""]. A part that lacks a trailing '~' runs into the
                    // next one: "A" plus "C~" gives "AC~".
                    arrFooter = ((arrFooter != null ? string.Join("~", arrFooter) : "") + FooterCenter).Split('~');
                }
                if (FooterRight != null)
                {
                    arrFooter = ((arrFooter != null ? string.Join("~", arrFooter) : "") + FooterRight).Split('~');
                }

                int numRows = 0;
                if (arrFooter != null)
                {
                    // As in the header, the piece after the last '~' is not rendered. "A~B~C~"
                    // yields three rows.
                    numRows = (arrFooter.Length - 1);
                    FooterStr += "<table style='width:100%; '>" + System.Environment.NewLine;
                    for (int i = 0; i < numRows; i++)
                    {
                        FooterStr += "<tr style='width:100%'>" + System.Environment.NewLine;
                        FooterStr += "<td style='width:100%; text-align: center;'>" + (arrFooter[i]) + "</td>" + System.Environment.NewLine;
                        FooterStr += "</tr>" + System.Environment.NewLine;
                    }
                }

                FooterStr += "</table>" + System.Environment.NewLine;
            }
            return FooterStr;

        }
        /// <summary>
        /// Writes three rows: the subtotal, the total (subtotal plus tax) and the tax, all
        /// formatted "n2". For example, ItemsSummary 100 and ItemsTax 15 give 100.00, 115.00 and
        /// 15.00. Group separators follow the current culture, so 1234.5 shows as "1,234.50" under
        /// en-US.
        /// </summary>
        private string GetPageFooter()
        {
            string PageFooterStr = "";
            string textDirection = !clsCommon.IsArabic ? "text-align:left;" : "text-align:right;";
            PageFooterStr += "<table style='width:100%; '>" + System.Environment.NewLine;
            PageFooterStr += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                PageFooterStr += "<td style='width:100%; " + textDirection + "'>" + "مجموع جزئي(ريال) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            else
            {
                PageFooterStr += "<td style='width:100%; " + textDirection + "'>" + "Sub Total(SR) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            PageFooterStr += "</tr>" + System.Environment.NewLine;

            PageFooterStr += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                PageFooterStr += "<td style='width:100%; " + textDirection + "'>" + "الاجمالي(ريال) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            else
            {
                PageFooterStr += "<td style='width:100%; " + textDirection + "'>" + "Total(SR) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            PageFooterStr += "</tr>" + System.Environment.NewLine;

            PageFooterStr += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                PageFooterStr += "<td style='width:100%; " + textDirection + "'>" + "الضريبة(ريال) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            else
            {
                PageFooterStr += "<td style='width:100%; " + textDirection + "'>" + "TAX(SR) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            PageFooterStr += "</tr>" + System.Environment.NewLine;

            PageFooterStr += "</table>" + System.Environment.NewLine;
            return PageFooterStr;
        }
        /// <summary>
        /// Builds the item table. Which columns appear, and whether borders are drawn, is decided
        /// by bits of rptOpt. Column titles come from colsTitle, with language defaults when a
        /// title is empty.
        /// </summary>
        private string GetReportDetails()
        {
            string colHSalesDescription = "", colHCode = "", colHQty = "", colHPrice = "", colHUnitName = "", colHTotal = "";
            string reportDetails = "";
            string textDirection = !clsCommon.IsArabic ? "text-align:left;" : "text-align:right;";
            string inDir = !clsCommon.IsArabic ? "dir='ltr'" : "dir='rtl'";
            // These defaults apply only when rptOpt is zero or negative: name, quantity and total
            // are shown, and there are no borders.
            bool showCode = false;
            bool showName = true;
            bool showQty = true;
            bool showUnit = false;
            bool showPrice = false;
            bool showTotal = true;
            bool printBorders = false;

            long rptOptions = rptOpt;
            // Bit 1 is code, 2 is name, 3 is quantity, 4 is unit, 5 is price, 6 is total and 16 is
            // borders. Bit 0 is not read here. For example, rptOpt 78 (2+4+8+64) shows code, name,
            // quantity and total without borders. Any positive mask replaces every default.
            if (rptOpt > 0)
            {
                if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 1))))
                {
                    showCode = true;
                }
                else
                {
                    showCode = false;
                }

                if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 2))))
                {
                    showName = true;
                }
                else
                {
                    showName = false;
                }

                if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 3))))
                {
                    showQty = true;
                }
                else
                {
                    showQty = false;
                }

                if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 4))))
                {
                    showUnit = true;
                }
                else
                {
                    showUnit = false;
                }

                if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 5))))
                {
                    showPrice = true;
                }
                else
                {
                    showPrice = false;
                }

                if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 6))))
                {
                    showTotal = true;
                }
                else
                {
                    showTotal = false;
                }
                if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 16))))
                {
                    printBorders = true;
                }
                else
                {
                    printBorders = false;
                }

            }
            // An empty colsTitle is stored back into the field as six tildes. That splits into
            // seven empty parts, so indexes 1 to 6 below exist. A stored title string must also
            // have at least seven parts. Index 0 is never used.
            if (string.IsNullOrEmpty(colsTitle))
            {
                colsTitle = "~~~~~~";
            }
            string[] arrSSTitle = colsTitle.Split('~');
            // A non-empty part is trimmed and used as the title. An empty part falls back to the
            // Arabic or English default.
            colHCode = arrSSTitle[1].Length > 0 ? arrSSTitle[1].Trim() : (clsCommon.IsArabic ? "رمز" : "CODE");
            colHSalesDescription = arrSSTitle[2].Length > 0 ? arrSSTitle[2].Trim() : (clsCommon.IsArabic ? "الصنف" : "DESCRIPTION");
            colHQty = arrSSTitle[3].Length > 0 ? arrSSTitle[3].Trim() : (clsCommon.IsArabic ? "كمية" : "QTY");
            colHUnitName = arrSSTitle[4].Length > 0 ? arrSSTitle[4].Trim() : (clsCommon.IsArabic ? "وحدة" : "UNIT");
            colHPrice = arrSSTitle[5].Length > 0 ? arrSSTitle[5].Trim() : (clsCommon.IsArabic ? "سعر" : "PRICE");
            colHTotal = arrSSTitle[6].Length > 0 ? arrSSTitle[6].Trim() : (clsCommon.IsArabic ? "اجمالي" : "TOTAL");

            // Without borders the cells get a zero-width border, and horizontal rules are drawn
            // above and below the table instead.
            string visiblityBorder = printBorders ? "border:1px solid black;" : "border:0px solid black;";
            if (!printBorders)
                reportDetails += "<hr>";
            // dir sets the table's reading direction to match the alignment chosen above,
            // right-to-left for Arabic.
            reportDetails += "<table style='width:100%; ' " + inDir + ">" + System.Environment.NewLine;
            reportDetails += "<tr style='width:100%; " + visiblityBorder + " background: WhiteSmoke;'>" + System.Environment.NewLine;
            if (showCode)
            {
                reportDetails += "<th style='width:10%;" + visiblityBorder + textDirection + "'>" + colHCode + "</th>" + System.Environment.NewLine;
            }
            if (showName)
            {
                reportDetails += "<th style='width:50%;" + visiblityBorder + textDirection + "'>" + colHSalesDescription + "</th>" + System.Environment.NewLine;
            }
            if (showQty)
            {
                reportDetails += "<th style='width:10%;" + visiblityBorder + textDirection + "'>" + colHQty + "</th>" + System.Environment.NewLine;
            }
            if (showUnit)
            {
                reportDetails += "<th style='width:10%;" + visiblityBorder + textDirection + "'>" + colHUnitName + "</th>" + System.Environment.NewLine;
            }
            if (showPrice)
            {
                reportDetails += "<th style='width:10%;" + visiblityBorder + textDirection + "'>" + colHPrice + "</th>" + System.Environment.NewLine;
            }
            if (showTotal)
            {
                reportDetails += "<th style='width:10%;" + visiblityBorder + textDirection + "'>" + colHTotal + "</th>" + System.Environment.NewLine;
            }
            reportDetails += "</tr>" + System.Environment.NewLine;
            // One row is written per entry in UserGridList, in list order. The total cell is
            // quantity times price in plain ToString form, not "n2". For example, 3 times 2.5
            // shows as "7.5".
            for (int i = 0; i < _viewModel.UserGridList.Count; i++)
            {
                reportDetails += "<tr style='width:100%; " + visiblityBorder + "'>" + System.Environment.NewLine;
                if (showCode)
                {
                    reportDetails += "<td style='width:10%; " + visiblityBorder + textDirection + "'>" + _viewModel.UserGridList[i].GetCode + "</td>" + System.Environment.NewLine;
                }
                if (showName)
                {
                    reportDetails += "<td style='width:50%; " + visiblityBorder + textDirection + "'>" + _viewModel.UserGridList[i].GetItemName + "</td>" + System.Environment.NewLine;
                }
                if (showQty)
                {
                    reportDetails += "<td style='width:10%; " + visiblityBorder + textDirection + "'>" + _viewModel.UserGridList[i].GetQuant.ToString() + "</td>" + System.Environment.NewLine;
                }
                if (showUnit)
                {
                    reportDetails += "<td style='width:10%; " + visiblityBorder + textDirection + "'>" + _viewModel.UserGridList[i].GetUnitName + "</td>" + System.Environment.NewLine;
                }
                if (showPrice)
                {
                    reportDetails += "<td style='width:10%; " + visiblityBorder + textDirection + "'>" + _viewModel.UserGridList[i].GetPrice.ToString() + "</td>" + System.Environment.NewLine;
                }
                if (showTotal)
                {
                    reportDetails += "<td style='width:10%; " + visiblityBorder + textDirection + "'>" + (_viewModel.UserGridList[i].GetQuant * _viewModel.UserGridList[i].GetPrice).ToString() + "</td>" + System.Environment.NewLine;
                }
                reportDetails += "</tr>" + System.Environment.NewLine;
            }
            reportDetails += "</table>" + System.Environment.NewLine;
            if (!printBorders)
                reportDetails += "<hr>";
            return reportDetails;
        }
        /// <summary>
        /// Assembles the receipt HTML for a web view. qrArray is embedded as a base64 data URI
        /// labelled image/png, and the view model's QrBarcode is updated with the same payload that
        /// is set on prnQRCode.
        /// </summary>
        private async Task<HtmlWebViewSource> HTML_Invoice(byte[] qrArray)
        {

            var customer = new lanreTor.Models.VisMobileCustomer();
            if (MyCustomerList.SelectedIndex != -1)
            {
                var myCust = (lanreTor.Models.VisMobileCustomer)MyCustomerList.SelectedItem;
            }

            string rqrCodeImage = "";

            // The QR payload uses the same date, time, amount and tax inputs as the printer path.
            // The receipt's QR data therefore matches the Bluetooth QR for the same invoice.
            string qrDate = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
            string qrData = _viewModel.GetQRCodeString(qrDate, MyAmount.Text, MyTax.Text);

            prnQRCode.BarcodeValue = qrData;
            var imageSource = prnQRCode.Source;

            bool showPageHeaderImage = false;
            bool showPageFooterImage = false;
            bool showQRCode = false;
            bool printLinesOnly = false;

            long rptOptions = rptOpt;




            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 7))))
            {
                showQRCode = true;
            }
            else
            {
                showQRCode = false;
            }

            // Bit 12 makes the report header an image instead of the HeaderLeft/HeaderRight table.
            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 12))))
            {
                showPageHeaderImage = true;
            }
            else
            {
                showPageHeaderImage = false;
            }
            // Bit 13 makes the report footer an image instead of the table built from the three
            // footer strings.
            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 13))))
            {
                showPageFooterImage = true;
            }
            else
            {
                showPageFooterImage = false;
            }
            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 15))))
            {
                showQRCode = true;
            }
            else
            {
                showQRCode = false;
            }

            // Base64 of the supplied bytes with a data-URI prefix, so the image needs no separate
            // file.
            rqrCodeImage = Convert.ToBase64String(qrArray);
            rqrCodeImage = "data:image/png;base64," + rqrCodeImage;

            _viewModel.QrBarcode = qrData;
            HtmlWebViewSource mdpiReceipt = new HtmlWebViewSource();
            // The section order is fixed: report header, page header, item table, totals, optional
            // QR image, a rule, then the report footer.
            mdpiReceipt.Html = "<html>" + System.Environment.NewLine;
            mdpiReceipt.Html += "<div class='container' style='width:100%'>" + System.Environment.NewLine;
            mdpiReceipt.Html += GetReportHeader(showPageHeaderImage);  // Return report header.

            mdpiReceipt.Html += GetPageHeader();

            mdpiReceipt.Html += GetReportDetails();

            mdpiReceipt.Html += GetPageFooter();

            // QR Image
            if (showQRCode)
            { 
                mdpiReceipt.Html += "<div style='text-align:center'; height: 320px;>" + System.Environment.NewLine;
                mdpiReceipt.Html += "<img src=' " + rqrCodeImage + "' style='width: 300px; height: 300px;'  alt = 'QrCode' /> " + System.Environment.NewLine;
                mdpiReceipt.Html += "</div>" + System.Environment.NewLine;

            }

            // Print upper line before footer.
            if (!printLinesOnly)
                mdpiReceipt.Html += "<hr>";

            mdpiReceipt.Html += GetReportFooter(showPageFooterImage);
            mdpiReceipt.Html += "</div>" + System.Environment.NewLine;
            mdpiReceipt.Html += "</html>";
            return mdpiReceipt;
        }
        /// <summary>
        /// Switches the page to invoice part 4 and clears the background. It then moves every
        /// toolbar item into invToolBar before awaiting appService.Print. OnPrnStatusChanged puts
        /// the items and the background back.
        /// </summary>
        private async void DoPrintArea()
        {
            ShowInvoicePart(4);
            BackgroundImageSource = null;
            // The items are copied before Clear so they can be restored afterwards. Clearing first
            // would lose them.
            foreach (var item in visRequistForm.ToolbarItems)

            {
                invToolBar.Add(item);
            }
            visRequistForm.ToolbarItems.Clear();
            // IsPrinting is set to 0 before the await and to the value Print returns after it.
            IsPrinting = 0;
            IsPrinting = await appService.Print();

        }
        /// <summary>
        /// Restores the page only when prnStatus reads 1. Convert.ToInt32 returns 0 for null text
        /// and throws FormatException for non-numeric text.
        /// </summary>
        private void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
        {
            if (Convert.ToInt32(prnStatus.Text) == 1)
            {
                BackgroundImageSource = "background.jpg";
                foreach (var item in invToolBar)
                {
                    visRequistForm.ToolbarItems.Add(item);
                }
                // invToolBar is emptied after restoring, so a later DoPrintArea starts from an
                // empty list and no item is added twice.
                invToolBar.Clear();

                ShowInvoicePart(3);
            }
        }

        /// <summary>
        /// Binds the grid to the shared full item list and shows part 5, the item picker.
        /// btnAddItem2 below does the same.
        /// </summary>
        private void OnShowItemListViewCommand(object sender, EventArgs e)
        {
            itemListGrid.ItemsSource = clsCommon.ItemList;
            ShowInvoicePart(5);
        }
        private void OnCloseItemListView(object sender, EventArgs e)
        {
            ShowInvoicePart(1);
        }
        /// <summary>
        /// The tapped item is stored with an as-cast. A tapped object that is not VisMatMoves
        /// stores null, and editRow then does nothing.
        /// </summary>
        private void gridItemSelected(object sender, ItemTappedEventArgs e)
        {
            VisMatMoves selectedItem = e.Item as VisMatMoves;
            _viewModel.MyItemSelected = selectedItem;

        }
        /// <summary>
        /// Rebinding to UserGridList shows the latest rows. EndRefresh stops the list's
        /// pull-to-refresh indicator.
        /// </summary>
        public void RefreshItemListGrid()
        {
            lstUserItems.ItemsSource = _viewModel.UserGridList;
            lstUserItems.EndRefresh();
        }
        /// <summary>
        /// Selects the whole entry text on focus so that typing replaces it. The change is posted
        /// to the main thread instead of being made inside the focus event. For example, text
        /// "12.5" selects four characters, and null text selects none.
        /// </summary>
        private void ItemQty_Focused(object sender, FocusEventArgs e)
        {
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ItemQty.CursorPosition = 0;
                ItemQty.SelectionLength = ItemQty.Text != null ? ItemQty.Text.Length : 0;
            });
        }

        /// <summary>
        /// Same select-all behaviour as ItemQty_Focused, applied to the price entry.
        /// </summary>
        private void ItemPrice_Focused(object sender, FocusEventArgs e)
        {
            Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ItemPrice.CursorPosition = 0;
                ItemPrice.SelectionLength = ItemPrice.Text != null ? ItemPrice.Text.Length : 0;
            });
        }

        private void btnAddItem2(object sender, EventArgs e)
        {
            itemListGrid.ItemsSource = clsCommon.ItemList;
            ShowInvoicePart(5);
        }

        private void lstUserItems_Refreshing(object sender, EventArgs e)
        {
            RefreshItemListGrid();
        }

        /// <summary>
        /// When the selection is cleared (index -1) the handler returns, so the view model keeps
        /// the previously selected customer.
        /// </summary>
        private void OnCustomerChanged(object sender, EventArgs e)
        {
            if (MyCustomerList.SelectedIndex == -1)
            {
                return;
            }
            _viewModel.CustomerSelected = (lanreTor.Models.VisMobileCustomer)MyCustomerList.SelectedItem;

        }

        /// <summary>
        /// Loads the items of the selected category. It does nothing while the shared category list
        /// is null or empty. A null SelectedItem with a valid index falls back to the first
        /// category.
        /// </summary>
        private void OnCategoryChanged(object sender, EventArgs e)
        {
            if ((clsCommon.CategoryList == null) || (!clsCommon.CategoryList.Any()))
            {
                return;
            }
            var category = new lanreTor.Models.VisMobileItemCategory();
            if (MyCategoryList.SelectedIndex != -1)
            {
                category = (lanreTor.Models.VisMobileItemCategory)MyCategoryList.SelectedItem;
            }
            if (category == null)
            {
                category = clsCommon.CategoryList[0];
            }
            if (category == null)
            {
                return;
            }
            if (category != null)
            {

                FullItemsFromCat(category.Id);
            }
        }

        /// <summary>
        /// Fills clsCommon.ItemList from the category (cat 0 loads every item), sets the
        /// display-language names, and rebuilds clsCommon.Items as copies for the grid. The finally
        /// block binds the grid even when loading throws, showing whatever Items held by then.
        /// </summary>
        private async void FullItemsFromCat(int cat)
        {
            try
            {
                // Items is replaced with a new list before loading starts, so items from an
                // earlier category never stay in the grid.
                clsCommon.Items = new List<lanreTor.Models.VisMobileItem>();
                var item = new lanreTor.Models.VisMobileItem();
                if (cat != 0)
                {
                    clsCommon.ItemList = await appService.LoadItemsListFromCategory(cat);
                }
                else
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var Grid in clsCommon.ItemList)
                    {
                        // FullName and UFullName on the shared list objects hold the name and unit
                        // in the current display language.
                        Grid.FullName = clsCommon.IsArabic ? Grid.NameOther : Grid.NameEnglish;
                        Grid.UFullName = clsCommon.IsArabic ? Grid.UnitNameOther : Grid.UnitNameEnglish;
                    }
                }

                if (clsCommon.ItemList != null)
                {
                    foreach (lanreTor.Models.VisMobileItem dtl in clsCommon.ItemList)
                    {
                        // For Arabic, the copies swap the English and Other fields so that
                        // NameEnglish holds the displayed name. For example, NameEnglish X and
                        // NameOther Y become NameEnglish Y and NameOther X. For English the fields
                        // are copied unchanged.
                        item = new lanreTor.Models.VisMobileItem()
                        {
                            Id = dtl.Id,
                            NameEnglish = clsCommon.IsArabic ? dtl.NameOther : dtl.NameEnglish,
                            NameOther = clsCommon.IsArabic ? dtl.NameEnglish : dtl.NameOther,
                            Image = dtl.Image,
                            Price = dtl.Price,
                            UnitNameEnglish = clsCommon.IsArabic ? dtl.UnitNameOther : dtl.UnitNameEnglish,
                            UnitNameOther = clsCommon.IsArabic ? dtl.UnitNameEnglish : dtl.UnitNameOther,
                            CategoryId = dtl.CategoryId

                        };
                        clsCommon.Items.Add(item);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }
            }
            catch (Exception Excep)
            {
            }
            finally
            {
                itemListGrid.ItemsSource = clsCommon.Items;
            }
        }
        private void EditUserItem(object sender, EventArgs e)
        {
        }

        private void Button_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Clears the grid, loads the items that match the search text (or all items when the box
        /// is empty), and maps them as in FullItemsFromCat. It then removes categories that the
        /// current branch excludes.
        /// </summary>
        private async void GetSearchResult()
        {
            itemListGrid.ItemsSource = null;
            string searchValue = itemListSearch2.Text;
            if (!string.IsNullOrEmpty(searchValue))
            {
                searchValue.ToLower();
            }
            try
            {
                clsCommon.Items = new List<lanreTor.Models.VisMobileItem>();
                var item = new lanreTor.Models.VisMobileItem();
                // An empty search box falls back to LoadItemsList(0), the same full load that
                // category 0 uses.
                if (!string.IsNullOrEmpty(searchValue))
                {
                    clsCommon.ItemList = await appService.LoadItemsListFromSearch(searchValue);
                }
                else
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }

                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var Grid in clsCommon.ItemList)
                    {
                        Grid.FullName = clsCommon.IsArabic ? Grid.NameOther : Grid.NameEnglish;
                        Grid.UFullName = clsCommon.IsArabic ? Grid.UnitNameOther : Grid.UnitNameEnglish;
                    }
                }

                if (clsCommon.ItemList != null)
                {
                    foreach (lanreTor.Models.VisMobileItem dtl in clsCommon.ItemList)
                    {
                        item = new lanreTor.Models.VisMobileItem()
                        {
                            Id = dtl.Id,
                            NameEnglish = clsCommon.IsArabic ? dtl.NameOther : dtl.NameEnglish,
                            NameOther = clsCommon.IsArabic ? dtl.NameEnglish : dtl.NameOther,
                            Image = dtl.Image,
                            Price = dtl.Price,
                            UnitNameEnglish = clsCommon.IsArabic ? dtl.UnitNameOther : dtl.UnitNameEnglish,
                            UnitNameOther = clsCommon.IsArabic ? dtl.UnitNameEnglish : dtl.UnitNameOther,
                            CategoryId = dtl.CategoryId

                        };
                        clsCommon.Items.Add(item);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }
                // This applies only when a branch is set. Each permission with Com equal to the
                // branch id and Kind 0 names a category id in Tp. For example, Tp 5 removes every
                // item with CategoryId 5, and category 5 from the picker list.
                if (lanreTor.clsModule.GetBranchId > 0)
                {
                    // The removal touches CategoryList, ItemList and clsCommon.Items, which the
                    // grid lists.
                    List<lanreTor.VisBranchPerm> dtlList = clsCommon.BranchsPermissionList.Where(p => p.Com == lanreTor.clsModule.GetBranchId && p.Kind == 0).ToList();
                    foreach (lanreTor.VisBranchPerm dtl in dtlList)
                    {
                        clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
                        // Where creates a new list, so the grid's earlier binding still points at
                        // the unfiltered list. The finally block rebinds it.
                        clsCommon.Items = clsCommon.Items.Where(a => a.CategoryId != dtl.Tp).ToList();
                        var acat = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                        if (acat != null)
                        {
                            clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                        }
                    }
                }
            }
            catch (Exception Excep)
            {
            }
            finally
            {
                itemListGrid.ItemsSource = clsCommon.Items;
            }
        }
        /// <summary>
        /// GetSearchResult is async void, so the click returns at once and the grid updates when
        /// loading finishes.
        /// </summary>
        private void SearchButton_Clicked(object sender, EventArgs e)
        {
            GetSearchResult();
        }

        /// <summary>
        /// Copies the selected row's item, quantity, price and tax rate into the entry fields. It
        /// stores the row's GetOrd in itemRowNumber, clears the code box, makes VisItemsP2 visible
        /// instead of VisItemsP1, and shows part 2. It does nothing when no row is selected.
        /// </summary>
        private void editRow(object sender, EventArgs e)
        {
            if (_viewModel.MyItemSelected == null)
            {
                return;
            }
            SetItemSelected(_viewModel.MyItemSelected.GetMID);
            ItemQty.Text = _viewModel.MyItemSelected.GetQuant.ToString();
            ItemPrice.Text = _viewModel.MyItemSelected.GetPrice.ToString();
            ItemTax.Text = _viewModel.MyItemSelected.GetTaxRate.ToString();
            itemRowNumber = _viewModel.MyItemSelected.GetOrd;
            ItemCode.Text = "";
            _viewModel.VisItemsP1 = false;
            _viewModel.VisItemsP2 = !_viewModel.VisItemsP1;

            ShowInvoicePart(2);
        }
        /// <summary>
        /// Saving is left entirely to SaveOrderData, and this handler adds no checks of its own.
        /// </summary>
        private void OnSaveCommand(object sender, EventArgs e)
        {

            SaveOrderData();
        }

    }

}

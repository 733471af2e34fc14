/*
 * Prints the current sale invoice, and loads, searches and filters the item list for the sale
 * screen. OnPrintCommand counts earlier prints, then PrintCommand picks a printer. By bits of the
 * stored settings options, it sends the invoice as an HTML page through IWebPrintService, to
 * InvoiceToPrint_En, or as Bluetooth data built by the view model. HTML_Invoice assembles the HTML
 * page from header, page header, item table, totals, QR image and footer pieces, which read the
 * layout fields that ReadReportData fills from the selected report. Loading items by category or
 * search text rebuilds the shared clsCommon.ItemList and clsCommon.Items lists and rebinds
 * itemListGrid to Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using lanreTor.ViewModels;
using lanreTor.Views;
using ZXing.Net.Mobile.Forms;
using Xamarin.Essentials;
using System.Net;
using System.Net.Http;
using System.IO;
using lanreTor.Models;

namespace lanreTor.Views
{
    public partial class SaleTabsForm : ContentPage
    {
        /// <summary>
        /// Turns a typed comma into a dot and keeps only text made of digits with at most one dot.
        /// For example "12,5" becomes "12.5", while "1.2.3" or "-4" puts back the previous text.
        /// Empty text and a lone "." pass the check.
        /// </summary>
        private void DecimalEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writing a changed value to entry.Text raises TextChanged once more. That pass finds
            // no comma, matches, and writes the same text again, so the handler settles after one
            // extra call.
            var entry = (Entry)sender;

            // Replace comma with dot
            var newValue = e.NewTextValue.Replace(',', '.');

            // Check if the input matches the pattern for positive decimal numbers
            if (System.Text.RegularExpressions.Regex.IsMatch(newValue, @"^\d*\.?\d*$"))
            {
                // If the input is valid, update the entry's text
                entry.Text = newValue;
            }
            else
            {
                // If the input is invalid, revert to the previous value
                entry.Text = e.OldTextValue;
            }
        }


        /// <summary>
        /// Does nothing when the user is blocked from new prints. Otherwise the print number passed
        /// on is one past the number of prints already stored for this invoice, e.g. two earlier
        /// prints give 3.
        /// </summary>
        private async void OnPrintCommand(System.Object sender, System.EventArgs e)
        {
            if (clsModule.PropUserBlockNewPrint)
                return;

            // entGetGUID and entGetTp identify the invoice both here and in AddInvoicePrint, so
            // the count grows by one with each print that PrintCommand records.
            int pCnt = await clsCommon.appService.GetCountInvoicePrint(entGetGUID,entGetTp);

            await PrintCommand(MyNumber.Text, MyAmount.Text, MyTax.Text,MyDiscount.Text,MyRowDis.Text, pCnt+1);
        }
        /// <summary>
        /// Returns true only after a print was sent and recorded; missing items or any exception
        /// return false. The print button is disabled for the whole call and set back to AllowPrint
        /// in finally, so it cannot be tapped again until this finishes.
        /// </summary>
        private async Task<bool> PrintCommand(string invNumber, string invAmount, string invTax, string invDiscount, string invRowDis,int pCnt)
        {
            try
            {
                posBTN8.IsEnabled = false;
                // The printer is chosen in three steps. First comes the stored name, which is
                // "InnerPrinter" when the setting was never written. If the stored name is empty,
                // the first discovered device is used and saved for next time. If no device is
                // known, "InnerPrinter" is used.
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    if (clsCommon.DeviceList.Count > 0)
                    {
                        SelectedDevice = clsCommon.DeviceList[0];
                        Preferences.Set("SLSPrinterName", SelectedDevice);
                    }
                }
                if (string.IsNullOrEmpty(SelectedDevice))
                    SelectedDevice = "InnerPrinter";

                // A null list and an empty list both give the same alert and stop before anything
                // is printed or counted.
                if (_viewModel.UserGridList == null)
                {
                     await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving",
                          (lang == "ar") ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?",
                          "Ok");
                    return false;
                }
                if (_viewModel.UserGridList.Count <=0)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving",
                         (lang == "ar") ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?",
                         "Ok");
                    return false;
                }

                MyPrintArea.HorizontalOptions =
                        (lang == "en") ? LayoutOptions.StartAndExpand : LayoutOptions.StartAndExpand;

                // Without a picker selection a new customer object is used, so the Bluetooth path
                // still has an object to read names from.
                VisMobileCustomer myCus = new VisMobileCustomer();
                if (MyCustomerList.SelectedIndex != -1)
                    myCus = (VisMobileCustomer)MyCustomerList.SelectedItem;


                var CompanyName = Preferences.Get("SLSCompanyName", "");

                var CompanyIDNum = Preferences.Get("SLSVATNumber", "");

                var address = Preferences.Get("SLSAddress", "");

                // propOptions is a bit set. Bit 5 (value 32) routes to the HTML print path;
                // otherwise bit 3 (value 8) routes to InvoiceToPrint_En; with neither bit the
                // Bluetooth service prints. For example 40 has both bits and takes the HTML path,
                // because bit 5 is tested first.
                var propOptions = Preferences.Get("SLSSettingsOptions", 0);

                // The date text and QR string are built from the page's date and time pickers
                // together with the amount and tax passed in.
                var sd = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                string qrS = _viewModel.GetQRCodeString(sd, invAmount, invTax);

                // Check if PDF print is selected.
                if (Convert.ToBoolean(propOptions & (Convert.ToInt64(Math.Pow(2, 5)))))
                {
                    var browser = new WebView();

                    var printService = DependencyService.Get<IWebPrintService>();
                    // The QR string is rendered to a 220 by 220 image, whose bytes HTML_Invoice
                    // embeds as a base64 PNG.
                    var imageArray = printService.ConvertImageStream(qrS, 220, 220);

                    var htmlSource = new HtmlWebViewSource();
                    htmlSource = (HtmlWebViewSource)await HTML_Invoice(imageArray);

                    browser.Source = htmlSource;
                    // The WebView is created only to carry the HTML and is handed straight to the
                    // print service; it is never placed on the page.
                    printService.Print(browser);
                }
                else
                {
                    if (Convert.ToBoolean(propOptions & (Convert.ToInt64(Math.Pow(2, 3)))))
                    {
                        // Only this path receives pCnt, the print number computed in
                        // OnPrintCommand.
                        InvoiceToPrint_En(CompanyName, CompanyIDNum, address, invNumber, invAmount, invTax, invDiscount,invRowDis,pCnt );
                    }
                    else
                    {
                        // The last argument picks the layout: 0 for English and 1 otherwise. The
                        // customer name follows the same language choice.
                        await _blueToothService.Print(SelectedDevice, _viewModel.Print_Invoice_Data(CompanyName, address, CompanyIDNum,
                            invAmount, invTax, invNumber, MyDate.Date, MyTime.Time.ToString(),
                            (lang == "en") ? myCus.NameEnglish : myCus.NameOther), 0, 0, (lang == "en") ? 0 : 1);
                    }
                }

                // Recorded only after the chosen path returned without throwing, so a failed print
                // does not raise the count read by OnPrintCommand.
                await clsCommon.appService.AddInvoicePrint(entGetGUID, entGetTp);

                return true;
            }
            catch (Exception ex)
            {
                // The exception message is shown as is and false is returned, so AddInvoicePrint
                // is skipped for this attempt.
                await DisplayAlert("Error,1", ex.Message, "Ok");
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns for a missing item list.
                posBTN8.IsEnabled = AllowPrint;
            }
        }
        /// <summary>
        /// Copies the selected report's layout into the fields read by GetReportHeader,
        /// GetReportFooter, GetReportDetails and HTML_Invoice, so it has to run before the HTML
        /// invoice is built. A missing report setting shows an alert. Any other failure, such as a
        /// stored value that is not a GUID, is swallowed and leaves the fields as they were.
        /// </summary>
        private async void ReadReportData()
        {
            try
            {
                var rVal = Preferences.Get("SLSSaleReportPropId", "");
                if (string.IsNullOrEmpty(rVal))
                {
                    await DisplayAlert("Error", "The invoice report not selected ?", "Ok");
                    return;
                }
                var reportId = new Guid(rVal);

                var reportData = await clsCommon.appService.GetReportDataAsync(reportId);

                // A null result also leaves every layout field unchanged.
                if (reportData != null)
                {
                    // Images arrive as raw base64 and get a data URI prefix, so they can be used
                    // directly as img sources; an empty image stays empty.
                    base64Header = reportData.HeaderImage;
                    if (!string.IsNullOrEmpty(base64Header))
                        base64Header = "data:image/png;base64," + base64Header; ;
                    HeaderLeft = reportData.HeaderLeft;
                    HeaderCenter = reportData.HeaderCenter;
                    HeaderRight = reportData.HeaderRight;

                    base64Footer = reportData.FooterImage;
                    FooterLeft = reportData.FooterLeft;
                    FooterCenter = reportData.FooterCenter;
                    FooterRight = reportData.FooterRight;

                    rptOpt = reportData.ReportOptions;

                    // The last character of each column list is dropped, for example "code~name~"
                    // becomes "code~name". An empty or null list is left as it is.
                    colsTitle = reportData.ColumnsTitle;
                    if (!string.IsNullOrEmpty(colsTitle))
                        colsTitle = colsTitle.Remove(colsTitle.Length - 1, 1);

                    colsName = reportData.ColumnsName;
                    if (!string.IsNullOrEmpty(colsName))
                        colsName = colsName.Remove(colsName.Length - 1, 1);

                    // The footer image is read again here and receives the same data URI prefix as
                    // the header image.
                    base64Footer = reportData.FooterImage;
                    if (!string.IsNullOrEmpty(base64Footer))
                        base64Footer = "data:image/png;base64," + base64Footer;

                    // Heights outside 60 to 500 are replaced by 200. For example 40 and 600 both
                    // become 200, while 60 and 500 are kept.
                    HeaderHi = reportData.HeaderHi;
                    FooterHi = reportData.FooterHi;
                    if (HeaderHi > 500 || HeaderHi < 60)
                        HeaderHi = 200;
                    if (FooterHi > 500 || FooterHi < 60)
                        FooterHi = 200;

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Encodes any value as HTML text; a null value becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// With headerImage set, the stored header image fills the page width at HeaderHi pixels
        /// high. Otherwise the HeaderLeft and HeaderRight lines, split at '~', are set side by side
        /// in a left and a right column.
        /// </summary>
        private string GetReportHeader(bool headerImage)
        {
            string reportText = "";
            int img_height = HeaderHi;
            if (headerImage)
            {
                reportText = reportText + "<div>" + Environment.NewLine;
                reportText = reportText + "<img src='" + base64Header + "' width='100%'; height='" + img_height.ToString() + "'; alt = 'Header' /> " + Environment.NewLine;
                reportText = reportText + "</div>" + Environment.NewLine;
            }
            else
            {
                string[] arrLeft = HeaderLeft.Split('~');
                string[] arrRight = HeaderRight.Split('~');

                // The row count is the larger count of '~' separators, so text after the last
                // separator is not printed. For example "A~B~" with "X~" gives 2 rows: A beside X,
                // and B beside an empty cell.
                int iRows = arrLeft.Length - 1;

                if ((arrRight.Length - 1) > iRows)
                    iRows = arrRight.Length - 1;


                reportText = reportText + "<table style='width:100%; '>" + Environment.NewLine;
                for (int i = 0; i < iRows; i++)
                {
                    reportText = reportText + "<tr style='width:100%'>" + Environment.NewLine;
                    reportText = reportText + "<td style='width:50%; text-align: left;'>" + ((i < arrLeft.Length) ? HtmlText(arrLeft[i]) : "") + "</td>" + Environment.NewLine;
                    reportText = reportText + "<td style='width:50%; text-align: right;'>" + ((i < arrRight.Length) ? HtmlText(arrRight[i]) : "") + "</td>" + Environment.NewLine;
                    reportText = reportText + "</tr>" + Environment.NewLine;
                }
                reportText = reportText + "</table>" + Environment.NewLine;
            }

            // Both branches always write markup, so a line break always follows the header.
            if (!string.IsNullOrEmpty(reportText))
                reportText = reportText + "<br>" + Environment.NewLine;

            return reportText;

        }
        /// <summary>
        /// Lists the invoice number, the date and, when one is chosen, the customer, each on its
        /// own row. Labels and alignment follow clsCommon.IsArabic.
        /// </summary>
        private string GetPageHeader()
        {
            string reportText = "";
            // Keeps the first eight characters of the time, the hh:mm:ss part. For example
            // "14:05:09" stays and any fraction after it is cut.
            string hrs = MyTime.Time.ToString().Substring(0, 8);
            string sd = MyDate.Date.ToShortDateString() + " " + hrs;
            var textAlign = "";
            if (clsCommon.IsArabic)
                textAlign = "text-align:right;";
            else
                textAlign = "text-align:left;";

            VisMobileCustomer myCus = new VisMobileCustomer();
            if (MyCustomerList.SelectedIndex != -1)
                myCus = (VisMobileCustomer)MyCustomerList.SelectedItem;


            reportText = reportText + "<table style='width:100%; '>" + Environment.NewLine;

            reportText = reportText + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "الرقم :" + HtmlText(MyNumber.Text) + "</td>" + Environment.NewLine;
            else
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "Number :" + HtmlText(MyNumber.Text) + "</td>" + Environment.NewLine;
            reportText = reportText + "</tr>" + Environment.NewLine;
            reportText = reportText + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "التاريخ :" + sd + "</td>" + Environment.NewLine;
            else
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "Date :" + sd + "</td>" + Environment.NewLine;

            reportText = reportText + "</tr>" + Environment.NewLine;

            // Only a customer with a non-zero Id gets a row, showing NameOther in Arabic and
            // NameEnglish otherwise.
            if (myCus != null)
                if (myCus.Id != 0)
                {
                    reportText = reportText + "<tr style='width:100%'>" + Environment.NewLine;
                    if (clsCommon.IsArabic)
                        reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "العميل :" + HtmlText(myCus.NameOther) + "</td>" + Environment.NewLine;
                    else
                        reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "Customer :" + HtmlText(myCus.NameEnglish) + "</td>" + Environment.NewLine;
                    reportText = reportText + "</tr>" + Environment.NewLine;
                }

            reportText = reportText + "</table>" + Environment.NewLine;

            if (!string.IsNullOrEmpty(reportText))
                reportText = reportText + "<br>" + Environment.NewLine;
            return reportText;
        }
        /// <summary>
        /// With footerImage set, the stored footer image is drawn at FooterHi pixels. Otherwise the
        /// footer texts become centred rows, one line each.
        /// </summary>
        private string GetReportFooter(bool footerImage)
        {
            string reportText = "";
            int img_height = FooterHi;
            if (footerImage)
            {
                reportText = reportText + "<div>" + Environment.NewLine;
                reportText = reportText + "<img src='" + base64Footer + "' width='100%'; height='" + img_height.ToString() + "'; alt = 'Header' /> " + Environment.NewLine;
                reportText = reportText + "</div>" + Environment.NewLine;
            }
            else
            {
                string[] arrLeft = null;

                // The non-null footer texts are joined in the order left, center, right.
                if (FooterLeft != null)
                    arrLeft = FooterLeft.Split('~');
                // Each later text is appended directly to the earlier ones, so a text ending in
                // '~' keeps its lines apart from the next. For example "a~b~" followed by "c~"
                // gives "a~b~c~". That splits into four parts and prints three rows, a, b and c;
                // the part after the last '~' is not printed.
                if (FooterCenter != null)
                    arrLeft = ((arrLeft != null ? string.Join("~", arrLeft) : "") + FooterCenter).Split('~');
                if (FooterRight != null)
                    arrLeft = ((arrLeft != null ? string.Join("~", arrLeft) : "") + FooterRight).Split('~');

                int iRows = 0;
                if (arrLeft != null)
                {
                    iRows = arrLeft.Length - 1;

                    reportText = reportText + "<table style='width:100%; '>" + Environment.NewLine;
                    for (int i = 0; i < iRows; i++)
                    {
                        reportText = reportText + "<tr style='width:100%'>" + Environment.NewLine;
                        reportText = reportText + "<td style='width:100%; text-align: center;'>" + HtmlText(arrLeft[i]) + "</td>" + Environment.NewLine;
                        reportText = reportText + "</tr>" + Environment.NewLine;
                    }
                }
                reportText = reportText + "</table>" + Environment.NewLine;
            }
            return reportText;
        }
        /// <summary>
        /// Writes three totals from the view model, each with two decimals. For example
        /// ItemsSummary 100 and ItemsTax 15 print a subtotal of 100.00, a total of 115.00 and a tax
        /// of 15.00.
        /// </summary>
        private string GetPageFooter()
        {
            string reportText = "";
            var textAlign = "";
            if (clsCommon.IsArabic)
                textAlign = "text-align:right;";
            else
                textAlign = "text-align:left;";

            reportText = reportText + "<table style='width:100%; '>" + Environment.NewLine;

            reportText = reportText + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "مجموع جزئي(ريال) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            else
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "Sub Total(SR) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            reportText = reportText + "</tr>" + Environment.NewLine;
            reportText = reportText + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "الاجمالي(ريال) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            else
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "Total(SR) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            reportText = reportText + "</tr>" + Environment.NewLine;
            reportText = reportText + "<tr style='width:100%'>" + Environment.NewLine;

            if (clsCommon.IsArabic)
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "الضريبة(ريال) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            else
                reportText = reportText + "<td style='width:100%; " + textAlign + "'>" + "TAX(SR) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            reportText = reportText + "</tr>" + Environment.NewLine;


            reportText = reportText + "</table>" + Environment.NewLine;

            return reportText;
        }

        // The report real body start.
        private string GetReportDetails()
        {
            // Builds the item table. colsName picks which columns appear, colsTitle supplies their
            // header text at the same position, and each entry of UserGridList becomes one table
            // row.
            String reportText = "";

            var textAlign = "";
            if (clsCommon.IsArabic)
                textAlign = "text-align:right;";
            else
                textAlign = "text-align:left;";

            var txtDir = "";
            if (clsCommon.IsArabic)
                txtDir = "dir='rtl'";
            else
                txtDir = "dir='ltr'";

            bool bCode = false;
            bool bName = true;
            bool bQty = true;
            bool bUnit = false;
            bool bPrice = false;
            bool bTotal = true;
            bool bBorder = false;

            // All column flags are cleared here, so only names listed in colsName switch a column
            // on.
            bCode = false;
            bName = false;
            bQty = false;
            bUnit = false;
            bPrice = false;
            bTotal = false;

            // With no column list nothing matches, and the table gets an empty header row and one
            // empty row per item.
            if (string.IsNullOrEmpty(colsName))
            {
                colsName = "~~~~~~";
            }
            string[] arrName = colsName.Split('~');
            for (int iCol = 0; iCol < arrName.Length; iCol++)
            {
                string str = arrName[iCol];

                if (!string.IsNullOrEmpty(str))
                {
                    // Only code, name, quantity, price and total switch a column on; the other
                    // listed names and unknown names leave every flag as it is.
                    switch (str)
                    {
                        case "stock":
                            break;
                        case "expDate":
                            continue;
                        case "code":
                            bCode = true;
                            break;
                        case "name":
                            bName = true;
                            break;
                        case "quantity":
                            bQty = true;
                            break;
                        case "price":
                            bPrice = true;
                            break;
                        case "discount":
                            break;
                        case "total":
                            bTotal = true;
                            break;
                        case "action":
                            continue;
                        case "tax":
                            continue;
                        case "note":
                            continue;

                        default:
                            break;
                    }
                }
            }

            if (string.IsNullOrEmpty(colsTitle))
            {
                colsTitle = "~~~~~~";
            }

            string cCode = "";
            string cName = "";
            string cQty = "";
            string cUnit = "";
            string cPrice = "";
            string cTotal = "";

            // Header cells print the title at the same position in colsTitle.
            string[] arrTitle = colsTitle.Split('~');
            // A title list shorter than the name list gives an empty header for the missing
            // positions. For example names "code~name" with titles "Code" leave the name header
            // blank.
            for (int iCol = 0; iCol < arrName.Length; iCol++)
            {
                string str = arrName[iCol];
                if (!string.IsNullOrEmpty(str))
                {
                    string title = iCol < arrTitle.Length ? arrTitle[iCol] : "";
                    switch (str)
                    {
                        case "stock":
                            continue;
                        case "expDate":
                            continue;
                        case "code":
                            cCode = title;
                            break;
                        case "name":
                            cName = title;
                            break;
                        case "quantity":
                            cQty = title;
                            break;
                        case "price":
                            cPrice = title;
                            break;
                        case "total":
                            cTotal = title;
                            break;
                        case "action":
                            continue;
                        case "tax":
                            continue;
                        case "note":
                            continue;

                        default:
                            continue;
                    }
                }
            }



            var borderStyle = "";
            // bBorder is false, so cells get a zero-width border and the table is framed by
            // horizontal rules above and below.
            borderStyle = (bBorder) ? "border:1px solid black;" : "border:0px solid black;";

            if (bBorder == false)
                reportText += "<hr>";

            // The dir attribute makes the table run right to left for Arabic, which also reverses
            // the order of the columns on the page.
            reportText = reportText + "<table style='width:100%; ' " + txtDir + ">" + Environment.NewLine;
            reportText = reportText + "<tr style='width:100%; " + borderStyle + " background: WhiteSmoke;'>" + Environment.NewLine;
            if (bCode)
                reportText = reportText + "<th style='width:10%;" + borderStyle + textAlign + "'>" + cCode + "</th>" + Environment.NewLine;
            if (bName)
                reportText = reportText + "<th style='width:50%;" + borderStyle + textAlign + "'>" + cName + "</th>" + Environment.NewLine;
            if (bQty)
                reportText = reportText + "<th style='width:10%;" + borderStyle + textAlign + "'>" + cQty + "</th>" + Environment.NewLine;
            if (bUnit)
                reportText = reportText + "<th style='width:10%;" + borderStyle + textAlign + "'>" + cUnit + "</th>" + Environment.NewLine;
            if (bPrice)
                reportText = reportText + "<th style='width:10%;" + borderStyle + textAlign + "'>" + cPrice + "</th>" + Environment.NewLine;
            if (bTotal)
                reportText = reportText + "<th style='width:10%;" + borderStyle + textAlign + "'>" + cTotal + "</th>" + Environment.NewLine;
            reportText = reportText + "</tr>" + Environment.NewLine;


            for (int i = 0; i < _viewModel.UserGridList.Count; i++)
            {
                // When a row's GetCu is above 1, the price is multiplied by it. For example price
                // 2.5 with GetCu 12 shows 30, and a quantity of 3 then gives a total of 90. A
                // GetCu of 1 or less keeps the plain price.
                var price1 = (_viewModel.UserGridList[i].GetCu > 1) ?
                    _viewModel.UserGridList[i].GetPrice * _viewModel.UserGridList[i].GetCu :
                    _viewModel.UserGridList[i].GetPrice;

                reportText = reportText + "<tr style='width:100%; " + borderStyle + "'>" + Environment.NewLine;
                if (bCode)
                    reportText = reportText + "<td style='width:10%; " + borderStyle + textAlign + "'>" + HtmlText(_viewModel.UserGridList[i].GetCode) + "</td>" + Environment.NewLine;
                if (bName)
                    reportText = reportText + "<td style='width:50%; " + borderStyle + textAlign + "'>" + HtmlText(_viewModel.UserGridList[i].GetItemName) + "</td>" + Environment.NewLine;
                if (bQty)
                    reportText = reportText + "<td style='width:10%; " + borderStyle + textAlign + "'>" + _viewModel.UserGridList[i].GetQuant.ToString() + "</td>" + Environment.NewLine;
                if (bUnit)
                    reportText = reportText + "<td style='width:10%; " + borderStyle + textAlign + "'>" + HtmlText(_viewModel.UserGridList[i].GetUnitName) + "</td>" + Environment.NewLine;
                if (bPrice)
                    reportText = reportText + "<td style='width:10%; " + borderStyle + textAlign + "'>" + price1.ToString() + "</td>" + Environment.NewLine;
                if (bTotal)
                    reportText = reportText + "<td style='width:10%; " + borderStyle + textAlign + "'>" + (_viewModel.UserGridList[i].GetQuant * price1).ToString() + "</td>" + Environment.NewLine;
                reportText = reportText + "</tr>" + Environment.NewLine;
            }

            reportText = reportText + "</table>" + Environment.NewLine;

            if (bBorder == false)
                reportText += "<hr>";

            return reportText;
        }
        // The report real body end.


        private async Task<HtmlWebViewSource> HTML_Invoice(byte[] qrArray)
        {
            // Assembles the page in a fixed order: report header, page header, item table, totals,
            // optional QR image, a rule, then the report footer. Report option bits choose the
            // parts: bit 4 (16) uses the header image, bit 7 (128) the footer image, and bit 9
            // (512) adds the QR image. For example rptOpt 528 shows the QR and the header image,
            // with footer text instead of a footer image.
            string imageBase64 = "";


            var sd = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
            // This QR string is rebuilt from the page's amount and tax text, while qrArray was
            // rendered by the caller from the values it passed. When printing from OnPrintCommand,
            // both come from MyAmount and MyTax.
            string strQRCodeString = _viewModel.GetQRCodeString(sd, MyAmount.Text, MyTax.Text);
            prnQRCode.BarcodeValue = strQRCodeString;

            bool bHeader = false;
            bool bFooter = false;
            bool bQr = false;
            bool bInvoiceSign = false;

            long lNumber = rptOpt;
            if (Convert.ToBoolean(lNumber & (Convert.ToInt64(Math.Pow(2, 9)))))
                bQr = true;
            else
                bQr = false;
            if (Convert.ToBoolean(lNumber & (Convert.ToInt64(Math.Pow(2, 4)))))
                bHeader = true;
            else
                bHeader = false;

            if (Convert.ToBoolean(lNumber & (Convert.ToInt64(Math.Pow(2, 7)))))
                bFooter = true;
            else
                bFooter = false;

            // Get QR Image as base64 string.

            imageBase64 = Convert.ToBase64String(qrArray);
            // The caller's image bytes are embedded as a PNG data URI, so the page needs no
            // separate file.
            imageBase64 = "data:image/png;base64," + imageBase64;

            // End QR.

            _viewModel.QrBarcode = strQRCodeString;
            HtmlWebViewSource html = new HtmlWebViewSource();

            // The page is a single container div; each section method returns markup that already
            // ends with a newline.
            html.Html = "<html>" + Environment.NewLine;
            html.Html = html.Html + "<div class='container' style='width:100%'>" + Environment.NewLine;

            html.Html = html.Html + GetReportHeader(bHeader);
            html.Html = html.Html + GetPageHeader();

            html.Html = html.Html + GetReportDetails();

            html.Html = html.Html + GetPageFooter();

            // The QR block is drawn at 300 by 300 pixels, scaled from the 220 pixel image rendered
            // in PrintCommand.
            if (bQr)
            {
                html.Html = html.Html + "<div style='text-align:center'; height: 320px;>" + Environment.NewLine;
                html.Html = html.Html + "<img src=' " + imageBase64 + "' style='width: 300px; height: 300px;'  alt = 'QrCode' /> " + Environment.NewLine;
                html.Html = html.Html + "</div>" + Environment.NewLine;
            }

            // bInvoiceSign stays false, so the rule before the footer is always written.
            if (bInvoiceSign == false)
                html.Html += "<hr>";

            html.Html = html.Html + GetReportFooter(bFooter);

            html.Html = html.Html + "</div>" + Environment.NewLine;

            html.Html += "</html>";

            return html;
        }
        private async void DoPrintArea()
        {
            ShowInvoicePart(4);
        }
        #region Search 2022-12-1
        private void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// Shows the full shared item list in itemListGrid and then calls ShowInvoicePart(5).
        /// IsRead is true only while the source is replaced.
        /// </summary>
        private void OnShowItemListViewCommand(object sender, EventArgs e)
        {
            IsRead = true;
            itemListGrid.ItemsSource = clsCommon.ItemList;
            IsRead = false;
            ShowInvoicePart(5);
        }
        private void OnCloseItemListView(object sender, EventArgs e)
        {
            ShowInvoicePart(1);
        }
        /// <summary>
        /// Stores the tapped row as the view model's selected item; a tapped object that is not a
        /// VisMatMoves is stored as null.
        /// </summary>
        private void gridItemSelected(object sender, ItemTappedEventArgs e)
        {
            VisMatMoves matM = e.Item as VisMatMoves;
            _viewModel.MyItemSelected = matM;
        }
        /// <summary>
        /// Rebinds the grid to the current UserGridList, so it shows that list as it is at the time
        /// of the call.
        /// </summary>
        public void RefreshItemListGrid()
        {
            MyGridControl.ItemsSource = _viewModel.UserGridList;
        }
        #endregion

        /// <summary>
        /// Selects the whole quantity text on focus. Posting to the main thread queues the
        /// selection behind the focus handling, and null text gives a zero-length selection.
        /// </summary>
        private void ItemQty_Focused(object sender, FocusEventArgs e)
        {
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ItemQty.CursorPosition = 0;
                ItemQty.SelectionLength = ItemQty.Text != null ? ItemQty.Text.Length : 0;
            });
        }

        /// <summary>
        /// Same select-all behaviour as the quantity field, for the price entry.
        /// </summary>
        private void ItemPrice_Focused(object sender, FocusEventArgs e)
        {
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ItemPrice.CursorPosition = 0;
                ItemPrice.SelectionLength = ItemPrice.Text != null ? ItemPrice.Text.Length : 0;
            });
        }

        #region Search 2022-12-1
        /// <summary>
        /// Shows the same item list view as OnShowItemListViewCommand, with the full shared list as
        /// source.
        /// </summary>
        private void btnAddItem2(object sender, EventArgs e)
        {
            IsRead = true;
            itemListGrid.ItemsSource = clsCommon.ItemList;
            IsRead = false;
            ShowInvoicePart(5);
        }

        private void lstUserItems_Refreshing(object sender, EventArgs e)
        {
            RefreshItemListGrid();
        }
        #endregion

        #region Action Popup Commands
        /// <summary>
        /// A cleared selection is ignored, so the view model keeps the last chosen customer.
        /// </summary>
        private void OnCustomerChanged(object sender, EventArgs e)
        {
            if (MyCustomerList.SelectedIndex == -1)
                return;
            _viewModel.CustomerSelected = (VisMobileCustomer)MyCustomerList.SelectedItem;
        }
        /// <summary>
        /// Loads the items of the selected category into the item grid; nothing happens when the
        /// shared category list is null or empty.
        /// </summary>
        private void OnCategoryChanged(object sender, EventArgs e)
        {
            if (clsCommon.CategoryList == null)
                return;
            if (!clsCommon.CategoryList.Any())
                return;

            VisMobileItemCategory cat = new VisMobileItemCategory();
            if (MyCategoryList.SelectedIndex != -1)
                cat = (VisMobileItemCategory)MyCategoryList.SelectedItem;

            // SelectedIndex -1 leaves the new category object in cat, so falling back to the first
            // category happens only when the picker has an index but reports a null item.
            if (cat == null)
            {
                cat = clsCommon.CategoryList[0];
            }
            if (cat == null)
                return;

            if (cat != null)
                FullItemsFromCat(cat.Id);

        }
        /// <summary>
        /// Category 0 loads all items through LoadItemsList(0); any other id loads only that
        /// category. Items is reset before loading and rebound in finally, so after a failure the
        /// grid shows whatever copies were made before the error, possibly none.
        /// </summary>
        private async void FullItemsFromCat(int cat)
        {
            try
            {
                clsCommon.Items = new List<VisMobileItem>();
                VisMobileItem item = new VisMobileItem();

                if (cat != 0)
                    clsCommon.ItemList = await clsCommon.appService.LoadItemsListFromCategory(cat);
                else
                    clsCommon.ItemList = await clsCommon.appService.LoadItemsList(0);


                if (clsCommon.ItemList.Count > 0)
                    foreach (VisMobileItem mat in clsCommon.ItemList)
                    {
                        // FullName and UFullName are set on the shared ItemList entries
                        // themselves, in the display language.
                        mat.FullName = (clsCommon.IsArabic) ? mat.NameOther : mat.NameEnglish;
                        mat.UFullName = (clsCommon.IsArabic) ? mat.UnitNameOther : mat.UnitNameEnglish;
                    }

                if (clsCommon.ItemList != null)
                {
                    foreach (VisMobileItem mat in clsCommon.ItemList)
                    {
                        // Items holds copies whose English name fields carry the display-language
                        // text, so with Arabic active NameEnglish holds the Arabic name.
                        item = new VisMobileItem
                        {
                            Id = mat.Id,
                            NameEnglish = (clsCommon.IsArabic) ? mat.NameOther : mat.NameEnglish,
                            NameOther = (clsCommon.IsArabic) ? mat.NameEnglish : mat.NameOther,
                            Image = mat.Image,
                            Price = mat.Price,
                            UnitNameEnglish = (clsCommon.IsArabic) ? mat.UnitNameOther : mat.UnitNameEnglish,
                            UnitNameOther = (clsCommon.IsArabic) ? mat.NameEnglish : mat.UnitNameOther,
                            CategoryId = mat.CategoryId
                        };
                        clsCommon.Items.Add(item);
                    }
                    IsRead = true;
                    itemListGrid.ItemsSource = clsCommon.Items;
                    IsRead = false;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                IsRead = true;
                itemListGrid.ItemsSource = clsCommon.Items;
                IsRead = false;
            }
        }

        private void EditUserItem(object sender, EventArgs e) { }
        private void Button_Clicked(object sender, EventArgs e)
        {

        }

        #endregion

        /// <summary>
        /// Searches by the text in itemListSearch2, or loads all items when it is empty. It then
        /// rebuilds the grid copies the same way as FullItemsFromCat and applies branch category
        /// permissions.
        /// </summary>
        private async void GetSearchResult()
        {
            var searchValue = itemListSearch2.Text;

            // The grid is cleared first, so it stays empty while the search is awaited.
            this.itemListGrid.ItemsSource = null;

            try
            {
                clsCommon.Items = new List<VisMobileItem>();
                VisMobileItem item = new VisMobileItem();

                if (!string.IsNullOrEmpty(searchValue))
                    clsCommon.ItemList = await clsCommon.appService.LoadItemsListFromSearch(searchValue);
                else
                    clsCommon.ItemList = await clsCommon.appService.LoadItemsList(0);

                if (clsCommon.ItemList.Count > 0)
                    foreach (VisMobileItem mat in clsCommon.ItemList)
                    {
                        mat.FullName = (clsCommon.IsArabic) ? mat.NameOther : mat.NameEnglish;
                        mat.UFullName = (clsCommon.IsArabic) ? mat.UnitNameOther : mat.UnitNameEnglish;
                    }

                if (clsCommon.ItemList != null)
                {
                    foreach (VisMobileItem mat in clsCommon.ItemList)
                    {
                        item = new VisMobileItem
                        {
                            Id = mat.Id,
                            NameEnglish = (clsCommon.IsArabic) ? mat.NameOther : mat.NameEnglish,
                            NameOther = (clsCommon.IsArabic) ? mat.NameEnglish : mat.NameOther,
                            Image = mat.Image,
                            Price = mat.Price,
                            UnitNameEnglish = (clsCommon.IsArabic) ? mat.UnitNameOther : mat.UnitNameEnglish,
                            UnitNameOther = (clsCommon.IsArabic) ? mat.NameEnglish : mat.UnitNameOther,
                            CategoryId = mat.CategoryId
                        };
                        clsCommon.Items.Add(item);
                    }
                    IsRead = true;
                    itemListGrid.ItemsSource = clsCommon.Items;
                    IsRead = false;
                }

                // A branch id above zero applies permission rows of kind 0. Each listed category
                // is removed, together with its items (also from the grid copies in Items), from
                // the shared lists in place, so other screens see the reduced lists too.
                if (clsModule.GetBranchId > 0)
                {
                    List<VisBranchPerm> l1 = clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();
                    foreach (var dtl in l1.ToList())
                    {
                        clsCommon.Items.RemoveAll(a => a.CategoryId == dtl.Tp);
                        clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
                        var l2 = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                        if (l2 != null)
                        {
                            clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                        }
                    }
                    // Clearing the source before finally sets it again makes the grid read Items
                    // afresh, since RemoveAll on a List does not notify bound views.
                    itemListGrid.ItemsSource = null;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Runs on success and on failure alike, so the grid always ends bound to Items,
                // which may still be empty if the load failed.
                this.itemListGrid.ItemsSource = clsCommon.Items;
            }
        }
        /// <summary>
        /// GetSearchResult is started without being awaited; its own catch keeps load errors from
        /// reaching this handler.
        /// </summary>
        private void SearchButton_Clicked(object sender, EventArgs e)
        {
            GetSearchResult();
        }
    }
}

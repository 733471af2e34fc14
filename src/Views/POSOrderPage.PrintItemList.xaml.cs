/*
 * Turns the order shown on the POS page into printed output and handles the page's item-list and
 * category controls. OnPrintCommand reads the SLSSettingsOptions preference and picks one of three
 * ways to print. One sends an HTML document to a web print service. One prints line by line to a
 * Bluetooth printer. The last sends one preformatted text block. The HTML path joins sections from
 * the Get* builders, which read layout fields that ReadReportData fills, plus _viewModel totals
 * and the selected customer. DoPrintArea and OnPrnStatusChanged share invToolBar: one parks the
 * page's toolbar items while printing and the other puts them back.
 */
using Acr.UserDialogs;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using lanreTor.ViewModels;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Collections.Generic;
using System.Net.Http.Headers;
using lanreTor.Services;
using lanreTor.Models;

namespace lanreTor.Views
{
    public partial class POSOrderPage : ContentPage
    {
        /// <summary>
        /// Prints the invoice to the Bluetooth printer line by line in the page language, then
        /// prints the QR code. The viewmodel builds the body text before anything is sent, so a
        /// failure there stops before the printer is used. Any later exception, even one partway
        /// through the Print calls, goes to the alert and leaves the lines already sent on paper.
        /// OnPrintCommand calls this when bit 3 of the settings options is set.
        /// </summary>
        private async void InvoiceToPrint_En(string CompanyName,string VATNumber,string MyAddress)
        {
            try
            {
                string pfooter = Preferences.Get("SLSPageFooterText", "");
                string myText ="";
                if (lang == "ar")
                {
                    myText = _viewModel.Invoice_Print_Ar_Text(CompanyName, MyAddress, VATNumber, MyAmount.Text, MyTax.Text, MyNumber.Text, MyDate.Date, MyTime.Time.ToString());
                }
                else
                {
                    myText = _viewModel.Invoice_Print_En_Text(CompanyName, MyAddress, VATNumber, MyAmount.Text, MyTax.Text, MyNumber.Text, MyDate.Date, MyTime.Time.ToString());
                }
                // Reloads the printer name from the SLSPrinterName preference on every call. This
                // overwrites the page's SelectedDevice field, which the text-block branch of
                // OnPrintCommand also uses.
                SelectedDevice = Preferences.Get("SLSPrinterName", "");
                if (SelectedDevice == null)
                {
                    await DisplayAlert("Error", "Please select the printer, and try again.", "Ok");
                    return;
                }

                if (lang == "ar")
                {
                    // The company and address lines are skipped when empty. The VAT number and
                    // title lines are always printed, even when VATNumber is an empty string.
                    if (!string.IsNullOrEmpty(CompanyName))
                        await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 1);
                    if (!string.IsNullOrEmpty(MyAddress))
                        await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 1);
                    // Each Print call in the Arabic branch passes 1 as its last argument, while
                    // each call in the English branch passes 0. The number and date lines also
                    // differ in the second argument, 2 against 0.
                    await _blueToothService.Print(SelectedDevice, "الرقم الضريبي: " + VATNumber, 1, 1, 1);
                    await _blueToothService.Print(SelectedDevice, "فاتورة ضريبية مبسطة", 1, 1, 1);
                    await _blueToothService.Print(SelectedDevice, "الرقم: " + MyNumber.Text + " / " + MyToken.Text, 2, 1, 1);
                    // A TimeSpan prints as hh:mm:ss, with a fraction when there are sub-second
                    // ticks. Keeping 8 characters turns "09:30:15.2500000" into "09:30:15".
                    var timestr = MyTime.Time.ToString().Substring(0, 8);
                    var mydate = MyDate.Date.ToShortDateString() + " " + timestr;
                    await _blueToothService.Print(SelectedDevice, "التاريخ: " + mydate, 2, 1, 1);
                    await _blueToothService.Print(SelectedDevice, myText, 2, 0, 1);
                    if (!string.IsNullOrEmpty(pfooter))
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 1);
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 1);
                }
                else
                {
                    if (!string.IsNullOrEmpty(CompanyName))
                        await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 0);
                    if (!string.IsNullOrEmpty(MyAddress))
                        await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 0);
                    await _blueToothService.Print(SelectedDevice, "VAT Number: " + VATNumber, 1, 1, 0);
                    await _blueToothService.Print(SelectedDevice, "Simplified vat invoice", 1, 1, 0);
                    await _blueToothService.Print(SelectedDevice, "Number: " + MyNumber.Text + " / " + MyToken.Text, 0, 1, 0);
                    var timestr = MyTime.Time.ToString().Substring(0, 8);
                    var mydate = MyDate.Date.ToShortDateString() + " " + timestr;
                    await _blueToothService.Print(SelectedDevice, "Date: " + mydate, 0, 1, 0);
                    await _blueToothService.Print(SelectedDevice, myText, 0, 0, 0);
                    if (!string.IsNullOrEmpty(pfooter))
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 0);
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 0);
                }

                // The QR payload is built from the date plus the full, untrimmed time string,
                // unlike the printed date line. The same three calls appear in OnPrintCommand and
                // HTML_Invoice, so every path encodes the same value for the same page inputs.
                var mydestr = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                var thecode = _viewModel.GetQRCodeString(mydestr, MyAmount.Text, MyTax.Text);

                await _blueToothService.PrintQR_Sunmi(SelectedDevice, thecode);

                myText = myText + Environment.NewLine;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Checks that there are items, reads company settings, then sends the invoice to one of
        /// three printing paths chosen by bits of the SLSSettingsOptions preference.
        /// </summary>
        async void OnPrintCommand(object sender, EventArgs e)
        {
            try
            {
                // A null list and an empty list get the same alert and stop printing. Later steps,
                // such as GetReportDetails, loop over UserGridList without checking it again.
                if (_viewModel.UserGridList == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", ((lang == "ar") ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?"), "Ok");
                    return;
                }
                else if (_viewModel.UserGridList.Count <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", ((lang == "ar") ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?"), "Ok");
                    return;
                }
#pragma warning disable CS0618 // Type or member is obsolete
                MyPrintArea.HorizontalOptions = (lang == "en") ? LayoutOptions.StartAndExpand : LayoutOptions.StartAndExpand;
#pragma warning restore CS0618 // Type or member is obsolete
                // A fresh customer stands in when nothing is picked, so the text-block branch can
                // read NameEnglish or NameOther without a null check.
                VisMobileCustomer cust = new VisMobileCustomer();
                if (MyCustomerList.SelectedIndex != -1)
                    cust = (VisMobileCustomer)MyCustomerList.SelectedItem;


                string CompanyName = Preferences.Get("SLSCompanyName", "");
                string VATNumber = Preferences.Get("SLSVATNumber", "");
                string Address = Preferences.Get("SLSAddress", "");
                // The options value is an int flag set. Each test ANDs it with 2 to the power n,
                // converted to long: bit 5 is 32 and bit 3 is 8.
                var rptGeneraloptions = Preferences.Get("SLSSettingsOptions", 0);

                var mydestr = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                var thecode = _viewModel.GetQRCodeString(mydestr, MyAmount.Text, MyTax.Text);

                // Bit 5 wins over bit 3. For example, options 40 (32 + 8) take the HTML path, 8
                // alone takes the line-by-line Bluetooth path, and 0 falls to the single text
                // block.
                if (Convert.ToBoolean(rptGeneraloptions & Convert.ToInt64(Math.Pow(2, 5))))
                {
                    WebView browser = new WebView();
                    var printService = DependencyService.Get<IWebPrintService>();
                    // The print service turns the QR payload into a 220 by 220 image as bytes.
                    // HTML_Invoice embeds those bytes as a base64 PNG data URI.
                    byte[] qrArray = printService.ConvertImageStream(thecode, 220, 220);
                    // The WebView is created only to carry the HTML to the print service and is
                    // not added to any layout here.
                    HtmlWebViewSource htmlSource = await HTML_Invoice(qrArray);
                    browser.Source = htmlSource;
                    printService.Print(browser);
                }
                else if (Convert.ToBoolean(rptGeneraloptions & Convert.ToInt64(Math.Pow(2, 3))))
                {
                    // The call is not awaited, so this handler returns while printing goes on.
                    // Errors from it surface through InvoiceToPrint_En's own alert, not the catch
                    // below.
                    InvoiceToPrint_En(CompanyName, VATNumber, Address);
                }
                else
                {
                    // The customer name and the last Print argument follow the page language:
                    // English uses NameEnglish and 0, any other language uses NameOther and 1.
                    // This branch uses whatever SelectedDevice already holds.
                    await _blueToothService.Print(SelectedDevice, _viewModel.Print_Invoice_Data(CompanyName, Address, VATNumber, MyAmount.Text, MyTax.Text, MyNumber.Text, MyDate.Date, MyTime.Time.ToString(),(lang=="en")?cust.NameEnglish:cust.NameOther), 0, 0, (lang=="en")?0:1);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Copies the stored report layout into the page fields that the HTML builders read. If the
        /// result is null, or any exception is thrown, the exception is discarded and the fields
        /// keep their previous values.
        /// </summary>
        private async void ReadReportData()
        {
            try
            {
                VisMobileReportData rptData = await clsCommon.GetReportDataAsync();
                if (rptData != null)
                {
                    base64Header = rptData.HeaderImage;
                    HeaderLeft = rptData.HeaderLeft;
                    HeaderCenter = rptData.HeaderCenter;
                    HeaderRight = rptData.HeaderRight;
                    base64Footer = rptData.FooterImage;
                    FooterLeft = rptData.FooterLeft;
                    FooterCenter = rptData.FooterCenter;
                    FooterRight = rptData.FooterRight;
                    rptOpt = rptData.ReportOptions;
                    colsTitle = rptData.ColumnsTitle;
                }
            }
            catch
            (Exception ex)
            {

            }
        }


        /// <summary>
        /// Builds the top block of the HTML invoice. When the flag is true it uses the base64Header
        /// image; otherwise it builds a two-column table from the '~'-separated HeaderLeft and
        /// HeaderRight texts. HeaderLeft and HeaderRight must be non-null in the text case, because
        /// Split on null throws and the error reaches OnPrintCommand's alert.
        /// </summary>
        private string GetReportHeader(bool headerImage)
        {
            string myText = "";
            if (headerImage)
            {
                myText += "<div>" + Environment.NewLine;
                myText += "<img src='" + base64Header + "' style='max-width: 100%;' alt = 'Header' /> " + Environment.NewLine;
                myText += "</div>" + Environment.NewLine;
            }
            else
            {
                // Not Header Image
                var lft = HeaderLeft.Split('~');
                var rgt = HeaderRight.Split('~');
                // The row count is the larger segment count minus one, so the last segment of each
                // side is not printed. For example, "A~B~" splits into "A", "B", "" and gives 2
                // rows. The shorter side pads with empty cells.
                var howmany = lft.Length - 1;
                if ((rgt.Length - 1) > howmany)
                {
                    howmany = rgt.Length - 1;
                }
                myText += "<table style='width:100%; '>" + Environment.NewLine;
                for (int i = 0; i < howmany; i++)
                {
                    myText += "<tr style='width:100%'>" + Environment.NewLine;
                    myText += "<td style='width:50%; text-align: left;'>" + ((i < lft.Length) ? lft[i] : "") + "</td>" + Environment.NewLine;
                    myText += "<td style='width:50%; text-align: right;'>" + ((i < rgt.Length) ? rgt[i] : "") + "</td>" + Environment.NewLine;
                    myText += "</tr>" + Environment.NewLine;
                }
                myText += "</table>" + Environment.NewLine;
            }

            if (!string.IsNullOrEmpty(myText))
            {
                myText = myText + "<br>" + Environment.NewLine;
            }
            return myText;
        }
        /// <summary>
        /// Builds the invoice number, date and optional customer rows. Text is right-aligned for
        /// Arabic and left-aligned otherwise. The date uses the same 8-character time cut as the
        /// Bluetooth path.
        /// </summary>
        private string GetPageHeader()
        {
            string myText = "";
            string mydate = MyTime.Time.ToString().Substring(0, 8);
            string myDate = MyDate.Date.ToShortDateString() + " " + mydate;
            string myalign = (clsCommon.IsArabic == true) ? "text-align:right;" : "text-align:left;";
            VisMobileCustomer cust = new VisMobileCustomer();
            if (MyCustomerList.SelectedIndex != -1)
                cust = (VisMobileCustomer)MyCustomerList.SelectedItem;

            myText += "<table style='width:100%; '>" + Environment.NewLine;
            myText += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                myText += "<td style='width:100%; " + myalign + "'>الرقم :" + MyNumber.Text + "</td>" + Environment.NewLine;
            else
                myText += "<td style='width:100%; " + myalign + "'>Number :" + MyNumber.Text + "</td>" + Environment.NewLine;
            myText += "</tr>" + Environment.NewLine;

            myText += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                myText += "<td style='width:100%; " + myalign + "'>التاريخ :" + myDate + "</td>" + Environment.NewLine;
            else
                myText += "<td style='width:100%; " + myalign + "'>Date :" + myDate + "</td>" + Environment.NewLine;
            myText += "</tr>" + Environment.NewLine;

            // The customer row is added only when a customer is present and its Id is not 0. The
            // name comes from NameOther for Arabic and from NameEnglish otherwise.
            if (cust != null && cust.Id != 0)
            {

                myText += "<tr style='width:100%'>" + Environment.NewLine;
                if (clsCommon.IsArabic)
                    myText += "<td style='width:100%; " + myalign + "'>العميل :" + cust.NameOther + "</td>" + Environment.NewLine;
                else
                    myText += "<td style='width:100%; " + myalign + "'>Customer :" + cust.NameEnglish + "</td>" + Environment.NewLine;
                myText += "</tr>" + Environment.NewLine;
            }
            myText += "</table>" + Environment.NewLine;
            if (!string.IsNullOrEmpty(myText))
            {
                myText = myText + "<br>" + Environment.NewLine;
            }
            return myText;
        }


        /// <summary>
        /// Builds the bottom block. When the flag is true it uses the base64Footer image; otherwise
        /// it builds a centred one-column table from the footer texts.
        /// </summary>
        private string GetReportFooter(bool footerImage)
        {
            string myText = "";

            if (footerImage)
            {
                myText += "<div>" + Environment.NewLine;
                myText += "<img src='" + base64Footer + "' style='max-width: 100%;' alt = 'Header' /> " + Environment.NewLine;
                myText += "</div>" + Environment.NewLine;
            }
            else
            {
                // None Footer Image
                String[] footer = null;
                // The non-null settings are joined in the order left, centre, right.
                if (FooterLeft != null)
                {
                    footer = FooterLeft.Split('~');
                }
                if (FooterCenter != null)
                {
                    // Joining adds no separator between settings. The last segment of one setting
                    // therefore merges with the first segment of the next unless the earlier
                    // setting ends with '~'. For example, "a~b~" then "c~" gives "a~b~c~", but "a"
                    // then "c" gives "ac".
                    footer = ((footer != null ? string.Join("~", footer) : "") + FooterCenter).Split('~');
                }
                if (FooterRight != null)
                {
                    footer = ((footer != null ? string.Join("~", footer) : "") + FooterRight).Split('~');
                }
                int howmany = 0;
                if (footer != null)
                {
                    // As in the header, the final segment is dropped. For example, "a~b~c~" splits
                    // into four parts and prints three rows: a, b, c.
                    howmany = footer.Length - 1;
                    myText += "<table style='width:100%; '>" + Environment.NewLine;
                    for (int i = 0; i < howmany; i++)
                    {
                        myText += "<tr style='width:100%'>" + Environment.NewLine;
                        myText += "<td style='width:100%; text-align: center;'>" + footer[i] + "</td>" + Environment.NewLine;
                        myText += "</tr>" + Environment.NewLine;
                    }
                }
                myText += "</table>" + Environment.NewLine;
            }
            return myText;

        }
        /// <summary>
        /// Prints three totals rows in this order: subtotal (ItemsSummary), total (ItemsSummary
        /// plus ItemsTax), and tax (ItemsTax). Each uses "n2" formatting, which groups thousands
        /// and shows two decimals in the current culture. For example, 100 and 15 give 100.00,
        /// 115.00 and 15.00.
        /// </summary>
        private string GetPageFooter()
        {
            string myText = "";
            string myalign = (clsCommon.IsArabic == true) ? "text-align:right;" : "text-align:left;";
            myText += "<table style='width:100%; '>" + Environment.NewLine;
            myText += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                myText += "<td style='width:100%; " + myalign + "'>مجموع جزئي(ريال) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            else
                myText += "<td style='width:100%; " + myalign + "'>Sub Total(SR) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            myText += "</tr>" + Environment.NewLine;

            myText += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                myText += "<td style='width:100%; " + myalign + "'>الاجمالي(ريال) = " + ((_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2")) + "</td>" + Environment.NewLine;
            else
                myText += "<td style='width:100%; " + myalign + "'>Total(SR) = " + ((_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2")) + "</td>" + Environment.NewLine;
            myText += "</tr>" + Environment.NewLine;

            myText += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
                myText += "<td style='width:100%; " + myalign + "'>الضريبة(ريال) = " + (_viewModel.ItemsTax.ToString("n2")) + "</td>" + Environment.NewLine;
            else
                myText += "<td style='width:100%; " + myalign + "'>TAX(SR) = " + (_viewModel.ItemsTax.ToString("n2")) + "</td>" + Environment.NewLine;
            myText += "</tr>" + Environment.NewLine;

            myText += "</table>" + Environment.NewLine;
            return myText;
        }
        /// <summary>
        /// Builds the item table. Its columns and border are chosen by the rptOpt bit field and its
        /// headings by the '~'-separated colsTitle. There is one row per UserGridList entry, in
        /// list order, written right-to-left for Arabic.
        /// </summary>
        private string GetReportDetails()
        {
            string myText = "";
            string myalign = (clsCommon.IsArabic == true) ? "text-align:right;" : "text-align:left;";
            string dir = (clsCommon.IsArabic == true) ? "dir='rtl'" : "dir='ltr'";

            bool blnCode = false;
            bool blnItemName = true;
            bool blnQty = true;
            bool blnUnit = false;
            bool blnPrice = false;
            bool blnTotal = true;
            bool blnBorder = false;
            long rptOption = rptOpt;

            // When rptOpt is 0 or less, the defaults above apply: item name, quantity and total
            // are shown, with no border. Any positive value replaces every flag from its bits.
            if (rptOption > 0)
            {
                // Bits 1 to 6 select code, name, quantity, unit, price and total, and bit 16 turns
                // on cell borders. For example, 76 (4 + 8 + 64) shows name, quantity and total
                // only.
                if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 1)))) blnCode = true; else blnCode = false;
                if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 2)))) blnItemName = true; else blnItemName = false;
                if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 3)))) blnQty = true; else blnQty = false;
                if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 4)))) blnUnit = true; else blnUnit = false;
                if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 5)))) blnPrice = true; else blnPrice = false;
                if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 6)))) blnTotal = true; else blnTotal = false;
                if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 16)))) blnBorder = true; else blnBorder = false;
            }

            // Six tildes split into seven empty strings, so every heading falls back to its
            // language default. This assignment also stores the value in the field, so later calls
            // see it as well.
            if (string.IsNullOrEmpty(colsTitle))
            {
                colsTitle = "~~~~~~";
            }
            // Index 0 is never read; headings come from indexes 1 to 6. A non-empty colsTitle with
            // fewer than seven segments throws IndexOutOfRangeException, which ends in
            // OnPrintCommand's alert.
            var cols = colsTitle.Split('~');
            var strCode = (cols[1].Length > 0) ? cols[1].Trim() : ((clsCommon.IsArabic) ? "رمز" : "CODE");
            var strItemName = (cols[2].Length > 0) ? cols[2].Trim() : ((clsCommon.IsArabic) ? "الصنف" : "DESCRIPTION");
            var strQty = (cols[3].Length > 0) ? cols[3].Trim() : ((clsCommon.IsArabic) ? "كمية" : "QTY");
            var strUnit = (cols[4].Length > 0) ? cols[4].Trim() : ((clsCommon.IsArabic) ? "وحدة" : "UNIT");
            var strPrice = (cols[5].Length > 0) ? cols[5].Trim() : ((clsCommon.IsArabic) ? "سعر" : "PRICE");
            var strTotal = (cols[6].Length > 0) ? cols[6].Trim() : ((clsCommon.IsArabic) ? "اجمالي" : "TOTAL");
            var mystyle = (blnBorder) ? "border:1px solid black;" : "border:0px solid black;";

            // Without borders, horizontal rules above and below the table mark it off from the
            // header and totals.
            if (!blnBorder)
            {
                myText += "<hr>";
            }
            myText += "<table style='width:100%; ' " + dir + ">" + Environment.NewLine;
            myText += "<tr style='width:100%; " + mystyle + " background: WhiteSmoke;'>" + Environment.NewLine;
            if (blnCode)
            {
                myText += "<th style='width:10%;" + mystyle + myalign + "'>" + strCode + "</th>" + Environment.NewLine;
            }
            if (blnItemName)
            {
                myText += "<th style='width:50%;" + mystyle + myalign + "'>" + strItemName + "</th>" + Environment.NewLine;
            }
            if (blnQty)
            {
                myText += "<th style='width:10%;" + mystyle + myalign + "'>" + strQty + "</th>" + Environment.NewLine;
            }
            if (blnUnit)
            {
                myText += "<th style='width:10%;" + mystyle + myalign + "'>" + strUnit + "</th>" + Environment.NewLine;
            }
            if (blnPrice)
            {
                myText += "<th style='width:10%;" + mystyle + myalign + "'>" + strPrice + "</th>" + Environment.NewLine;
            }
            if (blnTotal)
            {
                myText += "<th style='width:10%;" + mystyle + myalign + "'>" + strTotal + "</th>" + Environment.NewLine;
            }
            myText += "</tr>" + Environment.NewLine;
            // Each row writes only the cells whose column flag is set, in the same order as the
            // headings, so every cell stays under its heading.
            for (int i = 0; i < _viewModel.UserGridList.Count; i++)
            {
                myText += "<tr style='width:100%; " + mystyle + "'>" + Environment.NewLine;
                if (blnCode)
                {
                    myText += "<td style='width:10%; " + mystyle + myalign + "'>" + _viewModel.UserGridList[i].GetCode + "</td>" + Environment.NewLine;
                }
                if (blnItemName)
                {
                    myText += "<td style='width:50%; " + mystyle + myalign + "'>" + _viewModel.UserGridList[i].GetItemName + "</td>" + Environment.NewLine;
                }
                if (blnQty)
                {
                    myText += "<td style='width:10%; " + mystyle + myalign + "'>" + _viewModel.UserGridList[i].GetQuant.ToString() + "</td>" + Environment.NewLine;
                }
                if (blnUnit)
                {
                    myText += "<td style='width:10%; " + mystyle + myalign + "'>" + _viewModel.UserGridList[i].GetUnitName + "</td>" + Environment.NewLine;
                }
                if (blnPrice)
                {
                    myText += "<td style='width:10%; " + mystyle + myalign + "'>" + _viewModel.UserGridList[i].GetPrice + "</td>" + Environment.NewLine;
                }
                if (blnTotal)
                {
                    // The line total is quantity times price, written with the default ToString()
                    // and no fixed decimal format.
                    myText += "<td style='width:10%; " + mystyle + myalign + "'>" + (_viewModel.UserGridList[i].GetQuant * _viewModel.UserGridList[i].GetPrice).ToString() + "</td>" + Environment.NewLine;
                }
                myText += "</tr>" + Environment.NewLine;
            }
            myText += "</table>" + Environment.NewLine;

            if (!blnBorder)
            {
                myText += "<hr>";
            }

            return myText;

        }
        /// <summary>
        /// Builds the whole HTML invoice. The sections come in this order: report header, page
        /// header, item table, totals, optional QR image, a rule, and report footer. The qrArray
        /// bytes are expected to be a PNG image, since they are labelled that way in the data URI.
        /// The QR payload is also pushed to the on-page barcode view and to _viewModel.QrBarcode.
        /// </summary>
        private async Task<HtmlWebViewSource> HTML_Invoice(byte[] qrArray)
        {

            VisMobileCustomer cust = new VisMobileCustomer();
            if (MyCustomerList.SelectedIndex != -1)
                cust = (VisMobileCustomer)MyCustomerList.SelectedItem;

            var base64QrCode = "";
            var mydestr = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
            var thecode = _viewModel.GetQRCodeString(mydestr, MyAmount.Text, MyTax.Text);
            prnQRCode.BarcodeValue = thecode;
            var imageStream = prnQRCode.Source;

            bool blnRptHeader = false;
            bool headerImage = false;
            bool pageboundedlines = false;
            bool pageboundedlines2 = false;
            bool qrcode = false;

            long rptOption = rptOpt;

            // Bits of rptOpt control the layout here. Bit 7 is 128, bit 12 is 4096, bit 13 is 8192
            // and bit 15 is 32768.
            if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 7))))
                pageboundedlines = true;
            else
                pageboundedlines = false;

            // Bit 12 becomes GetReportHeader's image flag. Bit 13, held in headerImage, is passed
            // to GetReportFooter below as its image flag.
            if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 12))))
                blnRptHeader = true;
            else
                blnRptHeader = false;

            if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 13))))
                headerImage = true;
            else
                headerImage = false;

            // Bit 15 decides whether the QR image is embedded. The payload is still written to the
            // page and the viewmodel either way.
            if (Convert.ToBoolean(rptOption & Convert.ToInt64(Math.Pow(2, 15))))
                qrcode = true;
            else
                qrcode = false;

            base64QrCode = System.Convert.ToBase64String(qrArray);
            base64QrCode = "data:image/png;base64," + base64QrCode;
            _viewModel.QrBarcode = thecode;

            HtmlWebViewSource html1 = new HtmlWebViewSource();
            html1.Html = "<html>" + Environment.NewLine;
            html1.Html = html1.Html + "<div class='container' style='width:100%'>" + Environment.NewLine;

            html1.Html += GetReportHeader(blnRptHeader);
            html1.Html += GetPageHeader();
            html1.Html += GetReportDetails();
            html1.Html += GetPageFooter();

            if (qrcode)
            {
                html1.Html = html1.Html + "<div style='text-align:center'; height: 320px;>" + Environment.NewLine;
                html1.Html = html1.Html + "<img src=' " + base64QrCode + "' style='width: 300px; height: 300px;'  alt = 'QrCode' /> " + Environment.NewLine;
                html1.Html = html1.Html + "</div>" + Environment.NewLine;
            }
            // pageboundedlines2 starts false and is not changed in this method, so this rule is
            // always written before the report footer.
            if (!pageboundedlines2)
            {
                html1.Html += "<hr>";
            }

            html1.Html += GetReportFooter(headerImage);

            html1.Html = html1.Html + "</div>" + Environment.NewLine;

            html1.Html += "</html>";
            return html1;
        }
        /// <summary>
        /// Switches the page to invoice part 4 for printing. It removes the background and moves
        /// every toolbar item into invToolBar, so only the print area is on screen. Then it awaits
        /// the app service's print call, whose result is stored in IsPrinting.
        /// </summary>
        private async void DoPrintArea()
        {
            ShowInvoicePart(4);
            this.BackgroundImageSource = null;
            // The items must be copied before Clear, or they would be lost. OnPrnStatusChanged
            // puts them back from invToolBar.
            foreach (var t in visSaleOrderForm.ToolbarItems)
            {
                invToolBar.Add(t);
            }
            visSaleOrderForm.ToolbarItems.Clear();
            IsPrinting = 0;
            IsPrinting = await appService.Print();

        }

        /// <summary>
        /// When the prnStatus text becomes 1, this restores what DoPrintArea removed and shows
        /// invoice part 3. Text that is not a number, or an empty string, makes Convert.ToInt32
        /// throw here, since this handler has no catch.
        /// </summary>
        void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
        {
            if (Convert.ToInt32(prnStatus.Text) == 1)
            {
                BackgroundImageSource = "background.jpg";
                foreach (var t in invToolBar)
                {
                    visSaleOrderForm.ToolbarItems.Add(t);
                }
                // Clearing after restoring keeps the next DoPrintArea from adding the same items
                // twice.
                invToolBar.Clear();
                ShowInvoicePart(3);
            }
        }

        /// <summary>
        /// Binds the cached clsCommon.ItemList to the item grid and shows part 5. btnAddItem2 does
        /// the same.
        /// </summary>
        void OnShowItemListViewCommand(object sender, EventArgs e)
        {
            itemListGrid.ItemsSource = clsCommon.ItemList;
            ShowInvoicePart(5);

        }
        /// <summary>
        /// Returns the page to invoice part 1 and leaves the grid's data source as it is.
        /// </summary>
        void OnCloseItemListView(object sender, EventArgs e)
        {
            ShowInvoicePart(1);
        }
        /// <summary>
        /// The tapped item is passed on only when it is a VisMatMoves; any other type sets
        /// MyItemSelected to null.
        /// </summary>
        void gridItemSelected(object sender, ItemTappedEventArgs e)
        {
            var re = e.Item as VisMatMoves;
            _viewModel.MyItemSelected = re;
        }
        /// <summary>
        /// Rebinds the user's item list and calls EndRefresh, which stops the pull-to-refresh
        /// indicator that lstUserItems_Refreshing reacts to.
        /// </summary>
        public void RefreshItemListGrid()
        {
            lstUserItems.ItemsSource = _viewModel.UserGridList;
            lstUserItems.EndRefresh();
        }

        /// <summary>
        /// Selects the whole quantity text on focus so typing replaces it. The selection is queued
        /// on the main thread so it runs after the focus event has been handled. A null Text gives
        /// a selection length of 0.
        /// </summary>
        void ItemQty_Focused(object sender, FocusEventArgs e)
        {
            Dispatcher.BeginInvokeOnMainThread(() => { ItemQty.CursorPosition = 0; ItemQty.SelectionLength = (ItemQty.Text != null) ? ItemQty.Text.Length : 0; });
        }
        void ItemPrice_Focused(object sender, FocusEventArgs e)
        {
            Dispatcher.BeginInvokeOnMainThread(() => { ItemPrice.CursorPosition = 0; ItemPrice.SelectionLength = (ItemPrice.Text != null) ? ItemPrice.Text.Length : 0; });
        }
        void btnAddItem2(object sender, EventArgs e)
        {
            itemListGrid.ItemsSource = clsCommon.ItemList;
            ShowInvoicePart(5);
        }
        void lstUserItems_Refreshing(object sender, EventArgs e)
        {
            RefreshItemListGrid();
        }
        /// <summary>
        /// A cleared selection (index -1) leaves the previous CustomerSelected in place.
        /// </summary>
        void OnCustomerChanged(object sender, EventArgs e)
        {
            if (MyCustomerList.SelectedIndex == -1)
                return;
            _viewModel.CustomerSelected = (VisMobileCustomer)MyCustomerList.SelectedItem;
        }

        /// <summary>
        /// Reloads the item grid for the chosen category. Nothing happens when there are no
        /// categories.
        /// </summary>
        void OnCategoryChanged(object sender, EventArgs e)
        {
            if (clsCommon.CategoryList == null || !clsCommon.CategoryList.Any())
                return;
            VisMobileItemCategory mcat = new VisMobileItemCategory();
            // With no selection, the newly constructed category is used, so its Id picks the load
            // branch in FullItemsFromCat. A null SelectedItem falls back to the first category.
            if (MyCategoryList.SelectedIndex != -1)
                mcat = (VisMobileItemCategory)MyCategoryList.SelectedItem;

            if (mcat == null)
                mcat = clsCommon.CategoryList[0];

            if (mcat == null)
                return;

            if (mcat != null)
                FullItemsFromCat(mcat.Id);
        }

        /// <summary>
        /// Loads items for a category, or through LoadItemsList(0) when cat is 0. It sets display
        /// names for the page language, builds language-ordered copies in clsCommon.Items, and
        /// binds those copies to the grid.
        /// </summary>
        private async void FullItemsFromCat(int cat)
        {
            try
            {
                // Items is reset before loading. If the load fails, the grid is bound in finally
                // to an empty or partly filled list and never to stale items.
                clsCommon.Items = new List<VisMobileItem>();
                VisMobileItem myItem = new VisMobileItem();
                if (cat != 0)
                    clsCommon.ItemList = await appService.LoadItemsListFromCategory(cat);
                else
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                // A null ItemList throws here. The catch below then swallows the error, and the
                // grid ends up bound to the empty Items list.
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var item in clsCommon.ItemList)
                    {
                        item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                        item.UFullName = clsCommon.IsArabic ? item.UnitNameOther : item.UnitNameEnglish;
                    }
                }
                if (clsCommon.ItemList != null)
                {
                    foreach (var item in clsCommon.ItemList)
                    {
                        // For Arabic the two name pairs are swapped, so each copy's NameEnglish
                        // and UnitNameEnglish hold the names in the display language and the Other
                        // fields hold the alternate ones.
                        myItem = new VisMobileItem()
                        {
                            Id = item.Id,
                            NameEnglish = clsCommon.IsArabic ? item.NameOther : item.NameEnglish,
                            NameOther = clsCommon.IsArabic ? item.NameEnglish : item.NameOther,
                            Image = item.Image,
                            Price = item.Price,
                            UnitNameEnglish = clsCommon.IsArabic ? item.UnitNameOther : item.UnitNameEnglish,
                            UnitNameOther = clsCommon.IsArabic ? item.UnitNameEnglish : item.UnitNameOther,
                            CategoryId = item.CategoryId
                        };
                        clsCommon.Items.Add(myItem);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }

            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // Runs after both success and the early return in catch, so the grid always shows
                // whatever clsCommon.Items holds at that point.
                itemListGrid.ItemsSource = clsCommon.Items;
            }

        }

        void EditUserItem(object sender, EventArgs e) { 
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            return;
        }
    }
}

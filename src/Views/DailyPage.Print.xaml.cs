/*
 * Prints sales invoices and receipt or payment vouchers from the daily page. Output goes either to
 * a web print service as a generated HTML page, or to a Bluetooth/internal printer service as text
 * blocks and a QR code. PrintSaleInvoice copies one invoice into page fields (number, date, time,
 * amount, payment-method flags, _cust), and InvoiceToPrint_En, HTML_Invoice and GetPageHeader read
 * those fields later, so they must be set first. ReadReportData loads the report layout fields
 * (header and footer texts and images, rptOpt, heights) that HTML_Invoice and GetReportHeader use.
 * Each print is logged through appService.AddInvoicePrint, and the logged count plus one becomes
 * the printed copy number.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using lanreTor.Services;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using lanreTor.Models;

namespace lanreTor.Views
{
    public partial class DailyPage : ContentPage
    {
        /// <summary>
        /// Sends one sale invoice to the configured printer path and then logs the print.
        /// InvoiceToPrint_En is async void, so this method resumes at that helper's first await.
        /// The print can therefore be logged while the receipt is still printing, and the helper
        /// reports its own errors.
        /// </summary>
        private async Task PrintSaleInvoice(VisInvoiceInfo info)
        {
            try
            {
                // A null invoice returns quietly, with no alert and no log entry.
                if (info == null)
                {
                    return;
                }
                invNumber = info.GetINum;
                invToken = "";
                invDate = info.GetIDate.ToShortDateString();
                invTime = info.GetC_Time;
                // The printed total is line total minus invoice discount plus tax. For example,
                // 100 - 10 + 13.5 gives "103.5". It is kept as a string because the renderers and
                // the QR builder take strings.
                invAmount = (clsDbase.ToDouble(info.GetLTotal) - clsDbase.ToDouble(info.GetDis) + clsDbase.ToDouble(info.GetTaxTotal)).ToString();
                invTax = info.GetTaxTotal.ToString();
                invDiscount = info.GetDis.ToString();
                invRowDis = info.GetTotDis.ToString();
                // HowBill 1, 2 and 3 set the cash, credit and bank flags. Any other value leaves
                // all three false, and InvoiceToPrint_En then keeps its "Cash" default.
                InvOnCash = info.GetHowBill == 1;
                InvOnCreate = info.GetHowBill == 2;
                InvOnBank = info.GetHowBill == 3;
                invType = info.GetIType;
                invGuid = clsDbase.ToString(info.GetGUID);
                // GetCountInvoicePrint gives the prints already logged for this GUID and type, and
                // pCnt is the copy number about to be printed. For example, 2 earlier prints give
                // copy 3.
                var icount = await appService.GetCountInvoicePrint(clsDbase.ToString(info.GetGUID), invType);
                int pCnt = icount + 1;
                _viewModel.UserGridList = new System.Collections.ObjectModel.ObservableCollection<VisMatMoves>(info.Details);
                // Printer choice: the saved name is used first. An empty saved name falls back to
                // the first known device, which is saved back. If there is still none,
                // "InnerPrinter" is used. The "InnerPrinter" default in Get applies only when the
                // key has never been stored.
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");

                if (string.IsNullOrEmpty(SelectedDevice) && clsCommon.DeviceList.Count > 0)
                {
                    SelectedDevice = clsCommon.DeviceList[0];
                    Preferences.Set("SLSPrinterName", SelectedDevice);
                }
                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    SelectedDevice = "InnerPrinter";
                }
                if (info.Details == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return;
                }
                if (info.Details.Count <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return;
                }
                // Type 22 looks the customer up by the debit account, and other types use the
                // credit account. A missing match sets _cust to null. A null or empty customer
                // list leaves _cust as it was.
                if (info.GetIType == 22)
                {
                    if ((clsCommon.CustomerList != null) && clsCommon.CustomerList.Count > 0)
                    {
                        _cust = clsCommon.CustomerList.Where(c => c.Aid == info.GetDebt).FirstOrDefault();
                    }
                }
                else
                {
                    if ((clsCommon.CustomerList != null) && clsCommon.CustomerList.Count > 0)
                    {
                        _cust = clsCommon.CustomerList.Where(c => c.Aid == info.GetCredit).FirstOrDefault();
                    }
                }

                #region Comp Settings
                // SLSSettingsOptions is a bit mask; its bits 5 and 3 choose the print path below.
                string CompanyName = Preferences.Get("SLSCompanyName", "");
                string VATNumber = Preferences.Get("SLSVATNumber", "");
                string MyAddress = Preferences.Get("SLSAddress", "");
                int CompSettingsOptions = Preferences.Get("SLSSettingsOptions", 0);
                #endregion
                string sDate = _viewModel.GetDateString(invDate + " " + invTime);
                // A QR payload stored with the invoice is used as is. Only when it is missing is
                // one built from the formatted date, the total and the tax.
                string strCode1 = info.QrCode64;
                if (string.IsNullOrEmpty(strCode1))
                { 
                    strCode1 = _viewModel.GetQRCodeString(sDate, invAmount, invTax);
                }
                
              
                // Bit 5 (value 32) selects HTML printing and is tested before bit 3 (value 8),
                // which selects the line-by-line receipt. Options 40 (32 + 8) therefore print
                // HTML. With neither bit set, the invoice is printed as one block built by
                // Print_Invoice_Data.
                if (Convert.ToBoolean(CompSettingsOptions & Convert.ToInt64(Math.Pow(2, 5))))
                {
                    WebView browser = new WebView();
                    IWebPrintService printService = DependencyService.Get<IWebPrintService>();
                    // The QR payload is rendered to a 220x220 image, and its bytes become the
                    // data-URI image in the HTML page.
                    byte[] aa = printService.ConvertImageStream(strCode1, 220, 220);
                    HtmlWebViewSource htmlSource = new HtmlWebViewSource();
                    htmlSource = await HTML_Invoice(aa);
                    browser.Source = htmlSource;
                    printService.Print(browser);
                }
                else
                {
                    if (Convert.ToBoolean(CompSettingsOptions & Convert.ToInt64(Math.Pow(2, 3))))
                    {
                        InvoiceToPrint_En(CompanyName, VATNumber, MyAddress, invNumber, invAmount, invTax, invDiscount, invRowDis, pCnt);
                    }
                    else
                    {
                        // The customer name follows lang: English for "en" and the other-language
                        // name otherwise. The last argument is 0 for English and 1 otherwise.
                        await _blueToothService.Print(SelectedDevice, _viewModel.Print_Invoice_Data(CompanyName, MyAddress, VATNumber, invAmount, invTax, invNumber, Convert.ToDateTime(invDate), invTime.ToString(), lang == "en" ? _cust.NameEnglish : _cust.NameOther), 0, 0, lang == "en" ? 0 : 1);
                    }
                }
                // The log entry is added only after the chosen print path returns without
                // throwing. Any exception jumps to the catch and skips the log.
                await appService.AddInvoicePrint(clsDbase.ToString(info.GetGUID), info.GetIType);
            }
            catch (Exception ex)
            {
                // Every failure in this method is shown under the title "Error,1".
                await DisplayAlert("Error,1", ex.Message, "Ok");
            }
          

        }

        /// <summary>
        /// Prints the invoice as a series of text blocks followed by a QR code. lang chooses Arabic
        /// or English labels, and invPropHeader and invPropFooter override the header and footer.
        /// It is async void, so callers cannot await it, and its failures are reported only through
        /// the "Error,2" alert.
        /// </summary>
        private async void InvoiceToPrint_En(string CompanyName, string VATNumber, string MyAddress, string invNumber, string invAmount, string invTax, string invDiscount, string invRowDis, int pCnt)
         {
             try
             {

                 // Payment-method text starts as "Cash" and is replaced when the credit or bank
                 // flag is set.
                 string hBill = (clsCommon.IsArabic ? "نقدا" : "Cash") + Environment.NewLine;
                 if (InvOnCash)
                 {
                     hBill = (clsCommon.IsArabic ? "نقدا" : "Cash") + Environment.NewLine;
                 }
                 else if (InvOnCreate)
                 {
                     // Credit invoices add the customer's name, tax ID and address parts. Each one
                     // gets its own line and is added only when its tested field is non-empty.
                     hBill = (clsCommon.IsArabic ? "على الحساب" : "On credit") + Environment.NewLine;

                     
                         if (_cust != null)
                         {
                         hBill += !string.IsNullOrEmpty(_cust.NameOther) ? _cust.NameEnglish + Environment.NewLine : "";
                         hBill += !string.IsNullOrEmpty(_cust.TaxIdNumber) ? _cust.TaxIdNumber + Environment.NewLine : "";
                         hBill += !string.IsNullOrEmpty(_cust.CityName) ? "City: " + _cust.CityName + Environment.NewLine : "";
                         hBill += !string.IsNullOrEmpty(_cust.DistrictName) ? " District: " + _cust.DistrictName + Environment.NewLine : "";
                         hBill += !string.IsNullOrEmpty(_cust.StreetName) ? "Street: " + _cust.StreetName + Environment.NewLine : "";
                         hBill += !string.IsNullOrEmpty(_cust.AddStreetNumber) ? " Add: " + _cust.AddStreetNumber + Environment.NewLine : "";
                         hBill += !string.IsNullOrEmpty(_cust.PostalCode) ? "POBox: " + _cust.PostalCode + Environment.NewLine : "";
                         hBill += !string.IsNullOrEmpty(_cust.BuildingNumber) ? " Build: " + _cust.BuildingNumber + Environment.NewLine : "";
                     }
                 }
                 else if (InvOnBank)
                 {
                     hBill = (clsCommon.IsArabic ? "بنك" : "Bank") + Environment.NewLine;
                 }

                 string usrName = "";
                 try
                 {
                     // A failed preference read leaves the user name empty, and the user line is
                     // then skipped.
                     usrName = Preferences.Get("mivezoUserName", "");
                 }
                 catch (Exception ex)
                 {
                 }
                 // A footer set on the page overrides the saved footer text.
                 string pfooter = String.IsNullOrEmpty(invPropFooter) ? Preferences.Get("SLSPageFooterText", "") : invPropFooter;
                 string myText = "";
                 // Row discounts and the invoice discount are added into one figure for the items
                 // block. For example, "5" and "10" give 15.
                 double invRowDiscount = clsDbase.ToDouble(invRowDis) + clsDbase.ToDouble(invDiscount);
                 myText = _viewModel.PrintItems(invAmount, invTax, invRowDiscount, clsModule.Sty_Ar);

                 // The printer is chosen as in PrintSaleInvoice, except that a fallback device is
                 // not saved back here.
                 SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");

                 if (string.IsNullOrEmpty(SelectedDevice) && clsCommon.DeviceList.Count > 0)
                 {
                     SelectedDevice = clsCommon.DeviceList[0];
                 }
                 if (string.IsNullOrEmpty(SelectedDevice))
                 {
                     SelectedDevice = "InnerPrinter";
                 }
                 if (SelectedDevice == null)
                 {
                     await DisplayAlert("Error", "Please select the printer, and try again.", "Ok");
                     return;
                 }
                 if (lang == "ar")
                 {
                     // A custom header replaces the company name, address and VAT lines.
                     if (!string.IsNullOrEmpty(invPropHeader))
                     {
                         await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
                     }
                     else
                     {
                         if (!string.IsNullOrEmpty(CompanyName)) { await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 1); }
                         if (!string.IsNullOrEmpty(MyAddress)) { await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 1); }
                         await _blueToothService.Print(SelectedDevice, "الرقم الضريبي: " + VATNumber, 1, 1, 1);

                     }
                     // Type 23 prints return titles, and other types print sale titles. No
                     // customer, or a customer without a tax ID, gives the simplified title. A tax
                     // ID longer than 12 characters gives the full tax title. A tax ID of 1 to 12
                     // characters prints no title line.
                     if (invType == 23)
                     {
                         if (_cust != null)
                         {
                             if (string.IsNullOrEmpty(_cust.TaxIdNumber))
                             {
                                 await _blueToothService.Print(SelectedDevice, "فاتورة مرتجع مبيع ضريبية مبسطة", 1, 1, 1);
                             }
                             else
                             {
                                 if (_cust.TaxIdNumber.Length > 12)
                                 {
                                     await _blueToothService.Print(SelectedDevice, "فاتورة مرتجع مبيع ضريبية", 1, 1, 1);
                                 }
                             }
                         }
                         else
                         {
                             await _blueToothService.Print(SelectedDevice, "فاتورة مرتجع مبيع ضريبية مبسطة", 1, 1, 1);
                         }
                     }
                     else
                     {
                         if (_cust != null)
                         {
                             if (string.IsNullOrEmpty(_cust.TaxIdNumber))
                             {
                                 await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية مبسطة", 1, 1, 1);
                             }
                             else
                             {
                                 if (_cust.TaxIdNumber.Length > 12)
                                 {
                                     await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية", 1, 1, 1);
                                 }
                             }
                         }
                         else
                         {
                             await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية مبسطة", 1, 1, 1);
                         }
                     }

                     // invToken is set to "" by PrintSaleInvoice, so this line ends with " / ".
                     await _blueToothService.Print(SelectedDevice, "الرقم: " + invNumber + " / " + invToken, 2, 1, 1);
                     // The Arabic branch prints the full time string. The English branch keeps
                     // only the first 8 characters.
                     string str1 = invTime;
                     string str2 = Convert.ToDateTime(invDate).ToShortDateString() + " " + str1;
                     await _blueToothService.Print(SelectedDevice, "التاريخ: " + str2, 2, 1, 1);
                     if (!string.IsNullOrEmpty(hBill))
                     {
                         await _blueToothService.Print(SelectedDevice, "الطريقة: " + hBill, 1, 1, 1);
                     }
                     if (!string.IsNullOrEmpty(usrName)) { await _blueToothService.Print(SelectedDevice, "المستخدم: " + usrName, 1, 1, 1); }
                     if (pCnt > 0) { await _blueToothService.Print(SelectedDevice, "نسخة: " + pCnt.ToString(), 1, 1, 1); }
                     // The items and totals text from PrintItems is printed as one block between
                     // the header lines and the footer.
                     await _blueToothService.Print(SelectedDevice, myText, 2, 0, 1);
                     if (!string.IsNullOrEmpty(pfooter)) { await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 1); }
                     // A trailing newline is sent as its own block after the footer.
                     await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 1);

                 }
                 else
                 {
                     if (!string.IsNullOrEmpty(invPropHeader))
                     {
                         await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
                     }
                     else
                     {
                         if (!string.IsNullOrEmpty(CompanyName)) { await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 0); }
                         if (!string.IsNullOrEmpty(MyAddress)) { await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 0); }
                         await _blueToothService.Print(SelectedDevice, "VAT Number: " + VATNumber, 1, 1, 0);
                     }
                     if (invType == 23)
                     {
                         if (_cust != null)
                         {
                             if (string.IsNullOrEmpty(_cust.TaxIdNumber))
                             {
                                 await _blueToothService.Print(SelectedDevice, "Simplified vat sale return invoice", 1, 1, 0);
                             }
                             else
                             {
                                 if (_cust.TaxIdNumber.Length > 12)
                                 {
                                     await _blueToothService.Print(SelectedDevice, "Tax sale return invoice", 1, 1, 0);
                                 }
                             }
                         }
                         else
                         {
                             await _blueToothService.Print(SelectedDevice, "Simplified vat sale return invoice", 1, 1, 0);
                         }
                     }
                     else
                     {
                         if (_cust != null)
                         {
                             if (string.IsNullOrEmpty(_cust.TaxIdNumber))
                             {
                                 await _blueToothService.Print(SelectedDevice, "Simplified vat sale invoice", 1, 1, 0);
                             }
                             else
                             {
                                 if (_cust.TaxIdNumber.Length > 12)
                                 {
                                     await _blueToothService.Print(SelectedDevice, "Tax sale invoice", 1, 1, 0);
                                 }
                             }
                         }
                         else
                         {
                             await _blueToothService.Print(SelectedDevice, "Simplified vat sale invoice", 1, 1, 0);
                         }
                     }

                     await _blueToothService.Print(SelectedDevice, "Number: " + invNumber + " / " + invToken, 0, 1, 0);
                     // Substring(0, 8) throws on a time string shorter than 8 characters, and the
                     // catch then shows "Error,2".
                     string str1 = invTime.ToString().Substring(0, 8);
                     string str2 = Convert.ToDateTime(invDate).ToShortDateString() + " " + str1;
                     await _blueToothService.Print(SelectedDevice, "Date: " + str2, 0, 1, 0);
                     if (!string.IsNullOrEmpty(hBill))
                     {
                         await _blueToothService.Print(SelectedDevice, "Type: " + hBill, 2, 1, 1);
                     }
                     if (!string.IsNullOrEmpty(usrName)) { await _blueToothService.Print(SelectedDevice, "User: " + usrName, 2, 1, 1); }
                     if (pCnt > 0) { await _blueToothService.Print(SelectedDevice, "Copy: " + pCnt.ToString(), 1, 1, 1); }
                     await _blueToothService.Print(SelectedDevice, myText, 0, 0, 0);
                     if (!string.IsNullOrEmpty(pfooter)) { await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 0); }
                     await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 0);
                 }
                 // The QR printed here is rebuilt from date, total and tax; the invoice's stored
                 // QrCode64 is not used. It goes out after all text blocks.
                 string sDate = _viewModel.GetDateString(invDate + " " + invTime);
                 string strCode1 = _viewModel.GetQRCodeString(sDate, invAmount, invTax);
                 await _blueToothService.PrintQR_Sunmi(SelectedDevice, strCode1);
                 myText += Environment.NewLine;
             }
             catch (Exception ex)
             {
                 await DisplayAlert("Error,2", ex.Message, "Ok");
             }
         }

        /// <summary>
        /// Builds the full HTML invoice in this order: report header, page header, details, page
        /// footer, optional QR image, a rule, then report footer. qrArray must hold PNG bytes,
        /// because the data URI declares image/png.
        /// </summary>
        private async Task<HtmlWebViewSource> HTML_Invoice(byte[] qrArray)
        {
            HtmlWebViewSource htmlSource = new HtmlWebViewSource();

            string url = "";
            string sDate = _viewModel.GetDateString(System.Convert.ToDateTime(invDate).ToShortDateString() + " " + invTime);
            string strCode1 = _viewModel.GetQRCodeString(sDate, invAmount, invTax);

            // The on-page prnQRCode control and the view model's QrBarcode receive the QR payload
            // rebuilt from date, total and tax.
            prnQRCode.BarcodeValue = strCode1;
            var imageSource = prnQRCode.Source;

            bool headerImage = false;
            bool footerImage = false;
            bool withLogo = false;
            bool emptyLine = false;            
            // rptOpt, loaded by ReadReportData, is a bit mask. Bit 9 (512) adds the QR image, bit
            // 4 (16) uses the header image and bit 7 (128) uses the footer image. For example, 144
            // (128 + 16) gives both images and no QR.
            long options = rptOpt;
            if (Convert.ToBoolean(options & Convert.ToInt64(Math.Pow(2, 9))))
            {
                withLogo = true;
            }
            else
            {
                withLogo = false;
            }
            if (Convert.ToBoolean(options & Convert.ToInt64(Math.Pow(2, 4))))
            {
                headerImage = true;
            }
            else
            {
                headerImage = false;
            }
            if (Convert.ToBoolean(options & Convert.ToInt64(Math.Pow(2, 7))))
            {
                footerImage = true;
            }
            else
            {
                footerImage = false;
            }
            // The QR bytes become an inline data URI, so the page needs no external image file.
            url = Convert.ToBase64String(qrArray);     
            url = "data:image/png;base64," + url;
            
            _viewModel.QrBarcode = strCode1;

            htmlSource.Html = "<html>" + Environment.NewLine;
            htmlSource.Html += "<div class='container' style='width:100%'>" + Environment.NewLine;
            htmlSource.Html += GetReportHeader(headerImage);
            htmlSource.Html += GetPageHeader();
            htmlSource.Html += GetReportDetails();
            htmlSource.Html += GetPageFooter();
            if (withLogo)
            {
                htmlSource.Html += "<div style='text-align:center'; height: 320px;>" + Environment.NewLine;
                htmlSource.Html += "<img src=' " + url + "' style='width: 300px; height: 300px;'  alt = 'QrCode' /> " + Environment.NewLine;
                htmlSource.Html += "</div>" + Environment.NewLine;   
            }
            // emptyLine stays false, so the horizontal rule is added to every page.
            if(!emptyLine)
            {
                htmlSource.Html += "<hr>";
            }            
            htmlSource.Html += GetReportFooter(footerImage);
            htmlSource.Html += "</div>" + Environment.NewLine;
            htmlSource.Html += "</html>";
            return htmlSource;


        }
        /// <summary>
        /// Works out the voucher amount and customer from a payment record, stores them in page
        /// fields, and prints through the overload with the next copy number.
        /// </summary>
        private async Task PrintVoucher(VisTakePaymentInfo info)
        {
            try
            {
                if (info == null)
                {
                    return;
                }                
                voType = info.GetTp;
                voNumber = info.GetPnum;
                voType = info.GetTp;


                // entGetGUID and entGetTp are kept so the printing overload can log this voucher
                // after it prints.
                entGetGUID = clsDbase.ToString(info.GetGUID);
                entGetTp = info.GetTp;
                // Type 7 sums the detail lines of entry type 7 and looks the customer up by the
                // first line's debit account. Other types use entry type 8 and the credit account.
                // For example, type-7 lines of 150.5 and 49.5 give "200.00" under n2, whose
                // separators follow the current culture. An empty Details list throws at
                // Details[0].
                if (voType == 7)
                {
                    voAmount = info.Details.Where(v => v.GetEType == 7).Sum(d => clsDbase.ToDouble(d.GetLtotal)).ToString("n2");
                    int acc = info.Details[0].GetAIDdebt;
                    if ((clsCommon.CustomerList != null) && clsCommon.CustomerList.Count > 0)
                    {
                        _cust = clsCommon.CustomerList.Where(c => c.Aid == acc).FirstOrDefault();
                    }
                }
                else
                {
                    voAmount  = info.Details.Where(v => v.GetEType == 8).Sum(d => clsDbase.ToDouble(d.GetLtotal)).ToString("n2");
                    int acc = info.Details[0].GetAIDcredit;
                    if ((clsCommon.CustomerList != null) && clsCommon.CustomerList.Count > 0)
                    {
                        _cust = clsCommon.CustomerList.Where(c => c.Aid == acc).FirstOrDefault();
                    }
                }
                // Name and tax ID are overwritten only when a customer is found. Otherwise they
                // keep their earlier values.
                if (_cust != null)
                {
                    voCustName = (clsModule.Sty_Ar) ? _cust.NameOther : _cust.NameEnglish;
                    voCustTax = _cust.TaxIdNumber;
                }
                voNote = info.GetNote;

                // The copy number is the logged count for this GUID and type plus one.
                var count1 = await appService.GetCountInvoicePrint(clsDbase.ToString(info.GetGUID), info.GetTp);
                int pCnt = count1 + 1;
                await PrintVoucher(voNumber, voAmount, voCustName, voCustTax, voNote, pCnt);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Prints a voucher in four text blocks: header, title with copy number, details, then
        /// signature and footer. It logs the print with the entGetGUID and entGetTp last set by the
        /// record overload. It returns false after showing the error if any step throws, and in
        /// that case nothing is logged.
        /// </summary>
        private async Task<bool> PrintVoucher(string voNumber, string voAmount, string voCustName, string voCustTax, string voNote, int pCnt)
        {

            string textt = "";
            string py = "";
            string usrName = "";
            string CompanyName = "";
            string VATNumber = "";

            try
            {

                if (lang == "en")
                {
                    py = py.PadRight(10, ' ');
                }
                else
                {
                    py = py.PadRight(10, ' ');
                }

                // Preference read failures are ignored, and those values then stay empty.
                try
                {


                    CompanyName = Preferences.Get("SLSCompanyName", "");
                    VATNumber = Preferences.Get("SLSVATNumber", "");
                    string MyAddress = Preferences.Get("SLSAddress", "");
                    usrName = Preferences.Get("mivezoUserName", "");
                }
                catch (Exception ex)
                {
                }

                // The printer is chosen as in PrintSaleInvoice, saving a fallback device back to
                // preferences.
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");

                if (string.IsNullOrEmpty(SelectedDevice) && clsCommon.DeviceList.Count > 0)
                {
                    SelectedDevice = clsCommon.DeviceList[0];
                    Preferences.Set("SLSPrinterName", SelectedDevice);
                }
                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    SelectedDevice = "InnerPrinter";
                }

                // textt starts with a newline, so the header block is sent even when company name
                // and VAT number are both empty.
                textt += Environment.NewLine;
                // A custom header is printed on its own, and the company and VAT text gathered so
                // far is dropped.
                if (!string.IsNullOrEmpty(invPropHeader))
                {
                    await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
                }
                else
                {
                    if (!String.IsNullOrEmpty(CompanyName)) { textt += CompanyName + Environment.NewLine; }
                    if (!String.IsNullOrEmpty(VATNumber))
                    {
                        textt += (lang == "en" ? "VAT Number: " : "الرقم الضريبي: ") + Environment.NewLine;
                        textt += VATNumber + Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(textt))
                    {
                        await _blueToothService.Print(SelectedDevice, textt, 1, 2, 1);
                    }
                }
                textt = Environment.NewLine;
                // Type 7 is titled as a receipt and other types as a payment. The copy number
                // follows the label with no space, for example "Copy3".
                textt += (voType == 7 ? (lang == "en" ? "Receipt" : "سند قبض") : (lang == "en" ? "Payment" : "سند دفع")) + Environment.NewLine;
                textt += (lang == "en" ? "Copy" : "نسخة") + pCnt.ToString() + Environment.NewLine;
                if (!string.IsNullOrEmpty(textt))
                {
                    await _blueToothService.Print(SelectedDevice, textt, 1, 3, 1);
                }
                textt = Environment.NewLine;
                textt += (lang == "en" ? "Number: " : "الرقم: ") + voNumber + Environment.NewLine;

                // The printed date is the current clock time, not a date taken from the voucher.
                textt += (lang == "en" ? "Date: " : "التاريخ: ") + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + Environment.NewLine;
                // The amount string is parsed and formatted again with n2. Its label follows
                // clsCommon.IsArabic, while the other labels follow lang.
                textt += (clsCommon.IsArabic ? "المبلغ" : "Amount") + "= " + clsDbase.ToDouble(voAmount).ToString("n2") + Environment.NewLine;
                textt += (lang == "en" ? "Received from Mr." : "استلمنا من السيد.") + Environment.NewLine;
                textt += (lang == "en" ? "Customer: " : "العميل: ") + voCustName + Environment.NewLine;
                if (!string.IsNullOrEmpty(voCustTax))
                {
                    textt += (lang == "en" ? "Tax number" : "الرقم الضريبي") + Environment.NewLine;
                    textt += voCustTax + Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(voNote))
                {
                    textt += (lang == "en" ? "Note: " : "البيان: ") + voNote + Environment.NewLine;
                }
                textt += (lang == "en" ? "Recipient: " : "المستلم: ") + usrName + Environment.NewLine;
                textt += Environment.NewLine;
                if (!string.IsNullOrEmpty(textt))
                {
                    await _blueToothService.Print(SelectedDevice, textt, 2, 1, 1);
                }
                // Blank lines after the signature label leave room to sign before the footer.
                textt = Environment.NewLine;
                textt += (lang == "en" ? "Signature: " : "التوقيع: ") + Environment.NewLine;
                textt += Environment.NewLine;
                textt += Environment.NewLine;
                textt += Environment.NewLine;
                textt += Environment.NewLine;
                string pfooter = String.IsNullOrEmpty(invPropFooter) ? Preferences.Get("SLSPageFooterText", "") : invPropFooter;


                if (!string.IsNullOrEmpty(pfooter))
                {
                    textt += pfooter;
                    textt += Environment.NewLine;
                    textt += Environment.NewLine;
                }

                if (!string.IsNullOrEmpty(textt))
                {
                    await _blueToothService.Print(SelectedDevice, textt, 1, 1, 1);
                }

                // This runs only after all blocks were sent without an exception.
                await appService.AddInvoicePrint(entGetGUID, entGetTp);
                return true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error,1", ex.Message, "Ok");
                return false;
            }
         }
        /// <summary>
        /// Loads the selected invoice report layout into the page fields that the HTML builders
        /// use. A missing report id shows an alert. Any other failure, including a malformed GUID
        /// or a failed fetch, is ignored, and the fields keep their earlier values.
        /// </summary>
        private async void ReadReportData()
        {
            try
            {
                var rptId = Preferences.Get("SLSSaleReportPropId", "");
                if (string.IsNullOrEmpty(rptId))
                {
                    await DisplayAlert("Error", "The invoice report not selected ?", "Ok");
                    return;
                }
                Guid rid = new Guid(rptId);
                VisMobileReportData report = await appService.GetReportDataAsync(rid);
                if (report != null)
                {
                    // Header and footer images are stored as PNG data URIs so they can be put
                    // straight into img tags.
                    base64Header = report.HeaderImage;
                    if (!string.IsNullOrEmpty(base64Header))
                    {
                        base64Header = "data:image/png;base64," + base64Header;
                    }
                    HeaderLeft = report.HeaderLeft;
                    HeaderCenter = report.HeaderCenter;
                    HeaderRight = report.HeaderRight;
                    base64Footer = report.FooterImage;
                    FooterLeft = report.FooterLeft;
                    FooterCenter = report.FooterCenter;
                    FooterRight = report.FooterRight;
                    rptOpt = report.ReportOptions;

                    // The last character of the column title and name lists is removed. For
                    // example, "Item,Qty," becomes "Item,Qty".
                    colsTitle = report.ColumnsTitle;
                    if (!string.IsNullOrEmpty(colsTitle))
                    {
                        colsTitle = colsTitle.Remove(colsTitle.Length - 1, 1);
                    }
                    colsName = report.ColumnsName;
                    if (!string.IsNullOrEmpty(colsName))
                    {
                        colsName = colsName.Remove(colsName.Length - 1, 1);
                    }

                    base64Footer = report.FooterImage;
                    if (!string.IsNullOrEmpty(base64Footer))
                    {
                        base64Footer = "data:image/png;base64," + base64Footer;
                    }
                    HeaderHi = report.HeaderHi;
                    FooterHi = report.FooterHi;
                    // Heights outside 60 to 500 are reset to 200. For example, 40 becomes 200, and
                    // 300 is kept.
                    if (HeaderHi > 500 || HeaderHi < 60) { HeaderHi = 200; }
                    if (FooterHi > 500 || FooterHi < 60) { FooterHi = 200; }

                }
            }
            catch (Exception ex)
            {
            }


        }
        /// <summary>
        /// Returns the HTML for the top of the report. It is either the header image at HeaderHi
        /// pixels high, or a two-column table built from the '~'-separated HeaderLeft and
        /// HeaderRight texts.
        /// </summary>
        private string GetReportHeader(bool headerImage)
        {
            string htmlH = "";
            int eHi = HeaderHi;
            if (headerImage)
            {
                htmlH += "<div>" + Environment.NewLine;
                htmlH += "<img src='" + base64Header + "' width='100%'; height='" + eHi.ToString() + "'; alt = 'Header' /> " + Environment.NewLine;
                htmlH += "</div>" + Environment.NewLine;
            }
            else
            {
                string[] vr = HeaderLeft.Split('~');
                string[] vc = HeaderRight.Split('~');

                // The row count is the longer of the two split arrays minus one, so the last
                // segment of the longer side is not shown. For example, "A~B~" gives two rows,
                // while "A~B" against "X" gives one row, A and X.
                int rCount = vr.Length - 1;
                if ((vc.Length - 1) > rCount)
                {
                    rCount = vc.Length - 1;
                }
                htmlH += "<table style='width:100%; '>" + Environment.NewLine;
                for (int r = 0; r < rCount; r++)
                {
                    htmlH += "<tr style='width:100%'>" + Environment.NewLine;
                    // The shorter side gets empty cells in the extra rows.
                    htmlH += "<td style='width:50%; text-align: left;'>" + (r < vr.Length ? vr[r] : "") + "</td>" + Environment.NewLine;
                    htmlH += "<td style='width:50%; text-align: right;'>" + (r < vc.Length ? vc[r] : "") + "</td>" + Environment.NewLine;
                    htmlH += "</tr>" + Environment.NewLine;

                }
                htmlH += "</table>" + Environment.NewLine;
            }
            // The line break that separates the header from the page header is added only when
            // some header markup was produced.
            if(!string.IsNullOrEmpty(htmlH))
            {
                htmlH += "<br>" + Environment.NewLine;
            }
            return htmlH;

        }

        /// <summary>
        /// Returns a one-column table with the invoice number and date, plus the customer name when
        /// there is one. Labels and alignment follow clsCommon.IsArabic.
        /// </summary>
        private string GetPageHeader()
        {
            string htmlH = "";
            // Only the first 8 characters of the time are shown, and a shorter time string throws.
            string str1 = invTime.ToString().Substring(0, 8);
            string str2 = Convert.ToDateTime(invDate).ToShortDateString() + " " + str1;
            string retAlgin = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");
            htmlH += "<table style='width:100%; '>" + Environment.NewLine;
            // Basic Data
            htmlH += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                htmlH += "<td style='width:100%; " + retAlgin + "'>الرقم :" + invNumber + "</td>" + Environment.NewLine;
            }
            else
            {
                htmlH += "<td style='width:100%; " + retAlgin + "'>Number :" + invNumber + "</td>" + Environment.NewLine;
            }
            htmlH += "</tr>" + Environment.NewLine;
            htmlH += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                htmlH += "<td style='width:100%; " + retAlgin + "'>التاريخ :" + str2 + "</td>" + Environment.NewLine;
            }
            else
            {
                htmlH += "<td style='width:100%; " + retAlgin + "'>Date :" + str2 + "</td>" + Environment.NewLine;
            }
            htmlH += "</tr>" + Environment.NewLine;          
            //Customer Data
            if (_cust != null)
            {
                // The customer row is added only when _cust is set and its Id is not 0. The name
                // shown follows the Arabic setting.
                if (_cust.Id != 0)
                {
                    htmlH += "<tr style='width:100%'>" + Environment.NewLine;
                    if (clsCommon.IsArabic)
                    {
                        htmlH += "<td style='width:100%; " + retAlgin + "'>العميل :" + _cust.NameOther + "</td>" + Environment.NewLine;
                    }
                    else
                    {
                        htmlH += "<td style='width:100%; " + retAlgin + "'>Customer :" + _cust.NameEnglish + "</td>" + Environment.NewLine;
                    }
                    htmlH += "</tr>" + Environment.NewLine;                    
                }
            }    
            htmlH += "</table>" + Environment.NewLine;
            // The table markup is never empty, so a line break always follows it.
            if (!string.IsNullOrEmpty(htmlH))
            {
                htmlH += "<br>" + Environment.NewLine;
            }
            return htmlH;
        }

    }
}

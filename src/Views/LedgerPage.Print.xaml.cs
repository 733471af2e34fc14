/*
 * Turns the current sale invoice or payment voucher into printer output and into an HTML page. The
 * printer output goes through _blueToothService one block at a time, and the HTML is assembled
 * from report layout settings. The methods share page fields: invNumber, invDate, invTime,
 * invAmount, invTax, _cust, invPropHeader and invPropFooter, plus the layout fields that
 * ReadReportData loads (header and footer texts, images, heights and rptOpt). GetReportHeader,
 * GetReportFooter and HTML_Invoice read those layout fields, so ReadReportData must finish before
 * HTML_Invoice can show a configured layout. PrintVoucher(info) fills the voucher fields and
 * _cust, then hands off to the string overload, which prints the voucher and records the print
 * through appService.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using lanreTor.Services;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using lanreTor.ViewModels;
using lanreTor.Models;

namespace lanreTor.Views
{
    public partial class LedgerPage : ContentPage
    {
        /// <summary>
        /// Prints one invoice as a series of Print calls to the chosen device, and the same steps
        /// run in both language layouts. First it builds the payment-method text, the user name,
        /// the footer and the item block. It then picks a device and prints the header, title,
        /// number, date, method, user, copy count, items and footer. After that it prints a QR code
        /// from the date, amount and tax. Any exception ends the run with an "Error,2" alert, and
        /// blocks already sent stay printed.
        /// </summary>
        private async void InvoiceToPrint_En(string CompanyName, string VATNumber, string MyAddress, string invNumber,
                                         string invAmount,string invTax,string  invDiscount,string invRowDis, int pCnt)
        {
            try
            {

                // Cash is the starting value, and the flags are then tested in the order cash,
                // credit, bank. If none of them is set, the cash label stays. The label language
                // follows clsCommon.IsArabic, while the layout below follows lang.
                string hBill = (clsCommon.IsArabic ? "نقدا" : "Cash") + Environment.NewLine;

                if (InvOnCash)
                {
                    hBill = (clsCommon.IsArabic ? "نقدا" : "Cash") + Environment.NewLine;
                }
                else if (InvOnCreate)
                {
                    hBill = (clsCommon.IsArabic ? "على الحساب" : "On credit") + Environment.NewLine;
                    // For credit sales, each customer detail that is non-empty is added on its own
                    // line under the credit label. If _cust is null, only the credit label
                    // remains.
                    if(_cust != null)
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
                // If reading the preference throws, usrName stays empty, and the user line is then
                // skipped in both layouts.
                try
                {
                    usrName = Preferences.Get("visUserName", "");
                }
                catch (Exception)
                {
                }

                //---------------------
                string pfooter = string.IsNullOrEmpty(invPropFooter) ? Preferences.Get("SLSPageFooterText", "") : invPropFooter;
                string myText =  "";
                // The row-level and invoice-level discounts are summed before item formatting. For
                // example, "5" and "10" give 15, which is passed to PrintItems as a single
                // discount.
                double a = clsDbase.ToDouble(invRowDis) + clsDbase.ToDouble(invDiscount);
                // PrintItems returns the whole item section as one string, which each layout later
                // sends in a single Print call.
                myText = _viewModel.PrintItems(invAmount, invTax, a, clsModule.Sty_Ar);
               

                //----------------------

                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
                // Device choice falls back in steps. The stored preference (default
                // "InnerPrinter") comes first. If the stored value is empty, the first entry of
                // clsCommon.DeviceList is used. If that list is empty too, the literal
                // "InnerPrinter" is used.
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

                //-----------------

                if (lang == "ar")
                {
                    // A custom invoice header replaces the company name, address and VAT lines
                    // completely.
                    if (!string.IsNullOrEmpty(invPropHeader))
                    {
                        await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 2,1);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CompanyName))
                        {
                            await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3,1);
                        }
                        if (!string.IsNullOrEmpty(MyAddress))
                        {
                            await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1,1);
                        }

                        await _blueToothService.Print(SelectedDevice, "الرقم الضريبي: " + VATNumber, 1, 1,1);
                    }


                    //----------------------
                    if (invType == 23)
                    {
                        // The title depends on the customer's tax id. No customer, or an empty
                        // TaxIdNumber, gives the simplified title. A tax id longer than 12
                        // characters, such as one of 15 characters, gives the full tax title. A
                        // tax id of 1 to 12 characters prints no title line. invType 23 selects
                        // the return-invoice wording.
                        if (_cust != null)
                        {
                            if (((string.IsNullOrEmpty(_cust.TaxIdNumber))))
                            {
                                 await _blueToothService.Print(SelectedDevice, "فاتورة مرتجع مبيع ضريبية مبسطة", 1, 1,1);
                            }
                            else if ((_cust.TaxIdNumber.Length > 12))
                            {
                                 await _blueToothService.Print(SelectedDevice, "فاتورة مرتجع مبيع ضريبية", 1, 1,1);
                            }
                        }
                        else
                        {
                             await _blueToothService.Print(SelectedDevice, "فاتورة مرتجع مبيع ضريبية مبسطة", 1, 1,1);
                        }

                    }
                    else
                    {
                        if (_cust!=null)
                        {
                            if (((string.IsNullOrEmpty(_cust.TaxIdNumber))))
                            {
                                 await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية مبسطة", 1, 1,1);
                            }
                            else if ((_cust.TaxIdNumber.Length > 12))
                            {
                                 await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية", 1, 1,1);
                            }
                        }
                        else
                        {
                              await _blueToothService.Print(SelectedDevice, "فاتورة مبيع ضريبية مبسطة",  1, 1, 1);
                        }
                    }
                    // The number line joins the invoice number and invToken with " / ".
                    await _blueToothService.Print(SelectedDevice, "الرقم: " + invNumber + " / " + invToken,  2, 1, 1);
                    // In this layout the stored time string is used as it is. The other layout
                    // keeps only its first 8 characters.
                    string pTime = (invTime);
                    // Convert.ToDateTime parses invDate with the current culture. If the text
                    // cannot be parsed, it throws into the outer catch before anything below is
                    // printed.
                    string pDate = Convert.ToDateTime(invDate).ToShortDateString() + " " + pTime;
                    await _blueToothService.Print(SelectedDevice, "التاريخ: " + pDate, 2, 1,1);
                    if (!string.IsNullOrEmpty(hBill))
                    {
                          await _blueToothService.Print(SelectedDevice, "الطريقة: " + hBill,  1, 1, 1);
                    }

                    if (!string.IsNullOrEmpty(usrName))
                    {
                         await _blueToothService.Print(SelectedDevice, "المستخدم: " + usrName,  1, 1, 1);
                    }
                    // A copy line appears only when pCnt is positive, so a call with 0 prints no
                    // copy number.
                    if (pCnt>0)
                    {
                      await _blueToothService.Print(SelectedDevice, "نسخة: " + pCnt.ToString(),  1, 1, 1);
                    }
                    // The item block from PrintItems goes out here, between the header lines and
                    // the footer.
                    await _blueToothService.Print(SelectedDevice, myText,  2, 0, 1);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                         await _blueToothService.Print(SelectedDevice, pfooter,  1, 1, 1);
                    }
                    // A lone newline ends the text part of the receipt before the QR code is sent.
                    await _blueToothService.Print(SelectedDevice, "\n",  2, 0, 1);

                }
                else
                {

                    // The same sequence as the Arabic layout runs here, with English labels and
                    // different numeric arguments to Print.
                    if (!string.IsNullOrEmpty(invPropHeader))
                    {
                         await _blueToothService.Print(SelectedDevice, invPropHeader,  1, 2, 1);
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
                        await _blueToothService.Print(SelectedDevice, "VAT Number: " + VATNumber, 1, 1,0);
                    }

                    //----------------------
                    if (invType == 23)
                    {
                        if (_cust != null)
                        {
                            if (((string.IsNullOrEmpty(_cust.TaxIdNumber))))
                            {
                                 await _blueToothService.Print(SelectedDevice, "Simplified vat sale return invoice", 1, 1, 0);
                            }
                            else if ((_cust.TaxIdNumber.Length > 12))
                            {
                                 await _blueToothService.Print(SelectedDevice, "Tax sale return invoice", 1, 1, 0);
                            }
                        }
                        else
                        {
                              await _blueToothService.Print(SelectedDevice, "Simplified vat sale return invoice", 1, 1, 0);
                        }

                    }
                    else
                    {
                        if (_cust!=null)
                        {
                            if (((string.IsNullOrEmpty(_cust.TaxIdNumber))))
                            {
                                 await _blueToothService.Print(SelectedDevice, "Simplified vat sale invoice", 1, 1, 0);
                            }
                            else if ((_cust.TaxIdNumber.Length > 12))
                            {
                                 await _blueToothService.Print(SelectedDevice, "Tax sale invoice", 1, 1, 0);
                            }
                        }
                        else
                        {
                             await _blueToothService.Print(SelectedDevice, "Simplified vat sale invoice", 1, 1, 0);
                        }
                    }
                    await _blueToothService.Print(SelectedDevice, "Number: " + invNumber + " / " + invToken,  0, 1, 0);

                    // Only the first 8 characters of the time are kept. For example,
                    // "14:05:33.1234" becomes "14:05:33". A string shorter than 8 characters makes
                    // Substring throw, which the outer catch reports.
                    string pTime = (invTime).ToString().Substring(0, 8);
                    string pDate = Convert.ToDateTime(invDate).ToShortDateString() + " " + pTime;
                    await _blueToothService.Print(SelectedDevice, "Date: " + pDate,  0, 1, 0);
                    if (!string.IsNullOrEmpty(hBill))
                    {
                         await _blueToothService.Print(SelectedDevice, "Type: " + hBill,  2, 1, 1);
                    }

                    if (!string.IsNullOrEmpty(usrName))
                    {
                        await _blueToothService.Print(SelectedDevice, "User: " + usrName,  2, 1, 1);
                    }
                    if (pCnt > 0)
                    {
                         await _blueToothService.Print(SelectedDevice, "Copy: " + pCnt.ToString(),  1, 1, 1);
                    }
                    await _blueToothService.Print(SelectedDevice, myText,  0, 0, 0);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter,  1, 1, 0);
                    }
                    await _blueToothService.Print(SelectedDevice, "\n",  2, 0, 0);
                }
                // The QR step follows either layout. The date and time are combined into one
                // string, reformatted by GetDateString, and then passed with the amount and tax to
                // GetQRCodeString.
                string xDatetime = _viewModel.GetDateString(invDate + " " + invTime);
                string qrCode = _viewModel.GetQRCodeString(xDatetime, invAmount, invTax);
                await _blueToothService.PrintQR_Sunmi(SelectedDevice, qrCode);
                myText = myText + Environment.NewLine;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error,2", ex.Message, "Ok");
            }
        }
        //------------------------------------------------------------------------
        private async Task<HtmlWebViewSource> HTML_Invoice(byte[] qrArray)
        {
            // Builds the invoice as an HTML string and returns it wrapped in an HtmlWebViewSource.
            // The QR image embedded in the page comes from the qrArray bytes, not from the
            // prnQRCode control set below.
            var pmsg = new HtmlWebViewSource();
            string imageSrc = "";

            string pTime = (invTime);
            string pDate = Convert.ToDateTime(invDate).ToShortDateString() + " " + pTime;

            // Here GetDateString receives the culture-formatted short date plus the raw invTime,
            // while the printer path passes invDate and invTime joined directly.
            string xDatetime = _viewModel.GetDateString(pDate);
            string sQRstr = _viewModel.GetQRCodeString(xDatetime, invAmount, invTax);
            // The QR string is also given to the on-page prnQRCode control and, below, to
            // _viewModel.QrBarcode.
            prnQRCode.BarcodeValue = sQRstr;
            var sourceQr = this.prnQRCode.Source;

            bool showHeaderImage = false;
            bool showFooterImage = false;
            bool showQrCode = false;
            bool showDividerLine = false;
            Int64 options = rptOpt;
            // rptOpt is a bit mask: bit 9 (512) shows the QR code, bit 4 (16) the header image and
            // bit 7 (128) the footer image. For example, 528 = 512 + 16 turns on the QR code and
            // the header image but not the footer image.
            if (Convert.ToBoolean(options & Convert.ToInt64(Math.Pow(2, 9))))
            {
                showQrCode = true;
            }
            else
            {
                showQrCode = false;
            }
            if (Convert.ToBoolean(options & Convert.ToInt64(Math.Pow(2, 4))))
            {
                showHeaderImage = true;
            }
            else
            {
                showHeaderImage = false;
            }
            if (Convert.ToBoolean(options & Convert.ToInt64(Math.Pow(2, 7))))
            {
                showFooterImage = true;
            }
            else
            {
                showFooterImage = false;
            }

            // The PNG bytes become a base64 data URI, so the image needs no separate file.
            imageSrc = Convert.ToBase64String(qrArray);
            imageSrc = "data:image/png;base64," + imageSrc;

            _viewModel.QrBarcode = sQRstr;

            // The page is built in this order: report header, page header, item details, totals,
            // optional QR code, divider, report footer.
            pmsg.Html = "<html>" + Environment.NewLine;
            pmsg.Html = pmsg.Html + "<div class='container' style='width:100%'>" + Environment.NewLine;
            pmsg.Html = pmsg.Html + GetReportHeader(showHeaderImage);
            // Details data 
            pmsg.Html = pmsg.Html + GetPageHeader();
            pmsg.Html = pmsg.Html + GetReportDetails();
            pmsg.Html = pmsg.Html + GetPageFooter();

            // QR Code for ZATCA
            if (showQrCode)
            {
                pmsg.Html = pmsg.Html + "<div style='text-align:center'; height: 320px;>" + Environment.NewLine;
                pmsg.Html = pmsg.Html + "<img src=' " + imageSrc + "' style='width: 300px; height: 300px;'  alt = 'QrCode' /> " + Environment.NewLine;
                pmsg.Html = pmsg.Html + "</div>" + Environment.NewLine;

            }
            // Line
            if (!showDividerLine)
            {
                // showDividerLine is never set to true in this method, so the horizontal rule is
                // emitted every time.
                pmsg.Html = pmsg.Html + "<hr>";
            }
            // The footer is either the footer image or the joined footer text lines, depending on
            // bit 7 of rptOpt.
            pmsg.Html = pmsg.Html + GetReportFooter(showFooterImage);
            pmsg.Html = pmsg.Html + "</div>" + Environment.NewLine;
            pmsg.Html = pmsg.Html + "</html>";

            return pmsg;
        }
        //---------------------------------------------------------------------------
        private async Task PrintVoucher(VisTakePaymentInfo info)
        {
            try
            {
                // A null info prints nothing and records nothing.
                if (info == null) { return; }
                // These fields are read later by the overload's title choice and by
                // AddInvoicePrint, which stores the GUID and type of the printed voucher.
                voType = info.GetTp;
                voNumber = info.GetPnum;
                voType = info.GetTp;
                entGetGUID = clsDbase.ToString(info.GetGUID);
                entGetTp= info.GetTp;

                // A receipt sums the detail totals whose type is RecInvoice, and any other type
                // sums the PayInvoice details. The result is formatted with two decimals, so
                // details of 100 and 50.5 give "150.50".
                if (voType==Convert.ToInt32(enmTrans.RecInvoice))
                {
                    //سند قبض
                    voAmount =info.Details.Where(v => v.GetEType == Convert.ToInt32(enmTrans.RecInvoice)).Sum(d => clsDbase.ToDouble(d.GetLtotal)).ToString("n2");
                    // The customer comes from the first detail's debit account. If Details is
                    // empty, this throws, the empty catch below swallows it, and nothing is
                    // printed.
                    int acc = info.Details[0].GetAIDdebt;
                    // If CustomerList is null or empty, _cust keeps whatever value it already held
                    // from earlier on the page.
                    if (clsCommon.CustomerList != null)
                    {
                        if (clsCommon.CustomerList.Count > 0)
                        {
                            _cust = clsCommon.CustomerList.Where(c => c.Aid == acc).FirstOrDefault();
                        }
                    }

                }
                else
                {
                    //سند دفع
                    voAmount = info.Details.Where(v => v.GetEType == Convert.ToInt32(enmTrans.PayInvoice)).Sum(d => clsDbase.ToDouble(d.GetLtotal)).ToString("n2");
                    // For a payment, the customer is matched through the first detail's credit
                    // account instead of its debit account.
                    int acc = info.Details[0].GetAIDcredit;
                    if (clsCommon.CustomerList != null)
                    {
                        if (clsCommon.CustomerList.Count > 0)
                        {
                            _cust = clsCommon.CustomerList.Where(c => c.Aid == acc).FirstOrDefault();
                        }
                    }
                }

                // If no customer is found, voCustName and voCustTax keep their previous values.
                // Sty_Ar selects the name shown: NameOther when true, NameEnglish otherwise.
                if (_cust != null)
                {
                    voCustName = clsModule.Sty_Ar ? _cust.NameOther : _cust.NameEnglish;
                    voCustTax = _cust.TaxIdNumber;
                }

                voNote = info.GetNote;

                // The copy number is one more than the print count appService reports for this
                // GUID and type. If the service reports 0, the voucher shows copy 1.
                int pCnt = await appService.GetCountInvoicePrint(clsDbase.ToString(info.GetGUID), info.GetTp) + 1;

                await PrintVoucher(voNumber, voAmount, voCustName, voCustTax, voNote, pCnt);


            }
            catch (Exception)
            {
            }
        }
        //-------------------------
        private async Task<bool> PrintVoucher(string voNumber, string voAmount, string voCustName, string voCustTax, string voNote, int pCnt)
        {
            // Prints a receipt or payment voucher in four blocks: header, title with copy number,
            // body and signature/footer. Only after every block has been sent does it record the
            // print and return true. Any exception shows an "Error,1" alert and returns false, and
            // the print is not recorded.
            string msgReport = "";
            string pReport = "";
            string usrName = "";

            string CompanyName = "";
            string VATNumber = "";

            try
            {
                if (lang == "en")
                {
                    pReport = pReport.PadRight(10, ' ');
                }

                else
                {
                    pReport = pReport.PadRight(10, ' ');
                }


                //-----------------------
                try
                {
                    // These preferences are read only for this voucher. A failure leaves them
                    // empty, and the company, VAT and user lines then print blank or are left out.
                    CompanyName = Preferences.Get("SLSCompanyName", "");
                    VATNumber = Preferences.Get("SLSVATNumber", "");
                    string MyAddress = Preferences.Get("SLSAddress", "");

                    usrName = Preferences.Get("visUserName", "");
                }
                catch (Exception)
                {
                }

                //---------------------
                SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
                // Unlike the invoice path, a device taken from DeviceList is saved back to the
                // preference, so later prints reuse it.
                if (string.IsNullOrEmpty(SelectedDevice) && clsCommon.DeviceList.Count > 0)
                {
                    SelectedDevice = clsCommon.DeviceList[0];
                    Preferences.Set("SLSPrinterName", SelectedDevice);

                }
                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    SelectedDevice = "InnerPrinter";
                }

                msgReport = msgReport + Environment.NewLine;
                // A custom header is printed on its own and replaces the company and VAT block.
                if (!string.IsNullOrEmpty(invPropHeader))
                {
                    await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
                }
                else
                {
                    if (!string.IsNullOrEmpty(CompanyName))
                    {
                        msgReport = msgReport + CompanyName + Environment.NewLine;
                    }

                    if (!string.IsNullOrEmpty(VATNumber))
                    {
                        // The VAT label and the VAT number are placed on separate lines.
                        msgReport = msgReport + (lang == "en" ? "VAT Number: " : "الرقم الضريبي: ") + Environment.NewLine;
                        msgReport = msgReport + VATNumber + Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(msgReport))
                    {
                        await _blueToothService.Print(SelectedDevice, msgReport, 1, 1, 1);
                    }
                }




                //----------------------
                msgReport = Environment.NewLine ?? "";

                // The title reads receipt only when voType equals RecInvoice, and every other type
                // gets the payment title. The copy count follows directly after its label, for
                // example "Copy2".
                msgReport = msgReport + (voType == Convert.ToInt32(enmTrans.RecInvoice) ? (lang == "en" ? "Receipt" : "سند قبض") : (lang == "en" ? "Payment" : "سند دفع")) + Environment.NewLine;
                msgReport = msgReport + (lang == "en" ? "Copy" : "نسخة") + pCnt.ToString() + Environment.NewLine;

                if (!string.IsNullOrEmpty(msgReport))
                {
                    await _blueToothService.Print(SelectedDevice, msgReport, 1, 3, 1);
                }

                //---------------------------------
                msgReport = Environment.NewLine ?? "";

                msgReport = msgReport + (lang == "en" ? "Number: " : "الرقم: ") + voNumber + Environment.NewLine;

                // The printed date is the current device time at printing, not a date stored on
                // the voucher.
                msgReport = msgReport + (lang == "en" ? "Date: " : "التاريخ: ") + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + Environment.NewLine;

                // This amount label follows clsCommon.IsArabic, while the other labels here follow
                // lang. The amount is parsed and written again with two decimals.
                msgReport = msgReport + (clsCommon.IsArabic ? "المبلغ" : "Amount") + "= " + clsDbase.ToDouble(voAmount).ToString("n2") + Environment.NewLine;
                msgReport = msgReport + (lang == "en" ? "Received from Mr." : "استلمنا من السيد.") + Environment.NewLine;
                msgReport = msgReport + (lang == "en" ? "Customer: " : "العميل: ") + voCustName + Environment.NewLine;
                if (!string.IsNullOrEmpty(voCustTax))
                {
                    msgReport = msgReport + (lang == "en" ? "Tax number" : "الرقم الضريبي")  + Environment.NewLine;
                    msgReport = msgReport + voCustTax + Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(voNote))
                {
                    msgReport = msgReport + (lang == "en" ? "Note: " : "البيان: ") + voNote + Environment.NewLine;
                }
                // usrName comes from the visUserName preference and is printed as the recipient.
                msgReport = msgReport + (lang == "en" ? "Recipient: " : "المستلم: ")+ usrName + Environment.NewLine;
                msgReport = msgReport + Environment.NewLine;
                if (!string.IsNullOrEmpty(msgReport))
                {
                    await _blueToothService.Print(SelectedDevice, msgReport, 2, 1, 1);
                }

                //-------------------
                msgReport = Environment.NewLine ?? "";
                // The four blank lines after the signature label leave space for signing before
                // the footer.
                msgReport = msgReport + (lang == "en" ? "Signature: " : "التوقيع: ") + Environment.NewLine;
                msgReport = msgReport + Environment.NewLine;
                msgReport = msgReport + Environment.NewLine;
                msgReport = msgReport + Environment.NewLine;
                msgReport = msgReport + Environment.NewLine;
                // The invoice's own footer takes priority, and the stored page footer text is used
                // only when invPropFooter is empty.
                string pfooter = string.IsNullOrEmpty(invPropFooter) ? Preferences.Get("SLSPageFooterText", "") : invPropFooter;
                if (!string.IsNullOrEmpty(pfooter))
                {
                    msgReport = msgReport + pfooter;
                    msgReport = msgReport + Environment.NewLine;
                    msgReport = msgReport + Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(msgReport))
                {
                    await _blueToothService.Print(SelectedDevice, msgReport, 1, 1, 1);
                }
                //----------------------------------
                await appService.AddInvoicePrint(entGetGUID,entGetTp);
                //----------------------------------
                return true;

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error,1", ex.Message, "Ok");
                return false;
            }

        }
        //---------------------
        private async void ReadReportData()
        {
            try
            {
                // Loads the selected report layout into the page fields that the HTML builders
                // read. It is async void, so callers cannot await it, and the fields change only
                // once the lookup completes. Any failure is swallowed, and the fields keep their
                // earlier values.
                string invRptOption = Preferences.Get("SLSSaleReportPropId", "");
                if (string.IsNullOrEmpty(invRptOption))
                {
                    await DisplayAlert("Error", "The invoice report not selected ?", "Ok");
                    return;
                }

                // The preference must hold GUID text, because new Guid throws FormatException
                // otherwise, and the empty catch then ends the load quietly.
                Guid sGuid = new Guid(invRptOption);

                // If no report is found, every layout field keeps its previous value.
                var pItem = await appService.GetReportDataAsync(sGuid);
                if (pItem != null)
                {

                    base64Header = pItem.HeaderImage;
                    if (!string.IsNullOrEmpty(base64Header))
                    {
                        // The stored image is raw base64 and gets the data URI prefix only when it
                        // is non-empty, so an empty image stays empty.
                        base64Header = "data:image/png;base64," + base64Header;
                    }
                    HeaderLeft = pItem.HeaderLeft;
                    HeaderCenter = pItem.HeaderCenter;
                    HeaderRight = pItem.HeaderRight;


                    base64Footer = pItem.FooterImage;
                    FooterLeft = pItem.FooterLeft;
                    FooterCenter = pItem.FooterCenter;
                    FooterRight = pItem.FooterRight;
                    // rptOpt holds the option bits that HTML_Invoice tests for the QR code and the
                    // header and footer images.
                    rptOpt = pItem.ReportOptions;

                    colsTitle = pItem.ColumnsTitle;
                    if (!string.IsNullOrEmpty(colsTitle))
                    {
                        // The last character of the stored column titles is dropped, so a value of
                        // "abc" becomes "ab". The same trim is applied to colsName below.
                        colsTitle = colsTitle.Remove(colsTitle.Length - 1, 1);
                    }
                    colsName = pItem.ColumnsName;
                    if (!string.IsNullOrEmpty(colsName))
                    {
                        colsName = colsName.Remove(colsName.Length - 1, 1);
                    }

                    //-----------------------------
                    base64Footer = pItem.FooterImage;
                    if (!string.IsNullOrEmpty(base64Footer))
                    {
                        base64Footer = "data:image/png;base64," + base64Footer;
                    }
                    HeaderHi = pItem.HeaderHi;
                    FooterHi = pItem.FooterHi;
                    // Heights outside 60 to 500 are replaced with 200. For example, 40 becomes
                    // 200, while 300 stays 300.
                    if (HeaderHi > 500 || HeaderHi < 60) { HeaderHi = 200; }
                    if (FooterHi > 500 || FooterHi < 60) { FooterHi = 200; }


                }

            }
            catch (Exception)
            {
            }


        }
        //-------------------------------------
        private string GetReportHeader(bool headerImage)
        {
            string mybody = "";
            if (headerImage)
            {
                // Image mode embeds the base64 header at full width, using HeaderHi as the height,
                // instead of the text columns.
                mybody = mybody + "<div>" + Environment.NewLine;
                mybody = mybody + "<img src='" + WebUtility.HtmlEncode(base64Header) + "' width='100%'; height='" + HeaderHi.ToString() + "'; alt = 'Header' /> " + Environment.NewLine;
                mybody = mybody + "</div>" + Environment.NewLine;
            }
            else
            {
                //-----------------------
                string[] P1 = HeaderLeft.Split('~');
                string[] P2 = HeaderRight.Split('~');
                // The row count is the longer part count minus one, so a trailing segment after
                // the last '~' is not shown. For example, HeaderLeft "Shop~Street~" (3 parts) and
                // HeaderRight "Tel~" (2 parts) give 2 rows: Shop | Tel and Street | empty.
                int cnt = P1.Length - 1;
                if ((P2.Length - 1) > cnt)
                {
                    cnt = P2.Length - 1;
                }


                mybody = mybody + "<table style='width:100%; '>" + Environment.NewLine;


                for (int i = 0; i < cnt; i++)
                {
                    mybody = mybody + "<tr style='width:100%'>" + Environment.NewLine;

                    // The shorter side is padded with empty cells, and each text is HTML-encoded
                    // before it goes into the cell.
                    mybody = mybody + "<td style='width:50%; text-align: left;'>" + WebUtility.HtmlEncode(i < P1.Length ? P1[i] : "") + "</td>" + Environment.NewLine;
                    mybody = mybody + "<td style='width:50%; text-align: right;'>" + WebUtility.HtmlEncode(i < P2.Length ? P2[i] : "") + "</td>" + Environment.NewLine;


                    mybody = mybody + "</tr>" + Environment.NewLine;


                }


                mybody = mybody + "</table>" + Environment.NewLine;
            }

            // A line break separates the header from the page header section.
            if (!string.IsNullOrEmpty(mybody))
            {
                mybody = mybody + "<br>" + Environment.NewLine;
            }
            return mybody;
        }
        //------------------------------------------------
        private string GetPageHeader()
        {
            string mybody = "";
            // The time is cut to its first 8 characters, the same as in the printer path for
            // non-Arabic output.
            string pTime = invTime.ToString().Substring(0, 8);
            string pDate = Convert.ToDateTime(invDate).ToShortDateString() + " " + pTime;
            string pAlign = clsCommon.IsArabic ? "text-align:right;" : "text-align:left;";

            mybody = mybody + "<table style='width:100%; '>" + Environment.NewLine;

            mybody = mybody + "<tr style='width:100%'>" + Environment.NewLine;
            // clsCommon.IsArabic selects both the label language and the alignment of every cell
            // in this table.
            if (clsCommon.IsArabic)
            {
                mybody = mybody + "<td style='width:100%; " + pAlign + "'>الرقم :" + WebUtility.HtmlEncode(invNumber) + "</td>" + Environment.NewLine;
            }
            else
            {
                mybody = mybody + "<td style='width:100%; " + pAlign + "'>Number :" + WebUtility.HtmlEncode(invNumber) + "</td>" + Environment.NewLine;
            }
            mybody = mybody + "</tr>" + Environment.NewLine;

            mybody = mybody + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                mybody = mybody + "<td style='width:100%; " + pAlign + "'>التاريخ :" + pDate + "</td>" + Environment.NewLine;
            }
            else
            {
                mybody = mybody + "<td style='width:100%; " + pAlign + "'>Date :" + pDate + "</td>" + Environment.NewLine;
            }
            mybody = mybody + "</tr>" + Environment.NewLine;

            // The customer row is added only for a loaded customer with a non-zero Id. Arabic
            // output uses NameOther and other output uses NameEnglish.
            if (_cust != null && _cust.Id != 0)
            {
                mybody = mybody + "<tr style='width:100%'>" + Environment.NewLine;
                if (clsCommon.IsArabic)
                {
                    mybody = mybody + "<td style='width:100%; " + pAlign + "'>العميل :" + WebUtility.HtmlEncode(_cust.NameOther) + "</td>" + Environment.NewLine;
                }
                else
                {
                    mybody = mybody + "<td style='width:100%; " + pAlign + "'>Customer :" + WebUtility.HtmlEncode(_cust.NameEnglish) + "</td>" + Environment.NewLine;
                }
                mybody = mybody + "</tr>" + Environment.NewLine;
            }

            mybody = mybody + "</table>" + Environment.NewLine;

            if (!string.IsNullOrEmpty(mybody))
            {
                mybody = mybody + "<br>" + Environment.NewLine;
            }
            return mybody;
        }
        /// <summary>
        /// Builds the report footer either as one image or as a single centered column of text
        /// lines taken from the three footer strings.
        /// </summary>
        private string GetReportFooter(bool footerImage)
        {
            string mybody = "";
            // The image branch returns early with its own div, and the text table below is
            // skipped.
            if (footerImage)
            {
                mybody = mybody + "<div>" + Environment.NewLine;
                mybody = mybody + "<img src='" + WebUtility.HtmlEncode(base64Footer) + "' width='100%'; height='" + FooterHi.ToString() + "'; alt = 'Header' /> " + Environment.NewLine;
                mybody = mybody + "</div>" + Environment.NewLine;
                return mybody;
            }

            //-----------------------
            string[] P1 = null;
            // The non-null footer texts are joined in the order Left, Center, Right.
            if (FooterLeft != null)
            {
                P1 = FooterLeft.Split('~');
            }
            if (FooterCenter != null)
            {
                // Joining P1 back with '~' restores the earlier text before the next part is added
                // and split again. For example, left "a~b~" and center "c~" give "a~b~c~", which
                // splits into a, b, c and an empty part.
                P1 = ((P1 != null ? string.Join("~", P1) : "") + FooterCenter).Split('~');
            }
            if (FooterRight != null)
            {
                P1 = ((P1 != null ? string.Join("~", P1) : "") + FooterRight).Split('~');
            }

            int cnt = 0;
            if (P1 != null)
            {
                // As in the header, the last part after the final '~' is not shown, so the example
                // above gives the 3 rows a, b and c.
                cnt = P1.Length - 1;

                mybody = mybody + "<table style='width:100%; '>" + Environment.NewLine;


                for (int i = 0; i < cnt; i++)
                {
                    mybody = mybody + "<tr style='width:100%'>" + Environment.NewLine;

                    mybody = mybody + "<td style='width:100%; text-align: center;'>" + WebUtility.HtmlEncode(P1[i]) + "</td>" + Environment.NewLine;
                    mybody = mybody + "</tr>" + Environment.NewLine;


                }
            }


            // If all three footer strings are null, no rows are built and only this closing tag is
            // returned.
            mybody = mybody + "</table>" + Environment.NewLine;


            return mybody;
        }
        /// <summary>
        /// Builds the totals table. Sub total is invAmount, total is invAmount plus invTax, and tax
        /// is invTax. For example, "100" and "15" show 100.00, 115.00 and 15.00, each formatted
        /// with the current culture's n2 pattern.
        /// </summary>
        private string GetPageFooter()
        {
            string mybody = "";

            mybody = mybody + "<table style='width:100%; '>" + Environment.NewLine;

            mybody = mybody + "<tr style='width:100%'>" + Environment.NewLine;

            if (clsCommon.IsArabic)
            {
                mybody = mybody + "<td style='width:100%; text-align:right;'>مجموع جزئي(ريال) = " + clsDbase.ToDouble(invAmount).ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                mybody = mybody + "<td style='width:100%; text-align:left;'>Sub Total(SR) = " + clsDbase.ToDouble(invAmount).ToString("n2") + "</td>" + Environment.NewLine;
            }
            mybody = mybody + "</tr>" + Environment.NewLine;

            mybody = mybody + "<tr style='width:100%'>" + Environment.NewLine;

            if (clsCommon.IsArabic)
            {
                // The total is computed here from the two parsed values rather than read from a
                // stored total.
                mybody = mybody + "<td style='width:100%; text-align:right;'>الاجمالي(ريال) = " + (clsDbase.ToDouble(invAmount) + clsDbase.ToDouble(invTax)).ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                mybody = mybody + "<td style='width:100%; text-align:left;'>Total(SR) = " + (clsDbase.ToDouble(invAmount) + clsDbase.ToDouble(invTax)).ToString("n2") + "</td>" + Environment.NewLine;
            }

            mybody = mybody + "</tr>" + Environment.NewLine;

            mybody = mybody + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                mybody = mybody + "<td style='width:100%; text-align:right;'>الضريبة(ريال) = " + clsDbase.ToDouble(invTax).ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                mybody = mybody + "<td style='width:100%; text-align:left;'>TAX(SR) = " + clsDbase.ToDouble(invTax).ToString("n2") + "</td>" + Environment.NewLine;
            }
            mybody = mybody + "</tr>" + Environment.NewLine;

            mybody = mybody + "</table>" + Environment.NewLine;

            return mybody;
        }
    }
}

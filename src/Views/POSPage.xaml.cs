using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Multilingual;
using lanreTor.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    public partial class POSPage : ContentPage
    {
        private async Task<bool> PrintCommand(string invNumber, string invAmount, string invTax, string invDiscount, string invRowDis, int pCnt)
        {
            try
            {
                posBTN8.IsEnabled = false;

                // The stored printer name comes first. If it is empty, the first known device is
                // used and saved for next time, and "InnerPrinter" is the last fallback.
                // SelectedDevice is never left empty.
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
                {
                    SelectedDevice = "InnerPrinter";
                }


                // A null list and an empty list are checked separately but give the same message.
                // Both return false before anything is printed or recorded.
                if (_viewModel.UserGridList == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return false;
                }

                if (_viewModel.UserGridList.Count <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return false;
                }


                MyPrintArea.HorizontalOptions = lang == "en" ? LayoutOptions.StartAndExpand : LayoutOptions.StartAndExpand;

                // When no customer is picked, an empty customer object is used so that the name
                // lookups below never meet null.
                var customer = new LanreTorCustomer();
                if (MyCustomerList.SelectedIndex != -1)
                {
                    customer = (LanreTorCustomer)MyCustomerList.SelectedItem;
                }


                string prnCompanyName = Preferences.Get("SLSCompanyName", "");
                string prnVatNo = Preferences.Get("SLSVATNumber", "");
                string prnAddress = Preferences.Get("SLSAddress", "");
                int prnSettings = Preferences.Get("SLSSettingsOptions", (int)0);

                // The date and time string built here feeds the QR payload. HTML_Invoice builds it
                // again from the same controls, so both must keep the same format.
                string invDateTime = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());


                string qrString = _viewModel.GetQRCodeString(invDateTime, invAmount, invTax);


                // The options value is a bit field. Bit 5 (value 32) selects the HTML/web print
                // path and takes priority over bit 3 (value 8), the text layout. With neither bit
                // set, the view model's print path is used.
                if (Convert.ToBoolean(prnSettings & Convert.ToInt64(Math.Pow(2, 5)))) //Print as web
                {
                    var browser = new WebView();
                    var printService = DependencyService.Get<IWebPrintService>();
                    // The QR image is rendered at 220 by 220 pixels. HTML_Invoice embeds it as a
                    // PNG data URI and scales it to 300 by 300 in the page.
                    var qrArray = printService.ConvertImageStream(qrString, 220, 220);
                    var source = new HtmlWebViewSource();

                    source = await HTML_Invoice(qrArray);
                    browser.Source = source;

                    printService.Print(browser);
                }
                else if (Convert.ToBoolean(prnSettings & Convert.ToInt64(Math.Pow(2, 3))))
                {
                    InvoiceToPrint_En(prnCompanyName, prnVatNo, prnAddress, invNumber, invAmount, invTax, invDiscount, invRowDis, pCnt);
                }
                else
                {
                    _viewModel.Print_Invoice_Data(prnCompanyName, prnAddress, prnVatNo, invAmount, invTax, invNumber, MyDate.Date, MyTime.Time.ToString(), (lang == "en" ? customer.NameEnglish : customer.NameOther));

                    var client = new HttpClient();
                    var url = @"https://www.antennahouse.com/hubfs/xsl-fo-sample/pdf/basic-link-1.pdf?hsLang=en";

                    Stream stream = await client.GetStreamAsync(url);

                    using (MemoryStream ms = new MemoryStream())
                    {
                        await stream.CopyToAsync(ms);
                    }
                }


                // The print is recorded only after the selected print path has finished without
                // throwing. Any exception skips this step and returns false.
                await appService.AddInvoicePrint(entGetGUID, entGetTp);

                return true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error,1", ex.Message, "Ok");
                return false;
            }
            finally
            {
                // The finally block restores the print button from AllowPrint rather than
                // re-enabling it. A user without print permission stays locked out even after a
                // failed print.
                posBTN8.IsEnabled = AllowPrint;
            }
        }
        async void ReadReportData()
        {
            try
            {
                string ReportId = Preferences.Get("SLSSaleReportPropId", "");
                if (string.IsNullOrEmpty(ReportId))
                {
                    await DisplayAlert("Error", "The invoice report not selected ?", "Ok");
                    return;
                }
                // A stored id that is not a valid GUID throws here. The catch below swallows it,
                // and the report fields keep their previous values.
                Guid repGuid = new Guid(ReportId);

                var rptData = await appService.GetReportDataAsync(repGuid);

                if (rptData == null)
                    return;



                {
                    base64Header = rptData.HeaderImage;
                    if (!string.IsNullOrEmpty(base64Header))
                    {
                        // The header image is stored as bare base64 text. The prefix turns it into
                        // a data URI that can go straight into an img src.
                        base64Header = "data:image/png;base64," + base64Header;
                    }

                    HeaderLeft = rptData.HeaderLeft;
                    HeaderCenter = rptData.HeaderCenter;
                    HeaderRight = rptData.HeaderRight;

                    base64Footer = rptData.FooterImage;
                    FooterLeft = rptData.FooterLeft;
                    FooterCenter = rptData.FooterCenter;
                    FooterRight = rptData.FooterRight;



                    rptOpt = rptData.ReportOptions;
                    colsTitle = rptData.ColumnsTitle;
                    if (!string.IsNullOrEmpty(colsTitle))
                    {
                        // The stored column list ends with a trailing '~' separator, which is
                        // dropped here. For example "code~name~" becomes "code~name".
                        colsTitle = colsTitle.Remove(colsTitle.Length - 1, 1);
                    }



                    colsName = rptData.ColumnsName;
                    if (!string.IsNullOrEmpty(colsName))
                    {
                        colsName = colsName.Remove(colsName.Length - 1, 1);
                    }




                    base64Footer = rptData.FooterImage;
                    if (!string.IsNullOrEmpty(base64Footer))
                    {
                        base64Footer = "data:image/png;base64," + base64Footer;
                    }


                    HeaderHi = rptData.HeaderHi;
                    FooterHi = rptData.FooterHi;

                    // Heights outside 60..500 fall back to 200. For example a stored 40 or 600
                    // becomes 200, while 300 is kept.
                    if (HeaderHi > 500 || HeaderHi < 60)
                    {
                        HeaderHi = 200;
                    }

                    if (FooterHi > 500 || FooterHi < 60)
                    {
                        FooterHi = 200;
                    }
                }




            }
            catch (Exception ex)
            {
            }
        }
        private string GetReportHeader(bool headerImage)
        {
            string rHtml = "";
            int imgHi = HeaderHi;
            if (headerImage)
            {
                rHtml += "<div>" + Environment.NewLine;
                // Height is in pixels and comes from HeaderHi, which ReadReportData keeps within
                // 60..500.
                rHtml += "<img src='" + base64Header + $"' width='100%'; height='{imgHi}'; alt = 'Header' /> " + Environment.NewLine;
                rHtml += "</div>" + Environment.NewLine;
            }
            else
            {
                string[] headLeftDtl = HeaderLeft.Split('~');
                string[] headRightDtl = HeaderRight.Split('~');
                // Split on '~' yields one more element than there are rows, because each row ends
                // with a '~'. For example "Shop~Street~" gives 3 parts and 2 rows. The longer of
                // the left and right lists sets the row count.
                int rCnt = headLeftDtl.Length - 1;
                if ((headRightDtl.Length - 1) > rCnt)
                {
                    rCnt = headRightDtl.Length - 1;
                }
                rHtml += "<table style='width:100%; '>" + Environment.NewLine;
                for (int a = 0; a < rCnt; a++)
                {
                    rHtml += "<tr style='width:100%'>" + Environment.NewLine;
                    // The side with fewer rows is padded with empty cells, so both columns stay
                    // aligned row by row.
                    rHtml += "<td style='width:50%; text-align: left;'>" + (a < headLeftDtl.Length ? headLeftDtl[a] : "") + "</td>" + Environment.NewLine;
                    rHtml += "<td style='width:50%; text-align: right;'>" + (a < headRightDtl.Length ? headRightDtl[a] : "") + "</td>" + Environment.NewLine;
                    rHtml += "</tr>" + Environment.NewLine;
                }
                rHtml += "</table>" + Environment.NewLine;
            }
            if (!string.IsNullOrEmpty(rHtml))
                rHtml += "<br>" + Environment.NewLine;
            return rHtml;
        }
        private string GetPageHeader()
        {
            string rHtml = "";
            // Only the first 8 characters, hh:mm:ss, are kept. Any fractional seconds in the
            // TimeSpan text are cut off.
            string prnTime = MyTime.Time.ToString().Substring(0, 8);
            string prnDate = MyDate.Date.ToShortDateString() + " " + prnTime;
            var align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");
            var customer = new LanreTorCustomer();
            if (MyCustomerList.SelectedIndex != -1)
            {
                customer = (LanreTorCustomer)MyCustomerList.SelectedItem;
            }
            rHtml += "<table style='width:100%; '>" + Environment.NewLine;
            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                rHtml += "<td style='width:100%; " + align + "'>الرقم :" + MyNumber.Text + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>Number :" + MyNumber.Text + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;

            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                rHtml += "<td style='width:100%; " + align + "'>التاريخ :" + prnDate + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>Date :" + prnDate + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;


            // The customer row is shown only for a real customer. The placeholder customer created
            // above has Id 0 and is skipped.
            if (customer != null && customer.Id != 0)
            {
                rHtml += "<tr style='width:100%'>" + Environment.NewLine;
                if (clsCommon.IsArabic)
                {
                    rHtml += "<td style='width:100%; " + align + "'>العميل :" + customer.NameOther + "</td>" + Environment.NewLine;
                }
                else
                {
                    rHtml += "<td style='width:100%; " + align + "'>Customer :" + customer.NameEnglish + "</td>" + Environment.NewLine;
                }
                rHtml += "</tr>" + Environment.NewLine;
            }



            rHtml += "</table>" + Environment.NewLine;
            if (!string.IsNullOrEmpty(rHtml))
                rHtml += "<br>" + Environment.NewLine;
            return rHtml;
        }
        private string GetReportFooter(bool footerImage)
        {
            string rHtml = "";
            int imgHei = FooterHi;
            if (footerImage)
            {
                rHtml += "<div>" + Environment.NewLine;
                rHtml += "<img src='" + base64Footer + $"' width='100%'; height='{imgHei}'; alt = 'Header' /> " + Environment.NewLine;
                rHtml += "</div>" + Environment.NewLine;
            }
            else
            {
                string[] footDtl = null;
                if (FooterLeft != null)
                {
                    footDtl = FooterLeft.Split('~');
                }
                if (FooterCenter != null)
                {
                    footDtl = FooterCenter.Split('~');
                }
                if (FooterRight != null)
                {
                    footDtl = FooterRight.Split('~');
                }
                int rCnt = 0;

                // Each footer segment ends with '~', so the last split element is empty and is not
                // printed. Example: "Thanks~Visit again~" prints 2 rows.
                if (footDtl != null)
                {
                    rCnt = footDtl.Length - 1;

                    rHtml += "<table style='width:100%; '>" + Environment.NewLine;
                    for (int a = 0; a < rCnt; a++)
                    {
                        rHtml += "<tr style='width:100%'>" + Environment.NewLine;
                        rHtml += "<td style='width:100%; text-align: center;'>" + footDtl[a] + "</td>" + Environment.NewLine;
                        rHtml += "</tr>" + Environment.NewLine;
                    }
                }
                // The closing tag is written even when no table was opened.
                rHtml += "</table>" + Environment.NewLine;





            }
            return rHtml;
        }
        private string GetPageFooter()
        {
            string rHtml = "";
            var align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");
            rHtml += "<table style='width:100%; '>" + Environment.NewLine;
            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                rHtml += "<td style='width:100%; " + align + "'>مجموع جزئي(ريال) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>Sub Total(SR) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;

            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                // Total is the subtotal plus tax. For example 100.00 + 15.00 prints "115.00" in n2
                // format.
                rHtml += "<td style='width:100%; " + align + "'>الاجمالي(ريال) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>Total(SR) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;

            rHtml += "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                rHtml += "<td style='width:100%; " + align + "'>الضريبة(ريال) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                rHtml += "<td style='width:100%; " + align + "'>TAX(SR) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;

            rHtml += "</table>" + Environment.NewLine;
            return rHtml;
        }
        private string GetReportDetails()
        {
            string rHtml = "";
            var align = (clsCommon.IsArabic ? "text-align:right;" : "text-align:left;");
            var dir = (clsCommon.IsArabic ? "dir='rtl'" : "dir='ltr'");
            bool itemCode = false;
            bool itemName = false;
            bool itemQnt = false;
            bool itemUnit = false;
            bool itemPrice = false;
            bool itemTotal = false;
            bool invoiceBorder = false;

            itemCode = false;
            itemName = false;
            itemQnt = false;
            itemUnit = false;
            itemPrice = false;
            itemTotal = false;

            // An empty column setting becomes six empty names. No column flag is set, and the
            // table gets a header row but no data cells.
            if (string.IsNullOrEmpty(colsName))
            {
                colsName = "~~~~~~";
            }
            string[] colDtl = colsName.Split('~');
            foreach (var col in colDtl)
            {
                if (!string.IsNullOrEmpty(col))
                {
                    switch (col)
                    {
                        case "stock":
                            break;
                        case "expDate":
                            break;
                        case "tax":
                            break;
                        case "note":
                            break;
                        case "code":
                            itemCode = true;
                            break;
                        case "name":
                            itemName = true;
                            break;
                        case "quantity":
                            itemQnt = true;
                            break;
                        case "price":
                            itemPrice = true;
                            break;
                        case "discount":
                            itemCode = true;
                            break;
                        case "total":
                            itemTotal = true;
                            break;
                        default:
                            break;
                    }
                }
            }

            if (string.IsNullOrEmpty(colsTitle))
            {
                colsTitle = "~~~~~~";
            }
            string itemCodeT = "";
            string itemNameT = "";
            string itemQntT = "";
            string itemUnitT = "";
            string itemPriceT = "";
            string itemTotalT = "";
            foreach (var col in colDtl)
            {
                if (!string.IsNullOrEmpty(col))
                {
                    switch (col)
                    {
                        case "stock":
                            break;
                        case "expDate":
                            break;
                        case "tax":
                            break;
                        case "note":
                            break;
                        case "code":
                            itemCodeT = col;
                            break;
                        case "name":
                            itemNameT = col;
                            break;
                        case "quantity":
                            itemQntT = col;
                            break;
                        case "price":
                            itemPriceT = col;
                            break;
                        case "total":
                            itemTotalT = col;
                            break;
                        default:
                            break;
                    }
                }
            }
            // invoiceBorder is never set true in this method, so the table always has a zero-width
            // border and is framed by horizontal rules instead.
            string invBorder = invoiceBorder ? "border:1px solid black;" : "border:0px solid black;";
            if (!invoiceBorder)
            {
                rHtml += "<hr>";
            }
            rHtml += "<table style='width:100%; ' " + dir + ">" + Environment.NewLine;

            rHtml += "<tr style='width:100%; " + invBorder + " background: WhiteSmoke;'>" + Environment.NewLine;
            if (itemCode)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemCodeT + "</th>" + Environment.NewLine;
            }
            if (itemName)
            {
                rHtml += "<th style='width:50%;" + invBorder + align + "'>" + itemNameT + "</th>" + Environment.NewLine;
            }
            if (itemQnt)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemQntT + "</th>" + Environment.NewLine;
            }
            if (itemUnit)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemUnitT + "</th>" + Environment.NewLine;
            }
            if (itemPrice)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemPriceT + "</th>" + Environment.NewLine;
            }
            if (itemTotal)
            {
                rHtml += "<th style='width:10%;" + invBorder + align + "'>" + itemTotalT + "</th>" + Environment.NewLine;
            }
            rHtml += "</tr>" + Environment.NewLine;
            for (int a = 0; a < _viewModel.UserGridList.Count; a++)
            {
                // The unit price is multiplied by GetCu only when GetCu is above 1. For example
                // price 2 and GetCu 3 give 6, while GetCu of 0 or 1 keeps the price at 2.
                var total = _viewModel.UserGridList[a].GetCu > 1 ? _viewModel.UserGridList[a].GetPrice * _viewModel.UserGridList[a].GetCu : _viewModel.UserGridList[a].GetPrice;
                rHtml += "<tr style='width:100%; " + invBorder + "'>" + Environment.NewLine;
                if (itemCode)
                {
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + _viewModel.UserGridList[a].GetCode + "</td>" + Environment.NewLine;
                }
                if (itemName)
                {
                    rHtml += "<td style='width:50%; " + invBorder + align + "'>" + _viewModel.UserGridList[a].GetItemName + "</td>" + Environment.NewLine;
                }
                if (itemQnt)
                {
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + _viewModel.UserGridList[a].GetQuant.ToString() + "</td>" + Environment.NewLine;
                }
                if (itemUnit)
                {
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + _viewModel.UserGridList[a].GetUnitName + "</td>" + Environment.NewLine;
                }
                if (itemPrice)
                {
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + total.ToString() + "</td>" + Environment.NewLine;
                }
                if (itemTotal)
                {
                    // The line total is quantity times the price shown in the price column. For
                    // example quantity 4 at 6 gives 24.
                    rHtml += "<td style='width:10%; " + invBorder + align + "'>" + (_viewModel.UserGridList[a].GetQuant * total).ToString() + "</td>" + Environment.NewLine;
                }
                rHtml += "</tr>" + Environment.NewLine;
            }


            rHtml += "</table>" + Environment.NewLine;
            if (!invoiceBorder)
            {
                rHtml += "<hr>";
            }
            return rHtml;
        }

        private async Task<HtmlWebViewSource> HTML_Invoice(byte[] qrArray)
        {
            string base64Image;
            var customer = new LanreTorCustomer();
            if (MyCustomerList.SelectedIndex != -1)
            {
                customer = (LanreTorCustomer)MyCustomerList.SelectedItem;
            }


            base64Image = "";


            string invDateTime = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());

            string qrString = _viewModel.GetQRCodeString(invDateTime, MyAmount.Text, MyTax.Text);

            prnQRCode.BarcodeValue = qrString;

            var src = prnQRCode.Source;

            bool reportHeader = false;
            bool reportFooter = false;
            bool qrCode = false;
            bool invoiceBorder = false;

            long rptOptions = rptOpt;
            // These are report option bits: bit 9 (512) shows the QR code, bit 4 (16) uses the
            // header image instead of the text header, and bit 7 (128) does the same for the
            // footer.
            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 9))))
            {
                qrCode = true;
            }
            else
            {
                qrCode = false;
            }
            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 4))))
            {
                reportHeader = true;
            }
            else
            {
                reportHeader = false;
            }
            if (Convert.ToBoolean(rptOptions & Convert.ToInt64(Math.Pow(2, 7))))
            {
                reportFooter = true;
            }
            else
            {
                reportFooter = false;
            }


            // The QR bytes are assumed to be PNG, matching the data URI prefix added on the next
            // line.
            base64Image = System.Convert.ToBase64String(qrArray);
            base64Image = "data:image/png;base64," + base64Image;

            _viewModel.QrBarcode = qrString;



            HtmlWebViewSource htmlSource = new HtmlWebViewSource();

            // Section order in the page: report header, page header, item table, totals, QR code,
            // rule, report footer.
            htmlSource.Html = "<html>" + Environment.NewLine;
            htmlSource.Html = htmlSource.Html + "<div class='container' style='width:100%'>" + Environment.NewLine;
            htmlSource.Html += GetReportHeader(reportHeader);
            htmlSource.Html += GetPageHeader();
            htmlSource.Html += GetReportDetails();
            htmlSource.Html += GetPageFooter();
            if (qrCode)
            {
                htmlSource.Html = htmlSource.Html + "<div style='text-align:center'; height: 320px;>" + Environment.NewLine;
                htmlSource.Html = htmlSource.Html + "<img src=' " + base64Image + "' style='width: 300px; height: 300px;'  alt = 'QrCode' /> " + Environment.NewLine;
                htmlSource.Html = htmlSource.Html + @"</div>" + Environment.NewLine;
            }
            if (!invoiceBorder)
            {
                htmlSource.Html += "<hr>";
            }

            htmlSource.Html += GetReportFooter(reportFooter);
            htmlSource.Html = htmlSource.Html + @"</div>" + Environment.NewLine;
            htmlSource.Html += "</html>";

            return htmlSource;
        }



        private async void DoPrintArea()
        {
            ShowInvoicePart(4);
            invMainLayout.BackgroundColor = Color.White;
            BackgroundImageSource = null;
            // Toolbar items are moved into invToolBar and cleared from the form while printing.
            // OnPrnStatusChanged puts them back once the status becomes 1.
            foreach (var item in this.slsInvoiceForm.ToolbarItems)
            {
                invToolBar.Add(item);
            }
            this.slsInvoiceForm.ToolbarItems.Clear();


            // IsPrinting is reset to 0 before awaiting the print, so an earlier result is never
            // read while this one is pending.
            IsPrinting = 0;
            IsPrinting = await appService.Print();
        }
        void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
        {
            // Convert.ToInt32 throws on non-numeric text, and it is called on every text change of
            // prnStatus.
            if (Convert.ToInt32(prnStatus.Text) == 1)
            {
                invMainLayout.BackgroundColor = Color.DarkSlateGray;
                BackgroundImageSource = "background.jpg";
                foreach (var item in invToolBar)
                {
                    this.slsInvoiceForm.ToolbarItems.Add(item);
                }
                ShowInvoicePart(3);
            }
        }

        void OnShowItemListViewCommand(object sender, EventArgs e)
        {
            itemListGrid.ItemsSource = clsCommon.ItemList;
            ShowInvoicePart(5);
        }
        void OnCloseItemListView(object sender, EventArgs e)
        {
            ShowInvoicePart(1);
        }
        void gridItemSelected(object sender, ItemTappedEventArgs e)
        {
            VisMatMoves itemSelected = e.Item as VisMatMoves;
            _viewModel.MyItemSelected = itemSelected;
        }
        public void RefreshItemListGrid()
        {
            lstUserItems.ItemsSource = _viewModel.UserGridList;
            lstUserItems.EndRefresh();
        }

        void ItemQty_Focused(object sender, FocusEventArgs e)
        {
            // Selection is deferred to the main thread queue so that it runs after the platform
            // has finished handling focus. Otherwise the selection could be reset. The whole
            // quantity text gets selected so it can be typed over.
            this.Dispatcher.BeginInvokeOnMainThread(() =>
           {
               ItemQty.CursorPosition = 0;
               // A null Text selects nothing instead of throwing.
               ItemQty.SelectionLength = ItemQty.Text != null ? ItemQty.Text.Length : 0;
           });
        }
        void ItemPrice_Focused(object sender, FocusEventArgs e)
        {
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ItemPrice.CursorPosition = 0;
                ItemPrice.SelectionLength = ItemPrice.Text != null ? ItemPrice.Text.Length : 0;
            });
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
        void OnCustomerChanged(object sender, EventArgs e)
        {
            if (MyCustomerList.SelectedIndex == -1)
                return;
            _viewModel.CustomerSelected = (LanreTorCustomer)MyCustomerList.SelectedItem;
        }
        void OnCategoryChanged(object sender, EventArgs e)
        {
            // With no categories loaded, the item grid is left unchanged.
            if (clsCommon.CategoryList == null || !clsCommon.CategoryList.Any())
                return;
            var ctg = new LanreTorItemCategory();
            if (MyCategoryList.SelectedIndex != -1)
            {
                ctg = (LanreTorItemCategory)MyCategoryList.SelectedItem;
            }
            // A selected item that is not a category casts to null, and in that case the first
            // category is used instead.
            if (ctg == null)
            {
                ctg = clsCommon.CategoryList[0];
            }
            if (ctg == null)
                return;
            if (ctg != null)
            {
                FullItemsFromCat(ctg.Id);

            }
        }

        private async void FullItemsFromCat(int cat)
        {
            LanreTorItem item;
            try
            {
                clsCommon.Items = new List<LanreTorItem>();
                item = new LanreTorItem();
                // Category 0 stands for all items and loads the full list without a category
                // filter.
                if (cat!=0)
                {
                    clsCommon.ItemList = await appService.LoadItemsListFromCategory(cat);

                }
                else 
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                // A null ItemList throws here before the null check below. The catch then returns,
                // and the finally still rebinds the grid.
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var c in clsCommon.ItemList)
                    {
                        c.FullName = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                        c.UFullName = clsCommon.IsArabic ? c.UnitNameOther : c.UnitNameEnglish;
                    }
                }
                if (clsCommon.ItemList != null)
                {
                    foreach (var c in clsCommon.ItemList)
                    {
                        item = new LanreTorItem();
                        item.Id = c.Id;
                        // For Arabic the names are swapped, so NameEnglish always holds the
                        // display-language name and NameOther holds the other one.
                        item.NameEnglish = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                        item.NameOther = clsCommon.IsArabic ? c.NameEnglish : c.NameOther;
                        item.Image = c.Image;
                        item.Price = c.Price;
                        item.UnitNameEnglish = clsCommon.IsArabic ? c.UnitNameOther : c.UnitNameEnglish;
                        item.UnitNameOther = clsCommon.IsArabic ? c.UnitNameEnglish : c.UnitNameOther;
                        item.CategoryId = c.CategoryId;
                        clsCommon.Items.Add(item);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }
                return;
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // The grid is always rebound in finally, so after any failure it still shows
                // whatever was collected in clsCommon.Items.
                itemListGrid.ItemsSource = clsCommon.Items;
            }
        }

        private void EditUserItem(object sender, EventArgs e)
        {

        }
        void Button_Clicked(object sender, EventArgs e)
        {


        }

        private async void GetSearchResult()
        {
            LanreTorItem item;
            // The grid is cleared first so stale results are not shown while the search is
            // loading.
            itemListGrid.ItemsSource = null;
            string searchScr = itemListSearch2.Text;
            if (!string.IsNullOrEmpty(searchScr))
                searchScr.ToLower();
            try
            {
                clsCommon.Items = new List<LanreTorItem>();
                item = new LanreTorItem();
                // An empty search box loads the whole item list, the same as category 0.
                if (!string.IsNullOrEmpty(searchScr))
                {
                    clsCommon.ItemList = await appService.LoadItemsListFromSearch(searchScr);
                }
                else
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var c in clsCommon.ItemList)
                    {
                        c.FullName = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                        c.UFullName = clsCommon.IsArabic ? c.UnitNameOther : c.UnitNameEnglish;
                    }
                }
                if (clsCommon.ItemList != null)
                {
                    foreach (var c in clsCommon.ItemList)
                    {
                        item = new LanreTorItem();
                        item.Id = c.Id;
                        item.NameEnglish = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                        item.NameOther = clsCommon.IsArabic ? c.NameEnglish : c.NameOther;
                        item.Image = c.Image;
                        item.Price = c.Price;
                        item.UnitNameEnglish = clsCommon.IsArabic ? c.UnitNameOther : c.UnitNameEnglish;
                        item.UnitNameOther = clsCommon.IsArabic ? c.UnitNameEnglish : c.UnitNameOther;
                        item.CategoryId = c.CategoryId;
                        clsCommon.Items.Add(item);
                    }
                    itemListGrid.ItemsSource = clsCommon.Items;
                }

                //Check Permissions
                if (clsModule.GetBranchId > 0)
                {
                    // Permission rows with Kind 0 for the current branch list the category ids (in
                    // Tp) that are hidden. Both the category and its items are removed. Branch id
                    // 0 or below skips the filter.
                    var catIds = clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();
                    foreach (var dtl in catIds)
                    {
                        var remove = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                        if (remove != null)
                        {
                            // RemoveAll changes the shared lists in place. Categories removed here
                            // stay gone for later category changes in this session.
                            clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                            clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);

                        }
                    }
                }





                return;
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // Items is built before the permission filter runs, so the grid shows it as it was
                // collected.
                itemListGrid.ItemsSource = clsCommon.Items;
            }
        }
        void SearchButton_Clicked(object sender, EventArgs e)
        {
            GetSearchResult();
        }
    }
}

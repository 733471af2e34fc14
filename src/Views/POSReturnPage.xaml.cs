/*
 * Code-behind for a point-of-sale return screen. It sets the page up, loads shared lookup lists
 * and, when given a GUID, reads a stored return into the line grid, then prints the return in one
 * of three ways. SetupPage picks the language, printer and return property, then starts
 * LoadAllLists and ReadReportData; these fill the fields that printing reads later. OnPrintCommand
 * counts earlier copies and calls PrintCommand. PrintCommand, guided by bits of the
 * SLSSettingsOptions preference, builds an HTML page from the Get…Header/Details/Footer builders,
 * sends a Bluetooth receipt line by line, or prints the view model's plain text. Much of the state
 * lives in static clsCommon lists and flags shared with other pages, and ShowInvoicePart decides
 * which screen region is visible.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using lanreTor.Services;
using lanreTor.ViewModels;
using lanreTor.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class POSReturnPage : ContentPage
    {
        #region Fields
        // The page state the pieces share: view model, services, document property, printer and
        // report layout. Set by the constructors, LoadAllLists and ReadReportData.
        POSReturnViewModel _viewModel;
        /// <summary>
        /// Data service taken from DependencyService in SetupPage; lists, next numbers, stored
        /// invoices and print counts all come through it.
        /// </summary>
        private IMainService appService;
        private IBlueToothService _blueToothService;
        /// <summary>
        /// Holds the page's toolbar items while DoPrintArea has removed them from the form;
        /// OnPrnStatusChanged adds them back and then empties this list.
        /// </summary>
        private System.Collections.Generic.List<ToolbarItem> invToolBar = new System.Collections.Generic.List<ToolbarItem>();
        /// <summary>
        /// Replaced in SetupPage by the current culture's two-letter code. The receipt and dialog
        /// texts branch on "ar", while the HTML builders read clsCommon.IsArabic, which SetupPage
        /// derives from this same value.
        /// </summary>
        private string lang = "en";
        /// <summary>
        /// Printer name passed to every _blueToothService call; resolved in SetupPage and again at
        /// the start of InvoiceToPrint_En from the SLSPrinterName preference.
        /// </summary>
        private string SelectedDevice;
        /// <summary>
        /// Result of appService.Print in DoPrintArea; set to 0 just before each call.
        /// </summary>
        public int IsPrinting { get; set; }
        private int itemRowNumber;
        private bool isSaving;
        private bool IsReadTabChanged;
        // A return needs its source sale invoice picked in MyInvoicesList.
        private bool SourceInvoice = true;

        /// <summary>
        /// Bit mask of ReportOptions loaded by ReadReportData. While it stays 0, GetReportDetails
        /// keeps its default columns and HTML_Invoice finds every option off.
        /// </summary>
        private long rptOpt;
        private int GetPropId { get; set; }
        public int GetTp { get; set; }
        /// <summary>
        /// Put into an img src attribute exactly as stored, so it must already be a usable image
        /// source such as a data URI.
        /// </summary>
        private string base64Header = "";
        private string base64Footer = "";
        private string HeaderLeft = "";
        private string HeaderCenter = "";
        private string HeaderRight = "";
        private string FooterLeft = "";
        private string FooterCenter = "";
        private string FooterRight = "";
        string colsTitle = "";
        /// <summary>
        /// When non-empty, invPropHeader replaces the company name, address and VAT lines of the
        /// Bluetooth receipt, and invPropFooter takes precedence over the SLSPageFooterText
        /// preference.
        /// </summary>
        private string invPropHeader = "";
        private string invPropFooter = "";
        private int PropAccDC;
        bool ToPrinter = false;
        bool MsgPrinter = false;
        /// <summary>
        /// False for users with PropUserBlockNewPrint. PrintCommand's finally block resets the
        /// print button to this value, so a blocked user's button stays disabled after a print
        /// attempt.
        /// </summary>
        bool AllowPrint = true;
        private int HowBillProp;
        /// <summary>
        /// entGetGUID and entGetTp identify the stored invoice whose prints are counted.
        /// ReadInvData fills them, and both GetCountInvoicePrint and AddInvoicePrint receive them.
        /// </summary>
        private string entGetGUID = "";
        private int entGetTp = 0;
        #endregion

        /// <summary>
        /// Sends a return receipt to SelectedDevice one Print call at a time: header block, title,
        /// number, date, payment method, user, copy number, item text, footer, printing date and
        /// finally the QR code. The Arabic and English branches print the same sequence with
        /// different labels and format arguments. As an async void method, its caller does not wait
        /// for it, and its own catch shows any failure.
        /// </summary>
        private async void InvoiceToPrint_En(string CompanyName, string VATNumber, string MyAddress, string invNumber, string invAmount, string invTax, string invDiscount, string invRowDis, int pCnt)
        {
            try
            {
                // Default used when none of the three payment radio buttons is checked.
                string hBill = (clsCommon.IsArabic ? "نقدا" : "Cash").ToString() + Environment.NewLine;
                if (InvOnCash.IsChecked == true)
                {
                    hBill = (clsCommon.IsArabic ? "نقدا" : "Cash").ToString() + Environment.NewLine;
                }
                else if (InvOnCreate.IsChecked == true)
                {
                    hBill = (clsCommon.IsArabic ? "على الحساب" : "On credit").ToString() + Environment.NewLine;
                    // For credit sales, each non-empty customer field adds its own line to the
                    // method text. For example, a city and a postal code give "City: X" and
                    // "POBox: Y" on separate lines.
                    if (_viewModel.CustomerSelected != null)
                    {
                        hBill += !string.IsNullOrEmpty(_viewModel.CustomerSelected.NameOther) ? _viewModel.CustomerSelected.NameEnglish + Environment.NewLine : "";

                        hBill += !string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber) ? _viewModel.CustomerSelected.TaxIdNumber + Environment.NewLine : "";

                        hBill += !string.IsNullOrEmpty(_viewModel.CustomerSelected.CityName) ? "City: " + _viewModel.CustomerSelected.CityName + Environment.NewLine : "";
                        hBill += !string.IsNullOrEmpty(_viewModel.CustomerSelected.DistrictName) ? " District: " + _viewModel.CustomerSelected.DistrictName + Environment.NewLine : "";
                        hBill += !string.IsNullOrEmpty(_viewModel.CustomerSelected.StreetName) ? "Street: " + _viewModel.CustomerSelected.StreetName + Environment.NewLine : "";
                        hBill += !string.IsNullOrEmpty(_viewModel.CustomerSelected.AddStreetNumber) ? " Add: " + _viewModel.CustomerSelected.AddStreetNumber + Environment.NewLine : "";
                        hBill += !string.IsNullOrEmpty(_viewModel.CustomerSelected.PostalCode) ? "POBox: " + _viewModel.CustomerSelected.PostalCode + Environment.NewLine : "";
                        hBill += !string.IsNullOrEmpty(_viewModel.CustomerSelected.BuildingNumber) ? " Build: " + _viewModel.CustomerSelected.BuildingNumber + Environment.NewLine : "";
                    }
                }
                else if (InvOnBank.IsChecked == true)
                {
                    hBill = (clsCommon.IsArabic ? "بنك" : "Bank").ToString() + Environment.NewLine;
                }
                var usrName = "";
                // A failed preference read leaves usrName empty, which only drops the user line.
                try
                {
                    usrName = Preferences.Get("visUserName", "");
                }
                catch (Exception)
                {
                }

                var pfooter = string.IsNullOrEmpty(invPropFooter) ? Preferences.Get("SLSPageFooterText", "") : invPropFooter;
                string myText = "";
                // Line discounts and the invoice discount are printed as one figure; for example,
                // "5" and "10" give 15, which goes to PrintItems together with the amount and tax.
                var totalDiscount = clsDbase.ToDouble(invRowDis) + clsDbase.ToDouble(invDiscount);
                myText = _viewModel.PrintItems(invAmount, invTax, totalDiscount, clsModule.Sty_Ar);

                // Resolution order: the stored printer name; then, if the stored name is empty,
                // the first known device; then "InnerPrinter". The preference default already
                // gives "InnerPrinter" when the key is absent.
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

                // The receipt language follows lang rather than clsCommon.IsArabic, although hBill
                // above uses IsArabic; SetupPage sets both from the same culture.
                if (lang == "ar")
                {
                    // A property-specific header replaces the whole company/address/VAT block
                    // instead of being added to it.
                    if (!string.IsNullOrEmpty(invPropHeader))
                    {
                        await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(CompanyName))
                        {
                            await _blueToothService.Print(SelectedDevice, CompanyName, 1, 3, 1);
                        }
                        if (!string.IsNullOrEmpty(MyAddress))
                        {
                            await _blueToothService.Print(SelectedDevice, MyAddress, 1, 1, 1);
                        }
                        await _blueToothService.Print(SelectedDevice, "الرقم الضريبي: " + VATNumber, 1, 1, 1);
                    }
                    // Title choice: with no customer, or a customer without a tax ID, the
                    // simplified title prints. With a tax ID longer than 12 characters (for
                    // example 15 digits), the full tax title prints. A tax ID of 1 to 12
                    // characters prints no title line.
                    if (_viewModel.CustomerSelected != null)
                    {
                        if (string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber))
                        {
                            await _blueToothService.Print(SelectedDevice, "فاتورة مرتجع مبيع ضريبية مبسطة", 1, 1, 1);
                        }
                        else if (_viewModel.CustomerSelected.TaxIdNumber.Length > 12)
                        {
                            await _blueToothService.Print(SelectedDevice, "فاتورة مرتجع مبيع ضريبية", 1, 1, 1);
                        }
                    }
                    else
                    {
                        await _blueToothService.Print(SelectedDevice, "فاتورة مرتجع مبيع ضريبية مبسطة", 1, 1, 1);
                    }
                    // The number line also carries the text of the MyToken field after a slash.
                    await _blueToothService.Print(SelectedDevice, "الرقم: " + invNumber + " / " + MyToken.Text, 2, 1, 1);
                    // TimeSpan.ToString gives "hh:mm:ss" plus any fraction, so 14:05:09.1234567 is
                    // cut to "14:05:09".
                    var curTime = MyTime.Time.ToString().Substring(0, 8);
                    var mydatetime = MyDate.Date.ToShortDateString() + " " + curTime;
                    await _blueToothService.Print(SelectedDevice, "التاريخ: " + mydatetime, 2, 1, 1);
                    if (!string.IsNullOrEmpty(hBill))
                    {
                        await _blueToothService.Print(SelectedDevice, "الطريقة: " + hBill, 1, 1, 1);
                    }
                    if (!string.IsNullOrEmpty(usrName))
                    {
                        await _blueToothService.Print(SelectedDevice, "المستخدم: " + usrName, 1, 1, 1);
                    }
                    if (pCnt > 0)
                    {
                        await _blueToothService.Print(SelectedDevice, "نسخة: " + pCnt.ToString(), 1, 1, 1);
                    }

                    // myText is the item and totals block already formatted by
                    // _viewModel.PrintItems.
                    await _blueToothService.Print(SelectedDevice, myText, 2, 0, 1);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 1);
                    }
                    // A blank line separates the footer from the printing date, which uses the
                    // device clock at print time rather than the invoice date.
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 1);
                    var sd = DateTime.Now.ToLongDateString();
                    await _blueToothService.Print(SelectedDevice, "Printing date :" + sd + "\n", 2, 0, 1);
                }
                else
                {
                    if (!string.IsNullOrEmpty(invPropHeader))
                    {
                        await _blueToothService.Print(SelectedDevice, invPropHeader, 1, 1, 1);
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
                    }
                    if (_viewModel.CustomerSelected != null)
                    {
                        if (string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber))
                        {
                            await _blueToothService.Print(SelectedDevice, "Simplified vat return sale invoice", 1, 1, 0);
                        }
                        else if (_viewModel.CustomerSelected.TaxIdNumber.Length > 12)
                        {
                            await _blueToothService.Print(SelectedDevice, "Tax return sale invoice", 1, 1, 0);
                        }
                    }
                    else
                    {
                        await _blueToothService.Print(SelectedDevice, "Simplified vat return sale invoice", 1, 1, 0);
                    }
                    await _blueToothService.Print(SelectedDevice, "Number: " + invNumber + " / " + MyToken.Text, 0, 1, 0);
                    var curTime = MyTime.Time.ToString().Substring(0, 8);
                    var mydatetime = MyDate.Date.ToShortDateString() + " " + curTime;
                    await _blueToothService.Print(SelectedDevice, "Date: " + mydatetime, 0, 1, 0);
                    if (!string.IsNullOrEmpty(hBill))
                    {
                        await _blueToothService.Print(SelectedDevice, "Type: " + hBill, 2, 1, 1);
                    }
                    if (!string.IsNullOrEmpty(usrName))
                    {
                        await _blueToothService.Print(SelectedDevice, "User: " + usrName, 2, 1, 1);
                    }
                    if (pCnt > 0)
                    {
                        await _blueToothService.Print(SelectedDevice, "Copy: " + pCnt.ToString(), 1, 1, 1);
                    }
                    await _blueToothService.Print(SelectedDevice, myText, 0, 0, 0);
                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 2, 0);
                    }
                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 0);
                    var sd = DateTime.Now.ToLongDateString();
                    await _blueToothService.Print(SelectedDevice, "Printing date :" + sd + "\n", 2, 0, 1);
                }

                // The QR payload is built from the invoice date and time plus the amount and tax
                // texts, and printed after all the text on the same device.
                var qrDate = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                var qrRxt = _viewModel.GetQRCodeString(qrDate, invAmount, invTax);

                await _blueToothService.PrintQR_Sunmi(SelectedDevice, qrRxt);
                myText = myText + (Environment.NewLine);
            }
            catch (Exception x)
            {
                // The caption "Error,2" tells this handler's message apart from the one
                // PrintCommand shows.
                await DisplayAlert("Error,2", x.Message, "Ok");
            }
        }
        /// <summary>
        /// Blocked users get no response at all. The copy number is one more than the prints
        /// already recorded for this invoice; with two earlier prints, the receipt shows "Copy: 3".
        /// </summary>
        private async void OnPrintCommand(object sender, EventArgs e)
        {
            if (clsModule.PropUserBlockNewPrint == true) { return; }
            int pCnt = await appService.GetCountInvoicePrint(entGetGUID, entGetTp);
            await PrintCommand(MyNumber.Text, MyAmount.Text, MyTax.Text, MyDiscount.Text, MyRowDis.Text, pCnt + 1);
        }
        /// <summary>
        /// Checks that there are lines, chooses the output by settings bits, records the print, and
        /// returns true only when no exception escaped. The print button stays disabled while it
        /// runs.
        /// </summary>
        private async Task<bool> PrintCommand(string invNumber, string invAmount, string invTax, string invDiscount, string invRowDis, int pCnt)
        {
            try
            {
                posBTN8.IsEnabled = false;
                // A null grid and an empty grid both stop here with the same message, before
                // anything is sent to a printer.
                if (_viewModel.UserGridList == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return false;
                }
                else if (_viewModel.UserGridList.Count <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", lang == "ar" ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return false;
                }
                MyPrintArea.HorizontalOptions = lang == "en" ? LayoutOptions.StartAndExpand : LayoutOptions.StartAndExpand;

                // When no customer is picked, an empty VisMobileCustomer stands in, so the name
                // lookups below do not dereference null.
                var x = new VisMobileCustomer();
                if (MyCustomerList.SelectedIndex != -1)
                {
                    x = (VisMobileCustomer)MyCustomerList.SelectedItem;
                }
                var CompanyName = Preferences.Get("SLSCompanyName", "");
                var VATNumber = Preferences.Get("SLSVATNumber", "");
                var MyAddress = Preferences.Get("SLSAddress", "");
                var settingsOptions = Preferences.Get("SLSSettingsOptions", 0);
                var qrDate = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                var qrRxt = _viewModel.GetQRCodeString(qrDate, MyAmount.Text, MyTax.Text);
                // A settings bit n is tested by masking with 2^n; n = 3, for example, gives mask
                // 8. HTML output is checked first, so it wins when both the HTML and the Bluetooth
                // bits are set.
                if (Convert.ToBoolean(settingsOptions & Convert.ToInt64(Math.Pow(2, (int)SLSSettingsOptions.HTMLInvoice))))
                {
                    var browser = new WebView();
                    var printService = DependencyService.Get<IWebPrintService>();
                    // The QR payload is rendered to a 220 × 220 image whose bytes HTML_Invoice
                    // embeds as a data URI.
                    var qrArray = printService.ConvertImageStream(qrRxt, 220, 220);

                    var source = new HtmlWebViewSource();
                    source = await HTML_Invoice(qrArray);
                    browser.Source = source;
                    printService.Print(browser);

                }
                else if (Convert.ToBoolean(settingsOptions & Convert.ToInt64(Math.Pow(2, (int)SLSSettingsOptions.BluetoothPrinter))))
                {
                    // Not awaited: PrintCommand goes on to record the print while the receipt is
                    // still being sent, and failures inside are reported by InvoiceToPrint_En
                    // itself.
                    InvoiceToPrint_En(CompanyName, VATNumber, MyAddress, invNumber, invAmount, invTax, invDiscount, invRowDis, pCnt);
                }
                else
                {
                    // On this path the view model's plain text goes to the selected printer.
                    await _blueToothService.Print(SelectedDevice, _viewModel.Print_Invoice_Data(CompanyName, MyAddress, VATNumber, MyAmount.Text, MyTax.Text, invNumber, MyDate.Date, MyTime.Time.ToString(), (lang == "en" ? x.NameEnglish : x.NameOther)), 0, 0, lang == "en" ? 0 : 1);
                }
                // Reached by every output path that did not throw, so the next OnPrintCommand
                // shows a higher copy number.
                await appService.AddInvoicePrint(entGetGUID, entGetTp);
                return true;
            }
            catch (Exception x)
            {
                await DisplayAlert("Error", x.Message, "Ok");
                return false;
            }
            finally
            {
                // Runs after both success and failure, re-enabling the button only for users
                // allowed to print.
                posBTN8.IsEnabled = AllowPrint;
            }
        }
        /// <summary>
        /// Loads the report layout (header/footer images and text, column titles, option bits) into
        /// fields used by the HTML builders. It is async void and started from SetupPage without
        /// waiting. Any exception is swallowed, leaving the fields at their earlier values.
        /// </summary>
        private async void ReadReportData()
        {
            try
            {
                var entReportData = await clsCommon.GetReportDataAsync();
                // With no stored report data, every layout field keeps its initial value, e.g.
                // rptOpt 0 and empty strings.
                if (entReportData != null)
                {
                    base64Header = entReportData.HeaderImage;
                    HeaderLeft = entReportData.HeaderLeft;
                    HeaderCenter = entReportData.HeaderCenter;
                    HeaderRight = entReportData.HeaderRight;
                    base64Footer = entReportData.FooterImage;
                    FooterLeft = entReportData.FooterLeft;
                    FooterCenter = entReportData.FooterCenter;
                    FooterRight = entReportData.FooterRight;
                    rptOpt = entReportData.ReportOptions;
                    colsTitle = entReportData.ColumnsTitle;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds the top of the HTML invoice: either the header image, or a two-column table whose
        /// left and right cells come from the '~'-separated HeaderLeft and HeaderRight texts.
        /// </summary>
        private string GetReportHeader(bool headerImage)
        {
            var myhtml = "";
            if (headerImage)
            {
                myhtml = myhtml + "<div>" + Environment.NewLine;
                myhtml = myhtml + "<img src='" + base64Header + "' style='max-width: 100%;' alt = 'Header' /> " + Environment.NewLine;
                myhtml = myhtml + "</div>" + Environment.NewLine;
            }
            else
            {
                var left = HeaderLeft.Split('~');
                var right = HeaderRight.Split('~');
                // Rows run to the longer list minus one, so the text after the last '~' is not
                // shown. With "Co~Addr~" on the left and "Tel~" on the right there are 2 rows:
                // (Co, Tel) and (Addr, empty).
                int cnt = left.Length - 1;
                if ((right.Length - 1) > cnt)
                {
                    cnt = right.Length - 1;
                }
                myhtml = myhtml + "<table style='width:100%; '>" + Environment.NewLine;
                for (int i = 0; i < cnt; i++)
                {
                    myhtml = myhtml + "<tr style='width:100%'>" + Environment.NewLine;
                    myhtml = myhtml + "<td style='width:50%; text-align: left;'>" + ((i < left.Length) ? left[i] : "") + "</td>" + Environment.NewLine;
                    myhtml = myhtml + "<td style='width:50%; text-align: right;'>" + ((i < right.Length) ? right[i] : "") + "</td>" + Environment.NewLine;
                    myhtml = myhtml + "</tr>" + Environment.NewLine;
                }
                myhtml = myhtml + "</table>" + Environment.NewLine;
            }
            if (!string.IsNullOrEmpty(myhtml))
            {
                // The trailing break separates the header from the invoice number and date block.
                myhtml = myhtml + "<br>" + Environment.NewLine;
            }
            return myhtml;
        }
        /// <summary>
        /// Builds the number/date/customer block of the HTML invoice, aligned right for Arabic and
        /// left otherwise. The time is cut to hh:mm:ss as in the receipt.
        /// </summary>
        private string GetPageHeader()
        {
            var myhtml = "";
            var curTime = MyTime.Time.ToString().Substring(0, 8);
            var mydatetime = MyDate.Date.ToShortDateString() + " " + curTime;
            var texAlign = clsCommon.IsArabic == true ? "text-align:right;" : "text-align:left;";
            var x = new VisMobileCustomer();
            if (MyCustomerList.SelectedIndex != -1)
            {
                x = (VisMobileCustomer)MyCustomerList.SelectedItem;
            }
            myhtml = myhtml + "<table style='width:100%; '>" + Environment.NewLine;
            myhtml = myhtml + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>الرقم :" + MyNumber.Text + "</td>" + Environment.NewLine;
            }
            else
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>Number :" + MyNumber.Text + "</td>" + Environment.NewLine;
            }
            myhtml = myhtml + "</tr>" + Environment.NewLine;
            myhtml = myhtml + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>التاريخ :" + mydatetime + "</td>" + Environment.NewLine;
            }
            else
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>Date :" + mydatetime + "</td>" + Environment.NewLine;
            }
            myhtml = myhtml + "</tr>" + Environment.NewLine;
            if (x != null)
            {
                if (x.Id != 0)
                {
                    myhtml = myhtml + "<tr style='width:100%'>" + Environment.NewLine;
                    if (clsCommon.IsArabic)
                    {
                        myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>العميل :" + x.NameOther + "</td>" + Environment.NewLine;
                    }
                    else
                    {
                        myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>Customer :" + x.NameEnglish + "</td>" + Environment.NewLine;
                    }
                    myhtml = myhtml + "</tr>" + Environment.NewLine;
                }
            }
            myhtml = myhtml + "</table>" + Environment.NewLine;
            if (!string.IsNullOrEmpty(myhtml))
            {
                myhtml = myhtml + "<br>" + Environment.NewLine;
            }
            return myhtml;
        }
        /// <summary>
        /// Builds the bottom of the HTML invoice: either the footer image or one centred row per
        /// '~'-separated footer part.
        /// </summary>
        private string GetReportFooter(bool footerImage)
        {
            var myhtml = "";
            if (footerImage)
            {
                myhtml = myhtml + "<div>" + Environment.NewLine;
                myhtml = myhtml + "<img src='" + base64Footer + "' style='max-width: 100%;' alt = 'Header' /> " + Environment.NewLine;
                myhtml = myhtml + "</div>" + Environment.NewLine;
            }
            else
            {
                // The non-null footer strings are joined in the order Left, Center, Right. Rows
                // are centred and, as in the header, skip the part after the last '~'.
                string[] footer = null;
                if (FooterLeft != null)
                {
                    footer = FooterLeft.Split('~');
                }
                if (FooterCenter != null)
                {
                    // Joining before appending lets each text continue the running list: "A~" then
                    // "B~" gives "A~B~", which splits to A, B and an empty tail that the loop
                    // below does not print.
                    footer = ((footer != null ? string.Join("~", footer) : "") + FooterCenter).Split('~');
                }
                if (FooterRight != null)
                {
                    footer = ((footer != null ? string.Join("~", footer) : "") + FooterRight).Split('~');
                }
                int cnt = 0;
                if (footer != null)
                {
                    cnt = footer.Length - 1;
                    myhtml = myhtml + "<table style='width:100%; '>" + Environment.NewLine;
                    for (int i = 0; i < cnt; i++)
                    {
                        myhtml = myhtml + "<tr style='width:100%'>" + Environment.NewLine;
                        myhtml = myhtml + "<td style='width:100%; text-align: center;'>" + footer[i] + "</td>" + Environment.NewLine;
                        myhtml = myhtml + "</tr>" + Environment.NewLine;
                    }
                }
                myhtml = myhtml + "</table>" + Environment.NewLine;
            }
            return myhtml;
        }
        /// <summary>
        /// Builds the totals table: Total is ItemsSummary + ItemsTax. For example, 100 and 15 give
        /// "Total(SR) = 115.00"; "n2" adds group separators and two decimals in the current
        /// culture.
        /// </summary>
        private string GetPageFooter()
        {
            var myhtml = "";
            var texAlign = clsCommon.IsArabic == true ? "text-align:right;" : "text-align:left;";
            myhtml = myhtml + "<table style='width:100%; '>" + Environment.NewLine;
            myhtml = myhtml + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>مجموع جزئي(ريال) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>Sub Total(SR) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + Environment.NewLine;
            }
            myhtml = myhtml + "</tr>" + Environment.NewLine;
            myhtml = myhtml + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>الاجمالي(ريال) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>Total(SR) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + Environment.NewLine;
            }
            myhtml = myhtml + "</tr>" + Environment.NewLine;
            myhtml = myhtml + "<tr style='width:100%'>" + Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>الضريبة(ريال) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            }
            else
            {
                myhtml = myhtml + "<td style='width:100%; " + texAlign + "'>TAX(SR) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + Environment.NewLine;
            }
            myhtml = myhtml + "</tr>" + Environment.NewLine;
            myhtml = myhtml + "</table>" + Environment.NewLine;
            return myhtml;
        }
        /// <summary>
        /// Builds the item table of the HTML invoice. Each column is switched on by a ReportOptions
        /// bit, titled from colsTitle or a built-in fallback, and written right-to-left for Arabic.
        /// </summary>
        private string GetReportDetails()
        {
            var myhtml = "";
            var texAlign = clsCommon.IsArabic == true ? "text-align:right;" : "text-align:left;";
            var dirValue = clsCommon.IsArabic == true ? "dir='rtl'" : "dir='ltr'";
            var chkCode = false;
            var chkName = true;
            var chkQty = true;
            var chkUnit = false;
            var chkPrice = false;
            var chkTotal = true;
            var chkBordr = false;
            long repOpts = rptOpt;
            // When rptOpt is 0 or less, the defaults above stand: name, quantity and total shown,
            // with no code, unit, price or border.
            if (rptOpt > 0)
            {
                //ItemCode
                if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptItemCode))))
                {
                    chkCode = true;
                }
                else
                {
                    chkCode = false;
                }
                //ItemName
                if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptItemName))))
                {
                    chkName = true;
                }
                else
                {
                    chkName = false;
                }
                //ItemQty
                if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptItemQuantity))))
                {
                    chkQty = true;
                }
                else
                {
                    chkQty = false;
                }
                //ItemUnit
                if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptItemUnitPrice))))
                {
                    chkUnit = true;
                }
                else
                {
                    chkUnit = false;
                }
                //ItemPrice
                if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptItemPrice))))
                {
                    chkPrice = true;
                }
                else
                {
                    chkPrice = false;
                }
                //Total
                if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptItemTotal))))
                {
                    chkTotal = true;
                }
                else
                {
                    chkTotal = false;
                }
                //ItemBorder
                if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptItemBorder))))
                {
                    chkBordr = true;
                }
                else
                {
                    chkBordr = false;
                }
            }
            // Writes the default back into the colsTitle field. "~~~~~~" splits into 7 empty
            // parts, so every column falls back to its built-in title.
            if (string.IsNullOrEmpty(colsTitle))
            {
                colsTitle = "~~~~~~";
            }
            string[] title = colsTitle.Split('~');
            // A part is used only when non-empty, trimmed. colsTitle must split into more parts
            // than the largest GridColumns index read here, or the lookup throws.
            var titCode = title[(int)GridColumns.clsRmvCD].Length > 0 ? title[(int)GridColumns.clsRmvCD].Trim() : (clsCommon.IsArabic == true ? "رمز" : "CODE");
            var titName = title[(int)GridColumns.clsRmvRName].Length > 0 ? title[(int)GridColumns.clsRmvRName].Trim() : (clsCommon.IsArabic == true ? "الصنف" : "DESCRIPTION");
            var titQty = title[(int)GridColumns.clsRmvRQty].Length > 0 ? title[(int)GridColumns.clsRmvRQty].Trim() : (clsCommon.IsArabic == true ? "كمية" : "QTY");
            var titUnit = title[(int)GridColumns.clsRmvRUnit].Length > 0 ? title[(int)GridColumns.clsRmvRUnit].Trim() : (clsCommon.IsArabic == true ? "وحدة" : "UNIT");
            var titPrice = title[(int)GridColumns.clsRmvRPrice].Length > 0 ? title[(int)GridColumns.clsRmvRPrice].Trim() : (clsCommon.IsArabic == true ? "سعر" : "PRICE");
            var titTotal = title[(int)GridColumns.clsRmvRTotal].Length > 0 ? title[(int)GridColumns.clsRmvRTotal].Trim() : (clsCommon.IsArabic == true ? "اجمالي" : "TOTAL");
            // With borders off, horizontal rules above and below the table stand in for the cell
            // borders.
            var tdBorder = chkBordr == true ? "border:1px solid black;" : "border:0px solid black;";
            if (!chkBordr)
            {
                myhtml = myhtml + "<hr>";
            }
            myhtml = myhtml + "<table style='width:100%; ' " + dirValue + ">" + Environment.NewLine;
            myhtml = myhtml + "<tr style='width:100%; " + tdBorder + " background: WhiteSmoke;'>" + Environment.NewLine;
            if (chkCode)
            {
                myhtml = myhtml + "<th style='width:10%;" + tdBorder + texAlign + "'>" + titCode + "</th>" + Environment.NewLine;
            }
            if (chkName)
            {
                myhtml = myhtml + "<th style='width:50%;" + tdBorder + texAlign + "'>" + titName + "</th>" + Environment.NewLine;
            }
            if (chkQty)
            {
                myhtml = myhtml + "<th style='width:10%;" + tdBorder + texAlign + "'>" + titQty + "</th>" + Environment.NewLine;
            }
            if (chkUnit)
            {
                myhtml = myhtml + "<th style='width:10%;" + tdBorder + texAlign + "'>" + titUnit + "</th>" + Environment.NewLine;
            }
            if (chkPrice)
            {
                myhtml = myhtml + "<th style='width:10%;" + tdBorder + texAlign + "'>" + titPrice + "</th>" + Environment.NewLine;
            }
            if (chkTotal)
            {
                myhtml = myhtml + "<th style='width:10%;" + tdBorder + texAlign + "'>" + titTotal + "</th>" + Environment.NewLine;
            }
            myhtml = myhtml + "</tr>" + Environment.NewLine;
            // One row per grid line, in UserGridList order, with the same column switches as the
            // heading row.
            for (int i = 0; i < _viewModel.UserGridList.Count; i++)
            {
                myhtml = myhtml + "<tr style='width:100%; " + tdBorder + "'>" + Environment.NewLine;
                if (chkCode)
                {
                    myhtml = myhtml + "<td style='width:10%; " + tdBorder + texAlign + "'>" + _viewModel.UserGridList[i].GetCode + "</td>" + Environment.NewLine;
                }
                if (chkName)
                {
                    myhtml = myhtml + "<td style='width:50%; " + tdBorder + texAlign + "'>" + _viewModel.UserGridList[i].GetItemName + "</td>" + Environment.NewLine;
                }
                if (chkQty)
                {
                    myhtml = myhtml + "<td style='width:10%; " + tdBorder + texAlign + "'>" + _viewModel.UserGridList[i].GetQuant.ToString() + "</td>" + Environment.NewLine;
                }
                if (chkUnit)
                {
                    myhtml = myhtml + "<td style='width:10%; " + tdBorder + texAlign + "'>" + _viewModel.UserGridList[i].GetUnitName + "</td>" + Environment.NewLine;
                }
                if (chkPrice)
                {
                    myhtml = myhtml + "<td style='width:10%; " + tdBorder + texAlign + "'>" + _viewModel.UserGridList[i].GetPrice.ToString() + "</td>" + Environment.NewLine;
                }
                if (chkTotal)
                {
                    // The total is computed here as quantity × price rather than read from the
                    // line: 3 × 2.5 prints 7.5.
                    myhtml = myhtml + "<td style='width:10%; " + tdBorder + texAlign + "'>" + (_viewModel.UserGridList[i].GetQuant * _viewModel.UserGridList[i].GetPrice).ToString() + "</td>" + Environment.NewLine;
                }
                myhtml = myhtml + "</tr>" + Environment.NewLine;
            }
            myhtml = myhtml + "</table>" + Environment.NewLine;
            if (!chkBordr)
            {
                myhtml = myhtml + "<hr>";
            }
            return myhtml;
        }
        /// <summary>
        /// Assembles the full HTML invoice in a fixed order: report header, number/date block, item
        /// table, totals, optional QR image, a rule, report footer. It also stores the QR payload
        /// on prnQRCode and _viewModel.QrBarcode.
        /// </summary>
        private async Task<HtmlWebViewSource> HTML_Invoice(byte[] qrArray)
        {
            var cust = new VisMobileCustomer();
            if (MyCustomerList.SelectedIndex != -1)
            {
                cust = (VisMobileCustomer)MyCustomerList.SelectedItem;
            }
            var base64String = "";
            var qrDate = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
            var qrRxt = _viewModel.GetQRCodeString(qrDate, MyAmount.Text, MyTax.Text);
            prnQRCode.BarcodeValue = qrRxt;
            var aaa = prnQRCode.Source;
            bool hdrPict = false;
            bool ftrPict = false;
            bool qrcodee = false;
            bool newPage = false;
            long repOpts = rptOpt;
            //Show QR Code
            if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptShowQRCode))))
            {
                qrcodee = true;
            }
            else
            {
                qrcodee = false;
            }
            //NewPage
            if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptNewPage))))
            {
                hdrPict = true;
            }
            else
            {
                hdrPict = false;
            }
            //PrintFooterImage
            if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptPrintFooterImage))))
            {
                ftrPict = true;
            }
            else
            {
                ftrPict = false;
            }
            //PrintHeaderImage
            if (Convert.ToBoolean(repOpts & Convert.ToInt64(Math.Pow(2, (int)ReportOptions.rptPrintHeaderImage))))
            {
                qrcodee = true;
            }
            else
            {
                qrcodee = false;
            }
            // The PNG bytes from ConvertImageStream become an inline data URI, so the page needs
            // no separate image file.
            base64String = Convert.ToBase64String(qrArray);
            base64String = "data:image/png;base64," + base64String;
            _viewModel.QrBarcode = qrRxt;
            var source = new HtmlWebViewSource();
            source.Html = "<html>" + Environment.NewLine;
            source.Html = source.Html + "<div class='container' style='width:100%'>" + Environment.NewLine;
            source.Html += GetReportHeader(hdrPict);
            source.Html += GetPageHeader();
            source.Html += GetReportDetails();
            source.Html += GetPageFooter();
            if (qrcodee)
            {
                source.Html = source.Html + "<div style='text-align:center'; height: 320px;>" + Environment.NewLine;
                // The 220 × 220 image is displayed scaled to 300 × 300 pixels.
                source.Html = source.Html + "<img src=' " + base64String + "' style='width: 300px; height: 300px;'  alt = 'QrCode' /> " + Environment.NewLine;
                source.Html = source.Html + "</div>" + Environment.NewLine;
            }
            if (!newPage)
            {
                source.Html = source.Html + "<hr>";
            }
            source.Html += GetReportFooter(ftrPict);
            source.Html = source.Html + "</div>" + Environment.NewLine;
            source.Html += "</html>";
            return source;
        }
        /// <summary>
        /// Switches to the approve-buttons part, removes the background and moves the toolbar items
        /// into invToolBar before calling appService.Print. OnPrnStatusChanged reverses these
        /// steps.
        /// </summary>
        private async void DoPrintArea()
        {
            ShowInvoicePart(InvoicePart.iApproveBtns);
            BackgroundImageSource = null;
            foreach (var item in visInvReturnForm.ToolbarItems)
            {
                invToolBar.Add(item);
            }
            visInvReturnForm.ToolbarItems.Clear();
            IsPrinting = 0;
            IsPrinting = await appService.Print();
        }
        /// <summary>
        /// Restores the summary view once the print status text becomes 1: background back, toolbar
        /// items returned, invToolBar emptied.
        /// </summary>
        private void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
        {
            // Convert.ToInt32 throws on text that is not a number, so prnStatus must only ever
            // hold numeric text.
            if (Convert.ToInt32(prnStatus.Text) == 1)
            {
                BackgroundImageSource = "background.jpg";
                foreach (var item in invToolBar)
                {
                    visInvReturnForm.ToolbarItems.Add(item);
                }
                invToolBar.Clear();
                ShowInvoicePart(InvoicePart.iSummary);
            }
        }
        private void OnShowItemListViewCommand(object sender, EventArgs e)
        {
            // Re-binds the list to the shared item cache before showing it, so items loaded after
            // page setup appear too.
            itemListGrid.ItemsSource = clsCommon.ItemList;
            ShowInvoicePart(InvoicePart.iItemList);
        }
        private void OnCloseItemListView(object sender, EventArgs e)
        {
            ShowInvoicePart(InvoicePart.iItems);
        }
        private void gridItemSelected(object sender, ItemTappedEventArgs e)
        {
            // A tapped item that is not a VisMatMoves gives null, which clears the selected item.
            var myItem = e.Item as VisMatMoves;
            _viewModel.MyItemSelected = myItem;
        }
        public void RefreshItemListGrid()
        {
            // Re-binding picks up a UserGridList that was replaced rather than edited; EndRefresh
            // stops the list's refresh indicator.
            lstUserItems.ItemsSource = _viewModel.UserGridList;
            lstUserItems.EndRefresh();
        }
        //Method for gaining focus logic
        private void ItemQty_Focused(object sender, FocusEventArgs e)
        {
            // The selection is set through the dispatcher on the main thread and covers the whole
            // text, so typing replaces the old quantity; null text gives a zero-length selection.
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                ItemQty.CursorPosition = 0;
                ItemQty.SelectionLength = ItemQty.Text != null ? ItemQty.Text.Length : 0;
            });
        }

        #region Page set-up
        /// <summary>
        /// Opens a saved return (ReportsPage) in edit mode: the page is set up as for a new one,
        /// then the stored invoice is read into it.
        /// </summary>
        public POSReturnPage(Guid invGuid) : this()
        {
            // InvGuid and GetEdit are set before ReadInvData, which overwrites the number and date
            // that the base setup filled in.
            _viewModel.InvGuid = invGuid;
            _viewModel.GetEdit = true;
            ReadInvData(invGuid);
        }

        /// <summary>
        /// Constructor work after InitializeComponent: return invoice (type 23) of the user's return
        /// property, view model, printer, cached lists and the sale invoices a return can refer to.
        /// </summary>
        private void SetupPage()
        {
            GetTp = 23;
            appService = DependencyService.Get<IMainService>();
            BindingContext = _viewModel = new POSReturnViewModel();
            _viewModel.GetTp = GetTp;
            // The user-level return property takes precedence; ReturnSalePropId is used only when
            // the first value converts to 0.
            int getPid = clsDbase.ToInt32(Preferences.Get("UReturnSalePropId", "0"));
            if (getPid == 0) { getPid = clsDbase.ToInt32(Preferences.Get("ReturnSalePropId", "0")); }
            GetPropId = getPid;
            // Sets both the page's flow direction and the shared clsCommon.IsArabic, which the
            // HTML builders and list-name code read.
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            visInvReturnForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            clsCommon.IsArabic = lang == "ar";
            MyDate.Date = DateTime.Now;
            MyTime.Time = DateTime.Now.TimeOfDay;

            // Same resolution order as in InvoiceToPrint_En: stored name, then first known device,
            // then "InnerPrinter".
            SelectedDevice = Preferences.Get("SLSPrinterName", "InnerPrinter");
            if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0)) { SelectedDevice = clsCommon.DeviceList[0]; }
            if (string.IsNullOrEmpty(SelectedDevice)) { SelectedDevice = "InnerPrinter"; }
            _blueToothService = DependencyService.Get<IBlueToothService>();
            IsPrinting = 0;
            // The print button starts disabled for users blocked from new prints.
            AllowPrint = clsModule.PropUserBlockNewPrint ? false : true;
            posBTN8.IsEnabled = AllowPrint;

            lstUserItems.ItemTemplate = CreateReturnItemTemplate();
            itemListGrid.ItemTemplate = new DataTemplate(CreateReturnItemCell);
            // Async void and not awaited: the constructor returns before the lists, the next
            // number and the sale invoice list have loaded.
            LoadAllLists();
            // Bit 3 of "SLSSettingsOptions" turns off loading of the report header and footer.
            if (!Convert.ToBoolean(Preferences.Get("SLSSettingsOptions", 0) & Convert.ToInt64(Math.Pow(2, 3))))
                ReadReportData();
        }

        /// <summary>
        /// Fills the cached items, units, customers and categories, the return property with its next
        /// number, and the list of the delegate's sale invoices of the last month.
        /// </summary>
        private async void LoadAllLists()
        {
            try
            {
                // Each shared list is fetched only when empty, so later pages reuse what an
                // earlier page loaded.
                if (clsCommon.CategoryList == null || clsCommon.CategoryList.Count == 0)
                {
                    clsCommon.CategoryList = await appService.GetItemCategories();
                }
                if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
                {
                    clsCommon.ItemList = await appService.LoadItemsList(0);
                }
                if (clsCommon.ItemUnitsList.Count == 0)
                {
                    clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                }
                // Display names are set in place on the shared unit, item and customer objects in
                // the current language. Every page setup rewrites them, so they follow the last
                // language set.
                foreach (VisMatUnits dt in clsCommon.ItemUnitsList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.uANa : dt.uENa;
                }
                foreach (Models.VisMobileItem dtItm in clsCommon.ItemList)
                {
                    dtItm.FullName = clsCommon.IsArabic ? dtItm.NameOther : dtItm.NameEnglish;
                    dtItm.UFullName = clsCommon.IsArabic ? dtItm.UnitNameOther : dtItm.UnitNameEnglish;
                }
                if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
                {
                    clsCommon.CustomerList = await appService.LoadCustomersList();
                }
                foreach (Models.VisMobileCustomer dt in clsCommon.CustomerList)
                {
                    dt.FullName = clsCommon.IsArabic ? dt.NameOther : dt.NameEnglish;
                }
                if (clsCommon.AccountDefList == null || clsCommon.AccountDefList.Count == 0)
                {
                    clsCommon.AccountDefList = await appService.LoadAccountDefList();
                }
                if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
                {
                    clsCommon.CurrencyList = await appService.LoadCurrencyList();
                }

                // Items, customers and categories are bound only after the loads, so controls show
                // the cached lists' contents at this moment.
                lstItemsPOS.ItemsSource = clsCommon.ItemList;
                itemListGrid.ItemsSource = clsCommon.ItemList;
                _viewModel.ItemListImage = clsCommon.ItemList;
                _viewModel.InvCustomerList = clsCommon.CustomerList;
                MyCustomerList.ItemsSource = clsCommon.CustomerList;
                MyCategoryList.ItemsSource = clsCommon.CategoryList;

                if (clsCommon.InvoicePropertyList.Count == 0)
                {
                    clsCommon.InvoicePropertyList = await appService.LoadAllInvoiceProperty();
                }
                // The return property is matched by ZPRID; if none matches, invProp is null and no
                // invoice number is fetched.
                _viewModel.invProp = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == GetPropId).FirstOrDefault();
                // A new return gets the next number for its book, type 23 and property. An edited
                // return keeps the number that ReadInvData writes.
                if (_viewModel.invProp != null && !_viewModel.GetEdit)
                {
                    MyNumber.Text = await appService.NextInvoiceNumber(_viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;
                }

                // The sale invoices a return can refer to are those of the current delegate under
                // the user's sale property, dated from one month before now.
                int salePropId = clsDbase.ToInt32(Preferences.Get("USalePropId", "0"));
                MyInvoicesList.ItemsSource = await appService.LoadSaleInvoicesData(clsModule.PropDelegateID, salePropId, DateTime.Now.AddMonths(-1));

                // The grid is sized to leave 90 units for the rest of the page; a height of 700
                // gives 610, and heights of 100 or less leave it unchanged.
                if (clsCommon.Page_Height > 100)
                {
                    InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Reads a stored return invoice into the header fields and the line grid.
        /// </summary>
        private async void ReadInvData(Guid invGuid)
        {
            try
            {
                // Units are needed below to name each line's unit, so they are loaded here if the
                // shared list is still empty.
                if (clsCommon.ItemUnitsList.Count == 0)
                {
                    clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                }
                VisInvoiceInfo invDta = await appService.GetInvoiceByGuidAsync(invGuid);
                // An unknown GUID leaves the page as a new return without any message.
                if (invDta == null)
                    return;

                entGetGUID = clsDbase.ToString(invDta.GetGUID);
                entGetTp = invDta.GetIType;
                MyNumber.Text = invDta.GetINum;
                _viewModel.PayNumber = invDta.GetINum;
                MyDate.Date = invDta.GetIDate;
                MyDiscount.Text = invDta.GetDis.ToString();
                // The first customer whose account matches either the invoice's debit or its
                // credit account is selected in both the picker and the view model.
                for (int i = 0; i < clsCommon.CustomerList.Count; i++)
                {
                    if (clsCommon.CustomerList[i].Aid == invDta.GetDebt || clsCommon.CustomerList[i].Aid == invDta.GetCredit)
                    {
                        MyCustomerList.SelectedIndex = i;
                        _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                        break;
                    }
                }
                int rowNumber = 1;
                // A new collection replaces the grid's lines, so lstUserItems must be re-bound,
                // which is done at the end of this method.
                _viewModel.UserGridList = new System.Collections.ObjectModel.ObservableCollection<VisMatMoves>();
                foreach (VisMatMoves dtl in invDta.Details)
                {
                    Models.VisMobileItem dtlItem = clsCommon.ItemList.FirstOrDefault(i => i.Id == dtl.GetMID);
                    VisMatUnits itemUom = clsCommon.ItemUnitsList.FirstOrDefault(u => u.Uid == dtl.GetUID);
                    // Names come from the shared item and unit lists when found, otherwise the
                    // stored line name is kept. English names get the unit in brackets, e.g. "Milk
                    // [Box]", or "Milk []" when the unit is unknown.
                    string itemName = dtlItem != null ? (clsCommon.IsArabic ? dtlItem.NameOther : dtlItem.NameEnglish) : dtl.GetItemName;
                    string unitName = itemUom != null ? (clsCommon.IsArabic ? itemUom.uANa : itemUom.uENa) : "";
                    dtl.GetItemName = clsCommon.IsArabic ? itemName : itemName + " [" + unitName + "]";
                    // Lines are renumbered 1, 2, 3… in stored order.
                    dtl.GetOrd = rowNumber;
                    _viewModel.UserGridList.Add(dtl);
                    rowNumber++;
                }
                // The count is set before the view model recalculates its summary and item totals
                // from the new lines.
                _viewModel.ItemsCount = _viewModel.UserGridList.Count;
                _viewModel.SetSummaryInvoice();
                _viewModel.UpdateItemsSummary();
                lstUserItems.ItemsSource = _viewModel.UserGridList;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Shows one part of the screen: 1 the return with its lines, 2 the line editor, 3 payment,
        /// 4 the print area, 5 the item list.
        /// </summary>
        private void ShowInvoicePart(int part)
        {
            // Parts 0 and 1 both show the invoice grid. Each other part shows only its own region,
            // and values above 5 hide everything.
            InvoiceGrid.IsVisible = part > 1 ? false : true;
            InvoiceRowData.IsVisible = part == 2 ? true : false;
            InvoiceRowPayment.IsVisible = part == 3 ? true : false;
            MyPrintArea.IsVisible = part == 4 ? true : false;
            ShowItemListView.IsVisible = part == 5 ? true : false;
        }

        /// <summary>
        /// Lets callers pass the InvoicePart enum; its numeric value selects the part.
        /// </summary>
        private void ShowInvoicePart(Models.InvoicePart part)
        {
            ShowInvoicePart((int)part);
        }

        /// <summary>
        /// Selects the item with the given Id in lstItemsPOS by its position in clsCommon.ItemList.
        /// This works because LoadAllLists binds that same list to lstItemsPOS, so positions match.
        /// </summary>
        private void SetItemSelected(int id)
        {
            try
            {
                for (int i = 0; i < clsCommon.ItemList.Count; i++)
                {
                    if (clsCommon.ItemList[i].Id == id)
                    {
                        // Only the first item with a matching Id is selected; if no Id matches,
                        // the selection stays as it was.
                        lstItemsPOS.SelectedIndex = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        #endregion
    }
}

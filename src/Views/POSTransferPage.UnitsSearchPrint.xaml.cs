/*
 * Drives item search, unit selection and invoice printing for the POS transfer page. It is a
 * partial of the page class and shares that class's controls, view model and services. The search
 * handlers filter the item list cached in clsCommon into lstItemsPOS. Picking an item and then a
 * unit copies the price, conversion factor and unit identity into _viewModel, which later supplies
 * the invoice lines for printing. OnPrintCommand checks the user block, reads the print count and
 * calls PrintCommand, which uses a preference bit mask to pick a web QR print, a Bluetooth receipt
 * or a plain text print, then records the print. The HTML helpers build header, page header,
 * footer and totals blocks from fields that ReadReportData loads.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.ViewModels;
using lanreTor.Services;
using System.Linq;
using lanreTor.Models;

namespace lanreTor.Views
{
    public partial class POSTransferPage : ContentPage
    {
        /// <summary>
        /// Runs when a unit row is picked. It needs a selected item in lstItemsPOS and a selected
        /// unit in lstItemsUnits, and does nothing if either list has SelectedIndex -1.
        /// </summary>
        void OnUnitItemListSelectedCommand(object sender, EventArgs e)
        {
            try
            {
                if (lstItemsPOS.SelectedIndex == -1)
                    return;

                VisMobileItem objP = (VisMobileItem)lstItemsPOS.SelectedItem;
                if (lstItemsUnits.SelectedIndex == -1)
                    return;
                
                VisMatUnits objUn =(VisMatUnits)lstItemsUnits.SelectedItem;

                // The unit's own price is used only when it is positive. A unit with Prz 0 falls
                // back to the item's base Price, so an item priced 12.5 with a unit Prz of 0 shows
                // 12.5.
                if (objUn.Prz > 0)
                {
                    ItemPrice.Text = objUn.Prz.ToString();
                }
                else
                {
                    ItemPrice.Text = objP.Price.ToString();
                }

                // The conversion factor, unit id and unit name go to the view model, replacing the
                // defaults that LoadItemUnits set from the first unit.
                ItemConversion.Text = objUn.Cu.ToString();
                _viewModel.ConversionData = objUn.Cu;
                _viewModel.UnitIdData = objUn.Uid;
                _viewModel.ItemUnitData = objUn.uANa;



            } catch (Exception ex)
            {
                // DisplayAlert is not awaited here, so the handler returns while the alert is
                // still showing.
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }


        /// <summary>
        /// Fills the unit picker for item Mid. The full unit list is fetched from appService once
        /// and kept in clsCommon.ItemUnitsList, and later calls only filter it. A fetch that
        /// returns an empty list leaves the count at zero, so the next call fetches again.
        /// </summary>
        private async void LoadItemUnits(int Mid)
        {
            try
            {
                if (clsCommon.ItemUnitsList.Count == 0)
                {
                    clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                }

                // Keeps only this item's units, ordered by Ord, so index 0 is the unit with the
                // lowest Ord and becomes the default below.
                clsCommon.ItemUnitsTempList = clsCommon.ItemUnitsList.Where(u => u.Mid == Mid).OrderBy(x=>x.Ord).ToList();

                // The picker is bound to the list stored in clsCommon.ItemUnitsTempList, so other
                // code reading that list sees this item's units.
                lstItemsUnits.ItemsSource = clsCommon.ItemUnitsTempList;
                // When the item has no units, the view model keeps the unit values left from the
                // previous item.
                if (clsCommon.ItemUnitsTempList.Count > 0)
                {
                    _viewModel.lstItemUnitsPOSData = clsCommon.ItemUnitsTempList[0];
                    _viewModel.ConversionData = clsCommon.ItemUnitsTempList[0].Cu;
                    _viewModel.UnitIdData = clsCommon.ItemUnitsTempList[0].Uid;
                    _viewModel.ItemUnitData = clsCommon.ItemUnitsTempList[0].uANa;

                }
                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Live search over item names and code. Empty text restores the full list. Text of one or
        /// two characters leaves the current list untouched, so filtering starts at the third
        /// character.
        /// </summary>
        void OnBarcodePressedCommand(object sender, EventArgs e)
        {
            List<VisMobileItem> itemlisttemp = new List<VisMobileItem>();
            string itmSearch;
            try
            {

                if (string.IsNullOrEmpty(ItemCode.Text))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                    return;
                }

                // With no items cached there is nothing to filter, and the list stays as it is.
                if (clsCommon.ItemList.Count == 0)
                    return;

                // The length is checked before trimming, so "ab " (three characters) passes and is
                // searched as "ab".
                if (ItemCode.Text.Length <= 2)
                    return;

                itmSearch = ItemCode.Text.Trim().ToLower();

                // Text made only of spaces that passed the length check trims to empty, and also
                // restores the full list.
                if (string.IsNullOrEmpty(itmSearch))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                    return;
                }

                // Filtering matches names, or the whole code without regard to case.
                itemlisttemp = clsCommon.ItemList.Where(x => (x.NameOther ?? "").ToLower().Contains(itmSearch) || x.NameEnglish.ToLower().Contains(itmSearch) || itmSearch == x.ItemCode?.ToLower()).ToList();
                lstItemsPOS.ItemsSource = itemlisttemp;

                // Each item in itemlisttemp already passed the same test in the filter above. An
                // empty NameOther falls back to NameEnglish, which the filter also checked. So a
                // non-empty result always selects index 0, and an empty result selects nothing; a
                // search matching two items selects the first.
                for (int i = 0; i < itemlisttemp.Count; i++)
                {
                    var namee = itemlisttemp[i].NameEnglish.ToLower();
                    var namea = string.IsNullOrEmpty(itemlisttemp[i].NameOther) ? namee : itemlisttemp[i].NameOther.ToLower();
                    // The lowered code must match the lowercased search exactly, while the names only
                    // need to contain it. The first hit in list order is selected.
                    if ((itmSearch == itemlisttemp[i].ItemCode?.ToLower()) || (namee.Contains(itmSearch)) || (namea.Contains(itmSearch)))
                    {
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

        /// <summary>
        /// Alternative search that filters on any non-empty text, with no minimum length. Contains
        /// here is case-sensitive and matches codes by substring, unlike the lower-cased,
        /// exact-code match in OnBarcodePressedCommand. Any exception leaves the list as it was.
        /// </summary>
        void OnCommandSearchItems(object sender, EventArgs e)
        {
            try
            {
                string txtStr = ItemCode.Text;
                if (string.IsNullOrEmpty(txtStr))
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                    return;
                }
                lstItemsPOS.ItemsSource = clsCommon.ItemList.Where(x => x.NameEnglish.Contains(txtStr) || (x.NameOther ?? "").Contains(txtStr) || x.ItemCode.Contains(txtStr)).ToList();
            }
            catch (Exception)
            {
            }
        }


        void OnBarcodePressedCommand2(object sender, EventArgs e)
        {
        }

        void OnCommandSearchCustomers(object sender, EventArgs e)
        {
        }





        /// <summary>
        /// Prints a receipt line by line through _blueToothService and ends with a QR code. Totals
        /// come from the page's MyAmount and MyTax fields. The Arabic and English branches print
        /// the same sequence with translated labels.
        /// </summary>
        private async void InvoiceToPrint_En2(string CompanyName, string VATNumber, string MyAddress, string invNumber)
        {
            try
            {
                // A missing SLSPageFooterText preference gives an empty footer, which is skipped
                // below.
                string pfooter = Xamarin.Essentials.Preferences.Get("SLSPageFooterText", "");
                string myText = "";
                double invDis = clsDbase.ToDouble(MyRowDis.Text) + clsDbase.ToDouble(MyDiscount.Text);
                if (lang == "ar")
                {
                    myText = _viewModel.Invoice_Print_Ar_Text(CompanyName, MyAddress, VATNumber, MyAmount.Text, MyTax.Text, invNumber, MyDate.Date, MyTime.Time.ToString(), invDis);
                }
                else
                {
                    myText = _viewModel.Invoice_Print_En_Text(CompanyName, MyAddress, VATNumber, MyAmount.Text, MyTax.Text, invNumber, MyDate.Date, MyTime.Time.ToString(), invDis);
                }

                // The printer is the stored SLSPrinterName, else the first discovered device, else
                // "InnerPrinter". The default argument covers a missing key, and the check below
                // covers a key stored as empty.
                SelectedDevice = Xamarin.Essentials.Preferences.Get("SLSPrinterName", "InnerPrinter");
                if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0))
                {
                    SelectedDevice = clsCommon.DeviceList[0];
                }

                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    SelectedDevice = "InnerPrinter";
                }

                //none inner printer
                if (SelectedDevice == null)
                {
                    await DisplayAlert("Error", "Please select the printer, and try again.", "Ok");
                    return;
                }
                //inner printer
                if (lang == "ar")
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

                    // The title line depends on the customer's tax id. An empty id gives the
                    // simplified title, an id longer than 12 characters gives the full tax title,
                    // and 1 to 12 characters print no title. No selected customer also prints no
                    // title here.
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

                    await _blueToothService.Print(SelectedDevice, "الرقم: " + invNumber + " / " + MyToken.Text, 2, 1, 1);

                    // TimeSpan.ToString gives hh:mm:ss followed by any fractional seconds, so the
                    // first 8 characters keep hours, minutes and seconds; 14:05:09.1230000 becomes
                    // 14:05:09.
                    string xTime = MyTime.Time.ToString().Substring(0, 8);
                    string xDate = MyDate.Date.ToShortDateString() + " " + xTime;

                    await _blueToothService.Print(SelectedDevice, "التاريخ: " + xDate, 2, 1, 1);


                    await _blueToothService.Print(SelectedDevice, myText, 2, 0, 1);

                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 1);
                    }

                    // DateTime.Now records the moment of printing, separate from the invoice date
                    // printed above.
                    string strPrintingDate = System.DateTime.Now.ToString();
                    await _blueToothService.Print(SelectedDevice, "تاريخ الطباعة:" + strPrintingDate, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "الاصدار:" + Xamarin.Essentials.AppInfo.VersionString, 2, 0, 1);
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

                    if (_viewModel.CustomerSelected != null)
                    {
                        if (string.IsNullOrEmpty(_viewModel.CustomerSelected.TaxIdNumber))
                        {
                            await _blueToothService.Print(SelectedDevice, "Simplified vat Return sale invoice", 1, 1, 0);
                        }
                        else if (_viewModel.CustomerSelected.TaxIdNumber.Length > 12)
                        {
                            await _blueToothService.Print(SelectedDevice, "Tax Return sale invoice", 1, 1, 0);
                        }
                    }

                    await _blueToothService.Print(SelectedDevice, "Number: " + invNumber + " / " + MyToken.Text, 0, 1, 0);

                    string xTime = MyTime.Time.ToString().Substring(0, 8);
                    string xDate = MyDate.Date.ToShortDateString() + " " + xTime;
                    await _blueToothService.Print(SelectedDevice, "Date: " + xDate, 0, 1, 0);

                    await _blueToothService.Print(SelectedDevice, myText, 0, 0, 0);

                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 0);
                    }

                    string strPrintingDate = System.DateTime.Now.ToString();
                    await _blueToothService.Print(SelectedDevice, "Printing date:" + strPrintingDate, 2, 0, 1);
                    await _blueToothService.Print(SelectedDevice, "Version:" + Xamarin.Essentials.AppInfo.VersionString, 2, 0, 1);

                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 0);
                }

                //print qr code for inner printer
                string encodedDate = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                string encodedData = _viewModel.GetQRCodeString(encodedDate, MyAmount.Text, MyTax.Text);

                await _blueToothService.PrintQR_Sunmi(SelectedDevice, encodedData);


                myText = myText + System.Environment.NewLine;

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error,2", ex.Message, "Ok");
            }
        }


        /// <summary>
        /// Same receipt layout as InvoiceToPrint_En2, with four differences. Totals are passed in
        /// by the caller, a custom header and footer can be set, a copy number is printed, and the
        /// item lines come from _viewModel.PrintItems.
        /// </summary>
        private async void InvoiceToPrint_En(string CompanyName, string VATNumber, string MyAddress, string invNumber, string invAmount, string invTax, string invDiscount, string invRowDis, int pCnt)
        {
            try
            {
                // A non-empty invPropFooter overrides the SLSPageFooterText preference.
                string pfooter = string.IsNullOrEmpty(invPropFooter)? Xamarin.Essentials.Preferences.Get("SLSPageFooterText", "") : invPropFooter;
                string myText = "";
                double invDis = clsDbase.ToDouble(invRowDis) + clsDbase.ToDouble(invDiscount);

                myText = _viewModel.PrintItems(invAmount, invTax, invDis, clsModule.Sty_Ar);

                SelectedDevice = Xamarin.Essentials.Preferences.Get("SLSPrinterName", "InnerPrinter");
                if (string.IsNullOrEmpty(SelectedDevice) && (clsCommon.DeviceList.Count > 0))
                {
                    SelectedDevice = clsCommon.DeviceList[0];
                }

                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    SelectedDevice = "InnerPrinter";
                }

                //for none inner printer
                if (SelectedDevice == null)
                {
                    await DisplayAlert("Error", "Please select the printer, and try again.", "Ok");
                    return;
                }

                //for inner printer
                if (lang == "ar")
                {
                    // When invPropHeader is set, it replaces the company name, address and VAT
                    // number lines entirely.
                    if (!string.IsNullOrEmpty(invPropHeader))  //for sales return invoice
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
                    // Unlike InvoiceToPrint_En2, having no selected customer still prints the
                    // simplified title. A tax id of 1 to 12 characters prints no title.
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

                    await _blueToothService.Print(SelectedDevice, "الرقم: " + invNumber + " / " + MyToken.Text, 2, 1, 1);

                    string xTime = MyTime.Time.ToString().Substring(0, 8);
                    string xDate = MyDate.Date.ToShortDateString() + " " + xTime;

                    await _blueToothService.Print(SelectedDevice, "التاريخ: " + xDate, 2, 1, 1);

                    // pCnt is the copy number from OnPrintCommand; 0 or less prints no copy line.
                    if (pCnt > 0)
                    {
                        await _blueToothService.Print(SelectedDevice, "نسخة: " + pCnt.ToString(), 1, 1, 1);
                    }


                    await _blueToothService.Print(SelectedDevice, myText, 2, 0, 1);

                    if (!string.IsNullOrEmpty(pfooter))
                    {
                        await _blueToothService.Print(SelectedDevice, pfooter, 1, 1, 1);
                    }

                    await _blueToothService.Print(SelectedDevice, "\n", 2, 0, 1);

                    // ToLongDateString has no time part, so this line shows only the day.
                    string strPrintingDate = System.DateTime.Now.ToLongDateString();
                    await _blueToothService.Print(SelectedDevice, "Printing date :" + strPrintingDate, 2, 0, 1);
                }
                else
                {
                    if (!string.IsNullOrEmpty(invPropHeader))  //for sales return invoice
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

                    string xTime = MyTime.Time.ToString().Substring(0, 8);
                    string xDate = MyDate.Date.ToShortDateString() + " " + xTime;
                    await _blueToothService.Print(SelectedDevice, "Date: " + xDate, 0, 1, 0);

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

                    string strPrintingDate = System.DateTime.Now.ToLongDateString();
                    await _blueToothService.Print(SelectedDevice, "Printing date :" + strPrintingDate, 2, 0, 1);
                }

                //for inner printer
                string encodedDate = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                string encodedData = _viewModel.GetQRCodeString(encodedDate, invAmount, invTax);
                await _blueToothService.PrintQR_Sunmi(SelectedDevice, encodedData);


                myText = myText + System.Environment.NewLine;

            }
            catch (Exception ex)
            {
                await DisplayAlert("Error,2", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// A blocked user gets no print and no message. Otherwise the stored print count for this
        /// invoice (entGetGUID, entGetTp) plus one becomes the copy number, so the first print is
        /// copy 1.
        /// </summary>
        async void OnPrintCommand(object sender, EventArgs e)
        {
            if (clsModule.PropUserBlockNewPrint)
            {
                return;
            }

            int PrintCount = await appService.GetCountInvoicePrint(entGetGUID, entGetTp);
            // Invoice values are read from the page fields at the moment of the tap.
            await PrintCommand(MyNumber.Text,MyAmount.Text, MyTax.Text, MyDiscount.Text, MyRowDis.Text, PrintCount + 1);
        }


        /// <summary>
        /// Returns false when there are no grid lines or an exception occurs, and true once a print
        /// has been started and recorded. posBTN8 is disabled meanwhile and restored from
        /// AllowPrint in finally, on every exit including the early returns.
        /// </summary>
        async Task<bool> PrintCommand(string invNumber, string invAmount, string invTax, string invDiscount, string invRowDis, int pCnt)
        {
            try
            {
                posBTN8.IsEnabled = false;
                // Null and empty lists are checked separately, so Count is never read on null.
                if (_viewModel.UserGridList == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", (lang == "ar") ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return false;
                }

                if (_viewModel.UserGridList.Count <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", (lang == "ar") ? " ?لا يوجد بيانات للطباعة" : "There is no data to print ?", "Ok");
                    return false;
                }

                MyPrintArea.HorizontalOptions = (lang == "en") ? LayoutOptions.StartAndExpand : LayoutOptions.StartAndExpand;
                VisMobileCustomer objC = new VisMobileCustomer();

                string CompanyName = Preferences.Get("SLSCompanyName", "");
                string VATNumber = Preferences.Get("SLSVATNumber", "");
                string MyAddress = Preferences.Get("SLSAddress", "");

                // The bits of this integer mask choose the print path below.
                int InvPrintOptions = (int) Preferences.Get("SLSSettingsOptions", 0) ;



                // encodedData is used only by the web QR path; the Bluetooth methods build their
                // own payload.
                string encodedDate = _viewModel.GetDateString(MyDate.Date.ToShortDateString() + " " + MyTime.Time.ToString());
                string encodedData = _viewModel.GetQRCodeString(encodedDate, MyAmount.Text, MyTax.Text);

                // Bit 5 (value 32) means QR-only web printing and is tested first. A mask of 40
                // (32 + 8) takes this branch and never reaches the Bluetooth one.
                if (Convert.ToBoolean(InvPrintOptions & Convert.ToInt64(Math.Pow(2, 5))))   //Qrcode only 
                {
                    var browser = new Xamarin.Forms.WebView();

                    IWebPrintService printService = Xamarin.Forms.DependencyService.Get<IWebPrintService>();
                    // The QR payload becomes a 220 by 220 image, which HTML_Invoice embeds in the
                    // page that the web view prints.
                    byte[] bytes = printService.ConvertImageStream(encodedData, 220, 220);
                    var MyDocumentText = new HtmlWebViewSource();

                    MyDocumentText  = await HTML_Invoice(bytes);

                    browser.Source = MyDocumentText;

                    printService.Print(browser);

                }
               

                else if (Convert.ToBoolean(InvPrintOptions & Convert.ToInt64(Math.Pow(2, 3))))  //for bluetoth printer
                {
                    // Bit 3 (value 8) selects the Bluetooth receipt. InvoiceToPrint_En is async
                    // void and is not awaited, so the print record below is written while the
                    // receipt may still be printing. Its errors surface in its own alert, not in
                    // this catch.
                    InvoiceToPrint_En(CompanyName, VATNumber, MyAddress, invNumber, invAmount, invTax, invDiscount, invRowDis, pCnt);
                }
                else
                {
                    // Fallback when neither bit is set: one text block is sent to SelectedDevice
                    // as it currently stands, since this path does not read the printer
                    // preference. objC is a new VisMobileCustomer, so the customer name is
                    // whatever that fresh object holds.
                    await _blueToothService.Print(SelectedDevice, _viewModel.Print_Invoice_Data(CompanyName, MyAddress, VATNumber, MyAmount.Text, MyTax.Text, invNumber, MyDate.Date, MyTime.Time.ToString(), lang=="en"? objC.NameEnglish : objC.NameOther), 0, 0, lang=="en"? 0 : 1);
                }

                // Each path that gets here records the print, which raises the count that the next
                // OnPrintCommand turns into the copy number.
                await appService.AddInvoicePrint(entGetGUID, entGetTp);

                return true;



            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Ok");
                return false;
            }
            finally
            {
                posBTN8.IsEnabled = AllowPrint;
            }
        }

        /// <summary>
        /// Loads header and footer text, images, options and column titles into the page fields
        /// used by the HTML helpers below. A null result or any exception leaves the previous
        /// values in place.
        /// </summary>
        private async void ReadReportData()
        {
            try
            {
                VisMobileReportData reportData = await clsCommon.GetReportDataAsync();
                if (reportData != null)
                {
                    base64Header = reportData.HeaderImage;
                    HeaderLeft = reportData.HeaderLeft;
                    HeaderCenter = reportData.HeaderCenter;
                    HeaderRight = reportData.HeaderRight;
                    base64Footer = reportData.FooterImage;
                    FooterLeft = reportData.FooterLeft;
                    FooterCenter = reportData.FooterCenter;
                    FooterRight = reportData.FooterRight;
                    rptOpt = reportData.ReportOptions;
                    colsTitle = reportData.ColumnsTitle;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With headerImage true, the header is a single full-width image from base64Header. With
        /// false, it is a two-column table whose left and right cells come from HeaderLeft and
        /// HeaderRight split on '~'.
        /// </summary>
        private string GetReportHeader(bool headerImage)
        {
            string strHtml = "";
            if (headerImage)
            {
                strHtml += "<div>" + System.Environment.NewLine;
                strHtml += "<img src='" + base64Header + "' style='max-width: 100%;' alt = 'Header' /> " + System.Environment.NewLine;
                strHtml += "</div>" + System.Environment.NewLine;
            }
            else
            {
                string[] leftLines = HeaderLeft.Split('~', StringSplitOptions.None);
                string[] rightLines = HeaderRight.Split('~', StringSplitOptions.None);
                // The row count is one less than the longer split, so text after the last '~' is
                // not shown. Left "A~B~" and right "X~" give rows (A, X) and (B, empty).
                int rowCount = leftLines.Length - 1;
                if (rightLines.Length - 1 > rowCount)
                {
                    rowCount = rightLines.Length - 1;
                }

                strHtml += "<table style='width:100%; '>" + System.Environment.NewLine;
                for (int i = 0; i < rowCount; i++)
                {
                    // These guards give empty cells when one side has fewer segments than the
                    // other.
                    string leftText = i < leftLines.Length ? leftLines[i] : "";
                    string rightText = i < rightLines.Length ? rightLines[i] : "";
                    strHtml += "<tr style='width:100%'>" + System.Environment.NewLine;
                    strHtml += "<td style='width:50%; text-align: left;'>" + leftText + "</td>" + System.Environment.NewLine;
                    strHtml += "<td style='width:50%; text-align: right;'>" + rightText + "</td>" + System.Environment.NewLine;
                    strHtml += "</tr>" + System.Environment.NewLine;
                }
                strHtml += "</table>" + System.Environment.NewLine;
            }

            // strHtml is never empty at this point, so the break after the header is always added.
            if (!string.IsNullOrEmpty(strHtml))
            {
                strHtml += "<br>" + System.Environment.NewLine;
            }
            return strHtml;
        }

        /// <summary>
        /// Builds number, date and optional customer rows. They are right-aligned for Arabic and
        /// left-aligned otherwise, with labels in the matching language.
        /// </summary>
        private string GetPageHeader()
        {
            string strHtml = "";
            string xTime = MyTime.Time.ToString().Substring(0, 8);
            string xDate = MyDate.Date.ToShortDateString() + " " + xTime;
            string textAlign = clsCommon.IsArabic ? "text-align:right;" : "text-align:left;";
            VisMobileCustomer objC = new VisMobileCustomer();

            strHtml += "<table style='width:100%; '>" + System.Environment.NewLine;

            strHtml += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>الرقم :" + MyNumber.Text + "</td>" + System.Environment.NewLine;
            }
            else
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>Number :" + MyNumber.Text + "</td>" + System.Environment.NewLine;
            }
            strHtml += "</tr>" + System.Environment.NewLine;

            strHtml += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>التاريخ :" + xDate + "</td>" + System.Environment.NewLine;
            }
            else
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>Date :" + xDate + "</td>" + System.Environment.NewLine;
            }
            strHtml += "</tr>" + System.Environment.NewLine;

            // The customer row appears only when objC has a nonzero Id. objC is created fresh in
            // this method, not read from the view model.
            if (objC != null && objC.Id != 0)
            {
                strHtml += "<tr style='width:100%'>" + System.Environment.NewLine;
                if (clsCommon.IsArabic)
                {
                    strHtml += "<td style='width:100%; " + textAlign + "'>العميل :" + objC.NameOther + "</td>" + System.Environment.NewLine;
                }
                else
                {
                    strHtml += "<td style='width:100%; " + textAlign + "'>Customer :" + objC.NameEnglish + "</td>" + System.Environment.NewLine;
                }
                strHtml += "</tr>" + System.Environment.NewLine;
            }

            strHtml += "</table>" + System.Environment.NewLine;

            if (!string.IsNullOrEmpty(strHtml))
            {
                strHtml += "<br>" + System.Environment.NewLine;
            }
            return strHtml;
        }

        /// <summary>
        /// Image mode mirrors GetReportHeader, using base64Footer. Text mode uses one centered
        /// column from a single source: of FooterLeft, FooterCenter and FooterRight, the last
        /// non-null one wins, so a set FooterRight hides the other two.
        /// </summary>
        private string GetReportFooter(bool footerImage)
        {
            string strHtml = "";
            if (footerImage)
            {
                strHtml += "<div>" + System.Environment.NewLine;
                strHtml += "<img src='" + base64Footer + "' style='max-width: 100%;' alt = 'Header' /> " + System.Environment.NewLine;
                strHtml += "</div>" + System.Environment.NewLine;
            }
            else
            {
                string[] footerLines = null;
                if (FooterLeft != null)
                {
                    footerLines = FooterLeft.Split('~', StringSplitOptions.None);
                }
                if (FooterCenter != null)
                {
                    footerLines = FooterCenter.Split('~', StringSplitOptions.None);
                }
                if (FooterRight != null)
                {
                    footerLines = FooterRight.Split('~', StringSplitOptions.None);
                }

                int rowCount = 0;
                if (footerLines != null)
                {
                    // As in the header, the segment after the last '~' is dropped, so "Thanks~See
                    // you~" gives two rows.
                    rowCount = footerLines.Length - 1;
                    strHtml += "<table style='width:100%; '>" + System.Environment.NewLine;
                    for (int i = 0; i < rowCount; i++)
                    {
                        strHtml += "<tr style='width:100%'>" + System.Environment.NewLine;
                        strHtml += "<td style='width:100%; text-align: center;'>" + footerLines[i] + "</td>" + System.Environment.NewLine;
                        strHtml += "</tr>" + System.Environment.NewLine;
                    }
                }
                strHtml += "</table>" + System.Environment.NewLine;
            }
            return strHtml;
        }

        /// <summary>
        /// Builds the totals block from the view model, formatted with "n2" (two decimals with
        /// culture group separators). Sub Total is ItemsSummary, Total is ItemsSummary plus
        /// ItemsTax, and the last row is the tax alone. With 1000 and 150, an English culture gives
        /// Sub Total 1,000.00, Total 1,150.00 and TAX 150.00.
        /// </summary>
        private string GetPageFooter()
        {
            string strHtml = "";
            string textAlign = clsCommon.IsArabic ? "text-align:right;" : "text-align:left;";

            strHtml += "<table style='width:100%; '>" + System.Environment.NewLine;

            strHtml += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>مجموع جزئي(ريال) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            else
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>Sub Total(SR) = " + _viewModel.ItemsSummary.ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            strHtml += "</tr>" + System.Environment.NewLine;

            strHtml += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>الاجمالي(ريال) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            else
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>Total(SR) = " + (_viewModel.ItemsSummary + _viewModel.ItemsTax).ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            strHtml += "</tr>" + System.Environment.NewLine;

            strHtml += "<tr style='width:100%'>" + System.Environment.NewLine;
            if (clsCommon.IsArabic)
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>الضريبة(ريال) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            else
            {
                strHtml += "<td style='width:100%; " + textAlign + "'>TAX(SR) = " + _viewModel.ItemsTax.ToString("n2") + "</td>" + System.Environment.NewLine;
            }
            strHtml += "</tr>" + System.Environment.NewLine;

            strHtml += "</table>" + System.Environment.NewLine;
            return strHtml;
        }

    }
}

/*
 * Builds the text and QR payloads for a sale invoice from the item lines in UserGridList.
 * GetQRCodeString packs the seller name and VAT number from preferences, together with the date,
 * total and tax, into tag-length-value hex through GetHexData and GetHexValue, then converts that
 * hex to bytes and Base64. Print_Invoice_Data, Invoice_Print_En_Text, Invoice_Print_Ar_Text and
 * PrintItems each walk UserGridList to lay out item rows and then append totals that the caller
 * passes in as strings. UserGridList must therefore be assigned before any of them runs. The
 * culture language read in the constructor chooses between Arabic and English wording and layout.
 */
using Xamarin.Forms;
using lanreTor.Views;
using lanreTor.Models;
using lanreTor.ServicesDB;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using lanreTor.Services;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;
using zxing = ZXing.Net.Mobile.Forms;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Globalization;

namespace lanreTor.ViewModels
{
    public class DailyPageModel : BaseViewModel
    {
        protected readonly IDatabase database;
        private IMainService appService;

        private bool _reportVisible1 = false;
        private bool _reportVisible2 = false;
        private bool _invoicePrintAreaVisible = false;

        private ObservableCollection<VisMatMoves> _userGridList;
        /// <summary>
        /// Two-letter code of the current culture, set in the constructor. GetInvRowsData reads it
        /// to pick Arabic or English column headers.
        /// </summary>
        private string lang = "en";
        /// <summary>
        /// True when the culture language is "ar". Print_Invoice_Data takes its wording and widths
        /// from this flag.
        /// </summary>
        public bool IsArab { get; set; }
        /// <summary>
        /// Visibility flags for the two report sections. ShowReportPart always leaves exactly one
        /// of them true.
        /// </summary>
        public bool reportVisible1 { get { return _reportVisible1; } set { _reportVisible1 = value; OnPropertyChanged("reportVisible1"); } }
        public bool reportVisible2 { get { return _reportVisible2; } set { _reportVisible2 = value; OnPropertyChanged("reportVisible2"); } }

        public bool InvoicePrintAreaVisible { get { return _invoicePrintAreaVisible; } set { _invoicePrintAreaVisible = value; OnPropertyChanged("InvoicePrintAreaVisible"); } }

        /// <summary>
        /// Invoice lines read by every print method. Each method indexes or enumerates it directly,
        /// so it must hold a list before any of them is called.
        /// </summary>
        public ObservableCollection<VisMatMoves> UserGridList { get => _userGridList; set { _userGridList = value; OnPropertyChanged("UserGridList"); } }

        private string _qrBarcode;

        public string QrBarcode { get => _qrBarcode; set { _qrBarcode = value; OnPropertyChanged("QrBarcode"); } }

        public DailyPageModel()
        {
            appService = DependencyService.Get<MainService>();
            database = DependencyService.Get<IDatabase>();

            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            IsArab = (lang == "ar") ? true : false;

            try
            {
                lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                IsArab = (lang == "ar") ? true : false;

                appService = DependencyService.Get<IMainService>();
            }
            catch (Exception ex)
            {
                // A failure during setup is shown to the user as an alert and is not rethrown, so
                // construction still completes.
                Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Ok");
            }
            // The print area starts hidden.
            InvoicePrintAreaVisible = false;
        }


        /// <summary>
        /// Fetches the shared account list through the main service only when the list is missing
        /// or empty, so later calls reuse the cached list. It then sets each account's FullName to
        /// the Arabic or English name, according to clsCommon.IsArabic. Because the method is async
        /// void, callers cannot await it or catch its exceptions.
        /// </summary>
        private async void LoadAllLists()
        {
            if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
            {
                clsCommon.AccountsList = await appService.LoadAccountsList();
            }
            // When the service returns an empty list the loop is skipped, and no names are set.
            if (clsCommon.AccountsList.Count > 0)
            {
                foreach (var item in clsCommon.AccountsList)
                {
                    item.FullName = (clsCommon.IsArabic) ? item.ANa : item.ENa;
                }
            }
        }
        /// <summary>
        /// Part 2 shows the second section. Any other value, such as 1 or 0, shows the first. The
        /// other flag is cleared before the shown one is set.
        /// </summary>
        internal void ShowReportPart(int part)
        {
            if (part == 2)
            {
                reportVisible1 = false;
                reportVisible2 = true;
            }
            else
            {
                reportVisible2 = false;
                reportVisible1 = true;
            }
        }

        /// <summary>
        /// Returns the Base64 QR payload for an invoice. Company name and VAT number come from
        /// saved preferences and are empty when unset. Thousands commas are stripped from the
        /// totals, so "1,150.00" becomes "1150.00". The date is encoded exactly as the caller
        /// passes it.
        /// </summary>
        public string GetQRCodeString(string QrDate, string QrNetTotal, string QrTaxTotal)
        {

            string tl = "";
            string zatInvoice = "";
            string QrCompanyName = Preferences.Get("SLSCompanyName", "");
            string QrVatNumber = Preferences.Get("SLSVATNumber", "");
            QrNetTotal = QrNetTotal.Replace(",", "");
            QrTaxTotal = QrTaxTotal.Replace(",", "");

            GetDateString(QrDate);
            zatInvoice = QrCompanyName + " " + Environment.NewLine;
            zatInvoice = zatInvoice + QrVatNumber + " " + Environment.NewLine;
            zatInvoice = zatInvoice + QrDate + " " + Environment.NewLine;
            zatInvoice = zatInvoice + QrNetTotal + " " + Environment.NewLine;
            zatInvoice = zatInvoice + QrTaxTotal + " " + Environment.NewLine;


            // Tags 1 to 5 are written in this order: company, VAT number, date, total, tax.
            tl = GetHexData(QrCompanyName, QrVatNumber, QrDate, QrNetTotal, QrTaxTotal);

            return convertHexToBase64String(tl);
        }

        /// <summary>
        /// Reformats a parseable date string as yyyy-MM-ddTHH:mm:ss followed by a lowercase z. A
        /// parsed time of exactly midnight is treated as "no time given", and the current clock
        /// time is used instead, so a date-only input gets the hour, minute and second of the
        /// moment of the call.
        /// </summary>
        public string GetDateString(string invDate)
        {
            try
            {
                var invY = Convert.ToDateTime(invDate).ToString("yyyy");
                var invM = Convert.ToDateTime(invDate).ToString("MM");
                var invD = Convert.ToDateTime(invDate).ToString("dd");

                string invH;
                string invMin;
                string invS;
                if (Convert.ToDateTime(invDate).TimeOfDay.TotalSeconds == 0)
                {
                    invH = DateTime.Now.ToString("HH");
                    invMin = DateTime.Now.ToString("mm");
                    invS = DateTime.Now.ToString("ss");
                }
                else
                {
                    invH = Convert.ToDateTime(invDate).ToString("HH");
                    invMin = Convert.ToDateTime(invDate).ToString("mm");
                    invS = Convert.ToDateTime(invDate).ToString("ss");
                }
                return invY + '-' + invM + '-' + invD + 'T' + invH + ':' + invMin + ':' + invS + 'z';
            }
            catch (Exception)
            {
                // If parsing fails, the current time is used but without zero padding, so 9 a.m.
                // yields an hour of "9" rather than "09".
                return (DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + "T" + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + "z");
            }
        }
        /// <summary>
        /// Concatenates five tag-length-value fields as uppercase hex. Commas are stripped from the
        /// totals again, so the result is the same whether or not the caller already removed them.
        /// If building any field throws, for example on a null string, the fields built up to that
        /// point are returned.
        /// </summary>
        private string GetHexData(string qrTxtCompany, string qrTxtVatNumber, string qrDate, string qrTotal, string qrTaxTot)
        {
            string t = "";
            try
            {
                qrTotal = qrTotal.Replace(",", "");
                qrTaxTot = qrTaxTot.Replace(",", "");

                t = GetHexValue(1, qrTxtCompany.Length, qrTxtCompany);
                t = t + GetHexValue(2, qrTxtVatNumber.Length, qrTxtVatNumber);
                t = t + GetHexValue(3, qrDate.Length, qrDate);
                t = t + GetHexValue(4, qrTotal.Length, qrTotal);
                t = t + GetHexValue(5, qrTaxTot.Length, qrTaxTot);
                return t;
            }
            catch (Exception)
            {
                return t;
            }
        }
        /// <summary>
        /// Encodes one field as a tag byte, a length byte and the value bytes, each as two-digit
        /// hex. For tags other than 1, each character's code becomes X2 hex and the length is the
        /// character count. For example, tag 4 with "115.00" gives "0406" followed by
        /// "3131352E3030".
        /// </summary>
        private string GetHexValue(int t, int l, string data)
        {
            string strg1 = "";
            string strg2 = "";
            string strg3 = "";
            // Pads to two digits, so tag 1 becomes "01". A value of 256 or more yields three or
            // more digits and is neither padded nor capped.
            strg1 = t.ToString("X");
            if (strg1.Length < 2)
            {
                strg1 = "0" + strg1;
            }

            strg2 = data.Length.ToString("X");
            if (strg2.Length < 2)
            {
                strg2 = "0" + strg2;
            }

            // A character above U+00FF produces four hex digits here, for example U+0639 gives
            // "0639".
            strg3 = string.Join("", data.Select(c => $"{Convert.ToInt32(c):X2}"));

            // Tag 1 is re-encoded as UTF-8 bytes, and its length becomes the byte count rather
            // than the character count. A two-byte Arabic letter therefore adds 2 to the length.
            if (t == 1)
            {
                byte[] encodedBytes = System.Text.Encoding.UTF8.GetBytes(data);
                strg3 = Byte2String(encodedBytes);
                strg2 = encodedBytes.Length.ToString("X");
                if (strg2.Length < 2)
                {
                    strg2 = "0" + strg2;
                }
            }

            strg3 = strg1 + strg2 + strg3;

            return strg3;
        }
        /// <summary>
        /// Writes two uppercase hex digits per byte, in order. An empty array gives an empty
        /// string.
        /// </summary>
        private string Byte2String(byte[] bytes)
        {
            string result = string.Empty;
            for (var i = 0; i < bytes.Length; i++)
            {
                result += bytes[i].ToString("X2");
            }
            return result;
        }
        /// <summary>
        /// Removes any "0x" markers, parses each pair of hex digits into one byte, and
        /// Base64-encodes the bytes. For example, "0406" becomes bytes 04 06 and then "BAY=". With
        /// an odd digit count, the last lone digit is dropped. A pair that fails to parse leaves a
        /// zero byte in its slot.
        /// </summary>
        private string convertHexToBase64String(string hexString)
        {
            hexString = hexString.Replace("0x", "");
            byte[] dataGroupIds = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i += 2)
            {
                try
                {
                    dataGroupIds[i / 2] = Convert.ToByte(Convert.ToInt32(hexString.Substring(i, 2), 16));
                }
                catch (Exception)
                {

                }
            }
            return Convert.ToBase64String(dataGroupIds);
        }

        /// <summary>
        /// Lays out a receipt: a title, the optional company, the number, the current date and
        /// time, the optional VAT number and customer, then one row per item and the totals. The
        /// sub total is amount minus tax, so amount "115" and tax "15" give 100.00. Any exception,
        /// such as a non-numeric amount, returns an empty string.
        /// </summary>
        public string Print_Invoice_Data(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, string _cust)
        {
            try
            {
                string lang = IsArab ? "ar" : "en";
                List<string> invList = new List<string>();

                double subTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string PadStart = "";
                string line = "=";
                int alignLen = 25;
                string data = "";

                // English uses a rule width of 45 and Arabic a width of 28. Both indent every line
                // by ten spaces.
                if (lang == "en")
                {
                    PadStart = PadStart.PadRight(10, ' ');
                    alignLen = 45;
                }
                else
                {
                    PadStart = PadStart.PadRight(10, ' ');
                    alignLen = 28;
                }


                data = data + Environment.NewLine;
                data = data + PadStart + ((lang == "en") ? "Sale Invoice" : "فاتورة مبيع") + Environment.NewLine;
                if (!string.IsNullOrEmpty(CompanyName))
                {
                    data = data + PadStart + CompanyName + Environment.NewLine;
                }
                data = data + PadStart + ((lang == "en") ? "Number: " : "الرقم: ") + MyNumber + Environment.NewLine;
                data = data + PadStart + ((lang == "en") ? "Date: " : "التاريخ: ") + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + Environment.NewLine;
                if (!string.IsNullOrEmpty(VATNumber))
                {
                    data = data + PadStart + ((lang == "en") ? "VAT Number: " : "الرقم الضريبي: ") + VATNumber + Environment.NewLine;

                }
                if (!string.IsNullOrEmpty(_cust))
                {
                    data = data + PadStart + ((lang == "en") ? "Customer: " : "العميل: ") + _cust + Environment.NewLine;
                }

                // The rule after the heading is alignLen minus 6 characters long: 39 for English
                // and 22 for Arabic.
                data = data + PadStart + ((lang == "en") ? "Items " : "الاصناف: ") + line.PadRight(alignLen - 6, '=') + Environment.NewLine;
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    string col1Item = (UserGridList[i].GetItemName.Length > 15) ? UserGridList[i].GetItemName.PadLeft(15) : UserGridList[i].GetItemName;
                    string col2Unit = (UserGridList[i].UnitName.Length > 5) ? UserGridList[i].UnitName.PadLeft(5) : UserGridList[i].UnitName;
                    string col3Qty = UserGridList[i].GetQuant.ToString();
                    // Price and net are shown with one decimal, using the current culture's group
                    // separators.
                    string col4Price = UserGridList[i].GetPrice.ToString("n1");
                    string col5Net = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n1");
                    // Fixed-width, left-aligned columns: name 18, unit 6, quantity 3, price 6, net
                    // 7. Any longer value pushes the later columns to the right.
                    invList.Add(String.Format("{0, -18} {1, -6} {2, -3} {3, -6} {4, -7}", col1Item, col2Unit, col3Qty, col4Price, col5Net));
                }

                foreach (var item in invList)
                {
                    data = data + PadStart + item + Environment.NewLine;
                }

                // The closing rule is the full alignLen wide.
                data = data + PadStart + line.PadRight(alignLen, '=') + Environment.NewLine;

                data = data + PadStart + ((lang == "en") ? "Sub Total: " : "الاجمالي: ") + subTot.ToString("n2") + Environment.NewLine;
                data = data + PadStart + ((lang == "en") ? "Tax: " : "الضريبة: ") + MyTax + Environment.NewLine;
                data = data + PadStart + ((lang == "en") ? "Total: " : "الصافي: ") + MyAmount + Environment.NewLine;

                data = data + Environment.NewLine;
                data = data + Environment.NewLine;

                return data;

            }
            catch (Exception)
            {

            }

            return "";
        }



        /// <summary>
        /// Produces the English receipt body. It writes a heading, then the item table from
        /// GetInvRowsData, then the sub total (amount minus tax), the tax, a discount line only
        /// when MyDis is above zero, and the total. It ends with a count line giving the sum of all
        /// quantities. If MyAmount or MyTax do not parse, an alert is shown and an empty string is
        /// returned.
        /// </summary>
        public string Invoice_Print_En_Text(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {
            double subTot = 0;
            double qty = 0;
            try
            {
                subTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                if (string.IsNullOrEmpty(MyTime))
                {
                    MyTime = DateTime.Now.ToShortTimeString();
                }
                else
                {
                    if (MyTime.Length > 8)
                        MyTime.Substring(0, 8);
                }

                string data = "";
                data = data + "\n";
                data = data + "Items\n";
                data = data + "==============================\n";


                StringBuilder sb = new StringBuilder();
                string headerRow = "Qty".PadRight(15) + "Prz".PadRight(10) + "Tot".PadRight(8);
                sb.AppendLine(headerRow);

                // This loop accumulates qty, which becomes the final count line. For example,
                // quantities 2 and 1.5 print 3.50.
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    string Barcode = (UserGridList[i].GetItemName);
                    sb.AppendLine(Barcode);
                    string locNetTotal = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n2");
                    string locUnit_price = UserGridList[i].GetPrice.ToString("n2");

                    string dataRow = UserGridList[i].GetQuant.ToString("n2").PadRight(12) + locUnit_price.PadRight(14) + locNetTotal.PadRight(10);
                    sb.AppendLine(dataRow);
                    sb.AppendLine("------------------------------");
                    qty = qty + UserGridList[i].GetQuant;
                }
                data = data + GetInvRowsData();
                data = data + "Sub Total: (RS) " + subTot.ToString("n2") + Environment.NewLine;
                data = data + "Tax: (15%)  " + MyTax + Environment.NewLine;
                if (clsDbase.ToDouble(MyDis) > 0.00)
                {
                    data = data + "Discount:   " + MyDis.ToString("n2") + Environment.NewLine;
                }
                data = data + "Total: (RS) " + MyAmount + Environment.NewLine;
                data = data + "==============================\n";

                data = data + "العدد =" + qty.ToString("n2") + "\n";
                return data;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                // Swaps server and credential text in the error message for neutral words before
                // it is shown to the user.
                msg = msg.Replace(@"203.0.113.10,1803", @"Server 3")
                    .Replace(@"<db-user>", "User")
                    .Replace(@"<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", msg, "Ok");
            }


            return "";

        }

        public string Invoice_Print_Ar_Text(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {
            double subTot = 0;
            double qty = 0;
            try
            {
                // MyAmount and MyTax must still parse as numbers: otherwise this throws and the
                // method returns an empty string after an alert.
                subTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);

                if (string.IsNullOrEmpty(MyTime))
                {
                    MyTime = DateTime.Now.ToShortTimeString();
                }
                else
                {
                    if (MyTime.Length > 8)
                        MyTime.Substring(0, 8);
                }


                string data = "";
                data = data + "\n";
                data = data + "الاصناف\n";
                data = data + "==============================\n";
                StringBuilder sb = new StringBuilder();

                string headerRow = "كمية".PadLeft(2) + "سعر".PadLeft(10) + "مجموع".PadLeft(12);
                sb.AppendLine(headerRow);
                // Resets subTot, so the amount-minus-tax value computed above is replaced by the
                // item sum accumulated in the loop.
                subTot = 0;
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    string Barocode = (UserGridList[i].GetItemName);
                    sb.AppendLine(Barocode);


                    string locNetTotal = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n2");
                    string locUnit_price = UserGridList[i].GetPrice.ToString("n2");
                    string locQty = UserGridList[i].GetQuant.ToString("n2");
                    string dataRow = locNetTotal.PadLeft(1) + locUnit_price.PadLeft(10) + locQty.PadLeft(12);
                    sb.AppendLine(dataRow);
                    sb.AppendLine("------------------------------");

                    qty = qty + UserGridList[i].GetQuant;
                    subTot = subTot + (UserGridList[i].GetQuant * UserGridList[i].GetPrice);
                }
                data = data + GetInvRowsData();
                data = data + "مجموع جزئي: (ريال) " + subTot.ToString("n2") + Environment.NewLine;
                if (clsDbase.ToDouble(MyTax) > 0.00)
                {
                    data = data + "الضريبة: (15%)  " + MyTax + Environment.NewLine;
                }
                if (clsDbase.ToDouble(MyDis) > 0.00)
                {
                    data = data + "الخصم:   " + MyDis.ToString("n2") + Environment.NewLine;
                }
                data = data + "الاجمالي: (ريال) " + MyAmount + Environment.NewLine;
                data = data + "==============================\n";

                data = data + "العدد =" + qty.ToString("n2") + "\n";
                return data;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                // Masks server and credential text in the error message, as the English variant
                // does.
                msg = msg.Replace(@"203.0.113.10,1803", @"Server 3")
                    .Replace(@"<db-user>", "User")
                    .Replace(@"<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", msg, "Ok");
            }


            return "";

        }

        /// <summary>
        /// Returns the value unchanged when it has at most maxLength characters. Longer values are
        /// cut to maxLength - 1 characters plus an ellipsis, so the result is exactly maxLength
        /// long; for example, 30 characters with a maximum of 26 give 25 characters plus "…". A
        /// null value throws.
        /// </summary>
        private string Truncate(string value, int maxLength)
        {
            if (value.Length <= maxLength)
            {
                return value;
            }
            else
            {
                return value.Substring(0, maxLength - 1) + "…";
            }


        }

        /// <summary>
        /// Builds the item table. The header follows lang and is followed by a dash rule. Each item
        /// row holds the name, truncated to 26 characters and left-aligned in 26, then quantity and
        /// price with one decimal, right-aligned in widths 6 and 8.
        /// </summary>
        private string GetInvRowsData()
        {
            var sb = new StringBuilder();

            int desc = 26;
            if (lang == "ar")
            {
                sb.AppendLine(string.Format("{0,-26}{1,6}{2,8}", "الصنف", "كمية", "سعر"));

            }
            else
            {
                sb.AppendLine(string.Format("{0,-26}{1,6}{2,8}", "Name", "Qty", "Prz"));
            }
            sb.AppendLine("------------------------------");

            for (int i = 0; i < UserGridList.Count; i++)
            {

                // The price is passed in as already-formatted text, so it prints with one decimal
                // and no currency symbol.
                sb.AppendLine(string.Format("{0,-26}{1,6}{2,8:C}", Truncate(UserGridList[i].GetItemName, desc), (UserGridList[i].GetQuant).ToString("0.0"), (UserGridList[i].GetPrice).ToString("0.0")));

            }
            sb.AppendLine("------------------------------");
            return sb.ToString();
        }

        /// <summary>
        /// Receipt variant that writes one block per item. Each block holds the name (with its
        /// discount percent in brackets when above zero), the quantity with its unit, the price and
        /// the line total. Blocks are separated by dotted lines, with none after the last item.
        /// Totals follow in the chosen language. An error is written to debug output and the method
        /// returns an empty string.
        /// </summary>
        public string PrintItems(string MyAmount, string MyTax, double MyDis, bool isRightToLeft = false)
        {
            double subTot = 0;
            double qty = 0;

            try
            {
                subTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);

                string data = "";
                string _dollor = "RS";
                if (isRightToLeft)
                {
                    data = string.Format("{0,-30}\n", "الاصناف - الخصومات");
                    _dollor = "ريال";
                }
                else
                {
                    data = string.Format("{0,-1}\n", "Items - discount");
                    _dollor = "RS";
                }
                data = data + "================================\n";

                int _id = 0;
                foreach (VisMatMoves item in UserGridList)
                {
                    string itemNamee = "";

                    string _unit = "";
                    if (clsCommon.ItemList.Count > 0)
                    {
                        // The first catalogue item whose Id equals the line's GetMID supplies the
                        // name in the chosen language. With no match, itemNamee stays empty and
                        // the line's own ItemName is used.
                        VisMobileItem _item = clsCommon.ItemList.Where(x => x.Id == item.GetMID).FirstOrDefault();
                        if (_item != null)
                        {
                            itemNamee = (isRightToLeft) ? _item.NameOther : _item.NameEnglish;
                        }
                    }
                    string _itemName = (string.IsNullOrEmpty(itemNamee)) ? item.ItemName : itemNamee;

                    // The unit prefers the chosen language's name and falls back to the other
                    // language's name when that is empty.
                    if (isRightToLeft)
                    {
                        if (!string.IsNullOrEmpty(item.GetUANa))
                        {
                            _unit = item.GetUANa;
                        }
                        else
                        {
                            _unit = item.GetUENa;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.GetUENa))
                        {
                            _unit = item.GetUENa;
                        }
                        else
                        {
                            _unit = item.GetUANa;
                        }
                    }

                    // When no catalogue name was found, the line's own UnitName replaces the unit
                    // chosen above.
                    if (string.IsNullOrEmpty(itemNamee))
                    {
                        _unit = item.UnitName;
                    }

                    if (item.GetDis > 0)
                    {
                        // For example, a discount of 10 appends " [10%]" to the name.
                        _itemName = _itemName + string.Format(" [{0}%]", item.GetDis);
                    }
                    data = data + _itemName + "\n";

                    string _qty = ((isRightToLeft) ? "الكمية =" : "Quantity =") + "  " + item.GetQuant.ToString("0.00") + " [" + _unit + "] ";
                    data = data + _qty + "\n";

                    string _price = ((isRightToLeft) ? "السعر =" : "Price =") + "  " + item.GetPrice.ToString("0.00") + " [" + _dollor + "]";
                    data = data + _price + "\n";

                    string _total = ((isRightToLeft) ? "الاجمالي =" : "Total =") + "  " + (item.GetQuant * item.GetPrice).ToString("0.00") + " [" + _dollor + "]";
                    data = data + _total + "\n";

                    // The separator goes only between items. _id tracks the foreach position, so
                    // the last item (index Count - 1) gets none.
                    if (_id < UserGridList.Count - 1)
                    {
                        data = data + "................................\n";
                    }
                    // UserGridList[_id] is the same line as item, because _id advances once per
                    // iteration.
                    qty = qty + UserGridList[_id].GetQuant;
                    _id++;
                }

                data = data + "================================\n";

                if (!isRightToLeft)
                {
                    // The sub total here is amount minus tax, formatted with two decimals and no
                    // group separators.
                    data = data + "Sub Total: (RS) " + subTot.ToString("0.00") + Environment.NewLine;
                    data = data + "Tax: (15%)  " + MyTax + Environment.NewLine;
                    if (clsDbase.ToDouble(MyDis) > 0.00)
                    {
                        data = data + "Discount:   " + MyDis.ToString("0.00") + Environment.NewLine;
                    }
                    data = data + "Total: (RS) " + MyAmount + Environment.NewLine;

                    data = data + "Count =" + qty.ToString("0.00") + "\n";
                }
                else
                {
                    data = data + "مجموع جزئي: (ريال) " + subTot.ToString("0.00") + Environment.NewLine;

                    // The Arabic block omits the tax line when the tax is zero, while the English
                    // block always prints it.
                    if (clsDbase.ToDouble(MyTax) > 0.00)
                    {
                        data = data + "الضريبة: (15%)  " + MyTax + Environment.NewLine;
                    }
                    if (clsDbase.ToDouble(MyDis) > 0.00)
                    {
                        data = data + "الخصم:   " + MyDis.ToString("0.00") + Environment.NewLine;
                    }
                    data = data + "الاجمالي: (ريال) " + MyAmount + Environment.NewLine;

                    data = data + "العدد =" + qty.ToString("0.00") + "\n";
                }
                return data;
            }
            catch (Exception ex)
            {
                Debug.Print(ex.Message);
            }


            return "";

        }
    }
}

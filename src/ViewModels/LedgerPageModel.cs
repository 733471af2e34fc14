/*
 * Backs a ledger and invoice screen: it holds the lines to print in UserGridList, toggles which of
 * two report sections is visible, and turns those lines plus caller-supplied totals into
 * plain-text receipts in English or Arabic. The language comes from the current culture in the
 * constructor, or from a parameter in PrintItems. GetQRCodeString builds a Base64 payload by
 * passing tag-length-value hex fields from GetHexData and GetHexValue into
 * convertHexToBase64String. UserGridList must be set before printing, and the public print methods
 * return an empty string on any exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using lanreTor.Services;
using lanreTor.ServicesDB;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor.ViewModels
{
    public class LedgerPageModel : BaseViewModel
    {
        protected IDatabase database;

        /// <summary>
        /// Used by LoadAllLists to fetch the account list when the shared cache is empty.
        /// </summary>
        MainService appService;

        bool _reportVisible1;
        bool _reportVisible2;
        ObservableCollection<VisMatMoves> _userGridList;
        string _qrBarcode;

        /// <summary>
        /// True when the current culture's two-letter language is "ar"; Print_Invoice_Data takes
        /// its labels and divider width from it.
        /// </summary>
        public bool IsArab { set; get; }
        /// <summary>
        /// The string passed to OnPropertyChanged must match the property name exactly for bindings
        /// to refresh, so renaming any of these properties means updating that string too.
        /// </summary>
        public bool reportVisible1
        {
            set
            {
                _reportVisible1 = value;
                OnPropertyChanged("reportVisible1");
            }
            get
            {
                return _reportVisible1;
            }
        }
        public bool reportVisible2
        {
            set
            {
                _reportVisible2 = value;
                OnPropertyChanged("reportVisible2");
            }
            get
            {
                return _reportVisible2;
            }
        }
        
        /// <summary>
        /// Only replacing the whole collection raises UserGridList's change here. The print methods
        /// index it directly, so a null list sends them into their catch blocks.
        /// </summary>
        public ObservableCollection<VisMatMoves> UserGridList {
            get
            {
                return _userGridList;
            }
            set
            {
                _userGridList = value;
                OnPropertyChanged("UserGridList");
            }           
        }
        public string QrBarcode
        {
            get
            {
                return _qrBarcode;
            }
            set
            {
                _qrBarcode = value;
                OnPropertyChanged("QrBarcode");
            }
        }
        bool _invoicePrintAreaVisible;
        public bool InvoicePrintAreaVisible
        {
            get
            {
                return _invoicePrintAreaVisible;
            }
            set
            {
                _invoicePrintAreaVisible = value;
                OnPropertyChanged("InvoicePrintAreaVisible");
            }
        }

        /// <summary>
        /// Stays "en" until the constructor overwrites it with the culture's two-letter code;
        /// GetInvRowsData branches on this field rather than on IsArab.
        /// </summary>
        string lang = "en";
        public LedgerPageModel()
        {
            // Both services are resolved once here through DependencyService; appService is used
            // only by LoadAllLists.
            appService = DependencyService.Get<MainService>();

            database = DependencyService.Get<IDatabase>();
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;           
            // Only the exact code "ar" switches to Arabic; "en" or "fr" leave IsArab false.
            IsArab = lang == "ar" ? true : false;
            try
            {
                lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                IsArab = lang == "ar" ? true : false;
            }
            catch (Exception EX)
            {
                Application.Current.MainPage.DisplayAlert("Error", EX.Message, "Ok");
            }
            InvoicePrintAreaVisible = false;
        }

      
        /// <summary>
        /// Keeps exactly one report section visible: 2 shows the second, and any other value,
        /// including 0 or a negative number, shows the first.
        /// </summary>
        public void ShowReportPart(int part)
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
        /// Calls the service only when the shared clsCommon.AccountsList is null or empty, so later
        /// calls reuse the cached list. It then sets each account's FullName to ANa when
        /// clsCommon.IsArabic is true and to ENa otherwise, independent of this view model's
        /// IsArab.
        /// </summary>
        async void LoadAllLists()
        {
            #region Accounts

            if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
            {
                clsCommon.AccountsList = await appService.LoadAccountsList();
            }

            if (clsCommon.AccountsList.Count > 0)
            {
                foreach (VisAccounts item in clsCommon.AccountsList)
                    item.FullName = clsCommon.IsArabic ? item.ANa : item.ENa;
            }
            #endregion

        }

        /// <summary>
        /// The result is the Base64 of a tag-length-value byte sequence: tag 1 company name, 2 VAT
        /// number, 3 QrDate as passed, 4 net total, 5 tax total. The company name and VAT number
        /// are read from Preferences, and commas are stripped from the totals, so "1,250.00"
        /// becomes "1250.00".
        /// </summary>
        public string GetQRCodeString(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string QrData = "";
            string QrB64 = "";

            string CompanyName = Preferences.Get("SLSCompanyName", "");
            string VATTaxNo = Preferences.Get("SLSVATNumber", "");
            QrNetTotal = QrNetTotal.Replace(",", "");
            QrTaxTotal = QrTaxTotal.Replace(",", "");

            string timestamp = GetDateString(QrDate);

            QrData = CompanyName + " " + System.Environment.NewLine;
            QrData = QrData + VATTaxNo + " " + System.Environment.NewLine;
            QrData = QrData + QrDate + " " + System.Environment.NewLine;
            QrData = QrData + QrNetTotal + " " + System.Environment.NewLine;
            QrData = QrData + QrTaxTotal + " " + System.Environment.NewLine;

            QrB64 = GetHexData(CompanyName, VATTaxNo, QrDate, QrNetTotal, QrTaxTotal);
            string strFinalResult = convertHexToBase64String(QrB64);
            return strFinalResult;
        }

        /// <summary>
        /// Produces year-month-day, a "T", then hours:minutes:seconds, ending in a lowercase "z".
        /// If invDate cannot be parsed, every part comes from DateTime.Now without zero padding, so
        /// a month or hour below ten appears as one digit.
        /// </summary>
        public string GetDateString(string invDate)
        {
            // yyyy-mm-ddTHH:mm:ssZ
            try
            {
                //Year mm DD T HH mm ss

                string Year = Convert.ToDateTime(invDate).ToString("yyyy");
                string Month = Convert.ToDateTime(invDate).ToString("MM");
                string Day = Convert.ToDateTime(invDate).ToString("dd");
                string Hour;
                string Minute;
                string Second;

                // TotalSeconds is zero only at exactly 00:00:00, so a date-only value, or a real
                // time of midnight, takes the current clock time instead.
                if (Convert.ToDateTime(invDate).TimeOfDay.TotalSeconds == 0)
                {
                    Hour = DateTime.Now.ToString("HH");
                    Minute = DateTime.Now.ToString("mm");
                    Second = DateTime.Now.ToString("ss");
                }
                else
                {
                    Hour = Convert.ToDateTime(invDate).ToString("HH");
                    Minute = Convert.ToDateTime(invDate).ToString("mm");
                    Second = Convert.ToDateTime(invDate).ToString("ss");
                }


                string DateString = Year + "-"
                                  + Month + "-"
                                  + Day + "T"
                                  + Hour + ":"
                                  + Minute + ":"
                                  + Second + "z";

                return DateString;
            }
            catch (Exception)
            {

                string Year = DateTime.Now.Year.ToString();
                string Month = DateTime.Now.Month.ToString();
                string Day = DateTime.Now.Day.ToString();
                string Hour = DateTime.Now.Hour.ToString();
                string Minute = DateTime.Now.Minute.ToString();
                string Second = DateTime.Now.Second.ToString();

                string DateString = Year + "-"
                                  + Month + "-"
                                  + Day + "T"
                                  + Hour + ":"
                                  + Minute + ":"
                                  + Second + "z";
                return DateString;
            }
        }

        /// <summary>
        /// Concatenates the five fields in tag order 1 to 5. If any step throws, for example on a
        /// null argument, the fields built so far are returned, so the payload can come back
        /// shorter instead of failing.
        /// </summary>
        string GetHexData(string qrTxtCompany, string qrTxtVatNumber, string qrDate, string qrTotal, string qrTaxTot)
        {
            string qrData = "";
            try
            {
                qrTotal = qrTotal.Replace(",", "");
                qrTaxTot = qrTaxTot.Replace(",", "");
                qrData = GetHexValue(1, qrTxtCompany.Length, qrTxtCompany);
                qrData = qrData + GetHexValue(2, qrTxtVatNumber.Length, qrTxtVatNumber);
                qrData = qrData + GetHexValue(3, qrDate.Length, qrDate);
                qrData = qrData + GetHexValue(4, qrTotal.Length, qrTotal);
                qrData = qrData + GetHexValue(5, qrTaxTot.Length, qrTaxTot);
                return qrData;
            }
            catch (Exception)
            {
                return qrData;
            }
        }

        /// <summary>
        /// Emits one field as hex: the tag t, then the value's length taken from data itself, then
        /// the value. For example, t=4 and data "100.00" give "04" + "06" + "3130302E3030".
        /// </summary>
        string GetHexValue(int t, int l, string data)
        {
            string hexValue = "";
            string hlen = "";
            string mVal = "";

            hexValue = t.ToString("X");
            // Padding gives values 0 to 15 a leading zero, so tag 1 becomes "01" and length 12
            // becomes "0C"; values up to 255 fill exactly two digits.
            if (hexValue.Length < 2)
            {
                hexValue = "0" + hexValue;
            }

            hlen = data.Length.ToString("X");
            if (hlen.Length < 2)
            {
                hlen = "0" + hlen;
            }

            // Each character's numeric code is written with X2, two digits for codes up to 0xFF,
            // and for tags 2 to 5 the length remains the character count.
            mVal = string.Join("", data.Select(c => string.Format("{0:X2}", Convert.ToInt32(c))));
            if (t == 1)
            {
                // For Arabic Company Name Data Convert In UTF8

                byte[] c1 = Encoding.UTF8.GetBytes(data);
                mVal = Byte2String(c1);

                // For tag 1 the length is recounted in UTF-8 bytes, not characters: a two-letter
                // Arabic name takes 4 bytes, so hlen becomes "04".
                hlen = c1.Length.ToString("X");
                if (hlen.Length < 2)
                {
                    hlen = "0" + hlen;
                }
            }
            mVal = hexValue + hlen + mVal;
            return mVal;
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits, so {0x0A, 0xFF} becomes "0AFF".
        /// </summary>
        private string Byte2String(byte[] bytes)
        {
            string retval = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
                retval += bytes[i].ToString("X2");
            return retval;
        }

        /// <summary>
        /// Parses the hex two characters at a time into bytes, then Base64-encodes them; "0102"
        /// gives bytes {1, 2} and then "AQI=". A pair that fails to parse leaves its byte at zero,
        /// and a trailing odd digit is dropped because the array holds Length / 2 bytes.
        /// </summary>
        string convertHexToBase64String(string hexString)
        {
            // drop any 0x prefixes
            hexString = hexString.Replace("0x", "");

            // create a byte array big enough for the string content
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i += 2)
            {
                try
                {
                    // fill the bytes-array with one byte for two chars of the hex-string
                    // because one byte in hex is represented by exactly(since one byte is 8 bit) two chars
                    bytes[i / 2] = Convert.ToByte(Convert.ToInt32(hexString.Substring(i, 2), 16));
                }
                catch (Exception)
                {
                }
            }
            // convert the bytes-array into a base64-string   
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Builds a receipt in which every line is prefixed by ten spaces: a heading, the optional
        /// company, the number, a date line from DateTime.Now, the optional VAT number and
        /// customer, one row per UserGridList entry, and the totals. Sub Total is MyAmount minus
        /// MyTax, so "115" and "15" give 100.00; Tax and Total are printed as passed.
        /// </summary>
        public string Print_Invoice_Data(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, string _cust)
        {
            try
            {
                List<string> posRows = new List<string>();
                string lang = IsArab ? "ar" : "en";
                double MyNetTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string pad = "";
                string divider = "=";
                int lenDividers = 25;
                string txt = "";

                // Both languages use the same ten-space indent; only the divider width differs, 45
                // characters for English and 28 for Arabic.
                if (lang == "en")
                {
                    pad = pad.PadRight(10, ' ');
                    lenDividers = 45;
                }
                else
                {
                    pad = pad.PadRight(10, ' ');
                    lenDividers = 28;
                }

                txt += System.Environment.NewLine;
                txt = txt + pad + (lang == "en" ? "Sale Invoice" : "فاتورة مبيع") + System.Environment.NewLine;

                if (!string.IsNullOrEmpty(CompanyName))
                    txt = txt + pad + CompanyName + System.Environment.NewLine;
                txt = txt + pad + (lang == "en" ? "Number: " : "الرقم: ") + MyNumber + System.Environment.NewLine;
                txt = txt + pad + (lang == "en" ? "Date: " : "التاريخ: ") + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + System.Environment.NewLine;

                if (!string.IsNullOrEmpty(VATNumber))
                    txt = txt + pad + (lang == "en" ? "VAT Number: " : "الرقم الضريبي: ") + VATNumber + System.Environment.NewLine;
                if (!string.IsNullOrEmpty(_cust))
                    txt = txt + pad + (lang == "en" ? "Customer: " : "العميل: ") + _cust + System.Environment.NewLine;

                // This divider is six characters shorter than the closing one: 39 "=" in English
                // and 22 in Arabic.
                txt = txt + pad + (lang == "en" ? "Items " : "الاصناف: ") + divider.PadRight(lenDividers - 6, '=') + System.Environment.NewLine;


                for (int i = 0; i < UserGridList.Count; i++)
                {
                    string name = UserGridList[i].GetItemName.Length > 15 ? UserGridList[i].GetItemName.PadLeft(15) : UserGridList[i].GetItemName;
                    string unit = UserGridList[i].UnitName.Length > 5 ? UserGridList[i].UnitName.PadLeft(5) : UserGridList[i].UnitName;
                    string quantity = UserGridList[i].GetQuant.ToString();
                    string price = UserGridList[i].GetPrice.ToString("n1");
                    string total = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n1");

                    // Rows are left-aligned in columns of 18, 6, 3, 6 and 7 characters, and longer
                    // values push later columns right instead of being cut. Price and line total
                    // use one decimal place, so quantity 2 at 12.5 gives "25.0".
                    posRows.Add(string.Format("{0, -18} {1, -6} {2, -3} {3, -6} {4, -7}", name, unit, quantity, price, total));
                }

                foreach (var line in posRows)
                {
                    txt = txt + pad + line + System.Environment.NewLine;
                }

                txt = txt + pad + divider.PadRight(lenDividers, '=') + System.Environment.NewLine;
                txt = txt + pad + (lang == "en" ? "Sub Total: " : "الاجمالي: ") + MyNetTot.ToString("n2") + System.Environment.NewLine;
                txt = txt + pad + (lang == "en" ? "Tax: " : "الضريبة: ") + MyTax + System.Environment.NewLine;
                txt = txt + pad + (lang == "en" ? "Total: " : "الصافي: ") + MyAmount + System.Environment.NewLine;
                txt += System.Environment.NewLine;
                txt += System.Environment.NewLine;
                return txt;
            }
            catch (Exception)
            {
                // Any failure, including a non-numeric MyAmount or MyTax or a null UserGridList,
                // yields an empty receipt.
                return "";
            }
        }

        /// <summary>
        /// Builds an English receipt body with no header lines. Each item takes a name line, a
        /// quantity-price-total line and a dashed separator, followed by Sub Total (MyAmount minus
        /// MyTax), Tax, Discount when positive, Total, and a count line summing all quantities.
        /// </summary>
        public string Invoice_Print_En_Text(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {
            double vTot = 0;
            double vQty = 0;
            try
            {
                vTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);

                if (string.IsNullOrEmpty(MyTime))
                    MyTime = DateTime.Now.ToShortTimeString();
                else
                {
                    if (MyTime.Length > 8)
                    {
                        MyTime = MyTime.Substring(0, 8);
                    }
                }

                string strTxt = "";
                strTxt += "\n";
                strTxt += "Items\n";
                strTxt += "==============================\n";

                //Add Headers             
                StringBuilder tempTxt = new StringBuilder();
                tempTxt.Append("Qty".PadRight(15) + "Prz".PadRight(10) + "Tot".PadRight(8));
                tempTxt.AppendLine();

                //Add Lines
                for (int l = 0; l < UserGridList.Count; l++)
                {
                    string _iName = UserGridList[l].GetItemName;
                    tempTxt.AppendLine(_iName);

                    string _subTot = (UserGridList[l].GetQuant * UserGridList[l].GetPrice).ToString("n2");

                    string prz = UserGridList[l].GetPrice.ToString("n2");

                    string qty = UserGridList[l].GetQuant.ToString("n2");

                    // Values are left-aligned in fields of 12, 14 and 10 characters, below headers
                    // padded to 15, 10 and 8.
                    string prLine = qty.PadRight(12) + prz.PadRight(14) + _subTot.PadRight(10);
                    tempTxt.AppendLine(prLine);

                    tempTxt.AppendLine("------------------------------");
                    // The running quantity feeds the final count line; lines of 2 and 1.5 give
                    // 3.50.
                    vQty += UserGridList[l].GetQuant;

                }

                strTxt = strTxt + tempTxt + "Sub Total: (RS) " + vTot.ToString("n2") + System.Environment.NewLine;
                strTxt = strTxt + "Tax: (15%)  " + MyTax + System.Environment.NewLine;
                // The discount line is printed only when MyDis converts to a positive value.
                if (clsDbase.ToDouble(MyDis) > 0)
                {
                    strTxt = strTxt + "Discount:   " + MyDis.ToString("n2") + System.Environment.NewLine;
                }

                strTxt = strTxt + "Total: (RS) " + MyAmount + System.Environment.NewLine;
                strTxt = strTxt + "==============================\n";
                strTxt = strTxt + "العدد =" + vQty.ToString("n2") + "\n";
                return strTxt;
            }
            catch (Exception EX)
            {
                // Fixed substrings of the exception text are replaced with generic labels before
                // it is shown in an alert, and then an empty string is returned.
                var MyMess = EX.Message;
                MyMess = MyMess.Replace("203.0.113.10,1803", "Server 3");
                MyMess = MyMess.Replace("<db-user>", "User");
                MyMess = MyMess.Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", MyMess, "Ok");
                return "";
            }
        }

        /// <summary>
        /// Arabic counterpart of Invoice_Print_En_Text, with each item's values in the order total,
        /// price, quantity. Here the subtotal is the sum of quantity times price over the lines,
        /// and the tax line is left out when MyTax is not positive.
        /// </summary>
        public string Invoice_Print_Ar_Text(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {
            double vTot = 0;
            double vQty = 0;
            try
            {
                // A non-numeric MyAmount or MyTax still throws here and ends in the alert, even
                // though vTot is reset below before it is printed.
                vTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);

                if (string.IsNullOrEmpty(MyTime))
                    MyTime = DateTime.Now.ToShortTimeString();
                else
                {
                    if (MyTime.Length > 8)
                    {
                        MyTime = MyTime.Substring(0, 8);
                    }
                }

                string strTxt = "";
                strTxt += "\n";
                strTxt += "الاصناف\n";
                strTxt += "==============================\n";

                //Add Headers             
                StringBuilder tempTxt = new StringBuilder();
                tempTxt.Append("كمية".PadLeft(2) + "سعر".PadLeft(10) + "مجموع".PadLeft(12));
                tempTxt.AppendLine();
                // Because of this reset the subtotal is the line sum: lines of 2 × 10 and 1 × 5
                // print 25.00 whatever MyAmount holds.
                vTot = 0;
                //Add Lines
                for (int l = 0; l < UserGridList.Count; l++)
                {
                    string _iName = UserGridList[l].GetItemName;
                    tempTxt.AppendLine(_iName);

                    string _subTot = (UserGridList[l].GetQuant * UserGridList[l].GetPrice).ToString("n2");

                    string prz = UserGridList[l].GetPrice.ToString("n2");

                    string qty = UserGridList[l].GetQuant.ToString("n2");

                    string prLine = _subTot.PadLeft(1) + prz.PadLeft(10) + qty.PadLeft(12);
                    tempTxt.AppendLine(prLine);

                    tempTxt.AppendLine("------------------------------");
                    vQty += UserGridList[l].GetQuant;
                    vTot += UserGridList[l].GetQuant * UserGridList[l].GetPrice;

                }

                strTxt = strTxt + tempTxt;
                strTxt = strTxt + "مجموع جزئي: (ريال) " + vTot.ToString("n2") + System.Environment.NewLine;
                if (clsDbase.ToDouble(MyTax) > 0)
                {
                    strTxt = strTxt + "الضريبة: (15%)  " + MyTax + System.Environment.NewLine;
                }
                if (clsDbase.ToDouble(MyDis) > 0)
                {
                    strTxt = strTxt + "الخصم:   " + MyDis.ToString("n2") + System.Environment.NewLine;
                }

                strTxt = strTxt + "الاجمالي: (ريال) " + MyAmount + System.Environment.NewLine;
                strTxt = strTxt + "==============================\n";
                strTxt = strTxt + "العدد =" + vQty.ToString("n2") + "\n";
                return strTxt;
            }
            catch (Exception EX)
            {
                var MyMess = EX.Message;
                MyMess = MyMess.Replace("203.0.113.10,1803", "Server 3");
                MyMess = MyMess.Replace("<db-user>", "User");
                MyMess = MyMess.Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", MyMess, "Ok");
                return "";
            }
        }


        /// <summary>
        /// Returns only a column header and the item rows, choosing Arabic or English from the
        /// culture-derived lang field. Each item is a name line, a values line in fields of 10, 12
        /// and 18 characters, and a dashed separator; on failure the rows gathered so far are
        /// returned.
        /// </summary>
        private string GetInvRowsData()
        {
            StringBuilder tempTxt = new StringBuilder();
            try
            {
                if (lang == "ar")
                {
                    tempTxt.AppendLine(string.Format("{0,-10} {1,-12} {2,-18}", "كمية", "سعر", "الاجمالي"));

                    for (int i = 0; i < UserGridList.Count; i++)
                    {
                        string _iName = UserGridList[i].GetItemName;
                        string _subTot = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n2");
                        string prz = UserGridList[i].GetPrice.ToString("n2");
                        string qty = UserGridList[i].GetQuant.ToString("n2");

                        tempTxt.AppendLine(_iName);
                        // The Arabic values line runs total, price, quantity, the reverse of the
                        // English branch.
                        tempTxt.AppendLine(string.Format("{0,-10} {1,-12} {2,-18}", _subTot, prz, qty));

                        tempTxt.AppendLine("------------------------------");
                    }
                }
                else
                {
                    tempTxt.AppendLine(string.Format("{0,-10} {1,-12} {2,-18}", "Qty", "Prz", "Total"));

                    for (int i = 0; i < UserGridList.Count; i++)
                    {
                        string _iName = UserGridList[i].GetItemName;
                        string _subTot = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n2");
                        string prz = UserGridList[i].GetPrice.ToString("n2");
                        string qty = UserGridList[i].GetQuant.ToString("n2");

                        tempTxt.AppendLine(_iName);
                        tempTxt.AppendLine(string.Format("{0,-10} {1,-12} {2,-18}", qty, prz, _subTot));

                        tempTxt.AppendLine("------------------------------");
                    }
                }
                return tempTxt.ToString();
            }
            catch (Exception)
            {
                return tempTxt.ToString();
            }
        }

        /// <summary>
        /// Lists the items with a labelled line each for quantity, price and total, in Arabic when
        /// isRightToLeft is true and English otherwise, then adds a summary. Sub Total is MyAmount
        /// minus MyTax in both languages; the English summary always prints the tax line, the
        /// Arabic one only when tax is positive.
        /// </summary>
        public string PrintItems(string MyAmount, string MyTax, double MyDis, bool isRightToLeft = false)
        {
            double vTot = 0;
            double vQty = 0;
            try
            {
                vTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string strTxt = "";
                string cur = "RS";
                if (isRightToLeft)
                {
                    // The alignment -30 pads the Arabic heading to 30 characters, while -1 leaves
                    // the English heading unchanged.
                    strTxt = $"{"الاصناف - الخصومات",-30}\n";
                    cur = "ريال";
                }
                else
                {
                    strTxt = $"{"Items - discount",-1}\n";
                    cur = "RS";
                }
                strTxt = strTxt + "================================\n";

                int ID = 0;
                foreach (VisMatMoves item in UserGridList)
                {
                    string prName = "";
                    string unitName = "";
                    // A name from the shared clsCommon.ItemList, matched on Id equal to GetMID,
                    // takes precedence: NameOther for right-to-left and NameEnglish otherwise.
                    // item.ItemName is used when there is no match or the chosen name is empty.
                    if (clsCommon.ItemList.Count > 0)
                    {
                        var vPrName = clsCommon.ItemList.Where(x => x.Id == item.GetMID).FirstOrDefault();
                        if (vPrName != null)
                        {
                            prName = isRightToLeft == true ? vPrName.NameOther : vPrName.NameEnglish;
                        }
                    }
                    string prod = string.IsNullOrEmpty(prName) ? item.ItemName : prName;

                    // The unit prefers GetUANa for right-to-left and GetUENa otherwise, falling
                    // back to the other when the preferred one is empty.
                    if (isRightToLeft)
                    {
                        if (!string.IsNullOrEmpty(item.GetUANa))
                            unitName = item.GetUANa;
                        else
                            unitName = item.GetUENa;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.GetUENa))
                            unitName = item.GetUENa;
                        else
                            unitName = item.GetUANa;
                    }
                    // When no catalog name was found, the unit chosen above is replaced by
                    // item.UnitName.
                    if (string.IsNullOrEmpty(prName))
                        unitName = item.UnitName;

                    // A positive discount is appended as a percentage, so GetDis 10 turns "Tea"
                    // into "Tea [10%]".
                    if (item.GetDis > 0)
                        prod = prod + string.Format(" [{0}%]", item.GetDis);

                    strTxt = strTxt + prod + "\n";
                    var Qty = (isRightToLeft == true ? "الكمية =" : "Quantity =") + "  " + item.GetQuant.ToString("0.00") + " [" + unitName + "] ";
                    strTxt = strTxt + Qty + "\n";
                    var prz = (isRightToLeft == true ? "السعر =" : "Price =") + "  " + item.GetPrice.ToString("0.00") + " [" + cur + "]";
                    strTxt = strTxt + prz + "\n";
                    var tTotal = (isRightToLeft == true ? "الاجمالي =" : "Total =") + "  " + (item.GetQuant * item.GetPrice).ToString("0.00") + " [" + cur + "]";
                    strTxt = strTxt + tTotal + "\n";

                    // The dotted separator goes only between items: with three items, IDs 0 and 1
                    // get one and ID 2 does not.
                    if (ID < UserGridList.Count - 1)
                    {
                        strTxt = strTxt + "................................\n";
                    }

                    // ID tracks the foreach position, so this adds each line's quantity once for
                    // the count line.
                    vQty += UserGridList[ID].GetQuant;
                    ID++;
                }
                //ملخص الفاتورة

                strTxt = strTxt + "================================\n";

                if (!isRightToLeft)
                {
                    strTxt = strTxt + "Sub Total: (RS) " + vTot.ToString("0.00") + System.Environment.NewLine;
                    // Tax is printed exactly as the caller formatted it.
                    strTxt = strTxt + "Tax: (15%)  " + MyTax + System.Environment.NewLine;
                    if (clsDbase.ToDouble(MyDis) > 0)
                    {
                        strTxt = strTxt + "Discount:   " + MyDis.ToString("0.00") + System.Environment.NewLine;
                    }

                    strTxt = strTxt + "Total: (RS) " + MyAmount + System.Environment.NewLine;
                    strTxt = strTxt + "Count =" + vQty.ToString("0.00") + "\n";


                }
                else
                {
                    strTxt = strTxt + "مجموع جزئي: (ريال) " + vTot.ToString("0.00") + System.Environment.NewLine;
                    if (clsDbase.ToDouble(MyTax) > 0)
                    {
                        strTxt = strTxt + "الضريبة: (15%)  " + MyTax + System.Environment.NewLine;
                    }
                    if (clsDbase.ToDouble(MyDis) > 0)
                    {
                        strTxt = strTxt + "الخصم:   " + MyDis.ToString("0.00") + System.Environment.NewLine;
                    }

                    strTxt = strTxt + "الاجمالي: (ريال) " + MyAmount + System.Environment.NewLine;
                    strTxt = strTxt + "العدد =" + vQty.ToString("0.00") + "\n";
                }
                return strTxt;
            }
            catch (Exception)
            {
                // Any failure, such as a null UserGridList, a null clsCommon.ItemList or
                // non-numeric amounts, returns an empty string without an alert.
                return "";
            }

        }
    }
}

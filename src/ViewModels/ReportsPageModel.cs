using System;
using System.Globalization;
using Xamarin.Forms;

namespace lanreTor.ViewModels
{
    /// <summary>
    /// Backs the offline documents page: part 1 shows the totals of the documents kept on the
    /// device, part 2 the list of one kind with its count, net and tax.
    /// </summary>
    public class ReportsPageModel : BaseViewModel
    {
        #region  variables

        string lang = "en";

        bool _reportVisible1;
        bool _reportVisible2;
        string _totPurchase = "0.00";
        string _totRetPurchase = "0.00";
        string _totSale = "0.00";
        string _totRetSale = "0.00";
        string _totReceive = "0.00";
        string _totPayment = "0.00";
        string _totTotal = "0.00";
        double _getOldBalance;
        int _itemsCount;
        double _itemsSummary;
        double _itemsTax;
        string _myInvoiceTotalData;
        string _myInvoiceTaxData;
        string _myInvoiceCountData;
        VisReportData _myTransSelected;

        public bool reportVisible1 { get => _reportVisible1; set { _reportVisible1 = value; OnPropertyChanged("reportVisible1"); } }
        public bool reportVisible2 { get => _reportVisible2; set { _reportVisible2 = value; OnPropertyChanged("reportVisible2"); } }

        public string TotPurchase { get => _totPurchase; set { _totPurchase = value; OnPropertyChanged("TotPurchase"); } }
        public string TotRetPurchase { get => _totRetPurchase; set { _totRetPurchase = value; OnPropertyChanged("TotRetPurchase"); } }
        public string TotSale { get => _totSale; set { _totSale = value; OnPropertyChanged("TotSale"); } }
        public string TotRetSale { get => _totRetSale; set { _totRetSale = value; OnPropertyChanged("TotRetSale"); } }
        public string TotReceive { get => _totReceive; set { _totReceive = value; OnPropertyChanged("TotReceive"); } }
        public string TotPayment { get => _totPayment; set { _totPayment = value; OnPropertyChanged("TotPayment"); } }
        public string TotTotal { get => _totTotal; set { _totTotal = value; OnPropertyChanged("TotTotal"); } }
        public double GetOldBalance { get => _getOldBalance; set { _getOldBalance = value; OnPropertyChanged("GetOldBalance"); } }

        public int ItemsCount { get => _itemsCount; set { _itemsCount = value; OnPropertyChanged("ItemsCount"); } }
        public double ItemsSummary { get => _itemsSummary; set { _itemsSummary = value; OnPropertyChanged("ItemsSummary"); } }
        public double ItemsTax { get => _itemsTax; set { _itemsTax = value; OnPropertyChanged("ItemsTax"); } }
        public string MyInvoiceTotalData { get => _myInvoiceTotalData; set { _myInvoiceTotalData = value; OnPropertyChanged("MyInvoiceTotalData"); } }
        public string MyInvoiceTaxData { get => _myInvoiceTaxData; set { _myInvoiceTaxData = value; OnPropertyChanged("MyInvoiceTaxData"); } }
        public string MyInvoiceCountData { get => _myInvoiceCountData; set { _myInvoiceCountData = value; OnPropertyChanged("MyInvoiceCountData"); } }

        public VisReportData MyTransSelected { get => _myTransSelected; set { _myTransSelected = value; OnPropertyChanged("MyTransSelected"); } }

        #endregion

        public ReportsPageModel()
        {
            lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            ShowReportPart(1);
            SetSummaryInvoice();
        }

        /// <summary>
        /// Exactly one part is visible; any value other than 2 shows part 1 (the totals).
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
        /// The money the documents on the device account for: the old balance plus sales,
        /// receipts and purchase returns, less sale returns, payments and purchases.
        /// </summary>
        public void GetSummeryTotal()
        {
            double total = GetOldBalance
                + Val(TotSale) - Val(TotRetSale)
                + Val(TotReceive) - Val(TotPayment)
                - Val(TotPurchase) + Val(TotRetPurchase);
            TotTotal = total.ToString("n2");
        }

        /// <summary>
        /// The totals are held as "n2" text of the current culture (with group separators).
        /// </summary>
        private static double Val(string text)
        {
            double.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out double v);
            return v;
        }

        /// <summary>
        /// Formats the count, net and tax of the listed documents for the summary line.
        /// </summary>
        public void SetSummaryInvoice()
        {
            MyInvoiceTotalData = (lang == "ar" ? " صافي: " : " Net: ") + ItemsSummary.ToString("n2");
            MyInvoiceTaxData = (lang == "ar" ? " ضريبة:" : "Tax: ") + ItemsTax.ToString("n2");
            MyInvoiceCountData = (lang == "ar" ? " عدد:" : "Cnt: ") + ItemsCount.ToString();
        }
    }
}

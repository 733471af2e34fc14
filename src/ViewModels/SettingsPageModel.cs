// SettingsPageModel: the view model of SettingsPage (sync, cleanup and preferences). It keeps the
// busy flag, stores the chosen font sizes and default voucher types in Preferences, lists the
// receive/payment voucher types and counts the documents still kept on the device.
using System;
using System.Collections.Generic;
using lanreTor.Services;
using lanreTor.ServicesDB;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor.ViewModels
{
    public class SettingsPageModel : BaseViewModel
    {
        protected readonly IDatabase database;
        private IMainService appService;

        private bool _LogIndecator = false;
        private List<VisEntPropertyInfo> _receivePropItems;
        private List<VisEntPropertyInfo> _paymentPropItems;
        private int _saleCount;
        private int _retSaleCount;
        private int _receiveCount;
        private int _paymentCount;
        private int _orderCount;
        private int _order2Count;

        public bool LogIndecator { get => _LogIndecator; set { _LogIndecator = value; OnPropertyChanged("LogIndecator"); } }

        #region Preferences
        /// <summary>
        /// Each size is kept in Preferences as text under the key the pages read it from
        /// (SLSFontSize, SLSHeaderTabletSize, SLSDetailTabletSize, SLSLblStyleSize).
        /// </summary>
        public double FontSize
        {
            get => clsCommon.ToDouble(Preferences.Get("SLSFontSize", "16"));
            set { Preferences.Set("SLSFontSize", value.ToString()); OnPropertyChanged("FontSize"); }
        }
        public double HeaderTabletSize
        {
            get => clsCommon.ToDouble(Preferences.Get("SLSHeaderTabletSize", "18"));
            set { Preferences.Set("SLSHeaderTabletSize", value.ToString()); OnPropertyChanged("HeaderTabletSize"); }
        }
        public double DetailTabletSize
        {
            get => clsCommon.ToDouble(Preferences.Get("SLSDetailTabletSize", "16"));
            set { Preferences.Set("SLSDetailTabletSize", value.ToString()); OnPropertyChanged("DetailTabletSize"); }
        }
        public double LblStyleSize
        {
            get => clsCommon.ToDouble(Preferences.Get("SLSLblStyleSize", "16"));
            set { Preferences.Set("SLSLblStyleSize", value.ToString()); OnPropertyChanged("LblStyleSize"); }
        }

        /// <summary>
        /// The default receive and payment voucher types, read at login from ReceivePropId and
        /// PaymentPropId.
        /// </summary>
        public string ReceiveProp
        {
            get => Preferences.Get("ReceivePropId", "0");
            set { Preferences.Set("ReceivePropId", value); OnPropertyChanged("ReceiveProp"); }
        }
        public string PaymentProp
        {
            get => Preferences.Get("PaymentPropId", "0");
            set { Preferences.Set("PaymentPropId", value); OnPropertyChanged("PaymentProp"); }
        }
        #endregion

        #region Lists and counts
        public List<VisEntPropertyInfo> ReceivePropItems { get => _receivePropItems; set { _receivePropItems = value; OnPropertyChanged("ReceivePropItems"); } }
        public List<VisEntPropertyInfo> PaymentPropItems { get => _paymentPropItems; set { _paymentPropItems = value; OnPropertyChanged("PaymentPropItems"); } }

        public int SaleCount { get => _saleCount; set { _saleCount = value; OnPropertyChanged("SaleCount"); } }
        public int RetSaleCount { get => _retSaleCount; set { _retSaleCount = value; OnPropertyChanged("RetSaleCount"); } }
        public int ReceiveCount { get => _receiveCount; set { _receiveCount = value; OnPropertyChanged("ReceiveCount"); } }
        public int PaymentCount { get => _paymentCount; set { _paymentCount = value; OnPropertyChanged("PaymentCount"); } }
        public int OrderCount { get => _orderCount; set { _orderCount = value; OnPropertyChanged("OrderCount"); } }
        public int Order2Count { get => _order2Count; set { _order2Count = value; OnPropertyChanged("Order2Count"); } }
        #endregion

        public SettingsPageModel()
        {
            database = DependencyService.Get<IDatabase>();
            appService = DependencyService.Get<IMainService>();
            LogIndecator = false;
            LoadPropLists();
        }

        /// <summary>
        /// Receive vouchers are type 7 and payment vouchers type 8.
        /// </summary>
        private async void LoadPropLists()
        {
            try
            {
                ReceivePropItems = await appService.LoadAllEntryPropList(7);
                PaymentPropItems = await appService.LoadAllEntryPropList(8);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Counts the documents still kept on the device per type: sales 22, returns 23,
        /// receipts 7, payments 8, sale orders 37, purchase orders 36.
        /// </summary>
        public async System.Threading.Tasks.Task LoadTransactionsCount()
        {
            SaleCount = await database.GetCountInvoicesAsync(22);
            RetSaleCount = await database.GetCountInvoicesAsync(23);
            ReceiveCount = await database.GetCountVouchersAsync(7);
            PaymentCount = await database.GetCountVouchersAsync(8);
            OrderCount = await database.GetCountOrdersAsync(37);
            Order2Count = await database.GetCountOrdersAsync(36);
        }
    }
}

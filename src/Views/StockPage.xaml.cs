/*
 * Shows stock balances for a store in a grid, filtered by an item category picked from a list. The
 * constructor resolves the database and main service through DependencyService, creates the view
 * model, and sets right-to-left layout and clsCommon.IsArabic from the current culture. It then
 * starts LoadAllLists, which fills the item, unit and category lists cached in clsCommon, sets
 * each entry's FullName for that language and binds the categories to lstItemsCats.
 * OnRefreshClicked passes clsModule.PropStock and the selected category ID to
 * appService.LoadStockData and shows the result in MyGridControl.
 */
using System;
using System.Collections.Generic;
using System.Text;
using lanreTor.Controls;
using lanreTor.Helpers;
using lanreTor.Models;
using lanreTor.Res;
using lanreTor.ServicesDB;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Services;
using System.Text.Json;
using System.Net.Http;
using ZXing;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockPage : ContentPage
    {

        private StockPageModel _viewModel;
        protected IDatabase database;
        IMainService appService;
        private double _pageWidth;
        public double PageWidth
        {
            get { return _pageWidth; }
            set { _pageWidth = value; OnPropertyChanged("PageWidth"); }
        }
        private string _selectedDevice;
        public string SelectedDevice
        {
            get { return _selectedDevice; }
            set { _selectedDevice = value; }
        }
        readonly IBlueToothService _blueToothService;
        protected ASCIIEncoding m_encoding = new ASCIIEncoding();
        public static readonly byte[] QR_CODE = { 0x1b, 0x5a, 0x00, 0x02, 0x06, 0x17, 0x00 };
        private string lang = "en";
        private double pFontSize = 18d;
        private double bFont_Size = 18d;
        private double _labelStyle = 16d;
        int GetTp;
        VisMobileCustomer _cust = new VisMobileCustomer();
        string invDate = "";
        string invTime = "";
        string invNumber = "";
        string invToken = "";
        string invAmount = "";
        string invTax = "";
        string invDiscount = "";
        string invRowDis = "";
        int invType = 22;
        string base64Header = "";
        string base64Footer = "";
        string HeaderLeft = "";
        string HeaderCenter = "";
        string HeaderRight = "";
        string FooterLeft = "";
        string FooterCenter = "";
        string FooterRight = "";
        int HeaderHi = 200;
        int FooterHi = 200;
        string colsTitle = "";
        string colsName = "";
        string voNumber = "";
        string voAmount = "";
        string voCustName = "";
        string voCustTax = "";
        string voNote = "";

        clsLedger MyItemSelected;
        bool InvOnCash = false;
        bool InvOnCreate = false;
        bool InvOnBank = false;
        long rptOpt = 1;
        int voType = 0;

        public StockPage()
        {
            InitializeComponent();

            try
            {
                database = DependencyService.Get<IDatabase>();

                try
                {
                    appService = DependencyService.Get<IMainService>();
                    // BindingContext and _viewModel get the same instance; if this block throws,
                    // _viewModel stays null, the call at the end of the outer try throws, and the
                    // outer catch skips the rest of that setup.
                    BindingContext = _viewModel = new StockPageModel();
                }
                catch (Exception ex) { DisplayAlert("Error", ex.Message, "Ok"); }

                // TwoLetterISOLanguageName gives "ar" for every Arabic culture such as ar-SA, so
                // all of them get right-to-left layout and Arabic names; any other language gets
                // left-to-right.
                lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                visStockForm.FlowDirection = (lang == "ar") ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                clsCommon.IsArabic = (lang == "ar") ? true : false;
                // The stored page width is used only when above 100; for example 0 or an unset
                // value falls back to 360.
                if (clsCommon.Page_Width > 100d)
                    PageWidth = clsCommon.Page_Width;
                else
                {
                    PageWidth = 360d;
                }

                _viewModel.ShowReportPart(1);
            }
            catch (Exception) { }

            // LoadAllLists is async void, so the constructor does not wait for it; the lists and
            // category source fill in after its first await completes, and its own catch handles
            // its errors.
            LoadAllLists();
            AdjustColumnWidth();
            // The handler is attached to the application's main page rather than this page, so
            // column widths are recomputed whenever the whole window resizes or rotates.
            Xamarin.Forms.Application.Current.MainPage.SizeChanged += (sender, e) =>
            {
                AdjustColumnWidth();
            };

            ReadVisGridData();
            MyGridControl.ItemTapped += MyGridControl_ItemTapped;
        }


        void ReadVisGridData()
        {
            MyGridControl.DataFontSize = 16;
            MyGridControl.HeaderFontSize = 16;
            MyGridControl.HeaderBackgroundColor = Color.Silver;
            // Number, Code, Balance and Unit have fixed widths and Name takes the remaining space
            // through Star; Mid is bound with width 0, so it is carried in each row without taking
            // visible space.
            MyGridControl.Columns = new List<GridDataColumnDefinition>
            {
                new GridDataColumnDefinition { HeaderText = AppResources.Number, BindingPath = nameof(clsStockData.Number), Width =new GridLength(90) },
                new GridDataColumnDefinition { HeaderText = AppResources.Code, BindingPath = nameof(clsStockData.Code), Width = new GridLength(90) },
                new GridDataColumnDefinition { HeaderText = AppResources.Name, BindingPath = nameof(clsStockData.Name), Width = new GridLength(1, GridUnitType.Star) },
                new GridDataColumnDefinition { HeaderText = AppResources.Balance, BindingPath = nameof(clsStockData.Balance), Width = new GridLength(100) },
                new GridDataColumnDefinition { HeaderText = AppResources.Unit, BindingPath = nameof(clsStockData.UnitName), Width = new GridLength(160) },
                new GridDataColumnDefinition { HeaderText = "Mid", BindingPath = nameof(clsStockData.Mid), Width = new GridLength(0) }
            };
        }
        void MyGridControl_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var _item = e.Item;

        }

        private void AdjustColumnWidth()
        {
        }

        private async void LoadAllLists()
        {
            try
            {
            // The list is cached in clsCommon and fetched only when null or empty, so later
            // instances of this page reuse it without another service call.
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }

            // If LoadItemsList returns null, this line throws. The exception is caught at the end
            // of this method.
            if (clsCommon.ItemList.Count > 0)
            {
                foreach (VisMobileItem item in clsCommon.ItemList)
                {
                    // IsArabic was set in the constructor before this runs, so FullName holds
                    // NameOther for Arabic and NameEnglish otherwise.
                    item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                }
            }

            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
            }

            if (clsCommon.ItemUnitsList.Count > 0)
            {
                foreach (VisMatUnits item in clsCommon.ItemUnitsList)
                {
                    // Units follow the same rule: uANa for Arabic, uENa for any other language.
                    item.FullName = clsCommon.IsArabic ? item.uANa : item.uENa;
                }
            }

            if (clsCommon.CategoryList == null || clsCommon.CategoryList.Count == 0)
            {
                clsCommon.CategoryList = await appService.GetItemCategories();
            }

            if (clsCommon.CategoryList.Count > 0)
            {
                foreach (VisMobileItemCategory catItem in clsCommon.CategoryList)
                {
                    catItem.FullName = clsCommon.IsArabic ? catItem.NameOther : catItem.NameEnglish;
                }
            }

            // Binding comes after FullName is set on every category, so the list shows names in
            // the current language.
            lstItemsCats.ItemsSource = clsCommon.CategoryList;
            }
            catch (Exception)
            {
            }
        }
        private async void ReadData()
        {
        }

        async void OnRefreshClicked(object sender, EventArgs e)
        {
            int lstCat = 0;
            // Any exception from the service call is swallowed, leaving the grid showing its
            // previous rows.
            try
            {
                // A PropStock of 0 ends the refresh before any service call, and the grid keeps
                // its current rows.
                if (clsModule.PropStock == 0) return;

                // With no selection lstCat stays 0 and is passed as the category argument;
                // selecting a category with Id 5 makes the call LoadStockData(PropStock, 5).
                if (lstItemsCats.SelectedItem != null)
                {
                    var result = (VisMobileItemCategory)lstItemsCats.SelectedItem;
                    if (result != null)
                        lstCat = result.Id;
                }

                var QueryResult = await appService.LoadStockData(clsModule.PropStock, lstCat);
                // The query result replaces the whole ItemsSource rather than being merged into
                // the existing rows.
                MyGridControl.ItemsSource = QueryResult;
            }
            catch (Exception ex)
            {
            }
        }

        void gridItemSelected(object sender, ItemTappedEventArgs e)
        {
        }

        void OnPrnStatusChanged(object sender, TextChangedEventArgs e)
        {
        }

        void OnItemCatListSelectedCommand(object sender, EventArgs e)
        {

        }
    }
}

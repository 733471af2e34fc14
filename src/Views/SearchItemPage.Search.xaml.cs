/*
 * Looks up an item by name or code and shows its name, price and stock balances. The constructor
 * starts filling the shared item and unit lists if they are empty, gets the main service, sets up
 * the grid columns and focuses the code box. Finishing entry in the code box runs the lookup
 * against the shared item list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanreTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace lanreTor.Views
{
    public partial class SearchItemPage : ContentPage
    {
        protected ServicesDB.IDatabase database;
        private IMainService appService;
        public SearchItemPage()
        {
            InitializeComponent();
            // LoadListData is async void, so the constructor continues without waiting and the
            // lists may still be loading during an early search.
            LoadListData();
            try
            {
               appService = DependencyService.Get<IMainService>();
            }
            catch (System.Exception ex)
            {
                // The alert is shown and construction continues.
                DisplayAlert("Error", ex.Message, "Ok");
            }          
            ReadVisGridData();
            ItemCodeTxt.Focus();
        }

        private void ReadVisGridData()
        {
            MyGridControl.DataFontSize = 16;
            MyGridControl.HeaderFontSize = 16;
            MyGridControl.HeaderBackgroundColor = Color.Silver;
            MyGridControl.Columns = new List<Models.GridDataColumnDefinition>
            {
                new Models.GridDataColumnDefinition { HeaderText = Res.AppResources.Balance, BindingPath = "Balance", Width = new GridLength(120) },
                new Models.GridDataColumnDefinition { HeaderText = Res.AppResources.Stock, BindingPath = "Stock", Width = new GridLength(1, GridUnitType.Star) },
                new Models.GridDataColumnDefinition { HeaderText = "Wid", BindingPath = "Wid", Width = new GridLength(0)},
            };
        }
    
        private async void LoadListData()
        {
            // Items load only when the shared list is missing or empty, so later page instances
            // reuse it.
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await clsCommon.appService.LoadItemsList(0);
            }
            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await clsCommon.appService.LoadItemUnitsList();
                foreach (var item in clsCommon.ItemUnitsList)
                {
                    // The unit display name is fixed once at load from clsCommon.IsArabic.
                    item.FullName = clsCommon.IsArabic ? item.uANa : item.uENa;
                }
            }
        }

        void OnBarcodePressedCommand(object sender, TextChangedEventArgs e)
        {

        }
        private async void OnSearchPressed(object sender, EventArgs e)
        {
            
        }
     
        private async void ItemCodeTxt_Completed(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(ItemCodeTxt.Text))
                {
                    return;
                }

                // For example, " AB12 " becomes "ab12", so whitespace-only input returns at the
                // next check.
                var itmSearch = ItemCodeTxt.Text.Trim().ToLower();
                if (string.IsNullOrEmpty(itmSearch))
                {
                    return;
                }

                // Names match by substring and codes by case-insensitive equality. The first item
                // in list order matching either wins, so an earlier name hit beats a later exact
                // code.
                var item = clsCommon.ItemList.Where(x => x.NameOther.ToLower().Contains(itmSearch)
                || x.NameEnglish.ToLower().Contains(itmSearch)
                || x.ItemCode.ToLower() == itmSearch).FirstOrDefault();
             

                if (item != null)
                {
                    ItemName.Text = clsModule.Sty_Ar ? item.NameOther : item.NameEnglish;
                    // "n3" gives three decimals with culture group separators, e.g. 1234.5 →
                    // "1,234.500" in en-US.
                    ItemSalePrice.Text = item.Price4.ToString("n3");
                    var itemBlcoklist =await appService.LoadItemStockBalanceList(item.Id);
                    MyGridControl.ItemsSource = itemBlcoklist;

                }


            }
            catch (Exception)
            {

            }
        }
    }
}

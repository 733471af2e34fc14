/*
 * Lists item serials from the service and lets the user filter them, select one, open it for
 * editing or start a sale order from it. The constructor fills three pickers (items, reservation
 * states and stocks) and caches lookup lists on the shared clsCommon. OnAppearing then calls
 * ReadData, which builds a query from the current picker and text values, attaches cached images
 * and binds the rows to MainMenuLayout. Tapping a card stores its row in _selectedItem and
 * highlights its frame, and the edit, top-button and order handlers all act on that field. A side
 * panel slides in and out, and its open state is kept in ShowPanel1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lanreTor.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SerialDashboardPage : ContentPage
	{
        /// <summary>
        /// Row of the card last tapped. It stays null until the first tap, and the edit, top-button
        /// and order handlers stop early while it is null.
        /// </summary>
        private visMatSerialListForm _selectedItem;
        private Frame _previousSelectedFrame;
        lanreTor.Services.IMainService appService;
        /// <summary>
        /// Intended open state of the side panel. OnOpenSideClicked flips it, and ReadData sets it
        /// to false so the panel closes before each reload.
        /// </summary>
        private bool ShowPanel1;

        public SerialDashboardPage()
        {
            InitializeComponent();

            appService = DependencyService.Get<lanreTor.Services.IMainService>();
            // LoadAllLists is async void, so the constructor returns at its first await and the
            // pickers are filled later.
            LoadAllLists();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReadData();
        }

        /// <summary>
        /// Fetches the list and stores it on the shared clsCommon, where LoadAllLists then sets
        /// display names on each entry.
        /// </summary>
        private async Task LoadXCenterData()
        {
            clsCommon.XCenters = new List<VisXCenter>();
            clsCommon.XCenters = await appService.LoadxCenterList();
        }
        private async Task LoadXCenterDetailsData()
        {
            clsCommon.XCenterDetails = new List<VisXCenterDetails>();
            clsCommon.XCenterDetails = await appService.LoadxCenterDetailsList();
        }
        /// <summary>
        /// Fills the pickers and caches in a fixed order: items, then centers, center details, the
        /// state list and stocks, then images. Any exception ends the sequence at that step, and
        /// later pickers stay unfilled.
        /// </summary>
        private async void LoadAllLists()

        {
            try
            {
                // Items are fetched only when the shared cache is missing or empty, so later
                // visits reuse the list.
                if(clsCommon.ItemList==null || clsCommon.ItemList.Count==0)
                {
                    clsCommon.ItemList = await appService.LoadItemsList(1);
                }

                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (VisMobileItem item in clsCommon.ItemList)
                    {
                        // FullName is rebuilt from the IsArabic flag on every call, even when the
                        // list came from the cache.
                        item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                    }
                }
              
                   
                try
                { 
                    // The placeholder has Id 0 and is selected by default, so ReadData sends Mid 0
                    // until a real item is chosen.
                    List<VisMobileItem> emptyItem = new List<VisMobileItem>
                    {
                        new VisMobileItem { Id = 0, FullName = lanreTor.Res.AppResources.NotDefined, NameOther = "بدون تحديد", NameEnglish = "Not defined" }
                    };
                    // Concat builds a new list, so the cached clsCommon.ItemList never receives
                    // the placeholder.
                    ItemNameList.ItemsSource = emptyItem.Concat(clsCommon.ItemList).ToList();
                    ItemNameList.SelectedIndex = 0;
                }
                catch(Exception ex)
                {
                }

                await LoadXCenterData();

                if (clsCommon.XCenters.Count > 0)
                {
                    foreach (VisXCenter count in clsCommon.XCenters)
                    {
                        count.Name = clsCommon.IsArabic ? count.ANa : count.ENa;
                    }
                }
            await LoadXCenterDetailsData();

                if (clsCommon.XCenterDetails.Count > 0)
                {
                    foreach (VisXCenterDetails details in clsCommon.XCenterDetails)
                    {
                        details.Name = clsCommon.IsArabic ? details.ANa : details.ENa;
                    }
                }

                // State filter. ReadData sends the Id as iType, and for Ids 1 and 2 it also
                // filters the returned rows on IsBlocked.
                List<LookupData> stateList = new List<LookupData>
                {
                    new LookupData { Id = 0, Text = lanreTor.Res.AppResources.NotDefined },
                     new LookupData { Id = 1, Text = lanreTor.Res.AppResources.Reserved },
                      new LookupData { Id = 2, Text = lanreTor.Res.AppResources.NotReserved },
                       new LookupData { Id = 3, Text = lanreTor.Res.AppResources.Hide }
                };

                TypeList.ItemsSource = stateList;
                TypeList.SelectedIndex = 0;

                // Loads the stocks of the current branch. Their names use clsModule.Sty_Ar, not
                // clsCommon.IsArabic.
                List <VisStocks> Stocks = await appService.LoadStocksList(clsModule.GetBranchId);
                int indVal = 0;
                int indId = 0;
                foreach (VisStocks stock in Stocks)
                {
                    // Remembers the first stock's Wid so that stock becomes the default instead of
                    // the placeholder. For example, stocks with Wid 5 and 7 become [0, 5, 7] and
                    // SelectedIndex becomes 1. With no stocks, indId stays 0 and selects the
                    // placeholder at index 0.
                    if(indVal==0)
                    {
                        indId = stock.Wid;
                    }
                    stock.FullName = clsModule.Sty_Ar ? stock.ANa : stock.ENa;
                    indVal = indVal + 1;
                }
                Stocks.Insert(0, new VisStocks
                {
                    Wid = 0,
                    FullName = lanreTor.Res.AppResources.NotDefined
                });
                StcList.ItemsSource = Stocks;
                StcList.SelectedIndex = Stocks.FindIndex(s => s.Wid == indId);

           
                // Images are loaded once and shared. ReadData matches them to rows by Mid.
                if (clsCommon.ItemImagesList == null || clsCommon.ItemImagesList.Count == 0)
                {
                    clsCommon.ItemImagesList = await clsCommon.appService.LoadItemsImageList();
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Builds the filter from the pickers and text boxes, queries the service, adds images,
        /// filters by reservation state and binds the rows. On any exception it only hides the
        /// loading dialog, and the layout keeps its previous rows.
        /// </summary>
        private async void ReadData()
        {

            visMatSerialListFormInfo info = new visMatSerialListFormInfo ();

            try
            {

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Please wait...");

                // Waits 400 ms while the loading dialog is shown, before any work starts.
                await Task.Delay(400);

                ShowPanel1 = false;
                await ToggleSidePanelAnimated(false);

                // A picker with no selection leaves its info field at its default value.
                VisMobileItem item = (VisMobileItem)ItemNameList.SelectedItem;
                if (item != null)
                {
                    info.Mid = item.Id;
                }

                VisStocks Stock = (VisStocks)StcList.SelectedItem;
                if (Stock != null)
                {
                    info.Wid = Stock.Wid;
                }
                info.IsAdmin = true;
                LookupData _tp = (LookupData)TypeList.SelectedItem;
                if (_tp != null)
                {
                 info.iType = ((LookupData)_tp).Id;
                }

                info.Serial = txtSerial.Text;
                info.fPrice = clsDbase.ToDouble(txtfPrz.Text);
                info.tPrice = clsDbase.ToDouble(txttPrz.Text);

                info.ShowStop = 0;
                // Tests one bit of Opt5. The mask is 2 raised to the enum value, so a value of 3
                // gives a mask of 8. ShowStop becomes 1 only when that bit is set.
                if(Convert.ToBoolean(clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2,(int)Opt6ClsCommon.ShowStopPInDisplay))))
                {
                    info.ShowStop = 1;
                }

                List<visMatSerialListForm> refDtlList = await clsCommon.appService.ReadSerialDashboard(info);

   
               // Each row gets the first cached image with the same Mid. Rows without a match keep
               // their Image unchanged.
               if( clsCommon.ItemImagesList != null)
                {
                    foreach (visMatSerialListForm dtl in refDtlList)
                    {
                        if (clsCommon.ItemImagesList.Count > 0)
                        {
                            VisMobileMatImages _itemImage = clsCommon.ItemImagesList.Where(i => i.Mid == dtl.Mid).FirstOrDefault();
                            
                            
                            if (_itemImage != null)
                            {
                                dtl.Image = CleanBase64(_itemImage.Image);
                            }

                        }
                    }
                   
                }
               
                // Client-side state filter: Id 1 keeps rows with IsBlocked 1, Id 2 keeps rows with
                // IsBlocked 0, and Ids 0 and 3 keep every returned row.
                if (_tp != null && _tp.Id==1)
                {
                    refDtlList = refDtlList.Where(s =>  s.IsBlocked==1).ToList();
                }

                if (_tp != null && _tp.Id == 2)
                {
                    refDtlList = refDtlList.Where(s => s.IsBlocked == 0).ToList();
                }
                BindableLayout.SetItemsSource(MainMenuLayout, refDtlList);
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
          
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
           
        }

        /// <summary>
        /// Reduces a stored image string to bare base64 and returns null for null or whitespace
        /// input. Everything up to the first comma is dropped. For example,
        /// "data:image/png;base64,AB\r\nCD" becomes "ABCD".
        /// </summary>
        private string CleanBase64(string base64)
        {
            if (string.IsNullOrWhiteSpace(base64))
                return null;

            // Remove data URI prefix (data:image/png;base64,)
            int commaIndex = base64.IndexOf(',');
            if (commaIndex >= 0)
                base64 = base64.Substring(commaIndex + 1);

            // Trim leading/trailing whitespace
            base64 = base64.Trim();

            // Remove \r \n sequences
            base64 = base64.Replace("\r", "").Replace("\n", "");

            // Remove quotes
            base64 = base64.Replace("\"", "").Replace("'", "");

            return base64;
        }

        private void UpdateItemWidths()
        {
            // Cards fill the width minus 24 on narrow pages and are fixed at 330 otherwise. A
            // width of 320 gives 296, and a width of 400 gives 330. Only Frame children are
            // resized.
            double containerWidth = this.Width;
            double itemWidth=0;
            if (containerWidth <= 360)
            {
                itemWidth = containerWidth - 24;
            }
            else
            {
                itemWidth = 330;
            }

            foreach (var child in MainMenuLayout.Children)
            {
                if (child is Frame frame)
                {
                    frame.WidthRequest = itemWidth;
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs on every size change, so card widths follow rotation and resizing.
            UpdateItemWidths();
        }


        /// <summary>
        /// Clears the highlight on every card first, so at most one stays highlighted. The row
        /// comes from the tap gesture's parameter. If that parameter is not a visMatSerialListForm,
        /// the highlights are cleared but _selectedItem keeps its old value.
        /// </summary>
        private void OnItemTapped(object sender, EventArgs e)
        {
            try
            {
                foreach (var child in MainMenuLayout.Children)
                {
                    if (child is Frame frame)
                    {
                        frame.BackgroundColor = Color.White;
                    }
                }
                if (e is TappedEventArgs tappedEvent && tappedEvent.Parameter is visMatSerialListForm tappedItem)
                {
                    _selectedItem = tappedItem;

                    if (sender is Frame selectedFrame)
                    {
                        selectedFrame.BackgroundColor = Color.LightSteelBlue;
                    }
                }

            }
            catch (Exception ex)
            {

            }

        }

       /// <summary>
       /// Does the same as OnEditClicked: it opens SerialFormPage for the selected row. Here the
       /// alert is shown without waiting for it to close.
       /// </summary>
       private async void OnTopButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (_selectedItem == null)
                {
                    _ = DisplayAlert("Info", "Please select an item first", "OK");
                    return;
                }
          
                try
                {                
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Please wait...");
                    await Task.Delay(400);
                    await Navigation.PushAsync(new SerialFormPage(_selectedItem));
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();          
                }
                catch (Exception ex)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                finally
                {
                    // The finally block hides the dialog again, whether navigation succeeded or
                    // threw.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {

            }           
        }
        private void OnRefreshClicked(object sender, EventArgs e)
        {
            // Runs the query again with the current filter values.
            ReadData();
        }
        private void OnSaveClicked(object sender, EventArgs e)
        {
        }
        private async void OnEditClicked(object sender, EventArgs e)
        {
            try
            {
                if (_selectedItem == null)
                {
                    await DisplayAlert("Info", "Please select an item first", "OK");
                    return;
                }
             
                try
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Please wait...");
                    await Task.Delay(400);
                    await Navigation.PushAsync(new SerialFormPage(_selectedItem));
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                catch (Exception ex)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                finally
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }

            }
            catch (Exception ex)
            {

            }
        }
        private void OnListClicked(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Each click flips the stored state and animates the panel to match.
        /// </summary>
        private async void OnOpenSideClicked(object sender, EventArgs e)
        {
            ShowPanel1 = !ShowPanel1;
            await ToggleSidePanelAnimated(ShowPanel1);
        }

        /// <summary>
        /// The panel slides 250 units over 200 ms. When showing, it is placed off-screen to the
        /// left and made visible before it slides in. When hiding, it is made invisible only after
        /// the slide ends, so it animates out.
        /// </summary>
        private async Task ToggleSidePanelAnimated(bool show)
        {
            if (show)
            {
                SidePanel1.TranslationX = -250;
                SidePanel1.IsVisible = true;
                await SidePanel1.TranslateTo(0, 0, 200);
            }
            else
            {
                await SidePanel1.TranslateTo(-250, 0, 200);
                SidePanel1.IsVisible = false;
            }
        }

        /// <summary>
        /// An order opens only when the SaleFromProductDashboard bit of Opt5 is set, a row is
        /// selected and its IsBlocked is 0. Any other IsBlocked value does nothing.
        /// </summary>
        private void OnOrderClicked(object sender, EventArgs e)
        {
            try
            {
                if (!Convert.ToBoolean(clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, (int)Opt6ClsCommon.SaleFromProductDashboard))))
                {
                    return;
                }
                if (_selectedItem == null)
                {
                    return;
                }
                if(_selectedItem.IsBlocked==1)
                {
                    return;
                }
               
                if (_selectedItem.IsBlocked == 0)
                {
                    OpenOrderForm();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Resolves the order property id, then opens POSOrderPage with the selected serial as a
        /// single order line. The "UOrderPropId" preference wins, and "OrderPropId" is used when it
        /// gives 0. The id is then looked up by GetId in the order property list and replaced by
        /// GetZprid. For example, a preference of 4 matching an entry with GetZprid 9 gives 9. An
        /// unmatched id is kept as it is, and an empty list forces 0 and shows an error.
        /// </summary>
        private async void OpenOrderForm()
        {
            try
            {
                try
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Please wait...");

                    await Task.Delay(400);

                    int PropId = 0;
                    int tmpval = 0;
                    try
                    {
                        tmpval = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UOrderPropId", "0"));
                    }
                    catch (Exception ex)
                    {

                    }
                    
                    if (tmpval == 0)
                    {
                        tmpval = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("OrderPropId", "0"));
                    }
                    PropId = clsDbase.ToInt32(tmpval);

                    // The order property list is fetched only while the shared list is empty, then
                    // reused.
                    if (clsCommon.OrderPropertyList.Count == 0)
                    {
                        clsCommon.OrderPropertyList = await clsCommon.appService.LoadAllOrderPropList((int)SourceTypeCls.VisPos);
                    }


                    if (clsCommon.OrderPropertyList.Count > 0)
                    {
                        VisOrdPropertyInfo _PropInfo = clsCommon.OrderPropertyList.Where(p => p.GetId == PropId).FirstOrDefault();
                        if (_PropInfo != null)
                        {
                            PropId = _PropInfo.GetZprid;
                        }
                    }
                    else
                    {
                        PropId = 0;
                    }

                    if (PropId == 0)
                    {
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        await DisplayAlert("Error", "Order property not defined ?", "Ok");
                        return;
                    }



                    if (PropId == 0)
                    {
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        await DisplayAlert("Error", "Order property not defined ?", "Ok");
                        return;
                    }

                 
                    if (PropId > 0)
                    {
                        // The line has quantity 1, and both SaleVal and Price come from the row's
                        // price.
                        List<clsMatSerial> pSerial = new List<clsMatSerial>();
                        var _SerialData = new clsMatSerial();
                        _SerialData.MID = _selectedItem.Mid;
                        _SerialData.Serial = _selectedItem.Serial;
                        _SerialData.SaleVal= clsDbase.ToDouble( _selectedItem.Price);
                        _SerialData.Expense = _selectedItem.Cost;
                       _SerialData.ColorID=_selectedItem.ColorId;
                        _SerialData.SizeID = _selectedItem.SizeId;
                        _SerialData.GetXCenter = _selectedItem.XCenter;
                        _SerialData.Selected = true;
                        _SerialData.SerialJSON = _selectedItem.Serial;
                        _SerialData.GetXCenter = _selectedItem.JsonXCenter;
                        _SerialData.Quant = 1;
                        _SerialData.Price = clsDbase.ToDouble(_selectedItem.Price);
                        pSerial.Add(_SerialData);
                        await Navigation.PushAsync(new POSOrderPage(null, pSerial, 1));
                    }
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                catch (Exception ex)
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
            }
            finally
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }
      
    }
}

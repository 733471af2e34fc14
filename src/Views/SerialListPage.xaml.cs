/*
 * Lists serial-number movements of items, filtered by item, warehouse, reservation state, serial
 * text, date range and checked transaction kinds. The constructor starts LoadAllLists without
 * awaiting it. That method fills the pickers and the item, centre and image caches held in
 * clsCommon through IMainService, then the constructor sets the date range to the current month.
 * OnAppearing and the refresh button run ReadData, which builds a visMatSerialListFormInfo from
 * the controls, fetches rows, attaches cached item images and binds them to MainMenuLayout. A side
 * panel holding the filters slides in and out, with its state kept in ShowPanel1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using lanreTor.Models;
using lanreTor.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Res;
using Acr.UserDialogs;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class SerialListPage : ContentPage
    {
        /// <summary>
        /// Row last tapped, set only in OnItemTapped when the tap parameter is a
        /// visMatSerialListForm.
        /// </summary>
        visMatSerialListForm _selectedItem;
        IMainService appService;

        /// <summary>
        /// Whether the side panel should be open; OnOpenSideClicked flips it and ReadData resets it
        /// to false when it closes the panel.
        /// </summary>
        bool ShowPanel1;
        public SerialListPage()
        {
            InitializeComponent();
            appService = DependencyService.Get<IMainService>();
            // LoadAllLists is async void, so the constructor carries on before the lists arrive
            // and the first ReadData may see empty pickers.
            LoadAllLists();
            var today = DateTime.Now;
            // الأول من هذا الشهر
            var firstDay = new DateTime(today.Year, today.Month, 1);

            fDate.Date = firstDay;
            // The first day of next month minus one day gives the month's last day, such as the
            // 30th in a 30-day month or the 28th or 29th in February.
            tDate.Date = firstDay.AddMonths(1).AddDays(-1);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-queries with the current filters every time the page appears, not only on first
            // load.
            ReadData();
        }

        private async Task LoadXCenterData()
        {
            // While the service call is awaited, readers of clsCommon.XCenters see an empty list
            // rather than the previous one.
            clsCommon.XCenters = new List<VisXCenter>();
            clsCommon.XCenters = await appService.LoadxCenterList();
        }
        private async Task LoadXCenterDetailsData()
        {
            clsCommon.XCenterDetails = new List<VisXCenterDetails>();
            clsCommon.XCenterDetails = await appService.LoadxCenterDetailsList();
        }

        private async void LoadAllLists()
        {
            try
            {
                // The item list is fetched only when the shared cache is missing or empty;
                // otherwise the cached list is reused.
                if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
                {
                    clsCommon.ItemList = await appService.LoadItemsList(1);
                }

                // A null result from LoadItemsList throws here, and the outer catch then skips the
                // rest of the loading.
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (VisMobileItem obj in clsCommon.ItemList)
                    {
                        obj.FullName = clsCommon.IsArabic ? obj.NameOther : obj.NameEnglish;
                    }
                }
                try
                {
                    // A placeholder with Id 0 is put in front so that index 0 means no item
                    // filter, and ReadData then sends Mid 0. The inner catch keeps a picker error
                    // from stopping the loads below.
                    ItemNameList.ItemsSource = new List<VisMobileItem>(new[] { new VisMobileItem { Id = 0, FullName = AppResources.NotDefined, NameOther = "بدون تحديد", NameEnglish = "Not defined" } }.Concat(clsCommon.ItemList));
                    ItemNameList.SelectedIndex = 0;
                }
                catch (Exception) { }

                await LoadXCenterData();
                if (clsCommon.XCenters.Count > 0)
                {
                    foreach (VisXCenter obj in clsCommon.XCenters)
                    {
                        obj.Name = clsCommon.IsArabic ? obj.ANa : obj.ENa;
                    }
                }
                await LoadXCenterDetailsData();
                if (clsCommon.XCenterDetails.Count > 0)
                {
                    foreach (VisXCenterDetails obj in clsCommon.XCenterDetails)
                    {
                        obj.Name = clsCommon.IsArabic ? obj.ANa : obj.ENa;
                    }
                }

                // These Ids drive the filtering at the end of ReadData: 1 keeps rows with
                // IsBlocked 1, 2 keeps rows with IsBlocked 0, and 0 keeps all rows.
                List<LookupData> vLst = new List<LookupData>() {
                new LookupData{Id=0,Text=AppResources.NotDefined },
                new LookupData{Id=1,Text=AppResources.Reserved },
                new LookupData{Id=2,Text=AppResources.NotReserved }
            };
                TypeList.ItemsSource = vLst;
                TypeList.SelectedIndex = 0;

                List<VisStocks> objList = await appService.LoadStocksList(clsModule.GetBranchId);
                // cnt serves only to capture the Wid of the first warehouse returned. With
                // warehouses 5 and 8, wId is 5, which lands at index 1 after the placeholder is
                // inserted. With no warehouses, wId stays 0 and selects the placeholder.
                int cnt = 0; int wId = 0;
                foreach (VisStocks obj in objList)
                {
                    if (cnt == 0)
                    {
                        wId = obj.Wid;
                    }
                    // The language choice here comes from clsModule.Sty_Ar, while the other lists
                    // use clsCommon.IsArabic.
                    obj.FullName = (clsModule.Sty_Ar ? obj.ANa : obj.ENa);
                    cnt++;
                }
                objList.Insert(0, new VisStocks { Wid = 0, FullName = AppResources.NotDefined });
                StcList.ItemsSource = objList;
                // The first warehouse is selected by its Wid; the placeholder sits at index 0.
                StcList.SelectedIndex = objList.FindIndex(s => s.Wid == wId);

                // Item images are fetched once and cached in clsCommon; ReadData matches them to
                // rows by Mid.
                if (clsCommon.ItemImagesList == null || clsCommon.ItemImagesList.Count == 0)
                {
                    clsCommon.ItemImagesList = await clsCommon.appService.LoadItemsImageList();
                }
            }
            catch (Exception) { }
        }
        private async void ReadData()
        {
            visMatSerialListFormInfo vInfo = new visMatSerialListFormInfo();
            try
            {

                UserDialogs.Instance.ShowLoading("Please wait...");
                await Task.Delay(400);
                // The flag is cleared before the panel hides, so the next open click shows the
                // panel again.
                ShowPanel1 = false;
                await ToggleSidePanelAnimated(false);
                // A picker with nothing selected leaves the matching filter field at its default
                // value.
                var vItem = (VisMobileItem)ItemNameList.SelectedItem;
                if (vItem != null)
                {
                    vInfo.Mid = vItem.Id;
                }
                var vStk = (VisStocks)StcList.SelectedItem;
                if (vStk != null)
                {
                    vInfo.Wid = vStk.Wid;
                }

                vInfo.IsAdmin = true;

                LookupData _tp = (LookupData)TypeList.SelectedItem;
                if (_tp != null)
                {
                    vInfo.iType = _tp.Id;
                }
                vInfo.Serial = txtSerial.Text;

                // The dates are sent as short date strings, so their format follows the current
                // culture.
                vInfo.fDate = fDate.Date.ToShortDateString();
                vInfo.tDate = tDate.Date.ToShortDateString();

                vInfo.cmbInvTypes = new List<ComboBoxItemsWithCheck>();
                // Each checked box adds one entry with its ComboID, and each unchecked box yields
                // null, which the Where drops. With only chkPrz22 and chkPrz23 checked, the list
                // holds IDs 22 and 23.
                vInfo.cmbInvTypes.AddRange(new ComboBoxItemsWithCheck[]
              {        chkPrz20.IsChecked?new ComboBoxItemsWithCheck {ComboID=20,ComboTxt=AppResources.Purchase}:null,
                        chkPrz21.IsChecked?new ComboBoxItemsWithCheck {ComboID=21,ComboTxt=AppResources.Purchasesreturn} : null,
                        chkPrz22.IsChecked?new ComboBoxItemsWithCheck {ComboID=22,ComboTxt=AppResources.Sale}:null,
                        chkPrz23.IsChecked?new ComboBoxItemsWithCheck {ComboID=23,ComboTxt=AppResources.Sale_Return}:null,

                        chkPrz42.IsChecked?new ComboBoxItemsWithCheck {ComboID=42,ComboTxt=AppResources.Receiveissue}:null,
                        chkPrz43.IsChecked?new ComboBoxItemsWithCheck {ComboID=43,ComboTxt=AppResources.deliverissue}:null,

                        chkPrz31.IsChecked?new ComboBoxItemsWithCheck {ComboID=31,ComboTxt=AppResources.Transfer}:null,
                        chkPrz36.IsChecked?new ComboBoxItemsWithCheck {ComboID=36,ComboTxt=AppResources.PurchaseOrder}:null,
                        chkPrz37.IsChecked?new ComboBoxItemsWithCheck {ComboID=37,ComboTxt=AppResources.SalesOrder}:null

             }.Where(x => x != null));

                List<visMatMovesSerialReport2> vList = await clsCommon.appService.ReadMatSerialTransactions(vInfo);
                if (clsCommon.ItemImagesList != null)
                {
                    foreach (visMatMovesSerialReport2 dtl in vList)
                    {
                        if (clsCommon.ItemImagesList.Count() > 0)
                        {
                            // The first image whose Mid matches the row is used, and its Base64
                            // text is cleaned before it is bound.
                            VisMobileMatImages img = clsCommon.ItemImagesList.Where(i => i.Mid == dtl.Mid).FirstOrDefault();
                            if (img != null)
                            {
                                dtl.Image = CleanBase64(img.Image);
                            }
                        }
                    }
                }

                // With no type selected yet (the lists still loading), the list is not filtered.
                if (_tp?.Id == 1) { vList = vList.Where(s => s.IsBlocked == 1).ToList(); }
                if (_tp?.Id == 2) { vList = vList.Where(s => s.IsBlocked == 0).ToList(); }

                // The list is bound only after the type filter runs, and the loading dialog is
                // closed on both the success path and the failure path.
                BindableLayout.SetItemsSource(MainMenuLayout, vList);
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // On any failure the loading dialog is closed and the previously bound rows stay
                // on screen.
                UserDialogs.Instance.HideLoading();

            }
        }


        private async Task ToggleSidePanelAnimated(bool show)
        {
            if (show)
            {
                // The panel starts 250 units to the left, off-screen, before it is made visible,
                // so it slides in over 200 ms. Hiding reverses this and sets IsVisible false only
                // after the slide ends.
                SidePanel1.TranslationX = -250;

                SidePanel1.IsVisible = true;
                await SidePanel1.TranslateTo(0, 0, 200); // سلس
            }
            else
            {
                await SidePanel1.TranslateTo(-250, 0, 200);
                SidePanel1.IsVisible = false;
            }

        }
        /// <summary>
        /// Returns null for blank input. Otherwise it drops everything up to the first comma, then
        /// trims, removes CR, LF and quote characters, so "data:image/png;base64,AAAA\n" becomes
        /// "AAAA".
        /// </summary>
        private string CleanBase64(string base64)
        {
            if (string.IsNullOrWhiteSpace(base64))
                return null;

            // إذا فيه PREFIX مثل data:image/jpeg;base64,
            int index = base64.IndexOf(',');
            if (index >= 0)
                base64 = base64.Substring(index + 1);

            // إزالة الفراغات والأسطر الجديدة
            base64 = base64.Trim();
            base64 = base64.Replace("\r", "").Replace("\n", "");

            // إزالة علامات الاقتباس لو باقية
            base64 = base64.Replace("\"", "").Replace("'", "");

            return base64;
        }

        void OnRefreshClicked(object sender, EventArgs e)
        {
            ReadData();
        }

        /// <summary>
        /// Flips the flag first and then animates toward the new state, so repeated clicks
        /// alternate between opening and closing.
        /// </summary>
        async void OnOpenSideClicked(object sender, EventArgs e)
        {
            ShowPanel1 = !ShowPanel1;
            await ToggleSidePanelAnimated(ShowPanel1);
        }
        /// <summary>
        /// Every Frame in MainMenuLayout is reset to white first, so at most one row stays
        /// highlighted. The sender is coloured only when the tap parameter is a
        /// visMatSerialListForm, and any exception is swallowed.
        /// </summary>
        void OnItemTapped(object sender, EventArgs e)
        {
            try
            {
                // نعيد كل الفريمات الموجودة إلى اللون الافتراضي
                foreach (var child in MainMenuLayout.Children)
                {
                    if (child is Frame frame)
                        frame.BackgroundColor = Color.White;
                }

                // ناخذ البيانات المربوطة بالـ Tapped
                if ((e as TappedEventArgs)?.Parameter is visMatSerialListForm tappedItem)
                {
                    _selectedItem = tappedItem;

                    // نلون العنصر الذي اخترناه فقط
                    if (sender is Frame selectedFrame)
                        selectedFrame.BackgroundColor = Color.LightSteelBlue;
                }
            }
            catch (Exception ex)
            {
            }
        }


    }
}

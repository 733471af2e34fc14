/*
 * Runs an inventory report page that shows either a serial movement report or an XCenter report in
 * one shared grid control. The constructor loads item and XCenter lists into pickers, caching them
 * in static clsCommon lists, and sets up the serial grid columns. The Serial and XCenter buttons
 * set GetTp, which chooses the visible filter controls and the grid column layout.
 * OnRefreshClicked builds filters from pickers, dates and type checkboxes, then calls the service
 * method that matches GetTp. A side filter panel slides in and out, and a grid tap or a refresh
 * closes it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using lanreTor.Controls;
using lanreTor.Helpers;
using lanreTor.Models;
using lanreTor.Res;
using lanreTor.Services;
using lanreTor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportForm : ContentPage
    {
        /// <summary>
        /// Same object as BindingContext; OnRefreshClicked checks its lstItemsPOSData,
        /// ItemXCRVertical and ItemXCRHorizotal properties before reading the matching picker
        /// selections.
        /// </summary>
        ReportFormViewModel _viewModel;
        IMainService appService;
        const uint AnimationSpeed = 250;
        /// <summary>
        /// Tracks whether the side panel is shown; OnOpenSideClicked flips it, and a grid tap or a
        /// refresh clears it before animating the panel away.
        /// </summary>
        bool ShowPanel1;
        /// <summary>
        /// Report mode: 1 for serial and 2 for XCenter. Starts at 1 to match the serial columns the
        /// constructor sets up; the Serial and XCenter buttons change it.
        /// </summary>
        int GetTp = 1;

        public ReportForm()
        {
            InitializeComponent();
            appService = DependencyService.Get<IMainService>();

            // One instance serves as both binding target and field, so code reads the selections
            // that XAML bindings write into it.
            BindingContext = _viewModel = new ReportFormViewModel();

            // LoadAllLists is async void and not awaited, so the pickers fill in after the
            // constructor returns.
            LoadAllLists();
            ResetSerialGridData();
            // Tapping any grid row closes the side panel if it is open.
            MySerialReportControl.ItemTapped += MySerialReportControl_ItemTapped;
        }
        /// <summary>
        /// The item list is fetched only when clsCommon.ItemList is null or empty, so it is reused
        /// across page instances. The two XCenter lists are fetched again on every call. Display
        /// names are reassigned from the Arabic or English field before each list is bound.
        /// </summary>
        async void LoadAllLists()
        {
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await appService.LoadItemsList(0);
            }

            if (clsCommon.ItemList.Count > 0)
            {
                foreach (var itm in clsCommon.ItemList)
                {
                    // Rewriting FullName on every load makes the picker follow the current
                    // language, even when the list came from the cache.
                    itm.FullName = clsCommon.IsArabic ? itm.NameOther : itm.NameEnglish;
                }
                ItemNameList.ItemsSource = clsCommon.ItemList;
            }

            // Each load is awaited in turn, so the XCenter pickers are filled only after the item
            // picker.
            await LoadXCenterData();
            if (clsCommon.XCenters.Count > 0)
            {
                foreach (var itm in clsCommon.XCenters)
                {
                    itm.Name = clsCommon.IsArabic ? itm.ANa : itm.ENa;
                }
                XCRVertical.ItemsSource = clsCommon.XCenters;
            }

            await LoadXCenterDetailsData();
            if (clsCommon.XCenterDetails.Count > 0)
            {
                foreach (var itm in clsCommon.XCenterDetails)
                {
                    itm.Name = clsCommon.IsArabic ? itm.ANa : itm.ENa;
                }
                XCRHorizotal.ItemsSource = clsCommon.XCenterDetails;
            }
        }
        /// <summary>
        /// Instant show and hide with no animation; the 250 width matches the -250 offset the
        /// animated version slides from.
        /// </summary>
        void ToggleSidePanel(bool show)
        {
            if (show)
            {
                SidePanel1.WidthRequest = 250;
                SidePanel1.IsVisible = true;
            }
            else
            {
                SidePanel1.IsVisible = false;
            }
        }
        /// <summary>
        /// The panel is moved off-screen by 250 units to the left.
        /// </summary>
        async Task ToggleSidePanelAnimated(bool show)
        {
            // Toggle side panel visibility with a slide transition
            if (show)
            {
                // Slide the panel in from the left
                SidePanel1.TranslationX = -250;
                // Visibility is set before the slide so the slide-in can be seen; on hide it is
                // cleared only after the slide-out finishes.
                SidePanel1.IsVisible = true;
                await SidePanel1.TranslateTo(0, 0, 200);
            }
            else
            {
                // Slide the panel out of view
                await SidePanel1.TranslateTo(-250, 0, 200);
                SidePanel1.IsVisible = false;
            }
        }
        async void MySerialReportControl_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Ensure the side panel is hidden when a grid item is clicked
            if (ShowPanel1)
            {
                ShowPanel1 = false;
                await ToggleSidePanelAnimated(ShowPanel1);
            }
        }
        /// <summary>
        /// Serial layout with 19 columns. XCenter takes the leftover width (Star). The last three
        /// columns have zero width, so IID, PropId and Tp stay bound in each row but are not shown.
        /// </summary>
        void ResetSerialGridData()
        {
            MySerialReportControl.DataFontSize = 16;
            MySerialReportControl.HeaderFontSize = 16;
            MySerialReportControl.HeaderBackgroundColor = Color.Silver;
            // Assigning a new list replaces the whole column set, which is how the grid switches
            // between the two report layouts.
            MySerialReportControl.Columns = new List<GridDataColumnDefinition>
            {
              new GridDataColumnDefinition { HeaderText = AppResources.Serial, BindingPath = "Serial", ColumnType = "Text", Width = new GridLength(140) },
              new GridDataColumnDefinition { HeaderText =AppResources.Date , BindingPath = "Date", ColumnType = "Text", Width = new GridLength(90) },
              new GridDataColumnDefinition { HeaderText = AppResources.Number, BindingPath = "iNum", ColumnType = "Text", Width = new GridLength(80) },
              new GridDataColumnDefinition { HeaderText = AppResources.Item , BindingPath = "Mid", ColumnType = "Text", Width = new GridLength(200) },
              new GridDataColumnDefinition { HeaderText = AppResources.Type , BindingPath = "iType", ColumnType = "Text", Width = new GridLength(120) },
              new GridDataColumnDefinition { HeaderText =AppResources.FromStock, BindingPath = "Wid", ColumnType = "Text", Width = new GridLength(130) },
              new GridDataColumnDefinition { HeaderText =AppResources.ToStock, BindingPath = "Wid2", ColumnType = "Text", Width = new GridLength(130) },
              new GridDataColumnDefinition { HeaderText = AppResources.Price, BindingPath = "Price", ColumnType = "Text", Width = new GridLength(120) },
              new GridDataColumnDefinition { HeaderText = AppResources.Input, BindingPath = "QtyIn", ColumnType = "Text", Width = new GridLength(120) },
              new GridDataColumnDefinition { HeaderText = AppResources.Output, BindingPath = "QtyOut", ColumnType = "Text", Width = new GridLength(120) },
              new GridDataColumnDefinition { HeaderText = AppResources.Balance , BindingPath = "Balance", ColumnType = "Text", Width = new GridLength(120) },
              new GridDataColumnDefinition { HeaderText = AppResources.Color , BindingPath = "ColorId", ColumnType = "Text", Width = new GridLength(120) },
              new GridDataColumnDefinition { HeaderText = AppResources.Size, BindingPath = "SizeId", ColumnType = "Text", Width = new GridLength(120) },
              new GridDataColumnDefinition { HeaderText = AppResources.Location , BindingPath = "iLocation", ColumnType = "Text", Width = new GridLength(120) },
              new GridDataColumnDefinition { HeaderText = AppResources.Note  , BindingPath = "Note", ColumnType = "Text", Width = new GridLength(300) },
              new GridDataColumnDefinition { HeaderText = AppResources.XCenter , BindingPath = "XCenter", ColumnType = "Text", Width = GridLength.Star },
              new GridDataColumnDefinition { HeaderText = "IID" , BindingPath = "IID", Width = new GridLength(0) },
              new GridDataColumnDefinition { HeaderText = "PropId" , BindingPath = "PropId", Width = new GridLength(0) },
              new GridDataColumnDefinition { HeaderText = "Tp" , BindingPath = "Tp", Width = new GridLength(0) }
            };
        }
        /// <summary>
        /// XCenter layout: the XCenter column has zero width and is hidden, Qty is fixed at 80, and
        /// Info fills the rest.
        /// </summary>
        void ResetXCenterGridData()
        {
            MySerialReportControl.DataFontSize = 16;
            MySerialReportControl.HeaderFontSize = 16;
            MySerialReportControl.HeaderBackgroundColor = Color.Silver;
            MySerialReportControl.Columns = new List<GridDataColumnDefinition>
            {
              new GridDataColumnDefinition { HeaderText = AppResources.XCenter , BindingPath = "XCenter", ColumnType = "Text", Width = new GridLength(0) },
              new GridDataColumnDefinition { HeaderText = AppResources.Quantity , BindingPath = "Qty", ColumnType = "Text", Width = new GridLength(80) },
              new GridDataColumnDefinition { HeaderText = AppResources.Info, BindingPath = "Info", ColumnType = "Text", Width = GridLength.Star }
            };
        }

        /// <summary>
        /// Switches to serial mode: shows the serial entry, hides both XCenter pickers and clears
        /// rows so old data is not shown under the new columns.
        /// </summary>
        private async void OnSerialClicked(object sender, EventArgs e)
        {
            GetTp = 1;
            lblSerial.IsVisible = true;
            txtSerial.IsVisible = true;
            lblXCRVertical.IsVisible = false;
            XCRVertical.IsVisible = false;
            lblXCRHorizotal.IsVisible = false;
            XCRHorizotal.IsVisible = false;
            ResetSerialGridData();
            MySerialReportControl.ItemsSource = null;
        }
        /// <summary>
        /// Mirror of OnSerialClicked for mode 2: hides the serial entry, shows the XCenter pickers
        /// and clears the grid.
        /// </summary>
        private void OnXCenterClicked(object sender, EventArgs e)
        {
            GetTp = 2;
            lblSerial.IsVisible = false;
            txtSerial.IsVisible = false;
            lblXCRVertical.IsVisible = true;
            XCRVertical.IsVisible = true;
            lblXCRHorizotal.IsVisible = true;
            XCRHorizotal.IsVisible = true;
            ResetXCenterGridData();
            MySerialReportControl.ItemsSource = null;
        }
        /// <summary>
        /// The shared list is replaced by the service result, and LoadAllLists reads its Count
        /// straight after.
        /// </summary>
        async Task LoadXCenterData()
        {
            clsCommon.XCenters = new List<VisXCenter>();
            clsCommon.XCenters = await appService.LoadxCenterList();
        }
        async Task LoadXCenterDetailsData()
        {
            clsCommon.XCenterDetails = new List<VisXCenterDetails>();
            clsCommon.XCenterDetails = await appService.LoadxCenterDetailsList();
        }

        /// <summary>
        /// Shows a loading dialog, closes the side panel, reloads empty XCenter caches, gathers
        /// filters and loads the report for the current GetTp into the grid.
        /// </summary>
        private async void OnRefreshClicked(object sender, EventArgs e)
        {
            try
            {
                // Waits 400 ms before the loading dialog appears.
                await Task.Delay(400);
                UserDialogs.Instance.ShowLoading("Please wait... Loading");

                if (ShowPanel1)
                {
                    ShowPanel1 = false;
                    await ToggleSidePanelAnimated(ShowPanel1);
                }

                // `?.Count == 0` is true only for a non-null empty list; a null list compares as
                // false and is not reloaded here.
                if (clsCommon.XCenters?.Count == 0)
                {
                    clsCommon.XCenters = await appService.LoadxCenterList();
                }
                if (clsCommon.XCenterDetails?.Count == 0)
                {
                    clsCommon.XCenterDetails = await appService.LoadxCenterDetailsList();
                }

                int iTp = 0;
                int XhzId = 0;
                int iId = 0;

                // The item id is read from the picker's SelectedItem, guarded by the view model
                // property rather than the picker itself.
                if (_viewModel.lstItemsPOSData != null)
                {
                    iId = ((VisMobileItem)ItemNameList.SelectedItem).Id;
                }
                if (_viewModel.ItemXCRVertical != null)
                {
                    XhzId = ((VisXCenter)XCRVertical.SelectedItem).Id;
                }
                // When both XCenter pickers have a selection, the horizontal picker's id
                // overwrites the vertical one.
                if (_viewModel.ItemXCRHorizotal != null)
                {
                    XhzId = ((VisXCenterDetails)XCRHorizotal.SelectedItem).Id;
                }

                // Dates are sent as strings in the current culture's short date format.
                var MyFDate = fDate.Date.ToShortDateString();
                var MyTDate = tDate.Date.ToShortDateString();
                string MyTypeId = "";

                // Builds a comma-separated list of checked type codes in a fixed order; for
                // example, checking boxes 20 and 22 gives "20,22", and checking none gives an
                // empty string.
                if (MyCheckBox20.IsChecked)
                {
                    MyTypeId += MyTypeId == "" ? "20" : ",20";
                }
                if (MyCheckBox23.IsChecked)
                {
                    MyTypeId += MyTypeId == "" ? "23" : ",23";
                }
                if (MyCheckBox43.IsChecked)
                {
                    MyTypeId += MyTypeId == "" ? "43" : ",43";
                }
                if (MyCheckBox21.IsChecked)
                {
                    MyTypeId += MyTypeId == "" ? "21" : ",21";
                }
                if (MyCheckBox22.IsChecked)
                {
                    MyTypeId += MyTypeId == "" ? "22" : ",22";
                }
                if (MyCheckBox42.IsChecked)
                {
                    MyTypeId += MyTypeId == "" ? "42" : ",42";
                }
                if (MyCheckBox31.IsChecked)
                {
                    MyTypeId += MyTypeId == "" ? "31" : ",31";
                }
                if (MyCheckBox36.IsChecked)
                {
                    MyTypeId += MyTypeId == "" ? "36" : ",36";
                }
                if (MyCheckBox37.IsChecked)
                {
                    MyTypeId += MyTypeId == "" ? "37" : ",37";
                }

                // Separate input and output code lists for the XCenter report, built only from the
                // 20/23/43 and 21/22/42 boxes; boxes 31, 36 and 37 feed only MyTypeId.
                string MyTypeIn = "";
                if (MyCheckBox20.IsChecked)
                {
                    MyTypeIn += MyTypeIn == "" ? "20" : ",20";
                }
                if (MyCheckBox23.IsChecked)
                {
                    MyTypeIn += MyTypeIn == "" ? "23" : ",23";
                }
                if (MyCheckBox43.IsChecked)
                {
                    MyTypeIn += MyTypeIn == "" ? "42" : ",42";
                }
                 
                string MyTypeOut = "";
                if (MyCheckBox21.IsChecked)
                {
                    MyTypeOut += MyTypeOut == "" ? "21": ",21";
                }
                if (MyCheckBox22.IsChecked)
                {
                    MyTypeOut += MyTypeOut == "" ? "22": ",22";
                }
                if (MyCheckBox42.IsChecked)
                {
                    MyTypeOut += MyTypeOut == "" ? "43" : ",43";
                }

                // The columns are reset before loading so they match the result type. iTp stays 0,
                // and txtSerial.Text is passed in both modes even though the entry is hidden in
                // mode 2.
                switch (GetTp)
                {
                    case 1:
                        ResetSerialGridData();
                        var xxx = await appService.LoadSerialReportData(iTp, iId, txtSerial.Text, MyFDate, MyTDate, MyTypeId);
                        MySerialReportControl.ItemsSource = null;
                        MySerialReportControl.ItemsSource = xxx;
                        break;
                    case 2:
                        ResetXCenterGridData();
                        var yyy = await appService.LoadXCenterReportData(iTp, iId, txtSerial.Text, MyFDate, MyTDate, MyTypeIn, MyTypeOut);
                        MySerialReportControl.ItemsSource = null;
                        MySerialReportControl.ItemsSource = yyy;
                        break;
                }
            }
            catch (Exception)
            {
                // Exceptions are dropped without a message; after this 2-second wait and hide, the
                // finally block still runs its own wait and hide.
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                // Runs on success and failure alike, so the loading dialog stays up for 2 seconds
                // after the work ends.
                await Task.Delay(2000);
                UserDialogs.Instance.HideLoading();
            }

        }
        /// <summary>
        /// The panel toggles only in modes 1 and 2, the only values the Serial and XCenter buttons
        /// set; any other GetTp value leaves it unchanged.
        /// </summary>
        private async void OnOpenSideClicked(object sender, EventArgs e)
        {
            switch (GetTp)
            {
                case 1:
                case 2:
                    ShowPanel1 = !ShowPanel1;
                    await ToggleSidePanelAnimated(ShowPanel1);
                    break;
            }
        }

    }
}

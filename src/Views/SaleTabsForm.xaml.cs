/*
 * Runs a point-of-sale sales page: it fills shared lookup lists held on clsCommon (items, units,
 * images, prices, customers, accounts, currencies, invoice properties), gives each entry a display
 * name in Arabic or English, hides categories the branch may not use, binds the lists to the page
 * controls and asks the service for the next invoice number. An existing invoice is shown by
 * rebuilding the view model's grid lines from its stored details, using the cached items and
 * units, and then recomputing the summaries. Payment mode and edit state switch the payment,
 * header and customer controls on or off. The page shares state through static clsCommon and
 * clsModule members and the POSViewModel. OnAppearing sets that view model as BindingContext last.
 * The async void loaders are not awaited by anything shown, so they can run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using lanreTor.Models;
using lanreTor.Res;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaleTabsForm : ContentPage
    {
        #region Fields
        // The page state the pieces share: view model, services, document property, printer and
        // report layout. Set by the constructor and by LoadAllLists/ReadReportData.
        ViewModels.POSViewModel _viewModel;
        public Nullable<Guid> InvGuid;
        private Services.IBlueToothService _blueToothService;
        private string lang = "en";
        private string SelectedDevice;

        /// <summary>
        /// Bindable size value: the setter raises PropertyChanged under this exact name so XAML
        /// bound to DetailTabletSize updates; OnAppearing fills it from stored preferences.
        /// </summary>
        public double DetailTabletSize
        {
            get { return _detailTabletSize; }
            set
            {
                _detailTabletSize = value;
                OnPropertyChanged("DetailTabletSize");
            }
        }
        private double _detailTabletSize;

        /// <summary>
        /// Set to true while LoadAllLists works and around each swap of itemListGrid.ItemsSource;
        /// that method's finally block always puts it back to false, even after a swallowed
        /// exception.
        /// </summary>
        private bool IsRead;
        private long rptOpt;
        private bool GetEdit;
        /// <summary>
        /// Matched against ZPRID to pick the invoice property, and passed with GetTp to
        /// NextInvoiceNumber when a new number is requested.
        /// </summary>
        private int GetPropId { get; set; }
        public int GetTp { get; set; }
        private int GetOrderId;
        private string base64Header = "";
        private string base64Footer = "";
        private string HeaderLeft = "";
        private string HeaderCenter = "";
        private string HeaderRight = "";
        private string FooterLeft = "";
        private string FooterCenter = "";
        private string FooterRight = "";
        private int HeaderHi = 200;
        private int FooterHi = 200;
        string colsTitle = "";
        string colsName = "";
        private string invPropHeader = "";
        private string invPropFooter = "";
        private int PropAccDC;
        bool ToPrinter = false;
        bool MsgPrinter = false;
        bool AllowPrint = true;
        /// <summary>
        /// Read by SetHowBill: zero or below leaves every payment choice open; 1, 2 and 3 lock the
        /// page to InvOnCash, InvOnCreate and InvOnBank respectively.
        /// </summary>
        private int HowBillProp;
        bool DelegateIsUser = false;
        bool SaleZeroBal = false;
        private string entGetGUID = "";
        private int entGetTp = 0;

        // Values of the invoice being printed (PrintCommand).
        private string iMyNumber = "";
        private string iMyDate = "";
        private string iMyTime = "";
        private string iMyAmount = "";
        private string iMyRowDis = "";
        private string iMyDiscount = "";
        private string iMyTax = "";
        private string iMyNote = "";
        private VisMobileCustomer iAgentInfo;

        // Serial numbers of the selected line (InvoiceSerial part).
        private List<clsMatSerial> matSerials = new List<clsMatSerial>();
        private List<clsMatSerial> GetMatSerLs = new List<clsMatSerial>();
        #endregion

        #region Custom Control loading
        /// <summary>
        /// Defines the invoice grid's columns. The list order is the display order, and each column
        /// binds by name to a property of the row objects.
        /// </summary>
        private void ReadVisGridData()
        {
            MyGridControl.DataFontSize = 16;
            MyGridControl.HeaderFontSize = 16;
            MyGridControl.HeaderBackgroundColor = Color.LightSkyBlue;

            // The first seven columns are visible, and Note takes the remaining width as one star.
            // The five zero-width columns that follow bind ItemUnitId, GetUnit, PriceIncludeTax,
            // GetCu and ItemCode, so these values stay with each row without being shown.
            MyGridControl.Columns = new List<GridDataColumnDefinition>
            {
                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Item_Name,
                    BindingPath = "GetItemName",
                    Width = new GridLength(260),
                },
                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Qty,
                    BindingPath = "GetQuant",
                    Width = new GridLength(60),
                },
                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Price,
                    BindingPath = "GetPrice",
                    Width = new GridLength(100)
                },
                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Total,
                    BindingPath = "GetTotal",
                    Width = new GridLength(110)
                },
                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Discount,
                    BindingPath = "GetDis",
                    Width = new GridLength(90)
                },
                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Tax,
                    BindingPath = "GetTaxRate",
                    Width = new GridLength(70)
                },
                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Note,
                    BindingPath = "GetNote",
                    Width = new GridLength(1, GridUnitType.Star)
                },
                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Price,
                    BindingPath = "ItemUnitId",
                    Width = new GridLength(0)
                },

                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Price,
                    BindingPath = "GetUnit",
                    Width = new GridLength(0)
                },
                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Price,
                    BindingPath = "PriceIncludeTax",
                    Width = new GridLength(0)
                },

                new GridDataColumnDefinition
                {
                    HeaderText = AppResources.Price,
                    BindingPath = "GetCu",
                    Width = new GridLength(0)
                },

                           new GridDataColumnDefinition

                {
                    HeaderText = AppResources.Price,
                    BindingPath = "ItemCode",
                    Width = new GridLength(0)
                },

            };
        }

        /// <summary>
        /// Only makes the grid recompute its layout; the widths themselves come from the
        /// definitions in ReadVisGridData.
        /// </summary>
        private void AdjustColumnWidth()
        {
            MyGridControl.RefreshLayout();
        }
        #endregion

        #region Read Default Invoice Properties
        /// <summary>
        /// Reads the POS session for the current user (first argument 0) and copies its id, name
        /// and date into clsModule statics. When no session comes back, or the call throws, the
        /// statics keep their previous values and no error is shown.
        /// </summary>
        private async void GetSessionInfo()
        {
            try
            {
                VisMobileSession vs = await clsDbase.GetPOSSession(0, clsModule.GetUID);
                if (vs != null)
                {
                    clsModule.GetSessionId = vs.GetSessionId;
                    clsModule.GetSessionName = vs.GetSessionName;
                    clsModule.GetSessionDate = vs.GetSessionDate;
                }
            }
            catch (Exception)
            { }
        }
        #endregion

        #region Payment state
        /// <summary>
        /// Applies HowBillProp to the three payment options, each with a choice control and a value
        /// control, and sets the matching checked flags on the view model. Example: HowBillProp 2
        /// enables only InvOnCreate and InvCreateValue and checks only InvOnCreateChecked. A
        /// positive value other than 1, 2 or 3 matches no branch and changes nothing.
        /// </summary>
        private void SetHowBill()
        {
            if (HowBillProp > 0)
            {
                if (HowBillProp == 1)
                {
                    InvOnCash.IsEnabled = true;
                    InvOnCreate.IsEnabled = false;
                    InvOnBank.IsEnabled = false;
                    InvCashValue.IsEnabled = true;
                    InvCreateValue.IsEnabled = false;
                    InvBankValue.IsEnabled = false;
                    _viewModel.InvOnCashChecked = true;
                    _viewModel.InvOnCreateChecked = false;
                    _viewModel.InvOnBankChecked = false;
                }

                if (HowBillProp == 2)
                {
                    InvOnCash.IsEnabled = false;
                    InvOnCreate.IsEnabled = true;
                    InvOnBank.IsEnabled = false;
                    InvCashValue.IsEnabled = false;
                    InvCreateValue.IsEnabled = true;
                    InvBankValue.IsEnabled = false;
                    _viewModel.InvOnCashChecked = false;
                    _viewModel.InvOnCreateChecked = true;
                    _viewModel.InvOnBankChecked = false;
                }

                if (HowBillProp == 3)
                {
                    InvOnCash.IsEnabled = false;
                    InvOnCreate.IsEnabled = false;
                    InvOnBank.IsEnabled = true;
                    InvCashValue.IsEnabled = false;
                    InvCreateValue.IsEnabled = false;
                    InvBankValue.IsEnabled = true;
                    _viewModel.InvOnCashChecked = false;
                    _viewModel.InvOnCreateChecked = false;
                    _viewModel.InvOnBankChecked = true;
                }
            }
            else
            {
                // With no fixed mode, every option stays usable and cash is checked by default.
                InvOnCash.IsEnabled = true;
                InvOnCreate.IsEnabled = true;
                InvOnBank.IsEnabled = true;
                InvCashValue.IsEnabled = true;
                InvCreateValue.IsEnabled = true;
                InvBankValue.IsEnabled = true;
                _viewModel.InvOnCashChecked = true;
                _viewModel.InvOnCreateChecked = false;
                _viewModel.InvOnBankChecked = false;
            }
        }

        /// <summary>
        /// Locks or unlocks the header fields, payment controls and customer pickers as one group,
        /// based on the view model's edit flag.
        /// </summary>
        private void GetFieldState()
        {
            // A false GetEdit gives true here, so these controls are enabled only when an existing
            // invoice is not being edited; in edit mode all twelve are disabled.
            bool blnIsEdit = _viewModel.GetEdit == false ? true : false;

            MyNumber.IsEnabled = blnIsEdit;
            MyDate.IsEnabled = blnIsEdit;
            MyTime.IsEnabled = blnIsEdit;
            MyDiscount.IsEnabled = blnIsEdit;

            InvOnCash.IsEnabled = blnIsEdit;
            InvOnCreate.IsEnabled = blnIsEdit;
            InvOnBank.IsEnabled = blnIsEdit;
            InvCashValue.IsEnabled = blnIsEdit;
            InvCreateValue.IsEnabled = blnIsEdit;
            InvBankValue.IsEnabled = blnIsEdit;

            CustomerCode.IsEnabled = blnIsEdit;
            MyCustomerList.IsEnabled = blnIsEdit;
        }
        #endregion

        #region Get Item Data and Search By Barcode

        /// <summary>
        /// Returns the cached item whose Id equals Mid, or null when none matches. The indexed loop
        /// repeats the search only after the LINQ pass returns null. The loop reads ItemList
        /// without a null check, so the list must exist by then.
        /// </summary>
        private VisMobileItem GetItemData(int Mid)
        {
            VisMobileItem m = null;
            if (clsCommon.ItemList != null)
                m = clsCommon.ItemList.Where(x => x.Id == Mid).FirstOrDefault();

            if (m == null)
            {
                for (int i = 0; i < (clsCommon.ItemList.Count); i++)
                {
                    if (clsCommon.ItemList[i].Id == Mid)
                    {
                        m = clsCommon.ItemList[i];
                        break;
                    }
                }
            }
            return m;
        }


        /// <summary>
        /// Same lookup for units: returns the first cached unit row whose Uid equals getUID, or
        /// null. It relies on ItemUnitsList being non-null whenever the first search finds nothing.
        /// </summary>
        private VisMatUnits GetItemUnitData(int getUID)
        {
            VisMatUnits uom = null;
            if (clsCommon.ItemUnitsList != null)
                uom = clsCommon.ItemUnitsList.Where(u => u.Uid == getUID).FirstOrDefault();


            if (uom == null)
            {
                for (int i = 0; i < (clsCommon.ItemUnitsList.Count); i++)
                {
                    if (clsCommon.ItemUnitsList[i].Uid == getUID)
                    {
                        uom = clsCommon.ItemUnitsList[i];
                        break;
                    }
                }
            }
            return uom;
        }
        #endregion
        #region Read Invoice For Edit And Print 

        /// <summary>
        /// Loads a stored invoice and rebuilds the page from it: header fields, the customer for
        /// HowBill 2, and one grid line per detail whose item is still in the cache. At the end the
        /// view model recomputes its totals.
        /// </summary>
        private async void ReadInvData(Guid? invGuid)
        {
            VisMobileItem dtlItem = new VisMobileItem();
            VisMatUnits itemUom = new VisMatUnits();

            // The item and unit caches are filled first, because GetItemData and GetItemUnitData
            // below search only these lists.
            if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
            {
                clsCommon.ItemList = await clsCommon.appService.LoadItemsList(0);
            }

            // ItemUnitsList is read without a null check, so it must already exist. Freshly loaded
            // units get a FullName in the active language.
            if (clsCommon.ItemUnitsList.Count == 0)
            {
                clsCommon.ItemUnitsList = await clsCommon.appService.LoadItemUnitsList();

                foreach (var units in clsCommon.ItemUnitsList)
                {
                    units.FullName = clsCommon.IsArabic ? units.uANa : units.uENa;
                }
            }

            // Reading invGuid.Value throws InvalidOperationException when no Guid is passed, so
            // callers must supply one.
            VisInvoiceInfo invDta = await clsCommon.appService.GetInvoiceByGuidAsync(invGuid.Value);

            if (invDta != null)
            {
                MyNumber.Text = invDta.GetINum;
                MyDate.Date = invDta.GetIDate;
                var mystartTime = Convert.ToDateTime(invDta.GetC_Time).TimeOfDay;
                // Only the time-of-day part of GetC_Time goes to the time picker; the date comes
                // from GetIDate.
                MyTime.Time = Convert.ToDateTime(invDta.GetC_Time).TimeOfDay;
                MyDiscount.Text = invDta.GetDis.ToString();
                MyTax.Text = invDta.GetTaxTotal.ToString();
                MyAmount.Text = invDta.GetTotal.ToString();
                MyRowDis.Text = _viewModel.ItemsRowDisTot.ToString();

                // For HowBill 2 the customer whose Aid equals the invoice's GetDebt is selected in
                // the picker and on the view model. If none matches, the previous selection stays.
                if (invDta.GetHowBill == 2 ) //Acc from invoice
                {
                    for (int i = 0; i < (clsCommon.CustomerList.Count); i++)
                    {
                        if(clsCommon.CustomerList[i].Aid == invDta.GetDebt)
                        {
                            MyCustomerList.SelectedIndex = i;
                            _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                            break;
                        }
                    }
                }
                // Numbering counts only the lines that are kept, so GetOrd stays contiguous, for
                // example 1, 2, 3, even when a detail in between is skipped.
                int rowNumber = 1;
                _viewModel.UserGridList = new ObservableCollection<VisMatMoves>();
                foreach (VisMatMoves dtl in invDta.Details)
                {
                    dtlItem = GetItemData(dtl.GetMID);
                    // A detail whose item is not in the cached item list is left out of the grid
                    // entirely.
                    if (dtlItem != null)
                    {
                        itemUom = GetItemUnitData(dtl.GetUID);

                        VisMatMoves m = new VisMatMoves();

                        m.GetMID = dtl.GetMID;
                        m.GetENa = dtlItem.NameEnglish;
                        m.GetUENa = (clsCommon.IsArabic ? itemUom?.uANa : itemUom?.uENa);
                        // In Arabic the line name is NameOther alone; otherwise it is the English
                        // name followed by the unit in brackets, for example "Widget [Box]".
                        m.GetItemName = (clsCommon.IsArabic ? dtlItem.NameOther : dtlItem.NameEnglish + " [" + (clsCommon.IsArabic ? itemUom?.uANa : itemUom?.uENa) + "]");
                        m.GetQuant = dtl.GetQuant;
                        m.GetPrice = dtl.GetPrice;
                        // Line total is recomputed as quantity times price, for example 3 × 2.5 =
                        // 7.5, without discount or tax.
                        m.GetTotal = dtl.GetQuant * dtl.GetPrice;
                        m.GetTaxRate = dtl.GetTaxRate;
                        m.GetOrd = rowNumber;
                        m.PriceIncludeTax = dtl.PriceIncludeTax;
                        m.GetCode = dtl.GetCode;
                        m.GetCu = dtl.GetCu;
                        m.GetUnit = dtl.GetUnit;
                        m.GetCh = dtl.GetCh;
                        m.GetPrice01 = dtl.GetPrice01;
                        m.GetPrice02 = dtl.GetPrice02;
                        m.GetPrice03 = dtl.GetPrice03;
                        // The sale price is taken from the stored detail's GetPrice04.
                        m.GetSalePrice= dtl.GetPrice04;

                        m.GetOpt1 = dtl.GetOpt1;
                        m.GetOpt2 = dtl.GetOpt2;
                        m.GetUID = dtl.GetUID;
                        m.GetWID = dtl.GetWID;
                        m.GetTaxRateLn = dtl.GetTaxRateLn;
                        m.GetDisPcent = dtl.GetDisPcent;
                        m.GetClassTax = dtl.GetClassTax;
                        m.GetDis = dtl.GetDis;
                        m.GetRate = dtl.GetRate;
                        m.GetMatClass = dtl.GetMatClass;

                        _viewModel.UserGridList.Add(m);
                        rowNumber++;
                    }
                }
                // The count is set from the rebuilt collection first, and then the view model
                // recomputes the invoice summary and the item summary.
                _viewModel.ItemsCount = _viewModel.UserGridList.Count;
                _viewModel.SetSummaryInvoice();
                _viewModel.UpdateItemsSummary();
            }
        }
        #endregion

        #region Load Lists
        /// <summary>
        /// Builds or refreshes every lookup list the page needs, adds display names and prices,
        /// applies branch permissions, and binds the results. It then fetches the next invoice
        /// number and, when a current customer is known, selects and locks that customer.
        /// Exceptions are swallowed, and whatever was bound before the failure stays.
        /// </summary>
        private async void LoadAllLists()
        {
            try
            {
                IsRead = true;

                if (clsCommon.BranchsPermissionList == null || clsCommon.BranchsPermissionList.Count == 0)
                {
                    clsCommon.BranchsPermissionList = await clsCommon.appService.LoadBranchPermissionList();
                }

                if (clsCommon.CategoryList == null || clsCommon.CategoryList.Count == 0)
                {
                    clsCommon.CategoryList = await clsCommon.appService.GetItemCategories();
                }

                // The list is replaced with an empty one just before the check, so the service is
                // queried on every call. The same pattern applies to the price, customer, delegate
                // customer and invoice property lists.
                clsCommon.ItemList = new List<VisMobileItem>();
                if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
                {
                    clsCommon.ItemList = await clsCommon.appService.LoadItemsList(0);
                }

                if (clsCommon.ItemImagesList == null || clsCommon.ItemImagesList.Count == 0)
                {
                    clsCommon.ItemImagesList = await clsCommon.appService.LoadItemsImageList();
                }

                clsCommon.AccItemPricesList = new List<clsItemPriceList>();
                if (clsCommon.AccItemPricesList.Count == 0)
                {
                    // Prices are requested for the current customer's Id, or 0 when there is none,
                    // together with the delegate id.
                    clsCommon.AccItemPricesList = await clsCommon.appService.LoadAccItemPricesList(clsCommon.CurrentCustomerInfo?.Id ?? 0, clsModule.PropDelegateID);
                }

                // Each item gets its language name and the first image whose Mid equals its Id, or
                // null when no image matches.
                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var dtl in clsCommon.ItemList)
                    {
                        dtl.FullName = clsCommon.IsArabic ? dtl.NameOther : dtl.NameEnglish;

                        if (clsCommon.ItemImagesList != null && clsCommon.ItemImagesList.Count > 0)
                        {
                            var img = clsCommon.ItemImagesList
                                .Where(i => i.Mid == dtl.Id)
                                .Select(i => i.Image)
                                .FirstOrDefault();

                            dtl.Image = img;
                        }
                    }


                    lstItemsPOS.ItemsSource = clsCommon.ItemList;

                    if (clsCommon.ItemsWithImagesList == null)
                    {
                        clsCommon.ItemsWithImagesList = new List<VisMobileItem>();
                    }
                    // Items in ItemsWithImagesList also take the price, discount and price bounds
                    // from the first price-list row that matches both the item and the current
                    // customer.
                    foreach (var dtl in clsCommon.ItemsWithImagesList)
                    {
                        dtl.FullName = clsCommon.IsArabic ? dtl.NameOther : dtl.NameEnglish;

                        if (clsCommon.ItemImagesList != null && clsCommon.ItemImagesList.Count > 0)
                        {
                            var img = clsCommon.ItemImagesList
                                .Where(i => i.Mid == dtl.Id)
                                .Select(i => i.Image)
                                .FirstOrDefault();

                            dtl.Image = img;
                        }
                        if (clsCommon.AccItemPricesList.Count > 0)
                        {
                            var pr = clsCommon.AccItemPricesList
                                .Where(i => i.Mid == dtl.Id && i.Aid == (clsCommon.CurrentCustomerInfo?.Id ?? 0))
                                .FirstOrDefault();

                            if (pr != null)
                            {
                                dtl.Price = pr.Price;
                                dtl.Price4 = pr.Price;
                                dtl.GetSaleDis = pr.Discount;
                                dtl.PriceDn = pr.PriceDn;
                                dtl.PriceUp = pr.PriceUp;
                            }
                        }

                        dtl.UFullName = clsCommon.IsArabic ? dtl.UnitNameOther : dtl.UnitNameEnglish;
                       
                        // After any price-list override, Price4 and ListPrice follow Price, and
                        // PriceDn is capped at Price. Example: Price 10 and PriceDn 12 give
                        // PriceDn 10.
                        dtl.Price4 = dtl.Price;
                        if (dtl.PriceDn > dtl.Price)
                        {
                            dtl.PriceDn = dtl.Price;
                        }
                        // Each item starts with a quantity of 1.
                        dtl.GetQty = 1;
                        dtl.ListPrice = dtl.Price;
                        /*Get Units*/
                        if (clsCommon.ItemUnitsList.Count == 0)
                        {
                            clsCommon.ItemUnitsList = await clsCommon.appService.LoadItemUnitsList();
                        }
                        // Each item's unit choices are its unit rows, one per Uid: the row with
                        // the lowest Ord is kept, then all are sorted by Ord. Example: (Uid 5, Ord
                        // 2), (Uid 5, Ord 1) and (Uid 7, Ord 0) give Uid 7 first, then Uid 5 with
                        // Ord 1.
                        dtl.UnitList = new ObservableCollection<VisMatUnits>(
                            clsCommon.ItemUnitsList
                            .Where(u => u.Mid == dtl.Id)
                            .GroupBy(x => x.Uid)
                            .Select(g => g.OrderBy(x => x.Ord).First())
                             .OrderBy(x => x.Ord)
                            .ToList());
                    }
                    // IsRead is true only for the moment itemListGrid gets its new ItemsSource.
                    IsRead = true;
                    this.itemListGrid.ItemsSource = clsCommon.ItemsWithImagesList;
                    IsRead = false;
                }

                if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
                {
                    clsCommon.AccountsList = await clsCommon.appService.LoadAccountsList();
                }


                if (clsCommon.AccountsList.Count > 0)
                {
                    foreach (var dtl in clsCommon.AccountsList)
                    {
                        dtl.FullName = clsCommon.IsArabic ? dtl.ANa : dtl.ENa;
                    }
                }

                clsCommon.CustomerList = new List<VisMobileCustomer>();
                if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
                {
                    clsCommon.CustomerList =  await clsCommon.appService.LoadCustomersList();
                }
                if (clsCommon.CustomerList.Count > 0)
                {
                    foreach (var dtl in clsCommon.CustomerList)
                    {
                        dtl.FullName = clsCommon.IsArabic ? dtl.NameOther : dtl.NameEnglish;
                    }
                }

                clsCommon.DelegateCustomerList = new List<VisMobileCustomer>();
                if (clsCommon.DelegateCustomerList == null || clsCommon.DelegateCustomerList.Count == 0)
                {
                    clsCommon.DelegateCustomerList = await clsCommon.appService.LoadDelegateCustomersList(clsModule.PropDelegateID);
                }
                if (clsCommon.DelegateCustomerList.Count > 0)
                {
                    foreach (var dtl in clsCommon.DelegateCustomerList)
                    {
                        dtl.FullName = clsCommon.IsArabic ? dtl.NameOther : dtl.NameEnglish;
                    }
                }

                // When the delegate has customers of their own, that list replaces the general
                // customer list for the rest of the page.
                if (clsCommon.DelegateCustomerList.Count > 0)
                {
                    clsCommon.CustomerList = clsCommon.DelegateCustomerList;
                }

                if (clsCommon.AccountDefList == null || clsCommon.AccountDefList.Count == 0)
                {
                    clsCommon.AccountDefList = await clsCommon.appService.LoadAccountDefList();
                }

                // These two lists are read without a null check, so they must exist before this
                // runs.
                if (clsCommon.UsersAccountsList.Count == 0)
                {
                    clsCommon.UsersAccountsList = await clsCommon.appService.LoadAllUserAccountsList();
                }

                if (clsCommon.UsersPermissionList.Count == 0)
                {
                    clsCommon.UsersPermissionList = await clsCommon.appService.LoadAllUserPermissionList();
                }

                if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
                {
                    clsCommon.CurrencyList = await clsCommon.appService.LoadCurrencyList();
                }
                if (clsCommon.CurrencyList.Count > 0)
                {
                    foreach (var dtl in clsCommon.CurrencyList)
                    {
                        dtl.FullName = clsCommon.IsArabic ? dtl.ANa : dtl.ENa;
                    }
                }
                if (clsCommon.ItemUnitsList.Count == 0)
                {
                    clsCommon.ItemUnitsList = await clsCommon.appService.LoadItemUnitsList();
                }

                if (clsCommon.ItemUnitsList.Count > 0)
                {
                    foreach (var dtl in clsCommon.ItemUnitsList)
                    {
                        dtl.FullName = clsCommon.IsArabic ? dtl.uANa : dtl.uENa;
                    }

                }

                if (clsCommon.ItemList.Count > 0)
                {
                    foreach (var dtl in clsCommon.ItemList)
                    {
                        dtl.FullName = clsCommon.IsArabic ? dtl.NameOther : dtl.NameEnglish;
                        dtl.UFullName = clsCommon.IsArabic ? dtl.UnitNameOther : dtl.UnitNameEnglish;
                    }
                }
                /* Apply branch Permission */
                if (clsModule.GetBranchId > 0)
                {
                    // Only permission rows for this branch with Kind 0 are used. Each row's Tp is
                    // a category id: if that category is in the list, it and every item with that
                    // CategoryId are removed. Example: a row with Tp 12 removes category 12 and
                    // all its items.
                    var branchList = clsCommon.BranchsPermissionList.Where(p => p.Com == clsModule.GetBranchId && p.Kind == 0).ToList();
                    foreach (var dtl in branchList)
                    {
                        var cats = clsCommon.CategoryList.Where(c => c.Id == dtl.Tp).FirstOrDefault();
                        if (cats != null)
                        {

                            clsCommon.CategoryList.RemoveAll(a => a.Id == dtl.Tp);
                            clsCommon.ItemList.RemoveAll(a => a.CategoryId == dtl.Tp);
                        }
                    }
                }

                // Bound again after filtering, so both item controls show the list without the
                // removed categories. This replaces the ItemsWithImagesList source set on
                // itemListGrid earlier.
                lstItemsPOS.ItemsSource = clsCommon.ItemList;
                IsRead = true;
                this.itemListGrid.ItemsSource = clsCommon.ItemList;
                IsRead = false;

                 _viewModel.ItemListImage = clsCommon.ItemsWithImagesList;

                _viewModel.InvCustomerList = clsCommon.CustomerList;
                MyCustomerList.ItemsSource = clsCommon.CustomerList;

                MyCategoryList.ItemsSource = clsCommon.CategoryList;

                clsCommon.InvoicePropertyList = new List<VisPropInvoiceList>();
                if (clsCommon.InvoicePropertyList.Count == 0)
                {
                    clsCommon.InvoicePropertyList = await clsCommon.appService.LoadAllInvoiceProperty();
                    // The invoice property is the one whose ZPRID equals GetPropId. When there is
                    // none, no invoice number is requested and MyNumber keeps its text.
                    _viewModel.invProp = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == GetPropId).FirstOrDefault();
                    if (clsCommon.InvoicePropertyList.Count > 0 && _viewModel.invProp != null)
                    {
                        MyNumber.Text = await clsCommon.appService.NextInvoiceNumber(_viewModel.invProp.Book,  GetTp, GetPropId,"1");
                        _viewModel.PayNumber = MyNumber.Text;
                    }
                }
                else
                {
                    _viewModel.invProp = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == GetPropId).FirstOrDefault();
                    if (_viewModel.invProp != null)
                    {
                        MyNumber.Text = await clsCommon.appService.NextInvoiceNumber(
                            _viewModel.invProp.Book, GetTp, GetPropId,"1");
                        _viewModel.PayNumber = MyNumber.Text;
                    }
                }
                
                // The number is requested again with the same arguments; the last reply is the one
                // that stays in MyNumber and PayNumber.
                if (clsCommon.InvoicePropertyList.Count > 0 && _viewModel.invProp != null)
                {
                    MyNumber.Text = await clsCommon.appService.NextInvoiceNumber(
                            _viewModel.invProp.Book, GetTp, GetPropId, "1");
                    _viewModel.PayNumber = MyNumber.Text;
                }
                
                if (clsCommon.Page_Height > 100)
                {
                    // Leaves room below the grid, for example a page height of 800 gives 710. Page
                    // heights of 100 or less leave the height unchanged.
                    this.InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
                }

                /**
                 * To set customers
                 * price list for each customer is different
                 */
                MyCustomerList.IsEnabled = true;
                CustomerCode.IsEnabled = true;
                // When a current customer is set, the entry whose Aid equals its Id is selected.
                // Both customer inputs are then disabled, even if no entry matched.
                if (clsCommon.CustomerList.Count > 0 && clsCommon.CurrentCustomerInfo != null )
                {
                    for(int i = 0; i < clsCommon.CustomerList.Count; i++)
                    {
                        if(clsCommon.CustomerList[i].Aid == clsCommon.CurrentCustomerInfo.Id)
                        {
                            MyCustomerList.SelectedIndex = i;
                            _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                            break;
                        }
                    }
                    MyCustomerList.IsEnabled = false;
                    CustomerCode.IsEnabled = false;
                }

                IsRead = false;
            }
            catch (Exception)
            {
                // Errors end loading quietly; the finally block clears IsRead on every path.
                IsRead = false;
                return;
            }
            finally
            {
                IsRead = false;
            }
        }
        #endregion

        #region Funs 
        /// <summary>
        /// Sets btnSize as the font size of buttons posBTN4 through posBTN10. Any error is shown in
        /// an alert that is not awaited.
        /// </summary>
        private void SetLabelsFontSize(double fs, double btnSize)
        {
            try
            {
                posBTN4.FontSize = btnSize;
                posBTN5.FontSize = btnSize;
                posBTN6.FontSize = btnSize;
                posBTN7.FontSize = btnSize;
                posBTN8.FontSize = btnSize;
                posBTN9.FontSize = btnSize;
                posBTN10.FontSize = btnSize;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        #endregion

        #region Events 
       
        /// <summary>
        /// Returning true marks the hardware back button as handled, so it does not close this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }


        /// <summary>
        /// Refreshes categories on every appearance, fills items and customers only when they are
        /// empty, rebinds the item list and grid height, restores the detail size and requests an
        /// invoice number. Errors are shown as an alert.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Unlike the item list, categories are fetched again on each appearance.
                clsCommon.CategoryList = await clsCommon.appService.GetItemCategories();

                if (clsCommon.ItemList == null || clsCommon.ItemList.Count == 0)
                {
                    clsCommon.ItemList = await clsCommon.appService.LoadItemsList(0);
                }


                if (clsCommon.ItemList != null)
                {
                    lstItemsPOS.ItemsSource = clsCommon.ItemList;
                }


                if (clsCommon.Page_Height > 100)
                {
                    this.InvoiceGrid.HeightRequest = clsCommon.Page_Height - 90;
                }

                _viewModel.ItemListImage = clsCommon.ItemsWithImagesList;

                // CustomerList is read without a null check, so it must already exist here.
                if (clsCommon.CustomerList.Count == 0)
                {
                    clsCommon.CustomerList = await clsCommon.appService.LoadCustomersList();
                    // LoadAllLists may be loading the list at the same time; this copy is named too.
                    foreach (var dtl in clsCommon.CustomerList)
                        dtl.FullName = clsCommon.IsArabic ? dtl.NameOther : dtl.NameEnglish;
                }

                _viewModel.InvCustomerList = clsCommon.CustomerList;

                string tabsize = Preferences.Get("SLSDetailTabletSize", "16");
                DetailTabletSize = clsCommon.ToDouble(tabsize);
                if (clsCommon.InvoicePropertyList.Count > 0 && _viewModel.invProp != null)
                {
                    MyNumber.Text = await clsCommon.appService.NextInvoiceNumber(
                            _viewModel.invProp.Book, GetTp, GetPropId,"1");
                    _viewModel.PayNumber = MyNumber.Text;
                }
                // The binding context is set last, so bindings read the view model after the lists
                // and number above are in place.
                this.BindingContext = _viewModel;
            }

            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message.ToString(), "Ok");

            }
        }

        /// <summary>
        /// Selects the item with the given id in lstItemsPOS by its position in clsCommon.ItemList.
        /// This works only while the control is bound to that same list. If no id matches, the
        /// selection is left as it was.
        /// </summary>
        private void SetItemSelected(int id)
        {
            try
            {
                for(int i = 0; i < clsCommon.ItemList.Count; i++)
                {
                    if(clsCommon.ItemList[i].Id == id)
                    {
                        lstItemsPOS.SelectedIndex = i;
                        break;
                    }
                }
                var vm = this.BindingContext;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        #endregion
    }
}

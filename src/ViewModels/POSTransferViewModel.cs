/*
 * Drives a point-of-sale entry screen. It keeps an in-memory grid of VisMatMoves rows, recomputes
 * net, tax, discount and quantity totals, switches which panel is visible, and builds receipt text
 * and a base64 QR payload. A new invoice starts in OnNewInvoiceCommandClicked, which clears the
 * rows, loads the transfer property list into clsCommon, picks invProp by GetPropId and asks
 * appService for the next number. Items arrive from the entry form or from the item list, and both
 * paths end in AddUserItemListRow or, when merging is on, UpdateItemListRow, followed by
 * UpdateItemsSummary and then SetSummaryInvoice. Rows can only be added once invProp is set,
 * because each row copies invProp.WID.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using lanreTor.Services;
using lanreTor.Services.Interfaces;

using System.Threading.Tasks;

using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using lanreTor.Models;

namespace lanreTor.ViewModels
{
    /// <summary>
    /// Bindable state for the sales screen. Most properties raise change notification by their
    /// literal name, so renaming a property also means changing the string passed to
    /// OnPropertyChanged.
    /// </summary>
    public class POSTransferViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved in the constructor as the global DependencyService instance. It is used only by
        /// OnNewInvoiceCommandClicked, to load transfer properties and fetch the next invoice
        /// number.
        /// </summary>
        IMainService appService;
        private int _itemCount;
        /// <summary>
        /// Number of rows in UserGridList, reset after every add, delete and clear. It differs from
        /// InvQtyCount, which sums row quantities truncated to whole numbers.
        /// </summary>
        public int ItemsCount { get => _itemCount; set { _itemCount = value; OnPropertyChanged("ItemsCount"); } }

        private int _invQtyCount;
        public int InvQtyCount { get => _invQtyCount; set { _invQtyCount = value; OnPropertyChanged("InvQtyCount"); } }

        public VisMobileCustomer CustomerSelected { get; set; }
        public Command OpenItemPopup { get; }

        /// <summary>
        /// Plain auto-properties without change notification. Values set by OnItemPopupClicked
        /// reach the view only when it reads them again.
        /// </summary>
        public string UserQty { get; set; }
        public string UserPrice { get; set; }

        private bool _invoiceGridVisible;
        /// <summary>
        /// One of five panel flags that ShowInvoicePart always sets together, so at most one of the
        /// main panels is shown after any call to it.
        /// </summary>
        public bool InvoiceGridVisible { get { return _invoiceGridVisible; } set { _invoiceGridVisible = value; OnPropertyChanged("InvoiceGridVisible"); } }
        private bool _invoiceRowDataVisible;
        public bool InvoiceRowDataVisible { get { return _invoiceRowDataVisible; } set { _invoiceRowDataVisible = value; OnPropertyChanged("InvoiceRowDataVisible"); } }
        private bool _invoiceRowPaymentVisible;
        public bool InvoiceRowPaymentVisible { get { return _invoiceRowPaymentVisible; } set { _invoiceRowPaymentVisible = value; OnPropertyChanged("InvoiceRowPaymentVisible"); } }
        private bool _invoicePrintAreaVisible;
        public bool InvoicePrintAreaVisible { get { return _invoicePrintAreaVisible; } set { _invoicePrintAreaVisible = value; OnPropertyChanged("InvoicePrintAreaVisible"); } }
        private bool _itemListViewVisible;
        public bool ItemListViewVisible { get { return _itemListViewVisible; } set { _itemListViewVisible = value; OnPropertyChanged("ItemListViewVisible"); } }
        private bool _touchItemListVisible;
        /// <summary>
        /// Set only by the constructor and OnItemPopupClicked, both to false. ShowInvoicePart never
        /// touches it.
        /// </summary>
        public bool TouchItemListVisible { get { return _touchItemListVisible; } set { _touchItemListVisible = value; OnPropertyChanged("TouchItemListVisible"); } }



        /// <summary>
        /// Backing fields for the entry form that OnAddItemRowCommandClicked reads when it builds a
        /// new row.
        /// </summary>
        private double _itemQtyData;
        private double _itemPrzData;
        private string _itemCodeData;
        private double _itemTaxData;
        private string _invNote;

        /// <summary>
        /// Unit data for the next row added. ConversionData becomes the row's GetCu multiplier in
        /// totals, and UnitIdData becomes both its unit id and the key used to detect duplicates.
        /// The list-view path overwrites all three from clsCommon.ItemUnitsList.
        /// </summary>
        private double _conversionData;
        private int _unitIdData;
        private string _itemUnitData;


        public double ItemQtyData { get { return _itemQtyData; } set { _itemQtyData = value; OnPropertyChanged("ItemQtyData"); } }
        public double ItemPrzData { get { return _itemPrzData; } set { _itemPrzData = value; OnPropertyChanged("ItemPrzData"); } }
        public string ItemCodeData { get { return _itemCodeData; } set { _itemCodeData = value; OnPropertyChanged("ItemCodeData"); } }
        public double ItemTaxData { get { return _itemTaxData; } set { _itemTaxData = value; OnPropertyChanged("ItemTaxData"); } }
        public string InvNote { get { return _invNote; } set { _invNote = value; OnPropertyChanged("InvNote"); } }


        public double ConversionData { get { return _conversionData; } set { _conversionData = value; OnPropertyChanged("ConversionData"); } }
        public int UnitIdData { get { return _unitIdData; } set { _unitIdData = value; OnPropertyChanged("UnitIdData"); } }
        public string ItemUnitData { get { return _itemUnitData; } set { _itemUnitData = value; OnPropertyChanged("ItemUnitData"); } }



        private VisMobileItem _lstItemsPOSData;
        private VisMobileItem _lstItemsListPOSData;
        private bool _itemCodeEnabled;
        private bool _lstItemsPOSEnabled;
        private bool _itemUnitEnabled;
        /// <summary>
        /// Item chosen on the entry form. After a row is added or merged it is replaced by a
        /// placeholder with Id 0, so the next add needs a fresh selection.
        /// </summary>
        public VisMobileItem lstItemsPOSData
        {
            get { return _lstItemsPOSData; }
            set
            {
                // Skips SetProperty when the same reference is assigned again, so no redundant
                // change event fires. The other selection properties below use the same guard.
                if (_lstItemsPOSData != value)
                {
                    SetProperty(ref _lstItemsPOSData, value);
                }
            }
        }
        /// <summary>
        /// Single selection in the item list view. OnAddItemListViewClicked falls back to it only
        /// when no item has its check box ticked.
        /// </summary>
        public VisMobileItem lstItemsListPOSData
        {
            get { return _lstItemsListPOSData; }
            set
            {
                if (_lstItemsListPOSData != value)
                {
                    SetProperty(ref _lstItemsListPOSData, value);
                }
            }
        }
        public bool ItemCodeEnabled { get { return _itemCodeEnabled; } set { _itemCodeEnabled = value; OnPropertyChanged("ItemCodeEnabled"); } }
        public bool lstItemsPOSEnabled { get { return _lstItemsPOSEnabled; } set { _lstItemsPOSEnabled = value; OnPropertyChanged("lstItemsPOSEnabled"); } }
        public bool ItemUnitEnabled { get { return _itemUnitEnabled; } set { _itemUnitEnabled = value; OnPropertyChanged("ItemUnitEnabled"); } }



        private System.Collections.Generic.List<VisMobileCustomer> _invCustomerList;

        private bool _btnAddItemRowVisible;
        private bool _btnUpdateItemRowVisible;

        private string _myInvoiceTotalData;
        private string _myInvoiceTaxData;
        private string _myInvoiceCountData;
        /// <summary>
        /// Paired with btnAddItemRowVisable and btnUpdateItemRowVisable below. OnAddItemClicked
        /// sets both pairs together, so views bound to either spelling agree.
        /// </summary>
        public bool btnAddItemRowVisible { get => _btnAddItemRowVisible; set { _btnAddItemRowVisible = value; OnPropertyChanged("btnAddItemRowVisible"); } }
        public bool btnUpdateItemRowVisible { get => _btnUpdateItemRowVisible; set { _btnUpdateItemRowVisible = value; OnPropertyChanged("btnUpdateItemRowVisible"); } }
        public string MyInvoiceTotalData { get => _myInvoiceTotalData; set { _myInvoiceTotalData = value; OnPropertyChanged("MyInvoiceTotalData"); } }
        public string MyInvoiceTaxData { get => _myInvoiceTaxData; set { _myInvoiceTaxData = value; OnPropertyChanged("MyInvoiceTaxData"); } }
        public string MyInvoiceCountData { get => _myInvoiceCountData; set { _myInvoiceCountData = value; OnPropertyChanged("MyInvoiceCountData"); } }

        /// <summary>
        /// Null until AddUserItemListRow creates it on the first row. RefreshItemGridData,
        /// DelUserItemListRow, CheckIfExist and the print methods index it directly, so they need
        /// at least one row to have been added first.
        /// </summary>
        private ObservableCollection<VisMatMoves> _userGridList;
        public ObservableCollection<VisMatMoves> UserGridList { get => _userGridList; set { _userGridList = value; OnPropertyChanged(nameof(UserGridList)); } }

        public System.Collections.Generic.List<VisMobileCustomer> InvCustomerList { get => _invCustomerList; set { _invCustomerList = value; OnPropertyChanged("InvCustomerList"); } }

        private VisAccounts _customerListSelected;
        /// <summary>
        /// Holds a placeholder account with Aid 0 after a new invoice, set only when
        /// clsCommon.CurrentCustomerInfo is null.
        /// </summary>
        public VisAccounts CustomerListSelected
        {
            get { return _customerListSelected; }
            set
            {
                if (_customerListSelected != value)
                {
                    SetProperty(ref _customerListSelected, value);
                }
            }
        }

        /// <summary>
        /// Row targeted by the quantity step and delete commands. The view can set it, and the
        /// duplicate check also sets it when it finds an existing row for the same item and unit.
        /// </summary>
        public VisMatMoves MyItemSelected;


        private string _payNumber;
        private string _payToken;
        private DateTime _payDate;
        private string _payTime;
        private double _itemsSummary;
        private double _itemsTax;
        private double _itemsDiscount;
        private string _qrBarcode;

        public string PayNumber { get { return _payNumber; } set { _payNumber = value; OnPropertyChanged("PayNumber"); } }
        public string PayToken { get { return _payToken; } set { _payToken = value; OnPropertyChanged("PayToken"); } }
        public DateTime PayDate { get { return _payDate; } set { _payDate = value; OnPropertyChanged("PayDate"); } }
        public string PayTime { get { return _payTime; } set { _payTime = value; OnPropertyChanged("PayTime"); } }
        /// <summary>
        /// Invoice net after tax and all discounts, written by UpdateItemsSummary and rounded to
        /// two decimals by OnPaymentCommandClicked.
        /// </summary>
        public double ItemsSummary { get { return _itemsSummary; } set { _itemsSummary = value; OnPropertyChanged("ItemsSummary"); } }
        public double ItemsTax { get { return _itemsTax; } set { _itemsTax = value; OnPropertyChanged("ItemsTax"); } }
        public double ItemsDiscount { get { return _itemsDiscount; } set { _itemsDiscount = value; OnPropertyChanged("ItemsDiscount"); } }
        /// <summary>
        /// Base64 text of the QR payload, set by QrCodeCredtor during payment.
        /// </summary>
        public string QrBarcode
        {
            get { return _qrBarcode; }
            set
            {
                _qrBarcode = value;
                OnPropertyChanged("QrBarcode");
            }
        }


        private List<VisMobileItem> _itemListImage;
        private bool _invOnCashChecked;

        private bool _invOnCreateChecked;

        private bool _invOnBankChecked;

        private bool _btnAddItemRowVisable;
        private bool _btnUpdateItemRowVisable;

        /// <summary>
        /// The setter ignores the assigned value and stores clsCommon.ItemList, so assigning
        /// anything refreshes the list from the shared cache. The getter returns null until the
        /// setter has run once.
        /// </summary>
        public List<VisMobileItem> ItemListImage
        {
            get { return _itemListImage; }
            set
            {
                _itemListImage = clsCommon.ItemList;
                OnPropertyChanged("ItemListImage");
            }
        }

        /// <summary>
        /// Payment mode flags. SetHowBill keeps exactly one true whenever HowBillProp is between 0
        /// and 3.
        /// </summary>
        public bool InvOnCashChecked { get { return _invOnCashChecked; } set { _invOnCashChecked = value; OnPropertyChanged("InvOnCashChecked"); } }
        public bool InvOnCreateChecked { get { return _invOnCreateChecked; } set { _invOnCreateChecked = value; OnPropertyChanged("InvOnCreateChecked"); } }
        public bool InvOnBankChecked { get { return _invOnBankChecked; } set { _invOnBankChecked = value; OnPropertyChanged("InvOnBankChecked"); } }

        public bool btnAddItemRowVisable { get => _btnAddItemRowVisable; set { _btnAddItemRowVisable = value; OnPropertyChanged("btnAddItemRowVisable"); } }
        public bool btnUpdateItemRowVisable { get => _btnUpdateItemRowVisable; set { _btnUpdateItemRowVisable = value; OnPropertyChanged("btnUpdateItemRowVisable"); } }
        private double b_font_Size;
        public double Font_Size { get => b_font_Size; set { b_font_Size = value; OnPropertyChanged("Font_Size"); } }
        private double _headerTabletSize;
        public double HeaderTabletSize { get => _headerTabletSize; set { _headerTabletSize = value; OnPropertyChanged("HeaderTabletSize"); } }
        private double _detailTabletSize;
        public double DetailTabletSize { get => _detailTabletSize; set { _detailTabletSize = value; OnPropertyChanged("DetailTabletSize"); } }
        private double _lblStyleSize;
        public double LblStyleSize { get => _lblStyleSize; set { _lblStyleSize = value; OnPropertyChanged("LblStyleSize"); } }
        private double _cashValue;
        private double _visaValue;
        private double _bankValue;
        public double CashValue { get => _cashValue; set { _cashValue = value; OnPropertyChanged("CashValue"); } }
        public double VisaValue { get => _visaValue; set { _visaValue = value; OnPropertyChanged("VisaValue"); } }
        public double BankValue { get => _bankValue; set { _bankValue = value; OnPropertyChanged("BankValue"); } }

        private VisMatUnits _lstItemUnitsPOSData;
        /// <summary>
        /// Unit chosen on the entry form. OnAddItemRowCommandClicked requires it to be non-null and
        /// matches its Uid against GetUnit when merging rows.
        /// </summary>
        public VisMatUnits lstItemUnitsPOSData
        {
            get { return _lstItemUnitsPOSData; }
            set
            {
                if (_lstItemUnitsPOSData != value)
                {
                    SetProperty(ref _lstItemUnitsPOSData, value);
                }
            }
        }

        private bool _visItemsP1;
        /// <summary>
        /// OnAddItemClicked always sets VisItemsP2 to the opposite of VisItemsP1.
        /// </summary>
        public bool VisItemsP1 { get => _visItemsP1; set { _visItemsP1 = value; OnPropertyChanged("VisItemsP1"); } }
        private bool _visItemsP2;
        public bool VisItemsP2 { get => _visItemsP2; set { _visItemsP2 = value; OnPropertyChanged("VisItemsP2"); } }

        private double _itemRowDisData;
        public double ItemRowDisData { get { return _itemRowDisData; } set { _itemRowDisData = value; OnPropertyChanged("ItemRowDisData"); } }
        private double _disScore;
        /// <summary>
        /// Discount percentage applied to a row added from the entry form. It is reset to 0 each
        /// time the form opens.
        /// </summary>
        public double DisScore { get { return _disScore; } set { _disScore = value; OnPropertyChanged("DisScore"); } }

        private double _itemsRowDis;
        private double _itemsRowDisTot;
        /// <summary>
        /// Sum of per-row discounts from the last UpdateItemsSummary. SetSummaryInvoice shows it as
        /// the discount label.
        /// </summary>
        public double ItemsRowDis { get { return _itemsRowDis; } set { _itemsRowDis = value; OnPropertyChanged("ItemsRowDis"); } }
        public double ItemsRowDisTot { get { return _itemsRowDisTot; } set { _itemsRowDisTot = value; OnPropertyChanged("ItemsRowDisTot"); } }

        private string _myInvoiceDisData;
        public string MyInvoiceDisData { get => _myInvoiceDisData; set { _myInvoiceDisData = value; OnPropertyChanged("MyInvoiceDisData"); } }

        private double _przScore;
        private double _przScoreMin;
        private double _przScoreMax;
        /// <summary>
        /// When positive, it can replace the typed price in OnAddItemRowCommandClicked. Min and Max
        /// are only reset to 0 in the code here.
        /// </summary>
        public double PrzScore { get { return _przScore; } set { _przScore = value; OnPropertyChanged("PrzScore"); } }
        public double PrzScoreMin { get { return _przScoreMin; } set { _przScoreMin = value; OnPropertyChanged("PrzScoreMin"); } }
        public double PrzScoreMax { get { return _przScoreMax; } set { _przScoreMax = value; OnPropertyChanged("PrzScoreMax"); } }


        private UserTasksItem _transListSelected;
        /// <summary>
        /// Selected transfer entry. OnAddItem2CommandClicked opens the item list only when it is
        /// non-null and has a positive Id.
        /// </summary>
        public UserTasksItem TransListSelected
        {
            get { return _transListSelected; }
            set
            {
                if (_transListSelected != value)
                {
                    SetProperty(ref _transListSelected, value);
                }
            }
        }

        /// <summary>
        /// Edit mode flag. When true, quantity steps change QtyDelivery instead of GetQuant, and
        /// delete and the item list are blocked.
        /// </summary>
        public bool GetEdit;
        public Int32 GetID;
        public Guid? InvGuid;

        /// <summary>
        /// Bit flags read from preferences. Bit value 2 turns on merging, which adds to an existing
        /// row of the same item and unit instead of appending a new one.
        /// </summary>
        private int SettingsOptions;
        /// <summary>
        /// Transfer property record picked by GetPropId. Opt2 selects the price column, Book is
        /// passed when fetching the next number, and WID is copied onto every new row.
        /// </summary>
        public VisPropMatTransList invProp;
        /// <summary>
        /// Gross of quantity times price times conversion over all rows, recomputed by
        /// UpdateItemsSummary.
        /// </summary>
        public double invTotal;
        /// <summary>
        /// Chooses the tax branch UpdateItemsSummary uses for every row. The per-row
        /// PriceIncludeTax stored on each VisMatMoves is not what it reads.
        /// </summary>
        public bool PriceIncludeTax;
        /// <summary>
        /// Results of the last UpdateItemsSummary: total before discounts and tax, net, tax and row
        /// discount. GetMyNet always equals the ItemsSummary value computed alongside it.
        /// </summary>
        public double GetMyTotal;
        public double GetMyNet;
        public double GetMyTax;
        public double GetMyDis;



        public int GetTp { get; set; }
        /// <summary>
        /// Payment mode to restore on a new invoice: 1 cash, 2 credit, 3 bank. Zero or a negative
        /// value selects cash.
        /// </summary>
        public int HowBillProp { get; set; }
        public Boolean IsArab { get; set; }
        public Boolean IsMultiSelected { get; set; }
        #region Command

        public Command LoadItemsCommand { get; }
        public Command OnAddItemCommand { get; }
        public Command OnAddItemRowCommand { get; }
        public Command OnAddItemListViewCommand { get; }
        public Command OnDeleteRowCommand { get; }
        public Command OnAddItem2Command { get; }
        public Command OnPaymentCommand { get; }
        public Command OnEditRowCommand { get; }
        public Command OnAddQtyRowCommand { get; }
        public Command OnDelQtyRowCommand { get; }


        public Command OnNewInvoiceCommand { get; }
        public Command OnCommandCloseCommand { get; }

        public Command OnSaveInvoiceCommand { get; }

        public Entry TextPrinting { get; set; }
        #endregion
        /// <summary>
        /// Transfer property id read from the ReturnSalePropId preference. It selects invProp and
        /// is passed when fetching the next number.
        /// </summary>
        private int GetPropId { get; set; }
        /// <summary>
        /// Two-letter culture code that picks label language in SetSummaryInvoice and the toasts.
        /// Print_Invoice_Data declares its own local with the same name, derived from IsArab.
        /// </summary>
        private string lang = "en";
        /// <summary>
        /// Reads preferences, sets the panel and payment defaults, formats empty summary labels,
        /// then creates the commands. If an earlier step throws, the commands stay null and bound
        /// buttons have no action.
        /// </summary>
        public POSTransferViewModel()
        {
            try
            {
                GetPropId = 0;

                // A separate try, so a preference value that cannot be parsed only falls back to
                // id 0 and does not abort the constructor.
                try
                {

                    string getPropId = Preferences.Get("ReturnSalePropId", "0");
                    GetPropId = clsDbase.ToInt32(getPropId);
                }
                catch (Exception)
                {
                    GetPropId = 0;
                }

                string i_font_size;
                string i_header;
                string i_detail;
                string i_lblStyle;
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                // True only when the current UI culture's language code is "ar".
                IsArab = lang == "ar" ? true : false;



                appService = DependencyService.Get<IMainService>(DependencyFetchTarget.GlobalInstance);

                InvoiceGridVisible = true;
                InvoiceRowDataVisible = false;
                InvoiceRowPaymentVisible = false;
                InvoicePrintAreaVisible = false;
                ItemListViewVisible = false;
                TouchItemListVisible = false;
                ItemsCount = 0;
                InvQtyCount = 0;
                InvOnCashChecked = false;
                // The constructor defaults to credit, whereas SetHowBill picks cash when a new
                // invoice starts with HowBillProp at 0.
                InvOnCreateChecked = true;
                InvOnBankChecked = false;
                btnAddItemRowVisable = true;
                btnUpdateItemRowVisable = false;
                // Stored as an int preference. The merge bit is tested later with a bitwise AND.
                SettingsOptions = Preferences.Get("SLSSettingsOptions", 0);
                //----------------------------------------------
                i_font_size = Preferences.Get("SLSFontSize", "18");
                // Each size has a default string for when the preference is missing. Header and
                // font default to 18, detail to 16, and labels to 20.
                Font_Size = clsCommon.ToDouble(i_font_size);
                i_header = Preferences.Get("SLSHeaderTabletSize", "18");
                HeaderTabletSize = clsCommon.ToDouble(i_header);
                i_detail = Preferences.Get("SLSDetailTabletSize", "16");
                DetailTabletSize = clsCommon.ToDouble(i_detail);
                i_lblStyle = Preferences.Get("SLSLblStyleSize", "20");
                LblStyleSize = clsCommon.ToDouble(i_lblStyle);
                //--------------------------------------------
                SetSummaryInvoice();

                // Every command wraps a private handler. Execute passes its parameter only to
                // OpenItemPopup; the other handlers take none.
                OpenItemPopup = new Command(OnItemPopupClicked);
                OnAddItemCommand = new Command(OnAddItemClicked);
                OnAddItemRowCommand = new Command(OnAddItemRowCommandClicked);
                OnAddItemListViewCommand = new Command(OnAddItemListViewClicked);
                OnDeleteRowCommand = new Command(OnDeleteRowCommandClicked);
                OnAddItem2Command = new Command(OnAddItem2CommandClicked);
                OnPaymentCommand = new Command(OnPaymentCommandClicked);
                OnEditRowCommand = new Command(OnEditRowCommandClicked);
                OnAddQtyRowCommand = new Command(OnAddQtyRowCommandClicked);
                OnDelQtyRowCommand = new Command(OnDelQtyRowCommandClicked);
                OnNewInvoiceCommand = new Command(OnNewInvoiceCommandClicked);
                OnCommandCloseCommand = new Command(OnCommandCloseCommandClicked);
                OnSaveInvoiceCommand = new Command(OnSaveInvoiceCommandClicked);

            }
            catch (Exception ex)
            {
                // Replaces three fixed substrings of the exception text with generic labels before
                // the alert. The same replacement is repeated in the catch blocks below.
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                // Not awaited, because a constructor cannot await. The alert is shown while
                // construction finishes.
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }

        }
        /// <summary>
        /// Copies a tapped catalog item into the entry form. invProp must already be set, because
        /// its Opt2 is read without a null check.
        /// </summary>
        public void OnItemListSelectedCommandClicked(VisMobileItem _item)
        {
            lstItemsPOSData = _item;
            ItemUnitData = _item.UnitNameEnglish;
            // When Opt2 is 0 or below, ItemPrzData keeps whatever it held before. For example,
            // Opt2 1 loads Price4 and Opt2 5 loads Price1, and values above 12 fall back to Price.
            if (invProp.Opt2 > 0)
            {
                switch (invProp.Opt2)
                {
                    case 0: ItemPrzData = _item.Price; break;
                    case 1: ItemPrzData = _item.Price4; break;
                    case 2: ItemPrzData = _item.Price3; break;
                    case 3: ItemPrzData = _item.Price6; break;
                    case 4: ItemPrzData = _item.Price7; break;
                    case 5: ItemPrzData = _item.Price1; break;
                    case 6: ItemPrzData = _item.Price5; break;
                    case 7: ItemPrzData = _item.Price8; break;
                    case 8: ItemPrzData = _item.Price2; break;
                    case 9: ItemPrzData = _item.Price; break;
                    case 10: ItemPrzData = _item.Price; break;
                    case 11: ItemPrzData = _item.Price9; break;
                    case 12: ItemPrzData = _item.Price; break;
                    default: ItemPrzData = _item.Price; break;
                }
            }

            ItemTaxData = _item.Tax;

        }

        /// <summary>
        /// Public entry point that forwards to the private save handler, so the view can trigger a
        /// save without the bound command.
        /// </summary>
        public void OnSaveCommand()
        {
            OnSaveInvoiceCommandClicked();
        }
        async void OnSaveInvoiceCommandClicked()
        {
        }
        async void OnSaveInvoiceCommandClicked2()
        {
        }
        /// <summary>
        /// Returns to the grid panel without changing any rows.
        /// </summary>
        void OnCommandCloseCommandClicked()
        {
            ShowInvoicePart(1);
        }
        /// <summary>
        /// HowBillProp of 1, 2 or 3 checks cash, credit or bank respectively. A value above 3
        /// leaves the three flags as they were, and 0 or a negative value selects cash.
        /// </summary>
        void SetHowBill()
        {
            if (HowBillProp > 0)
            {
                if (HowBillProp == 1) { InvOnCashChecked = true; InvOnCreateChecked = false; InvOnBankChecked = false; }
                if (HowBillProp == 2) { InvOnCashChecked = false; InvOnCreateChecked = true; InvOnBankChecked = false; }
                if (HowBillProp == 3) { InvOnCashChecked = false; InvOnCreateChecked = false; InvOnBankChecked = true; }
            }
            else { InvOnCashChecked = true; InvOnCreateChecked = false; InvOnBankChecked = false; }

        }


        /// <summary>
        /// Starts a fresh invoice. It leaves edit mode, resets the payment mode, empties the grid,
        /// refreshes the labels, loads the property list, fetches a number, shows the grid and
        /// clears the transfer selection.
        /// </summary>
        public async void OnNewInvoiceCommandClicked()
        {
            try
            {
                GetEdit = false;
                SetHowBill();
                // Clears the rows and recomputes totals before SetSummaryInvoice, so the labels
                // show the emptied totals rather than the previous invoice's.
                ClearUserItemListRow();

                SetSummaryInvoice();
                // The list is fetched, and invProp chosen, only when the shared cache is empty.
                // Once the cache is filled, later invoices keep the invProp picked earlier.
                if (clsCommon.TransferPropertyList.Count == 0)
                {
                    clsCommon.TransferPropertyList = await appService.GetAllPropMatTransferList();
                    invProp = clsCommon.TransferPropertyList.Where(p => p.ZPRID == GetPropId).FirstOrDefault();
                }
                // Without a matching property record, PayNumber keeps its previous value.
                // SetInvoiceNewNumber later turns an empty one into "1".
                if (invProp != null)
                {
                    PayNumber = await appService.GetMaxTransferNum("1", invProp.Book, GetPropId);
                }
                ShowInvoicePart(1);
                if (clsCommon.CurrentCustomerInfo == null)
                {
                    CustomerListSelected = new VisAccounts
                    {
                        Aid = 0,
                        ENa = "Not selected",
                        ANa = "غير محدد",
                        ANo = ""
                    };
                }
                TransListSelected = null;
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Lowers the selected row by one. In edit mode the floor is 0 on QtyDelivery; otherwise it
        /// is 1 on GetQuant, so a row at quantity 2 drops to 1 and then stops.
        /// </summary>
        void OnDelQtyRowCommandClicked()
        {
            if (MyItemSelected == null) { return; }

            if (GetEdit)
            {

                if (MyItemSelected.QtyDelivery <= 0) { return; }
                UpdateItemListRow(MyItemSelected, MyItemSelected.QtyDelivery - 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
            }
            else
            {
                if (MyItemSelected.GetQuant <= 1) { return; }
                UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant - 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
            }
            SetSummaryInvoice();
        }
        /// <summary>
        /// Raises the selected row by one with no upper limit, keeping its price and discount. The
        /// target is QtyDelivery in edit mode, else GetQuant.
        /// </summary>
        void OnAddQtyRowCommandClicked()
        {
            if (MyItemSelected == null) { return; }
            if (GetEdit)
            {
                UpdateItemListRow(MyItemSelected, MyItemSelected.QtyDelivery + 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
            }
            else
            {
                UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
            }
            SetSummaryInvoice();
        }

        void OnEditRowCommandClicked()
        {
        }

        /// <summary>
        /// Prepares the payment panel. It creates an eight-character token, rounds net and tax to
        /// two decimals, stamps date and time, builds the QR from those values and switches to
        /// panel 3.
        /// </summary>
        void OnPaymentCommandClicked()
        {


            try
            {

                PayToken = GetRandomAlphanumericString(8);
                ItemsSummary = Math.Round(ItemsSummary, 2);
                ItemsTax = Math.Round(ItemsTax, 2);
                PayDate = DateTime.Now;
                PayTime = DateTime.Now.ToString("HH:mm");
                // PayDate.ToString() uses the current culture, and GetDateString parses it back
                // with the same culture. n2 formatting may add group commas, which GetQRCodeString
                // removes.
                QrCodeCredtor(PayDate.ToString(), ItemsSummary.ToString("n2"), ItemsTax.ToString("n2"));


                ShowInvoicePart(3);

            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Ignores length and returns eight uppercase characters taken from a random file name with
        /// its dot removed.
        /// </summary>
        private string GetRandomAlphanumericString(int length)
        {
            return Path.GetRandomFileName().Replace(".", "").Substring(0, 8).ToUpper();
        }
        /// <summary>
        /// Normalises the date with GetDateString, then builds the QR payload from it and the two
        /// totals, and stores the result in QrBarcode.
        /// </summary>
        private void QrCodeCredtor(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string text_qr = "";
            text_qr = GetQRCodeString(GetDateString(QrDate), QrNetTotal, QrTaxTotal);
            QrBarcode = text_qr;

            QrBarcode = text_qr;

        }
        /// <summary>
        /// Opens the item list panel only for a chosen transfer with a positive Id, and never in
        /// edit mode.
        /// </summary>
        void OnAddItem2CommandClicked()
        {
            if (TransListSelected == null) { return; }
            if (TransListSelected.Id <= 0) { return; }
            if (GetEdit) { return; }
            ShowInvoicePart(5);
        }
        /// <summary>
        /// Deletion is refused in edit mode. Otherwise the selected row is removed, the remaining
        /// rows are renumbered and the totals and labels are refreshed.
        /// </summary>
        void OnDeleteRowCommandClicked()
        {
            if (GetEdit) { return; }
            if (MyItemSelected == null) { return; }

            DelUserItemListRow(MyItemSelected);
            SetSummaryInvoice();
        }
        /// <summary>
        /// Resets the entry form to quantity 1 with zero price, discount and price limits, enables
        /// the inputs, shows the add button and switches to panel 2.
        /// </summary>
        async void OnAddItemClicked()
        {
            try
            {
                List<VisMobileItem> itemr = clsCommon.ItemList;

                ItemQtyData = 1;
                ItemPrzData = 0;
                ItemRowDisData = 0;
                DisScore = 0;
                PrzScoreMin = 0;
                PrzScoreMax = 0;
                PrzScore = 0;
                InvNote = "";
                ItemCodeEnabled = true;
                lstItemsPOSEnabled = true;
                ItemUnitEnabled = true;
                btnAddItemRowVisible = true;
                btnUpdateItemRowVisible = false;

                clsCommon.ItemList = itemr;
                btnAddItemRowVisable = true;
                btnUpdateItemRowVisable = false;
             
                VisItemsP1 = true;
                VisItemsP2 = !VisItemsP1;
                ShowInvoicePart(2);
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }




        /// <summary>
        /// Maps a panel number to the visibility flags: 1 grid, 2 entry form, 3 payment, 4 print
        /// area, 5 item list. Any other number behaves like 1. Panel 3 also makes sure PayNumber is
        /// not empty.
        /// </summary>
        void ShowInvoicePart(int part)
        {
            switch (part)
            {
                case 1:
                    InvoiceGridVisible = true;
                    InvoiceRowDataVisible = false;
                    InvoiceRowPaymentVisible = false;
                    InvoicePrintAreaVisible = false;
                    ItemListViewVisible = false;
                    break;
                case 2:
                    InvoiceGridVisible = false;
                    InvoiceRowDataVisible = true;
                    InvoiceRowPaymentVisible = false;
                    InvoicePrintAreaVisible = false;
                    ItemListViewVisible = false;
                    break;
                case 3:
                    InvoiceGridVisible = false;
                    InvoiceRowDataVisible = false;
                    InvoiceRowPaymentVisible = true;
                    InvoicePrintAreaVisible = false;
                    ItemListViewVisible = false;
                    SetInvoiceNewNumber();
                    break;
                case 4:
                    InvoiceGridVisible = false;
                    InvoiceRowDataVisible = false;
                    InvoiceRowPaymentVisible = false;
                    InvoicePrintAreaVisible = true;
                    ItemListViewVisible = false;
                    break;
                case 5:
                    InvoiceGridVisible = false;
                    InvoiceRowDataVisible = false;
                    InvoiceRowPaymentVisible = false;
                    InvoicePrintAreaVisible = false;
                    ItemListViewVisible = true;
                    break;
                default:
                    InvoiceGridVisible = true;
                    InvoiceRowDataVisible = false;
                    InvoiceRowPaymentVisible = false;
                    InvoicePrintAreaVisible = false;
                    ItemListViewVisible = false;
                    break;
            }
        }
        /// <summary>
        /// Gives the invoice number "1" when none was fetched. A number that is already present is
        /// kept.
        /// </summary>
        async void SetInvoiceNewNumber()
        {
            if (string.IsNullOrEmpty(PayNumber))
                PayNumber = "1";
        }



        /// <summary>
        /// Adds the entry-form item as a row, or bumps an existing row when merging is on. It then
        /// resets the item and unit selections so the next entry starts empty.
        /// </summary>
        async void OnAddItemRowCommandClicked()
        {
            Boolean item_already = false;
            try
            {
                if (lstItemsPOSData == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Please select the item.", "Ok");
                    return;
                }
                if (lstItemUnitsPOSData == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Please select the unit.", "Ok");
                    return;
                }

                // A zero or negative quantity is treated as 1 rather than rejected.
                if (ItemQtyData <= 0) { ItemQtyData = 1; }

                var _item0 = lstItemsPOSData;
                var _unit0 = lstItemUnitsPOSData;
                var _item = new VisMobileItem();
                // The catalog copy replaces the selected object. If clsCommon.ItemList is non-null
                // but has no matching Id, _item becomes null and the next access throws into the
                // catch, so no row is added.
                if (clsCommon.ItemList != null)
                {
                    _item = clsCommon.ItemList.Where(x => x.Id == _item0.Id).FirstOrDefault();
                }
                // Tests bit value 2 of SettingsOptions. With 3, the AND gives 2 and merging is on;
                // with 5, the AND gives 0 and merging is off.
                if (Convert.ToBoolean(SettingsOptions & Convert.ToInt64(Math.Pow(2, 1))))
                {
                    if (UserGridList != null)
                    {
                        for (int row = 0; row < UserGridList.Count; row++)
                        {
                            // A row matches only on both item id and unit id, so the same item in
                            // two units stays as two rows.
                            if (UserGridList[row].GetMID == _item.Id && UserGridList[row].GetUnit == _unit0.Uid)
                            {
                                MyItemSelected = UserGridList[row];
                                item_already = true;
                                break;
                            }
                        }
                    }
                }

                // A merged row grows by exactly 1 whatever quantity was typed. In edit mode
                // UpdateItemListRow writes that value to QtyDelivery instead of GetQuant.
                if (item_already)
                {
                    UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
                    SetSummaryInvoice();
                    lstItemsPOSData = new VisMobileItem
                    {
                        Id = 0,
                        NameEnglish = "Not selected",
                        NameOther = "غير محدد"
                    };
                    lstItemUnitsPOSData = new VisMatUnits();
                    return;
                }
                // These flags are overwritten by OnAddItemClicked further down, which switches
                // back to panel 2. After a successful add the entry form stays open.
                InvoiceRowDataVisible = false;
                InvoiceGridVisible = true;
                InvoiceRowPaymentVisible = false;
                string itemname = _item.NameEnglish;
                string itemunitname = _item.UnitNameEnglish;

                double qty = clsDbase.ToDouble(ItemQtyData);

                double prz = clsDbase.ToDouble(ItemPrzData);


                // PrzScore replaces the price only when it is at most three times the typed price.
                // With price 10 and PrzScore 25, 30 ≥ 25 gives a price of 25; with PrzScore 40 the
                // price stays 10.
                if (PrzScore > 0)
                {
                    if ((prz * 3) >= PrzScore)
                    {
                        prz = PrzScore;
                    }
                }

                double tax = clsDbase.ToDouble(ItemTaxData);
                // Conversion and unit come from whatever was last written to ConversionData and
                // UnitIdData, by binding or by the list-view path; this method does not set them.
                double conversion = clsDbase.ToDouble(ConversionData);
                int unitId = UnitIdData;
                string unitname = ItemUnitData;
                double dis = clsDbase.ToDouble(DisScore);
                double mBalance = _item.GetMatBalance;
                AddItemToGrid(_item, qty, prz, tax, _item.Image, _item.PriceIncludeTax, conversion, unitId, unitname, dis, mBalance);
                {
                    // The toast service is optional. A null lookup skips the message without
                    // error.
                    var mytoast = DependencyService.Get<IToast>(DependencyFetchTarget.GlobalInstance);
                    mytoast?.MakeToast((lang == "ar") ? "تمت اضافة الصنف" : "Add item done");
                }

                // Reopens a cleared entry form for the next item.
                OnAddItemClicked();
                lstItemsPOSData = new VisMobileItem
                {
                    Id = 0,
                    NameEnglish = "Not selected",
                    NameOther = "غير محدد"
                };
                lstItemUnitsPOSData = new VisMatUnits();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }

        }
        /// <summary>
        /// Computes the row total as qty times prz before adding it. Quantity 3 at 2.5 gives 7.5;
        /// the conversion factor and discount are not applied to this stored total.
        /// </summary>
        void AddItemToGrid(VisMobileItem item, double qty, double prz, double tax, string image, Boolean pwTax, double _conv, int UnitId, string _unitName, double dis, double mBalance)
        {

            try
            {

                AddUserItemListRow(Guid.NewGuid(), item, qty, prz, qty * prz, tax, image, pwTax, _conv, UnitId, _unitName, dis, mBalance);
                SetSummaryInvoice();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }

        }
        /// <summary>
        /// Formats only; it never recomputes. Callers run UpdateItemsSummary first, or the labels
        /// show stale totals. Amounts use n2 in the current culture.
        /// </summary>
        public void SetSummaryInvoice()
        {
            try
            {
                MyInvoiceTotalData = ((lang == "ar") ? " صافي: " : " Net: ") + ItemsSummary.ToString("n2");
                MyInvoiceTaxData = ((lang == "ar") ? " ضريبة:" : "Tax: ") + ItemsTax.ToString("n2");
                MyInvoiceDisData = ((lang == "ar") ? " خصم:" : "Dis: ") + ItemsRowDis.ToString("n2");
                MyInvoiceCountData = ((lang == "ar") ? " عدد:" : "Cnt: ") + ItemsCount.ToString();
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Ok");
            }


        }

        /// <summary>
        /// Finds the first row with this item id and the current UnitIdData, so callers must set
        /// UnitIdData first. A match is also stored in MyItemSelected.
        /// </summary>
        Boolean CheckIfExist(int Id)
        {
            Boolean item_already = false;
            for (int row = 0; row < UserGridList.Count; row++)
            {
                if (UserGridList[row].GetMID == Id && UserGridList[row].GetUnit == UnitIdData)
                {
                    MyItemSelected = UserGridList[row];
                    item_already = true;
                    break;
                }
            }
            return item_already;
        }
        /// <summary>
        /// Adds every ticked item from ItemListImage, clearing each tick, and returns to the grid
        /// if any were ticked. Otherwise it adds the single list selection and stays on the list
        /// panel.
        /// </summary>
        public void OnAddItemListViewClicked()
        {
            IsMultiSelected = false;
            for (int item = 0; item < ItemListImage.Count; item++)
            {
                if (ItemListImage[item].IsChecked)
                {

                    // The unit is looked up per item before adding. If no unit matches,
                    // ConversionData, UnitIdData and ItemUnitData keep the previous item's values.
                    var _unit = clsCommon.ItemUnitsList.Where(u => u.Uid == ItemListImage[item].UID).FirstOrDefault();
                    if (_unit != null)
                    {
                        ConversionData = _unit.Cu;
                        UnitIdData = _unit.Uid;
                        // The unit name stored for the row comes from uANa, whatever the UI
                        // language.
                        ItemUnitData = _unit.uANa;
                    }

                    AddItemToGrid(ItemListImage[item]);
                    ItemListImage[item].IsChecked = false;
                    IsMultiSelected = true;
                }
            }
            if (IsMultiSelected) { ShowInvoicePart(1); return; }
            if (lstItemsListPOSData == null)
            {
                return;
            }
            var _item = lstItemsListPOSData;
            var _unit1 = clsCommon.ItemUnitsList.Where(u => u.Uid == _item.UID).FirstOrDefault();
            if (_unit1 != null)
            {
                ConversionData = _unit1.Cu;
                UnitIdData = _unit1.Uid;
                ItemUnitData = _unit1.uANa;
            }
            AddItemToGrid(_item);
        }

        /// <summary>
        /// Adds one unit of a list item, or one more to a matching row when merging is on. New rows
        /// use the plain Price column rather than the invProp.Opt2 column, and the item's
        /// GetSaleDis as their discount.
        /// </summary>
        void AddItemToGrid(VisMobileItem _item)
        {
            Boolean item_already = false;
            if (Convert.ToBoolean(SettingsOptions & Convert.ToInt64(Math.Pow(2, 1))))
            {
                if (UserGridList != null)
                {
                    // Merging here matches on item id and unit, as the entry form does.
                    item_already = CheckIfExist(_item.Id);
                }
            }
            if (item_already)
            {

                UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
                SetSummaryInvoice();
            }
            else
            {
                AddItemToGrid(_item, 1, _item.Price, _item.Tax, _item.Image, _item.PriceIncludeTax, ConversionData, UnitIdData, ItemUnitData, _item.GetSaleDis, _item.GetMatBalance);

                {
                    var mytoast = DependencyService.Get<IToast>(DependencyFetchTarget.GlobalInstance);
                    mytoast?.MakeToast((lang == "ar") ? "تمت اضافة الصنف" : "Add item done");
                }
            }
        }



        public async Task<Boolean> SaveInvoiceData(VisInvoiceInfo inv)
        {
            try
            { return false; }
            catch { return false; }
        }

        /// <summary>
        /// Opens the entry panel with quantity "1" and an empty price, hiding the other panels
        /// including the touch list.
        /// </summary>
        private void OnItemPopupClicked(object obj)
        {
            UserQty = "1";
            UserPrice = "";
            InvoiceGridVisible = false;
            InvoiceRowDataVisible = true;
            InvoiceRowPaymentVisible = false;
            InvoicePrintAreaVisible = false;
            ItemListViewVisible = false;
            TouchItemListVisible = false;
        }




        /// <summary>
        /// Builds a one-line summary in the IsArab language. Net uses n2 but tax uses the default
        /// number format, and any exception yields an empty string.
        /// </summary>
        public string GetSummery()
        {
            try
            {

                string f1 = (IsArab) ? " صافي: " : " Net: ";
                string f2 = ItemsSummary.ToString("n2");
                string f = f1 + f2;
                string t1 = (IsArab) ? " ضريبة:" : "Tax: ";
                string t2 = ItemsTax.ToString();
                string t = t1 + t2;
                string c1 = (IsArab) ? " عدد:" : "Cnt: ";
                string c2 = ItemsCount.ToString();
                string c = c1 + c2;
                string s = f + "          " + t + "     " + c;
                return s;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Recomputes every invoice total from the rows. For 2 units at 50 with conversion 1, 10%
        /// discount and 15% tax exclusive, it gets gross 100, row discount 10, tax 13.5 on 90, and
        /// ItemsSummary 100 + 13.5 − 10 = 103.5.
        /// </summary>
        public void UpdateItemsSummary()
        {
            try
            {
                double _summary = 0;
                double _tax = 0;
                double _rowTax = 0;
                double _netTax = 0;
                int _qtyCount = 0;
                // Invoice-level discount, subtracted once from the net after the row loop.
                var _discou = ItemsDiscount;
                double _rowTotal = 0;
                double _rowDis = 0;
                double _rowDisTot = 0;
                double _rowDisTotal = 0;
                double _disIncludTax = 0;
                invTotal = 0;
                // With no grid yet, net and tax become 0. InvQtyCount, ItemsRowDis and the GetMy
                // fields keep their earlier values.
                if (UserGridList == null)
                {

                    ItemsSummary = _summary + _tax;
                    ItemsTax = _tax;
                }
                else
                {
                    for (int row = 0; row < UserGridList.Count; row++)
                    {
                        _rowTotal = (UserGridList[row].GetQuant * (UserGridList[row].GetPrice * UserGridList[row].GetCu));

                        // Row discount for display and net. It uses the gross including the
                        // conversion factor times the percent; 100 at 10% adds 10.
                        if (UserGridList[row].GetDis > 0) { _rowDisTot += (_rowTotal * UserGridList[row].GetDis) / 100; }


                        // The same discount computed per unit and then multiplied by quantity. It
                        // gives the discounted row value that tax is based on.
                        _rowDis = (UserGridList[row].GetDis * (UserGridList[row].GetPrice * UserGridList[row].GetCu) / 100);
                        _rowDis = _rowDis * UserGridList[row].GetQuant;
                        _rowDisTotal = _rowTotal - _rowDis;
                        invTotal = invTotal + (UserGridList[row].GetQuant * (UserGridList[row].GetPrice * UserGridList[row].GetCu));
                        // With tax-inclusive prices, the tax part is taken out of the discounted
                        // row. For 90 at 15%, the tax is 90 − 90/1.15 ≈ 11.74, and the summary
                        // adds 100 − 11.74, so the net becomes 88.26 + 11.74 − 10 = 90.
                        if (PriceIncludeTax)
                        {

                            _rowTax = (UserGridList[row].GetQuant * (UserGridList[row].GetPrice * UserGridList[row].GetCu));
                            _disIncludTax = _rowDisTotal - (_rowDisTotal / (1 + (UserGridList[row].GetTaxRate / 100)));
                            _summary += _rowTax - _disIncludTax;
                            _netTax += _rowDisTotal - (_rowDisTotal / (1 + (UserGridList[row].GetTaxRate / 100)));
                        }
                        else
                        {
                            _summary += (UserGridList[row].GetQuant * (UserGridList[row].GetPrice * UserGridList[row].GetCu));
                            // Exclusive tax is the rate applied to the discounted row value, for
                            // example 90 × 15 / 100 = 13.5.
                            _netTax += _rowDisTotal * UserGridList[row].GetTaxRate / 100;
                        }

                        // Casting truncates, so a row of 1.5 counts as 1 in InvQtyCount.
                        _qtyCount += (int)UserGridList[row].GetQuant;
                    }

                    GetMyTotal = _summary;
                    GetMyNet = _summary - (_discou + _rowDisTot) + _netTax;
                    GetMyTax = _netTax;
                    GetMyDis = _rowDisTot;
                    ItemsSummary = _summary + _netTax - _discou - _rowDisTot;
                    ItemsTax = _netTax;
                    InvQtyCount = _qtyCount;
                    ItemsRowDis = _rowDisTot;

                }

            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Appends a row built from the catalog copy of item0, with item0 supplying only the Id. It
        /// needs invProp to be set for WID; otherwise the exception is shown and no row is added.
        /// </summary>
        public void AddUserItemListRow(Guid id, VisMobileItem item0, double qty, double price, double total, double tax, string image, Boolean pwTax, double _conv, int UnitId, string _unitName, double dis, double mBalance)
        {
            try
            {
                var item = new VisMobileItem();
                if (clsCommon.ItemList != null)
                {
                    item = clsCommon.ItemList.Where(x => x.Id == item0.Id).FirstOrDefault();
                }

                double _taxTotal = 0;
                double _disPcent = 0;
                // Stored tax is on quantity times price after the discount, without the conversion
                // factor. Quantity 2 at 50 with 10% is 90, and 15% of that is 13.5.
                double _totalAfterDis = (qty * price);
                _totalAfterDis = _totalAfterDis - (_totalAfterDis * dis / 100);
                _taxTotal = (_totalAfterDis * tax / 100);

                if (UserGridList == null)
                {
                    UserGridList = new ObservableCollection<VisMatMoves>();
                }
                // GetOrd takes the count before the add, so new rows are numbered from 0.
                // DelUserItemListRow renumbers from 1.
                UserGridList.Add(new VisMatMoves
                {
                    GetMID = item.Id,
                    GetENa = item.NameEnglish,
                    GetUENa = _unitName,
                    ItemName = item.NameEnglish,
                    UnitName = _unitName,
                    GetItemName = item.NameEnglish + " [" + _unitName + "]",
                    GetQuant = qty,
                    GetPrice = price,
                    GetLPrice = item.Price,
                    GetTotal = total,

                    GetTaxRate = tax,

                    GetOrd = UserGridList.Count,
                    PriceIncludeTax = pwTax,

                    GetCode = item.ItemCode,
                    GetCu = _conv,

                    GetUnit = UnitIdData,
                    GetCh = item.GetCh,

                    GetPrice01 = item.Price1,
                    GetPrice02 = item.Price2,
                    GetPrice03 = item.Price3,
                    GetSalePrice = item.Price4,

                    GetOpt1 = item.TblMatsOpt1,
                    GetOpt2 = item.TblMatsOpt2,


                    GetUID = UnitId,
                    GetWID = invProp.WID,
                    GetTaxRateLn = item.TaxRate,
                    GetDisPcent = _disPcent,
                    GetClassTax = item.TaxKind,
                    GetDis = dis,
                    GetRate = dis,
                    GetMatClass = item.MatClass,
                    GetTaxTotal = _taxTotal,
                    RowProfit = 0,
                    GetMatBalance = mBalance,
                    GetNote = InvNote,

                });
                // Updates the count and totals but not the labels. Callers follow with
                // SetSummaryInvoice.
                ItemsCount = UserGridList.Count;
                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Overwrites the quantity, price and discount of an existing row object in place, then
        /// refreshes the grid and totals. In edit mode the quantity goes to QtyDelivery, which
        /// UpdateItemsSummary does not read.
        /// </summary>
        public void UpdateItemListRow(VisMatMoves item, double qty, double prz, double dis)
        {

            try
            {
                if (GetEdit)
                {
                    item.QtyDelivery = qty;
                }
                else
                {
                    item.GetQuant = qty;
                }
                item.GetPrice = prz;
                item.GetDis = dis;

                // Re-adding the rows raises collection events, so a bound list redraws values
                // changed in place.
                RefreshItemGridData();
                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }


        }
        /// <summary>
        /// Copies the rows, clears the collection and adds the same objects back in their original
        /// order.
        /// </summary>
        private void RefreshItemGridData()
        {
            try
            {
                ObservableCollection<VisMatMoves> _rows = new ObservableCollection<VisMatMoves>();
                for (int n = 0; n < UserGridList.Count; n++)
                {
                    _rows.Add(UserGridList[n]);
                }
                UserGridList.Clear();
                for (int n = 0; n < _rows.Count; n++)
                {
                    UserGridList.Add(_rows[n]);
                }
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }

        }
        private void RefreshItemCategoryData()
        {
            var result = new ObservableCollection<VisMobileItemCategory>();
        }
        /// <summary>
        /// Removes the row by reference, then numbers the remaining rows 1, 2, 3 in order and
        /// recomputes the count and totals.
        /// </summary>
        public void DelUserItemListRow(VisMatMoves item)
        {
            try
            {
                UserGridList.Remove(item);

                for (int n = 0; n < UserGridList.Count; n++)
                {
                    UserGridList[n].GetOrd = n + 1;
                }
                ItemsCount = UserGridList.Count;
                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Empties the grid if it exists and recomputes totals. The count is updated only when the
        /// list exists.
        /// </summary>
        public void ClearUserItemListRow()
        {
            try
            {
                if (UserGridList != null)
                {
                    UserGridList.Clear();
                    ItemsCount = UserGridList.Count;
                }
                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Builds a plain-text receipt in the IsArab language with a header, one line per row and
        /// subtotal, tax and total. The printed date is the current time. A non-numeric amount or
        /// tax makes Convert throw, and the method returns an empty string.
        /// </summary>
        public string Print_Invoice_Data(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, string _cust)
        {
            try
            {
                string lang = IsArab ? "ar" : "en";
                List<string> itemList = new List<string>();

                double myTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string myM = "";
                string endLine = "=";
                int endLineLenth = 25;
                #region space
                // Both languages indent by ten spaces. Only the separator width differs: 45 for
                // English and 28 for Arabic.
                if(lang=="en")
                    {
                    myM = myM.PadRight(10, ' ');
                    endLineLenth = 45;
                }
                else
                {
                    myM = myM.PadRight(10, ' ');
                    endLineLenth = 28;
                }
                #endregion
                string myData = "";
                myData += Environment.NewLine;
                myData += myM + ((lang == "en") ? "Sale Invoice" : "فاتورة مبيع") + Environment.NewLine;

                if (!String.IsNullOrEmpty(CompanyName))
                {
                    myData += myM + CompanyName + Environment.NewLine;
                }


                myData += myM + ((lang == "en") ? "Number: " : "الرقم: ") + MyNumber + Environment.NewLine;
                myData += myM + ((lang == "en") ? "Date: " : "التاريخ: ") + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + Environment.NewLine;

                if (!String.IsNullOrEmpty(VATNumber))
                {
                    myData += myM + ((lang == "en") ? "VAT Number: " : "الرقم الضريبي: ") + VATNumber + Environment.NewLine;
                }

                if (!String.IsNullOrEmpty(_cust))
                {
                    myData += myM + ((lang == "en") ? "Customer: " : "العميل: ") + _cust + Environment.NewLine;
                }
                // The "=" string is padded to the separator width minus 6, giving 39 equals signs
                // in English.
                myData += myM + ((lang == "en") ? "Items " : "الاصناف: ") + endLine.PadRight(endLineLenth - 6, '=') + Environment.NewLine;
                for (int row = 0; row < UserGridList.Count; row++)
                {
                    // PadLeft never shortens a string, so names and units of any length pass
                    // through unchanged. The format widths below pad shorter values and let longer
                    // ones widen the line.
                    string itemName = UserGridList[row].ItemName.Length > 15 ? UserGridList[row].ItemName.PadLeft(15) : UserGridList[row].ItemName;
                    string unit = UserGridList[row].UnitName.Length > 5 ? UserGridList[row].UnitName.PadLeft(5) : UserGridList[row].UnitName;
                    string qty = UserGridList[row].GetQuant.ToString();
                    string przText = UserGridList[row].GetPrice.ToString("n1");
                    string totText = (UserGridList[row].GetQuant * UserGridList[row].GetPrice).ToString("n1");
                    // Left-aligned columns of at least 18, 6, 3, 6 and 7 characters. Price and
                    // total use one decimal.
                    itemList.Add(string.Format("{0, -18} {1, -6} {2, -3} {3, -6} {4, -7}", itemName, unit, qty, przText, totText));
                }
                foreach (string tmpItem in itemList)
                {
                    myData += myM + tmpItem + Environment.NewLine;
                }

                myData += myM + endLine.PadRight(endLineLenth, '=') + Environment.NewLine;
                myData += myM + ((lang == "en") ? "Sub Total: " : "الاجمالي: ") + myTotal.ToString("n2") + Environment.NewLine;
                myData += myM + ((lang == "en") ? "Tax: " : "الضريبة: ") + MyTax + Environment.NewLine;
                myData += myM + ((lang == "en") ? "Total: " : "الصافي: ") + MyAmount + Environment.NewLine;


                myData += Environment.NewLine;

                myData += Environment.NewLine;
                return myData;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Builds an English receipt body: a heading, then for each row its name line, a quantity,
        /// price and total line and a dash rule, followed by subtotal, tax, optional discount and
        /// total.
        /// </summary>
        public string Invoice_Print_En_Text(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {
            double myTotal = 0;
            double printCount = 0;
            try
            {
                // Subtotal is amount minus tax; an amount of "115" with tax "15" prints 100.00.
                myTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string mMyTime = MyTime.Length > 8 ? MyTime.Substring(0, 8) : MyTime;
                string myData = "";

                myData += "\n";
                myData += "Items\n";
                myData += "==============================\n";
                StringBuilder strBuilder = new StringBuilder();
                string heading = "Qty".PadRight(15) + "Prz".PadRight(10) + "Tot".PadRight(8);
                strBuilder.AppendLine(heading);  // Add heading

                for (int row = 0; row < UserGridList.Count; row++)
                {
                    string itemNameLine = UserGridList[row].GetItemName;
                    strBuilder.AppendLine(itemNameLine);

                    string _total = (UserGridList[row].GetQuant * UserGridList[row].GetPrice).ToString("n2");
                    string _price = UserGridList[row].GetPrice.ToString("n2");
                    string _qty = UserGridList[row].GetQuant.ToString("n2");
                    string mString = _qty.PadRight(12) + _price.PadRight(14) + _total.PadRight(10);
                    strBuilder.AppendLine(mString);

                    strBuilder.AppendLine("------------------------------");
                    // Sums the row quantities for the closing count line.
                    printCount = printCount + UserGridList[row].GetQuant;
                }

                myData += strBuilder;

                myData += "Sub Total: (RS) " + myTotal.ToString("n2") + Environment.NewLine;
                myData += "Tax: (15%)  " + MyTax + Environment.NewLine;
                // The discount line appears only when MyDis is above zero.
                if (clsDbase.ToDouble(MyDis) > 0)
                {
                    myData += "Discount:   " + MyDis.ToString("n2") + Environment.NewLine;
                }
                myData += "Total: (RS) " + MyAmount + Environment.NewLine;
            

                myData += "==============================\n";
                myData += "العدد =" + printCount.ToString("n2") + "\n";
                return myData;
            }
            catch (Exception ex)
            {
                string _message = ex.Message;
                _message = _message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", _message, "Ok");
                return "";
            }
        }
        /// <summary>
        /// Arabic counterpart with right-padded columns in reverse order: total, price, quantity.
        /// The subtotal here is recomputed as the sum of quantity times price, replacing the
        /// amount-minus-tax value set before the loop.
        /// </summary>
        public string Invoice_Print_Ar_Text(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {
            double myTotal = 0;
            double printCount = 0;
            try
            {
                myTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string mMyTime = MyTime.Length > 8 ? MyTime.Substring(0, 8) : MyTime;
                string myData = "";

                myData += "\n";
                myData += "الاصناف\n";
                myData += "==============================\n";
                StringBuilder strBuilder = new StringBuilder();
                string heading = "كمية".PadLeft(2) + "سعر".PadLeft(10) + "مجموع".PadLeft(12);
                strBuilder.AppendLine(heading);  // Add heading
                myTotal = 0;
                for (int row = 0; row < UserGridList.Count; row++)
                {
                    string itemNameLine = UserGridList[row].GetItemName;

                    strBuilder.AppendLine(itemNameLine);

                    string _total = (UserGridList[row].GetQuant * UserGridList[row].GetPrice).ToString("n2");
                    string _price = UserGridList[row].GetPrice.ToString("n2");
                    string _qty = UserGridList[row].GetQuant.ToString("n2");
                    string mString = _total.PadLeft(2) + _price.PadLeft(10) + _qty.PadLeft(12);
                    strBuilder.AppendLine(mString);

                    strBuilder.AppendLine("------------------------------");
                    printCount = printCount + UserGridList[row].GetQuant;
                    myTotal = myTotal + (UserGridList[row].GetQuant * UserGridList[row].GetPrice);
                }
                myData += strBuilder;


                myData += "مجموع جزئي: (ريال) " + myTotal.ToString("n2") + Environment.NewLine;
                // The tax and discount lines are printed only for positive values.
                if (clsDbase.ToDouble(MyTax) > 0) { myData += "الضريبة: (15%)  " + MyTax + Environment.NewLine; }
                if (clsDbase.ToDouble(MyDis) > 0) { myData += "الخصم:   " + MyDis.ToString("n2") + Environment.NewLine; }
                myData += "الاجمالي: (ريال) " + MyAmount + Environment.NewLine;

                myData += "==============================\n";
                myData += "العدد =" + printCount.ToString("n2") + "\n";
                return myData;
            }
            catch (Exception ex)
            {
                string _message = ex.Message;
                _message = _message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", _message, "Ok");
                return "";
            }
        }

        /// <summary>
        /// Wraps barcode and msg in ESC and GS control sequences. The barcode is preceded by one
        /// character holding its length and followed by a NUL, and msg is followed by CRLF.
        /// </summary>
        private string GetBarcodeStr39(string barcode, string msg)
        {
            char ESC = (char)0x1B;
            char GS = (char)0x1D;
            string _stringData = ESC + "a" + "\u0001" + GS + "h" + "P" + GS + "w" + "\u0003" + GS + "f" + "\0" + GS + "H" + "\u0002"
                + GS + "k" + "E"
                + (char)barcode.Length + barcode + "\0"
                + GS + "d" + "\u0003"
                + msg + "\r\n"

                + GS + "@" + ESC + "a" + "\0";
            return _stringData;
        }
        /// <summary>
        /// convert string to utf-8
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string GetUTF8String(string data)
        {
            // Round trip through UTF-8 bytes and a StreamReader, which reads UTF-8 by default.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            return this.BytesToString(bytes);
        }
        private string SetArabicFont()
        {
            // Byte values are passed through BytesToString, so each value below 128 becomes one
            // character with the same code.
            byte[] commands = {
                27,   64,   27,   116,   37

        };
            return this.BytesToString(commands);
        }

        /// <summary>
        /// Decodes the bytes with the StreamReader's default encoding detection and returns the
        /// whole text.
        /// </summary>
        private string BytesToString(byte[] bytes)
        {
            using (var memStream = new MemoryStream(bytes))
            using (var reader = new StreamReader(memStream))
            {
                return reader.ReadToEnd();
            }
        }
        /// <summary>
        /// Builds the QR payload from company and VAT number in preferences plus date, net and tax.
        /// Each value becomes a tag-length-value hex record, and the records are joined and
        /// converted to base64. For example, company "AB" gives "01024142", which becomes the bytes
        /// 01 02 41 42 and "AQJBQg==".
        /// </summary>
        public string GetQRCodeString(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string result = "";
            string qrData = "";
            var selectedCompany = Preferences.Get("SLSCompanyName", "");
            var vatNumber = Preferences.Get("SLSVATNumber", "");
            // Commas from n2 formatting are removed, so "1,234.50" is encoded as "1234.50".
            QrNetTotal = QrNetTotal.Replace(",", "");
            QrTaxTotal = QrTaxTotal.Replace(",", "");
            // _date and result are built but never reach the return value. The QR gets QrDate as
            // its caller formatted it.
            var _date = GetDateString(QrDate);

            result = selectedCompany + " " + Environment.NewLine;
            result = result + vatNumber + " " + Environment.NewLine;
            result = result + QrDate + " " + Environment.NewLine;
            result = result + QrNetTotal + " " + Environment.NewLine;
            result = result + QrTaxTotal + " " + Environment.NewLine;
            qrData = GetHexData(selectedCompany, vatNumber, QrDate, QrNetTotal, QrTaxTotal);
            return convertHexToBase64String(qrData);
        }
        /// <summary>
        /// Converts a date string to yyyy-MM-ddTHH:mm:ss followed by a lowercase z. A parsed time
        /// of exactly midnight takes the current clock time instead.
        /// </summary>
        public string GetDateString(string invDate)
        {
            try
            {
                string _year = Convert.ToDateTime(invDate).ToString("yyyy");
                string _month = Convert.ToDateTime(invDate).ToString("MM");
                string _day = Convert.ToDateTime(invDate).ToString("dd");
                string hour;
                string minut;
                string sec;
                if (Convert.ToDateTime(invDate).TimeOfDay.TotalSeconds == 0)
                {
                    hour = DateTime.Now.ToString("HH");
                    minut = DateTime.Now.ToString("mm");
                    sec = DateTime.Now.ToString("ss");
                }
                else
                {
                    hour = Convert.ToDateTime(invDate).ToString("HH");
                    minut = Convert.ToDateTime(invDate).ToString("mm");
                    sec = Convert.ToDateTime(invDate).ToString("ss");
                }
                return _year + "-" + _month + "-" + _day + "T" + hour + ":" + minut + ":" + sec + "z";
            }
            catch (Exception)
            {
                // When parsing fails it uses the current time with unpadded parts, so month 3
                // appears as "3" rather than "03".
                return DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + "T" + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + "z";
            }
        }

        /// <summary>
        /// Joins the records with tags 1 to 5 in fixed order: company, VAT number, date, total,
        /// tax. If one fails, the records already built are returned.
        /// </summary>
        private string GetHexData(string qrTxtCompany, string qrTxtVatNumber, string qrDate, string qrTotal, string qrTaxTot)
        {
            string result = "";
            try
            {

                qrTotal = qrTotal.Replace(",", "");
                qrTaxTot = qrTaxTot.Replace(",", "");

                result = GetHexValue(1, qrTxtCompany.Length, qrTxtCompany);
                result = result + GetHexValue(2, qrTxtVatNumber.Length, qrTxtVatNumber);
                result = result + GetHexValue(3, qrDate.Length, qrDate);
                result = result + GetHexValue(4, qrTotal.Length, qrTotal);
                result = result + GetHexValue(5, qrTaxTot.Length, qrTaxTot);
                return result;
            }
            catch (Exception)
            {
                return result;
            }

        }

        /// <summary>
        /// Returns tag, length and value as hex. The tag and length are padded to at least two
        /// digits, and each character is written as its code in X2. Tag 1 instead uses the UTF-8
        /// bytes and their byte count, so a non-ASCII company name gets its true byte length.
        /// </summary>
        private string GetHexValue(int t, int l, string data)
        {
            string result = "";
            string mLen = "";
            string mData = "";

            result = t.ToString("X");
            if (result.Length < 2) { result = "0" + result; }
            mLen = data.Length.ToString("X");
            if (mLen.Length < 2) { mLen = "0" + mLen; }
            mData = string.Join("",
                                           data.Select(c => string.Format("{0:X2}", Convert.ToInt32(c))));
            if (t == 1)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                mData = Byte2String(bytes);
                mLen = bytes.Length.ToString("X");
                if (mLen.Length < 2) { mLen = "0" + mLen; }
            }
            mData = result + mLen + mData;
            return mData;
        }
        /// <summary>
        /// Two uppercase hex digits per byte, in order.
        /// </summary>
        private string Byte2String(byte[] bytes)
        {
            string hexString = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                hexString += bytes[i].ToString("X2");
            }
            return hexString;
        }
        /// <summary>
        /// Turns each pair of hex digits into one byte and base64-encodes the result. A pair that
        /// fails to parse leaves a zero byte. With an odd length the last lone digit is dropped,
        /// because reading two characters there throws and is caught.
        /// </summary>
        string convertHexToBase64String(string hexString)
        {
            hexString = hexString.Replace("0x", "");
            var bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i = i + 2)
            {
                try
                {
                    bytes[i / 2] = Convert.ToByte(Convert.ToInt32(hexString.Substring(i, 2), 16));
                }
                catch (Exception)
                {

                }
            }
            return Convert.ToBase64String(bytes);
        }
        /// <summary>
        /// Builds a receipt item list in either direction. Each row shows name, quantity with unit,
        /// price, optional discount and line total, followed by total, discount, tax, net and a
        /// count. A null or missing catalog list, or unparsable amounts, return an empty string.
        /// </summary>
        public string PrintItems(string MyAmount, string MyTax, double MyDis, Boolean isRightToLeft = false)
        {
            double myTotal = 0;
            double printCount = 0;
            try
            {
                myTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string myData = "";
                string _rs = "RS";
                if (isRightToLeft)
                {
                    // The -30 alignment pads the Arabic header to 30 characters. The -1 on the
                    // English header is narrower than its text, so no padding is added.
                    myData = $"{"الاصناف - الخصومات",-30}\n";
                    _rs = "ريال";
                }
                else
                {
                    myData = $"{"Items - discount",-1}\n";
                    _rs = "RS";
                }

                myData += "================================\n";
                int row = 0;
                myTotal = 0;
                foreach (var item in UserGridList)
                {
                    string itemName = "";

                    if (clsCommon.ItemList.Count > 0)
                    {
                        // Prints the catalog name in the requested language when the row's item is
                        // found. Otherwise it falls back to the row's stored ItemName.
                        var _item = clsCommon.ItemList.Where(x => x.Id == item.GetMID).FirstOrDefault();
                        if (_item != null)
                        {
                            itemName = (isRightToLeft) ? _item.NameOther : _item.NameEnglish;
                        }
                    }
                    string _printName = string.IsNullOrEmpty(itemName) ? item.ItemName : itemName;
                    string _unitName = "";
                    if (isRightToLeft)
                    {
                        if (!string.IsNullOrEmpty(item.GetUANa))
                        { _unitName = item.GetUANa; }
                        else
                        { _unitName = item.GetUENa; }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.GetUENa))
                        { _unitName = item.GetUENa; }
                        else
                        { _unitName = item.GetUANa; }
                    }
                    // When the catalog name was not found, the unit also comes from the row's
                    // stored UnitName, overriding the language choice above.
                    if (string.IsNullOrEmpty(itemName))
                    {
                        _unitName = item.UnitName;
                    }
                    if (item.GetDis > 0)
                    {
                        _printName += $" [{item.GetDis}%]";
                    }
                    myData += $"{_printName}\n";
                    string _qta = ((isRightToLeft) ? "الكمية =" : "Quantity =") + "  " + item.GetQuant.ToString("0.00") + " [" + _unitName + "] ";
                    myData += $"{_qta}\n";
                    string _p = ((isRightToLeft) ? "السعر =" : "Price =") + "  " + item.GetPrice.ToString("0.00") + " [" + _rs + "]";
                    myData += $"{_p}\n";

                    double _rowDis = 0;
                    if (item.GetDis > 0)
                    {
                        // Row discount is quantity times price times percent over 100, without the
                        // conversion factor; 2 at 50 with 10% prints 10.00.
                        _rowDis = ((item.GetQuant * item.GetPrice) * item.GetDis) / 100;
                        string _d = ((isRightToLeft) ? "الخصم =" : "Discount =") + "  " + _rowDis.ToString("0.00") + " [" + _rs + "]";
                        myData += $"{_d}\n";
                    }

                    string _t = ((isRightToLeft) ? "المجموع =" : "Total =") + "  " + ((item.GetQuant * item.GetPrice) - _rowDis).ToString("0.00") + " [" + _rs + "]";
                    myData += $"{_t}\n";
                    // The dotted separator goes between rows only, never after the last row.
                    if (row < UserGridList.Count - 1)
                    {
                        myData += "................................\n";
                    }
                    myTotal = myTotal + (item.GetQuant * item.GetPrice);
                    printCount = printCount + UserGridList[row].GetQuant;
                    row++;
                }

                myData += "================================\n";

                if (!isRightToLeft)
                {
                    myData += "Total: (" + _rs + ") " + myTotal.ToString("0.00") + Environment.NewLine;
                    if (clsDbase.ToDouble(MyDis) > 0)
                    {
                        myData += "Discount:   " + MyDis.ToString("0.00") + Environment.NewLine;
                    }
                    if (clsDbase.ToDouble(MyTax) > 0)
                    {
                        myData += "Tax: (15%)  " + MyTax + Environment.NewLine;
                    }
                    // Net is total minus MyDis plus tax, printed with the default number format. A
                    // total of 100, discount 10 and tax "13.5" prints 103.5.
                    myData += "Net: (" + _rs + ") " + ((myTotal - MyDis) + clsDbase.ToDouble(MyTax)).ToString() + Environment.NewLine;


                    myData += "Count =" + printCount.ToString("0.00") + "\n";
                }
                else
                {
                    myData += "الاجمالي: (" + _rs + ") " + myTotal.ToString("0.00") + Environment.NewLine;
                    if (clsDbase.ToDouble(MyDis) > 0)
                    {
                        myData += "الخصم:   " + MyDis.ToString("0.00") + Environment.NewLine;
                    }


                    if (clsDbase.ToDouble(MyTax) > 0)
                    {
                        myData += "الضريبة: (15%)  " + MyTax + Environment.NewLine;
                    }
                    myData += "الصافي: (" + _rs + ") " + ((myTotal - MyDis) + clsDbase.ToDouble(MyTax)).ToString() + Environment.NewLine;


                    myData += "العدد =" + printCount.ToString("0.00") + "\n";
                }
                    return myData;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}

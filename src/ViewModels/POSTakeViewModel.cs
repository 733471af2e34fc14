/*
 * Runs the sale-invoice screen of a Xamarin.Forms point-of-sale app. It builds the invoice lines
 * in UserGridList, works out the totals and renders them as labelled strings, switches between
 * numbered panels, and produces receipt text, printer command strings and a Base64
 * tag-length-value QR payload. Lines come from three places: the row-entry form
 * (OnAddItemRowCommandClicked), the checked image list (OnAddItemListViewClicked) and quantity or
 * delete buttons acting on MyItemSelected. Each of these ends in UpdateItemsSummary and then
 * SetSummaryInvoice. The code reads the shared clsCommon lists (ItemList, ItemUnitsList,
 * InvoicePropertyList) and the invProp loaded by OnNewInvoiceCommandClicked, so that call must
 * come before rows are added or an item is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using lanreTor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;


using Acr.UserDialogs;
using System.Globalization;
using System.Threading.Tasks;
using lanreTor.Services.Interfaces;
using lanreTor.Models;

namespace lanreTor.ViewModels
{
    /// <summary>
    /// Each bindable property raises OnPropertyChanged with its own name, so XAML bindings must use
    /// exactly these names, including the lower-case and "Visable" spellings.
    /// </summary>
    public class POSTakeViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved as the global instance in the constructor. OnNewInvoiceCommandClicked uses it
        /// to load invoice properties and fetch the next invoice number.
        /// </summary>
        IMainService appService;
       
        #region variables
        private int _itemCount;
        private int _invQtyCount;
        private bool _invoiceGridVisible;
        private bool _invoiceRowDataVisible;
        private bool _invoiceRowPaymentVisible;
        private bool _invoicePrintAreaVisible;
        private bool _itemListViewVisible;
        private bool _touchItemListVisible;
        /// <summary>
        /// These backing fields hold the row-entry form: quantity, price, tax rate, unit conversion
        /// factor, unit id and unit name. They are read when a row is added.
        /// </summary>
        private double _itemQtyData;
        private double _itemPrzData;
        private string _itemCodeData;
        private double _itemTaxData;
        /// <summary>
        /// This factor is multiplied into the price of each row in UpdateItemsSummary. A factor of
        /// 12 with quantity 2 and price 5 gives a row total of 120.
        /// </summary>
        private double _conversionData;
        private int _unitIdData;
        private string _itemUnitData;              

        private VisMobileItem _lstItemsPOSData;
        private VisMobileItem _lstItemsListPOSData;
        private bool _itemCodeEnabled;
        private bool _lstItemsPOSEnabled;
        private bool _itemUnitEnabled;
        private bool _btnAddItemRowVisible;
        private bool _btnUpdateItemRowVisible;
        private string _myInvoiceTotalData;
        private string _myInvoiceTaxData;
        private string _myInvoiceCountData;
        /// <summary>
        /// This collection holds the invoice lines. It stays null until the first row is added, and
        /// most methods that walk it need it to exist.
        /// </summary>
        private ObservableCollection<VisMatMoves> _userGridList;
        private List<VisMobileCustomer> _invCustomerList;
        private VisMobileCustomer _customerListSelected;
        /// <summary>
        /// This is the row that the quantity and delete commands act on. The merge lookups also set
        /// it to the matching row before that row's quantity is raised.
        /// </summary>
        public VisMatMoves MyItemSelected;
        private string _payNumber;
        private string _payToken;
        private DateTime _payDate;
        private string _payTime;
        /// <summary>
        /// Holds the invoice net including tax. UpdateItemsSummary writes it, and
        /// OnPaymentCommandClicked rounds it to two decimals.
        /// </summary>
        private double _itemsSummary;
        private double _itemsTax;
        /// <summary>
        /// An invoice-level discount that UpdateItemsSummary subtracts from the net on top of the
        /// per-row discounts.
        /// </summary>
        private double _itemsDiscount;
        private string _qrBarcode;
        private List<VisMobileItem> _itemListImage;
        private bool _invOnCashChecked;
        private bool _invOnCreateChecked;
        private bool _invOnBankChecked;
        private bool _btnAddItemRowVisable;
        private bool _btnUpdateItemRowVisable;
        private double b_font_Size;
        private double _headerTabletSize;
        private double _detailTabletSize;
        private double _lblStyleSize;
        private double _cashValue;
        private double _visaValue;
        private double _bankValue;
        private VisMatUnits _lstItemUnitsPOSData;
        private bool _visItemsP1;
        private bool _visItemsP2;
        private double _itemRowDisData;
        private double _disScore;
        private double _itemsRowDis;
        private double _itemsRowDisTot;
        private string _myInvoiceDisData;
        /// <summary>
        /// When PrzScore is above zero it caps the entered price in OnAddItemRowCommandClicked.
        /// PrzScoreMin and PrzScoreMax are only reset in this class.
        /// </summary>
        private double _przScore;
        private double _przScoreMin;
        private double _przScoreMax;
        private string _voNumber;
        private DateTime _voDate;
        private string _voTime;
        private decimal _voAmount;
        private bool _voCashChecked;
        private bool _voBankChecked;
        #endregion

        #region Properties
        public int ItemsCount
        {
            get { return _itemCount; }
            set
            {
                _itemCount = value;
                OnPropertyChanged("ItemsCount");
            }
        }

        public int InvQtyCount
        {
            get { return _invQtyCount; }
            set
            {
                _invQtyCount = value;
                OnPropertyChanged("InvQtyCount");
            }

        }


        /// <summary>
        /// A plain auto-property with no change notification. The bound customer is
        /// CustomerListSelected.
        /// </summary>
        public VisMobileCustomer CustomerSelected { set; get; }

        public Command OpenItemPopup { get; }

        /// <summary>
        /// UserQty and UserPrice raise no change notification, so the view sees a new value only
        /// when it reads them again.
        /// </summary>
        public string UserQty { set; get; }
        public string UserPrice { set; get; }
        public bool InvoiceGridVisible
        {
            get
            {
                return _invoiceGridVisible;
            }
            set
            {
                _invoiceGridVisible = value;
                OnPropertyChanged("InvoiceGridVisible");
            }
        }


        public bool InvoiceRowDataVisible
        {
            get
            {
                return _invoiceRowDataVisible;
            }
            set
            {
                _invoiceRowDataVisible = value;
                OnPropertyChanged("InvoiceRowDataVisible");
            }
        }


        public bool InvoiceRowPaymentVisible
        {
            get
            {
                return _invoiceRowPaymentVisible;
            }
            set
            {
                _invoiceRowPaymentVisible = value;
                OnPropertyChanged("InvoiceRowPaymentVisible");
            }
        }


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


        public bool ItemListViewVisible
        {
            get
            {
                return _itemListViewVisible;
            }
            set
            {
                _itemListViewVisible = value;
                OnPropertyChanged("ItemListViewVisible");
            }
        }


        public bool TouchItemListVisible
        {
            get
            {
                return _touchItemListVisible;
            }
            set
            {
                _touchItemListVisible = value;
                OnPropertyChanged("TouchItemListVisible");
            }
        }

        public double ItemQtyData
        {
            get
            {
                return _itemQtyData;
            }
            set
            {
                _itemQtyData = value;
                OnPropertyChanged("ItemQtyData");
            }
        }

        public double ItemPrzData
        {
            get
            {
                return _itemPrzData;
            }
            set
            {
                _itemPrzData = value;
                OnPropertyChanged("ItemPrzData");
            }
        }

        public string ItemCodeData
        {
            get
            {
                return _itemCodeData;
            }
            set
            {
                _itemCodeData = value;
                OnPropertyChanged("ItemCodeData");
            }
        }

        public double ItemTaxData
        {
            get
            {
                return _itemTaxData;
            }
            set
            {
                _itemTaxData = value;
                OnPropertyChanged("ItemTaxData");
            }
        }

        public double ConversionData
        {
            get
            {
                return _conversionData;
            }
            set
            {
                _conversionData = value;
                OnPropertyChanged("ConversionData");
            }
        }

        public int UnitIdData
        {
            get
            {
                return _unitIdData;
            }
            set
            {
                _unitIdData = value;
                OnPropertyChanged("UnitIdData");
            }
        }
        public string ItemUnitData
        {
            get
            {
                return _itemUnitData;
            }
            set
            {
                _itemUnitData = value;
                OnPropertyChanged("ItemUnitData");
            }
        }

        /// <summary>
        /// SetProperty runs only when a different object is assigned, so setting the same instance
        /// again raises no notification.
        /// </summary>
        public VisMobileItem lstItemsPOSData
        {
            get
            {
                return _lstItemsPOSData;
            }
            set
            {
                if (_lstItemsPOSData != value)
                {
                    SetProperty(ref _lstItemsPOSData, value);
                }
            }
        }
        
        public VisMobileItem lstItemsListPOSData
        {
            get
            {
                return _lstItemsListPOSData;
            }
            set
            {
                if (_lstItemsListPOSData != value)
                {
                    SetProperty(ref _lstItemsListPOSData, value);
                }
            }
        }

        public bool ItemCodeEnabled
        {
            get
            {
                return _itemCodeEnabled;
            }
            set
            {
                _itemCodeEnabled = value;
                OnPropertyChanged("ItemCodeEnabled");
            }
        }


        public bool lstItemsPOSEnabled
        {
            get
            {
                return _lstItemsPOSEnabled;
            }
            set
            {
                _lstItemsPOSEnabled = value;
                OnPropertyChanged("lstItemsPOSEnabled");
            }
        }


        public bool ItemUnitEnabled
        {
            get
            {
                return _itemUnitEnabled;
            }
            set
            {
                _itemUnitEnabled = value;
                OnPropertyChanged("ItemUnitEnabled");
            }
        }


        public bool btnAddItemRowVisible
        {
            get
            {
                return _btnAddItemRowVisible;
            }
            set
            {
                _btnAddItemRowVisible = value;
                OnPropertyChanged("btnAddItemRowVisible");
            }
        }


        public bool btnUpdateItemRowVisible
        {
            get
            {
                return _btnUpdateItemRowVisible;
            }
            set
            {
                _btnUpdateItemRowVisible = value;
                OnPropertyChanged("btnUpdateItemRowVisible");
            }
        }

        public string MyInvoiceTotalData
        {
            get
            {
                return _myInvoiceTotalData;
            }
            set
            {
                _myInvoiceTotalData = value;
                OnPropertyChanged("MyInvoiceTotalData");
            }
        }

        public string MyInvoiceTaxData
        {
            get
            {
                return _myInvoiceTaxData;
            }
            set
            {
                _myInvoiceTaxData = value;
                OnPropertyChanged("MyInvoiceTaxData");
            }
        }

        public string MyInvoiceCountData
        {
            get
            {
                return _myInvoiceCountData;
            }
            set
            {
                _myInvoiceCountData = value;
                OnPropertyChanged("MyInvoiceCountData");
            }
        }

        /// <summary>
        /// Assigning a new collection replaces the whole list and notifies. Rows added to the
        /// existing collection notify through ObservableCollection itself.
        /// </summary>
        public ObservableCollection<VisMatMoves> UserGridList
        {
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



       

        public List<VisMobileCustomer> InvCustomerList
        {
            get
            {
                return _invCustomerList;
            }
            set
            {
                _invCustomerList = value;
                OnPropertyChanged("InvCustomerList");
            }
        }

       
        public VisMobileCustomer CustomerListSelected
        {
            get
            {
                return _customerListSelected;
            }
            set
            {
                if (_customerListSelected != value)
                {
                    SetProperty(ref _customerListSelected, value);
                }
            }
        }

        public string PayNumber
        {
            get
            {
                return _payNumber;
            }
            set
            {
                _payNumber = value;
                OnPropertyChanged("PayNumber");
            }
        }

        public string PayToken
        {
            get
            {
                return _payToken;
            }
            set
            {
                _payToken = value;
                OnPropertyChanged("PayToken");
            }
        }

        public DateTime PayDate
        {
            get
            {
                return _payDate;
            }
            set
            {
                _payDate = value;
                OnPropertyChanged("PayDate");
            }
        }


        public string PayTime
        {
            get
            {
                return _payTime;
            }
            set
            {
                _payTime = value;
                OnPropertyChanged("PayTime");
            }
        }

        public double ItemsSummary
        {
            get
            {
                return _itemsSummary;
            }
            set
            {
                _itemsSummary = value;
                OnPropertyChanged("ItemsSummary");
            }
        }

        public double ItemsTax
        {
            get
            {
                return _itemsTax;
            }
            set
            {
                _itemsTax = value;
                OnPropertyChanged("ItemsTax");
            }
        }

        public double ItemsDiscount
        {
            get
            {
                return _itemsDiscount;
            }
            set
            {
                _itemsDiscount = value;
                OnPropertyChanged("ItemsDiscount");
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
        /// <summary>
        /// Passed as the type argument to NextInvoiceNumber when a new invoice is started.
        /// </summary>
        public int GetTp
        {
            get;
            set;
        }
        /// <summary>
        /// Chooses the payment option that SetHowBill ticks: 1 is cash, 2 is create and 3 is bank.
        /// Zero or a negative value also ticks cash.
        /// </summary>
        public int HowBillProp
        {
            get;
            set;
        }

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

        public Entry TextPrinting { get; set; } = null;

        public int GetPropId { get; set; }

        /// <summary>
        /// Returns the list cached by the last assignment. Until a value is assigned, the getter
        /// returns null and OnAddItemListViewClicked would throw.
        /// </summary>
        public List<VisMobileItem> ItemListImage
        {
            get
            {
                return _itemListImage;
            }
            set
            {
                // The assigned value is ignored and the setter always stores clsCommon.ItemList.
                // Assigning anything, even null, therefore refreshes the list from the shared item
                // list.
                _itemListImage = clsCommon.ItemList;
                OnPropertyChanged("ItemListImage");
            }
        }

        
        public bool InvOnCashChecked
        {
            get => _invOnCashChecked;
            set { _invOnCashChecked = value; OnPropertyChanged("InvOnCashChecked"); }
        }

        //Create
        public bool InvOnCreateChecked
        {
            get => _invOnCreateChecked;
            set { _invOnCreateChecked = value; OnPropertyChanged("InvOnCreateChecked"); }
        }

        public bool InvOnBankChecked
        {
            get => _invOnBankChecked;
            set { _invOnBankChecked = value; OnPropertyChanged("InvOnBankChecked"); }
        }


        /// <summary>
        /// OnAddItemClicked sets this pair together with btnAddItemRowVisible and
        /// btnUpdateItemRowVisible, so both spellings hold the same state there.
        /// </summary>
        public bool btnAddItemRowVisable
        {
            get
            {
                return _btnAddItemRowVisable;
            }
            set
            {
                _btnAddItemRowVisable = value;
                OnPropertyChanged("btnAddItemRowVisable");
            }
        }

        public bool btnUpdateItemRowVisable
        {
            get
            {
                return _btnUpdateItemRowVisable;
            }
            set
            {
                _btnUpdateItemRowVisable = value;
                OnPropertyChanged("btnUpdateItemRowVisable");
            }
        }



        public double Font_Size
        {
            get => b_font_Size;
            set { b_font_Size = value; OnPropertyChanged("Font_Size"); }
        }

        public double HeaderTabletSize
        {
            get => _headerTabletSize;
            set { _headerTabletSize = value; OnPropertyChanged("HeaderTabletSize"); }
        }

        public double DetailTabletSize
        {
            get => _detailTabletSize;
            set { _detailTabletSize = value; OnPropertyChanged("DetailTabletSize"); }
        }

        public double LblStyleSize
        {
            get => _lblStyleSize;
            set { _lblStyleSize = value; OnPropertyChanged("LblStyleSize"); }
        }

        public double CashValue
        {
            get => _cashValue;
            set { _cashValue = value; OnPropertyChanged("CashValue"); }
        }

        public double VisaValue
        {
            get => _visaValue;
            set { _visaValue = value; OnPropertyChanged("VisaValue"); }
        }

        public double BankValue
        {
            get => _bankValue;
            set { _bankValue = value; OnPropertyChanged("BankValue"); }
        }

        /// <summary>
        /// Set in the constructor from the current culture. GetSummery and the print methods use
        /// it, while SetSummaryInvoice checks lang directly.
        /// </summary>
        public bool IsArab
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Used in OnAddItemRowCommandClicked only as a required selection and as the unit id for
        /// the merge check. The stored unit id and factor come from UnitIdData and ConversionData.
        /// </summary>
        public VisMatUnits lstItemUnitsPOSData
        {
            get
            {
                return _lstItemUnitsPOSData;
            }
            set
            {
                if (_lstItemUnitsPOSData != value)
                {
                    SetProperty(ref _lstItemUnitsPOSData, value);
                }
            }
        }

        public bool VisItemsP1
        {
            get
            {
                return _visItemsP1;
            }
            set
            {
                _visItemsP1 = value;
                OnPropertyChanged("VisItemsP1");
            }
        }


        public bool VisItemsP2
        {
            get
            {
                return _visItemsP2;
            }
            set
            {
                _visItemsP2 = value;
                OnPropertyChanged("VisItemsP2");
            }
        }

        public double ItemRowDisData
        {
            get
            {
                return _itemRowDisData;
            }
            set
            {
                _itemRowDisData = value;
                OnPropertyChanged("ItemRowDisData");
            }
        }

        public double DisScore
        {
            get
            {
                return _disScore;
            }
            set
            {
                _disScore = value;
                OnPropertyChanged("DisScore");
            }
        }

        public double ItemsRowDis
        {
            get
            {
                return _itemsRowDis;
            }
            set
            {
                _itemsRowDis = value;
                OnPropertyChanged("ItemsRowDis");
            }
        }

        public double ItemsRowDisTot
        {
            get
            {
                return _itemsRowDisTot;
            }
            set
            {
                _itemsRowDisTot = value;
                OnPropertyChanged("ItemsRowDisTot");
            }
        }

        public string MyInvoiceDisData
        {
            get
            {
                return _myInvoiceDisData;
            }
            set
            {
                _myInvoiceDisData = value;
                OnPropertyChanged("MyInvoiceDisData");
            }
        }


        /// <summary>
        /// When above zero it caps the entered price. For example, an entered price of 120 with
        /// PrzScore 100 is stored as 100, while 80 stays 80.
        /// </summary>
        public double PrzScore
        {
            get
            {
                return _przScore;
            }
            set
            {
                _przScore = value;
                OnPropertyChanged("PrzScore");
            }
        }

        public double PrzScoreMin
        {
            get
            {
                return _przScoreMin;
            }
            set
            {
                _przScoreMin = value;
                OnPropertyChanged("PrzScoreMin");
            }
        }

        public double PrzScoreMax
        {
            get
            {
                return _przScoreMax;
            }
            set
            {
                _przScoreMax = value;
                OnPropertyChanged("PrzScoreMax");
            }
        }

        #region Voucher
        public string VoNumber
        {
            get
            {
                return _voNumber;
            }
            set
            {
                _voNumber = value;
                OnPropertyChanged("VoNumber");
            }
        }

        public DateTime VoDate
        {
            get
            {
                return _voDate;
            }
            set
            {
                _voDate = value;
                OnPropertyChanged("VoDate");
            }
        }


        public string VoTime
        {
            get
            {
                return _voTime;
            }
            set
            {
                _voTime = value;
                OnPropertyChanged("VoTime");
            }
        }


        public decimal VoAmount
        {
            get
            {
                return _voAmount;
            }
            set
            {
                _voAmount = value;
                OnPropertyChanged("VoAmount");
            }
        }

        public bool VoCashChecked
        {
            get => _voCashChecked;
            set { _voCashChecked = value; OnPropertyChanged("VoCashChecked"); }
        }

        public bool VoBankChecked
        {
            get => _voBankChecked;
            set { _voBankChecked = value; OnPropertyChanged("VoBankChecked"); }
        }
        #endregion
        #endregion

        /// <summary>
        /// While true, every command that adds, removes or changes rows returns at once.
        /// OnNewInvoiceCommandClicked resets it to false.
        /// </summary>
        public bool GetEdit;
        /// <summary>
        /// OnAddItemListViewClicked sets this to true once any checked item has been added. That
        /// tells the method to show the grid and skip the single-selection path.
        /// </summary>
        public bool IsMultiSelected { get; set; } = false;
        public Guid? InvGuid = null;

        /// <summary>
        /// A bit mask read from preferences. Bit value 2 turns on merging a new line into an
        /// existing row with the same item and unit.
        /// </summary>
        int SettingsOptions;
        /// <summary>
        /// The active invoice property. Opt2 picks which price field is used, Book feeds the number
        /// request and WID is copied into every new row. Several methods dereference it without a
        /// null check.
        /// </summary>
        public VisPropInvoiceList invProp;
        public VisPropVoucherList entProp;
        /// <summary>
        /// Accumulates quantity × price × conversion factor over all rows, before discounts and
        /// tax. It is reset at the start of each UpdateItemsSummary run.
        /// </summary>
        public double invTotal;
        /// <summary>
        /// This view-model flag, not each row's own PriceIncludeTax, decides whether
        /// UpdateItemsSummary treats prices as tax-inclusive.
        /// </summary>
        public bool PriceIncludeTax;

        /// <summary>
        /// Public copies of the totals from the last UpdateItemsSummary run: gross, net, tax and
        /// row discount.
        /// </summary>
        public double GetMyTotal, GetMyNet, GetMyTax, GetMyDis;
        
        /// <summary>
        /// Defaults to "en" and is replaced by the culture's two-letter code in the constructor.
        /// Every label switch compares it with "ar".
        /// </summary>
        private string lang = "en";

        #region interface action
        /// <summary>
        /// The order matters. Preferences and service come first, then panel and payment flags,
        /// then font sizes and the summary labels, then the commands. If any step throws, the catch
        /// skips the rest, including creating the commands.
        /// </summary>
        public  POSTakeViewModel()
        {
            try
            {
                GetPropId = 0;
                try
                {
                    // The stored value is a string, defaulting to "0", and is parsed with
                    // clsDbase.ToInt32. If parsing throws, GetPropId falls back to 0 and the
                    // constructor continues.
                    var retSalePropId = Xamarin.Essentials.Preferences.Get("ReturnSalePropId", "0");
                    GetPropId = clsDbase.ToInt32(retSalePropId);
                }
                catch (System.Exception)
                {
                    GetPropId = 0;
                }


                // Reads the current UI culture once. Later changes to the culture do not switch
                // the labels of this instance.
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                IsArab = lang == "ar";

                // GlobalInstance returns the shared service rather than a new one per view model.
                appService = DependencyService.Get<IMainService>(DependencyFetchTarget.GlobalInstance);


                // The screen starts on the invoice grid with the entry, payment, print and
                // item-list panels hidden, the same layout ShowInvoicePart(1) produces.
                InvoiceGridVisible = true;
                InvoiceRowDataVisible = false;
                InvoiceRowPaymentVisible = false;
                InvoicePrintAreaVisible = false;
                ItemListViewVisible = false;
                TouchItemListVisible = false;


                ItemsCount = 0;
                InvQtyCount = 0;

                // Starts with the create option ticked. SetHowBill replaces this choice when a new
                // invoice begins.
                InvOnCashChecked = false;
                InvOnCreateChecked = true;
                InvOnBankChecked = false;


                btnAddItemRowVisable = true;
                btnUpdateItemRowVisable = false;

                SettingsOptions = Preferences.Get("SLSSettingsOptions", 0);
                var fmFontSize = Preferences.Get("SLSFontSize", "18");
                this.Font_Size = clsCommon.ToDouble(fmFontSize);
                var vA30 = Preferences.Get("SLSHeaderTabletSize", "18");
                this.HeaderTabletSize = clsCommon.ToDouble(vA30);
                var vA31 = Preferences.Get("SLSDetailTabletSize", "16");
                this.DetailTabletSize = clsCommon.ToDouble(vA31);
                var vA32 = Preferences.Get("SLSLblStyleSize", "20");
                this.LblStyleSize = clsCommon.ToDouble(vA32);

                // Totals are still zero here, so the summary labels show 0.00 values and a count
                // of 0 until the first row is added.
                SetSummaryInvoice();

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
            catch (Exception exc)
            {
                
                // Certain substrings of the exception text are swapped for fixed labels before the
                // alert is shown. A constructor cannot await, so the alert is started without
                // awaiting.
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                       .Replace("<db-user>", "User")
                       .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }

        }

        /// <summary>
        /// Copies a chosen item into the row-entry form. invProp must already be set, because Opt2
        /// is read without a check and this method has no catch.
        /// </summary>
        public void OnItemListSelectedCommandClicked(VisMobileItem _item)
        {
            this.lstItemsPOSData = _item;
            this.ItemUnitData = _item.UnitNameEnglish;
            // Opt2 chooses which price field fills the form. When Opt2 is zero or negative the
            // switch is skipped and ItemPrzData keeps its earlier value.
            var invPriceOpt = invProp.Opt2;
            if (invPriceOpt > 0)
            {
                // The mapping is not in field order. For example, Opt2 1 takes Price4, 5 takes
                // Price1 and 11 takes Price9, while 9, 10, 12 and anything above 12 take the base
                // Price.
                switch (invPriceOpt)
                {
                    case 0:
                        this.ItemPrzData = _item.Price;
                        break;
                    case 1:
                        this.ItemPrzData = _item.Price4;
                        break;
                    case 2:
                        this.ItemPrzData = _item.Price3;
                        break;
                    case 3:
                        this.ItemPrzData = _item.Price6;
                        break;
                    case 4:
                        this.ItemPrzData = _item.Price7;
                        break;
                    case 5:
                        this.ItemPrzData = _item.Price1;
                        break;
                    case 6:
                        this.ItemPrzData = _item.Price5;
                        break;
                    case 7:
                        this.ItemPrzData = _item.Price8;
                        break;
                    case 8:
                        this.ItemPrzData = _item.Price2;
                        break;
                    case 9:
                        this.ItemPrzData = _item.Price; // qty price
                        break;
                    case 10:
                        this.ItemPrzData = _item.Price; // tot price
                        break;
                    case 11:
                        this.ItemPrzData = _item.Price9;
                        break;
                    case 12:
                        this.ItemPrzData = _item.Price;
                        break;
                    default:
                        this.ItemPrzData = _item.Price;
                        break;
                }
            }
            // The tax rate is copied whatever the price option, and it is cast from the item's Tax
            // type to double.
            this.ItemTaxData = (double)_item.Tax;
        }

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
        /// Returns to the invoice grid without changing any rows or totals.
        /// </summary>
        void OnCommandCloseCommandClicked()
        {
            this.ShowInvoicePart(1);
        }

        /// <summary>
        /// Ticks exactly one of the three payment options. A HowBillProp above 3 matches no branch
        /// and leaves the current ticks unchanged.
        /// </summary>
        void SetHowBill()
        {
            if (HowBillProp > 0)
            {
                if (HowBillProp == 1)
                {
                    this.InvOnCashChecked = true;
                    this.InvOnCreateChecked = false;
                    this.InvOnBankChecked = false;
                }
                if (HowBillProp == 2)
                {
                    this.InvOnCashChecked = false;
                    this.InvOnCreateChecked = true;
                    this.InvOnBankChecked = false;
                }
                if (HowBillProp == 3)
                {
                    this.InvOnCashChecked = false;
                    this.InvOnCreateChecked = false;
                    this.InvOnBankChecked = true;
                }


            }
            else
            {
                this.InvOnCashChecked = true;
                this.InvOnCreateChecked = false;
                this.InvOnBankChecked = false;
            }
        }

        /// <summary>
        /// Starts a new invoice. It clears edit mode, resets the payment option, empties the rows,
        /// reloads the invoice property if needed, fetches the next number and shows the grid.
        /// </summary>
        public async void OnNewInvoiceCommandClicked()
        {
            try
            {
                // Clearing GetEdit first lets the row commands work again for the new invoice.
                GetEdit = false;
                SetHowBill();
                this.ClearUserItemListRow();
                this.SetSummaryInvoice();
                // The property list is loaded only once per app run, because it is cached in
                // clsCommon. invProp is looked up only when that load happens, so later calls keep
                // the existing invProp.
                if (clsCommon.InvoicePropertyList.Count == 0)
                {
                    clsCommon.InvoicePropertyList = await appService.LoadAllInvoiceProperty();
                    // If no property has ZPRID equal to GetPropId, invProp becomes null. The
                    // number request below is then skipped and PayNumber keeps its previous value.
                    invProp = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == GetPropId).FirstOrDefault();
                }

                if (invProp != null)
                {
                    // The last argument is the fixed string "1". The returned number replaces
                    // PayNumber for the new invoice.
                    this.PayNumber = await appService.NextInvoiceNumber(invProp.Book, GetTp, GetPropId,"1");
                }

                this.ShowInvoicePart(1);
                // With no current customer, a placeholder with Aid 0 is selected so the picker
                // shows "Not selected" in the active language.
                if (clsCommon.CurrentCustomerInfo == null)
                {
                    CustomerListSelected = new VisMobileCustomer() { Aid = 0, NameEnglish = "Not selected", NameOther = "غير محدد", Number = "" };
                }


            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                       .Replace("<db-user>", "User")
                       .Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }

        }


        /// <summary>
        /// Lowers the selected row's quantity by one and keeps its price and discount. A quantity
        /// of 1 or less is left as it is, so removing the last unit needs the delete command.
        /// </summary>
        void OnDelQtyRowCommandClicked()
        {
            if (GetEdit) return;
            if (MyItemSelected == null) return;
            if (MyItemSelected.GetQuant <= 1) return;
            UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant - 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
            this.SetSummaryInvoice();
        }

        /// <summary>
        /// Raises the selected row's quantity by one with no upper limit. The row is then redrawn
        /// and the totals and labels are refreshed.
        /// </summary>
        void OnAddQtyRowCommandClicked()
        {
            if (GetEdit) return;
            if (MyItemSelected == null) return;
            UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
            this.SetSummaryInvoice();
        }

        void OnEditRowCommandClicked()
        {

        }
        /// <summary>
        /// Prepares the payment panel. It makes a new token, rounds the totals, stamps the date and
        /// time, builds the QR payload and then shows panel 3.
        /// </summary>
        void OnPaymentCommandClicked()
        {
            try
            {
                // The length argument has no effect on the result, which is always eight
                // characters (see GetRandomAlphanumericString).
                this.PayToken = GetRandomAlphanumericString(8);
                // Rounding here changes the stored totals, so the QR payload and the payment panel
                // show the same two-decimal values.
                this.ItemsSummary = Math.Round(ItemsSummary, 2);
                this.ItemsTax = Math.Round(ItemsTax, 2);
                this.PayDate = DateTime.Now;
                this.PayTime = DateTime.Now.ToString("HH:mm");

                // PayDate.ToString() uses the current culture's default format, and GetDateString
                // must be able to parse it back. The "n2" totals may contain group separators,
                // which GetQRCodeString strips.
                QrCodeCredtor(PayDate.ToString(), this.ItemsSummary.ToString("n2"), this.ItemsTax.ToString("n2"));

                // Panel 3 also sets PayNumber to "1" when it is still empty.
                this.ShowInvoicePart(3);


            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                       .Replace("<db-user>", "User")
                       .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }
        }

        /// <summary>
        /// Path.GetRandomFileName returns an 8.3 name. Removing the dot leaves 11 characters, and
        /// the first 8 are uppercased. The length parameter is not read.
        /// </summary>
        string GetRandomAlphanumericString(int length)
        {
            return Path.GetRandomFileName().Replace(".", "").Substring(0, 8).ToUpper();
        }

        /// <summary>
        /// Builds the Base64 QR payload from the date and the two totals and publishes it through
        /// QrBarcode.
        /// </summary>
        void QrCodeCredtor(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string qrValues = "";

            qrValues = GetQRCodeString(QrDate, QrNetTotal, QrTaxTotal);

            this.QrBarcode = qrValues;
            this.QrBarcode = qrValues;
        }

        /// <summary>
        /// Opens the item-list panel (part 5), where items can be checked and then added with
        /// OnAddItemListViewClicked.
        /// </summary>
        void OnAddItem2CommandClicked()
        {
            if (GetEdit) return;
            this.ShowInvoicePart(5);
        }

        /// <summary>
        /// Removes the selected row, renumbers the rest and refreshes the labels. Nothing happens
        /// when no row is selected.
        /// </summary>
        void OnDeleteRowCommandClicked()
        {
            if (GetEdit) return;
            if (MyItemSelected == null) return;
            this.DelUserItemListRow(MyItemSelected);
            this.SetSummaryInvoice();
        }

        /// <summary>
        /// Resets the row-entry form to quantity 1, price 0 and no discount or price cap, enables
        /// the inputs, shows the Add button rather than Update, and opens panel 2.
        /// </summary>
        private async void OnAddItemClicked()
        {
            try
            {
                if (GetEdit) return;
                var tmpItems = clsCommon.ItemList;

                // Quantity defaults to 1. OnAddItemRowCommandClicked also changes a zero or
                // negative quantity to 1 before adding.
                this.ItemQtyData = 1;
                this.ItemPrzData = 0;
                this.ItemRowDisData = 0;
                this.DisScore = 0;
                this.PrzScoreMin = 0;
                this.PrzScoreMax = 0;
                this.PrzScore = 0;
                this.ItemCodeEnabled = true;
                this.lstItemsPOSEnabled = true;
                this.ItemUnitEnabled = true;
                this.btnAddItemRowVisible = true;
                this.btnUpdateItemRowVisible = false;

                clsCommon.ItemList = tmpItems;
                btnAddItemRowVisable = true;
                btnUpdateItemRowVisable = false;
                // VisItemsP1 and VisItemsP2 are always opposite after this call, with the first
                // one shown.
                VisItemsP1 = true;
                VisItemsP2 = !VisItemsP1;
                this.ShowInvoicePart(2);
            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                      .Replace("<db-user>", "User")
                      .Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }
        }

        /// <summary>
        /// Makes one panel visible and hides the others. 1 is the grid, 2 is row entry, 3 is
        /// payment, 4 is the print area and 5 is the item list. Any other number behaves like 1.
        /// TouchItemListVisible is left unchanged.
        /// </summary>
        private void ShowInvoicePart(int part)
        {
            switch (part)
            {
                case 1:
                    this.InvoiceGridVisible = true;
                    this.InvoiceRowDataVisible = false;
                    this.InvoiceRowPaymentVisible = false;
                    this.InvoicePrintAreaVisible = false;
                    this.ItemListViewVisible = false;
                    break;
                case 2:
                    this.InvoiceGridVisible = false;
                    this.InvoiceRowDataVisible = true;
                    this.InvoiceRowPaymentVisible = false;
                    this.InvoicePrintAreaVisible = false;
                    this.ItemListViewVisible = false;
                    break;
                case 3:
                    this.InvoiceGridVisible = false;
                    this.InvoiceRowDataVisible = false;
                    this.InvoiceRowPaymentVisible = true;
                    this.InvoicePrintAreaVisible = false;
                    this.ItemListViewVisible = false;
                    // Entering the payment panel sets PayNumber to "1" only when no number was
                    // fetched when the invoice was started.
                    SetInvoiceNewNumber();
                    break;
                case 4:
                    this.InvoiceGridVisible = false;
                    this.InvoiceRowDataVisible = false;
                    this.InvoiceRowPaymentVisible = false;
                    this.InvoicePrintAreaVisible = true;
                    this.ItemListViewVisible = false;
                    break;
                case 5:
                    this.InvoiceGridVisible = false;
                    this.InvoiceRowDataVisible = false;
                    this.InvoiceRowPaymentVisible = false;
                    this.InvoicePrintAreaVisible = false;
                    this.ItemListViewVisible = true;
                    break;
                default:
                    this.InvoiceGridVisible = true;
                    this.InvoiceRowDataVisible = false;
                    this.InvoiceRowPaymentVisible = false;
                    this.InvoicePrintAreaVisible = false;
                    this.ItemListViewVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Called from the payment panel. A number fetched by OnNewInvoiceCommandClicked is kept,
        /// and only an empty one becomes "1".
        /// </summary>
        async void SetInvoiceNewNumber()
        {
            if (string.IsNullOrEmpty(PayNumber))
                PayNumber = "1";

        }

        /// <summary>
        /// Adds the row from the entry form. It validates the selections, then either merges into
        /// an existing row or adds a new one, then resets the form and the selections.
        /// </summary>
        private async void OnAddItemRowCommandClicked()
        {
            var itemExists = false;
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
                // A zero or negative quantity is changed to 1 rather than rejected.
                if (ItemQtyData <= 0)
                {
                    ItemQtyData = 1;
                }

                var _item0 = lstItemsPOSData;
                var _itemUnit = lstItemUnitsPOSData;

                // The item is looked up again in clsCommon.ItemList by Id. If no item matches,
                // _item is null and the first dereference throws into the catch.
                var _item = new VisMobileItem();
                if (clsCommon.ItemList != null)
                {
                    _item = clsCommon.ItemList.Where(x => x.Id == _item0.Id).FirstOrDefault();
                }

                #region CheckIfExist
                // Tests bit value 2 of SettingsOptions. For example, 6 & 2 is 2, so merging is on,
                // and 5 & 2 is 0, so it is off.
                if (Convert.ToBoolean(SettingsOptions & Convert.ToInt64(Math.Pow(2, 1))))
                {
                    if (UserGridList != null)
                    {

                        for (int i = 0; i < UserGridList.Count; i++)
                        {
                            // The match uses the row's GetUnit and the selected unit's Uid, so the
                            // same item in another unit gets its own row.
                            if (UserGridList[i].GetMID == _item.Id && UserGridList[i].GetUnit == _itemUnit.Uid)
                            {
                                MyItemSelected = UserGridList[i];

                                itemExists = true;
                                break;
                            }
                        }
                    }

                }
                #endregion


                // A merge adds exactly one to the existing row. The entered quantity, price and
                // discount are not applied, and the form fields are not reset.
                if (itemExists == true)
                {
                    UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
                    this.SetSummaryInvoice();
                    // The selections are replaced with placeholders, not null, so the null checks
                    // above pass on the next add. Only the placeholder's Id 0 and unit id identify
                    // it as empty.
                    lstItemsPOSData = new VisMobileItem() { Id = 0, NameEnglish = "Not selected", NameOther = "غير محدد" };
                    lstItemUnitsPOSData = new VisMatUnits();
                    return;
                }

                // OnAddItemClicked below ends by showing panel 2, so after a successful add the
                // row-entry panel is the one left visible.
                this.InvoiceRowDataVisible = false;
                this.InvoiceGridVisible = true;
                this.InvoiceRowPaymentVisible = false;

                string itemStr = _item.NameEnglish;
                string itemUnit = _item.UnitNameEnglish;
                double itemQty = clsDbase.ToDouble(ItemQtyData);
                double itemPrz = clsDbase.ToDouble(ItemPrzData);
                // Applies the PrzScore cap described on its field.
                if (PrzScore > 0 && itemPrz >= PrzScore)
                {
                    itemPrz = PrzScore;
                }

                double itemTax = clsDbase.ToDouble(ItemTaxData);
                // The unit factor, unit id and unit name come from ConversionData, UnitIdData and
                // ItemUnitData, not from lstItemUnitsPOSData.
                double itemCu = clsDbase.ToDouble(ConversionData);
                int itemUnitId = UnitIdData;
                string itemUnitNa = ItemUnitData;
                double itemDis = clsDbase.ToDouble(DisScore);

                // The tax-inclusive flag and the image come from the catalogue item. The discount
                // percentage comes from DisScore.
                this.AddItemToGrid(_item, itemQty, itemPrz, itemTax, _item.Image, _item.PriceIncludeTax, itemCu, itemUnitId, itemUnitNa, itemDis);

                DependencyService.Get<Services.Interfaces.IToast>()?.MakeToast(lang == "ar" ? "تمت اضافة الصنف" : "Add item done");

                // Resets the form for the next entry. It returns early while GetEdit is true, but
                // GetEdit was already checked on the paths that add rows.
                this.OnAddItemClicked();

                lstItemsPOSData = new VisMobileItem() { Id = 0, NameEnglish = "Not selected", NameOther = "غير محدد" };
                lstItemUnitsPOSData = new VisMatUnits();
            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                      .Replace("<db-user>", "User")
                      .Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }
        }



        /// <summary>
        /// Wraps AddUserItemListRow with a fresh row id and refreshes the labels. The line total is
        /// passed as quantity × price, before discount and tax.
        /// </summary>
        private void AddItemToGrid(VisMobileItem item,
                                    double qty,
                                    double prz,
                                    double tax,
                                    string image,
                                    bool pwTax,
                                    double _conv,
                                    int UnitId,
                                    string _unitName,
                                    double dis)
        {

            try
            {
                
                // Guid.NewGuid() gives the row a new id on every call, even when the same item is
                // added twice with merging off.
                this.AddUserItemListRow(
                        Guid.NewGuid(),
                        item,
                        qty,
                        prz,
                        qty * prz,
                        tax,
                        image,
                        pwTax,
                        _conv,
                       UnitId,
                       _unitName,
                       dis);
                this.SetSummaryInvoice();
            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                       .Replace("<db-user>", "User")
                       .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }

        }


        /// <summary>
        /// Only formats the current totals into labels and does not recompute them.
        /// UpdateItemsSummary must run first, as the add, update, delete and clear paths do.
        /// </summary>
        public void SetSummaryInvoice()
        {
            try
            {
                var sumtot = (lang == "ar" ? " صافي: " : " Net: ");
                var net = ItemsSummary.ToString("n2");
                var MyInvoiceTotalData00 = sumtot + net;

                var sumtax = (lang == "ar" ? " ضريبة:" : "Tax: ");
                var tax = ItemsTax.ToString("n2");
                var MyInvoiceTaxData00 = sumtax + tax;

                var sumDis = (lang == "ar" ? " خصم:" : "Dis: ");
                var dis = ItemsRowDis.ToString("n2");
                var MyInvoiceDisData00 = sumDis + dis;

                var sumCnt = (lang == "ar" ? " عدد:" : "Cnt: ");
                var cnt = ItemsCount.ToString();
                var MyInvoiceCountData00 = sumCnt + cnt;

                this.MyInvoiceTotalData = MyInvoiceTotalData00;
                this.MyInvoiceTaxData = MyInvoiceTaxData00;
                this.MyInvoiceDisData = MyInvoiceDisData00;
                this.MyInvoiceCountData = MyInvoiceCountData00;
            }
            catch (Exception exc)
            {
                Application.Current.MainPage.DisplayAlert("Error", exc.Message, "Ok");
            }
        }


        /// <summary>
        /// Finds the first row with this item id in the unit held in UnitIdData, and makes it MyItemSelected.
        /// UserGridList must not be null.
        /// </summary>
        bool CheckIfExist(int Id)
        {
            var itemExists = false;
            for (int i = 0; i < UserGridList.Count; i++)
            {
                if (UserGridList[i].GetMID == Id && UserGridList[i].GetUnit == UnitIdData)
                {
                    MyItemSelected = UserGridList[i];

                    itemExists = true;
                    break;
                }
            }
            return itemExists;
        }
        /// <summary>
        /// Adds every checked item in ItemListImage, clearing each check as it goes. If nothing was
        /// checked, it adds the single highlighted item in lstItemsListPOSData instead.
        /// </summary>
        public void OnAddItemListViewClicked()
        {
            IsMultiSelected = false;
            // ItemListImage must have been assigned, because its getter returns the cached list,
            // which starts as null.
            for (int i = 0; i < ItemListImage.Count; i++)
            {
                if (ItemListImage[i].IsChecked)
                {
                    // The unit is looked up by the item's UID. If none is found, the previous
                    // item's factor, unit id and name are reused for this line.
                    var _itemUnit = clsCommon.ItemUnitsList.Where(u => u.Uid == ItemListImage[i].UID).FirstOrDefault();
                    if (_itemUnit != null)
                    {
                        ConversionData = _itemUnit.Cu;
                        UnitIdData = _itemUnit.Uid;
                        ItemUnitData = _itemUnit.uANa;
                    }

                    // Each checked item is added at quantity 1 and may merge into an existing row.
                    AddItemToGrid(ItemListImage[i]);

                    ItemListImage[i].IsChecked = false;
                    IsMultiSelected = true;

                }
            }


            // When at least one checked item was added, the grid is shown and the single-selection
            // path is skipped.
            if (IsMultiSelected == true)
            {
                ShowInvoicePart(1);
                return;
            }


            // With nothing checked and nothing highlighted, the method does nothing. The
            // single-item path below does not change the panel.
            if (lstItemsListPOSData == null) return;

            var _item = lstItemsListPOSData;


            var _itemUnit2 = clsCommon.ItemUnitsList.Where(u => u.Uid == _item.UID).FirstOrDefault();
            if (_itemUnit2 != null)
            {
                ConversionData = _itemUnit2.Cu;
                UnitIdData = _itemUnit2.Uid;
                ItemUnitData = _itemUnit2.uANa;
            }
            AddItemToGrid(_item);
        }

        /// <summary>
        /// Adds one item at quantity 1, base Price and the item's sale discount, with the unit
        /// fields already in ConversionData, UnitIdData and ItemUnitData. When merging is on, an
        /// existing row with the same item id and unit gets one more instead.
        /// </summary>
        void AddItemToGrid(VisMobileItem _item)
        {
            var itemExists = false;
            #region CheckIfExist
            // Uses the same bit value 2 as OnAddItemRowCommandClicked. Here the match is against
            // UnitIdData, which the caller has just set from the item's unit.
            if (Convert.ToBoolean(SettingsOptions & Convert.ToInt64(Math.Pow(2, 1))))
            {
                if (UserGridList != null)
                {
                    itemExists = CheckIfExist(_item.Id);

                }

            }
            #endregion


            if (itemExists == true)
            {
                UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
                SetSummaryInvoice();
                return;
            }
            // GetSaleDis gives the discount percentage and the base Price is used whatever Opt2
            // says. The toast runs only for a new row, not a merge.
            AddItemToGrid(_item, 1, _item.Price, (double)_item.Tax, _item.Image, _item.PriceIncludeTax, ConversionData, UnitIdData, ItemUnitData, (double)_item.GetSaleDis);
            DependencyService.Get<Services.Interfaces.IToast>()?.MakeToast(lang == "ar" ? "تمت اضافة الصنف" : "Add item done");
        }

        public async Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
        {
            return false;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Opens the row-entry panel and also hides the touch item list. UserQty and UserPrice are
        /// reset without notifying the view.
        /// </summary>
        private void OnItemPopupClicked(object obj)
        {

            UserQty = "1";
            UserPrice = "";

            this.InvoiceGridVisible = false;
            this.InvoiceRowDataVisible = true;
            this.InvoiceRowPaymentVisible = false;
            this.InvoicePrintAreaVisible = false;
            this.ItemListViewVisible = false;
            this.TouchItemListVisible = false;

        }

        /// <summary>
        /// Builds one line of net, tax and count for display. Any exception returns an empty string
        /// instead of an alert.
        /// </summary>
        public string GetSummery()
        {
            try
            {
                var sumtot = (IsArab ? " صافي: " : " Net: ");
                var net = ItemsSummary.ToString("n2");
                var MyInvoiceTotalData00 = sumtot + net;

                var sumtax = (IsArab ? " ضريبة:" : "Tax: ");
                // Tax uses the default ToString rather than "n2", so 13.5 prints as 13.5 and
                // values that are not rounded show every digit.
                var tax = ItemsTax.ToString();
                var MyInvoiceTaxData00 = sumtax + tax;


                var sumCnt = (IsArab ? " عدد:" : "Cnt: ");
                var cnt = ItemsCount.ToString();
                var MyInvoiceCountData00 = sumCnt + cnt;

                // The parts are joined with fixed runs of spaces, ten after the net and five after
                // the tax.
                return MyInvoiceTotalData00 + "          " + MyInvoiceTaxData00 + "     " + MyInvoiceCountData00;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Recomputes all totals from the rows. Each row gives a gross value, a discount, and a tax
        /// that is either added on or taken out of a tax-inclusive price, and the results go to the
        /// public total fields.
        /// </summary>
        public void UpdateItemsSummary()
        {
            try
            {
                double GrossSummary = 0, tSummary = 0, tTaxP = 0, disp = 0;
                int i, gridQty = 0;
                // The invoice-level discount is read once at the start and subtracted from the net
                // at the end.
                double savdis = ItemsDiscount;
                double invDis = 0, GrandInvoiceTotal = 0, RowTotal = 0, rowDis = 0;


                // invTotal is zeroed even when the list is null. In that case ItemsSummary and
                // ItemsTax become 0, while InvQtyCount and ItemsRowDis keep their old values.
                invTotal = 0;
                if (UserGridList == null)
                {
                    ItemsSummary = GrossSummary + tSummary;
                    ItemsTax = tSummary;
                }
                else
                {
                    for (i = 0; i < UserGridList.Count; i++)
                    {
                        // The row total is quantity × price × conversion factor. For example,
                        // quantity 2, price 50 and factor 1 give 100.
                        RowTotal = UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);

                        if (UserGridList[i].GetDis > 0)
                        {
                            // The percentage discount applies to the full row total. A 10 percent
                            // discount on 100 adds 10 to invDis.
                            invDis += RowTotal * (UserGridList[i].GetDis / (double)100);
                        }
                        // rowDis is the discount per unit of price, and GrandInvoiceTotal is the
                        // row after discount. With discount 10 and price 50, rowDis is 5, and 100
                        // − 5 × (2 × 1) gives 90.
                        rowDis = (UserGridList[i].GetDis * UserGridList[i].GetPrice) / (double)100;
                        GrandInvoiceTotal = RowTotal - (rowDis * (UserGridList[i].GetQuant * UserGridList[i].GetCu));

                        invTotal += UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);

                        // Tax-inclusive example with a 15 percent rate: the tax taken out of 90 is
                        // 90 − 90 / 1.15 ≈ 11.74. Gross grows by 100 − 11.74 ≈ 88.26, and the net
                        // ends at 88.26 + 11.74 − 10 = 90.
                        if (this.PriceIncludeTax)
                        {
                            tSummary = UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);
                            // Uses the discounted row value, so the tax is taken out of 90, not
                            // 100. The same amount is subtracted from gross and added to tax.
                            disp = GrandInvoiceTotal - (GrandInvoiceTotal / (1 + (UserGridList[i].GetTaxRate / 100))); // DisInvAll

                            GrossSummary += tSummary - disp;

                            tTaxP += GrandInvoiceTotal - (GrandInvoiceTotal / (1 + (UserGridList[i].GetTaxRate / 100))); // taxtot
                        }
                        else
                        {
                            // اجمالي القيمة = اجمالي القيمة المضافة السابقة   +  (الكمية * السعر)
                            GrossSummary += UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);


                            //  قيمة الضريبة = قيمة الضريبة السابقة  +  ((السعر * الكمية) * نسبة الضريبة)
                            tTaxP += GrandInvoiceTotal * (UserGridList[i].GetTaxRate / 100);


                        }

                        // Each quantity is cast to int before it is summed, so a quantity of 1.5
                        // counts as 1.
                        gridQty += (int)UserGridList[i].GetQuant;
                    }

                    // اجمالي سعر شامل الضريبة =  اجمالي الفاتورة + الضريبة - الخصم

                    GetMyTotal = GrossSummary;
                    // The net is gross − (invoice discount + row discounts) + tax. With no tax
                    // included, the example row gives 100 − 10 + 13.5 = 103.5, since 15 percent of
                    // 90 is 13.5.
                    GetMyNet = GrossSummary - (savdis + invDis) + tTaxP;
                    GetMyTax = tTaxP;
                    GetMyDis = invDis;
                    // ItemsSummary uses the same formula as GetMyNet. With an empty but non-null
                    // list the result is −ItemsDiscount, so an invoice discount of 5 gives −5.
                    ItemsSummary = GrossSummary + tTaxP - savdis - invDis;
                    ItemsTax = tTaxP;
                    InvQtyCount = gridQty;
                    ItemsRowDis = invDis;

                }
            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                      .Replace("<db-user>", "User")
                      .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }


        }

        /// <summary>
        /// Appends one line built from the catalogue item and the given values, then updates
        /// ItemsCount and the totals. The unit id stored as GetUnit comes from UnitIdData, while
        /// GetUID takes the UnitId argument.
        /// </summary>
        public void AddUserItemListRow(Guid id,
                                        VisMobileItem item0,
                                        double qty,
                                        double price,
                                        double total,
                                        double tax,
                                        string image,
                                        bool pwTax,
                                        double _conv,
                                        int UnitId,
                                        string _unitName,
                                        double dis)
        {

            try
            {

                // The item is looked up again in clsCommon.ItemList by Id. A missing id gives null
                // and throws into the catch, and a null list leaves a blank item.
                var _item = new VisMobileItem();
                if (clsCommon.ItemList != null)
                {
                    _item = clsCommon.ItemList.Where(x => x.Id == item0.Id).FirstOrDefault();
                }


                // GetTaxTotal is the tax on the discounted amount. For example, 2 × 50 = 100, less
                // 10 percent gives 90, and 15 percent of that is 13.5.
                double prz = qty * price;
                prz = prz - (prz * dis / 100);
                prz = prz * tax / 100;



                // Creates the collection on first use, so the first add also sets UserGridList and
                // notifies.
                if (UserGridList == null)
                    UserGridList = new ObservableCollection<VisMatMoves>();

                // GetOrd takes the count before the add, so the first row gets 0. GetWID reads
                // invProp.WID, so a null invProp throws here. GetDis and GetRate both hold the
                // discount percentage.
                UserGridList.Add(
                    new VisMatMoves
                    {
                        GetMID = _item.Id,
                        GetENa = _item.NameEnglish,
                        GetUENa = _unitName,
                        GetItemName = _item.NameEnglish + " [" + _unitName + "]",  //-- for to combine product with unit
                        GetQuant = qty,
                        GetPrice = price,
                        GetLPrice = _item.Price,
                        GetTotal = total,
                        GetTaxRate = tax,
                        GetOrd = UserGridList.Count,
                        PriceIncludeTax = pwTax,
                        GetCode = _item.ItemCode,
                        GetCu = _conv,
                        GetUnit = UnitIdData,
                        GetCh = _item.GetCh,
                        GetPrice01 = _item.Price1,
                        GetPrice02 = _item.Price2,
                        GetPrice03 = _item.Price3,
                        GetSalePrice = _item.Price4,
                        GetOpt1 = _item.TblMatsOpt1,
                        GetOpt2 = _item.TblMatsOpt2,
                        GetUID = UnitId,
                        GetWID = invProp.WID,
                        GetTaxRateLn = _item.TaxRate,
                        GetDisPcent = 0,
                        GetClassTax = _item.TaxKind,
                        GetDis = dis,
                        GetRate = dis,
                        GetMatClass = _item.MatClass,
                        GetTaxTotal = prz,
                        RowProfit = 0

                    }
                    );
                // ItemsCount is the number of lines, not the quantity. InvQtyCount holds the
                // summed quantity.
                ItemsCount = UserGridList.Count;
                this.UpdateItemsSummary();
            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                      .Replace("<db-user>", "User")
                      .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }
        }

        /// <summary>
        /// Overwrites the row's quantity, price and discount in place, then redraws the grid and
        /// recomputes the totals. The labels are refreshed separately by callers through
        /// SetSummaryInvoice.
        /// </summary>
        public void UpdateItemListRow(VisMatMoves item, double qty, double prz, double dis)
        {
            try
            {
                item.GetQuant = qty;
                item.GetPrice = prz;
                item.GetDis = dis;
                this.RefreshItemGridData();
                this.UpdateItemsSummary();
            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                      .Replace("<db-user>", "User")
                      .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }
        }

        /// <summary>
        /// Clears the collection and adds the same row objects back, so views bound to UserGridList
        /// get collection notifications and redraw rows whose fields were changed in place.
        /// </summary>
        private void RefreshItemGridData()
        {
            try
            {
                var tmpItems = new ObservableCollection<VisMatMoves>();
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    tmpItems.Add(UserGridList[i]);
                }

                UserGridList.Clear();

                for (int i = 0; i < tmpItems.Count; i++)
                {
                    UserGridList.Add(tmpItems[i]);
                }
            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                      .Replace("<db-user>", "User")
                      .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }
        }

        private void RefreshItemCategoryData()
        {
            var tmpItems = new ObservableCollection<VisMobileItemCategory>();
        }


        /// <summary>
        /// Remove does nothing when the row is not in the list. Remaining rows are renumbered from
        /// 1 in list order.
        /// </summary>
        public void DelUserItemListRow(VisMatMoves item)
        {
            try
            {
                UserGridList.Remove(item);
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    // Numbering here starts at 1, while AddUserItemListRow gives new rows the
                    // count before the add, starting at 0.
                    UserGridList[i].GetOrd = i + 1;
                }
                ItemsCount = UserGridList.Count;
                this.UpdateItemsSummary();

            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                      .Replace("<db-user>", "User")
                      .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
            }

        }



        /// <summary>
        /// Empties the rows but keeps the same collection instance. The totals are recomputed even
        /// when the list is null.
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
                this.UpdateItemsSummary();


            }
            catch (Exception exc)
            {
                Application.Current.MainPage.DisplayAlert("Error", exc.Message, "Ok");
            }
        }

        /// <summary>
        /// Builds a plain-text receipt with a title, optional company, VAT and customer lines, one
        /// formatted line per row, and the totals. Any exception returns an empty string.
        /// </summary>
        public string Print_Invoice_Data(string CompanyName,
                                        string MyAddress,
                                        string VATNumber,
                                        string MyAmount,
                                        string MyTax,
                                        string MyNumber,
                                        DateTime MyDate,
                                        string MyTime,
                                        string _cust)
        {
            try
            {
                string lang = IsArab ? "ar" : "en";

                #region Print_Setup
                List<string> lstDetails = new List<string>();

                var net = System.Convert.ToDouble(MyAmount) - System.Convert.ToDouble(MyTax);

                string space = "";
                string equal = "=";

                int dlen = 25;
                string strPrint = "";

                // Both languages indent by ten spaces. The separator width is 45 for English and
                // 28 for Arabic.
                if (lang == "en")
                {
                    space = space.PadRight(10, ' ');
                    dlen = 45;
                }
                else
                {
                    space = space.PadRight(10, ' ');
                    dlen = 28;
                }
                #endregion


                strPrint += Environment.NewLine;
                strPrint += space + (lang == "en" ? "Sale Invoice" : "فاتورة مبيع") + Environment.NewLine;
                if (!string.IsNullOrEmpty(CompanyName))
                {
                    strPrint += space + CompanyName + Environment.NewLine;
                }
                strPrint += space + (lang == "en" ? "Number: " : "الرقم: ") + MyNumber + Environment.NewLine;
                // The date line uses the current clock at print time, formatted day/month/year
                // with 24-hour time.
                strPrint += space + (lang == "en" ? "Date: " : "التاريخ: ") + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + Environment.NewLine;
                if (!string.IsNullOrEmpty(VATNumber))
                {
                    strPrint += space + (lang == "en" ? "VAT Number: " : "الرقم الضريبي: ") + VATNumber + Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(_cust))
                {
                    strPrint += space + (lang == "en" ? "Customer: " : "العميل: ") + _cust + Environment.NewLine;
                }

                // Pads "=" out to the width minus 6, so the English header separator is 39
                // characters.
                strPrint += space +
                            (lang == "en" ? "Items " : "الاصناف: ") +
                            equal.PadRight(dlen - 6, '=') + Environment.NewLine; ;



                for (int i = 0; i < UserGridList.Count; i++)
                {
                    // PadLeft never shortens text, so names longer than 15 characters and units
                    // longer than 5 are printed in full.
                    string _itemNameEn = UserGridList[i].ItemName.Length > 15 ? UserGridList[i].ItemName.PadLeft(15) : UserGridList[i].ItemName;
                    string _itemUnitE = UserGridList[i].UnitName.Length > 5 ? UserGridList[i].UnitName.PadLeft(5) : UserGridList[i].UnitName;
                    string colItemQty = UserGridList[i].GetQuant.ToString();
                    string colItemPrice = UserGridList[i].GetPrice.ToString("n1");
                    string colItemTotal = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n1");
                    // The columns are left-aligned with minimum widths of 18, 6, 3, 6 and 7.
                    // Values wider than their column push the following columns to the right.
                    lstDetails.Add(string.Format("{0, -18} {1, -6} {2, -3} {3, -6} {4, -7}",
                        _itemNameEn, _itemUnitE, colItemQty, colItemPrice, colItemTotal));
                }


                foreach (string s in lstDetails)
                {
                    strPrint += space + s + Environment.NewLine;
                }
                strPrint += space + equal.PadRight(dlen, '=') + Environment.NewLine;
                strPrint += space + (lang == "en" ? "Sub Total: " : "الاجمالي: ") + net.ToString("n2") + Environment.NewLine;
                strPrint += space + (lang == "en" ? "Tax: " : "الضريبة: ") + MyTax + Environment.NewLine;
                strPrint += space + (lang == "en" ? "Total: " : "الصافي: ") + MyAmount + Environment.NewLine;
                strPrint += Environment.NewLine;
                strPrint += Environment.NewLine;

                return strPrint;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the English item block and totals. Each row prints its name on one line and its
        /// quantity, price and total on the next, and the summed quantity goes at the bottom.
        /// </summary>
        public string Invoice_Print_En_Text(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {

            double net = 0, MyAmountToUnt = 0;
            try
            {
                // The subtotal is the amount minus the tax, parsed with the current culture. A
                // string that does not parse goes to the catch, which shows an alert and returns
                // an empty string.
                net = System.Convert.ToDouble(MyAmount) - System.Convert.ToDouble(MyTax);
                var tme = MyTime?.Length > 8 ? MyTime.Substring(0, 8) : MyTime;

                string msgEn = "";
                msgEn += "\n";

                msgEn += "Items\n";
                msgEn += "==============================\n";


                var itemHeader = new StringBuilder();

                // The header starts fields at columns 0, 15 and 25. The value line below pads to
                // 12, 14 and 10, so the values do not sit exactly under the header words.
                string head = "Qty".PadRight(15) +
                    "Prz".PadRight(10) +
                    "Tot".PadRight(8);
                itemHeader.AppendLine(head);

                for (int i = 0; i < UserGridList.Count; i++)
                {
                    string _itemNameEn = UserGridList[i].GetItemName;
                    itemHeader.AppendLine(_itemNameEn);
                    string colItemTotal = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n2");
                    string colItemPrice = UserGridList[i].GetPrice.ToString("n2");
                    string colItemQty = UserGridList[i].GetQuant.ToString("n2");

                    // For example, quantity 2 and price 50 give "2.00" padded to 12, "50.00"
                    // padded to 14 and "100.00" padded to 10. The "n2" format adds culture group
                    // separators for larger values.
                    string pritln = colItemQty.PadRight(12) + colItemPrice.PadRight(14) + colItemTotal.PadRight(10);
                    itemHeader.AppendLine(pritln);
                    itemHeader.AppendLine("------------------------------");
                    // The total counts quantities, not lines, so 2 of one item and 3 of another
                    // print 5.00.
                    MyAmountToUnt += UserGridList[i].GetQuant;
                }

                msgEn += itemHeader;
                msgEn += "Sub Total: (RS) " + net.ToString("n2") + Environment.NewLine;
                // The tax label is fixed text. The amount printed after it is MyTax as passed in.
                msgEn += "Tax: (15%)  " + MyTax + Environment.NewLine;
                // The discount line appears only when MyDis is above zero.
                if (clsDbase.ToDouble(MyDis) > 0)
                {
                    msgEn += "Discount:   " + MyDis.ToString("n2") + Environment.NewLine;
                }
                msgEn += "Total: (RS) " + MyAmount + Environment.NewLine;


                msgEn += "==============================\n";
                msgEn += "العدد =" + MyAmountToUnt.ToString("n2") + "\n";
                return msgEn;
            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                      .Replace("<db-user>", "User")
                      .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
                return "";
            }
        }

        /// <summary>
        /// Builds the Arabic item block. The value columns are in reverse order (total, price,
        /// quantity), and the subtotal is summed from the rows instead of being taken as amount
        /// minus tax.
        /// </summary>
        public string Invoice_Print_Ar_Text(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {
            double net = 0, MyAmountToUnt = 0, IKhs = 0;
            try
            {
                net = System.Convert.ToDouble(MyAmount) - System.Convert.ToDouble(MyTax);
                var tme = MyTime?.Length > 8 ? MyTime.Substring(0, 8) : MyTime;


                string msgAr = "";
                msgAr += "\n";

                msgAr += "الاصناف\n";
                msgAr += "==============================\n";
                var itemHeader = new StringBuilder();

                string head = "كمية".PadLeft(2) +
                    "سعر".PadLeft(10) +
                    "مجموع".PadLeft(12);
                itemHeader.AppendLine(head);
                IKhs = 0;
                for (int i = 0; i < UserGridList.Count; i++)
                {


                    string _itemNameEn = UserGridList[i].GetItemName;
                    itemHeader.AppendLine(_itemNameEn);
                    string colItemTotal = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n2");
                    string colItemPrice = UserGridList[i].GetPrice.ToString("n2");
                    string colItemQty = UserGridList[i].GetQuant.ToString("n2");

                    // PadLeft(2) has no effect on values longer than two characters, so the total
                    // starts each line and the price and quantity are right-aligned in widths of
                    // 10 and 12.
                    string pritln = colItemTotal.PadLeft(2) + colItemPrice.PadLeft(10) + colItemQty.PadLeft(12);
                    itemHeader.AppendLine(pritln);
                    itemHeader.AppendLine("------------------------------");
                    MyAmountToUnt += UserGridList[i].GetQuant;
                    // Sums quantity × price for each row without the conversion factor or
                    // discount. The result is the printed subtotal.
                    IKhs += UserGridList[i].GetQuant * UserGridList[i].GetPrice;

                }
                msgAr += itemHeader;
                msgAr += "مجموع جزئي: (ريال) " + IKhs.ToString("n2") + Environment.NewLine;
                // The tax line appears only when the tax parses to a value above zero.
                if (clsDbase.ToDouble(MyTax) > 0)
                {
                    msgAr += "الضريبة: (15%)  " + MyTax + Environment.NewLine;
                }
                if (clsDbase.ToDouble(MyDis) > 0)
                {
                    msgAr += "الخصم:   " + MyDis.ToString("n2") + Environment.NewLine;
                }
                msgAr += "الاجمالي: (ريال) " + MyAmount + Environment.NewLine;


                msgAr += "==============================\n";
                msgAr += "العدد =" + MyAmountToUnt.ToString("n2") + "\n";
                return msgAr;
            }
            catch (Exception exc)
            {
                var errInfo = exc.Message.Replace("203.0.113.10,1803", "Server 3")
                      .Replace("<db-user>", "User")
                      .Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", errInfo, "Ok");
                return "";
            }
            
        }


        /// <summary>
        /// Builds one printer command string: a chain of ESC- and GS-prefixed commands with
        /// one-character arguments, then the barcode text preceded by its length as one character
        /// and followed by a zero character, then msg with CRLF, then a closing sequence.
        /// </summary>
        private string GetBarcodeStr39(string barcode, string msg)
        {
            char escp = (char)27;
            char GS = (char)29;
            var Code39BarcodeStr = escp.ToString() + "a" + (char)1;

            var Code39BarcodeStr02 = Code39BarcodeStr + GS.ToString() + "h" + (char)80;

            var Code39BarcodeStr03 = Code39BarcodeStr02 + GS.ToString() + "w" + (char)3;

            var Code39BarcodeStr04 = Code39BarcodeStr03 + GS.ToString() + "f" + (char)0;

            var Code39BarcodeStr05 = Code39BarcodeStr04 + GS.ToString() + "H" + (char)2;

            var Code39BarcodeStr06 = Code39BarcodeStr05 + GS.ToString() + "k" + (char)69 + (char)barcode.Length + barcode + (char)0;

            var Code39BarcodeStr07 = Code39BarcodeStr06 + GS.ToString() + "d" + (char)3;

            var Code39BarcodeStr08 = Code39BarcodeStr07 + msg + "\r\n";

            var Code39BarcodeStr09 = Code39BarcodeStr08 + GS.ToString() + "@" + escp + "a" + (char)0;

            return Code39BarcodeStr09;
        }


        /// <summary>
        /// Encodes the text to UTF-8 and decodes it back through BytesToString, whose StreamReader
        /// reads UTF-8 by default.
        /// </summary>
        private string GetUTF8String(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            return BytesToString(bytes);
        }

        /// <summary>
        /// Turns a fixed control byte sequence into a string through BytesToString, for sending
        /// ahead of printed text.
        /// </summary>
        private string SetArabicFont()
        {
            byte[] bytes = new byte[]
            {
                (byte)27, (byte)64, 27, (byte)116, 37
            };
            return BytesToString(bytes);
        }

        /// <summary>
        /// Reads the bytes back as text with the StreamReader's default UTF-8 decoding. Both the
        /// stream and the reader are disposed after the read.
        /// </summary>
        private string BytesToString(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                using (StreamReader reader = new StreamReader(ms))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Builds the QR payload from the company name and VAT number stored in preferences plus
        /// the date, net and tax. The fields are encoded as tag-length-value hex and returned as
        /// Base64.
        /// </summary>
        public string GetQRCodeString(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string qri = "";
            string qrHex = "";

            // Missing preferences default to empty strings, which still produce a tag with length
            // 00.
            string qrTxtCompany = Preferences.Get("SLSCompanyName", "");
            string qrTxtVatNumber = Preferences.Get("SLSVATNumber", "");

            // Removes the group separators added by "n2", so "1,234.50" becomes "1234.50".
            QrNetTotal = QrNetTotal.Replace(",", "");
            QrTaxTotal = QrTaxTotal.Replace(",", "");
            // The date is normalised to a fixed year-month-day T hour:minute:second pattern before
            // encoding.
            var MyDate = GetDateString(QrDate);

            qri = qrTxtCompany + " " + Environment.NewLine;
            qri += qrTxtVatNumber + " " + Environment.NewLine;
            qri += QrDate + " " + Environment.NewLine;
            qri += QrNetTotal + " " + Environment.NewLine;
            qri += QrTaxTotal + " " + Environment.NewLine;

            // Fields are encoded in the order company 1, VAT number 2, date 3, net 4 and tax 5.
            qrHex = GetHexData(qrTxtCompany, qrTxtVatNumber, MyDate, QrNetTotal, QrTaxTotal);

            return convertHexToBase64String(qrHex);
        }

        /// <summary>
        /// Parses invDate with the current culture and rebuilds it as yyyy-MM-ddTHH:mm:ss followed
        /// by "z". A time of exactly midnight is replaced by the current hour, minute and second.
        /// </summary>
        public string GetDateString(string invDate)
        {
            try
            {
                string y = System.Convert.ToDateTime(invDate).ToString("yyyy");
                string m = System.Convert.ToDateTime(invDate).ToString("MM");
                string d = System.Convert.ToDateTime(invDate).ToString("dd");
                string hour, minute, second;
                // A date-only string parses to midnight, so it gets the current time of day
                // instead of 00:00:00.
                if (System.Convert.ToDateTime(invDate).TimeOfDay.TotalSeconds == 0)
                {
                    hour = DateTime.Now.ToString("HH");
                    minute = DateTime.Now.ToString("mm");
                    second = DateTime.Now.ToString("ss");
                }
                else
                {
                    hour = System.Convert.ToDateTime(invDate).ToString("HH");
                    minute = System.Convert.ToDateTime(invDate).ToString("mm");
                    second = System.Convert.ToDateTime(invDate).ToString("ss");
                }

                return y + "-" + m + "-" + d + "T" + hour + ":" + minute + ":" + second + "z";
            }
            catch (Exception)
            {
                // When parsing fails the current time is used without zero padding, so a month of
                // 3 appears as "3", not "03".
                return DateTime.Now.Year.ToString() + "-" +
                    DateTime.Now.Month.ToString() + "-" +
                    DateTime.Now.Day.ToString() + "T" +
                    DateTime.Now.Hour.ToString() + ":" +
                    DateTime.Now.Minute.ToString() + ":" +
                    DateTime.Now.Second.ToString() + "z";
            }
        }

        /// <summary>
        /// Joins the five encoded fields into one hex string. If encoding fails partway, the fields
        /// finished so far are returned.
        /// </summary>
        private string GetHexData(string qrTxtCompany, string qrTxtVatNumber, string qrDate, string qrTotal, string qrTaxTot)
        {
            string qrHex = "";

            try
            {

                qrTotal = qrTotal.Replace(",", "");
                qrTaxTot = qrTaxTot.Replace(",", "");

                qrHex = GetHexValue(1, qrTxtCompany.Length, qrTxtCompany);
                qrHex += GetHexValue(2, qrTxtVatNumber.Length, qrTxtVatNumber);
                qrHex += GetHexValue(3, qrDate.Length, qrDate);
                qrHex += GetHexValue(4, qrTotal.Length, qrTotal);
                qrHex += GetHexValue(5, qrTaxTot.Length, qrTaxTot);

                return qrHex;
            }
            catch (Exception)
            {
                return qrHex;
            }
        }

        /// <summary>
        /// Encodes one field as two hex digits of tag, then two hex digits of length, then the data
        /// as hex. For example, tag 4 with "103.50" gives 04, 06 and 3130332E3530.
        /// </summary>
        private string GetHexValue(int t, int l, string data)
        {
            string a = "";
            string b = "";
            string c = "";
            //Convert To Hex
            a = t.ToString("X");
            // Single-digit hex is padded with a leading zero. A tag or length of 16 or more
            // already gives two digits.
            if (a.Length < 2)
            {
                a = "0" + a;
            }

            //Convert To Hex
            b = data.Length.ToString("X");
            if (b.Length < 2)
            {
                b = "0" + b;
            }

            // Each character code is written with at least two hex digits, which is one byte per
            // character for codes below 256.
            c = string.Join("", data.Select(ch => string.Format("{0:X2}", Convert.ToInt32(ch))));

            // Tag 1 (the company name) is encoded as UTF-8 bytes, and its length is the byte
            // count. A two-letter ASCII name "AB" gives 01, 02 and 4142.
            if (t == 1)
            {
                var ba = Encoding.UTF8.GetBytes(data);
                c = Byte2String(ba);
                b = ba.Length.ToString("X");
                if (b.Length < 2)
                {
                    b = "0" + b;
                }

            }

            // Joins tag, length and value with no separators.
            c = a + b + c;

            return c;
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits.
        /// </summary>
        private string Byte2String(byte[] bytes)
        {
            string qrHex = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                qrHex += bytes[i].ToString("X2");
            }
            return qrHex;
        }
        /// <summary>
        /// Converts the hex string back into bytes in pairs and Base64-encodes the result.
        /// </summary>
        private string convertHexToBase64String(string hexString)
        {
            hexString = hexString.Replace("0x", "");
            // The byte array is half the hex length. With an odd length, the last lone digit is
            // dropped when its Substring call throws and is caught.
            byte[] raw = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i = i + 2)
            {
                try
                {
                    // A pair that fails to parse is skipped and leaves its byte as 0, so the
                    // output keeps the same length.
                    raw[i / 2] = Convert.ToByte(Convert.ToInt32(hexString.Substring(i, 2), 16));
                }
                catch (Exception) { }
            }
            // Example: hex 04063130332E3530 becomes the bytes 04 06 31 30 33 2E 35 30 before
            // Base64 encoding.
            string base64 = Convert.ToBase64String(raw);

            return base64;
        }
        #endregion

    }
}

/*
 * Drives a Xamarin.Forms point-of-sale order screen. Bindable properties raise change
 * notifications for the page, and Commands created in the constructor route taps to private
 * handlers. Order lines live in one ObservableCollection of VisMatMoves rows. Every change to a
 * line goes through AddUserItemListRow, UpdateItemListRow or DelUserItemListRow. Each of these
 * recomputes totals in UpdateItemsSummary, and SetSummaryInvoice then formats those totals as
 * label text. ShowInvoicePart switches between five mutually exclusive panels. Payment stamps a
 * token and time and encodes company, VAT number, date, total and tax as tag-length-value hex in a
 * Base64 QR payload. Other methods turn the rows into receipt text or printer command strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Xamarin.Forms;
using System.Threading.Tasks;
using lanreTor.Services.Interfaces;
using lanreTor.Services;
using Xamarin.Essentials;
using lanreTor.Views;
using System.Linq;
using Acr.UserDialogs;
using lanreTor.Models;

namespace lanreTor.ViewModels
{
    /// <summary>
    /// Holds one order at a time in instance state. The item catalogue, unit list and order
    /// property list come from static members of clsCommon, which other screens can also read and
    /// replace.
    /// </summary>
    public class POSOrderViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved through DependencyService in the constructor. Used to load order properties and
        /// to fetch the next order number.
        /// </summary>
        readonly private MainService appService;
        private int _itemCount;
        private int _invQtyCount;

        private bool _invoiceGridVisible;
        private bool _invoiceRowDataVisible;
        private bool _invoiceRowPaymentVisible;
        private bool _invoicePrintAreaVisible;

        private bool _itemListViewVisible;
        private bool _touchItemListVisible;

        private Double _itemQtyData;
        private Double _itemPrzData;

        private string _itemCodeData;
        private double _itemTaxData;

        private string _invNote;

        private Double _conversionData;
        private int _unitIdData;
        private string _itemUnitData;

        /// <summary>
        /// Item chosen in the row-entry form (panel 2). OnAddItemRowCommandClicked reads it and
        /// resets it to a placeholder after each add.
        /// </summary>
        private VisMobileItem _lstItemsPOSData;
        /// <summary>
        /// Item chosen in the item list panel (panel 5). OnAddItemListViewClicked adds it only when
        /// no checkbox item was added in the same pass.
        /// </summary>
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
        /// Stays null until AddUserItemListRow creates it on the first add. Code that indexes it
        /// directly, such as the print methods and CheckIfExist, needs at least that first add to
        /// have happened.
        /// </summary>
        private ObservableCollection<VisMatMoves> _userGridList;
        private List<VisMobileCustomer> _invCustomerList;

        private VisAccounts _customerListSelected;

        public VisMobileCustomer CustomerSelected { get; set; }
        /// <summary>
        /// Row targeted by the quantity and delete commands. CheckIfExist and the merge branch of
        /// OnAddItemRowCommandClicked also set it when they find a matching row.
        /// </summary>
        public VisMatMoves MyItemSelected;

        private string _payNumber;
        private string _payToken;
        private DateTime _payDate;
        private string _payTime;
        private Double _itemsSummary;
        private Double _itemsTax;
        private Double _itemsDiscount;


        private string _qrBarcode;
        public Command LoadItemsCommand { get; }
        public Command OpenItemPopup { get; }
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

        public string UserQty { get; set; }
        public string UserPrice { get; set; }
        public Entry TextPrinting { get; set; }

        /// <summary>
        /// Filled only through the ItemListImage setter, which always copies clsCommon.ItemList.
        /// Until that setter runs, the getter returns null.
        /// </summary>
        private List<VisMobileItem> _itemListImage;
        private bool _invOnStopChecked;
        private bool _invOnReadyChecked;
        private bool _invOnUsedChecked;
        private bool _invOnFinishedChecked;
        /// <summary>
        /// Bound separately from btnAddItemRowVisible and btnUpdateItemRowVisible. OnAddItemClicked
        /// sets both pairs to the same values.
        /// </summary>
        private bool _btnAddItemRowVisable;
        private bool _btnUpdateItemRowVisable;
        private Double b_font_Size;
        private Double _headerTabletSize;
        private Double _detailTabletSize;
        private Double _lblStyleSize;
        public int GetTp { get; set; }
        /// <summary>
        /// While true, the add, delete and quantity commands return at once without touching the
        /// rows. OnNewInvoiceCommandClicked clears it.
        /// </summary>
        public Boolean GetEdit = false;
        public Guid? InvGuid = null;
        /// <summary>
        /// Integer bit flags read from Preferences. Bit 1 (value 2) makes adding an item that
        /// already has a row with the same unit increase that row's quantity by one instead of
        /// adding a new row.
        /// </summary>
        private int SettingsOptions;
        /// <summary>
        /// Order property record used for pricing and numbering. Opt1 bit 13 marks tax-inclusive
        /// prices, Opt2 selects the price tier, Book feeds the next number and WID goes onto every
        /// new row. It is chosen in OnNewInvoiceCommandClicked, and AddUserItemListRow needs it to
        /// be set.
        /// </summary>
        public VisPropOrderList invProp;
        /// <summary>
        /// Gross sum of quantity × price × conversion over all rows before discounts and tax.
        /// UpdateItemsSummary rebuilds it from zero on each run.
        /// </summary>
        public double invTotal;

        private Double _cashValue;
        private Double _visaValue;
        private Double _bankValue;

        private VisMatUnits _lstItemUnitsPOSData;
        private bool _visItemsP1;
        private bool _visItemsP2;
        public bool IsArab { get; set; }
        public bool IsMultiSelected { get; set; }
        /// <summary>
        /// Order property id read from Preferences. It selects invProp by PRID and is passed to
        /// NextOrderNumber.
        /// </summary>
        private int GetPropId { get; set; }
        /// <summary>
        /// Two-letter code of the current UI culture. It picks Arabic or English label text in
        /// SetSummaryInvoice, the toasts and the merge paths.
        /// </summary>
        string lang = "en";

        /// <summary>
        /// Reads display and behaviour settings from Preferences, resolves MainService, starts on
        /// the order grid panel and creates every Command. An exception here is shown in an alert
        /// rather than thrown, so any Command assigned after the failing step stays null.
        /// </summary>
        public POSOrderViewModel()
        {
            try
            {
                GetPropId = 0;
                try
                {
                    // The id is stored as a string. If conversion throws, the id falls back to 0,
                    // and OnNewInvoiceCommandClicked then looks for the order property whose PRID
                    // is 0.
                    string Get_PropId = Preferences.Get("OrderPropId", "0");
                    GetPropId = clsDbase.ToInt32(Get_PropId);
                }
                catch (Exception)
                {
                    GetPropId = 0;
                }

                lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                // IsArab drives GetSummery and Print_Invoice_Data. Other methods compare lang
                // directly, and both come from the same culture value.
                IsArab = lang == "ar";
                appService = DependencyService.Get<MainService>();
                InvoiceGridVisible = true;
                InvoiceRowDataVisible = false;
                InvoiceRowPaymentVisible = false;
                InvoicePrintAreaVisible = false;
                ItemListViewVisible = false;
                TouchItemListVisible = false;
                ItemsCount = 0;
                InvQtyCount = 0;
                InvOnStopChecked = false;
                InvOnReadyChecked = false;
                InvOnUsedChecked = false;
                InvOnFinishedChecked = false;

                btnAddItemRowVisable = true;
                btnUpdateItemRowVisable = false;


                SettingsOptions = Preferences.Get("SLSSettingsOptions", 0);
                var lblSize = Preferences.Get("SLSFontSize", "18");
                Font_Size = clsCommon.ToDouble(lblSize);

                var headerSize = Preferences.Get("SLSHeaderTabletSize", "18");
                HeaderTabletSize = clsCommon.ToDouble(headerSize);

                var detailSize = Preferences.Get("SLSDetailTabletSize", "16");
                DetailTabletSize = clsCommon.ToDouble(detailSize);

                var lblSytle = Preferences.Get("SLSLblStyleSize", "20");
                LblStyleSize = clsCommon.ToDouble(lblSytle);

                // No rows exist yet, so the labels show the zero totals, e.g. " Net: 0.00" and
                // "Cnt: 0" in an English culture.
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

            catch (Exception ex)
            {
                // Replaces fixed substrings in the exception text with generic words before
                // showing it. Every catch block in this class that shows an alert repeats the same
                // replacement chain.
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                // The alert task is not awaited here because a constructor cannot await.
                // Construction completes while the dialog is still open.
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        public int ItemsCount
        {
            get => _itemCount;
            set
            {
                _itemCount = value;
                OnPropertyChanged("ItemsCount");
            }
        }
        public int InvQtyCount
        {
            get => _invQtyCount;
            set
            {
                _invQtyCount = value;
                OnPropertyChanged("InvQtyCount");
            }
        }

        public bool InvoiceGridVisible
        {
            get => _invoiceGridVisible;
            set
            {
                _invoiceGridVisible = value;
                OnPropertyChanged("InvoiceGridVisible");
            }
        }
        public bool InvoiceRowDataVisible
        {
            get => _invoiceRowDataVisible;
            set
            {
                _invoiceRowDataVisible = value;
                OnPropertyChanged("InvoiceRowDataVisible");
            }
        }
        public bool InvoiceRowPaymentVisible
        {
            get => _invoiceRowPaymentVisible;
            set
            {
                _invoiceRowPaymentVisible = value;
                OnPropertyChanged("InvoiceRowPaymentVisible");
            }
        }
        public bool InvoicePrintAreaVisible
        {
            get => _invoicePrintAreaVisible;
            set
            {
                _invoicePrintAreaVisible = value;
                OnPropertyChanged("InvoicePrintAreaVisible");
            }
        }
        public bool ItemListViewVisible
        {
            get => _itemListViewVisible;
            set
            {
                _itemListViewVisible = value;
                OnPropertyChanged("ItemListViewVisible");
            }
        }
        public bool TouchItemListVisible
        {
            get => _touchItemListVisible;
            set
            {
                _touchItemListVisible = value;
                OnPropertyChanged("TouchItemListVisible");
            }
        }
        public Double ItemQtyData
        {
            get => _itemQtyData;
            set
            {
                _itemQtyData = value;
                OnPropertyChanged("ItemQtyData");
            }
        }
        public Double ItemPrzData
        {
            get => _itemPrzData;
            set
            {
                _itemPrzData = value;
                OnPropertyChanged("ItemPrzData");
            }
        }
        public string ItemCodeData
        {
            get => _itemCodeData;
            set
            {
                _itemCodeData = value;
                OnPropertyChanged("ItemCodeData");
            }
        }
        public double ItemTaxData
        {
            get => _itemTaxData;
            set
            {
                _itemTaxData = value;
                OnPropertyChanged("ItemTaxData");
            }
        }
        public string InvNote
        {
            get => _invNote;
            set
            {
                _invNote = value;
                OnPropertyChanged("InvNote");
            }
        }
        public Double ConversionData
        {
            get => _conversionData;
            set
            {
                _conversionData = value;
                OnPropertyChanged("ConversionData");
            }
        }
        public int UnitIdData
        {
            get => _unitIdData;
            set
            {
                _unitIdData = value;
                OnPropertyChanged("UnitIdData");
            }
        }
        public string ItemUnitData
        {
            get => _itemUnitData;
            set
            {
                _itemUnitData = value;
                OnPropertyChanged("ItemUnitData");
            }

        }
        /// <summary>
        /// SetProperty runs only when a different reference is assigned, so assigning the same item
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
            get => _itemCodeEnabled;
            set
            {
                _itemCodeEnabled = value;
                OnPropertyChanged("ItemCodeEnabled");
            }
        }
        public bool lstItemsPOSEnabled
        {
            get => _lstItemsPOSEnabled;
            set
            {
                _lstItemsPOSEnabled = value;
                OnPropertyChanged("lstItemsPOSEnabled");
            }
        }
        public bool ItemUnitEnabled
        {
            get => _itemUnitEnabled;
            set
            {
                _itemUnitEnabled = value;
                OnPropertyChanged("ItemUnitEnabled");
            }
        }
        public bool btnAddItemRowVisible
        {
            get => _btnAddItemRowVisible;
            set
            {
                _btnAddItemRowVisible = value;
                OnPropertyChanged("btnAddItemRowVisible");
            }
        }
        public bool btnUpdateItemRowVisible
        {
            get => _btnUpdateItemRowVisible;
            set
            {
                _btnUpdateItemRowVisible = value;
                OnPropertyChanged("btnUpdateItemRowVisible");
            }
        }
        public string MyInvoiceTotalData
        {
            get => _myInvoiceTotalData;
            set
            {
                _myInvoiceTotalData = value;
                OnPropertyChanged("MyInvoiceTotalData");
            }
        }
        public string MyInvoiceTaxData
        {
            get => _myInvoiceTaxData;
            set
            {
                _myInvoiceTaxData = value;
                OnPropertyChanged("MyInvoiceTaxData");
            }
        }
        public string MyInvoiceCountData
        {
            get => _myInvoiceCountData;
            set
            {
                _myInvoiceCountData = value;
                OnPropertyChanged("MyInvoiceCountData");
            }
        }
        public ObservableCollection<VisMatMoves> UserGridList
        {
            get => _userGridList;
            set
            {
                _userGridList = value;
                OnPropertyChanged("UserGridList");
            }
        }
        public List<VisMobileCustomer> InvCustomerList
        {
            get => _invCustomerList;
            set
            {
                _invCustomerList = value;
                OnPropertyChanged("InvCustomerList");
            }
        }

        public VisAccounts CustomerListSelected
        {
            get => _customerListSelected;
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
            get => _payNumber;
            set
            {
                _payNumber = value;
                OnPropertyChanged("PayNumber");
            }
        }
        public string PayToken
        {
            get => _payToken;
            set
            {
                _payToken = value;
                OnPropertyChanged("PayToken");
            }
        }
        public DateTime PayDate
        {
            get => _payDate;
            set
            {
                _payDate = value;
                OnPropertyChanged("PayDate");
            }
        }
        public string PayTime
        {
            get => _payTime;
            set
            {
                _payTime = value;
                OnPropertyChanged("PayTime");
            }
        }
        public double ItemsSummary
        {
            get => _itemsSummary;
            set
            {
                _itemsSummary = value;
                OnPropertyChanged("ItemsSummary");
            }
        }
        public double ItemsTax
        {
            get => _itemsTax;
            set
            {
                _itemsTax = value;
                OnPropertyChanged("ItemsTax");
            }
        }
        public double ItemsDiscount
        {
            get => _itemsDiscount;
            set
            {
                _itemsDiscount = value;
                OnPropertyChanged("ItemsDiscount");
            }
        }
        public string QrBarcode
        {
            get => _qrBarcode;
            set
            {
                _qrBarcode = value;
                OnPropertyChanged("QrBarcode");
            }
        }
        /// <summary>
        /// The incoming value is discarded and the field always takes clsCommon.ItemList. Assigning
        /// anything, even null, therefore refreshes the binding with the shared catalogue.
        /// </summary>
        public List<VisMobileItem> ItemListImage
        {
            get => _itemListImage;
            set
            {
                _itemListImage = clsCommon.ItemList;
                OnPropertyChanged("ItemListImage");
            }
        }
        public bool InvOnStopChecked
        {
            get => _invOnStopChecked;
            set
            {
                _invOnStopChecked = value;
                OnPropertyChanged("InvOnStopChecked");
            }
        }
        public bool InvOnReadyChecked
        {
            get => _invOnReadyChecked;
            set
            {
                _invOnReadyChecked = value;
                OnPropertyChanged("InvOnReadyChecked");
            }
        }
        public bool InvOnUsedChecked
        {
            get => _invOnUsedChecked;
            set
            {
                _invOnUsedChecked = value;
                OnPropertyChanged("InvOnUsedChecked");
            }
        }
        public bool InvOnFinishedChecked
        {
            get => _invOnFinishedChecked;
            set
            {
                _invOnFinishedChecked = value;
                OnPropertyChanged("InvOnFinishedChecked");
            }
        }
        public bool btnAddItemRowVisable
        {
            get => _btnAddItemRowVisable;
            set
            {
                _btnAddItemRowVisable = value;
                OnPropertyChanged("btnAddItemRowVisable");
            }
        }
        public bool btnUpdateItemRowVisable
        {
            get => _btnUpdateItemRowVisable;
            set
            {
                _btnUpdateItemRowVisable = value;
                OnPropertyChanged("btnUpdateItemRowVisable");
            }
        }
        public double Font_Size
        {
            get => b_font_Size;
            set
            {
                b_font_Size = value;
                OnPropertyChanged("Font_Size");
            }
        }
        public double HeaderTabletSize
        {
            get => _headerTabletSize;
            set
            {
                _headerTabletSize = value;
                OnPropertyChanged("HeaderTabletSize");
            }
        }

        public double DetailTabletSize
        {
            get => _detailTabletSize;
            set
            {
                _detailTabletSize = value;
                OnPropertyChanged("DetailTabletSize");
            }
        }
        public double LblStyleSize
        {
            get => _lblStyleSize;
            set
            {
                _lblStyleSize = value;
                OnPropertyChanged("LblStyleSize");
            }
        }
        public double CashValue
        {
            get => _cashValue;
            set
            {
                _cashValue = value;
                OnPropertyChanged("CashValue");
            }
        }
        public double VisaValue
        {
            get => _visaValue;
            set
            {
                _visaValue = value;
                OnPropertyChanged("VisaValue");
            }
        }
        public double BankValue
        {
            get => _bankValue;
            set
            {
                _bankValue = value;
                OnPropertyChanged("BankValue");
            }
        }

        public VisMatUnits lstItemUnitsPOSData
        {
            get => _lstItemUnitsPOSData;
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
            get => _visItemsP1;
            set
            {
                _visItemsP1 = value;
                OnPropertyChanged("VisItemsP1");
            }
        }
        public bool VisItemsP2
        {
            get => _visItemsP2;
            set
            {
                _visItemsP2 = value;
                OnPropertyChanged("VisItemsP2");
            }
        }

        /// <summary>
        /// Copies the tapped catalogue item into the entry form: item, unit name, price for the
        /// current tier and tax rate. invProp must already be set, because its Opt2 is read
        /// unconditionally.
        /// </summary>
        public void OnItemListSelectedCommandClicked(VisMobileItem _item)
        {
            lstItemsPOSData = _item;


            // Takes the English unit name from the item itself. The unit picker
            // (lstItemUnitsPOSData) is not changed here.
            ItemUnitData=_item.UnitNameEnglish;

            // The tier switch runs only for a positive Opt2. With Opt2 of 0 or less, ItemPrzData
            // keeps whatever value it already had.
            if (invProp.Opt2 > 0)
            {
                // Maps the tier number to one of the item's price fields. For example, Opt2 = 3
                // picks Price6 and Opt2 = 8 picks Price2. Tiers 9, 10 and 12, and any value not
                // listed, use Price.
                switch (invProp.Opt2)
                {
                    case 0:
                        ItemPrzData = _item.Price;
                        break;
                    case 1:
                        ItemPrzData = _item.Price4;
                        break;
                    case 2:
                        ItemPrzData = _item.Price3;
                        break;
                    case 3:
                        ItemPrzData = _item.Price6;
                        break;
                    case 4:
                        ItemPrzData = _item.Price7;
                        break;
                    case 5:
                        ItemPrzData = _item.Price1;
                        break;
                    case 6:
                        ItemPrzData = _item.Price5;
                        break;
                    case 7:
                        ItemPrzData = _item.Price8;
                        break;
                    case 8:
                        ItemPrzData = _item.Price2;
                        break;
                    case 9:
                        ItemPrzData = _item.Price;
                        break;
                    case 10:
                        ItemPrzData = _item.Price;
                        break;
                    case 11:
                        ItemPrzData = _item.Price9;
                        break;
                    case 12:
                        ItemPrzData = _item.Price;
                        break;
                    default:
                        ItemPrzData = _item.Price;
                        break;
                }
            }

            // The tax rate is copied from the item whatever the tier branch did.
            ItemTaxData = _item.Tax;
        }
        /// <summary>
        /// Public entry point that forwards to the handler behind OnSaveInvoiceCommand.
        /// </summary>
        public void OnSaveCommand()
        {
            OnSaveInvoiceCommandClicked();
        }
        private async void OnSaveInvoiceCommandClicked()
        {
        }
        private async void OnSaveInvoiceCommandClicked2()
        {
        }
        /// <summary>
        /// Returns to the order grid panel (part 1) without changing any row or total.
        /// </summary>
        private void OnCommandCloseCommandClicked()
        {
            ShowInvoicePart(1);
        }
        /// <summary>
        /// Create new invoice
        /// </summary> 
        public async void OnNewInvoiceCommandClicked()
        {      
            // Resets the screen for a fresh order: leaves edit mode, clears the status flags and
            // rows, zeroes the totals, fetches the next order number and puts a placeholder
            // customer in the picker.
            try
            {             
                GetEdit = false;
                InvOnStopChecked = false;
                InvOnReadyChecked = false;
                InvOnUsedChecked = false;
                InvOnFinishedChecked = false;

                // Clearing also runs UpdateItemsSummary, so ItemsSummary and ItemsTax are
                // recomputed before SetSummaryInvoice formats them.
                ClearUserItemListRow();

                SetSummaryInvoice();

                // The property list is shared across screens and loaded only once. invProp is
                // picked only inside this branch, so when the list was already loaded, the
                // existing invProp is kept.
                if (clsCommon.OrderPropertiesList.Count == 0)
                {
                    clsCommon.OrderPropertiesList = await appService.LoadAllOrdersProperty();
                    // FirstOrDefault gives null when no record has this PRID. In that case no
                    // order number is fetched, and PayNumber later becomes "1" if it is empty.
                    invProp = clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault();
                }

                if (invProp != null)
                {
                    // The next number depends on the record's Book, the type GetTp and the
                    // property id. The last argument is the literal "1".
                    PayNumber = await appService.NextOrderNumber(invProp.Book, GetTp, GetPropId, "1");
                }

                ShowInvoicePart(1);
                // Aid 0 with the "Not selected" names stands for no customer chosen.
                CustomerListSelected = new VisAccounts() { Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = "" };
            }

            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Lowers the selected row's quantity by one while keeping its price.
        /// </summary>
        private void OnDelQtyRowCommandClicked()
        {
            if (GetEdit) return;
            if (MyItemSelected == null) return;
            // This command never takes a quantity below 1. For example, 2 becomes 1, and further
            // taps do nothing; OnDeleteRowCommand removes a row.
            if (MyItemSelected.GetQuant <= 1) return;

            UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant - 1, MyItemSelected.GetPrice);
            SetSummaryInvoice();
        }
        /// <summary>
        /// Raises the selected row's quantity by one at its current price. It returns without
        /// change in edit mode or with no selected row.
        /// </summary>
        private void OnAddQtyRowCommandClicked()
        {
            if (GetEdit) return;

            if (MyItemSelected == null) return;

            UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice);
            SetSummaryInvoice();
        }
        private void OnEditRowCommandClicked()
        {
        }
       
        /// <summary>
        /// Prepares the payment panel. It creates a token, rounds the totals to two decimals,
        /// stamps the date and time, builds the QR payload and switches to part 3.
        /// </summary>
        private void OnPaymentCommandClicked()
        {
            try
            {
                PayToken = GetRandomAlphanumericString(8);
                // Rounding happens before the QR step so the QR text and the displayed totals use
                // the same two-decimal values, e.g. 114.9966 becomes 115.
                ItemsSummary = Math.Round(ItemsSummary, 2);
                ItemsTax = Math.Round(ItemsTax, 2);
                
                PayDate = System.DateTime.Now;
                PayTime = System.DateTime.Now.ToString("HH:mm");

                // PayDate.ToString() uses the current culture. GetDateString parses it back with
                // Convert.ToDateTime in the same culture before it is encoded.
                QrCodeCredtor(PayDate.ToString(), ItemsSummary.ToString("n2"), ItemsTax.ToString("n2"));

                // Part 3 also sets a missing PayNumber to "1" through SetInvoiceNewNumber.
                ShowInvoicePart(3);
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Path.GetRandomFileName returns an eight-character name, a dot and a three-character
        /// extension. Removing the dot leaves eleven characters; the first eight are upper-cased
        /// and returned.
        /// </summary>
        private string GetRandomAlphanumericString(int length)
        {
            return Path.GetRandomFileName().Replace(".", "").Substring(0, 8).ToUpper();
        }
        /// <summary>
        /// Normalises the date to the "yyyy-MM-ddTHH:mm:ssz" form, encodes it with the totals, and
        /// stores the Base64 result in QrBarcode for binding.
        /// </summary>
        private void QrCodeCredtor(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string str = "";

            str = GetQRCodeString(GetDateString(QrDate), QrNetTotal, QrTaxTotal);
            
            QrBarcode = str;


            QrBarcode = str;
        }
        /// <summary>
        /// Opens the item list panel (part 5) unless the order is in edit mode.
        /// </summary>
        private void OnAddItem2CommandClicked()
        {
            if (GetEdit) return;

            ShowInvoicePart(5);
        }
        /// <summary>
        /// Removes the selected row and refreshes the labels. DelUserItemListRow already recomputes
        /// totals and renumbers rows.
        /// </summary>
        private void OnDeleteRowCommandClicked()
        {
            if (GetEdit) return;
            if (MyItemSelected == null) return;

            DelUserItemListRow(MyItemSelected);
            SetSummaryInvoice();
        }
        /// <summary>
        /// Resets the row-entry form to quantity 1, price 0 and an empty note. It enables the item,
        /// unit and code inputs, shows the add button rather than update, and opens panel 2.
        /// OnAddItemRowCommandClicked also calls it after each new row, so the form is ready for
        /// the next item.
        /// </summary>
        private async void OnAddItemClicked()
        {
            try 
            {                
                if (GetEdit) return;

                var GetItemList =  clsCommon.ItemList;

                ItemQtyData = 1;
                ItemPrzData = 0;
                InvNote = "";

                ItemCodeEnabled = true;
                lstItemsPOSEnabled = true;
                ItemUnitEnabled = true;
                btnAddItemRowVisible = true;
                btnUpdateItemRowVisible = false;

                clsCommon.ItemList = GetItemList;
                btnAddItemRowVisable = true;
                btnUpdateItemRowVisable = false;
                VisItemsP1 = true;
                // VisItemsP2 is always set to the opposite of VisItemsP1, so only one of the two
                // item sub-panels shows.
                VisItemsP2 = !VisItemsP1;
                ShowInvoicePart(2);
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Makes exactly one panel visible: 1 grid, 2 row entry, 3 payment, 4 print area, 5 item
        /// list. TouchItemListVisible is not changed here.
        /// </summary>
        private void ShowInvoicePart(int part)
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
                // Any other number, such as 0, behaves like part 1 and shows the grid.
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
        /// Fills PayNumber only when it is null or empty. A number already fetched by
        /// OnNewInvoiceCommandClicked is kept.
        /// </summary>
        private async void SetInvoiceNewNumber()
        {
            if (string.IsNullOrEmpty(PayNumber))
                PayNumber = "1";
        }
        /// <summary>
        /// Adds the item from the entry form as a new row, or increases an existing matching row
        /// when merging is on. An item and a unit must both be selected first.
        /// </summary>
        private async void OnAddItemRowCommandClicked()
        {
            bool foun_ditem = false;


            try
            {
                // Each missing selection shows an alert and returns, leaving the form as it was.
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

                // A quantity of zero or below is replaced by 1 before use.
                if (ItemQtyData <= 0)
                {
                    ItemQtyData = 1;
                }
                var _item0 = lstItemsPOSData;
                var _unit0 = lstItemUnitsPOSData;

                var _item = new VisMobileItem();
                // The full item is looked up again in the shared catalogue by Id. If the catalogue
                // is null, _item stays an empty VisMobileItem.
                if (clsCommon.ItemList != null)
                {
                    _item = clsCommon.ItemList.Where(x => x.Id == _item0.Id).FirstOrDefault();
                }

                // Math.Pow(2, 1) is 2, so merging depends on bit 1. For example, SettingsOptions 6
                // gives 6 & 2 = 2, so merging is on; 5 & 2 = 0, so it is off.
                if (Convert.ToBoolean(SettingsOptions & Convert.ToInt64(Math.Pow(2, 1))) && UserGridList != null)
                {
                    for (int i = 0; i < UserGridList.Count; i++)
                    {
                        // A match needs both the same item id and the same unit id. The same item
                        // in another unit gets its own row.
                        if (UserGridList[i].GetMID == _item.Id && UserGridList[i].GetUnit == _unit0.Uid)
                        {
                            MyItemSelected = UserGridList[i];
                            foun_ditem = true;
                            break;
                        }
                    }
                }
                if (foun_ditem)
                {
                    // A merge always adds exactly one, whatever ItemQtyData holds, and keeps the
                    // row's existing price.
                    UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice);
                    SetSummaryInvoice();
                    // Resets both pickers to placeholders. On this path the function returns
                    // without reopening the entry form.
                    lstItemsPOSData = new VisMobileItem() { Id = 0, NameEnglish = "Not selected", NameOther = "غير محدد" };
                    lstItemUnitsPOSData = new VisMatUnits();
                    return;
                }

                // The grid is shown briefly, but OnAddItemClicked below switches back to panel 2.
                InvoiceRowDataVisible = false;
                InvoiceGridVisible = true;
                InvoiceRowPaymentVisible = false;
                var ItemNameEng = _item.NameEnglish;
                var ItemUnitNameEng = _item.UnitNameEnglish;
                double _itemQty = clsDbase.ToDouble(ItemQtyData);
                double _itemPrz = clsDbase.ToDouble(ItemPrzData);
                double _itemTax = clsDbase.ToDouble(ItemTaxData);

                // The unit written to the row comes from ConversionData, UnitIdData and
                // ItemUnitData, not from the unit picker object _unit0.
                double _conversion = clsDbase.ToDouble(ConversionData);
                int _unitId = UnitIdData;
                string _unitName = ItemUnitData;


                AddItemToGrid(_item, _itemQty, _itemPrz, _itemTax, _item.Image, _item.PriceIncludeTax, _conversion, _unitId, _unitName);

                // The null-conditional call means no toast appears when no IToast implementation
                // is registered.
                DependencyService.Get<IToast>()?.MakeToast(lang == "ar" ? "تمت اضافة الصنف" : "Add item done");
                OnAddItemClicked();


                lstItemsPOSData = new VisMobileItem() { Id = 0, NameEnglish = "Not selected", NameOther = "غير محدد" };
                lstItemUnitsPOSData = new VisMatUnits();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Computes the line total as qty × prz before storing the row, e.g. 3 × 2.50 = 7.50. Each
        /// call passes a new Guid.
        /// </summary>
        private void AddItemToGrid(VisMobileItem item, double qty, double prz, double tax, string image, bool pwTax, double _conv, int UnitId, string _unitName)
        {
            try
            {
                AddUserItemListRow(Guid.NewGuid(), item, qty, prz, qty * prz, tax, image, pwTax, _conv, UnitId, _unitName);
                SetSummaryInvoice();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Formats existing totals only and does not recompute them. The "n2" format follows the
        /// current culture, e.g. 1234.5 becomes " Net: 1,234.50" in an English culture.
        /// </summary>
        public void SetSummaryInvoice()
        {
            try
            {
                MyInvoiceTotalData = (lang == "ar" ? " صافي: " : " Net: ") + ItemsSummary.ToString("n2");
                MyInvoiceTaxData = (lang == "ar" ? " ضريبة:" : "Tax: ") + ItemsTax.ToString("n2");
                MyInvoiceCountData = (lang == "ar" ? " عدد:" : "Cnt: ") + ItemsCount.ToString();
            }
            catch (Exception exception)
            {
                var ss = exception.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }


        /// <summary>
        /// Matches on item Id and the current UnitIdData. As a side effect it sets MyItemSelected to
        /// the first matching row.
        /// </summary>
        private bool CheckIfExist(int Id)
        {
            bool founditem = false;
            // Indexes UserGridList without a null check. The only shown caller checks it first.
            for (int i = 0; i < UserGridList.Count; i++)
            {
                if (UserGridList[i].GetMID == Id && UserGridList[i].GetUnit == UnitIdData)
                {
                    MyItemSelected = UserGridList[i];
                    founditem = true;
                    break;
                }
            }

            return founditem;
        }
        /// <summary>
        /// Adds every checked item from the image list at quantity 1 and returns to the grid. If
        /// nothing was checked, it adds the single item selected in the list view instead and stays
        /// on the list panel.
        /// </summary>
        public void OnAddItemListViewClicked()
        {
            IsMultiSelected = false;


            for (int i = 0; i < ItemListImage.Count; i++)
            {
                if (ItemListImage[i].IsChecked)
                {
                    // The unit is found by the item's UID in the shared unit list. If none
                    // matches, the conversion, unit id and unit name from the previous item remain
                    // in place.
                    var _MatUnit = clsCommon.ItemUnitsList.Where(u=>u.Uid == ItemListImage[i].UID ).FirstOrDefault();
                    if (_MatUnit != null)
                    {
                        ConversionData = _MatUnit.Cu;
                        UnitIdData = _MatUnit.Uid;
                        ItemUnitData = _MatUnit.uANa;
                    }

                    // The unit values set just above are read by this overload through
                    // ConversionData, UnitIdData and ItemUnitData, so they must be set before the
                    // call.
                    AddItemToGrid(ItemListImage[i]);
                    // Unchecking stops the next press from adding the same item again.
                    ItemListImage[i].IsChecked = false;
                    IsMultiSelected = true;
                }
            }

            if (IsMultiSelected)
            {
                ShowInvoicePart(1);
                return;
            }
            // Reached only when no checkbox item was added. With no list selection, nothing
            // happens.
            if (lstItemsListPOSData == null)
                return;
            var _item = lstItemsListPOSData;

            var _MatUnit2 = clsCommon.ItemUnitsList.Where(u => u.Uid == _item.UID).FirstOrDefault();
            if (_MatUnit2 != null)
            {
                ConversionData = _MatUnit2.Cu;
                UnitIdData = _MatUnit2.Uid;
                ItemUnitData = _MatUnit2.uANa;
            }

            AddItemToGrid(_item);
        }

        /// <summary>
        /// Adds one unit of the item at its base Price, whatever the Opt2 tier. When merging is on
        /// and CheckIfExist finds a row with the same item and unit, that row's quantity is
        /// increased by one instead.
        /// </summary>
        private void AddItemToGrid(VisMobileItem _item)
        {
            bool founditem = false;
            if (Convert.ToBoolean(SettingsOptions & Convert.ToInt64(Math.Pow(2, 1))) && UserGridList != null)
            {
                // CheckIfExist matches on UnitIdData, which the caller has just set for this item.
                founditem = CheckIfExist(_item.Id);
            }

            if (founditem)
            {
                UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice);
                SetSummaryInvoice();
                return;
            }

            // The new row uses the unit values in ConversionData, UnitIdData and ItemUnitData as
            // left by the caller.
            AddItemToGrid(_item, 1, _item.Price, _item.Tax, _item.Image, _item.PriceIncludeTax, ConversionData, UnitIdData, ItemUnitData);
            DependencyService.Get<IToast>()?.MakeToast(lang == "ar" ? "تمت اضافة الصنف" : "Add item done");
        }


        public async Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
        {
            bool response = false;
            try
            {
                return response;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the row-entry panel like part 2, and also hides the touch item list and resets the
        /// entered quantity and price strings to "1" and "".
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
        /// Builds a single status line. Unlike SetSummaryInvoice, tax uses default number
        /// formatting instead of "n2", and the language comes from IsArab. For example, totals 115
        /// and 15 with 2 rows give " Net: 115.00          Tax: 15     Cnt: 2" in English. Any
        /// exception returns "".
        /// </summary>
        public string GetSummery()
        {
            try
            {
                var s1 = IsArab ? " صافي: " : " Net: ";
                var s2 = ItemsSummary.ToString("n2");
                var str1 = s1 + s2;

                var s3 = IsArab ? " ضريبة:" : "Tax: ";
                var s4 = ItemsTax.ToString();
                var str2 = s3 + s4;

                var s5 = IsArab ? " عدد:" : "Cnt: ";
                var s6 = ItemsCount.ToString();
                var str3 = s5 + s6;

                return str1 + "          " + str2 + "     " + str3;
            }
            catch (Exception)
            {
                return "";
            }

        }
        /// <summary>
        /// Recomputes ItemsSummary, ItemsTax, InvQtyCount and invTotal from all rows. Each row
        /// contributes quantity × price × conversion, less its GetDis2 percent discount, and tax is
        /// either added on top or extracted from the price. The order-level ItemsDiscount is
        /// subtracted once at the end.
        /// </summary>
        public void UpdateItemsSummary()
        {
            try
            {
                double TotalSummary = 0;
                double Itemstax = 0;
                double Tot = 0;
                double PriceWithoutTax = 0;
                Int32 QtyTot = 0;
                // Read from the current ItemsDiscount property at the start, so the caller must
                // set it before this runs.
                double GetOrderDisTot = ItemsDiscount;

                bool TaxPrice = false;
                double rowDis = 0;
                double xGetTotal = 0;

                invTotal = 0;

                // Bit 13 of Opt1 (value 8192) marks prices as tax-inclusive. When invProp is not
                // loaded yet, tax is added on top.
                if (invProp != null && Convert.ToBoolean(invProp.Opt1 & Convert.ToInt64(Math.Pow(2, 13))))
                {
                    TaxPrice = true;
                }
                else
                {
                    TaxPrice = false;
                }

                // With no rows collection, both totals become zero and the discount is not
                // applied. InvQtyCount and invTotal are left at their earlier or reset values.
                if (UserGridList == null)
                {
                    ItemsSummary = TotalSummary + Itemstax;
                    ItemsTax = Itemstax;
                    return;
                }

                for (int i = 0; i < UserGridList.Count; i++)
                {
                    // Worked row: quantity 2, price 50, conversion 1, GetDis2 10 gives a gross of
                    // 100. The per-unit discount is 10 × 50 / 100 = 5, times 2 = 10, so xGetTotal
                    // becomes 90.
                    xGetTotal = UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);
                    rowDis = ((UserGridList[i].GetDis2 * (UserGridList[i].GetPrice * UserGridList[i].GetCu)) / 100);
                    rowDis = (rowDis) * (UserGridList[i].GetQuant);
                    xGetTotal = xGetTotal - rowDis;


                    invTotal += UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);

                    // Tax-inclusive case with the row above at 15%: Tot = 90 − 90 / 1.15 ≈ 11.74.
                    // The net contribution is 100 − 11.74 = 88.26, the tax is 11.74, and together
                    // they add 100 to ItemsSummary.
                    if (TaxPrice)
                    {
                        PriceWithoutTax = (UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu));
                        Tot = xGetTotal - xGetTotal / (1 + (UserGridList[i].GetTaxRate / 100));

                        TotalSummary += PriceWithoutTax - Tot;
                        Itemstax += (xGetTotal - (xGetTotal / (1 + (UserGridList[i].GetTaxRate / 100))));
                    }
                    else
                    {
                        TotalSummary += (UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu));
                        Itemstax += ((xGetTotal) * UserGridList[i].GetTaxRate / 100);
                    }

                    // Fractional quantities are cut to whole numbers for the count, e.g. 2.5
                    // counts as 2.
                    QtyTot += (int)UserGridList[i].GetQuant;
                }

                ItemsSummary = TotalSummary + Itemstax - GetOrderDisTot;

                ItemsTax = Itemstax;
                // InvQtyCount totals units across rows. ItemsCount, set by the row methods, counts
                // rows.
                InvQtyCount = QtyTot;
                

            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Appends a VisMatMoves row built from the catalogue copy of item0 and the given quantity,
        /// price, tax and unit values. It then updates the row count and recomputes totals; a
        /// failure shows an alert and adds nothing.
        /// </summary>
        public void AddUserItemListRow(Guid id, VisMobileItem item0, double qty, double price, double total, double tax, string image, bool pwTax, double _conv, int UnitId, string _unitName)
        {
            try
            {
                VisMobileItem item = new VisMobileItem();
                if (clsCommon.ItemList != null)
                {
                    // The catalogue is searched again by item0.Id, so the row copies catalogue
                    // fields even when item0 came from a list view.
                    item = clsCommon.ItemList.Where(x => x.Id == item0.Id).FirstOrDefault();
                }

                if (UserGridList == null)
                {
                    // Created on first use. The setter raises UserGridList so the view binds to
                    // the new collection.
                    UserGridList = new ObservableCollection<VisMatMoves>();
                }

                // GetOrd takes the row count before this add, so the first row gets 0. GetUnit
                // comes from UnitIdData while GetUID comes from the UnitId argument, and GetWID
                // reads invProp.WID, which throws when invProp is null.
                UserGridList.Add(new VisMatMoves()
                {
                    GetMID = item.Id,
                    GetENa = item.NameEnglish,
                    GetUENa = _unitName,
                    ItemName = item.NameEnglish,
                    UnitName = _unitName,
                    GetItemName = item.NameEnglish + " [" + _unitName + "]",

                    GetQuant = qty,
                    QtyDelivery = 0,
                    QtyRemaining = 0,

                    GetPrice = price,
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
                    GetDisPcent = item.GetSaleDis,
                    GetClassTax = item.TaxKind,

                    GetDis = item.GetSaleDis,
                    GetRate = item.GetSaleDis,
                    GetMatClass = item.MatClass,
                    GetNote = InvNote
                });
                
                // ItemsCount is assigned before the summary so the count label matches the rows
                // when SetSummaryInvoice runs next.
                ItemsCount = UserGridList.Count;
                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Changes quantity and price on the existing row object in place, and overwrites its note
        /// with the current InvNote. It then refreshes the collection and recomputes totals.
        /// </summary>
        public void UpdateItemListRow(VisMatMoves item, double qty, double prz)
        {
            try
            {
                item.GetQuant = qty;
                item.GetPrice = prz;
                item.GetNote = InvNote;
                // Refreshing before the totals step makes the view redraw the row whose fields
                // were just changed.
                RefreshItemGridData();
                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        /// <summary>
        /// Copies all rows out, clears the collection and adds them back in the same order. The
        /// bound view then gets a reset and add events and redraws rows whose fields were changed
        /// in place.
        /// </summary>
        private void RefreshItemGridData()
        {
            try
            {
                ObservableCollection<VisMatMoves> L1 = new ObservableCollection<VisMatMoves>();
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    L1.Add(UserGridList[i]);
                }
                UserGridList.Clear();
                for (int i = 0; i < L1.Count; i++)
                {
                    UserGridList.Add(L1[i]);
                }
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        private void RefreshItemCategoryData()
        {
            ObservableCollection<VisMobileItemCategory> L1 = new ObservableCollection<VisMobileItemCategory>();
        }
        /// <summary>
        /// Removes one row, renumbers the rest and recomputes the count and totals.
        /// </summary>
        public void DelUserItemListRow(VisMatMoves item)
        {
            try
            {
                // Remove returns false and changes nothing when the row is not in the collection;
                // the renumbering and totals still run.
                UserGridList.Remove(item);

                for (int i = 0; i < UserGridList.Count; i++)
                {
                    // Remaining rows are renumbered from 1 in list order, e.g. rows 1, 2, 3 with
                    // row 2 removed become 1, 2.
                    UserGridList[i].GetOrd = i + 1;
                }
                ItemsCount = UserGridList.Count;
                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }
        public void ClearUserItemListRow()
        {
            try
            {
                // With a null collection, ItemsCount keeps its previous value, but totals are
                // still recomputed, and the null branch sets them to zero.
                if (UserGridList != null)
                {
                    UserGridList.Clear();
                    ItemsCount = UserGridList.Count;
                }

                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
            }
        }


        /// <summary>
        /// Builds a plain-text sale receipt: a header with company, number, date, VAT number and
        /// customer, fixed-width item lines, then subtotal, tax and total. Blank optional fields
        /// are left out. Any exception, including unparseable amounts, returns "".
        /// </summary>
        public string Print_Invoice_Data(string CompanyName, string MyAddress, string VATNumber,
            string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, string _cust)
        {
            try
            {
                // This local shadows the class field, so the receipt language follows IsArab.
                string lang = IsArab ? "ar" : "en";
                List<string> itemLines = new List<string>();
                // Both strings are parsed with the current culture. For example, amount "115.00"
                // and tax "15.00" give a subtotal of 100.00.
                double subTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string line1 = " ";
                string Eline = "=";
                int w = 25;
                string PL = "";

                // Every line is indented by ten spaces. The separator width w is 45 for English
                // and 28 for Arabic.
                if (lang == "en")
                {
                    line1 = line1.PadRight(10, ' ');
                    w = 45;
                }
                else
                {
                    line1 = line1.PadRight(10, ' ');
                    w = 28;
                }


                PL += System.Environment.NewLine;
                PL += line1 + ((lang == "en") ? "Sale Invoice" : "فاتورة مبيع") + System.Environment.NewLine;
                if (!string.IsNullOrEmpty(CompanyName))
                {
                    PL += line1 + CompanyName + System.Environment.NewLine;
                }
                PL += line1 + ((lang == "en") ? "Number: " : "الرقم: ") + MyNumber + System.Environment.NewLine;
                // The printed date is the current clock time formatted dd/MM/yyyy HH:mm; the
                // MyDate argument is not used for it.
                PL += line1 + ((lang == "en") ? "Date: " : "التاريخ: ") + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + System.Environment.NewLine;
                if (!string.IsNullOrEmpty(VATNumber))
                {
                    PL += line1 + ((lang == "en") ? "VAT Number: " : "الرقم الضريبي: ") + VATNumber + System.Environment.NewLine;
                }
                if (!string.IsNullOrEmpty(_cust))
                {
                    PL += line1 + ((lang == "en") ? "Customer: " : "العميل: ") + _cust + System.Environment.NewLine;
                }

                // "=".PadRight(w − 6, '=') yields w − 6 equals signs: 39 in English, 22 in Arabic.
                PL += line1 + ((lang == "en") ? "Items " : "الاصناف: ") + Eline.PadRight(w - 6, '=') + System.Environment.NewLine;
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    // Item names are cut to 15 characters and unit names to 5 so the columns line
                    // up in most rows.
                    var str1 = UserGridList[i].ItemName.Length > 15 ? UserGridList[i].ItemName.Substring(0, 15) : UserGridList[i].ItemName;
                    var str2 = UserGridList[i].UnitName.Length > 5 ? UserGridList[i].UnitName.Substring(0, 5) : UserGridList[i].UnitName;
                    var str3 = UserGridList[i].GetQuant.ToString();

                    var str4 =  UserGridList[i].GetPrice.ToString("n1");
                    var str5 =  (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n1");

                    // Columns are left-aligned at widths 18, 6, 3, 6 and 7. A longer value pushes
                    // later columns to the right rather than being cut. The price and line total
                    // use one decimal ("n1").
                    itemLines.Add(string.Format("{0, -18} {1, -6} {2, -3} {3, -6} {4, -7}",
                        str1,
                        str2,
                        str3,
                        str4,
                        str5));
                }

                foreach (var str in itemLines)
                {
                    PL += line1 + str + System.Environment.NewLine;
                }
                PL += line1 + Eline.PadRight(w, '=') + System.Environment.NewLine;
                PL += line1 + ((lang == "en") ? "Sub Total: " : "الاجمالي: ") + subTotal.ToString("n2") + System.Environment.NewLine;
                // Tax and total print exactly as passed in. Only the subtotal is recomputed and
                // formatted "n2".
                PL += line1 + ((lang == "en") ? "Tax: " : "الضريبة: ") + MyTax + System.Environment.NewLine;
                PL += line1 + ((lang == "en") ? "Total: " : "الصافي: ") + MyAmount + System.Environment.NewLine;


                PL += System.Environment.NewLine;
                PL += System.Environment.NewLine;
                return PL;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Builds an English receipt body: for each row, the name, a column header and unit,
        /// quantity, price and line total, followed by subtotal, total and tax lines. On failure it
        /// shows an alert and returns "".
        /// </summary>
        public string Invoice_Print_En_Text(string CompanyName, string MyAddress, string VATNumber,
            string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime)
        {
            double subTotal = 0;
            try
            {

                subTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                // MyTime must be at least 8 characters long or Substring throws, which sends
                // control to the catch and an empty result.
                string t = MyTime.Substring(0, 8);

                string PL = "";
                PL += Environment.NewLine;

                PL += ($"\n");
                PL += ($"Items\n");
                PL += ($"==============================\n");
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    PL += UserGridList[i].ItemName + Environment.NewLine;
                    PL += "Unit     Qty     Prz     Tot" + Environment.NewLine;
                    PL += UserGridList[i].UnitName + "     " +
                        UserGridList[i].GetQuant.ToString() + "     " +
                        UserGridList[i].GetPrice.ToString() + "     " +
                        (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString() + Environment.NewLine;
                    PL += ("------------------------------\n");
                }

                // The subtotal is amount minus tax parsed in the current culture. The currency and
                // tax-rate labels are fixed text, not computed.
                PL += "Sub Total: (RS) " + subTotal.ToString("n2") + Environment.NewLine;
                PL += "Total: (RS) " + MyAmount + Environment.NewLine;
                PL += "Tax: (15%)  " + MyTax + Environment.NewLine;
                PL += ("==============================\n");

                return PL;
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
                return "";
            }
        }
        /// <summary>
        /// Same layout and failure behaviour as the English version, with Arabic labels and wider
        /// gaps between the row values.
        /// </summary>
        public string Invoice_Print_Ar_Text(string CompanyName, string MyAddress, string VATNumber,
            string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime)
        {
            double subTotal = 0;

            try
            {

                subTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string t = MyTime.Substring(0, 8);

                string PL = "";
                PL += Environment.NewLine;

                PL += ($"\n");
                PL += ($"الاصناف\n");
                PL += ($"==============================\n");
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    PL += UserGridList[i].ItemName + Environment.NewLine;
                    PL += "وحدة     كمية     سعر     مجموع" + Environment.NewLine;
                    PL += UserGridList[i].UnitName + "     " +
                        UserGridList[i].GetQuant.ToString() + "       " +
                        UserGridList[i].GetPrice.ToString() + "       " +
                        (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString() + Environment.NewLine;
                    PL += ("------------------------------\n");
                }

                PL += "مجموع جزئي: (ريال) " + subTotal.ToString("n2") + Environment.NewLine;
                PL += "الاجمالي: (ريال) " + MyAmount + Environment.NewLine;
                PL += "الضريبة: (15%)  " + MyTax + Environment.NewLine;
                PL += ("==============================\n");

                return PL;
            }
            catch (Exception ex)
            {
                var ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", ss, "Ok");
                return "";
            }
        }
        /// <summary>
        /// Returns an ESC/POS command string: centre alignment, barcode height, width and HRI
        /// settings, a CODE39 barcode prefixed by its length as one character, a feed, the message
        /// line, then a closing sequence that ends with alignment value 0.
        /// </summary>
        private string GetBarcodeStr39(string barcode, string msg)
        {
            char GS = (char)29;
            char Esc = (char)27;
            return
                Esc + "a" + (char)1 /* Alignment (center: 0x01) */
                + GS + "h" + (char)80 /* Height (h x 0.25mm: 0x50) */
                + GS + "w" + (char)3 /* Width (points plus one: 0x03) */
                + GS + "f" + (char)0 /* HRI printing (none: 0x00) */
                + GS + "H" + (char)2 /* HRI position (below: 0x02) */
                + GS + "k" + "E" + (char)(barcode.Length)  /* CODE39(69) */
                + barcode + (char)0 /* Terminator (0x00) */
                + GS + "d" + (char)3 /* Feed (0x03) */
                + msg + "\r\n"
                + GS + "@" + Esc + "a" + (char)0;
        }
        /// <summary>
        /// Encodes the text to UTF-8 bytes and reads them back through BytesToString.
        /// </summary>
        private string GetUTF8String(string data)
        {
            var b = Encoding.UTF8.GetBytes(data);
            return BytesToString(b);
        }
        /// <summary>
        /// Returns a fixed printer command byte sequence converted to a string by BytesToString.
        /// </summary>
        private string SetArabicFont()
        {
            byte[] bytes = { 0x1B, 0x40, 0x1B, 0x74, 0x25 };
            return BytesToString(bytes);
        }
        /// <summary>
        /// StreamReader decodes with UTF-8 by default, so each byte below 0x80 becomes one
        /// character of the same code.
        /// </summary>
        private string BytesToString(byte[] bytes)
        {
            using var stream = new MemoryStream(bytes);
            using var sr = new StreamReader(stream);
            return sr.ReadToEnd();
        }
        /// <summary>
        /// Reads company name and VAT number from Preferences, defaulting to "". It encodes them
        /// with the date, total and tax as tag-length-value hex and returns the bytes as Base64.
        /// QrDate is expected already normalised, as QrCodeCredtor does.
        /// </summary>
        public string GetQRCodeString(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string QRData = "";
            string QRReturn = "";
            string Company_Name = Preferences.Get("SLSCompanyName", "");
            string VATNumber = Preferences.Get("SLSVATNumber", "");
            string _DATE = GetDateString(QrDate);

            QRData = Company_Name + System.Environment.NewLine;
            QRData += VATNumber + System.Environment.NewLine;
            QRData += QrDate + System.Environment.NewLine;
            QRData += QrNetTotal.ToString() + System.Environment.NewLine;
            QRData += QrTaxTotal.ToString() + System.Environment.NewLine;

            QRReturn = GetHexData(Company_Name, VATNumber, QrDate, QrNetTotal, QrTaxTotal);

            string _QrResult = convertHexToBase64String(QRReturn);

            return _QrResult;
        }
        /// <summary>
        /// Rewrites a culture-formatted date as "yyyy-MM-ddTHH:mm:ssz". If the parsed time is
        /// exactly midnight, the current clock time is used for hours, minutes and seconds.
        /// </summary>
        public string GetDateString(string invDate)
        {
            try
            {
                string _Yaer = Convert.ToDateTime(invDate).ToString("yyyy");
                string _Month = Convert.ToDateTime(invDate).ToString("MM");
                string _Day = Convert.ToDateTime(invDate).ToString("dd");
                string _Hour;
                string _Mint;
                string _Sec;
                // A date string with no time part parses to 00:00:00, which triggers this branch.
                // So a bare date is stamped with the time of the call.
                if (Convert.ToDateTime(invDate).TimeOfDay.TotalSeconds == 0)
                {
                    _Hour = DateTime.Now.ToString("HH");
                    _Mint = DateTime.Now.ToString("mm");
                    _Sec = DateTime.Now.ToString("ss");
                }
                else
                {
                    _Hour = Convert.ToDateTime(invDate).ToString("HH");
                    _Mint = Convert.ToDateTime(invDate).ToString("mm");
                    _Sec = Convert.ToDateTime(invDate).ToString("ss");
                }

                // For example, a parsed time of 14:05:09 yields "…T14:05:09z" with two-digit
                // fields throughout.
                return _Yaer + "-" + _Month + "-" + _Day + "T" + _Hour + ":" + _Mint + ":" + _Sec + "z";
            }
            catch (Exception)
            {
                // If parsing fails, the current time is used with unpadded numbers, so nine
                // o'clock gives "9" rather than "09".
                return DateTime.Now.Year + "-" + DateTime.Now.Month + "-" + DateTime.Now.Day + "T" + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second + "z";
            }
        }
        /// <summary>
        /// Joins five TLV segments in fixed order: tag 1 company, 2 VAT number, 3 date, 4 total, 5
        /// tax. The length arguments are passed along, but GetHexValue measures the data itself.
        /// </summary>
        private string GetHexData(string qrTxtCompany, string qrTxtVatNumber, string qrDate, string qrTotal, string qrTaxTot)
        {
            string result1 = GetHexValue(1, qrTxtCompany.Length, qrTxtCompany);
            string result2 = GetHexValue(2, qrTxtVatNumber.Length, qrTxtVatNumber);
            string result3 = GetHexValue(3, qrDate.Length, qrDate);
            string result4 = GetHexValue(4, qrTotal.Length, qrTotal);
            string result5 = GetHexValue(5, qrTaxTot.Length, qrTaxTot);

            return result1 + result2 + result3 + result4 + result5;
        }
        /// <summary>
        /// Returns tag, length and data as uppercase hex. The tag and length are padded to at least
        /// two digits, so tag 4 becomes "04".
        /// </summary>
        private string GetHexValue(int t, int l, string data)
        {
            string result_T = "";
            string result_lenth = "";
            string result_data = "";

            result_T = t.ToString("X");
            if (result_T.Length < 2) { result_T = "0" + result_T; }
            // For tags other than 1, the length is the character count, e.g. "10.00" has 5
            // characters and gives "05".
            result_lenth = data.Length.ToString("X");
            if (result_lenth.Length < 2) { result_lenth = "0" + result_lenth; }
            // Each character is written as its code in two hex digits, so "10.00" becomes
            // "31302E3030" and the tag 4 segment is "0405" + "31302E3030".
            result_data = string.Join("",
                data.Select(c => string.Format("{0:X2}", Convert.ToInt32(c)))
                );

            // Tag 1 is encoded as UTF-8 bytes, and its length counts bytes, not characters. A name
            // with non-ASCII letters therefore gets a length larger than its character count.
            if (t == 1)
            {
                byte[] LenthInt = System.Text.Encoding.UTF8.GetBytes(data);
                result_data = Byte2String(LenthInt);

                result_lenth = LenthInt.Length.ToString("X");
                if (result_lenth.Length < 2) { result_lenth = "0" + result_lenth; }

            }

            result_data = result_T + result_lenth + result_data;


            return result_data;
        }
        /// <summary>
        /// Appends two uppercase hex digits per byte, e.g. bytes 0x31 0x0A give "310A".
        /// </summary>
        private string Byte2String(byte[] bytes)
        {
            string hex = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                hex += bytes[i].ToString("X2");
            }
            return hex;
        }
        /// <summary>
        /// Parses the hex string two digits at a time into bytes and returns their Base64 form. For
        /// example, "040131" gives bytes 04 01 31 and "BAEx".
        /// </summary>
        private string convertHexToBase64String(string hexString)
        {
            hexString = hexString.Replace("0x", "");
            byte[] raw = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length; i += 2)
            {
                try
                {
                    // A pair that fails to parse is skipped by the empty catch, leaving that byte
                    // as zero.
                    raw[i / 2] = Convert.ToByte((Convert.ToInt32(hexString.Substring(i, 2), 16)));
                }
                catch (Exception)
                {


                }

            }
            return Convert.ToBase64String(raw);
        }




    }
}

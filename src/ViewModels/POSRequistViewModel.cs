/*
 * Drives a point-of-sale order screen. It keeps the order's lines in UserGridList, recomputes net,
 * tax and counts after every line change, and switches which panel of the page is visible. Lines
 * come either from a single-item entry form or from a checkable item list. When bit 1 of
 * SettingsOptions is set, both paths add to an existing line of the same item and unit instead of
 * adding a new one. Each line change goes through AddUserItemListRow, UpdateItemListRow or
 * DelUserItemListRow, which recompute totals, and callers then call SetSummaryInvoice to refresh
 * the summary text. The payment step builds a Base64 QR payload of tag-length-value fields, and
 * other methods format plain-text receipts from the lines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.Models;
using lanreTor.Services;
using lanreTor.Services.Interfaces;
using lanreTor.Views;
using System.Text.Json;
using System.Net.Http;

namespace lanreTor.ViewModels
{
    public class POSRequistViewModel : BaseViewModel
    {
        /// <summary>
        /// Fetched from DependencyService in the constructor and used to load order properties and
        /// the next order number.
        /// </summary>
        IMainService appService;

        /// <summary>
        /// ItemsCount is the number of lines in UserGridList, set after each add, delete or clear.
        /// InvQtyCount is the sum of line quantities, each cut to a whole number, and only
        /// UpdateItemsSummary sets it.
        /// </summary>
        int _itemCount = 0;
        int _invQtyCount = 0;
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
        public VisMobileCustomer CustomerSelected { get; set; }
        public Command OpenItemPopup { get; }
        /// <summary>
        /// Plain auto-properties with no change notification. OnItemPopupClicked writes them, but a
        /// bound view sees the new values only when it reads them again.
        /// </summary>
        public string UserQty { get; set; }
        public string UserPrice { get; set; }

        /// <summary>
        /// ShowInvoicePart sets these five panel flags (grid, row data, payment, print area, item
        /// list) together, so for parts 1 to 5 exactly one of them is true.
        /// </summary>
        bool _invoiceGridVisible;
        public bool InvoiceGridVisible
        {
            get { return _invoiceGridVisible; }
            set
            {
                _invoiceGridVisible = value;
                OnPropertyChanged("InvoiceGridVisible");
            }
        }

        bool _invoiceRowDataVisible;
        public bool InvoiceRowDataVisible
        {
            get { return _invoiceRowDataVisible; }
            set
            {
                _invoiceRowDataVisible = value;
                OnPropertyChanged("InvoiceRowDataVisible");
            }
        }

        bool _invoiceRowPaymentVisible;
        public bool InvoiceRowPaymentVisible
        {
            get { return _invoiceRowPaymentVisible; }
            set
            {
                _invoiceRowPaymentVisible = value;
                OnPropertyChanged("InvoiceRowPaymentVisible");
            }
        }

        bool _invoicePrintAreaVisible;
        public bool InvoicePrintAreaVisible
        {
            get { return _invoicePrintAreaVisible; }
            set
            {
                _invoicePrintAreaVisible = value;
                OnPropertyChanged("InvoicePrintAreaVisible");
            }
        }

        bool _itemListViewVisible;
        public bool ItemListViewVisible
        {
            get { return _itemListViewVisible; }
            set
            {
                _itemListViewVisible = value;
                OnPropertyChanged("ItemListViewVisible");
            }
        }

        /// <summary>
        /// Not handled by ShowInvoicePart. In this class only the constructor and
        /// OnItemPopupClicked set it, both to false.
        /// </summary>
        bool _touchItemListVisible;
        public bool TouchItemListVisible
        {
            get { return _touchItemListVisible; }
            set
            {
                _touchItemListVisible = value;
                OnPropertyChanged("TouchItemListVisible");
            }
        }

        /// <summary>
        /// Entry-form values for one line. OnAddItemRowCommandClicked reads them when it appends a
        /// new line, and OnAddItemClicked resets the quantity to 1 and the price to 0.
        /// </summary>
        double _itemQtyData;
        public double ItemQtyData
        {
            get { return _itemQtyData; }
            set
            {
                _itemQtyData = value;
                OnPropertyChanged("ItemQtyData");
            }
        }

        double _itemPrzData;
        public double ItemPrzData
        {
            get { return _itemPrzData; }
            set
            {
                _itemPrzData = value;
                OnPropertyChanged("ItemPrzData");
            }
        }

        string _itemCodeData;
        public string ItemCodeData
        {
            get { return _itemCodeData; }
            set
            {
                _itemCodeData = value;
                OnPropertyChanged("ItemCodeData");
            }
        }

        /// <summary>
        /// Kept on the line as GetTaxRate, which UpdateItemsSummary treats as a percentage, so 15
        /// means 15%.
        /// </summary>
        double _itemTaxData;
        public double ItemTaxData
        {
            get { return _itemTaxData; }
            set
            {
                _itemTaxData = value;
                OnPropertyChanged("ItemTaxData");
            }
        }

        /// <summary>
        /// Copied into GetNote of each new line and of every line whose quantity or price is
        /// updated, so the current note replaces any earlier note on that line.
        /// </summary>
        string _invNote;
        public string InvNote
        {
            get { return _invNote; }
            set
            {
                _invNote = value;
                OnPropertyChanged("InvNote");
            }
        }

        /// <summary>
        /// Stored on the line as GetCu. UpdateItemsSummary multiplies the price by it, so a unit
        /// with Cu 12 and price 2 counts as 24 per unit of quantity.
        /// </summary>
        double _conversionData;
        public double ConversionData
        {
            get { return _conversionData; }
            set
            {
                _conversionData = value;
                OnPropertyChanged("ConversionData");
            }
        }

        /// <summary>
        /// Stored on new lines as GetUnit, which CheckIfExist matches against. The list path sets
        /// it from the unit found for each item.
        /// </summary>
        int _unitIdData;
        public int UnitIdData
        {
            get { return _unitIdData; }
            set
            {
                _unitIdData = value;
                OnPropertyChanged("UnitIdData");
            }
        }
        string _itemUnitData;
        public string ItemUnitData
        {
            get { return _itemUnitData; }
            set
            {
                _itemUnitData = value;
                OnPropertyChanged("ItemUnitData");
            }
        }
        /// <summary>
        /// Item picked in the entry form. OnAddItemRowCommandClicked requires it to be non-null and
        /// afterwards replaces it with a placeholder item whose Id is 0.
        /// </summary>
        VisMobileItem _lstItemsPOSData;
        public VisMobileItem lstItemsPOSData
        {
            get { return _lstItemsPOSData; }
            set
            {
                if (_lstItemsPOSData != value)
                {
                    SetProperty(ref _lstItemsPOSData, value);
                }
            }
        }

        /// <summary>
        /// Single item chosen in the list panel. OnAddItemListViewClicked uses it only when no item
        /// in ItemListImage is checked.
        /// </summary>
        VisMobileItem _lstItemsListPOSData;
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

        bool _itemCodeEnabled;
        public bool ItemCodeEnabled
        {
            get { return _itemCodeEnabled; }
            set
            {
                _itemCodeEnabled = value;
                OnPropertyChanged("ItemCodeEnabled");
            }
        }
        bool _lstItemsPOSEnabled;
        public bool lstItemsPOSEnabled
        {
            get { return _lstItemsPOSEnabled; }
            set
            {
                _lstItemsPOSEnabled = value;
                OnPropertyChanged("lstItemsPOSEnabled");
            }
        }
        bool _itemUnitEnabled;
        public bool ItemUnitEnabled
        {
            get { return _itemUnitEnabled; }
            set
            {
                _itemUnitEnabled = value;
                OnPropertyChanged("ItemUnitEnabled");
            }
        }
        /// <summary>
        /// OnAddItemClicked sets this pair together with btnAddItemRowVisable and
        /// btnUpdateItemRowVisable. The constructor sets only that other pair.
        /// </summary>
        private bool _btnAddItemRowVisible;
        public bool btnAddItemRowVisible
        {
            get { return _btnAddItemRowVisible; }
            set
            {
                _btnAddItemRowVisible = value;
                OnPropertyChanged("btnAddItemRowVisible");
            }
        }

        private bool _btnUpdateItemRowVisible;
        public bool btnUpdateItemRowVisible
        {
            get { return _btnUpdateItemRowVisible; }
            set
            {
                _btnUpdateItemRowVisible = value;
                OnPropertyChanged("btnUpdateItemRowVisible");
            }
        }
        /// <summary>
        /// Summary labels that SetSummaryInvoice builds from ItemsSummary, ItemsTax and ItemsCount,
        /// each with an Arabic or English caption.
        /// </summary>
        string _myInvoiceTotalData;
        public string MyInvoiceTotalData
        {
            get { return _myInvoiceTotalData; }
            set
            {
                _myInvoiceTotalData = value;
                OnPropertyChanged("MyInvoiceTotalData");
            }
        }

        string _myInvoiceTaxData;
        public string MyInvoiceTaxData
        {
            get { return _myInvoiceTaxData; }
            set
            {
                _myInvoiceTaxData = value;
                OnPropertyChanged("MyInvoiceTaxData");
            }
        }

        string _myInvoiceCountData;
        public string MyInvoiceCountData
        {
            get { return _myInvoiceCountData; }
            set
            {
                _myInvoiceCountData = value;
                OnPropertyChanged("MyInvoiceCountData");
            }
        }



        /// <summary>
        /// Order lines. AddUserItemListRow creates the collection when the first line is added, so
        /// on a fresh order it is null until then.
        /// </summary>
        ObservableCollection<VisMatMoves> _userGridList;
        public ObservableCollection<VisMatMoves> UserGridList
        {
            get { return _userGridList; }
            set
            {
                _userGridList = value;
                OnPropertyChanged("UserGridList");
            }
        }

        List<VisMobileCustomer> _invCustomerList;
        public List<VisMobileCustomer> InvCustomerList
        {
            get { return _invCustomerList; }
            set
            {
                _invCustomerList = value;
                OnPropertyChanged("InvCustomerList");
            }
        }



        /// <summary>
        /// OnNewInvoiceCommandClicked resets it to a placeholder account with Aid 0.
        /// </summary>
        VisAccounts _customerListSelected;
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
        /// The line that the quantity and delete actions work on. The merge checks in
        /// OnAddItemRowCommandClicked and CheckIfExist also point it at the line they match.
        /// </summary>
        public VisMatMoves MyItemSelected;
        // Qr code Credit information
        string _payNumber;
        /// <summary>
        /// OnNewInvoiceCommandClicked fills it from appService.NextOrderNumber when invProp is set.
        /// </summary>
        public string PayNumber
        {
            get { return _payNumber; }
            set
            {
                _payNumber = value;
                OnPropertyChanged("PayNumber");
            }
        }

        /// <summary>
        /// Eight-character token from GetRandomAlphanumericString, made when payment opens.
        /// </summary>
        string _payToken;
        public string PayToken
        {
            get { return _payToken; }
            set
            {
                _payToken = value;
                OnPropertyChanged("PayToken");
            }
        }

        /// <summary>
        /// Set to the current time on payment. Its culture-specific ToString text is what
        /// QrCodeCredtor passes on to be reformatted.
        /// </summary>
        DateTime _payDate;
        public DateTime PayDate
        {
            get { return _payDate; }
            set
            {
                _payDate = value;
                OnPropertyChanged("PayDate");
            }
        }

        string _payTime;
        public string PayTime
        {
            get { return _payTime; }
            set
            {
                _payTime = value;
                OnPropertyChanged("PayTime");
            }
        }

        /// <summary>
        /// Grand total written by UpdateItemsSummary as net plus tax minus ItemsDiscount.
        /// OnPaymentCommandClicked rounds it to two places.
        /// </summary>
        double _itemsSummary;
        public double ItemsSummary
        {
            get { return _itemsSummary; }
            set
            {
                _itemsSummary = value;
                OnPropertyChanged("ItemsSummary");
            }
        }

        double _itemsTax;
        public double ItemsTax
        {
            get { return _itemsTax; }
            set
            {
                _itemsTax = value;
                OnPropertyChanged("ItemsTax");
            }
        }

        /// <summary>
        /// Order-level discount that UpdateItemsSummary subtracts once from the total. Nothing in
        /// this class assigns it, so it stays 0 unless it is set from outside.
        /// </summary>
        double _itemsDiscount;
        public double ItemsDiscount
        {
            get { return _itemsDiscount; }
            set
            {
                _itemsDiscount = value;
                OnPropertyChanged("ItemsDiscount");
            }
        }

        /// <summary>
        /// Base64 TLV payload from GetQRCodeString, stored by QrCodeCredtor.
        /// </summary>
        string _qrBarcode;
        public string QrBarcode
        {
            get { return _qrBarcode; }
            set
            {
                _qrBarcode = value;
                OnPropertyChanged("QrBarcode");
            }
        }
        /// <summary>
        /// Passed to appService.NextOrderNumber together with the book and the property id.
        /// </summary>
        public int GetTp { get; set; }
        List<VisMobileItem> _itemListImage;
        /// <summary>
        /// Set in the constructor from the current culture. GetSummery and Print_Invoice_Data
        /// choose their captions from it.
        /// </summary>
        public bool IsArab { get; set; }

        /// <summary>
        /// The setter ignores the assigned value and stores clsCommon.ItemList instead. The getter
        /// returns null until something assigns the property.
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
        /// OnAddItemListViewClicked uses this to record whether any checked item was added.
        /// </summary>
        public bool IsMultiSelected { get; set; }


        /// <summary>
        /// Four status flags. The constructor and OnNewInvoiceCommandClicked clear all four.
        /// </summary>
        bool _invOnStopChecked;
        public bool InvOnStopChecked
        {
            get { return _invOnStopChecked; }
            set
            {
                _invOnStopChecked = value;
                OnPropertyChanged("InvOnStopChecked");
            }
        }
        bool _invOnReadyChecked;
        public bool InvOnReadyChecked
        {
            get { return _invOnReadyChecked; }
            set
            {
                _invOnReadyChecked = value;
                OnPropertyChanged("InvOnReadyChecked");
            }
        }
        bool _invOnUsedChecked;
        public bool InvOnUsedChecked
        {
            get { return _invOnUsedChecked; }
            set
            {
                _invOnUsedChecked = value;
                OnPropertyChanged("InvOnUsedChecked");
            }
        }
        bool _invOnFinishedChecked;
        public bool InvOnFinishedChecked
        {
            get { return _invOnFinishedChecked; }
            set
            {
                _invOnFinishedChecked = value;
                OnPropertyChanged("InvOnFinishedChecked");
            }
        }

        private bool _btnAddItemRowVisable;
        public bool btnAddItemRowVisable
        {
            get { return _btnAddItemRowVisable; }
            set
            {
                _btnAddItemRowVisable = value;
                OnPropertyChanged("btnAddItemRowVisable");
            }
        }

        private bool _btnUpdateItemRowVisable;
        public bool btnUpdateItemRowVisable
        {
            get { return _btnUpdateItemRowVisable; }
            set
            {
                _btnUpdateItemRowVisable = value;
                OnPropertyChanged("btnUpdateItemRowVisable");
            }
        }


        /// <summary>
        /// Text sizes that the constructor reads from preferences.
        /// </summary>
        double b_font_Size;
        public double Font_Size
        {
            get { return b_font_Size; }
            set
            {
                b_font_Size = value;
                OnPropertyChanged("Font_Size");
            }
        }

        double _headerTabletSize;
        public double HeaderTabletSize
        {
            get { return _headerTabletSize; }
            set
            {
                _headerTabletSize = value;
                OnPropertyChanged("HeaderTabletSize");
            }
        }

        double _detailTabletSize;
        public double DetailTabletSize
        {
            get { return _detailTabletSize; }
            set
            {
                _detailTabletSize = value;
                OnPropertyChanged("DetailTabletSize");
            }
        }

        double _lblStyleSize;
        public double LblStyleSize
        {
            get { return _lblStyleSize; }
            set
            {
                _lblStyleSize = value;
                OnPropertyChanged("LblStyleSize");
            }
        }

        /// <summary>
        /// Amounts per payment method. No method in this class reads or writes them.
        /// </summary>
        double _cashValue;
        public double CashValue
        {
            get { return _cashValue; }
            set
            {
                _cashValue = value;
                OnPropertyChanged("CashValue");
            }
        }

        double _visaValue;
        public double VisaValue
        {
            get { return _visaValue; }
            set
            {
                _visaValue = value;
                OnPropertyChanged("VisaValue");
            }
        }

        double _bankValue;
        public double BankValue
        {
            get { return _bankValue; }
            set
            {
                _bankValue = value;
                OnPropertyChanged("BankValue");
            }
        }
        /// <summary>
        /// Unit picked in the form. OnAddItemRowCommandClicked uses its Uid only for the merge
        /// match; a new line takes its unit from UnitIdData instead.
        /// </summary>
        VisMatUnits _lstItemUnitsPOSData;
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
        /// <summary>
        /// After OnAddItemClicked these two flags always hold opposite values, with P1 true.
        /// </summary>
        private bool _visItemsP1;
        public bool VisItemsP1
        {
            get { return _visItemsP1; }
            set
            {
                _visItemsP1 = value;
                OnPropertyChanged("VisItemsP1");
            }
        }
        private bool _visItemsP2;
        public bool VisItemsP2
        {
            get { return _visItemsP2; }
            set
            {
                _visItemsP2 = value;
                OnPropertyChanged("VisItemsP2");
            }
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

        public Entry TextPrinting { get; set; }
        /// <summary>
        /// When true, the line-editing handlers return at once. OnNewInvoiceCommandClicked clears
        /// it.
        /// </summary>
        public bool GetEdit = false;
        /// <summary>
        /// Order property record for GetPropId. Its Opt2 picks the price column and bit 13 of Opt1
        /// the tax mode, and its WID and Book go to new lines and to NextOrderNumber.
        /// AddUserItemListRow and OnItemListSelectedCommandClicked read it without a null check.
        /// </summary>
        public VisPropOrderList invProp;
        /// <summary>
        /// UpdateItemsSummary rebuilds this as the sum of quantity × price × conversion over all
        /// lines, before discount and tax.
        /// </summary>
        public double invTotal = 0;
        /// <summary>
        /// Bit flags read from preferences. Bit 1 (value 2) turns on merging a repeated item and
        /// unit into its existing line.
        /// </summary>
        int SettingsOptions;
        public Guid? InvGuid;

        /// <summary>
        /// Order property id from the OrderPropId preference. It is 0 when the preference is
        /// missing or cannot be converted.
        /// </summary>
        private int GetPropId { get; set; }

        /// <summary>
        /// Two-letter culture code. The value "ar" switches captions and toasts to Arabic.
        /// </summary>
        private string lang = "en";
        public POSRequistViewModel()
        {
            // An exception here is shown as an alert, and any command after the failing step is
            // left null.
            try
            {
                GetPropId = 0;
                try
                {
                    // The preference is stored as text. The inner catch falls back to 0 if the
                    // conversion throws.
                    String propId = Preferences.Get("OrderPropId", "0");
                    GetPropId = clsDbase.ToInt32(propId);
                }
                catch (Exception)
                {
                    GetPropId = 0;
                }
                lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                IsArab = (lang == "ar") ? true : false;
                appService = DependencyService.Get<IMainService>();
                // Starts on the lines grid, the same state ShowInvoicePart(1) sets, with the touch
                // list also hidden.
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
                var font_Size = Preferences.Get("SLSFontSize", "18");
                Font_Size = clsCommon.ToDouble(font_Size);
                var headerTabletSize = Preferences.Get("SLSHeaderTabletSize", "18");
                HeaderTabletSize = clsCommon.ToDouble(headerTabletSize);
                var detailTabletSize = Preferences.Get("SLSDetailTabletSize", "16");
                DetailTabletSize = clsCommon.ToDouble(detailTabletSize);
                var lblStyleSize = Preferences.Get("SLSLblStyleSize", "20");
                LblStyleSize = clsCommon.ToDouble(lblStyleSize);


                // Sets the summary labels from the zero totals before any line exists.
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
                // Before the exception text is shown, certain server and credential substrings are
                // replaced with generic words. Every catch block below that shows an alert does
                // the same replacement.
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }

        /// <summary>
        /// Fills the entry form from a chosen item. invProp.Opt2 selects which price field becomes
        /// ItemPrzData: for example, Opt2 1 takes Price4 and 5 takes Price1, while 0, 9, 10, 12 and
        /// any unlisted value take Price. invProp must be set, because there is no catch here.
        /// </summary>
        public void OnItemListSelectedCommandClicked(VisMobileItem _item)
        {
            lstItemsPOSData = _item;
            ItemUnitData = _item.UnitNameEnglish;
            var _prz = invProp.Opt2;
            switch (_prz)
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
            // The item's Tax is kept as a percentage and later stored on the line as GetTaxRate.
            ItemTaxData = _item.Tax;
        }
        public void OnSaveCommand()
        {
            OnSaveInvoiceCommandClicked();
        }
        async void OnSaveInvoiceCommandClicked()
        {
        }

        private async void OnSaveInvoiceCommandClicked2()
        {
        }
        /// <summary>
        /// Returns from any panel to the lines grid.
        /// </summary>
        private void OnCommandCloseCommandClicked()
        {
            ShowInvoicePart(1);
        }
        /// <summary>
        /// Resets the screen for a new order. It leaves edit mode, clears the status flags and the
        /// lines, loads order properties if the shared list is empty, fetches the next number,
        /// shows the grid and resets the customer.
        /// </summary>
        public async void OnNewInvoiceCommandClicked()
        {
            try
            {
                GetEdit = false;
                InvOnStopChecked = false;
                InvOnReadyChecked = false;
                InvOnUsedChecked = false;
                InvOnFinishedChecked = false;

                // ClearUserItemListRow recomputes the totals first, so SetSummaryInvoice then
                // shows the emptied values.
                ClearUserItemListRow();
                SetSummaryInvoice();
                // invProp is looked up only when the shared list is empty. If the list was already
                // loaded, invProp keeps the value this instance already had.
                if (clsCommon.OrderPropertiesList.Count == 0)
                {
                    clsCommon.OrderPropertiesList = await appService.LoadAllOrdersProperty();
                    invProp = (clsCommon.OrderPropertiesList.Where(p => p.PRID == GetPropId).FirstOrDefault());
                }

                // Without invProp no number is fetched, and PayNumber keeps its old value.
                if (invProp != null)
                {
                    PayNumber = await appService.NextOrderNumber(invProp.Book, GetTp, GetPropId, "1");
                }
                ShowInvoicePart(1);
                CustomerListSelected = new VisAccounts() { Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = "" };
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }

        /// <summary>
        /// Lowers the selected line's quantity by one at its stored price. A quantity of 1 or less
        /// is left alone, so removing a line needs OnDeleteRowCommandClicked.
        /// </summary>
        void OnDelQtyRowCommandClicked()
        {
            if (GetEdit)
                return;
            if (MyItemSelected == null)
                return;
            if (MyItemSelected.GetQuant <= 1)
                return;
            UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant - 1, MyItemSelected.GetPrice);
            // UpdateItemListRow has already recomputed the totals; this call only refreshes the
            // label text from them.
            SetSummaryInvoice();
        }
        /// <summary>
        /// Raises the selected line's quantity by one, keeps its price and replaces its note with
        /// InvNote.
        /// </summary>
        void OnAddQtyRowCommandClicked()
        {
            if (GetEdit)
                return;
            if (MyItemSelected == null)
                return;
            UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice);
            SetSummaryInvoice();
        }
        void OnEditRowCommandClicked()
        {
        }
        /// <summary>
        /// Prepares the payment panel in order: a new token, totals rounded to two places, the
        /// current date and time, the QR payload built from those values, and then part 3.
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
                // PayDate goes through its culture-specific ToString and is parsed back in
                // GetDateString, so both steps depend on the same current culture.
                QrCodeCredtor(PayDate.ToString(), ItemsSummary.ToString("n2"), ItemsTax.ToString("n2"));
                ShowInvoicePart(3);
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }

        /// <summary>
        /// Path.GetRandomFileName returns eleven random characters around a dot. With the dot
        /// removed, the first eight are upper-cased, so the result always has eight characters.
        /// </summary>
        string GetRandomAlphanumericString(int length)
        {
            return Path.GetRandomFileName().Replace(".", "").Substring(0, 8).ToUpper();
        }

        /// <summary>
        /// GetDateString turns the date into year-month-day, a T and the time, and the resulting
        /// TLV payload goes into QrBarcode.
        /// </summary>
        void QrCodeCredtor(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string sText = "";
            sText = GetQRCodeString(GetDateString(QrDate), QrNetTotal, QrTaxTotal);
            QrBarcode = sText;
            QrBarcode = sText;
        }
        /// <summary>
        /// Opens the checkable item list (part 5), unless edit mode is on.
        /// </summary>
        void OnAddItem2CommandClicked()
        {
            if (GetEdit)
                return;
            ShowInvoicePart(5);
        }

        /// <summary>
        /// Removes the selected line. DelUserItemListRow renumbers the remaining lines and
        /// recomputes the totals.
        /// </summary>
        void OnDeleteRowCommandClicked()
        {
            if (GetEdit)
                return;
            if (MyItemSelected == null)
                return;
            DelUserItemListRow(MyItemSelected);
            SetSummaryInvoice();
        }

        /// <summary>
        /// Resets and opens the single-item entry form (part 2): quantity 1, price 0, an empty
        /// note, the fields enabled and only the add button shown. OnAddItemRowCommandClicked also
        /// calls it after each add, so the form stays open for the next item.
        /// </summary>
        private async void OnAddItemClicked()
        {
            try
            {
                if (GetEdit)
                    return;
                var _itemlist = clsCommon.ItemList;
                ItemQtyData = 1;
                ItemPrzData = 0;
                InvNote = "";
                ItemCodeEnabled = true;
                lstItemsPOSEnabled = true;
                ItemUnitEnabled = true;
                btnAddItemRowVisible = true;
                btnUpdateItemRowVisible = false;
                clsCommon.ItemList = _itemlist;
                btnAddItemRowVisable = true;
                btnUpdateItemRowVisable = false;
                VisItemsP1 = true;
                VisItemsP2 = !VisItemsP1;
                ShowInvoicePart(2);
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }

        /// <summary>
        /// Part 1 is the lines grid, 2 the entry form, 3 payment, 4 the print area and 5 the item
        /// list. Any other number behaves like 1.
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
                    // Opening the payment part sets PayNumber to "1" only when no number was
                    // fetched for the order.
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
        /// Marked async but awaits nothing, so it runs to completion synchronously inside
        /// ShowInvoicePart.
        /// </summary>
        private async void SetInvoiceNewNumber()
        {
            if (String.IsNullOrEmpty(PayNumber))
                PayNumber = "1";
        }
        /// <summary>
        /// Adds the form's item as a new line, or raises an existing line's quantity when merging
        /// is on. Both an item and a unit must be chosen, and a quantity of zero or less becomes 1.
        /// </summary>
        private async void OnAddItemRowCommandClicked()
        {
            bool IsExist = false;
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
                if (ItemQtyData <= 0)
                {
                    ItemQtyData = 1;
                }

                var item0 = lstItemsPOSData;
                var unit0 = lstItemUnitsPOSData;
                VisMobileItem item = new VisMobileItem();
                // The line is built from the shared ItemList entry with the same id. If ItemList
                // is null, item stays an empty new VisMobileItem; if the id is absent, item is
                // null and the next member access throws into the catch.
                if (clsCommon.ItemList != null)
                {
                    item = clsCommon.ItemList.Where(x => x.Id == item0.Id).FirstOrDefault();
                }
                // A line matches on item id and on GetUnit equal to the chosen unit's Uid. GetUnit
                // was stored from UnitIdData, so a match depends on UnitIdData having held that
                // unit when the line was added.
                if (Convert.ToBoolean(SettingsOptions & Convert.ToInt64(Math.Pow(2, 1))) && UserGridList != null)
                {
                    for (int j = 0; j < UserGridList.Count; j++)
                    {
                        if (UserGridList[j].GetMID == item.Id && UserGridList[j].GetUnit == unit0.Uid)
                        {
                            MyItemSelected = UserGridList[j];
                            IsExist = true;
                            break;
                        }
                    }
                }
                if (IsExist)
                {
                    // A merge adds exactly one to the quantity, whatever ItemQtyData holds, and
                    // keeps the line's price.
                    UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice);
                    SetSummaryInvoice();
                    // A placeholder item with Id 0 resets the item picker, and a new VisMatUnits
                    // resets the unit picker.
                    lstItemsPOSData = new VisMobileItem { Id = 0, NameEnglish = "Not selected", NameOther = "غير محدد" };
                    lstItemUnitsPOSData = new VisMatUnits();
                }
                else
                {
                    // The new line takes its quantity, price and tax from the form fields. Its
                    // conversion, unit id and unit name come from ConversionData, UnitIdData and
                    // ItemUnitData, not from lstItemUnitsPOSData.
                    InvoiceRowDataVisible = false;
                    InvoiceGridVisible = true;
                    InvoiceRowPaymentVisible = false;
                    String _itemName = item.NameEnglish;
                    String _unitName = item.UnitNameEnglish;
                    Double _qty = Convert.ToDouble(ItemQtyData);
                    Double _prz = Convert.ToDouble(ItemPrzData);
                    Double _tax = Convert.ToDouble(ItemTaxData);
                    Double _conv = Convert.ToDouble(ConversionData);
                    int _unitId = UnitIdData;
                    String _unitname = ItemUnitData;
                    AddItemToGrid(item, _qty, _prz, _tax, item.Image, item.PriceIncludeTax, _conv, _unitId, _unitname);
                    // DependencyService.Get returns null when no IToast is registered, and the
                    // null-conditional call then skips the message.
                    DependencyService.Get<IToast>()?.MakeToast(lang == "ar" ? "تمت اضافة الصنف" : "Add item done");
                    // Reopens the form after the grid was shown above, so the entry form stays
                    // visible with reset values.
                    OnAddItemClicked();
                    lstItemsPOSData = new VisMobileItem { Id = 0, NameEnglish = "Not selected", NameOther = "غير محدد" };
                    lstItemUnitsPOSData = new VisMatUnits();
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }
        /// <summary>
        /// Appends one line with a new Guid and a line total of qty × prz (for example 3 × 2.5 =
        /// 7.5), then refreshes the labels.
        /// </summary>
        private void AddItemToGrid(VisMobileItem item, double qty, double prz, double tax, string image, bool pwTax, double _conv, Int32 UnitId, String _unitName)
        {
            try
            {
                AddUserItemListRow(Guid.NewGuid(), item, qty, prz, qty * prz, tax, image, pwTax, _conv, UnitId, _unitName);
                SetSummaryInvoice();
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }
        /// <summary>
        /// Only formats ItemsSummary, ItemsTax and ItemsCount into the labels and never recomputes
        /// them, so call it after UpdateItemsSummary has run.
        /// </summary>
        public void SetSummaryInvoice()
        {
            try
            {
                MyInvoiceTotalData = (lang == "ar" ? " صافي: " : " Net: ") + ItemsSummary.ToString("n2");
                MyInvoiceTaxData = (lang == "ar" ? " ضريبة:" : "Tax: ") + ItemsTax.ToString("n2");
                MyInvoiceCountData = (lang == "ar" ? " عدد:" : "Cnt: ") + ItemsCount;
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }

        /// <summary>
        /// Returns whether any grid row has this item id in the unit held in UnitIdData, and as a side effect points
        /// MyItemSelected at the first such row. Callers must check UserGridList for null first.
        /// </summary>
        private bool CheckIfExist(int Id)
        {
            Boolean itFound = false;
            for (int j = 0; j < UserGridList.Count; j++)
            {
                if (UserGridList[j].GetMID == Id && UserGridList[j].GetUnit == UnitIdData)
                {
                    MyItemSelected = UserGridList[j];
                    itFound = true;
                    break;
                }
            }
            return itFound;
        }
        /// <summary>
        /// Adds every checked item in ItemListImage at quantity 1 and unchecks it, then returns to
        /// the grid. If none is checked, it adds lstItemsListPOSData instead and stays on the list
        /// panel. There is no try block here, so a null ItemListImage or ItemUnitsList throws to
        /// the caller.
        /// </summary>
        public void OnAddItemListViewClicked()
        {
            VisMatUnits unit0;
            IsMultiSelected = false;

            for (int i = 0; i < ItemListImage.Count; i++)
            {
                if (ItemListImage[i].IsChecked)
                {
                    // The item's UID selects its unit. If no unit matches, ConversionData,
                    // UnitIdData and ItemUnitData keep the values left by the previous item or by
                    // the form, and the line is added with those.
                    unit0 = clsCommon.ItemUnitsList.Where(u => u.Uid == ItemListImage[i].UID).FirstOrDefault();
                    if (unit0 != null)
                    {
                        ConversionData = unit0.Cu;
                        UnitIdData = unit0.Uid;
                        ItemUnitData = unit0.uANa;
                    }
                    AddItemToGrid(ItemListImage[i]);
                    ItemListImage[i].IsChecked = false;
                    IsMultiSelected = true;
                }
            }
            // After checked items have been added the grid is shown. The single-item fallback
            // below does not switch panels.
            if (IsMultiSelected)
            {
                ShowInvoicePart(1);
            }
            else
            {
                if (lstItemsListPOSData == null)
                    return;

                var _item = lstItemsListPOSData;
                unit0 = clsCommon.ItemUnitsList.Where(u => u.Uid == _item.UID).FirstOrDefault();
                if (unit0 != null)
                {
                    ConversionData = unit0.Cu;
                    UnitIdData = unit0.Uid;
                    ItemUnitData = unit0.uANa;
                }
                AddItemToGrid(_item);
            }
        }
        /// <summary>
        /// Adds a listed item at quantity 1 with its base Price and Tax, not the invProp price
        /// column. Its unit data comes from the ConversionData, UnitIdData and ItemUnitData values
        /// that the caller has just set.
        /// </summary>
        private void AddItemToGrid(VisMobileItem _item)
        {
            bool itFound = false;
            // This uses the same merge bit as the form path, and CheckIfExist matches on item id
            // and the unit in UnitIdData. A listed item already in the grid under that unit gets
            // its quantity raised.
            if (Convert.ToBoolean(SettingsOptions & Convert.ToInt64(Math.Pow(2, 1))) && UserGridList != null)
            {
                itFound = CheckIfExist(_item.Id);
            }
            if (itFound)
            {
                UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice);
                SetSummaryInvoice();
            }
            else
            {
                AddItemToGrid(_item, 1, _item.Price, _item.Tax, _item.Image, _item.PriceIncludeTax, ConversionData, UnitIdData, ItemUnitData);
                DependencyService.Get<IToast>()?.MakeToast(lang == "ar" ? "تمت اضافة الصنف" : "Add item done");
            }
        }
        public async Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
        {
            return false;
        }
        /// <summary>
        /// Shows the entry form like ShowInvoicePart(2) but also hides the touch list. It presets
        /// UserQty to "1" and UserPrice to an empty string.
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
        /// Builds a one-line summary of net, tax and count, separated by fixed runs of spaces.
        /// Unlike SetSummaryInvoice, it does not format the tax to two decimals. Any exception
        /// returns an empty string.
        /// </summary>
        public string GetSummery()
        {
            try
            {
                string MyInvoiceTotalData_ = IsArab ? " صافي: " : " Net: ";
                var itemsSummary_ = ItemsSummary.ToString("n2");
                string t1 = MyInvoiceTotalData_ + itemsSummary_;

                string MyInvoiceTaxData_ = IsArab ? " ضريبة:" : "Tax: ";
                var ItemsSummary_ = ItemsTax.ToString();
                string t2 = MyInvoiceTaxData_ + ItemsSummary_;


                string MyInvoiceCountData_ = IsArab ? " عدد:" : "Cnt: ";
                var itemsCount_ = ItemsCount.ToString();
                string t3 = MyInvoiceCountData_ + itemsCount_;
                return t1 + "          " + t2 + "     " + t3;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Recomputes ItemsSummary, ItemsTax, InvQtyCount and invTotal from all lines.
        /// AddUserItemListRow, UpdateItemListRow, DelUserItemListRow and ClearUserItemListRow call
        /// it after they change the lines.
        /// </summary>
        public void UpdateItemsSummary()
        {
            try
            {
                double totSummary = 0;
                double totTax = 0;
                double totTx = 0;
                double totPrz = 0;
                int totQty = 0;
                double totDis1 = ItemsDiscount;
                bool IsTx = false;
                double _dis = 0;
                double _totLine = 0;
                invTotal = 0;

                // Bit 13 of the order property's Opt1 picks the tax mode. When it is set, line
                // prices already include tax and the tax is taken out of them. When it is clear,
                // tax is added on top, as it is when invProp is not loaded yet.
                if (invProp != null && Convert.ToBoolean(invProp.Opt1 & Convert.ToInt64(Math.Pow(2, 13))))
                {
                    IsTx = true;
                }
                else
                {
                    IsTx = false;
                }

                // With no line list, both totals become 0, and InvQtyCount and ItemsDiscount are
                // left as they were.
                if (UserGridList == null)
                {
                    ItemsSummary = totSummary + totTax;
                    ItemsTax = totTax;
                }
                else
                {
                    for (int i = 0; i < UserGridList.Count; i++)
                    {
                        // Each line amount is quantity × price × conversion factor.
                        double _totLine0 = UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);
                        // The discount is a percentage (GetDis2) of the converted unit price,
                        // times the quantity. With GetDis2 10, price 50, Cu 1 and qty 2:
                        // 10 * 50 / 100 * 2 = 10, so _totLine is 90.
                        _dis = UserGridList[i].GetDis2 * (UserGridList[i].GetPrice * UserGridList[i].GetCu) / 100 * UserGridList[i].GetQuant;
                        _totLine = _totLine0 - _dis;
                        invTotal += UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);

                        if (IsTx)
                        {
                            // Price-inclusive example: qty 2, price 57.5, Cu 1, no discount, rate
                            // 15 gives a line of 115 and tax of 115 − 115 / 1.15 = 15. The line
                            // therefore adds 100 to totSummary and 15 to totTax.
                            totTx = UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);
                            totPrz = _totLine - _totLine / (1 + (UserGridList[i].GetTaxRate / 100));
                            totSummary += totTx - totPrz;
                            totTax += _totLine - _totLine / (1 + (UserGridList[i].GetTaxRate / 100));
                        }
                        else
                        {
                            // Tax-added example: qty 2, price 50, Cu 1, no discount, rate 15.
                            // totSummary gains 100 and totTax gains 100 × 15 / 100 = 15.
                            totSummary += UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);
                            totTax += _totLine * UserGridList[i].GetTaxRate / 100;
                        }
                        // The cast truncates, so quantities 1.5 and 2.5 add 1 and 2, and
                        // InvQtyCount becomes 3.
                        totQty += (int)UserGridList[i].GetQuant;
                    }
                    // ItemsDiscount is taken off once for the whole order. Both examples above
                    // give 115 before the discount.
                    ItemsSummary = totSummary + totTax - totDis1;
                    ItemsTax = totTax;
                    InvQtyCount = totQty;
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }

        /// <summary>
        /// Appends a line built from the shared ItemList entry that matches item0's Id and from the
        /// given values, then updates ItemsCount and the totals. invProp must be set: its WID is
        /// read while the line is built, so a null invProp throws into the catch before anything is
        /// added.
        /// </summary>
        public void AddUserItemListRow(Guid id, VisMobileItem item0, double qty, double price, double total, double tax, string image, bool pwTax, double _conv, Int32 UnitId, String _unitName)
        {
            try
            {
                VisMobileItem item = new VisMobileItem();
                if (clsCommon.ItemList != null)
                {
                    item = clsCommon.ItemList.Where(x => x.Id == item0.Id).FirstOrDefault();
                }

                // Created on the first line. Later calls reuse the same collection, so bindings to
                // it keep working.
                if (UserGridList == null)
                {
                    UserGridList = new ObservableCollection<VisMatMoves>();
                }

                // GetOrd is the count before the add, which is the new line's 0-based position.
                // GetUnit takes UnitIdData and GetUID takes the UnitId argument; every caller in
                // this class passes the same value for both.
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
                ItemsCount = UserGridList.Count;
                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }
        /// <summary>
        /// Changes a line in place: quantity, price and note, with the current InvNote replacing
        /// the line's note. It then refreshes the grid and the totals.
        /// </summary>
        public void UpdateItemListRow(VisMatMoves item, double qty, double prz)
        {
            try
            {
                item.GetQuant = qty;
                item.GetPrice = prz;
                item.GetNote = InvNote;

                // The line's fields change inside the same object, so the collection is rebuilt to
                // make a bound list redraw it.
                RefreshItemGridData();

                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }
        /// <summary>
        /// Copies the lines out, clears the collection and adds them back in the same order. Clear
        /// raises a Reset change and each Add raises an Add change, so bound views re-read every
        /// line while the collection instance stays the same.
        /// </summary>
        void RefreshItemGridData()
        {
            try
            {
                var _newuserGridList = new ObservableCollection<VisMatMoves>();
                for (var i = 0; i < UserGridList.Count; i++)
                {
                    _newuserGridList.Add(UserGridList[i]);
                }
                UserGridList.Clear();
                for (var i = 0; i < _newuserGridList.Count; i++)
                {
                    UserGridList.Add(_newuserGridList[i]);
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }

        void RefreshItemCategoryData()
        {
            var _newUserCategoryList = new ObservableCollection<LanreTorItemCategory>();
        }
        /// <summary>
        /// Removes the line, renumbers GetOrd from 1 in grid order, then updates ItemsCount and the
        /// totals. If the line is not in the list, nothing is removed but the renumbering still
        /// runs.
        /// </summary>
        public void DelUserItemListRow(VisMatMoves item)
        {
            try
            {
                UserGridList.Remove(item);
                for (int a = 0; a < UserGridList.Count; a++)
                {
                    UserGridList[a].GetOrd = a + 1;
                }
                ItemsCount = UserGridList.Count;
                UpdateItemsSummary();
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }

        /// <summary>
        /// Empties the lines but keeps the collection instance. The totals are recomputed even when
        /// the list is null.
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
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
        }


        /// <summary>
        /// Builds a text receipt: a title, optional company, the number, the current date and time,
        /// optional VAT number and customer, one formatted line per order line, then sub total, tax
        /// and total. Every line starts with ten spaces. Any exception returns an empty string, for
        /// example a null UserGridList, a null name or an amount that does not parse.
        /// </summary>
        public string Print_Invoice_Data(string CompanyName, String MyAddress, string VATNumber,
                                        string MyAmount, string MyTax, string MyNumber,
                                        DateTime MyDate, string MyTime, string _cust)
        {
            try
            {
                // This local lang, taken from IsArab, hides the field of the same name inside this
                // method.
                string lang = IsArab ? "ar" : "en";

                List<string> lines = new List<string>();

                // MyAmount and MyTax are parsed in the current culture, so amounts formatted with
                // n2 in that culture parse back. For example, 115.00 and 15.00 give a sub total of
                // 100.00.
                double subTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string _text = "";
                string sep1 = "=";
                // SiteMaxLength sets the width of the '=' rules. Padding the one-character "=" to
                // that width gives that many signs: 45 in English and 28 in Arabic.
                int SiteMaxLength = 25;
                string MyInvoice = "";
                if (lang == "en")
                {
                    _text = _text.PadRight(10, ' ');
                    SiteMaxLength = 45;
                }
                else
                {
                    _text = _text.PadRight(10, ' ');
                    SiteMaxLength = 28;
                }

                MyInvoice += Environment.NewLine;
                MyInvoice += _text + (lang == "en" ? "Sale Invoice" : "فاتورة مبيع") + Environment.NewLine;
                if (!String.IsNullOrEmpty(CompanyName))
                {
                    MyInvoice += _text + CompanyName + Environment.NewLine;
                }
                MyInvoice += _text + (lang == "en" ? "Number: " : "الرقم: ") + MyNumber + Environment.NewLine;
                // The printed date and time is the moment of printing.
                MyInvoice += _text + (lang == "en" ? "Date: " : "التاريخ: ") + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + Environment.NewLine;
                if (!String.IsNullOrEmpty(VATNumber))
                {
                    MyInvoice += _text + (lang == "en" ? "VAT Number: " : "الرقم الضريبي: ") + VATNumber + Environment.NewLine;
                }
                if (!String.IsNullOrEmpty(_cust))
                {
                    MyInvoice += _text + (lang == "en" ? "Customer: " : "العميل: ") + _cust + Environment.NewLine;
                }
                // The heading rule is six signs shorter, 39 in English, which leaves room for the
                // caption.
                MyInvoice += _text + (lang == "en" ? "Items " : "الاصناف: ") + sep1.PadRight(SiteMaxLength - 6, '=') + Environment.NewLine;
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    string _item = UserGridList[i].ItemName.Length > 15 ? UserGridList[i].ItemName.PadLeft(15) : UserGridList[i].ItemName;
                    string _unit = UserGridList[i].UnitName.Length > 5 ? UserGridList[i].UnitName.PadLeft(5) : UserGridList[i].UnitName;
                    var itemQty = UserGridList[i].GetQuant.ToString();
                    var itemPrz = UserGridList[i].GetPrice.ToString("n1");
                    // The line total here is quantity × price, with no conversion factor or
                    // discount.
                    var itemTot = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n1");
                    // Negative widths left-align each field: name in 18 columns, unit 6, quantity
                    // 3, price 6 and total 7. A longer value overflows its column and is not cut.
                    lines.Add(string.Format("{0, -18} {1, -6} {2, -3} {3, -6} {4, -7}", _item, _unit, itemQty, itemPrz, itemTot));

                }
                foreach (var item1 in lines)
                {
                    MyInvoice += _text + item1 + Environment.NewLine;
                }
                MyInvoice += _text + (sep1).PadRight(SiteMaxLength, '=') + Environment.NewLine;
                MyInvoice += _text + (lang == "en" ? "Sub Total: " : "الاجمالي: ") + subTotal.ToString("n2") + Environment.NewLine;
                MyInvoice += _text + (lang == "en" ? "Tax: " : "الضريبة: ") + MyTax + Environment.NewLine;
                MyInvoice += _text + (lang == "en" ? "Total: " : "الصافي: ") + MyAmount + Environment.NewLine;
                MyInvoice += Environment.NewLine;
                MyInvoice += Environment.NewLine;
                return MyInvoice;


            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Builds an English line listing. For each line it writes the name, a column header, then
        /// unit, quantity, price and total separated by five spaces, and it ends with sub total,
        /// total and tax lines. MyTime must have at least eight characters, or Substring throws and
        /// the catch alerts and returns an empty string. The 15% in the tax line is fixed text.
        /// </summary>
        public string Invoice_Print_En_Text(string CompanyName, String MyAddress, string VATNumber,
                                        string MyAmount, string MyTax, string MyNumber,
                                        DateTime MyDate, string MyTime)
        {
            double subTotal;
            try
            {
                subTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string _time = MyTime.Substring(0, 8);
                string MyInvoice = "";
                MyInvoice += "\n";
                MyInvoice += "Items\n";
                MyInvoice += "==============================\n";
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    MyInvoice += UserGridList[i].ItemName + Environment.NewLine;
                    MyInvoice += "Unit     Qty     Prz     Tot" + Environment.NewLine;
                    MyInvoice += UserGridList[i].UnitName + "     " + UserGridList[i].GetQuant.ToString() + "     " + UserGridList[i].GetPrice.ToString() + "     " + (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString() + Environment.NewLine;
                    MyInvoice += "------------------------------\n";
                }
                MyInvoice += "Sub Total: (RS) " + subTotal.ToString("n2") + Environment.NewLine;
                MyInvoice += "Total: (RS) " + MyAmount + Environment.NewLine;
                MyInvoice += "Tax: (15%)  " + MyTax + Environment.NewLine;
                MyInvoice += "==============================\n";
                return MyInvoice;
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
                return "";
            }
        }

        /// <summary>
        /// Arabic counterpart of Invoice_Print_En_Text, with the same rules, Arabic captions and
        /// wider gaps between the values.
        /// </summary>
        public string Invoice_Print_Ar_Text(string CompanyName, String MyAddress, string VATNumber,
                                        string MyAmount, string MyTax, string MyNumber,
                                        DateTime MyDate, string MyTime)
        {
            double subTotal;
            try
            {
                subTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string _time = MyTime.Substring(0, 8);
                string MyInvoice = "";
                MyInvoice += "\n";
                MyInvoice += "الاصناف\n";
                MyInvoice += "==============================\n";
                for (int i = 0; i < UserGridList.Count; i++)
                {

                    MyInvoice += UserGridList[i].ItemName + Environment.NewLine;
                    MyInvoice += "وحدة     كمية     سعر     مجموع" + Environment.NewLine;
                    MyInvoice += UserGridList[i].UnitName + "     " + UserGridList[i].GetQuant.ToString() + "       " + UserGridList[i].GetPrice.ToString() + "       " + (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString() + Environment.NewLine;
                    MyInvoice += "------------------------------\n";
                }
                MyInvoice += "مجموع جزئي: (ريال) " + subTotal.ToString("n2") + Environment.NewLine;
                MyInvoice += "الاجمالي: (ريال) " + MyAmount + Environment.NewLine;
                MyInvoice += "الضريبة: (15%)  " + MyTax + Environment.NewLine;
                MyInvoice += "==============================\n";
                return MyInvoice;
            }
            catch (Exception ex)
            {
                var message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
                return "";
            }
        }

        /// <summary>
        /// Wraps barcode and msg in fixed ESC and GS control sequences for a receipt printer. The
        /// barcode's length is sent as a single char just before its text, and msg follows on its
        /// own line.
        /// </summary>
        string GetBarcodeStr39(string barcode, string msg)
        {
            char ESC = (char)0x1B;
            char GS = (char)0x1D;

            return ESC + "a" + "\x1" + GS + "h" + "\x50" + GS + "w" + "\x3" + GS + "f" + "\x0" + GS + "H" + "\x02" + GS + "k" + "E" + (char)barcode.Length + barcode + "\x0" + GS + "d" + "\x3" + msg + "\r\n" + GS + "@" + ESC + "a" + "\x0";
        }

        /// <summary>
        /// Round-trips data through UTF-8 bytes and BytesToString. For well-formed text the result
        /// equals data.
        /// </summary>
        string GetUTF8String(string data)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            return BytesToString(bytes);
        }
        /// <summary>
        /// Returns a fixed printer control sequence as a string, built through BytesToString.
        /// </summary>
        private string SetArabicFont()
        {
            byte[] bytes = new byte[] { 0x1B, 0x40, 0x1B, 0x74, 0x25 };
            return BytesToString(bytes);
        }

        /// <summary>
        /// StreamReader decodes as UTF-8 by default and detects a byte-order mark. Bytes that are
        /// not valid UTF-8 therefore come back as replacement characters, not as their original
        /// values.
        /// </summary>
        string BytesToString(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Builds the receipt QR text as a Base64 string of TLV fields, using the company name and
        /// VAT number saved in preferences. The mm text and the formatted qrDate are computed here,
        /// but the payload gets QrDate as its caller formatted it.
        /// </summary>
        public string GetQRCodeString(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string rtn = "";
            string mm = "";
            // Company name and VAT number are empty if they are not set in preferences. An empty
            // field still produces its tag with a zero length.
            string txtCompany = Preferences.Get("SLSCompanyName", "");
            string txtVatNumber = Preferences.Get("SLSVATNumber", "");
            string qrDate = GetDateString(QrDate);
            mm = txtCompany + Environment.NewLine;
            mm = mm + txtVatNumber + Environment.NewLine;
            mm = mm + QrDate + Environment.NewLine;
            mm = mm + QrNetTotal.ToString() + Environment.NewLine;
            mm = mm + QrTaxTotal.ToString() + Environment.NewLine;
            rtn = GetHexData(txtCompany, txtVatNumber, QrDate, QrNetTotal, QrTaxTotal);
            return ConvertHexToBase64String(rtn);
        }


        /// <summary>
        /// Reformats a parseable date text as yyyy-MM-dd, a T, HH:mm:ss and a lowercase z. A time
        /// of exactly midnight counts as no time and is replaced by the current clock time. If
        /// parsing fails, it returns the current date and time with fields that are not
        /// zero-padded, such as single-digit months.
        /// </summary>
        public string GetDateString(string invDate)
        {
            try
            {
                string YYYY = Convert.ToDateTime(invDate).ToString("yyyy");
                string MM = Convert.ToDateTime(invDate).ToString("MM");
                string DD = Convert.ToDateTime(invDate).ToString("dd");
                string hh;
                string mm;
                string ss;
                if (Convert.ToDateTime(invDate).TimeOfDay.TotalSeconds == 0)
                {
                    hh = DateTime.Now.ToString("HH");
                    mm = DateTime.Now.ToString("mm");
                    ss = DateTime.Now.ToString("ss");
                }
                else
                {
                    hh = Convert.ToDateTime(invDate).ToString("HH");
                    mm = Convert.ToDateTime(invDate).ToString("mm");
                    ss = Convert.ToDateTime(invDate).ToString("ss");
                }

                return YYYY + "-" + MM + "-" + DD + "T" + hh + ":" + mm + ":" + ss + "z";
            }
            catch (Exception)
            {
                return DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString() + "T" + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + "z";
            }
        }
        /// <summary>
        /// Concatenates five TLV fields with tags 1 to 5: company, VAT number, date, total and tax.
        /// </summary>
        private string GetHexData(string qrTxtCompany, string qrTxtVatNumber, string qrDate, string qrTotal, string qrTaxTot)
        {
            string hex = "";
            hex = GetHexValue(1, qrTxtCompany.Length, qrTxtCompany) + GetHexValue(2, qrTxtVatNumber.Length, qrTxtVatNumber) +
                    GetHexValue(3, qrDate.Length, qrDate) + GetHexValue(4, qrTotal.Length, qrTotal) +
                        GetHexValue(5, qrTaxTot.Length, qrTaxTot);

            return hex;
        }

        /// <summary>
        /// Encodes one field as hex: the tag t in two digits, the value's length in two digits,
        /// then the value. For tag 1 the value is taken as UTF-8 bytes and the length counts bytes;
        /// for other tags each character code is written as two digits and the length counts
        /// characters. Example: tag 4 with "10.00" gives 04 05 31302E3030. Lengths must stay under
        /// 256 to fit in two digits.
        /// </summary>
        private string GetHexValue(int t, int l, string data)
        {
            string lenghtHex = "";
            string dataLengthHex = "";
            string dataHex = "";
            lenghtHex = t.ToString("X");
            if (lenghtHex.Length < 2)
            {
                lenghtHex = "0" + lenghtHex;
            }
            dataLengthHex = data.Length.ToString("X");
            if (dataLengthHex.Length < 2)
            {
                dataLengthHex = "0" + dataLengthHex;
            }
            dataHex = String.Join("", data.Select(c => String.Format("{0:X2}", Convert.ToInt32(c))));
            if (t == 1)
            {
                byte[] array = System.Text.Encoding.UTF8.GetBytes(data);
                dataHex = Byte2String(array);
                dataLengthHex = array.Length.ToString("X");
                if (dataLengthHex.Length < 2)
                {
                    dataLengthHex = "0" + dataLengthHex;
                }
            }

            dataHex = lenghtHex + dataLengthHex + dataHex;
            return dataHex;
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits, so 0x0A becomes 0A.
        /// </summary>
        private string Byte2String(byte[] bytes)
        {
            String ret = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                ret += bytes[i].ToString("X2");
            }
            return ret;
        }

        /// <summary>
        /// Turns the hex text into bytes, two digits per byte, and Base64-encodes them. A pair that
        /// fails to parse leaves its byte at 0. With an odd digit count the last digit is dropped,
        /// because its Substring call throws and the exception is caught.
        /// </summary>
        string ConvertHexToBase64String(string hexString)
        {
            hexString = hexString.Replace("0x", "");
            byte[] data = new byte[hexString.Length / 2];

            for (int cOuter = 0; cOuter < hexString.Length; cOuter++, cOuter++)
            {
                try
                {
                    data[cOuter / 2] = Convert.ToByte(Convert.ToInt32(hexString.Substring(cOuter, 2), 16));
                }
                catch (Exception)
                {
                }
            }
            return Convert.ToBase64String(data);
        }
    }
}

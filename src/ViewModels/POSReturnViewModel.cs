/*
 * Runs an invoice-entry screen. It keeps the invoice rows in UserGridList, recomputes the totals
 * whenever rows change, switches which panel of the page is shown, and builds receipt text and a
 * Base64 tag-length-value QR payload. Rows come in through the item form
 * (OnAddItemRowCommandClicked) or the item list (OnAddItemListViewClicked); both paths end in
 * AddUserItemListRow, which appends a VisMatMoves and calls UpdateItemsSummary, and
 * SetSummaryInvoice then turns the totals into label strings. Row edits go through
 * UpdateItemListRow, which refreshes the collection and recomputes the totals. The class shares
 * state with clsCommon (catalogue, unit and invoice-property lists) and with invProp, which
 * OnNewInvoiceCommandClicked selects and later steps read, so a new invoice has to be started
 * before items are priced or added.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.Models;
using lanreTor.Services.Interfaces;

namespace lanreTor.ViewModels
{
    public class POSReturnViewModel : BaseViewModel
    {
        /// <summary>
        /// Service resolved from DependencyService as the global instance in the constructor. It
        /// loads the invoice property records and returns the next invoice number.
        /// </summary>
        global::lanreTor.Services.IMainService appService;
        /// <summary>
        /// Sets up the display defaults, the font sizes and the commands. If any step throws, the
        /// catch shows an alert and skips the remaining steps, so commands not yet created stay
        /// null.
        /// </summary>
        public POSReturnViewModel()
        {
            try
            {
                // Reset first, so that a failed preference parse below still leaves GetPropId at
                // 0.
                GetPropId = 0;
                try
                {
                    // The preference holds the property id as a string, with "0" as the default. A
                    // value clsDbase.ToInt32 cannot take lands in the inner catch and leaves 0.
                    var strVal = Xamarin.Essentials.Preferences.Get("ReturnSalePropId", "0");
                    GetPropId = clsDbase.ToInt32(strVal);
                }
                catch (Exception el)
                {
                    GetPropId = 0;
                }

                // Both lang and IsArab come from the current UI culture. SetSummaryInvoice and the
                // toasts read lang; GetSummery and Print_Invoice_Data read IsArab.
                lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                IsArab = lang == "ar";
                appService = DependencyService.Get<global::lanreTor.Services.IMainService>(DependencyFetchTarget.GlobalInstance);
                // Start on the grid panel, which matches ShowInvoicePart(1), and also hide the
                // touch item list, which ShowInvoicePart never changes.
                InvoiceGridVisible = true;
                InvoiceRowDataVisible = false;
                InvoiceRowPaymentVisible = false;
                InvoicePrintAreaVisible = false;
                ItemListViewVisible = false;
                TouchItemListVisible = false;
                ItemsCount = 0;
                InvQtyCount = 0;

                // Default payment choice. SetHowBill replaces these flags when a new invoice
                // starts.
                InvOnCashChecked = false;
                InvOnCreateChecked = true;
                InvOnBankChecked = false;
                btnAddItemRowVisable = true;
                btnUpdateItemRowVisable = false;

                // SettingsOptions is a bit set; AddItemToGrid and OnAddItemRowCommandClicked test
                // its value-2 bit. The font sizes are stored as strings and parsed with the
                // defaults shown.
                SettingsOptions = Preferences.Get("SLSSettingsOptions", 0);
                string set_font_size = Preferences.Get("SLSFontSize", "18");
                Font_Size = clsCommon.ToDouble(set_font_size);
                string headerTabletSize = Preferences.Get("SLSHeaderTabletSize", "18");
                HeaderTabletSize = clsCommon.ToDouble(headerTabletSize);
                string detailTabletSize = Preferences.Get("SLSDetailTabletSize", "16");
                DetailTabletSize = clsCommon.ToDouble(detailTabletSize);
                string lblStyleSize = Preferences.Get("SLSLblStyleSize", "20");
                LblStyleSize = clsCommon.ToDouble(lblStyleSize);
                // Runs before any row exists, so every label shows zero, for example "Net: 0.00"
                // in English.
                SetSummaryInvoice();


                // The commands are created last, so they exist only if every earlier step
                // succeeded.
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
            catch (Exception erro)
            {
                // Fixed substrings of the exception message are replaced with neutral words before
                // the alert shows it. Several handlers below use the same masking.
                var fixError = erro.Message
                                   .Replace("203.0.113.10,1803", "Server 3")
                                   .Replace("DB_USER_PLACEHOLDER", "User")
                                   .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }

        #region Private Variables
        int _itemCount;
        int _invQtyCount;
        bool _invoiceGridVisible;
        bool _invoiceRowDataVisible;
        bool _invoiceRowPaymentVisible;
        bool _invoicePrintAreaVisible;
        bool _itemListViewVisible;
        bool _touchItemListVisible;
        double _itemQtyData;
        double _itemPrzData;
        string _itemCodeData;
        double _itemTaxData;
        double _conversionData;
        int _unitIdData;
        string _itemUnitData;
        VisMobileItem _lstItemsPOSData;
        VisMobileItem _lstItemsListPOSData;
        bool _itemCodeEnabled;
        bool _lstItemsPOSEnabled;
        bool _itemUnitEnabled;
        bool _btnAddItemRowVisible;
        bool _btnUpdateItemRowVisible;
        string _myInvoiceTotalData;
        string _myInvoiceTaxData;
        string _myInvoiceCountData;
        ObservableCollection<VisMatMoves> _userGridList;
        List<VisMobileCustomer> _invCustomerList;
        VisAccounts _customerListSelected;
        /// <summary>
        /// Target row for the quantity, delete and merge operations. It is set by the UI and also
        /// by the merge lookups in CheckIfExist and OnAddItemRowCommandClicked.
        /// </summary>
        public VisMatMoves MyItemSelected;
        string _payNumber;
        string _payToken;
        /// <summary>
        /// When true, the add, delete and quantity commands return without doing anything.
        /// OnNewInvoiceCommandClicked clears it.
        /// </summary>
        public bool GetEdit = false;
        DateTime _payDate;
        string _payTime;
        public Guid? InvGuid;
        double _itemsSummary;
        double _itemsTax;
        double _itemsDiscount;
        string _qrBarcode;
        List<VisMobileItem> _itemListImage;
        bool _invOnCashChecked;
        bool _invOnCreateChecked;
        bool _invOnBankChecked;
        bool _btnAddItemRowVisable;
        bool _btnUpdateItemRowVisable;
        double b_font_Size;
        double _headerTabletSize;
        double _detailTabletSize;
        double _lblStyleSize;
        double _cashValue;
        double _visaValue;
        double _bankValue;
        VisMatUnits _lstItemUnitsPOSData;
        /// <summary>
        /// Bit flags read from preferences. Only the value-2 bit, which merges repeated item and
        /// unit pairs into one row, is tested here.
        /// </summary>
        int SettingsOptions;
        bool _visItemsP1;
        bool _visItemsP2;
        double _itemRowDisData;
        double _disScore;
        double _itemsRowDis;
        double _itemsRowDisTot;
        string _myInvoiceDisData;
        double _przScore;
        string _invNote;
        double _przScoreMin;
        double _przScoreMax;
        /// <summary>
        /// The invoice property record picked in OnNewInvoiceCommandClicked. Its Opt2 selects the
        /// price tier, its WID is stored on each new row, and its Book is passed to invoice
        /// numbering.
        /// </summary>
        public VisPropInvoiceList invProp;
        /// <summary>
        /// Gross total of quantity × price × conversion over all rows, with no discount or tax.
        /// UpdateItemsSummary rebuilds it on each run.
        /// </summary>
        public double invTotal = 0;
        /// <summary>
        /// Chooses the tax-inclusive formula in UpdateItemsSummary for every row. It is independent
        /// of each row's own PriceIncludeTax value.
        /// </summary>
        public bool PriceIncludeTax = false;
        VisLookup _invoiceListSelected;
        /// <summary>
        /// The last totals from UpdateItemsSummary: the total before tax and discount, the net, the
        /// tax, and the summed row discounts.
        /// </summary>
        public double GetMyTotal = 0;
        public double GetMyNet = 0;
        public double GetMyTax = 0;
        public double GetMyDis = 0;
        #endregion

        #region Public Varibale

        public bool IsArab { get; set; }
        public bool IsMultiSelected { get; set; }
        /// <summary>
        /// Setters of this form raise PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public int ItemsCount { get => this._itemCount; set { this._itemCount = value; OnPropertyChanged("ItemsCount"); } }
        public int InvQtyCount { get => this._invQtyCount; set { this._invQtyCount = value; OnPropertyChanged("InvQtyCount"); } }
        public VisMobileCustomer CustomerSelected { get; set; }
        public Command OpenItemPopup { get; }
        public string UserQty { get; set; }
        public string UserPrice { get; set; }
        public bool InvoiceGridVisible { get => this._invoiceGridVisible; set { this._invoiceGridVisible = value; OnPropertyChanged("InvoiceGridVisible"); } }
        public bool InvoiceRowDataVisible { get => this._invoiceRowDataVisible; set { this._invoiceRowDataVisible = value; OnPropertyChanged("InvoiceRowDataVisible"); } }
        public bool InvoiceRowPaymentVisible { get => this._invoiceRowPaymentVisible; set { this._invoiceRowPaymentVisible = value; OnPropertyChanged("InvoiceRowPaymentVisible"); } }
        public bool InvoicePrintAreaVisible { get => this._invoicePrintAreaVisible; set { this._invoicePrintAreaVisible = value; OnPropertyChanged("InvoicePrintAreaVisible"); } }
        public bool ItemListViewVisible { get => this._itemListViewVisible; set { this._itemListViewVisible = value; OnPropertyChanged("ItemListViewVisible"); } }
        public bool TouchItemListVisible { get => this._touchItemListVisible; set { this._touchItemListVisible = value; OnPropertyChanged("TouchItemListVisible"); } }
        public double ItemQtyData { get => this._itemQtyData; set { this._itemQtyData = value; OnPropertyChanged("ItemQtyData"); } }
        public double ItemPrzData { get => this._itemPrzData; set { this._itemPrzData = value; OnPropertyChanged("ItemPrzData"); } }
        public string ItemCodeData { get => this._itemCodeData; set { this._itemCodeData = value; OnPropertyChanged("ItemCodeData"); } }
        public double ItemTaxData { get => this._itemTaxData; set { this._itemTaxData = value; OnPropertyChanged("ItemTaxData"); } }
        public double ConversionData { get => this._conversionData; set { this._conversionData = value; OnPropertyChanged("ConversionData"); } }
        public int UnitIdData { get => this._unitIdData; set { this._unitIdData = value; OnPropertyChanged("UnitIdData"); } }
        public string ItemUnitData { get => this._itemUnitData; set { this._itemUnitData = value; OnPropertyChanged("ItemUnitData"); } }

        /// <summary>
        /// Unlike the plain setters, this one compares by reference first and leaves the work to
        /// SetProperty, so assigning the same object raises nothing.
        /// </summary>
        public VisMobileItem lstItemsPOSData
        {
            get => _lstItemsPOSData;
            set
            {
                if (_lstItemsPOSData != value)
                    SetProperty(ref _lstItemsPOSData, value);
            }
        }

        public VisMobileItem lstItemsListPOSData
        {
            get => _lstItemsListPOSData;
            set
            {
                if (_lstItemsListPOSData != value)
                    SetProperty(ref _lstItemsListPOSData, value);
            }
        }

        public bool ItemCodeEnabled { get => this._itemCodeEnabled; set { this._itemCodeEnabled = value; OnPropertyChanged("ItemCodeEnabled"); } }
        public bool lstItemsPOSEnabled { get => this._lstItemsPOSEnabled; set { this._lstItemsPOSEnabled = value; OnPropertyChanged("lstItemsPOSEnabled"); } }
        public bool ItemUnitEnabled { get => this._itemUnitEnabled; set { this._itemUnitEnabled = value; OnPropertyChanged("ItemUnitEnabled"); } }
        public bool btnAddItemRowVisible { get => this._btnAddItemRowVisible; set { this._btnAddItemRowVisible = value; OnPropertyChanged("btnAddItemRowVisible"); } }
        public bool btnUpdateItemRowVisible { get => this._btnUpdateItemRowVisible; set { this._btnUpdateItemRowVisible = value; OnPropertyChanged("btnUpdateItemRowVisible"); } }
        public string MyInvoiceTotalData { get => this._myInvoiceTotalData; set { this._myInvoiceTotalData = value; OnPropertyChanged("MyInvoiceTotalData"); } }
        public string MyInvoiceTaxData { get => this._myInvoiceTaxData; set { this._myInvoiceTaxData = value; OnPropertyChanged("MyInvoiceTaxData"); } }
        public string MyInvoiceCountData { get => this._myInvoiceCountData; set { this._myInvoiceCountData = value; OnPropertyChanged("MyInvoiceCountData"); } }
        public ObservableCollection<VisMatMoves> UserGridList { get => this._userGridList; set { this._userGridList = value; OnPropertyChanged("UserGridList"); } }
        public List<VisMobileCustomer> InvCustomerList { get => this._invCustomerList; set { this._invCustomerList = value; OnPropertyChanged("InvCustomerList"); } }

        /// <summary>
        /// Holds the customer shown on the invoice. OnNewInvoiceCommandClicked sets a placeholder
        /// with Aid 0 when clsCommon has no current customer.
        /// </summary>
        public VisAccounts CustomerListSelected
        {
            get => _customerListSelected;
            set
            {
                if (_customerListSelected != value)
                    SetProperty(ref _customerListSelected, value);
            }
        }

        public string PayNumber { get => this._payNumber; set { this._payNumber = value; OnPropertyChanged("PayNumber"); } }
        public string PayToken { get => this._payToken; set { this._payToken = value; OnPropertyChanged("PayToken"); } }
        public DateTime PayDate { get => this._payDate; set { this._payDate = value; OnPropertyChanged("PayDate"); } }
        public string PayTime { get => this._payTime; set { this._payTime = value; OnPropertyChanged("PayTime"); } }
        public double ItemsSummary { get => this._itemsSummary; set { this._itemsSummary = value; OnPropertyChanged("ItemsSummary"); } }
        public double ItemsTax { get => this._itemsTax; set { this._itemsTax = value; OnPropertyChanged("ItemsTax"); } }
        public double ItemsDiscount { get => this._itemsDiscount; set { this._itemsDiscount = value; OnPropertyChanged("ItemsDiscount"); } }
        public Entry TextPrinting { get; set; }
        public String QrBarcode
        {
            get => _qrBarcode; set
            {
                _qrBarcode = value;
                OnPropertyChanged("QrBarcode");
            }
        }

        public List<VisMobileItem> ItemListImage { get => _itemListImage; set { _itemListImage = clsCommon.ItemList; OnPropertyChanged("ItemListImage"); } }
        /// <summary>
        /// Passed to appService.NextInvoiceNumber together with invProp.Book and GetPropId.
        /// </summary>
        public int GetTp { get; set; }
        /// <summary>
        /// Payment-kind selector read by SetHowBill: 1, 2 and 3 choose a flag, and 0 or below falls
        /// back to cash.
        /// </summary>
        public int HowBillProp { get; set; }
        public bool InvOnCashChecked { get => this._invOnCashChecked; set { this._invOnCashChecked = value; OnPropertyChanged("InvOnCashChecked"); } }
        public bool InvOnCreateChecked { get => this._invOnCreateChecked; set { this._invOnCreateChecked = value; OnPropertyChanged("InvOnCreateChecked"); } }

        public double CashValue { get => this._cashValue; set { this._cashValue = value; OnPropertyChanged("CashValue"); } }
        public double VisaValue { get => this._visaValue; set { this._visaValue = value; OnPropertyChanged("VisaValue"); } }
        public double BankValue { get => this._bankValue; set { this._bankValue = value; OnPropertyChanged("BankValue"); } }
        public bool InvOnBankChecked { get => this._invOnBankChecked; set { this._invOnBankChecked = value; OnPropertyChanged("InvOnBankChecked"); } }
        public bool btnAddItemRowVisable { get => this._btnAddItemRowVisable; set { this._btnAddItemRowVisable = value; OnPropertyChanged("btnAddItemRowVisable"); } }
        public bool btnUpdateItemRowVisable { get => this._btnUpdateItemRowVisable; set { this._btnUpdateItemRowVisable = value; OnPropertyChanged("btnUpdateItemRowVisable"); } }

        public double Font_Size { get => this.b_font_Size; set { this.b_font_Size = value; OnPropertyChanged("Font_Size"); } }
        public double HeaderTabletSize { get => this._headerTabletSize; set { this._headerTabletSize = value; OnPropertyChanged("HeaderTabletSize"); } }
        public double DetailTabletSize { get => this._detailTabletSize; set { this._detailTabletSize = value; OnPropertyChanged("DetailTabletSize"); } }
        public double LblStyleSize { get => this._lblStyleSize; set { this._lblStyleSize = value; OnPropertyChanged("LblStyleSize"); } }
        public VisMatUnits lstItemUnitsPOSData
        {
            get => _lstItemUnitsPOSData;
            set
            {
                if (_lstItemUnitsPOSData != value)
                    SetProperty(ref _lstItemUnitsPOSData, value);
            }
        }

        public bool VisItemsP1 { get => this._visItemsP1; set { this._visItemsP1 = value; OnPropertyChanged("VisItemsP1"); } }
        public bool VisItemsP2 { get => this._visItemsP2; set { this._visItemsP2 = value; OnPropertyChanged("VisItemsP2"); } }

        public double ItemRowDisData { get => this._itemRowDisData; set { this._itemRowDisData = value; OnPropertyChanged("ItemRowDisData"); } }
        public double DisScore { get => this._disScore; set { this._disScore = value; OnPropertyChanged("DisScore"); } }
        public double ItemsRowDis { get => this._itemsRowDis; set { this._itemsRowDis = value; OnPropertyChanged("ItemsRowDis"); } }
        public double ItemsRowDisTot { get => this._itemsRowDisTot; set { this._itemsRowDisTot = value; OnPropertyChanged("ItemsRowDisTot"); } }
        public string MyInvoiceDisData { get => this._myInvoiceDisData; set { this._myInvoiceDisData = value; OnPropertyChanged("MyInvoiceDisData"); } }
        public double PrzScore { get => this._przScore; set { this._przScore = value; OnPropertyChanged("PrzScore"); } }
        public string InvNote { get => this._invNote; set { this._invNote = value; OnPropertyChanged("InvNote"); } }
        public double PrzScoreMin { get => this._przScoreMin; set { this._przScoreMin = value; OnPropertyChanged("PrzScoreMin"); } }
        public double PrzScoreMax { get => this._przScoreMax; set { this._przScoreMax = value; OnPropertyChanged("PrzScoreMax"); } }

        /// <summary>
        /// The invoice lookup that the add-item and payment commands need: they do nothing unless
        /// it is set and its Id is positive.
        /// </summary>
        public VisLookup InvoiceListSelected
        {
            get => _invoiceListSelected;
            set
            {
                if (_invoiceListSelected != value)
                    SetProperty(ref _invoiceListSelected, value);
            }
        }

        #endregion

        #region Private Varibale
        string lang = "en";
        /// <summary>
        /// The invoice property id read from preferences. It selects invProp and is passed to
        /// invoice numbering.
        /// </summary>
        protected int GetPropId { get; set; }
        #endregion

        #region Commands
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
        #endregion

        /// <summary>
        /// Copies the picked catalogue item into the entry form. There is no null guard, so invProp
        /// must already be set by OnNewInvoiceCommandClicked or the Opt2 read throws.
        /// </summary>
        public void OnItemListSelectedCommandClicked(VisMobileItem _item)
        {
            lstItemsPOSData = _item;
            ItemUnitData = _item.UnitNameEnglish;
            // With Opt2 at 0 or below, ItemPrzData keeps whatever value it had before, and only
            // the unit name and tax change.
            if (invProp.Opt2 > 0)
            {
                // Opt2 maps each code to a price tier. For example, 1 takes Price4, 5 takes Price1
                // and 11 takes Price9, while 9, 10, 12 and any code above 12 take the base Price.
                switch (invProp.Opt2)
                {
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


            // The tax rate is copied whatever Opt2 is.
            ItemTaxData = _item.Tax;
        }
        /// <summary>
        /// Public entry point that forwards to the save command's handler.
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
        /// Returns from any panel to the rows grid.
        /// </summary>
        private void OnCommandCloseCommandClicked()
        {
            ShowInvoicePart(1);
        }
        /// <summary>
        /// Turns HowBillProp into exactly one checked payment flag. Values above 3 leave the flags
        /// as they were, and 0 or below select cash.
        /// </summary>
        private void SetHowBill()
        {
            if (this.HowBillProp > 0)
            {
                if (this.HowBillProp == 1)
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
        /// Starts a fresh invoice: it leaves edit mode, resets the payment choice, clears the rows
        /// and totals, picks invProp, fetches the next number and shows the grid.
        /// </summary>
        public async void OnNewInvoiceCommandClicked()
        {
            try
            {
                this.GetEdit = false;
                SetHowBill();
                // Clearing the rows recomputes the totals at zero before SetSummaryInvoice formats
                // them.
                ClearUserItemListRow();
                SetSummaryInvoice();

                // The shared property list is loaded only once. invProp is therefore assigned only
                // on the call that finds the list empty; later calls keep the invProp already
                // held.
                if (clsCommon.InvoicePropertyList.Count == 0)
                {
                    clsCommon.InvoicePropertyList = await appService.LoadAllInvoiceProperty();
                    // The record whose ZPRID equals GetPropId, or null when none matches.
                    this.invProp = clsCommon.InvoicePropertyList.Where(p => p.ZPRID == GetPropId).FirstOrDefault();
                }

                // With no matching property record, PayNumber keeps its old value.
                // SetInvoiceNewNumber later fills in "1" only if it is empty.
                if (invProp != null)
                {
                    PayNumber = await appService.NextInvoiceNumber(invProp.Book, this.GetTp, this.GetPropId, "1");
                }
                ShowInvoicePart(1);

                // When the shared current customer is null, a placeholder with Aid 0 is shown;
                // otherwise the current selection stays.
                if (clsCommon.CurrentCustomerInfo == null)
                {
                    CustomerListSelected = new VisAccounts() { Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = "" };
                }
                // Clearing the invoice lookup blocks the add-item and payment commands until a new
                // one is chosen.
                InvoiceListSelected = null;

            }
            catch (Exception erro)
            {
                var fixError = erro.Message
                                               .Replace("203.0.113.10,1803", "Server 3")
                                               .Replace("DB_USER_PLACEHOLDER", "User")
                                               .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                await Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }

        }
        /// <summary>
        /// Lowers the selected row's quantity by one and refreshes the labels.
        /// </summary>
        private void OnDelQtyRowCommandClicked()
        {
            if (GetEdit)
                return;

            if (MyItemSelected == null)
                return;

            // A row at 1 or less is left alone, so this never goes to zero from 1; a row at 1.5
            // would drop to 0.5. Rows are removed with the delete command instead.
            if (MyItemSelected.GetQuant <= 1)
                return;

            // Price and discount are passed back unchanged, so only the quantity changes.
            UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant - 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
            SetSummaryInvoice();
        }
        /// <summary>
        /// Raises the selected row's quantity by one. There is no upper bound here.
        /// </summary>
        private void OnAddQtyRowCommandClicked()
        {
            if (GetEdit)
                return;

            if (MyItemSelected == null)
                return;

            UpdateItemListRow(MyItemSelected, MyItemSelected.GetQuant + 1, MyItemSelected.GetPrice, MyItemSelected.GetDis);
            SetSummaryInvoice();
        }

        private void OnEditRowCommandClicked()
        {

        }
        /// <summary>
        /// Prepares the payment panel: a new token, rounded totals, the current date and time, and
        /// the QR payload built from them.
        /// </summary>
        private void OnPaymentCommandClicked()
        {
            if (InvoiceListSelected == null)
                return;

            if (InvoiceListSelected.Id <= 0)
                return;

            try
            {
                // A new eight-character token is drawn on every press of the payment command.
                this.PayToken = GetRandomAlphanumericString(8);

                // Rounded to two places before the QR is built, so the encoded totals match the
                // labels. For example, 20.704 becomes 20.7, which "n2" formats as "20.70".
                ItemsSummary = Math.Round(ItemsSummary, 2);
                ItemsTax = Math.Round(ItemsTax, 2);

                this.PayDate = DateTime.Now;
                PayTime = DateTime.Now.ToString("HH:mm");

                // The date goes in as the culture-dependent DateTime.ToString text. QrCodeCredtor
                // turns it into the ISO-style form before encoding.
                QrCodeCredtor(PayDate.ToString(), ItemsSummary.ToString("n2"), ItemsTax.ToString("n2"));


                // Panel 3 also sets the invoice number to "1" if it is still empty.
                ShowInvoicePart(3);
            }
            catch (Exception erro)
            {
                var fixError = erro.Message
                                     .Replace("203.0.113.10,1803", "Server 3")
                                     .Replace("DB_USER_PLACEHOLDER", "User")
                                     .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }
        /// <summary>
        /// Path.GetRandomFileName gives an 8.3 random name. With the dot removed, 11 characters
        /// remain, and the first eight are taken and uppercased.
        /// </summary>
        private string GetRandomAlphanumericString(int length)
        {
            return Path.GetRandomFileName().Replace(".", "").Substring(0, 8).ToUpper();
        }
        /// <summary>
        /// Reformats the date through GetDateString, builds the Base64 payload and publishes it
        /// through QrBarcode for the bound QR view.
        /// </summary>
        void QrCodeCredtor(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string strBarcode = "";
            strBarcode = GetQRCodeString(GetDateString(QrDate), QrNetTotal, QrTaxTotal);
            QrBarcode = strBarcode;
            QrBarcode = strBarcode; ;
        }

        /// <summary>
        /// Opens the item list panel under the same guards as the add-item form: an invoice is
        /// selected with a positive Id and edit mode is off.
        /// </summary>
        private void OnAddItem2CommandClicked()
        {
            if (InvoiceListSelected == null)
                return;

            if (InvoiceListSelected.Id <= 0)
                return;

            if (GetEdit)
                return;

            ShowInvoicePart(5);
        }
        /// <summary>
        /// Removes the selected row, renumbers the rest, and then updates the labels.
        /// </summary>
        private void OnDeleteRowCommandClicked()
        {
            if (GetEdit)
                return;

            if (MyItemSelected == null)
                return;

            DelUserItemListRow(MyItemSelected);
            SetSummaryInvoice();
        }
        /// <summary>
        /// Resets the entry form to its defaults and shows it. OnAddItemRowCommandClicked also
        /// calls it after each add, so the form stays open for the next item.
        /// </summary>
        private async void OnAddItemClicked()
        {
            try
            {
                // No invoice selected, or an Id of 0 or below, means items cannot be added yet.
                if (InvoiceListSelected == null)
                    return;

                if (InvoiceListSelected.Id <= 0)
                    return;

                if (GetEdit)
                    return;

                List<VisMobileItem> itemTempFull = clsCommon.ItemList;


                // Quantity 1, with price, discount, price score and note all cleared. A price
                // score of 0 turns off the price override in OnAddItemRowCommandClicked.
                ItemQtyData = 1;
                ItemPrzData = 0;
                ItemRowDisData = 0;
                DisScore = 0;
                PrzScoreMin = 0;
                PrzScoreMax = 0;
                PrzScore = 0;
                InvNote = "";


                // Unlocks the code, item and unit pickers and shows the Add button rather than
                // Update. Both spellings of the button flags are set.
                ItemCodeEnabled = true;
                lstItemsPOSEnabled = true;
                ItemUnitEnabled = true;
                btnAddItemRowVisible = true;
                btnUpdateItemRowVisible = false;

                clsCommon.ItemList = itemTempFull;

                btnAddItemRowVisable = true;
                btnUpdateItemRowVisable = false;

                // P1 and P2 are kept opposite; the form starts on P1.
                VisItemsP1 = true;
                VisItemsP2 = !VisItemsP1;

                ShowInvoicePart(2);
            }
            catch (Exception erro)
            {
                var fixError = erro.Message
                                               .Replace("203.0.113.10,1803", "Server 3")
                                               .Replace("DB_USER_PLACEHOLDER", "User")
                                               .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                await Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }

        /// <summary>
        /// Parts: 1 grid, 2 item entry form, 3 payment (also sets a missing number), 4 print area, 5
        /// item list. Any other value shows the grid.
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
        /// Sets the invoice number to "1" on the payment screen only when no number was fetched by
        /// OnNewInvoiceCommandClicked.
        /// </summary>
        private async void SetInvoiceNewNumber()
        {
            if (string.IsNullOrEmpty(PayNumber))
                PayNumber = "1";
        }
        /// <summary>
        /// Adds the item picked in the form as a new row, or bumps an existing row when merging is
        /// enabled. Errors show an alert.
        /// </summary>
        private async void OnAddItemRowCommandClicked()
        {
            bool isIn = false;
            try
            {
                // Both an item and a unit must be chosen before anything is added.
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

                // A quantity of zero or less is treated as 1.
                if (ItemQtyData <= 0)
                {
                    ItemQtyData = 1;
                }

                VisMobileItem itemP = lstItemsPOSData;
                VisMatUnits glbItemUnitsPOSData = lstItemUnitsPOSData;
                VisMobileItem currItem = new VisMobileItem();

                // The row is built from the shared catalogue entry with the same Id. If the
                // catalogue is loaded but lacks that Id, currItem becomes null, the next use
                // throws, and the catch shows an alert.
                if (clsCommon.ItemList != null)
                    currItem = clsCommon.ItemList
                                        .Where(x => x.Id == itemP.Id)
                                        .FirstOrDefault();

                // Tests the value-2 bit of SettingsOptions. For example, 6 & 2 = 2 turns merging
                // on, while 5 & 2 = 0 leaves every add as a new row.
                if (Convert.ToBoolean((SettingsOptions & Convert.ToInt64(Math.Pow(2, 1)))))
                {
                    if (UserGridList != null)
                    {
                        for (int i = 0; i < UserGridList.Count; i++)
                        {
                            // A row matches only when both the item Id and the chosen unit's Uid
                            // match, so the same item in another unit becomes its own row.
                            if ((UserGridList[i].GetMID == currItem.Id) && (UserGridList[i].GetUnit == glbItemUnitsPOSData.Uid))
                            {
                                MyItemSelected = UserGridList[i];
                                isIn = true;
                                break;
                            }
                        }
                    }
                }

                if (isIn)
                {
                    // A merge adds exactly one unit whatever quantity was entered. For example,
                    // entering 3 for an item already at 2 gives 3, not 5.
                    UpdateItemListRow(MyItemSelected
                                       , MyItemSelected.GetQuant + 1
                                       , MyItemSelected.GetPrice
                                       , MyItemSelected.GetDis);
                    SetSummaryInvoice();
                    // Resets the pickers to a placeholder item with Id 0 and an empty unit object,
                    // so the next add starts from a clear choice.
                    lstItemsPOSData = new VisMobileItem() { Id = 0, NameEnglish = "Not selected", NameOther = "غير محدد" };
                    lstItemUnitsPOSData = new VisMatUnits();
                }
                else
                {


                    var _itemName = currItem.NameEnglish;
                    var _itemUnit = currItem.UnitNameEnglish;
                    var _itemQty = clsDbase.ToDouble(ItemQtyData);
                    // The price score replaces the unit price when it is positive and no more than
                    // three times that price. For example, with a price of 10, a score of 25 is
                    // used because 30 ≥ 25, while a score of 40 keeps 10.
                    var _itemPrz = clsDbase.ToDouble(ItemPrzData);
                    //price score
                    if (PrzScore > 0 && (_itemPrz * 3) >= PrzScore)
                        _itemPrz = PrzScore;
                    var _itemTax = clsDbase.ToDouble(ItemTaxData);
                    var _conv = clsDbase.ToDouble(ConversionData);
                    var UnitId = UnitIdData;
                    var _unitName = ItemUnitData;
                    // The form's discount percent becomes the row discount.
                    double dis = clsDbase.ToDouble(DisScore);
                    var mBalance = currItem.GetMatBalance;
                    // The form path passes the unit fields filled by the UI (ConversionData,
                    // UnitIdData, ItemUnitData) rather than values taken from the catalogue entry.
                    AddItemToGrid(currItem
                                    , _itemQty
                                    , _itemPrz
                                    , _itemTax
                                , currItem.Image
                                , currItem.PriceIncludeTax, _conv, UnitId, _unitName, dis, mBalance, InvNote);

                    // A missing IToast service is skipped through the null-conditional call.
                    Xamarin.Forms.DependencyService.Get<IToast>()?.MakeToast(lang == "ar" ? "تمت اضافة الصنف" : "Add item done");


                    // Resets the form for the next item before the pickers are cleared below.
                    OnAddItemClicked();
                    lstItemsPOSData = new VisMobileItem() { Id = 0, NameEnglish = "Not selected", NameOther = "غير محدد" };
                    lstItemUnitsPOSData = new VisMatUnits();

                }
            }
            catch (Exception erro)
            {
                var fixError = erro.Message
                                   .Replace("203.0.113.10,1803", "Server 3")
                                   .Replace("DB_USER_PLACEHOLDER", "User")
                                   .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                await Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }

        /// <summary>
        /// Adds one row with its total taken as qty × prz, before discount and tax, and then
        /// refreshes the labels. AddUserItemListRow has already recomputed the totals.
        /// </summary>
        private void AddItemToGrid(VisMobileItem item, double qty, double prz, double tax
            , string image, bool pwTax, double _conv, int UnitId, string _unitName, double dis, double mBalance, string iNote
            )
        {
            try
            {
                // Each row gets a new Guid here. AddUserItemListRow also gives the row its own
                // LnGuid.
                AddUserItemListRow(Guid.NewGuid(), item, qty, prz, qty * prz, tax, image
                                    , pwTax, _conv, UnitId, _unitName, dis, mBalance, iNote
                                    );
                SetSummaryInvoice();
            }
            catch (Exception erro)
            {
                var fixError = erro.Message
                                               .Replace("203.0.113.10,1803", "Server 3")
                                               .Replace("DB_USER_PLACEHOLDER", "User")
                                               .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }
        /// <summary>
        /// Formats the current totals into the four labels without recomputing them. Callers run
        /// UpdateItemsSummary first, directly or through the row methods.
        /// </summary>
        public void SetSummaryInvoice()
        {
            try
            {
                // Each label's prefix follows lang, and numbers use "n2". For example, an
                // ItemsSummary of 1234.5 shows as " Net: 1,234.50" under an English culture.
                MyInvoiceTotalData = (lang == "ar" ? " صافي: " : " Net: ") + ItemsSummary.ToString("n2");
                MyInvoiceTaxData = (lang == "ar" ? " ضريبة:" : "Tax: ") + ItemsTax.ToString("n2");
                MyInvoiceDisData = (lang == "ar" ? " خصم:" : "Dis: ") + ItemsRowDis.ToString("n2"); ;
                MyInvoiceCountData = (lang == "ar" ? " عدد:" : "Cnt: ") + ItemsCount.ToString();
            }
            catch (Exception erro)
            {
                Application.Current.MainPage.DisplayAlert("Error", erro.Message, "Ok");
            }
        }
        /// <summary>
        /// Finds the row with this item Id and the form's UnitIdData, stores it in MyItemSelected
        /// and returns true. UserGridList must be non-null; the caller checks this.
        /// </summary>
        private bool CheckIfExist(int Id)
        {
            bool ret = false;
            for (int i = 0; i < UserGridList.Count; i++)
            {
                if (UserGridList[i].GetMID == Id && UserGridList[i].GetUnit == UnitIdData)
                {
                    MyItemSelected = UserGridList[i];
                    ret = true;
                    break;
                }
            }
            return ret;
        }



        /// <summary>
        /// Adds every checked item in the image list, one unit each, and returns to the grid. If
        /// nothing was checked, it adds the single item selected in the list instead.
        /// </summary>
        public void OnAddItemListViewClicked()
        {
            IsMultiSelected = false;
            // There is no try block here, so a null ItemListImage or clsCommon.ItemUnitsList
            // throws to the caller.
            for (int i = 0; i < ItemListImage.Count; i++)
            {
                if (ItemListImage[i].IsChecked)
                {
                    // Each item's UID picks its unit. When no unit matches, the conversion, unit
                    // id and unit name left over from the previous item or call are used.
                    VisMatUnits rowUnit = clsCommon.ItemUnitsList
                                                   .Where(u => u.Uid == ItemListImage[i].UID)
                                                   .FirstOrDefault();
                    if (rowUnit != null)
                    {
                        ConversionData = rowUnit.Cu;
                        UnitIdData = rowUnit.Uid;
                        ItemUnitData = rowUnit.uANa;
                    }
                    // Unchecked right after it is added, so a second run does not add it again.
                    AddItemToGrid(ItemListImage[i]);
                    ItemListImage[i].IsChecked = false;
                    IsMultiSelected = true;
                }
            }
            // Going back to the grid happens only after a multi-add; the single-item path below
            // stays on the list panel.
            if (IsMultiSelected)
            {
                ShowInvoicePart(1);
                return;
            }
            if (lstItemsListPOSData == null)
                return;

            VisMobileItem _item = lstItemsListPOSData;
            // Same unit lookup as above, here for the single selected item.
            VisMatUnits vu = clsCommon.ItemUnitsList
                                           .Where(u => u.Uid == _item.UID)
                                           .FirstOrDefault();
            if (vu != null)
            {
                ConversionData = vu.Cu;
                UnitIdData = vu.Uid;
                ItemUnitData = vu.uANa;
            }

            AddItemToGrid(_item);
        }

        /// <summary>
        /// Adds one unit of a catalogue item at its list price and sale discount. With merging on,
        /// it increments the row with the same item Id and unit, as the form path above does.
        /// </summary>
        private void AddItemToGrid(VisMobileItem _item)
        {
            bool isIn = false;
            if (Convert.ToBoolean((SettingsOptions & Convert.ToInt64(Math.Pow(2, 1)))))
            {
                if (UserGridList != null)
                {
                    isIn = CheckIfExist(_item.Id);
                }
            }

            if (isIn)
            {
                UpdateItemListRow(MyItemSelected
                                   , MyItemSelected.GetQuant + 1
                                   , MyItemSelected.GetPrice
                                   , MyItemSelected.GetDis);
                SetSummaryInvoice();
            }
            else
            {
                AddItemToGrid(_item
                              , 1
                              , _item.Price
                              , _item.Tax
                          , _item.Image
                          , _item.PriceIncludeTax, ConversionData, UnitIdData, ItemUnitData
                          , _item.GetSaleDis, _item.GetMatBalance, InvNote);
                Xamarin.Forms.DependencyService.Get<IToast>()?.MakeToast(lang == "ar" ? "تمت اضافة الصنف" : "Add item done");
            }
        }

        public async Task<bool> SaveInvoiceData(VisInvoiceInfo inv)
        {
            try
            {
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the item entry panel with quantity "1" and an empty price. It also hides the touch
        /// item list, which ShowInvoicePart(2) would leave as it was.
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
        /// Builds one line of net, tax and count, with labels chosen by IsArab and runs of spaces
        /// between the parts. Any exception gives an empty string.
        /// </summary>
        public string GetSummery()
        {
            try
            {
                string str_invNet = this.IsArab ? " صافي: " : " Net: ";
                string str_invNet2 = ItemsSummary.ToString("n2");
                string invNet = str_invNet + str_invNet2;

                string str_invTax = this.IsArab ? " ضريبة:" : "Tax: ";
                // Tax uses the default number format here, unlike the "n2" net figure, so 2.7
                // prints as "2.7".
                string str_invTax2 = ItemsTax.ToString();
                string strinvTax = str_invTax + str_invTax2;

                string str_invAmp = this.IsArab ? " عدد:" : "Cnt: ";
                string str_invAmp2 = ItemsCount.ToString();
                string invAmp = str_invAmp + str_invAmp2;
                return invNet + "          " + strinvTax + "     " + invAmp;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Recomputes every total from the rows. Per row, gross = quantity × price × conversion,
        /// the row discount percent comes off that, and tax is added or extracted depending on
        /// PriceIncludeTax. The invoice-level ItemsDiscount is subtracted at the end.
        /// </summary>
        public void UpdateItemsSummary()
        {
            try
            {
                double tTotal = 0;
                double nTot = 0;
                double nTax = 0;
                double nTDis = 0;
                int nCount = 0;
                // Invoice-level discount amount, subtracted as is from the net.
                double iDis = ItemsDiscount;
                double rTot = 0;
                double nTotUnTax = 0;
                double rDis = 0;
                double dTot = 0;

                // Reset before the loop because it is summed across the rows.
                this.invTotal = 0;
                // With no list, the net and tax become 0, while InvQtyCount and ItemsRowDis keep
                // their old values.
                if (UserGridList == null)
                {
                    this.ItemsSummary = tTotal + nTot;
                    this.ItemsTax = nTax;
                }
                else
                {
                    for (int i = 0; i < UserGridList.Count; i++)
                    {
                        // Conversion scales the unit price. For example, 2 of a unit with Cu 12 at
                        // price 5 give 2 × 5 × 12 = 120.
                        nTot = UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);
                        if (UserGridList[i].GetDis > 0)
                        {
                            // Accumulates each row's discount amount. For example, 10% of 20 adds
                            // 2.
                            dTot += (nTot * UserGridList[i].GetDis) / 100;
                        }

                        // This recomputes the same discount as dTot by another route: (5 × 10 × 12
                        // / 100) × 2 = 12, so rTot equals nTot less the row discount.
                        rDis = (UserGridList[i].GetDis * (UserGridList[i].GetPrice * UserGridList[i].GetCu)) / 100;
                        rDis = (rDis * UserGridList[i].GetQuant);
                        rTot = nTot - rDis;


                        this.invTotal += UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);
                        // Tax-inclusive example: qty 2, price 10, Cu 1, 10% off and 15% tax. Gross
                        // is 20 and rTot is 18; the tax inside 18 is 18 − 18 / 1.15 ≈ 2.348.
                        // tTotal gains 20 − 2.348 = 17.652, and the net comes out at 17.652 +
                        // 2.348 − 2 = 18.
                        if (PriceIncludeTax)
                        {
                            var gTot = (UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu));
                            // Extracts the tax contained in the discounted amount, using rate /
                            // 100 as the fraction.
                            var tTotUnTax = rTot - (rTot / (1 + (UserGridList[i].GetTaxRate / 100)));
                            var rTotUnTax = gTot - tTotUnTax;

                            tTotal += rTotUnTax;
                            nTax += rTot - (rTot / (1 + (UserGridList[i].GetTaxRate / 100)));
                        }
                        else
                        {
                            // Tax-exclusive example with the same row: tTotal gains 20 and the tax
                            // is 18 × 15 / 100 = 2.7, so the net is 20 + 2.7 − 0 − 2 = 20.7.
                            tTotal += UserGridList[i].GetQuant * (UserGridList[i].GetPrice * UserGridList[i].GetCu);
                            nTax += rTot * UserGridList[i].GetTaxRate / 100;
                        }

                        // Cast per row, so fractional quantities are truncated: 1.5 counts as 1.
                        nCount += (int)UserGridList[i].GetQuant;
                    }
                    this.GetMyTotal = tTotal;
                    // Same value as ItemsSummary below, stored for callers that read the fields
                    // rather than the bound properties.
                    this.GetMyNet = tTotal - (iDis + dTot) + nTax;
                    this.GetMyTax = nTax;
                    this.GetMyDis = dTot;


                    // Net = total before tax + tax − invoice discount − summed row discounts.
                    this.ItemsSummary = tTotal + nTax - iDis - dTot;
                    this.ItemsTax = nTax;

                    this.InvQtyCount = nCount;
                    ItemsRowDis = dTot;
                }
            }
            catch (Exception erro)
            {
                var fixError = erro.Message
                                   .Replace("203.0.113.10,1803", "Server 3")
                                   .Replace("DB_USER_PLACEHOLDER", "User")
                                   .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }

        /// <summary>
        /// Appends one row built from the shared catalogue entry with item0's Id and the given
        /// quantities, then updates the row count and the totals.
        /// </summary>
        public void AddUserItemListRow(Guid id, VisMobileItem item0, double qty, double price, double total, double tax,
             string image, bool pwTax, double _conv, int UnitId, string _unitName, double dis, double mBalance, string iNote
            )
        {
            try
            {
                // Starts as an empty item, so it is used only when the catalogue is null. A loaded
                // catalogue without the Id gives null, and the next read throws into the catch.
                VisMobileItem item = new VisMobileItem();
                if (clsCommon.ItemList != null)
                    item = clsCommon.ItemList
                                    .Where(x => x.Id == item0.Id)
                                    .FirstOrDefault();

                // Row tax amount after the discount. For example, qty 2 × price 10 = 20, less 10%
                // = 18, at 15% = 2.7.
                double _tax = qty * price;
                _tax = _tax - ((_tax * dis) / 100);
                _tax = (_tax * tax) / 100;
                // The collection is created lazily on the first row.
                if (UserGridList == null)
                {
                    UserGridList = new ObservableCollection<VisMatMoves>();
                }
                // GetOrd takes the row count before this row is added. GetUnit is stored from
                // UnitIdData, which CheckIfExist later matches, while GetUID comes from the UnitId
                // argument. GetWID reads invProp, so a null invProp throws into the catch.
                UserGridList.Add(new VisMatMoves()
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
                    GetDisPcent = 0,
                    GetClassTax = item.TaxKind,
                    GetDis = dis,
                    GetRate = dis,
                    GetMatClass = item.MatClass,
                    GetTaxTotal = _tax,
                    RowProfit = 0,
                    GetMatBalance = mBalance,
                    GetNote = iNote,
                    LnGuid = Guid.NewGuid().ToString(),
                });


                // ItemsCount counts rows; InvQtyCount, set in UpdateItemsSummary, counts
                // quantities.
                ItemsCount = UserGridList.Count;

                UpdateItemsSummary();
            }
            catch (Exception erro)
            {
                var fixError = erro.Message
                                   .Replace("203.0.113.10,1803", "Server 3")
                                   .Replace("DB_USER_PLACEHOLDER", "User")
                                   .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }
        /// <summary>
        /// Changes a row in place, repaints the grid and recomputes the totals. Callers still call
        /// SetSummaryInvoice to refresh the labels.
        /// </summary>
        public void UpdateItemListRow(VisMatMoves item, double qty, double prz, double dis)
        {
            try
            {
                item.GetQuant = qty;
                item.GetPrice = prz;
                item.GetDis = dis;
                // The row's note is replaced by the form's current InvNote on every update,
                // including the plus and minus quantity commands.
                item.GetNote = this.InvNote;
                // Needed because the changes are made to an object already in the collection,
                // which by itself does not notify the grid.
                RefreshItemGridData();
                UpdateItemsSummary();
            }
            catch (Exception erro)
            {
                var fixError = erro.Message.Replace("203.0.113.10,1803", "Server 3")
                                           .Replace("DB_USER_PLACEHOLDER", "User")
                                           .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }
        /// <summary>
        /// Copies the rows out, clears the collection and adds the same objects back in the same
        /// order. This makes the ObservableCollection raise change events, so the bound list
        /// redraws rows whose fields changed in place.
        /// </summary>
        private void RefreshItemGridData()
        {
            try
            {
                var observableCollection = new System.Collections.ObjectModel.ObservableCollection<VisMatMoves>();
                for (var i = 0; i < this.UserGridList.Count; i++)
                {
                    observableCollection.Add(this.UserGridList[i]);
                }

                this.UserGridList.Clear();

                for (var i = 0; i < observableCollection.Count; i++)
                {
                    this.UserGridList.Add(observableCollection[i]);
                }
            }
            catch (Exception erro)
            {
                var fixError = erro.Message
                                   .Replace("203.0.113.10,1803", "Server 3")
                                   .Replace("DB_USER_PLACEHOLDER", "User")
                                   .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }
        private void RefreshItemCategoryData()
        {
            var observableCollection = new System.Collections.ObjectModel.ObservableCollection<VisMobileItemCategory>();
        }
        /// <summary>
        /// Removes the row, renumbers the remaining rows from 1 upward in list order, and
        /// recomputes the totals. A null list throws into the catch.
        /// </summary>
        public void DelUserItemListRow(VisMatMoves item)
        {
            try
            {
                UserGridList.Remove(item);
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    UserGridList[i].GetOrd = i + 1;
                }
                ItemsCount = UserGridList.Count;
                UpdateItemsSummary();
            }
            catch (Exception erro)
            {
                var fixError = erro.Message
                                  .Replace("203.0.113.10,1803", "Server 3")
                                  .Replace("DB_USER_PLACEHOLDER", "User")
                                  .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
            }
        }
        /// <summary>
        /// Empties the rows and recomputes the totals, which become 0. With no list yet, only the
        /// recompute runs and ItemsCount is left as it was.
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
            catch (Exception erro)
            {
                Application.Current.MainPage.DisplayAlert("Error", erro.Message, "Ok");
            }
        }


        /// <summary>
        /// Builds plain-text receipt lines, each indented by ten spaces, with labels in English or
        /// Arabic according to IsArab. A non-numeric MyAmount or MyTax, or a row with a null name,
        /// lands in the catch and returns an empty string.
        /// </summary>
        public string Print_Invoice_Data(string CompanyName, string MyAddress, string VATNumber,
                                        string MyAmount, string MyTax, string MyNumber, DateTime MyDate
                                        , string MyTime, string _cust)
        {
            try
            {
                // The local lang shadows the field and comes from IsArab, not from the culture
                // field.
                string lang = IsArab ? "ar" : "en";
                List<string> itms = new List<string>();
                // The sub total is derived from the caller's strings. For example, "20.70" −
                // "2.70" gives 18.00.
                double subTotal = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string str_Left = "";

                int spaceSize = 25;

                string it = "";

                #region Item Detials

                // The rule width differs by language: 45 in English and 28 in Arabic. The items
                // header rule is six shorter.
                if (lang == "en")
                {
                    str_Left = str_Left.PadRight(10, ' ');
                    spaceSize = 45;
                }
                else
                {
                    str_Left = str_Left.PadRight(10, ' ');
                    spaceSize = 28;
                }
                #endregion
                it += Environment.NewLine;
                it += str_Left + (lang == "en" ? "Sale Invoice" : "فاتورة مبيع") + Environment.NewLine;
                if (!string.IsNullOrEmpty(CompanyName))
                    it += str_Left + CompanyName + Environment.NewLine;
                it += str_Left + (lang == "en" ? "Number: " : "الرقم: ") + MyNumber + Environment.NewLine;
                // The printed date is the current time; MyDate and MyTime are not used for it.
                it += str_Left + (lang == "en" ? "Date: " : "التاريخ: ")
                           + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + Environment.NewLine;
                if (!string.IsNullOrEmpty(VATNumber))
                    it += str_Left + (lang == "en" ? "VAT Number: " : "الرقم الضريبي: ") + VATNumber + Environment.NewLine;
                if (!string.IsNullOrEmpty(_cust))
                    it += str_Left + (lang == "en" ? "Customer: " : "العميل: ") + _cust + Environment.NewLine;


                it += str_Left + (lang == "en" ? "Items " : "الاصناف: ")
                                                          + "=".PadRight(spaceSize - 6, '=') + Environment.NewLine;


                #region Items Rows
                // Each row line is built from the row's own name, unit, quantity, price and
                // quantity × price, before discount.
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    string Item1 = UserGridList[i].ItemName.Length > 15 ? UserGridList[i].ItemName.PadLeft(15) : UserGridList[i].ItemName;
                    string Item2 = UserGridList[i].UnitName.Length > 5 ? UserGridList[i].UnitName.PadLeft(5) : UserGridList[i].UnitName;
                    string Item4 = UserGridList[i].GetQuant.ToString();
                    string Item5 = UserGridList[i].GetPrice.ToString("n1");
                    string Item6 = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n1").ToString();

                    // Left-aligned columns of widths 18, 6, 3, 6 and 7. Longer values push the
                    // following columns to the right.
                    itms.Add(string.Format("{0, -18} {1, -6} {2, -3} {3, -6} {4, -7}", Item1, Item2, Item4, Item5, Item6));
                }
                #endregion
                foreach (String col in itms)
                    it += str_Left + col + Environment.NewLine;

                it += str_Left + "=".PadRight(spaceSize, '=') + Environment.NewLine;


                #region Total Section

                // Tax and total are printed as the strings the caller passed in.
                it += str_Left + (lang == "en" ? "Sub Total: " : "الاجمالي: ") + subTotal.ToString("n2") + Environment.NewLine;
                it += str_Left + (lang == "en" ? "Tax: " : "الضريبة: ") + MyTax + Environment.NewLine;
                it += str_Left + (lang == "en" ? "Total: " : "الصافي: ") + MyAmount + Environment.NewLine;

                #endregion

                it += Environment.NewLine;
                it += Environment.NewLine;


                return it;
            }
            catch (Exception ex)
            {
                return "";
            }
        }


        /// <summary>
        /// English receipt body: two lines per row (the name, then quantity, price and total) and a
        /// dashed rule, followed by the sub total, tax, an optional discount, the total and the
        /// summed quantity.
        /// </summary>
        public string Invoice_Print_En_Text(string CompanyName, string MyAddress
                                             , string VATNumber, string MyAmount, string MyTax
                                             , string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {
            double sTot = 0;
            double itrTot = 0;
            try
            {
                // Sub total = amount − tax, from the caller's strings.
                sTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);

                // MyTime needs at least eight characters; a shorter string throws here and the
                // method returns an empty string after the alert.
                string time1 = MyTime.Substring(0, 8);

                string it = "";

                it += "\n";
                it += "Items\n";
                it += "==============================\n";
                #region Item Row
                StringBuilder sb = new StringBuilder();

                // The header pads to 15, 10 and 8 while the rows pad to 12, 14 and 10, so the
                // columns line up only roughly.
                string header = "Qty".PadRight(15) + "Prz".PadRight(10) + "Tot".PadRight(8);
                sb.AppendLine(header);
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    string _temp = UserGridList[i].GetItemName;
                    sb.AppendLine(_temp);

                    string strRTot = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n2") ;
                    string strRPrz = (UserGridList[i].GetPrice).ToString("n2");
                    string strRQty = (UserGridList[i].GetQuant).ToString("n2");
                    string _temp1 = strRQty.PadRight(12) + strRPrz.PadRight(14) + strRTot.PadRight(10);
                    sb.AppendLine(_temp1);

                    sb.AppendLine("------------------------------");
                    // Sums the raw quantities for the count line. For example, rows of 2 and 1.5
                    // print "Count =3.50".
                    itrTot += (UserGridList[i].GetQuant);
                }

                it += sb?.ToString();
                #endregion
                it += "Sub Total: (RS) " + sTot.ToString("n2") + Environment.NewLine;
                it += "Tax: (15%)  " + MyTax + Environment.NewLine;
                // The discount line is printed only when MyDis is positive.
                if (Convert.ToDouble(MyDis) > 0)
                    it += "Discount:   " + MyDis.ToString("n2") + Environment.NewLine;
                it += "Total: (RS) " + MyAmount + Environment.NewLine;
                it += "==============================\n";
                it += "Count =" + itrTot.ToString("n2") + "\n";
                return it;
            }
            catch (Exception erro)
            {
                string fixError = erro.Message
                                   .Replace("203.0.113.10,1803", "Server 3")
                                   .Replace("DB_USER_PLACEHOLDER", "User")
                                   .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
                return "";
            }
        }
        /// <summary>
        /// Arabic receipt body, with the row columns in reverse order: total, price, quantity. It
        /// has the same eight-character MyTime requirement as the English version.
        /// </summary>
        public string Invoice_Print_Ar_Text(string CompanyName, string MyAddress, string VATNumber, string MyAmount, string MyTax, string MyNumber, DateTime MyDate, string MyTime, double MyDis)
        {
            double sTot = 0;
            double itrTot = 0;
            try
            {
                // This value is overwritten below; the printed sub total is summed from the rows.
                sTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string time1 = MyTime.Substring(0, 8);

                string it = "";


                it += "\n";
                it += "الاصناف\n";
                it += "==============================\n";
                #region Item Row
                StringBuilder sb = new StringBuilder();

                string header = "كمية".PadLeft(2) + "سعر".PadLeft(10) + "مجموع".PadLeft(12);
                sb.AppendLine(header);
                // Rebuilt as Σ quantity × price over the rows, before discount. For example, rows
                // of 2 × 10 and 1 × 5 give 25.00.
                sTot = 0;
                for (int i = 0; i < UserGridList.Count; i++)
                {
                    string _temp = UserGridList[i].GetItemName;
                    sb.AppendLine(_temp);

                    string strRTot = (UserGridList[i].GetQuant * UserGridList[i].GetPrice).ToString("n2");
                    string strRPrz = (UserGridList[i].GetPrice).ToString("n2");
                    string strRQty = (UserGridList[i].GetQuant).ToString("n2");
                    string _temp1 = strRTot.PadLeft(2) + strRPrz.PadLeft(10) + strRQty.PadLeft(12);
                    sb.AppendLine(_temp1);

                    sb.AppendLine("------------------------------");
                    itrTot += (UserGridList[i].GetQuant);
                    sTot += UserGridList[i].GetQuant * UserGridList[i].GetPrice;
                }

                it += sb?.ToString();
                #endregion
                it += "مجموع جزئي: (ريال) " + sTot.ToString("n2") + Environment.NewLine;
                // The tax line is printed only when the tax parses to a positive number; the
                // English version always prints it.
                if (clsDbase.ToDouble(MyTax) > 0)
                    it += "الضريبة: (15%)  " + MyTax + Environment.NewLine;

                if (Convert.ToDouble(MyDis) > 0)
                    it += "الخصم:   " + MyDis.ToString("n2") + Environment.NewLine;
                it += "الاجمالي: (ريال) " + MyAmount + Environment.NewLine;
                it += "==============================\n";
                it += "العدد =" + itrTot.ToString("n2") + "\n";
                return it;
            }
            catch (Exception erro)
            {
                string fixError = erro.Message
                                   .Replace("203.0.113.10,1803", "Server 3")
                                   .Replace("DB_USER_PLACEHOLDER", "User")
                                   .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                erro = null;
                Application.Current.MainPage.DisplayAlert("Error", fixError, "Ok");
                return "";
            }
        }

        /// <summary>
        /// Wraps the barcode text, prefixed by its length as a single character, and msg in fixed
        /// printer control sequences built from control characters 27 and 29.
        /// </summary>
        private string GetBarcodeStr39(string barcode, string msg)
        {
            char SP = (char)27;
            char GS = (char)29;
            return SP + "a\x01" +
                 GS + "h" + 'P' +
                 GS + "w" + '\x03' +
                 GS + "f" + '\x00' +
                 GS + "H" + '\x02' +
                 GS + 'k' + 'E' + (char)barcode.Length + barcode + '\x00' +
                 GS + "d" + '\x03' + msg +
                 "\r\n" + GS + "@" + SP + "a\x00";
        }

        /// <summary>
        /// Encodes the text to UTF-8 bytes and reads them back through BytesToString.
        /// </summary>
        private string GetUTF8String(string data)
        {
            byte[] ioData = Encoding.UTF8.GetBytes(data);
            return BytesToString(ioData);

        }

        /// <summary>
        /// Returns a fixed five-byte control sequence as a string through BytesToString.
        /// </summary>
        private string SetArabicFont()
        {
            byte[] charsetData = new byte[] { 0x1B, 0x40, 0x1B, 0x74, 0x25 };
            return BytesToString(charsetData);
        }

        /// <summary>
        /// Reads the bytes through StreamReader with its default UTF-8 decoding and byte-order-mark
        /// detection.
        /// </summary>
        private string BytesToString(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                using (var streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// Builds the QR payload. It takes the company name and VAT number from preferences, strips
        /// thousands commas from the two totals, encodes five tag-length-value fields as hex and
        /// returns them as Base64.
        /// </summary>
        public string GetQRCodeString(string QrDate, string QrNetTotal, string QrTaxTotal)
        {
            string qrTxt = "";
            string ret_hexString = "";

            string qrTxtCompany = Preferences.Get("SLSCompanyName", "");
            string qrTxtVatNumber = Preferences.Get("SLSVATNumber", "");
            // "n2" formatting adds group separators, and these are removed so that "1,234.50" is
            // encoded as "1234.50".
            QrNetTotal = QrNetTotal.Replace(",", "");
            QrTaxTotal = QrTaxTotal.Replace(",", "");

            // The ISO-style timestamp from GetDateString is computed but not used in the payload;
            // QrDate goes into tag 3 as its caller formatted it.
            var qrTxtDateTime = GetDateString(QrDate);

            qrTxt = qrTxtCompany + " " + Environment.NewLine;
            qrTxt += qrTxtVatNumber + " " + Environment.NewLine;
            qrTxt += QrDate + " " + Environment.NewLine;
            qrTxt += QrNetTotal + " " + Environment.NewLine;
            qrTxt += QrTaxTotal + " " + Environment.NewLine;

            // Fields are encoded in fixed order, tags 1 to 5: company, VAT number, date, total,
            // tax.
            string hexString = GetHexData(qrTxtCompany, qrTxtVatNumber, QrDate, QrNetTotal, QrTaxTotal);
            ret_hexString = convertHexToBase64String(hexString);
            return ret_hexString;
        }
        /// <summary>
        /// Turns a parseable date string into "yyyy-MM-ddTHH:mm:ssz". A value with no time part
        /// takes the current clock time; an unparseable value falls back to the current moment.
        /// </summary>
        public String GetDateString(String invDate)
        {
            string yyyy = "";
            string MM = "";
            string dd = "";

            string HH = "";
            string mm = "";
            string ss = "";
            try
            {
                yyyy = Convert.ToDateTime(invDate).ToString("yyyy");
                MM = Convert.ToDateTime(invDate).ToString("MM");
                dd = Convert.ToDateTime(invDate).ToString("dd");
                // A time of exactly midnight is treated as "no time given", so the current hour,
                // minute and second are used.
                if (Convert.ToDateTime(invDate).TimeOfDay.TotalSeconds == 0)
                {
                    HH = DateTime.Now.ToString("HH");
                    mm = DateTime.Now.ToString("mm");
                    ss = DateTime.Now.ToString("ss");
                }
                else
                {
                    HH = Convert.ToDateTime(invDate).ToString("HH");
                    mm = Convert.ToDateTime(invDate).ToString("mm");
                    ss = Convert.ToDateTime(invDate).ToString("ss");
                }
                // For example, an input at 14:05:09 gives a string ending in "T14:05:09z".
                return yyyy + "-" + MM + "-" + dd + "T" + HH + ":" + mm + ":" + ss + "z";
            }
            catch (Exception erro)
            {
                // Fallback built from integer parts with no zero padding, so a time of 9:07:02
                // appears as "9:7:2".
                return (DateTime.Now.Year).ToString() + "-" + (DateTime.Now.Month).ToString() + "-" + (DateTime.Now.Day).ToString() + "T" + (DateTime.Now.Hour).ToString() + ":" + (DateTime.Now.Minute).ToString() + ":" + (DateTime.Now.Second).ToString() + "z";
            }
        }
        /// <summary>
        /// Joins the five TLV hex segments. If any argument is null, the catch returns the segments
        /// built so far.
        /// </summary>
        private String GetHexData(String qrTxtCompany, string qrTxtVatNumber, string qrDate, string qrTotal, string qrTaxTot)
        {
            string hexRet = "";
            try
            {
                qrTotal = qrTotal.Replace(",", "");
                qrTaxTot = qrTaxTot.Replace(",", "");
                hexRet = GetHexValue(1, qrTxtCompany.Length, qrTxtCompany);
                hexRet += GetHexValue(2, qrTxtVatNumber.Length, qrTxtVatNumber);
                hexRet += GetHexValue(3, qrDate.Length, qrDate);
                hexRet += GetHexValue(4, qrTotal.Length, qrTotal);
                hexRet += GetHexValue(5, qrTaxTot.Length, qrTaxTot);
                return hexRet;
            }
            catch (Exception ex)
            {
                return hexRet;
            }
        }
        /// <summary>
        /// Produces one TLV segment as hex: a two-digit tag, the length and the data. For example,
        /// tag 4 with "20.70" gives "04" + "05" + "32302E3730".
        /// </summary>
        private string GetHexValue(int t, int l, string data)
        {
            String tt = "";
            String ll = "";
            String dd = "";
            tt = t.ToString("X");
            // Single-digit hex values are padded to two digits; this holds for tags and lengths
            // under 16.
            if (tt.Length < 2)
                tt = "0" + tt;
            // The length is the character count in hex, so 20 characters give "14". Lengths above
            // 255 give three digits.
            ll = data.Length.ToString("X");
            if (ll.Length < 2)
                ll = "0" + ll;
            // Each character becomes its UTF-16 code as at least two hex digits. Characters above
            // 0xFF produce more digits.
            dd = string.Join("", data.Select(c => string.Format("{0:X2}", Convert.ToInt32(c))));
            // Tag 1 (company name) is encoded from UTF-8 bytes instead, with the byte count as its
            // length, so non-ASCII names get their true byte length.
            if (t == 1)
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
                dd = Byte2String(bytes);
                ll = bytes.Length.ToString("X");
                if (ll.Length < 2)
                    ll = "0" + ll;
            }
            dd = tt + ll + dd;
            return dd;
        }
        /// <summary>
        /// Uppercase two-digit hex for each byte, in order.
        /// </summary>
        private string Byte2String(byte[] bytes)
        {
            string s = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
                s += bytes[i].ToString("X2");
            return s;
        }
        /// <summary>
        /// Parses the hex string two digits at a time into bytes and Base64-encodes them. A pair
        /// that fails to parse leaves a zero byte, and an odd trailing digit is dropped.
        /// </summary>
        private string convertHexToBase64String(string hexString)
        {
            hexString = hexString.Replace("0x", "");
            // The array is sized to half the digit count, rounded down.
            byte[] dt = new byte[hexString.Length / 2];
            for (int idx = 0; idx < hexString.Length; idx++, idx++)
            {
                try
                {
                    // For example, "0405" becomes the bytes 0x04 and 0x05.
                    dt[idx / 2] = Convert.ToByte(Convert.ToInt32(hexString.Substring(idx, 2), 16));
                }
                catch (Exception)
                {
                }
            }
            return Convert.ToBase64String(dt);
        }
        /// <summary>
        /// Builds the item and total lines of a receipt with per-row discounts, in English or
        /// Arabic according to isRightToLeft. Any exception, including a non-numeric MyAmount or
        /// MyTax or a null catalogue, returns an empty string.
        /// </summary>
        public string PrintItems(string MyAmount, string MyTax, double MyDis, Boolean isRightToLeft = false)
        {
            double sTot = 0;
            double itrTot = 0;
            try
            {
                // This parse serves only as a numeric check of the arguments; sTot is reset and
                // summed from the rows below.
                sTot = Convert.ToDouble(MyAmount) - Convert.ToDouble(MyTax);
                string it = "";

                string MoneySymbol = "RS";

                // The heading text and the currency label both follow the chosen direction.
                if (isRightToLeft)
                {
                    it = string.Format("{0,-30}\n", "الاصناف - الخصومات");
                    MoneySymbol = "ريال";

                }
                else
                {
                    it = string.Format("{0,-1}\n", "Items - discount");
                    MoneySymbol = "RS";

                }
                it += "================================\n";


                int iRow = 0;
                sTot = 0;
                // Each row prints its name (with the discount percent if any), quantity with unit,
                // price, an optional discount amount and the row total after discount.
                foreach (var item in UserGridList)
                {
                    string _nameAR = "";
                    // The catalogue name in the chosen language replaces the row's stored name
                    // when one is found.
                    if (clsCommon.ItemList.Count > 0)
                    {
                        VisMobileItem itemEN = clsCommon.ItemList
                           .Where(x => x.Id == item.GetMID)
                           .FirstOrDefault();
                        if (itemEN != null)
                        {
                            _nameAR = isRightToLeft ? itemEN.NameOther : itemEN.NameEnglish;
                        };
                    }

                    // An empty catalogue name falls back to the row's ItemName.
                    string _itemName00 = string.IsNullOrEmpty(_nameAR) ? item.ItemName : _nameAR;
                    string _unitByAR = "";
                    // Prefers the unit name in the chosen language and falls back to the other
                    // language when that one is empty.
                    if (isRightToLeft)
                    {
                        if (!string.IsNullOrEmpty(item.GetUANa))
                            _unitByAR = item.GetUANa;
                        else
                            _unitByAR = item.GetUENa;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(item.GetUENa))
                            _unitByAR = item.GetUENa;
                        else
                            _unitByAR = item.GetUANa;
                    }

                    // Without a catalogue name, the row's own UnitName is used whatever the
                    // language.
                    if (string.IsNullOrEmpty(_nameAR))
                    {
                        _unitByAR = item.UnitName;
                    }
                    if (item.GetDis > 0)
                    {
                        _itemName00 += string.Format(" [{0}%]", item.GetDis);
                    }

                    it += _itemName00 + "\n";

                    string strRQty = (isRightToLeft ? "الكمية =" : "Quantity =") + "  " + (item.GetQuant).ToString("0.00") + " [" + _unitByAR + "] ";
                    it += strRQty + "\n";
                    string strRPrz = (isRightToLeft ? "السعر =" : "Price =") + "  " + (item.GetPrice).ToString("0.00") + " [" + MoneySymbol + "]";
                    it += strRPrz + "\n";

                    // Row discount amount. For example, qty 2 × price 10 at 10% gives 2.00, and
                    // the row total prints as 18.00.
                    double disRow = 0;
                    if (item.GetDis > 0)
                    {
                        disRow = (item.GetQuant * item.GetPrice * item.GetDis) / 100;
                        var strDis = (isRightToLeft ? "الخصم =" : "Discount =") + "  " + (disRow).ToString("0.00") + " [" + MoneySymbol + "]";
                        it += strDis + "\n";
                    }
                    var strRTot = (isRightToLeft ? "المجموع =" : "Total =") + "  " + ((item.GetQuant * item.GetPrice) - disRow).ToString("0.00") + " [" + MoneySymbol + "]";

                    it += strRTot + "\n";


                    // The dotted separator goes between rows, not after the last one.
                    if (iRow < UserGridList.Count - 1)
                        it += "................................\n";

                    // sTot sums quantity × price before discount; discounts come off only through
                    // MyDis in the net line.
                    sTot += item.GetQuant * item.GetPrice;
                    itrTot += UserGridList[iRow].GetQuant;
                    iRow += 1;
                }


                it += "================================\n";



                // Net = (sTot − MyDis) + tax. For example, 20 − 2 + 2.70 prints as 20.7, because
                // this figure uses the default ToString rather than "0.00".
                if (!isRightToLeft)
                {
                    it += "Total: (" + MoneySymbol + ") " + sTot.ToString("0.00") + Environment.NewLine;

                    if (Convert.ToDouble(MyDis) > 0)
                        it += "Discount:   " + MyDis.ToString("0.00") + Environment.NewLine;

                    if (clsDbase.ToDouble(MyTax) > 0)
                        it += "Tax: (15%)  " + MyTax + Environment.NewLine;

                    // The net figure is recomputed from the row sums and the passed discount and
                    // tax, not taken from MyAmount.
                    it += "Net: (" + MoneySymbol + ") " + ((sTot - MyDis) + clsDbase.ToDouble(MyTax)).ToString() + Environment.NewLine;

                    it += "Count =" + itrTot.ToString("0.00") + "\n";

                }
                else
                {
                    it += "الاجمالي: (" + MoneySymbol + ") " + sTot.ToString("0.00") + Environment.NewLine;

                    if (Convert.ToDouble(MyDis) > 0)
                        it += "الخصم:   " + MyDis.ToString("0.00") + Environment.NewLine;

                    if (clsDbase.ToDouble(MyTax) > 0)
                        it += "الضريبة: (15%)  " + MyTax + Environment.NewLine;

                    it += "الصافي: (" + MoneySymbol + ") " + ((sTot - MyDis) + clsDbase.ToDouble(MyTax)).ToString() + Environment.NewLine;

                    it += "العدد =" + itrTot.ToString("0.00") + "\n";

                }

                return it;
            }
            catch (Exception)
            {
                return "";
            }
        }

    }
}

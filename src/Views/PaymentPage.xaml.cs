/*
 * Runs a payment voucher entry page. The constructor picks which voucher property to use from
 * stored preferences, sets the layout direction and font sizes from the culture and preferences,
 * and starts async loads of accounts, currencies and voucher properties into the shared clsCommon
 * caches without awaiting them. The user picks a customer from a picker that a text box filters,
 * enters an amount and presses the save button. That handler checks the input, builds one
 * VisTakePaymentInfo header with a single VisEntryDetailsInfo line tied to it by a shared GUID,
 * takes a fresh number from IMainService and saves. On success the view model is reset for the
 * next voucher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Services;
using lanreTor.ViewModels;
using Xamarin.Essentials;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        /// <summary>
        /// Also the page's BindingContext, so the handlers read the same values the XAML bindings
        /// write.
        /// </summary>
        private PaymentViewModel _viewModel;
        IMainService appService;


        /// <summary>
        /// Both sizes raise PropertyChanged through their setters, so bound XAML updates when they
        /// are set through the property; writing the backing field directly raises nothing.
        /// </summary>
        public double labelStyle { get { return _labelStyle; } set { _labelStyle = value; OnPropertyChanged("labelStyle"); } }
        public double Font_Size { get { return _font_Size; } set { _font_Size = value; OnPropertyChanged("Font_Size"); } }
        private double _labelStyle = 16;
        private double _font_Size = 16;



        public PaymentPage()
        {
            InitializeComponent();

            appService = DependencyService.Get<IMainService>();
            // The view model must exist before the property id is stored in it below and before
            // LoadVoucherProperty reads that id.
            this.BindingContext = _viewModel = new PaymentViewModel();

            try
            {
                // The user's UPaymentPropId wins over the device's PaymentPropId.
                string _GetPropID = Preferences.Get("UPaymentPropId", "0");
                // A stored value of 0 (also the default when the key is missing) means no
                // user-level choice, so the device-level key is tried next.
                if (clsDbase.ToInt32(_GetPropID) == 0)
                    _GetPropID = Preferences.Get("PaymentPropId", "0");
                _viewModel.GetPropId = clsDbase.ToInt32(_GetPropID);
            }
            catch (Exception)
            {
            }
            // Both pickers start at the current moment, so an untouched form dates the voucher
            // now.
            this.MyDate.Date = DateTime.Now;
            this.MyTime.Time = DateTime.Now.TimeOfDay;

            string str = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // Arabic cultures mirror the form right to left; every other language stays left to
            // right.
            slsPaymentForm.FlowDirection = str == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            _font_Size = clsCommon.Font_Size;

            // An async void call: the constructor goes on at the first await inside it, so the
            // picker may still be empty when the lines below run.
            LoadAllLists();

            _font_Size = clsCommon.Font_Size;

            double lblSize = clsCommon.ToDouble(Preferences.Get("SLSLblStyleSize", "16"));
            double styleSize = clsCommon.ToDouble(Preferences.Get("SLSFontSize", "16"));
            // Set through the property, unlike the field writes above, so that bindings on
            // Font_Size get a change notification.
            Font_Size = styleSize;
            SetLabelsFontSize(lblSize, styleSize);


            // Runs after GetPropId is set above, because it matches voucher properties by that id.
            LoadVoucherProperty();

            if (clsModule.UserLoginOnline == true)
            {
                (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.MediumSeaGreen;
            }
            else
            {
                (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.DodgerBlue;
            }
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the page is not popped that
        /// way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// Resolves entProp only once per view model: the shared property list is fetched only when
        /// the cache is empty, then searched for the entry whose GetZPRID equals GetPropId. If no
        /// entry matches, entProp stays null and a later save fails at its first entProp read,
        /// landing in that handler's catch.
        /// </summary>
        private async void LoadVoucherProperty()
        {
            if (_viewModel.entProp == null)
            {
                if (clsCommon.VoucherPropertyList.Count == 0)
                {
                    clsCommon.VoucherPropertyList = await appService.LoadAllVoucherProperty();
                }

                if (clsCommon.VoucherPropertyList.Count > 0)
                {
                    _viewModel.entProp = clsCommon.VoucherPropertyList.Where(p => p.GetZPRID == _viewModel.GetPropId).FirstOrDefault();
                    if (_viewModel.entProp != null) _viewModel.GetTp = _viewModel.entProp.GetTp;
                }
            }

            if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0) clsCommon.CurrencyList = await appService.LoadCurrencyList();
        }

        /// <summary>
        /// Fills the shared account and currency caches and gives each entry a FullName in the
        /// current language. Accounts credited to the current delegate take priority; only when
        /// that list is empty is the full account list used, and it is fetched only if the cache is
        /// empty.
        /// </summary>
        private async void LoadAllLists()
        {


            clsCommon.AccountCreditsList = await appService.LoadAccountCreditsList(clsModule.PropDelegateID);

            if (clsCommon.AccountCreditsList.Count > 0)
            {
                // The credit list replaces the shared account list outright, so searches on this
                // page run over the delegate's accounts only.
                clsCommon.AccountsList = clsCommon.AccountCreditsList;

                if (clsCommon.AccountsList.Count > 0)
                {
                    foreach (VisAccounts ent in clsCommon.AccountsList)
                    {
                        ent.FullName = clsCommon.IsArabic == true ? ent.ANa : ent.ENa;
                    }
                }
            }
            else
            {
                if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0) clsCommon.AccountsList = await appService.LoadAccountsList();

                if (clsCommon.AccountsList.Count > 0)
                {
                    foreach (VisAccounts ent in clsCommon.AccountsList)
                    {
                        ent.FullName = clsCommon.IsArabic == true ? ent.ANa : ent.ENa;
                    }
                }
            }

            // The picker shows FullName entries from the same shared list that the search handlers
            // filter.
            if (clsCommon.AccountsList != null) this.MyCustomerList.ItemsSource = clsCommon.AccountsList;

            if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0) clsCommon.CurrencyList = await appService.LoadCurrencyList();

            if (clsCommon.CurrencyList.Count > 0)
            {
                foreach (VisCurrencyInfo ent in clsCommon.CurrencyList)
                {
                    ent.FullName = clsCommon.IsArabic == true ? ent.ANa : ent.ENa;
                }
            }
        }
        /// <summary>
        /// fs sizes labels and input controls; btnSize sizes only the save button, so the two
        /// preferences can differ.
        /// </summary>
        private void SetLabelsFontSize(double fs, double btnSize)
        {
            this.voucherLabel1.FontSize = fs;
            this.voucherLabel2.FontSize = fs;
            this.voucherLabel3.FontSize = fs;
            this.voucherLabel4.FontSize = fs;
            this.voucherLabel5.FontSize = fs;

            this.MyNumber.FontSize = fs;
            this.MyDate.FontSize = fs;
            this.MyTime.FontSize = fs;
            this.MyAmount.FontSize = fs;
            this.MyNumber.FontSize = fs;

            this.voucherBtn1.FontSize = btnSize;
            this.MyCustomerList.FontSize = fs;
        }


        /// <summary>
        /// Filters the customer picker as the text changes. Text of one or two characters is
        /// ignored and leaves the list unchanged; empty text restores the full list. Matching is
        /// case-insensitive on trimmed text, against the Arabic name or a non-empty English name.
        /// </summary>
        private void OnSearchPressedCommand(object sender, TextChangedEventArgs e)
        {
            List<VisAccounts> _Items = new List<VisAccounts>();
            try
            {
                if (string.IsNullOrEmpty(CustomerCode.Text))
                {
                    MyCustomerList.ItemsSource = clsCommon.AccountsList;
                    return;
                }

                if (CustomerCode.Text.Length <= 2) return;

                // Length was checked before trimming, so input of three or more spaces reaches
                // here and trims to empty, which restores the full list below.
                string itmSearch = CustomerCode.Text.Trim().ToLower();


                if (string.IsNullOrEmpty(itmSearch))
                {
                    MyCustomerList.ItemsSource = clsCommon.AccountsList;
                }
                else
                {
                    _Items = clsCommon.AccountsList.Where(x => x.ANa.ToLower().Contains(itmSearch) ||
                    (!string.IsNullOrEmpty(x.ENa) && x.ENa.ToLower().Contains(itmSearch))).ToList();
                    MyCustomerList.ItemsSource = _Items;

                    // Each filtered item passes the same test, so the loop ends with the last
                    // match selected; with three matches SelectedIndex ends at 2, and with none
                    // the selection is not touched.
                    for (int i = 0; i < _Items.Count; i++)
                    {
                        string aname = _Items[i].ANa.ToLower();
                        string ename = string.IsNullOrEmpty(_Items[i].ENa) ? aname : _Items[i].ENa.ToLower();

                        if (aname.Contains(itmSearch) || ename.Contains(itmSearch))
                        {
                            MyCustomerList.SelectedIndex = i;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                DisplayAlert("Error", ex.Message, "Ok");
                return;
            }

        }



        /// <summary>
        /// Unlike the text-changed filter, this match is case-sensitive, untrimmed and does not
        /// check ENa for empty; any exception is swallowed and the picker keeps its old items.
        /// </summary>
        void OnCommandSearchCustomers(object sender, EventArgs e)
        {
            try
            {
                string txtStr = CustomerCode.Text;
                if (string.IsNullOrEmpty(txtStr))
                {
                    MyCustomerList.ItemsSource = clsCommon.AccountsList;
                    return;
                }

                MyCustomerList.ItemsSource = clsCommon.AccountsList.Where(x => x.ANa.Contains(txtStr) || x.ENa.Contains(txtStr)).ToList();
            }
            catch (Exception)
            {


            }

        }

        private void FullCustomerList()
        {
            // Adds ten placeholder strings, Customer 0 to Customer 9, straight to the picker's
            // Items.
            for (int i = 0; i < 10; i++) MyCustomerList.Items.Add("Customer " + i.ToString());
        }
        void OnCustomerChanged(object sender, EventArgs e)
        {
            try
            {
                if (MyCustomerList.SelectedIndex == -1)
                {
                    return;
                }
                // The cast expects the picker to hold VisAccounts items, as set from
                // clsCommon.AccountsList.
                _viewModel.CustomerSelected = (VisAccounts)MyCustomerList.SelectedItem;
            }
            catch (Exception ex)
            {

                DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        void MyAmount_Focused(Object sender, FocusEventArgs e)
        {
            // Posted to the main thread so the selection is applied after the platform has handled
            // focus; the whole text is then selected, so typing replaces the old amount.
            this.Dispatcher.BeginInvokeOnMainThread(() =>
            {
                MyAmount.CursorPosition = 0;
                MyAmount.SelectionLength = MyAmount.Text != null ? MyAmount.Text.Length : 0;
            });
        }

        private async void voucherBtn1_Clicked(object sender, EventArgs e)
        {
            VisTakePaymentInfo Ent = new VisTakePaymentInfo();
            List<VisEntryDetailsInfo> Det = new List<VisEntryDetailsInfo>();
            VisEntryDetailsInfo dt = new VisEntryDetailsInfo();

            try
            {
                // Both the view model's customer and the picker selection are required, which also
                // keeps CustomerLists below non-null.
                if (_viewModel.CustomerSelected == null || MyCustomerList.SelectedIndex == -1)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", _viewModel.IsArab == true ? " ?الزبون غير محدد" : "Customer not selected ?", "Ok");
                    return;
                }

                if (_viewModel.VoAmount <= 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", _viewModel.IsArab == true ? "قيمة السند غير صحيحة ؟" : "Amount not currect?", "Ok");
                    return;
                }

                double CID_Price = 1;

                if (CID_Price <= 0) CID_Price = 1;

                double mainPrice = 1;
                double fAmount_main = 0;

                if (clsCommon.CurrencyList != null)
                {
                    // The currency flagged IsMain supplies the rate; a missing entry or a rate of
                    // zero or less falls back to 1, so the division below never divides by zero.
                    VisCurrencyInfo entC = clsCommon.CurrencyList.Where(x => x.IsMain == 1).FirstOrDefault();
                    if (entC != null)
                    {
                        mainPrice = entC.Price;
                    }
                }

                if (mainPrice <= 0) mainPrice = 1;

                // A comma is turned into a dot and parsed invariantly, so 12,5 becomes 12.5; text
                // such as 1.234,5 becomes 1.234.5, fails to parse and lands in the catch below.
                double douTotalAmount = string.IsNullOrEmpty(this.MyAmount.Text) ? 0 : Convert.ToDouble(this.MyAmount.Text.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                fAmount_main = clsDbase.ToDouble(douTotalAmount / mainPrice);


                int CheckMode = 1;
                int accCredit = 0;
                int accDebt = 0;

                VisAccounts CustomerLists = null;

                if (MyCustomerList.SelectedIndex != -1)
                {
                    CustomerLists = (VisAccounts)MyCustomerList.SelectedItem;
                }


                Ent.GetGUID = Guid.NewGuid();

                double totDis = 0;
                // Reading entProp here throws when LoadVoucherProperty found no matching property,
                // and the catch shows that error.
                int cid = this._viewModel.entProp.GetCID;
                string book = this._viewModel.VoNumber;
                string doc = string.Empty;
                string GetNote = string.Empty;
                string Book = this._viewModel.entProp.GetBook;

                int prjId = this._viewModel.entProp.GetProjId;

                Ent.GetTotal = douTotalAmount;
                Ent.GetCID = cid;
                Ent.GetPnum = book;
                Ent.GetPdoc = doc.Length > 160 ? doc.Substring(1, 160) : doc;
                Ent.GetPDate = this._viewModel.VoDate;
                Ent.GetNote = GetNote;
                Ent.GetCValue = CID_Price;
                Ent.GetBook = Book;
                Ent.GetCheckNo = string.Empty;
                Ent.GetCheckDate = string.Empty;
                Ent.GetBank = string.Empty;

                Ent.GetTp = _viewModel.GetTp;
                Ent.GetAcc181 = _viewModel.entProp.GetAIDbox;
                Ent.GetAccDis = _viewModel.entProp.GetAIDdis;

                Ent.GetTotDis = totDis;
                Ent.GetLic = 0;
                Ent.GetMyNum = 0;
                Ent.GetPropID = _viewModel.entProp.GetZPRID;
                Ent.GetBranchID = _viewModel.entProp.GetBranchID;
                Ent.GetFUserID = clsModule.GetUID;
                Ent.GetTUserID = 0;
                Ent.GetDState = 0;

                Ent.GetDrem = string.Empty;

                string tagStr = string.Empty;
                string GInvNum = string.Empty;
                string GInvBook = string.Empty;
                int GInvType = 0;
                double GLastPay = 0;

                double GetTotal = douTotalAmount;

                // A positive amount credits the chosen customer's account, debits the property's
                // box account and sets the entry mode to 2; otherwise both accounts stay 0 and the
                // mode stays 1.
                if (GetTotal > 0)
                {
                    GetTotal = douTotalAmount;

                    accCredit = CustomerLists.Aid;
                    accDebt = _viewModel.entProp.GetAIDbox;
                    CheckMode = 2;
                }

                if (tagStr.Length + GetNote.Length <= 255)
                {
                    tagStr = tagStr + " " + GetNote;
                }

                tagStr = "";


                double GetDis = 0.0;

                totDis = 0;
                // The project and plan ids are both reset to 0 and then mapped to -1, so the
                // detail line always carries -1 for each.
                prjId = 0;
                if (prjId <= 0) prjId = -1;
                int plan_id = 0;
                if (plan_id <= 0) plan_id = -1;

                GInvNum = "0";
                GInvBook = "0";
                GInvType = 0;
                GLastPay = 0;

                Ent.GetInvNum = GInvNum;
                Ent.GetInvBook = GInvBook;
                Ent.GetInvType = GInvType;
                Ent.GetLastPay = GLastPay;

                if (true)
                {
                    dt = new VisEntryDetailsInfo();
                    dt.GetTag = "";
                    dt.GetNote = MyNote.Text;
                    dt.GetDis = GetDis;
                    dt.GetEDtype = CheckMode;
                    dt.GetEType = this._viewModel.GetTp;
                    dt.GetEID = 0;
                    dt.GetOrd = 0;
                    dt.GetCID = cid;
                    dt.GetMtotal = 0;
                    dt.GetLtotal = 0;
                    dt.GetTotal = GetTotal;
                    dt.GetAIDcredit = accCredit;
                    dt.GetAIDdebt = accDebt;
                    dt.GetAIDdis = _viewModel.entProp.GetAIDdis;
                    dt.GetEDID = 0;
                    dt.GetLic = 0;
                    dt.GetANo = "";
                    dt.GetANa = "";
                    dt.GetENa = "";
                    dt.GetdisANa = "";
                    dt.GetdisENa = "";
                    dt.GetdisAno = "";
                    dt.GetProjId = prjId;
                    dt.GetASID = 0;
                    dt.GetIsFinal = 0;
                    dt.GetInvNum = GInvNum;
                    dt.GetInvBook = GInvBook;
                    dt.GetInvType = GInvType;
                    dt.GetLastPay = GLastPay;
                    dt.GetMt = 0;
                    dt.GetLColor = 0;
                    dt.GetPlanID = plan_id;
                    dt.GetDt2 = DateTime.Now;
                    dt.GetCID2 = 0;
                    dt.GetCid_Rate = 0;
                    dt.GetDelegateID = 0;
                    // The detail shares the header's GUID, linking the single line to its voucher.
                    dt.GetGUID = Ent.GetGUID;

                    Det.Add(dt);
                }

                Ent.Details = Det;

                // The number is fetched again just before saving and replaces the one on screen,
                // so the voucher is saved under the latest number the service returns.
                MyNumber.Text = await appService.GetMaxNumVoucher(_viewModel.entProp.GetBook, _viewModel.GetTp, _viewModel.GetPropId, "1");
                Ent.GetPnum = MyNumber.Text;

                // SaveVoucherData reports failure as 0, so any id above 0 counts as saved.
                if (await SaveVoucherData(Ent) > 0)
                {
                    // After a save the next number is fetched at once, so the form is ready for
                    // another voucher.
                    _viewModel.VoNumber = await appService.GetMaxNumVoucher(_viewModel.entProp.GetBook, _viewModel.GetTp, _viewModel.GetPropId, "1");
                    _viewModel.VoDate = DateTime.Now.Date;
                    _viewModel.VoTime = DateTime.Now.Date.ToString("HH:mm");
                    _viewModel.VoAmount = 0;
                    // A placeholder account with Aid 0 stands for no customer in both languages.
                    _viewModel.CustomerListSelected = new VisAccounts { Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = "" };
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", clsCommon.IsArabic ? "لم يتم حفظ السند ؟" : "Voucher not saved ?", "Ok");
                }

            }
            catch (Exception ex)
            {
                // Known substrings of the server message are swapped for generic labels before the
                // text is shown to the user.
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("DB_USER_PLACEHOLDER", "User").Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", message, "Ok");
                return;
            }

        }

        private async void voucherBtn2_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns the id from AddVoucher; any exception is turned into 0, which the caller reports
        /// as not saved.
        /// </summary>
        public async Task<int> SaveVoucherData(VisTakePaymentInfo inv)
        {
            try
            {
                int id = await appService.AddVoucher(inv);
                return id;
            }
            catch (Exception)
            {
                return 0;
            }
        }

    }
}

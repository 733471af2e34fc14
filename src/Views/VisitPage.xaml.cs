/*
 * Shows a form for recording a customer visit and saves it through IMainService. The constructor
 * reads the saved printer name and text sizes from preferences, creates VisitViewModel as binding
 * context, switches to right-to-left layout for Arabic, starts loading the account, customer,
 * currency and unit lists into shared clsCommon fields, asks the Bluetooth service for a position
 * and fills the visit-type picker. Typing in the customer code box filters the customer picker,
 * and picking a customer copies it into the view model. The save button checks the selections,
 * fetches a visit number, builds a VisVisitDataInfo from the form, hands it to SaveVisitData and
 * resets the form when the returned id is positive.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using lanreTor.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using lanreTor.Services;
using Essentials = Xamarin.Essentials;
using lanreTor.Models;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and used as the binding context; the save handler and the
        /// customer handlers read and write its CustomerSelected.
        /// </summary>
        VisitViewModel _viewModel;
        IMainService appService;
        /// <summary>
        /// Both bindable sizes raise OnPropertyChanged only through their setters; the constructor
        /// assigns _font_Size directly, so those writes send no notice until Font_Size is set from
        /// preferences.
        /// </summary>
        public double labelStyle { set { _labelStyle = value; OnPropertyChanged("labelStyle"); } get { return _labelStyle; } }
        public double Font_Size { get { return _font_Size; } set { _font_Size = value; OnPropertyChanged("Font_Size"); } }

        /// <summary>
        /// Both start at 16, the same default the constructor passes to Preferences.Get for the
        /// style and font sizes.
        /// </summary>
        private double _labelStyle = 16;
        private double _font_Size = 16;
        
        /// <summary>
        /// Replaced in the constructor by the current culture's two-letter code; only "ar" changes
        /// layout and language flags.
        /// </summary>
        private string lang = "en";
               
        /// <summary>
        /// Readonly, so it can only be assigned in the constructor; GetLocationData calls
        /// GetLocationAsync on it.
        /// </summary>
        private readonly IBlueToothService _blueToothService;
        private bool ToPrinter;
        public string SelectedDevice { get { return _selectedDevice; } set { _selectedDevice = value; } }
        private string _selectedDevice;
        private int GetPropId { get; set; }

        public VisitPage()
        {
            InitializeComponent();

            try
            {
                // The default of "InnerPrinter" applies only when the key is absent; a stored
                // empty string comes back empty and is handled below.
                SelectedDevice = Essentials.Preferences.Get("SLSPrinterName", "InnerPrinter");

                // With an empty stored name, the first known device is used and written back so
                // the next page load reads it directly.
                if (string.IsNullOrEmpty(SelectedDevice) && clsCommon.DeviceList.Count > 0)
                {
                    SelectedDevice = clsCommon.DeviceList[0];

                    Essentials.Preferences.Set("SLSPrinterName", SelectedDevice);
                }

                // Covers an empty name with no devices in clsCommon.DeviceList, so SelectedDevice
                // never stays empty.
                if (string.IsNullOrEmpty(SelectedDevice))
                {
                    SelectedDevice = "InnerPrinter";
                }

                // Each setup step has its own try block, so an error here still lets the view
                // model, layout and lists be set up, with one alert per failing step.
                _blueToothService = DependencyService.Get<IBlueToothService>();

            }
            catch (Exception exc)
            {
                DisplayAlert("Error", exc.Message, "Ok");
            }

            try
            {
                appService = DependencyService.Get<IMainService>();

                // The view model must exist before the customer preselection and the save handler,
                // which both write _viewModel.CustomerSelected.
                BindingContext = _viewModel = new VisitViewModel();
            }
            catch (Exception exc)
            {
                DisplayAlert("Error", exc.Message, "Ok");
            }

            try
            {
                MyDate.Date = DateTime.Now;
                MyTime.Time = DateTime.Now.TimeOfDay;

                // For example a culture of "ar-SA" gives "ar", and "en-US" gives "en".
                lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

                // The flow direction, clsCommon.IsArabic and clsModule.Sty_Ar are all set from the
                // same test, so the layout and the name fields chosen later in LoadAllLists agree.
                slsVisitForm.FlowDirection = lang == "ar" ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                clsCommon.IsArabic = (lang == "ar") ? true : false;
                clsModule.Sty_Ar = clsCommon.IsArabic;
                _font_Size = clsCommon.Font_Size;
            }
            catch (Exception exc)
            {
                DisplayAlert("Error", exc.Message, "Ok");
            }

            try
            {
                // LoadAllLists is async void and not awaited, so the constructor goes on as soon
                // as its first service call yields; the lists arrive later and that method selects
                // the current customer itself.
                LoadAllLists();
                _font_Size = clsCommon.Font_Size;
                double _Styfs = clsCommon.ToDouble(Essentials.Preferences.Get("SLSLblStyleSize", "16"));
                double _fs = clsCommon.ToDouble(Essentials.Preferences.Get("SLSFontSize", "16"));

                Font_Size = _fs;

                SetLabelsFontSize(_Styfs, _fs);
            }
            catch (Exception exc)
            {
                DisplayAlert("Error", exc.Message, "Ok");
            }

            try
            {
                // Both controls start enabled and stay enabled unless a current customer is set.
                MyCustomerList.IsEnabled = true;
                CustomerCode.IsEnabled = true;
                // The loop does not stop at the first hit, so the last customer whose Aid equals
                // the current customer's Id is selected.
                if (clsCommon.CurrentCustomerInfo != null)
                {
                    // The null check sits in the loop condition, so with no list the loop is
                    // skipped and the controls are still disabled below.
                    for (int i = 0; clsCommon.CustomerList != null && i < clsCommon.CustomerList.Count; i++)
                    {
                        if (clsCommon.CustomerList[i].Aid == clsCommon.CurrentCustomerInfo.Id)
                        {
                            MyCustomerList.SelectedIndex = i;
                            _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                        }
                    }
                    // With a current customer set, the customer is fixed for this page and can't
                    // be changed by picker or search.
                    MyCustomerList.IsEnabled = false;
                    CustomerCode.IsEnabled = false;
                }
            }
            catch (Exception exc)
            {
                DisplayAlert("Error", exc.Message, "Ok");
            }

            // Async void and not awaited, so the coordinate fields are filled whenever the
            // location call completes.
            GetLocationData();
            
            try
            {
                // Builds the visit-type choices, Id 0 to 9, with Arabic or English text chosen by
                // clsCommon.IsArabic; the save handler stores the chosen Id as vType.
                List<VisLookup> arr = new List<VisLookup>();

                VisLookup vl = new VisLookup();

                vl = new VisLookup { Id = 0, Text = clsCommon.IsArabic ? "بدون تحديد" : "Not Selected" };
                arr.Add(vl);
                vl = new VisLookup { Id = 1, Text = clsCommon.IsArabic ? "زيارة عادية" : "Normal Visit" };
                arr.Add(vl);
                vl = new VisLookup { Id = 2, Text = clsCommon.IsArabic ? "زيارة توصيل بضاعة" : "Delivery Visit" };
                arr.Add(vl);
                vl = new VisLookup { Id = 3, Text = clsCommon.IsArabic ? "زيارة عرض بضاعة" : "Display Visit" };
                arr.Add(vl);
                vl = new VisLookup { Id = 4, Text = clsCommon.IsArabic ? "زيارة استلام دفعة" : "Payment Collection" };
                arr.Add(vl);
                vl = new VisLookup { Id = 5, Text = clsCommon.IsArabic ? "زيارة ترجيع بضاعة" : "Return Visit" };
                arr.Add(vl);
                vl = new VisLookup { Id = 6, Text = clsCommon.IsArabic ? "زيارة طلب من العميل" : "Customer Order Visit" };
                arr.Add(vl);
                vl = new VisLookup { Id = 7, Text = clsCommon.IsArabic ? "زيارة دورية" : "Periodic Visit" };
                arr.Add(vl);
                vl = new VisLookup { Id = 8, Text = clsCommon.IsArabic ? "زيارة فحص بضاعة" : "Goods Inspection Visit" };
                arr.Add(vl);
                vl = new VisLookup { Id = 9, Text = clsCommon.IsArabic ? "زيارة فحص كميات بضاعة" : "Quantity Inspection Visit" };
                arr.Add(vl);

                // Index 0 is the "Not Selected" entry with Id 0, so a visit saved without a choice
                // has type 0.
                myVisitOptions.ItemsSource = arr;
                myVisitOptions.SelectedIndex = 0;
            }
            catch (Exception exc)
            { 
            }
        }

        /// <summary>
        /// Writes the longitude and latitude as text into viLongitude and viLatitude, which the
        /// save handler joins into the visit location.
        /// </summary>
        async void GetLocationData()
        {
            try
            {
                double Latitude = 0;
                double Longitude = 0;
                (double Latitude, double Longitude) locationData = await this._blueToothService.GetLocationAsync();

                // The values come from the service's tuple; if the call throws, the fields are
                // left as they were and an alert shows the message.
                Latitude = locationData.Latitude;
                Longitude = locationData.Longitude;
                viLongitude.Text = Longitude.ToString();
                viLatitude.Text = Latitude.ToString();
            }
            catch (Exception exc)
            {
                await DisplayAlert("Error", exc.Message, "Ok");
            }
        }

        /// <summary>
        /// Fills the shared clsCommon lists from IMainService and sets each entry's FullName to its
        /// Arabic or English name by clsCommon.IsArabic; any failure stops the rest of the loading
        /// and shows one alert.
        /// </summary>
        async void LoadAllLists()
        {
            try
            {
                #region Accounts
                // Because the list is set to an empty list just above, the condition that follows
                // is true and the accounts are fetched from the service each time this method
                // runs.
                clsCommon.AccountsList = new List<VisAccounts>();

                if (clsCommon.AccountsList == null || clsCommon.AccountsList.Count == 0)
                {
                    clsCommon.AccountsList = await appService.LoadAccountsList();
                }

                if (clsCommon.AccountsList.Count > 0)
                {
                    foreach (VisAccounts c in clsCommon.AccountsList)
                    {
                        c.FullName = clsCommon.IsArabic ? c.ANa : c.ENa;
                    }
                }
                #endregion

                #region Customers
                // As with accounts, the reset makes the following condition true, so customers are
                // fetched on every run.
                clsCommon.CustomerList = new List<VisMobileCustomer>();

                if (clsCommon.CustomerList == null || clsCommon.CustomerList.Count == 0)
                {
                    clsCommon.CustomerList = await appService.LoadCustomersList();
                }
                if (clsCommon.CustomerList.Count > 0)
                {
                    foreach (VisMobileCustomer c in clsCommon.CustomerList)
                    {
                        c.FullName = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                    }
                }

                #region Delegate Customers
                // Delegate customers are loaded for clsModule.PropDelegateID, with the same
                // reset-then-fetch pattern.
                clsCommon.DelegateCustomerList = new List<VisMobileCustomer>();
                if (clsCommon.DelegateCustomerList == null || clsCommon.DelegateCustomerList.Count == 0)
                {
                    clsCommon.DelegateCustomerList = await appService.LoadDelegateCustomersList(clsModule.PropDelegateID);
                }

                if (clsCommon.DelegateCustomerList.Count > 0)
                {
                    foreach (VisMobileCustomer c in clsCommon.DelegateCustomerList)
                    {
                        c.FullName = clsCommon.IsArabic ? c.NameOther : c.NameEnglish;
                    }
                }

                // When the delegate has any customers, they replace the full customer list, so the
                // picker and the search show only the delegate's customers.
                if (clsCommon.DelegateCustomerList.Count > 0)
                {
                    clsCommon.CustomerList = clsCommon.DelegateCustomerList;
                }
                #endregion


                // Repeats the preselection of the constructor here because the constructor's loop
                // may run before this list has arrived.
                if (clsCommon.CustomerList != null)
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;

                    if (clsCommon.CurrentCustomerInfo != null)
                    {
                        for (int i = 0; i < clsCommon.CustomerList.Count; i++)
                        {
                            if (clsCommon.CustomerList[i].Aid == clsCommon.CurrentCustomerInfo.Id)
                            {
                                MyCustomerList.SelectedIndex = i;
                                _viewModel.CustomerSelected = clsCommon.CustomerList[i];
                            }
                        }
                    }
                }
                #endregion

                #region Currency
                // Currency and unit lists keep an existing non-empty list and call the service
                // only when it is null or empty.
                if (clsCommon.CurrencyList == null || clsCommon.CurrencyList.Count == 0)
                {
                    clsCommon.CurrencyList = await appService.LoadCurrencyList();
                }
                if (clsCommon.CurrencyList.Count > 0)
                {
                    foreach (VisCurrencyInfo c in clsCommon.CurrencyList)
                    {
                        c.FullName = clsCommon.IsArabic ? c.ANa : c.ENa;
                    }
                }
                #endregion

                #region ItemsUnit
                // Same rule as currencies: a list already loaded is reused and only renamed by
                // language.
                if (clsCommon.ItemUnitsList == null || clsCommon.ItemUnitsList.Count == 0)
                {
                    clsCommon.ItemUnitsList = await appService.LoadItemUnitsList();
                }
                if (clsCommon.ItemUnitsList.Count > 0)
                {
                    foreach (VisMatUnits c in clsCommon.ItemUnitsList)
                    {
                        c.FullName = clsCommon.IsArabic ? c.uANa : c.uENa;
                    }
                }

                #endregion
            }
            catch (Exception exc)
            {
                string z = exc.Message;
                // Replaces the server, user and password text in the message with the words
                // "Server 3", "User" and "Pass" before the alert shows it.
                z = z.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");

                await Application.Current.MainPage.DisplayAlert("Error", z, "Ok");
            }
        }

        /// <summary>
        /// The first size goes to the labels, number, date, time and customer picker, the second
        /// only to the save button.
        /// </summary>
        void SetLabelsFontSize(double fs, double btnSize)
        {
            try
            {
                voucherLabel1.FontSize = fs;
                voucherLabel2.FontSize = fs;
                voucherLabel3.FontSize = fs;
                voucherLabel4.FontSize = fs;
                MyNumber.FontSize = fs;
                MyDate.FontSize = fs;
                MyTime.FontSize = fs;

                MyNumber.FontSize = fs;

                voucherBtn1.FontSize = btnSize;

                MyCustomerList.FontSize = fs;
            }
            catch (Exception exc)
            {
                DisplayAlert("Error", exc.Message, "Ok");
            }
        }
        
        /// <summary>
        /// Runs on each text change in the customer code box and filters the picker's items by
        /// name.
        /// </summary>
        private void OnSearchPressedCommand(object sender, TextChangedEventArgs e)
        {
            List<VisMobileCustomer> ilst = new List<VisMobileCustomer>();
            try
            {
                // Clearing the box restores the full customer list.
                if (string.IsNullOrEmpty(CustomerCode.Text))
                {
                    MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    return;
                }

                // Texts of one or two characters change nothing, so the picker keeps whatever list
                // it last showed.
                if (CustomerCode.Text.Length > 2)
                {
                    string itmSearch = CustomerCode.Text.Trim().ToLower();

                    if (string.IsNullOrEmpty(itmSearch))
                    {
                        MyCustomerList.ItemsSource = clsCommon.CustomerList;
                    }
                    else
                    {
                        // Case-insensitive substring match on NameOther or NameEnglish; a null
                        // NameEnglish counts as empty, while a null NameOther throws and ends in
                        // the alert below.
                        ilst = clsCommon.CustomerList.Where(x => x.NameOther.ToLower().Contains(itmSearch)
                       || (x.NameEnglish ?? "").ToLower().Contains(itmSearch)).
                                                ToList();

                        MyCustomerList.ItemsSource = ilst;

                        // Every item in the filtered list already matched, so the selection ends
                        // on the last item; for example three matches leave SelectedIndex at 2.
                        for (int i = 0; i < ilst.Count; i++)
                        {
                            string iTemName = ilst[i].NameOther.ToLower();
                            string iTemAName = string.IsNullOrEmpty(ilst[i].NameEnglish) ? iTemName : ilst[i].NameEnglish.ToLower();

                            if (iTemName.Contains(itmSearch) || iTemAName.Contains(itmSearch))
                            {
                                MyCustomerList.SelectedIndex = i;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                DisplayAlert("Error", exc.Message, "Ok");
            }
        }

        /// <summary>
        /// Copies the picked customer into the view model; a cleared selection leaves the previous
        /// one in place.
        /// </summary>
        private void OnCustomerChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is picked, such as after ItemsSource is
                // replaced by a search.
                if (MyCustomerList.SelectedIndex == -1)
                {
                    return;
                }
                _viewModel.CustomerSelected = (VisMobileCustomer)MyCustomerList.SelectedItem;
            }
            catch (Exception exc)
            {
                DisplayAlert("Error", exc.Message, "Ok");
            }
        }
        
        private void visitBtn2_Clicked(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Validates the form, builds a visit record and saves it; the save button stays disabled
        /// from the number fetch until the save finishes or fails.
        /// </summary>
        private async void visitBtn1_Clicked(object sender, EventArgs e)
        {
            VisVisitDataInfo vis = new VisVisitDataInfo();
            VisMobileCustomer _cust = null;

            int vTp = 0;
            try
            {

                // With no visit type picked, vTp stays 0.
                VisLookup itm = (VisLookup)myVisitOptions.SelectedItem;
                
                if(itm != null)
                {
                    vTp = itm.Id;
                }

                // Two checks: the view model must hold a customer and the picker must show a
                // selection, since the record's Aid is taken from the picker's item.
                if (_viewModel.CustomerSelected == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Error saving", _viewModel.IsArab ? " ?الزبون غير محدد" : "Customer not selected ?", "Ok");
                    return;
                }

                if (MyCustomerList.SelectedIndex == -1)
                {
                    string _msg = clsCommon.IsArabic ? "الحساب غير محدد ؟" : "Account not selected ?";
                    await Application.Current.MainPage.DisplayAlert("Error saving:", _msg, "Ok");
                    return;
                }

                if(MyCustomerList.SelectedIndex != -1)
                {
                    _cust = (VisMobileCustomer)MyCustomerList.SelectedItem;
                }

                // Disabled before any await so repeated taps can't start a second save; every path
                // after this line turns it back on.
                voucherBtn1.IsEnabled = false;

                // The number for the new visit comes from the service, shown in MyNumber and
                // copied into the record.
                MyNumber.Text = (await appService.GetMaxNumVisit("1")).ToString();
                                               
                vis.Number = MyNumber.Text;
                vis.Did = clsModule.GetUID;
                vis.Aid = _cust.Aid;
                vis.BranchID = 0;
                // Longitude comes first, joined by a tilde, for example "46.7~24.6" for longitude
                // 46.7 and latitude 24.6.
                vis.Location = viLongitude.Text + "~" + viLatitude.Text;
                vis.Note = MyNote.Text;
                vis.State = 1;
                vis.VDate = MyDate.Date;
                vis.VTime = MyTime.Time.ToString();
                vis.DelegateID = clsModule.PropDelegateID;
                vis.GetSessionID = clsModule.GetSessionId;
                vis.vType = vTp;

                // SaveVisitData passes any exception on, so a failed save lands in the catch
                // below, which shows the message and re-enables the button; a 0 from the service
                // lands in the else branch, which says so too.
                int RetID = await SaveVisitData(vis);

                // Only a positive id counts as saved; a 0 falls to the else branch.
                if (RetID > 0)
                {
                    
                    // Fetches the next number again so the form shows the number for the following
                    // visit.
                    MyNumber.Text = (await appService.GetMaxNumVisit("1")).ToString();

                    // Resets the view model for a new entry.
                    _viewModel.OnNewInvoiceCommandClicked();

                    // Without a fixed current customer, the account selection goes back to a
                    // placeholder with Aid 0.
                    if (clsCommon.CurrentCustomerInfo == null)
                    {
                        _viewModel.CustomerListSelected = new VisAccounts() { Aid = 0, ENa = "Not selected", ANa = "غير محدد", ANo = "" };
                    }
                   
                    // Puts the visit type back on the "Not Selected" entry.
                    myVisitOptions.SelectedIndex = 0;

                    voucherBtn1.IsEnabled = true;
                }
                else
                {
                    await DisplayAlert("Error saving", "Visit was not saved.", "Ok");
                    voucherBtn1.IsEnabled = true;
                }
                                
            }
            catch (Exception exc)
            {
                string _er = exc.Message;

                // Replaces the same server, user and password text as in LoadAllLists before the
                // message is shown.
                _er = _er.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                                                          
                await Application.Current.MainPage.DisplayAlert("Error saving", _er, "Ok");
                
                // Re-enabled here so a failed save or number fetch leaves the button usable for
                // another try.
                voucherBtn1.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the id from the service; an exception from the call is passed on to the caller.
        /// </summary>
        public async Task<int> SaveVisitData(VisVisitDataInfo vis)
        {
            // Keeps 0 only when the service returns 0; the caller treats any value not above 0 as
            // not saved.
            int _RetID = 0;

            try
            {
                _RetID = await appService.AddVisit(vis);

                return _RetID;
            }
            catch (Exception exc)
            {
                // A bare throw keeps the exception's original stack trace for the caller's catch.
                throw;
            }
        }
    }
}

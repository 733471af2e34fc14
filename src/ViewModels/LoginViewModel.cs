/*
 * Runs the login screen. On construction it syncs server settings between Xamarin.Essentials
 * Preferences and a JSON blob kept by IWebPrintService. LoginCommand checks that the device is
 * registered, then signs the user in online through clsCommon.LoadUserData or offline against the
 * login record saved in the local IDatabase. A successful login fills the static clsModule fields
 * and clsCommon.loginInfo, writes the user's property ids and branch name to Preferences, saves
 * loginInfo so a later offline login can match it, and pushes CustomerTasks. Other commands open
 * the server and device pages, toggle offline mode and open a web link, and helpers turn user and
 * category DataTables into collections.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using System.Globalization;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using static lanreTor.clsModule;
using lanreTor.Views;
using System.CodeDom;
using lanreTor.ServicesDB;
using Xamarin.Essentials;
using lanreTor.Models;
using lanreTor.Services;
using System.Runtime.CompilerServices;

namespace lanreTor.ViewModels
{
    /// <summary>
    /// View model bound to the login page; it reads and writes shared static state in clsModule and
    /// clsCommon, so other screens see the results of a login.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        #region  Objects

        /// <summary>
        /// Resolved in the constructor; an online login saves the login record here, and an offline
        /// login reads it back.
        /// </summary>
        protected IDatabase database;
        #endregion

  
        #region  Objects

        /// <summary>
        /// Usr, Pwd and Tru are filled by Get_Tru; Tru ends up as a connection-string fragment that
        /// starts with a semicolon.
        /// </summary>
        private string Usr= "";
        private string Pwd = "";
        private string Tru = "";
        /// <summary>
        /// Used as the Connection Timeout value in the connection string that GetItemCategoryData
        /// builds.
        /// </summary>
        private int tOut = 160;
        /// <summary>
        /// Replaced in the constructor by the current culture's two-letter language name.
        /// </summary>
        private string lang = "en";
       
        public INavigation Navigation { get; set; }
        #endregion

        #region  variables

        /// <summary>
        /// Preloaded from the "visUserName" preference and possibly replaced by ReadSettingsXML;
        /// trimmed before each login, so Trim throws if it is still null and the outer catch of
        /// OnLoginClicked shows that as an error.
        /// </summary>
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Cleared at the start of each login attempt and set to true only after the credentials
        /// have matched, online or offline.
        /// </summary>
        public bool IsMyLogin
        {
            get;
            set;
        }

        #endregion



        #region Commands

        public Command LoginCommand { get; }
        public Command SaveSettings { get; }
        public Command SaveCloud { get; }
        public Command urlTapCommand { get; }
        bool _LogIndecator;
        /// <summary>
        /// Raises a change notification on every set so that the bound busy indicator follows the
        /// login progress.
        /// </summary>
        public bool LogIndecator
        {
            get => _LogIndecator;
            set
            {
                _LogIndecator = value;
                OnPropertyChanged("LogIndecator");
            }
        }
        bool _lormetroOffline;
        /// <summary>
        /// Chooses between the offline and the online login path; toggled by
        /// ChangeWorkOfflineCommand and saved as "1" or "0" under "WorkOffline" when a login
        /// starts.
        /// </summary>
        public bool slsOffline {
            get => _lormetroOffline;
            set
            {
                _lormetroOffline = value;
                OnPropertyChanged("slsOffline");
            }
        }

        #endregion 
        public Command ChangeWorkOfflineCommand { get; }
        /// <summary>
        /// Set by OnCloudSettings from the device serial before the registration check.
        /// </summary>
        public string DeviceId
        {
            get;
            set;
        }

        private bool _isRegister;
        /// <summary>
        /// Filled asynchronously by GetDeviceIsRegister, so its value lags behind the call that
        /// started the check.
        /// </summary>
        public bool IsRegister
        {
            get => _isRegister;
            set
            {
                _isRegister = value;
                OnPropertyChanged("IsRegister");
            }
        }
        private VoucherViewModel _viewModel;
        #region Commands

        /// <summary>
        /// The order of steps matters: appService must exist before OnLoginClicked calls
        /// GetDeviceIsRegister on it, and IsArabic must be set before the login messages pick their
        /// language.
        /// </summary>
        public LoginViewModel(INavigation navigation)
        {
            database= DependencyService.Get<IDatabase>();
            if (clsCommon.appService == null)
            {
                clsCommon.appService = DependencyService.Get<MainService>();
            }
            lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

            // Arabic is chosen only when the culture's two-letter name is "ar"; any other culture
            // gives the English texts.
            clsCommon.IsArabic = (lang == "ar");
            this.Navigation = navigation;

            this.LoginCommand = new Command(OnLoginClicked);
            this.SaveSettings = new Command(OnOpenSettings);
            this.SaveCloud = new Command(OnCloudSettings);
            this.urlTapCommand = new Command(OnurlTapCommand);
            // Starts without waiting for it, so UserName at the next line reads the preference
            // before the settings read has finished; ReadSettingsXML can then overwrite UserName
            // once it restores a name.
            LoadAndSaveSettings();
            UserName = Preferences.Get("visUserName", "");
            ChangeWorkOfflineCommand = new Command(ChangeWorkOfflineCommandClicked);
        }

        /// <summary>
        /// Declared async void and not awaited, so any exception is caught here and written to
        /// debug output. The read runs before the save so that values restored from the blob are
        /// written back with the current preferences.
        /// </summary>
        private async void LoadAndSaveSettings()
        {
            try
            {
                await ReadSettingsXML();
                await SaveSettingsXML();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Requests storage read and write permission without checking the results. It then takes a
        /// snapshot of six server and user preferences ("0" as default for integrated security,
        /// empty for the others), serializes it to JSON with Newtonsoft and hands the text to
        /// IWebPrintService.
        /// </summary>
        async Task SaveSettingsXML()
        {
            var read = await Permissions.RequestAsync<Permissions.StorageRead>();
            var write = await Permissions.RequestAsync<Permissions.StorageWrite>();

            var visServerName = Preferences.Get("visServerName", "");
            var visServerDataName = Preferences.Get("visServerDataName", "");
            var visSqlName = Preferences.Get("visSqlName", "");
            var visSqlPassword = Preferences.Get("visSqlPassword", "");
            var visIntSecurity = Preferences.Get("visIntSecurity", "0");
            string visUserName = Preferences.Get("visUserName", "");


            clsVisSettingsXML cardData = new clsVisSettingsXML()
            {
                visServerName = visServerName,
                visServerDataName = visServerDataName,
                visSqlName = visSqlName,
                visSqlPassword = visSqlPassword,
                visIntSecurity = visIntSecurity,
                visUserName = visUserName
            };
            var str = JsonConvert.SerializeObject(cardData);
            await DependencyService.Get<IWebPrintService>().SetVisSettingsXMLDataAsync(str);
        }
        /// <summary>
        /// Restores preferences from the JSON kept by IWebPrintService. Only keys whose preference
        /// is empty are filled. For example, an empty visServerName with "S1" in the blob becomes
        /// "S1", while a preference that already holds a value is kept. Empty or missing JSON
        /// changes nothing.
        /// </summary>
        async Task ReadSettingsXML()
        {
            var visServerName = Preferences.Get("visServerName", "");
            var visServerDataName = Preferences.Get("visServerDataName", "");
            var visSqlName = Preferences.Get("visSqlName", "");
            var visSqlPassword = Preferences.Get("visSqlPassword", "");
            var visIntSecurity = Preferences.Get("visIntSecurity", "0");
            string visUserName = Preferences.Get("visUserName", "");
   
                clsVisSettingsXML cardData = new clsVisSettingsXML();

            var str = await DependencyService.Get<IWebPrintService>().GetVisSettingsXMLDataAsync();
            if (!string.IsNullOrEmpty(str))
            {
                cardData = JsonConvert.DeserializeObject<clsVisSettingsXML>(str);
                if (String.IsNullOrEmpty(visServerName))
                {
                    visServerName = cardData.visServerName;
                    Preferences.Set("visServerName", visServerName);
                }
                if (string.IsNullOrEmpty(visServerDataName))
                {
                    visServerDataName = cardData.visServerDataName;
                    Preferences.Set("visServerDataName", visServerDataName);
                }
                if (string.IsNullOrEmpty(visSqlName))
                {
                    visSqlName = cardData.visSqlName;
                    Preferences.Set("visSqlName", visSqlName);
                }
                if (string.IsNullOrEmpty(visSqlPassword))
                {
                    visSqlPassword = cardData.visSqlPassword;
                    Preferences.Set("visSqlPassword", visSqlPassword);
                }
                // visIntSecurity defaults to "0", so this copy happens only when the stored
                // preference is itself an empty string.
                if (string.IsNullOrEmpty(visIntSecurity))
                {
                    visIntSecurity = cardData.visIntSecurity;
                    Preferences.Set("visIntSecurity", visIntSecurity);
                }
                if (string.IsNullOrEmpty(visUserName))
                {
                    visUserName = cardData.visUserName;
                    Preferences.Set("visUserName", visUserName);
                    // Updates the bound field so that the restored name appears on the page.
                    UserName = visUserName;
                }
            }
            return;
        }

        private void ChangeWorkOfflineCommandClicked()
        {
            // Only flips the flag; the choice is written to Preferences when the next login
            // starts.
            slsOffline = !slsOffline; 
        }

        /// <summary>
        /// Turns the "WorkOffline" preference into the integer flag clsModule.GetIsOffline, with an
        /// empty value treated as "0"; called after each successful login.
        /// </summary>
        private void GetWorkOffline()
        {
            var getWork = Preferences.Get("WorkOffline", "0");
            if (string.IsNullOrEmpty(getWork)) getWork = "0";
            clsModule.GetIsOffline = clsDbase.ToInt32(getWork);
        }


        #endregion
        /// <summary>
        /// Returns an empty string instead of throwing when the platform service fails, so callers
        /// must handle "" as an unknown serial.
        /// </summary>
        public string GetDeviceSerial()
        {
            try
            {
                var myserial =  DependencyService.Get<IWebPrintService>().GetDeviceSerial();
                return myserial;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Builds Tru. With Sql_Auth 0 it contains only Trusted_Connection and Persist Security
        /// Info. Otherwise it adds uid and pwd and the timeout. For example, with Sql_Auth 1,
        /// Sql_Trs 0 and a timeout of 30 it gives ";uid=U;pwd=P;Trusted_Connection =False;Persist
        /// Security Info=False;;Connection Timeout=30".
        /// </summary>
        private void Get_Tru()
        {
            Usr = clsModule.Sql_UserName;
            Pwd = clsModule.Sql_Password;

            Usr = "<SQL_USER>";
            Pwd = "<SQL_PASSWORD>";
            if (clsModule.Sql_Auth == 0)
            {
                Tru = ";";
                if (clsModule.Sql_Trs == 0)
                {
                    Tru += "Trusted_Connection =False;";
                }
                else
                {
                    Tru += "Trusted_Connection =true;";
                }
                Tru += "Persist Security Info=False;";
                string TTT = "Persist Security Info=False;;Data Source=" + clsModule.ServerName;
            }
            else
            {
                Tru = ";";
                Tru = Tru + "uid=" + Usr + ";pwd=" + Pwd + ";";
                if (clsModule.Sql_Trs == 0)
                {
                    Tru += "Trusted_Connection =False;";
                }
                else
                {
                    Tru += "Trusted_Connection =true;";
                }
                Tru += "Persist Security Info=False;";
                Tru = Tru + ";Connection Timeout=" + clsModule.Sql_Timeout;

                string TTT = "Persist Security Info=False;User ID=" + Usr + ";Password=" + Pwd + ";Data Source=" + clsModule.ServerName;
            }
        }

        /// <summary>
        /// Bound to LoginCommand as async void, so every exception ends in the outer catch, which
        /// hides the loading dialog, clears the indicator and shows the message.
        /// </summary>
        private async void OnLoginClicked(object obj)
        {
            try
            {
                    await Task.Delay(400);
                    UserDialogs.Instance.ShowLoading("Please wait...");

                // An unregistered device stops the login here, before any static login state is
                // reset or written.
                string mySerial = GetDeviceSerial();
                if (!await clsCommon.appService.GetDeviceIsRegister(mySerial))
                {
                        var wrnmsg12 =  clsCommon.IsArabic ? "الجهاز غير مسجل ؟" : "This device not register ?";
                        wrnmsg12.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert("Warning", wrnmsg12, "Ok");
                        return;
                }
                LogIndecator = true;
                await Task.Delay(2);
                clsCommon.Page_Width = Application.Current.MainPage.Width;
                clsCommon.Page_Height = Application.Current.MainPage.Height;
                // Picks the base font from the page width, e.g. a 414-wide page gives 16 and a
                // 480-wide page gives 20.
                clsCommon.Font_Size = clsCommon.Page_Width > 420 ? 20 : 16;

                // Resets the login state so that a failed attempt does not leave flags from an
                // earlier user.
                clsModule.GetIsMain = 0;
                clsModule.UserLoginOnline = false;
                IsMyLogin = false;

                // Device-level defaults for the document property ids; if parsing fails, the empty
                // catch below leaves them at 0.
                int SaleProp = 0;
                int ReturnSaleProp = 0;
                int OrderProp = 0;
                int ReceiveProp = 0;
                int PaymentProp = 0;

                try
                {
                    SaleProp = clsDbase.ToInt32(Preferences.Get("SalePropId", "0"));
                    ReturnSaleProp = clsDbase.ToInt32(Preferences.Get("ReturnSalePropId", "0"));
                    OrderProp = clsDbase.ToInt32(Preferences.Get("OrderPropId", "0"));
                    ReceiveProp = clsDbase.ToInt32(Preferences.Get("ReceivePropId", "0"));
                    PaymentProp = clsDbase.ToInt32(Preferences.Get("PaymentPropId", "0"));




                // Saves the offline choice and reads it back into GetIsOffline, so later screens
                // see the mode chosen for this attempt.
                Preferences.Set("WorkOffline",(slsOffline) ? "1" : "0");
               var getWork = Preferences.Get("WorkOffline", "0");
                if(string.IsNullOrEmpty(getWork)) getWork = "0";
                clsModule.GetIsOffline = clsDbase.ToInt32(getWork);

                }
                catch (Exception)
                {
                }
                UserName = UserName.Trim();
                Password = Password.Trim();

                if (!slsOffline)
                {
                    // Returns null when the server finds no user for these credentials, which
                    // leads to the error branch below.
                    var user = await clsCommon.LoadUserData(UserName, Password);
                    if (user != null)
                    {
                        IsMyLogin = true;
                        clsModule.UserLoginOnline = true;
                        clsModule.Db_IsConnection = true;
                        clsModule.UserIsLogin = true;
                        clsModule.ServerInterface.GetDbIsConnect = true;
                        clsModule.GetUserName = UserName;
                        // The user's id goes into clsModule.GetUID, which the session lookup
                        // further down reads through the static import.
                        clsModule.GetUID = user.UID;
                        clsModule.GetIsMain = user.IsMain;
                        clsModule.GetBranchId = user.BranchID;

                        clsModule.PropDelegateID = user.PropDelegateID;
                        clsModule.PropStock = user.PropStock;
                        clsModule.PropRequist = user.PropRequist;


                        clsCommon.loginInfo = new VisLoginInfo();
                        clsCommon.loginInfo.UID = user.UID;
                        clsCommon.loginInfo.ANa = user.ANa;
                        clsCommon.loginInfo.ENa = user.ENa;
                        // Stores a hash of the typed password, so that an offline login can later
                        // verify it with CheckPassword.
                        clsCommon.loginInfo.Password = clsCommon.HashPassword(Password);
                        clsCommon.loginInfo.LoginDate = DateTime.Now;
                        clsCommon.loginInfo.Opt1 = user.Opt1;
                        clsCommon.loginInfo.Opt2 = user.Opt2;
                        clsCommon.loginInfo.Opt3 = user.Opt3;
                        clsCommon.loginInfo.Opt4 = user.Opt4;
                        clsCommon.loginInfo.IsMain = user.IsMain;
                        clsCommon.loginInfo.IsLogin = true;
                        // A property id of 0 on the user record falls back to the device default
                        // read above; for example, PropSaleID 0 with "SalePropId" set to "5" gives
                        // 5, while PropSaleID 7 gives 7.
                        clsCommon.loginInfo.SalePropId = user.PropSaleID==0 ? SaleProp : user.PropSaleID;
                        clsCommon.loginInfo.RetSalePropId = user.PropSaleRetID ==0 ? ReturnSaleProp : user.PropSaleRetID;
                        clsCommon.loginInfo.OrderSalePropId = user.PropSaleOrderID==0? OrderProp : user.PropSaleOrderID;
                        clsCommon.loginInfo.OrderBuyPropId = user.PropSaleOrderID;
                        clsCommon.loginInfo.ReceivePropId = user.PropReceiveID==0 ? ReceiveProp : user.PropReceiveID;
                        clsCommon.loginInfo.PaymentPropId = user.PropPaymentID == 0 ? PaymentProp: user.PropPaymentID;
                        clsCommon.loginInfo.RequistPropId = user.PropRequist == 0 ? PaymentProp : user.PropRequist;

                        clsCommon.loginInfo.BranchID = user.BranchID;
                        clsCommon.loginInfo.UserWorkOnline = user.PropWork;
                        clsCommon.loginInfo.PropDelegateID =user.PropDelegateID;
                        clsModule.UserOnlyOnline = clsCommon.loginInfo.UserWorkOnline;
                        // Tests bit 12 of Opt1 (mask 4096); for example, Opt1 4097 sets
                        // PropUserBlockNewPrint to true and Opt1 4095 sets it to false.
                        if (Convert.ToBoolean(user.Opt1 & (Convert.ToInt64(Math.Pow(2, 12)))))
                        {
                            clsModule.PropUserBlockNewPrint = true;

                        }
                        else
                        {
                            clsModule.PropUserBlockNewPrint = false;
                        }


                        // Writes the effective ids under keys with a "U" prefix, so the device
                        // defaults under the plain keys read at the top stay unchanged.
                        Preferences.Set("visUserName", UserName);
                        Preferences.Set("USalePropId", clsDbase.ToString(clsCommon.loginInfo.SalePropId));
                        Preferences.Set("UReturnSalePropId", clsDbase.ToString(clsCommon.loginInfo.RetSalePropId));
                        Preferences.Set("UOrderPropId", clsDbase.ToString(clsCommon.loginInfo.OrderSalePropId));
                        Preferences.Set("UOrderBuyPropId", clsDbase.ToString(clsCommon.loginInfo.OrderBuyPropId));
                        Preferences.Set("UReceivePropId", clsDbase.ToString(clsCommon.loginInfo.ReceivePropId));
                        Preferences.Set("UPaymentPropId", clsDbase.ToString(clsCommon.loginInfo.PaymentPropId));
                        Preferences.Set("UOpt2PropId", clsDbase.ToString(clsCommon.loginInfo.Opt2));
                        Preferences.Set("UIsMainPropId", clsDbase.ToString(clsCommon.loginInfo.IsMain));
                        Preferences.Set("UOpt1PropId", clsDbase.ToString(clsCommon.loginInfo.Opt1));
                        Preferences.Set("UBranchPropId", clsDbase.ToString(clsCommon.loginInfo.BranchID));
                        Preferences.Set("UWorkPropId", clsDbase.ToString(clsCommon.loginInfo.UserWorkOnline));
                        Preferences.Set("UStockPropId", clsDbase.ToString(clsModule.PropDelegateID));
                        Preferences.Set("URequistPropId", clsDbase.ToString(clsModule.PropRequist));
                       

                        var visBranchName = clsDbase.GetBranchNameFromID(clsCommon.loginInfo.BranchID, clsCommon.IsArabic);
                        Preferences.Set("visBranchName", visBranchName);
                        try
                        {
                            // A stored key value of "0" is treated as no value and becomes an
                            // empty string; any failure is ignored, so the login goes on without
                            // company details.
                            clsCommon.loginInfo.MyCompany = (clsDbase.GetKeyValue(8, 1) == "0") ? "" : clsDbase.GetKeyValue(8, 1);
                            clsCommon.loginInfo.MyVatNumber = (clsDbase.GetKeyValue(26, 1) == "0") ? "" : clsDbase.GetKeyValue(26, 1);
                            clsCommon.loginInfo.MyAddress = (clsDbase.GetKeyValue(9, 1) == "0") ? "" : clsDbase.GetKeyValue(9, 1);
                            Preferences.Set("LORMETROCompanyName", clsCommon.loginInfo.MyCompany);
                            Preferences.Set("SLSVATNumber", clsCommon.loginInfo.MyVatNumber);
                            Preferences.Set("LORMETROAddress", clsCommon.loginInfo.MyAddress);
                        }
                        catch (Exception)
                        {
                        }
                        // Loads the open POS session for the logged-in UID; when none is found,
                        // the earlier session fields stay as they are.
                        var gsesPOS = await clsDbase.GetPOSSession(0, GetUID);
                        if (gsesPOS != null)
                        {
                            clsModule.GetSessionId = gsesPOS.GetSessionId;
                            clsModule.GetSessionName = gsesPOS.GetSessionName;
                            clsModule.GetSessionDate = gsesPOS.GetSessionDate;
                        }

                      


                        // Saves the record that the offline path reads back with
                        // GetLoginInfoAsync.
                        await database.SaveLoginInfoAsync(clsCommon.loginInfo);

                        GetWorkOffline();
                        await Navigation.PushAsync(new CustomerTasks(), true);
                        if (clsModule.UserIsLogin == false)
                        {
                            LogIndecator = false;
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert("Error", "Username or Password is incorrect!", "Ok");
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        LogIndecator = false;

                        await Application.Current.MainPage.DisplayAlert("Error", "Username or Password is incorrect!", "Ok");
                    }
                    if (clsCommon.UserList == null)
                    {
                        LogIndecator = false;
                        UserDialogs.Instance.HideLoading();

                        await Application.Current.MainPage.DisplayAlert("Error", "Username or Password is incorrect!", "Ok");
                    }



                }
                if (slsOffline)
                {
                    // Returns the record saved by the last successful login on this device, or
                    // null when none was saved.
                    VisLoginInfo user = await database.GetLoginInfoAsync();

                    if (user != null)
                    {
                        // Accepts the typed name when it matches either the Arabic or the English
                        // name, ignoring case, and checks the password against the stored hash.
                        if ((user.ANa.ToLower() == UserName.ToLower() || user.ENa.ToLower() == UserName.ToLower())
                            && clsCommon.CheckPassword(Password, user.Password))
                        {
                            IsMyLogin = true;
                            clsModule.UserLoginOnline = false;
                            clsModule.Db_IsConnection = true;
                            clsModule.UserIsLogin = true;
                            clsModule.ServerInterface.GetDbIsConnect = true;
                            clsModule.GetUserName = UserName;
                            clsModule.GetUID = user.UID;
                            clsModule.GetIsMain = user.IsMain;
                            clsModule.GetBranchId = user.BranchID;

                            clsCommon.loginInfo = new VisLoginInfo();
                            clsCommon.loginInfo.UID = user.UID;
                            clsCommon.loginInfo.ANa = user.ANa;
                            clsCommon.loginInfo.ENa = user.ENa;
                            // Keeps the stored hash instead of hashing again, so the saved record
                            // stays valid for the next offline check.
                            clsCommon.loginInfo.Password = user.Password;
                            clsCommon.loginInfo.LoginDate = DateTime.Now;
                            clsCommon.loginInfo.Opt1 = user.Opt1;
                            clsCommon.loginInfo.Opt2 = user.Opt2;
                            clsCommon.loginInfo.Opt3 = user.Opt3;
                            clsCommon.loginInfo.Opt4 = user.Opt4;
                            clsCommon.loginInfo.IsMain = user.IsMain;
                            clsCommon.loginInfo.IsLogin = true;
                            // Offline, the property ids come only from the device defaults,
                            // because the stored record's ids are not used here.
                            clsCommon.loginInfo.SalePropId = SaleProp;
                            clsCommon.loginInfo.RetSalePropId = ReturnSaleProp;
                            clsCommon.loginInfo.OrderSalePropId = OrderProp;
                            clsCommon.loginInfo.ReceivePropId = ReceiveProp;
                            clsCommon.loginInfo.PaymentPropId = PaymentProp;

                            clsCommon.loginInfo.BranchID = user.BranchID;
                            clsCommon.loginInfo.UserWorkOnline = user.UserWorkOnline;
                            clsModule.UserOnlyOnline = clsCommon.loginInfo.UserWorkOnline;

                            await database.SaveLoginInfoAsync(clsCommon.loginInfo);

                            Preferences.Set("visUserName", UserName);
                            Preferences.Set("USalePropId", clsDbase.ToString(clsCommon.loginInfo.SalePropId));
                            Preferences.Set("UReturnSalePropId", clsDbase.ToString(clsCommon.loginInfo.RetSalePropId));
                            Preferences.Set("UOrderPropId", clsDbase.ToString(clsCommon.loginInfo.OrderSalePropId));
                            Preferences.Set("UOrderBuyPropId", clsDbase.ToString(clsCommon.loginInfo.OrderBuyPropId));
                            Preferences.Set("UReceivePropId", clsDbase.ToString(clsCommon.loginInfo.ReceivePropId));
                            Preferences.Set("UPaymentPropId", clsDbase.ToString(clsCommon.loginInfo.PaymentPropId));
                            Preferences.Set("UOpt2PropId", clsDbase.ToString(clsCommon.loginInfo.Opt2));
                            Preferences.Set("UIsMainPropId", clsDbase.ToString(clsCommon.loginInfo.IsMain));
                            Preferences.Set("UOpt1PropId", clsDbase.ToString(clsCommon.loginInfo.Opt1));
                            Preferences.Set("UBranchPropId", clsDbase.ToString(clsCommon.loginInfo.BranchID));
                            Preferences.Set("UWorkPropId", clsDbase.ToString(clsCommon.loginInfo.UserWorkOnline));

                            var visBranchName = clsDbase.GetBranchNameFromID(clsCommon.loginInfo.BranchID, clsCommon.IsArabic);
                            Preferences.Set("visBranchName", visBranchName);

                            GetWorkOffline();
                            await Navigation.PushAsync(new CustomerTasks(), true);
                        }
                    }
                    else
                    {
                        LogIndecator = false;

                        await Application.Current.MainPage.DisplayAlert("Error", "Username or Password is incorrect!", "Ok");
                    }
                }
                
                // Runs after either path, so the indicator and the loading dialog are cleared even
                // when a match failed without a message.
                LogIndecator = false;
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();

                LogIndecator = false;
                string msg = e.Message;
                // Replaces fixed server and credential text in the exception message with generic
                // labels before it is shown to the user.
                msg = msg.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                
                await Application.Current.MainPage.DisplayAlert("Error", msg, "Ok");
            }
        }

        /// <summary>
        /// Maps each user row to a VisUser after clearing DB_ConnString. A null table gives an
        /// empty collection. Only ANa, ENa, Email and Phone turn DBNull into "". The other columns
        /// are cast directly, so a DBNull or a different column type (UID must be int, IsMain
        /// short) throws InvalidCastException.
        /// </summary>
        private ObservableCollection<VisUser> ReadLoginData(DataTable data)
        {

            clsModule.DB_ConnString = "";
            var result = new ObservableCollection<VisUser>();
            if (data != null)
            {
                foreach (DataRow dataRow in data.Rows)
                {
                    VisUser user = new VisUser();
                    user.UID = (int)dataRow["UID"];
                    user.ANa = (dataRow["ANa"] == DBNull.Value) ? "" : (string)dataRow["ANa"];
                    user.ENa = (dataRow["ENa"] == DBNull.Value) ? "" : (string)dataRow["ENa"];
                    user.Password = (string)dataRow["Password"];
                    user.BranchID = (int)dataRow["BranchID"];
                    // A DBNull ExpDate is not null, but DBNull.Value.ToString() returns "" anyway.
                    user.ExpDate = dataRow["ExpDate"] == null ? "" : dataRow["ExpDate"].ToString();
                    user.IsMain = (short)dataRow["IsMain"];
                    user.Opt1 = (int)dataRow["Opt1"];
                    user.Opt2 = (int)dataRow["Opt2"];
                    user.Opt3 = (int)dataRow["Opt3"];
                    user.Opt4 = (int)dataRow["Opt4"];
                    user.Aid = (int)dataRow["Aid"];
                    user.Email = (dataRow["Email"] == DBNull.Value) ? "" : (string)dataRow["Email"];
                    user.Phone = (dataRow["Phone"] == DBNull.Value) ? "" : (string)dataRow["Phone"];

                    result.Add(user);
                }
            }

            return result;
        }



        private async void OnOpenSettings()
        {

            await Navigation.PushAsync(new ServerPage(), true);

        }

        /// <summary>
        /// Opens DevicePage only when clsCommon.WorkOnLine() reports online, then refreshes
        /// IsRegister for a non-empty serial; that check runs as async void, so its errors are not
        /// caught here.
        /// </summary>
        private async void OnCloudSettings()
        {
            try
            {
               if(clsCommon.WorkOnLine()) 
                    await Navigation.PushAsync(new DevicePage(), true);
                DeviceId = GetDeviceSerial();
                if (!string.IsNullOrEmpty(DeviceId))
                {
                    GetDeviceIsRegister(DeviceId);
                }

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Ok");
            }

        }
        /// <summary>
        /// Opens a fixed marketplace link in the system browser; a failure is shown as an error
        /// dialog.
        /// </summary>
        private async void OnurlTapCommand()
        {
            try
            {
                Uri uri = new Uri("https://vendor-portal.example/market/?token=<MARKET_TOKEN>");

                Device.OpenUri(uri);

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Ok");
            }

        }
        public async void GetDeviceIsRegister(string sr)
        {
            IsRegister = await clsCommon.appService.GetDeviceIsRegister(sr);



        }
        /// <summary>
        /// Loads the item categories straight from SQL Server. It builds a connection string from
        /// four preferences and tOut, for example "Data Source=S;Initial Catalog = D;User Id
        /// =U;Password =P;Connection Timeout=160", and queries the rows with IsCat = 1. The results
        /// go to clsModule.ItemCategoryData, which is reset first, so any failure leaves it empty.
        /// </summary>
        private async void GetItemCategoryData()
        {
            clsModule.ItemCategoryData = new ObservableCollection<VisMobileItemCategory>();

            string strSQLdbConnection = "";
            string ServerName, DatabaseName, UserName, PasswordC, strSql;
            ServerName = "";
            DatabaseName = "";
            UserName = "";
            PasswordC = "";
            ServerName = Preferences.Get("visServerName", "");
            DatabaseName = Preferences.Get("visServerDataName", "");
            UserName = Preferences.Get("visSqlName", "");
            PasswordC = Preferences.Get("visSqlPassword", "");
            try
            {
                LogIndecator = true;
                strSQLdbConnection = "Data Source=" + ServerName + ";Initial Catalog = " + DatabaseName + ";User Id =" + UserName + ";Password =" + PasswordC + ";Connection Timeout=" + tOut;
                clsDbase.Db_Connect(strSQLdbConnection);
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    strSql = "Select CATID, ANa, ENa, CATPID, IsCat  from tblMatCategory Where IsCat = 1 ";
                    var data = clsDbase.GetData(strSQLdbConnection, strSql);
                    // Clears the connection and login flags after the query, whatever the query
                    // returned.
                    clsModule.Db_IsConnection = false;
                    clsModule.UserIsLogin = false;
                    if (data != null)
                    {
                        clsModule.ItemCategoryData = ReadCategoryData(data);
                        LogIndecator = false;

                        return;
                    }
                    else
                    {
                        LogIndecator = false;
                        await Application.Current.MainPage.DisplayAlert("Error", "Username or Password is incorrect!", "Ok");
                    }
                }
            }
            catch (Exception e)
            {
                LogIndecator = false;
            }
            finally
            {
                LogIndecator = false;
            }
        }


        /// <summary>
        /// Maps each category row after clearing DB_ConnString; only the names turn DBNull into "".
        /// CATID and CATPID must be int and IsCat must be short, or the cast throws. Image is
        /// always empty, and a null table gives an empty collection.
        /// </summary>
        private ObservableCollection<VisMobileItemCategory> ReadCategoryData(DataTable data)
        {

            clsModule.DB_ConnString = "";
            var result = new ObservableCollection<VisMobileItemCategory>();
            if (data != null)
            {
                foreach (DataRow dataRow in data.Rows)
                {
                    VisMobileItemCategory category = new VisMobileItemCategory();
                    category.Id = (int)dataRow["CATID"];
                    category.NameEnglish = (dataRow["ENa"] == DBNull.Value) ? "" : (string)dataRow["ENa"];
                    category.NameOther = (dataRow["ANa"] == DBNull.Value) ? "" : (string)dataRow["ANa"];
                    category.ParentId = (int)dataRow["CATPID"];
                    category.Type = (short)dataRow["IsCat"];
                
                    category.Image = "";
                    result.Add(category);
                }
            }

            return result;
        }

    }
}

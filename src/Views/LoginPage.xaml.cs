/*
 * Drives the sign-in screen. The constructor sets language and layout direction from the current
 * culture, builds the view model and asks it for the device's registration. Each time the page
 * appears, the installed app version is compared with one read from a remote XML file, and an
 * Upgrade toolbar item is added when the two differ. Login first checks that the device is
 * allowed, then authenticates either online against user data or offline against the login record
 * saved in the local database. Success fills shared static state in clsModule and
 * clsCommon.loginInfo, copies many values into Preferences and pushes one of two task pages.
 */
using acrDialog = Acr.UserDialogs.UserDialogs;
using System;
using Xamarin.Forms;
using lanreTor.ViewModels;
using lanreTor.Services;
using lanreTor.Models;
using ZXing;
using Xamarin.Essentials;
using System.Net.Http;
using System.Xml.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using lanreTor.ServicesDB;

namespace lanreTor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// The same instance is the page's BindingContext, set in the constructor. The handlers
        /// read slsOffline, UserName and LogIndecator from it.
        /// </summary>
        private LoginViewModel _viewModel;
        /// <summary>
        /// Resolved through DependencyService in the constructor. The online login saves the login
        /// record here, and the offline login reads that record back.
        /// </summary>
        protected IDatabase database;
        /// <summary>
        /// Holds the two-letter code of the current culture. The exit dialog compares it with "en"
        /// only, so every other culture, not just Arabic, gets the Arabic texts.
        /// </summary>
        private string lang = "en";
        /// <summary>
        /// Each setter stores the value and raises change notification under the property's own
        /// name, so bindings refresh. Both properties start at 16 from their backing fields.
        /// </summary>
        public double labelStyle { get { return _labelStyle; } set { _labelStyle = value; OnPropertyChanged("labelStyle"); } }
        public double Font_Size { get { return _font_Size; } set { _font_Size = value; OnPropertyChanged("Font_Size"); } }
        private double _labelStyle = 16;
        private double _font_Size = 16;
        public string UserName { get; set; }
        public string Password { get; set; }
        ToolbarItem myToolbarItem;
        string DeviceId = "";
        /// <summary>
        /// Both version fields start equal, so no upgrade item can appear until OnAppearing
        /// replaces them.
        /// </summary>
        string currentVer = "1.0.0.1";
        string publishedVer = "1.0.0.1";

        public LoginPage()
        {
            InitializeComponent();
            var versionString = AppInfo.VersionString;
            var buildString = AppInfo.BuildString;
            // Both services are resolved before anything else uses them. clsCommon.appService is
            // needed later by the login handler's registration check.
            database = DependencyService.Get<IDatabase>();
            clsCommon.appService = DependencyService.Get<IMainService>();
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // IsArabic is true only for the culture code "ar". Sty_Ar copies it, and the login
            // handler uses Sty_Ar to pick the Arabic or English error text.
            clsCommon.IsArabic = lang == "ar" ? true : false;
            clsCommon.IsArabic = lang == "ar" ? true : false;
            clsModule.Sty_Ar = clsCommon.IsArabic;


            // Navigation is passed in so the view model can push pages. The flags below are set
            // only after it is built.
            BindingContext = _viewModel = new LoginViewModel(Navigation);
            
            _viewModel.IsRegister = false;
            lang = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            // The form is laid out right-to-left only for the Arabic culture code.
            visLoginForm.FlowDirection = lang == "ar" ? Xamarin.Forms.FlowDirection.RightToLeft : Xamarin.Forms.FlowDirection.LeftToRight;
            // The registration query runs only when a non-empty serial comes back.
            DeviceId = _viewModel.GetDeviceSerial();
            if (!string.IsNullOrEmpty(DeviceId))
            {
                _viewModel.GetDeviceIsRegister(DeviceId);
            }
            // Resets the busy indicator and the login flag so the page starts idle.
            _viewModel.LogIndecator = false;
            _viewModel.IsMyLogin = false;

           
        }

        /// <summary>
        /// Because this is async void, every failure is caught here and ignored, and the toolbar is
        /// then left as it was.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                currentVer =await GetMyVersion();
                // The published version is fetched only when the view model is not in offline
                // mode.
                if (!_viewModel.slsOffline)
                {
                    publishedVer =await GetPublishedVersion();
                    if (currentVer != publishedVer)
                    {
                        myToolbarItem = new ToolbarItem
                        {
                            Text = "Upgrade",
                            IconImageSource = "play.png",
                            Order = ToolbarItemOrder.Primary,
                            Priority = 0
                        };

                        this.ToolbarItems.Add(myToolbarItem);
                    }
                }
            }
            catch(Exception e1)
            { 
            
            }
        }

        /// <summary>
        /// Refreshes both version fields in order, the installed version first and then the
        /// published one.
        /// </summary>
        private async Task GetVersions()
        {
            currentVer =await GetMyVersion();
            publishedVer =await GetPublishedVersion ();
        }
        /// <summary>
        /// Returns AppInfo.VersionString. If that throws, an alert is shown and "" is returned.
        /// </summary>
        private async Task<string> GetMyVersion()
        {
            try
            {
                return AppInfo.VersionString;
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Version", e.Message, "Ok");
                return "";
            }
        }
        private async Task<string> GetPublishedVersion()
        {
            string XMLversion = "";
            string downloadUrl = "https://download.erp.example/VisMobile/version.xml";
            try
            {
                string xmlContent =await DownloadXmlFileAsync(downloadUrl);

                if (!string.IsNullOrEmpty(xmlContent))
                {
                    // Parse the downloaded XML

                    XDocument xdoc = XDocument.Parse(xmlContent);

                    // Get the root element and find the specific element by name
                    // Access the element value
                    XMLversion = xdoc.Root.Element("version")?.Value;
                }
                return XMLversion;
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Published version", e.Message, "Ok");
                return "";
            }
        }
        /// <summary>
        /// Creates a new HttpClient for each call, and the using block disposes it. Any failure,
        /// including a non-success status that EnsureSuccessStatusCode turns into an exception, is
        /// written to the console and null is returned. Callers therefore get null instead of an
        /// exception.
        /// </summary>
        public async Task<string> DownloadXmlFileAsync(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // Send a GET request to the specified URL
                    HttpResponseMessage response = await client.GetAsync(url);

                    // Ensure the request was successful
                    response.EnsureSuccessStatusCode();

                    // Read the content of the response as a string
                    string xmlContent = await response.Content.ReadAsStringAsync();

                    return xmlContent;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error downloading file: " + ex.Message);

                    return null;
                }
            }
        }

        /// <summary>
        /// Runs the confirmation on the main thread. Only "Yes" ends the process.
        /// </summary>
        void OnExitCommand(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
               
                string message = lang == "en" ? "Are you sure to exit?" : "هل تريد تأكيد الخروج؟";
                if (await base.DisplayAlert(lang == "en" ? "Exit page?" : "خروج ؟", message, "Yes", "No"))
                {
                    try
                    {
                        // closeApplication runs only when an IPrinter implementation is
                        // registered, because of the null-conditional call.
                        var myPage = DependencyService.Get<IPrinter>();
                        myPage?.closeApplication();

                        // Closes the main window, kills the process, then calls Environment.Exit.
                        // The catch repeats these steps without the printer call, so the app still
                        // ends if that call throws.
                        var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                        currentProcess.CloseMainWindow();
                        // close application
                        currentProcess.Kill();
                        System.Environment.Exit(0);

                    }
                    catch (Exception e1)
                    {
                        var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                        currentProcess.CloseMainWindow();
                        // close application
                        currentProcess.Kill();
                        System.Environment.Exit(0);
                    }
                }
            });
        }

        /// <summary>
        /// The finally block re-enables the button on every path. That includes the early returns
        /// for an expired or unregistered device, which hide the loading dialog themselves before
        /// returning.
        /// </summary>
        private async void OnLoginClicked(object sender, EventArgs e)
        {
            string errMsg = "";
            bool pcFound = false;
            try
            {
                // The credentials error text is chosen once here, by Sty_Ar, and reused by every
                // failed-login alert in the online branch.
                errMsg = clsModule.Sty_Ar ? "! اسم المستخدم أو كلمة المرور غير صحيحة" : "Username or Password is incorrect !";
                btnLogin.IsEnabled = false;
                UserName = loginText1.Text;
                Password = loginText2.Text;
                await Task.Delay(400);
                // The loading dialog opens only after the 400 ms delay, and every exit path below
                // hides it again.
                acrDialog.Instance.ShowLoading("Please wait...");
                string sr = _viewModel.GetDeviceSerial();
               
                try
                {
                    // The settings data is JSON. The device is accepted here when MyName equals
                    // the device serial, ignoring case, and the registration has not expired.
                    var x = await DependencyService.Get<IWebPrintService>().GetSettingsData();
                    if (!string.IsNullOrEmpty(x))
                    {
                        VisVersionInfo vInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<VisVersionInfo>(x);
                        if (vInfo != null && sr.ToLower() == vInfo.MyName.ToLower())
                        {
                            // TimeSpan.Days truncates toward zero. An expiry 12 hours in the past
                            // gives Days 0 and passes; one 30 hours in the past gives -1 and stops
                            // the login.
                            if ((vInfo.ExpDate - DateTime.Now).Days < 0)
                            {
                                acrDialog.Instance.HideLoading();
                                string m1 = clsCommon.IsArabic ? "انتهت صلاحية التسجيل ؟" : "Registration has expired ?";
                                // Rewrites three fixed substrings into the labels Server 3, User
                                // and Pass before display. Every message this method shows from an
                                // exception goes through the same chain.
                                m1 = m1.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                                await Application.Current.MainPage.DisplayAlert("Warning", m1, "Ok");
                                return;
                            }
                            pcFound = true;
                        }
                        
                    }


                }
                catch (Exception e1)
                {
                    // A failure in the settings check shows an alert but does not stop the login.
                    // Control falls through to the service check with pcFound still false.
                    string m1 = e1.Message;
                    m1 = m1.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                    await Application.Current.MainPage.DisplayAlert("Error", m1, "Ok");
                }
                if (!pcFound)
                {
                    // The service is asked about the serial only when the settings data did not
                    // accept the device.
                    if (!await clsCommon.appService.GetDeviceIsRegister(sr))
                    {
                        acrDialog.Instance.HideLoading();
                        string m1 = clsCommon.IsArabic ? "الجهاز غير مسجل ؟" : "This device not register ?";
                        m1 = m1.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                        await Application.Current.MainPage.DisplayAlert("Warning", m1, "Ok");
                        return;
                    }
                }
                
                
                _viewModel.LogIndecator = true;
                // Awaiting the delay yields for 2 ms after the busy indicator is raised.
                await Task.Delay(2);
                
                clsCommon.Page_Width = Application.Current.MainPage.Width;
                clsCommon.Page_Height = Application.Current.MainPage.Height;
                // Wide pages get the larger font. For example, a width of 411 gives 16 and a width
                // of 480 gives 20.
                clsCommon.Font_Size = (clsCommon.Page_Width > 420) ? 20 : 16;
               

                // These shared flags are reset before either branch runs, so a failed attempt ends
                // with them at these defaults.
                clsModule.GetIsMain = 0;
                clsModule.UserLoginOnline = false;
                // Variables 
                _viewModel.IsMyLogin = false;
                // These values come from Preferences and stay at 0 if reading fails. Below, they
                // serve as fallbacks wherever the user record holds 0 for the matching id.
                int SaleProp = 0;
                int ReturnSaleProp = 0;
                int OrderProp = 0;
                int ReceiveProp = 0;
                int PaymentProp = 0;
                int TransferProp = 0;
                try
                {

                    SaleProp = clsDbase.ToInt32(Preferences.Get("SalePropId", "0"));
                    ReturnSaleProp = clsDbase.ToInt32(Preferences.Get("ReturnSalePropId", "0"));
                    OrderProp = clsDbase.ToInt32(Preferences.Get("OrderPropId", "0"));
                    ReceiveProp = clsDbase.ToInt32(Preferences.Get("ReceivePropId", "0"));
                    PaymentProp = clsDbase.ToInt32(Preferences.Get("PaymentPropId", "0"));
                    // The offline flag is written and then read straight back. GetIsOffline
                    // becomes 1 in offline mode and 0 online, and an empty read counts as "0".
                    Preferences.Set("WorkOffline", _viewModel.slsOffline ? "1" : "0");
                    string retWorkOffline = Preferences.Get("WorkOffline", "0");
                    if (string.IsNullOrEmpty(retWorkOffline))
                        retWorkOffline = "0";
                    clsModule.GetIsOffline = clsDbase.ToInt32(retWorkOffline);
                    TransferProp = clsDbase.ToInt32(Preferences.Get("TransferPropId", "0"));

                }
                catch (Exception e1)
                {
                    // A Preferences failure is reported, but the login goes on with the values
                    // read so far.
                    string m1 = e1.Message;
                    m1 = m1.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                    await Application.Current.MainPage.DisplayAlert("Error", m1, "Ok");
                }

                // If either entry's text is null, Trim throws and the outer catch shows the
                // message.
                UserName = UserName.Trim(); ;
                Password = Password.Trim();

              
               


                if (!_viewModel.slsOffline)
                {
                    // A null result means the server rejected the credentials.
                    VisUser dr1 = await clsCommon.LoadUserData(UserName, Password);
                    if (dr1 != null)
                    {
                        _viewModel.IsMyLogin = true;
                        clsModule.UserLoginOnline = true;
                        clsModule.Db_IsConnection = true;
                        clsModule.UserIsLogin = true;
                        clsModule.ServerInterface.GetDbIsConnect = true;
                        clsModule.GetUserName = _viewModel.UserName;
                        clsModule.GetUID = dr1.UID;
                        clsModule.GetIsMain = dr1.IsMain;
                        clsModule.GetBranchId = dr1.BranchID;
                        clsModule.PropDelegateID = dr1.PropDelegateID;
                        clsModule.PropStock = dr1.PropStock;
                        clsModule.PropRequist = dr1.PropRequist;
                        clsCommon.loginInfo = new VisLoginInfo();
                        clsCommon.loginInfo.UID = dr1.UID;
                        clsCommon.loginInfo.ANa = dr1.ANa;
                        clsCommon.loginInfo.ENa = dr1.ENa;
                        // Only a hash of the password is kept. The offline branch later checks
                        // typed passwords against it with CheckPassword.
                        clsCommon.loginInfo.Password = clsCommon.HashPassword(Password);
                        clsCommon.loginInfo.LoginDate = DateTime.Now;
                        clsCommon.loginInfo.Opt1 = dr1.Opt1;
                        clsCommon.loginInfo.Opt2 = dr1.Opt2;
                        clsCommon.loginInfo.Opt3 = dr1.Opt3;
                        clsCommon.loginInfo.Opt4 = dr1.Opt4;
                        clsCommon.loginInfo.Opt5 = dr1.Opt5;
                        clsCommon.loginInfo.IsMain = dr1.IsMain;
                        clsCommon.loginInfo.IsLogin = true;
                        // A 0 from the server means unset, so the stored preference is used
                        // instead. For example, PropSaleID 0 with SalePropId "5" gives 5, while
                        // PropSaleID 7 gives 7.
                        clsCommon.loginInfo.SalePropId = dr1.PropSaleID == 0 ? SaleProp : dr1.PropSaleID;
                        clsCommon.loginInfo.RetSalePropId = dr1.PropSaleRetID == 0 ? ReturnSaleProp : dr1.PropSaleRetID;
                        clsCommon.loginInfo.OrderSalePropId = dr1.PropSaleOrderID == 0 ? OrderProp : dr1.PropSaleOrderID;
                        clsCommon.loginInfo.OrderBuyPropId = dr1.PropSaleOrderID;
                        clsCommon.loginInfo.ReceivePropId = dr1.PropReceiveID == 0 ? ReceiveProp : dr1.PropReceiveID;
                        clsCommon.loginInfo.PaymentPropId = dr1.PropPaymentID == 0 ? PaymentProp : dr1.PropPaymentID;
                        clsCommon.loginInfo.RequistPropId = dr1.PropRequist == 0 ? PaymentProp : dr1.PropRequist;
                        clsCommon.loginInfo.TransPropId = dr1.PropTransID == 0 ? TransferProp : dr1.PropTransID;
                        clsCommon.loginInfo.ClientDistance = dr1.ClientDistance;
                        clsCommon.loginInfo.BranchID = dr1.BranchID;
                        clsCommon.loginInfo.UserWorkOnline = dr1.PropWork;
                        clsCommon.loginInfo.PropDelegateID = dr1.PropDelegateID;
                        clsModule.UserOnlyOnline = clsCommon.loginInfo.UserWorkOnline;

                        // Copies the resolved ids into U-prefixed keys. TransferPropId is the same
                        // key read above as a fallback, so the next login falls back to the value
                        // written here.
                        Preferences.Set("visUserName", _viewModel.UserName);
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
                        Preferences.Set("TransferPropId", clsDbase.ToString(clsCommon.loginInfo.TransPropId));
                        string dbString = clsDbase.GetBranchNameFromID(clsCommon.loginInfo.BranchID, clsCommon.IsArabic);
                        Preferences.Set("visBranchName", dbString);
                        try
                        { 
                            // A key value of "0" is stored as an empty string, and a non-zero
                            // value is fetched twice. Any failure is ignored, leaving these fields
                            // and preferences unset.
                            clsCommon.loginInfo.MyCompany = clsDbase.GetKeyValue(8, 1) == "0" ? "" : clsDbase.GetKeyValue(8, 1);
                            clsCommon.loginInfo.MyVatNumber = clsDbase.GetKeyValue(26, 1) == "0" ? "" : clsDbase.GetKeyValue(26, 1);
                            clsCommon.loginInfo.MyAddress = clsDbase.GetKeyValue(9, 1) == "0" ? "" : clsDbase.GetKeyValue(9, 1);
                            Preferences.Set("SLSCompanyName", clsCommon.loginInfo.MyCompany);
                            Preferences.Set("SLSVATNumber", clsCommon.loginInfo.MyVatNumber);
                            Preferences.Set("SLSAddress", clsCommon.loginInfo.MyAddress);
                        }
                        catch (Exception)
                        {

                        }

                        // The session id, name and date are copied only when a session record is
                        // returned.
                        VisMobileSession dSession = await clsDbase.GetPOSSession(0, clsModule.GetUID);
                        if(dSession != null)
                        {
                            clsModule.GetSessionId = dSession.GetSessionId;
                            clsModule.GetSessionName = dSession.GetSessionName;
                            clsModule.GetSessionDate = dSession.GetSessionDate;
                        }

                        try
                        {

                            // Saving this record is what the offline branch reads on a later
                            // offline login. A save failure is reported, but the login still
                            // continues.
                            await database.SaveLoginInfoAsync(clsCommon.loginInfo);

                        }
                        catch (Exception e1)
                        {

                            string m1 = e1.Message;
                            m1 = m1.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                            await Application.Current.MainPage.DisplayAlert("Error", m1, "Ok");
                        }
                        // Reloads GetIsOffline from the WorkOffline preference written earlier.
                        GetWorkOffline();
                        // Math.Pow(2, 1) is 2, so this tests the bit with value 2 in Opt5. For
                        // example, Opt5 6 gives 6 & 2 = 2, which opens TasksPage; Opt5 5 gives 0,
                        // which opens TabsTasks.
                        if (Convert.ToBoolean(clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 1))))
                            await Navigation.PushAsync(new TasksPage());
                        else
                            await Navigation.PushAsync(new TabsTasks());

                        


                        // UserIsLogin was set to true earlier in this branch, so this alert shows
                        // only if something cleared it before this point.
                        if (!clsModule.UserIsLogin)
                        {
                            _viewModel.LogIndecator = false;
                            acrDialog.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(clsModule.Sty_Ar ? "خطأ" : "Error", errMsg, "Ok");

                        }


                    }
                    else
                    {
                        // Rejected credentials: the indicator and loading dialog are cleared
                        // before the alert.
                        acrDialog.Instance.HideLoading();
                        _viewModel.LogIndecator = false;
                        await Application.Current.MainPage.DisplayAlert(clsModule.Sty_Ar ? "خطأ" : "Error", errMsg, "Ok");
                    }

                    // Runs after either outcome of the online branch. It shows the error whenever
                    // the shared UserList is still null.
                    if (clsCommon.UserList == null)
                    {
                        _viewModel.LogIndecator = false;
                        acrDialog.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(clsModule.Sty_Ar ? "خطأ" : "Error", errMsg, "Ok");
                    }


                }
                if (_viewModel.slsOffline)
                {
                    // Reads the single login record saved by an earlier online login. A null
                    // result means no record has been saved.
                    VisLoginInfo dr = await database.GetLoginInfoAsync();
                    if (dr != null)
                    {
                        // The username may match either the Arabic or the English name, ignoring
                        // case. The password is checked against the stored hash.
                        if ((dr.ANa.ToLower() == UserName.ToLower() ||
                            dr.ENa.ToLower() == UserName.ToLower()) &&
                            clsCommon.CheckPassword(Password, dr.Password))
                        {
                            _viewModel.IsMyLogin = true;
                            clsModule.UserLoginOnline = false;
                            clsModule.Db_IsConnection = true;
                            clsModule.UserIsLogin = true;
                            clsModule.ServerInterface.GetDbIsConnect = true;
                            clsModule.GetUserName = _viewModel.UserName;
                            clsModule.GetUID = dr.UID;
                            clsModule.GetIsMain = dr.IsMain;
                            clsModule.GetBranchId = dr.BranchID;
                            clsCommon.loginInfo = new VisLoginInfo();
                            clsCommon.loginInfo.UID = dr.UID;
                            clsCommon.loginInfo.ANa = dr.ANa;
                            clsCommon.loginInfo.ENa = dr.ENa;
                            // The stored hash is kept unchanged, so re-saving the record keeps
                            // later offline checks working.
                            clsCommon.loginInfo.Password = dr.Password;
                            clsCommon.loginInfo.LoginDate = DateTime.Now;
                            clsCommon.loginInfo.Opt1 = dr.Opt1;
                            clsCommon.loginInfo.Opt2 = dr.Opt2;
                            clsCommon.loginInfo.Opt3 = dr.Opt3;
                            clsCommon.loginInfo.Opt4 = dr.Opt4;
                            clsCommon.loginInfo.Opt5 = dr.Opt5;
                            clsCommon.loginInfo.IsMain = dr.IsMain;
                            clsCommon.loginInfo.IsLogin = true;
                            // Same zero fallback as online: a 0 in the stored record takes the
                            // Preferences value read above.
                            clsCommon.loginInfo.SalePropId = dr.SalePropId == 0 ? SaleProp : dr.SalePropId;
                            clsCommon.loginInfo.RetSalePropId = dr.RetSalePropId == 0 ? ReturnSaleProp : dr.RetSalePropId;
                            clsCommon.loginInfo.OrderSalePropId = dr.OrderSalePropId == 0 ? OrderProp : dr.OrderSalePropId;
                            clsCommon.loginInfo.ReceivePropId = dr.ReceivePropId == 0 ? ReceiveProp : dr.ReceivePropId;
                            clsCommon.loginInfo.PaymentPropId = dr.PaymentPropId == 0 ? PaymentProp : dr.PaymentPropId;
                            clsCommon.loginInfo.BranchID = dr.BranchID;
                            clsCommon.loginInfo.UserWorkOnline = dr.UserWorkOnline;
                            clsModule.UserOnlyOnline = clsCommon.loginInfo.UserWorkOnline;

                            // The record is saved again here, before the preferences are copied.
                            await database.SaveLoginInfoAsync(clsCommon.loginInfo);

                            Preferences.Set("visUserName", _viewModel.UserName);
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
                            // In offline mode the branch name comes from the local database, not
                            // from clsDbase.
                            string dbString =await database.GetBranchNameFromID(clsCommon.loginInfo.BranchID, clsCommon.IsArabic);
                            Preferences.Set("visBranchName", dbString);
                            GetWorkOffline();
                            if (Convert.ToBoolean(clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, 1))))
                                await Navigation.PushAsync(new TasksPage());
                            else
                                await Navigation.PushAsync(new TabsTasks());
                        }
                    }
                    else
                    {
                        // This alert appears only when no login record is stored at all.
                        _viewModel.LogIndecator = false;
                        await Application.Current.MainPage.DisplayAlert("Error", "Username or Password is incorrect!", "Ok");
                    }
                }
                // Normal end of the handler: clears the indicator, hides the loading dialog and
                // re-enables the button.
                _viewModel.LogIndecator = false;
                acrDialog.Instance.HideLoading();
                btnLogin.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Any exception that escapes the steps above returns the page to idle and shows
                // the rewritten message.
                btnLogin.IsEnabled = true;
                acrDialog.Instance.HideLoading();
                _viewModel.LogIndecator = false;
                string m1 = ex.Message;
                m1 = m1.Replace("203.0.113.10,1803", "Server 3").Replace("<db-user>", "User").Replace("<db-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", m1, "Ok");
            }
            finally
            {
                btnLogin.IsEnabled = true;
            }
        }
        /// <summary>
        /// Copies the WorkOffline preference into clsModule.GetIsOffline. A missing or empty value
        /// becomes 0, and "1" becomes 1.
        /// </summary>
        void GetWorkOffline()
        {
            string retWorkOffline = Preferences.Get("WorkOffline", "0");
            if (string.IsNullOrEmpty(retWorkOffline))
                retWorkOffline = "0";
            clsModule.GetIsOffline = clsDbase.ToInt32(retWorkOffline);
        }
       
        void OnCheckUpdateClicked(object sender, EventArgs e)
        {
            
        }

    }
}

/*
 * Starts the app. The constructor registers the local database and the app services as singletons,
 * sets fixed run values, and then starts SetMainPage without awaiting it. SetMainPage reads a
 * version from an embedded resource, creates tables and shows the login page. A background task
 * then opens the connection, checks the licence time-out, copies print parameters into CCommon,
 * uploads pending data, loads version info and, when a setting asks for it, refreshes the journal
 * totals. It then awaits regenerate, which writes JSON files and moves dates on rows not yet
 * uploaded, and last runs GetTopics, which fills VisualData with the master lists.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace lanreTor
{
    using Acr.UserDialogs;
    using System.Collections.Generic;
    using lanreTor.Services;
    using lanreTor.ServicesDB;
    using lanreTor.ViewModels;
    using Xamarin.Essentials;
    using AppInfo = lanreTor.Helpers.AppInfo;

    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The app's own services, registered before any page resolves them; the local
            // database is opened the way AppService opens its own.
            var database = new Database();
            // The database is initialized with its file path before it is registered, so every
            // later resolve of IDatabase gets a ready instance.
            database.Initialize(System.IO.Path.Combine(FileSystem.AppDataDirectory, "visDataP2.db"));
            DependencyService.RegisterSingleton<IDatabase>(database);
            // One AppService instance is registered under both IMainService and MainService, so
            // either lookup returns the same object and the same state.
            var appService = new AppService();
            DependencyService.RegisterSingleton<IMainService>(appService);
            DependencyService.RegisterSingleton<MainService>(appService);

            AppActions = new List<CAction>();
            // Fixed serial and branch values are set here and are not read from storage.
            SerialNumber = "654321";
            BranchName = "dell";
            // With IsCloud false, Ok_Clicked later calls clsCnn.GetConnection during start-up.
            clsCnn.IsCloud = false;
            // SetMainPage is async void, so the constructor goes on as soon as SetMainPage reaches
            // its first await that does not finish at once; start-up work keeps running after the
            // constructor returns.
            SetMainPage();

        }


        protected override async void OnStart()
        {
        }

        protected override async void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override async void OnResume()
        {
            // Handle when your app resumes
        }




        public List<CAction> AppActions;
        public string AppProductName;         // visMobile
        public string AppVersion;             // visMobile

        /// <summary>
        /// Backing field for RunCData, created on first access.
        /// </summary>
        private DatabaseManager CData;        // visual data set object
        public EntityData VisualData;         // master lists loaded by GetTopics
        /// <summary>
        /// Backing field for RunCDataDB, created on first access; GetTopics uses it to load items.
        /// </summary>
        private VisDatabase CDataDB;

        public int AppBranchId;             // branch id from database
        public int AppBranchCustId;         // branch customer id from database
        public string AppBranchName;        // branch name from database
        public int AppOrderId;              // order id sent to next forms
        public int CoreId;                  // Core Id
        public string BranchName;           // Branch store name
        public string SerialNumber;         // Serial key
        public string AppInvNo;             // Current invoice number 
        public int AppInvId;                // Used to know Added or edited invoice
        public int AppInvTypeId;            // Used to know Added or edited invoice   1 =  Sale invoice



        /// <summary>
        /// Get data set object pointer. 
        /// </summary>
        public DatabaseManager RunCData
        {
            // Lazily creates one DatabaseManager and returns the same instance on every later
            // access.
            get
            {
                if (this.CData == null)
                {
                    this.CData = new DatabaseManager();
                }

                return this.CData;
            }
        }

        public VisDatabase RunCDataDB
        {
            // Lazily creates one VisDatabase and returns the same instance on every later access.
            get
            {
                if (this.CDataDB == null)
                {
                    this.CDataDB = new VisDatabase();
                }

                return this.CDataDB;
            }
        }



        private async void SetMainPage()
        {
            // Get application Product Name in assembly verion
            String temp;
            var assembly = typeof(App);
            // The resource name is built from the App type's namespace, so renaming the namespace
            // or the resource means a null stream, and the version step is skipped.
            var stream = assembly.Assembly.GetManifestResourceStream(assembly.Namespace + ".App.AssemblyInfo.txt");
            if (stream != null)
            {
                using (var reader = new System.IO.StreamReader(stream))
                {
                    this.AppProductName = "visMobile";
                    // Carriage returns are removed first. The line-break removal below then only
                    // changes the text where Environment.NewLine is "\n". Replace already removes
                    // every match in one pass, so the while loop runs its body at most once.
                    string version = reader.ReadToEnd().Replace("\r", "");

                    // Remove empty lines...
                    temp = version.Replace(Environment.NewLine, "");
                    while (temp.Length < version.Length)
                    {
                        version = temp;
                        temp = version.Replace(Environment.NewLine, "");
                    }

                    // Each pass keeps the text before the first comma and drops it together with
                    // the comma. AppVersion therefore ends up as the last segment: for "1.2,3.4"
                    // it is "1.2" after the first pass and "3.4" after the second. The background
                    // task below overwrites AppVersion later in either branch.
                    while (version.Length > 0)
                    {
                        string[] vers = version.Split(',');
                        this.AppVersion = vers[0];
                        version = vers.Length > 1 ? version.Substring(vers[0].Length + 1) : string.Empty;
                    }
                }
            }

            
            try
            {
                // If table creation throws, the loading dialog is hidden and start-up goes on with
                // the login page anyway.
                await RunCData.CreateTables();
            }
            catch
            {
                UserDialogs.Instance.HideLoading();
            }

            // The login page is shown before the start-up work below, so the licence alert has a
            // page to show on.
            MainPage = new NavigationPage(new Views.LoginPage());

            CMasters Master = new CMasters();
            CLogin login = new CLogin();


            // Get clsCore running parameters from database
            
            CMasters.clsPrm normal = new CMasters.clsPrm();
           
            // StartNew with an async lambda returns a nested task, so this await resumes when the
            // lambda first yields, not when all the work below has finished.
            await Task.Factory.StartNew(async () =>
            {

                CDataExt.Run();
                // The connection is set up before any clsDbase query below, because every later
                // step reads through it.
                Ok_Clicked();



                // Counts tblCore rows whose NowDate is more than one hour past Institude. Any such
                // row shows the licence alert and then ends the process.
                int recNo = clsDbase.GetScalarInt32("SELECT Count(*) recN FROM tblCore WHERE NowDate > DATEADD(hour, 1, Institude)");
                // Check time out status
                if (recNo > 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Time Out", "You do not have a license", "Ok");
                    System.Environment.Exit(0);
                    return;
                }


                // When GetParams returns null, the CCommon print settings keep whatever values
                // they already had. QRTxtValue is cleared in any case.
                normal = Master.GetParams();



                // Get clsCore running parameters from database
                if (normal != null)
                {
                    CCommon.PrintTypeInt = normal.PrintType;
                    CCommon.PrintType = normal.PrintTypeText;
                    CCommon.PrinterName = normal.PrinterName;
                    CCommon.PrintDefaultCopiesNo = normal.PrintDefaultCopiesNo;
                    CCommon.PrintBackType = normal.PrintBackType;
                    CCommon.PrintBackground = normal.PrintBackground;
                    CCommon.PrintFilePath = normal.PrintFilePath;
                    CCommon.PrintFileName = normal.PrintFileName;
                    CCommon.PrintPreview = normal.PrintPreview;
                    CCommon.PrintPageWidthSale = normal.PrintPageWidthSale;
                    CCommon.PrintPageWidthRep = normal.PrintPageWidthRep;
                    CCommon.PrintPageWidthBarCode = normal.PrintPageWidthBarCode;
                    CCommon.PrintPageHieghtSale = normal.PrintPageHieghtSale;
                    CCommon.PrintPageHieghtRep = normal.PrintPageHieghtRep;
                    CCommon.PrintPageHieghtBarCode = normal.PrintPageHieghtBarCode;
                    CCommon.PrintMarginLeft = normal.PrintMarginLeft;
                    CCommon.PrintMarginRight = normal.PrintMarginRight;
                    CCommon.PrintMarginTop = normal.PrintMarginTop;
                    CCommon.PrintMarginBottom = normal.PrintMarginBottom;
                    CCommon.PrintAllInOne = normal.PrintAllInOne;
                    CCommon.PrintBarcodeLogo = normal.PrintBarcodeLogo;
                    CCommon.BarcodeDesign = normal.BarcodeDesign;
                    CCommon.QRTxtValue = "";
                    CCommon.LablePrinterName = normal.LabelPrinterName;
                    CCommon.LablePrintType = normal.LabelPrintType;
                    CCommon.LablePrintFilePath = normal.LabelPrintFilePath;
                    CCommon.LablePrintFileName = normal.LabelPrintFileName;
                }

                // Get lasdt updated upload info length
                int recordsLength = clsDbase.GetScalarInt32("select Count(*) from tblUploadInfo");
                // The upload runs only if tblUploadInfo has rows and the newest TheTime plus
                // CCommon.UploadPeriod minutes is now or earlier. For example, a last time of
                // 10:00 with a period of 30 starts the upload from 10:30 on.
                if (recordsLength > 0)
                {
                
                object last = clsDbase.GetScalarString("select top 1 TheTime from tblUploadInfo order by ID desc");
                if (last != null)
                {
                    DateTime? lastUpdated = (DateTime?)last;

                    if ((lastUpdated != null) && (lastUpdated != DateTime.MinValue))
                    {
                        int upPeriod = CCommon.UploadPeriod;
                        if (lastUpdated.Value.AddMinutes(upPeriod) <= DateTime.Now)
                        {
                            CInvoiceM Invs = new CInvoiceM();

                            // Each pass uploads, deletes every tblUploadInfo row it just read by
                            // ID and counts again. The loop repeats until the table is empty.
                            do
                            {
                                Invs.PrepareHrsData();
                                Invs.UploadData(false);
                                List<CMastersDataUp> data = DataAccess.GetSQLite().Query<CMastersDataUp>("select * from tblUploadInfo ");

                                foreach (var item in data)
                                {
                                    clsDbase.Execute($@"Delete From tblUploadInfo Where ID = {item.Id} ");
                                }

                                recordsLength = clsDbase.GetScalarInt32("select Count(*) from tblUploadInfo");

                            }
                            while (recordsLength > 0);
                        }
                    }
                }
                }

                // Get app info from database
                AppInfo app = Master.GetVersion();
                // The database version and route number override the value read from the resource.
                // Without app info, the version falls back to "0.01".
                if (app != null)
                {
                    String version = app.Version;
                    string route = app.RouteNo;
                    AppProductName = "visMobile";
                    AppVersion = version;
                    clsCommon.Routeno = route;

                    Constants.ProductName = AppProductName;
                    Constants.ProductVersion = version;
                }
                else
                {

                    AppProductName = "visMobile";
                    AppVersion = "0.01";

                    Constants.ProductName = AppProductName;
                    Constants.ProductVersion = "0.01";

                }



                //To account period
                /// this refresh is added to check with new data and refresh routines used in journals
                /// the calcualtions are changed with new data added in the journals
                int totacc = clsDbase.GetScalarInt32("SELECT COUNT(*) FROM tblAccPeriods");
                if (totacc >= 0)
                {
                    // The refresh routines run in this order only while the UpdatePostedJournals
                    // setting is true. The flag is then reset to 0, so the refresh runs once per
                    // time it is set.
                    bool reeepe = Master.GetSettingsField("UpdatePostedJournals");
                    if (reeepe == true)
                    {
                        Master.RefreshToAccPeriods();
                        Master.RefreshAccountJournalPostedTotals();
                        Master.RefreshToAccountsPeriod();
                        Master.RefreshTreeJournalPostedTotals();
                        Master.RefreshCenterJournalPostedTotals();
                        Master.RefreshMatJournalPosted();
                        Master.RefreshSubLedJournalPosted();
                        Master.GetBudgets();
                        clsDbase.Execute("Update tblSettings SET UpdatePostedJournals = 0");
                    }

                }


                // regenerate runs on the thread pool and is awaited, so its export and date
                // changes finish before GetTopics loads the lists.
                await Task.Run(new Action(regenerate));

                GetTopics();
            });

        }


        public void regenerate()
        {
            // The export folder comes from the platform's IFileLocator implementation and is
            // passed to every GenerateJson call below.
            string filename = Xamarin.Forms.DependencyService.Get<IFileLocator>().FilesLocation();
            SendMail sendMail = new SendMail();

            DateTime dateTo = DateTime.Now;

            // Any exception ends the remaining steps with no message, so later updates may not run
            // if an earlier one fails.
            try
            {
                j_master_db_up master = new j_master_db_up();

                // The customer JSON file is written only when today's date is later than the day
                // part of tblSettings.last_update. If no value comes back, this step is skipped.
                DateTime? data1 = clsDbase.GetScalarDateTime("SELECT DATEADD(day, DATEDIFF(day, 0, last_update) , 0) FROM tblSettings");
                if (data1.HasValue)
                {
                    if (DateTime.Now.Date > data1.Value.Date)
                    {
                        master.GenerateJson(filename, "tbleInvCust", dateTo);
                    }
                }

                DateTime data_update;
                //get the last time when journals were uploaded is greater than the current date i.e. for next day.
                DateTime data = clsDbase.GetScalarDateTime($@"SELECT DATEFROMPARTS(YEAR(lastupdated),MONTH(lastupdated),Day(lastupdated)) FROM tblproJarchsLastUpdated");
                //Only idf the last updated time is less than the current Date generate the file for the previous journals that was pending to upload.
                if (DateTime.Now.Date > data.Date)
                {
                    //2022.10.15, File should be generated from last uploaded date to the (current date -1). so its recommended that the application should be used daily in mobile phone.  
                    DateTime startDate = clsDbase.GetScalarDateTime($@" SELECT CAST(DateAdd(day,-1, CAST('{DateTime.Now}' As DATE)) As Varchar)  ");
                    // Invoice headers, details and orders are exported from yesterday up to now,
                    // together in one file call.
                    master.GenerateJson(filename, "tblInvoiceHeader|tblInvoiceDetail|tblOrder", startDate, dateTo);
                    //update sqlite table with the last updated time corrected to have its inital cicle time. only if file is generated
                    data_update = clsDbase.GetScalarDateTime($@"SELECT DATEFROMPARTS(YEAR('{dateTo}'),MONTH('{dateTo}'),day('{dateTo}'))");
                    // Both branches set lastupdated to today's date. A file is written only in
                    // this branch, and the next run then skips the export until the date changes.
                    DataAccess.GetSQLite().Execute($@"UPDATE tblproJarchsLastUpdated SET lastupdated='{data_update}' ");

                }
                else //if not re-updated the last updated time assuming there were no changes in the journals
                {
                    data_update = clsDbase.GetScalarDateTime($@"SELECT DATEFROMPARTS(YEAR('{dateTo}'),MONTH('{dateTo}'),day('{dateTo}'))");
                    DataAccess.GetSQLite().Execute($@"UPDATE tblproJarchsLastUpdated SET lastupdated='{data_update}' ");
                }

                //shift the journals created based on last update time to the print dateTime
                DataAccess.GetSQLite().Execute($@"UPDATE tblproJDet SET Ins_date=(SELECT lastupdated FROM tblproJarchsLastUpdated) WHERE Uploaded=0 AND CAST(Ins_date as Date) <=(SELECT lastupdated FROM tblproJarchsLastUpdated)");
                DataAccess.GetSQLite().Execute($@"UPDATE tblproJVou SET Inv_date=(SELECT lastupdated FROM tblproJarchsLastUpdated) WHERE Uploaded=0 AND CAST(Inv_date as Date) <=(SELECT lastupdated FROM tblproJarchsLastUpdated)");
                DataAccess.GetSQLite().Execute($@"UPDATE tblProInvHead SET Inv_date=(SELECT lastupdated FROM tblproJarchsLastUpdated) WHERE Uploaded=0 AND CAST(Inv_date as Date) <=(SELECT lastupdated FROM tblproJarchsLastUpdated)");
                DataAccess.GetSQLite().Execute($@"UPDATE tblProInvDetail SET Inv_date=(SELECT lastupdated FROM tblproJarchsLastUpdated) WHERE Uploaded=0 AND CAST(Inv_date as Date) <=(SELECT lastupdated FROM tblproJarchsLastUpdated)");
            }
            catch (Exception)
            {
                
            }

        }


        /// <summary>
        /// Replaces VisualData with a new EntityData, so any earlier lists are dropped.
        /// </summary>
        private void GetTopics()
        {
            VisualData = new EntityData();

            List<CMastersTopic> deb;
            List<CMastersTopic> cred;
            List<CMastersTopic> branch;
            List<CMastersTopic> services;
            List<CMastersTopic> banks;
            List<CMastersTopic> clients;
            TopicsProvider dbase = new TopicsProvider();


            deb = dbase.Get(CTopics.TOPIC_DEBITOR, "<All=0>", "");
            cred = dbase.Get(CTopics.TOPIC_CREDITOR, "<All=0>", "");
            branch = dbase.GetBranches();
            services = dbase.GetServices();
            banks = dbase.GetBanks();
            clients = dbase.Get(CTopics.TOPIC_CUSTOMER, "<All=0>", "");

            // Each list is assigned only when the provider returns non-null. Otherwise the
            // matching property keeps whatever the new EntityData holds by default.
            if (deb != null)
            {
                VisualData.Debitors = deb;
            }

            if (cred != null)
            {
                VisualData.Creditors = cred;
            }

            if (branch != null)
            {
                VisualData.Branches = branch;
            }

            if (services != null)
            {
                VisualData.Services = services;
            }

            if (banks != null)
            {
                VisualData.Banks = banks;
            }

            if (clients != null)
            {
                VisualData.Clients = clients;
            }


            // Products are loaded for class 15 only.
            CMastersProducts product = new CMastersProducts()
            {
                ClassId = 15,
            };

            // Products load on a task that is not awaited, so VisualData.Products stays unset
            // until that task finishes, after GetTopics has returned.
            Task.Factory.StartNew(async () =>
            {
                object stuffItemIds = await RunCDataDB.GetItems();

                CInventories inv = new CInventories();

                //// Get list of items in inventory
                inv.FillList(0, product.ClassId, 1, product.Rec);
                // VisualData.Products is set only when the filtered inventory list is not null.
                product.Items = inv.GetFilteredM();

                if (product.Items != null)
                {
                    VisualData.Products = product.Items;
                }
            });
        }


        /// <summary>
        /// Empty trace handler. Each call to Ok_Clicked subscribes it once more.
        /// </summary>
        void clsCnn_TrcHandler(string sTrc)
        {
        }
        private void Ok_Clicked()
        {
            clsCnn.TrcHandler += new clsCnn.TrcEventHandler(clsCnn_TrcHandler);
            // The connection data is filled first. A direct connection is opened only when not in
            // cloud mode.
            clsCnn.LoginFillCnn();

            if (!clsCnn.IsCloud)
            {

                clsCnn.GetConnection();
            }
        }
    }

}

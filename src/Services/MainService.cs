/*
 * Routes each data request of the app either to a VisDatabase store or to a local Database store
 * opened on a file in the app data directory, and turns every store failure into a default result.
 * Most readers follow one order: when clsModule.UserOnlyOnline is 1 they go straight to
 * VisDatabase; otherwise a failed connectivity probe or a false clsModule.UserLoginOnline sends
 * them to the local store, and any other case goes to VisDatabase. Writers use the same order but
 * test only connectivity, and several methods have no local branch, so offline they hand back an
 * empty or seeded value. FullUserAccountsState and its two recursive helpers rewrite shared lists
 * in clsCommon so the current user sees only the accounts and customers granted to them. Printing,
 * alerts and the device serial are left to derived classes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanreTor.ServicesDB;
using Xamarin.Forms;
using lanreTor.Models;

namespace lanreTor.Services
{
    /// <summary>
    /// The two stores are per-instance fields, so each MainService object creates its own pair. The
    /// routing flags are read through clsModule and clsCommon by type name, so every instance sees
    /// the same values.
    /// </summary>
    public abstract class MainService : IMainService
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this object already exists when
        /// the constructor calls Initialize on it. The file path is set only there, and every local
        /// branch below relies on that call having run.
        /// </summary>
        Database database = new Database();
        /// <summary>
        /// Used by every online branch and by the methods that have no local fallback. Unlike the
        /// local store, it gets no path or setup call here.
        /// </summary>
        VisDatabase visdatabase = new VisDatabase();

        /// <summary>
        /// Opens the local store on the file AppService opens (visDataP2.db in the app data
        /// directory), so the offline branches here and AppService work on one database.
        /// </summary>
        protected MainService()
        {
            // Path.Combine inserts the directory separator, so the file name lands inside
            // AppDataDirectory instead of being glued onto its last folder name.
            database.Initialize(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "visDataP2.db"));
        }

        /// <summary>
        /// Nothing in this class calls these three members; they carry no shared logic and each
        /// derived class supplies its own.
        /// </summary>
        public abstract Task<int> Print();
        public abstract void ShowAlert(string caption, string message, string buttton);
        public abstract Task<string> GetDeviceSerial();

       /// <summary>
       /// Probe with a forced-offline override: when clsModule.GetIsOffline is 1 no request is made
       /// at all. Otherwise success means a response stream for a public search page could be
       /// opened. Only WebException becomes false, so any other exception reaches the caller.
       /// Nothing in this class calls this method.
       /// </summary>
       public virtual bool IsOnLineOLD()
        {
            if(clsModule.GetIsOffline == 1)
            {
                return false;
            }
            System.Net.WebClient _client = new System.Net.WebClient();
            try
            {
                using (_client.OpenRead("http://www.google.com"))
                {
                    return true;
                }
            }
            catch (System.Net.WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Same forced-offline check as IsOnLineOLD, but the client and the stream are both
        /// disposed by the using blocks, and every exception, not only WebException, becomes false.
        /// The generate_204 path answers with an empty body, so the probe downloads almost nothing.
        /// </summary>
        public virtual bool IsOnLineOLD2()
        {
            if (clsModule.GetIsOffline == 1)
            {
                return false;
            }

            try
            {
                using (var client = new System.Net.WebClient())
                using (client.OpenRead("http://www.google.com/generate_204"))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Async probe that does not read clsModule.GetIsOffline. It first asks Xamarin.Essentials
        /// whether the OS reports Internet access and sends a GET only if it does; either stage
        /// failing gives false.
        /// </summary>
        public async Task<bool> IsOnLineOLD3()
        {
            // only simple check of internet availability 
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                return false;

            // real check of host availability
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    // A request running past five seconds is cancelled by HttpClient; the
                    // cancellation exception is caught below and becomes false, so the call never
                    // waits much longer than five seconds on the request.
                    client.Timeout = TimeSpan.FromSeconds(5);
                    var response = await client.GetAsync("http://www.google.com");
                    // Only 2xx status codes count. HttpClient follows redirects by default, so a
                    // redirect that ends on a 2xx page still counts as online.
                    return response.IsSuccessStatusCode;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The probe used by many routing methods in this class. It runs synchronously with
        /// blocking WebClient requests, so the caller waits for each site in turn; in the worst
        /// case all three are tried before the fallback check. clsModule.GetIsOffline equal to 1
        /// short-circuits everything and returns false without any request.
        /// </summary>
        public bool IsOnLine()
        {
            if (clsModule.GetIsOffline == 1)
            {
                return false;
            }

            try
            {
                // Tried in list order, and the first site that answers wins. Example: if the first
                // request throws and the second opens a stream, the method returns true after two
                // requests and never contacts the third.
                var testUrlList = new List<string>
                {
                    "http://www.google.com/generate_204",
                    "http://www.bing.com",
                    "http://www.yahoo.com"
                };

                // Check different WebSites API
                foreach (var url in testUrlList)
                {
                    // This inner catch swallows every failure for one site so the loop moves on to
                    // the next; without it one unreachable site would end the whole probe.
                    try
                    {
                        using (var client = new System.Net.WebClient())
                        using (client.OpenRead(url))
                        {
                            return true;
                        }
                    }
                    catch
                    {
                        // Nothing to do
                    }
                }

                // Reached only after all three sites failed. The answer then falls back to what
                // the OS reports, so a device whose OS reports Internet access still returns true
                // even though no site answered.
                return Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;

            }
            catch (System.Net.WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Parameterless overload: completes with 1 without touching either store. The overload
        /// that takes a book and a number is the one that asks a store.
        /// </summary>
        public async Task<int> NextInvoiceNumber()
        {
            return 1;
        }

        /// <summary>
        /// Standard read routing. Example: UserOnlyOnline 0, clsCommon.IsOnLine() true and
        /// UserLoginOnline false make the second condition true through the login flag, so the
        /// report comes from the local store even though the device is online.
        /// </summary>
        public async Task<lanreTor.Models.VisMobileReportData> GetReportDataAsync(Guid repId) {
            // Seeded with a new empty object, which is what the caller receives if either store
            // throws.
            VisMobileReportData vData = new VisMobileReportData();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetReportDataAsync(repId);
                }
                else
                {
                    // Probes with clsCommon.IsOnLine rather than this class's own IsOnLine; the
                    // two are separate methods, so changing the probe here does not change this
                    // routing.
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetReportDataAsync(repId);
                    }
                    else
                    {
                        vData = await visdatabase.GetReportDataAsync(repId);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                // The message is copied into a local and then dropped; nothing is logged or
                // rethrown, so a failure reaches the caller only as the seeded empty report.
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Looks up a movement GUID string by id and tp. Unlike its neighbours, the offline branch
        /// does not query the local store: it returns an empty string, which is also the result of
        /// any exception, so callers see "" for offline, not found and failure alike.
        /// </summary>
        public async Task<string> GetGuidMovement(int id, int tp) {
            string vData = "";
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetGuidMovementAsync(id, tp);
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = "";
                    }
                    else
                    {
                        vData = await visdatabase.GetGuidMovementAsync(id, tp);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Invoice properties with standard routing; both stores expose GetAllPropInvoiceListAsync,
        /// so only the flags and the probe decide the source.
        /// </summary>
        public async Task<List<VisPropInvoiceList>> LoadAllInvoiceProperty() {
            List<VisPropInvoiceList> vData = new List<VisPropInvoiceList>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetAllPropInvoiceListAsync();
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetAllPropInvoiceListAsync();
                    }
                    else
                    {
                        vData = await visdatabase.GetAllPropInvoiceListAsync();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// vData starts as FNum, so any exception returns the caller's number unchanged. Online,
        /// all four arguments reach the VisDatabase; offline, the local store is called with no
        /// arguments, so Book, GetTp, GetPropId and FNum play no part in the local number.
        /// </summary>
        public async Task<string> NextInvoiceNumber(string Book, int GetTp, int GetPropId, string FNum) {
            string vData = FNum;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.NextInvoiceNumber(Book, GetTp, GetPropId, FNum);
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.NextInvoiceNumber();
                    }
                    else
                    {
                        vData = await visdatabase.NextInvoiceNumber(Book, GetTp, GetPropId, FNum);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Only the offline case reaches a store: when clsCommon.IsOnLine() is true the method
        /// returns 0 with no query. It reads neither UserOnlyOnline nor UserLoginOnline, so 0 means
        /// online or a local failure.
        /// </summary>
        public async Task<int> NextInvoiceId()
        {
            int vData = 0;
            try
            {
                if (!clsCommon.IsOnLine())
                {
                    vData = await database.NextInvoiceId();
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }        

        /// <summary>
        /// Reads invoices of type tp from the local store only, and only while clsCommon.IsOnLine()
        /// reports offline; when online it returns an empty list without asking any store.
        /// </summary>
        public async Task<List<VisInvoiceInfo>> GetAllInvoicesAsync(int tp)
        {
            List<VisInvoiceInfo> vData = new List<VisInvoiceInfo>();
            try
            {
                if (!clsCommon.IsOnLine())
                {
                    vData = await database.GetAllInvoicesAsync(tp);
                }
                return vData;
            }
            catch (Exception e)
            {                
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Mirror of GetAllInvoicesAsync for orders: local store only, offline only, empty list
        /// otherwise. The local call is named GetAllOrderAsync, in the singular.
        /// </summary>
        public async Task<List<VisOrdersInfo>> GetAllOrdersAsync(int tp)
        {
            List<VisOrdersInfo> vData = new List<VisOrdersInfo>();
            try
            {
                if (!clsCommon.IsOnLine())
                {
                    vData = await database.GetAllOrderAsync(tp);
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Probes with this class's IsOnLine instead of clsCommon.IsOnLine, so
        /// clsModule.GetIsOffline set to 1 sends it to the local store even on a working network,
        /// unless UserOnlyOnline is 1, which skips the probe entirely.
        /// </summary>
        public async Task<List<VisMobileItemCategory>> GetItemCategories()
        {
            List<VisMobileItemCategory> vData = new List<VisMobileItemCategory>();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetItemCategories();
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetItemCategories();
                    }
                    else
                    {
                        vData = await visdatabase.GetItemCategories();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// wFirst reaches only the VisDatabase; the local branch returns every item from
        /// GetAllItemsAsync whatever its value. Callers that omit it pass 0.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsList(int wFirst = 0)
        {
            List<VisMobileItem> ItemL = new List<VisMobileItem>();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    ItemL = await visdatabase.LoadItemsList(wFirst);
                }
                else
                {
                    // Each call runs the blocking IsOnLine probe, so a screen that loads several
                    // lists through this class pays for one probe per list.
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        ItemL = await database.GetAllItemsAsync();
                    }
                    else
                    {
                        ItemL = await visdatabase.LoadItemsList(wFirst);
                    }
                }
                return ItemL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return ItemL;
            }
        }

        /// <summary>
        /// Standard routing with the same method name on both stores. The list starts empty, so an
        /// exception in either store yields zero items rather than null.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsWithImagesList()
        {
            List<VisMobileItem> ItemL = new List<VisMobileItem>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    ItemL = await visdatabase.LoadItemsWithImagesList();
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        ItemL = await database.LoadItemsWithImagesList();
                    }
                    else
                    {
                        ItemL = await visdatabase.LoadItemsWithImagesList();
                    }
                }
                return ItemL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return ItemL;
            }
        }

        /// <summary>
        /// Image records kept apart from the item list; both stores expose LoadItemsImageList, so
        /// only the routing decides where they come from.
        /// </summary>
        public async Task<List<VisMobileMatImages>> LoadItemsImageList()
        {
            List<VisMobileMatImages> ItemL = new List<VisMobileMatImages>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    ItemL = await visdatabase.LoadItemsImageList();
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        ItemL = await database.LoadItemsImageList();
                    }
                    else
                    {
                        ItemL = await visdatabase.LoadItemsImageList();
                    }
                }
                return ItemL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return ItemL;
            }
        }

        /// <summary>
        /// Prices for aid and did exist only in the VisDatabase. When UserOnlyOnline is not 1, the
        /// query runs only if the probe succeeds and UserLoginOnline is true; in every other case
        /// the result is an empty list, so an empty result does not prove there are no prices.
        /// </summary>
        public async Task<List<clsItemPriceList>> LoadAccItemPricesList(int aid, int did)
        {
            List<clsItemPriceList> ItemL = new List<clsItemPriceList>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    ItemL = await visdatabase.LoadAccItemPricesList(aid, did);
                }
                else
                {
                    if (IsOnLine() && clsModule.UserLoginOnline)
                    {
                        ItemL = await visdatabase.LoadAccItemPricesList(aid, did);
                    }
                }
                return ItemL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return ItemL;
            }
        }

        /// <summary>
        /// categoryId reaches both stores. Offline, the local overload of GetAllItemsAsync receives
        /// categoryId together with int.MaxValue as its second argument.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsListFromCategory(int categoryId)
        {
            List<VisMobileItem> ItemL = new List<VisMobileItem>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    ItemL = await visdatabase.LoadItemsListFromCategory(categoryId);
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        ItemL = await database.GetAllItemsAsync(categoryId, int.MaxValue);
                    }
                    else
                    {
                        ItemL = await visdatabase.LoadItemsListFromCategory(categoryId);
                    }
                }
                return ItemL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return ItemL;
            }
        }

        /// <summary>
        /// txtSearch goes unchanged to both stores; offline the local name search
        /// GetItemByNameAsync also receives int.MaxValue as its second argument. Null or empty text
        /// is not checked here, so how it is handled rests with the stores.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsListFromSearch(string txtSearch)
        {
            List<VisMobileItem> ItemL = new List<VisMobileItem>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    ItemL = await visdatabase.LoadItemsListFromSearch(txtSearch);
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        ItemL = await database.GetItemByNameAsync(txtSearch, int.MaxValue);
                    }
                    else
                    {
                        ItemL = await visdatabase.LoadItemsListFromSearch(txtSearch);
                    }
                }
                return ItemL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return ItemL;
            }
        }

        /// <summary>
        /// All customers, standard routing; offline they come from the local GetAllCustomersAsync.
        /// </summary>
        public async Task<List<VisMobileCustomer>> LoadCustomersList()
        {
            List<VisMobileCustomer> CustL = new List<VisMobileCustomer>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    CustL = await visdatabase.LoadCustomersList();
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        CustL = await database.GetAllCustomersAsync();
                    }
                    else
                    {
                        CustL = await visdatabase.LoadCustomersList();
                    }
                }
                return CustL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return CustL;
            }
        }

        /// <summary>
        /// did is passed to both stores, so the local and the online results are narrowed by the
        /// same value; the local call is GetAllDelegateCustomersAsync.
        /// </summary>
        public async Task<List<VisMobileCustomer>> LoadDelegateCustomersList(int did)
        {
            List<VisMobileCustomer> CustL = new List<VisMobileCustomer>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    CustL = await visdatabase.LoadDelegateCustomersList(did);
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        CustL = await database.GetAllDelegateCustomersAsync(did);
                    }
                    else
                    {
                        CustL = await visdatabase.LoadDelegateCustomersList(did);
                    }
                }
                return CustL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return CustL;
            }
        }

        /// <summary>
        /// Currencies with standard routing; an exception in either store yields an empty list
        /// rather than null.
        /// </summary>
        public async Task<List<VisCurrencyInfo>> LoadCurrencyList()
        {
            List<VisCurrencyInfo> CurrL = new List<VisCurrencyInfo>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    CurrL = await visdatabase.LoadCurrencyList();
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        CurrL = await database.GetAllCurrenciesAsync();
                    }
                    else
                    {
                        CurrL = await visdatabase.LoadCurrencyList();
                    }
                }
                return CurrL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return CurrL;
            }
        }

        /// <summary>
        /// Account definitions with standard routing; the local store serves them through
        /// GetAccountDefAsync.
        /// </summary>
        public async Task<List<VisAccountDef>> LoadAccountDefList()
        {
            List<VisAccountDef> itemL = new List<VisAccountDef>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    itemL = await visdatabase.LoadAccountDefList();
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        itemL = await database.GetAccountDefAsync();
                    }
                    else
                    {
                        itemL = await visdatabase.LoadAccountDefList();
                    }
                }
                return itemL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return itemL;
            }
        }

        /// <summary>
        /// Voucher properties with standard routing; the local source is
        /// GetAllPropVoucherListAsync.
        /// </summary>
        public async Task<List<VisPropVoucherList>> LoadAllVoucherProperty()
        {
            List<VisPropVoucherList> vData = new List<VisPropVoucherList>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadAllVoucherProperty();
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetAllPropVoucherListAsync();
                    }
                    else
                    {
                        vData = await visdatabase.LoadAllVoucherProperty();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Works like the numbered NextInvoiceNumber overload: vData starts as FNum, so a failure
        /// returns the caller's number, and offline the local store receives only GetTp while Book,
        /// GetPropId and FNum are not used.
        /// </summary>
        public async Task<string> GetMaxNumVoucher(string Book, int GetTp, int GetPropId, string FNum)
        {
            string vData = FNum;
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetMaxNumVoucher(Book, GetTp, GetPropId, FNum);
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetMaxNumVoucher(GetTp);
                    }
                    else
                    {
                        vData = await visdatabase.GetMaxNumVoucher(Book, GetTp, GetPropId, FNum);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Both VisDatabase branches request 37 and do not pass tp; only the local branch uses tp,
        /// by filtering the full local property list. Example: with tp 5 offline, every local entry
        /// whose GetTp is not 5 is dropped.
        /// </summary>
        public async Task<List<VisPropertyInfo>> LoadOrderPropertyList(int tp) {
            List<VisPropertyInfo> vData = new List<VisPropertyInfo>(); 
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadOrderPropertyList(37);
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetAllPropOrderListAsync();
                        // FindAll builds a new list, so the reassignment replaces the unfiltered
                        // one; an empty local list stays empty.
                        vData = vData.FindAll(o => o.GetTp == tp); 
                    }
                    else
                    {
                        vData = await visdatabase.LoadOrderPropertyList(37);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Completes with false and stores nothing; AddInvoiceAsync is the method that writes an
        /// invoice.
        /// </summary>
        public async Task<bool> AddInvoice(VisInvoiceInfo inv)
        {
            return false;
        }

        /// <summary>
        /// Writers route differently from readers: once UserOnlyOnline is not 1, only
        /// clsCommon.IsOnLine() decides and UserLoginOnline is not read. So a user logged in
        /// offline on a device that is online writes to the VisDatabase.
        /// </summary>
        public async Task<int> AddInvoiceAsync(VisInvoiceInfo inv)
        {
            int c = 0;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    c = await visdatabase.AddInvoiceAsync(inv);
                }
                else
                {
                    if (!clsCommon.IsOnLine())
                    {
                        c = await database.AddInvoiceAsync(inv);
                    }
                    else
                    {
                        c = await visdatabase.AddInvoiceAsync(inv);
                    }
                }
                return c;
            }
            catch (Exception)
            {
                // Any exception becomes 0, the same value c holds before a store is called, so 0
                // is how callers learn the write did not go through.
                return 0;
            }
        }

        /// <summary>
        /// Same write routing as AddInvoiceAsync. GetTransferByGuidAsync reads only from the
        /// VisDatabase, so a transfer stored through the local branch here is not returned by that
        /// method.
        /// </summary>
        public async Task<int> AddTransferAsync(clsMatTransferInfo inv)
        {
            int c = 0;
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    c = await visdatabase.AddTransferAsync(inv);
                }
                else
                {
                    if (!clsCommon.IsOnLine())
                    {
                        c = await database.AddTransferAsync(inv);
                    }
                    else
                    {
                        c = await visdatabase.AddTransferAsync(inv);
                    }
                }
                    return c;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Updates rather than inserts, through UpdateTransferAsync on the chosen store; routing
        /// and the 0-on-failure result match AddTransferAsync.
        /// </summary>
        public async Task<int> EditTransferAsync(clsMatTransferInfo inv)
        {
            int c = 0;
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    c = await visdatabase.UpdateTransferAsync(inv);
                }
                else
                {
                    if (!clsCommon.IsOnLine())
                    {
                        c = await database.UpdateTransferAsync(inv);
                    }
                    else
                    {
                        c = await visdatabase.UpdateTransferAsync(inv);
                    }
                }
                    return c;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores a voucher with the write routing: flag first, then clsCommon.IsOnLine() alone;
        /// any exception gives 0.
        /// </summary>
        public async Task<int> AddVoucher(VisTakePaymentInfo voucher)
        {
            int c = 0;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    c = await visdatabase.AddVoucherAsync(voucher);
                }
                else
                {
                    if (!clsCommon.IsOnLine())
                    {
                        c = await database.AddVoucherAsync(voucher);
                    }
                    else
                    {
                        c = await visdatabase.AddVoucherAsync(voucher);
                    }
                }
                return c;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Stores a visit with the same write routing as the other Add methods; UserLoginOnline is
        /// not read, and 0 is returned on failure.
        /// </summary>
        public async Task<int> AddVisit(VisVisitDataInfo visit)
        {
            int c = 0;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    c = await visdatabase.AddVisitAsync(visit);
                }
                else
                {
                    if (!clsCommon.IsOnLine())
                    {
                        c = await database.AddVisitAsync(visit);
                    }
                    else
                    {
                        c = await visdatabase.AddVisitAsync(visit);
                    }
                }
                return c;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Accounts with standard routing and the blocking IsOnLine probe; the local source is
        /// GetAccountsAsync.
        /// </summary>
        public async Task<List<VisAccounts>> LoadAccountsList()
        {
            List<VisAccounts> vData = new List<VisAccounts>();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadAccountsList();
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetAccountsAsync();
                    }
                    else
                    {
                        vData = await visdatabase.LoadAccountsList();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }


        /// <summary>
        /// Account credits for did come only from the VisDatabase; outside only-online mode they
        /// need both a successful probe and UserLoginOnline, otherwise the list stays empty.
        /// </summary>
        public async Task<List<VisAccounts>> LoadAccountCreditsList(int did)
        {
            List<VisAccounts> vData = new List<VisAccounts>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadAccountCreditsList(did);
                }
                else
                {
                    if (IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadAccountCreditsList(did);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Item units with standard routing; the local source is GetItemUnitsAsync.
        /// </summary>
        public async Task<List<VisMatUnits>> LoadItemUnitsList()
        {
            List<VisMatUnits> itemL = new List<VisMatUnits>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    itemL = await visdatabase.LoadItemUnitsList();
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        itemL = await database.GetItemUnitsAsync();
                    }
                    else
                    {
                        itemL = await visdatabase.LoadItemUnitsList();
                    }
                }
                return itemL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return itemL;
            }
        }

        /// <summary>
        /// Stocks for bin come only from the VisDatabase; with no connection or an offline login,
        /// the caller gets an empty list.
        /// </summary>
        public async Task<List<VisStocks>> LoadStocksList(int bin)
        {
            List<VisStocks> vData = new List<VisStocks>();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadStocksList(bin);
                }
                else
                {
                    if (IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadStocksList(bin);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Tests a connection with the given server, database and SQL credentials through the
        /// VisDatabase without reading any flag or running a probe. false is both the store's
        /// negative answer and the result of any exception.
        /// </summary>
        public async Task<bool> GetServerConnection(string srv, string db, string sqlUsr, string sqlPas)
        {
            bool IsConn = false;
            try
            {
                IsConn = await visdatabase.GetServerConnection(srv, db, sqlUsr, sqlPas);
                return IsConn;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return IsConn;
            }
        }

        /// <summary>
        /// Invoice properties for tp; tp reaches whichever store the routing picks, and the local
        /// store has its own LoadAllInvoicePropList.
        /// </summary>
        public async Task<List<VisInvPropertyInfo>> LoadAllInvoicePropList(int tp)
        {
            List<VisInvPropertyInfo> PropL = new List<VisInvPropertyInfo>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    PropL = await visdatabase.LoadAllInvoicePropList(tp);
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        PropL = await database.LoadAllInvoicePropList(tp);
                    }
                    else
                    {
                        PropL = await visdatabase.LoadAllInvoicePropList(tp);
                    }
                }
                return PropL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return PropL;
            }
        }

        /// <summary>
        /// Order properties for tp with the same routing and the same method name on both stores.
        /// </summary>
        public async Task<List<VisOrdPropertyInfo>> LoadAllOrderPropList(int tp)
        {
            List<VisOrdPropertyInfo> PropL = new List<VisOrdPropertyInfo>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    PropL = await visdatabase.LoadAllOrderPropList(tp);
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        PropL = await database.LoadAllOrderPropList(tp);
                    }
                    else
                    {
                        PropL = await visdatabase.LoadAllOrderPropList(tp);
                    }
                }
                return PropL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return PropL;
            }
        }

        /// <summary>
        /// Entry properties for tp; standard routing, empty list on failure.
        /// </summary>
        public async Task<List<VisEntPropertyInfo>> LoadAllEntryPropList(int tp)
        {
            List<VisEntPropertyInfo> PropL = new List<VisEntPropertyInfo>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    PropL = await visdatabase.LoadAllEntryPropList(tp);
                }
                else
                {
                    if (!IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        PropL = await database.LoadAllEntryPropList(tp);
                    }
                    else
                    {
                        PropL = await visdatabase.LoadAllEntryPropList(tp);
                    }
                }
                return PropL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return PropL;
            }
        }

        /// <summary>
        /// Stores an order with the write routing; UserLoginOnline is not read, and any exception
        /// gives 0.
        /// </summary>
        public async Task<int> AddOrder(VisOrdersInfo ord)
        {
            int c = 0;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    c = await visdatabase.AddOrderAsync(ord);
                }
                else
                {
                    if (!clsCommon.IsOnLine())
                    {
                        c = await database.AddOrderAsync(ord);
                    }
                    else
                    {
                        c = await visdatabase.AddOrderAsync(ord);
                    }
                }
                return c;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same pattern as the numbered NextInvoiceNumber: FNum is returned on failure, the online
        /// call gets all four arguments, and the local NextOrderNumber gets none.
        /// </summary>
        public async Task<string> NextOrderNumber(string Book, int GetTp, int GetPropId, string FNum)
        {
            string vData = FNum;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.NextOrderNumber(Book, GetTp, GetPropId, FNum);
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.NextOrderNumber();
                    }
                    else
                    {
                        vData = await visdatabase.NextOrderNumber(Book, GetTp, GetPropId, FNum);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// All order properties; both stores expose GetAllPropOrdersListAsync, so the result
        /// depends only on the routing.
        /// </summary>
        public async Task<List<VisPropOrderList>> LoadAllOrdersProperty() {
            List<VisPropOrderList> vData = new List<VisPropOrderList>();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetAllPropOrdersListAsync();
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetAllPropOrdersListAsync();
                    }
                    else
                    {
                        vData = await visdatabase.GetAllPropOrdersListAsync();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Returns true whenever no exception escapes, including when UserOnlyOnline is not 1 and
        /// clsCommon.IsOnLine() is false, in which case nothing is written. false comes only from
        /// an exception in the VisDatabase; there is no local branch.
        /// </summary>
        public async Task<bool> AddDeviceInfo(VisVersionInfo info)
        {
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    await visdatabase.AddDeviceInfoAsync(info);
                }
                else
                {
                    if (clsCommon.IsOnLine())
                    {
                        await visdatabase.AddDeviceInfoAsync(info);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                
            }
            return false;
        }

        /// <summary>
        /// Reads device info only from the VisDatabase; offline and not in only-online mode, the
        /// caller gets a new empty VisVersionInfo.
        /// </summary>
        public async Task<VisVersionInfo> GetDeviceInfoAsync(string deviceId)
        {
            VisVersionInfo Info = new VisVersionInfo();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    Info = await visdatabase.GetDeviceInfoAsync(deviceId);
                }
                else
                {
                    if (clsCommon.IsOnLine())
                    {
                        Info = await visdatabase.GetDeviceInfoAsync(deviceId);
                    }
                }
                return Info;
            }
            catch (Exception)
            {
                return Info;
            }
        }

        /// <summary>
        /// Always asks the local store, with no flag check and no probe; any exception gives false,
        /// the same as an unregistered device.
        /// </summary>
        public async Task<bool> GetDeviceIsRegister(string DeviceId)
        {
            try
            {
                bool singleDataSet;
                singleDataSet = await database.GetDeviceIsRegister(DeviceId);
                return singleDataSet;
            }
            catch (Exception)
            {
                
            }
            return false;
        }

        /// <summary>
        /// Passes dev to the local store; exceptions are dropped, so the caller cannot learn
        /// whether the reload succeeded.
        /// </summary>
        public async Task ReLoadDeviceIsRegisterAsync(VisVersionInfo dev)
        {
            try
            {
                await database.ReLoadDeviceIsRegisterAsync(dev);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Unlike GetDeviceInfoAsync, this does not read UserOnlyOnline: the VisDatabase is asked
        /// whenever clsCommon.IsOnLine() is true, and a new empty object is returned otherwise.
        /// </summary>
        public async Task<VisVersionInfo> GetAnyDeviceInfoAsync(string deviceId)
        {
            VisVersionInfo Info = new VisVersionInfo();
            try
            {
                if (clsCommon.IsOnLine())
                {
                    Info = await visdatabase.GetAnyDeviceInfoAsync(deviceId);
                }
                return Info;
            }
            catch (Exception)
            {
                return Info;
            }
        }

        /// <summary>
        /// Per-user account rows with standard routing; rows of this type are what
        /// FullUserAccountsState reads from clsCommon.UsersAccountsList.
        /// </summary>
        public async Task<List<VisUsersAccounts>> LoadAllUserAccountsList()
        {
            List<VisUsersAccounts> vData = new List<VisUsersAccounts>();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadAllUserAccountsListAsync();
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.LoadAllUserAccountsListAsync();
                    }
                    else
                    {
                        vData = await visdatabase.LoadAllUserAccountsListAsync();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Rebuilds clsCommon.UsersDenyAccountsList for clsModule.GetUID and prunes
        /// clsCommon.AccountsList and CustomerList to match. It reads the shared lists as they
        /// stand, so AccountsList and UsersAccountsList must be filled before the call. Rows with
        /// AType 0 deny an account and rows with AType 1 grant it; grants are applied after
        /// denials, so a grant wins. An account of AType 2 passes its denial or grant on to the
        /// accounts under it through Paid. Marked async but awaits nothing, so it finishes before
        /// returning.
        /// </summary>
        public async Task FullUserAccountsState()
        {
            // Shallow snapshot taken before anything is removed; the restore pass at the end
            // copies accounts back from here, so it must come first.
            List<VisAccounts> accTmp = new List<VisAccounts>();
            foreach (VisAccounts item in clsCommon.AccountsList)
            {
                accTmp.Add(item);
            }

            // A fresh list on every call, so denials from an earlier call or user never carry
            // over.
            clsCommon.UsersDenyAccountsList = new List<VisUsersAccounts>();

            // With no user-account rows the deny list stays empty and AccountsList and
            // CustomerList are left untouched.
            if (clsCommon.UsersAccountsList.Count > 0)
            {
                // Deny pass; rows whose AID has no match in AccountsList are skipped. Example:
                // denying 10, an AType 2 account with children 11 (AType 2, parent of 13) and 12,
                // adds 10 here and then 11, 13 and 12 through AddUserPerData.
                foreach (var dtl in clsCommon.UsersAccountsList.FindAll(a => a.UID == clsModule.GetUID && a.AType == 0))
                {
                    VisAccounts acc = clsCommon.AccountsList.Find(a => a.Aid == dtl.AID);
                    if (acc != null)
                    {
                        // Both branches add the same entry; only an AType 2 account goes on to
                        // walk the accounts under it.
                        if (acc.AType == 2)
                        {
                            clsCommon.UsersDenyAccountsList.Add(new VisUsersAccounts
                            {
                                AID = acc.Aid,
                                AType = acc.AType,
                                Ord = 0,
                                UAID = 0,
                                UID = clsModule.GetUID
                            });
                            AddUserPerData(acc.Aid);
                        }
                        else
                        {
                            clsCommon.UsersDenyAccountsList.Add(new VisUsersAccounts
                            {
                                AID = acc.Aid,
                                AType = acc.AType,
                                Ord = 0,
                                UAID = 0,
                                UID = clsModule.GetUID
                            });
                        }
                    }
                }

                // Grant rows are kept in a variable because the restore pass below walks them a
                // second time.
                List<VisUsersAccounts> accountsInc = clsCommon.UsersAccountsList.FindAll(a => a.UID == clsModule.GetUID && a.AType == 1);

                foreach (var dtl in accountsInc)
                {
                    VisAccounts acc = clsCommon.AccountsList.Find(a => a.Aid == dtl.AID);
                    if (acc != null)
                    {
                        // Continuing the example, granting 11 removes 11 here and then 13 through
                        // DelUserPerData, leaving 10 and 12 denied. RemoveAll drops every copy, so
                        // an account added twice by overlapping denials is fully cleared.
                        if (acc.AType == 2)
                        {
                            clsCommon.UsersDenyAccountsList.RemoveAll(a => a.AID == acc.Aid);
                            DelUserPerData(acc.Aid);
                        }
                        else
                        {
                            clsCommon.UsersDenyAccountsList.RemoveAll(a => a.AID == acc.Aid);
                        }
                    }
                }

                // Pruning runs only when both lists have entries; an empty deny list leaves
                // AccountsList and CustomerList as they were.
                if (clsCommon.AccountsList.Count > 0 && clsCommon.UsersDenyAccountsList.Count > 0)
                {
                    foreach (var ac in clsCommon.UsersDenyAccountsList)
                    {
                        clsCommon.AccountsList.RemoveAll(a => a.Aid == ac.AID);
                        // Also removes the direct children of each denied account, whether or not
                        // they were granted. In the example, 11 is removed here because its Paid
                        // is 10, while 13, whose parent 11 is not denied, stays.
                        clsCommon.AccountsList.RemoveAll(a => a.Paid == ac.AID);
                        // Customers are matched on the same Aid, so a denied account's customer
                        // entry disappears along with it.
                        clsCommon.CustomerList.RemoveAll(a => a.Aid == ac.AID); 
                    }
                }

                // Restore pass: a granted account missing from AccountsList, such as 11 removed
                // above as a child of 10, is put back from the snapshot, so the example ends with
                // 11 and 13 visible and 10 and 12 gone. A restored entry goes to the end of the
                // list, not its old position.
                foreach (var ac in accountsInc)
                {
                    if (clsCommon.AccountsList.Find(a => a.Aid == ac.AID) == null)
                    {
                        VisAccounts accTmp1 = accTmp.Find(a => a.Aid == ac.AID);
                        if (accTmp1 != null)
                        {
                            clsCommon.AccountsList.Add(accTmp1);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Depth-first walk below aid: each account whose Paid equals aid is added to the deny
        /// list, and AType 2 children are walked in turn, so a whole subtree is denied. An account
        /// can be added more than once when a subtree overlaps a direct deny row; the later
        /// RemoveAll calls handle such copies.
        /// </summary>
        private void AddUserPerData(int aid)
        {
            List<VisAccounts> TmpList = clsCommon.AccountsList.FindAll(a => a.Paid == aid);
            // FindAll returns an empty list when nothing matches, so an account with no children
            // ends the recursion here.
            if (TmpList != null && TmpList.Count > 0)
            {
                foreach (VisAccounts acc in TmpList)
                {
                    if (acc.AType == 2)
                    {
                        clsCommon.UsersDenyAccountsList.Add(new VisUsersAccounts
                        {
                            AID = acc.Aid,
                            AType = acc.AType,
                            Ord = 0,
                            UAID = 0,
                            UID = clsModule.GetUID
                        });
                        AddUserPerData(acc.Aid);
                    }
                    else
                    {
                        clsCommon.UsersDenyAccountsList.Add(new VisUsersAccounts
                        {
                            AID = acc.Aid,
                            AType = acc.AType,
                            Ord = 0,
                            UAID = 0,
                            UID = clsModule.GetUID
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of AddUserPerData: walks the same Paid subtree and removes each account from the
        /// deny list, recursing through AType 2 children. It also clears accounts that had their
        /// own AType 0 row, because the grant pass runs after the deny pass.
        /// </summary>
        private void DelUserPerData(int aid)
        {
            List<VisAccounts> TmpList = clsCommon.AccountsList.FindAll(a => a.Paid == aid);
            if (TmpList != null && TmpList.Count > 0)
            {
                foreach (VisAccounts acc in TmpList)
                {
                    if (acc.AType == 2)
                    {
                        clsCommon.UsersDenyAccountsList.RemoveAll(a => a.AID == acc.Aid);
                        DelUserPerData(acc.Aid);
                    }
                    else
                    {
                        clsCommon.UsersDenyAccountsList.RemoveAll(a => a.AID == acc.Aid);
                    }
                }
            }
        }

        /// <summary>
        /// User permissions with standard routing, probing through clsCommon.IsOnLine; an exception
        /// yields an empty list.
        /// </summary>
        public async Task<List<VisUsersPermission>> LoadAllUserPermissionList()
        {
            List<VisUsersPermission> vData = new List<VisUsersPermission>();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadAllUserPermissionListAsync();
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.LoadAllUserPermissionListAsync();
                    }
                    else
                    {
                        vData = await visdatabase.LoadAllUserPermissionListAsync();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Branch permissions with standard routing; the local source is
        /// LoadBranchPermissionListAsync.
        /// </summary>
        public async Task<List<VisBranchPerm>> LoadBranchPermissionList()
        {
            List<VisBranchPerm> vData = new List<VisBranchPerm>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadBranchPermissionListAsync();
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.LoadBranchPermissionListAsync();
                    }
                    else
                    {
                        vData = await visdatabase.LoadBranchPermissionListAsync();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Standard routing; offline the invoice comes from the local GetInvoiceGuidAsync, and a
        /// new empty VisInvoiceInfo is returned if a store throws.
        /// </summary>
        public async Task<VisInvoiceInfo> GetInvoiceByGuidAsync(Guid gid)
        {
            VisInvoiceInfo vData = new VisInvoiceInfo();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetInvoiceGuidAsync(gid);
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetInvoiceGuidAsync(gid);
                    }
                    else
                    {
                        vData = await visdatabase.GetInvoiceGuidAsync(gid);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// No local branch: outside only-online mode, a failed probe or an offline login returns a
        /// new empty clsMatTransferInfo without any query.
        /// </summary>
        public async Task<clsMatTransferInfo> GetTransferByGuidAsync(Guid gid)
        {
            clsMatTransferInfo vData = new clsMatTransferInfo();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetTransferGuidAsync(gid);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.GetTransferGuidAsync(gid);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Voucher by GUID with standard routing; the local store serves it through
        /// GetVoucherGuidAsync.
        /// </summary>
        public async Task<VisTakePaymentInfo> GetVoucherByGuidAsync(Guid gid)
        {
            VisTakePaymentInfo vData = new VisTakePaymentInfo();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetVoucherGuidAsync(gid);
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetVoucherGuidAsync(gid);
                    }
                    else
                    {
                        vData = await visdatabase.GetVoucherGuidAsync(gid);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Always reads from the local store, with no flag check and no try block, so an exception
        /// from the store reaches the caller, unlike the other GUID lookups. The new object is
        /// replaced by whatever the store returns.
        /// </summary>
        public async Task<VisOrdersInfo> GetOrderByGuidAsync(Guid gid)
        {
            VisOrdersInfo vData = new VisOrdersInfo();
            vData = await database.GetOrderGuidAsync(gid);
            return vData;
        } 


        /// <summary>
        /// Report list with standard routing; an exception yields an empty list.
        /// </summary>
        public async Task<List<VisMobileReportData>> LoadAllReportsList()
        {
            List<VisMobileReportData> vData = new List<VisMobileReportData>();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadAllReportsListAsync();
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.LoadAllReportsListAsync();
                    }
                    else
                    {
                        vData = await visdatabase.LoadAllReportsListAsync();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Current data for the customer aid comes only from the VisDatabase; offline or with an
        /// offline login, the caller gets a new empty VisCurrentCustomerData.
        /// </summary>
        public async Task<VisCurrentCustomerData> LoadCurrentCustomerData(int aid)
        {
            VisCurrentCustomerData vData = new VisCurrentCustomerData();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadCurrentCustomerDataAsync(aid);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadCurrentCustomerDataAsync(aid);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// vData starts as FNum. Online, FNum goes to the VisDatabase; offline, the local store is
        /// called with 1 instead of FNum.
        /// </summary>
        public async Task<string> GetMaxNumVisit(string FNum)
        {
            string vData = FNum;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetMaxNumVisit(FNum);
                }
                else
                {
                    if (!clsCommon.IsOnLine() || !clsModule.UserLoginOnline)
                    {
                        vData = await database.GetMaxNumVisit(1);
                    }
                    else
                    {
                        vData = await visdatabase.GetMaxNumVisit(FNum);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Ledger lines for aid between fDate and tDate, from the VisDatabase only. No date check
        /// happens here, so a range with fDate after tDate is passed on unchanged.
        /// </summary>
        public async Task<List<clsLedger>> LoadLedgerData(DateTime fDate, DateTime tDate, int aid)
        {
            List<clsLedger> vData = new List<clsLedger>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadLedgerDataAsync(fDate, tDate, aid);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadLedgerDataAsync(fDate, tDate, aid);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Same source and routing as LoadLedgerData, with sid as an extra argument; an empty list
        /// means offline, an offline login or a failure.
        /// </summary>
        public async Task<List<clsLedger>> LoadDailyData(DateTime fDate, DateTime tDate, int aid, int sid)
        {
            List<clsLedger> vData = new List<clsLedger>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadDailyDataAsync(fDate, tDate, aid, sid);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadDailyDataAsync(fDate, tDate, aid, sid);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Stock data for wid and cid from the VisDatabase only; outside only-online mode it needs
        /// both a successful probe and UserLoginOnline.
        /// </summary>
        public async Task<List<clsStockData>> LoadStockData(int wid, int cid)
        {
            List<clsStockData> vData = new List<clsStockData>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadStockDataAsync(wid, cid);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadStockDataAsync(wid, cid);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Stock balances of mid per location, from the VisDatabase only; the list starts empty and
        /// stays empty when no query runs.
        /// </summary>
        public async Task<List<clsItemStockBalanceData>> LoadItemStockBalanceList(int mid)
        {
            List<clsItemStockBalanceData> vData = new List<clsItemStockBalanceData>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadItemStockBalanceListAsync(mid);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadItemStockBalanceListAsync(mid);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Records a print only when UserOnlyOnline is 1; in every other mode it does nothing, even
        /// when the device is online. Exceptions are discarded.
        /// </summary>
        public async Task AddInvoicePrint(string iGuid, int getIType)
        {
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    await visdatabase.AddInvoicePrintAsync(iGuid, getIType);
                }
            }
            catch (Exception e)
            {
                var ss = e.Message;                
            }
        }

        /// <summary>
        /// Like AddInvoicePrint, acts only in only-online mode and drops any exception, so the
        /// caller never learns whether a session was created.
        /// </summary>
        public async Task CreateNewSession(int sid, int propId, int uid)
        {
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    await visdatabase.CreateNewSessionAsync(sid, propId, uid);
                }
            }
            catch (Exception e)
            {
                var ss = e.Message;
            }
        }

        /// <summary>
        /// Counts prints only in only-online mode, otherwise 0, the same value as a failure.
        /// AddInvoicePrint also records only in that mode, so the two stay consistent.
        /// </summary>
        public async Task<int> GetCountInvoicePrint(string iGuid, int getIType)
        {
            int pCnt = 0;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    pCnt = await visdatabase.GetCountInvoicePrintAsync(iGuid, getIType);
                }
                return pCnt;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return pCnt;
            }
        }

        /// <summary>
        /// Balance for Mid in Wid; 0 outside only-online mode or on failure, so a zero result does
        /// not prove the stock is empty.
        /// </summary>
        public async Task<double> GetItemStockBalance(int Mid, int Wid)
        {
            double qty=0;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    qty = await visdatabase.GetItemStockBalanceAsync(Mid, Wid);
                }
                return qty;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return qty;
            }
        }

        /// <summary>
        /// Sale invoice lookups for did, propId and fDate, available only in only-online mode;
        /// every other mode returns an empty list.
        /// </summary>
        public async Task<List<VisLookup>> LoadSaleInvoicesData(int did, int propId, DateTime fDate)
        {
            List<VisLookup> itemL = new List<VisLookup>();

            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    itemL = await visdatabase.LoadSaleInvoicesDataAsync(did, propId, fDate);
                }
                return itemL;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return itemL;
            }
        }

        /// <summary>
        /// Quantity for iid, Mid and Tp from the VisDatabase, only in only-online mode; otherwise
        /// or on failure the result is 0.
        /// </summary>
        public async Task<double> GetInvQtyDate(int iid, int Mid, int Tp)
        {
            double qty = 0;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    qty = await visdatabase.GetInvQtyDateAsync(iid, Mid, Tp);
                }
                return qty;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return qty;
            }
        }

        /// <summary>
        /// Counterpart of GetInvQtyDate calling GetOldInvQtyDateAsync, with the same only-online
        /// rule and 0 as the fallback.
        /// </summary>
        public async Task<double> GetOldInvQtyDate(int iid, int Mid, int Tp)
        {
            double qty = 0;
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    qty = await visdatabase.GetOldInvQtyDateAsync(iid, Mid, Tp);
                }
                return qty;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return qty;
            }
        }

        /// <summary>
        /// Items of the sale invoice iid, only in only-online mode; every other mode gives an empty
        /// list.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsFromSaleInvoice(int iid)
        {
            List<VisMobileItem> vData = new List<VisMobileItem>();
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadItemsFromSaleInvoiceAsync(iid);
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Argument order differs from the store: this method takes Num, Book, PropID while the
        /// VisDatabase call takes Book, PropID, Num. Num is returned unchanged when no query runs
        /// or the store throws.
        /// </summary>
        public async Task<string> GetMaxTransferNum(string Num, string Book, int PropID)
        {
            string vData = Num;
            try {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetMaxTransferNumAsync(Book, PropID, Num);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.GetMaxTransferNumAsync(Book, PropID, Num);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// No flag or probe: always queries the VisDatabase and relies on the catch to return an
        /// empty list when the store fails.
        /// </summary>
        public async Task<List<UserTasksItem>> LoadUserTransferListAsync(int uid)
        {
            List<UserTasksItem> vData = new List<UserTasksItem>();
            try
            {
                vData = await visdatabase.GetUserTransferListAsync(uid);
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Like LoadUserTransferListAsync, skips all routing and asks the VisDatabase directly;
        /// failure gives an empty list.
        /// </summary>
        public async Task<List<VisPropMatTransList>> GetAllPropMatTransferList()
        {
            List<VisPropMatTransList> vData = new List<VisPropMatTransList>();
            try
            {
                vData = await visdatabase.GetAllPropMatTransferListAsync();
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// User lookups straight from the VisDatabase with no mode check; an exception gives an
        /// empty list.
        /// </summary>
        public async Task<List<VisLookupUser>> GetUsersList()
        {
            List<VisLookupUser> vData = new List<VisLookupUser>();
            try
            {
                vData = await visdatabase.GetUsersListAsync();
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData; 
            }
        }

        /// <summary>
        /// Items of the transfer iid, only in only-online mode; every other mode returns an empty
        /// list.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsFromTransfer(int iid)
        {
            List<VisMobileItem> vData = new List<VisMobileItem>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadItemsFromTransferAsync(iid);
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Writes latitude and longitude for aid to the VisDatabase only. Outside only-online mode
        /// it needs a successful probe and UserLoginOnline; otherwise nothing is stored or kept for
        /// later, and the caller is not told.
        /// </summary>
        public async Task SetCustomerLocationAsync(double latitude, double longitude, int aid)
        {
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    await visdatabase.SetCustomerLocationAsync(latitude, longitude, aid);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        await visdatabase.SetCustomerLocationAsync(latitude, longitude, aid);
                    }
                }                
            }
            catch (Exception e)
            {
                var ss = e.Message;                
            }
        }

        /// <summary>
        /// Same store call and routing as LoadLocationListData below, so both return the same data.
        /// </summary>
        public async Task<List<LookupItems>> LoadLocations()
        {
            List<LookupItems> vData = new List<LookupItems>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadLocationListData();
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadLocationListData();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Serial list with online-only routing; offline, with an offline login, or on failure, the
        /// result is empty.
        /// </summary>
        public async Task<List<clsMatSerial>> LoadMatSerialList()
        {
            List<clsMatSerial> vData = new List<clsMatSerial>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadMatSerialListAsync();
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadMatSerialListAsync();
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Filtered serial list: edit, iGuid, mid, wid, tp and GetOrderId are passed unchanged to
        /// the VisDatabase, which is the only source.
        /// </summary>
        public async Task<List<clsMatSerial>> LoadMatSerialList(bool edit, string iGuid, int mid, int wid, int tp, int GetOrderId)
        {
            List<clsMatSerial> vData = new List<clsMatSerial>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadMatSerialListAsync(edit, iGuid, mid, wid, tp, GetOrderId);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadMatSerialListAsync(edit, iGuid, mid, wid, tp, GetOrderId);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// Returns the string from GetMatXCenter for M0, or an empty string when no query runs or
        /// the store throws.
        /// </summary>
        public async Task<string> GetMatXCenter(int M0)
        {
            string vData ="";
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.GetMatXCenter(M0);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.GetMatXCenter(M0);
                    }
                }
                return vData;
            }
            catch (Exception e)
            {
                var ss = e.Message;
                return vData;
            }
        }

        /// <summary>
        /// X-center list from the VisDatabase only; the exception is not even read, and the empty
        /// list is returned.
        /// </summary>
        public async Task<List<Models.VisXCenter>> LoadxCenterList()
        {
            List<Models.VisXCenter> vData = new List<Models.VisXCenter>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadXCenterList();
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadXCenterList();
                    }
                }
                return vData;
            }
            catch (Exception)
            {                
                return vData;
            }
        }

        /// <summary>
        /// Detail rows for the X-centers, with the same online-only routing and empty-list fallback
        /// as LoadxCenterList.
        /// </summary>
        public async Task<List<Models.VisXCenterDetails>> LoadxCenterDetailsList()
        {
            List<Models.VisXCenterDetails> vData = new List<Models.VisXCenterDetails>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadXCenterDetailsList();
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadXCenterDetailsList();
                    }
                }
                return vData;
            }
            catch (Exception)
            {
                return vData;
            }
        }

        /// <summary>
        /// Serial report with filters passed through as given; the dates arrive as strings and are
        /// not parsed or checked here.
        /// </summary>
        public async Task<List<Models.visMatMovesSerialReport2>> LoadSerialReportData(int wid, int mid, string serial, string fDate, string tDate, string tps)
        {
            List<Models.visMatMovesSerialReport2> vData = new List<Models.visMatMovesSerialReport2>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadSerialReportData(wid, mid, serial, fDate, tDate, tps);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadSerialReportData(wid, mid, serial, fDate, tDate, tps);
                    }
                }
                return vData;
            }
            catch (Exception)
            {
                return vData;
            }
        }

        /// <summary>
        /// Colour and size lookups from the VisDatabase only; an empty list means no query ran or
        /// it failed.
        /// </summary>
        public async Task<List<LookupItems>> LoadColorSizeListData()
        {
            List<LookupItems> vData = new List<LookupItems>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadColorSizeListData();
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadColorSizeListData();
                    }
                }
                return vData;
            }
            catch (Exception)
            {
                return vData;
            }
        }

        /// <summary>
        /// Location lookups with online-only routing; LoadLocations above makes the identical call.
        /// </summary>
        public async Task<List<LookupItems>> LoadLocationListData()
        {
            List<LookupItems> vData = new List<LookupItems>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadLocationListData();
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadLocationListData();
                    }
                }
                return vData;
            }
            catch (Exception)
            {
                return vData;
            }
        }

        /// <summary>
        /// X-center report: all seven filters, including the two type strings tps1 and tps2, go
        /// unchanged to the VisDatabase.
        /// </summary>
        public async Task<List<Models.clsXCenterReport>> LoadXCenterReportData(int wid, int mid, string serial, string fDate, string tDate, string tps1, string tps2)
        {
            List<Models.clsXCenterReport> vData = new List<Models.clsXCenterReport>();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadXCenterReportData(wid, mid, serial, fDate, tDate, tps1, tps2);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadXCenterReportData(wid, mid, serial, fDate, tDate, tps1, tps2);
                    }
                }
                return vData;
            }
            catch (Exception)
            {
                return vData;
            }
        }

        /// <summary>
        /// User task data as one object; outside the online cases the caller receives a new empty
        /// UserTasksData.
        /// </summary>
        public async Task<UserTasksData> LoadUserTasksDataListAsync2()
        {
            UserTasksData vData = new UserTasksData();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadUserTasksDataList2();
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadUserTasksDataList2();
                    }
                }
                return vData;
            }
            catch (Exception)
            {
                return vData;
            }
        }

        /// <summary>
        /// Transaction counts for sid and uid from the VisDatabase; a new empty
        /// VisTransactionsCount is returned when no query runs or it fails.
        /// </summary>
        public async Task<Models.VisTransactionsCount> GetTransactionDataAsync(int sid, int uid)
        {
            Models.VisTransactionsCount vData = new Models.VisTransactionsCount();
            try
            {
                if (clsModule.UserOnlyOnline == 1)
                {
                    vData = await visdatabase.LoadTransactionDataAsync(sid, uid);
                }
                else
                {
                    if (clsCommon.IsOnLine() && clsModule.UserLoginOnline)
                    {
                        vData = await visdatabase.LoadTransactionDataAsync(sid, uid);
                    }
                }
                return vData;
            }
            catch (Exception)
            {
                return vData;
            }
        }

        /// <summary>
        /// Reads the serial dashboard for info straight from the VisDatabase with no mode check;
        /// failure gives an empty list.
        /// </summary>
        public async Task<List<Models.visMatSerialListForm>> ReadSerialDashboard(Models.visMatSerialListFormInfo info)
        {
            List<Models.visMatSerialListForm> vData = new List<Models.visMatSerialListForm>();
            try
            {
                vData = await visdatabase.ReadSerialDashboard(info);
                return vData;
            }
            catch (Exception)
            {
                return vData;
            }
        }

        /// <summary>
        /// Serial transactions for the same info type, also without routing; an exception yields an
        /// empty list.
        /// </summary>
        public async Task<List<Models.visMatMovesSerialReport2>> ReadMatSerialTransactions(Models.visMatSerialListFormInfo info)
        {
            List<Models.visMatMovesSerialReport2> vData = new List<Models.visMatMovesSerialReport2>();
            try
            {
                vData = await visdatabase.ReadMatSerialTransactions(info);
                return vData;
            }
            catch (Exception)
            {
                return vData;
            }
        }
    }
}

/*
 * Declares the main service contract: online check, alerts, device serial and registration,
 * loading of items, categories, prices, customers, accounts, currencies, units, stocks and
 * property lists, numbering and saving of invoices, orders, vouchers, visits and transfers, and
 * ledger, stock and serial reports. Saved documents are read back by Guid. The invoice, order and
 * voucher numbering methods take a book, a type, a property id and a number string and return a
 * string. Several reads filter by plain int ids such as aid, did, wid or mid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanreTor.Models;

namespace lanreTor.Services
{
    public interface IMainService
    {
        /// <summary>
        /// Along with ShowAlert, this is one of only two synchronous members; every other member
        /// returns a Task and must be awaited.
        /// </summary>
        bool IsOnLine();
        Task<int> Print();

        /// <summary>
        /// The public modifier on interface members is allowed from C# 8 and means the same as
        /// leaving it out.
        /// </summary>
        public void ShowAlert(string caption, string message, string buttton);
         public  Task<VisMobileReportData> GetReportDataAsync(Guid repId);
        /// <summary>
        /// Unlike IWebPrintService and IPrinter, which return the serial directly, this contract
        /// hands it back through a Task.
        /// </summary>
        Task<string> GetDeviceSerial();
        Task<List<VisPropInvoiceList>> LoadAllInvoiceProperty();
        /// <summary>
        /// Takes a book, a type and a property id plus a number string, and returns the number as a
        /// string; NextOrderNumber and GetMaxNumVoucher take the same four kinds of argument.
        /// </summary>
        Task<string> NextInvoiceNumber(string Book, int GetTp, int GetPropId, string Num);
        Task<List<VisMobileItemCategory>> GetItemCategories();
        /// <summary>
        /// wFirst defaults to 0, so a call with no argument passes 0.
        /// </summary>
        Task<List<VisMobileItem>> LoadItemsList(int wFirst=0);
        Task<List<VisMobileItem>> LoadItemsWithImagesList();
        Task<List<VisMobileMatImages>> LoadItemsImageList();
        Task<List<clsItemPriceList>> LoadAccItemPricesList(int aid, int did);
        Task<List<VisMobileItem>> LoadItemsListFromCategory(int categoryId);
        Task<List<VisMobileItem>> LoadItemsListFromSearch(string txtSearch);

        Task<List<VisMobileCustomer>> LoadCustomersList();
        Task<List<VisMobileCustomer>> LoadDelegateCustomersList(int did);
        Task<List<VisCurrencyInfo>> LoadCurrencyList();
		Task<List<VisAccountDef>> LoadAccountDefList();
        Task<List<VisPropVoucherList>> LoadAllVoucherProperty();
        Task<string> GetMaxNumVoucher(string Book, int GetTp, int GetPropId, string FNum);

        Task<List<VisPropertyInfo>> LoadOrderPropertyList(int tp);
        /// <summary>
        /// Invoices have two add paths: this one answers with a bool, while AddInvoiceAsync below
        /// answers with an int.
        /// </summary>
        Task<bool> AddInvoice(VisInvoiceInfo inv);
        Task<int> AddInvoiceAsync(VisInvoiceInfo inv);
        Task<List<VisInvoiceInfo>> GetAllInvoicesAsync(int tp);
        Task<VisInvoiceInfo> GetInvoiceByGuidAsync(Guid gid);
        Task<VisOrdersInfo> GetOrderByGuidAsync(Guid gid);
        Task<clsMatTransferInfo> GetTransferByGuidAsync(Guid gid);
        Task<VisTakePaymentInfo> GetVoucherByGuidAsync(Guid gid);
        Task<int> AddVoucher(VisTakePaymentInfo voucher);
        Task<int> NextInvoiceId();
        Task<string> GetGuidMovement(int id, int tp);
        Task<List<VisAccounts>> LoadAccountsList();
        Task<List<VisAccounts>> LoadAccountCreditsList(int did);
        Task<List<VisMatUnits>> LoadItemUnitsList();
        Task<List<VisStocks>> LoadStocksList(int bin);
        /// <summary>
        /// Takes server, database, SQL user and password as separate strings and reports the
        /// outcome as a bool.
        /// </summary>
        Task<bool> GetServerConnection(string srv, string db, string sqlUsr, string sqlPas);



        Task<List<VisInvPropertyInfo>> LoadAllInvoicePropList(int tp);
        Task<List<VisOrdPropertyInfo>> LoadAllOrderPropList(int tp);
        Task<List<VisEntPropertyInfo>> LoadAllEntryPropList(int tp);
        Task<int> AddOrder(VisOrdersInfo inv);
        Task<List<VisOrdersInfo>> GetAllOrdersAsync(int tp);
        Task<string> NextOrderNumber(string Book, int GetTp, int GetPropId, string Num);
        Task<List<VisPropOrderList>> LoadAllOrdersProperty();


        Task<bool> AddDeviceInfo(VisVersionInfo info);
        Task<VisVersionInfo> GetDeviceInfoAsync(string deviceId);
        Task<bool> GetDeviceIsRegister(string DeviceId);
        Task ReLoadDeviceIsRegisterAsync(VisVersionInfo info);

        /// <summary>
        /// Takes the same device id and returns the same VisVersionInfo type as GetDeviceInfoAsync,
        /// so callers tell the two apart by name only.
        /// </summary>
        Task<VisVersionInfo> GetAnyDeviceInfoAsync(string deviceId);
        Task<List<VisUsersAccounts>> LoadAllUserAccountsList();
        Task<List<VisUsersPermission>> LoadAllUserPermissionList();
        Task FullUserAccountsState();
        Task<List<VisBranchPerm>> LoadBranchPermissionList();

        Task<List<VisMobileReportData>> LoadAllReportsList();
        Task<VisCurrentCustomerData> LoadCurrentCustomerData(int aid);
        Task<string> GetMaxNumVisit(string FNum);
        Task<int> AddVisit(VisVisitDataInfo visit);
        /// <summary>
        /// Ledger and daily reads take DateTime bounds and an account id; LoadDailyData also takes
        /// sid.
        /// </summary>
        Task<List<clsLedger>> LoadLedgerData(DateTime fDate, DateTime tDate, int aid);
        Task<List<clsLedger>> LoadDailyData(DateTime fDate, DateTime tDate, int aid, int sid);
        Task<List<clsStockData>> LoadStockData(int wid, int cid);
        Task<List<clsItemStockBalanceData>> LoadItemStockBalanceList(int mid);

        /// <summary>
        /// Uses the same string guid and int type pair as GetCountInvoicePrint. The lookups above
        /// take a Guid value, so a Guid must be turned into a string before it is passed here.
        /// </summary>
        Task AddInvoicePrint(string iGuid, int getIType);
        Task CreateNewSession(int sid, int propId, int uid);

        Task<int> GetCountInvoicePrint(string iGuid, int getIType);
        Task<double> GetItemStockBalance(int Mid, int Wid);
        Task<List<VisLookup>> LoadSaleInvoicesData(int did, int propId, DateTime fDate);
        Task<double> GetInvQtyDate(int iid, int Mid, int Tp);
        Task<double> GetOldInvQtyDate(int iid, int Mid, int Tp);
        Task<List<VisMobileItem>> LoadItemsFromSaleInvoice(int iid);
        Task<string> GetMaxTransferNum(string Num, string Book, int PropID);

        Task<List<UserTasksItem>> LoadUserTransferListAsync(int uid);
        Task<List<VisPropMatTransList>> GetAllPropMatTransferList();
        Task<List<VisLookupUser>> GetUsersList();

        /// <summary>
        /// Adding and editing a transfer take the same clsMatTransferInfo shape and both answer
        /// with an int.
        /// </summary>
        Task<int> AddTransferAsync(clsMatTransferInfo inv);
        Task<int> EditTransferAsync(clsMatTransferInfo inv);

        Task<List<VisMobileItem>> LoadItemsFromTransfer(int iid);
        Task SetCustomerLocationAsync(double latitude, double longitude, int aid);
        Task<List<clsMatSerial>> LoadMatSerialList();
        Task<List<LookupItems>> LoadLocations();
		/// <summary>
		/// Overloads the parameterless LoadMatSerialList with an edit flag, a guid string, and mid,
		/// wid, tp and GetOrderId values.
		/// </summary>
		Task<List<clsMatSerial>> LoadMatSerialList(bool edit,string iGuid, int mid, int wid, int tp, int GetOrderId);
        Task<string> GetMatXCenter(int M0);
        Task<List<lanreTor.Models.VisXCenter>> LoadxCenterList();
        Task<List<lanreTor.Models.VisXCenterDetails>> LoadxCenterDetailsList();
        /// <summary>
        /// Here the date range travels as strings, unlike the DateTime bounds of LoadLedgerData, so
        /// callers choose the date format themselves.
        /// </summary>
        Task<List<lanreTor.Models.visMatMovesSerialReport2>> LoadSerialReportData(int wid, int mid, string serial, string fDate, string tDate, string tps);
        Task<List<LookupItems>> LoadColorSizeListData();
        Task<List<LookupItems>> LoadLocationListData();
        /// <summary>
        /// Takes the same filters as LoadSerialReportData, except that the single type string is
        /// split into tps1 and tps2.
        /// </summary>
        Task<List<lanreTor.Models.clsXCenterReport>> LoadXCenterReportData(int wid, int mid, string serial, string fDate, string tDate, string tps1, string tps2);

        Task<UserTasksData> LoadUserTasksDataListAsync2();
        Task<VisTransactionsCount> GetTransactionDataAsync(int sid, int uid);
        /// <summary>
        /// Both serial reads take one visMatSerialListFormInfo object instead of separate filter
        /// arguments.
        /// </summary>
        Task<List<lanreTor.Models.visMatSerialListForm>> ReadSerialDashboard(lanreTor.Models.visMatSerialListFormInfo info);
        Task<List<lanreTor.Models.visMatMovesSerialReport2>> ReadMatSerialTransactions(lanreTor.Models.visMatSerialListFormInfo info);

    }
}

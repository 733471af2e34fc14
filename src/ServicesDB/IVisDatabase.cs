/*
 * Declares the asynchronous contract for the app's data store. It covers loading lists of items,
 * customers, accounts and lookup data, fetching single records by Guid or id, producing next
 * document numbers, and adding invoices, vouchers, orders, visits and transfers. Every member
 * returns a Task, so callers must await each call to get its result or see its failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    /// <summary>
    /// Callers hold only this interface, so any class implementing every member can serve as the
    /// data source. Adding a member here forces each implementation to add it as well.
    /// </summary>
    public interface IVisDatabase
    {        
        Task<List<VisPropInvoiceList>> GetAllPropInvoiceListAsync();
        /// <summary>
        /// Like GetMaxNumVoucher, NextOrderNumber, GetMaxNumVisit and GetMaxTransferNumAsync, this
        /// returns the number as a string rather than an int, so callers must not assume it parses.
        /// </summary>
        Task<string> NextInvoiceNumber(string Book, int GetTp, int GetPropId, string Num);
        Task<List<VisMobileItemCategory>> GetItemCategories();
        /// <summary>
        /// The default of 0 applies only when the call goes through this interface type. A call
        /// made through the implementing class uses that class's own default, if it declares one.
        /// </summary>
        Task<List<VisMobileItem>> LoadItemsList(int wFirst = 0);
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
        Task<int> AddInvoiceAsync(VisInvoiceInfo invoice);
        Task<int> AddVoucherAsync(VisTakePaymentInfo voucher);
        Task<List<VisAccounts>> LoadAccountsList();
        Task<List<VisAccounts>> LoadAccountCreditsList(int did);
        Task<List<VisMatUnits>> LoadItemUnitsList();
        Task<List<VisStocks>> LoadStocksList(int bin);
        /// <summary>
        /// The server, database and SQL credentials are passed per call as plain strings. The
        /// contract itself keeps no connection state.
        /// </summary>
        Task<bool> GetServerConnection(string srv, string db, string sqlUsr, string sqlPas);
        Task<List<VisInvPropertyInfo>> LoadAllInvoicePropList(int tp);
        Task<List<VisOrdPropertyInfo>> LoadAllOrderPropList(int tp);
        Task<List<VisEntPropertyInfo>> LoadAllEntryPropList(int tp);
        Task<int> AddOrderAsync(VisOrdersInfo invoice);
        Task<string> NextOrderNumber(string Book, int GetTp, int GetPropId, string Num);
        Task<List<VisPropOrderList>> GetAllPropOrdersListAsync();
        Task<bool> AddDeviceInfoAsync(VisVersionInfo info);
        Task<VisVersionInfo> GetDeviceInfoAsync(string deviceId);
        Task<VisVersionInfo> GetAnyDeviceInfoAsync(string deviceId);
        Task<List<VisUsersAccounts>> LoadAllUserAccountsListAsync();
        Task<List<VisUsersPermission>> LoadAllUserPermissionListAsync();
        Task<List<VisBranchPerm>> LoadBranchPermissionListAsync();
        Task<VisMobileReportData> GetReportDataAsync(Guid repId);
        Task<List<VisMobileReportData>> LoadAllReportsListAsync();
        Task<VisCurrentCustomerData> LoadCurrentCustomerDataAsync(int aid);
        Task<string> GetMaxNumVisit(string FNum);
        Task<int> AddVisitAsync(VisVisitDataInfo visit);
        /// <summary>
        /// The date range here is typed as DateTime. LoadSerialReportData and LoadXCenterReportData
        /// take their dates as strings, so those callers must format the dates themselves.
        /// </summary>
        Task<List<clsLedger>> LoadLedgerDataAsync(DateTime fDate, DateTime tDate, int aid);
        Task<List<clsLedger>> LoadDailyDataAsync(DateTime fDate, DateTime tDate, int aid, int sid);
        /// <summary>
        /// This method, GetVoucherGuidAsync and GetTransferGuidAsync each return a single object
        /// for one Guid, not a list.
        /// </summary>
        Task<VisInvoiceInfo> GetInvoiceGuidAsync(Guid gid);
        Task<VisTakePaymentInfo> GetVoucherGuidAsync(Guid gid);
        Task<List<clsStockData>> LoadStockDataAsync(int wid, int cid);
        Task<string> GetGuidMovementAsync(int id, int tp);
        /// <summary>
        /// This method and GetCountInvoicePrintAsync take the same (iGuid, getIType) pair. The Guid
        /// is a string here, unlike the Guid type that GetInvoiceGuidAsync uses.
        /// </summary>
        Task AddInvoicePrintAsync(string iGuid, int getIType);
        /// <summary>
        /// A plain Task yields no value, so the caller learns only that the call completed or
        /// faulted.
        /// </summary>
        Task CreateNewSessionAsync(int sid, int propId, int uid);
        Task<int> GetCountInvoicePrintAsync(string iGuid, int getIType);
        Task<double> GetItemStockBalanceAsync(int Mid, int Wid);
        Task<List<VisLookup>> LoadSaleInvoicesDataAsync(int did, int propId, DateTime fDate);
        Task<double> GetInvQtyDateAsync(int iid, int mid, int tp);
        Task<double> GetOldInvQtyDateAsync(int iid, int mid, int tp);
        Task<List<VisMobileItem>> LoadItemsFromSaleInvoiceAsync(int iid);
        Task<string> GetMaxTransferNumAsync(string book, int propID, string num);
        Task<List<UserTasksItem>> GetUserTransferListAsync(int uid);
        Task<List<VisPropMatTransList>> GetAllPropMatTransferListAsync();
        Task<List<VisLookupUser>> GetUsersListAsync();
        Task<int> AddTransferAsync(clsMatTransferInfo inv);
        Task<int> UpdateTransferAsync(clsMatTransferInfo inv);
        Task<List<VisMobileItem>> LoadItemsFromTransferAsync(int iid);
        Task<clsMatTransferInfo> GetTransferGuidAsync(Guid gid);
        Task SetCustomerLocationAsync(double latitude, double longitude, int aid);
        Task<List<clsMatSerial>> LoadMatSerialListAsync();
        /// <summary>
        /// This overload of LoadMatSerialListAsync takes filter arguments. The compiler chooses
        /// between this one and the parameterless overload by the arguments given.
        /// </summary>
        Task<List<clsMatSerial>> LoadMatSerialListAsync(bool edit, string iGuid, int mid, int wid, int tp, int GetOrderId);
        Task<string> GetMatXCenter(int M0);
        Task<List<VisXCenter>> LoadXCenterList();
        Task<List<VisXCenterDetails>> LoadXCenterDetailsList();
        Task<List<visMatMovesSerialReport2>> LoadSerialReportData(int wid, int mid, string serial, string fDate, string tDate, string tps);
        Task<List<LookupItems>> LoadColorSizeListData();
        Task<List<LookupItems>> LoadLocationListData();
        Task<List<clsXCenterReport>> LoadXCenterReportData(int wid, int mid, string serial, string fDate, string tDate, string tps1, string tps2);
        Task<UserTasksData> LoadUserTasksDataList2();
        Task<VisTransactionsCount> LoadTransactionDataAsync(int sid, int uid);
        Task<List<VisMobileItem>> LoadItemsWithImagesList();
        /// <summary>
        /// The mid argument is a single int, while the result is a list of balance rows.
        /// </summary>
        Task<List<clsItemStockBalanceData>> LoadItemStockBalanceListAsync(int mid);
    }
}

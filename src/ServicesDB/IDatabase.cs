/*
 * Declares the local database contract, and every member returns a Task to await. Most entity
 * groups come as a set: a Reload method that takes a full list, an Add method for one or many
 * rows, and Get or Load readers. Invoices, orders and vouchers also have count-by-type,
 * get-by-Guid, numbering and delete members. Property lists are read with a type filter and
 * replaced through matching ReLoad methods.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanreTor.Services.Interfaces;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    /// <summary>
    /// Local database contract. Initialize must run with the database path before any other member
    /// is used.
    /// </summary>
    public interface IDatabase
    {
        Task Initialize(string dbPath);
        Task SaveLoginInfoAsync(VisLoginInfo info);
        Task<VisLoginInfo> GetLoginInfoAsync();
        Task ReloadLoginInfoAsync(List<VisLoginInfo> itemCategories);

        Task AddItemCategoryAsync(VisMobileItemCategory itemCategory);
        Task DeleteAllItemCategoriesAsync();
        /// <summary>
        /// Categories show the usual grouping: a single add, a list add, a delete-all, a Reload
        /// that takes the full list, and a reader.
        /// </summary>
        Task ReloadAllItemCategoriesAsync(List<VisMobileItemCategory> itemCategories);
        Task AddItemCategoriesAsync(List<VisMobileItemCategory> itemCategoriess);
        Task<List<VisMobileItemCategory>> GetItemCategories();

        Task AddItemAsync(VisMobileItem item);
        Task AddItemsAsync(List<VisMobileItem> items);
        Task DeleteAllItemsAsync();
        Task ReloadAllItemsAsync(List<VisMobileItem> items);
        Task<VisMobileItem> GetItemAsync(int id);
        /// <summary>
        /// max defaults to int.MaxValue, the largest int, so a call that omits it sets no lower
        /// cap; the overload below takes no category at all.
        /// </summary>
        Task<List<VisMobileItem>> GetAllItemsAsync(int categoryId, int max = int.MaxValue);
        Task<List<VisMobileItem>> GetAllItemsAsync();
        /// <summary>
        /// pageSize defaults to 10 rows per page when omitted.
        /// </summary>
        Task<List<VisMobileItem>> GetAllItemsPageAsync(int pageNo, int pageSize = 10);
        /// <summary>
        /// Lookup by code and lookup by name both return a list, so callers must handle zero or
        /// several matches; the name search also takes an optional max.
        /// </summary>
        Task<List<VisMobileItem>> GetItemByCodeAsync(string code);
        Task<List<VisMobileItem>> GetItemByNameAsync(string name, int max=int.MaxValue);


        Task AddCusomerAsync(VisMobileCustomer cusotmer);
        Task AddCusomersAsync(List<VisMobileCustomer> customers);
        Task DeleteAllCustomersAsync();
        Task ReloadAllCusomerAsync(List<VisMobileCustomer> customers);
        Task<VisMobileCustomer> GetCustomerAsync(int id);
        Task<List<VisMobileCustomer>> GetAllCustomersAsync();
        Task<List<VisMobileCustomer>> GetAllDelegateCustomersAsync(int did);

        Task AddPaymentVoucherAsync(VisTakePaymentInfo pv);
        /// <summary>
        /// Deletes by id or by the entity itself; the two overloads differ only in parameter type.
        /// </summary>
        Task DeletePaymentVoucherAsync(int id);
        Task DeletePaymentVoucherAsync(VisTakePaymentInfo pv);
        Task<VisTakePaymentInfo> GetPaymentVoucherAsync(int id);
        /// <summary>
        /// The GetNext readers for vouchers, invoices and orders take no arguments and return a
        /// single entity.
        /// </summary>
        Task<VisTakePaymentInfo> GetNextPaymentVoucher();

        Task ReloadAllInvoicePropertiesAsync(List<VisPropInvoiceList> items);
        Task ReloadAllEntryPropertiesAsync(List<VisPropVoucherList> items);
        Task ReloadAllOrderPropertiesAsync(List<VisPropOrderList> items);

		Task<List<VisPropInvoiceList>> GetAllPropInvoiceListAsync();
        Task<List<VisPropVoucherList>> GetAllPropVoucherListAsync();
        /// <summary>
        /// Unlike IMainService.NextInvoiceNumber, this version takes no book, type or property id.
        /// </summary>
        Task<string> NextInvoiceNumber();
        Task<int> NextInvoiceId();

        Task ReloadAllCurrenciesAsync(List<VisCurrencyInfo> curr);
        Task<List<VisCurrencyInfo>> GetAllCurrenciesAsync();
        Task AddCurrenciesAsync(List<VisCurrencyInfo> curr);

        Task ReloadAccountDefAsync(List<VisAccountDef> curr);
        Task<List<VisAccountDef>> GetAccountDefAsync();
        Task AddAccountDefAsync(List<VisAccountDef> curr);

        Task<VisInvoiceInfo> GetInvoiceGuidAsync(Guid id);
        Task<VisOrdersInfo> GetOrderGuidAsync(Guid id);
        Task<VisTakePaymentInfo> GetVoucherGuidAsync(Guid id);
        /// <summary>
        /// Takes only a type, while the IMainService version also takes a book, a property id and a
        /// number string.
        /// </summary>
        Task<string> GetMaxNumVoucher(int tp);
        Task<VisInvoiceInfo> GetNextInvoice();
        Task DeleteInvoiceAsync(VisInvoiceInfo invoice);
        Task<List<VisInvoiceInfo>> GetAllInvoicesAsync(int tp);
        Task<List<VisOrdersInfo>> GetAllOrdersAsync(int tp);

        /// <summary>
        /// Returns VisPropertyInfo rows, whereas GetAllPropOrdersListAsync further down returns
        /// VisPropOrderList, so the two near-identical names give different types.
        /// </summary>
        Task<List<VisPropertyInfo>> GetAllPropOrderListAsync();
        Task<int> AddInvoiceAsync(VisInvoiceInfo invoice);
        Task<int> AddVoucherAsync(VisTakePaymentInfo voucher);
        Task DeleteAllInvoiceAsync();
        Task DeleteAllReturnInvoiceAsync();
        Task DeleteAllOrderAsync();

        Task ReloadAccountsAsync(List<VisAccounts> curr);
        Task<List<VisAccounts>> GetAccountsAsync();
        Task AddAccountsAsync(List<VisAccounts> curr);

        Task<List<VisTakePaymentInfo>> GetAllVouchersAsync(int Tp);
        Task DeleteVoucherAsync(VisTakePaymentInfo entry);
        Task DeleteAllVouchersAsync();

        /// <summary>
        /// Each count takes the same int type value used by the matching GetAll list call and
        /// returns only the number of rows.
        /// </summary>
        Task<int> GetCountVouchersAsync(int Tp);
        Task<int> GetCountInvoicesAsync(int Tp);
        Task<int> GetCountOrdersAsync(int Tp);

        Task ReloadAllItemUnitsAsync(List<VisMatUnits> itemUnits);
        Task<List<VisMatUnits>> GetItemUnitsAsync();
        Task AddItemUnitsAsync(List<VisMatUnits> curr);




        /// <summary>
        /// Each list pairs with the ReLoad method below that takes the same element type. The
        /// voucher ReLoad therefore takes VisEntPropertyInfo, the type LoadAllEntryPropList
        /// returns.
        /// </summary>
        Task<List<VisInvPropertyInfo>> LoadAllInvoicePropList(int tp);
        Task<List<VisOrdPropertyInfo>> LoadAllOrderPropList(int tp);
        Task<List<VisEntPropertyInfo>> LoadAllEntryPropList(int tp);

        Task ReLoadAllInvoicePropListAsync(List<VisInvPropertyInfo> invProps);
        Task ReLoadAllVoucherPropListAsync(List<VisEntPropertyInfo> invProps);
        Task ReLoadAllOrderPropListAsync(List<VisOrdPropertyInfo> invProps);

        Task<int> AddOrderAsync(VisOrdersInfo order);
        Task<string> GetMaxNumOrder(int tp);
        Task<VisOrdersInfo> GetNextOrder();
        Task DeleteOrderAsync(VisOrdersInfo invoice);
        Task<List<VisOrdersInfo>> GetAllOrderAsync(int tp);
        Task<string> NextOrderNumber();
        Task<List<VisPropOrderList>> GetAllPropOrdersListAsync();



        /// <summary>
        /// Registration is checked with a string id but saved and reloaded as a whole
        /// VisVersionInfo.
        /// </summary>
        Task<bool> GetDeviceIsRegister(string DeviceId);
        Task ReLoadDeviceIsRegisterAsync(VisVersionInfo dev);
        Task AddAllDevicesAsync(VisVersionInfo dev);

        Task ReloadAllUsersAccountsAsync(List<VisUsersAccounts> acc);
        Task AddAllUsersAccountsAsync(List<VisUsersAccounts> acc);
        Task<List<VisUsersAccounts>> LoadAllUserAccountsListAsync();

        Task ReloadAllUsersPermissionAsync(List<VisUsersPermission> acc);
        Task AddAllUsersPermissionAsync(List<VisUsersPermission> acc);
        Task<List<VisUsersPermission>> LoadAllUserPermissionListAsync();
        /// <summary>
        /// Branch permissions have a reader and a Reload but no Add, unlike user accounts and
        /// permissions above.
        /// </summary>
        Task<List<VisBranchPerm>> LoadBranchPermissionListAsync();
        Task ReloadBranchPermissionAsync(List<VisBranchPerm> acc);


        Task<VisMobileReportData> GetReportDataAsync(Guid repId);
        Task DeleteAllReportDataAsync();
        Task AddReportDataAsync(VisMobileReportData report);
        /// <summary>
        /// GetReportsListAsync and LoadAllReportsListAsync share a signature, so callers tell them
        /// apart by name only.
        /// </summary>
        Task<List<VisMobileReportData>> GetReportsListAsync();
        Task<List<VisMobileReportData>> LoadAllReportsListAsync();
        Task ReloadAllReportsListAsync(List<VisMobileReportData> items);

        Task<string> GetMaxNumVisit(int tp);
        Task<int> AddVisitAsync(VisVisitDataInfo visit);
        /// <summary>
        /// Adding and updating a transfer both take clsMatTransferInfo and return an int.
        /// </summary>
        Task<int> AddTransferAsync(clsMatTransferInfo inv);
        Task<int> UpdateTransferAsync(clsMatTransferInfo inv);


		Task<List<VisMobileMatImages>> LoadItemsImageList();
        Task<List<VisMobileItem>> LoadItemsWithImagesList();
        Task<string> GetBranchNameFromID(int branchID,bool isArabic);
    }
}

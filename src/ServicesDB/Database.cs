/*
 * Keeps a local SQLite store for a mobile sales app behind IDatabase. It caches reference data
 * (items, customers, accounts, currencies, units, permissions, property lists) and holds documents
 * entered on the device: invoices, payment vouchers, orders, visits and transfers. Every method
 * goes through the single connection field, so Initialize must be awaited before any other call.
 * Most reference tables use a Reload method that clears the table and then batch-inserts through a
 * matching Add method. Documents are a header row plus detail rows linked mostly by GUID. Add
 * methods write the header and then the details, Get methods reattach Details, and Delete methods
 * remove the details before the header.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    /// <summary>
    /// Each public method wraps one or a few sqlite-net calls on the shared connection. Failure
    /// handling differs from method to method: some return null or 0, some swallow the exception,
    /// and some let it reach the caller.
    /// </summary>
    public class Database:IDatabase
    {
        /// <summary>
        /// Created only in Initialize. Until that call has run, this is null and every other method
        /// throws NullReferenceException on first use.
        /// </summary>
        SQLiteAsyncConnection db;

        public Database()
        {
            
        }

        /// <summary>
        /// Opens the connection, then ensures that tables and unique indexes exist. Any exception
        /// ends in the empty catch, so the caller cannot tell a failed setup from a good one. If
        /// the constructor throws, db stays null.
        /// </summary>
        public async Task Initialize(string dbPath)
        {
            try
            {
                // Path.Combine with one argument returns that argument unchanged, so dbPath must
                // already be the full database file path.
                string databasePath = Path.Combine(dbPath);
                // With the second argument true, sqlite-net stores DateTime columns as ticks.
                // Changing it would make existing files' DateTime values read back differently.
                db = new SQLiteAsyncConnection(databasePath,true);
                // Tables must exist before CreateIndexs runs, because each index is built on one
                // of these tables.
                await CreateTables();
                await CreateIndexs();
            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// CreateTableAsync creates a missing table and adds new model columns to an existing one
        /// without dropping rows, so this can run on every start. Because one try covers the whole
        /// list, a failure on one type skips every type listed after it.
        /// </summary>
        private async Task CreateTables()
        {
            try
            {
                await db.CreateTableAsync<VisLoginInfo>();
                await db.CreateTableAsync<VisMobileItemCategory>();
                await db.CreateTableAsync<VisMobileItem>();
                await db.CreateTableAsync<VisMobileCustomer>();
                await db.CreateTableAsync<VisMatMoves>();
                await db.CreateTableAsync<VisInvoiceInfo>();
                await db.CreateTableAsync<VisEntryDetailsInfo>();
                await db.CreateTableAsync<VisTakePaymentInfo>();
                await db.CreateTableAsync<VisMobileReportData>();
                await db.CreateTableAsync<VisCurrencyInfo>();
                await db.CreateTableAsync<VisPropInvoiceList>();
                await db.CreateTableAsync<VisPropVoucherList>();
                await db.CreateTableAsync<VisAccountDef>();
                await db.CreateTableAsync<VisAccounts>();
                await db.CreateTableAsync<VisMatUnits>();
                await db.CreateTableAsync<VisInvPropertyInfo>();
                await db.CreateTableAsync<VisEntPropertyInfo>();
                await db.CreateTableAsync<VisOrdPropertyInfo>();
                await db.CreateTableAsync<VisPropOrderList>();
                await db.CreateTableAsync<VisOrderTafInfo>();
                await db.CreateTableAsync<VisOrdersInfo>();
                await db.CreateTableAsync<VisVersionInfo>();
                await db.CreateTableAsync<VisUsersAccounts>();
                await db.CreateTableAsync<VisUsersPermission>();
                await db.CreateTableAsync<VisBranchPerm>();
                await db.CreateTableAsync<VisPropertyInfo>();
                // Visits and transfers saved while offline (AddVisitAsync, AddTransferAsync).
                await db.CreateTableAsync<VisVisitDataInfo>();
                await db.CreateTableAsync<clsMatTransferInfo>();
            }
            catch (Exception e)
            {
                // Reports the error and does not rethrow, so Initialize still goes on to create
                // the indexes.
                Console.Error.Write(e);
            }
        }

        /// <summary>
        /// The second argument true makes each index unique. After this, inserting a second
        /// invoice, payment voucher, order or version row with an existing GUID throws. If stored
        /// rows already share a GUID, index creation throws, and Initialize's catch swallows it.
        /// </summary>
        private async Task CreateIndexs()
        {
            await db.CreateIndexAsync<VisInvoiceInfo>(i => i.GetGUID,true);
            await db.CreateIndexAsync<VisTakePaymentInfo>(i => i.GetGUID,true);
            await db.CreateIndexAsync<VisOrdersInfo>(i => i.GetGUID,true);
            await db.CreateIndexAsync<VisVersionInfo>(i => i.GetGuid,true);
        }

        /// <summary>
        /// Keeps at most one login row by clearing the table before the insert. If the insert fails
        /// after the delete, the table is left empty and no error reaches the caller.
        /// </summary>
        public async Task SaveLoginInfoAsync(VisLoginInfo info)
        {
            try
            {
                await db.DeleteAllAsync<VisLoginInfo>();
                await db.InsertAsync(info);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// FirstAsync throws on an empty table and the catch turns that into null, so null means
        /// "no saved login" or a read failure.
        /// </summary>
        public async Task<VisLoginInfo> GetLoginInfoAsync()
        {
            try
            {
                VisLoginInfo info = await db.Table<VisLoginInfo>().FirstAsync();
                return info;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Passing true to InsertAllAsync runs the batch in one transaction, so either all rows are
        /// stored or none are. An empty list skips the call. A null list throws on Count.
        /// </summary>
        public async Task AddItemLoginInfoAsync(List<VisLoginInfo> itemCategories)
        {
            
            if (itemCategories.Count > 0)
            {
               await db.InsertAllAsync(itemCategories,true);
            }
        }

        /// <summary>
        /// Replaces the whole table with the given list, and an empty list leaves it empty. The
        /// delete has already run when an insert exception arrives, because AddItemLoginInfoAsync
        /// has no catch.
        /// </summary>
        public async Task ReloadLoginInfoAsync(List<VisLoginInfo> itemCategories)
        {
            await db.DeleteAllAsync<VisLoginInfo>();
            if (itemCategories.Count > 0)
            {
                await AddItemLoginInfoAsync(itemCategories);
            }
        }
        
        /// <summary>
        /// Batch insert in one transaction. Rows are added to whatever is already stored, with no
        /// duplicate check.
        /// </summary>
        public async Task AddItemCategoriesAsync(List<VisMobileItemCategory> itemCategories)
        {
            
            if (itemCategories.Count > 0)
            {
               await db.InsertAllAsync(itemCategories,true);
            }
        }

        /// <summary>
        /// Clear-then-fill. An insert failure reaches the caller, with the table already emptied.
        /// </summary>
        public async Task ReloadAllItemCategoriesAsync(List<VisMobileItemCategory> itemCategories)
        {
            await db.DeleteAllAsync<VisMobileItemCategory>();
            if (itemCategories.Count > 0)
            {
                await AddItemCategoriesAsync(itemCategories);
            }
        }
        /// <summary>
        /// Single-row insert, with no check for an existing row with the same key.
        /// </summary>
        public async Task AddItemCategoryAsync(VisMobileItemCategory itemCategory)
        {
            await db.InsertAsync(itemCategory);
        }

        public async Task DeleteAllItemCategoriesAsync()
        {
            await db.DeleteAllAsync<VisMobileItemCategory>();
        }

        public async Task<List<VisMobileItemCategory>> GetItemCategories()
        {
            List<VisMobileItemCategory> items = await db.Table<VisMobileItemCategory>().ToListAsync();
            return items;
        }

        //Items

        public async Task AddItemAsync(VisMobileItem item)
        {
            await db.InsertAsync(item);
        }

        public async Task DeleteAllItemsAsync()
        {
            await db.DeleteAllAsync<VisMobileItem>();
        }

        /// <summary>
        /// The transaction makes a failed batch store nothing, and the empty catch hides that
        /// failure.
        /// </summary>
        public async Task AddItemsAsync(List<VisMobileItem> items)
        {
            try
            {
                if (items.Count > 0)
                {
                    await db.InsertAllAsync(items,true);
                }
            }
            catch (Exception e)
            {
                
            }

        }

        /// <summary>
        /// Together with the catch in AddItemsAsync, a failed batch leaves the item table empty and
        /// raises no error.
        /// </summary>
        public async Task ReloadAllItemsAsync(List<VisMobileItem> items)
        {
            await db.DeleteAllAsync<VisMobileItem>();
            if (items.Count > 0)
            {
                await AddItemsAsync(items);
            }
        }

        /// <summary>
        /// GetAsync with a predicate throws when no row matches, unlike GetCustomerAsync, which
        /// returns null in that case.
        /// </summary>
        public async Task<VisMobileItem> GetItemAsync(int id)
        {
            VisMobileItem item = await db.GetAsync<VisMobileItem>(i => i.Id==id);
            return item;
        }
        
        /// <summary>
        /// Matches either the code as typed or its 14-digit zero-padded form, so short codes typed
        /// without leading zeros still find padded stored codes.
        /// </summary>
        public async Task<List<VisMobileItem>> GetItemByCodeAsync(string code)
        {
            // Example: " 123 " trims to "123" and pads to "00000000000123". A code of 14 or more
            // characters is left unpadded, and a null code throws on Trim.
            string newCode = code.Trim().PadLeft(14,'0');
            // sqlite-net turns Contains into a LIKE '%...%' substring test, so "123" also matches
            // "51234". The raw, untrimmed code is tested alongside the padded one.
            List<VisMobileItem> items = await db.Table<VisMobileItem>()
                .Where(a=>a.ItemCode.Contains(code)||a.ItemCode.Contains(newCode)).ToListAsync();
            return items;
        }

        /// <summary>
        /// Searches both name columns as substrings. The default max of int.MaxValue means no
        /// limit, and a max of 0 returns an empty list.
        /// </summary>
        public async Task<List<VisMobileItem>> GetItemByNameAsync(string name,int max=int.MaxValue)
        {
            List<VisMobileItem> items = await db.Table<VisMobileItem>()
                .Where(a=>a.NameEnglish.Contains(name)||a.NameOther.Contains(name)).Take(max).ToListAsync();
            return items;
        }

        public async Task<List<VisMobileItem>> GetAllItemsAsync(int categoryId ,int max = int.MaxValue)
        {
            // Take(max) caps the rows of one category. With the default there is no cap.
            List<VisMobileItem> items = await db.Table<VisMobileItem>().Where(a=>a.CategoryId==categoryId).Take(max).ToListAsync();
            return items;
        }
        public async Task<List<VisMobileItem>> GetAllItemsAsync()
        {
            List<VisMobileItem> items = await db.Table<VisMobileItem>().ToListAsync();
            return items;
        }

        /// <summary>
        /// pageNo is zero-based. Example: pageNo 2 with pageSize 10 skips 20 rows and returns rows
        /// 21 to 30. Without an OrderBy, page contents follow SQLite's default row order.
        /// </summary>
        public async Task<List<VisMobileItem>> GetAllItemsPageAsync(int pageNo,int pageSize = 10)
        {
            List<VisMobileItem> items = await db.Table<VisMobileItem>().Skip(pageNo*pageSize).Take(pageSize)
                .ToListAsync();
            return items;
        }
        
        public async Task AddCusomerAsync(VisMobileCustomer cusotmer)
        {
            await db.InsertAsync(cusotmer);
        }

        public async Task AddCusomersAsync(List<VisMobileCustomer> cusotmers)
        {
            // One transaction for the whole list. Exceptions, such as a key clash, reach the
            // caller.
            await db.InsertAllAsync(cusotmers,true);
        }

        public async Task DeleteAllCustomersAsync()
        {
            await db.DeleteAllAsync<VisMobileCustomer>();
        }

        /// <summary>
        /// Clear-then-fill. Because AddCusomersAsync does not catch, an insert failure reaches the
        /// caller with the table already cleared.
        /// </summary>
        public async Task ReloadAllCusomerAsync(List<VisMobileCustomer> customers)
        {
            await db.DeleteAllAsync<VisMobileCustomer>();
            if (customers.Count > 0)
            {
                await AddCusomersAsync(customers);
            }
        }

        public async Task<VisMobileCustomer> GetCustomerAsync(int id)
        {
            // FirstOrDefaultAsync gives null when no customer has this id.
            VisMobileCustomer customer =await db.Table<VisMobileCustomer>().Where(a => a.Id == id).FirstOrDefaultAsync();
            return customer;
        }

        public async Task<List<VisMobileCustomer>> GetAllCustomersAsync()
        {
            List<VisMobileCustomer> customers = await db.Table<VisMobileCustomer>().ToListAsync();
            return customers;
        }

        public async Task<List<VisMobileCustomer>> GetAllDelegateCustomersAsync(int did)
        {
            List<VisMobileCustomer> customers = await db.Table<VisMobileCustomer>().ToListAsync();
            return customers;
        }

        /// <summary>
        /// Removes an invoice's MatMoves detail rows (matched by GUID) and then its header. Any
        /// exception is swallowed, and rows deleted before the failure stay deleted.
        /// </summary>
        public async Task DeleteInvoiceAsync(VisInvoiceInfo invoice)
        {
            try
            {
                var details = await db.Table<VisMatMoves>().Where(d=>d.GetGUID==invoice.GetGUID).ToListAsync();
                foreach (var detail in details)
                {
                    // Each detail delete completes before the next one starts, and all of them
                    // complete before the header delete.
                    db.DeleteAsync(detail).Wait();
                }
                // The header goes last, so if a detail delete throws, the header is still stored
                // and can be found again to repeat the delete.
                await db.DeleteAsync(invoice);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Finds the header by its integer id GetIID and loads the details by GetIID too, not by
        /// GUID as the Guid variant does. When no header matches, reading Details on null throws,
        /// and the catch returns invoice, which is still null.
        /// </summary>
        public async Task<VisInvoiceInfo> GetInvoiceAsync(int id)
        {
            VisInvoiceInfo invoice = null;
            try
            {
                invoice = await db.Table<VisInvoiceInfo>().Where(a => a.GetIID == id).FirstOrDefaultAsync();
                
                invoice.Details = await db.Table<VisMatMoves>().Where(d=>d.GetIID==invoice.GetIID).ToListAsync();
                ;
                return invoice;
            }
            catch (Exception e)
            {
                return invoice;
            }
        }

        /// <summary>
        /// Returns null when no invoice has this GUID, because the Details access on a null header
        /// throws into the catch.
        /// </summary>
        public async Task<VisInvoiceInfo> GetInvoiceGuidAsync(Guid id)
        {
            try
            {
                VisInvoiceInfo invoice = await db.Table<VisInvoiceInfo>().Where(a => a.GetGUID == id).FirstOrDefaultAsync();
                
                invoice.Details = await db.Table<VisMatMoves>().Where(d=>d.GetGUID==invoice.GetGUID).ToListAsync();
                ;
                return invoice;
            }
            catch (Exception e)
            {
                return null;
            }              
        }
        /// <summary>
        /// Same shape for orders: the header by GUID, then its VisOrderTafInfo lines by the same
        /// GUID. Returns null when absent.
        /// </summary>
        public async Task<VisOrdersInfo> GetOrderGuidAsync(Guid id)
        {
            try
            {
                VisOrdersInfo order = await db.Table<VisOrdersInfo>().Where(a => a.GetGUID == id).FirstOrDefaultAsync();
                
                order.Details = await db.Table<VisOrderTafInfo>().Where(d=>d.GetGUID==order.GetGUID).ToListAsync();
                return order;
            }
            catch (Exception e)
            {
                return null;
            }              
        }
        /// <summary>
        /// Same shape for vouchers: the header by GUID with its VisEntryDetailsInfo lines, or null
        /// when absent.
        /// </summary>
        public async Task<VisTakePaymentInfo> GetVoucherGuidAsync(Guid id)
        {
            try
            {
                VisTakePaymentInfo order = await db.Table<VisTakePaymentInfo>().Where(a => a.GetGUID == id).FirstOrDefaultAsync();
                
                order.Details = await db.Table<VisEntryDetailsInfo>().Where(d=>d.GetGUID==order.GetGUID).ToListAsync();
                return order;
            }
            catch (Exception e)
            {
                return null;
            }              
        }
        
        /// <summary>
        /// With no OrderBy, returns whichever invoice SQLite yields first, of any type, with its
        /// details. Returns null when the table is empty.
        /// </summary>
        public async Task<VisInvoiceInfo> GetNextInvoice()
        {
            try
            {
                VisInvoiceInfo invoice = await db.Table<VisInvoiceInfo>().FirstOrDefaultAsync();
                if (invoice!=null)
                {
                    invoice.Details = await db.Table<VisMatMoves>().Where(d=>d.GetGUID==invoice.GetGUID).ToListAsync();
                    
                }
                return invoice;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Stores the header only; details are not written here, unlike AddVoucherAsync. The
        /// exception is rethrown, so a duplicate GUID, blocked by the unique index, reaches the
        /// caller.
        /// </summary>
        public async Task AddPaymentVoucherAsync(VisTakePaymentInfo pv)
        {
            try
            {
                await db.InsertAsync(pv);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                throw;
            }
        }

        /// <summary>
        /// Looks the voucher up by GetPID and deletes it only if found, so an unknown id does
        /// nothing. Only the header row is removed, while DeleteVoucherAsync also removes the entry
        /// detail rows.
        /// </summary>
        public async Task DeletePaymentVoucherAsync(int id)
        {
            VisTakePaymentInfo invoice = await GetPaymentVoucherAsync(id);
            if (invoice != null)
            {
                await DeletePaymentVoucherAsync(invoice);
            }
        }

        public async Task DeletePaymentVoucherAsync(VisTakePaymentInfo pv)
        {
            // sqlite-net deletes by the object's primary key.
            await db.DeleteAsync(pv);
        }


        public async Task<VisTakePaymentInfo> GetPaymentVoucherAsync(int id)
        {         
            // Null when no voucher has this GetPID.
            return await db.Table<VisTakePaymentInfo>().Where(a => a.GetPID == id).FirstOrDefaultAsync();
        }

        public async Task<VisTakePaymentInfo> GetNextPaymentVoucher()
        {            
            // First voucher of any type in SQLite's default order, without details. Null when the
            // table is empty.
            return await db.Table<VisTakePaymentInfo>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Clear-then-fill. Because AddAllInvoicePropertiesAsync swallows errors, a failed batch
        /// leaves the table empty without notice.
        /// </summary>
        public async Task ReloadAllInvoicePropertiesAsync(List<VisPropInvoiceList> items)
        {
            await db.DeleteAllAsync<VisPropInvoiceList>();
            if (items.Count > 0)
            {
                await AddAllInvoicePropertiesAsync(items);
            }
        }

        /// <summary>
        /// Transactional batch. On failure, the message is read and the exception is dropped.
        /// </summary>
        public async Task AddAllInvoicePropertiesAsync(List<VisPropInvoiceList> pv)
        {
            try
            {
                await db.InsertAllAsync(pv,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        
        /// <summary>
        /// Clear-then-fill for voucher property lists, with the same silent-empty outcome on a
        /// failed insert.
        /// </summary>
        public async Task ReloadAllEntryPropertiesAsync(List<VisPropVoucherList> items)
        {
            await db.DeleteAllAsync<VisPropVoucherList>();
            if (items.Count > 0)
            {
                await AddAllEntryPropertiesAsync(items);
            }
        }
        /// <summary>
        /// Clear-then-fill for order property lists.
        /// </summary>
        public async Task ReloadAllOrderPropertiesAsync(List<VisPropOrderList> items)
        {
            await db.DeleteAllAsync<VisPropOrderList>();
            if (items.Count > 0)
            {
                await AddAllOrderPropertiesAsync(items);
            }
        }

        /// <summary>
        /// Transactional batch. Errors are swallowed, so a failed batch stores nothing and reports
        /// nothing.
        /// </summary>
        public async Task AddAllOrderPropertiesAsync(List<VisPropOrderList> pv)
        {
            try
            {
                await db.InsertAllAsync(pv,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }

        /// <summary>
        /// Same pattern for VisPropVoucherList rows.
        /// </summary>
        public async Task AddAllEntryPropertiesAsync(List<VisPropVoucherList> pv)
        {
            try
            {
                await db.InsertAllAsync(pv,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }

        public async Task<List<VisPropInvoiceList>> GetAllPropInvoiceListAsync()
        {
            var items = await db.Table<VisPropInvoiceList>().ToListAsync();
            return items;
        }
        
        public async Task<List<VisPropVoucherList>> GetAllPropVoucherListAsync()
        {
            var items = await db.Table<VisPropVoucherList>().ToListAsync();
            return items;
        }


        /// <summary>
        /// Next invoice number across all invoice types: the highest GetINum plus one, as text.
        /// Example: highest GetINum 41 gives "42", and an empty table gives "1".
        /// </summary>
        public async Task<string> NextInvoiceNumber()
        {
            VisInvoiceInfo invoice =  await db.Table<VisInvoiceInfo>().OrderByDescending(i=>i.GetINum)
                .FirstOrDefaultAsync();
            if (invoice == null)
            {
                return "1";
            }
            int num = clsDbase.ToInt32(invoice.GetINum) + 1;
            return num.ToString();
        }
        
        /// <summary>
        /// Next integer id across all invoice types. Example: highest GetIID 7 gives 8, and an
        /// empty table keeps the starting value 1.
        /// </summary>
        public async Task<int> NextInvoiceId()
        {
            int maxIID = 1;
                var invoice =  await db.Table<VisInvoiceInfo>().OrderByDescending(i=>i.GetIID)
                    .FirstOrDefaultAsync();
                if (invoice != null)
                {
                    maxIID = clsDbase.ToInt32(invoice.GetIID) + 1;
                }

            return maxIID;
        }

        /// <summary>
        /// Clear-then-fill. A failed insert in AddCurrenciesAsync is swallowed, leaving no
        /// currencies stored.
        /// </summary>
        public async Task ReloadAllCurrenciesAsync(List<VisCurrencyInfo> curr)
        {
            await db.DeleteAllAsync<VisCurrencyInfo>();
            if (curr.Count > 0)
            {
                await AddCurrenciesAsync(curr);
            }
        }

        public async Task<List<VisCurrencyInfo>> GetAllCurrenciesAsync()
        {
            var items = await db.Table<VisCurrencyInfo>().ToListAsync();
            return items;
        }

        /// <summary>
        /// Transactional batch with a swallowed error.
        /// </summary>
        public async Task AddCurrenciesAsync(List<VisCurrencyInfo> curr)
        {
            try
            {
                await db.InsertAllAsync(curr,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        
        /// <summary>
        /// Clear-then-fill for account definitions.
        /// </summary>
        public async Task ReloadAccountDefAsync(List<VisAccountDef> acc)
        {
            await db.DeleteAllAsync<VisAccountDef>();
            if (acc.Count > 0)
            {
                await AddAccountDefAsync(acc);
            }
        }

        public async Task<List<VisAccountDef>> GetAccountDefAsync()
        {
            var items = await db.Table<VisAccountDef>().ToListAsync();
            return items;
        }

        /// <summary>
        /// Transactional batch with a swallowed error.
        /// </summary>
        public async Task AddAccountDefAsync(List<VisAccountDef> acc)
        {
            try
            {
                await db.InsertAllAsync(acc,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        
        /// <summary>
        /// Next voucher number within one voucher type. Example: for tp 2, if the highest GetPnum
        /// among type-2 rows is 9, the result is "10". A type with no rows gives "1".
        /// </summary>
        public async Task<string> GetMaxNumVoucher(int tp)
        {
            VisTakePaymentInfo invoice =  await db.Table<VisTakePaymentInfo>().Where(p=>p.GetTp==tp)
                .OrderByDescending(i=>i.GetPnum)
                .FirstOrDefaultAsync();
            if (invoice == null)
            {
                return "1";
            }
            int num = clsDbase.ToInt32(invoice.GetPnum) + 1;
            return num.ToString();
        }

        /// <summary>
        /// Reads the VisPropertyInfo table, not VisPropOrderList; GetAllPropOrdersListAsync is the
        /// one that reads VisPropOrderList.
        /// </summary>
        public async Task<List<VisPropertyInfo>> GetAllPropOrderListAsync()
        {
            var items = await db.Table<VisPropertyInfo>().ToListAsync();
            return items;
        }

        /// <summary>
        /// Writes the header and then each MatMoves detail, and returns 1 when all rows are stored
        /// and 0 on any exception.
        /// </summary>
        public async Task<int> AddInvoiceAsync(VisInvoiceInfo invoice)
        {
            try
            {
                // A header whose GUID is already stored fails here, because of the unique index,
                // before any detail is written.
                db.InsertAsync(invoice).Wait();
                foreach (VisMatMoves detail in invoice.Details)
                {
                    // Wait wraps a failure in an AggregateException, which the catch below
                    // handles. A failure on a detail leaves the header and earlier details stored,
                    // yet the method returns 0.
                    db.InsertAsync(detail).Wait();
                }

                return 1;
            }
            catch (Exception e)
            {
                string msg = e.Message;
                return 0;
                
            }
        }
        
        /// <summary>
        /// Same header-then-details write for a voucher and its entry lines, returning 1 or 0. A
        /// duplicate voucher GUID fails on the header insert.
        /// </summary>
        public async Task<int> AddVoucherAsync(VisTakePaymentInfo voucher)
        {
            try
            {
                db.InsertAsync(voucher).Wait();
                foreach (VisEntryDetailsInfo detail in voucher.Details)
                {
                    db.InsertAsync(detail).Wait();
                }

                return 1;
            }
            catch (Exception e)
            {
                string msg = e.Message;
                return 0;
                
            }
        }
        
        /// <summary>
        /// Clears every invoice of every type and every MatMoves row, including detail rows of any
        /// type.
        /// </summary>
        public async Task DeleteAllInvoiceAsync()
        {
            db.DeleteAllAsync<VisInvoiceInfo>().Wait();
            db.DeleteAllAsync<VisMatMoves>().Wait();
        }

        /// <summary>
        /// Only sale returns (type 23) are cleared, each with its own detail lines.
        /// </summary>
        public async Task DeleteAllReturnInvoiceAsync()
        {
            foreach (VisInvoiceInfo inv in await GetAllInvoicesAsync(23))
                await DeleteInvoiceAsync(inv);
        }

        /// <summary>
        /// Runs one query for the headers of type tp, then one query per header for its details, so
        /// N invoices cost N+1 queries.
        /// </summary>
        public async Task<List<VisInvoiceInfo>> GetAllInvoicesAsync(int tp)
        {
            List<VisInvoiceInfo> invoices = new List<VisInvoiceInfo>();
            invoices = await db.Table<VisInvoiceInfo>().Where(i=>i.GetIType==tp).ToListAsync();
             foreach (VisInvoiceInfo inv in invoices)
             {
                 inv.Details = await db.Table<VisMatMoves>().Where(d => d.GetGUID == inv.GetGUID).ToListAsync(); ;
             }
            return invoices;
        }

        /// <summary>
        /// Orders are filtered by GetOtype, each loaded with its VisOrderTafInfo lines by GUID.
        /// </summary>
        public async Task<List<VisOrdersInfo>> GetAllOrdersAsync(int tp)
        {
            List<VisOrdersInfo> orders = new List<VisOrdersInfo>();
            orders = await db.Table<VisOrdersInfo>().Where(i=>i.GetOtype==tp).ToListAsync();
             foreach (VisOrdersInfo inv in orders)
             {
                 inv.Details = await db.Table<VisOrderTafInfo>().Where(d => d.GetGUID == inv.GetGUID).ToListAsync(); ;
             }
            return orders;
        }
        
        /// <summary>
        /// Clears all order headers and all order detail lines.
        /// </summary>
        public async Task DeleteAllOrderAsync()
        {
            db.DeleteAllAsync<VisOrdersInfo>().Wait();
            db.DeleteAllAsync<VisOrderTafInfo>().Wait();
        }

        /// <summary>
        /// Clear-then-fill for accounts.
        /// </summary>
        public async Task ReloadAccountsAsync(List<VisAccounts> acc)
        {
            await db.DeleteAllAsync<VisAccounts>();
            if (acc.Count > 0)
            {
                await AddAccountsAsync(acc);
            }
        }

        public async Task<List<VisAccounts>> GetAccountsAsync()
        {
            var items = await db.Table<VisAccounts>().ToListAsync();
            return items;
        }

        /// <summary>
        /// Transactional batch with a swallowed error.
        /// </summary>
        public async Task AddAccountsAsync(List<VisAccounts> acc)
        {
            try
            {
                await db.InsertAllAsync(acc,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }

        /// <summary>
        /// Vouchers of type Tp, each given its entry details by GUID, costing one query per
        /// voucher.
        /// </summary>
        public async Task<List<VisTakePaymentInfo>> GetAllVouchersAsync(int Tp)
        {
            List<VisTakePaymentInfo> invoices = new List<VisTakePaymentInfo>();
            invoices = await db.Table<VisTakePaymentInfo>().Where(v=>v.GetTp==Tp).ToListAsync();
             foreach (VisTakePaymentInfo inv in invoices)
             {
                 inv.Details = await db.Table<VisEntryDetailsInfo>().Where(d => d.GetGUID == inv.GetGUID).ToListAsync(); ;
             }
            return invoices;
        }
        /// <summary>
        /// Removes the entry lines by GUID and then the header. An exception is swallowed, and rows
        /// already deleted stay deleted.
        /// </summary>
        public async Task DeleteVoucherAsync(VisTakePaymentInfo entry)
        {
            try
            {
                var details = await db.Table<VisEntryDetailsInfo>().Where(d => d.GetGUID == entry.GetGUID).ToListAsync();
                foreach (var detail in details)
                {
                    db.DeleteAsync(detail).Wait();
                }

                await db.DeleteAsync(entry);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Clears all vouchers and all entry detail rows.
        /// </summary>
        public async Task DeleteAllVouchersAsync()
        {
            db.DeleteAllAsync<VisTakePaymentInfo>().Wait();
            db.DeleteAllAsync<VisEntryDetailsInfo>().Wait();
        }
        
        /// <summary>
        /// Counts header rows of one type only; detail rows are not counted.
        /// </summary>
        public async Task<int> GetCountVouchersAsync(int Tp)
        {
            var res = await db.Table<VisTakePaymentInfo>().Where(v=>v.GetTp==Tp).CountAsync();
            return res;
        }

        /// <summary>
        /// Counts invoice headers whose GetIType equals Tp.
        /// </summary>
        public async Task<int> GetCountInvoicesAsync(int Tp)
        {
            var res = await db.Table<VisInvoiceInfo>().Where(v=>v.GetIType==Tp).CountAsync();
            return res;
        }
        
        /// <summary>
        /// Counts order headers by GetOtype, the same column GetAllOrdersAsync filters on.
        /// </summary>
        public async Task<int> GetCountOrdersAsync(int Tp)
        {
            var res = await db.Table<VisOrdersInfo>().Where(v=>v.GetOtype==Tp).CountAsync();
            return res;
        }
        
        /// <summary>
        /// Clear-then-fill for units of measure.
        /// </summary>
        public async Task ReloadAllItemUnitsAsync(List<VisMatUnits> itemUnits)
        {
            await db.DeleteAllAsync<VisMatUnits>();
            if (itemUnits.Count > 0)
            {
                await AddAllItemUnitsAsync(itemUnits);
            }
        }
        
        /// <summary>
        /// Transactional batch with a swallowed error.
        /// </summary>
        public async Task AddAllItemUnitsAsync(List<VisMatUnits> mu)
        {
            try
            {
                await db.InsertAllAsync(mu,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        public async Task<List<VisMatUnits>> GetItemUnitsAsync()
        {
            var items = await db.Table<VisMatUnits>().ToListAsync();
            return items;
        }

        /// <summary>
        /// Same transactional insert as AddAllItemUnitsAsync.
        /// </summary>
        public async Task AddItemUnitsAsync(List<VisMatUnits> acc)
        {
            try
            {
                await db.InsertAllAsync(acc,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        
        /// <summary>
        /// A tp of 0 returns property rows of every type. Any other value filters on GetTp; for
        /// example, tp 3 returns only rows with GetTp 3.
        /// </summary>
        public async Task<List<VisInvPropertyInfo>> LoadAllInvoicePropList(int tp)
        {
            if (tp == 0)
            {
                var items = await db.Table<VisInvPropertyInfo>().ToListAsync();
             
                return items;
            }
            else
            {
                var items = await db.Table<VisInvPropertyInfo>().Where(p => p.GetTp == tp).ToListAsync();
                return items;
            }
        }
        /// <summary>
        /// Order property rows, where tp 0 means all types.
        /// </summary>
        public async Task<List<VisOrdPropertyInfo>> LoadAllOrderPropList(int tp)
        {
            if (tp == 0)
            {
                var items = await db.Table<VisOrdPropertyInfo>().ToListAsync();
             
                return items;
            }
            else
            {
                var items = await db.Table<VisOrdPropertyInfo>().Where(p => p.GetTp == tp).ToListAsync();
                return items;
            }
        }

        /// <summary>
        /// Entry property rows, where tp 0 means all types.
        /// </summary>
        public async Task<List<VisEntPropertyInfo>> LoadAllEntryPropList(int tp)
        {
            if (tp == 0)
            {
                var items = await db.Table<VisEntPropertyInfo>().ToListAsync();
             
                return items;
            }
            else
            {
                var items = await db.Table<VisEntPropertyInfo>().Where(p => p.GetTp == tp).ToListAsync();
                return items;
            }
        }
        
        /// <summary>
        /// Clear-then-fill. A failed batch is swallowed in AddAllInvoicePropListAsync and leaves
        /// the table empty.
        /// </summary>
        public async Task ReLoadAllInvoicePropListAsync(List<VisInvPropertyInfo> invProps)
        {
            await db.DeleteAllAsync<VisInvPropertyInfo>();
            if (invProps.Count > 0)
            {
                await AddAllInvoicePropListAsync(invProps);
            }
        }
        public async Task AddAllInvoicePropListAsync(List<VisInvPropertyInfo> mu)
        {
            try
            {
                await db.InsertAllAsync(mu,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        
        /// <summary>
        /// Fills the VisEntPropertyInfo table through AddAllEntryPropListAsync.
        /// </summary>
        public async Task ReLoadAllVoucherPropListAsync(List<VisEntPropertyInfo> invProps)
        {
            await db.DeleteAllAsync<VisEntPropertyInfo>();
            if (invProps.Count > 0)
            {
                await AddAllEntryPropListAsync(invProps);
            }
        }
        public async Task AddAllEntryPropListAsync(List<VisEntPropertyInfo> mu)
        {
            try
            {
                await db.InsertAllAsync(mu,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        /// <summary>
        /// Clear-then-fill for order property rows.
        /// </summary>
        public async Task ReLoadAllOrderPropListAsync(List<VisOrdPropertyInfo> invProps)
        {
            await db.DeleteAllAsync<VisOrdPropertyInfo>();
            if (invProps.Count > 0)
            {
                await AddAllOrderPropListAsync(invProps);
            }
        }
        public async Task AddAllOrderPropListAsync(List<VisOrdPropertyInfo> mu)
        {
            try
            {
                await db.InsertAllAsync(mu,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
            }
        }
        
        /// <summary>
        /// Writes the order header and then each VisOrderTafInfo line, returning 1 on success and 0
        /// on any failure. A failed line leaves the header and earlier lines stored. A duplicate
        /// order GUID fails at the header.
        /// </summary>
        public async Task<int> AddOrderAsync(VisOrdersInfo order)
        {
            try
            {
                db.InsertAsync(order).Wait();
                foreach (VisOrderTafInfo detail in order.Details)
                {
                    db.InsertAsync(detail).Wait();
                }

                return 1;
            }
            catch (Exception e)
            {
                string msg = e.Message;
                return 0;
                
            }
        }
        /// <summary>
        /// Filters on GetTp, while the order listing and count methods filter on GetOtype. Example:
        /// the highest GetONum of 14 among matching rows gives "15", and no match gives "1".
        /// </summary>
        public async Task<string> GetMaxNumOrder(int tp)
        {
            VisOrdersInfo order =  await db.Table<VisOrdersInfo>().Where(p=>p.GetTp==tp)
                .OrderByDescending(i=>i.GetONum)
                .FirstOrDefaultAsync();
            if (order == null)
            {
                return "1";
            }
            int num = clsDbase.ToInt32(order.GetONum) + 1;
            return num.ToString();
        }
        /// <summary>
        /// First order in SQLite's default order with its lines, or null when there are no orders.
        /// </summary>
        public async Task<VisOrdersInfo> GetNextOrder()
        {
            try
            {
                VisOrdersInfo order = await db.Table<VisOrdersInfo>().FirstOrDefaultAsync();
                if (order!=null)
                {
                    order.Details = await db.Table<VisOrderTafInfo>().Where(d=>d.GetGUID==order.GetGUID).ToListAsync();
                }
                return order;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Deletes the lines by GUID and then the header. Errors are swallowed, and partial deletes
        /// stay.
        /// </summary>
        public async Task DeleteOrderAsync(VisOrdersInfo order)
        {
            try
            {
                var details = await db.Table<VisOrderTafInfo>().Where(d => d.GetGUID == order.GetGUID).ToListAsync();
                foreach (var detail in details)
                {
                    db.DeleteAsync(detail).Wait();
                }
                await db.DeleteAsync(order);
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// Same query as GetAllOrdersAsync: orders with GetOtype equal to tp, each with its lines.
        /// </summary>
        public async Task<List<VisOrdersInfo>> GetAllOrderAsync(int tp)
        {
            List<VisOrdersInfo> orders = new List<VisOrdersInfo>();
            orders = await db.Table<VisOrdersInfo>().Where(i=>i.GetOtype==tp).ToListAsync();
             foreach (VisOrdersInfo inv in orders)
             {
                 inv.Details = await db.Table<VisOrderTafInfo>().Where(d => d.GetGUID == inv.GetGUID).ToListAsync();
             }
            return orders;
        }
        
        /// <summary>
        /// Next order number across all order types. Example: the highest GetONum of 20 gives "21",
        /// and an empty table gives "1".
        /// </summary>
        public async Task<string> NextOrderNumber()
        {
            VisOrdersInfo order =  await db.Table<VisOrdersInfo>().OrderByDescending(i=>i.GetONum)
                .FirstOrDefaultAsync();
            if (order != null)
            {
                int num = clsDbase.ToInt32(order.GetONum) + 1;
                return num.ToString();
            }
            else
            {
                return "1";
            }
        }
        public async Task<List<VisPropOrderList>> GetAllPropOrdersListAsync()
        {
            var items = await db.Table<VisPropOrderList>().ToListAsync();
            return items;
        }
        /// <summary>
        /// Compares names case-insensitively, because both sides are lower-cased, so "ABC1" matches
        /// a stored "abc1". A null DeviceId throws.
        /// </summary>
        public async Task<bool> GetDeviceIsRegister(string DeviceId)
        {
            var result = await db.Table<VisVersionInfo>()
                .Where(d => d.MyName.ToLower() == DeviceId.ToLower())
                .FirstOrDefaultAsync();
            
            // Any matching row means registered, and no row means not registered.
            int isRegister = (result == null ? 0 : 1);
            return isRegister != 0;
        }
        /// <summary>
        /// Afterwards the table holds only dev. If that insert fails, the error is swallowed and
        /// the table is left empty, so GetDeviceIsRegister returns false.
        /// </summary>
        public async Task ReLoadDeviceIsRegisterAsync(VisVersionInfo dev)
        {
            await db.DeleteAllAsync<VisVersionInfo>();
            await AddAllDevicesAsync(dev);
        }
        public async Task AddAllDevicesAsync(VisVersionInfo dev)
        {
            try
            {
                await db.InsertAsync(dev);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        
        /// <summary>
        /// Clear-then-fill for user accounts.
        /// </summary>
        public async Task ReloadAllUsersAccountsAsync(List<VisUsersAccounts> acc)
        {
            await db.DeleteAllAsync<VisUsersAccounts>();
            if (acc.Count > 0)
            {
                await AddAllUsersAccountsAsync(acc);
            }
        }
        /// <summary>
        /// Transactional batch with a swallowed error.
        /// </summary>
        public async Task AddAllUsersAccountsAsync(List<VisUsersAccounts> acc)
        {
            try
            {
                await db.InsertAllAsync(acc,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        
        public async Task<List<VisUsersAccounts>> LoadAllUserAccountsListAsync()
        {
            var items = await db.Table<VisUsersAccounts>().ToListAsync();
            return items;
        }

        /// <summary>
        /// Clear-then-fill for user permissions.
        /// </summary>
        public async Task ReloadAllUsersPermissionAsync(List<VisUsersPermission> acc)
        {
            await db.DeleteAllAsync<VisUsersPermission>();
            if (acc.Count > 0)
            {
                await AddAllUsersPermissionAsync(acc);
            }
        }
        /// <summary>
        /// Transactional batch with a swallowed error.
        /// </summary>
        public async Task AddAllUsersPermissionAsync(List<VisUsersPermission> acc)
        {
            try
            {
                await db.InsertAllAsync(acc,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        
        public async Task<List<VisUsersPermission>> LoadAllUserPermissionListAsync()
        {
            var items = await db.Table<VisUsersPermission>().ToListAsync();
            return items;
        }
        
        public async Task<List<VisBranchPerm>> LoadBranchPermissionListAsync()
        {
            var items = await db.Table<VisBranchPerm>().ToListAsync();
            return items;
        }
        
        /// <summary>
        /// Clear-then-fill for branch permissions.
        /// </summary>
        public async Task ReloadBranchPermissionAsync(List<VisBranchPerm> acc)
        {
            await db.DeleteAllAsync<VisBranchPerm>();
            if (acc.Count > 0)
            {
                await AddBranchPermissionAsync(acc);
            }
        }
        /// <summary>
        /// Transactional batch with a swallowed error.
        /// </summary>
        public async Task AddBranchPermissionAsync(List<VisBranchPerm> acc)
        {
            try
            {
                await db.InsertAllAsync(acc,true);
            }
            catch (Exception e)
            {
                string msg = e.Message;
                
            }
        }
        
        public async Task<VisMobileReportData> GetReportDataAsync(Guid repId)
        {
            // Looks reports up by a Guid Id and returns null when none matches.
            return await db.Table<VisMobileReportData>().Where(r => r.Id == repId).FirstOrDefaultAsync();
        }

        public async Task DeleteAllReportDataAsync()
        {
            await db.DeleteAllAsync<VisMobileReportData>();
        }

        public async Task AddReportDataAsync(VisMobileReportData report)
        {
            await db.InsertAsync(report);
        }

        public async Task<List<VisMobileReportData>> GetReportsListAsync()
        {
            List<VisMobileReportData> items = await db.Table<VisMobileReportData>().ToListAsync();
            return items;
        }

        /// <summary>
        /// Runs the same query as GetReportsListAsync.
        /// </summary>
        public async Task<List<VisMobileReportData>> LoadAllReportsListAsync()
        {
            List<VisMobileReportData> items = await db.Table<VisMobileReportData>().ToListAsync();
            return items;
        }
        /// <summary>
        /// Clear-then-fill. AddReportsAsync swallows insert errors, so a failed batch leaves no
        /// reports and raises no error.
        /// </summary>
        public async Task ReloadAllReportsListAsync(List<VisMobileReportData> items)
        {
            await db.DeleteAllAsync<VisMobileReportData>();
            if (items.Count > 0)
            {
                await AddReportsAsync(items);
            }
        }

        public async Task AddReportsAsync(List<VisMobileReportData> items)
        {
            try
            {
                if (items.Count > 0)
                {
                    await db.InsertAllAsync(items,true);
                }
            }
            catch (Exception e)
            {
                
            }

        }
        
        /// <summary>
        /// Picks the visit with the highest Ord within type tp, but returns that row's Number plus
        /// one. Example: if the row with the top Ord has Number 5, the result is "6". A type with
        /// no visits gives "1".
        /// </summary>
        public async Task<string> GetMaxNumVisit(int tp)
        {
            VisVisitDataInfo voucher =  await db.Table<VisVisitDataInfo>().Where(p=>p.vType==tp)
                .OrderByDescending(i=>i.Ord)
                .FirstOrDefaultAsync();
            if (voucher == null)
            {
                return "1";
            }
            int num = clsDbase.ToInt32(voucher.Number) + 1;
            return num.ToString();
        }
        
        /// <summary>
        /// Single-row insert returning 1 on success and 0 on any failure.
        /// </summary>
        public async Task<int> AddVisitAsync(VisVisitDataInfo voucher)
        {
            try
            {
                db.InsertAsync(voucher).Wait();

                return 1;
            }
            catch (Exception e)
            {
                string msg = e.Message;
                return 0;
                
            }
        }
        
        /// <summary>
        /// Single-row insert of a transfer, returning 1 or 0.
        /// </summary>
        public async Task<int> AddTransferAsync(clsMatTransferInfo inv)
        {
            try
            {
                db.InsertAsync(inv).Wait();

                return 1;
            }
            catch (Exception e)
            {
                string msg = e.Message;
                return 0;
                
            }
        }
        
        /// <summary>
        /// Replaces a stored transfer by deleting every row with the same GUID and inserting the
        /// new object. The two steps are separate calls, so a failed insert leaves the old row
        /// deleted and returns 0.
        /// </summary>
        public async Task<int> UpdateTransferAsync(clsMatTransferInfo inv)
        {
            try
            {
                // Raw SQL with a ? placeholder, so the GUID is passed as a bound parameter. The
                // table name in the text has to match the table CreateTableAsync made for
                // clsMatTransferInfo.
                db.ExecuteAsync("DELETE FROM clsMatTransferInfo WHERE GetGUID = ?", inv.GetGUID).Wait();
                db.InsertAsync(inv).Wait();

                return 1;
            }
            catch (Exception e)
            {
                string msg = e.Message;
                return 0;
                
            }
        }

        public async Task<List<VisMobileMatImages>> LoadItemsImageList()
        {
            List<VisMobileMatImages>items=null;
            return items;
        }
        public async Task<List<VisMobileItem>> LoadItemsWithImagesList()
        {
            List<VisMobileItem>items=null;
            return items;
        }
        
        public async Task<string> GetBranchNameFromID(int branchID,bool isArabic)
        {
            return "";
        }
        
    }
}

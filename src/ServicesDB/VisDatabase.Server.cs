// VisDatabase server reads and writes that no piece held under any name: item search, the
// connection test, order and transfer numbers, order and transfer properties, device records,
// user accounts and permissions, vouchers and transfers by GUID, stock lists, print counts,
// returned quantities, pending transfers, customer location, and the serial dashboard and
// serial transactions behind MainService.ReadSerialDashboard / ReadMatSerialTransactions.
// Each is written from its MainService caller, its local Database twin and the server schema.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        #region Query helper

        /// <summary>
        /// Rows of a query with parameters, run on a connection of its own built from the stored
        /// server settings.
        /// </summary>
        private DataTable GetServerTable(string sql, params SqlParameter[] prms)
        {
            // Each call opens its own connection and closes it on return, so two calls never share
            // a transaction. GetVoucherGuidAsync and GetTransferGuidAsync read a header and its
            // lines in two separate round trips. The table is created outside the using block so
            // it outlives the connection.
            DataTable dt = new DataTable();
            using (SqlConnection conn = clsDbase.Open_Conn<SqlConnection>())
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    // A SqlParameter can belong to only one command's collection at a time, so
                    // every caller in this class builds new parameter objects for each call rather
                    // than reusing an array.
                    cmd.Parameters.AddRange(prms);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // DataTable.Load reads the reader to its end and takes column names and
                        // types from the result set, so callers index rows by the aliases written
                        // in their SELECT.
                        dt.Load(dr);
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Runs one statement with parameters on a connection of its own.
        /// </summary>
        private int ExecuteServer(string sql, params SqlParameter[] prms)
        {
            // Connection handling is the same as in GetServerTable. The return value is the number
            // of rows the statement changed, which is zero when the WHERE clause matches nothing.
            using (SqlConnection conn = clsDbase.Open_Conn<SqlConnection>())
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(prms);
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A row's column value, or null when the row has no such column.
        /// </summary>
        private static object Col(DataRow dr, string name)
        {
            // DataColumnCollection lookups ignore case, so "prid" finds a PRID column. A column
            // the table lacks yields null instead of the ArgumentException the indexer would
            // throw, so a SELECT * read works whatever columns the table has.
            return dr.Table.Columns.Contains(name) ? dr[name] : null;
        }

        #endregion

        #region Items

        /// <summary>
        /// The priced sale items (LoadItemsList) whose code or Arabic or English name contains
        /// txtSearch, ignoring case.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsListFromSearch(string txtSearch)
        {
            // A null search becomes empty, and surrounding spaces are removed. IndexOf with an
            // empty string returns 0, so an empty search keeps every item.
            string txt = (txtSearch ?? "").Trim();
            // The whole list is loaded first and filtered in memory, so each search costs a full
            // LoadItemsList read.
            List<VisMobileItem> items = await LoadItemsList(0);
            // Each of the three fields is null-guarded and checked separately, so an item with no
            // English name can still match on its code or Arabic name. For example, "ab" matches
            // code "XAB1" because case is ignored.
            return items.Where(i => (i.ItemCode ?? "").IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0
                                 || (i.NameOther ?? "").IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0
                                 || (i.NameEnglish ?? "").IndexOf(txt, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>
        /// The lines of transfer RID iid (tblMatTransferTaf) as items, with the sent quantity as
        /// their balance and the delivered quantity (Quant2) as their remaining count.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsFromTransferAsync(int iid)
        {
            List<VisMobileItem> list = new List<VisMobileItem>();
            // The item join is inner, so a line whose MID has no tblMats row is dropped. The unit
            // join is left, so a line without a unit still comes back with empty unit names. Lines
            // keep the transfer's Ord order.
            DataTable dt = GetServerTable(@"SELECT t.MID, t.Quant, t.Quant2, t.Price, t.UID, t.Cu, i.ANa, i.ENa, i.Code, i.CATID, i.Note, u.ANa AS UANa, u.ENa AS UENa
FROM tblMatTransferTaf t JOIN tblMats i ON i.MID = t.MID LEFT JOIN tblUnits u ON u.UID = t.UID WHERE t.RID = @RID ORDER BY t.Ord", new SqlParameter("@RID", iid));
            foreach (DataRow dr in dt.Rows)
            {
                // Price, unit and conversion factor Cu come from the transfer line, not from the
                // item record.
                var item = new VisMobileItem();
                item.Id = clsDbase.ToInt32(dr["MID"]);
                item.NameOther = clsDbase.ToString(dr["ANa"]);
                item.NameEnglish = clsDbase.ToString(dr["ENa"]);
                // FullName picks the Arabic or English name by clsCommon.IsArabic, while the stock
                // lists below choose by clsModule.Sty_Ar.
                item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
                item.ItemCode = clsDbase.ToString(dr["Code"]);
                item.CategoryId = clsDbase.ToInt32(dr["CATID"]);
                item.Description = clsDbase.ToString(dr["Note"]);
                item.Price = clsDbase.ToDouble(dr["Price"]);
                item.UID = clsDbase.ToInt32(dr["UID"]);
                // UID and UnitId carry the same unit id from the line.
                item.UnitId = item.UID;
                item.GetCu = clsDbase.ToDouble(dr["Cu"]);
                item.UnitNameOther = clsDbase.ToString(dr["UANa"]);
                item.UnitNameEnglish = clsDbase.ToString(dr["UENa"]);
                // The balance is what is still undelivered. A line with Quant 10 and Quant2 4
                // gives 6, and a fully delivered line gives 0.
                item.GetMatBalance = clsDbase.ToDouble(dr["Quant"]) - clsDbase.ToDouble(dr["Quant2"]);
                list.Add(item);
            }
            // The query above runs synchronously before this point; Task.FromResult only wraps the
            // finished list to fit the async signature.
            return await Task.FromResult(list);
        }

        /// <summary>
        /// The stock of each item of category cid (all categories for 0) in warehouse wid, from
        /// the movements the same way GetItemStockBalanceAsync counts them (in types minus out
        /// types, Quant plus Ch).
        /// </summary>
        public async Task<List<clsStockData>> LoadStockDataAsync(int wid, int cid)
        {
            List<clsStockData> list = new List<clsStockData>();
            // Each movement adds Quant plus Ch when its IType is in the first list and subtracts
            // it when its IType is in the second. A movement counts zero when it has a nonzero
            // DRNoteID, a nonzero IIgnore, MKind 11, or any other type. For example, in-movements
            // 10+2 and 3+0 and an out-movement 5+0 give 12+3-5 = 10. @CID = 0 switches the
            // category filter off.
            DataTable dt = GetServerTable(@"SELECT i.MID, i.Code, i.Midno, i.ANa, i.ENa, u.ANa AS UANa, u.ENa AS UENa,
SUM(CASE WHEN m.IType IN(20,23,32,38,40,42,121) AND m.DRNoteID=0 AND m.IIgnore=0 AND m.MKind<>11 THEN m.Quant + m.Ch ELSE 0 END) -
SUM(CASE WHEN m.IType IN(21,22,33,39,41,43,122) AND m.DRNoteID=0 AND m.IIgnore=0 AND m.MKind<>11 THEN m.Quant + m.Ch ELSE 0 END) AS Qty
FROM tblMatMoves m JOIN tblMats i ON i.MID = m.MID LEFT JOIN tblUnits u ON u.UID = i.UID
WHERE m.WID = @WID AND (@CID = 0 OR i.CATID = @CID)
GROUP BY i.MID, i.Code, i.Midno, i.ANa, i.ENa, u.ANa, u.ENa ORDER BY i.Code",
                new SqlParameter("@WID", wid), new SqlParameter("@CID", cid));
            // Only items with at least one movement in the warehouse get a row, since the rows are
            // grouped from tblMatMoves. A zero or negative balance is kept as it is.
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(new clsStockData
                {
                    Mid = clsDbase.ToInt32(dr["MID"]),
                    Code = clsDbase.ToString(dr["Code"]),
                    Number = clsDbase.ToString(dr["Midno"]),
                    Name = clsModule.Sty_Ar ? clsDbase.ToString(dr["ANa"]) : clsDbase.ToString(dr["ENa"]),
                    UnitName = clsModule.Sty_Ar ? clsDbase.ToString(dr["UANa"]) : clsDbase.ToString(dr["UENa"]),
                    Balance = clsDbase.ToDouble(dr["Qty"])
                });
            }
            return await Task.FromResult(list);
        }

        /// <summary>
        /// The stock of item mid in every warehouse that has movements of it, counted as in
        /// LoadStockDataAsync.
        /// </summary>
        public async Task<List<clsItemStockBalanceData>> LoadItemStockBalanceListAsync(int mid)
        {
            List<clsItemStockBalanceData> list = new List<clsItemStockBalanceData>();
            // The inner join to tblStocks drops movements whose WID has no warehouse row. Grouping
            // by warehouse gives one balance per warehouse, computed with the same type lists and
            // exclusions as LoadStockDataAsync.
            DataTable dt = GetServerTable(@"SELECT s.Wid, s.ANa, s.ENa,
SUM(CASE WHEN m.IType IN(20,23,32,38,40,42,121) AND m.DRNoteID=0 AND m.IIgnore=0 AND m.MKind<>11 THEN m.Quant + m.Ch ELSE 0 END) -
SUM(CASE WHEN m.IType IN(21,22,33,39,41,43,122) AND m.DRNoteID=0 AND m.IIgnore=0 AND m.MKind<>11 THEN m.Quant + m.Ch ELSE 0 END) AS Qty
FROM tblMatMoves m JOIN tblStocks s ON s.Wid = m.WID WHERE m.MID = @MID
GROUP BY s.Wid, s.ANa, s.ENa ORDER BY s.Wid", new SqlParameter("@MID", mid));
            foreach (DataRow dr in dt.Rows)
            {
                double qty = clsDbase.ToDouble(dr["Qty"]);
                string stock = clsModule.Sty_Ar ? clsDbase.ToString(dr["ANa"]) : clsDbase.ToString(dr["ENa"]);
                // Name and Stock both receive the warehouse name in the display language.
                list.Add(new clsItemStockBalanceData
                {
                    Wid = clsDbase.ToInt32(dr["Wid"]),
                    Name = stock,
                    Stock = stock,
                    Balance = qty
                });
            }
            return await Task.FromResult(list);
        }

        #endregion

        #region Connection test

        /// <summary>
        /// Opens a connection to database db on server srv with the given SQL login (and
        /// Integrated Security when that setting is on); true when it opens.
        /// </summary>
        public async Task<bool> GetServerConnection(string srv, string db, string sqlUsr, string sqlPas)
        {
            try
            {
                // The integrated-security flag is a stored preference. "1" appends Integrated
                // Security=True; any other value leaves only the SQL login in the string.
                string intSec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
                // GetConnectionData takes the server, user and password by ref, so the string
                // below uses the values it hands back, which need not be the ones passed in.
                clsDbase.GetConnectionData(ref srv, ref sqlUsr, ref sqlPas);
                // GetTimeOut supplies the Connection Timeout in seconds, so an unreachable server
                // fails after that long and lands in the catch.
                string cnn = "Data Source=" + srv + ";Initial Catalog = " + db + ";User Id =" + sqlUsr + ";Password =" + sqlPas + ";Connection Timeout=" + GetTimeOut() + intSec;
                using (SqlConnection conn = new SqlConnection(cnn))
                {
                    // Any failure while building or opening the connection raises an exception
                    // that the catch turns into false. This covers a malformed string, a bad host,
                    // a bad login or a bad catalog name. The connection closes on leaving the
                    // using block either way.
                    await conn.OpenAsync();
                    return conn.State == ConnectionState.Open;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Numbers

        /// <summary>
        /// The next order number of an order property and type (tblOrders), Num when there is
        /// none yet.
        /// </summary>
        public async Task<string> NextOrderNumber(string Book, int GetTp, int GetPropId, string Num)
        {
            try
            {
                // getOrderMaxNum runs synchronously, and its arguments go in as Num, Book,
                // property id, type, which differs from this method's own parameter order. Any
                // exception yields Num unchanged.
                return await Task.FromResult(getOrderMaxNum(Num, Book, GetPropId, GetTp));
            }
            catch (Exception)
            {
                return Num;
            }
        }

        /// <summary>
        /// The next transfer number of a transfer property (tblMatTransfer.RNo), num (else "1")
        /// when there is none yet.
        /// </summary>
        public async Task<string> GetMaxTransferNumAsync(string book, int propID, string num)
        {
            try
            {
                // CONVERT(int, RNo) makes the maximum numeric, so "9" and "10" compare as 9 and 10
                // rather than as text. A transfer of this property whose RNo is not a whole number
                // makes the query fail, and the catch then returns num.
                object max = GetServerScalar("SELECT MAX(CONVERT(int, RNo)) FROM tblMatTransfer WHERE PropID = @PropID",
                    new SqlParameter("@PropID", propID));
                // When GetServerScalar returns null, the given num is kept if it has text;
                // otherwise numbering starts at "1".
                if (max == null)
                    return string.IsNullOrEmpty(num) ? "1" : num;
                // Otherwise the next number is the maximum plus one, whatever num was. For
                // example, a top RNo of 41 gives "42".
                return await Task.FromResult((clsDbase.ToInt32(max) + 1).ToString());
            }
            catch (Exception)
            {
                // On any failure num is returned exactly as passed, even if it is null or empty.
                return num;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Every order property (tblPropOrders).
        /// </summary>
        public async Task<List<VisPropOrderList>> GetAllPropOrdersListAsync()
        {
            List<VisPropOrderList> list = new List<VisPropOrderList>();
            // SELECT * combined with Col tolerates tblPropOrders lacking any of the columns read
            // below; a missing column reaches the converter as null.
            DataTable dt = GetServerTable("SELECT * FROM tblPropOrders");
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(new VisPropOrderList
                {
                    PRID = clsDbase.ToInt32(Col(dr, "prid")),
                    ZPRID = clsDbase.ToInt32(Col(dr, "zprid")),
                    ANa = clsDbase.ToString(Col(dr, "Ana")),
                    ENa = clsDbase.ToString(Col(dr, "Ena")),
                    TP = clsDbase.ToInt32(Col(dr, "Tp")),
                    Book = clsDbase.ToString(Col(dr, "Book")),
                    CID = clsDbase.ToInt32(Col(dr, "CID")),
                    WID = clsDbase.ToInt32(Col(dr, "WID")),
                    Opt1 = clsDbase.ToInt32(Col(dr, "Opt1")),
                    Opt2 = clsDbase.ToInt32(Col(dr, "Opt2")),
                    Opt3 = clsDbase.ToInt32(Col(dr, "Opt3")),
                    BranchID = clsDbase.ToInt32(Col(dr, "BranchID"))
                });
            }
            return await Task.FromResult(list);
        }

        /// <summary>
        /// The stock transfer properties: the invoice properties of type 31 (tblPropInvoice).
        /// </summary>
        public async Task<List<VisPropMatTransList>> GetAllPropMatTransferListAsync()
        {
            List<VisPropMatTransList> list = new List<VisPropMatTransList>();
            // Only rows with Tp 31 come back. Because the column list is fixed, the query fails if
            // any named column is missing from tblPropInvoice.
            DataTable dt = GetServerTable("SELECT ZPRID, Book, Ana, Ena, CID, WID, BranchID, Opt1, Opt2 FROM tblPropInvoice WHERE Tp = 31");
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(new VisPropMatTransList
                {
                    ZPRID = clsDbase.ToInt32(dr["ZPRID"]),
                    Book = clsDbase.ToString(dr["Book"]),
                    ANa = clsDbase.ToString(dr["Ana"]),
                    ENa = clsDbase.ToString(dr["Ena"]),
                    CID = clsDbase.ToInt32(dr["CID"]),
                    WID = clsDbase.ToInt32(dr["WID"]),
                    BranchID = clsDbase.ToInt32(dr["BranchID"]),
                    Opt1 = clsDbase.ToInt32(dr["Opt1"]),
                    Opt2 = clsDbase.ToInt32(dr["Opt2"])
                });
            }
            return await Task.FromResult(list);
        }

        #endregion

        #region Devices

        /// <summary>
        /// Stores a device registration request (tblMobileDevices) as the caller built it.
        /// </summary>
        public async Task<bool> AddDeviceInfoAsync(VisVersionInfo info)
        {
            // Null string fields go in as DBNull.Value because a SqlParameter whose Value is null
            // counts as not supplied. The GUID is stored in its string form.
            ExecuteServer(@"INSERT INTO tblMobileDevices (MyActive, MyName, MyDate, Guid, ExpDate, Company, DevName, CountryName)
VALUES (@MyActive, @MyName, @MyDate, @Guid, @ExpDate, @Company, @DevName, @CountryName)",
                new SqlParameter("@MyActive", info.MyActive),
                new SqlParameter("@MyName", (object)info.MyName ?? DBNull.Value),
                new SqlParameter("@MyDate", info.MyDate),
                new SqlParameter("@Guid", info.GetGuid.ToString()),
                new SqlParameter("@ExpDate", info.ExpDate),
                new SqlParameter("@Company", (object)info.Company ?? DBNull.Value),
                new SqlParameter("@DevName", (object)info.DevName ?? DBNull.Value),
                new SqlParameter("@CountryName", (object)info.CountryName ?? DBNull.Value));
            // The result is true whenever the insert ran; a failing insert throws out of
            // ExecuteServer instead of returning false.
            return await Task.FromResult(true);
        }

        /// <summary>
        /// The active server record of this device (MyActive = 1), or an empty record (MyActive
        /// 0) when the server has activated none.
        /// </summary>
        public async Task<VisVersionInfo> GetDeviceInfoAsync(string deviceId)
        {
            // A null device id is matched as empty text. TOP 1 with ORDER BY Id DESC picks the
            // newest active record when several exist.
            DataTable dt = GetServerTable("SELECT TOP 1 * FROM tblMobileDevices WHERE MyName = @MyName AND MyActive = 1 ORDER BY Id DESC",
                new SqlParameter("@MyName", deviceId ?? ""));
            // With no active record the caller gets a new VisVersionInfo instead of null, so its
            // fields can be read without a null check.
            return await Task.FromResult(dt.Rows.Count > 0 ? ReadDevice(dt.Rows[0]) : new VisVersionInfo());
        }

        /// <summary>
        /// The newest server record of this device, active or not, or null when there is none.
        /// </summary>
        public async Task<VisVersionInfo> GetAnyDeviceInfoAsync(string deviceId)
        {
            // Unlike GetDeviceInfoAsync, this ignores MyActive, so inactive records are found too.
            DataTable dt = GetServerTable("SELECT TOP 1 * FROM tblMobileDevices WHERE MyName = @MyName ORDER BY Id DESC",
                new SqlParameter("@MyName", deviceId ?? ""));
            // Null here, unlike the empty record above, means the device name has no record at
            // all.
            return await Task.FromResult(dt.Rows.Count > 0 ? ReadDevice(dt.Rows[0]) : null);
        }

        private static VisVersionInfo ReadDevice(DataRow dr)
        {
            var info = new VisVersionInfo();
            info.Id = clsDbase.ToInt32(dr["Id"]);
            info.MyActive = clsDbase.ToInt32(dr["MyActive"]);
            info.MyName = clsDbase.ToString(dr["MyName"]);
            // Null dates become DateTime.MinValue, which sorts before any real date.
            info.MyDate = dr["MyDate"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(dr["MyDate"]);
            // A stored GUID that fails to parse becomes Guid.Empty instead of throwing.
            info.GetGuid = Guid.TryParse(clsDbase.ToString(dr["Guid"]), out Guid g) ? g : Guid.Empty;
            info.ExpDate = dr["ExpDate"] is DBNull ? DateTime.MinValue : Convert.ToDateTime(dr["ExpDate"]);
            info.Company = clsDbase.ToString(dr["Company"]);
            info.DevName = clsDbase.ToString(dr["DevName"]);
            info.CountryName = clsDbase.ToString(dr["CountryName"]);
            return info;
        }

        #endregion

        #region Users

        /// <summary>
        /// Every account a user may work with (tblUsersAccounts).
        /// </summary>
        public async Task<List<VisUsersAccounts>> LoadAllUserAccountsListAsync()
        {
            List<VisUsersAccounts> list = new List<VisUsersAccounts>();
            // There is no user filter: account rows for every user come back in one read, each
            // keeping its UID.
            DataTable dt = GetServerTable("SELECT UAID, UID, AID, AType, Ord FROM tblUsersAccounts");
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(new VisUsersAccounts
                {
                    UAID = clsDbase.ToInt32(dr["UAID"]),
                    UID = clsDbase.ToInt32(dr["UID"]),
                    AID = clsDbase.ToInt32(dr["AID"]),
                    AType = clsDbase.ToInt32(dr["AType"]),
                    Ord = clsDbase.ToInt32(dr["Ord"])
                });
            }
            return await Task.FromResult(list);
        }

        /// <summary>
        /// Every user permission row (tblUsersPermission).
        /// </summary>
        public async Task<List<VisUsersPermission>> LoadAllUserPermissionListAsync()
        {
            List<VisUsersPermission> list = new List<VisUsersPermission>();
            // Permission rows are likewise loaded for all users at once, each tagged with its UID.
            DataTable dt = GetServerTable("SELECT PUID, UID, TID, Opt, PType FROM tblUsersPermission");
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(new VisUsersPermission
                {
                    PUID = clsDbase.ToInt32(dr["PUID"]),
                    UID = clsDbase.ToInt32(dr["UID"]),
                    TID = clsDbase.ToInt32(dr["TID"]),
                    Opt = clsDbase.ToInt32(dr["Opt"]),
                    PType = clsDbase.ToInt32(dr["PType"])
                });
            }
            return await Task.FromResult(list);
        }

        /// <summary>
        /// The transfers still pending for user uid (sent to them and not fully delivered).
        /// </summary>
        public async Task<List<UserTasksItem>> GetUserTransferListAsync(int uid)
        {
            List<UserTasksItem> list = new List<UserTasksItem>();
            // Only transfers addressed to uid through TUserID come back, and only while pending
            // and not deleted, lowest RID first.
            DataTable dt = GetServerTable("SELECT RID, GUID, RNo FROM tblMatTransfer WHERE TUserID = @UID AND IsPending = 1 AND IsDelete = 0 ORDER BY RID",
                new SqlParameter("@UID", uid));
            foreach (DataRow dr in dt.Rows)
            {
                // Each transfer becomes a task item whose Id is the RID, with GUID and number kept
                // as text.
                list.Add(new UserTasksItem { Id = clsDbase.ToInt32(dr["RID"]), iGuid = clsDbase.ToString(dr["GUID"]), RNo = clsDbase.ToString(dr["RNo"]) });
            }
            return await Task.FromResult(list);
        }

        #endregion

        #region Documents by GUID and id

        /// <summary>
        /// The GUID of the document with this id and type: vouchers 7/8 (tblTakePayment), orders
        /// 36/37 (tblOrders), transfers 31 (tblMatTransfer), purchases 20/21/42 (tblBayInvoice),
        /// other invoices (tblSaleInvoice). Empty when there is none.
        /// </summary>
        public async Task<string> GetGuidMovementAsync(int id, int tp)
        {
            // Table names cannot be SQL parameters, so the statement text is chosen per type and
            // only the id is bound.
            string sql;
            switch (tp)
            {
                // For example, tp 7 or 8 with id 15 reads the GUID of tblTakePayment row PID 15.
                case 7:
                case 8:
                    sql = "SELECT GUID FROM tblTakePayment WHERE PID = @ID";
                    break;
                case 36:
                case 37:
                    sql = "SELECT GUID FROM tblOrders WHERE OID = @ID";
                    break;
                case 31:
                    sql = "SELECT GUID FROM tblMatTransfer WHERE RID = @ID";
                    break;
                default:
                    // Every type not listed above goes to the table InvoiceTable returns for it,
                    // keyed by IID.
                    sql = "SELECT GUID FROM " + InvoiceTable(tp) + " WHERE IID = @ID";
                    break;
            }
            object g = GetServerScalar(sql, new SqlParameter("@ID", id));
            // A missing row gives "" rather than null.
            return await Task.FromResult(g == null ? "" : g.ToString());
        }

        /// <summary>
        /// The voucher carrying this GUID with its lines (tblEntryDetails by EID and Etype), or an
        /// empty voucher when there is none.
        /// </summary>
        public async Task<VisTakePaymentInfo> GetVoucherGuidAsync(Guid gid)
        {
            // Details is set before the lookup, so even the not-found result carries an empty,
            // non-null line list.
            VisTakePaymentInfo v = new VisTakePaymentInfo();
            v.Details = new List<VisEntryDetailsInfo>();
            // The GUID is bound in its string form, and only the first matching row is read.
            DataTable dt = GetServerTable("SELECT * FROM tblTakePayment WHERE GUID = @GUID", new SqlParameter("@GUID", gid.ToString()));
            if (dt.Rows.Count == 0)
                return v;
            DataRow h = dt.Rows[0];
            v.GetGUID = gid;
            // PID and PType are read first because the line query below keys on them, with EID =
            // PID and Etype = PType.
            v.GetPID = clsDbase.ToInt32(h["PID"]);
            v.GetTp = clsDbase.ToInt32(h["PType"]);
            v.GetTotal = clsDbase.ToDouble(h["Total"]);
            v.GetLtotal = clsDbase.ToDouble(h["Ltotal"]);
            v.GetMtotal = clsDbase.ToDouble(h["Mtotal"]);
            v.GetCID = clsDbase.ToInt32(h["CID"]);
            v.GetPnum = clsDbase.ToString(h["Pnum"]);
            v.GetPdoc = clsDbase.ToString(h["Pdoc"]);
            // A header with no date takes today's date.
            v.GetPDate = h["Pdate"] is DBNull ? DateTime.Today : Convert.ToDateTime(h["Pdate"]);
            v.GetDis = clsDbase.ToDouble(h["Dis"]);
            v.GetNote = clsDbase.ToString(h["Note"]);
            v.GetBook = clsDbase.ToString(h["Book"]);
            v.GetAcc181 = clsDbase.ToInt32(h["AID181"]);
            v.GetAccDis = clsDbase.ToInt32(h["AIDdis"]);
            v.GetLic = clsDbase.ToInt32(h["Lic"]);
            v.GetProjId = clsDbase.ToInt32(h["ProjID"]);
            v.GetMyNum = clsDbase.ToInt32(h["MyNum"]);
            v.GetPropID = clsDbase.ToInt32(h["PropID"]);
            v.GetBranchID = clsDbase.ToInt32(h["BranchId"]);
            v.GetFUserID = clsDbase.ToInt32(h["FUserID"]);
            v.GetTUserID = clsDbase.ToInt32(h["TUserID"]);
            v.GetDState = clsDbase.ToInt32(h["DState"]);
            v.GetDrem = clsDbase.ToString(h["DRem"]);
            v.GetSessionID = clsDbase.ToInt32(h["SessionID"]);
            // The rate is Ltotal divided by Total, falling back to 1 when either is 0, which
            // avoids dividing by zero. For example, Total 100 with Ltotal 150 gives 1.5.
            v.GetCValue = v.GetLtotal != 0 && v.GetTotal != 0 ? v.GetLtotal / v.GetTotal : 1;
            // Lines are matched on both EID and Etype, so lines of another document type that
            // shares the same id are not picked up. Ord keeps them in entry order.
            DataTable dd = GetServerTable("SELECT * FROM tblEntryDetails WHERE EID = @EID AND Etype = @Etype ORDER BY Ord",
                new SqlParameter("@EID", v.GetPID), new SqlParameter("@Etype", v.GetTp));
            foreach (DataRow d in dd.Rows)
            {
                var det = new VisEntryDetailsInfo();
                det.GetEID = v.GetPID;
                det.GetAIDdebt = clsDbase.ToInt32(d["AIDDebt"]);
                det.GetAIDcredit = clsDbase.ToInt32(d["AIDCredit"]);
                det.GetAIDdis = clsDbase.ToInt32(d["AidDis"]);
                det.GetTotal = clsDbase.ToDouble(d["Total"]);
                det.GetLtotal = clsDbase.ToDouble(d["Ltotal"]);
                det.GetMtotal = clsDbase.ToDouble(d["Mtotal"]);
                det.GetCID = clsDbase.ToInt32(d["CID"]);
                det.GetOrd = clsDbase.ToInt32(d["Ord"]);
                // The line's own type comes from the EEtype column, not from the Etype column used
                // in the filter.
                det.GetEType = clsDbase.ToInt32(d["EEtype"]);
                det.GetEDtype = clsDbase.ToInt32(d["EDtype"]);
                det.GetDis = clsDbase.ToDouble(d["Dis"]);
                det.GetNote = clsDbase.ToString(d["Note"]);
                det.GetTag = clsDbase.ToString(d["Tag"]);
                det.GetLic = clsDbase.ToInt32(d["Lic"]);
                det.GetProjId = clsDbase.ToInt32(d["ProjID"]);
                det.GetASID = clsDbase.ToInt32(d["ASID"]);
                det.GetInvType = clsDbase.ToInt32(d["InvType"]);
                det.GetInvNum = clsDbase.ToString(d["InvNum"]);
                det.GetInvBook = clsDbase.ToString(d["InvBook"]);
                det.GetLastPay = clsDbase.ToDouble(d["LastPay"]);
                det.GetLColor = clsDbase.ToInt32(d["LColor"]);
                det.GetPlanID = clsDbase.ToInt32(d["PlanID"]);
                det.GetCid_Rate = clsDbase.ToDouble(d["Cid_Rate"]);
                det.GetDelegateID = clsDbase.ToInt32(d["DelegateID"]);
                v.Details.Add(det);
            }
            return await Task.FromResult(v);
        }

        /// <summary>
        /// The transfer carrying this GUID with its lines (tblMatTransferTaf), or an empty
        /// transfer when there is none.
        /// </summary>
        public async Task<clsMatTransferInfo> GetTransferGuidAsync(Guid gid)
        {
            // GetMats_LS starts empty, so callers get a usable list even when no transfer matches.
            clsMatTransferInfo t = new clsMatTransferInfo();
            t.GetMats_LS = new List<clsMatTransferDetailsInfo>();
            DataTable dt = GetServerTable("SELECT * FROM tblMatTransfer WHERE GUID = @GUID", new SqlParameter("@GUID", gid.ToString()));
            if (dt.Rows.Count == 0)
                return t;
            DataRow h = dt.Rows[0];
            t.GetGUID = gid.ToString();
            t.GetRID = clsDbase.ToInt32(h["RID"]);
            t.GetRNo = clsDbase.ToString(h["RNo"]);
            t.GetRDoc = clsDbase.ToString(h["RDoc"]);
            // A missing RDate becomes today, and a missing ITime then falls back to that RDate, so
            // these two lines must stay in this order.
            t.GetRDate = h["RDate"] is DBNull ? DateTime.Today : Convert.ToDateTime(h["RDate"]);
            t.GetITime = h["ITime"] is DBNull ? t.GetRDate : Convert.ToDateTime(h["ITime"]);
            t.GetTotal = clsDbase.ToDouble(h["Total"]);
            t.GetLtotal = clsDbase.ToDouble(h["Ltotal"]);
            t.GetMtotal = clsDbase.ToDouble(h["Mtotal"]);
            t.TotDelivery = clsDbase.ToDouble(h["TotDelivery"]);
            t.GetCID = clsDbase.ToInt32(h["CID"]);
            t.GetBook = clsDbase.ToString(h["Book"]);
            t.GetAIDdebt = clsDbase.ToInt32(h["AIDDebt"]);
            t.GetAIDcredit = clsDbase.ToInt32(h["AIDCredit"]);
            t.GetAIDNum = clsDbase.ToInt32(h["AIDNum"]);
            t.GetMatTotal = clsDbase.ToDouble(h["MatTotal"]);
            t.GetMatCnt = clsDbase.ToInt32(h["MatCnt"]);
            t.GetOrderID = clsDbase.ToInt32(h["OrderID"]);
            t.GetMyNum = clsDbase.ToInt32(h["MyNum"]);
            t.GetLic = clsDbase.ToInt32(h["Lic"]);
            t.GetNote = clsDbase.ToString(h["Note"]);
            t.GetTag = clsDbase.ToString(h["Tag"]);
            t.GetPropID = clsDbase.ToInt32(h["PropID"]);
            t.GetBranchID1 = clsDbase.ToInt32(h["BranchID1"]);
            t.GetBranchID2 = clsDbase.ToInt32(h["BranchID2"]);
            t.GetFUserID = clsDbase.ToInt32(h["FUserID"]);
            t.GetTUserID = clsDbase.ToInt32(h["TUserID"]);
            t.GetDState = clsDbase.ToInt32(h["DState"]);
            t.GetDrem = clsDbase.ToString(h["DRem"]);
            t.GetIsPending = clsDbase.ToInt32(h["IsPending"]);
            t.howBill = clsDbase.ToInt32(h["HowBill"]);
            t.GetWid = clsDbase.ToInt32(h["Wid"]);
            t.GetSessionID = clsDbase.ToInt32(h["SessionID"]);
            // The same rate rule as for vouchers applies: Ltotal 200 over Total 100 gives 2, and
            // the rate is 1 when either is 0.
            t.GetCValue = t.GetLtotal != 0 && t.GetTotal != 0 ? t.GetLtotal / t.GetTotal : 1;
            // Lines are keyed by the RID just read, in Ord order.
            DataTable dd = GetServerTable("SELECT * FROM tblMatTransferTaf WHERE RID = @RID ORDER BY Ord", new SqlParameter("@RID", t.GetRID));
            foreach (DataRow d in dd.Rows)
            {
                var line = new clsMatTransferDetailsInfo();
                line.GetRID = t.GetRID;
                line.GetMID = clsDbase.ToInt32(d["MID"]);
                line.GetQuant = clsDbase.ToDouble(d["Quant"]);
                // QtyDelivery holds Quant2, the delivered amount that LoadItemsFromTransferAsync
                // subtracts from Quant.
                line.QtyDelivery = clsDbase.ToDouble(d["Quant2"]);
                line.GetPrice = clsDbase.ToDouble(d["Price"]);
                line.GetLPrice = clsDbase.ToDouble(d["LPrice"]);
                line.GetMPrice = clsDbase.ToDouble(d["MPrice"]);
                line.GetOrd = clsDbase.ToInt32(d["Ord"]);
                line.GetWidIn = clsDbase.ToInt32(d["WIDin"]);
                line.GetWidOut = clsDbase.ToInt32(d["WIDout"]);
                line.GetVidIn = clsDbase.ToInt32(d["VIDin"]);
                line.GetVidOut = clsDbase.ToInt32(d["VIDout"]);
                line.GetUID = clsDbase.ToInt32(d["UID"]);
                line.GetUnit = clsDbase.ToInt32(d["Unit"]);
                line.GetCu = clsDbase.ToDouble(d["Cu"]);
                line.GetOpt1 = clsDbase.ToInt32(d["Opt1"]);
                line.GetOpt2 = clsDbase.ToInt32(d["Opt2"]);
                line.GetLic = clsDbase.ToInt32(d["Lic"]);
                line.GetNote = clsDbase.ToString(d["Note"]);
                line.GetOOid = clsDbase.ToInt32(d["OOid"]);
                line.GetExpDate = clsDbase.ToString(d["ExpDate"]);
                line.GetXCenter = clsDbase.ToString(d["XCenter"]);
                line.LnGuid = clsDbase.ToString(d["LnGuid"]);
                t.GetMats_LS.Add(line);
            }
            return await Task.FromResult(t);
        }

        #endregion

        #region Prints, returns, location

        /// <summary>
        /// Counts one more print of the document with this GUID and type (PrintCnt), in the table
        /// and type column GetCountInvoicePrintAsync reads it back from.
        /// </summary>
        public async Task AddInvoicePrintAsync(string iGuid, int getIType)
        {
            // Types 7 and 8 address tblTakePayment and its PType column; every other type
            // addresses tblSaleInvoice and its IType column. Both names are built into the text
            // because they cannot be parameters.
            bool voucher = getIType == 7 || getIType == 8;
            // ISNULL makes a never-printed document go from NULL to 1. When the GUID and type
            // match no row, nothing changes and no error is raised.
            ExecuteServer("UPDATE " + (voucher ? "tblTakePayment" : "tblSaleInvoice") + " SET PrintCnt = ISNULL(PrintCnt, 0) + 1 WHERE GUID = @GUID AND "
                + (voucher ? "PType" : "IType") + " = @Tp",
                new SqlParameter("@GUID", iGuid ?? ""), new SqlParameter("@Tp", getIType));
            await Task.CompletedTask;
        }

        /// <summary>
        /// The quantity of item mid the document iid of type tp already holds (its own lines),
        /// so an edited return is checked only for the change.
        /// </summary>
        public async Task<double> GetOldInvQtyDateAsync(int iid, int mid, int tp)
        {
            // Only Quant is summed, not Ch as in the stock queries, over this document's movements
            // of the item and type. For example, two lines of 2 and 3 give 5.
            object q = GetServerScalar("SELECT SUM(Quant) FROM tblMatMoves WHERE IID = @IID AND MID = @MID AND IType = @IType",
                new SqlParameter("@IID", iid), new SqlParameter("@MID", mid), new SqlParameter("@IType", tp));
            return await Task.FromResult(clsDbase.ToDouble(q));
        }

        /// <summary>
        /// Stores the customer's position (tblCustSupp Latitude/Longitude) for account aid.
        /// </summary>
        public async Task SetCustomerLocationAsync(double latitude, double longitude, int aid)
        {
            // Latitude and longitude are overwritten together on every tblCustSupp row with this
            // AID; an AID with no row changes nothing.
            ExecuteServer("UPDATE tblCustSupp SET Latitude = @Lat, Longitude = @Lon WHERE AID = @AID",
                new SqlParameter("@Lat", latitude), new SqlParameter("@Lon", longitude), new SqlParameter("@AID", aid));
            await Task.CompletedTask;
        }

        #endregion

        #region Serials

        /// <summary>
        /// The serials on hand for the serial dashboard: bought in (IID > 0), not sold (IID2 = 0),
        /// filtered by item, warehouse, serial text and sale-price range when given. Hidden
        /// serials are left out unless info.ShowStop is 1. The reservation filter (iType) is
        /// applied by the caller. Each serial carries its item, colour and size names and the
        /// customer, phone and document of the order that reserves it.
        /// </summary>
        public async Task<List<visMatSerialListForm>> ReadSerialDashboard(visMatSerialListFormInfo info)
        {
            List<visMatSerialListForm> list = new List<visMatSerialListForm>();
            // The tblMatMovesSerial join keeps only the movement with the highest Id for each
            // serial and item, so the blocked and hidden flags come from the latest movement. A
            // serial with no movement gets MovId 0, IsHide 0 and the Blocked flag of tblMatSerial.
            // The order joined is the sale order when OSaleID is positive, else the buy order.
            string sql = @"SELECT s.MSID, s.Mid, s.Serial, s.SaleVal, s.Expense, s.ColorID, s.SizeID, s.XCenter, s.OSaleID, s.OBuyID,
ISNULL(ms.Id, 0) AS MovId, ISNULL(ms.IsBlocked, s.Blocked) AS IsBlocked, ISNULL(ms.IsHide, 0) AS IsHide,
m.ANa AS MatANa, m.ENa AS MatENa, c.ANa AS ColorANa, c.ENa AS ColorENa, z.ANa AS SizeANa, z.ENa AS SizeENa, s.Note, o.AgentName, o.Phone, o.ODoc
FROM tblMatSerial s LEFT JOIN tblMatMovesSerial ms ON ms.Id = (SELECT MAX(x.Id) FROM tblMatMovesSerial x WHERE x.Serial = s.Serial AND x.Mid = s.Mid)
LEFT JOIN tblMats m ON m.MID = s.Mid LEFT JOIN tblMatColorSize c ON c.ZID = s.ColorID LEFT JOIN tblMatColorSize z ON z.ZID = s.SizeID
LEFT JOIN tblOrders o ON o.OID = CASE WHEN s.OSaleID > 0 THEN s.OSaleID ELSE s.OBuyID END
WHERE s.IID > 0 AND s.IID2 = 0";
            var prms = new List<SqlParameter>();
            // Each filter is appended only when set: 0 or an empty string means no filter, so a
            // zero price bound leaves that side of the range open. Values travel as parameters;
            // only fixed text is appended.
            if (info.Mid > 0) { sql += " AND s.Mid = @Mid"; prms.Add(new SqlParameter("@Mid", info.Mid)); }
            if (info.Wid > 0) { sql += " AND s.Wid = @Wid"; prms.Add(new SqlParameter("@Wid", info.Wid)); }
            // The serial text is wrapped in %, so it matches anywhere in the serial. For example,
            // "45" finds "AB456".
            if (!string.IsNullOrEmpty(info.Serial)) { sql += " AND s.Serial LIKE @Serial"; prms.Add(new SqlParameter("@Serial", "%" + info.Serial + "%")); }
            if (info.fPrice > 0) { sql += " AND s.SaleVal >= @fPrice"; prms.Add(new SqlParameter("@fPrice", info.fPrice)); }
            if (info.tPrice > 0) { sql += " AND s.SaleVal <= @tPrice"; prms.Add(new SqlParameter("@tPrice", info.tPrice)); }
            // Rows whose latest movement is hidden are dropped unless ShowStop is 1. Serials with
            // no movement always pass, through the ISNULL default.
            if (info.ShowStop != 1) sql += " AND ISNULL(ms.IsHide, 0) = 0";
            // ORDER BY must follow every WHERE fragment, so it is appended last.
            sql += " ORDER BY s.Mid, s.Serial";
            DataTable dt = GetServerTable(sql, prms.ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                // OSaleID wins over OBuyID, as in the CASE of the order join, so Oid and the
                // customer, phone and document columns always describe the same order.
                int oSale = clsDbase.ToInt32(dr["OSaleID"]);
                int oBuy = clsDbase.ToInt32(dr["OBuyID"]);
                var row = new visMatSerialListForm();
                // Id is the latest movement's Id, or 0 when the serial has none; it is not the
                // serial's MSID.
                row.Id = clsDbase.ToInt32(dr["MovId"]);
                row.Mid = clsDbase.ToInt32(dr["Mid"]);
                row.Serial = clsDbase.ToString(dr["Serial"]);
                row.Price = clsDbase.ToDouble(dr["SaleVal"]);
                row.Cost = clsDbase.ToDouble(dr["Expense"]);
                row.ColorId = clsDbase.ToInt32(dr["ColorID"]);
                row.SizeId = clsDbase.ToInt32(dr["SizeID"]);
                row.JsonXCenter = clsDbase.ToString(dr["XCenter"]);
                // The stored JSON is kept as read and is also turned into display data for the
                // current language.
                row.XCenter = clsDbase.GetXCenterDataInfo(row.JsonXCenter, clsModule.Sty_Ar);
                row.Oid = oSale > 0 ? oSale : oBuy;
                // OType is 37 for a sale order, 36 for a buy order and 0 for none; these are the
                // same types GetGuidMovementAsync sends to tblOrders.
                row.OType = oSale > 0 ? 37 : (oBuy > 0 ? 36 : 0);
                row.IsBlocked = clsDbase.ToInt32(dr["IsBlocked"]);
                row.IsHide = clsDbase.ToInt32(dr["IsHide"]);
                // IsStop is true only when IsHide is exactly 1.
                row.IsStop = row.IsHide == 1;
                // The query returns item, colour and size names in both languages, and
                // clsModule.Sty_Ar chooses which one is shown.
                row.Name = clsDbase.ToString(dr[clsModule.Sty_Ar ? "MatANa" : "MatENa"]);
                row.Color = clsDbase.ToString(dr[clsModule.Sty_Ar ? "ColorANa" : "ColorENa"]);
                row.Size = clsDbase.ToString(dr[clsModule.Sty_Ar ? "SizeANa" : "SizeENa"]);
                row.Note = clsDbase.ToString(dr["Note"]);
                row.AgentName = clsDbase.ToString(dr["AgentName"]);
                row.Phone = clsDbase.ToString(dr["Phone"]);
                row.Odoc = clsDbase.ToString(dr["ODoc"]);
                list.Add(row);
            }
            return await Task.FromResult(list);
        }

        /// <summary>
        /// The serial movement report for the serial transactions page: LoadSerialReportData
        /// with the page's item, warehouse, serial, dates and the ticked document types.
        /// </summary>
        public async Task<List<visMatMovesSerialReport2>> ReadMatSerialTransactions(visMatSerialListFormInfo info)
        {
            // The ticked types become a comma-separated list of their ComboIDs; for example, ids
            // 20 and 21 give "20,21". A null list gives "".
            string tps = info.cmbInvTypes == null ? "" : string.Join(",", info.cmbInvTypes.Select(t => t.ComboID));
            // A null serial is passed as "", so LoadSerialReportData never receives null there.
            return await LoadSerialReportData(info.Wid, info.Mid, info.Serial ?? "", info.fDate, info.tDate, tps);
        }

        #endregion
    }
}

/*
 * Loads stock records, the items of one category and the active customers, turning each query row
 * into a VisStocks, VisMobileItem or VisMobileCustomer. The stock and customer loaders first ask
 * DatabaseManager.Instance for rows and open a SQL Server connection only when that call yields no
 * table; the other two loaders go straight to the server. Each server path builds its connection
 * string the same way from Preferences keys, lets clsDbase.GetConnectionData adjust server, user
 * and password by reference, and appends the timeout from GetTimeOut. Branch, sale-setting and
 * user ids also come from Preferences, and a missing or unreadable value falls back to 0. Errors
 * are caught inside each method, which then returns the list it had built so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ZXing;
using ZXing.Common;
using Xamarin.Forms;
using SQLite;
using Xamarin.Essentials;
using System.Text.Json;
using Newtonsoft.Json;
using System.Data.SqlClient;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Returns the stock records with IsStock=1, limited to the stored branch when there is
        /// one. It reads through DatabaseManager.Instance first and queries SQL Server only if that
        /// read produced no table. Errors on the first read are swallowed silently; errors on the
        /// server path are shown to the user in an alert.
        /// </summary>
        public async Task<List<VisStocks>> GetStockListAsyncForB2BOffline()
        {
            // The list is created before any step that can fail, so every exit returns a list,
            // never null.
            List<VisStocks> lst = new List<VisStocks>();
            try
            {
                // If converting UBranchPropId throws, the catch leaves branchId at 0, and a branch
                // of 0 selects the unfiltered query below.
                int branchId = 0;
                try
                {
                    branchId = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception)
                { }

                DataTable dt = new DataTable();
                string sqlQ = "";
                // The same query text serves the first read and the server fallback, so both apply
                // the same branch filter. Example: a stored branch of 4 appends AND BranchID=4; a
                // branch of 0 returns the stock records of all branches.
                if (branchId == 0)
                    sqlQ = "SELECT Wid, StockAcc, ANa, ENa, StockAcc, UserID FROM tblStocks WHERE IsStock=1 ";
                else
                    sqlQ = $"SELECT Wid, StockAcc, ANa, ENa, StockAcc, UserID FROM tblStocks WHERE IsStock=1 AND BranchID={branchId}";
                // isFound decides whether the server is queried. It becomes true as soon as the
                // first read returns any table, even an empty one, so an empty table yields an
                // empty result and no server query.
                bool isFound = false;
                try
                {
                    // If GetData throws, the catch leaves isFound false and the server is queried.
                    // If an exception happens while rows are being copied, isFound is already
                    // true, so the rows copied so far are returned and the server is not
                    // contacted.
                    dt = DatabaseManager.Instance.GetData(sqlQ);
                    if (dt != null)
                    {
                        isFound = true;
                        // Each row becomes one VisStocks. Values go through the clsDbase
                        // converters rather than direct casts.
                        foreach (DataRow dr in dt.Rows)
                        {
                            var ty = new VisStocks();
                            ty.Wid = clsDbase.ToInt32(dr["Wid"]);
                            ty.Aid = clsDbase.ToInt32(dr["StockAcc"]);                          
                            ty.ANa = clsDbase.ToString(dr["ANa"]);
                            ty.ENa = clsDbase.ToString(dr["ANa"]);
                            ty.Aid = clsDbase.ToInt32(dr["StockAcc"]);
                            ty.Uid = clsDbase.ToInt32(dr["UserID"]);


                            if (lst == null)
                                lst = new List<VisStocks>();

                            lst.Add(ty);
                        }
                    }
                }
                catch (Exception)
                { }
                

                // Fallback path. It runs only when the first read returned null or threw before
                // returning a table.
                if (!isFound)
                {
                    string con = "";
                    string server = Preferences.Get("visServerName", "");
                    string database = Preferences.Get("visServerDataName", "");
                    string uid = Preferences.Get("visSqlName", "");
                    string pwd = Preferences.Get("visSqlPassword", "");
                    // When visIntSecurity is "1", ";Integrated Security=True" is appended at the
                    // end of the connection string. Any other value, including the default "0",
                    // appends nothing.
                    string UseIntSecurity = Preferences.Get("visIntSecurity", "0") == "1" ? @";Integrated Security=True" : "";

                    // GetConnectionData receives server, user and password by reference and may
                    // replace them. It therefore has to run after they are read from Preferences
                    // and before the connection string is assembled.
                    clsDbase.GetConnectionData(ref server, ref uid, ref pwd);
                    
                    // The Connection Timeout value comes from GetTimeOut and is in seconds.
                    // Example: server S, database D, user U, password P and a timeout of 30 give
                    // "Data Source=S;Initial Catalog = D;User Id =U;Password =P;Connection
                    // Timeout=30".
                    con = "Data Source=" + server + ";Initial Catalog = " + database + ";User Id =" + uid + ";Password =" + pwd + ";Connection Timeout=" + GetTimeOut().ToString() + UseIntSecurity;
                    // The using block closes the connection when the loop ends or when an
                    // exception leaves it; the exception then reaches the outer catch, which shows
                    // the alert.
                    using (SqlConnection connection = new SqlConnection(con))
                    {
                        connection.Open();




                        // The same sqlQ used for the first read runs here, so both paths select
                        // the same columns and apply the same filter. Rows are read one at a time
                        // as the reader advances.
                        SqlDataReader myreader = new SqlCommand(sqlQ, connection).ExecuteReader();
                        while (myreader.Read())
                        {
                            var ty = new VisStocks();

                            ty.Wid = clsDbase.ToInt32(myreader["Wid"]);
                            ty.Aid = clsDbase.ToInt32(myreader["StockAcc"]);
                            ty.ANa = clsDbase.ToString(myreader["ANa"]);
                            ty.ENa = clsDbase.ToString(myreader["ANa"]);
                            ty.Aid = clsDbase.ToInt32(myreader["StockAcc"]);
                            ty.Uid = clsDbase.ToInt32(myreader["UserID"]);

                            // FullName takes ANa when clsModule.Sty_Ar is true and ENa otherwise.
                            // Only this server path sets it, so records from the first read keep
                            // FullName at its default.
                            ty.FullName = clsModule.Sty_Ar ? ty.ANa : ty.ENa;

                            lst.Add(ty);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text passes through three fixed Replace calls before it is shown.
                // The alert is awaited, so the method returns only after the user dismisses it.
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", message, "Ok");
            }

            // The result is whatever lst holds at this point: full on success, partial or empty
            // after an error.
            return await Task.FromResult(lst);
        }
        /// <summary>
        /// Lists stock records with IsStock=1 directly from SQL Server, skipping the
        /// DatabaseManager step used above. Every failure is swallowed without an alert, and the
        /// list built so far, possibly empty, is returned.
        /// </summary>
        public async Task<List<VisStocks>> LoadStocksList(int bin)
        {
            // Created before the try, so a connection or query failure still returns an empty list
            // rather than null.
            List<VisStocks> lst = new List<VisStocks>();
            try
            {
                string server = Preferences.Get("visServerName", "");
                string database = Preferences.Get("visServerDataName", "");
                string uid = Preferences.Get("visSqlName", "");
                string pwd = Preferences.Get("visSqlPassword", "");
                string UseIntSecurity = Preferences.Get("visIntSecurity", "0") == "1" ? @";Integrated Security=True" : "";
                // bin is the branch whose warehouses are listed; 0 lists the warehouses of every branch.
                int branchId = bin;
                string sqlQ;

                // Same order as the other loaders: server, user and password are read from
                // Preferences first, then GetConnectionData may replace them, then the connection
                // string is assembled.
                clsDbase.GetConnectionData(ref server, ref uid, ref pwd);
                var con = @"Data Source=" + server + @";Initial Catalog = " + database + @";User Id =" + uid + @";Password =" + pwd + @";Connection Timeout=" + GetTimeOut().ToString() + UseIntSecurity;
                // Db_Connect receives the connection string, and the method then checks the shared
                // clsModule.DB_SQLConn. If that connection is not Open, no query runs and an empty
                // list is returned.
                clsDbase.Db_Connect(con);
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    // Unlike the other stock loader, this query also selects the Aid column.
                    if (branchId == 0)
                        sqlQ = "SELECT Wid, StockAcc, ANa, ENa, Aid, UserID FROM tblStocks WHERE IsStock=1 ";
                    else
                        sqlQ = $"SELECT Wid, StockAcc, ANa, ENa, Aid, UserID FROM tblStocks WHERE IsStock=1 AND BranchID={branchId}";


                    // GetData receives the connection string, not the shared connection object. A
                    // null table leaves the list empty.
                    DataTable dt4 = clsDbase.GetData(con, sqlQ);
                    if (dt4 != null)
                    {
                        foreach (DataRow dr in dt4.Rows)
                        {
                            var ty = new VisStocks();

                            ty.Wid = clsDbase.ToInt32(dr["Wid"]);
                            ty.Aid = clsDbase.ToInt32(dr["StockAcc"]);
                            ty.ANa = clsDbase.ToString(dr["ANa"]);
                            ty.ENa = clsDbase.ToString(dr["ANa"]);
                            // Aid is assigned twice in this loop. The second assignment wins, so
                            // Aid ends up holding the row's Aid column, not StockAcc.
                            ty.Aid = clsDbase.ToInt32(dr["Aid"]);
                            ty.Uid = clsDbase.ToInt32(dr["UserID"]);

                            lst.Add(ty);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return await Task.FromResult(lst);
        }
        /// <summary>
        /// Returns the items of one category with all twelve price columns, tax, unit and discount
        /// fields. The Price field is picked from the sale invoice setting, and the branch's
        /// price-approval flag decides which branch's price rows are joined. Three queries run in
        /// order on the same connection string: the invoice setting, then the branch flag, then the
        /// item query. Any failure returns the list built so far.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsListFromCategory(int categoryId)
        {
            List<VisMobileItem> lst = new List<VisMobileItem>();
            try
            {
                string con = "";
                string server = Preferences.Get("visServerName", "");
                string database = Preferences.Get("visServerDataName", "");
                string uid = Preferences.Get("visSqlName", "");
                string pwd = Preferences.Get("visSqlPassword", "");
                string UseIntSecurity = Preferences.Get("visIntSecurity", "0") == "1" ? @";Integrated Security=True" : "";
                // If converting UBranchPropId throws, the catch keeps branchId at 0. That means no
                // branch price flag is read and the shared price rows are used.
                int branchId = 0;
                try
                {
                    branchId = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception)
                { }
                string sqlQ;
                // GetConnectionData may replace server, user and password, so it runs before the
                // connection string is assembled.
                clsDbase.GetConnectionData(ref server, ref uid, ref pwd);
                con = @"Data Source=" + server + @";Initial Catalog = " + database + @";User Id =" + uid + @";Password =" + pwd + @";Connection Timeout=" + GetTimeOut().ToString() + UseIntSecurity;

                clsDbase.Db_Connect(con);

                // If the shared connection is not Open after Db_Connect, none of the three queries
                // runs and the empty list is returned.
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {

                    // saleInvoicePriceKind is the Opt2 value of the tblPropInvoice row whose ZPRID
                    // matches the SalePropId preference. It stays 0 when SalePropId is 0 or less,
                    // or when any query error occurs.
                    int saleInvoicePriceKind = 0;
                    try
                    {
                        int salePropId = clsDbase.ToInt32(Preferences.Get("SalePropId", "0"));
                        if (salePropId > 0)
                        {
                            sqlQ = $"SELECT TOP(1) Opt2 FROM  tblPropInvoice WHERE ZPRID ={salePropId}";

                            DataTable dt0InvOpt = clsDbase.GetData(con, sqlQ);
                            if (dt0InvOpt != null)
                            {
                                // If no row matches, Rows[0] throws, and the catch keeps the price
                                // kind at 0.
                                saleInvoicePriceKind = clsDbase.ToInt32(dt0InvOpt.Rows[0]["Opt2"]);
                            }
                        }
                    }
                    catch (Exception)
                    { }

                    // matAppPrice is the PriceApproval value of the user's branch. It stays 0 when
                    // no branch is stored, when the branch row is missing (Rows[0] throws and is
                    // caught), or when the query fails.
                    int matAppPrice = 0;
                    try
                    {

                        if (branchId > 0)
                        {
                            sqlQ = $"SELECT TOP(1) PriceApproval FROM tblBranch WHERE Bid ={branchId}";

                            DataTable dt0 = clsDbase.GetData(con, sqlQ);
                            if (dt0 != null)
                            {
                                matAppPrice = clsDbase.ToInt32(dt0.Rows[0]["PriceApproval"]);
                            }
                        }

                    }
                    catch (Exception)
                    { }

                    // With no branch, or with PriceApproval 0, prices come from the tblMatPrices
                    // rows stored under BranchId=0. Otherwise they come from the rows stored under
                    // the user's branch. Example: branch 4 with PriceApproval 1 joins on
                    // p.BranchId=4, so the inner join drops any item that has no price row for
                    // branch 4.
                    if (branchId == 0 || matAppPrice == 0)
                    {
                        // Only items whose IsMat is 1, 2, 15 or 50 and whose CATID equals
                        // categoryId are returned. Price is an alias of p.Price4, the unit names
                        // come from the tblUnits row matching the item's UID, and matClass is Opt2
                        // of the item's tblMatClass row.
                        sqlQ = $"SELECT DISTINCT i.Mid as Id, i.ANa as NameOther, i.ENa as NameEnglish, i.Note as Description, i.Code as ItemCode, i.CATID as CategoryId, " +
                                         "p.Price4 as Price, i.UID as UnitId, u.ANa as UnitNameOther, u.ENa as UnitNameEnglish, i.TaxRate as Tax, " +
                                         "i.Opt1 as TblMatsOpt1, i.Opt2 as TblMatsOpt2, p.Price1 as Price1, p.Price2 as Price2, p.Price3 as Price3, p.Price4 as Price4, " +
                                         "p.Price5 as Price5, p.Price6 as Price6, p.Price7 as Price7, p.Price8 as Price8, p.Price9 as Price9, p.Price10 as Price10," +
                                                   "p.Price11 as Price11, p.Price12 as Price12, i.UID as UID, i.UID2 as UID2, i.TaxRate, i.TaxRate2, i.TaxKind, i.TaxKind2, i.Ch, i.CU2, " +
                                                   "i.WIDin, i.WIDout, i.SaleDis, c.Opt2 as matClass, i.Discount1, i.Discount2, i.Discount3, i.Discount4 " +
                                                   "FROM tblMats i " +
                                                   "INNER JOIN tblMatPrices p ON i.MID = p.MID AND p.BranchId=0 " +
                                                   "JOIN tblUnits u ON u.UID = i.UID " +
                                                   "INNER JOIN tblMatClass c ON i.CLAID = c.CLAID " +
                                                  $"WHERE i.IsMat IN(1,2,15,50) AND i.CATID = {categoryId}";
                    }
                    else
                    {
                        // Same column list and filters as the other query; only the price join
                        // differs, using the user's branch instead of 0.
                        sqlQ = $@"SELECT DISTINCT i.Mid as Id, i.ANa as NameOther, i.ENa as NameEnglish, i.Note as Description, i.Code as ItemCode, i.CATID as CategoryId, 
                          p.Price4 as Price, i.UID as UnitId, u.ANa as UnitNameOther, u.ENa as UnitNameEnglish, i.TaxRate as Tax, 
                          i.Opt1 as TblMatsOpt1, i.Opt2 as TblMatsOpt2, p.Price1 as Price1, p.Price2 as Price2, p.Price3 as Price3, p.Price4 as Price4, 
                          p.Price5 as Price5, p.Price6 as Price6, p.Price7 as Price7, p.Price8 as Price8, p.Price9 as Price9, p.Price10 as Price10,
                          p.Price11 as Price11, p.Price12 as Price12, i.UID as UID, i.UID2 as UID2, i.TaxRate, i.TaxRate2, i.TaxKind, i.TaxKind2, i.Ch, i.CU2, 
                          i.WIDin, i.WIDout, i.SaleDis, c.Opt2 as matClass, i.Discount1, i.Discount2, i.Discount3, i.Discount4 
                          FROM tblMats i INNER JOIN tblMatPrices p ON i.MID = p.MID AND p.BranchId={branchId} JOIN tblUnits u ON u.UID = i.UID INNER JOIN tblMatClass c ON i.CLAID = c.CLAID 
                          WHERE i.IsMat IN(1,2,15,50) AND i.CATID ={categoryId} ";
                    }

                    // A null table leaves the list empty. Each remaining row becomes one
                    // VisMobileItem.
                    DataTable dt4 = clsDbase.GetData(con, sqlQ);
                    if (dt4 != null)
                    {
                        foreach (DataRow dr in dt4.Rows)
                        {
                            var it = new VisMobileItem();

                            it.Id = clsDbase.ToInt32(dr["Id"]);
                            it.NameEnglish = clsDbase.ToString(dr["NameEnglish"]);
                            it.NameOther = clsDbase.ToString(dr["NameOther"]);
                            it.Description = clsDbase.ToString(dr["Description"]);
                            it.ItemCode = clsDbase.ToString(dr["ItemCode"]);
                            it.CategoryId = clsDbase.ToInt32(dr["CategoryId"]);

                            // A price kind of 0 or below skips the switch and uses Price, which
                            // holds p.Price4. A positive kind selects one column, for example 2
                            // gives Price3, 5 gives Price1, 8 gives Price2 and 11 gives Price9.
                            // Kind 1 names Price4 explicitly, the same value as Price. Kinds 9, 10
                            // and 12, and any kind above 12, fall back to Price.
                            if (saleInvoicePriceKind > 0)
                            {
                                switch (saleInvoicePriceKind)
                                {
                                    case 0:
                                        it.Price = clsCommon.ToDouble(dr["Price"]);
                                        break;
                                    case 1:
                                        it.Price = clsCommon.ToDouble(dr["Price4"]);
                                        break;
                                    case 2:
                                        it.Price = clsCommon.ToDouble(dr["Price3"]);
                                        break;
                                    case 3:
                                        it.Price = clsCommon.ToDouble(dr["Price6"]);
                                        break;
                                    case 4:
                                        it.Price = clsCommon.ToDouble(dr["Price7"]);
                                        break;
                                    case 5:
                                        it.Price = clsCommon.ToDouble(dr["Price1"]);
                                        break;
                                    case 6:
                                        it.Price = clsCommon.ToDouble(dr["Price5"]);
                                        break;
                                    case 7:
                                        it.Price = clsCommon.ToDouble(dr["Price8"]);
                                        break;
                                    case 8:
                                        it.Price = clsCommon.ToDouble(dr["Price2"]);
                                        break;
                                    case 9:
                                        it.Price = clsCommon.ToDouble(dr["Price"]);
                                        break;
                                    case 10:
                                        it.Price = clsCommon.ToDouble(dr["Price"]);
                                        break;
                                    case 11:
                                        it.Price = clsCommon.ToDouble(dr["Price9"]);
                                        break;
                                    case 12:
                                        it.Price = clsCommon.ToDouble(dr["Price"]);
                                        break;
                                    default:
                                        it.Price = clsCommon.ToDouble(dr["Price"]);
                                        break;
                                }
                            }
                            else
                            {
                                it.Price = clsCommon.ToDouble(dr["Price"]);
                            }
                            // Image is set to an empty string because this query reads no image
                            // data.
                            it.Image = "";

                            it.UnitId = clsDbase.ToInt32(dr["UnitId"]);
                            it.UnitNameEnglish = clsDbase.ToString(dr["UnitNameEnglish"]);
                            it.UnitNameOther = clsDbase.ToString(dr["UnitNameOther"]);
                            // Tax and the TaxRate field below both come from i.TaxRate, since the
                            // query selects that column under both names.
                            it.Tax = clsCommon.ToDouble(dr["Tax"]);
                            it.TblMatsOpt1 = clsDbase.ToInt32(dr["TblMatsOpt1"]);
                            it.TblMatsOpt2 = clsDbase.ToInt32(dr["TblMatsOpt2"]);

                            // All twelve price columns are copied onto the item no matter which
                            // one was copied into Price above.
                            it.Price1 = clsCommon.ToDouble(dr["Price1"]);
                            it.Price2 = clsCommon.ToDouble(dr["Price2"]);
                            it.Price3 = clsCommon.ToDouble(dr["Price3"]);
                            it.Price4 = clsCommon.ToDouble(dr["Price4"]);
                            it.Price5 = clsCommon.ToDouble(dr["Price5"]);
                            it.Price6 = clsCommon.ToDouble(dr["Price6"]);
                            it.Price7 = clsCommon.ToDouble(dr["Price7"]);
                            it.Price8 = clsCommon.ToDouble(dr["Price8"]);
                            it.Price9 = clsCommon.ToDouble(dr["Price9"]);
                            it.Price10 = clsCommon.ToDouble(dr["Price10"]);
                            it.Price11 = clsCommon.ToDouble(dr["Price11"]);
                            it.Price12 = clsCommon.ToDouble(dr["Price12"]);
                            it.UID = clsDbase.ToInt32(dr["UID"]);
                            it.UID2 = clsDbase.ToInt32(dr["UID2"]);
                            it.TaxRate = clsCommon.ToDouble(dr["TaxRate"]);
                            it.TaxRate2 = clsCommon.ToDouble(dr["TaxRate2"]);
                            it.TaxKind = clsDbase.ToInt32(dr["TaxKind"]);
                            it.TaxKind2 = clsDbase.ToInt32(dr["TaxKind2"]);
                            it.GetCh = clsCommon.ToDouble(dr["Ch"]);
                            it.GetCu = clsCommon.ToDouble(dr["CU2"]);
                            it.GetWIDin = clsDbase.ToInt32(dr["WIDin"]);
                            it.GetWIDout = clsDbase.ToInt32(dr["WIDout"]);
                            it.GetSaleDis = clsCommon.ToDouble(dr["SaleDis"]);
                            // MatClass is read with clsCommon.ToInt32, while the other integer
                            // fields in this loop use clsDbase.
                            it.MatClass = clsCommon.ToInt32(dr["matClass"]);
                            it.Discount1 = clsCommon.ToDouble(dr["Discount1"]);
                            it.Discount2 = clsCommon.ToDouble(dr["Discount2"]);
                            it.Discount3 = clsCommon.ToDouble(dr["Discount3"]);
                            it.Discount4 = clsCommon.ToDouble(dr["Discount4"]);
                            lst.Add(it);
                        }
                    }
                }
                // This return hands back the items built from the item query. A failure at any
                // earlier step instead ends at the catch below with the items added so far.
                return lst;
            }
            catch (Exception)
            {
                return lst;
            }

        }

        /// <summary>
        /// Returns the active customers. It reads through DatabaseManager.Instance first; when that
        /// yields no table, it queries SQL Server, adding balance figures and a filter chosen from
        /// the salesman settings. Errors at any step end the method with the list built so far.
        /// </summary>
        public async Task<List<VisMobileCustomer>> GetCustomersListAsync()
        {
            List<VisMobileCustomer> lst = new List<VisMobileCustomer>();
            try
            {
                string sqlQ;
                int branchId = 0;
                try
                {
                    // Convert.ToInt32 throws on the empty default, so with no stored branch the
                    // catch leaves branchId at 0.
                    branchId = Convert.ToInt32(Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception)
                { }
                DataTable dt = new DataTable();
                bool isFound = false;

                try
                {
                    // The first read takes every column of the customers whose UseIt is 1.
                    string n = "SELECT*FROM tblCus WHERE UseIt = 1;";
                    dt = DatabaseManager.Instance.GetData(n);
                    // As in the stock loader, any returned table, even an empty one, sets isFound
                    // and prevents the server query.
                    if (dt != null)
                    {
                        isFound = true;
                        foreach (DataRow dr in dt.Rows)
                        {
                            var it = new VisMobileCustomer();

                            // Columns here are read by their table names, such as ZActive and
                            // ZAddress, as the SELECT * above returns them.
                            it.ActiveStatus = clsDbase.ToInt32(dr["ZActive"]);
                            it.Address = clsDbase.ToString(dr["ZAddress"]);
                            it.AddTaxRate = clsDbase.ToDouble(dr["AddTaxRate"]);
                            it.Aid = clsDbase.ToInt32(dr["Aid"]);
                            it.ANa = clsDbase.ToString(dr["ANa"]);
                            it.AreaID = clsDbase.ToInt32(dr["AreaID"]);
                            it.Bomo9ia = clsDbase.ToInt32(dr["Bomo9ia"]);
                            it.Category = clsDbase.ToInt32(dr["Category"]);
                            it.CustomerCode = clsDbase.ToInt32(dr["CustomerCode"]);
                            it.CustomerCode2 = clsDbase.ToInt32(dr["CustomerCode2"]);
                            it.Customing = clsDbase.ToInt32(dr["Customing"]);
                            it.Cword = clsDbase.ToString(dr["Cword"]);
                            it.CID = clsDbase.ToInt32(dr["CID"]);
                            it.EMail = clsDbase.ToString(dr["ZEMail"]);
                            it.ENa = clsDbase.ToString(dr["ENa"]);
                            it.ExDate = clsDbase.ToString(dr["ZExDate"]);
                            it.FatCoName = clsDbase.ToString(dr["CoName_Fatoora"]);
                            it.Fax = clsDbase.ToString(dr["ZFax"]);
                            it.FormerBalance = clsDbase.ToDouble(dr["FormerBalance"]);
                            it.GCo = clsDbase.ToInt32(dr["GCO"]);
                            it.ID_TRA = clsDbase.ToInt32(dr["ID_TRA"]);
                            it.IdNumber = clsDbase.ToString(dr["ZID"]);
                            it.IsFatora = clsDbase.ToInt32(dr["IsFatora"]);
                            it.IsLocal = clsDbase.ToInt32(dr["IsLocal"]);
                            it.Kind = clsDbase.ToInt32(dr["Kind"]);
                            it.LatestTransactionDate = clsDbase.ToString(dr["LatestTransaction"]);
                            it.Mobile = clsDbase.ToString(dr["ZMobile"]);
                            it.Morq = clsDbase.ToInt32(dr["Morq"]);
                            it.Notes = clsDbase.ToString(dr["ZNotes"]);
                            it.Opt1 = clsDbase.ToInt32(dr["Opt1"]);
                            it.Payment_Class = clsDbase.ToInt32(dr["Payment_Class"]);
                            it.PBal = clsDbase.ToDouble(dr["PBal"]);
                            it.PBB = clsDbase.ToInt32(dr["PBB"]);
                            it.Person_Name = clsDbase.ToString(dr["Person_Name"]);
                            it.Phone1 = clsDbase.ToString(dr["ZPhones"]);
                            it.Phone2 = clsDbase.ToString(dr["Phone2"]);
                            it.RecordDate = clsDbase.ToString(dr["ZDate"]);
                            it.SCo = clsDbase.ToString(dr["SCO"]);
                            it.State = clsDbase.ToInt32(dr["ZState"]);
                            it.SystemID = clsDbase.ToInt32(dr["SysID"]);
                            it.TaxExist = clsDbase.ToInt32(dr["TaxExist"]);
                            it.TaxFileNumber = clsDbase.ToString(dr["TaxFileNumber"]);
                            it.Type = clsDbase.ToInt32(dr["Type"]);
                            it.UseIt = clsDbase.ToInt32(dr["UseIt"]);
                            it.UserId = clsDbase.ToInt32(dr["UserId"]);
                            it.ZCity = clsDbase.ToInt32(dr["ZCity"]);
                            it.ZCountry = clsDbase.ToInt32(dr["ZCountry"]);
                            it.ZCreditValue = clsDbase.ToDouble(dr["ZCreditValue"]);
                            it.ZNa = clsDbase.ToString(dr["ZNa"]);

                            lst.Add(it);
                        }
                    }
                }
                catch (Exception)
                { }

                // Server path. It runs only when the first read returned null or threw before
                // returning a table.
                if (!isFound)
                {

                    // This conversion is outside the inner try blocks. A non-numeric SalePropId
                    // therefore ends the whole method through the outer catch, which returns the
                    // still-empty list.
                    int salePropId = Convert.ToInt32(Preferences.Get("SalePropId", "0"));
                    // The setting must be an invoice (IsInv = 1) with Opt2 equal to 0. When a
                    // branch is stored, the setting must also belong to that branch or to branch
                    // 0. Example: branch 4 appends AND BranchIdF IN(0,4).
                    sqlQ = $"SELECT Payment_Class FROM tblPropInvoice  WHERE  IsInv = 1 AND Opt2=0 AND ZPRID ={salePropId}";
                    if (branchId > 0)
                        sqlQ = $"{sqlQ} AND BranchIdF IN(0,{branchId})";

                    string sqlCustomer = "";
                    string constr = "";
                    string dataSource = Preferences.Get("visServerName", "");
                    string dataBase = Preferences.Get("visServerDataName", "");
                    string catlog = Preferences.Get("visServerDataName", "");
                    string user_ID = Preferences.Get("visSqlName", "");
                    string password = Preferences.Get("visSqlPassword", "");
                    string UseIntSecurity = Preferences.Get("visIntSecurity", "0") == "1" ? @";Integrated Security=True" : "";

                    // GetConnectionData may replace server, user and password, so it runs before
                    // the connection string is assembled.
                    clsDbase.GetConnectionData(ref dataSource, ref user_ID, ref password);

                    constr = "Data Source=" + dataSource + ";Initial Catalog = " + dataBase + ";User Id =" + user_ID + ";Password =" + password + ";Connection Timeout=" + GetTimeOut().ToString() + UseIntSecurity;

                    var constr1 = constr;
                    // constr1 is used for Db_Connect and for every GetData call below.
                    clsDbase.Db_Connect(constr1);

                    // If the shared connection is not Open, no customer query runs and the empty
                    // list is returned.
                    if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                    {
                        int payClass = 0;

                        DataTable dt3 = clsDbase.GetData(constr1, sqlQ);
                        // An invoice setting that matches no row leaves payClass at 0.
                        if (dt3 != null && dt3.Rows.Count > 0)
                            payClass = clsDbase.ToInt32(dt3.Rows[0]["Payment_Class"]);

                        // When visMultiBranch is "0", the branch comes from the invoice setting's
                        // BranchIdF instead of the user's preference, and that branch later
                        // filters the customers. The default "1" skips both steps.
                        if (Preferences.Get("visMultiBranch", "1") == "0")
                        {
                            sqlQ = $"SELECT BranchIdF FROM tblPropInvoice  WHERE  IsInv = 1 AND Opt2=0 AND ZPRID ={salePropId}";
                            DataTable dt5 = clsDbase.GetData(constr1, sqlQ);
                            // If no matching row exists, the earlier branch is kept.
                            if (dt5 != null && dt5.Rows.Count > 0)
                                branchId = clsDbase.ToInt32(dt5.Rows[0]["BranchIdF"]);
                        }


                        // The customer filter is chosen in this order: a non-empty salesManArea
                        // first, then isSalesMan equal to "1", then no salesman filter.
                        string sometext = Preferences.Get("salesManArea", "");

                        if (!String.IsNullOrEmpty(sometext))
                        {
                            int areaId;
                            // If salesManArea is not a number, TryParse leaves areaId at 0, and
                            // the query then matches salesmen whose AreaID is 0.
                            int.TryParse(sometext, out areaId);

                            // The inner join on tblSalesMan keeps only customers whose salesman
                            // has AreaID equal to areaId. Each of the four subqueries sums
                            // InvValue+DiscValue+TaxValue+TaxValue2-PaidValue over the customer's
                            // approved invoices whose Opt2 is not 1. Balance and UInvoicesBalance
                            // count all of those invoices; DueBalance and UDueBalance count only
                            // invoices more than DueDays days old at #CUST_DATE#. Example: with
                            // DueDays 30, an invoice 45 days old adds to all four sums, while one
                            // 20 days old adds only to Balance and UInvoicesBalance. A null
                            // DueDays counts as 0.
                            sqlCustomer = $"SELECT c.ANa as Name, c.CustomerCode as Code, " +
                                $"ISNULL(c.Aid, 0) as Aid, c.Cword as Cword, s.tax1P as TaxP1, " +
                                $"tax1 as TaxAcc1, s.tax2P as TaxP2, tax2 as TaxAcc2, c.R_Disc as Rdisc,c.SaleArea,c.SalesMan, c.AreaID, c.Type,c.IsLocal, " +
                                $"s.DiscRate as Discrate, c.Payment_Class as PayClass, s.PBalRequired as PBalReq, " +
                                $"(SELECT SUM(CASE WHEN  p.IsSaved = 0 THEN   (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE(InvValue+DiscValue+TaxValue+TaxValue2-PaidValue)END)   " +
                                $"from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1) as Balance, " +
                                $"   (SELECT SUM(CASE WHEN   t.IsSaved = 0 THEN (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) END)  " +
                                $"   from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1 AND (SELECT  DATEDIFF(d, t.Ddate, #CUST_DATE#)) > ISNULL(s.DueDays,0)) as DueBalance, " +
                                $" (SELECT SUM(CASE WHEN   t.IsSaved = 0 THEN (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) END)  " +
                                $"from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1) as UInvoicesBalance, " +
                                $"   (SELECT SUM(CASE WHEN   t.IsSaved = 0 THEN (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) END)   " +
                                $"from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1 AND (SELECT  DATEDIFF(d, t.Ddate, #CUST_DATE#)) > ISNULL(s.DueDays,0)) as UDueBalance, " +
                                $" c.R2NPBalance as IsRecomputed, isnull(c.CheckBalance,0) as CheckBalance, c.CU2 as matentryratio, ISNULL(c.Ddate,'1/1/1900') as LatestTransferDate, c.OtherNames, c.EMail, c.Phone1 as Phone1, c.Phones as Phone2, c.Notes, c.Menu1, c.Menu2, c.Menu3, c.Menu4, c.Menu5, c.Menu6, c.Menu7, c.Menu8, c.Menu9, c.Menu10, c.Menu11, c.Menu12, c.Menu13, c.Menu14, c.Menu15, c.Menu16, c.Menu17, c.Menu18, c.Menu19, c.Menu20, c.Menu21, c.Menu22, c.Menu23, c.Menu24, c.Menu25, c.Menu26, c.Menu27, c.Menu28, c.Menu29, c.Menu30 " +
                                $"FROM ((tblCus c INNER JOIN tblPaymentClass s ON s.ID =c.Payment_Class) INNER JOIN tblSalesMan sm ON sm.SID =c.SalesMan)  WHERE  c.Aid > 0 AND c.UseIt=1 AND dbo.UserHasCustomerPerm(#userId#, c.CID) = 1 AND sm.AreaID ={areaId}";
                        }
                        else
                        {
                            string sometext1 = Preferences.Get("isSalesMan", "0");
                            if (sometext1 == "1")
                            {
                                // Same columns and balances as the area query, but c.SalesMan must
                                // equal the ID of the first tblUsers row whose UID is the current
                                // user, so only that salesman's customers are listed.
                                sqlCustomer = $"SELECT c.ANa as Name, c.CustomerCode as Code, " +
                                            $"ISNULL(c.Aid, 0) as Aid, c.Cword as Cword, s.tax1P as TaxP1, " +
                                            $"tax1 as TaxAcc1, s.tax2P as TaxP2, tax2 as TaxAcc2, c.R_Disc as Rdisc, c.SaleArea,c.SalesMan, c.AreaID, c.Type, c.IsLocal, " +
                                            $"s.DiscRate as Discrate, c.Payment_Class as PayClass, s.PBalRequired as PBalReq, " +
                                            $"(SELECT SUM(CASE WHEN  p.IsSaved = 0 THEN   (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE(InvValue+DiscValue+TaxValue+TaxValue2-PaidValue)END)   " +
                                            $"from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                            $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1) as Balance, " +
                                            $"   (SELECT SUM(CASE WHEN   t.IsSaved = 0 THEN (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) END)  " +
                                            $"   from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                            $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1 AND (SELECT  DATEDIFF(d, t.Ddate, #CUST_DATE#)) > ISNULL(s.DueDays,0)) as DueBalance, " +
                                            $" (SELECT SUM(CASE WHEN   t.IsSaved = 0 THEN (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) END)  " +
                                            $"from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                            $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1) as UInvoicesBalance, " +
                                            $"   (SELECT SUM(CASE WHEN   t.IsSaved = 0 THEN (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) END)   " +
                                            $"from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                            $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1 AND (SELECT  DATEDIFF(d, t.Ddate, #CUST_DATE#)) > ISNULL(s.DueDays,0)) as UDueBalance, " +
                                            $" c.R2NPBalance as IsRecomputed, isnull(c.CheckBalance,0) as CheckBalance, c.CU2 as matentryratio, ISNULL(c.Ddate,'1/1/1900') as LatestTransferDate, c.OtherNames, c.EMail, c.Phone1 as Phone1, c.Phones as Phone2, c.Notes, c.Menu1, c.Menu2, c.Menu3, c.Menu4, c.Menu5, c.Menu6, c.Menu7, c.Menu8, c.Menu9, c.Menu10, c.Menu11, c.Menu12, c.Menu13, c.Menu14, c.Menu15, c.Menu16, c.Menu17, c.Menu18, c.Menu19, c.Menu20, c.Menu21, c.Menu22, c.Menu23, c.Menu24, c.Menu25, c.Menu26, c.Menu27, c.Menu28, c.Menu29, c.Menu30, c.Aid " +
                                            $"FROM (tblCus c INNER JOIN tblPaymentClass s ON s.ID =c.Payment_Class) WHERE  c.Aid > 0 AND c.UseIt=1 AND dbo.UserHasCustomerPerm(#userId#, c.CID) = 1 AND c.SalesMan = (SELECT TOP 1 ID FROM tblUsers WHERE UID = #userId#)";
                            }
                            else
                            {
                                // No salesman filter. The query returns every customer with Aid
                                // above 0 and UseIt = 1 for which dbo.UserHasCustomerPerm returns
                                // 1 for the current user.
                                sqlCustomer = $"SELECT c.ANa as Name, c.CustomerCode as Code, " +
                                            $"ISNULL(c.Aid, 0) as Aid, c.Cword as Cword, s.tax1P as TaxP1, " +
                                            $"tax1 as TaxAcc1, s.tax2P as TaxP2, tax2 as TaxAcc2, c.R_Disc as Rdisc, c.SaleArea,c.SalesMan, c.AreaID, c.Type, c.IsLocal, " +
                                            $"s.DiscRate as Discrate, c.Payment_Class as PayClass, s.PBalRequired as PBalReq, " +
                                            $"(SELECT SUM(CASE WHEN  p.IsSaved = 0 THEN   (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE(InvValue+DiscValue+TaxValue+TaxValue2-PaidValue)END)   " +
                                            $"from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                            $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1) as Balance, " +
                                            $"   (SELECT SUM(CASE WHEN   t.IsSaved = 0 THEN (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) END)  " +
                                            $"   from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                            $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1 AND (SELECT  DATEDIFF(d, t.Ddate, #CUST_DATE#)) > ISNULL(s.DueDays,0)) as DueBalance, " +
                                            $" (SELECT SUM(CASE WHEN   t.IsSaved = 0 THEN (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) END)  " +
                                            $"from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                            $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1) as UInvoicesBalance, " +
                                            $"   (SELECT SUM(CASE WHEN   t.IsSaved = 0 THEN (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) ELSE (InvValue+DiscValue+TaxValue+TaxValue2-PaidValue) END)   " +
                                            $"from Fn_GetInvPData(1,0,0,#CUST_DATE#,0,-1,c.CID,0,0,0,NULL,0,NULL,NULL,0,0,0,0,0,0,8,0) t JOIN tblInvPrinV p " +
                                            $"ON t.IPID = p.IPID WHERE p.IsApproved = 1 AND IsNull(p.Opt2,0) <> 1 AND (SELECT  DATEDIFF(d, t.Ddate, #CUST_DATE#)) > ISNULL(s.DueDays,0)) as UDueBalance, " +
                                            $" c.R2NPBalance as IsRecomputed, isnull(c.CheckBalance,0) as CheckBalance, c.CU2 as matentryratio, ISNULL(c.Ddate,'1/1/1900') as LatestTransferDate, c.OtherNames, c.EMail, c.Phone1 as Phone1, c.Phones as Phone2, c.Notes, c.Menu1, c.Menu2, c.Menu3, c.Menu4, c.Menu5, c.Menu6, c.Menu7, c.Menu8, c.Menu9, c.Menu10, c.Menu11, c.Menu12, c.Menu13, c.Menu14, c.Menu15, c.Menu16, c.Menu17, c.Menu18, c.Menu19, c.Menu20, c.Menu21, c.Menu22, c.Menu23, c.Menu24, c.Menu25, c.Menu26, c.Menu27, c.Menu28, c.Menu29, c.Menu30, c.Aid " +
                                            $"FROM (tblCus c INNER JOIN tblPaymentClass s ON s.ID =c.Payment_Class) WHERE  c.Aid > 0 AND c.UseIt=1 AND dbo.UserHasCustomerPerm(#userId#, c.CID) = 1";
                            }
                        }


                      
                        // #CUST_DATE# becomes the device's current local time, formatted with the
                        // invariant culture as month/day/year with milliseconds and wrapped in
                        // Convert(DateTime, ..., 101). The server therefore reads it month-first
                        // whatever the device's culture, and all four balance subqueries use the
                        // same moment.
                        sqlCustomer = sqlCustomer.Replace("#CUST_DATE#", "Convert(DateTime,'" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "',101)");

                        int userId;
                        // If the stored UserId is not a number, TryParse leaves userId at 0. The
                        // value replaces #userId# both in the permission function call and in the
                        // salesman subquery.
                        int.TryParse(Preferences.Get("UserId", "0"), out userId);
                        sqlCustomer = sqlCustomer.Replace("#userId#", userId.ToString());

                        // The branch condition has to come before ORDER BY, so both are appended
                        // together here. Example: with visMultiBranch "0" and branch 4, the query
                        // ends with AND c.BranchF IN(0,4) ORDER BY c.ANa.
                        if (Preferences.Get("visMultiBranch", "1") == "0")
                        {
                            sqlCustomer = $"{sqlCustomer} AND c.BranchF IN(0,{branchId}) ORDER BY c.ANa";
                        }
                        else
                        {
                            sqlCustomer = $"{sqlCustomer} ORDER BY c.ANa";
                        }
                        // A null table leaves the list empty. Each row read below becomes one
                        // VisMobileCustomer.
                        DataTable dt4 = clsDbase.GetData(constr1, sqlCustomer);
                        if (dt4 != null)
                        {
                            isFound = true;
                            foreach (DataRow dr in dt4.Rows)
                            {
                                var ty = new VisMobileCustomer();

                                // The DataRow indexer throws for a column name that is not in the
                                // result, and the outer catch then returns the customers added so
                                // far. Unlike the first-read mapping, this one sets OPrice and
                                // leaves LatestTransactionDate unset.
                                ty.ActiveStatus = clsDbase.ToInt32(dr["ZActive"]);
                                ty.Address = clsDbase.ToString(dr["ZAddress"]);
                                ty.AddTaxRate = clsDbase.ToDouble(dr["AddTaxRate"]);
                                ty.Aid = clsDbase.ToInt32(dr["Aid"]);
                                ty.ANa = clsDbase.ToString(dr["ANa"]);
                                ty.AreaID = clsDbase.ToInt32(dr["AreaID"]);
                                ty.Bomo9ia = clsDbase.ToInt32(dr["Bomo9ia"]);
                                ty.Category = clsDbase.ToInt32(dr["Category"]);
                                ty.CustomerCode = clsDbase.ToInt32(dr["CustomerCode"]);
                                ty.CustomerCode2 = clsDbase.ToInt32(dr["CustomerCode2"]);
                                ty.Customing = clsDbase.ToInt32(dr["Customing"]);
                                ty.Cword = clsDbase.ToString(dr["Cword"]);
                                ty.CID = clsDbase.ToInt32(dr["CID"]);
                                ty.EMail = clsDbase.ToString(dr["ZEMail"]);
                                ty.ENa = clsDbase.ToString(dr["ENa"]);
                                ty.ExDate = clsDbase.ToString(dr["ZExDate"]);
                                ty.FatCoName = clsDbase.ToString(dr["CoName_Fatoora"]);
                                ty.Fax = clsDbase.ToString(dr["ZFax"]);
                                ty.FormerBalance = clsDbase.ToDouble(dr["FormerBalance"]);
                                ty.GCo = clsDbase.ToInt32(dr["GCO"]);
                                ty.ID_TRA = clsDbase.ToInt32(dr["ID_TRA"]);
                                ty.IdNumber = clsDbase.ToString(dr["ZID"]);
                                ty.IsFatora = clsDbase.ToInt32(dr["IsFatora"]);
                                ty.IsLocal = clsDbase.ToInt32(dr["IsLocal"]);
                                ty.Kind = clsDbase.ToInt32(dr["Kind"]);                               
                                ty.Mobile = clsDbase.ToString(dr["ZMobile"]);
                                ty.Morq = clsDbase.ToInt32(dr["Morq"]);
                                ty.Notes = clsDbase.ToString(dr["ZNotes"]);
                                ty.Opt1 = clsDbase.ToInt32(dr["Opt1"]);
                                // OPrice calls ToString on the raw value instead of a clsDbase
                                // converter, so a DBNull becomes an empty string.
                                ty.OPrice = dr["PriceLevel"].ToString();
                                ty.Payment_Class = clsDbase.ToInt32(dr["Payment_Class"]);
                                ty.PBal = clsDbase.ToDouble(dr["PBal"]);
                                ty.PBB = clsDbase.ToInt32(dr["PBB"]);
                                ty.Person_Name = clsDbase.ToString(dr["Person_Name"]);
                                ty.Phone1 = clsDbase.ToString(dr["ZPhones"]);
                                ty.Phone2 = clsDbase.ToString(dr["Phone2"]);
                                ty.RecordDate = clsDbase.ToString(dr["ZDate"]);
                                ty.SCo = clsDbase.ToString(dr["SCO"]);
                                ty.State = clsDbase.ToInt32(dr["ZState"]);
                                ty.SystemID = clsDbase.ToInt32(dr["SysID"]);
                                ty.TaxExist = clsDbase.ToInt32(dr["TaxExist"]);
                                ty.TaxFileNumber = clsDbase.ToString(dr["TaxFileNumber"]);
                                ty.Type = clsDbase.ToInt32(dr["Type"]);
                                ty.UseIt = clsDbase.ToInt32(dr["UseIt"]);
                                ty.UserId = clsDbase.ToInt32(dr["UserId"]);
                                ty.ZCity = clsDbase.ToInt32(dr["ZCity"]);
                                ty.ZCountry = clsDbase.ToInt32(dr["ZCountry"]);
                                ty.ZCreditValue = clsDbase.ToDouble(dr["ZCreditValue"]);
                                ty.ZNa = clsDbase.ToString(dr["ZNa"]);

                                lst.Add(ty);
                            }
                        }
                    }
                }


                // This return hands back every customer mapped by either path. An exception
                // anywhere ends at the catch below with the same list as built so far.
                return lst;
            }
            catch (Exception)
            {
                return lst;
            }
        }


    }
}

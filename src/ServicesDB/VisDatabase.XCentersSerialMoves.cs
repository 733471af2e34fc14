/*
 * Reads data for the app from a SQL Server database: the XCenterList text stored on one tblMats
 * row, the whole tblXCenter and tblXCenterDetails tables as model lists, each headed by a
 * placeholder entry, and a movement report for one material in one warehouse, broken down by
 * serial code. Each method rebuilds its connection settings from Xamarin.Essentials preferences,
 * opens its own SqlConnection, reads rows with a SqlDataReader and maps the columns into
 * lanreTor.Models objects. No state is kept between calls; the only shared pieces are the stored
 * preferences, the clsDbase helpers and GetTimeOut from elsewhere in the partial class. Every
 * method catches exceptions around its query and returns whatever it had built so far, so an empty
 * or short result can also mean a failed query. The report first calls GetListMatsAsync and
 * GetVisStocksAsync to resolve display names, and those calls sit outside its try block.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using lanreTor.Models;


namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        #region "Read Data"

        /// <summary>
        /// Returns the XCenterList text of the tblMats row whose Mid equals MId. It returns an
        /// empty string when there is no such row, when the value is null or "[]", or when the
        /// query fails. Nothing here awaits real I/O: the query runs synchronously on the caller's
        /// thread, and the result is wrapped with Task.FromResult.
        /// </summary>
        public async Task<string> GetMatXCenter(int MId)
        {
            // rt starts empty, so a missing row or an early exception still yields "".
            string rt = "";
            string vServerName = "";
            string vServerDataName = "";
            string vUserName = "";
            string vPassword = "";
            int vBranchId = 0;
            List<clsMatSerial> ListItems = new List<clsMatSerial>();

            // Each setting falls back to an empty string when its preference key has never been
            // stored. The same four keys feed every method in this file.
            vServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            vServerDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            vUserName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            vPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            // If the conversion throws, vBranchId stays 0, and the empty catch keeps a bad branch
            // preference from aborting the read.
            try { vBranchId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", "")); } catch (Exception e) { }
            // Only the exact stored text "1" turns on integrated security; a missing key reads as
            // "0" and adds nothing. When the suffix is present, SqlClient authenticates with the
            // Windows identity instead of the User Id and Password already in the string.
            string visIntSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                string sql = "";
                // This call comes after the preferences are read because it takes server, user and
                // password by ref and can replace them before the connection string is assembled.
                // The catalog name is not passed and stays as stored.
                clsDbase.GetConnectionData(ref vServerName, ref vUserName, ref vPassword);

                // Example: server S1, catalog D1, user u, password p and a timeout of 30 give
                // "Data Source=S1;Initial Catalog = D1;User Id =u;Password =p;Connection
                // Timeout=30". SqlClient ignores the spaces around the keywords and the equals
                // signs.
                var connectionString = "Data Source=" + vServerName + ";Initial Catalog = " + vServerDataName + ";User Id ="
                    + vUserName + ";Password =" + vPassword + ";Connection Timeout=" + GetTimeOut() + visIntSecurity;
                // MId is an int, so concatenation puts plain digits in the text; for example, MId
                // 57 gives "... Where Mid = 57;".
                sql = "Select XCenterList From tblMats Where Mid = " + MId + ";";
                // The using block closes the connection even when Open or the read throws, before
                // control reaches the catch.
                using (var connection = new SqlConnection(connectionString))
                {
                    // Open throws if the server is unreachable or the login fails, and the catch
                    // below turns that into an empty result.
                    connection.Open();
                    SqlDataReader rsData = new SqlCommand(sql, connection).ExecuteReader();

                    // If several rows match, each one overwrites rt, so the last row read wins;
                    // with no rows, rt stays "".
                    while (rsData.Read())
                    {
                        rt = clsDbase.ToString(rsData["XCenterList"]);
                    }
                }
                // Normalises the cases where nothing is stored, so callers only need to test for
                // an empty string.
                if (rt == null || rt == "[]") rt = "";
                return await Task.FromResult(rt);

            }
            catch (Exception ex)
            {
                // rt holds whatever was assigned before the failure, which is "" unless a row had
                // already been read.
                return await Task.FromResult(rt); 
            }
        }

        /// <summary>
        /// Loads every tblXCenter row into a VisXCenter behind a placeholder entry with Id 0, so
        /// the list is never empty and index 0 always holds that entry. No ORDER BY is sent, so the
        /// database rows follow in whatever order SQL Server returns them.
        /// </summary>
        public async Task<List<lanreTor.Models.VisXCenter>> LoadXCenterList()
        {
            List<lanreTor.Models.VisXCenter> ListCategory = new List<lanreTor.Models.VisXCenter>();
            string sql = "";
            string vServerName = "";
            string vServerDataName = "";
            string vUserName = "";
            string vPassword = "";
            int vBranchId = 0;

            vServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            vServerDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            vUserName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            vPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            try { vBranchId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", "")); } catch (Exception e) { }
            string visIntSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                // Selects the eleven columns the loop maps; the Opt column is stored in the Opt1
                // property.
                sql = "SELECT  Id, Number, Code, ANa, ENa, Tag, Lic, Note, Type, Opt, Category FROM tblXCenter ";
                clsDbase.GetConnectionData(ref vServerName, ref vUserName, ref vPassword);

                var connectionString = "Data Source=" + vServerName + ";Initial Catalog = " + vServerDataName + ";User Id ="
                    + vUserName + ";Password =" + vPassword + ";Connection Timeout=" + GetTimeOut() + visIntSecurity;

                // The placeholder is added before the connection opens, so even a failed
                // connection returns a one-item list rather than an empty one. It gets a fixed
                // Arabic label in ANa and "Not defined" in ENa, with every number set to 0.
                lanreTor.Models.VisXCenter NotDefined = new lanreTor.Models.VisXCenter();

                NotDefined.Id = 0;
                NotDefined.Number = 0;
                NotDefined.Code = "";
                NotDefined.ANa = "بدون تحديد";
                NotDefined.ENa = "Not defined";
                NotDefined.Lic = 0;
                NotDefined.Tag = "";
                NotDefined.Note = "";
                NotDefined.Type = 0;
                NotDefined.Opt1 = 0;
                NotDefined.Category = 0;
                ListCategory.Add(NotDefined);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    SqlDataReader rsData = new SqlCommand(sql, connection).ExecuteReader();

                    // Each row becomes a new object appended after the placeholder, in reader
                    // order.
                    while (rsData.Read())
                    {
                        lanreTor.Models.VisXCenter rec = new lanreTor.Models.VisXCenter();
                        rec.Id = clsDbase.ToInt32(rsData["Id"]);
                        rec.Number = clsDbase.ToInt32(rsData["Number"]);
                        rec.Code = clsDbase.ToString(rsData["Code"]);
                        rec.ANa = clsDbase.ToString(rsData["ANa"]);
                        rec.ENa = clsDbase.ToString(rsData["ENa"]);
                        // Lic and Type go through System.Convert rather than clsDbase, and
                        // Convert.ToInt32 throws on a database NULL. Such a throw ends the loop,
                        // and the catch returns the rows added up to that point.
                        rec.Lic = System.Convert.ToInt32(rsData["Lic"]);
                        rec.Tag = clsDbase.ToString(rsData["Tag"]);
                        rec.Note = clsDbase.ToString(rsData["Note"]);
                        rec.Type = System.Convert.ToInt32(rsData["Type"]);
                        rec.Opt1 = clsDbase.ToInt32(rsData["Opt"]);
                        rec.Category = clsDbase.ToInt32(rsData["Category"]);
                        ListCategory.Add(rec);
                    }
                }

                // Task.FromResult wraps a list that is already complete, so the await finishes at
                // once; all the work has already run synchronously.
                return await Task.FromResult(ListCategory);

            }
            catch (Exception e)
            {
                // On any failure, the caller gets the placeholder plus the rows read before the
                // error, with no sign that the read stopped early.
                return await Task.FromResult(ListCategory);
            }

        }

        /// <summary>
        /// Loads every tblXCenterDetails row into a VisXCenterDetails behind a placeholder with Id
        /// 0. Each row carries its XId, Number, Code, both names, Tag, Lic, Note and a double Qty.
        /// </summary>
        public async Task<List<lanreTor.Models.VisXCenterDetails>> LoadXCenterDetailsList()
        {
            List<lanreTor.Models.VisXCenterDetails> ListSerial = new List<lanreTor.Models.VisXCenterDetails>();
            string sql = "";
            string vServerName = "";
            string vServerDataName = "";
            string vUserName = "";
            string vPassword = "";
            int vBranchId = 0;

            vServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            vServerDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            vUserName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            vPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            try { vBranchId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", "")); } catch (Exception e) { }
            string visIntSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                // There is no WHERE clause, so the detail rows of every XId come back together; a
                // caller that needs one XId's rows must filter the list itself.
                sql = "SELECT Id, XId, Number, Code, ANa, ENa, Tag, Lic, Note, Qty FROM tblXCenterDetails";
                clsDbase.GetConnectionData(ref vServerName, ref vUserName, ref vPassword);

                var connectionString = "Data Source=" + vServerName + ";Initial Catalog = " + vServerDataName + ";User Id ="
                    + vUserName + ";Password =" + vPassword + ";Connection Timeout=" + GetTimeOut() + visIntSecurity;

                // XId is not set on the placeholder, so it keeps whatever default a new
                // VisXCenterDetails gives it.
                lanreTor.Models.VisXCenterDetails NotDefined = new lanreTor.Models.VisXCenterDetails();
                NotDefined.Id = 0;
                NotDefined.Number = 0;
                NotDefined.Code = "";
                NotDefined.ANa = "بدون تحديد";
                NotDefined.ENa = "Not defined";
                NotDefined.Lic = 0;
                NotDefined.Tag = "";
                NotDefined.Note = "";
                NotDefined.Qty = 0;
                ListSerial.Add(NotDefined);
                // As in the other readers, the placeholder is already in the list if opening the
                // connection fails.
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    SqlDataReader rsData = new SqlCommand(sql, connection).ExecuteReader();

                    while (rsData.Read())
                    {
                        lanreTor.Models.VisXCenterDetails rec = new lanreTor.Models.VisXCenterDetails();
                        rec.Id = clsDbase.ToInt32(rsData["Id"]);
                        rec.XId = clsDbase.ToInt32(rsData["XId"]);
                        rec.Number = clsDbase.ToInt32(rsData["Number"]);
                        rec.Code = clsDbase.ToString(rsData["Code"]);
                        rec.ANa = clsDbase.ToString(rsData["ANa"]);
                        rec.ENa = clsDbase.ToString(rsData["ENa"]);
                        // As in LoadXCenterList, a NULL Lic makes System.Convert.ToInt32 throw and
                        // ends the read early.
                        rec.Lic = System.Convert.ToInt32(rsData["Lic"]);
                        rec.Tag = clsDbase.ToString(rsData["Tag"]);
                        rec.Note = clsDbase.ToString(rsData["Note"]);
                        // Qty is read as a double, so fractional quantities survive, while Id, XId
                        // and Number are ints.
                        rec.Qty = clsDbase.ToDouble(rsData["Qty"]);
                        ListSerial.Add(rec);
                    }
                }

                return await Task.FromResult(ListSerial);

            }
            catch (Exception e)
            {
                // Returns the placeholder plus any rows read before the failure.
                return await Task.FromResult(ListSerial);
            }

        }
        #endregion

        #region Read Data Report
        /// <summary>
        /// Builds a movement report for material mid in warehouse wid between fDate and tDate,
        /// optionally narrowed to serial codes that contain serial. tps chooses the source: "1"
        /// reads Operation rows for the current branch, "2" adds a mid.qty3=0 condition to that,
        /// and any other value, including the default "", reads receiptData and receipt rows with
        /// no branch condition. Each variant unions five SELECTs and orders the result by date.
        /// </summary>
        public async Task<List<lanreTor.Models.visMatMovesSerialReport2>> rptMatMovesInvSerialAsync(int wid, string fDate, string tDate, int mid, string serial, string tps = "")
        {
            List<lanreTor.Models.visMatMovesSerialReport2> ListData = new List<lanreTor.Models.visMatMovesSerialReport2>();
            string sql = "";
            string vServerName = "";
            string vServerDataName = "";
            string vUserName = "";
            string vPassword = "";
            string vBranchName = "";
            int vBranchId = 0;
            string ListMats = "";
            string ListWareHouse = "";
            string ListColor = "";
            string ListSize = "";
            string ListLocation = "";

            vServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            vServerDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            vUserName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            vPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            vBranchName = Xamarin.Essentials.Preferences.Get("UBranchPropName", "");
            // If the stored branch id cannot be converted, vBranchId stays 0, and the
            // Operation-based queries then filter on BranchProp=0.
            try { vBranchId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", "")); } catch (Exception e) { }
            string visIntSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            // These lookups run before the try block, so an exception from them, or from the
            // conversions in the loops below, reaches the caller instead of producing an empty
            // list.
            var ret = await GetListMatsAsync();
            foreach (VisMobileItem row in ret)
            {
                // Every match overwrites ListMats, so with duplicate ids the last one wins. ANa is
                // preferred, and ENa is used only when ANa is exactly ""; with no match, the name
                // stays "".
                if (row.Id == mid)
                {
                    ListMats = row.ANa != "" ? row.ANa : row.ENa;
                }
            }

            var retw = await GetVisStocksAsync();
            foreach (VisStocks row in retw)
            {
                // Wid is converted with Convert.ToInt64 before being compared with the int wid;
                // for example, a stored Wid of 3 or "3" matches wid 3. An unknown wid leaves the
                // warehouse name empty.
                if (Convert.ToInt64(row.Wid) == wid)
                {
                    // Wna.ToString() throws if Wna is null, and because this runs outside the try,
                    // that exception reaches the caller.
                    ListWareHouse = row.Wna.ToString();
                }
            }


            try
            {
                // tps is compared as text, so only the exact strings "1" and "2" select the
                // Operation-based queries.
                if (tps == "1")
                {
                    // Every variant opens the batch with these two statements, so they run on the
                    // same connection immediately before the SELECT.
                    sql = "sp_set_lang 1;SET MIDEAST OFF;";
                    // Part r covers the moves in the date range. The outer query groups by every
                    // selected column, including the per-line qty1 and qty2, so lines merge only
                    // when all their values match, and SUM then multiplies by the count. For
                    // example, two identical lines with qty1 2 and qty2 12 on one date become one
                    // row with qty1 4 and qty2 24.
                    sql += " SELECT MoveDate,VocherType,Code,ANa,cType, SUM(qty1) AS qty1,SerialCode, SUM(qty2) AS qty2,";
                    // qtyOut refers to the grouped column values, not to the SUM aliases, so it
                    // shows one line's figures. Each figure is padded by char(20) to twenty
                    // characters, giving "2" plus 19 spaces, then " X ", then "12" padded the same
                    // way.
                    sql += " CAST(qty1 AS char(20)) + ' X ' + CAST(qty2 AS char(20)) AS qtyOut,";
                    sql += "iColorName,iSizeName,iLocationName";
                    sql += " FROM (";
                    sql += " SELECT Operation.OpDate AS MoveDate,Operation.VocherType,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.SerialCode,";
                    // qty1 comes from the mids line, while qty2 multiplies mids.Qty by qty1 of the
                    // mid row with the same opcode; for example, Qty 3 and qty1 4 give 12.
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += " iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    // Operation, mid, mats and mids are joined through the WHERE conditions. The
                    // LEFT joins on mats add the optional colour, size and location names, which
                    // come back NULL when the id has no mats row.
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    // vBranchId, mid and wid are concatenated into the text as integers; only the
                    // dates and the serial pattern travel as parameters.
                    sql += " WHERE Operation.OpCode=mids.OpCode AND Operation.BranchProp=" + vBranchId + "";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    // In the Operation-based variants, every part keeps only lines whose cType is
                    // -1, 2 or 3.
                    sql += " AND (mids.ctype='-1' Or mids.ctype='2' Or mids.ctype='3') ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    // @fDate and @tDate arrive as text, and SQL Server converts them to compare
                    // with OpDate. BETWEEN includes both ends, so a move dated exactly at tDate is
                    // counted.
                    sql += " AND Operation .OpDate Between @fDate AND @tDate ";
                    // With an empty serial, the filter is left out. A null serial throws on Length
                    // here, and the catch then returns an empty list.
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r";
                    sql += " GROUP BY MoveDate,VocherType,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " UNION ";
                    // Part r2 covers moves dated before fDate. Each row gets the same fixed Arabic
                    // label as both VocherType and ANa, Code 1 and cType '0', which sets these
                    // rows apart from the document rows.
                    sql += " SELECT MoveDate,'رصيد سابق' AS VocherType,1 AS Code,'رصيد سابق' AS ANa,'0' AS cType,";
                    sql += " SUM(qty1) AS qty1,serialCode, SUM(qty2) AS qty2,'' AS qtyOut,";
                    sql += "''  AS iColorName,'' AS iSizeName,'' AS iLocationName";
                    sql += " FROM (";
                    sql += " SELECT Operation.OpDate AS MoveDate,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += "iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    sql += " WHERE Operation.OpCode=mids.OpCode AND Operation.BranchProp=" + vBranchId + "";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    sql += " AND (mids.ctype='-1' Or mids.ctype='2' Or mids.ctype='3') ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    // This part is strictly before fDate, so it never overlaps the BETWEEN range
                    // of the in-range parts.
                    sql += " AND Operation .OpDate < @fDate ";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r2";
                    // Grouping is per date, serial and quantity, so each earlier date yields its
                    // own row rather than one running total.
                    sql += " GROUP BY MoveDate,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    // Because qty2 is a grouping column, SUM(qty2) > 0 holds exactly when the
                    // line's own qty2 is positive. A group with qty2 6 lands here, and one with
                    // qty2 -6 lands in part r5.
                    sql += " HAVING SUM(qty2) >0";
                    sql += " UNION";
                    // Part r3 uses the same in-range selection as part r. UNION, unlike UNION ALL,
                    // drops rows that are identical across parts, so a row produced by both
                    // appears once.
                    sql += " SELECT MoveDate,VocherType,Code,ANa,cType, SUM(qty1) AS qty1,serialCode, SUM(qty2) AS qty2,";
                    sql += " CAST(qty1 AS char(20)) + ' X ' + CAST(qty2 AS char(20)) AS qtyOut,";
                    sql += "iColorName,iSizeName,iLocationName";
                    sql += " FROM (";
                    sql += " SELECT Operation.OpDate AS MoveDate,Operation.VocherType,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += " iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    sql += " WHERE Operation.OpCode=mids.OpCode AND Operation.BranchProp=" + vBranchId + "";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    sql += " AND (mids.ctype='-1' Or mids.ctype='2' Or mids.ctype='3') ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    sql += " AND Operation .OpDate Between @fDate AND @tDate";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r3";
                    sql += " GROUP BY MoveDate,VocherType,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " UNION";

                    // The fourth part works on the joined tables directly and groups by document
                    // type, date, names and serial without the quantities, so all matching lines
                    // add up. It reports qty1 as 0 and qtyOut as a padded "0 X 0". HAVING keeps
                    // only groups whose total is zero or less; for example, lines of 5 and -8 in
                    // one group sum to -3 and are kept.
                    sql += " SELECT  Operation.OpDate AS MoveDate,Operation.VocherType AS VocherType,mid.Code,mats.ANa,mids.cType,";
                    sql += "SUM(0) AS qty1,mids.serialCode,";
                    // This sum is cast to float, while the other parts sum the raw product; SQL
                    // Server gives the union column the type with the higher precedence.
                    sql += "SUM(CAST(mids.Qty * mid.qty1 AS float)) AS qty2,";
                    sql += " CAST(SUM(0) AS char(20))  + ' X ' + CAST(SUM(0) AS char(20)) AS qtyOut,";
                    sql += " iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol On mids.colorID = iCol.mID";
                    sql += " LEFT OUTER JOIN mats AS iSize On mids.sizeID = iSize.mID";
                    sql += " LEFT OUTER JOIN mats AS il On mids.ilocationID = il.mID";
                    sql += " WHERE Operation.OpCode = mids.OpCode AND Operation.BranchProp = " + vBranchId + "";
                    sql += " AND mid.opcode = mids.opCode AND mids.mid = mats.mid ";
                    sql += " AND (mids.ctype = '-1' Or mids.ctype = '2' Or mids.ctype = '3')  ";
                    sql += " AND mids.mid=" + mid + " AND mids.wid=" + wid + " AND Operation.OpDate Between @fDate And @tDate";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";



                    // mids.Qty and mid.qty1 are left out of the grouping, which is what lets
                    // quantities from different lines of one group be summed together.
                    sql += " GROUP BY Operation.VocherType,mid.Code,mats.ANa,mids.cType,";
                    sql += " iCol.ANa,iSize.ANa,il.ANa,Operation.OpDate,mids.serialCode";
                    sql += " HAVING(SUM(mids.Qty * mid.qty1) <= 0) ";

                    sql += " UNION ";
                    // Part r5 is the counterpart of r2 for earlier lines whose qty2 is zero or
                    // less, and it uses the same fixed label, Code 1 and cType '0'.
                    sql += " SELECT MoveDate,'رصيد سابق' AS VocherType,1 AS Code,'رصيد سابق' AS ANa,'0' AS cType,";
                    sql += " SUM(qty1) AS qty1,serialCode, SUM(qty2) AS qty2,'' AS qtyOut,";
                    sql += "'' AS iColorName,'' AS iSizeName,'' AS iLocationName";
                    sql += " FROM (";
                    sql += " SELECT Operation.OpDate AS MoveDate,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += "iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol On mids.colorID = iCol.mID";
                    sql += " LEFT OUTER JOIN mats AS iSize On mids.sizeID = iSize.mID";
                    sql += " LEFT OUTER JOIN mats AS il On mids.ilocationID = il.mID";
                    sql += " WHERE Operation.OpCode = mids.OpCode AND Operation.BranchProp = " + vBranchId + "";
                    sql += " AND mid.opcode = mids.opCode AND mids.mid = mats.mid ";
                    sql += " AND (mids.ctype = '-1' Or mids.ctype = '2' Or mids.ctype = '3')  ";
                    sql += " AND mids.mid=" + mid + " AND mids.wid=" + wid + " AND Operation.OpDate < @fDate ";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r5";
                    sql += " GROUP BY MoveDate,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " HAVING SUM(qty2) <=0";

                    // ORDER BY after the last part sorts the whole union by MoveDate; rows that
                    // share a date have no fixed order among themselves.
                    sql += " ORDER BY MoveDate";

                }
                else if (tps == "2")
                {

                    // This is the same five-part query as for tps "1", with mid.qty3=0 added to
                    // every part, so lines whose mid row has a non-zero qty3 are left out.
                    sql = "sp_set_lang 1;SET MIDEAST OFF;";
                    sql += " SELECT MoveDate,VocherType,Code,ANa,cType, SUM(qty1) AS qty1,SerialCode, SUM(qty2) AS qty2,";
                    sql += " CAST(qty1 AS char(20)) + ' X ' + CAST(qty2 AS char(20)) AS qtyOut,";
                    sql += "iColorName,iSizeName,iLocationName";
                    sql += " FROM (";
                    sql += " SELECT Operation.OpDate AS MoveDate,Operation.VocherType,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += " iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    sql += " WHERE Operation.OpCode=mids.OpCode AND Operation.BranchProp=" + vBranchId + "";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    sql += " AND (mids.ctype='-1' Or mids.ctype='2' Or mids.ctype='3') AND mid.qty3=0 ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    sql += " AND Operation .OpDate Between @fDate AND @tDate ";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r";
                    sql += " GROUP BY MoveDate,VocherType,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " UNION ";
                    sql += " SELECT MoveDate,'رصيد سابق' AS VocherType,1 AS Code,'رصيد سابق' AS ANa,'0' AS cType,";
                    sql += " SUM(qty1) AS qty1,serialCode, SUM(qty2) AS qty2,'' AS qtyOut,";
                    sql += " '' AS iColorName,'' AS iSizeName,'' AS iLocationName";
                    sql += " FROM (";
                    sql += " SELECT Operation.OpDate AS MoveDate,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += " iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    sql += " WHERE Operation.OpCode=mids.OpCode AND Operation.BranchProp=" + vBranchId + "";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    sql += " AND (mids.ctype='-1' Or mids.ctype='2' Or mids.ctype='3') AND mid.qty3=0 ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    sql += " AND Operation .OpDate < @fDate ";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r2";
                    sql += " GROUP BY MoveDate,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " HAVING SUM(qty2) >0";
                    sql += " UNION";
                    sql += " SELECT MoveDate,VocherType,Code,ANa,cType, SUM(qty1) AS qty1,serialCode, SUM(qty2) AS qty2,";
                    sql += " CAST(qty1 AS char(20)) + ' X ' + CAST(qty2 AS char(20)) AS qtyOut,";
                    sql += "iColorName,iSizeName,iLocationName";
                    sql += " FROM (";
                    sql += " SELECT Operation.OpDate AS MoveDate,Operation.VocherType,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += " iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    sql += " WHERE Operation.OpCode=mids.OpCode AND Operation.BranchProp=" + vBranchId + "";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    sql += " AND (mids.ctype='-1' Or mids.ctype='2' Or mids.ctype='3') AND mid.qty3=0 ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    sql += " AND Operation .OpDate BETWEEN @fDate AND @tDate";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r3";
                    sql += " GROUP BY MoveDate,VocherType,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " UNION";

                    sql += " SELECT  Operation.OpDate AS MoveDate,Operation.VocherType AS VocherType,mid.Code,mats.ANa,mids.cType,";
                    sql += "SUM(0) AS qty1,mids.serialCode,";
                    sql += "SUM(CAST(mids.Qty * mid.qty1 AS float)) AS qty2,";
                    sql += " CAST(SUM(0) AS char(20))  + ' X ' + CAST(SUM(0) AS char(20)) AS qtyOut,";
                    sql += " iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol On mids.colorID = iCol.mID";
                    sql += " LEFT OUTER JOIN mats AS iSize On mids.sizeID = iSize.mID";
                    sql += " LEFT OUTER JOIN mats AS il On mids.ilocationID = il.mID";
                    sql += " WHERE Operation.OpCode = mids.OpCode AND Operation.BranchProp = " + vBranchId + "";
                    sql += " AND mid.opcode = mids.opCode AND mids.mid = mats.mid ";
                    sql += " AND (mids.ctype = '-1' Or mids.ctype = '2' Or mids.ctype = '3') AND mid.qty3=0  ";
                    sql += " AND mids.mid=" + mid + " AND mids.wid=" + wid + " AND Operation.OpDate Between @fDate And @tDate";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";



                    sql += " GROUP BY Operation.VocherType,mid.Code,mats.ANa,mids.cType,";
                    sql += " iCol.ANa,iSize.ANa,il.ANa,Operation.OpDate,mids.serialCode";
                    sql += " HAVING(SUM(mids.Qty * mid.qty1) <= 0) ";

                    sql += " UNION ";
                    sql += " SELECT MoveDate,'رصيد سابق' AS VocherType,1 AS Code,'رصيد سابق' AS ANa,'0' AS cType,";
                    sql += " SUM(qty1) AS qty1,serialCode, SUM(qty2) AS qty2,'' AS qtyOut,";
                    sql += "'' AS iColorName,'' AS iSizeName,'' AS iLocationName";
                    sql += " FROM (";
                    sql += " SELECT Operation.OpDate AS MoveDate,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += "iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM Operation,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol On mids.colorID = iCol.mID";
                    sql += " LEFT OUTER JOIN mats AS iSize On mids.sizeID = iSize.mID";
                    sql += " LEFT OUTER JOIN mats AS il On mids.ilocationID = il.mID";
                    sql += " WHERE Operation.OpCode = mids.OpCode AND Operation.BranchProp = " + vBranchId + "";
                    sql += " AND mid.opcode = mids.opCode AND mids.mid = mats.mid ";
                    sql += " AND (mids.ctype = '-1' Or mids.ctype = '2' Or mids.ctype = '3')  AND mid.qty3=0 ";
                    sql += " AND mids.mid=" + mid + " AND mids.wid=" + wid + " AND Operation.OpDate < @fDate ";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r5";
                    sql += " GROUP BY MoveDate,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " HAVING SUM(qty2) <=0";

                    sql += " ORDER BY MoveDate";



                }
                else
                {
                    // Any other tps value reads receiptData joined to receipt through receiptType.
                    // The document name comes from receipt.receiptName and the date from
                    // receiptDate. There is no BranchProp condition, so vBranchId plays no part in
                    // this variant.
                    sql = "sp_set_lang 1;SET MIDEAST OFF;";
                    sql += " SELECT MoveDate,ReceiptName AS VocherType,Code,ANa,cType, SUM(qty1) AS qty1,SerialCode, SUM(qty2) AS qty2,";
                    sql += " CAST(qty1 AS char(20)) + ' X ' + CAST(qty2 AS char(20)) AS qtyOut,";
                    sql += "iColorName,iSizeName,iLocationName";
                    sql += " FROM (";
                    sql += " SELECT receiptData.receiptDate AS MoveDate,receiptName,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += " iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM receiptData,receipt,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    // receiptNumber takes the place of Operation.OpCode, linking each receipt to
                    // its mid and mids lines.
                    sql += " WHERE receiptData.receiptNumber=mids.OpCode";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    // Instead of mids.cType, the receipt's
                    // receiptType_TransactionTypes_LookupsItems_Id must be -1, 2 or 3.
                    sql += " AND receipt.receiptid=receiptData.receiptType  AND (receiptType_TransactionTypes_LookupsItems_Id='-1' OR receiptType_TransactionTypes_LookupsItems_Id='2' OR receiptType_TransactionTypes_LookupsItems_Id='3') ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    sql += " AND receiptData.receiptDate Between @fDate AND @tDate ";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r";
                    // The grouping uses receiptName, which the outer SELECT exposes as VocherType.
                    sql += " GROUP BY MoveDate,receiptName,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " UNION ";
                    sql += " SELECT MoveDate,'رصيد سابق' AS VocherType,1 AS Code,'رصيد سابق' AS ANa,'0' AS cType,";
                    sql += " SUM(qty1) AS qty1,serialCode, SUM(qty2) AS qty2,'' AS qtyOut,";
                    sql += "''  AS iColorName,'' AS iSizeName,'' AS iLocationName";
                    sql += " FROM (";
                    sql += " SELECT receiptData.receiptDate AS MoveDate,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += "iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM receiptData,receipt,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    sql += " WHERE receiptData.receiptNumber=mids.OpCode";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    sql += " AND receipt.receiptid=receiptData.receiptType  AND (receiptType_TransactionTypes_LookupsItems_Id='-1' OR receiptType_TransactionTypes_LookupsItems_Id='2' OR receiptType_TransactionTypes_LookupsItems_Id='3') ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    sql += " AND receiptData.receiptDate < @fDate ";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r2";
                    sql += " GROUP BY MoveDate,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " HAVING SUM(qty2) >0";
                    sql += " UNION";
                    sql += " SELECT MoveDate,ReceiptName AS VocherType,Code,ANa,cType, SUM(qty1) AS qty1,serialCode, SUM(qty2) AS qty2,";
                    sql += " CAST(qty1 AS char(20)) + ' X ' + CAST(qty2 AS char(20)) AS qtyOut,";
                    sql += "iColorName,iSizeName,iLocationName";
                    sql += " FROM (";
                    sql += " SELECT receiptData.receiptDate AS MoveDate,receipt.receiptName,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += " iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM receiptData,receipt,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    sql += " WHERE receiptData.receiptNumber=mids.OpCode";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    sql += " AND receipt.receiptid=receiptData.receiptType  AND (receiptType_TransactionTypes_LookupsItems_Id='-1' OR receiptType_TransactionTypes_LookupsItems_Id='2' OR receiptType_TransactionTypes_LookupsItems_Id='3') ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    sql += " AND receiptData.receiptDate BETWEEN @fDate AND @tDate";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r3";
                    sql += " GROUP BY MoveDate,receiptName,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " UNION";

                    // A UNION takes its column names from its first SELECT, so the aliases written
                    // in this part do not change the names the reader uses below.
                    sql += " SELECT receiptDate AS MoevDate,Receipt.ReceiptName AS VocherType,mid.code,mats.ana,mids.ctype,";
                    sql += "cast(0 AS float)AS qty1,mids.serialCode,";
                    sql += "cast(mids.qty*mid.qty1 AS float)AS qty2,";
                    sql += " CAST(0 AS CHAR(20))+' X '+CAST(0 AS CHAR(20)) AS qtyOut,";
                    sql += " icol.ana as iColorName,iSize.ana as iSizeName,il.ana as iLocationName";
                    sql += " FROM receiptData,receipt,mid,mats,mids";
                    sql += " left outer join mats as iCol on mids.colorID = iCol.mID";
                    sql += " left outer join mats as iSize on mids.sizeID = iSize.mID";
                    sql += " left outer join mats as il on mids.ilocationID = il.mID";
                    sql += " WHERE receiptData.receiptNumber=mids.OpCode";
                    sql += " AND mid.opcode=mids.OpCode AND mids.mid=mats.mid";
                    sql += " AND receipt.receiptid=receiptData.receiptType  AND (receiptType_TransactionTypes_LookupsItems_Id='-1' OR receiptType_TransactionTypes_LookupsItems_Id='2' OR receiptType_TransactionTypes_LookupsItems_Id='3') ";

                    sql += " AND mids.mid=" + mid + " AND mids.wId=" + wid + " AND receiptData.receiptDate between @fDate and @tDate";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";

                    sql += " group by receipt.receiptName,mid.code,mats.ana,mids.ctype,";
                    sql += " icol.ana, isize.ana,il.ana,receiptdate,mids.serialCode";
                    sql += " HAVING(SUM(mids.qty * mid.qty1) <= 0) ";

                    sql += " UNION ";
                    sql += " SELECT MoveDate,'رصيد سابق' AS VocherType,1 AS Code,'رصيد سابق' AS ANa,'0' AS cType,";

                    sql += " SUM(qty1) AS qty1,serialCode, SUM(qty2) AS qty2,'' AS qtyOut,";
                    sql += "'' AS iColorName,'' AS iSizeName,'' AS iLocationName";
                    sql += " FROM (";
                    sql += " SELECT receiptData.receiptDate AS MoveDate,mid.Code,mats.ANa,mids.cType,";
                    sql += " mids.qty1,mids.serialCode,";
                    sql += " mids.Qty*mid.qty1 AS qty2,";
                    sql += "iCol.ANa AS iColorName,iSize.ANa AS iSizeName,il.ANa AS iLocationName";
                    sql += " FROM receiptData,receipt,mid,mats,mids";
                    sql += " LEFT OUTER JOIN mats AS iCol ON mids.colorid=iCol.Mid";
                    sql += " LEFT OUTER JOIN mats AS iSize ON mids.sizeid=iSize.Mid";
                    sql += " LEFT OUTER JOIN mats AS il ON mids.iLocationid=il.Mid ";
                    sql += " WHERE receiptData.receiptNumber=mids.OpCode";
                    sql += " AND mid.opcode=mids.opCode AND mids.mid=mats.mid";
                    sql += " AND receipt.receiptid=receiptData.receiptType  AND (receiptType_TransactionTypes_LookupsItems_Id='-1' OR receiptType_TransactionTypes_LookupsItems_Id='2' OR receiptType_TransactionTypes_LookupsItems_Id='3') ";
                    sql += " AND mids.MId=" + mid + " AND mids.WId=" + wid + "";
                    // As in the Operation variants, the earlier-date parts use a strict less-than
                    // on the receipt date, so they never overlap the in-range parts.
                    sql += " AND receiptData.receiptDate < @fDate ";
                    if (serial.Length > 0)
                        sql += " AND mids.SerialCode like @serial ";
                    sql += " ) AS r5";
                    sql += " GROUP BY MoveDate,Code,ANa,cType,SerialCode,qty1,qty2,iColorName,iSizeName,iLocationName";
                    sql += " HAVING SUM(qty2) <=0";

                    // Sorts the whole union by MoveDate, as in the other variants.
                    sql += " ORDER BY MoveDate";

                }

                // This connection is opened with the stored server settings
                // (clsDbase.GetConnectionString), not with the values read at the top of this
                // method.
                using (var connection = new SqlConnection(clsDbase.GetConnectionString()))
                {
                    // The SQL text is complete before the connection opens; only the three
                    // parameters below are bound to it.
                    connection.Open();
                    SqlCommand cmd = new SqlCommand(sql, connection);
                    // A null fDate or tDate is sent as an empty string. AddWithValue sends both as
                    // text, not as dates, so the server must be able to convert the format for the
                    // date comparisons.
                    cmd.Parameters.AddWithValue("@fDate", fDate ?? "");
                    cmd.Parameters.AddWithValue("@tDate", tDate ?? "");
                    // The pattern wraps serial in % wildcards, so it matches anywhere in
                    // SerialCode; "A7" becomes "%A7%" and matches "XA71". The parameter is bound
                    // in every case but only takes effect when the filter was appended. Any % or _
                    // inside serial keeps its LIKE meaning.
                    cmd.Parameters.AddWithValue("@serial", "%" + serial + "%");
                    SqlDataReader rsData = cmd.ExecuteReader();

                    var retCol = await GetLookupItemsAsync(1);

                    var retSz = await GetLookupItemsAsync(2);

                    var retLoc = await GetLookupItemsAsync(4);

                    //رقم الحركة اضافة لون او صنف
                    lanreTor.Models.visMatMovesSerialReport2 RecD = new lanreTor.Models.visMatMovesSerialReport2();
                    RecD.BranchProfile = vBranchName;
                    RecD.Id = mid;
                    RecD.MatName = ListMats;
                    RecD.BDate = fDate;
                    RecD.EDate = tDate;
                    RecD.WareHouse = ListWareHouse;
                    RecD.Doc = 1;

                    // Each row read becomes one report line. ColorName, sizeName and StockName are
                    // taken from the name columns of each row.
                    while (rsData.Read())
                    {
                        lanreTor.Models.visMatMovesSerialReport2 RecH = new lanreTor.Models.visMatMovesSerialReport2();
                        RecH.DTy = 1;
                        // Code is the document code for normal rows and the constant 1 for
                        // earlier-date rows, so Id 1 alone does not mark an earlier-date row; the
                        // VocherType label does.
                        RecH.Id = System.Convert.ToInt32(rsData["Code"]);
                        RecH.ANa = clsDbase.ToString(rsData["VocherType"]);
                        // Convert.ToDateTime and Convert.ToInt32 throw on a NULL. Such a throw
                        // ends the loop, and the catch returns the lines read so far.
                        RecH.Dte = System.Convert.ToDateTime(rsData["MoveDate"]);
                        // qty1 and qty2 hold the group sums from the query, not per-line values.
                        RecH.Qty1 = System.Convert.ToDouble(rsData["qty1"]);
                        RecH.Qty2 = System.Convert.ToDouble(rsData["qty2"]);
                        RecH.Qty3 = 0;
                        RecH.Qty2 = clsDbase.ToInt32(rsData["qty2"]);
                        RecH.QtyOut = clsDbase.ToDouble(rsData["qtyOut"]);
                        // cType is converted to an int; earlier-date rows carry the '0' set in the
                        // query.
                        RecH.cType = clsDbase.ToInt32(rsData["cType"]);
                        RecH.PID = "";
                        RecH.ColorName = clsDbase.ToString(rsData["iColorName"]);
                        RecH.sizeName = clsDbase.ToString(rsData["iSizeName"]);
                        RecH.StockName = clsDbase.ToString(rsData["iLocationName"]);
                        // TNo carries the serial code, and because every part groups on it, lines
                        // for different serials of the same move stay separate.
                        RecH.TNo = clsDbase.ToString(rsData["SerialCode"]);
                        ListData.Add(RecH);
                    }
                }

                // The lines come back in the query's MoveDate order.
                return await Task.FromResult(ListData);
            }
            catch (Exception e)
            {
                // Any failure while building, running or reading the query returns the lines
                // collected so far, possibly none.
                return await Task.FromResult(ListData);
            }
        }
        #endregion
    }
}

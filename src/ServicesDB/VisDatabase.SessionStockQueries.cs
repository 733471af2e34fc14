/*
 * Runs SQL Server queries for point-of-sale data: an item's stock balance in a warehouse,
 * replacing a used session with a new one, an invoice's print count, a pick list of sale invoices
 * and an invoice line quantity. Each method reads the server, database, login and
 * integrated-security flag from Preferences, lets clsDbase.GetConnectionData adjust the server and
 * login by reference, and builds its own connection string with GetTimeOut. Each method opens a
 * connection only for its own work. The work runs synchronously and the result is wrapped with
 * Task.FromResult. Three methods show failures in an alert and return their default,
 * GetCountInvoicePrintAsync returns 0 silently, and CreateNewSessionAsync rolls back and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Returns the net quantity of item Mid in warehouse Wid from tblMatMoves: the sum of Quant
        /// + Ch over the first IType list minus the same sum over the second list. Only rows with
        /// DRNoteID 0, IIgnore 0 and MKind other than 11 count. For example, a row of IType 20 with
        /// Quant 10 and Ch 0 and a row of IType 21 with Quant 3 and Ch 1 give 10 - 4 = 6. When no
        /// rows match, the result is 0.
        /// </summary>
        public async Task<double> GetItemStockBalanceAsync(int Mid, int Wid)
        {
            double curQty = 0;

            string password = "";

            String servername = "";
            String DBname = "";
            String SqlName = "";
            String SqlPassword = "";

            servername = Preferences.Get("visServerName", "");
            DBname = Preferences.Get("visServerDataName", "");
            SqlName = Preferences.Get("visSqlName", "");
            SqlPassword = Preferences.Get("visSqlPassword", "");

            // Only the exact string "1" turns on integrated security; any other stored value,
            // including the default "0", leaves it off.
            bool IntSec = Preferences.Get("visIntSecurity", "0") == "1";

            if (IntSec == true)
            {
                // The leading semicolon lets this be appended straight after the timeout setting
                // at the end of the connection string.
                password = ";Integrated Security=True";
            }
            try
            {
                // Passed by ref so the helper can replace the server, login and password read from
                // preferences before they go into the connection string.
                clsDbase.GetConnectionData(ref servername, ref SqlName, ref SqlPassword);

                string connectionString ="Data Source=" + servername + ";Initial Catalog = " + DBname + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut().ToString() + password;
                

                using (SqlConnection reportsConnection = new SqlConnection(connectionString))
                {
                    reportsConnection.Open();

                    // Filtering on both MID and WID and grouping by them gives at most one row;
                    // rows outside both IType lists, or failing the filters, add 0 to each side.
                    String spSQL = @"SELECT m.MID, m.WID,
                            SUM(CASE WHEN IType IN(20,23,32,38,40,42,121) AND m.DRNoteID=0 AND(m.IIgnore=0) AND(m.MKind<>11) THEN m.Quant + m.Ch ELSE 0 END)-
                            SUM(CASE WHEN IType IN(21,22,33,39,41,43,122) AND m.DRNoteID=0 AND(m.IIgnore=0) AND(m.MKind<>11) THEN m.Quant + m.Ch ELSE 0 END) as Qty
                            FROM tblMatMoves m
                            WHERE m.Mid=" + Mid.ToString() + " AND m.Wid=" + Wid.ToString() + @"
                            GROUP By m.MID, m.WID";

                    using (SqlCommand command0 = new SqlCommand(spSQL, reportsConnection))
                    {
                        using (var reader0 = command0.ExecuteReader())
                        {
                            if (reader0.Read())
                            {
                                // Qty is read as a double so fractional stock is kept; a NULL sum
                                // counts as 0.
                                curQty = reader0["Qty"] is DBNull ? 0 : Convert.ToDouble(reader0["Qty"]);

                            }
                        }
                    }
                }

                // The query already ran synchronously, so awaiting a completed task just hands
                // back the value.
                return await Task.FromResult(curQty);
            }
            catch (Exception Err)
            {

                // Fixed substrings of the message are swapped for the labels Server 3, User and
                // Pass before display; the caller still gets the value held so far, normally 0.
                string errMessage = Err.Message.Replace("203.0.113.10,1803", "Server 3").Replace("db_user", "User").Replace("<sql-password>", "Pass");

                // The alert is shown on the current main page and awaited before the method
                // returns.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", errMessage, "Ok");

                return await Task.FromResult(curQty);
            }
        }


        /// <summary>
        /// Closes session sid and opens a new one for propId and uid, but only if sid already has
        /// rows in tblSaleInvoice, tblTakePayment, tblOrders or tblDelegateVisits; an unused
        /// session is left as it is and nothing is written. The count, the update and the insert
        /// share one transaction, so the old session is not closed without the new one being added.
        /// </summary>
        public async Task CreateNewSessionAsync(int sid, int propId, int uid)
        {
            string password = "";

            String servername = "";
            String DBname = "";
            String SqlName = "";
            String SqlPassword = "";

            servername = Preferences.Get("visServerName", "");
            DBname = Preferences.Get("visServerDataName", "");
            SqlName = Preferences.Get("visSqlName", "");
            SqlPassword = Preferences.Get("visSqlPassword", "");

            bool IntSec = Preferences.Get("visIntSecurity", "0") == "1";

            if (IntSec == true)
            {
                password = ";Integrated Security=True";
            }

            clsModule.DB_SQLConn.CreateCommand();

            int i = 0;

            try
            {
                clsDbase.GetConnectionData(ref servername, ref SqlName, ref SqlPassword);

                string connectionString = "Data Source=" + servername + ";Initial Catalog = " + DBname + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut().ToString() + password;

                using (SqlConnection reportsConnection = new SqlConnection(connectionString))
                {
                    reportsConnection.Open();


                    // Start a transaction
                    SqlTransaction transaction1 = reportsConnection.BeginTransaction();
                    

                    try
                    {
                        // Adds the four per-table counts into a single value; sid fills all four
                        // placeholders.
                        using (SqlCommand command0 = new SqlCommand(String.Format(@"SELECT 
                            (SELECT COUNT(*) FROM tblSaleInvoice WHERE SessionID={0}) +
                            (SELECT COUNT(*) FROM tblTakePayment WHERE SessionID={1}) +
                            (SELECT COUNT(*) FROM tblOrders WHERE SessionID={2}) +
	                        (SELECT COUNT(*) FROM tblDelegateVisits WHERE SessionID={3}) AS visCount; ", sid, sid, sid, sid), reportsConnection, transaction1))
                        {
                            using (var reader0 = command0.ExecuteReader())
                            {
                                if (reader0.Read())
                                {
                                    i = reader0.GetInt32(reader0.GetOrdinal("visCount"));

                                }
                            }
                        }

                        // Example: one invoice and two payments give 3, so the session is
                        // replaced; a count of 0 goes straight to the commit.
                        if (i > 0)
                        {
                            // Marks the old session closed and finished before the new open row is
                            // inserted.
                            using (SqlCommand command1 = new SqlCommand(String.Format(@"UPDATE tblPOSsession SET IsOpen=0 , IsFinished=1 WHERE SID ={0}", sid), reportsConnection, transaction1))
                            {
                                command1.ExecuteNonQuery();
                            }

                            // Day, month and year are joined without zero padding, followed by the
                            // short time, propId and uid separated by " | ".
                            String spANa = "Open: " + System.DateTime.Now.Day + "-" + System.DateTime.Now.Month + "-" + System.DateTime.Now.Year + " :" + System.DateTime.Now.ToShortTimeString() + " | " + propId + " | " + uid;

                            // Values go in as parameters, and Note is stored as NULL.
                            using (SqlCommand SqlCommand0 = new SqlCommand("INSERT INTO tblPOSsession([ANa],[IsOpen],[PropID],[Note],[sDate],[Uid]) VALUES(@ANa,@IsOpen,@PropID,@Note,@sDate,@Uid)", reportsConnection, transaction1))
                            {
                                SqlCommand0.Parameters.AddWithValue("@ANa", spANa);
                                SqlCommand0.Parameters.AddWithValue("@IsOpen", 1);
                                SqlCommand0.Parameters.AddWithValue("@PropID", propId);
                                // sDate is sent as a date value holding today's date.
                                SqlCommand0.Parameters.AddWithValue("@sDate", System.DateTime.Now.Date);
                                SqlCommand0.Parameters.AddWithValue("@Note", DBNull.Value);
                                SqlCommand0.Parameters.AddWithValue("@Uid", uid);

                                SqlCommand0.ExecuteNonQuery();
                            }


                        }



                        // Reached with or without the replacement, so a count of 0 commits a
                        // transaction that changed nothing.
                        transaction1.Commit();
                    }
                    catch (Exception Err)
                    {
                        // Errors inside the transaction are rolled back and then passed on to the
                        // caller.
                        transaction1.Rollback();

                        String ss = Err.Message;
                        throw;
                    }
                }
            }

            catch (SqlException Err)
            {


                // Only SqlException is caught here, and it is rethrown unchanged; other exceptions
                // pass straight out of the method.
                String ss = Err.Message;
                throw;

            }



        }


        /// <summary>
        /// Returns the PrintCnt of the record whose Guid is iGuid. Types 7 and 8 look in
        /// tblTakePayment filtered by PType, and any other type looks in tblSaleInvoice filtered by
        /// IType. The result is 0 when the connection is not open, when no row matches, or when
        /// anything throws.
        /// </summary>
        public async Task<int> GetCountInvoicePrintAsync(string iGuid, int getIType)
        {

            string password = "";

            String servername = "";
            String DBname = "";
            String SqlName = "";
            String SqlPassword = "";

            servername = Preferences.Get("visServerName", "");
            DBname = Preferences.Get("visServerDataName", "");
            SqlName = Preferences.Get("visSqlName", "");
            SqlPassword = Preferences.Get("visSqlPassword", "");

            bool IntSec = Preferences.Get("visIntSecurity", "0") == "1";

            if (IntSec == true)
            {
                password = ";Integrated Security=True";
            }

            string TableName;
            string spSQL;

            int result = 0;

            try
            {
                clsDbase.GetConnectionData(ref servername, ref SqlName, ref SqlPassword);

                String connectionString = "Data Source=" + servername + ";Initial Catalog = " + DBname + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut().ToString() + password;


                // Connects through the shared clsModule.DB_SQLConn, whose open state gates the
                // query; the data itself is fetched by GetData using the same connection string.
                clsDbase.Db_Connect(connectionString);

                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    TableName = (getIType == 7 || getIType == 8) ? "tblTakePayment" : "tblSaleInvoice";

                    // Quotes in iGuid are doubled and null becomes an empty string, so a'b is sent
                    // as 'a''b'. Placeholder 3 picks the column name and 2 the type value, so type
                    // 7 ends in AND PType =7 against tblTakePayment.
                    spSQL = String.Format(@"SELECT PrintCnt FROM {0} WHERE Guid ='{1}' AND {3} ={2}", TableName, (iGuid ?? "").Replace("'", "''"), getIType, (getIType == 7 || getIType == 8) ? "PType" : "IType");

                    DataTable dt;

                    dt = clsDbase.GetData(connectionString, spSQL);
                    if (dt != null && dt.Rows.Count >= 1)
                    {
                        // Only the first row is read if several match.
                        result = clsDbase.ToInt32(dt.Rows[0]["PrintCnt"]);

                    }
                }

                return await Task.FromResult(result);
            }
            catch (Exception)
            {
                return 0;
            }


        }
        /// <summary>
        /// Builds a pick list of sale invoices with IType 22, highest number first, led by a
        /// placeholder entry with Id 0. did and propId add filters only when greater than 0. A date
        /// accepted by IsDate limits results to invoices from the start of that day onward.
        /// </summary>
        public async Task<List<VisLookup>> LoadSaleInvoicesDataAsync(int did, int propId, DateTime fDate)
        {
            string password = "";

            String servername = "";
            String DBname = "";
            String SqlName = "";
            String SqlPassword = "";

            List<VisLookup> _List = new List<VisLookup>();

            servername = Preferences.Get("visServerName", "");
            DBname = Preferences.Get("visServerDataName", "");
            SqlName = Preferences.Get("visSqlName", "");
            SqlPassword = Preferences.Get("visSqlPassword", "");

            try
            {
                int LastUBranch = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
            }
            catch
            {

            }
            bool IntSec = Preferences.Get("visIntSecurity", "0") == "1";

            if (IntSec == true)
            {
                password = ";Integrated Security=True";
            }

            try
            {
                clsDbase.GetConnectionData(ref servername, ref SqlName, ref SqlPassword);

                string connectionString = "Data Source=" + servername + ";Initial Catalog = " + DBname + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut().ToString() + password;
                

                using (SqlConnection reportsConnection = new SqlConnection(connectionString))
                {
                    reportsConnection.Open();


                    // Conditions are appended without spaces and rely on the parentheses; did 5
                    // and propId 0 give WHERE(IType =22)AND(DelegateID = 5).
                    string spWhere = "WHERE(IType =22)";

                    if (did > 0)
                    {
                        spWhere = spWhere + string.Format("AND(DelegateID = {0})", did);

                    }

                    if (propId > 0)
                    {
                        spWhere = spWhere + string.Format("AND(PropID = {0})", propId);

                    }

                    // The date text comes from ToShortDateString and is parsed by CONVERT with
                    // this style number, so the style has to match the device's short date format.
                    int DatetimePattern = clsDbase.GetDatetimePattern();
                    if (clsDbase.IsDate(fDate))
                    {
                        spWhere = spWhere + "AND(IDate >= CONVERT(DATETIME, '" + fDate.ToShortDateString() + " 00:00:00', " + DatetimePattern + "))";

                    }

                    var command = new SqlCommand(@"SELECT IID, INum, IDate  
                             FROM tblSaleInvoice 
                             " + spWhere + @" 
                             ORDER BY INum DESC, IID DESC
                             ", reportsConnection);


                    var reader = command.ExecuteReader();
                    // The placeholder is added only after the query starts, so an error during
                    // Open or ExecuteReader leaves the returned list empty.
                    VisLookup _item = new VisLookup();
                    _item.Id = 0;
                    // The text depends on clsModule.Sty_Ar: Arabic when true, English otherwise.
                    _item.Text = clsModule.Sty_Ar == true ? "بدون تحديد" : "Not defined";
                    _List.Add(_item);


                    while (reader.Read())
                    {
                        VisLookup _item0 = new VisLookup();
                        _item0.Id = clsDbase.ToInt32(reader["IID"]);
                        // Each entry reads as INum :: short date, with IID as its Id.
                        _item0.Text = clsDbase.ToString(reader["INum"]) + " :: " + Convert.ToDateTime(reader["IDate"]).ToShortDateString();
                        _List.Add(_item0);
                    }


                }

                return await Task.FromResult(_List);
            }
            catch (Exception Err)
            {

                // On failure the list built so far is returned; it may be empty, hold only the
                // placeholder, or be partly filled.
                string errMessage = Err.Message.Replace("203.0.113.10,1803", "Server 3").Replace("db_user", "User").Replace("<sql-password>", "Pass");

                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", errMessage, "Ok");

                return await Task.FromResult(_List);
            }


        }

        /// <summary>
        /// Returns the net quantity of item mid on invoice iid as the sum of Quant - Quant_Ret over
        /// tblMatMoves; for example, rows with 5 and 1 and with 3 and 0 give 7. Both branches on tp
        /// build the same query, so tp does not change the result.
        /// </summary>
        public async Task<double> GetInvQtyDateAsync(int iid, int mid, int tp)
        {
            string password = "";

            String servername = "";
            String DBname = "";
            String SqlName = "";
            String SqlPassword = "";

            servername = Preferences.Get("visServerName", "");
            DBname = Preferences.Get("visServerDataName", "");
            SqlName = Preferences.Get("visSqlName", "");
            SqlPassword = Preferences.Get("visSqlPassword", "");


            bool IntSec = Preferences.Get("visIntSecurity", "0") == "1";

            if (IntSec == true)
            {
                password = ";Integrated Security=True";
            }

            double _ret_qty = 0;

            try
            {
                clsDbase.GetConnectionData(ref servername, ref SqlName, ref SqlPassword);

                string connectionString ="Data Source=" + servername + ";Initial Catalog = " + DBname + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut().ToString() + password;
                

                using (SqlConnection reportsConnection = new SqlConnection(connectionString))
                {
                    reportsConnection.Open();

                    string spSQL;

                    if (tp == 23)
                    {
                        spSQL = @"select sum(Quant - Quant_Ret) as Qty from tblMatMoves Where iid=" + iid + " AND Mid=" + mid + "";
                    }
                    else
                    {
                        spSQL = @"select sum(Quant - Quant_Ret) as Qty from tblMatMoves Where iid=" + iid + " AND Mid=" + mid + "";
                    }
                    using (var command = new SqlCommand(spSQL, reportsConnection))
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            // A SUM over no matching rows still returns one row, holding NULL.
                            if (reader.Read())
                            {
                                // SUM over no rows yields NULL, which is read as 0, and fractional
                                // quantities are kept.
                                _ret_qty = reader["Qty"] is DBNull ? 0 : Convert.ToDouble(reader["Qty"]);
                            }
                        }
                    }

                }

                return await Task.FromResult(_ret_qty);
            }
            catch (Exception Err)
            {

                // As in GetItemStockBalanceAsync, the message is masked and shown, and the caller
                // gets 0 unless a value was already read.
                string errMessage = Err.Message.Replace("203.0.113.10,1803", "Server 3").Replace("db_user", "User").Replace("<sql-password>", "Pass");

                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", errMessage, "Ok");

                return await Task.FromResult(_ret_qty);
            }


        }


    }
}

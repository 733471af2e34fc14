/*
 * Reads property entries and saves orders in a SQL Server database whose connection settings come
 * from device preferences. Each method builds its own connection string from the same preference
 * keys plus a timeout from GetTimeOut, and all but AddOrderAsync first pass the server, user and
 * password through clsDbase.GetConnectionData. The property readers return a list of
 * VisEntPropertyInfo, either from a direct SqlDataReader or through the shared clsDbase and
 * clsModule connection helpers. AddOrderAsync inserts the order header by stored procedure in a
 * transaction, then turns App.CartList into order lines, sends a mail through SendMailAsync and
 * empties the cart. Errors are shown to the user in an alert and reported back as an empty list or
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;

using Acr.UserDialogs;


using Xamarin.Essentials;
using Xamarin.Forms;

using lanreTor.Controls;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Loads tblPropEntry rows as VisEntPropertyInfo over a connection that is opened and
        /// disposed inside this call. A tp of 0 reads every row; any other value filters on Tp, so
        /// tp=3 gives "... Where Tp=3". The database work runs synchronously and the list is
        /// wrapped with Task.FromResult, so a failed query gives callers an empty list rather than
        /// null.
        /// </summary>
        public async Task<System.Collections.Generic.List<VisEntPropertyInfo>> GetEntPropListAsync(int tp)
        {
            string l_server = "";
            string l_database = "";
            string l_user = "";
            string l_pass = "";
            string l_sql = "";
            string l_intSecur = "";
            // Created before the try so the success path and the error path return the same
            // instance, which may be partly filled if reading failed midway.
            List<VisEntPropertyInfo> vist = new List<VisEntPropertyInfo>();

            l_server = Preferences.Get("visServerName", "");
            l_database = Preferences.Get("visServerDataName", "");
            l_user = Preferences.Get("visSqlName", "");
            l_pass = Preferences.Get("visSqlPassword", "");
            // A stored value of "1" appends Integrated Security=True to the end of the connection
            // string, and SqlClient then signs in with Windows credentials instead of the User Id
            // and Password parts. Any other value leaves SQL login in effect.
            l_intSecur = (Preferences.Get("visIntSecurity", "0") == "1") ? ";Integrated Security=True" : "";// Integrated Security=True
            try
            {
                // May rewrite server, user and password in place, so it has to run before these
                // values are joined into the connection string.
                clsDbase.GetConnectionData(ref l_server, ref l_user, ref l_pass);
                String str_Connect = "Data Source=" + l_server + ";Initial Catalog = " + l_database + ";User Id =" + l_user + ";Password =" + l_pass + ";Connection Timeout=" + this.GetTimeOut() + l_intSecur;
                // The using declarations dispose the connection, command and reader when control
                // leaves the try block, including through the return.
                using var connection = new SqlConnection(str_Connect);
                connection.Open();
                if (tp == 0) l_sql = "Select prid, ZPRID, Ana, Ena, Tp from tblPropEntry";
                else l_sql = "Select prid, ZPRID, Ana, Ena, Tp from tblPropEntry Where Tp=" + tp;

                using var command = new SqlCommand(l_sql, connection);
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    VisEntPropertyInfo item = new VisEntPropertyInfo();
                    // These column names differ in case from the SELECT list; the reader's name
                    // lookup falls back to a case-insensitive match, so "PRID" finds prid.
                    item.GetId = clsDbase.ToInt32(reader["PRID"]);
                    item.GetZprid = clsDbase.ToInt32(reader["zprid"]);
                    item.GetAna = clsDbase.ToString(reader["ANa"]);
                    item.GetEna = clsDbase.ToString(reader["Ena"]);
                    item.GetTp = clsDbase.ToInt32(reader["Tp"]);
                    vist.Add(item);
                }
                return await Task.FromResult(vist);
            }
            catch (Exception ex)
            {
                // Fixed substrings of the exception message are swapped for neutral words before
                // the text reaches the alert, so the displayed error does not repeat those
                // connection details.
                string vis = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", vis, "Ok");
            }
            return await Task.FromResult(vist);
        }

        /// <summary>
        /// Runs the same query and mapping as GetEntPropListAsync, but through clsDbase: Db_Connect
        /// prepares clsModule.DB_SQLConn and GetData fills a DataTable from the connection string
        /// and SQL. If that shared connection is not Open, the method returns an empty list without
        /// any alert; a null table shows an alert and also returns an empty list.
        /// </summary>
        public async Task<System.Collections.Generic.List<VisEntPropertyInfo>> GetEntPropListAsync2(int tp)
        {
            string l_server = "";
            string l_database = "";
            string l_user = "";
            string l_pass = "";
            string l_sql = "";
            string l_intSecur = "";
            List<VisEntPropertyInfo> vist = new List<VisEntPropertyInfo>();

            l_server = Preferences.Get("visServerName", "");
            l_database = Preferences.Get("visServerDataName", "");
            l_user = Preferences.Get("visSqlName", "");
            l_pass = Preferences.Get("visSqlPassword", "");
            l_intSecur = (Preferences.Get("visIntSecurity", "0") == "1") ? ";Integrated Security=True" : "";// Integrated Security=True
            try
            {
                clsDbase.GetConnectionData(ref l_server, ref l_user, ref l_pass);
                String str_Connect = "Data Source=" + l_server + ";Initial Catalog = " + l_database + ";User Id =" + l_user + ";Password =" + l_pass + ";Connection Timeout=" + this.GetTimeOut() + l_intSecur;
                clsDbase.Db_Connect(str_Connect);
                // Checks the shared static connection left by Db_Connect, not a local one.
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    if (tp == 0) l_sql = "Select prid, ZPRID, Ana, Ena, Tp from tblPropEntry";
                    else l_sql = "Select prid, ZPRID, Ana, Ena, Tp from tblPropEntry Where Tp=" + tp;
                    DataTable tbl_Prod = clsDbase.GetData(str_Connect, l_sql);
                    if (tbl_Prod != null)
                    {
                        foreach (DataRow drSRow in tbl_Prod.Rows)
                        {
                            VisEntPropertyInfo item = new VisEntPropertyInfo();
                            // DataRow lookups by column name are case-insensitive by default, so
                            // "PRID" and "zprid" match the selected columns.
                            item.GetId = clsDbase.ToInt32(drSRow["PRID"]);
                            item.GetZprid = clsDbase.ToInt32(drSRow["zprid"]);
                            item.GetAna = clsDbase.ToString(drSRow["ANa"]);
                            item.GetEna = clsDbase.ToString(drSRow["Ena"]);
                            item.GetTp = clsDbase.ToInt32(drSRow["Tp"]);
                            vist.Add(item);
                        }
                    }
                    else
                        await Application.Current.MainPage.DisplayAlert("Error", "Load property list!", "Ok");
                }
                return vist;
            }
            catch (Exception ex)
            {
                string vis = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", vis, "Ok");
            }
            return vist;
        }

        /// <summary>
        /// Saves an order in two phases. The header is inserted by tM_InsertOrderCard inside a
        /// transaction and committed; only then are cart lines added and the mail sent. Returns the
        /// new order Id, 0 when the cart is empty, or 0 after showing an alert on failure.
        /// </summary>
        async public Task<int> AddOrderAsync(VisOrdersInfo order)
        {
            try
            {
                string l_server = "";
                string l_database = "";
                string l_user = "";
                string l_pass = "";
                string l_intSecur = "";
                string l_path = "";
                string l_Company = "";
                string l_phone = "";
                string l_street = "";
                double l_lat;
                string l_city = "";
                double l_lng;
                int l_antalItems = 0;

                l_server = Preferences.Get("visServerName", "");
                l_database = Preferences.Get("visServerDataName", "");
                l_user = Preferences.Get("visSqlName", "");
                l_pass = Preferences.Get("visSqlPassword", "");
                l_intSecur = (Preferences.Get("visIntSecurity", "0") == "1") ? ";Integrated Security=True" : "";

                // Read from SecureStorage rather than Preferences, and handed on to the mail as
                // GPath.
                l_path = await SecureStorage.GetAsync("visHostName");
                l_Company = MainController.CustomerData.FirmaName;
                l_phone = MainController.CustomerData.Phone;
                l_street = MainController.CustomerData.Street;
                l_lat = MainController.CustomerData.Latitude;
                l_city = MainController.CustomerData.City;
                l_lng = MainController.CustomerData.Longitude;

                String str_Connect = "Data Source=" + l_server + ";Initial Catalog = " + l_database + ";User Id =" + l_user + ";Password =" + l_pass + ";Connection Timeout=" + this.GetTimeOut() + l_intSecur;

                using (var connection = new SqlConnection(str_Connect))
                {
                    await connection.OpenAsync();
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.Connection = connection;
                        // The transaction covers only the header insert; AddOrdItems is called
                        // after the commit.
                        SqlTransaction transaction = connection.BeginTransaction("MakeOrder");
                        // Records whether Commit ran, so the catch block rolls back only an
                        // uncommitted transaction. After the commit, a failure in the line, mail
                        // or cart steps leaves the header saved.
                        bool l_committed = false;
                        try
                        {
                            command.Transaction = transaction;
                            command.CommandText = "tM_InsertOrderCard";
                            command.CommandType = CommandType.StoredProcedure;

                            // @Id is sent as the string "0" on every insert.
                            command.Parameters.AddWithValue("@Id", "0");
                            command.Parameters.AddWithValue("@Datum", order.Datum);
                            command.Parameters.AddWithValue("@SalesPlanNum", order.SalesPlanNum);
                            command.Parameters.AddWithValue("@User_Name", order.User_Name);
                            command.Parameters.AddWithValue("@Kundnr", order.Kundnr);
                            command.Parameters.AddWithValue("@Doc_Date", order.Doc_Date);
                            command.Parameters.AddWithValue("@Del_Date", order.Del_Date);
                            command.Parameters.AddWithValue("@Merfor_Status", order.Merfor_Status);
                            command.Parameters.AddWithValue("@Externref", order.Externref);
                            command.Parameters.AddWithValue("@FakAnm", order.FakAnm);
                            command.Parameters.AddWithValue("@FakVilkor", order.FakVilkor);
                            command.Parameters.AddWithValue("@Freight", order.Freight);
                            command.Parameters.AddWithValue("@Notes", order.Notes);
                            command.Parameters.AddWithValue("@NotesKund", order.NotesKund);
                            command.Parameters.AddWithValue("@LevVilkor", order.LevVilkor);
                            // The first column of the procedure's result is read as the new order
                            // Id. DBNull gives 0, and a null result (no row) also gives 0 because
                            // Convert.ToInt32 maps null to 0.
                            object retval3 = await command.ExecuteScalarAsync();
                            if (retval3 == DBNull.Value) order.Id = 0;
                            else order.Id = Convert.ToInt32(retval3);
                            transaction.Commit();
                            l_committed = true;

                            int l_radnr = 0;
                            // l_radnr goes up once for each ItemOrderList entry, and the row passed
                            // to AddOrdItems reuses that number.
                            foreach (CartItem item in App.CartList)
                            {
                                // Each cart entry, including ones with zero quantity, becomes a
                                // line in ItemOrderList. For quantities 2, 0 and 5 the list gets
                                // Radnr 1, 2 and 3, AddOrdItems is called for Radnr 1 and 3, and
                                // l_antalItems ends at 3.
                                order.ItemOrderList.Add(
                                    new VisOrderItemInfo
                                    {
                                        KundOrdid = order.Id,
                                        Radnr = ++l_radnr,
                                        Bestalld = item.GetQuantity,
                                        Price = item.GetPris,
                                        Disc = 0,
                                        Zprid = item.GItemInfo.Zprid,
                                        Vat = 0,
                                        CurrencyCode = item.GCurCode,
                                        Rabatt = item.GRabatt,
                                        RabattProc = 0
                                    });
                                // Only positive quantities go through AddOrdItems, so the stored
                                // row numbers can skip values where zero-quantity items were left
                                // out.
                                if (item.GetQuantity > 0)
                                {
                                    this.AddOrdItems(new VisOrderItemInfo
                                    {
                                        KundOrdid = order.Id,
                                        Radnr = l_radnr,
                                        Bestalld = item.GetQuantity,
                                        Price = item.GetPris,
                                        Disc = 0,
                                        Zprid = item.GItemInfo.Zprid,
                                        Vat = 0,
                                        CurrencyCode = item.GCurCode,
                                        Rabatt = item.GRabatt,
                                        RabattProc = 0
                                    });
                                }
                            }
                            l_antalItems = l_radnr;
                            // An empty cart returns 0 here, after the header has already been
                            // committed, and skips the mail and the cart reset.
                            if (l_radnr == 0) return await Task.FromResult(l_radnr);

                            VisMailInfo l_mailInfo = new VisMailInfo();
                            l_mailInfo.GPath = l_path;
                            l_mailInfo.GServer = l_server;
                            l_mailInfo.GDatabase = l_database;
                            l_mailInfo.GUserName = l_user;
                            l_mailInfo.GPassword = l_pass;
                            l_mailInfo.GPhone = l_phone;
                            l_mailInfo.GStreet = l_street;
                            l_mailInfo.GLatitude = l_lat;
                            l_mailInfo.GCity = l_city;
                            l_mailInfo.GLongitude = l_lng;
                            l_mailInfo.GCompany = l_Company;
                            // Takes OrderComment before it is wrapped in HTML below, so the mail
                            // info keeps the raw text while the order passed to SendMailAsync
                            // carries the wrapped version.
                            l_mailInfo.GEmail = order.OrderComment;
                            l_mailInfo.GSubject = "";
                            l_mailInfo.GAutoMail = false;

                            order.OrderComment = "\r\r<br> <html> " + order.OrderComment + "</html>";
                            string l_antalIt = " " + Convert.ToString(l_antalItems);
                            // Appends to the existing Notes; with Id 42 and three lines this adds
                            // "KundOrderId:42 3". The @Notes parameter has already been sent to
                            // the database, so this text only reaches SendMailAsync.
                            order.Notes += "KundOrderId:" + Convert.ToString(order.Id) + l_antalIt;
                            order.NotesKund = "Mobile Order from " + order.FrdrInit;
                            var result = await SendMailAsync(l_mailInfo, order);
                            // The cart is replaced only after SendMailAsync completes. If that
                            // call throws, the catch shows an alert, the cart stays as it was and
                            // the method returns 0 even though the header is committed.
                            App.CartList = new List<lanreTor.Controls.CartItem>();
                            DependencyService.Get<IToastMessage>().LongAlert("Order Id=" + order.Id);
                            return await Task.FromResult(order.Id);
                        }
                        catch (Exception ex)
                        {
                            if (!l_committed) transaction.Rollback();
                            string vis = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass");
                            await Application.Current.MainPage.DisplayAlert("Error save", vis, "Ok");
                        }
                        return await Task.FromResult(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures that happen before the transaction exists, such as reading
                // preferences, secure storage or customer data, or opening the connection.
                string vis = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error teste", vis, "Ok");
            }
            return await Task.FromResult(0);
        }

        /// <summary>
        /// Inserts an order header through the shared clsDbase query object and static connection
        /// rather than a local one. It passes fewer parameters than AddOrderAsync, with no
        /// NotesKund or LevVilkor, then sets order.Id from the procedure result, commits and closes
        /// the shared connection. Every path returns 0, so the new Id is only available through
        /// order.Id. If the shared connection is not open, nothing is inserted and no alert is
        /// shown.
        /// </summary>
        async public Task<int> AddOrderAsync2(VisOrdersInfo order)
        {
            try
            {
                string l_server = "";
                string l_database = "";
                string l_user = "";
                string l_pass = "";
                string l_sql = "";
                string l_intSecur = "";

                l_server = Preferences.Get("visServerName", "");
                l_database = Preferences.Get("visServerDataName", "");
                l_user = Preferences.Get("visSqlName", "");
                l_pass = Preferences.Get("visSqlPassword", "");
                l_intSecur = (Preferences.Get("visIntSecurity", "0") == "1") ? ";Integrated Security=True" : "";

                clsDbase.GetConnectionData(ref l_server, ref l_user, ref l_pass);
                String str_Connect = "Data Source=" + l_server + ";Initial Catalog = " + l_database + ";User Id =" + l_user + ";Password =" + l_pass + ";Connection Timeout=" + this.GetTimeOut() + l_intSecur;
                clsDbase.Db_Connect(str_Connect);
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    l_sql = "tM_InsertOrderCard";
                    clsDbase.trans = clsModule.DB_SQLConn.BeginTransaction("MakeOrder");
                    clsDbase.query_obj.Transaction = clsModule.trans;
                    clsDbase.SetSelect(l_sql);
                    clsDbase.query_obj.CommandType = CommandType.StoredProcedure;
                    clsDbase.query_obj.Parameters.AddWithValue("@Id", "0");
                    clsDbase.query_obj.Parameters.AddWithValue("@Datum", order.Datum);
                    clsDbase.query_obj.Parameters.AddWithValue("@SalesPlanNum", order.SalesPlanNum);
                    clsDbase.query_obj.Parameters.AddWithValue("@User_Name", order.User_Name);
                    clsDbase.query_obj.Parameters.AddWithValue("@Kundnr", order.Kundnr);
                    clsDbase.query_obj.Parameters.AddWithValue("@Doc_Date", order.Doc_Date);
                    clsDbase.query_obj.Parameters.AddWithValue("@Del_Date", order.Del_Date);
                    clsDbase.query_obj.Parameters.AddWithValue("@Merfor_Status", order.Merfor_Status);
                    clsDbase.query_obj.Parameters.AddWithValue("@Externref", order.Externref);
                    clsDbase.query_obj.Parameters.AddWithValue("@FakAnm", order.FakAnm);
                    clsDbase.query_obj.Parameters.AddWithValue("@FakVilkor", order.FakVilkor);
                    clsDbase.query_obj.Parameters.AddWithValue("@Freight", order.Freight);
                    clsDbase.query_obj.Parameters.AddWithValue("@Notes", order.Notes);

                    Object retval = clsDbase.query_obj.ExecuteScalar();
                    // A null result leaves order.Id at 0.
                    if (retval != null) order.Id = Convert.ToInt32(retval);
                    else order.Id = 0;
                    clsDbase.trans.Commit();
                    clsDbase.CloseDB_Connection(clsModule.DB_SQLConn);

                    return await Task.FromResult(0);
                }
            }
            catch (Exception ex)
            {
                string vis = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", vis, "Ok");
            }
            return await Task.FromResult(0);
        }
    }
}

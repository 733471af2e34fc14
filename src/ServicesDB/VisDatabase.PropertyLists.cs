/*
 * Loads three lists of property rows from SQL Server, one from each of tblPropInvoice,
 * tblPropOrders and tblPropDelivery, into VisInvPropertyInfo, VisOrdPropertyInfo and
 * VisEntPropertyInfo objects, with two loaders per table. Every loader builds the same connection
 * string from values saved in Xamarin.Essentials preferences, after passing them through
 * clsDbase.GetConnectionData, and uses tp to choose between all rows (tp == 0) and only rows whose
 * Tp equals tp. The LoadAll... methods open their own SqlConnection and stream rows through a
 * parameterised SqlDataReader. The ...2Async methods call clsDbase.Db_Connect, check the shared
 * clsModule.DB_SQLConn state and read a DataTable from clsDbase.GetData. Errors are caught and
 * shown in an alert on the main page, and the list built so far is returned instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using lanreTor.Views;
using System.Text.Json;
using System.Data;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        //////////////////////////////////////////////////////
        // Invoice Prop list
        //////////////////////////////////////////////////////
        async public Task<List<VisInvPropertyInfo>> LoadAllInvoicePropList(int tp)
        {
            // These are filled from preferences on every call. serv, User and Pass are then passed
            // by ref to clsDbase.GetConnectionData, which can replace them before the connection
            // string is built, while DataName is used exactly as read.
            string serv = "";
            string DataName = "";
            string User = "";
            string Pass = "";
            string SqlSec = "";

            // The list is created before the try so the catch path still returns one. It is empty
            // if the failure came before reading, or it holds the rows added before a failure
            // part-way through the reader loop.
            List<VisInvPropertyInfo> activeinvoice = new List<VisInvPropertyInfo>();

            serv = Xamarin.Essentials.Preferences.Get("visServerName", "");
            DataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            User = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            Pass = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            // Only the exact stored value "1" adds the suffix, which lands after the timeout part.
            // With Integrated Security=True, SqlClient signs in with the process identity rather
            // than the User Id and Password also present in the string.
            SqlSec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0")=="1" ? ";Integrated Security=True" : "";

            try
            {
                string stemp;
                string connection;
                // This call must come before the string is built, because it gets serv, User and
                // Pass by reference and whatever it leaves in them goes into the connection
                // string.
                clsDbase.GetConnectionData(ref serv, ref User, ref Pass);
                // Worked example: serv "srv", DataName "db", User "u", Pass "p" and a GetTimeOut()
                // of 30 give "Data Source=srv;Initial Catalog = db;User Id =u;Password
                // =p;Connection Timeout=30", plus ";Integrated Security=True" when that preference
                // is "1".
                connection =
                    @"Data Source=" + serv +
                    @";Initial Catalog = " + DataName +
                    @";User Id =" + User +
                    @";Password =" + Pass +
                    @";Connection Timeout=" + GetTimeOut().ToString() + SqlSec;

                // The using block closes and disposes this connection when the block ends,
                // including when Open or the query throws and control jumps to the catch.
                using (SqlConnection oConn = new SqlConnection(connection))
                {
                    // Open and ExecuteReader are synchronous, so despite the async signature the
                    // caller's thread is blocked for the connect and the whole read. The only
                    // await that can yield is the alert in the catch.
                    oConn.Open();
                    // tp == 0 means no filter and returns every row. Any other value, negative
                    // ones included, keeps only rows whose Tp column equals it.
                    if (tp == 0)
                    {
                         stemp = "Select prid, zprid, Ana, Ena, Tp from tblPropInvoice";
                    } else
                    {
                        stemp = "Select prid, zprid, Ana, Ena, Tp from tblPropInvoice Where Tp=@tp";
                    }
                    using (SqlCommand oCmd = new SqlCommand(
                        stemp,
                    oConn))
                    {
                        // The parameter is added only for the filtered text, which is the only one
                        // holding the @tp placeholder.
                        if (tp != 0)
                        {
                            oCmd.Parameters.AddWithValue("@tp", tp);
                        }

                        using (SqlDataReader orst = oCmd.ExecuteReader())
                        {
                            // Rows are appended in the order the server returns them, and the
                            // query has no ORDER BY, so that order is not fixed.
                            while (orst.Read())
                            {
                                VisInvPropertyInfo Visprop = new VisInvPropertyInfo();
                                Visprop.GetId = clsDbase.ToInt32(orst["prid"]);
                                Visprop.GetZprid = clsDbase.ToInt32(orst["zprid"]);
                                // The key "ANa" differs in case from the selected column Ana. The
                                // reader's by-name lookup falls back to a case-insensitive match,
                                // so it reads that column.
                                Visprop.GetAna = clsDbase.ToString(orst["ANa"]);
                                Visprop.GetEna = clsDbase.ToString(orst["Ena"]);
                                Visprop.GetTp = clsDbase.ToInt32(orst["Tp"]);
                                activeinvoice.Add(Visprop);
                            }
                        }
                    }
                } // oConn close

                // Task.FromResult wraps the already filled list, so this await completes at once
                // and simply returns activeinvoice.
                return await Task.FromResult(activeinvoice);
            }
            catch (Exception ex)
            {
                // Before display, a fixed server string and the user and password placeholders in
                // the exception text are replaced with the words Server 3, User and Pass, so those
                // literal values do not appear in the alert.
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                // This needs Application.Current.MainPage to be set. After the alert closes,
                // execution falls through to the return below, so callers get a possibly partial
                // or empty list and never see the exception.
                await Application.Current.MainPage.DisplayAlert("Error saving", message, "Ok");
            }
            return await Task.FromResult(activeinvoice);
        }

        /// <summary>
        /// This gives the same items as LoadAllInvoicePropList but reads through the clsDbase
        /// helpers. Db_Connect gets the connection string, the shared clsModule.DB_SQLConn must
        /// then report Open, and only then is clsDbase.GetData asked for a DataTable with that same
        /// string.
        /// </summary>
        async public Task<List<VisInvPropertyInfo>> GetPropertyInvoices2Async(int tp)
        {
            string serv = "";
            string DataName = "";
            string User = "";
            string Pass = "";
            string SqlSec = "";

            string stemp = "";
            string connection = "";
            List<VisInvPropertyInfo> activeinvoice = new List<VisInvPropertyInfo>();

            serv = Xamarin.Essentials.Preferences.Get("visServerName", "");
            DataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            User = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            Pass = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            SqlSec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                clsDbase.GetConnectionData(ref serv, ref User, ref Pass);

                connection =@"Data Source=" + serv + ";Initial Catalog = " + DataName + ";User Id =" + User + ";Password =" + Pass + ";Connection Timeout=" + GetTimeOut().ToString() + SqlSec;

                // Success is judged only by the shared clsModule.DB_SQLConn on the next line. If
                // that field is null, reading State throws and the catch shows the error.
                clsDbase.Db_Connect(connection);

                // When the shared connection is not Open, no query runs and no alert appears, and
                // the method returns an empty list.
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    if (tp == 0)
                    {
                        stemp = "Select prid, zprid, Ana, Ena, Tp from tblPropInvoice";
                    }
                    else
                    {
                        // tp is an int, so its decimal text is written into the SQL. For example,
                        // tp 3 gives "... Where Tp=3" and tp -3 gives "Where Tp=-3".
                        stemp = "Select prid, zprid, Ana, Ena, Tp from tblPropInvoice Where Tp=" + tp.ToString();
                    }
                    // GetData receives the connection string, not DB_SQLConn, so the Open check
                    // above only decides whether it is called.
                    DataTable data_tbl = clsDbase.GetData(connection, stemp);
                    // A null table counts as a failed load and gets a fixed message. An empty
                    // table just yields an empty list with no alert.
                    if (data_tbl != null)
                    {
                        foreach (DataRow orst in data_tbl.Rows)
                        {
                            VisInvPropertyInfo Visprop = new VisInvPropertyInfo();
                            Visprop.GetId = clsDbase.ToInt32(orst["prid"]);
                            Visprop.GetZprid = clsDbase.ToInt32(orst["zprid"]);
                            // Indexing a DataRow by "ANa" matches the Ana column, because
                            // DataTable column lookup by name ignores case when only one column
                            // matches.
                            Visprop.GetAna = clsDbase.ToString(orst["ANa"]);
                            Visprop.GetEna = clsDbase.ToString(orst["Ena"]);
                            Visprop.GetTp = clsDbase.ToInt32(orst["Tp"]);
                            activeinvoice.Add(Visprop);
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Load property list!", "Ok");
                    }
                }
                // The list is returned directly rather than through Task.FromResult, and the async
                // method wraps it in a completed task the same way.
                return activeinvoice;
            }
            catch (Exception ex)
            {
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
            return activeinvoice;
        }

        //////////////////////////////////////////////////////
        // Ordered Prop list
        //////////////////////////////////////////////////////
        async public Task<List<VisOrdPropertyInfo>> LoadAllOrderPropList(int tp)
        {
            // These are the same steps as LoadAllInvoicePropList, run against tblPropOrders, with
            // three more columns, Opt1 to Opt3, read into each item.
            string serv = "";
            string DataName = "";
            string User = "";
            string Pass = "";
            string SqlSec = "";

            List<VisOrdPropertyInfo> activeinvoice = new List<VisOrdPropertyInfo>();

            serv = Xamarin.Essentials.Preferences.Get("visServerName", "");
            DataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            User = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            Pass = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            SqlSec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                string stemp;
                string connection;
                clsDbase.GetConnectionData(ref serv, ref User, ref Pass);
                connection =
                    @"Data Source=" + serv +
                    @";Initial Catalog = " + DataName +
                    @";User Id =" + User +
                    @";Password =" + Pass +
                    @";Connection Timeout=" + GetTimeOut().ToString() + SqlSec;

                using (SqlConnection oConn = new SqlConnection(connection))
                {
                    oConn.Open();
                    if (tp == 0)
                    {
                        // The two texts differ only in the WHERE clause. The column list must stay
                        // in step with the Opt1 to Opt3 reads below, because reading a column that
                        // was not selected throws IndexOutOfRangeException and ends in the catch.
                        stemp = "Select prid, zprid, Ana, Ena, Tp, Opt1, Opt2, Opt3 from tblPropOrders";
                    }
                    else
                    {
                        stemp = "Select prid, zprid, Ana, Ena, Tp, Opt1, Opt2, Opt3 from tblPropOrders Where Tp=@tp";
                    }
                    using (SqlCommand oCmd = new SqlCommand(
                        stemp,
                    oConn))
                    {
                        if (tp != 0)
                        {
                            oCmd.Parameters.AddWithValue("@tp", tp);
                        }

                        using (SqlDataReader orst = oCmd.ExecuteReader())
                        {
                            while (orst.Read())
                            {
                                VisOrdPropertyInfo Visprop = new VisOrdPropertyInfo();
                                Visprop.GetId = clsDbase.ToInt32(orst["prid"]);
                                Visprop.GetZprid = clsDbase.ToInt32(orst["zprid"]);
                                Visprop.GetAna = clsDbase.ToString(orst["ANa"]);
                                Visprop.GetEna = clsDbase.ToString(orst["Ena"]);
                                Visprop.GetTp = clsDbase.ToInt32(orst["Tp"]);
                                // Opt1 to Opt3 go through clsDbase.ToInt32, the same conversion
                                // used for the ids.
                                Visprop.Opt1 = clsDbase.ToInt32(orst["Opt1"]);
                                Visprop.Opt2 = clsDbase.ToInt32(orst["Opt2"]);
                                Visprop.Opt3 = clsDbase.ToInt32(orst["Opt3"]);
                                activeinvoice.Add(Visprop);
                            }
                        }
                    }
                } // oConn close

                // The connection is already closed here by the using block, so the list is
                // complete when it is returned.
                return await Task.FromResult(activeinvoice);
            }
            catch (Exception ex)
            {
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                // This is the same handling as the invoice loader: the message is masked, the
                // alert is shown, and the partial or empty list is returned below.
                await Application.Current.MainPage.DisplayAlert("Error saving", message, "Ok");
            }
            return await Task.FromResult(activeinvoice);
        }

        /// <summary>
        /// This is the order counterpart of GetPropertyInvoices2Async, with the same Db_Connect
        /// check and GetData read and Opt1 to Opt3 added to each item.
        /// </summary>
        async public Task<List<VisOrdPropertyInfo>> GetPropertyOrders2Async(int tp)
        {
            string serv = "";
            string DataName = "";
            string User = "";
            string Pass = "";
            string SqlSec = "";

            string stemp = "";
            string connection = "";
            List<VisOrdPropertyInfo> activeinvoice = new List<VisOrdPropertyInfo>();

            serv = Xamarin.Essentials.Preferences.Get("visServerName", "");
            DataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            User = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            Pass = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            SqlSec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                clsDbase.GetConnectionData(ref serv, ref User, ref Pass);

                connection = @"Data Source=" + serv + ";Initial Catalog = " + DataName + ";User Id =" + User + ";Password =" + Pass + ";Connection Timeout=" + GetTimeOut().ToString() + SqlSec;

                clsDbase.Db_Connect(connection);

                // This check has the same role as in the invoice variant: a shared connection that
                // is not Open gives an empty list with no alert.
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    if (tp == 0)
                    {
                        stemp = "Select prid, zprid, Ana, Ena, Tp, Opt1, Opt2, Opt3 from tblPropOrders";
                    }
                    else
                    {
                        // For example, tp 2 produces "Select ... from tblPropOrders Where Tp=2".
                        stemp = "Select prid, zprid, Ana, Ena, Tp, Opt1, Opt2, Opt3 from tblPropOrders Where Tp=" + tp.ToString();
                    }
                    DataTable data_tbl = clsDbase.GetData(connection, stemp);
                    // A null table gets the fixed "Load property list!" alert, and the method
                    // still returns the empty list.
                    if (data_tbl != null)
                    {
                        foreach (DataRow orst in data_tbl.Rows)
                        {
                            VisOrdPropertyInfo Visprop = new VisOrdPropertyInfo();
                            Visprop.GetId = clsDbase.ToInt32(orst["prid"]);
                            Visprop.GetZprid = clsDbase.ToInt32(orst["zprid"]);
                            Visprop.GetAna = clsDbase.ToString(orst["ANa"]);
                            Visprop.GetEna = clsDbase.ToString(orst["Ena"]);
                            Visprop.GetTp = clsDbase.ToInt32(orst["Tp"]);
                            // If the table from GetData lacks one of the Opt columns, the DataRow
                            // indexer throws ArgumentException, which the catch turns into an
                            // alert.
                            Visprop.Opt1 = clsDbase.ToInt32(orst["Opt1"]);
                            Visprop.Opt2 = clsDbase.ToInt32(orst["Opt2"]);
                            Visprop.Opt3 = clsDbase.ToInt32(orst["Opt3"]);
                            activeinvoice.Add(Visprop);
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Load property list!", "Ok");
                    }
                }
                return activeinvoice;
            }
            catch (Exception ex)
            {
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
            return activeinvoice;
        }


        //////////////////////////////////////////////////////
        // Entrance Prop list
        //////////////////////////////////////////////////////
        async public Task<List<VisEntPropertyInfo>> LoadAllEntryPropList(int tp)
        {
            // This reads tblPropDelivery the same way as the other LoadAll methods. Unlike them,
            // it also sets FullName on each item.
            string serv = "";
            string DataName = "";
            string User = "";
            string Pass = "";
            string SqlSec = "";

            List<VisEntPropertyInfo> activeinvoice = new List<VisEntPropertyInfo>();

            serv = Xamarin.Essentials.Preferences.Get("visServerName", "");
            DataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            User = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            Pass = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            SqlSec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                string stemp;
                string connection;
                clsDbase.GetConnectionData(ref serv, ref User, ref Pass);
                connection =
                    @"Data Source=" + serv +
                    @";Initial Catalog = " + DataName +
                    @";User Id =" + User +
                    @";Password =" + Pass +
                    @";Connection Timeout=" + GetTimeOut().ToString() + SqlSec;

                using (SqlConnection oConn = new SqlConnection(connection))
                {
                    oConn.Open();
                    if (tp == 0)
                    {
                        // tblPropDelivery has the same five columns as the invoice table, so the
                        // field reads below match those of LoadAllInvoicePropList.
                        stemp = "Select prid, zprid, Ana, Ena, Tp from tblPropDelivery";
                    }
                    else
                    {
                        stemp = "Select prid, zprid, Ana, Ena, Tp from tblPropDelivery Where Tp=@tp";
                    }
                    using (SqlCommand oCmd = new SqlCommand(
                        stemp,
                    oConn))
                    {
                        if (tp != 0)
                        {
                            oCmd.Parameters.AddWithValue("@tp", tp);
                        }

                        using (SqlDataReader orst = oCmd.ExecuteReader())
                        {
                            while (orst.Read())
                            {
                                VisEntPropertyInfo Visprop = new VisEntPropertyInfo();
                                Visprop.GetId = clsDbase.ToInt32(orst["prid"]);
                                Visprop.GetZprid = clsDbase.ToInt32(orst["zprid"]);
                                Visprop.GetAna = clsDbase.ToString(orst["ANa"]);
                                Visprop.GetEna = clsDbase.ToString(orst["Ena"]);
                                Visprop.GetTp = clsDbase.ToInt32(orst["Tp"]);
                                // FullName is chosen per row from the language flag: Ana when
                                // clsCommon.IsArabic is true, otherwise Ena. The flag is read at
                                // load time, so a list loaded before a language switch keeps the
                                // names chosen then.
                                Visprop.FullName = clsCommon.IsArabic ? Visprop.GetAna : Visprop.GetEna;
                                activeinvoice.Add(Visprop);
                            }
                        }
                    }
                } // oConn close

                return await Task.FromResult(activeinvoice);
            }
            catch (Exception ex)
            {
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                // The alert title and masking are the same as the other LoadAll methods, and the
                // rows read before the failure are returned below.
                await Application.Current.MainPage.DisplayAlert("Error saving", message, "Ok");
            }
            return await Task.FromResult(activeinvoice);
        }

        /// <summary>
        /// This is the delivery counterpart of the other ...2Async loaders. It fills the same five
        /// fields but, unlike LoadAllEntryPropList, does not assign FullName, so callers that need
        /// a display name must pick Ana or Ena themselves.
        /// </summary>
        async public Task<List<VisEntPropertyInfo>> GetPropertyEntrances2Async(int tp)
        {
            string serv = "";
            string DataName = "";
            string User = "";
            string Pass = "";
            string SqlSec = "";

            string stemp = "";
            string connection = "";
            List<VisEntPropertyInfo> activeinvoice = new List<VisEntPropertyInfo>();

            serv = Xamarin.Essentials.Preferences.Get("visServerName", "");
            DataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            User = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            Pass = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            SqlSec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                clsDbase.GetConnectionData(ref serv, ref User, ref Pass);

                // This is the same string as in LoadAllEntryPropList, written on one line.
                connection = @"Data Source=" + serv + ";Initial Catalog = " + DataName + ";User Id =" + User + ";Password =" + Pass + ";Connection Timeout=" + GetTimeOut().ToString() + SqlSec;

                // Db_Connect's result is not read. Only the state of clsModule.DB_SQLConn below
                // decides whether the query runs.
                clsDbase.Db_Connect(connection);

                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    if (tp == 0)
                    {
                        stemp = "Select prid, zprid, Ana, Ena, Tp from tblPropDelivery";
                    }
                    else
                    {
                        // For example, tp 1 gives "... from tblPropDelivery Where Tp=1", and tp 0
                        // takes the unfiltered branch above.
                        stemp = "Select prid, zprid, Ana, Ena, Tp from tblPropDelivery Where Tp=" + tp.ToString();
                    }
                    DataTable data_tbl = clsDbase.GetData(connection, stemp);
                    // Rows come from the DataTable in the order GetData filled it, and there is no
                    // ORDER BY to fix that order.
                    if (data_tbl != null)
                    {
                        foreach (DataRow orst in data_tbl.Rows)
                        {
                            VisEntPropertyInfo Visprop = new VisEntPropertyInfo();
                            Visprop.GetId = clsDbase.ToInt32(orst["prid"]);
                            Visprop.GetZprid = clsDbase.ToInt32(orst["zprid"]);
                            Visprop.GetAna = clsDbase.ToString(orst["ANa"]);
                            Visprop.GetEna = clsDbase.ToString(orst["Ena"]);
                            Visprop.GetTp = clsDbase.ToInt32(orst["Tp"]);
                            activeinvoice.Add(Visprop);
                        }
                    }
                    else
                    {
                        // A null table is the only case with this fixed message. A failed
                        // connection exits silently and an exception shows its own text.
                        await Application.Current.MainPage.DisplayAlert("Error", "Load property list!", "Ok");
                    }
                }
                return activeinvoice;
            }
            catch (Exception ex)
            {
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
            // This is reached only after the catch, so the list may be empty or hold the rows
            // added before the failure.
            return activeinvoice;
        }

    }
}

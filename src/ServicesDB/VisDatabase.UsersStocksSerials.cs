/*
 * Reads users, the lines of one sale invoice, the stock records flagged as stocks, and the serials
 * of one item move from SQL Server, mapping each row into a model list. Each method reads server,
 * database, login and integrated-security settings from Xamarin.Essentials Preferences and lets
 * clsDbase.GetConnectionData adjust them. It then opens a SqlConnection, either from a string
 * built from those settings or, in the stock and serial reads, from clsModule.DB_ConnString. It
 * converts each column with the clsDbase and clsCommon helpers. The user list first tries
 * DatabaseManager.Instance.GetData and opens its own connection only when that yields no table. On
 * an exception, every method shows an alert on the current main page with login details masked,
 * then returns a list instead of throwing.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
     
        /// <summary>
        /// Returns the rows of tblusers as lookup entries. The first entry is always one with Id 0
        /// labelled "Not defined", or its Arabic text when clsModule.Sty_Ar is set, so a caller can
        /// offer an empty choice. Each user's Text comes from ANa when clsModule.Sty_Ar is true and
        /// from ENa otherwise.
        /// </summary>
        public async Task<List<VisLookupUser>> GetUsersListAsync()
        {
            string ServerName = "", ServerDataName = "", SqlName = "", SqlPassword = "";
            ServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            ServerDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            SqlName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            SqlPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            // Adds ";Integrated Security=True" to the connection string only when the preference
            // holds exactly "1". The default "0", and any other value, adds nothing.
            var Intsec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            DataTable dt = new DataTable();

            List<VisLookupUser> list = new List<VisLookupUser>();

            // Set once the shared DatabaseManager returns a table, which tells the code below to
            // skip opening its own connection.
            Boolean blnFound = false;
            string strsql = "";
            string ConStr = "";

            try
            {

                VisLookupUser vis = new VisLookupUser() { Id = 0, Text = clsModule.Sty_Ar ? "بدون تحديد" : "Not defined" };
                list.Add(vis);

                strsql = "SELECT UID, ANa, ENa, PropDelegateID, PropStock, PropRequist, BranchID FROM tblusers";
                 
                try
                {
                    // Any exception from GetData or from mapping its rows is swallowed by the
                    // inner catch. That leaves the direct connection below as the fallback.
                    dt = DatabaseManager.Instance.GetData(strsql);
                    // A non-null table with zero rows still counts as found. In that case the
                    // result holds only the Id 0 entry, and the direct query is not tried.
                    if (dt != null)
                    {
                        blnFound = true;
                        foreach (DataRow dr1 in dt.Rows)
                        {
                            var usr = new VisLookupUser();
                            usr.Id = clsDbase.ToInt32(dr1["UID"]);
                            usr.Text = clsModule.Sty_Ar ? clsDbase.ToString(dr1["ANa"]) : clsDbase.ToString(dr1["ENa"]);
                            usr.DelegateID = clsDbase.ToInt32(dr1["PropDelegateID"]);
                            usr.StockID = clsDbase.ToInt32(dr1["PropStock"]);
                            usr.RequistID = clsDbase.ToInt32(dr1["PropRequist"]);
                            usr.BranchID = clsDbase.ToInt32(dr1["BranchID"]);
                            list.Add(usr);
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                // If an exception came while rows were being mapped, blnFound is already true, so
                // the rows added so far are returned as they are.
                if (blnFound)
                    return await Task.FromResult(list);


                 
                // The three values are passed by ref, so this call can replace what was read from
                // Preferences. ServerDataName is not passed and keeps its preference value.
                clsDbase.GetConnectionData(ref ServerName, ref SqlName, ref SqlPassword);

                 

                // Example: server S, database D, user U, password P, a GetTimeOut result of 30 and
                // integrated security on give "Data Source=S;Initial Catalog = D;User Id
                // =U;Password =P;Connection Timeout=30;Integrated Security=True".
                ConStr = "Data Source=" + ServerName + ";Initial Catalog = " + ServerDataName + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut() +Intsec;

                using (SqlConnection cnn = new SqlConnection(ConStr))
                {

                    // Open and ExecuteReader are synchronous, so the calling thread waits on them;
                    // only the row reads below are awaited.
                    cnn.Open();
                    using (SqlCommand cmd = new SqlCommand(strsql, cnn))
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Uses the same column mapping as the table path. Rows are appended after
                        // the Id 0 entry.
                        while (await reader.ReadAsync())
                        {
                            var usr = new VisLookupUser();
                            usr.Id = clsDbase.ToInt32(reader["UID"]);
                            usr.Text = clsModule.Sty_Ar ? clsDbase.ToString(reader["ANa"]) : clsDbase.ToString(reader["ENa"]);
                            usr.DelegateID = clsDbase.ToInt32(reader["PropDelegateID"]);
                            usr.StockID = clsDbase.ToInt32(reader["PropStock"]);
                            usr.RequistID = clsDbase.ToInt32(reader["PropRequist"]);
                            usr.BranchID = clsDbase.ToInt32(reader["BranchID"]);
                            list.Add(usr);

                        }
                    }
                }
                return await Task.FromResult(list);
            }
            catch (Exception ex)
            {
                // Replaces a fixed server name, user name and password in the exception text with
                // generic labels before the text is shown.
                string erMsg = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("db_user_placeholder", "User").Replace("db_password_placeholder", "Pass");
                // The awaited alert finishes only after the user dismisses it, and it needs
                // Application.Current.MainPage to be set.
                await Application.Current.MainPage.DisplayAlert("Error saving", erMsg, "Ok");

                // Returns the Id 0 entry plus any rows mapped before the failure.
                return await Task.FromResult(list);
            }



        }

        /// <summary>
        /// Returns the lines of one sale invoice (IType 22) whose IID equals Id, one item per
        /// tblMatMoves row joined to its item and unit. Returns an empty or partial list after
        /// showing an alert on failure.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsFromSaleInvoiceAsync(int Id)
        {
            string ServerName = "", ServerDataName = "", SqlName = "", SqlPassword = "";

            ServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            ServerDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            SqlName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            SqlPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");

            try
            {
                int LoggedUserBranchId = clsDbase.ToInt32( Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception ex)
            { }
            var Intsec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            List<VisMobileItem> list = new List<VisMobileItem>();

            try
            {
                // The server, login and password passed by ref here may differ from the preference
                // values read above.
                clsDbase.GetConnectionData(ref ServerName, ref SqlName, ref SqlPassword); 
               string ConStr = "Data Source=" + ServerName + ";Initial Catalog = " + ServerDataName + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut() + Intsec;
                SqlConnection cnn;

                using (cnn = new SqlConnection(ConStr))
                {

                    cnn.Open();
                    // Joins each tblMatMoves row to its item in tblMats by MID and to its unit in
                    // tblUnits by the move's UID. The query keeps only moves of IType 22 that
                    // belong to invoice IID. m.UID is selected twice, under UID and under the
                    // alias UnitId.
                    SqlCommand cmd = new SqlCommand("SELECT " +
                                                "i.ANa as NameOther, i.ENa as NameEnglish, i.Note as Description, i.Code as ItemCode, i.CATID as CategoryId,"+
                                                "m.Mid, m.Quant, m.Price, m.UID, m.Dis, m.Dis2, m.TaxRateLn, m.ClassTax, m.Price1, m.Price2, m.Price3," +
                                                "m.UID as UnitId, u.ANa as UnitNameOther, u.ENa as UnitNameEnglish, m.TaxRate, m.Opt1, m.Opt2," +
                                                "i.TaxKind, i.TaxKind2, m.Quant_Ret "+
                                                "FROM tblMats i JOIN tblMatMoves m ON i.MID = m.MID JOIN tblUnits u ON u.UID = m.UID " +
                                                "WHERE IType=22 AND IID = @IID", cnn);
                    // Binds Id as a parameter, so the value is not written into the SQL text.
                    cmd.Parameters.AddWithValue("@IID", Id);
                   var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        var FMat = new VisMobileItem();
                        // Id is the item's MID, so two invoice lines for the same item give two
                        // entries with the same Id.
                        FMat.Id = clsDbase.ToInt32(reader["Mid"]);

                        FMat.NameEnglish = clsDbase.ToString(reader["NameEnglish"]);
                        FMat.NameOther = clsDbase.ToString(reader["NameOther"]);
                        // FullName uses clsCommon.IsArabic to choose the Arabic or English name.
                        // The user list above uses clsModule.Sty_Ar for the same choice.
                        FMat.FullName = clsCommon.IsArabic ? FMat.NameOther : FMat.NameEnglish;
                        FMat.Description = clsDbase.ToString(reader["Description"]);
                        FMat.ItemCode = clsDbase.ToString(reader["ItemCode"]);
                        FMat.CategoryId = clsDbase.ToInt32(reader["CategoryId"]);
                        // Price here and Price4 below both take the line's m.Price column, while
                        // Price1 to Price3 come from their own columns.
                        FMat.Price = clsCommon.ToDouble(reader["Price"]);
                        FMat.Image = "";
                        FMat.UnitId = clsDbase.ToInt32(reader["UnitId"]);

                        FMat.UnitNameEnglish = clsDbase.ToString(reader["UnitNameEnglish"]);
                        FMat.UnitNameOther = clsDbase.ToString(reader["UnitNameOther"]);

                        // Tax, TaxRate and TaxRate2 all take the line rate TaxRateLn.
                        FMat.Tax = clsCommon.ToDouble(reader["TaxRateLn"]);

                        FMat.TblMatsOpt1 = clsDbase.ToInt32(reader["Opt1"]);
                        FMat.TblMatsOpt2 = clsDbase.ToInt32(reader["Opt2"]);

                         FMat.Price1 = clsCommon.ToDouble(reader["Price1"]);
                        FMat.Price2 = clsCommon.ToDouble(reader["Price2"]);
                        FMat.Price3 = clsCommon.ToDouble(reader["Price3"]);
                        FMat.Price4 = clsCommon.ToDouble(reader["Price"]);

                        FMat.UID = clsDbase.ToInt32(reader["UID"]);

                        FMat.TaxRate = clsCommon.ToDouble(reader["TaxRateLn"]);
                        FMat.TaxRate2 = clsCommon.ToDouble(reader["TaxRateLn"]);


                        FMat.TaxKind = clsDbase.ToInt32(reader["TaxKind"]);
                        FMat.TaxKind2 = clsDbase.ToInt32(reader["TaxKind2"]);

                        // The balance is the sold quantity less the quantity already returned.
                        // Example: Quant 5 and Quant_Ret 2 give 3.
                        FMat.GetMatBalance = clsCommon.ToDouble(reader["Quant"]) - clsCommon.ToDouble(reader["Quant_Ret"]);
                        FMat.GetSaleDis = clsCommon.ToDouble(reader["Dis"]);

                        list.Add(FMat);

                    }
                }

                // A missing invoice, or one with no matching lines, gives an empty list.
                return await Task.FromResult(list);
            }
            catch (Exception ex)
            {
                string erMsg = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("db_user_placeholder", "User").Replace("db_password_placeholder", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", erMsg, "Ok");

                // May hold the lines mapped before the failure.
                return await Task.FromResult(list);
            }



        }
        /// <summary>
        /// Returns every tblStocks record whose IsStock column is 1, mapping its flag and account
        /// columns to ints.
        /// </summary>
        public async Task<List<clsStocksInfo>> GetStocksAsync()
        {
            string ServerName = "", ServerDataName = "", SqlName = "", SqlPassword = "";

            ServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            ServerDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            SqlName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            SqlPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");

            try
            {
                int LoggedUserBranchId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception ex)
            { }
            var Intsec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            List<clsStocksInfo> list = new List<clsStocksInfo>();

            try
            {
                clsDbase.GetConnectionData(ref ServerName, ref SqlName, ref SqlPassword);
                string ConStr = "Data Source=" + ServerName + ";Initial Catalog = " + ServerDataName + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut() + Intsec;
                string strsql = "SELECT WID, WNo, ANa, ENa, PWID, IsStock, IsMain, BranchID, StockAcc, Lic FROM tblStocks WHERE IsStock=1 ";
               
                SqlConnection cnn;

                // The connection string here is clsModule.DB_ConnString.
                using (cnn = new SqlConnection(clsModule.DB_ConnString))
                {

                    cnn.Open();
                    SqlCommand cmd = new SqlCommand(strsql, cnn);
                    var reader = cmd.ExecuteReader();
                    // Rows are added in the order the server returns them, since the query has no
                    // ORDER BY.
                    while (reader.Read())
                    {
                        var FStock = new clsStocksInfo();
                        FStock.WID = clsDbase.ToInt32(reader["WID"]);

                        FStock.WNo = clsDbase.ToString(reader["WNo"]);
                        FStock.ANa = clsDbase.ToString(reader["ANa"]);
                        FStock.ENa = clsDbase.ToString(reader["ENa"]);
                       
                        FStock.PWID = clsDbase.ToInt32(reader["PWID"]);
                        FStock.IsMain = clsDbase.ToInt32(reader["IsMain"]);
                        FStock.BranchID = clsDbase.ToInt32(reader["BranchID"]);
                        FStock.StockAcc = clsDbase.ToInt32(reader["StockAcc"]);
                        FStock.Lic = clsDbase.ToInt32(reader["Lic"]);
                        FStock.IsStock = clsDbase.ToInt32(reader["IsStock"]);
                      


                        list.Add(FStock);

                    }
                }

                return await Task.FromResult(list);

               
            }
            catch (Exception ex)
            {
                // Masks the same fixed server, user and password text as the other methods before
                // showing the message.
                string erMsg = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("db_user_placeholder", "User").Replace("db_password_placeholder", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", erMsg, "Ok");

                // May hold the stocks mapped before the failure.
                return await Task.FromResult(list);
            }



        }

        /// <summary>
        /// Returns the serials recorded for one item move: tblMatSerials rows of IType 32 that
        /// match the move, the item, the item's unit and the warehouse. Id is matched against MovID
        /// and wid against WID.
        /// </summary>
        public async Task<List<clsMatSerial>> GetMatSerialsAsync(int Id, int MatID, int MUID, int wid)
        {
            try
            {

                string ServerName = "", ServerDataName = "", SqlName = "", SqlPassword = "";

                ServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
                ServerDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
                SqlName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
                SqlPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");

                try
                {
                    int LoggedUserBranchId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception ex)
                { }
                var Intsec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

                // The list is declared inside the try, so the catch below cannot return rows that
                // were already mapped.
                List<clsMatSerial> list = new List<clsMatSerial>();

                clsDbase.GetConnectionData(ref ServerName, ref SqlName, ref SqlPassword);
                string ConStr = "Data Source=" + ServerName + ";Initial Catalog = " + ServerDataName + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut() + Intsec;
                // A row is kept only when all four parameters match; for example, the right move
                // and item in another WID give nothing.
                string strsql = "SELECT WID, IType, MovID, MID, UID, SerID, Serial, MatID, MUID, QuantS, WHID " +
                                "FROM tblMatSerials  WHERE IType = 32 AND MovID = @MovID AND MatID = @MatID AND MUID = @MUID AND  WID = @WID";

                SqlConnection cnn;
 
                using (cnn = new SqlConnection(clsModule.DB_ConnString))
                {

                    cnn.Open();
                    SqlCommand cmd = new SqlCommand(strsql, cnn);
                    // The four arguments are bound as parameters in the order MovID, MatID, MUID,
                    // WID.
                    cmd.Parameters.AddWithValue("@MovID", Id);
                    cmd.Parameters.AddWithValue("@MatID", MatID);
                    cmd.Parameters.AddWithValue("@MUID", MUID);
                    cmd.Parameters.AddWithValue("@WID", wid);
                    var reader = cmd.ExecuteReader();
                    // ExecuteReader is synchronous, and only the row reads are awaited.
                    while (await reader.ReadAsync())
                    {
                        var FMatSer = new clsMatSerial();
                        FMatSer.WID = clsDbase.ToInt32(reader["WID"]);
                        FMatSer.IType = clsDbase.ToInt32(reader["IType"]);
                        FMatSer.MovID = clsDbase.ToInt32(reader["MovID"]);
                        FMatSer.MID = clsDbase.ToInt32(reader["MID"]);

                        FMatSer.UID = clsDbase.ToInt32(reader["UID"]);
                        FMatSer.SerID = clsDbase.ToInt32(reader["SerID"]);
                        FMatSer.Serial = clsDbase.ToString(reader["Serial"]);
                        FMatSer.MatID = clsDbase.ToInt32(reader["MatID"]);

                        FMatSer.MUID = clsDbase.ToInt32(reader["MUID"]);
                        // QuantS is read as a double, so fractional serial quantities are kept.
                        FMatSer.QuantS = clsCommon.ToDouble( reader["QuantS"]);
                        FMatSer.WHID = clsDbase.ToInt32(reader["WHID"]);

                        list.Add(FMatSer);

                    }
                }

                return await Task.FromResult(list);


            }
            catch (Exception ex)
            {
                // Masks the exception text by replacing the values held in clsDbase.DB_ServerIP,
                // DB_ServerUser and DB_ServerPass with clsDbase.defaultString, rather than the
                // fixed text the other methods use.
                string erMsg = ex.Message.Replace(clsDbase.DB_ServerIP, clsDbase.defaultString).Replace(clsDbase.DB_ServerUser, clsDbase.defaultString).Replace(clsDbase.DB_ServerPass, clsDbase.defaultString);
                await Application.Current.MainPage.DisplayAlert("Error saving", erMsg, "Ok");

                // Always returns a new empty list on failure, unlike the other methods, which
                // return what they had collected.
                return await Task.FromResult(new List<clsMatSerial>());
            }



        }
 

    }
}

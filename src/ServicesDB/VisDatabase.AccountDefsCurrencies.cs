/*
 * Loads account definitions, delegate customers and currencies from SQL data into model lists.
 * LoadAccountDefList and LoadCurrencyList first ask DatabaseManager.Instance for the table, and
 * they open their own SqlConnection to the server only when that call returns null or throws.
 * GetServerAccounts, GetServerCurrencies and LoadDelegateCustomersList read only through
 * clsDbase.Db_Connect and clsDbase.GetData, and only when the shared clsModule.DB_SQLConn reports
 * Open. Every method builds its connection string from values saved in Xamarin.Essentials
 * Preferences, after passing them through clsDbase.GetConnectionData. Each method catches its
 * exceptions and returns the list built so far instead of throwing.
 */
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using ZXing.Net.Mobile.Forms;
using lanreTor.Models;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using Xamarin.Essentials;
using lanreTor.Services;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Returns every tblAccDef row as a VisAccountDef. It tries DatabaseManager.Instance first
        /// and falls back to a direct SQL Server read. The result can be empty or partial but is
        /// never null, because the list is created up front and returned from every path.
        /// </summary>
        public async Task<List<VisAccountDef>> LoadAccountDefList()
        {
            string sqlcmd = "";
            string strServerName = "";
            string strDatabaseName = "";
            string strUserName = "";
            string strPassword = "";
            string intSecurity = "";
            List<VisAccountDef> accsList = new List<VisAccountDef>();
            // These saved settings are read before the first attempt even though only the fallback
            // uses them. Missing keys give empty strings, and clsDbase.GetConnectionData then
            // receives those by ref.
            strServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            strDatabaseName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            strUserName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            strPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            // Only the exact stored string "1" adds the Integrated Security clause. Any other
            // value, including the default "0", adds nothing.
            intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            // The same query text goes to both sources, so both must expose the columns AID, ANa,
            // Note and BranchId under these names.
            sqlcmd = "SELECT AID, ANa, Note, BranchId FROM tblAccDef";

            DataTable ldt_Products = new DataTable();
            bool isLocalData = false;
            try
            {
                ldt_Products = DatabaseManager.Instance.GetData(sqlcmd);

                if (ldt_Products != null)
                {
                    // The flag is set before any row is converted. A non-null table therefore
                    // blocks the server fallback even when it has zero rows, and even if a later
                    // row conversion throws and leaves only the earlier rows in the list.
                    isLocalData = true;
                    foreach (DataRow productRow in ldt_Products.Rows)
                    {
                        VisAccountDef productItem = new VisAccountDef();
                        productItem.Aid = clsDbase.ToInt32(productRow["AID"]);
                        productItem.ANa = clsDbase.ToString(productRow["ANa"]);
                        productItem.Note = clsDbase.ToString(productRow["Note"]);
                        productItem.BranchId = clsDbase.ToInt32(productRow["BranchId"]);
                        if (accsList == null)
                            accsList = new List<VisAccountDef>();
                        accsList.Add(productItem);
                    };
                }
            }
            catch (Exception ex1)
            {
            }

            try
            {
                // The direct connection is used only when the first source gave nothing usable: it
                // returned null, or it threw before the flag was set.
                if (!isLocalData)
                {
                    // GetConnectionData may replace the server, user and password values that came
                    // from Preferences. The connection string is built only after this call, so it
                    // uses the values as they stand after it.
                    clsDbase.GetConnectionData(ref strServerName, ref strUserName, ref strPassword);
                    // The string is built by plain concatenation. With server S, database D, user
                    // U, password P, a timeout of 30 from GetTimeOut and the setting "1", it reads
                    // "Data Source=S;Initial Catalog = D;User Id =U;Password =P;Connection
                    // Timeout=30;Integrated Security=True".
                    using (SqlConnection connection = new SqlConnection("Data Source=" + strServerName + ";Initial Catalog = " + strDatabaseName + ";User Id =" + strUserName + ";Password =" + strPassword + ";Connection Timeout=" + GetTimeOut() + intSecurity))
                    {
                        connection.Open();
                        // Rows are streamed with a reader inside the using block, so the
                        // connection closes when the loop ends or an exception leaves the block.
                        SqlDataReader reader = (new SqlCommand(sqlcmd, connection)).ExecuteReader();
                        while (reader.Read())
                        {
                            VisAccountDef productItem = new VisAccountDef();
                            productItem.Aid = clsDbase.ToInt32(reader["AID"]);
                            productItem.ANa = clsDbase.ToString(reader["ANa"]);
                            productItem.Note = clsDbase.ToString(reader["Note"]);
                            productItem.BranchId = clsDbase.ToInt32(reader["BranchId"]);
                            accsList.Add(productItem);
                        }
                    }
                }
                
                // Task.FromResult wraps a list that is already complete, so this await finishes at
                // once and the method returns the same list object.
                return await Task.FromResult(accsList);
            }
            catch (Exception exx1)
            {
                // Before showing the exception message, these exact substrings are replaced with
                // the labels Server 3, User and Pass; the rest of the message text is shown
                // unchanged.
                string exMsg = exx1.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                // The alert is awaited on the current MainPage. Rows read before the failure stay
                // in accsList and are returned below.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", exMsg, "Ok");
            }
            return accsList;
        }

        /// <summary>
        /// Reads tblAccDef only from the server, with no DatabaseManager attempt and no alert. Any
        /// failure leaves an empty or partial list.
        /// </summary>
        public async Task<List<VisAccountDef>> GetServerAccounts()
        {
            string connectionString = "";
            string sql = "";
            string strServerName = "";
            string strDatabaseName = "";
            string strUserName = "";
            string strPassword = "";
            string intSecurity = "";

            List<VisAccountDef> accsList = new List<VisAccountDef>();
            strServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            strDatabaseName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            strUserName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            strPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                clsDbase.GetConnectionData(ref strServerName, ref strUserName, ref strPassword);
                connectionString = "Data Source=" + strServerName + ";Initial Catalog = " + strDatabaseName + ";User Id =" + strUserName + ";Password =" + strPassword + ";Connection Timeout=" + GetTimeOut() + intSecurity;
                // Db_Connect receives the built string. The check below then reads
                // clsModule.DB_SQLConn rather than a local connection, so this call must leave
                // that shared connection open for any rows to be read.
                clsDbase.Db_Connect(connectionString);

                // If the shared connection is in any state other than Open, the method skips the
                // query and returns an empty list.
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    sql = "SELECT AID, ANa, Note, BranchId FROM tblAccDef";
                    // GetData is given the connection string again, not the shared connection. A
                    // null result also yields an empty list.
                    DataTable ldt_Accounts = clsDbase.GetData(connectionString, sql);

                    if (ldt_Accounts != null)
                    {
                        foreach (DataRow accRow in ldt_Accounts.Rows)
                        {
                            VisAccountDef accItem = new VisAccountDef();
                            accItem.Aid = clsDbase.ToInt32(accRow["AID"]);
                            accItem.ANa = clsDbase.ToString(accRow["ANa"]);
                            accItem.Note = clsDbase.ToString(accRow["Note"]);
                            accItem.BranchId = clsDbase.ToInt32(accRow["BranchId"]);
                            accsList.Add(accItem);
                        }
                    }
                }
            }
            catch (Exception exx1)
            {
            }

            return accsList;
        }

        /// <summary>
        /// Returns the customers joined to delegate workflow rows whose Did equals did. Errors are
        /// swallowed, so an empty list can mean no matching rows, no open connection or a failed
        /// query.
        /// </summary>
        public async Task<List<VisMobileCustomer>> LoadDelegateCustomersList(int did) {
            string connectionString = "";
            string sql = "";
            string strServerName = "";
            string strDatabaseName = "";
            string strUserName = "";
            string strPassword = "";
            string intSecurity = "";

            List<VisMobileCustomer> cusList = new List<VisMobileCustomer>();
            strServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            strDatabaseName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            strUserName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            strPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            int branchID = 0;
            try
            {
                // Converting the stored branch id is wrapped in its own try, so a value that
                // cannot be converted leaves branchID at 0 and the method goes on.
                branchID = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
            }
            catch(Exception exBid)
            {

            }
            intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                clsDbase.GetConnectionData(ref strServerName, ref strUserName, ref strPassword);
                connectionString = "Data Source=" + strServerName + ";Initial Catalog = " + strDatabaseName + ";User Id =" + strUserName + ";Password =" + strPassword + ";Connection Timeout=" + GetTimeOut() + intSecurity;
                clsDbase.Db_Connect(connectionString);

                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    // DISTINCT collapses workflow rows that repeat the same Did, Aid and customer
                    // fields. Customers are matched on c.AID = d.Aid, and did is put into the SQL
                    // text as an integer.
                    sql = $@"SELECT DISTINCT
                                d.Did, d.Aid, c.MID, c.ANa, c.ENa, c.MNo, c.TaxNum, c.EMail, c.Code, c.IdentityNumber,c.IdentityType,
	                            c.PostalCode,c.StreetName,c.AddStreetNumber, c.BuildingNumber,c.CityName,c.DistrictName, c.Phone
                            FROM tblDelegateWorkflow d
                            INNER JOIN tblCustSupp c ON c.AID = d.Aid
                            WHERE d.Did = {did}";
                    DataTable ldt_Customers = clsDbase.GetData(connectionString, sql);

                    if (ldt_Customers != null)
                    {
                        foreach (DataRow cusRow in ldt_Customers.Rows)
                        {
                            VisMobileCustomer cusItem = new VisMobileCustomer();
                            // In the mapping, MID becomes Id, ANa becomes NameOther, ENa becomes
                            // NameEnglish, MNo becomes Number, TaxNum becomes TaxIdNumber and
                            // EMail becomes Email; Phone becomes Mobile further down.
                            cusItem.Id = clsDbase.ToInt32(cusRow["MID"]);
                            cusItem.NameOther = clsDbase.ToString(cusRow["ANa"]);
                            cusItem.NameEnglish = clsDbase.ToString(cusRow["ENa"]);
                            cusItem.Number = clsDbase.ToString(cusRow["MNo"]);
                            cusItem.TaxIdNumber = clsDbase.ToString(cusRow["TaxNum"]);
                            cusItem.Email = clsDbase.ToString(cusRow["EMail"]);
                            cusItem.Code = clsDbase.ToString(cusRow["Code"]);
                            // The query returns this column as d.Aid, which is the workflow's
                            // account id. Because the join requires it to equal c.AID, it is also
                            // the customer's account id.
                            cusItem.Aid= clsDbase.ToInt32(cusRow["Aid"]);
                            cusItem.IdentityNumber = clsDbase.ToString(cusRow["IdentityNumber"]);
                            cusItem.IdentityType = clsDbase.ToString(cusRow["IdentityType"]);
                            cusItem.PostalCode= clsDbase.ToString(cusRow["PostalCode"]);
                            cusItem.StreetName= clsDbase.ToString(cusRow["StreetName"]);
                            cusItem.AddStreetNumber= clsDbase.ToString(cusRow["AddStreetNumber"]);
                            cusItem.BuildingNumber= clsDbase.ToString(cusRow["BuildingNumber"]);
                            cusItem.CityName= clsDbase.ToString(cusRow["CityName"]);
                            cusItem.DistrictName= clsDbase.ToString(cusRow["DistrictName"]);
                            cusItem.Mobile= clsDbase.ToString(cusRow["Phone"]);
                            cusList.Add(cusItem);
                        }
                    }
                }
            }
            catch (Exception exx1)
            {
            }

            return cusList;
        }

        /// <summary>
        /// Mirrors LoadAccountDefList for tblCList. Here the Preferences values are read only when
        /// the fallback runs, and Price is converted to double while SubCnt, IsMain and IsLocal are
        /// converted to int.
        /// </summary>
        public async Task<List<VisCurrencyInfo>> LoadCurrencyList()
        {
            string sql = "";
            string strServerName = "";
            string strDatabaseName = "";
            string strUserName = "";
            string strPassword = "";
            string intSecurity = "";

            List<VisCurrencyInfo> currenciesList = new List<VisCurrencyInfo>();
            // Both sources receive this same text, so each must provide all twelve listed columns.
            // A missing column throws during mapping.
            sql = @"SELECT CID, ANa, ENa, Code, SubNa, SubCnt, Price, IsMain, IsLocal, SANa, SENa, SubEa FROM tblCList";

            DataTable ldt_Curency = new DataTable();
            bool isLocalData = false;
            try
            {
                ldt_Curency = DatabaseManager.Instance.GetData(sql);

                if (ldt_Curency != null)
                {
                    // Like the account loader, this sets the flag before the loop. A non-null
                    // currency table, even an empty one, means the server is never queried.
                    isLocalData = true;
                    foreach (DataRow curRow in ldt_Curency.Rows)
                    {
                        VisCurrencyInfo curItem = new VisCurrencyInfo();
                        curItem.CID = clsDbase.ToInt32(curRow["CID"]);
                        curItem.ANa = clsDbase.ToString(curRow["ANa"]);
                        curItem.ENa = clsDbase.ToString(curRow["ENa"]);
                        curItem.Code = clsDbase.ToString(curRow["Code"]);
                        curItem.SubNa = clsDbase.ToString(curRow["SubNa"]);
                        curItem.SubCnt = clsDbase.ToInt32(curRow["SubCnt"]);
                        curItem.Price = clsDbase.ToDouble(curRow["Price"]);
                        curItem.IsMain = clsDbase.ToInt32(curRow["IsMain"]);
                        curItem.IsLocal = clsDbase.ToInt32(curRow["IsLocal"]);
                        curItem.SANa = clsDbase.ToString(curRow["SANa"]);
                        curItem.SENa = clsDbase.ToString(curRow["SENa"]);
                        curItem.SubEa = clsDbase.ToString(curRow["SubEa"]);
                        if (currenciesList == null)
                            currenciesList = new List<VisCurrencyInfo>();
                        currenciesList.Add(curItem);
                    };
                }
            }
            catch (Exception ex1)
            {
            }
            try
            {
                // The server is reached only when the first source returned null or threw before
                // the flag was set. Only on this path are the connection settings read.
                if (!isLocalData)
                {
                    strServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
                    strDatabaseName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
                    strUserName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
                    strPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
                    intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
                    clsDbase.GetConnectionData(ref strServerName, ref strUserName, ref strPassword);

                    // The connection string has the same layout as in the other methods. The using
                    // block closes the connection whether the reader loop ends normally or throws.
                    using (SqlConnection connection = new SqlConnection("Data Source=" + strServerName + ";Initial Catalog = " + strDatabaseName + ";User Id =" + strUserName + ";Password =" + strPassword + ";Connection Timeout=" + GetTimeOut() + intSecurity))
                    {
                        connection.Open();
                        SqlDataReader reader = (new SqlCommand(sql, connection)).ExecuteReader();
                        while (reader.Read())
                        {
                            VisCurrencyInfo curItem = new VisCurrencyInfo();
                            curItem.CID = clsDbase.ToInt32(reader["CID"]);
                            curItem.ANa = clsDbase.ToString(reader["ANa"]);
                            curItem.ENa = clsDbase.ToString(reader["ENa"]);
                            curItem.Code = clsDbase.ToString(reader["Code"]);
                            curItem.SubNa = clsDbase.ToString(reader["SubNa"]);
                            curItem.SubCnt = clsDbase.ToInt32(reader["SubCnt"]);
                            curItem.Price = clsDbase.ToDouble(reader["Price"]);
                            curItem.IsMain = clsDbase.ToInt32(reader["IsMain"]);
                            curItem.IsLocal = clsDbase.ToInt32(reader["IsLocal"]);
                            curItem.SANa = clsDbase.ToString(reader["SANa"]);
                            curItem.SENa = clsDbase.ToString(reader["SENa"]);
                            curItem.SubEa = clsDbase.ToString(reader["SubEa"]);
                            currenciesList.Add(curItem);
                        }

                    }
                }
                // Returning here skips the final return, which is reached only after the alert in
                // the catch block.
                return await Task.FromResult(currenciesList);
            }
            catch (Exception exx1)
            {
                // The same substitutions as in LoadAccountDefList are applied before the message
                // is displayed. Rows added before the error remain in currenciesList.
                string exMsg = exx1.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", exMsg, "Ok");
            }

            return currenciesList;
        }

        /// <summary>
        /// Server-only counterpart of LoadCurrencyList. It uses the shared connection checked
        /// through clsModule.DB_SQLConn, shows no alert, and returns an empty list on any failure
        /// before rows are mapped.
        /// </summary>
        public async Task<List<VisCurrencyInfo>> GetServerCurrencies()
        {
            string connectionString = "";
            string sql = "";
            string strServerName = "";
            string strDatabaseName = "";
            string strUserName = "";
            string strPassword = "";
            string intSecurity = "";

            List<VisCurrencyInfo> currenciesList = new List<VisCurrencyInfo>();
            strServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            strDatabaseName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            strUserName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            strPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            try
            {
                clsDbase.GetConnectionData(ref strServerName, ref strUserName, ref strPassword);
                connectionString = "Data Source=" + strServerName + ";Initial Catalog = " + strDatabaseName + ";User Id =" + strUserName + ";Password =" + strPassword + ";Connection Timeout=" + GetTimeOut() + intSecurity;
                clsDbase.Db_Connect(connectionString);

                // Nothing is queried unless the shared connection opened by Db_Connect is Open.
                // Otherwise the empty list is returned.
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    sql = "SELECT CID, ANa, ENa, Code, SubNa, SubCnt, Price, IsMain, IsLocal, SANa, SENa, SubEa FROM tblCList";
                    DataTable ldt_Curency = clsDbase.GetData(connectionString, sql);

                    if (ldt_Curency != null)
                    {
                        foreach (DataRow curRow in ldt_Curency.Rows)
                        {
                            VisCurrencyInfo curItem = new VisCurrencyInfo();
                            curItem.CID = clsDbase.ToInt32(curRow["CID"]);
                            curItem.ANa = clsDbase.ToString(curRow["ANa"]);
                            curItem.ENa = clsDbase.ToString(curRow["ENa"]);
                            curItem.Code = clsDbase.ToString(curRow["Code"]);
                            curItem.SubNa = clsDbase.ToString(curRow["SubNa"]);
                            curItem.SubCnt = clsDbase.ToInt32(curRow["SubCnt"]);
                            curItem.Price = clsDbase.ToDouble(curRow["Price"]);
                            curItem.IsMain = clsDbase.ToInt32(curRow["IsMain"]);
                            curItem.IsLocal = clsDbase.ToInt32(curRow["IsLocal"]);
                            curItem.SANa = clsDbase.ToString(curRow["SANa"]);
                            curItem.SENa = clsDbase.ToString(curRow["SENa"]);
                            curItem.SubEa = clsDbase.ToString(curRow["SubEa"]);
                            currenciesList.Add(curItem);
                        }
                    }
                }
            }
            catch (Exception exx1)
            {
            }

            return currenciesList;
        }
    }
}

/*
 * Reads account lists and voucher property settings from a SQL Server database and inserts a new
 * invoice header row, as part of the partial VisDatabase class. Each method builds its own
 * connection string from stored preferences (server, catalog, user, password, integrated-security
 * flag), lets clsDbase.GetConnectionData adjust server, user and password through ref, and appends
 * GetTimeOut as the connection timeout. LoadAccountsList and LoadAccountCreditsList open their own
 * SqlConnection. getAllAccountSalesAsync, LoadAllVoucherProperty and InsertInvoiceEntry call
 * clsDbase.Db_Connect and then check or use the shared clsModule.DB_SQLConn, so they depend on
 * that call leaving it open. Only LoadAccountsList tries DatabaseManager.Instance first, and it
 * queries the server only when that local read fails. Database errors are caught inside each
 * method and end in an empty or partial list, or the string "0", sometimes after an alert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Text.Json;

namespace lanreTor.ServicesDB;
public partial class VisDatabase : IVisDatabase
{
    #region "Accounts"
    /// <summary>
    /// Get all accounts from the local database, otherwise from the server
    /// </summary>
    /// <returns></returns>
    async public Task<List<VisAccounts>> LoadAccountsList()
    {
        // The server connection fields stay empty unless the local read fails and the server
        // fallback below fills them.
        string strSql = "";
        int BranchProp = 0;
        string strServerName = "";
        string strServerData = "";
        string strServerSql = "";
        string strServerPass = "";

        // objAccount is returned on every path, so callers get whatever rows were gathered before
        // an error ended the method.
        List<VisAccounts> objAccount = new List<VisAccounts>();
        bool blnLoaded = false;
        DataTable dtbl = new DataTable();
        try
        {
            // The branch filter comes from the UBranchPropId preference. If conversion throws, the
            // empty catch leaves BranchProp at 0, which selects the unfiltered query.
            BranchProp = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
        }
        catch (Exception ex)
        { }
        try
        {
            // Example: with UBranchPropId "3", the second query keeps accounts whose tblCustSupp
            // row has BranchID 0 or 3, and with 0 all branches are returned. Both queries exclude
            // AType 32 and 2 and sort by ANa, then ENa. DISTINCT removes identical rows that the
            // JOIN to tblCustSupp can repeat.
            if (BranchProp == 0)
            {
                strSql = "SELECT \r\n                                    distinct a.Aid, a.Ano, a.ANa, a.ENa, a.debt, a.Credit, a.AType, a.Paid, c.TaxNum \r\n                                FROM tblAccounts a JOIN tblCustSupp c ON a.AID = c.AID \r\n                                WHERE Atype <> 32 AND Atype <> 2\r\n                                ORDER BY a.ANa, a.ENa";
            }
            else
            {
                strSql = string.Format("SELECT \r\n                                    distinct a.Aid, a.Ano, a.ANa, a.ENa, a.debt, a.Credit, a.AType, a.Paid, c.TaxNum \r\n                                FROM tblAccounts a JOIN tblCustSupp c ON a.AID = c.AID \r\n                                WHERE Atype <> 32 AND Atype <> 2 AND (c.BranchID =0 OR c.BranchID={0})\r\n                                ORDER BY a.ANa, a.ENa", BranchProp);
            }

            try
            {
                // The local DatabaseManager is tried first. blnLoaded becomes true whenever
                // GetData returns a non-null table, even an empty one, so only a null result or an
                // exception from GetData leads to the server query.
                dtbl = DatabaseManager.Instance.GetData(strSql);
                if (dtbl != null)
                {
                    blnLoaded = true;
                    // Each field is converted with clsDbase helpers. The same mapping is repeated
                    // for the server reader below, so a change to the columns must be made in both
                    // places.
                    foreach (DataRow Row in dtbl.Rows)
                    {
                        VisAccounts visAccounts = new VisAccounts();
                        visAccounts.Aid = clsDbase.ToInt32(Row["Aid"]);
                        visAccounts.ANa = clsDbase.ToString(Row["ANa"]);
                        visAccounts.ENa = clsDbase.ToString(Row["ENa"]);
                        visAccounts.Debt = clsDbase.ToDouble(Row["Debt"]);
                        visAccounts.Credit = clsDbase.ToDouble(Row["Credit"]);
                        visAccounts.AType = clsDbase.ToInt32(Row["AType"]);
                        visAccounts.Paid = clsDbase.ToInt32(Row["Paid"]);
                        visAccounts.TaxNum = clsDbase.ToString(Row["TaxNum"]);
                        objAccount.Add(visAccounts);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Server fallback: the same strSql runs against SQL Server with the connection
            // settings saved in preferences.
            if (!blnLoaded)
            {
                strServerName = Preferences.Get("visServerName", "");
                strServerData = Preferences.Get("visServerDataName", "");
                strServerSql = Preferences.Get("visSqlName", "");
                strServerPass = Preferences.Get("visSqlPassword", "");
                // Only the stored value "1" appends Integrated Security=True. Any other value
                // keeps the user id and password login.
                string security = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
                // The ref arguments let GetConnectionData replace the server name, user and
                // password before the connection string is built from them.
                clsDbase.GetConnectionData(ref strServerName, ref strServerSql, ref strServerPass);

                string strConn = "Data Source=" + strServerName + ";Initial Catalog = " + strServerData + ";User Id =" + strServerSql + ";Password =" + strServerPass + ";Connection Timeout=" + GetTimeOut() + security;
                // The using block disposes the connection when the block ends, also when Open,
                // ExecuteReader or Read throws. The exception then reaches the outer catch.
                using (SqlConnection sqlConnection = new SqlConnection(strConn))
                {
                    sqlConnection.Open();
                    SqlCommand Cmd = new SqlCommand(strSql, sqlConnection);
                    SqlDataReader objReader = Cmd.ExecuteReader();


                    while (objReader.Read())
                    {
                        VisAccounts visAccounts = new VisAccounts();
                        visAccounts.Aid = clsDbase.ToInt32(objReader["Aid"]);
                        visAccounts.ANa = clsDbase.ToString(objReader["ANa"]);
                        visAccounts.ENa = clsDbase.ToString(objReader["ENa"]);
                        visAccounts.Debt = clsDbase.ToDouble(objReader["Debt"]);
                        visAccounts.Credit = clsDbase.ToDouble(objReader["Credit"]);
                        visAccounts.AType = clsDbase.ToInt32(objReader["AType"]);
                        visAccounts.Paid = clsDbase.ToInt32(objReader["Paid"]);
                        visAccounts.TaxNum = clsDbase.ToString(objReader["TaxNum"]);
                        objAccount.Add(visAccounts);
                    }
                }
            }
            // Task.FromResult wraps the finished list. The database work above runs synchronously
            // on the calling thread before anything is awaited.
            return await Task.FromResult(objAccount);
        }
        catch (Exception ex)
        {
            // Before the message is shown, a fixed server string and the credential strings are
            // replaced with generic labels.
            string ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");

            // The alert is awaited on Application.Current.MainPage. The method then returns the
            // list built so far instead of rethrowing.
            await Application.Current.MainPage.DisplayAlert("Error saving", ss, "Ok");

            return await Task.FromResult(objAccount);
        }

    }
    /// <summary>
    /// Get all sales ccounts
    /// </summary>
    /// <returns></returns>
    /// 
    async public Task<List<VisAccounts>> getAllAccountSalesAsync()
    {
        string strConn = "";
        string strServerName = "";
        string strServerData = "";
        string strServerSql = "";
        string strServerPass = "";
        string strSql = "";
        int BranchProp = 0;

        List<VisAccounts> objAccount = new List<VisAccounts>();
        // The preferences are read before the try block, so only the code after it is covered by
        // the empty catch.
        strServerName = Preferences.Get("visServerName", "");
        strServerData = Preferences.Get("visServerDataName", "");
        strServerSql = Preferences.Get("visSqlName", "");
        strServerPass = Preferences.Get("visSqlPassword", "");
        try
        {
            // This is the same branch conversion as in LoadAccountsList. A failure leaves 0, so no
            // branch filter is applied.
            BranchProp = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
        }
        catch (Exception ex)
        { }
        string security = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
        try
        {
            clsDbase.GetConnectionData(ref strServerName, ref strServerSql, ref strServerPass);

            strConn = "Data Source=" + strServerName + ";Initial Catalog = " + strServerData + ";User Id =" + strServerSql + ";Password =" + strServerPass + ";Connection Timeout=" + GetTimeOut() + security;
            // Db_Connect receives the connection string, and the following check reads the shared
            // clsModule.DB_SQLConn. If that connection is not open, nothing is queried and an
            // empty list is returned.
            clsDbase.Db_Connect(strConn);
            if (clsModule.DB_SQLConn.State == ConnectionState.Open)
            {
                // The filters match LoadAccountsList, but this query has no ORDER BY, so rows come
                // in whatever order the server returns them.
                if (BranchProp == 0)
                {
                    strSql = "SELECT \r\n                                    distinct a.Aid, a.Ano, a.ANa, a.ENa, a.debt, a.Credit, a.AType, a.Paid, c.TaxNum \r\n                                FROM tblAccounts a JOIN tblCustSupp c ON a.AID = c.AID \r\n                                WHERE Atype <> 32 AND Atype <> 2";
                }
                else
                {
                    strSql = string.Format("SELECT \r\n                                    distinct a.Aid, a.Ano, a.ANa, a.ENa, a.debt, a.Credit, a.AType, a.Paid, c.TaxNum \r\n                                FROM tblAccounts a JOIN tblCustSupp c ON a.AID = c.AID \r\n                                WHERE Atype <> 32 AND Atype <> 2 AND (c.BranchID =0 OR c.BranchID={0})", BranchProp);
                }


                // This GetData overload takes the connection string along with the query. A null
                // table leaves the list empty.
                DataTable dtbl = clsDbase.GetData(strConn, strSql);
                if (dtbl != null)
                {
                    foreach (DataRow Row in dtbl.Rows)
                    {
                        VisAccounts visAccounts = new VisAccounts();
                        visAccounts.Aid = clsDbase.ToInt32(Row["Aid"]);
                        visAccounts.ANa = clsDbase.ToString(Row["ANa"]);
                        visAccounts.ENa = clsDbase.ToString(Row["ENa"]);
                        visAccounts.Debt = clsDbase.ToDouble(Row["Debt"]);
                        visAccounts.Credit = clsDbase.ToDouble(Row["Credit"]);
                        visAccounts.AType = clsDbase.ToInt32(Row["AType"]);
                        visAccounts.Paid = clsDbase.ToInt32(Row["Paid"]);
                        visAccounts.TaxNum = clsDbase.ToString(Row["TaxNum"]);
                        objAccount.Add(visAccounts);
                    }
                }
            }
        }
        catch (Exception ex)
        {
        }
        // The method has no await, so it completes synchronously. Errors are swallowed without an
        // alert, unlike LoadAccountsList.
        return objAccount;

    }


    /// <summary>
    /// Get Delegate accounts
    /// </summary>
    /// <param name="did"></param>
    /// <returns></returns>
    /// 
    async public Task<List<VisAccounts>> LoadAccountCreditsList(int did)
    {
        string strServerName = "";
        string strServerData = "";
        string strServerSql = "";
        string strServerPass = "";

        List<VisAccounts> objAccount = new List<VisAccounts>();
        strServerName = Preferences.Get("visServerName", "");
        strServerData = Preferences.Get("visServerDataName", "");
        strServerSql = Preferences.Get("visSqlName", "");
        strServerPass = Preferences.Get("visSqlPassword", "");
        // As elsewhere, a stored "1" switches the connection to integrated security.
        string security = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
        try
        {
            // The ref arguments let GetConnectionData adjust the server, user and password taken
            // from preferences.
            clsDbase.GetConnectionData(ref strServerName, ref strServerSql, ref strServerPass);

            string strConn = "Data Source=" + strServerName + ";Initial Catalog = " + strServerData + ";User Id =" + strServerSql + ";Password =" + strServerPass + ";Connection Timeout=" + GetTimeOut() + security;

            // did is formatted into the query as an integer. For example, did 5 gives c.Did =5,
            // which keeps only accounts joined to tblDelegateCredits rows for that value. TaxNum
            // is not selected here.
            string strSql = string.Format("SELECT \r\n                                distinct a.Aid, a.Ano, a.ANa, a.ENa, a.debt, a.Credit, a.AType, a.Paid \r\n                            FROM tblAccounts a JOIN tblDelegateCredits c ON a.AID = c.AID \r\n                            WHERE Atype <> 32 AND Atype <> 2 AND c.Did ={0}\r\n                            ORDER BY a.ANa, a.ENa", did);
            // This method uses its own connection, which is disposed when the block ends, so the
            // shared clsModule.DB_SQLConn is not involved.
            using (SqlConnection sqlConnection = new SqlConnection(strConn))
            {
                sqlConnection.Open();
                SqlCommand Cmd = new SqlCommand(strSql, sqlConnection);
                SqlDataReader objReader = Cmd.ExecuteReader();


                while (objReader.Read())
                {
                    VisAccounts visAccounts = new VisAccounts();
                    visAccounts.Aid = clsDbase.ToInt32(objReader["Aid"]);
                    visAccounts.ANa = clsDbase.ToString(objReader["ANa"]);
                    visAccounts.ENa = clsDbase.ToString(objReader["ENa"]);
                    visAccounts.Debt = clsDbase.ToDouble(objReader["Debt"]);
                    visAccounts.Credit = clsDbase.ToDouble(objReader["Credit"]);
                    visAccounts.AType = clsDbase.ToInt32(objReader["AType"]);
                    visAccounts.Paid = clsDbase.ToInt32(objReader["Paid"]);
                    // TaxNum is set to an empty string because the query does not return that
                    // column. Reading objReader["TaxNum"] would throw IndexOutOfRangeException.
                    visAccounts.TaxNum = "";
                    objAccount.Add(visAccounts);
                }
            }
            return await Task.FromResult(objAccount);


        }
        catch (Exception ex)
        {
            // The same replacements as in LoadAccountsList are applied to the message before the
            // alert. The accounts read before the failure are then returned.
            string ss = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");

            await Application.Current.MainPage.DisplayAlert("Error saving", ss, "Ok");

            return await Task.FromResult(objAccount);
        }

    }

    #endregion
    #region "Properties Entry : Vouchers"

    /// <summary>
    /// Loads every tblPropEntry row without any filter into VisPropVoucherList objects, going
    /// through the shared connection opened by Db_Connect. The list is empty if that connection is
    /// not open, if GetData returns null, or if an exception occurs before any row is added. It is
    /// partial if a conversion fails partway through the rows.
    /// </summary>
    async public Task<List<VisPropVoucherList>> LoadAllVoucherProperty()
    {
        string strConn = "";
        string strServerName = "";
        string strServerData = "";
        string strServerSql = "";
        string strServerPass = "";
        string strSql = "";

        List<VisPropVoucherList> objProp = new List<VisPropVoucherList>();
        strServerName = Preferences.Get("visServerName", "");
        strServerData = Preferences.Get("visServerDataName", "");
        strServerSql = Preferences.Get("visSqlName", "");
        strServerPass = Preferences.Get("visSqlPassword", "");
        string security = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
        try
        {
            clsDbase.GetConnectionData(ref strServerName, ref strServerSql, ref strServerPass);

            strConn = "Data Source=" + strServerName + ";Initial Catalog = " + strServerData + ";User Id =" + strServerSql + ";Password =" + strServerPass + ";Connection Timeout=" + GetTimeOut() + security;
            // The check after this call depends on Db_Connect leaving clsModule.DB_SQLConn open
            // for this connection string.
            clsDbase.Db_Connect(strConn);
            if (clsModule.DB_SQLConn.State == ConnectionState.Open)
            {
                // Each column named here is read by name below, so a column removed from this list
                // makes that Row[...] lookup throw, and the catch then ends the loop.
                strSql = "SELECT PRID, ZPRID, PRnum, ANa, ENa, SANa, SENa, Book, TP, Ord, Opt1, Opt2, Fld1, Fld2, AIDdis, AIDadd, AIDbox, AIDcost, Fnum, CID, IsMain, ProjID, UserID, Note, AIDEx, AIDExCom, rptFile, BranchID, PrnHeader, PrnFooter FROM tblPropEntry";

                DataTable dtbl = clsDbase.GetData(strConn, strSql);
                if (dtbl != null)
                {
                    foreach (DataRow Row in dtbl.Rows)
                    {
                        VisPropVoucherList visTmp = new VisPropVoucherList();
                        // IDs, codes and flags are converted with ToInt32, and names, numbers and
                        // text with ToString. PrnHeader and PrnFooter are the only properties here
                        // set without a Get prefix.
                        visTmp.GetPRID = clsDbase.ToInt32(Row["PRID"]);
                        visTmp.GetZPRID = clsDbase.ToInt32(Row["ZPRID"]);
                        visTmp.GetPRnum = clsDbase.ToString(Row["PRnum"]);
                        visTmp.GetANa = clsDbase.ToString(Row["ANa"]);
                        visTmp.GetENa = clsDbase.ToString(Row["ENa"]);
                        visTmp.GetSANa = clsDbase.ToString(Row["SANa"]);
                        visTmp.GetSENa = clsDbase.ToString(Row["SENa"]);
                        visTmp.GetBook = clsDbase.ToString(Row["Book"]);
                        visTmp.GetTp = clsDbase.ToInt32(Row["TP"]);
                        visTmp.GetOrd = clsDbase.ToInt32(Row["Ord"]);
                        visTmp.GetOpt1 = clsDbase.ToInt32(Row["Opt1"]);
                        visTmp.GetOpt2 = clsDbase.ToInt32(Row["Opt2"]);
                        visTmp.GetFld1 = clsDbase.ToInt32(Row["Fld1"]);
                        visTmp.GetFld2 = clsDbase.ToInt32(Row["Fld2"]);
                        visTmp.GetAIDdis = clsDbase.ToInt32(Row["AIDdis"]);
                        visTmp.GetAIDadd = clsDbase.ToInt32(Row["AIDadd"]);
                        visTmp.GetAIDbox = clsDbase.ToInt32(Row["AIDbox"]);
                        visTmp.GetAIDCost = clsDbase.ToInt32(Row["AIDcost"]);
                        visTmp.GetFNum = clsDbase.ToString(Row["Fnum"]);
                        visTmp.GetCID = clsDbase.ToInt32(Row["CID"]);
                        visTmp.GetIsMain = clsDbase.ToInt32(Row["IsMain"]);
                        visTmp.GetProjId = clsDbase.ToInt32(Row["ProjID"]);
                        visTmp.GetUserId = clsDbase.ToInt32(Row["UserID"]);
                        visTmp.GetNote = clsDbase.ToString(Row["Note"]);
                        visTmp.GetAIDEx = clsDbase.ToInt32(Row["AIDEx"]);
                        visTmp.GetAIDExCom = clsDbase.ToInt32(Row["AIDExCom"]);
                        visTmp.GetRptFile = clsDbase.ToString(Row["rptFile"]);
                        visTmp.GetBranchID = clsDbase.ToInt32(Row["BranchID"]);
                        visTmp.PrnHeader = clsDbase.ToString(Row["PrnHeader"]);
                        visTmp.PrnFooter = clsDbase.ToString(Row["PrnFooter"]);
                        objProp.Add(visTmp);
                    }
                }
            }
        }
        catch (Exception ex)
        {

        }
        // The method never awaits, so it returns synchronously with the rows collected before any
        // error.
        return objProp;
    }
    #endregion
    #region "Invoice Cart"

    /// <summary>
    /// Insert new posted Invoice to database
    /// </summary>
    /// <param name="GetPropId"></param>
    /// <param name="GetTp"></param>
    /// <param name="FNum"></param>
    /// <returns></returns>
    async public Task<string> InsertInvoiceEntry(int GetPropId, int GetTp , string FNum)
    {
        // "0" is the result whenever no insert happens: the shared connection is not open, or an
        // exception was caught.
        string results = "0";

        try
        {

            string strServerName = Preferences.Get("visServerName", "");
            string strServerData = Preferences.Get("visServerDataName", "");
            string strServerSql = Preferences.Get("visSqlName", "");
            string strServerPass = Preferences.Get("visSqlPassword", "");
            // The remaining values here configure the connection built below. Only the
            // integrated-security flag changes its form.
            string casher = Preferences.Get("UserCashId", "");
            string security = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            // The ref arguments let GetConnectionData replace the server, user and password before
            // they are joined into strConn.
            clsDbase.GetConnectionData(ref strServerName, ref strServerSql, ref strServerPass);

            string strConn = "Data Source=" + strServerName + ";Initial Catalog = " + strServerData + ";User Id =" + strServerSql + ";Password =" + strServerPass + ";Connection Timeout=" + GetTimeOut() + security;
            // The INSERT below runs on the shared clsModule.DB_SQLConn, so it happens only if
            // Db_Connect leaves that connection open.
            clsDbase.Db_Connect(strConn);
            if (clsModule.DB_SQLConn.State == ConnectionState.Open)
            {
                string strSql = "";
                // Each column is paired by position with a placeholder in VALUES. Each placeholder
                // needs a matching Parameters.Add below, or SqlClient fails and the catch shows
                // the error.
                strSql = "Insert into tblInvEntry(VNDate, VNTime, InvID, PRefID, PN, TotalTaxDis, TPNetTotal, AddingTotal, TotalDisAft, TotalVal, TotalVAT, NetTotal, AvrgTax, AID, PrnHeader, PrnFooter, Essential, SA_NA, SA_EN, SA_EAdd, SA_EBuild, SA_ECity, SA_EDist, A_NA, A_EN, A_EAdd, A_EBuild, A_ECity, A_EDist, EnterPrise_ID, CashierID, EditID, Fnum1, Mcode1,  TPCurrency, TPCurrVal, ProjID, Note, ZINVID, VDesc, BranchPropId)" +
                        "values(@VNDate, @VNTime, @InvID, @PRefID, @PN, @TotalTaxDis, @TPNetTotal, @AddingTotal, @TotalDisAft, @TotalVal, @TotalVAT, @NetTotal, @AvrgTax, @AID, @PrnHeader, @PrnFooter, @Essential, @SA_NA, @SA_EN, @SA_EAdd, @SA_EBuild, @SA_ECity, @SA_EDist, @A_NA, @A_EN, @A_EAdd, @A_EBuild, @A_ECity, @A_EDist, @EnterPrise_ID, @CashierID, @EditID, @Fnum1, @Mcode1,  @TPCurrency, @TPCurrVal, @ProjID, @Note, @ZINVID, @VDesc, @BranchPropId)";

                // The command is bound to the shared connection checked just above, not to a
                // connection of its own.
                SqlCommand objCmdAcc = new SqlCommand(strSql, clsModule.DB_SQLConn);
                // VNDate and VNTime both take the device's local clock through separate
                // DateTime.Now calls.
                objCmdAcc.Parameters.Add("@VNDate", SqlDbType.DateTime).Value = DateTime.Now;
                objCmdAcc.Parameters.Add("@VNTime", SqlDbType.DateTime).Value = DateTime.Now;
                // Only InvID (from GetTp), PRefID (from GetPropId), PN (from FNum) and
                // BranchPropId carry caller or preference data. Every total, account, address and
                // ID field below is bound to 0 or an empty string.
                objCmdAcc.Parameters.Add("@InvID", SqlDbType.Int).Value = GetTp;
                objCmdAcc.Parameters.Add("@PRefID", SqlDbType.Int).Value = GetPropId;
                // The NVarChar parameter is added without a size, so SqlClient takes the size from
                // the FNum value.
                objCmdAcc.Parameters.Add("@PN", SqlDbType.NVarChar).Value = FNum;
                objCmdAcc.Parameters.Add("@TotalTaxDis", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@TPNetTotal", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@AddingTotal", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@TotalDisAft", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@TotalVal", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@TotalVAT", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@NetTotal", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@AvrgTax", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@AID", SqlDbType.Int).Value = 0;
                objCmdAcc.Parameters.Add("@PrnHeader", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@PrnFooter", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@Essential", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@SA_NA", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@SA_EN", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@SA_EAdd", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@SA_EBuild", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@SA_ECity", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@SA_EDist", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@A_NA", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@A_EN", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@A_EAdd", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@A_EBuild", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@A_ECity", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@A_EDist", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@EnterPrise_ID", SqlDbType.Int).Value = 0;
                objCmdAcc.Parameters.Add("@CashierID", SqlDbType.Int).Value = 0;
                objCmdAcc.Parameters.Add("@EditID", SqlDbType.Int).Value = 0;
                // Fnum1, Mcode1, TPCurrency and TPCurrVal are bound as Float with the value 0.
                objCmdAcc.Parameters.Add("@Fnum1", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@Mcode1", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@TPCurrency", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@TPCurrVal", SqlDbType.Float).Value = 0;
                objCmdAcc.Parameters.Add("@ProjID", SqlDbType.Int).Value = 0;
                objCmdAcc.Parameters.Add("@Note", SqlDbType.NVarChar).Value = "";
                objCmdAcc.Parameters.Add("@ZINVID", SqlDbType.Int).Value = 0;
                objCmdAcc.Parameters.Add("@VDesc", SqlDbType.NVarChar).Value = "";
                // The branch id preference is parsed to an integer before binding. A missing or
                // unparsable preference gives 0 here.
                objCmdAcc.Parameters.Add("@BranchPropId", SqlDbType.Int).Value = int.TryParse(Preferences.Get("UBranchPropId", ""), out int branchPropId) ? branchPropId : 0;

                // The result is the number of rows affected by the INSERT, so a successful insert
                // returns a value other than "0".
                results = objCmdAcc.ExecuteNonQuery().ToString();

            }

        }
        catch (Exception ex)
        {
            // The error is shown through UserDialogs with the shared caption texts. HideLoading
            // then closes any loading indicator still showing, and results stays "0".
            await UserDialogs.Instance.AlertAsync(clsModule.mCaptionError, ex.Message, clsModule.mCaptionOK);
            UserDialogs.Instance.HideLoading();
        }
        // On success this is the row count from ExecuteNonQuery as text, for example "1" for one
        // inserted row.
        return results;
    }




    #endregion
}

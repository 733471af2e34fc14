/*
 * Reads branch permissions, offline report definitions and a customer's credit figures from SQL
 * Server, and maps each result row onto a model object. Each method that goes to the server builds
 * the same connection string. It takes the server, database, user and password from Preferences,
 * passes them through clsDbase.GetConnectionData and opens the shared connection with
 * clsDbase.Db_Connect. It queries only when clsModule.DB_SQLConn reports Open. The permission
 * loader first tries DatabaseManager.Instance and takes this route only when that attempt yields
 * no table. Exceptions are caught inside each method and shown as an alert on the current main
 * page, so callers get an empty or partly filled result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        // ========== Permissions
        public async Task<List<VisBranchPerm>> LoadBranchPermissionListAsync()
        {
            // Returns every tblBranchPerm row as a VisBranchPerm, with its five columns read as
            // integers. An empty list comes back when neither source yields a table or when an
            // error is caught.
            string Data_Connect = "", ServerName, ServerDataName, SQLName, SQLPassword, ST = "";
            List<VisBranchPerm> rows = new List<VisBranchPerm>();
            DataTable dt = new DataTable();
            bool isPost;
            try
            {
                // isPost records whether the DatabaseManager route produced a table. It stays
                // false when GetData returns null or throws, and those exceptions are swallowed so
                // that the direct connection below is tried instead.
                isPost = false;
                string sql = "SELECT Cid, Tp, Com, Kind, Lic FROM tblBranchPerm";
                try
                {
                    dt = DatabaseManager.Instance.GetData(sql);
                    if (dt != null)
                    {
                        // isPost is set before the loop. If a row conversion throws, the empty
                        // catch swallows it and the rows read so far are returned without trying
                        // the fallback.
                        isPost = true;
                        foreach (DataRow row in dt.Rows)
                        {
                            VisBranchPerm r = new VisBranchPerm();
                            r.Cid = clsDbase.ToInt32(row["Cid"]);
                            r.Tp = clsDbase.ToInt32(row["Tp"]);
                            r.Com = clsDbase.ToInt32(row["Com"]);
                            r.Kind = clsDbase.ToInt32(row["Kind"]);
                            r.Lic = clsDbase.ToInt32(row["Lic"]);
                            if (rows == null)
                                rows = new System.Collections.Generic.List<VisBranchPerm>();
                            rows.Add(r);
                        }
                    }
                    else
                        isPost = false;
                }
                catch (Exception) { }

                // A non-null table counts as success even with zero rows, so an empty permission
                // table returns an empty list here.
                if (isPost)
                    return rows;

                ServerName = Preferences.Get("visServerName", "");
                ServerDataName = Preferences.Get("visServerDataName", "");
                SQLName = Preferences.Get("visSqlName", "");
                SQLPassword = Preferences.Get("visSqlPassword", "");
                // The suffix is appended only when the stored value is exactly "1". Any other
                // value, including a missing key, adds nothing.
                ST = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
                // The arguments are passed by ref, so this call may replace the server name, user
                // name and password read from Preferences before they go into the connection
                // string.
                clsDbase.GetConnectionData(ref ServerName, ref SQLName, ref SQLPassword);

                // Example: with server S, database D, user U, password P and a timeout of 30, the
                // string reads Data Source=S;Initial Catalog = D;User Id =U;Password =P;Connection
                // Timeout=30, followed by the integrated security suffix when it is enabled.
                Data_Connect = "Data Source=" + ServerName + ";Initial Catalog = " + ServerDataName + ";User Id =" + SQLName + ";Password =" + SQLPassword + ";Connection Timeout=" + GetTimeOut().ToString() + ST;
                clsDbase.Db_Connect(Data_Connect);
                // Db_Connect must run first because this check reads the shared connection it
                // opens. When the connection is not Open, the method returns the empty list
                // without showing an alert.
                if (clsModule.DB_SQLConn.State == System.Data.ConnectionState.Open)
                {
                    dt = clsDbase.GetData(Data_Connect, sql);
                    if (dt != null)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            VisBranchPerm r = new VisBranchPerm();
                            r.Cid = clsDbase.ToInt32(row["Cid"]);
                            r.Tp = clsDbase.ToInt32(row["Tp"]);
                            r.Com = clsDbase.ToInt32(row["Com"]);
                            r.Kind = clsDbase.ToInt32(row["Kind"]);
                            r.Lic = clsDbase.ToInt32(row["Lic"]);
                            rows.Add(r);
                        }
                    }
                    else
                    {
                        // A null table raises an alert but still returns the list, which is empty
                        // at this point.
                        await Application.Current.MainPage.DisplayAlert("Error", "Load Users Permission list!", "Ok");
                    }
                }
                return rows;
            }
            catch (Exception ex)
            {
                // Three fixed substrings in the exception text are swapped for the labels Server
                // 3, User and Pass before the message is shown. The same substitution appears in
                // the other three methods.
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
            return rows;
        }

        // ========== Offline Reports


        public async Task<List<VisMobileReportData>> LoadAllReportsListAsync()
        {
            // Loads every offline report definition, one VisMobileReportData per tblReportsOffline
            // row. Each carries its header and footer layout plus the column titles and names of
            // its detail rows.
            string Data_Connect = "", ServerName, ServerDataName, SQLName, SQLPassword, ST = "";
            List<VisMobileReportData> rows = new List<VisMobileReportData>();
            DataTable dt;

            // Preferences are read before the try, so only the steps from GetConnectionData onward
            // fall under the catch.
            ServerName = Preferences.Get("visServerName", "");
            ServerDataName = Preferences.Get("visServerDataName", "");
            SQLName = Preferences.Get("visSqlName", "");
            SQLPassword = Preferences.Get("visSqlPassword", "");
            ST = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            try
            {
                clsDbase.GetConnectionData(ref ServerName, ref SQLName, ref SQLPassword);

                Data_Connect = "Data Source=" + ServerName + ";Initial Catalog = " + ServerDataName + ";User Id =" + SQLName
                    + ";Password =" + SQLPassword + ";Connection Timeout=" + GetTimeOut().ToString() + ST;
                clsDbase.Db_Connect(Data_Connect);
                if (clsModule.DB_SQLConn.State == System.Data.ConnectionState.Open)
                {

                    // Each FOR XML PATH('') subquery joins the matching tblReportOfflineDetail
                    // values into one string with '~' after each part, so headers Name and Qty
                    // give Name~Qty~. With no ORDER BY, the order of the parts is not fixed, and
                    // XML-special characters such as & come back escaped. A report with no detail
                    // rows gets NULL from the subquery.
                    string sql = "SELECT r.ID,r.Rid,r.ANa,r.ENa,r.ReportHeader,r.ReportFooter,r.Rpt_Options1,r.LHead1,r.MHead1,r.RHead1,r.Footer1,r.Footer2,r.Footer3, r.HeaderHi, r.FooterHi, " +
                            "ColumnsTitle =(SELECT ColHeader + '~' FROM tblReportOfflineDetail WHERE ReportOfflineId =r.Id FOR XML PATH('')), " +
                            "ColumnsName = (SELECT ColName + '~' FROM tblReportOfflineDetail WHERE ReportOfflineId = r.Id FOR XML PATH('')) FROM tblReportsOffline r";
                    
                    dt = clsDbase.GetData(Data_Connect, sql);
                    if (dt != null)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            VisMobileReportData r = new VisMobileReportData();
                            r.Rid = clsDbase.ToInt32(row["Rid"]);
                            // ID is parsed from its string form, and text that is not a Guid
                            // throws. Because rows lives outside the try, the catch then returns
                            // the reports mapped before that row.
                            r.Id = new Guid(row["ID"].ToString());
                            r.ANa = clsDbase.ToString(row["ANa"]);
                            r.ENa = clsDbase.ToString(row["ENa"]);
                            r.HeaderImage = clsDbase.ToString(row["ReportHeader"]);
                            r.FooterImage = clsDbase.ToString(row["ReportFooter"]);
                            r.ReportOptions = clsDbase.ToInt32(row["Rpt_Options1"]);
                            r.HeaderLeft = clsDbase.ToString(row["LHead1"]);
                            r.HeaderCenter = clsDbase.ToString(row["MHead1"]);
                            r.HeaderRight = clsDbase.ToString(row["RHead1"]);
                            r.FooterLeft = clsDbase.ToString(row["Footer1"]);
                            r.FooterCenter = clsDbase.ToString(row["Footer2"]);
                            r.FooterRight = clsDbase.ToString(row["Footer3"]);
                            r.ColumnsTitle = clsDbase.ToString(row["ColumnsTitle"]);
                            r.ColumnsName = clsDbase.ToString(row["ColumnsName"]);
                            r.HeaderHi = clsDbase.ToInt32(row["HeaderHi"]);
                            r.FooterHi = clsDbase.ToInt32(row["FooterHi"]);
                            rows.Add(r);
                        }
                    }
                    else
                    {
                        // Only a null table raises this alert. A query that returns zero reports
                        // gives an empty list without any message.
                        await Application.Current.MainPage.DisplayAlert("Error", "Load Reports list!", "Ok");
                    }
                }
                return rows;
            }
            catch (Exception ex)
            {
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
            return rows;
        }


        public async Task<VisMobileReportData> GetReportDataAsync(Guid repId)
        {
            // Fetches one report by its Guid, using the same column mapping as
            // LoadAllReportsListAsync. A blank VisMobileReportData is returned when the connection
            // is not open, when no row matches, or when an error is caught.
            string Data_Connect = "", ServerName, ServerDataName, SQLName, SQLPassword, ST = "";
            VisMobileReportData rpt = new VisMobileReportData(); 
            DataTable dt;

            ServerName = Preferences.Get("visServerName", "");
            ServerDataName = Preferences.Get("visServerDataName", "");
            SQLName = Preferences.Get("visSqlName", "");
            SQLPassword = Preferences.Get("visSqlPassword", "");
            ST = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            try
            {
                clsDbase.GetConnectionData(ref ServerName, ref SQLName, ref SQLPassword);

                Data_Connect = "Data Source=" + ServerName + ";Initial Catalog = " + ServerDataName + ";User Id =" + SQLName
                    + ";Password =" + SQLPassword + ";Connection Timeout=" + GetTimeOut().ToString() + ST;

                clsDbase.Db_Connect(Data_Connect);
                if (clsModule.DB_SQLConn.State != System.Data.ConnectionState.Open)
                {
                    return rpt;
                }

                // repId.ToString() gives the hyphenated 36-character form, which is quoted and
                // compared with r.ID. TOP(1) limits the result to at most one row.
                string sql = "SELECT TOP(1) r.ID,r.Rid,r.ANa,r.ENa,r.ReportHeader,r.ReportFooter,r.Rpt_Options1,r.LHead1,r.MHead1,r.RHead1,r.Footer1,r.Footer2,r.Footer3, r.HeaderHi, r.FooterHi, " +
                            "ColumnsTitle =(SELECT ColHeader + '~' FROM tblReportOfflineDetail WHERE ReportOfflineId =r.Id FOR XML PATH('')), " +
                            "ColumnsName = (SELECT ColName + '~' FROM tblReportOfflineDetail WHERE ReportOfflineId = r.Id FOR XML PATH('')) FROM tblReportsOffline r " +
                            "WHERE r.ID='" + repId.ToString() + "'";
                dt = clsDbase.GetData(Data_Connect, sql);
                if (dt != null)
                {
                    // Because of TOP(1), the loop runs at most once. With no match, rpt stays the
                    // blank object created above and no alert is shown.
                    foreach (DataRow row in dt.Rows)
                    {
                        VisMobileReportData r = new VisMobileReportData();
                        r.Rid = clsDbase.ToInt32(row["Rid"]);
                        r.Id = new Guid(row["ID"].ToString());
                        r.ANa = clsDbase.ToString(row["ANa"]);
                        r.ENa = clsDbase.ToString(row["ENa"]);
                        r.HeaderImage = clsDbase.ToString(row["ReportHeader"]);
                        r.FooterImage = clsDbase.ToString(row["ReportFooter"]);
                        r.ReportOptions = clsDbase.ToInt32(row["Rpt_Options1"]);
                        r.HeaderLeft = clsDbase.ToString(row["LHead1"]);
                        r.HeaderCenter = clsDbase.ToString(row["MHead1"]);
                        r.HeaderRight = clsDbase.ToString(row["RHead1"]);
                        r.FooterLeft = clsDbase.ToString(row["Footer1"]);
                        r.FooterCenter = clsDbase.ToString(row["Footer2"]);
                        r.FooterRight = clsDbase.ToString(row["Footer3"]);
                        r.ColumnsTitle = clsDbase.ToString(row["ColumnsTitle"]);
                        r.ColumnsName = clsDbase.ToString(row["ColumnsName"]);
                        r.HeaderHi = clsDbase.ToInt32(row["HeaderHi"]);
                        r.FooterHi = clsDbase.ToInt32(row["FooterHi"]);
                        rpt = r;
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Load Reports list!", "Ok");
                }
                return rpt;
            }
            catch (Exception ex)
            {
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
            return rpt;
        }


        public async Task<VisCurrentCustomerData>  LoadCurrentCustomerDataAsync(int aid)
        {
            // Builds a credit summary for account aid. Fixed data and the posted balance come from
            // tblCustSupp joined to tblAccounts. Unposted sales, returns, receipts and payments
            // are then added up and combined into Unposted and ReMaining.
            string Data_Connect = "", ServerName, ServerDataName, SQLName, SQLPassword, ST = "";
            VisCurrentCustomerData c = new VisCurrentCustomerData();
            DataTable dt;
            // CSaleUnpost accumulates the unposted net. It starts at 0, so Unposted stays 0 when
            // both sum queries return null tables.
            double CSaleUnpost=0, CrvSaleUnpost=0, RecAmo, PayAmo;

            ServerName = Preferences.Get("visServerName", "");
            ServerDataName = Preferences.Get("visServerDataName", "");
            SQLName = Preferences.Get("visSqlName", "");
            SQLPassword = Preferences.Get("visSqlPassword", "");
            ST = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            try
            {
                clsDbase.GetConnectionData(ref ServerName, ref SQLName, ref SQLPassword);

                Data_Connect = "Data Source=" + ServerName + ";Initial Catalog = " + ServerDataName + ";User Id =" + SQLName
                            + ";Password =" + SQLPassword + ";Connection Timeout=" + GetTimeOut().ToString() + ST;
                clsDbase.Db_Connect(Data_Connect);

                if (clsModule.DB_SQLConn.State == System.Data.ConnectionState.Open)
                {
                    // aid is an int placed directly into the SQL text. Balance is LCredit minus
                    // LDebt from tblAccounts.
                    string sql = $@"SELECT 
	                            c.AID AS Aid, c.Phone AS Phone, c.TaxNum AS TaxNum, c.MaxBalance AS MaxBalance,
	                            (a.LCredit - a.LDebt) AS Balance, c.DisRate AS DisRate, c.CDays AS CDays, c.Latitude, c.Longitude
                            FROM tblCustSupp c JOIN tblAccounts a ON c.AID = a.AID
                            WHERE c.AID ={aid}    
                            ";

                    dt = clsDbase.GetData(Data_Connect, sql);
                    if (dt != null)
                    {
                        // Only the first row is read. If the table has no rows, Rows[0] throws;
                        // the catch then shows the alert and returns c with its fields still at
                        // their defaults.
                        c.Id = clsDbase.ToInt32(dt.Rows[0]["Aid"]);
                        c.Balance = clsDbase.ToDouble(dt.Rows[0]["Balance"]);
                        c.Mobile = clsDbase.ToString(dt.Rows[0]["Phone"]);
                        c.TaxNumber = clsDbase.ToString(dt.Rows[0]["TaxNum"]);
                        c.MaxCredit = clsDbase.ToDouble(dt.Rows[0]["MaxBalance"]);
                        c.MaxDiscount = clsDbase.ToDouble(dt.Rows[0]["DisRate"]);
                        c.cDays = clsDbase.ToInt32(dt.Rows[0]["CDays"]);
                        c.Latitude = clsDbase.ToString(dt.Rows[0]["Latitude"]);
                        c.Longitude = clsDbase.ToString(dt.Rows[0]["Longitude"]);
                    }
                    if (dt != null) dt.Clear();

                    // Both sums scan every invoice with IsPost = 0 and IsDelete = 0. Sale keeps
                    // IType 22 rows debiting aid and SaleRet keeps IType 23 rows crediting aid,
                    // each valued as LTotal plus TaxLtotal minus Dis.
                    sql = $@"SELECT 
                                SUM(CASE WHEN IType = 22 AND AIDdebt = {aid} THEN LTotal + TaxLtotal - Dis ELSE 0 END) AS Sale,
                                SUM(CASE WHEN IType = 23 AND AIDcredit = {aid} THEN LTotal + TaxLtotal - Dis ELSE 0 END) AS SaleRet
                            FROM tblSaleInvoice
                            WHERE IsPost = 0 AND IsDelete = 0;";
                    dt = clsDbase.GetData(Data_Connect, sql);
                    if (dt != null)
                    {
                        // CrvSaleUnpost serves only as a temporary here. The net becomes SaleRet
                        // minus Sale, so returns of 50 against sales of 200 give -150.
                        CrvSaleUnpost = clsDbase.ToDouble(dt.Rows[0]["SaleRet"]);
                        CSaleUnpost = CrvSaleUnpost;
                        CrvSaleUnpost = clsDbase.ToDouble(dt.Rows[0]["Sale"]);
                        CSaleUnpost = CSaleUnpost - CrvSaleUnpost;
                    }
                    if (dt != null) dt.Clear();

                    // Receipts are Etype 7 detail rows debiting aid and payments are Etype 8 rows
                    // crediting aid, each valued as Ltotal minus Dis. The tblEntryDetails lines
                    // are joined to tblTakePayment on PID and filtered on IsPost = 0 and IsDelete
                    // = 0.
                    sql = $@"SELECT 
                                SUM(CASE WHEN Etype = 7 AND d.AIDDebt = {aid} THEN d.Ltotal - d.Dis ELSE 0 END) AS Rec,
                                SUM(CASE WHEN Etype = 8 AND d.AIDCredit = {aid} THEN d.Ltotal - d.Dis ELSE 0 END) AS Pay
                            FROM tblTakePayment i
                            JOIN tblEntryDetails d ON i.PID = d.EID
                            WHERE IsPost = 0 AND IsDelete = 0;";

                    dt = clsDbase.GetData(Data_Connect, sql);
                    if (dt != null)
                    {
                        RecAmo = clsDbase.ToDouble(dt.Rows[0]["Rec"]);
                        PayAmo = clsDbase.ToDouble(dt.Rows[0]["Pay"]);
                        // Continuing the example, receipts of 30 and payments of 10 move -150 to
                        // -150 + 30 - 10 = -130.
                        CSaleUnpost = CSaleUnpost + RecAmo - PayAmo;
                    }

                    // Unposted and ReMaining are set only inside the open-connection branch. If
                    // the connection never opens, c is returned with both still at their defaults.
                    c.Unposted = CSaleUnpost;
                    // Both signs of Balance + Unposted add MaxCredit. Example with MaxCredit
                    // 1000: a total of -700 gives -700 + 1000 = 300 left, and a positive total of
                    // 400 gives 400 + 1000 = 1400.
                    if (c.Balance + c.Unposted > 0)
                        c.ReMaining = c.Balance + c.Unposted + c.MaxCredit;
                    else
                        c.ReMaining = c.Balance + c.Unposted + c.MaxCredit;
                    
                }
                return c;
            }
            catch (Exception ex)
            {
                string message = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", message, "Ok");
            }
            return c;
        }
    }
}

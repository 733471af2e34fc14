/*
 * Computes values for a remote SQL Server database whose connection settings are read from app
 * Preferences: the next visit number from tblDelegateVisits, and account balances and ledger rows
 * from tblTeacher. Each method builds its own connection string from the saved server, database,
 * user and password, after passing those through clsDbase.GetConnectionData. AvgBalance first
 * calls GetLastBalance to get the debit and credit accumulated before the start date. It then
 * reads the period's grouped entries and emits display rows that carry a running balance.
 * GetMaxNumVisit also stores its result in clsModule.GetInvoiceNumber, where it remains after the
 * call.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using lanreTor.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.Views;
using System.Threading.Tasks;
using SQLite;
using System.Dynamic;
using Acr.UserDialogs;
using System.Linq;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        #region Visual POS
        /// <summary>
        /// Returns the visit number to use next. That is one more than the highest stored number, a
        /// text increment when that value is not numeric, or FNum (or "1" when FNum is empty) when
        /// there is no stored value. On any exception it returns FNum unchanged. If the connection
        /// does not reach the Open state, the empty initial value is returned.
        /// </summary>
        public async Task<string> GetMaxNumVisit(string FNum)
        {
            string ConnStr = "";
            string mvarServername = "";
            string mvarDatabaseName = "";
            string mvarUser = "";
            string mvarPassword = "";
            // Connection settings come from Preferences keys, and missing keys give empty strings.
            // visIntSecurity must be exactly "1" to append Integrated Security to the connection
            // string.
            mvarServername = Preferences.Get("visServerName", "");
            mvarDatabaseName = Preferences.Get("visServerDataName", "");
            mvarUser = Preferences.Get("visSqlName", "");
            mvarPassword = Preferences.Get("visSqlPassword", "");
            string IntSecutity = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            string FindStr;
            string num = "", nnn;
            try
            {
                // The server, user and password are passed by reference, so GetConnectionData may
                // replace them before the connection string is built.
                clsDbase.GetConnectionData(ref mvarServername, ref mvarUser, ref mvarPassword);
                ConnStr = "Data Source=" + mvarServername + ";Initial Catalog = " + mvarDatabaseName + ";User Id =" + mvarUser + ";Password =" + mvarPassword + ";Connection Timeout=" + this.GetTimeOut().ToString() + IntSecutity + "";
                clsDbase.Db_Connect(ConnStr);
                // Opening goes through the shared clsModule.DB_SQLConn, so its state after
                // Db_Connect decides whether any query runs.
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    // The Number column is converted to int in SQL, so the maximum is taken
                    // numerically rather than as text.
                    FindStr = "Select Max(Convert(int, [Number])) As MaxNum From tblDelegateVisits ;";
                    DataTable tb = clsDbase.GetData(ConnStr, FindStr);
                    if (tb !=null )
                    {
                        if (! (tb.Rows[0]["MaxNum"] is DBNull))
                        {
                            // Numeric case: a stored maximum of 41 becomes "42", with the addition
                            // done in double.
                            if (clsDbase.IsNumeric(tb.Rows[0]["MaxNum"]))
                            {
                                num = Convert.ToString(Convert.ToDouble(tb.Rows[0]["MaxNum"]) + 1);
                            }
                            else
                            {
                                // Text case: i counts how many trailing characters form the
                                // numeric suffix, starting with the last one.
                                int i = 1;
                                int iCnt = (int)tb.Rows[0]["MaxNum"].ToString().Length;
                                nnn = clsDbase.Right(tb.Rows[0]["MaxNum"].ToString(), i);
                                if (clsDbase.IsNumeric(nnn))
                                {
                                    // A trailing 9 would carry into the next digit. So the suffix
                                    // is widened leftward while it stays numeric, stepping back
                                    // one character once a non-digit is reached.
                                    if (clsDbase.ToInt32(nnn) >= 9) 
                                    {
                                        while ((clsDbase.IsNumeric(nnn)) && (i <= iCnt))
                                        { i = i + 1; nnn = clsDbase.Right(tb.Rows[0]["MaxNum"].ToString(), i); if (!clsDbase.IsNumeric(nnn)) { i--; nnn = clsDbase.Right(tb.Rows[0]["MaxNum"].ToString(), i); break; } }
                                        if (i > 0)
                                        {
                                            // The whole suffix is incremented and joined to the
                                            // first i characters of the stored value.
                                            nnn = (clsDbase.ToInt32(nnn) + 1).ToString();
                                            num = clsDbase.Left(tb.Rows[0]["MaxNum"].ToString(), i) + nnn;
                                        }
                                        else
                                        {
                                            num = tb.Rows[0]["MaxNum"].ToString() + "1";
                                        }
                                    }
                                    else
                                    {
                                        // A last digit below 9 needs no carry. For "AB12" the last
                                        // character "2" becomes "3" and is joined to "AB", giving
                                        // "AB13".
                                        nnn = (clsDbase.ToInt32(nnn) + 1).ToString();
                                        num = clsDbase.Left(tb.Rows[0]["MaxNum"].ToString(), clsDbase.ToInt32(tb.Rows[0]["MaxNum"].ToString().Length) - 1) + nnn;
                                    }
                                }
                                else
                                {
                                    // When the value ends in a non-digit, "1" is appended, so "AB"
                                    // becomes "AB1".
                                    num = tb.Rows[0]["MaxNum"].ToString() + "1";
                                }
                            }
                        }
                        else
                        {
                            // No stored visits yet: the caller's fallback number is used, or "1"
                            // if it passed an empty string.
                            if(FNum=="")
                            num = "1";
                            else
                                num = FNum;
                        }
                    }
                    else
                    {
                        // A null table takes the same fallback as a null maximum.
                        if (FNum == "")
                            num = "1";
                        else
                            num = FNum;
                    }
                }
                // The result is kept in clsModule.GetInvoiceNumber as well as returned, so later
                // readers of that field see the same number the caller got.
                clsModule.GetInvoiceNumber = num;
                return num;
            }
            catch (Exception MyEro)
            {
                // On failure the caller's own number is both stored and returned.
                clsModule.GetInvoiceNumber = FNum;
                return FNum;
            }
        }
        #endregion
        #region Jeddah
        /// <summary>
        /// Returns the debit and credit totals accumulated before fDate0, either for one account or
        /// for the comma-separated account ids in AidsTxt when it is not empty. Only rows with
        /// Ttype 1 (debit) or 2 (credit) count, and other types are read and ignored. If neither
        /// date is valid both totals are zero. Any exception returns the totals summed up to that
        /// point.
        /// </summary>
        public async Task<(double Balance, double BalanceD)> GetLastBalance(string AidsTxt, int aid,DateTime fDate0, DateTime tDate0)
        {
            string Filter = "";
            int aID = 0;
            double totalDebit = 0, totalCredit = 0;
            double Balance = 0, Total = 0;
            List<int> aidLIst = new List<int>();
            // The parameter list stays empty when a single aid is used, so adding it to the
            // command later adds nothing.
            List<SqlParameter> aidParams = new List<SqlParameter>();
            string ConnStr = "";
            string mvarServername = "";
            string mvarDatabaseName = "";
            string mvarUser = "";
            string mvarPassword = "";
            mvarServername = Preferences.Get("visServerName", "");
            mvarDatabaseName = Preferences.Get("visServerDataName", "");
            mvarUser = Preferences.Get("visSqlName", "");
            mvarPassword = Preferences.Get("visSqlPassword", "");
            string IntSecutity = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            try
            {
                clsDbase.GetConnectionData(ref mvarServername, ref mvarUser, ref mvarPassword);
                string conn = "Data Source=" + mvarServername + ";Initial Catalog = " + mvarDatabaseName + ";User Id =" + mvarUser + ";Password =" + mvarPassword + ";Connection Timeout=" + this.GetTimeOut().ToString() + IntSecutity + "";

                using SqlConnection cn = new SqlConnection(conn);
                {
                    cn.Open();
                    // The value is passed as the style argument of SQL CONVERT, so the server
                    // parses the short date text produced on the device in that style.
                    int DbYear = clsDbase.GetDatetimePattern();
                    if (!clsDbase.IsDate(fDate0) && !clsDbase.IsDate(tDate0))
                    {
                        totalDebit = 0; totalCredit = 0;
                    }
                    else
                    {
                        Filter = "";
                        // The window runs from 1 January 2000 to the end of the day before fDate0;
                        // for an fDate0 of 10 March it ends at 9 March 23:59:59. tDate0 only takes
                        // part in the validity check. If only one date is valid, no date filter is
                        // applied and all entries of the accounts are summed.
                        if (clsDbase.IsDate(fDate0) && clsDbase.IsDate(tDate0))
                        {
                            var date = new DateTime(2000, 1, 1);
                            var date1 = fDate0.AddDays(-1);
                            Filter = "(TDate >= CONVERT(DATETIME, '" + date.ToShortDateString() + " 00:00:00', " + DbYear + ")) AND(TDate <= CONVERT(DATETIME, '" + date1.ToShortDateString() + " 23:59:59', " + DbYear + "))";
                        }
                        aID = aid;
                        if (AidsTxt=="")
                        {
                            if (Filter == "") Filter = " (tblTeacher.Aid IN(" + aID + "))";
                            else Filter = Filter + " AND(tblTeacher.Aid IN(" + aID + "))";
                        }
                        else
                        {
                            // Each id becomes its own parameter: "5, 7" yields @aid0 = "5" and
                            // @aid1 = "7" and the clause IN(@aid0,@aid1). Ids are trimmed but not
                            // checked.
                            aidParams = AidsTxt.Split(',').Select((x, n) => new SqlParameter("@aid" + n, x.Trim())).ToList();
                            string aidNames = string.Join(",", aidParams.Select(x => x.ParameterName));
                            if (Filter == "") Filter = " (tblTeacher.Aid IN(" + aidNames + "))";
                            else Filter = Filter + " AND(tblTeacher.Aid IN(" + aidNames + "))";
                        }
                        // Results are grouped by Ttype, so each row returned holds the sums for
                        // one entry type.
                        string cmdText = "SELECT Sum(tblTeacher.Total) AS SumTotal, Sum(tblTeacher.Ltotal) AS SumLtotal, Sum(tblTeacher.Mtotal) AS SumMtotal, tblTeacher.Ttype From tblTeacher " + (Filter == "" ? "" : "WHERE ") + Filter + " GROUP BY tblTeacher.Ttype;";
                        using SqlCommand cmd = new SqlCommand(cmdText, cn);
                        {
                            cmd.Parameters.AddRange(aidParams.ToArray());
                            using SqlDataReader dr = cmd.ExecuteReader();
                            {
                                while (dr.Read())
                                {
                                    Total = Convert.ToDouble(dr[0]);
                                    // The balance uses the summed Ltotal column at index 1.
                                    Balance = Convert.ToDouble(dr[1]);
                                    Total = Convert.ToDouble(dr[2]);//Mtotal
                                    var Bal = Balance;
                                    int iType = clsDbase.ToInt32(dr[3]);
                                    switch (iType)
                                    {
                                        case  1:
                                            { totalDebit += Bal; break; }
                                        case  2:
                                            { totalCredit += Bal; break; }
                                    }
                                }
                            }
                        }
                    }
                    // The tuple order is (debit, credit), and AvgBalance subtracts the second from
                    // the first.
                    return (totalDebit, totalCredit);
                }
            }
            catch (Exception MyEro)
            {
                return (totalDebit, totalCredit);
            }
        }
        /// <summary>
        /// Builds the ledger rows for one account between fDate and tDate: an opening-balance row,
        /// one row per grouped entry with a running balance, and a closing totals row. Rows are
        /// returned in query order, which is by date and then Gid, Mtype and TOrd.
        /// </summary>
        public async Task<List<clsLedger>> AvgBalance(int aid, DateTime fDate, DateTime tDate)
        {
            string mvarServername = "", mvarDatabaseName = "", mvarUser = "", mvarPassword = "";
            mvarServername = Preferences.Get("visServerName", "");
            mvarDatabaseName = Preferences.Get("visServerDataName", "");
            mvarUser = Preferences.Get("visSqlName", "");
            mvarPassword = Preferences.Get("visSqlPassword", "");
            string intSecutity = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            clsLedger MyLedger = new clsLedger();
            List<clsLedger> iList = new List<clsLedger>();
            double AIDBalance = 0, AIDLTotal = 0;
            double LastDebit = 0, LastCredit = 0, LastBalance = 0;
            // Rate stays 1 here, so multiplying by it leaves amounts unchanged.
            double Rate = 1;
            try
            {
                (LastDebit, LastCredit) = await GetLastBalance("", aid, fDate, tDate);
                LastBalance = (LastDebit - LastCredit) * Rate;
                clsDbase.GetConnectionData(ref mvarServername, ref mvarUser, ref mvarPassword);
                string conn = "Data Source=" + mvarServername + ";Initial Catalog = " + mvarDatabaseName + ";User Id =" + mvarUser + ";Password =" + mvarPassword + ";Connection Timeout=" + this.GetTimeOut().ToString() + intSecutity + "";

                using SqlConnection cn = new SqlConnection(conn);
                {
                    cn.Open();
                    int DBYear = clsDbase.GetDatetimePattern();
                    string vFilter = " (tblTeacher.AID IN(" + aid + "))";
                    // Both dates must be valid to bound the period, which then covers whole days
                    // from fDate 00:00:00 through tDate 23:59:59. Otherwise every entry of the
                    // account is listed.
                    if (clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        vFilter = vFilter + @" AND(TDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + DBYear + ")) AND(TDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + DBYear + "))";
                    }
                    string cmdText = "";
                    #region MyRegion
                    // Grouping by account, date, type, document type and document numbers merges
                    // an entry's lines into one row. Document notes come from the source tables
                    // joined on Mnum, and the filter is applied as a HAVING clause on the grouped
                    // columns.
                    string cmd1 = @"SELECT tblTeacher.AID AS iAID, tblTeacher.Tdate AS iDate, tblTeacher.Ttype AS iTp, Sum(tblTeacher.Total) AS iTotal, Sum(tblTeacher.Ltotal) AS iLTotal, Sum(tblTeacher.Mtotal) AS iMTotal, tblTeacher.Mtype AS iMtype, Max(tblEntry.Note) AS iNote1, Max(tblEntryBox.Note) AS iNote2, Max(tblEntryCurr.Note) AS iNote3, Max(tblSaleInvoice.Note) AS iNote22, Max(tblTakePayment.Note) AS iNote7, Max(tblTakePaySnd.Note) AS iNote8, Max(tblBayInvoice.Note) AS iNote20, Max(tblInvoiceChecks.Note) AS iNote24, Max(tblMatTransfer.Note) AS iNote32, tblTeacher.Mnum AS iNum, tblTeacher.MNo AS tNum, Max(tblTeacher.TDoc) AS iStatment, Max(tblTeacher.ProjID) AS ProjID, Max(tblTeacher.MyNum) AS MyNum, max(tblTeacher.PropID) AS iPropID, max(tblTeacher.Lic) AS iLic, max(tblTeacher.AIDCredit) AS cAid, max(tblTeacher.PlanID) AS PlanID, max(tblTeacher.BranchID) AS BranchID, max(tblTeacher.Note) AS iNote, max(tblTeacher.TOrd)as TOrd ,max(tblTeacher.Gid) as Gid FROM (((((((((tblTeacher INNER JOIN tblAccounts ON tblTeacher.AID = tblAccounts.AID) LEFT JOIN tblEntry ON tblTeacher.Mnum = tblEntry.EID) LEFT JOIN tblEntryBox ON tblTeacher.Mnum = tblEntryBox.BID) LEFT JOIN tblEntryCurr ON tblTeacher.Mnum = tblEntryCurr.BID) LEFT JOIN tblSaleInvoice ON tblTeacher.Mnum = tblSaleInvoice.IID) LEFT JOIN tblTakePayment ON tblTeacher.Mnum = tblTakePayment.PID) LEFT JOIN tblTakePaySnd ON tblTeacher.Mnum = tblTakePaySnd.SID) LEFT JOIN tblBayInvoice ON tblTeacher.Mnum = tblBayInvoice.IID) LEFT JOIN tblInvoiceChecks ON tblTeacher.Mnum = tblInvoiceChecks.ICID) LEFT JOIN tblMatTransfer ON tblTeacher.Mnum = tblMatTransfer.RID GROUP BY tblTeacher.AID, tblTeacher.Tdate, tblTeacher.Ttype, tblTeacher.Mtype, tblTeacher.Mnum, tblTeacher.MNo " + cmdText + " " + (vFilter == "" ? "" : "Having " + vFilter) + " ORDER BY tblTeacher.Tdate, Gid, tblTeacher.Mtype, TOrd ";
                    #endregion
                    string cmd = cmd1;
                    // The opening row is added only when debit and credit differ; it uses GetID
                    // -10 and a LightYellow background. Its amounts seed AIDBalance and AIDLTotal,
                    // so every later balance and the closing row include them.
                    if (LastBalance != 0)
                    {
                        MyLedger = new clsLedger();
                        MyLedger.GetAID = 0; MyLedger.GetPropId = 0;
                        MyLedger.GetTP = 0; MyLedger.GetID = -10;
                        MyLedger.GetBGColor = "LightYellow";
                        MyLedger.GetDate = "";
                        MyLedger.GetDebit = (LastDebit == 0 ? "" : LastDebit.ToString("n2"));
                        MyLedger.GetCredit = (LastCredit == 0 ? "" : LastCredit.ToString("n2"));
                        LastBalance = LastDebit - LastCredit;
                        MyLedger.GetBalance = (LastBalance).ToString("n2");
                        // The note follows clsModule.Sty_Ar for Arabic or English wording, and the
                        // sign of the opening balance picks Debit or Credit.
                        MyLedger.GetNote = (clsModule.Sty_Ar ? "رصيد سابق" : "Last balance") + "  " + (LastBalance >= 0 ? (clsModule.Sty_Ar ? "مدين" : "Debit") : (clsModule.Sty_Ar ? "دائن" : "Credit"));
                        MyLedger.GetStatment = MyLedger.GetNote;
                        iList.Add(MyLedger);
                        AIDBalance += LastDebit;
                        AIDLTotal += LastCredit;
                    }
                    using SqlCommand command = new SqlCommand(cmd, cn);
                    {
                        using SqlDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            var date = Convert.ToDateTime(dr["iDate"]);
                            if (aid == clsDbase.ToInt32(dr["iAID"]))
                            {
                                MyLedger = new clsLedger();
                                MyLedger.GetAID = aid;
                                MyLedger.GetBGColor = "Transparent";
                                MyLedger.GetIID = clsDbase.ToInt32(dr["iNum"]);
                                MyLedger.GetPropId = clsDbase.ToInt32(dr["iPropID"]);
                                MyLedger.GetTP = clsDbase.ToInt32(dr["iMtype"]);
                                MyLedger.GetID = clsDbase.ToInt32(dr["iAID"]);
                                MyLedger.GetDate = Convert.ToDateTime(dr["iDate"]).ToShortDateString();
                                double LTotal = 0, debit = 0, credit = 0;
                                // Ttype 1 is a debit; every other type goes in the credit column.
                                if (clsDbase.ToInt32(dr["iTp"]) == 1)
                                {
                                    LTotal = clsDbase.ToDouble(dr["iLTotal"]);
                                    MyLedger.GetDebit = LTotal.ToString("n2");
                                    MyLedger.GetCredit = "";
                                    credit = 0; debit = LTotal;
                                }
                                else
                                {
                                    LTotal = clsDbase.ToDouble(dr["iLTotal"]);
                                    MyLedger.GetDebit = "";
                                    MyLedger.GetCredit = LTotal.ToString("n2");
                                    debit = 0; credit = LTotal;
                                }
                                AIDBalance += debit;
                                AIDLTotal += credit;
                                // Running balance example: an opening debit of 100 and credit of
                                // 40 give 60. A debit of 25 then makes 125 - 40 = 85, and a
                                // following credit of 10 gives 125 - 50 = 75.
                                MyLedger.GetBalance = (AIDBalance - AIDLTotal).ToString("n2");
                                MyLedger.GetStatment = clsDbase.ToString(dr["iStatment"]);
                                MyLedger.GetNote = clsDbase.ToString(dr["iNote"]);
                                MyLedger.GetNumber = clsDbase.ToString(dr["tNum"]);

                                MyLedger.MyNum = clsDbase.ToString(dr["MyNum"]);
                                // When the entry has no note, one is generated from the document
                                // type and number: 7 receipt, 8 payment, 22 sale invoice, 23 sale
                                // return invoice, 37 sale order. Other types keep an empty note.
                                if (string.IsNullOrEmpty(MyLedger.GetNote))
                                    switch (MyLedger.GetTP)
                                    {
                                        case 7:
                                            MyLedger.GetNote = (clsModule.Sty_Ar ? "سند قيض رقم " : "Receipt number ") + MyLedger.GetNumber;
                                            break;
                                        case 8:
                                            MyLedger.GetNote = (clsModule.Sty_Ar ? "سند صرف رقم " : "Payment number ") + MyLedger.GetNumber;
                                            break;
                                        case 22:
                                            MyLedger.GetNote = (clsModule.Sty_Ar ? "فاتورة مبيع رقم " : "Sale invoice number ") + MyLedger.GetNumber;
                                            break;
                                        case 23:
                                            MyLedger.GetNote = (clsModule.Sty_Ar ? "فاتورة مرتجع مبيع رقم " : "Sale return invoice number ") + MyLedger.GetNumber;
                                            break;
                                        case 37:
                                            MyLedger.GetNote = (clsModule.Sty_Ar ? "طلبية مبيع رقم " : "Sale order number ") + MyLedger.GetNumber;
                                            break;
                                    }
                                // The statement falls back the same way, independently of whether
                                // the note was generated.
                                if (string.IsNullOrEmpty(MyLedger.GetStatment))
                                    switch (MyLedger.GetTP)
                                    {
                                        case 7:
                                            MyLedger.GetStatment = (clsModule.Sty_Ar ? "سند قيض رقم " : "Receipt number ") + MyLedger.GetNumber;
                                            break;
                                        case 8:
                                            MyLedger.GetStatment = (clsModule.Sty_Ar ? "سند صرف رقم " : "Payment number ") + MyLedger.GetNumber;
                                            break;
                                        case 22:
                                            MyLedger.GetStatment = (clsModule.Sty_Ar ? "فاتورة مبيع رقم " : "Sale invoice number ") + MyLedger.GetNumber;
                                            break;
                                        case 23:
                                            MyLedger.GetStatment = (clsModule.Sty_Ar ? "فاتورة مرتجع مبيع رقم " : "Sale return invoice number ") + MyLedger.GetNumber;
                                            break;
                                        case 37:
                                            MyLedger.GetStatment = (clsModule.Sty_Ar ? "طلبية مبيع رقم " : "Sale order number ") + MyLedger.GetNumber;
                                            break;
                                    }

                                MyLedger.GetVat = "";
                                iList.Add(MyLedger);

                                var date1 = Convert.ToDateTime(dr["iDate"]);
                            }
                        }

                        // The closing row (GetID -6, Orange background) shows total debit, total
                        // credit and their difference, opening amounts included. It is skipped
                        // when both totals are zero.
                        if (AIDBalance > 0 || AIDLTotal > 0)
                        {
                            MyLedger = new clsLedger();
                            MyLedger.GetAID = 0; MyLedger.GetBGColor = "Orange"; MyLedger.GetPropId = 0;
                            MyLedger.GetTP = 0; MyLedger.GetID = -6;
                            MyLedger.GetDate = "";
                            MyLedger.GetDebit = AIDBalance.ToString("n2");
                            MyLedger.GetCredit = AIDLTotal.ToString("n2");
                            MyLedger.GetBalance = ((AIDBalance - AIDLTotal) * Rate).ToString("n2");
                            MyLedger.GetNote = (clsModule.Sty_Ar ? "الرصيد" : "Balance  " + (AIDBalance - AIDLTotal >= 0 ? (clsModule.Sty_Ar ? "مدين" : "Debit") : (clsModule.Sty_Ar ? "دائن" : "Credit")));
                            MyLedger.GetStatment = MyLedger.GetNote;
                            iList.Add(MyLedger);
                        }

                    }

                }
                return await Task.FromResult(iList);
            }
            catch (Exception MyEro)
            {
                // On any failure the exception message is shown in an alert, after a few fixed
                // substrings are replaced, and the rows built before the failure are returned.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", MyEro.Message.Replace(@"203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER","User").Replace("SQL_PASSWORD_PLACEHOLDER","Pass"), "Ok");
                return await Task.FromResult(iList);
            }
        }
        #endregion
        #region Other
        #endregion
    }
}

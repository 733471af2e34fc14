/*
 * Builds a running-balance ledger for one account over a date range, as a list of display rows.
 * GetLastBalance supplies the opening debit and credit totals. A SQL Server connection string is
 * then assembled from saved preferences and opened, and the account's grouped transaction rows for
 * the range are read. The result starts with an optional opening-balance row (ID -10), then has
 * one row per transaction carrying the cumulative balance, and ends with a totals row (ID -6). On
 * an exception an alert is shown and whatever rows were already built are returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using SQLite;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Xamarin.Forms;
using Acr.UserDialogs;
using lanreTor;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        // Data operations
        public async Task<List<clsLedger>> LoadLedgerDataAsync(DateTime fDate, DateTime tDate, int aid)
        {
            string svPath = "";
            string svDB = "";
            string svUser = "";
            string svPass = "";
            List<clsLedger> lstLast = new List<clsLedger>();
            clsLedger BalanceRec = new clsLedger();

            DataTable dt = null;

            svDB = Preferences.Get("visServerName", "");
            svPath = Preferences.Get("visServerDataName", "");
            
            svUser = Preferences.Get("visSqlName", "");
            svPass = Preferences.Get("visSqlPassword", "");
            var IsIntSecurity = Preferences.Get("visIntSecurity", "0");
            var xIntSecurity = IsIntSecurity == "1" ? ";Integrated Security=True" : "";

            string svWhere = null;
            string svSql = "";
            double iBalance = 0.00d;
            double dBalance = 0.00d;
            DateTime myDate = DateTime.Now;

            double xBalance = 0.00d;
            double xNBalance = 0.00d;
            double tDebit = 0.00d;
            double tCredit = 0.00d;
            double tBalance = 0.00d;
            double dCurrfactor = 1.00d;

            string SqlString = "";
            string s1 = "";
            int dtPattern;
            try
            {
                (iBalance, dBalance) = await GetLastBalance("", aid, fDate, tDate);
                // Net opening position is debit side minus credit side; with a factor of 1 it is
                // unchanged, for example 500 and 200 give 300.
                tBalance = (iBalance - dBalance) * dCurrfactor;

                // Server, user and password are passed by reference, so the values read from
                // preferences can be replaced before the connection string is built.
                clsDbase.GetConnectionData(ref svDB, ref svUser, ref svPass);
                SqlString = "Data Source=" + svDB + ";Initial Catalog = " + svPath + ";User Id =" + svUser + ";Password =" + svPass + ";Connection Timeout=" + GetTimeOut() + xIntSecurity;

                clsDbase.Db_Connect(SqlString);

                 // Every row is added inside this block, so if the connection is not open the
                 // method returns an empty list.
                 if (clsModule.DB_SQLConn.State == System.Data.ConnectionState.Open)
                {
                    // The pattern is the style number given to SQL CONVERT so the short date
                    // strings below are parsed in the server's expected format.
                    dtPattern = clsDbase.GetDatetimePattern();
                    // The account filter goes into the HAVING clause, which works because AID is
                    // one of the GROUP BY columns.
                    s1 = " (tblTeacher.AID IN(" + aid + "))";
                    // The range covers whole days, from 00:00:00 on the start date to 23:59:59 on
                    // the end date, so equal dates return that one day's rows.
                    if (clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        if (s1 == "")
                        {
                            s1 = "(TDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + dtPattern.ToString() + ")) AND(TDate <= CONVERT(DATETIME, '"
                                 + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + dtPattern.ToString() + "))";
                        }
                        else
                        {
                            s1 = s1 + " AND(TDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + dtPattern.ToString() + ")) AND(TDate <= CONVERT(DATETIME, '"
                                + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + dtPattern.ToString() + "))";
                        }
                    }

                    svWhere = "";
                    // Rows are grouped per date, side, movement type and document numbers, with
                    // the amounts summed. The LEFT JOINs on Mnum pull the note from whichever
                    // source document table matches, and Max picks one note. The ORDER BY keeps
                    // rows chronological so the running balance accumulates in date order.
                    svSql = "SELECT tblTeacher.AID AS iAID, tblTeacher.Tdate AS iDate, tblTeacher.Ttype AS iTp, Sum(tblTeacher.Total) AS iTotal, Sum(tblTeacher.Ltotal) AS iLTotal, Sum(tblTeacher.Mtotal) AS iMTotal, tblTeacher.Mtype AS iMtype, Max(tblEntry.Note) AS iNote1, Max(tblEntryBox.Note) AS iNote2, Max(tblEntryCurr.Note) AS iNote3, Max(tblSaleInvoice.Note) AS iNote22, Max(tblTakePayment.Note) AS iNote7, Max(tblTakePaySnd.Note) AS iNote8, Max(tblBayInvoice.Note) AS iNote20, Max(tblInvoiceChecks.Note) AS iNote24, Max(tblMatTransfer.Note) AS iNote32, tblTeacher.Mnum AS iNum, tblTeacher.MNo AS tNum, Max(tblTeacher.TDoc) AS iStatment, Max(tblTeacher.ProjID) AS ProjID, Max(tblTeacher.MyNum) AS MyNum, max(tblTeacher.PropID) AS iPropID, max(tblTeacher.Lic) AS iLic, max(tblTeacher.AIDCredit) AS cAid, max(tblTeacher.PlanID) AS PlanID, max(tblTeacher.BranchID) AS BranchID, max(tblTeacher.Note) AS iNote, max(tblTeacher.TOrd)as TOrd ,max(tblTeacher.Gid) as Gid"
                        + " FROM (((((((((tblTeacher INNER JOIN tblAccounts ON tblTeacher.AID = tblAccounts.AID) LEFT JOIN tblEntry ON tblTeacher.Mnum = tblEntry.EID) LEFT JOIN tblEntryBox ON tblTeacher.Mnum = tblEntryBox.BID) LEFT JOIN tblEntryCurr ON tblTeacher.Mnum = tblEntryCurr.BID) LEFT JOIN tblSaleInvoice ON tblTeacher.Mnum = tblSaleInvoice.IID) LEFT JOIN tblTakePayment ON tblTeacher.Mnum = tblTakePayment.PID) LEFT JOIN tblTakePaySnd ON tblTeacher.Mnum = tblTakePaySnd.SID) LEFT JOIN tblBayInvoice ON tblTeacher.Mnum = tblBayInvoice.IID) LEFT JOIN tblInvoiceChecks ON tblTeacher.Mnum = tblInvoiceChecks.ICID) LEFT JOIN tblMatTransfer ON tblTeacher.Mnum = tblMatTransfer.RID"
                        + " GROUP BY tblTeacher.AID, tblTeacher.Tdate, tblTeacher.Ttype, tblTeacher.Mtype, tblTeacher.Mnum, tblTeacher.MNo "
                        + svWhere + " " + (s1 == "" ? "" : "Having " + s1)
                        + " ORDER BY tblTeacher.Tdate, Gid, tblTeacher.Mtype, TOrd ";

                    // GetData receives the connection string as well as the query and returns a
                    // DataTable that may be null or empty.
                    dt = clsDbase.GetData(SqlString, svSql);

                    // The opening row appears only when the net is non-zero. For equal sides such
                    // as 200 and 200, no row is added and neither side is added to the totals,
                    // which leaves the net unaffected.
                    if (tBalance != 0d)
                    {
                        BalanceRec = new clsLedger();
                        BalanceRec.GetAID = 0;
                        BalanceRec.GetPropId = 0;
                        BalanceRec.GetTP = 0;
                        // ID -10 marks the opening row and -6 marks the closing row, so neither is
                        // mistaken for a real account line.
                        BalanceRec.GetID = -10;
                        BalanceRec.GetBGColor = "LightYellow";

                        BalanceRec.GetDate = "";

                        // A zero side is shown blank instead of as 0.00.
                        BalanceRec.GetDebit = iBalance == 0 ? "" : iBalance.ToString("n2");
                        BalanceRec.GetCredit = dBalance == 0 ? "" : dBalance.ToString("n2");

                        tBalance = iBalance - dBalance;
                        BalanceRec.GetBalance = tBalance.ToString("n2");

                        // The label uses the Arabic or English text depending on Sty_Ar, and a net
                        // of zero or more is labelled Debit.
                        BalanceRec.GetNote = (clsModule.Sty_Ar ? "رصيد سابق" : "Last balance") + "  " + (tBalance >= 0 ? clsModule.Sty_Ar ? "مدين" : "Debit" : clsModule.Sty_Ar ? "دائن" : "Credit");
                        BalanceRec.GetStatment = BalanceRec.GetNote;
                        lstLast.Add(BalanceRec);
                        xBalance = iBalance;
                        xNBalance = dBalance;

                        // Seeding the running totals with the opening sides makes every later
                        // row's balance include the prior balance.
                        tDebit = tDebit + xBalance;
                        tCredit = tCredit + xNBalance;
                    }

                    if (dt != null && dt.Rows.Count >= 1)
                    {
                        myDate = Convert.ToDateTime(dt.Rows[0]["iDate"]);
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Print Account components
                            if (aid == clsDbase.ToInt32(dr["iAID"]))
                            {
                                // Each returned row for the requested account becomes one ledger
                                // line with a transparent background.
                                BalanceRec = new clsLedger();
                                BalanceRec.GetAID = aid;

                                BalanceRec.GetBGColor = "Transparent";

                                BalanceRec.GetIID = clsDbase.ToInt32(dr["iNum"]);
                                BalanceRec.GetPropId = clsDbase.ToInt32(dr["iPropID"]);
                                BalanceRec.GetTP = clsDbase.ToInt32(dr["iMtype"]);
                                BalanceRec.GetID = clsDbase.ToInt32(dr["iAID"]);
                                BalanceRec.GetDate = Convert.ToDateTime(dr["iDate"]).ToShortDateString();

                                // A type of 1 is a debit and any other value is a credit. The line
                                // amount comes from iLTotal, not iTotal, and the unused side is
                                // reset to zero so it adds nothing to the totals.
                                if (clsDbase.ToInt32(dr["iTp"]) == 1)
                                {
                                    xBalance = clsDbase.ToDouble(dr["iLTotal"]);
                                    BalanceRec.GetDebit = xBalance.ToString("n2");

                                    BalanceRec.GetCredit = "";

                                    xNBalance = 0.00d;
                                }
                                else
                                {
                                    xNBalance = clsDbase.ToDouble(dr["iLTotal"]);
                                    BalanceRec.GetDebit = "";
                                    BalanceRec.GetCredit = xNBalance.ToString("n2");

                                    xBalance = 0.00d;
                                }
                                tDebit = tDebit + xBalance;
                                tCredit = tCredit + xNBalance;

                                // Running balance is cumulative debit minus cumulative credit. For
                                // example, an opening of 500 debit and 200 credit followed by a
                                // 100 credit line gives 500 minus 300, which is 200.00.
                                BalanceRec.GetBalance = ((tDebit) - (tCredit)).ToString("n2");
                                BalanceRec.GetStatment = clsDbase.ToString(dr["iStatment"]);
                                BalanceRec.GetNote = clsDbase.ToString(dr["iNote"]);
                                BalanceRec.GetNumber = clsDbase.ToString(dr["tNum"]);
                                BalanceRec.GetVat = "";
                                BalanceRec.MyNum = clsDbase.ToString(dr["MyNum"]);

                                lstLast.Add(BalanceRec);

                                myDate = Convert.ToDateTime(dr["iDate"]);
                            }
                        }
                    }

                    // The totals row is added only when some debit or credit was accumulated,
                    // including the opening sides.
                    if (tDebit > 0 || tCredit > 0)
                    {
                        BalanceRec = new clsLedger();
                        BalanceRec.GetAID = 0;
                        BalanceRec.GetBGColor = "Orange";

                        BalanceRec.GetPropId = 0;
                        BalanceRec.GetTP = 0;
                        BalanceRec.GetID = -6;

                        BalanceRec.GetDate = "";
                        BalanceRec.GetDebit = tDebit.ToString("n2");
                        BalanceRec.GetCredit = tCredit.ToString("n2");

                        // The factor is 1 here, so the closing balance equals total debit minus
                        // total credit.
                        BalanceRec.GetBalance = ((tDebit - tCredit )* dCurrfactor).ToString("n2");

                        // The closing label is chosen by the same rule as the opening one, with
                        // zero or more counted as Debit.
                        BalanceRec.GetNote = (clsModule.Sty_Ar ? "الرصيد" : "Balance  ") + ((tDebit - tCredit) >= 0 ? (clsModule.Sty_Ar ? "مدين" : "Debit") : (clsModule.Sty_Ar ? "دائن" : "Credit"));
                        BalanceRec.GetStatment = BalanceRec.GetNote;
                        lstLast.Add(BalanceRec);
                    }

                    return lstLast;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the balance lookup, the connection or the row conversion is
                // reported in an alert on the main page instead of being thrown to the caller.
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Ok");
            }
            // This line is reached after an exception, or when the connection did not open, and
            // returns only the rows built up to that point.
            return lstLast;
        }
    }
}

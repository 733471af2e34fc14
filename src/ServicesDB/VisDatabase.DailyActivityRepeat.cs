/*
 * Collects activity rows from a SQL Server database: sale invoices, receipts and payments, orders
 * and visits. Each row becomes a clsLedger with a label, account name and formatted amount, shown
 * in Arabic or English according to clsModule.Sty_Ar. A second method looks up a Guid and reports
 * whether it belongs to a sale invoice or an order. Both methods read connection settings from
 * Xamarin.Essentials Preferences, pass them through clsDbase.GetConnectionData, and call
 * clsDbase.Db_Connect, which must leave clsModule.DB_SQLConn open before any query runs. Errors
 * are shown in an alert rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Runs four queries in a fixed order (sale invoices, then take-payments, then orders, then
        /// delegate visits) and appends their rows to one list. Each block is sorted by its own
        /// date and id, so the combined list is grouped by source and not sorted by date overall.
        /// sid, aid, fDate and tDate shape each WHERE clause; the srv, srvType, db, usr, pass and
        /// intSecurity arguments are not read, because settings come from Preferences instead.
        /// </summary>
        public async Task<List<clsLedger>> GetLedger(string srv, string srvType, string db,
            string usr, string pass, int intSecurity, int aid, int sid,
            DateTime fDate, DateTime tDate)
        {
            string _Path, conString, strSqlDateCondition;
            string strSqlExp = "", mySrv, mySrvDt, mySrvSur, mySrvPass;
            List<clsLedger> list = new List<clsLedger>();
            clsLedger list1 = new clsLedger();
            list = new List<clsLedger>();

            // Each setting defaults to an empty string when the preference has never been stored.
            mySrv = Preferences.Get("visServerName", "");
            mySrvDt = Preferences.Get("visServerDataName", "");
            mySrvSur = Preferences.Get("visSqlName", "");
            mySrvPass = Preferences.Get("visSqlPassword", "");
            // The integrated-security suffix is appended only when the stored flag is exactly "1";
            // any other value leaves it out.
            string conIntSec = Preferences.Get("visIntSecurity", "0") == "1"
                ? ";Integrated Security=True"
                : "";
            DateTime currDate = DateTime.Now;

            strSqlDateCondition = "";
            int iPattern = 0;

            try
            {
                // The ref arguments let GetConnectionData replace the server, user and password
                // before they go into the connection string, so the stored values may not be the
                // ones used.
                clsDbase.GetConnectionData(ref mySrv, ref mySrvSur, ref mySrvPass);

                // The database name comes straight from Preferences and is not passed through
                // GetConnectionData.
                conString = "Data Source=" + mySrv + ";Initial Catalog = " + mySrvDt + ";User Id =" +
                                    mySrvSur + ";Password =" + mySrvPass + ";Connection Timeout=" + GetTimeOut()
                                    + conIntSec;

                clsDbase.Db_Connect(conString);
                // When the connection is not open, every query is skipped and an empty list is
                // returned.
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    // The pattern number is passed as the style argument of each SQL CONVERT, so
                    // the short date strings built below are parsed in the layout that
                    // GetDatetimePattern reports.
                    iPattern = clsDbase.GetDatetimePattern();

                    // The same filter is rebuilt before each of the four queries, because the date
                    // column name differs per table. Example: with sid=5 and aid=3 the clause
                    // becomes "WHERE  (SessionID =5) AND(FuserID =<GetUID>)" and has no date
                    // range, because a nonzero sid disables the date filter.
                    strSqlDateCondition = "";
                    if (sid > 0)
                    {
                        strSqlDateCondition = string.Format(" (SessionID ={0})", sid);
                    }

                    // aid only switches this filter on; the value compared is clsModule.GetUID,
                    // not aid.
                    if (aid > 0)
                    {
                        if (strSqlDateCondition == "")
                        {
                            strSqlDateCondition = string.Format("(FuserID ={0})", clsModule.GetUID);
                        }
                        else
                        {
                            strSqlDateCondition =
                                    strSqlDateCondition + string.Format(" AND(FuserID ={0})", clsModule.GetUID);
                        }
                    }

                    // The date range applies only when no session is given and both dates pass
                    // IsDate. It covers whole days, from 00:00:00 on fDate through 23:59:59 on
                    // tDate inclusive.
                    if (sid == 0 && clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        if (strSqlDateCondition == "")
                        {
                            strSqlDateCondition = "(IDate >= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(fDate).ToShortDateString() +
                                " 00:00:00', " + iPattern + ")) AND(IDate <= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " +
                                iPattern + "))";
                        }
                        else
                        {
                            strSqlDateCondition = strSqlDateCondition +
                                " AND(IDate >= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(fDate).ToShortDateString() +
                                " 00:00:00', " + iPattern + ")) AND(IDate <= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " +
                                iPattern + "))";
                        }
                    }

                    // With no conditions at all, no WHERE is added and the query returns every row
                    // of the table.
                    if (strSqlDateCondition != "")
                    {
                        strSqlDateCondition = "WHERE " + strSqlDateCondition;
                    }

                    // Each invoice is joined to tblAccounts twice, once for the debit account and
                    // once for the credit account, so both names are available for the type check
                    // below.
                    _Path = @"SELECT 
	                            i.IID, i.INum, i.IDate, i.IType, i.AIDdebt, i.AIDcredit, i.LTotal, i.Note, i.DelegateID, i.Guid,
	                            a.ANa AS ANa1, a.ENa AS ENa1, b.ANa AS ANa2, b.ENa AS ENa2
                            FROM tblSaleInvoice i JOIN tblAccounts a ON i.AIDdebt = a.AID JOIN tblAccounts b ON i.AIDcredit = b.AID
                            " + strSqlDateCondition + @" 
                            ORDER BY IDate, IID ";

                    DataTable dt = clsDbase.GetData(conString, _Path);
                    // A null table or zero rows simply adds nothing from this source.
                    if (dt != null && (dt.Rows.Count >= 1))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            list1 = new clsLedger();

                            list1.IGuid = clsDbase.ToGuid(row["Guid"]);
                            list1.GetIID = clsDbase.ToInt32(row["IID"]);
                            list1.GetNumber = clsDbase.ToString(row["INum"]);
                            list1.GetDate = Convert.ToDateTime(row["iDate"]).ToShortDateString();
                            // The "n2" format always gives two decimals and uses the current
                            // culture's separators; for example, 1234.5 becomes "1,234.50" under a
                            // culture that uses a comma for thousands.
                            list1.GetBalance = clsDbase.ToDouble(row["LTotal"]).ToString("n2");
                            list1.GetTP = clsDbase.ToInt32(row["IType"]);

                            // Type 22 takes the sale invoice label and the debit account name
                            // (ANa1/ENa1). Every other type takes the return label and the credit
                            // account name (ANa2/ENa2).
                            if (clsDbase.ToInt32(row["IType"]) == 22)
                            {
                                list1.GetNote = clsModule.Sty_Ar ?
                                    "" + ("فاتورة مبيع " + list1.GetNumber) :
                                    "" + ("Sale invoice " + list1.GetNumber);
                                list1.GetStatment = clsModule.Sty_Ar ?
                                    clsDbase.ToString(row["ANa1"]) :
                                    clsDbase.ToString(row["ENa1"]);
                            }
                            else
                            {
                                list1.GetNote = clsModule.Sty_Ar ?
                                    "" + ("فاتورة مرتجع مبيع " + list1.GetNumber) :
                                    "" + ("Sale return invoice " + list1.GetNumber);
                                list1.GetStatment = clsModule.Sty_Ar ?
                                    clsDbase.ToString(row["ANa2"]) :
                                    clsDbase.ToString(row["ENa2"]);
                            }

                            list.Add(list1);
                        }
                    }
                    // The rows are cleared before dt is reassigned to the next query's result.
                    dt?.Clear();

                    strSqlDateCondition = "";
                    if (sid > 0)
                    {
                        strSqlDateCondition = string.Format(" (SessionID ={0})", sid);
                    }

                    if (aid > 0)
                    {
                        if (strSqlDateCondition == "")
                        {
                            strSqlDateCondition = string.Format("(FuserID ={0})", clsModule.GetUID);
                        }
                        else
                        {
                            strSqlDateCondition =
                                    strSqlDateCondition + string.Format(" AND(FuserID ={0})", clsModule.GetUID);
                        }
                    }

                    // Same whole-day range as above, applied to Pdate.
                    if (sid == 0 && clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        if (strSqlDateCondition == "")
                        {
                            strSqlDateCondition = "(Pdate >= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(fDate).ToShortDateString() +
                                " 00:00:00', " + iPattern + ")) AND(Pdate <= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " +
                                iPattern + "))";
                        }
                        else
                        {
                            strSqlDateCondition = strSqlDateCondition +
                                " AND(Pdate >= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(fDate).ToShortDateString() +
                                " 00:00:00', " + iPattern + ")) AND(Pdate <= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " +
                                iPattern + "))";
                        }
                    }

                    if (strSqlDateCondition != "")
                    {
                        strSqlDateCondition = "WHERE " + strSqlDateCondition;
                    }

                    // Payments are matched to tblEntryDetails on both id and type (PID=EID,
                    // Ptype=Etype), and that row supplies the debit and credit accounts. If a
                    // payment has more than one matching detail row, it appears once per row.
                    _Path = @"SELECT 
	                            i.PID, i.Pnum, i.Pdate, i.Ltotal, i.Ptype, a.ANa AS ANa1, a.ENa AS ENa1, b.ANa AS ANa2, b.ENa AS ENa2, i.Guid
                            FROM tblTakePayment i JOIN tblEntryDetails d ON i.PID = d.EID AND i.Ptype = d.Etype
	                            JOIN tblAccounts a ON d.AIDdebt = a.AID JOIN tblAccounts b ON d.AIDcredit = b.AID
                            " + strSqlDateCondition + @" 
                            ORDER BY Pdate, PID ";
                    dt = clsDbase.GetData(conString, _Path);
                    if (dt != null && (dt.Rows.Count >= 1))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            list1 = new clsLedger();

                            list1.IGuid = clsDbase.ToGuid(row["Guid"]);
                            list1.GetIID = clsDbase.ToInt32(row["PID"]);
                            list1.GetNumber = clsDbase.ToString(row["Pnum"]);
                            list1.GetDate = Convert.ToDateTime(row["Pdate"]).ToShortDateString();
                            list1.GetBalance = clsDbase.ToDouble(row["LTotal"]).ToString("n2");
                            list1.GetTP = clsDbase.ToInt32(row["Ptype"]);

                            // Type 7 takes the receipt label and the debit account name. Every
                            // other type takes the payment label and the credit account name.
                            if (clsDbase.ToInt32(row["Ptype"]) == 7)
                            {
                                list1.GetNote = clsModule.Sty_Ar ?
                                    "" + ("سند قبض " + list1.GetNumber) :
                                    "" + ("Receipt " + list1.GetNumber);
                                list1.GetStatment = clsModule.Sty_Ar ?
                                    clsDbase.ToString(row["ANa1"]) :
                                    clsDbase.ToString(row["ENa1"]);
                            }
                            else
                            {
                                list1.GetNote = clsModule.Sty_Ar ?
                                    "" + ("سند دفع " + list1.GetNumber) :
                                    "" + ("Payment " + list1.GetNumber);
                                list1.GetStatment = clsModule.Sty_Ar ?
                                    clsDbase.ToString(row["ANa2"]) :
                                    clsDbase.ToString(row["ENa2"]);
                            }

                            list.Add(list1);
                        }
                    }
                    dt?.Clear();

                    strSqlDateCondition = "";
                    if (sid > 0)
                    {
                        strSqlDateCondition = string.Format(" (SessionID ={0})", sid);
                    }

                    if (aid > 0)
                    {
                        if (strSqlDateCondition == "")
                        {
                            strSqlDateCondition = string.Format("(FuserID ={0})", clsModule.GetUID);
                        }
                        else
                        {
                            strSqlDateCondition =
                                    strSqlDateCondition + string.Format(" AND(FuserID ={0})", clsModule.GetUID);
                        }
                    }

                    if (sid == 0 && clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        if (strSqlDateCondition == "")
                        {
                            strSqlDateCondition = "(Odate1 >= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(fDate).ToShortDateString() +
                                " 00:00:00', " + iPattern + ")) AND(Odate1 <= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " +
                                iPattern + "))";
                        }
                        else
                        {
                            strSqlDateCondition = strSqlDateCondition +
                                " AND(Odate1 >= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(fDate).ToShortDateString() +
                                " 00:00:00', " + iPattern + ")) AND(Odate1 <= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " +
                                iPattern + "))";
                        }
                    }

                    if (strSqlDateCondition != "")
                    {
                        strSqlDateCondition = "WHERE " + strSqlDateCondition;
                    }

                    // An order has a single account (AID), so only one account name pair is
                    // selected.
                    _Path = @"SELECT 
	                            i.OID, i.ONum, i.Odate1, i.Otype, i.AID, i.LTotal, i.Note, i.Guid,
	                            a.ANa AS ANa1, a.ENa AS ENa1
                            FROM tblOrders i JOIN tblAccounts a ON i.AID = a.AID 
                            " + strSqlDateCondition + @" 
                            ORDER BY Odate1, OID ";

                    dt = clsDbase.GetData(conString, _Path);
                    if (dt != null && (dt.Rows.Count >= 1))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            list1 = new clsLedger();

                            list1.IGuid = clsDbase.ToGuid(row["Guid"]);
                            list1.GetIID = clsDbase.ToInt32(row["OID"]);
                            list1.GetNumber = clsDbase.ToString(row["ONum"]);
                            list1.GetDate = Convert.ToDateTime(row["Odate1"]).ToShortDateString();
                            list1.GetBalance = clsDbase.ToDouble(row["LTotal"]).ToString("n2");
                            list1.GetTP = clsDbase.ToInt32(row["Otype"]);

                            // Type 37 takes the sale order label and every other type takes the
                            // purchase order label. Both use the same account name.
                            if (clsDbase.ToInt32(row["Otype"]) == 37)
                            {
                                list1.GetNote = clsModule.Sty_Ar ?
                                    "" + ("طلبية مبيع " + list1.GetNumber) :
                                    "" + ("Sale order " + list1.GetNumber);
                                list1.GetStatment = clsModule.Sty_Ar ?
                                    clsDbase.ToString(row["ANa1"]) :
                                    clsDbase.ToString(row["ENa1"]);
                            }
                            else
                            {
                                list1.GetNote = clsModule.Sty_Ar ?
                                    "" + ("طلبية شراء " + list1.GetNumber) :
                                    "" + ("Purchase order " + list1.GetNumber);
                                list1.GetStatment = clsModule.Sty_Ar ?
                                    clsDbase.ToString(row["ANa1"]) :
                                    clsDbase.ToString(row["ENa1"]);
                            }

                            list.Add(list1);
                        }
                    }
                    dt?.Clear();

                    strSqlDateCondition = "";
                    if (sid > 0)
                    {
                        strSqlDateCondition = string.Format(" (SessionID ={0})", sid);
                    }

                    if (aid > 0)
                    {
                        if (strSqlDateCondition == "")
                        {
                            // Visits are filtered on the Did column rather than FuserID, still
                            // compared with clsModule.GetUID.
                            strSqlDateCondition = string.Format("(Did ={0})", clsModule.GetUID);
                        }
                        else
                        {
                            strSqlDateCondition =
                                    strSqlDateCondition + string.Format(" AND(Did ={0})", clsModule.GetUID);
                        }
                    }

                    if (sid == 0 && clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        if (strSqlDateCondition == "")
                        {
                            strSqlDateCondition = "(VDate >= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(fDate).ToShortDateString() +
                                " 00:00:00', " + iPattern + ")) AND(VDate <= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " +
                                iPattern + "))";
                        }
                        else
                        {
                            strSqlDateCondition = strSqlDateCondition +
                                " AND(VDate >= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(fDate).ToShortDateString() +
                                " 00:00:00', " + iPattern + ")) AND(VDate <= CONVERT(DATETIME, '" +
                                Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " +
                                iPattern + "))";
                        }
                    }

                    if (strSqlDateCondition != "")
                    {
                        strSqlDateCondition = "WHERE " + strSqlDateCondition;
                    }

                    // The visits query selects no Guid or amount column.
                    _Path = @"SELECT 
	                            i.Vid, i.Number, i.VDate, i.AID, i.Note,
	                            a.ANa AS ANa1, a.ENa AS ENa1
                            FROM tblDelegateVisits i JOIN tblAccounts a ON i.AID = a.AID 
                            " + strSqlDateCondition + @" 
                            ORDER BY VDate, Vid ";

                    dt = clsDbase.GetData(conString, _Path);
                    if (dt != null && (dt.Rows.Count >= 1))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            list1 = new clsLedger();

                            // IGuid is left at the clsLedger default for visits, since the query
                            // returns no Guid.
                            list1.GetIID = clsDbase.ToInt32(row["Vid"]);
                            list1.GetNumber = clsDbase.ToString(row["Number"]);
                            list1.GetDate = Convert.ToDateTime(row["VDate"]).ToShortDateString();
                            // Visits have no amount, so the balance is the plain string "0" rather
                            // than an "n2" value.
                            list1.GetBalance = "0";
                            // A fixed type code of 77 marks visit rows, because tblDelegateVisits
                            // has no type column here.
                            list1.GetTP = 77;

                            list1.GetNote = clsModule.Sty_Ar ?
                                    "" + ("زيارة " + list1.GetNumber) :
                                    "" + ("Visit " + list1.GetNumber);
                            list1.GetStatment = clsModule.Sty_Ar ?
                                clsDbase.ToString(row["ANa1"]) :
                                clsDbase.ToString(row["ENa1"]);

                            list.Add(list1);
                        }
                    }
                    dt?.Clear();
                }

                // Returns the combined list; it is empty when the connection was not open.
                return list;
            }
            catch (Exception ex)
            {
                // Before the message is displayed, specific substrings in it are replaced with
                // generic words.
                string eMsg = ex.Message.Replace("203.0.113.10,1803", "Server 3")
                    .Replace("YOUR_SQL_USER", "User")
                    .Replace("YOUR_SQL_PASSWORD", "Pass");
                // After the alert, execution falls through to the final return, so the caller gets
                // whatever rows were added before the failure.
                await Application.Current.MainPage.DisplayAlert("Error", eMsg, "Ok");
            }

            return list;
        }

        /// <summary>
        /// Looks up gid first in tblSaleInvoice and then in tblOrders. GetTP is 1 for an invoice
        /// match, 2 for an order match and 0 when nothing is found or an error occurs. In the
        /// not-found case, GetNumber is "" and GetBalance is "0.00". The connection arguments are
        /// not read; settings come from Preferences as in GetLedger.
        /// </summary>
        public async Task<clsLedger> GetSalesInvoiceByGuid(string srv, string srvType, string db,
            string usr, string pass, int intSecurity, Guid gid)
        {
            string _Path, conString;
            string strSqlExp = "", mySrv, mySrvDt, mySrvSur, mySrvPass;
            clsLedger list1 = new clsLedger();
            DataTable dt = null;

            mySrv = Preferences.Get("visServerName", "");
            mySrvDt = Preferences.Get("visServerDataName", "");
            mySrvSur = Preferences.Get("visSqlName", "");
            mySrvPass = Preferences.Get("visSqlPassword", "");
            string conIntSec = Preferences.Get("visIntSecurity", "0") == "1"
                ? ";Integrated Security=True"
                : "";
            DateTime currDate = DateTime.Now;

            try
            {
                clsDbase.GetConnectionData(ref mySrv, ref mySrvSur, ref mySrvPass);

                conString = "Data Source=" + mySrv + ";Initial Catalog = " + mySrvDt + ";User Id =" +
                                    mySrvSur + ";Password =" + mySrvPass + ";Connection Timeout=" + GetTimeOut()
                                    + conIntSec;

                clsDbase.Db_Connect(conString);
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    // The Guid is placed in the SQL text in its default hyphenated string form,
                    // inside quotes.
                    _Path = @"SELECT INum, LTotal, Guid FROM tblSaleInvoice WHERE Guid = '" + gid + "'";

                    dt = clsDbase.GetData(conString, _Path);
                    if (dt != null && (dt.Rows.Count >= 1))
                    {
                        // If several rows match, each overwrites the same object, so the last
                        // row's values remain.
                        foreach (DataRow row in dt.Rows)
                        {
                            list1.IGuid = clsDbase.ToGuid(row["Guid"]);
                            list1.GetNumber = clsDbase.ToString(row["INum"]);
                            list1.GetBalance = clsDbase.ToDouble(row["LTotal"]).ToString("n2");
                            // The invoice match is marked with 1, on the object created at the
                            // start of the method.
                            list1.GetTP = 1;
                        }
                    }
                    dt?.Clear();

                    _Path = @"SELECT i.ONum, i.LTotal, i.Guid FROM tblOrders i WHERE Guid = '" + gid + "'";

                    dt = clsDbase.GetData(conString, _Path);
                    if (dt != null && (dt.Rows.Count >= 1))
                    {
                        // When the orders query returns any rows, list1 is replaced with a new
                        // object. An order match therefore takes precedence over an invoice match,
                        // and that invoice data is discarded.
                        foreach (DataRow row in dt.Rows)
                        {
                            list1 = new clsLedger();

                            list1.IGuid = clsDbase.ToGuid(row["Guid"]);
                            list1.GetNumber = clsDbase.ToString(row["ONum"]);
                            list1.GetBalance = clsDbase.ToDouble(row["LTotal"]).ToString("n2");
                        }
                        // Type 2 is set only when the order row produced a non-empty Guid.
                        if (list1 != null && list1.IGuid != null && list1.IGuid != Guid.Empty)
                        {
                            list1.GetTP = 2;
                        }
                        dt?.Clear();
                    }
                }

                // Normalises the not-found case, which includes a closed connection and a Guid
                // found in neither table, to type 0, an empty number and "0.00".
                if (list1 == null || list1.IGuid == null || list1.IGuid == Guid.Empty)
                {
                    list1.GetTP = 0;
                    list1.GetNumber = "";
                    list1.GetBalance = "0.00";
                }

                // Task.FromResult only wraps the value that was already computed; no further
                // database work happens here.
                return await Task.FromResult(list1);
            }
            catch (Exception ex)
            {
                // On any exception, the result is reset to the not-found values before the alert,
                // so callers always get an object back.
                list1.GetTP = 0;
                list1.GetNumber = "";
                list1.GetBalance = "0.00";
                // The same substrings are replaced here as in GetLedger before the message is
                // shown.
                string eMsg = ex.Message.Replace("203.0.113.10,1803", "Server 3")
                    .Replace("YOUR_SQL_USER", "User")
                    .Replace("YOUR_SQL_PASSWORD", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error", eMsg, "Ok");
            }

            return await Task.FromResult(list1);
        }
    }
}

/*
 * Builds one list of activity entries for a date range or a session by reading four SQL Server
 * tables in turn over a single connection: sale invoices, take-payment vouchers, orders and
 * delegate visits. Each section builds its own WHERE clause from the same inputs (the session id,
 * the aid switch and the date range), runs one query and maps every row into a new clsLedger. Each
 * entry gets a note and an account name in Arabic or English, chosen by clsModule.Sty_Ar. Entries
 * are appended section by section, so the result is grouped by source and sorted by date only
 * within each group. Connection settings start from Xamarin.Essentials preferences, and any
 * exception is shown in an alert and makes the result null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data.SqlClient;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {

        /// <summary>
        /// Returns the invoices, payments, orders and visits that match the filters, or null if
        /// anything throws. A sid above 0 limits every section to that session and turns off the
        /// date range. An aid above 0 only switches on a filter by clsModule.GetUID, and aid's own
        /// value never reaches the SQL. fDate and tDate are used only when sid is exactly 0 and
        /// both dates pass clsDbase.IsDate, so a negative sid applies neither the session filter
        /// nor the date filter.
        /// </summary>
        public async Task<List<clsLedger>> LoadDailyDataAsync(DateTime fDate, DateTime tDate, int aid, int sid)
        {

            string sWhere;
            int PDPattern;
            string sServer;
            string sData;
            string sUser;
            string sPass;
            string sIntSC;
            clsLedger rpt = new clsLedger();
            List<clsLedger> Mylist = new List<clsLedger>();
            try
            {
                sServer = "";
                sData = "";
                sUser = "";
                sPass = "";

                sServer = Xamarin.Essentials.Preferences.Get("visServerName", "");
                sData = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
                sUser = Xamarin.Essentials.Preferences.Get("visSqlName", "");
                sPass = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
                // Integrated Security is appended only when the stored flag is exactly "1". Any
                // other value, including the "0" default when the key is absent, leaves it off, so
                // the User Id and Password pair is used.
                sIntSC = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
               
                var date_time = DateTime.Now;
                sWhere = "";
                PDPattern = 0;


                //-----------------------Invoices-----------------------------------------------------------

                clsDbase.GetConnectionData(ref sServer, ref sUser, ref sPass);

                // sServer, sUser and sPass were passed by reference to clsDbase.GetConnectionData
                // just above, so the string is built from whatever that call leaves in them. sData
                // and sIntSC come straight from preferences.
                using (SqlConnection conn = new SqlConnection("Data Source=" + sServer
                    + ";Initial Catalog = " + sData + ";User Id =" + sUser + ";Password =" + sPass
                    + ";Connection Timeout=" + GetTimeOut() + sIntSC))
                {
                    // This one open connection is shared by all four sections, and each reader is
                    // disposed before the next command runs. The using block closes the connection
                    // on normal exit and on an exception.
                    conn.Open();
                    // The pattern is fetched once and passed as the style number to every CONVERT
                    // below, so SQL Server parses the dates in that layout. The date text comes
                    // from ToShortDateString, which follows the device's current culture, so the
                    // culture's format and this style must agree.
                    PDPattern = clsDbase.GetDatetimePattern();
                    sWhere = "";
                    // Each section rebuilds sWhere from empty in the same order (session, then
                    // user, then date range), joining the parts with AND. Example: sid = 12 and
                    // aid = 1 give " (SessionID =12) AND(FuserID =<GetUID>)", and the date part is
                    // skipped because sid is not 0.
                    if (sid > 0)
                    {
                        sWhere = string.Format(" (SessionID ={0})", sid);
                    }

                    if (aid > 0)
                    {
                        if (sWhere == "")
                        {
                            // The id compared here is clsModule.GetUID, not aid.
                            sWhere = string.Format("(FuserID ={0})", clsModule.GetUID);
                        }
                        else
                        {
                            sWhere += string.Format(" AND(FuserID ={0})", clsModule.GetUID);
                        }
                    }

                    // Example with sid 0, aid 0 and two valid dates: the clause covers IDate from
                    // 00:00:00 on fDate to 23:59:59 on tDate. Both end days are therefore included
                    // whole, down to the last second of tDate.
                    if (sid == 0 && clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        if (sWhere == "")
                        {
                            sWhere = "(IDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + PDPattern.ToString() + ")) AND(IDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + PDPattern.ToString() + "))";
                        }
                        else
                        {
                            sWhere = sWhere + " AND(IDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + PDPattern.ToString() + ")) AND(IDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + PDPattern.ToString() + "))";
                        }
                    }

                    // WHERE is added only when some filter was built. With no session, the aid
                    // switch off and dates that fail IsDate, the query returns every row of the
                    // joined tables.
                    if (sWhere != "")
                    {
                        sWhere = "WHERE " + sWhere;
                    }

                    // Inner joins to tblAccounts on both the debit and the credit account leave
                    // out any invoice that lacks either account row. Rows are ordered by IDate and
                    // then IID, so invoices on the same date come in id order.
                    using (var cmd = new SqlCommand("SELECT " +
                        " i.IID, i.INum, i.IDate, i.IType, i.AIDdebt, i.AIDcredit, i.LTotal, i.Note, i.DelegateID, i.Guid," +
                        " a.ANa AS ANa1, a.ENa AS ENa1, b.ANa AS ANa2, b.ENa AS ENa2, i.Dis, i.TaxTotal, i.PropID" +
                        " FROM tblSaleInvoice i JOIN tblAccounts a ON i.AIDdebt = a.AID JOIN tblAccounts b ON i.AIDcredit = b.AID" +
                        " " + sWhere + " " +
                        " ORDER BY IDate, IID ", conn))
                    {
                        using (var rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Each row gets a fresh clsLedger, so every list entry is its own
                                // object and no entry is overwritten by a later row.
                                rpt = new clsLedger();
                                rpt.IGuid = clsDbase.ToGuid(rdr["Guid"]);

                                rpt.GetIID = clsDbase.ToInt32(rdr["IID"]);
                                rpt.GetNumber = clsDbase.ToString(rdr["INum"]);
                                // Convert.ToDateTime throws on a NULL date column. A single such
                                // row sends the whole call to the catch block, and every entry
                                // already read is discarded.
                                rpt.GetDate = Convert.ToDateTime(rdr["iDate"]).ToShortDateString();

                                // The invoice amount is LTotal minus the discount plus the tax.
                                // Example: LTotal 100, Dis 10 and TaxTotal 16 give 106, which "n2"
                                // formats as "106.00" with the current culture's separators.
                                var total = clsDbase.ToDouble(rdr["LTotal"]) - clsDbase.ToDouble(rdr["Dis"]) + clsDbase.ToDouble(rdr["TaxTotal"]);
                                rpt.GetBalance = total.ToString("n2");
                                rpt.GetTP = clsDbase.ToInt32(rdr["IType"]);
                                // IType 22 gets the sale-invoice label and the debit account's
                                // name. Every other IType gets the sale-return label and the
                                // credit account's name. When Sty_Ar is true the Arabic text and
                                // the ANa columns are used, otherwise the English text and the ENa
                                // columns.
                                if (clsDbase.ToInt32(rdr["IType"]) == 22)
                                {
                                    rpt.GetNote = clsModule.Sty_Ar ? "فاتورة مبيع " + rpt.GetNumber : "Sale invoice " + rpt.GetNumber;
                                    rpt.GetStatment = clsModule.Sty_Ar ? clsDbase.ToString(rdr["ANa1"]) : clsDbase.ToString(rdr["ENa1"]);
                                }
                                else
                                {
                                    rpt.GetNote = clsModule.Sty_Ar ? "فاتورة مرتجع مبيع " + rpt.GetNumber : "Sale return invoice " + rpt.GetNumber;
                                    rpt.GetStatment = clsModule.Sty_Ar ? clsDbase.ToString(rdr["ANa2"]) : clsDbase.ToString(rdr["ENa2"]);
                                }
                                rpt.GetPropId = clsDbase.ToInt32(rdr["PropID"]);
                                Mylist.Add(rpt);
                            }
                        }
                    }

                    //-----------------------Take payment-----------------------------------------------------------
                    sWhere = "";
                    // The payment section uses the same filter rules as the invoice section, but
                    // its date range is tested against Pdate.
                    if (sid > 0)
                    {
                        sWhere = string.Format(" (SessionID ={0})", sid);
                    }

                    if (aid > 0)
                    {
                        if (sWhere == "")
                        {
                            sWhere = string.Format("(FuserID ={0})", clsModule.GetUID);
                        }
                        else
                        {
                            sWhere += string.Format(" AND(FuserID ={0})", clsModule.GetUID);
                        }
                    }

                    if (sid == 0 && clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        if (sWhere == "")
                        {
                            sWhere = "(Pdate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + PDPattern.ToString() + ")) AND(Pdate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + PDPattern.ToString() + "))";
                        }
                        else
                        {
                            sWhere = sWhere + " AND(Pdate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + PDPattern.ToString() + ")) AND(Pdate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + PDPattern.ToString() + "))";
                        }
                    }

                    if (sWhere != "")
                    {
                        sWhere = "WHERE " + sWhere;
                    }

                    // Joining tblEntryDetails on both the id and the type gives one row per
                    // matching detail line, and each such row becomes its own list entry. The
                    // debit and credit account names come from the detail line, not from the
                    // payment header.
                    using (var cmd = new SqlCommand("SELECT " +
                    " i.PID, i.Pnum, i.Pdate, i.Ltotal, i.Ptype, a.ANa AS ANa1, a.ENa AS ENa1, b.ANa AS ANa2, b.ENa AS ENa2, i.Guid, i.PropID" +
                    " FROM tblTakePayment i JOIN tblEntryDetails d ON i.PID = d.EID AND i.Ptype = d.Etype" +
                    " JOIN tblAccounts a ON d.AIDdebt = a.AID JOIN tblAccounts b ON d.AIDcredit = b.AID" +
                    " " + sWhere + " " +
                    " ORDER BY Pdate, PID ", conn))
                    {
                        using (var rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                rpt = new clsLedger();
                                rpt.IGuid = clsDbase.ToGuid(rdr["Guid"]);

                                rpt.GetIID = clsDbase.ToInt32(rdr["PID"]);
                                rpt.GetNumber = clsDbase.ToString(rdr["Pnum"]);
                                rpt.GetDate = Convert.ToDateTime(rdr["Pdate"]).ToShortDateString();
                                // Unlike invoices, the balance here is LTotal alone, with no
                                // discount or tax applied.
                                rpt.GetBalance = clsDbase.ToDouble(rdr["LTotal"]).ToString("n2");
                                rpt.GetTP = clsDbase.ToInt32(rdr["Ptype"]);
                                // Ptype 7 gets the receipt label with the debit account's name.
                                // Any other Ptype gets the payment label with the credit account's
                                // name.
                                if (clsDbase.ToInt32(rdr["Ptype"]) == 7)
                                {
                                    rpt.GetNote = clsModule.Sty_Ar ? "سند قبض " + rpt.GetNumber : "Receipt " + rpt.GetNumber;
                                    rpt.GetStatment = clsModule.Sty_Ar ? clsDbase.ToString(rdr["ANa1"]) : clsDbase.ToString(rdr["ENa1"]);

                                }
                                else
                                {
                                    rpt.GetNote = clsModule.Sty_Ar ? "سند دفع " + rpt.GetNumber : "Payment " + rpt.GetNumber;
                                    rpt.GetStatment = clsModule.Sty_Ar ? clsDbase.ToString(rdr["ANa2"]) : clsDbase.ToString(rdr["ENa2"]);
                                }
                                rpt.GetPropId = clsDbase.ToInt32(rdr["PropID"]);
                                Mylist.Add(rpt);
                            }
                        }
                    }


                    //-----------------------Order-----------------------------------------------------------
                    sWhere = "";
                    if (sid > 0)
                    {
                        sWhere = string.Format(" (SessionID ={0})", sid);
                    }

                    if (aid > 0)
                    {
                        if (sWhere == "")
                        {
                            sWhere = string.Format("(FuserID ={0})", clsModule.GetUID);
                        }
                        else
                        {
                            sWhere += string.Format(" AND(FuserID ={0})", clsModule.GetUID);
                        }
                    }

                    if (sid == 0 && clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        if (sWhere == "")
                        {
                            sWhere = "(Odate1 >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + PDPattern.ToString() + ")) AND(Odate1 <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + PDPattern.ToString() + "))";
                        }
                        else
                        {
                            sWhere = sWhere + " AND(Odate1 >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + PDPattern.ToString() + ")) AND(Odate1 <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + PDPattern.ToString() + "))";
                        }
                    }

                    if (sWhere != "")
                    {
                        sWhere = "WHERE " + sWhere;
                    }

                    // Orders join a single account, so both branches below show the same account
                    // name and only the note differs by Otype. Rows are ordered by Odate1 and then
                    // OID.
                    using (var cmd = new SqlCommand("SELECT " +
                        " i.OID, i.ONum, i.Odate1, i.Otype, i.AID, i.LTotal, i.Note, i.Guid," +
                        " a.ANa AS ANa1, a.ENa AS ENa1, i.PropID" +
                        " FROM tblOrders i JOIN tblAccounts a ON i.AID = a.AID " +
                        " " + sWhere + " " +
                        " ORDER BY Odate1, OID ", conn))
                    {
                        using (var rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                rpt = new clsLedger();
                                rpt.IGuid = clsDbase.ToGuid(rdr["Guid"]);

                                rpt.GetIID = clsDbase.ToInt32(rdr["OID"]);
                                rpt.GetNumber = clsDbase.ToString(rdr["ONum"]);
                                rpt.GetDate = Convert.ToDateTime(rdr["Odate1"]).ToShortDateString();
                                rpt.GetBalance = clsDbase.ToDouble(rdr["LTotal"]).ToString("n2");
                                rpt.GetTP = clsDbase.ToInt32(rdr["Otype"]);
                                // Otype 37 is labelled a sale order, and every other Otype is
                                // labelled a purchase order.
                                if (clsDbase.ToInt32(rdr["Otype"]) == 37)
                                {
                                    rpt.GetNote = clsModule.Sty_Ar ? "طلبية مبيع " + rpt.GetNumber : "Sale order " + rpt.GetNumber;
                                    rpt.GetStatment = clsModule.Sty_Ar ? clsDbase.ToString(rdr["ANa1"]) : clsDbase.ToString(rdr["ENa1"]);

                                }
                                else
                                {
                                    rpt.GetNote = clsModule.Sty_Ar ? "طلبية شراء " + rpt.GetNumber : "Purchase order " + rpt.GetNumber;
                                    rpt.GetStatment = clsModule.Sty_Ar ? clsDbase.ToString(rdr["ANa1"]) : clsDbase.ToString(rdr["ENa1"]);
                                }
                                rpt.GetPropId = clsDbase.ToInt32(rdr["PropID"]);
                                Mylist.Add(rpt);
                            }
                        }
                    }


                    //-----------------------Ziyaraa-----------------------------------------------------------
                    sWhere = "";
                    if (sid > 0)
                    {
                        sWhere = string.Format(" (SessionID ={0})", sid);
                    }

                    if (aid > 0)
                    {
                        if (sWhere == "")
                        {
                            // Visits match the current user on Did rather than FuserID. The
                            // session and date parts follow the same rules, with the range tested
                            // against VDate.
                            sWhere = string.Format("(Did ={0})", clsModule.GetUID);
                        }
                        else
                        {
                            sWhere += string.Format(" AND(Did ={0})", clsModule.GetUID);
                        }
                    }

                    if (sid == 0 && clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                    {
                        if (sWhere == "")
                        {
                            sWhere = "(VDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + PDPattern.ToString() + ")) AND(VDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + PDPattern.ToString() + "))";
                        }
                        else
                        {
                            sWhere = sWhere + " AND(VDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + PDPattern.ToString() + ")) AND(VDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + PDPattern.ToString() + "))";
                        }
                    }

                    if (sWhere != "")
                    {
                        sWhere = "WHERE " + sWhere;
                    }

                    // Neither Guid nor PropID is selected here, so visit entries keep whatever
                    // clsLedger holds by default for IGuid and GetPropId.
                    using (var cmd = new SqlCommand("SELECT " +
                        " i.Vid, i.Number, i.VDate, i.AID, i.Note," +
                        " a.ANa AS ANa1, a.ENa AS ENa1" +
                        " FROM tblDelegateVisits i JOIN tblAccounts a ON i.AID = a.AID " +
                        " " + sWhere + " " +
                        " ORDER BY VDate, Vid ", conn))
                    {
                        using (var rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                rpt = new clsLedger();

                                rpt.GetIID = clsDbase.ToInt32(rdr["Vid"]);
                                rpt.GetNumber = clsDbase.ToString(rdr["Number"]);
                                rpt.GetDate = Convert.ToDateTime(rdr["VDate"]).ToShortDateString();
                                // Visits carry no amount, so the balance is the literal "0". The
                                // type is the fixed value 77 rather than a value read from a
                                // column.
                                rpt.GetBalance = "0";
                                rpt.GetTP = 77;
                                rpt.GetNote = clsModule.Sty_Ar ? "زيارة " + rpt.GetNumber : "Visit " + rpt.GetNumber;
                                rpt.GetStatment = clsModule.Sty_Ar ? clsDbase.ToString(rdr["ANa1"]) : clsDbase.ToString(rdr["ENa1"]);
                                Mylist.Add(rpt);
                            }
                        }
                    }
                }

                // All the database work above runs synchronously. Awaiting an already completed
                // task just hands back the filled list.
                return await Task.FromResult(Mylist);
            }

            catch (Exception ex)
            {
                // Fixed server and credential text in the exception message is replaced with the
                // generic words Server 3, User and Pass before the message is displayed.
                string errString = ex.Message.Replace("203.0.113.10,1803", "Server 3").
                    Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                // The alert goes through the current application's MainPage, so a running Forms
                // application with a main page set is needed here.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", errString, "Ok");

                // On failure callers get null rather than an empty list and must check for it. An
                // empty list means the queries succeeded but returned no rows.
                Mylist = null;
                return await Task.FromResult(Mylist);
            }
        }
    }
}

/*
 * Reads report data and pending-record counts from a SQL Server database whose connection details
 * come from app Preferences. LoadXCenterReportData builds a filtered, grouped query over
 * tblMatMoves and nets each group's quantity from two IType lists. It then turns each group's JSON
 * XCenter value into a readable label using the XCenters and XCenterDetails lookups.
 * GetTransactionsCount and LoadUserTasksDataList2 each run one SELECT of scalar subqueries that
 * count pending records for the id from clsModule.ServerInterface.GetUID. All three methods build
 * their connection string the same way, and each catches every exception and returns whatever it
 * had built so far.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using lanreTor.Models;
using Xamarin.Essentials;

using static lanreTor.clsCommon;

namespace lanreTor.ServicesDB
{
    //---------------------------------------------------------------------------------------------
    public partial class VisDatabase : IVisDatabase
    {
        //---------------------------------------------------------------------------------------------
        public async Task<List<clsXCenterReport>> LoadXCenterReportData(int wid, int mid, string serial, string fDate, string tDate, string tps1, string tps2)
        {
            // Returns one clsXCenterReport per MID and XCenter group, carrying its label and net
            // quantity; the list stays empty or partial if the query or the JSON parsing fails.
            List<clsXCenterReport> myList = new List<clsXCenterReport>();

            // Holds the raw grouped rows read from the database; they become report rows in a
            // second pass after the connection has been disposed.
            List<clsXCenterRows> tbl = new List<clsXCenterRows>();

            string myQuery = "";
            // Holds the Quant column expression, including its trailing comma, that is built from
            // tps1 and tps2.
            string mylastXcr = "";
            // Collects the extra WHERE conditions, each starting with " AND", which go after the
            // fixed IsDelete and XCenter conditions.
            string myPLus = "";

            // Each setting falls back to an empty string when it was never saved.
            string mServerName  = Preferences.Get("visServerName", "");
            string mDataBaseName = Preferences.Get("visServerDataName", "");
            string mUserName    = Preferences.Get("visSqlName", "");
            string mPassword    = Preferences.Get("visSqlPassword", "");

            Int32  mBranchID      = 1;    
            // If the stored value cannot be converted, the exception is swallowed and mBranchID
            // keeps its default of 1.
            try
            {
                mBranchID = clsDbase.ToInt32(Preferences.Get("UBranchPropId", "")); 
            }
            catch (Exception ex)
            {
            }

            // Only the exact value "1" adds Integrated Security; any other value, or none, leaves
            // login by user id and password.
            string mIntSecurity = (Preferences.Get("visIntSecurity", "0") == "1") ? ";Integrated Security=True" : "";

            // The three loaders are awaited one after another, before any query on this connection
            // is built.
            await LoadColorSizeListData(); 
            await LoadLocationListData(); 
            await LoadStocksList(clsModule.GetBranchId); 

            try
            {
                Boolean myMain = clsModule.GetIsMain == 1;

                // Server, user and password are passed by ref, so GetConnectionData may replace
                // the values read from Preferences before they go into the connection string.
                clsDbase.GetConnectionData(ref mServerName, ref mUserName, ref mPassword);
                string ConStr = "Data Source=" + mServerName + ";Initial Catalog = " + mDataBaseName + ";User Id =" + mUserName + ";Password =" + mPassword + ";Connection Timeout=" + GetTimeOut() + mIntSecurity;

                // A wid of 0 or below adds no WID filter, so moves from every WID are included.
                if (wid > 0)
                {
                    myPLus = " AND(tblMatMoves.WID = " + wid + ")";
                }

                // mySt becomes the style argument of CONVERT, so it has to match the format that
                // ToShortDateString produces for the dates below.
                var mySt = clsDbase.GetDatetimePattern();
                // The date range is added only when both dates parse; if either one fails IsDate,
                // no date filter is applied at all. The from day starts at 00:00:00 and the to day
                // ends at 23:59:59, so both ends count as whole days.
                if (clsDbase.IsDate(fDate) == true && clsDbase.IsDate(tDate) == true)
                {
                    if (myPLus == "")
                    {
                        myPLus = " AND(vDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + mySt + ")) AND(vDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + mySt + "))";
                    }
                    else
                    {
                        myPLus = myPLus + " AND(vDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + mySt + ")) AND(vDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + mySt + "))";
                    }
                }

                if (tps1 != null)
                {
                    // Removes every character other than digits, commas and whitespace, so "1,
                    // 2;x" becomes "1, 2" before it is placed inside IN(...).
                    tps1 = Regex.Replace(tps1, @"[^0-9,\s]", "");
                }
                if (tps2 != null)
                {
                    tps2 = Regex.Replace(tps2, @"[^0-9,\s]", "");
                }

                // A null list counts as empty, like a list with no digits.
                if (!string.IsNullOrEmpty(tps1) && !string.IsNullOrEmpty(tps2))
                {
                    // Example: tps1 "1,2" and tps2 "3" give, per group, the sum of Quant over rows
                    // with IType 1 or 2 minus the sum over rows with IType 3.
                    mylastXcr = "SUM(CASE When IType IN(" + tps1 + ") Then Quant Else 0 End ) -\r\n                              SUM(CASE When IType IN(" + tps2 + ") Then Quant Else 0 End ) AS Quant, ";
                }
                else if (!string.IsNullOrEmpty(tps1) && string.IsNullOrEmpty(tps2))
                {
                    mylastXcr = "SUM(CASE When IType IN(" + tps1 + ") Then Quant Else 0 End ) AS Quant, ";
                }
                else if (string.IsNullOrEmpty(tps1) && !string.IsNullOrEmpty(tps2))
                {
                    // With only tps2 given, its sum is subtracted from zero.
                    mylastXcr = "-SUM(CASE When IType IN(" + tps2 + ") Then Quant Else 0 End ) AS Quant, ";
                }
                else
                {
                    // With both lists empty, the SELECT has no Quant column, so reading
                    // rdr["Quant"] below throws and the catch returns an empty list.
                    mylastXcr = "";
                }

                // A mid of 0 or below adds no filter.
                if (mid > 0)
                {
                    if (myPLus == "")
                    {
                        // A mid of 0 or below adds no filter, so every material is reported.
                        myPLus = " AND(Mid=" + mid + ")";
                    }
                    else
                    {
                        myPLus = myPLus + " AND(Mid=" + mid + ")";
                    }
                }

                // Rows are grouped by MID and XCenter; iid, IType and every price are minimums
                // taken across the group's rows, not values from one particular row.
                myQuery =
                "SELECT \r\n" +
                "\t                        min(iid) as iid, min(mid) as mid, min(IType) as IType,\r\n" +
                "\t                        " + mylastXcr + " \r\n" +
                "\t                        min(Price) as Price,min(Price1) as Price1,min(Price2) as Price2,\r\n" +
                "\t                        min(Price3) as Price3,min(Price4) as Price4, XCenter \r\n" +
                "                        FROM tblMatMoves \r\n" +
                "                        WHERE IsDelete=0 AND XCenter is not null " + myPLus + "\r\n" +
                "                        GROUP BY MID, XCenter\r\n" +
                "                        ";

                // The connection is disposed at the end of this block, before any JSON parsing
                // starts.
                using (SqlConnection con1 = new SqlConnection(ConStr))
                {
                    con1.Open();
                    SqlCommand cmd1 = new SqlCommand(myQuery, con1);
                    SqlDataReader rdr = cmd1.ExecuteReader();
                    while (rdr.Read())
                    {
                        // Each grouped row is converted through clsDbase helpers, and the values
                        // are copied as read.
                        clsXCenterRows dr = new clsXCenterRows();
                        dr.iid = clsDbase.ToInt32(rdr["iid"]);
                        dr.Mid = clsDbase.ToInt32(rdr["Mid"]);
                        dr.Tp = clsDbase.ToInt32(rdr["IType"]);
                        dr.Quant = clsDbase.ToDouble(rdr["Quant"]);
                        dr.Price = clsDbase.ToDouble(rdr["Price"]);
                        dr.Price1 = clsDbase.ToDouble(rdr["Price1"]);
                        dr.Price2 = clsDbase.ToDouble(rdr["Price2"]);
                        dr.Price3 = clsDbase.ToDouble(rdr["Price3"]);
                        dr.Price4 = clsDbase.ToDouble(rdr["Price4"]);
                        dr.XCenter = clsDbase.ToString(rdr["XCenter"]);

                        // Each total is the group's net Quant times the matching minimum price.
                        // For example, Quant 5 and Price 2.5 give Total 12.5, and a negative net
                        // quantity gives a negative total.
                        dr.Total = dr.Quant * dr.Price;
                        dr.Total1 = dr.Quant * dr.Price1;
                        dr.Total2 = dr.Quant * dr.Price2;
                        dr.Total3 = dr.Quant * dr.Price3;
                        dr.Total4 = dr.Quant * dr.Price4;

                        tbl.Add(dr);
                    }
                }

                string lastTarkeeb = "";
                double lastQ = 0;
                // Second pass: each grouped row yields exactly one report row, in query order.
                foreach (clsXCenterRows myRow in tbl)
                {
                    // The label is reset for each group so parts from the previous group don't
                    // carry over.
                    lastTarkeeb = "";

                    // XCenter holds a JSON array of objects with Row and Id. Text that cannot be
                    // read as that array throws here, and the catch then stops processing every
                    // remaining row.
                    var list = System.Text.Json.JsonSerializer.Deserialize<List<XCenterJson>>(myRow.XCenter);
                    foreach (XCenterJson vXCenter in list)
                    {
                        // Row is matched against a VisXCenter Id and, further down, Id against a
                        // VisXCenterDetails Number; a missing match leaves that part out of the
                        // label.
                        VisXCenter xcenter = XCenters.Where(x => x.Id == vXCenter.Row).FirstOrDefault();
                        if (xcenter != null)
                        {
                            // clsModule.Sty_Ar picks ANa when true and ENa otherwise, for both
                            // lookups.
                            lastTarkeeb += (clsModule.Sty_Ar == true ? xcenter.ANa : xcenter.ENa) + " : ";
                        }

                        clsXCenterFull mybasic = new clsXCenterFull();
                        mybasic.Xcr = vXCenter.Row + "-" + vXCenter.Id;

                        VisXCenterDetails mycode = XCenterDetails.Where(xx3 => xx3.Number == vXCenter.Id).FirstOrDefault();
                        if (mycode != null)
                        {
                            // Example: entries {Row 1, Id 5} and {Row 2, Id 7} give "N1 : D5 + N2
                            // : D7 + ", where N and D are the looked-up names, and the trailing "
                            // + " is kept.
                            lastTarkeeb += (clsModule.Sty_Ar == true ? mycode.ANa : mycode.ENa) + " + ";
                        }
                    }

                    // The query has already netted the in types minus the out types, so the
                    // group's quantity is taken with its own sign.
                    lastQ = clsDbase.ToDouble(myRow.Quant);

                    clsXCenterReport dr = new clsXCenterReport();

                    // The raw JSON text is kept next to the readable Info label.
                    dr.XCenter = myRow.XCenter;
                    dr.Info = lastTarkeeb.ToString();
                    dr.Qty = lastQ;
                    myList.Add(dr);

                    lastQ = 0;
                }
            }
            catch (Exception ex)
            {
            }

            // Task.FromResult wraps a list that is already complete, so this simply returns
            // myList.
            return await Task.FromResult(myList);
        }

        //---------------------------------------------------------------------------------------------------------------------------
        public async Task<VisTransactionsCount> GetTransactionsCount(int sid)
        {
            // Starts as an empty object so the caller still receives a value when the connection
            // or the query fails.
            VisTransactionsCount RetData = new VisTransactionsCount();

            try
            {

                string mServerName = Preferences.Get("visServerName", "");
                string mDataBaseName = Preferences.Get("visServerDataName", "");
                string mUserName = Preferences.Get("visSqlName", "");
                string mPassword = Preferences.Get("visSqlPassword", "");

                Int32 mBranchID = 1;
                try
                {
                    mBranchID = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception ex)
                {
                }

                // Works the same way as in LoadXCenterReportData: only "1" turns on Integrated
                // Security.
                string mIntSecurity = (Preferences.Get("visIntSecurity", "0") == "1") ? ";Integrated Security=True" : "";

                // This may replace the server, user and password read just above before they are
                // used.
                clsDbase.GetConnectionData(ref mServerName, ref mUserName, ref mPassword);

                string ConStr = "Data Source=" + mServerName + ";Initial Catalog = " + mDataBaseName + ";User Id =" + mUserName + ";Password =" + mPassword + ";Connection Timeout=" + GetTimeOut() + mIntSecurity;

                // Each count is limited to its own type: orders 36 and 37, sales 22 and returns 23.
                string myQuery = "SELECT " +
                            "(SELECT COUNT(OID) FROM tblOrders WHERE IsPending = 1 AND OType = 36 AND TUserID=" + clsModule.ServerInterface.GetUID + ") AS [Inv36]" +
                           ",(SELECT COUNT(OID) FROM tblOrders WHERE IsPending = 1 AND OType = 37 AND TUserID=" + clsModule.ServerInterface.GetUID + ") AS [Inv37]" +
                           ",(SELECT COUNT(iid) FROM tblSaleInvoice WHERE IsPending = 1 AND IType = 22 AND TUserID=" + clsModule.ServerInterface.GetUID + ") AS [Inv22]" +
                           ",(SELECT COUNT(iid) FROM tblSaleInvoice WHERE IsPending = 1 AND IType = 23 AND TUserID=" + clsModule.ServerInterface.GetUID + ") AS [Inv23]" +
                           ",(SELECT COUNT(Rid) FROM tblMatTransfer WHERE IsPending = 1 AND(TUserID=" + clsModule.ServerInterface.GetUID + " OR TUserID2=" + clsModule.ServerInterface.GetUID + ")) AS[Inv33] \r\n" +
                           "";

                // The query has no FROM clause, so it returns exactly one row and the loop assigns
                // RetData once. Inv33 counts transfers where the user is either TUserID or
                // TUserID2.
                using (SqlConnection con1 = new SqlConnection(ConStr))
                {
                    await con1.OpenAsync();

                    using (SqlCommand cmd1 = new SqlCommand(myQuery, con1))
                    {
                        using (SqlDataReader rdr = await cmd1.ExecuteReaderAsync())
                        {
                            while (await rdr.ReadAsync())
                            {
                                // Inv36 maps to ItemOrderBuysCnt, Inv37 to ItemOrderSalesCnt,
                                // Inv22 to ItemSalesCnt, Inv23 to ItemSalesRetCnt and Inv33 to
                                // ItemMovesCnt.
                                RetData = new VisTransactionsCount()
                                {
                                    ItemOrderBuysCnt = clsDbase.ToInt32(rdr["Inv36"]),
                                    ItemOrderSalesCnt = clsDbase.ToInt32(rdr["Inv37"]),
                                    ItemSalesCnt = clsDbase.ToInt32(rdr["Inv22"]),
                                    ItemSalesRetCnt = clsDbase.ToInt32(rdr["Inv23"]),
                                    ItemMovesCnt = clsDbase.ToInt32(rdr["Inv33"])
                                };
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }

            // Returns the counts, or the empty object if any step threw.
            return await Task.FromResult(RetData);
        }

        //---------------------------------------------------------------------------------------------------------------------------
        public async Task<UserTasksData> LoadUserTasksDataList2()
        {
            // Counts every kind of pending record for the user in one round trip. Unlike
            // GetTransactionsCount, it also counts rows in tblBayInvoice, tblEntry and
            // tblTakePayment.
            UserTasksData RetData = new UserTasksData();

            try
            {

                string mServerName = Preferences.Get("visServerName", "");
                string mDataBaseName = Preferences.Get("visServerDataName", "");
                string mUserName = Preferences.Get("visSqlName", "");
                string mPassword = Preferences.Get("visSqlPassword", "");

                Int32 mBranchID = 1;
                try
                {
                    mBranchID = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception ex)
                {
                }

                string mIntSecurity = (Preferences.Get("visIntSecurity", "0") == "1") ? ";Integrated Security=True" : "";

                // Connection settings are read and adjusted exactly as in the two methods above.
                clsDbase.GetConnectionData(ref mServerName, ref mUserName, ref mPassword);

                string ConStr = "Data Source=" + mServerName + ";Initial Catalog = " + mDataBaseName + ";User Id =" + mUserName + ";Password =" + mPassword + ";Connection Timeout=" + GetTimeOut() + mIntSecurity;

                // Placeholders {0} through {10} all receive the same user id, so all eleven
                // arguments must stay in step with the placeholders. As in GetTransactionsCount,
                // each count of a pair is limited to its own type (20/21, 22/23, 36/37).
                string myQuery = string.Format("SELECT \r\n                            (SELECT COUNT(Rid) FROM tblMatTransfer WHERE IsPending = 1 AND (TUserID={0} OR TUserID2={1})) AS [Inv33]\r\n" +
                "                           ,(SELECT COUNT(iid) FROM tblBayInvoice WHERE IsPending = 1 AND IType = 20 AND TUserID={2}) AS [Inv20]\r\n" +
                "                           ,(SELECT COUNT(iid) FROM tblBayInvoice WHERE IsPending = 1 AND IType = 21 AND TUserID={3}) AS [Inv21]\r\n" +
                "                           ,(SELECT COUNT(iid) FROM tblSaleInvoice WHERE IsPending = 1 AND IType = 22 AND TUserID={4}) AS [Inv22]\r\n" +
                "                           ,(SELECT COUNT(iid) FROM tblSaleInvoice WHERE IsPending = 1 AND IType = 23 AND TUserID={5}) AS [Inv23]\r\n" +
                "                           ,(SELECT COUNT(OID) FROM tblOrders WHERE IsPending = 1 AND OType = 36 AND TUserID={6}) AS [Inv36]\r\n" +
                "                           ,(SELECT COUNT(OID) FROM tblOrders WHERE IsPending = 1 AND OType = 37 AND TUserID={7}) AS [Inv37]\r\n" +
                "                           ,(SELECT COUNT(EID) FROM tblEntry WHERE IsPending = 1 AND TUserID={8}) AS [Ent1]\r\n" +
                "                           ,(SELECT COUNT(PID) FROM tblTakePayment WHERE Ptype=7 AND IsPending = 1 AND TUserID={9}) AS [Ent7]\r\n" +
                "                           ,(SELECT COUNT(PID) FROM tblTakePayment WHERE Ptype=8 AND IsPending = 1 AND TUserID={10}) AS [Ent8] \r\n" +
                "                      ",
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID,
                clsModule.ServerInterface.GetUID);

                // The single result row from the ten subqueries is read on one connection, which
                // is disposed when the block ends.
                using (SqlConnection con1 = new SqlConnection(ConStr))
                {
                    await con1.OpenAsync();

                    using (SqlCommand cmd1 = new SqlCommand(myQuery, con1))
                    {
                        using (SqlDataReader rdr = await cmd1.ExecuteReaderAsync())
                        {
                            while (await rdr.ReadAsync())
                            {
                                // Ptype 7 payments map to ItemPaysCnt and Ptype 8 to ItemTakesCnt.
                                // tblEntry is counted with no type filter, so any pending entry
                                // for the user counts toward ItemEntriesCnt.
                                RetData = new UserTasksData()
                                {
                                    ItemMovesCnt = clsDbase.ToInt32(rdr["Inv33"]),
                                    ItemBuysCnt = clsDbase.ToInt32(rdr["Inv20"]),
                                    ItemBuysRetCnt = clsDbase.ToInt32(rdr["Inv21"]),
                                    ItemSalesCnt = clsDbase.ToInt32(rdr["Inv22"]),
                                    ItemSalesRetCnt = clsDbase.ToInt32(rdr["Inv23"]),
                                    ItemOrderBuysCnt = clsDbase.ToInt32(rdr["Inv36"]),
                                    ItemOrderSalesCnt = clsDbase.ToInt32(rdr["Inv37"]),
                                    ItemEntriesCnt = clsDbase.ToInt32(rdr["Ent1"]),
                                    ItemPaysCnt = clsDbase.ToInt32(rdr["Ent7"]),
                                    ItemTakesCnt = clsDbase.ToInt32(rdr["Ent8"])
                                };
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }

            // If the connection or query threw, this is still the empty UserTasksData created at
            // the start.
            return await Task.FromResult(RetData);
        }

    }
    //---------------------------------------------------------------------------------------------
}

/*
 * Loads serial-number rows for one material from the SQL Server table tblMatSerial, filtered by a
 * numeric type code, and attaches display text for color, size and location to each row.
 * LoadMatSerialListAsync first loads two lookup lists with the other two methods. It then picks a
 * WHERE clause by tp, opens a connection built from stored preferences and maps each row to
 * clsMatSerial. All three methods build the connection string the same way and catch every
 * exception, returning whatever rows were read so far. Although declared async, every await is on
 * an already completed task, so the queries run synchronously on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

using System.Data;
using System.Data.SqlClient;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Returns serial rows for warehouse wid and material mid. tp picks the filter, edit and
        /// GetOrderId refine some cases, and iGuid is turned into the id IID. A tp with no matching
        /// case leaves the query empty, which ends as an empty list, as described below.
        /// </summary>
        public async Task<List<clsMatSerial>> LoadMatSerialListAsync(bool edit, string iGuid, int mid, int wid, int tp, int GetOrderId)
        {
            // The list is created before any work, so every exit path, including both catch
            // blocks, returns a list rather than null; rows added before a failure stay in it.
            var ListData = new List<clsMatSerial>();
            try
            {
                string selectString = "", serverName = "", serverDataName = "", sqlName = "", sqlPassword="", sqlConnectionString ="", SqlWhere2 = "";
                int IID = 0;

                // Both lookups run first, and each returns an empty list on failure; in that case
                // ColorTxt, SizeTxt and Location below simply stay unset.
                List<LookupItems> listColorSizeData = await LoadColorSizeListData();
                List<LookupItems> listLocationData = await LoadLocationListData();
                
                // Connection settings come from stored preferences with empty defaults; empty
                // values make the later Open fail, and the inner catch absorbs that failure.
                serverName = Xamarin.Essentials.Preferences.Get("visServerName", "");
                serverDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
                sqlName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
                sqlPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");

                int intPropId = 0;
                try
                {
                    intPropId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception)
                {
                }

                // Only the exact string "1" adds Integrated Security. The fragment is held in
                // sqlConnectionString for now and appended at the very end of the string built
                // later.
                string intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0");
                string securityStr = intSecurity == "1" ? ";Integrated Security=True" : "";

                sqlConnectionString = securityStr;

                // IID is derived from tp and iGuid; in most branches a value above zero switches
                // to a query narrowed to that id.
                IID = Get_InvIID_From_Guid(tp, iGuid);
                // Each case builds the full SQL by concatenating the numeric arguments. For
                // example, tp 20 with GetOrderId 5, IID 12, wid 1 and mid 7 gives "Select * From
                // tblMatSerial Where Wid=1 AND IID=12 AND Mid =7 AND OBuyID=5".
                switch (tp)
                {
                    case 20:
                    case 42:
                        // With an order id, rows must carry an OBuyID equal to it. When no IID was
                        // resolved, rows must also have both IID and IID2 at zero.
                        if (GetOrderId > 0) {
                            SqlWhere2 = " AND OBuyID=" + GetOrderId;
                            if (IID > 0)
                            { 
                                selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IID=" + IID + " AND Mid =" + mid + SqlWhere2;
                            }
                            else {
                                selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IID=0 AND IID2=0 AND Mid =" + mid + SqlWhere2;
                            }


                        }
                        else if (IID> 0)
                        {
                            // Without an order, only rows with OBuyID=0 that belong to IID are
                            // returned; with neither an order nor an IID, the rows whose IID is
                            // zero are returned.
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND OBuyID=0 AND IID=" + IID + " AND Mid =" + mid;
                        }
                        else {
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IID=0 AND Mid =" + mid;
                        }
                        break;
                    case 22:
                    case 43:
                        // Cases 22 and 43 only take rows with IId above zero. When IID is known,
                        // Blocked must be 0 and IID2 either 0 or IID, so rows already linked to
                        // this IID are listed alongside unlinked ones. Otherwise Blocked may be 0
                        // or 1, but IID2 must be 0.
                        if (GetOrderId > 0) {
                            SqlWhere2= " AND OSaleID=" + GetOrderId;
                            if (IID > 0)
                            {
                                selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IId>0 AND Blocked=0 AND (IID2 =0 OR IID2 =" + IID + ") AND Mid =" + mid + SqlWhere2;
                            }
                            else {
                                selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IId>0 AND (Blocked=0 OR Blocked=1) AND IID2=0 AND Mid =" + mid + SqlWhere2;
                            }
                        }
                        else if (IID > 0)
                        {
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IId>0 AND Blocked=0 AND (IID2 =0 OR IID2 =" + IID + ") AND Mid =" + mid;
                        }
                        else
                        {
                            // With neither an order nor an IID, rows that already carry an OSaleID
                            // are also excluded.
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IId>0 AND (Blocked=0 OR Blocked=1) AND OSaleID=0 AND IID2=0 AND Mid =" + mid;
                        }
                        break;
                    case 31:
                        // SqlWhere2 is appended to here rather than assigned, so both optional
                        // filters can stack. With wid 0, edit true, IID 9 and mid 4 the result is
                        // "Select * From tblMatSerial Where Blocked=0 AND IID>0 AND IID2 = 0 AND
                        // Mid =4 AND TransID = 9", with no warehouse filter at all.
                        if (wid > 0) SqlWhere2  += " AND Wid = " + wid;
                        if (edit) SqlWhere2 += " AND TransID = " + IID;
                        selectString = "Select * From tblMatSerial Where Blocked=0 AND IID>0 AND IID2 = 0 AND Mid =" + mid + SqlWhere2;
                        break;
                    case 37:
                        // Case 37 takes only on-order, unblocked rows; a known IID is matched
                        // against OSaleID, not against the IID column.
                        if (IID > 0)
                        {
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IID>0 AND OnOrder=1 AND Blocked=0 AND OSaleID =" + IID + " AND Mid =" + mid;
                        }
                        else
                        {
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IID>0 AND OnOrder=1 AND Blocked=0 AND Mid =" + mid;
                        }
                        break;
                    case 36:
                        // Case 36 builds a query only when IID is above zero. Otherwise
                        // selectString stays empty, executing an empty command throws, and the
                        // inner catch swallows that, giving an empty list.
                        if (IID > 0)
                        {
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND OnOrder=1 AND Blocked=0 AND OBuyID =" + IID + " AND Mid =" + mid;
                        }
                        break;
                    case 21:
                        // Case 21 narrows by RetBuyID only when IID is resolved, and always
                        // requires IID above zero and IID2 equal to zero.
                        if (IID > 0) SqlWhere2 = " AND RetBuyID=" + IID;

                        if (edit)
                        {
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IID>0 AND IID2=0 AND Mid =" + mid + SqlWhere2;
                        }
                        else { 
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IID>0 AND IID2=0 AND Mid =" + mid + SqlWhere2; 
                        }
                        break;
                    case 23:
                        // Case 23 narrows by RetSaleID only when IID is resolved, and requires
                        // IID2 above zero instead of zero.
                        if (IID > 0) SqlWhere2 = " AND RetSaleID=" + IID;
                                                
                        if (edit) { 
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IID>0 AND IID2>0 AND Mid =" + mid + SqlWhere2;
                        }
                        else { 
                            selectString = "Select * From tblMatSerial Where Wid=" + wid + " AND IID>0 AND IID2>0 AND Mid =" + mid + SqlWhere2; 
                        }
                        break;

                }

                // Failures in opening the connection, running the query or reading a column are
                // caught here, so the method returns the rows mapped up to that point instead of
                // throwing.
                try
                {
                    // Server name, login and password are passed by ref, so whatever this call
                    // leaves in them is what goes into the connection string.
                    clsDbase.GetConnectionData(ref serverName, ref sqlName, ref sqlPassword);
                    // The timeout comes from GetTimeOut(), and the integrated-security fragment is
                    // appended last. For example, when the preference is "1" the string ends
                    // "...;Connection Timeout=<value>;Integrated Security=True".
                    sqlConnectionString = "Data Source=" + serverName + ";Initial Catalog = " + serverDataName + ";User Id =" + sqlName + ";Password =" + sqlPassword + ";Connection Timeout=" + GetTimeOut() + sqlConnectionString;
                    using (SqlConnection mySqlConnection = new SqlConnection(sqlConnectionString))
                    {
                        mySqlConnection.Open();
                        SqlCommand myCommand = new SqlCommand(selectString, mySqlConnection); SqlDataReader rst = myCommand.ExecuteReader();
                        
                        if (rst != null)
                        {
                            while (rst.Read())
                            { 
                                    // Every named column must exist in the result of Select *, or
                                    // the indexer throws and mapping stops at that row. Text
                                    // fields that are DBNull become empty strings, and date fields
                                    // that are not dates fall back to today's date. Both date
                                    // fields are formatted as a short date in the current culture,
                                    // and InvoiceType and InvoiceType2 are always left blank.
                                    var matSerial = new clsMatSerial
                                    {
                                        IID = clsDbase.ToInt32(rst["IID"]),
                                        Itype = clsDbase.ToInt32(rst["Itype"]),
                                        Tp = clsDbase.ToInt32(rst["Tp"]),
                                        Serial = rst["Serial"].ToString(),
                                        Sdate1 = (!clsDbase.IsDate(rst["sDate1"])) ? (DateTime.Now.ToShortDateString()) : (Convert.ToDateTime(rst["sDate1"]).ToShortDateString()),
                                        Sdate2 = (!clsDbase.IsDate(rst["sDate2"])) ? (DateTime.Now.ToShortDateString()) : (Convert.ToDateTime(rst["sDate2"]).ToShortDateString()),
                                        ColorID = clsDbase.ToInt32(rst["ColorID"]),
                                        SizeID = clsDbase.ToInt32(rst["SizeID"]),
                                        WID = clsDbase.ToInt32(rst["WID"]),
                                        MID = clsDbase.ToInt32(rst["MID"]),
                                        MSID = clsDbase.ToInt32(rst["MSID"]),
                                        INum = rst["iNum"] is System.DBNull ? "" : rst["iNum"].ToString(),
                                        PropID = clsDbase.ToInt32(rst["PropID"]),
                                        IID2 = clsDbase.ToInt32(rst["IID2"]),
                                        IType2 = clsDbase.ToInt32(rst["Itype2"]),
                                        INum2 = rst["iNum2"] is System.DBNull ? "" : rst["iNum2"].ToString(),
                                        PropID2 = clsDbase.ToInt32(rst["PropID2"]),
                                        Quant = clsDbase.ToDouble(rst["Quant"]),
                                        QIn = clsDbase.ToDouble(rst["QIn"]),
                                        QOut = clsDbase.ToDouble(rst["QOut"]),
                                        WDays = clsDbase.ToInt32(rst["WDays"]),
                                        Note = rst["Note"] is System.DBNull ? "" : rst["Note"].ToString(),
                                        WDays2 = clsDbase.ToInt32(rst["WDays2"]),
                                        rLine = clsDbase.ToInt32(rst["rLine"]),
                                        Ord = clsDbase.ToInt32(rst["Ord"]),
                                        GetXCenter = clsDbase.ToString(rst["XCenter"]),
                                        InvoiceType = "",
                                        InvoiceType2 = "",
                                        GetLocation = clsDbase.ToInt32(rst["iLocationID"]),
                                        LnGuid = clsDbase.ToString(rst["LnGuid"]),
                                        OnOrder = clsDbase.ToInt32(rst["OnOrder"]),
                                        Blocked = clsDbase.ToInt32(rst["Blocked"]),
                                        OBuyID = clsDbase.ToInt32(rst["OBuyID"]),
                                        TransID = clsDbase.ToInt32(rst["TransID"]),
                                        OSaleID = clsDbase.ToInt32(rst["OSaleID"]),
                                        RetBuyID = clsDbase.ToInt32(rst["RetBuyID"]),
                                        RetSaleID = clsDbase.ToInt32(rst["RetSaleID"]),
                                        Price = clsDbase.ToDouble(rst["Price"]),
                                        Rate = clsDbase.ToDouble(rst["Rate"]),
                                        Expense = clsDbase.ToDouble(rst["Expense"]),
                                        SaleVal = clsDbase.ToDouble(rst["SaleVal"]),
                                    };

                                    // Colors and sizes share one lookup list. Matching uses Id
                                    // alone and not Aid, so the first item with that Id supplies
                                    // the text, and clsModule.Sty_Ar picks Text over TextEn.
                                    if (matSerial.ColorID > 0 && listColorSizeData != null && listColorSizeData.Count > 0)
                                    {
                                        LookupItems colorItem = listColorSizeData.Where(c => c.Id == matSerial.ColorID).FirstOrDefault();
                                        if (colorItem != null)
                                        {
                                            matSerial.ColorTxt = clsModule.Sty_Ar ? colorItem.Text : colorItem.TextEn;
                                        }
                                    }

                                    if (matSerial.SizeID > 0 && listColorSizeData != null && listColorSizeData.Count > 0)
                                    {
                                        LookupItems sizeItem = listColorSizeData.Where(c => c.Id == matSerial.SizeID).FirstOrDefault();
                                        if (sizeItem != null)
                                        {
                                            matSerial.SizeTxt = clsModule.Sty_Ar ? sizeItem.Text : sizeItem.TextEn;
                                        }
                                    }

                                    // Location text is resolved from iLocationID the same way, and
                                    // only for ids above zero.
                                    if (matSerial.GetLocation > 0 && listLocationData != null && listLocationData.Count > 0)
                                    {
                                        LookupItems locationItem = listLocationData.Where(c => c.Id == matSerial.GetLocation).FirstOrDefault();
                                        if (locationItem != null)
                                        {
                                            matSerial.Location = clsModule.Sty_Ar ? locationItem.Text : locationItem.TextEn;
                                        }
                                    }

                                    ListData.Add(matSerial);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }




                // The await is on a completed task, so this returns at once. Nulling the local in
                // finally runs after the return value has been taken, so the caller still receives
                // the list.
                return await Task.FromResult(ListData);
            }
            catch (Exception)
            {
                // Any exception outside the inner try ends here and returns whatever the list
                // holds, normally nothing.
                return await Task.FromResult(ListData);
            }
            finally
            {
                if (ListData != null)
                {
                    ListData = null;
                }
            }
        }
        /// <summary>
        /// Reads every row of tblMatColorSize into lookup items, mapping ZID to Id, ANa to Text,
        /// ENa to TextEn and Tp to Aid, so colors and sizes arrive in one list. It uses the same
        /// preference-built connection and error handling as the serial loader, returning an empty
        /// or partial list on failure.
        /// </summary>
        public async Task<List<LookupItems>> LoadColorSizeListData()
        {
            var ListData = new List<LookupItems>();
            try
            {
                string selectString = "", serverName = "", serverDataName = "", sqlName = "", sqlPassword = "", sqlConnectionString = "";


                // There is no WHERE clause, so the whole table is loaded on each call, and
                // LoadMatSerialListAsync makes one such call per invocation.
                selectString = "SELECT ZID, ANa, ENa, Tp FROM tblMatColorSize ";
                serverName = Xamarin.Essentials.Preferences.Get("visServerName", "");
                serverDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
                sqlName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
                sqlPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");

                int intPropId = 0;
                try
                {
                    intPropId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception)
                {
                }

                string intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0");
                string securityStr = intSecurity == "1" ? ";Integrated Security=True" : "";

                sqlConnectionString = securityStr;
                try
                {
                    clsDbase.GetConnectionData(ref serverName, ref sqlName, ref sqlPassword);
                    sqlConnectionString = "Data Source=" + serverName + ";Initial Catalog = " + serverDataName + ";User Id =" + sqlName + ";Password =" + sqlPassword + ";Connection Timeout=" + GetTimeOut() + sqlConnectionString;
                    using (SqlConnection mySqlConnection = new SqlConnection(sqlConnectionString))
                    {
                        mySqlConnection.Open();
                        SqlCommand myCommand = new SqlCommand(selectString, mySqlConnection); SqlDataReader rst = myCommand.ExecuteReader();

                        if (rst != null)
                        {
                            while (rst.Read())
                            { 
                                ListData.Add(new LookupItems
                                    {
                                        Id = clsDbase.ToInt32(rst["ZID"]),
                                        Text = clsDbase.ToString(rst["ANa"]),
                                        TextEn = clsDbase.ToString(rst["ENa"]),
                                        Aid = clsDbase.ToInt32(rst["Tp"]),

                                });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }




                // Returns the collected rows; when the connection or query fails, the inner catch
                // leaves the list empty.
                return await Task.FromResult(ListData);
            }
            catch (Exception)
            {
                return await Task.FromResult(ListData);
            }
            finally
            {
                if (ListData != null)
                {
                    ListData = null;
                }
            }
        }

        /// <summary>
        /// Reads every row of tblLocation into lookup items with ID as Id, ANa as Text and ENa as
        /// TextEn, while Aid keeps its default. Connection building and error handling mirror the
        /// other two methods.
        /// </summary>
        public async Task<List<LookupItems>> LoadLocationListData()
        {
            var ListData = new List<LookupItems>();
            try
            {
                string selectString = "", serverName = "", serverDataName = "", sqlName = "", sqlPassword = "", sqlConnectionString = "";


                selectString = "SELECT ID, ANa, ENa FROM tblLocation ";
                serverName = Xamarin.Essentials.Preferences.Get("visServerName", "");
                serverDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
                sqlName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
                sqlPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");

                int intPropId = 0;
                try
                {
                    intPropId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception)
                {
                }

                string intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0");
                string securityStr = intSecurity == "1" ? ";Integrated Security=True" : "";

                sqlConnectionString = securityStr;
                try
                {
                    clsDbase.GetConnectionData(ref serverName, ref sqlName, ref sqlPassword);
                    sqlConnectionString = "Data Source=" + serverName + ";Initial Catalog = " + serverDataName + ";User Id =" + sqlName + ";Password =" + sqlPassword + ";Connection Timeout=" + GetTimeOut() + sqlConnectionString;
                    using (SqlConnection mySqlConnection = new SqlConnection(sqlConnectionString))
                    {
                        mySqlConnection.Open();
                        SqlCommand myCommand = new SqlCommand(selectString, mySqlConnection); SqlDataReader rst = myCommand.ExecuteReader();

                        if (rst != null)
                        {
                            while (rst.Read())
                            {
                                // The serial loader matches these Ids against each row's
                                // iLocationID.
                                ListData.Add(new LookupItems
                                {
                                    Id = clsDbase.ToInt32(rst["ID"]),
                                    Text = clsDbase.ToString(rst["ANa"]),
                                    TextEn = clsDbase.ToString(rst["ENa"]),

                                });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }




                // As in the other methods, a failure yields an empty or partial list rather than
                // an exception, and the reset in the finally block does not affect the returned
                // list.
                return await Task.FromResult(ListData);
            }
            catch (Exception)
            {
                return await Task.FromResult(ListData);
            }
            finally
            {
                if (ListData != null)
                {
                    ListData = null;
                }
            }
        }
    }
}

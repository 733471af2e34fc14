/*
 * These methods read SQL Server connection settings from Xamarin.Essentials Preferences and build
 * a connection string from them. Each call passes the settings through clsDbase.GetConnectionData,
 * connects with clsDbase.Db_Connect, and does its work only when the shared clsModule.DB_SQLConn
 * reports Open. UpdateItemAsync posts "TT" stock transfers by crediting one property and then
 * debiting another. GetMaxNumVoucher works out the next payment number for a property and type,
 * and also leaves it in clsModule.GetInvoiceNumber. LoadOrderPropertyList reads the tblPropOrders
 * rows of one type into VisPropertyInfo objects. The inner catch blocks turn failures into a
 * fallback result (0, FNum or the list built so far) instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Security.Cryptography;

using Acr.UserDialogs;
using lanreTor.ServicesDB;
using System.Net.Http;
using System.IO.Compression;
using System.Data.Common;
using ZXing;

using System.Data.SqlClient;


namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Posts a stock transfer between properties and returns the item's PropId, or 0 when the
        /// posting failed.
        /// </summary>
        public async Task<int> UpdateItemAsync(clsMatTransferInfo Item)
        {
            try
            {
                string strServerName = "", strServerDataName = "";
                string strSqlName = "", strSqlPassword = "";
                string strLocalConnection = "";

                strServerName = Preferences.Get("visServerName", "");
                strServerDataName = Preferences.Get("visServerDataName", "");
                strSqlName = Preferences.Get("visSqlName", "");
                strSqlPassword = Preferences.Get("visSqlPassword", "");
                // Only the stored value "1" appends Integrated Security; any other value, or a
                // missing key, leaves it out.
                string visIntegratedSecurity = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

                try
                {
                    // The server name, user and password are passed by ref, so GetConnectionData
                    // can replace them before the string is built; the catalog name is not passed
                    // and is used as stored.
                    clsDbase.GetConnectionData(ref strServerName, ref strSqlName, ref strSqlPassword);
                    strLocalConnection = "Data Source=" + strServerName +
                                              ";Initial Catalog = " + strServerDataName +
                                              ";User Id =" + strSqlName +
                                              ";Password =" + strSqlPassword +
                                              ";Connection Timeout=" + GetTimeOut() + visIntegratedSecurity;

                    // Db_Connect's outcome is read afterwards from clsModule.DB_SQLConn, not from
                    // a return value.
                    clsDbase.Db_Connect(strLocalConnection);

                    if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                    {
                        // Only TypeCode "TT" writes anything; other codes fall through to the
                        // PropID return without posting.
                        if (Item.TypeCode == "TT")              // Stock Transfer
                        {
                            // The credit runs before the debit, so an exception from either call
                            // goes to the inner catch and yields 0, even when the credit has
                            // already run.
                            CreditProperty(strLocalConnection, Item);
                            DebitProperty(strLocalConnection, Item);
                        }
                    }

                    // PropID is returned whenever no exception occurs, including when the
                    // connection did not open or the type was not "TT".
                    return Item.GetPropID;
                }

                catch (Exception)
                {
                    return 0;

                }
            }

            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the next payment number for property GetPropId and payment type GetTp from
        /// tblTakePayment. Book is not read. When no number exists yet, the result is FNum, or "1"
        /// if FNum is empty.
        /// </summary>
        public async Task<string> GetMaxNumVoucher(string Book, int GetTp, int GetPropId, string FNum)
        {
            try
            {
                string strLocalConnection = "";
                string strServerName = "", strSQLDataName = "";
                string strSqlName = "", strSqlPassword = "";

                string strMatInvNum = "";


                strServerName = Preferences.Get("visServerName", "");
                strSQLDataName = Preferences.Get("visServerDataName", "");
                strSqlName = Preferences.Get("visSqlName", "");
                strSqlPassword = Preferences.Get("visSqlPassword", "");
                string visIntegratedSecurity = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

                try
                {

                    clsDbase.GetConnectionData(ref strServerName, ref strSqlName, ref strSqlPassword);
                    strLocalConnection = "Data Source=" + strServerName +
                                                  ";Initial Catalog = " + strSQLDataName +
                                                  ";User Id =" + strSqlName +
                                                  ";Password =" + strSqlPassword +
                                                  ";Connection Timeout=" + GetTimeOut() + visIntegratedSecurity;

                    clsDbase.Db_Connect(strLocalConnection);


                    if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                    {
                        string Qry;
                        int GetLen;

                        //Get the last Invoice number
                        Qry = "Select Max(Convert(int, [Pnum])) As MaxNum From tblTakePayment " +
                              "Where PropID= " + GetPropId + " And PType=" + GetTp + ";";
                        // SQL MAX with no matching rows still returns one row holding NULL, so
                        // Rows[0] exists and DBNull means the property has no payments of this
                        // type yet.
                        DataTable DTab = clsDbase.GetData(strLocalConnection, Qry);



                        if (!(DTab == null))
                        {
                            // A NULL maximum goes to the FNum or "1" fallback below.
                            if (!(DTab.Rows[0]["MaxNum"] is System.DBNull))
                            {
                                if (clsDbase.IsNumeric(DTab.Rows[0]["MaxNum"]) == true)
                                {
                                    // A numeric maximum is incremented through double, for example
                                    // 41 becomes "42".
                                    strMatInvNum = Convert.ToString(Convert.ToDouble(DTab.Rows[0]["MaxNum"]) + 1);
                                }
                                else
                                {
                                    // A non-numeric value is handled by looking at its trailing
                                    // characters, starting with the last one.
                                    GetLen = 1;
                                    String TMpData = clsDbase.Right(DTab.Rows[0]["MaxNum"].ToString(), GetLen);

                                    if (clsDbase.IsNumeric(TMpData) == true)
                                    {
                                        // A last digit below 9 is replaced in place, for example
                                        // "AB7" keeps "AB" and becomes "AB8".
                                        if (clsDbase.ToInt32(TMpData) < 9)
                                        {
                                            TMpData = (clsDbase.ToInt32(TMpData) + 1).ToString();
                                            strMatInvNum = clsDbase.Left(DTab.Rows[0]["MaxNum"].ToString(), clsDbase.ToInt32(DTab.Rows[0]["MaxNum"].ToString().Length) - 1) + TMpData;
                                           
                                        }
                                        else
                                        {
                                            // A trailing 9 would carry, so the numeric suffix is
                                            // widened one character at a time until a non-digit
                                            // appears. For "AB19": GetLen 2 gives "19", which is
                                            // numeric; GetLen 3 gives "B19", which is not, so
                                            // GetLen goes back to 2.
                                            while (clsDbase.IsNumeric(TMpData) == true && GetLen <= clsDbase.ToInt32(DTab.Rows[0]["MaxNum"].ToString().Length))
                                            {
                                                GetLen++;
                                                TMpData = clsDbase.Right(DTab.Rows[0]["MaxNum"].ToString(), GetLen);
                                                if (clsDbase.IsNumeric(TMpData) == false)
                                                {
                                                    GetLen--;
                                                    TMpData = clsDbase.Right(DTab.Rows[0]["MaxNum"].ToString(), GetLen);
                                                    break;
                                                }
                                            }

                                            if (GetLen > 0)
                                            {

                                                TMpData = (clsDbase.ToInt32(TMpData) + 1).ToString();
                                                // Keeps the first GetLen characters of the value and
                                                // appends the incremented suffix, so "AB19" with
                                                // GetLen 2 gives "AB" plus "20", which is "AB20".
                                                strMatInvNum = clsDbase.Left(DTab.Rows[0]["MaxNum"].ToString(), GetLen) + TMpData;
                                            }
                                            else
                                            {
                                                // Appends "1" to the whole value instead of
                                                // incrementing a suffix.
                                                strMatInvNum = DTab.Rows[0]["MaxNum"].ToString() + "1";
                                               
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A value that does not end in a digit gets "1" appended,
                                        // for example "ABC" becomes "ABC1".
                                        strMatInvNum = DTab.Rows[0]["MaxNum"].ToString() + "1";
                                    }
                                }
                            }
                            else
                            {
                                // Same fallback as the null-table case: the caller's FNum, or "1"
                                // when it is empty.
                                strMatInvNum = FNum == "" ? "1" : FNum;
                            }
                        }
                        else
                        {
                            strMatInvNum = FNum == "" ? "1" : FNum;
                          
                        }
                    }

                    // When the connection did not open, strMatInvNum is still empty, so an empty
                    // string is both stored and returned.
                    clsModule.GetInvoiceNumber = strMatInvNum;
                    return strMatInvNum;
                }
                catch (Exception ex)
                {
                    // On any exception FNum is stored and returned unchanged, even when it is
                    // empty, unlike the "1" fallback used above.
                    clsModule.GetInvoiceNumber = FNum;
                    return FNum;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns one VisPropertyInfo for each tblPropOrders row whose Tp equals tp. The list is
        /// empty when the connection does not open or the query returns no table.
        /// </summary>
        public async Task<List<VisPropertyInfo>> LoadOrderPropertyList(int tp)
        {
            try
            {
                string strLocalConnection = "";
                string strServerName = "", strSQLDataName = "";
                string strSqlName = "", strSqlPassword = "";

                List<VisPropertyInfo> Items = new List<VisPropertyInfo>();

                strServerName = Preferences.Get("visServerName", "");
                strSQLDataName = Preferences.Get("visServerDataName", "");
                strSqlName = Preferences.Get("visSqlName", "");
                strSqlPassword = Preferences.Get("visSqlPassword", "");
                string visIntegratedSecurity = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

                try
                {

                    clsDbase.GetConnectionData(ref strServerName, ref strSqlName, ref strSqlPassword);
                    strLocalConnection = "Data Source=" + strServerName +
                                                  ";Initial Catalog = " + strSQLDataName +
                                                  ";User Id =" + strSqlName +
                                                  ";Password =" + strSqlPassword +
                                                  ";Connection Timeout=" + GetTimeOut() + visIntegratedSecurity;

                    clsDbase.Db_Connect(strLocalConnection);


                    if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                    {
                        string Qry;

                        // tp is an int, so it is concatenated into the query as a plain number.
                        Qry = "Select prid, zprid, Ana, Ena, Tp, Opt1, Opt2, Opt3 from tblPropOrders Where tp =" + tp;
                        DataTable DTab = clsDbase.GetData(strLocalConnection, Qry);

                        if (DTab != null)
                        {
                            foreach (DataRow dr in DTab.Rows)
                            {
                                // Every column is passed through clsDbase.ToInt32 or ToString, so
                                // each field is assigned from its row value as those helpers
                                // convert it.
                                VisPropertyInfo MobPrpIfo = new VisPropertyInfo();
                                MobPrpIfo.GetId = clsDbase.ToInt32(dr["prid"]);
                                MobPrpIfo.GetZprid = clsDbase.ToInt32(dr["zprid"]);
                                // The key "ANa" differs in case from the selected "Ana"; the
                                // DataRow lookup falls back to a case-insensitive column match.
                                MobPrpIfo.GetAna = clsDbase.ToString(dr["ANa"]);
                                MobPrpIfo.GetEna = clsDbase.ToString(dr["Ena"]);
                                MobPrpIfo.GetTp = clsDbase.ToInt32(dr["Tp"]);
                                MobPrpIfo.Opt1 = clsDbase.ToInt32(dr["Opt1"]);
                                MobPrpIfo.Opt2 = clsDbase.ToInt32(dr["Opt2"]);
                                MobPrpIfo.Opt3 = clsDbase.ToInt32(dr["Opt3"]);
                                Items.Add(MobPrpIfo);
                            }
                        }
                    }
                    return Items;
                }
                catch (Exception ex)
                {
                    // Rows added before the exception are kept, so the caller may receive a
                    // partial list rather than an error.
                    return Items;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}

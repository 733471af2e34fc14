/*
 * Loads the whole tblMatSerial table from a SQL Server database into a list of clsMatSerial
 * objects. Connection settings are read from Xamarin.Essentials Preferences, passed through
 * clsDbase.GetConnectionData and joined into a connection string, after which a single SELECT is
 * run and each row is mapped field by field with clsDbase converters. Null text columns and
 * non-date values get fixed defaults, and errors are shown in an alert on the app's main page
 * instead of being thrown to the caller.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using lanreTor.Models;
using Xamarin.Essentials;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Reads every row of tblMatSerial into objects. Never throws: any failure is shown to the
        /// user and returns the rows mapped so far.
        /// </summary>
        public async Task<List<clsMatSerial>> LoadMatSerialListAsync()
        {
            // Declared before the try so the catch block can still return whatever rows were added
            // before a failure.
            List<clsMatSerial> classes = new List<clsMatSerial>();
            string strSQL = "";
            // Each setting falls back to an empty string when the preference was never saved, so
            // an unconfigured device builds a connection string with empty values.
            string str_server = Preferences.Get("visServerName", "");
            string str_server_data = Preferences.Get("visServerDataName", "");
            string str_sql_user_name = Preferences.Get("visSqlName", "");
            string str_sql_user_pwd = Preferences.Get("visSqlPassword", "");
            int GetUBranchPropId = 0;
            try
            {
                GetUBranchPropId =clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception ex)
            {

            }
            // Only the stored value "1" adds the Windows authentication clause; any other value,
            // including the default "0", adds nothing and leaves the user and password login in
            // place.
            string sIS = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            try
            {
                // Runs before the string is built because it may replace the server, user and
                // password through ref; the catalog name is not passed and stays as read from
                // preferences.
                clsDbase.GetConnectionData(ref str_server, ref str_sql_user_name, ref str_sql_user_pwd);
                // The timeout value comes from GetTimeOut elsewhere in this class, and the
                // optional security clause is appended last.
                string cs1 = "Data Source=" + str_server + ";Initial Catalog = " + str_server_data + ";User Id =" + str_sql_user_name + ";Password =" + str_sql_user_pwd + ";Connection Timeout=" + GetTimeOut() + sIS;
                // There is no WHERE clause, so every call reads the entire table.
                strSQL = "SELECT IID, IType, Tp, Serial, SDate1, SDate2, ColorID, SizeID, WID, MID, MSID, INum, PropID, IID2, IType2, INum2, PropID2, Quant, QIn,QOut, " +
"WDays, Note, Tag, WDays2, Ord, rLine, XCenter,iLocationID, LnGuid, OnOrder, Blocked, OBuyID, OSaleID, TransID, RetBuyID, RetSaleID, Price, Rate, Expense, SaleVal " +
"FROM tblMatSerial ";

                // Disposing the connection at the end of this block closes it even when mapping a
                // row throws.
                using (SqlConnection cs = new SqlConnection(cs1))
                {
                    cs.Open();
                    // The command and reader run synchronously, so the caller is blocked until
                    // every row has been read, despite the Task return type.
                    SqlCommand cmd_D = new SqlCommand(strSQL, cs);
                    SqlDataReader dr = cmd_D.ExecuteReader();
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            clsMatSerial classdetail = new clsMatSerial();
                            classdetail.IID = clsDbase.ToInt32(dr["IID"]);
                            // Reader lookups by name fall back to a case-insensitive match, so
                            // "Itype" and "sDate1" find the IType and SDate1 columns named in the
                            // SELECT.
                            classdetail.Itype = clsDbase.ToInt32(dr["Itype"]);
                            classdetail.Tp = clsDbase.ToInt32(dr["Tp"]);
                            classdetail.Serial = dr["Serial"].ToString();
                            // A NULL or non-date value becomes today's date rather than an empty
                            // string, and both branches format the value as a short date in the
                            // device's current culture.
                            classdetail.Sdate1 = clsDbase.IsDate(dr["sDate1"]) == false ?
                            DateTime.Now.ToShortDateString() : Convert.ToDateTime(dr["sDate1"]).ToShortDateString();
                            classdetail.Sdate2 = clsDbase.IsDate(dr["sDate2"]) == false ?
                            DateTime.Now.ToShortDateString() : Convert.ToDateTime(dr["sDate2"]).ToShortDateString();
                            classdetail.ColorID = clsDbase.ToInt32(dr["ColorID"]);
                            classdetail.SizeID = clsDbase.ToInt32(dr["SizeID"]);
                            classdetail.WID = clsDbase.ToInt32(dr["WID"]);
                            classdetail.MID = clsDbase.ToInt32(dr["MID"]);
                            classdetail.MSID = clsDbase.ToInt32(dr["MSID"]);
                            // DBNull maps to "", so INum, INum2 and Note are never null for
                            // callers.
                            classdetail.INum = dr["iNum"] is DBNull ? "" : dr["iNum"].ToString();
                            classdetail.PropID = clsDbase.ToInt32(dr["PropID"]);
                            classdetail.IID2 = clsDbase.ToInt32(dr["IID2"]);
                            classdetail.IType2 = clsDbase.ToInt32(dr["Itype2"]);
                            classdetail.INum2 = dr["iNum2"] is DBNull ? "" : dr["iNum2"].ToString();
                            classdetail.PropID2 = clsDbase.ToInt32(dr["PropID2"]);
                            // Quant, QIn and QOut are all read with their fractions kept.
                            classdetail.Quant = clsDbase.ToDouble(dr["Quant"]);
                            classdetail.QIn = clsDbase.ToDouble(dr["QIn"]);
                            classdetail.QOut = clsDbase.ToDouble(dr["QOut"]);
                            classdetail.WDays = clsDbase.ToInt32(dr["WDays"]);
                            classdetail.Note = dr["Note"] is DBNull ? "" : dr["Note"].ToString();
                            classdetail.WDays2 = clsDbase.ToInt32(dr["WDays2"]);
                            classdetail.rLine = clsDbase.ToInt32(dr["rLine"]);
                            classdetail.Ord = clsDbase.ToInt32(dr["Ord"]);
                            classdetail.GetXCenter = clsDbase.ToString(dr["XCenter"]);
                            // The invoice type names are not part of the query, so they start
                            // blank.
                            classdetail.InvoiceType = "";
                            classdetail.InvoiceType2 = "";
                            // iLocationID is stored in GetLocation and XCenter in GetXCenter,
                            // property names that differ from their columns.
                            classdetail.GetLocation = clsDbase.ToInt32(dr["iLocationID"]);
                            classdetail.LnGuid = clsDbase.ToString(dr["LnGuid"]);
                            classdetail.OnOrder = clsDbase.ToInt32(dr["OnOrder"]);
                            classdetail.Blocked = clsDbase.ToInt32(dr["Blocked"]);
                            classdetail.OBuyID = clsDbase.ToInt32(dr["OBuyID"]);
                            classdetail.TransID = clsDbase.ToInt32(dr["TransID"]);
                            classdetail.OSaleID = clsDbase.ToInt32(dr["OSaleID"]);
                            classdetail.RetBuyID = clsDbase.ToInt32(dr["RetBuyID"]);
                            classdetail.RetSaleID = clsDbase.ToInt32(dr["RetSaleID"]);
                            classdetail.Price = clsDbase.ToDouble(dr["Price"]);
                            classdetail.Rate = clsDbase.ToDouble(dr["Rate"]);
                            classdetail.Expense = clsDbase.ToDouble(dr["Expense"]);
                            classdetail.SaleVal = clsDbase.ToDouble(dr["SaleVal"]);


                            classes.Add(classdetail);
                        }
                    }
                }
                // The list is already complete at this point; Task.FromResult only wraps it so it
                // can be awaited and returned.
                return await Task.FromResult(classes);
            }
            catch (Exception ex)
            {
                // Returns the list as filled at the point of failure, e.g. 40 objects if row 41
                // failed to map, after the error is shown.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass"), "Ok");
                return await Task.FromResult(classes);
            }
        }
    }
}

/*
 * Builds two SQL Server reports: a per-row list of serial-numbered material movements, and a grid
 * of cells built from the JSON stored in each movement's XCenter column. Both methods read
 * connection settings from Xamarin.Essentials preferences and load the color/size, location and
 * stock lookup lists. They then assemble a WHERE clause from whichever filters are set and stream
 * rows with a SqlDataReader. Lookup ids are turned into Arabic or English text depending on
 * clsModule.Sty_Ar. Exceptions inside the query and row loops are caught, and the list gathered so
 * far is returned.
 */
using System;
using SQLite;
using System.Collections.Generic;
using lanreTor.Models;
using lanreTor.Views;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using System.Text.Json;
using Newtonsoft.Json;
using System.Net.Http;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
       

        #region Lists 

        /// <summary>
        /// Returns one visMatMovesSerialReport2 per matching tblMatMovesSerial row. Each filter
        /// narrows the query only when set: wid and mid when above zero, serial when non-empty, the
        /// dates when both parse, and tps when not an empty string. Prices may be masked by
        /// permission bits, and each row's quantity is split into an in or out column.
        /// </summary>
        public async Task<List<lanreTor.Models.visMatMovesSerialReport2>> LoadSerialReportData(int wid, int mid, string serial, string fDate, string tDate, string tps)
        {
            var rtnData = new List<lanreTor.Models.visMatMovesSerialReport2>();

            string conn, qry, wh, srvName, dbName, uName, pwd, intSecurity, _conn;
            wh = "";
            qry = "";

            // Server, database, user and password come from stored preferences with empty
            // defaults. GetConnectionData below receives three of them by ref, so it can change
            // them before the connection string is built.
            srvName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            dbName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            uName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            pwd = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");

            try
            {
                int tb = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception)
            {

            }

            // A stored "1" appends Integrated Security=True to the connection string; any other
            // value appends nothing.
            intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0");
            _conn = intSecurity == "1" ? ";Integrated Security=True" : "";

            // The color/size, location and stock lists are loaded before the query so each row's
            // ids can be resolved in memory. These awaits sit outside the try below, so a failure
            // here reaches the caller.
            var ColorData = await LoadColorSizeListData();
            var _ColorList = ColorData;

            var _LocationData = await LoadLocationListData();
            var _LocationList = _LocationData;

            var _vStocks = await LoadStocksList(clsModule.GetBranchId);
            var _vStocksList = _vStocks;


            int tHasError = 0;
            try
            {
                // In main mode prices are always shown; otherwise each price depends on the user's
                // permission bits tested further down.
                bool pcOp = clsModule.GetIsMain == 1 ? true : false;

                clsDbase.GetConnectionData(ref srvName, ref uName, ref pwd);

                // The timeout comes from GetTimeOut, and the integrated-security suffix is
                // appended last.
                conn = "Data Source=" + srvName + ";Initial Catalog = " + dbName + ";User Id =" + uName + ";Password =" + pwd + ";Connection Timeout=" + GetTimeOut().ToString() + _conn;



                // wid matches a row whose WID or WID2 equals it.
                if (wid > 0) { wh = " (tblMatMovesSerial.WID = " + wid + " OR tblMatMovesSerial.WID2 =" + wid + ")"; }


                int dtPat = clsDbase.GetDatetimePattern();


                // Each filter below is joined to the earlier ones with AND, or starts the clause
                // when nothing came before. The range covers whole days, from 00:00:00 on fDate to
                // 23:59:59 on tDate.
                if (clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                {
                    if (wh == "") { wh = "(Date >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + dtPat + ")) AND(Date <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + dtPat + "))"; }
                    else { wh = wh + " AND(Date >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + dtPat + ")) AND(Date <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + dtPat + "))"; }
                }

                if (mid > 0)
                {
                    if (wh == "") { wh = "(Mid=" + mid + ")"; }
                    else { wh = wh + " AND(Mid=" + mid + ")"; }
                }

                // The serial goes in as the @serial parameter rather than in the text. The
                // parameter is added later under the same non-empty test, so clause and parameter
                // stay in step.
                if (!string.IsNullOrEmpty(serial))
                {
                    if (wh == "") { wh = " (Serial=@serial)"; }
                    else { wh = wh + " AND(Serial=@serial)"; }
                }

                if (tps != "")
                {
                    // tps is a comma list of type numbers, and only entries that parse as integers
                    // are kept. For example "20, 21,x" trims to "20", "21" and "x", drops "x" and
                    // becomes "20,21", giving iType IN(20,21).
                    string safeTps = string.Join(",", (tps ?? "").Split(',').Select(s => s.Trim()).Where(s => int.TryParse(s, out _)));
                    if (wh == "") { wh = " iType IN(" + safeTps + ")"; }
                    else { wh = wh + " AND iType IN(" + safeTps + ") "; }
                }



                // The IsDelete test is always added, so wh is never empty here and the WHERE
                // keyword below is always prefixed. With wid 3, mid 7 and no other filters, the
                // clause reads WHERE (tblMatMovesSerial.WID = 3 OR tblMatMovesSerial.WID2 =3)
                // AND(Mid=7) AND(IsDelete =0).
                if (wh == "") { wh = " (IsDelete =0) "; }
                else { wh = wh + " AND(IsDelete =0) "; }

                if (!string.IsNullOrEmpty(wh)) { wh = " WHERE " + wh + ""; }

                // Ordering by serial, then date, keeps each serial's movements together and in
                // time order.
                qry = "SELECT * FROM tblMatMovesSerial " + wh + " Order by Serial, Date, Id";

                using (SqlConnection conn0 = new SqlConnection(conn))
                {
                    conn0.Open();

                    SqlCommand cmd = new SqlCommand(qry, conn0);
                    if (!string.IsNullOrEmpty(serial)) { cmd.Parameters.AddWithValue("@serial", serial); }
                    // Each row read becomes one report entry; nothing is aggregated across rows.
                    SqlDataReader rsData = cmd.ExecuteReader();

                    while (rsData.Read())
                    {
                        var xData = new lanreTor.Models.visMatMovesSerialReport2();
                        // A Date that does not parse becomes an empty string; otherwise it is
                        // shown in the device's short date format.
                        xData.Date = clsDbase.IsDate(rsData["Date"]) == false ? "" : Convert.ToDateTime(rsData["Date"]).ToShortDateString();
                        xData.Serial = clsDbase.ToString(rsData["Serial"]);
                        xData.iNum = clsDbase.ToString(rsData["INum"]);


                        // The item name comes from clsCommon.ItemList: NameOther when Sty_Ar is
                        // set, NameEnglish otherwise. With no match, MidTxt stays unset.
                        var selItem = clsCommon.ItemList.Where(i => i.Id == clsDbase.ToInt32(rsData["MID"])).FirstOrDefault();
                        xData.Mid = clsDbase.ToInt32(rsData["MID"]);
                        xData.Wid = clsDbase.ToInt32(rsData["Wid"]);
                        xData.Wid2 = clsDbase.ToInt32(rsData["Wid2"]);
                        xData.iType = clsDbase.ToInt32(rsData["IType"]);
                        if (selItem != null) { xData.MidTxt = clsModule.Sty_Ar == true ? selItem.NameOther : selItem.NameEnglish; }
                        xData.iTypeTxt = clsDbase.ACCgetType(clsDbase.ToInt32(rsData["IType"]), clsModule.Sty_Ar);


                        // With a non-empty stock list, the warehouse id is replaced by its ANa or
                        // ENa name, and the text is left unset when the id is not found. With an
                        // empty list the raw id is shown instead. WID2 follows the same rule
                        // below.
                        if (_vStocksList.Count > 0)
                        {
                            var selWidItem0 = _vStocksList.Where(w => w.Wid == clsDbase.ToInt32(rsData["WID"])).FirstOrDefault();
                            if (selWidItem0 != null) { xData.WidTxt = clsModule.Sty_Ar == true ? selWidItem0.ANa : selWidItem0.ENa; }
                        }
                        else
                        {
                            xData.WidTxt = clsDbase.ToString(rsData["WID"]);
                        }

                        if (_vStocksList.Count > 0)
                        {
                            var selWidItem = _vStocksList.Where(w => w.Wid == clsDbase.ToInt32(rsData["WID2"])).FirstOrDefault();
                            if (selWidItem != null) { xData.Wid2Txt = clsModule.Sty_Ar == true ? selWidItem.ANa : selWidItem.ENa; }
                        }
                        else
                        {
                            xData.Wid2Txt = clsDbase.ToString(rsData["WID2"]);
                        }

                        // The type decides which permission bit governs the price: types 20, 21,
                        // 36 and 42 use User_Pr3, and every other type uses User_Pr4.
                        if (clsDbase.ToInt32(rsData["IType"]) == 20 || clsDbase.ToInt32(rsData["IType"]) == 21 || clsDbase.ToInt32(rsData["IType"]) == 36 || clsDbase.ToInt32(rsData["IType"]) == 42)
                        {
                            // Outside main mode, the bit 2^User_Pr3 is tested in GetOp1. If
                            // User_Pr3 were 5 the mask would be 32, and a GetOp1 without that bit
                            // shows "*****" instead of the price. Shown prices use the "n2"
                            // format, with two decimals and group separators.
                            xData.Price = pcOp == false ? (Convert.ToBoolean(clsModule.ServerInterface.GetOp1 & Convert.ToInt64(Math.Pow(2, AccConst.User_Pr3))) == false ? "*****" : clsDbase.ToDouble(rsData["Price"]).ToString("n2")) : clsDbase.ToDouble(rsData["Price"]).ToString("n2");
                        }
                        else if (clsDbase.ToInt32(rsData["IType"]) == 22 || clsDbase.ToInt32(rsData["IType"]) == 23 || clsDbase.ToInt32(rsData["IType"]) == 37 || clsDbase.ToInt32(rsData["IType"]) == 43)
                        {
                            xData.Price = pcOp == false ? (Convert.ToBoolean(clsModule.ServerInterface.GetOp1 & Convert.ToInt64(Math.Pow(2, AccConst.User_Pr4))) == false ? "*****" : clsDbase.ToDouble(rsData["Price"]).ToString("n2")) : clsDbase.ToDouble(rsData["Price"]).ToString("n2");
                        }
                        else
                        {
                            xData.Price = pcOp == false ? (Convert.ToBoolean(clsModule.ServerInterface.GetOp1 & Convert.ToInt64(Math.Pow(2, AccConst.User_Pr4))) == false ? "*****" : clsDbase.ToDouble(rsData["Price"]).ToString("n2")) : clsDbase.ToDouble(rsData["Price"]).ToString("n2");

                        }

                        // Color and size ids are both resolved against the same color/size list.
                        // When that list is empty, the raw id is shown instead.
                        if (_ColorList.Count > 0)
                        {
                            var selItemColor = _ColorList.Where(c => c.Id == clsDbase.ToInt32(rsData["ColorID"])).FirstOrDefault();
                            if (selItemColor != null) { xData.ColorId = clsModule.Sty_Ar == true ? selItemColor.Text : selItemColor.TextEn; }
                        }
                        else
                        {
                            xData.ColorId = clsDbase.ToString(rsData["ColorID"]);
                        }


                        if (_ColorList.Count > 0)
                        {
                            var selSizeItem = _ColorList.Where(c => c.Id == clsDbase.ToInt32(rsData["SizeID"])).FirstOrDefault();
                            if (selSizeItem != null) { xData.SizeId = clsModule.Sty_Ar == true ? selSizeItem.Text : selSizeItem.TextEn; }
                        }
                        else
                        {
                            xData.SizeId = clsDbase.ToString(rsData["SizeID"]);
                        }

                        // Locations follow the same pattern against the location list.
                        if (_LocationList.Count > 0)
                        {
                            var selLocationItem0 = _LocationList.Where(c => c.Id == clsDbase.ToInt32(rsData["iLocationID"])).FirstOrDefault();
                            if (selLocationItem0 != null) { xData.iLocation = clsModule.Sty_Ar == true ? selLocationItem0.Text : selLocationItem0.TextEn; }
                        }
                        else
                        {
                            xData.iLocation = clsDbase.ToString(rsData["iLocationID"]);
                        }

                      
                        // The XCenter column is only decoded when it holds something other than an
                        // empty string or the empty JSON array "[]".
                        if (!string.IsNullOrEmpty(clsDbase.ToString(rsData["XCenter"])) && clsDbase.ToString(rsData["XCenter"]) != "[]")
                        {
                            xData.XCenter = clsDbase.GetXCenterDataInfo(clsDbase.ToString(rsData["XCenter"]),false);
                        }

                        xData.Quant = clsDbase.ToDouble(rsData["Quant"]);
                        xData.Note = clsDbase.ToString(rsData["Note"]);
                        xData.IID = clsDbase.ToInt32(rsData["IID"]);
                        xData.Tp = clsDbase.ToInt32(rsData["IType"]);
                        xData.PropId = clsDbase.ToInt32(rsData["PropID"]);
                        xData.IsBlocked = clsDbase.ToInt32(rsData["IsBlocked"]);

                        // Types 20, 23, 42, 36 and 32 put the quantity in QtyIn; all other types
                        // put it in QtyOut.
                        if (xData.Tp == 20 || xData.Tp == 23 || xData.Tp == 42 || xData.Tp == 36 || xData.Tp == 32)
                        {
                            xData.QtyIn = xData.Quant;
                            xData.QtyOut = 0;
                        }
                        else
                        {
                            xData.QtyIn = 0;
                            xData.QtyOut = xData.Quant;
                        }

                        // Balance is per row, not running: a type 21 row with Quant 5 gets QtyOut
                        // 5 and Balance -5.
                        xData.Balance = xData.QtyIn - xData.QtyOut;


                        rtnData.Add(xData);
                    }

                }



            }
            catch (Exception EE)
            {
                tHasError = 1;
            }

            if (tHasError == 1)
            {
                return await Task.FromResult(rtnData);
            }
            else
            {
                return await Task.FromResult(rtnData);
            }
        }

        /// <summary>
        /// Reads tblXCenter rows and expands each row's XCenter JSON into one flat record per
        /// recognized cell. It then pivots those records into clsXCenterReport header and value
        /// cells. tps1 and tps2 bound iType inclusively when both are given. wid, mid and the date
        /// pair filter as in the serial report, with the dates applied to vDate.
        /// </summary>
        public async Task<List<clsXCenterReport>> LoadXCenterAllData(int wid, string tps1, string tps2, int mid, string fDate, string tDate)
        {
            var _rtnData = new List<clsXCenterReport>();
            // _Container holds the flat per-cell records from the first pass; _rtnData receives
            // the pivoted cells in the second pass.
            var _Container = new List<clsXCenterRows>();
            string conn, qry, wh, srvName, dbName, uName, pwd, intSecurity,_conn;
            List<LookupItems> _ColorList, _LocationList;
            wh = "";
            try
            {
                srvName = Xamarin.Essentials.Preferences.Get("visServerName", "");
                dbName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
                uName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
                pwd = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
                intSecurity = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0");
                _conn = intSecurity == "1" ? ";Integrated Security=True" : "";

                var ColorData = await LoadColorSizeListData();
                _ColorList = ColorData;

                var _LocationData = await LoadLocationListData();
                _LocationList = _LocationData;

                var _vStocks = await LoadStocksList(clsModule.GetBranchId);
                var _vStocksList = _vStocks;

                int tId;
                clsDbase.GetConnectionData(ref srvName, ref uName, ref pwd);

                conn = "Data Source=" + srvName + ";Initial Catalog = " + dbName + ";User Id =" + uName + ";Password =" + pwd + ";Connection Timeout=" + GetTimeOut().ToString()+ _conn;
            
                
                // wid matches a row whose WID or WID2 equals it.
                if (wid > 0) { wh = " (tblXCenter.WID = " + wid + " OR tblXCenter.WID2 =" + wid + ")"; }


                // The bounds go in as @tps1 and @tps2. They are added to the command under the
                // same test, so the clause never refers to a parameter the command lacks.
                if (!string.IsNullOrEmpty(tps1) && !string.IsNullOrEmpty(tps2))
                {
                    if (wh == "") { wh = "(iType BETWEEN @tps1 AND @tps2)"; }
                    else { wh = wh + " AND(iType BETWEEN @tps1 AND @tps2)"; }
                }


                if (clsDbase.IsDate(fDate) && clsDbase.IsDate(tDate))
                {
                    // As in the serial report, dtPat is passed to CONVERT as the style so SQL
                    // Server reads the dates in the device's short-date format.
                    int dtPat = clsDbase.GetDatetimePattern();
                    if (wh == "") { wh = "(vDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + dtPat + ")) AND(vDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + dtPat + "))"; }
                    else { wh = wh + " AND(vDate >= CONVERT(DATETIME, '" + Convert.ToDateTime(fDate).ToShortDateString() + " 00:00:00', " + dtPat + ")) AND(vDate <= CONVERT(DATETIME, '" + Convert.ToDateTime(tDate).ToShortDateString() + " 23:59:59', " + dtPat + "))"; }
                }

                if (mid > 0)
                {
                    if (wh == "") { wh = "(Mid=" + mid + ")"; }
                    else { wh = wh + " AND(Mid=" + mid + ")"; }
                }


                // IsDelete =0 is always appended, so the clause is never empty and always gets
                // WHERE.
                if (wh == "") { wh = " (IsDelete =0) "; }
                else { wh = wh + " AND(IsDelete =0) "; }

                if (!string.IsNullOrEmpty(wh)) { wh = " WHERE " + wh + ""; }

                // Rows come back ordered by Id, then Date; the final order of the cells is set by
                // the sort in the second pass.
                qry = "SELECT * FROM tblXCenter " + wh + " Order by Id, Date";

                using (SqlConnection conn0 = new SqlConnection(conn))
                {
                    conn0.Open();

                    SqlCommand cmd = new SqlCommand(qry, conn0);
                    if (!string.IsNullOrEmpty(tps1) && !string.IsNullOrEmpty(tps2))
                    {
                        cmd.Parameters.AddWithValue("@tps1", tps1);
                        cmd.Parameters.AddWithValue("@tps2", tps2);
                    }
                    SqlDataReader rsData = cmd.ExecuteReader();

                    while (rsData.Read())
                    {
                        tId = clsDbase.ToInt32(rsData["Id"]);
                        // XCenter holds a JSON array of XCenterJson entries, and a null result
                        // becomes an empty array so the row adds nothing. An entry with Row 2 and
                        // Id 4 looks up the _XCenter matrix whose Id is 2, then that matrix's
                        // detail whose Number is 4. Entries with no matching matrix or detail are
                        // dropped.
                        var dtXJson0 = JsonConvert.DeserializeObject<XCenterJson[]>(clsDbase.ToString(rsData["XCenter"])) ?? Array.Empty<XCenterJson>();
                        foreach (XCenterJson dt in dtXJson0)
                        {
                            var matrix = _XCenter.Where(x => x.Id == dt.Row).FirstOrDefault();
                            if (matrix != null)
                            {
                                var selVal = matrix.VisXCenterDetails.Where(xx3 => xx3.Number == dt.Id).FirstOrDefault();
                                if (selVal != null)
                                {
                                    // Each match stores the source row's ids and quantity, plus
                                    // the detail number and a label "matrix text - detail name" in
                                    // the chosen language. It takes ROW from the matrix's
                                    // LocationIndex and COL0 from its RowIndex, and COL is "C"
                                    // plus the detail number, for example "C4".
                                    _Container.Add(new clsXCenterRows
                                    {
                                        CDATE = clsDbase.ToString(rsData["Date"]),
                                        CID = clsDbase.ToInt32(rsData["ID"]),
                                        CIID = clsDbase.ToInt32(rsData["IID"]),
                                        ITYPE = clsDbase.ToInt32(rsData["IType"]),
                                        ColorId = clsDbase.ToInt32(rsData["ColorID"]),
                                        SizeId = clsDbase.ToInt32(rsData["SizeID"]),
                                        LocationId = clsDbase.ToInt32(rsData["iLocationID"]),
                                        XCenter = clsDbase.ToString(rsData["XCenter"]),
                                        Quant = clsDbase.ToDouble(rsData["Quant"]),
                                        selVal = selVal.Number,
                                        selTxt = (clsModule.Sty_Ar == true ? matrix.Text : matrix.TextEn) + " - " + (clsModule.Sty_Ar == true ? selVal.ANa : selVal.ENa),
                                        ROW = matrix.LocationIndex,
                                        COL0 = matrix.RowIndex,
                                        COL = "C" + selVal.Number.ToString()
                                    });
                                }
                            }
                        }


                    }

                }

            }
            catch (Exception EE)
            {
                // A failure while querying or reading returns an empty list, since _rtnData is
                // only filled in the second pass.
                return await Task.FromResult(_rtnData);
            }

            try
            {
                // The flat records are sorted by item, date, row id and ROW, and cells are emitted
                // in that order. CDATE is a string here, so dates sort as text.
                var qResult = from qData in _Container
                              orderby qData.CIID, qData.CDATE, qData.CID, qData.ROW
                              select new
                              {
                                  qData.CID,
                                  qData.CIID,
                                  qData.CDATE,
                                  qData.selVal,
                                  qData.selTxt,
                                  qData.ITYPE,
                                  qData.ColorId,
                                  qData.SizeId,
                                  qData.LocationId,
                                  qData.ROW,
                                  qData.COL0,
                                  qData.COL,
                                  qData.Quant
                              };

                // Each sorted record can add up to four cells. Every add first searches _rtnData
                // for a cell with the same key, so a key already present is not added again.
                string txtvalue = "";
                lanreTor.Models.clsXCenterReport x;
                foreach (var dt in qResult.ToList())
                {
                   

                    // Location cells are keyed by location id and date: WW holds the Date label in
                    // the chosen language and vRow holds the date. A LocationId of zero adds
                    // nothing.
                    if (dt.LocationId > 0)
                    {
                        x = _rtnData.Where(xt => xt.CC == dt.LocationId.ToString() && xt.WW == (clsModule.Sty_Ar == true ? "التاريخ" : "Date") && xt.vRow == dt.CDATE).FirstOrDefault();
                        if (x == null)
                        {
                            var selColorItem0 = _LocationList.Where(c => c.Id == dt.LocationId).FirstOrDefault();
                            if (selColorItem0 != null) { txtvalue = clsModule.Sty_Ar == true ? selColorItem0.Text : selColorItem0.TextEn; }

                            _rtnData.Add(new clsXCenterReport
                            {
                                CID = dt.CID,
                                CIID = dt.CIID,
                                CC = dt.LocationId.ToString(),
                                DD = txtvalue,
                                WW = clsModule.Sty_Ar == true ? "التاريخ" : "Date",
                                vRow = dt.CDATE,
                                TYPE= dt.ITYPE,
                            });
                        }
                    }
                    // Color cells are keyed by color id and COL0, with the Color label in WW; a
                    // ColorId of zero adds nothing.
                    if (dt.ColorId > 0)
                    {
                        x = _rtnData.Where(xt => xt.CC == dt.ColorId.ToString() && xt.WW != (clsModule.Sty_Ar == true ? "التاريخ" : "Date") && xt.vRow == dt.COL0.ToString()).FirstOrDefault();
                        if (x == null)
                        {
                            var selLocationItem0 = _ColorList.Where(c => c.Id == dt.ColorId).FirstOrDefault();
                            if (selLocationItem0 != null) { txtvalue = clsModule.Sty_Ar == true ? selLocationItem0.Text : selLocationItem0.TextEn; }

                            _rtnData.Add(new clsXCenterReport
                            {
                                CID = dt.CID,
                                CIID = dt.CIID,
                                CC = dt.ColorId.ToString(),
                                DD = txtvalue,
                                WW = clsModule.Sty_Ar == true ? "اللون" : "Color",
                                vRow = dt.COL0.ToString(),
                                TYPE = dt.ITYPE,
                            });

                        }
                    }
                    // Size cells use the same key as color cells, with the Size label in WW; a
                    // SizeId of zero adds nothing.
                    if (dt.SizeId > 0)
                    {
                        x = _rtnData.Where(xt => xt.CC == dt.SizeId.ToString() && xt.WW != (clsModule.Sty_Ar == true ? "التاريخ" : "Date") && xt.vRow == dt.COL0.ToString()).FirstOrDefault();
                        if (x == null)
                        {
                            var selLocationItem1 = _ColorList.Where(c => c.Id == dt.SizeId).FirstOrDefault();
                            if (selLocationItem1 != null) { txtvalue = clsModule.Sty_Ar == true ? selLocationItem1.Text : selLocationItem1.TextEn; }

                            _rtnData.Add(new clsXCenterReport
                            {
                                CID = dt.CID,
                                CIID = dt.CIID,
                                CC = dt.SizeId.ToString(),
                                DD = txtvalue,
                                WW = clsModule.Sty_Ar == true ? "المقاس" : "Size",
                                vRow = dt.COL0.ToString(),
                                TYPE = dt.ITYPE,
                            });
                        }
                    }
                    // Value cells are keyed by the detail number and ROW and carry the record's
                    // date in WW. They are only added when ROW is above 3. A record with selVal 4
                    // and ROW 5 adds CC "4" and vRow "5", unless that pair already exists.
                    if (_rtnData.Where(xt => xt.CC == dt.selVal.ToString() && xt.vRow == dt.ROW.ToString()).FirstOrDefault() == null && dt.ROW > 3)
                    {
                        _rtnData.Add(new clsXCenterReport
                        {
                            CID = dt.CID,
                            CIID = dt.CIID,
                            CC = dt.selVal.ToString(),
                            DD = dt.selTxt,
                            WW = dt.CDATE,
                            vRow = dt.ROW.ToString(),
                            TYPE = dt.ITYPE,
                        });
                    }
                }

                // Cells are returned in the order they were added, which follows the sort above.
                return await Task.FromResult(_rtnData);
            }
            catch (Exception EE)
            {
                // An error during the pivot returns the cells built up to that point.
                return await Task.FromResult(_rtnData);
            }


        }
        #endregion
    }


}

/*
 * Loads item categories and per-item unit rows from a SQL Server database into lists for the
 * mobile app. Each method builds its connection string the same way, from values saved in
 * Xamarin.Essentials Preferences, after passing server, login and password by reference through
 * clsDbase.GetConnectionData; GetItemCategories does this only on its fallback path.
 * GetItemCategories first asks DatabaseManager.Instance for the rows and opens its own
 * SqlConnection only when that yields nothing. The other two methods call clsDbase.Db_Connect and
 * then check that the shared clsModule.DB_SQLConn is open. The category methods head their result
 * with an id 0 placeholder, the unit method keeps a similar entry in its name lookup, and every
 * catch returns what was collected without rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using lanreTor.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase: IVisDatabase
    {
        /// <summary>
        /// Returns the categories whose IsCat flag is 1, headed by a placeholder with Id 0 so
        /// callers get a selectable entry even when no rows come back. The database calls are not
        /// awaited and the awaited Task.FromResult completes at once, so the reading runs on the
        /// caller's thread.
        /// </summary>
        public async Task<List<VisMobileItemCategory>> GetItemCategories()
        {
            // Created before the try so both the normal return and the catch path hand back the
            // same list, holding whatever was added before a failure.
            List<VisMobileItemCategory> listCategories = new List<VisMobileItemCategory>();
            try
            {
                var server   = "";
                bool fromsql = false;
                string sqlConnectionString = "";
                {
                    // Shared by both data sources below, so the two paths select the same columns
                    // with the same IsCat = 1 filter.
                    var query = "Select CATID, ANa, ENa, CATPID, IsCat from tblMatCategory Where IsCat = 1 ";

                    // Added before either query runs, so the placeholder is the first element of
                    // the list on every path that reaches this point.
                    var add_cat = new VisMobileItemCategory();
                    add_cat.Id           = 0;
                    add_cat.NameEnglish  = "Not defined";
                    add_cat.NameOther    = "بدون تحديد";
                    add_cat.ParentId     = 0;
                    add_cat.Type         = 1;
                    add_cat.Image        = "";
                    listCategories.Add(add_cat);
                    try
                    {
                        DataTable dbdataset = new DataTable();
                        // First source. An exception thrown by GetData is swallowed by the empty
                        // catch below and, since fromsql is still false, leads to the
                        // direct-connection fallback.
                        dbdataset = DatabaseManager.Instance.GetData(query);
                        if (dbdataset != null)
                        {
                            // Set as soon as a table comes back, even one with no rows, so an
                            // empty result from this source still skips the direct connection.
                            fromsql = true;
                            foreach (DataRow dr in dbdataset.Rows)
                            {
                                //Create a object of category and assing the values to the properties  
                                var addcat = new VisMobileItemCategory();

                                // Each column goes through the clsDbase conversion helpers, and
                                // Image stays empty because the query selects no image column.
                                addcat.Id           = clsDbase.ToInt32(dr["CATID"]);
                                // ENa is stored as NameEnglish and ANa as NameOther, as in the
                                // placeholder above and in GetItems (which maps ENa to NameEN).
                                addcat.NameEnglish  = clsDbase.ToString(dr["ENa"]);
                                addcat.NameOther    = clsDbase.ToString(dr["ANa"]);
                                addcat.ParentId     = clsDbase.ToInt32(dr["CATPID"]);
                                addcat.Type         = clsDbase.ToInt32(dr["IsCat"]);
                                addcat.Image        = "";
                                if (listCategories == null)
                                {
                                    listCategories = new List<VisMobileItemCategory>();
                                }
                                listCategories.Add(addcat);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    // Fallback path, reached when the DatabaseManager call threw or returned null.
                    if (!fromsql)
                    {
                        server = Preferences.Get("visServerName", "");
                        var dname = Preferences.Get("visServerDataName", "");
                        var dbname = Preferences.Get("visSqlName", "");
                        var pass = Preferences.Get("visSqlPassword", "");
                        var ss  = Preferences.Get("visIntSecurity", "0");
                        // Integrated Security is appended only when the saved flag is exactly "1";
                        // any other value, including the default "0", leaves the User Id and
                        // Password pair to authenticate.
                        var a = (ss=="1" ? ";Integrated Security=True" : "");
                        // Server, login and password go by reference so the helper can replace
                        // them; the catalog name in dname is not passed and is used as saved.
                        clsDbase.GetConnectionData(ref server, ref dbname, ref pass);
                        // visServerName becomes Data Source, visServerDataName the catalog,
                        // visSqlName the User Id and visSqlPassword the password, with
                        // GetTimeOut() supplying the connection timeout, which SqlClient reads as
                        // seconds.
                        sqlConnectionString = "Data Source="+server+
                                                    ";Initial Catalog = "+ dname+
                                                    ";User Id ="+dbname+
                                                    ";Password ="+pass+
                                                    ";Connection Timeout="+GetTimeOut()+
                                                    a;

                        // The using block closes the connection when reading ends or throws. An
                        // exception from Open or from the reader is not caught here and goes to
                        // the outer catch.
                        using (var connection = new SqlConnection(sqlConnectionString))
                        {
                            connection.Open();

                            var command = new SqlCommand(query, connection);

                            // Rows are mapped as in the DataTable loop above, so either source
                            // yields the same entries after the placeholder.
                            var res = command.ExecuteReader();

                            while (res.Read())
                            {
                                //Create a object of category and assing the values to the properties  
                                var addcat = new VisMobileItemCategory();
                                addcat.Id           = clsDbase.ToInt32(res["CATID"]);
                                addcat.NameEnglish  = clsDbase.ToString(res["ENa"]);
                                addcat.NameOther    = clsDbase.ToString(res["ANa"]);
                                addcat.ParentId     = clsDbase.ToInt32(res["CATPID"]);
                                addcat.Type         = clsDbase.ToInt32(res["IsCat"]);
                                addcat.Image        = "";

                                listCategories.Add(addcat);
                            }
                        }
                    }
                }
                return await Task.FromResult(listCategories);
            }
            catch (Exception ex)
            {
               // Before the message is shown, a server string, a user string and a password string
               // that may appear in it are replaced with the generic words Server 3, User and
               // Pass.
               var eMsg = ex.Message.Replace("203.0.113.10,1803", "Server 3")
                                   .Replace("<SQL_USER>", "User")
                                   .Replace("<SQL_PASSWORD>", "Pass");
                // The alert is awaited on the current main page, so this path needs
                // Application.Current.MainPage to be set. Afterwards the partial list is returned.
                await Application.Current.MainPage.DisplayAlert("Error saving", eMsg, "Ok");
                return await Task.FromResult(listCategories);
            }
        }

        /// <summary>
        /// Runs the same category query as GetItemCategories, but through clsDbase and the shared
        /// connection, and shows no alert on failure. The body has no await, so it runs
        /// synchronously and the returned task is already complete.
        /// </summary>
        public async Task<List<VisMobileItemCategory>> GetCategoriesFromServer()
        {
            string sqlConnectionString = "";
            string query = "";
            var server = "";
            var dname = "";
            var dbname = "";
            var pass = "";
            List<VisMobileItemCategory> listCategories = new List<VisMobileItemCategory>();

            server = Preferences.Get("visServerName", "");
            dname = Preferences.Get("visServerDataName", "");
            dbname = Preferences.Get("visSqlName", "");
            pass = Preferences.Get("visSqlPassword", "");
            var a = (Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "");
            try
            {
                clsDbase.GetConnectionData(ref server, ref dbname, ref pass);
                sqlConnectionString = "Data Source="+server+
                                            ";Initial Catalog = "+ dname+
                                            ";User Id ="+dbname+
                                            ";Password ="+pass+
                                            ";Connection Timeout="+GetTimeOut()+
                                            a;
                // Db_Connect is expected to open clsModule.DB_SQLConn. The State check below reads
                // that shared connection, not anything returned by this call.
                clsDbase.Db_Connect(sqlConnectionString);

                // Added after Db_Connect, so if connecting throws, the catch returns an empty
                // list. A connection that simply is not open returns a list holding only this
                // placeholder.
                var add_cat = new VisMobileItemCategory();
                add_cat.Id           = 0;
                add_cat.NameEnglish  = "Not defined";
                add_cat.NameOther    = "بدون تحديد";
                add_cat.ParentId     = 0;
                add_cat.Type         = 1;
                add_cat.Image        = "";
                listCategories.Add(add_cat);

                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    query = "Select CATID, ANa, ENa, CATPID, IsCat from tblMatCategory Where IsCat = 1 ";
                    // GetData receives the connection string rather than the shared connection. A
                    // null result adds nothing after the placeholder.
                    var CatData = clsDbase.GetData(sqlConnectionString, query);
                    if (CatData != null)
                    {
                        foreach (DataRow dr in CatData.Rows)
                        {
                            var addcat = new VisMobileItemCategory();
                            addcat.Id           = clsDbase.ToInt32(dr["CATID"]);
                            addcat.NameEnglish  = clsDbase.ToString(dr["ENa"]);
                            addcat.NameOther    = clsDbase.ToString(dr["ANa"]);
                            addcat.ParentId     = clsDbase.ToInt32(dr["CATPID"]);
                            addcat.Type         = clsDbase.ToInt32(dr["IsCat"]);
                            addcat.Image        = "";
                            listCategories.Add(addcat);
                        }
                    }
                }
                return listCategories;
            }
            catch (Exception ex)
            {
                // Errors are swallowed without any message, so the caller receives the entries
                // gathered up to the failure.
                return listCategories;
            }
        }

        /// <summary>
        /// Builds one VisMatUnits row for each unit an item can be sold in, drawn from three
        /// sources in turn: each item's main unit, its second unit, and its extra unit slots 2 to
        /// 16. Unit names come from a tblUnits lookup that is loaded first. Ord numbers all rows in
        /// the order they were added across the three passes.
        /// </summary>
        public async Task<List<VisMatUnits>> LoadItemUnitsList()
        {
            string sqlConnectionString = "";
            var server = "";
            var dname = "";
            var dbname = "";
            var pass = "";
            string query;

            // A running counter shared by all three passes and never reset, so Ord is unique
            // across the list. Example: two items, one of them with a second unit, give Ord 1 and
            // 2 for the main units and 3 for the second unit, and extra-slot rows continue from 4.
            int i = 1;
            var a = "";
            // Default Arabic and English unit names. The same literals are applied below as
            // fallbacks whenever a looked-up name is empty.
            var ucName = "قطعة";
            var ucName2 = "Piece";

            List<VisMatUnits> listMatUnits = new List<VisMatUnits>();
            List<VisUnits> listUnits = new List<VisUnits>();

            server = Preferences.Get("visServerName", "");
            dname = Preferences.Get("visServerDataName", "");
            dbname = Preferences.Get("visSqlName", "");
            pass = Preferences.Get("visSqlPassword", "");
            a = (Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "");
            try
            {
                clsDbase.GetConnectionData(ref server, ref dbname, ref pass);
                sqlConnectionString = "Data Source="+server+
                                            ";Initial Catalog = "+ dname+
                                            ";User Id ="+dbname+
                                            ";Password ="+pass+
                                            ";Connection Timeout="+GetTimeOut()+
                                            a;
                clsDbase.Db_Connect(sqlConnectionString);
                if (clsModule.DB_SQLConn.State == ConnectionState.Open)
                {
                    // Lookup entry for Uid 0, so items whose unit id is 0 get these names from the
                    // lookup instead of the Piece defaults.
                    listUnits.Add(new VisUnits() { Uid = 0, ANa = "بدون تحديد", ENa = "Not defined" });

                    // Loaded before any item rows because every pass below resolves its unit names
                    // from listUnits.
                    query = "SELECT UID, ANa, ENa FROM tblUnits";
                    var UnitData = clsDbase.GetData(sqlConnectionString, query);
                    if (UnitData != null)
                    {
                        foreach (DataRow row in UnitData.Rows)
                        {
                            var add = new VisUnits();
                            add.Uid = clsDbase.ToInt32(row["UID"]);
                            add.ANa = clsDbase.ToString(row["ANa"]);
                            add.ENa = clsDbase.ToString(row["ENa"]);
                            listUnits.Add(add);
                        }
                    }

                    // Main-unit pass: each tblmats row contributes one row with its uid and a
                    // fixed conversion factor Cu of 1, and Prz is set to 0.
                    query = "SELECT 	Mid= i.mid, UID= i.uid, Cu= 1 FROM tblmats i";
                    var MatUnData = clsDbase.GetData(sqlConnectionString, query);
                    if (MatUnData != null)
                    {
                        foreach (DataRow mrow in MatUnData.Rows)
                        {
                            var addmat = new VisMatUnits();

                            addmat.Mid = clsDbase.ToInt32(mrow["Mid"]);
                            addmat.Uid = clsDbase.ToInt32(mrow["UID"]);
                            addmat.Cu  = clsDbase.ToDouble(mrow["Cu"]);
                            addmat.Prz = 0.0;
                            try
                            {
                                // Find searches listUnits by the item's unit id, and the first
                                // match supplies both the Arabic and the English name.
                                ucName = listUnits.Find(u => u.Uid == addmat.Uid).ANa;
                                ucName2 = listUnits.Find(u => u.Uid == addmat.Uid).ENa;
                            }
                            catch (Exception ex)
                            {
                            }
                            // The defaults apply when the looked-up name is null or empty.
                            addmat.uANa = (string.IsNullOrEmpty(ucName) ? "قطعة" : ucName);
                            addmat.uENa = (string.IsNullOrEmpty(ucName2) ? "Piece" : ucName2);
                            addmat.Ord = i;

                            listMatUnits.Add(addmat);
                            i += 1;
                        }
                    }

                    MatUnData = new DataTable();
                    // Second-unit pass: only items with uid2 above 0 produce a row, taking cu2 as
                    // the conversion factor, and Prz is again 0.
                    query = "SELECT Mid =i.mid, UID= i.uid2, 	Cu=i.cu2 FROM tblmats i WHERE i.uid2>0";
                    MatUnData = clsDbase.GetData(sqlConnectionString, query);
                    if (MatUnData != null)
                    {
                        foreach (DataRow mrow in MatUnData.Rows)
                        {
                            var addmat = new VisMatUnits();

                            addmat.Mid = clsDbase.ToInt32(mrow["Mid"]);
                            addmat.Uid = clsDbase.ToInt32(mrow["UID"]);
                            addmat.Cu  = clsDbase.ToDouble(mrow["Cu"]);
                            addmat.Prz = 0.0;
                            try
                            {
                                ucName = listUnits.Find(u => u.Uid == addmat.Uid).ANa;
                                ucName2 = listUnits.Find(u => u.Uid == addmat.Uid).ENa;
                            }
                            catch (Exception ex)
                            {
                            }
                            addmat.uANa = (string.IsNullOrEmpty(ucName) ? "قطعة" : ucName);
                            addmat.uENa = (string.IsNullOrEmpty(ucName2) ? "Piece" : ucName2);
                            addmat.Ord = i;


                            listMatUnits.Add(addmat);
                            i += 1;
                        }
                    }

                    MatUnData = new DataTable();
                    // Each VALUES row turns one of the item's extra unit slots 2 to 16 into a unit
                    // row. A slot survives only when its Code is set and its unit name matches
                    // some tblUnits row, and the first matching UID is taken. Each slot's own name
                    // is compared against both the Arabic and English unit names.
                    query = @"SELECT t.* 
                            FROM tblmats
                            CROSS APPLY(
                                VALUES 
                                    (MID,Code2,PCode2,QtyCode2, (select top(1) UID from tblUnits where ANa = NCode2 OR ENa = NCode2)), 
                                    (MID,Code3,PCode3,QtyCode3, (select top(1) UID from tblUnits where ANa = NCode3 OR ENa = NCode3)), 
                                    (MID,Code4,PCode4,QtyCode4, (select top(1) UID from tblUnits where ANa = NCode4 OR ENa = NCode4)), 
                                    (MID,Code5,PCode5,QtyCode5, (select top(1) UID from tblUnits where ANa = NCode5 OR ENa = NCode5)), 
                                    (MID,Code6,PCode6,QtyCode6, (select top(1) UID from tblUnits where ANa = NCode6 OR ENa = NCode6)), 
                                    (MID,Code7,PCode7,QtyCode7, (select top(1) UID from tblUnits where ANa = NCode7 OR ENa = NCode7)), 
                                    (MID,Code8,PCode8,QtyCode8, (select top(1) UID from tblUnits where ANa = NCode8 OR ENa = NCode8)), 
                                    (MID,Code9,PCode9,QtyCode9, (select top(1) UID from tblUnits where ANa = NCode9 OR ENa = NCode9)), 
                                    (MID,Code10,PCode10,QtyCode10, (select top(1) UID from tblUnits where ANa = NCode10 OR ENa = NCode10)), 
                                    (MID,Code11,PCode11,QtyCode11, (select top(1) UID from tblUnits where ANa = NCode11 OR ENa = NCode11)), 
                                    (MID,Code12,PCode12,QtyCode12, (select top(1) UID from tblUnits where ANa = NCode12 OR ENa = NCode12)), 
                                    (MID,Code13,PCode13,QtyCode13, (select top(1) UID from tblUnits where ANa = NCode13 OR ENa = NCode13)), 
                                    (MID,Code14,PCode14,QtyCode14, (select top(1) UID from tblUnits where ANa = NCode14 OR ENa = NCode14)), 
                                    (MID,Code15,PCode15,QtyCode15, (select top(1) UID from tblUnits where ANa = NCode15 OR ENa = NCode15)), 
                                    (MID,Code16,PCode16,QtyCode16, (select top(1) UID from tblUnits where ANa = NCode16 OR ENa = NCode16)) 
                            ) t(MID, Code, prz, Cu, UID) 
                            where(not t.Code IS NULL) AND(not t.UID IS NULL) 
                            order by MID; ";
                    // The slot's QtyCode column becomes Cu and its PCode column becomes Prz, so
                    // this is the only pass that reads a price. Rows are ordered by MID within
                    // this pass only, so one item's rows are spread across the three passes rather
                    // than grouped together.
                    MatUnData = clsDbase.GetData(sqlConnectionString, query);
                    if (MatUnData != null)
                    {
                        foreach (DataRow mrow in MatUnData.Rows)
                        {
                            var addmat = new VisMatUnits();

                            addmat.Mid = clsDbase.ToInt32(mrow["Mid"]);
                            addmat.Uid = clsDbase.ToInt32(mrow["UID"]);
                            addmat.Cu  = clsDbase.ToDouble(mrow["Cu"]);
                            addmat.Prz = clsDbase.ToDouble(mrow["prz"]);
                            try
                            {
                                ucName = listUnits.Find(u => u.Uid == addmat.Uid).ANa;
                                ucName2 = listUnits.Find(u => u.Uid == addmat.Uid).ENa;
                            }
                            catch (Exception ex)
                            {
                            }
                            addmat.uANa = (string.IsNullOrEmpty(ucName) ? "قطعة" : ucName);
                            addmat.uENa = (string.IsNullOrEmpty(ucName2) ? "Piece" : ucName2);
                            addmat.Ord = i;

                            listMatUnits.Add(addmat);
                            i += 1;
                        }
                    }


                }
                // Rows are returned in pass order: all main units, then second units, then extra
                // slots. If the shared connection is not open, the list is empty.
                return await Task.FromResult(listMatUnits);
            }
            catch (Exception ex)
            {
                // Any failure, including one in Db_Connect or in a query, returns the rows
                // gathered so far with no message.
                return listMatUnits;
            }
        }

    }
}

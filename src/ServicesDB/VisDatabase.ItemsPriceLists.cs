/*
 * Loads item and price-list data for the app from SQL Server, taking the server, database and
 * login values from Preferences and building the connection string the same way in both methods.
 * LoadItemsList first reads a price type from the current sale's invoice row and a price-approval
 * flag from the user's branch. It then uses the flag to choose which branch's price rows to join,
 * and the price type to choose which price column becomes each item's Price. LoadAccItemPricesList
 * filters tblAccItemPrices by aid and did, tries DatabaseManager first, and falls back to a direct
 * SqlConnection with the same query. Both methods catch most errors and return whatever list they
 * have built so far instead of throwing.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Returns one VisMobileItem per row of the item query. If the connection is not open, the
        /// query returns a null table, or any step throws, it returns the list built up to that
        /// point, which may be empty.
        /// </summary>
        public async System.Threading.Tasks.Task<List<VisMobileItem>> LoadItemsList(int wFirst = 0)
        {
            string conString = "";
            int iBranch = 0;
            int iPriceApp = 0;
            string sServerName;
            string sDatabaseName;
            string sUserName;
            string sPassword;
            string strSQL = "";
            int iPriceType = 0;
            int iSalePropId;

            // The list is created before any database work, so every return path hands back a
            // non-null list.
            List<VisMobileItem> visMITems = new List<VisMobileItem>();
            sServerName = Preferences.Get("visServerName", "");
            sDatabaseName = Preferences.Get("visServerDataName", "");
            sUserName = Preferences.Get("visSqlName", "");
            sPassword = Preferences.Get("visSqlPassword", "");
            // If the conversion throws, the exception is discarded and iBranch stays 0, which
            // later selects the branch-0 price rows.
            try
            {
                iBranch = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception Ex)
            {
            }
            string visIntSecurity = Preferences.Get("visIntSecurity", "0");
            // Only the exact value "1" appends Integrated Security=True after the User Id and
            // Password parts; any other value adds nothing.
            string intSecurity = visIntSecurity == "1" ? ";Integrated Security=True" : "";
            try
            {
                // The values are passed by ref, so GetConnectionData can replace the server, user
                // and password read from Preferences before they go into the string. The database
                // name is not passed and is used as stored.
                clsDbase.GetConnectionData(ref sServerName, ref sUserName, ref sPassword);
                conString = "Data Source=" + sServerName + ";Initial Catalog = " + sDatabaseName + ";User Id ="
                    + sUserName + ";Password =" + sPassword + ";Connection Timeout=" + GetTimeOut().ToString() + intSecurity;
                clsDbase.Db_Connect(conString);
                // When clsModule.DB_SQLConn is not Open after Db_Connect, no query runs and the
                // empty list is returned. The queries below go through clsDbase.GetData with
                // conString rather than through that connection object.
                if (clsModule.DB_SQLConn.State == System.Data.ConnectionState.Open)
                {
                    try
                    {
                        // A SalePropId of 0 or below skips this lookup, so iPriceType stays 0 and
                        // every item takes the Price column.
                        iSalePropId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("SalePropId", "0"));
                        if (iSalePropId > 0)
                        {
                            strSQL = "SELECT TOP(1) Opt2 FROM  tblPropInvoice WHERE ZPRID =" + Convert.ToString(iSalePropId);
                            System.Data.DataTable Res;
                            Res = clsDbase.GetData(conString, strSQL);
                            if (Res != null)
                            {
                                // Only the first row is read. If the table has no rows, Rows[0]
                                // throws, the catch below discards the error, and iPriceType stays
                                // 0.
                                iPriceType = clsDbase.ToInt32(Res.Rows[0]["Opt2"]);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                    }
                    try
                    {
                        // As with the price type, an empty result makes Rows[0] throw, which
                        // leaves iPriceApp at 0 and sends the query to the branch-0 prices.
                        if (iBranch > 0)
                        {
                            strSQL = "SELECT TOP(1) PriceApproval FROM tblBranch WHERE Bid =" + Convert.ToString(iBranch);
                            System.Data.DataTable Res;
                            Res = clsDbase.GetData(conString, strSQL);
                            if (Res != null)
                            {
                                iPriceApp = clsDbase.ToInt32(Res.Rows[0]["PriceApproval"]);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                    }
                    // For example, iBranch 3 with PriceApproval 1 takes the else branch and joins
                    // price rows with BranchId=3. iBranch 3 with PriceApproval 0, or no branch at
                    // all, joins the BranchId=0 rows.
                    if (iBranch == 0 || iPriceApp == 0)
                    {
                        // The inner joins keep an item only when it has a price row for the chosen
                        // branch, a unit row and a class row, and only rows whose IsMat is one of
                        // the listed values pass. The alias Price is p.Price4, so Price and Price4
                        // always hold the same value.
                        strSQL = @"SELECT DISTINCT i.Mid as Id, i.ANa as NameOther, i.ENa as NameEnglish, i.Note as Description, i.Code as ItemCode, i.CATID as CategoryId, 
                                      p.Price4 as Price, i.UID as UnitId, u.ANa as UnitNameOther, u.ENa as UnitNameEnglish, i.TaxRate as Tax, 
                                      i.Opt1 as TblMatsOpt1, i.Opt2 as TblMatsOpt2, p.Price1 as Price1, p.Price2 as Price2, p.Price3 as Price3, p.Price4 as Price4, 
                                      p.Price5 as Price5, p.Price6 as Price6, p.Price7 as Price7, p.Price8 as Price8, p.Price9 as Price9, p.Price10 as Price10,
                                      p.Price11 as Price11, p.Price12 as Price12, i.UID as UID, i.UID2 as UID2, i.TaxRate, i.TaxRate2, i.TaxKind, i.TaxKind2, i.CH, i.CU2, 
                                      i.WIDin, i.WIDout, i.SaleDis, c.Opt2 as matClass, i.Discount1, i.Discount2, i.Discount3, i.Discount4, p.PriceDn, p.PriceUp
                                FROM tblMats i INNER JOIN tblMatPrices p ON i.MID = p.MID AND p.BranchId=0 JOIN tblUnits u ON u.UID = i.UID INNER JOIN tblMatClass c ON i.CLAID = c.CLAID 
                                WHERE i.IsMat IN(1,2,15,50)";
                    }
                    else
                    {
                        // iBranch is an int here, so the formatted {0} is a plain number. Items
                        // with no price row for this branch are dropped by the inner join, with no
                        // fallback to branch 0.
                        strSQL = string.Format(@"SELECT DISTINCT i.Mid as Id, i.ANa as NameOther, i.ENa as NameEnglish, i.Note as Description, i.Code as ItemCode, i.CATID as CategoryId, 
                                      p.Price4 as Price, i.UID as UnitId, u.ANa as UnitNameOther, u.ENa as UnitNameEnglish, i.TaxRate as Tax, 
                                      i.Opt1 as TblMatsOpt1, i.Opt2 as TblMatsOpt2, p.Price1 as Price1, p.Price2 as Price2, p.Price3 as Price3, p.Price4 as Price4, 
                                      p.Price5 as Price5, p.Price6 as Price6, p.Price7 as Price7, p.Price8 as Price8, p.Price9 as Price9, p.Price10 as Price10,
                                      p.Price11 as Price11, p.Price12 as Price12, i.UID as UID, i.UID2 as UID2, i.TaxRate, i.TaxRate2, i.TaxKind, i.TaxKind2, i.CH, i.CU2, 
                                      i.WIDin, i.WIDout, i.SaleDis, c.Opt2 as matClass, i.Discount1, i.Discount2, i.Discount3, i.Discount4, p.PriceDn, p.PriceUp
                                FROM tblMats i INNER JOIN tblMatPrices p ON i.MID = p.MID AND p.BranchId={0} JOIN tblUnits u ON u.UID = i.UID INNER JOIN 
                                tblMatClass c ON i.CLAID = c.CLAID 
                                WHERE i.IsMat IN(1,2,15,50)", iBranch);
                    }
                    System.Data.DataTable dtItems;
                    // Columns are read by the aliases in the SELECT, so renaming an alias there
                    // also means changing the matching key below.
                    dtItems = clsDbase.GetData(conString, strSQL);
                    if (dtItems != null)
                    {
                        foreach (System.Data.DataRow row in dtItems.Rows)
                        {
                            var newItem = new VisMobileItem();
                            newItem.Id = clsDbase.ToInt32(row["Id"]);
                            newItem.NameEnglish = clsDbase.ToString(row["NameEnglish"]);
                            newItem.NameOther = clsDbase.ToString(row["NameOther"]);

                            // FullName is fixed when the list is loaded: NameOther when
                            // clsCommon.IsArabic is true, NameEnglish otherwise. A later language
                            // change does not update items already loaded.
                            newItem.FullName = clsCommon.IsArabic ? newItem.NameOther : newItem.NameEnglish;
                            newItem.Description = clsDbase.ToString(row["Description"]);
                            newItem.ItemCode = clsDbase.ToString(row["ItemCode"]);
                            newItem.CategoryId = clsDbase.ToInt32(row["CategoryId"]);
                            // The price type maps to columns out of sequence. For example, 2 gives
                            // Price3, 5 gives Price1 and 8 gives Price2. Types 9, 10 and 12, and
                            // any value above 12, fall to Price, which is p.Price4 and so the same
                            // value as type 1. A zero or negative type goes to the else branch and
                            // also uses Price.
                            if (iPriceType > 0)
                            {
                                switch (iPriceType)
                                {
                                    case 0:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price"]);
                                            break;
                                        }
                                    case 1:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price4"]);
                                            break;
                                        }
                                    case 2:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price3"]);
                                            break;
                                        }
                                    case 3:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price6"]);
                                            break;
                                        }
                                    case 4:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price7"]);
                                            break;
                                        }
                                    case 5:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price1"]);
                                            break;
                                        }
                                    case 6:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price5"]);
                                            break;
                                        }
                                    case 7:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price8"]);
                                            break;
                                        }
                                    case 8:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price2"]);
                                            break;
                                        }
                                    case 9:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price"]);
                                            break;
                                        }
                                    case 10:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price"]);
                                            break;
                                        }
                                    case 11:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price9"]);
                                            break;
                                        }
                                    case 12:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price"]);
                                            break;
                                        }
                                    default:
                                        {
                                            newItem.Price = clsCommon.ToDouble(row["Price"]);
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                newItem.Price = clsCommon.ToDouble(row["Price"]);
                            }
                            // Every item gets an empty Image, because the query does not fetch
                            // one.
                            newItem.Image = "";
                            newItem.UnitId = clsDbase.ToInt32(row["UnitId"]);
                            newItem.UnitNameEnglish = clsDbase.ToString(row["UnitNameEnglish"]);
                            newItem.UnitNameOther = clsDbase.ToString(row["UnitNameOther"]);
                            // Tax here and TaxRate below both come from i.TaxRate, so the two
                            // fields always match.
                            newItem.Tax = clsCommon.ToDouble(row["Tax"]);
                            newItem.TblMatsOpt1 = clsDbase.ToInt32(row["TblMatsOpt1"]);
                            newItem.TblMatsOpt2 = clsDbase.ToInt32(row["TblMatsOpt2"]);
                            // All twelve price columns are copied whatever column was chosen for
                            // Price, so the full set stays available on each item.
                            newItem.Price1 = clsCommon.ToDouble(row["Price1"]);
                            newItem.Price2 = clsCommon.ToDouble(row["Price2"]);
                            newItem.Price3 = clsCommon.ToDouble(row["Price3"]);

                            newItem.Price4 = clsCommon.ToDouble(row["Price4"]);
                            newItem.Price5 = clsCommon.ToDouble(row["Price5"]);
                            newItem.Price6 = clsCommon.ToDouble(row["Price6"]);
                            newItem.Price7 = clsCommon.ToDouble(row["Price7"]);
                            newItem.Price8 = clsCommon.ToDouble(row["Price8"]);
                            newItem.Price9 = clsCommon.ToDouble(row["Price9"]);
                            newItem.Price10 = clsCommon.ToDouble(row["Price10"]);
                            newItem.Price11 = clsCommon.ToDouble(row["Price11"]);
                            newItem.Price12 = clsCommon.ToDouble(row["Price12"]);
                            newItem.PriceDn = clsCommon.ToDouble(row["PriceDn"]);
                            newItem.PriceUp = clsCommon.ToDouble(row["PriceUp"]);

                            // UID and UnitId both come from i.UID and hold the same value.
                            newItem.UID = clsDbase.ToInt32(row["UID"]);
                            newItem.UID2 = clsDbase.ToInt32(row["UID2"]);
                            newItem.TaxRate = clsCommon.ToDouble(row["TaxRate"]);
                            newItem.TaxRate2 = clsCommon.ToDouble(row["TaxRate2"]);
                            newItem.TaxKind = clsDbase.ToInt32(row["TaxKind"]);
                            newItem.TaxKind2 = clsDbase.ToInt32(row["TaxKind2"]);
                            // The key "Ch" matches the selected i.CH because DataRow lookup by
                            // column name ignores case when no two columns differ only by case.
                            newItem.GetCh = clsCommon.ToDouble(row["Ch"]);
                            newItem.GetCu = clsCommon.ToDouble(row["CU2"]);

                            newItem.GetWIDin = clsDbase.ToInt32(row["WIDin"]);
                            newItem.GetWIDout = clsDbase.ToInt32(row["WIDout"]);
                            newItem.GetSaleDis = clsCommon.ToDouble(row["SaleDis"]);
                            // MatClass is the Opt2 of the joined tblMatClass row. TblMatsOpt2
                            // above is the item's own Opt2.
                            newItem.MatClass = clsCommon.ToInt32(row["matClass"]);
                            newItem.Discount1 = clsCommon.ToDouble(row["Discount1"]);
                            newItem.Discount2 = clsCommon.ToDouble(row["Discount2"]);
                            newItem.Discount3 = clsCommon.ToDouble(row["Discount3"]);
                            newItem.Discount4 = clsCommon.ToDouble(row["Discount4"]);

                            // Each row is added as soon as it is mapped, so an exception on a
                            // later row still leaves the earlier items in the returned list.
                            visMITems.Add(newItem);
                        }
                    }
                }
                // Reached both when rows were loaded and when the connection was not open. In the
                // second case the list is empty.
                return visMITems;
            }
            catch (Exception Ex)
            {
                // Any exception while connecting or mapping rows is discarded. The caller gets the
                // items added so far and no sign that loading stopped early.
                return visMITems;
            }
        }
        /// <summary>
        /// Returns the tblAccItemPrices rows ordered by Ord, filtered on Aid and Did when each
        /// argument is positive. It reads from DatabaseManager first and queries SQL Server
        /// directly only when that attempt gives no table.
        /// </summary>
        public async System.Threading.Tasks.Task<List<clsItemPriceList>> LoadAccItemPricesList(int aid,int did)
        {
            List<clsItemPriceList> _PriceItemList = null;
            try
            {
                string conString = "";
                int iBranch = 0;
                string sServerName = "";
                string sDatabaseName = "";
                string sUserName = "";
                string sPassword = "";
                string whereSQL = "";
                string strSQL = "";

                _PriceItemList = new List<clsItemPriceList>();
                try
                {
                    iBranch = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception Ex)
                {
                }
                System.Data.DataTable dtRes = new System.Data.DataTable();
                // bUseDb turns true as soon as DatabaseManager returns a non-null table, even an
                // empty one. Only a null table or an exception leads to the SQL Server fallback.
                bool bUseDb = false;
                try
                {
                    // For example, aid 5 and did 0 give "WHERE (Aid=5)"; aid 5 and did 7 give
                    // "WHERE (Aid=5 AND Did=7)". Zero or negative values for both leave no WHERE,
                    // so every row is read.
                    if (aid > 0 )
                    {
                        whereSQL = string.Format("Aid={0}", aid);
                    }
                    if (did > 0)
                    {
                        if (whereSQL == "")
                        {
                            whereSQL = string.Format("Did={0}", did);
                        }
                        else
                        {
                            whereSQL = whereSQL + string.Format(" AND Did={0}", did);
                        }
                    }
                    if (whereSQL != "")
                    {
                        whereSQL = "WHERE (" + whereSQL + ")";
                    }
                    // strSQL is built once here and reused by the fallback below, so both sources
                    // apply the same filter and ordering.
                    strSQL = "Select * From tblAccItemPrices " + whereSQL + " ORDER BY Ord";
                    dtRes = DatabaseManager.Instance.GetData(strSQL);
                    if (dtRes != null)
                    {
                        bUseDb = true;
                        // bUseDb is set before this loop. An exception partway through therefore
                        // skips the fallback, and the rows read so far are returned.
                        foreach (System.Data.DataRow row in dtRes.Rows)
                        {
                            clsItemPriceList objPrice = new clsItemPriceList();
                            objPrice.Aid = clsDbase.ToInt32(row["Aid"]);
                            objPrice.Did = clsDbase.ToInt32(row["Did"]);
                            objPrice.Mid = clsDbase.ToInt32(row["Mid"]);
                            objPrice.Uid = clsDbase.ToInt32(row["Uid"]);
                            objPrice.Bid = clsDbase.ToInt32(row["BranchID"]);
                            objPrice.Ord = clsDbase.ToInt32(row["Ord"]);
                            objPrice.Number = clsDbase.ToString(row["Number"]);
                            objPrice.Code = clsDbase.ToString(row["Code"]);
                            objPrice.Name = clsDbase.ToString(row["Name"]);
                            objPrice.UnitName = clsDbase.ToString(row["UnitName"]);
                            objPrice.Price = clsDbase.ToDouble(row["Price"]);
                            objPrice.PriceDn = clsDbase.ToDouble(row["PriceDn"]);
                            objPrice.PriceUp = clsDbase.ToDouble(row["PriceUp"]);
                            objPrice.Discount = clsDbase.ToDouble(row["Discount"]);
                            // The list was already created above, so this branch only matters if
                            // it were ever reset to null before this point.
                            if (_PriceItemList == null)
                            {
                                _PriceItemList = new List<clsItemPriceList>();
                            }
                            _PriceItemList.Add(objPrice);
                        }
                    }
                }
                catch (Exception Ex)
                {
                }
                // The list is still empty here, because rows are added only after bUseDb becomes
                // true. The fallback fills it from scratch.
                if (!bUseDb)
                {
                    sServerName = Preferences.Get("visServerName", "");
                    sDatabaseName = Preferences.Get("visServerDataName", "");
                    sUserName = Preferences.Get("visSqlName", "");
                    sPassword = Preferences.Get("visSqlPassword", "");
                    string visIntSecurity = Preferences.Get("visIntSecurity", "0");
                    string intSecurity = visIntSecurity == "1" ? ";Integrated Security=True" : "";
                    // Passing by ref lets GetConnectionData replace the server, user and password,
                    // just as in LoadItemsList.
                    clsDbase.GetConnectionData(ref sServerName, ref sUserName, ref sPassword);
                    conString = "Data Source=" + sServerName + ";Initial Catalog = " + sDatabaseName + ";User Id ="
                        + sUserName + ";Password =" + sPassword + ";Connection Timeout=" + GetTimeOut().ToString() + intSecurity;
                    // The using blocks close the reader, command and connection even when a row
                    // throws. That exception then goes to the outer catch, with the rows read so
                    // far kept in the list.
                    using (System.Data.SqlClient.SqlConnection aCon = new System.Data.SqlClient.SqlConnection(conString))
                    {
                        aCon.Open();
                        using (SqlCommand command = new SqlCommand(strSQL, aCon))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                // Columns are read by name from SELECT *, so the table must have
                                // every column listed here. A missing one throws and ends the loop
                                // through the outer catch.
                                while (reader.Read())
                                {
                                    clsItemPriceList objPrice = new clsItemPriceList();
                                    objPrice.Aid = clsDbase.ToInt32(reader["Aid"]);
                                    objPrice.Did = clsDbase.ToInt32(reader["Did"]);
                                    objPrice.Mid = clsDbase.ToInt32(reader["Mid"]);
                                    objPrice.Uid = clsDbase.ToInt32(reader["Uid"]);
                                    objPrice.Bid = clsDbase.ToInt32(reader["BranchID"]);
                                    objPrice.Ord = clsDbase.ToInt32(reader["Ord"]);
                                    objPrice.Number = clsDbase.ToString(reader["Number"]);
                                    objPrice.Code = clsDbase.ToString(reader["Code"]);
                                    objPrice.Name = clsDbase.ToString(reader["Name"]);
                                    objPrice.UnitName = clsDbase.ToString(reader["UnitName"]);
                                    objPrice.Price = clsDbase.ToDouble(reader["Price"]);
                                    objPrice.PriceDn = clsDbase.ToDouble(reader["PriceDn"]);
                                    objPrice.PriceUp = clsDbase.ToDouble(reader["PriceUp"]);
                                    objPrice.Discount = clsDbase.ToDouble(reader["Discount"]);
                                    _PriceItemList.Add(objPrice);
                                }
                            }
                        }
                    }
                }
                return _PriceItemList;
            }
            catch (Exception ex)
            {
                // Before the message is shown, specific substrings in it are swapped for the
                // generic labels "Server 3", "User" and "Pass".
                string sMessage = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("YOUR_SQL_USER", "User").Replace("YOUR_SQL_PASSWORD", "Pass");
                // The alert is awaited on the current MainPage. The method then returns the list,
                // which holds whatever rows were added before the error.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", sMessage, "Ok");
                return _PriceItemList;
            }
        }
    }
}

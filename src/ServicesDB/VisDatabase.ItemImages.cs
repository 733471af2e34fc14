/*
 * Reads sellable items and their stored images from a SQL Server database, using connection
 * settings kept in device Preferences. Both methods build the connection string the same way,
 * routing the server name, user and password through clsDbase.GetConnectionData first.
 * LoadItemsWithImagesList runs two lookups that shape its main query. One reads a sale setting
 * that picks the price column. The other reads a branch setting that picks which branch's price
 * rows are joined. It leaves each item's Image empty; LoadItemsImageList returns images
 * separately, keyed by Mid. On a database failure either method shows an alert and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;
using lanreTor.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Builds the item list in three steps on one open connection: read the price-column
        /// selector, read the branch approval flag, then run the item query and map every row to a
        /// VisMobileItem. Each of the two lookups has its own empty catch, so if one fails its
        /// variable stays 0 and the main query still runs with the default price and branch choice.
        /// The result is the filled list, or null when the connection or main query throws.
        /// </summary>
        public async Task<List<VisMobileItem>> LoadItemsWithImagesList()
        {
            try
            {
                List<VisMobileItem> dataList = new List<VisMobileItem>();


                // Set by the branch lookup below; together with lid it decides whether
                // branch-specific price rows are used.
                int bid = 0;
                // Sale record id read from Preferences; the selector lookup runs only when it is
                // positive.
                int stid = 0;
                // Branch id from Preferences; stays 0 when the preference is missing or conversion
                // throws.
                int lid = 0;
                // Price-column selector read from the sale record; 0 means the plain Price column
                // is used for every item.
                int decication = 0;
                string Server_Name = "";
                string ServerData_Name = "";
                string SQL_User = "";
                string SQL_Password = "";
                string strSql;
                try
                {
                    Server_Name = Preferences.Get("visServerName", "");
                    ServerData_Name = Preferences.Get("visServerDataName", "");
                    SQL_User = Preferences.Get("visSqlName", "");
                    SQL_Password = Preferences.Get("visSqlPassword", "");
                }
                catch (Exception ex)
                {
                }
                try
                {
                    // The default here is an empty string, unlike SalePropId below, so the result
                    // depends on how clsDbase.ToInt32 treats empty text; any exception leaves lid
                    // at 0.
                    lid = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
                }
                catch (Exception ex)
                {

                }
                // Integrated Security is appended only when the stored flag is exactly "1"; any
                // other value, including a missing setting, leaves it out.
                string IntSecurity = (Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "");
                try
                {
                    // The three values are passed by ref, so GetConnectionData can replace what
                    // was read from Preferences before the string is built; the database name is
                    // not passed and is used as read.
                    clsDbase.GetConnectionData(ref Server_Name, ref SQL_User, ref SQL_Password);
                    // The timeout comes from GetTimeOut(), and the optional Integrated Security
                    // part is added last.
                    var connectionString = ("Data Source=" + Server_Name + ";Initial Catalog = " + ServerData_Name + ";User Id =" + SQL_User + ";Password =" + SQL_Password + ";Connection Timeout=" + GetTimeOut() + IntSecurity);
                    using (SqlConnection cn = new SqlConnection(connectionString))
                    {
                        // Open is synchronous, so the caller waits for the connection even though
                        // the method is async.
                        cn.Open();
                        try
                        {
                            stid = clsDbase.ToInt32(Preferences.Get("SalePropId", "0"));
                            if (stid > 0)
                            {
                                // TOP(1) with no ORDER BY takes whichever matching row the server
                                // returns first; when no row matches, decication stays 0.
                                strSql = "SELECT TOP(1) Opt2 FROM  tblPropInvoice WHERE ZPRID =" + stid;
                                using (SqlCommand command = new SqlCommand(strSql, cn))
                                {
                                    using (SqlDataReader dr = command.ExecuteReader())
                                    {
                                        if (dr.Read())
                                        {
                                            // This value chooses the price column for every item
                                            // in the row loop below.
                                            decication = clsDbase.ToInt32(dr["Opt2"]);
                                        }

                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                        }
                        try
                        {
                            if (lid > 0)
                            {
                                // Reads the branch's approval flag. A non-zero value makes the
                                // main query use this branch's own price rows.
                                strSql = "SELECT TOP(1) PriceApproval FROM tblBranch WHERE Bid =" + lid;
                                using (SqlCommand command = new SqlCommand(strSql, cn))
                                {
                                    using (SqlDataReader dr = command.ExecuteReader())
                                    {
                                        if (dr.Read())
                                        {
                                            bid = clsDbase.ToInt32(dr["PriceApproval"]);
                                        }

                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                        }

                        // The shared price rows (BranchId=0) are used unless both a branch is set
                        // and its flag is non-zero. For example, lid 5 with PriceApproval 1 joins
                        // rows where BranchId=5, while lid 5 with PriceApproval 0 joins the
                        // BranchId=0 rows.
                        if (lid == 0 || bid == 0)
                        {
                            // The INNER JOINs keep only items that have a price row for the chosen
                            // branch, a unit row and a class row. Only IsMat values 1, 2, 15 and
                            // 50 are returned, sorted by the two name columns. Price is an alias
                            // of p.Price4.
                            strSql = @"SELECT DISTINCT i.Mid as Id, i.ANa as NameOther, i.ENa as NameEnglish, i.Note as Description, i.Code as ItemCode, i.CATID as CategoryId, 
                                      p.Price4 as Price, i.UID as UnitId, u.ANa as UnitNameOther, u.ENa as UnitNameEnglish, i.TaxRate as Tax, 
                                      i.Opt1 as TblMatsOpt1, i.Opt2 as TblMatsOpt2, p.Price1 as Price1, p.Price2 as Price2, p.Price3 as Price3, p.Price4 as Price4, 
                                      p.Price5 as Price5, p.Price6 as Price6, p.Price7 as Price7, p.Price8 as Price8, p.Price9 as Price9, p.Price10 as Price10,
                                      p.Price11 as Price11, p.Price12 as Price12, i.UID as UID, i.UID2 as UID2, i.TaxRate, i.TaxRate2, i.TaxKind, i.TaxKind2, i.CH, i.CU2, 
                                      i.WIDin, i.WIDout, i.SaleDis, c.Opt2 as matClass, i.Discount1, i.Discount2, i.Discount3, i.Discount4, p.PriceDn, p.PriceUp,
                                      i.XCenter, i.XCenterList
                                FROM tblMats i INNER JOIN tblMatPrices p ON i.MID = p.MID AND p.BranchId=0 JOIN tblUnits u ON u.UID = i.UID INNER JOIN tblMatClass c ON i.CLAID = c.CLAID 
                                WHERE i.IsMat IN(1,2,15,50)
                                ORDER BY i.ANa, i.ENa";

                        }
                        else
                        {
                            // Same query as the shared-price branch, except that {0} is replaced
                            // by lid so that branch's price rows are joined.
                            strSql = string.Format(@"SELECT DISTINCT i.Mid as Id, i.ANa as NameOther, i.ENa as NameEnglish, i.Note as Description, i.Code as ItemCode, i.CATID as CategoryId, 
                                      p.Price4 as Price, i.UID as UnitId, u.ANa as UnitNameOther, u.ENa as UnitNameEnglish, i.TaxRate as Tax, 
                                      i.Opt1 as TblMatsOpt1, i.Opt2 as TblMatsOpt2, p.Price1 as Price1, p.Price2 as Price2, p.Price3 as Price3, p.Price4 as Price4, 
                                      p.Price5 as Price5, p.Price6 as Price6, p.Price7 as Price7, p.Price8 as Price8, p.Price9 as Price9, p.Price10 as Price10,
                                      p.Price11 as Price11, p.Price12 as Price12, i.UID as UID, i.UID2 as UID2, i.TaxRate, i.TaxRate2, i.TaxKind, i.TaxKind2, i.CH, i.CU2, 
                                      i.WIDin, i.WIDout, i.SaleDis, c.Opt2 as matClass, i.Discount1, i.Discount2, i.Discount3, i.Discount4, p.PriceDn, p.PriceUp,
                                      i.XCenter, i.XCenterList  
                                FROM tblMats i INNER JOIN tblMatPrices p ON i.MID = p.MID AND p.BranchId={0} JOIN tblUnits u ON u.UID = i.UID INNER JOIN 
                                tblMatClass c ON i.CLAID = c.CLAID 
                                WHERE i.IsMat IN(1,2,15,50)
                                ORDER BY i.ANa, i.ENa", lid);
                        }


                        using (SqlCommand command = new SqlCommand(strSql, cn))
                        {
                            using (SqlDataReader dr = command.ExecuteReader())
                            {
                                // Each row becomes one VisMobileItem and is appended in query
                                // order, so the list stays sorted by name.
                                while (dr.Read())
                                {
                                    VisMobileItem dataTableMobItem;
                                    dataTableMobItem = new VisMobileItem();
                                    dataTableMobItem.Id = clsDbase.ToInt32(dr["Id"]);
                                    dataTableMobItem.NameEnglish = clsDbase.ToString(dr["NameEnglish"]);
                                    dataTableMobItem.NameOther = clsDbase.ToString(dr["NameOther"]);
                                    // FullName takes the other-language name when
                                    // clsCommon.IsArabic is set, and the English name otherwise.
                                    dataTableMobItem.FullName = clsCommon.IsArabic ? dataTableMobItem.NameOther : dataTableMobItem.NameEnglish;
                                    dataTableMobItem.Description = clsDbase.ToString(dr["Description"]);
                                    dataTableMobItem.ItemCode = clsDbase.ToString(dr["ItemCode"]);
                                    dataTableMobItem.CategoryId = clsDbase.ToInt32(dr["CategoryId"]);
                                    // Picks the selling price from the selector. Zero or negative
                                    // values use Price. Positive values map to a fixed column: 3
                                    // gives Price6 and 8 gives Price2. Any value not listed, such
                                    // as 13, falls to the default and uses Price. Since Price is
                                    // the Price4 column, selectors 1, 9, 10, 12 and the default
                                    // all give the same value.
                                    if (decication > 0)
                                    {
                                        switch (decication)
                                        {
                                            case 0:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price"]);
                                                break;
                                            case 1:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price4"]);
                                                break;
                                            case 2:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price3"]);
                                                break;
                                            case 3:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price6"]);
                                                break;
                                            case 4:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price7"]);
                                                break;
                                            case 5:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price1"]);
                                                break;
                                            case 6:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price5"]);
                                                break;
                                            case 7:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price8"]);
                                                break;
                                            case 8:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price2"]);
                                                break;
                                            case 9:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price"]);
                                                break;
                                            case 10:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price"]);
                                                break;
                                            case 11:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price9"]);
                                                break;
                                            case 12:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price"]);
                                                break;
                                            default:
                                                dataTableMobItem.Price = clsCommon.ToDouble(dr["Price"]);
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        dataTableMobItem.Price = clsCommon.ToDouble(dr["Price"]);
                                    }
                                    // Images are not loaded here; they come from
                                    // LoadItemsImageList, matched by item id.
                                    dataTableMobItem.Image = "";
                                    dataTableMobItem.UnitId = clsDbase.ToInt32(dr["UnitId"]);
                                    dataTableMobItem.UnitNameEnglish = clsDbase.ToString(dr["UnitNameEnglish"]);
                                    dataTableMobItem.UnitNameOther = clsDbase.ToString(dr["UnitNameOther"]);
                                    dataTableMobItem.Tax = clsCommon.ToDouble(dr["Tax"]);
                                    dataTableMobItem.TblMatsOpt1 = clsDbase.ToInt32(dr["TblMatsOpt1"]);
                                    dataTableMobItem.TblMatsOpt2 = clsDbase.ToInt32(dr["TblMatsOpt2"]);
                                    // All twelve price levels are copied as well, whichever one
                                    // was chosen as Price above.
                                    dataTableMobItem.Price1 = clsCommon.ToDouble(dr["Price1"]);
                                    dataTableMobItem.Price2 = clsCommon.ToDouble(dr["Price2"]);
                                    dataTableMobItem.Price3 = clsCommon.ToDouble(dr["Price3"]);
                                    dataTableMobItem.Price4 = clsCommon.ToDouble(dr["Price4"]);
                                    dataTableMobItem.Price5 = clsCommon.ToDouble(dr["Price5"]);
                                    dataTableMobItem.Price6 = clsCommon.ToDouble(dr["Price6"]);
                                    dataTableMobItem.Price7 = clsCommon.ToDouble(dr["Price7"]);
                                    dataTableMobItem.Price8 = clsCommon.ToDouble(dr["Price8"]);
                                    dataTableMobItem.Price9 = clsCommon.ToDouble(dr["Price9"]);
                                    dataTableMobItem.Price10 = clsCommon.ToDouble(dr["Price10"]);
                                    dataTableMobItem.Price11 = clsCommon.ToDouble(dr["Price11"]);
                                    dataTableMobItem.Price12 = clsCommon.ToDouble(dr["Price12"]);
                                    dataTableMobItem.PriceDn = clsCommon.ToDouble(dr["PriceDn"]);
                                    dataTableMobItem.PriceUp = clsCommon.ToDouble(dr["PriceUp"]);
                                    // UID repeats the UnitId value, since the query selects i.UID
                                    // under both aliases.
                                    dataTableMobItem.UID = clsDbase.ToInt32(dr["UID"]);
                                    dataTableMobItem.UID2 = clsDbase.ToInt32(dr["UID2"]);
                                    dataTableMobItem.TaxRate = clsCommon.ToDouble(dr["TaxRate"]);
                                    dataTableMobItem.TaxRate2 = clsCommon.ToDouble(dr["TaxRate2"]);
                                    dataTableMobItem.TaxKind = clsDbase.ToInt32(dr["TaxKind"]);
                                    dataTableMobItem.TaxKind2 = clsDbase.ToInt32(dr["TaxKind2"]);
                                    // The query returns this column as CH; SqlDataReader's name
                                    // lookup falls back to a case-insensitive match, so "Ch" finds
                                    // it.
                                    dataTableMobItem.GetCh = clsCommon.ToDouble(dr["Ch"]);
                                    dataTableMobItem.GetCu = clsCommon.ToDouble(dr["CU2"]);
                                    dataTableMobItem.GetWIDin = clsDbase.ToInt32(dr["WIDin"]);
                                    dataTableMobItem.GetWIDout = clsDbase.ToInt32(dr["WIDout"]);
                                    dataTableMobItem.GetSaleDis = clsCommon.ToDouble(dr["SaleDis"]);
                                    // MatClass comes from the class table's Opt2, joined on CLAID.
                                    dataTableMobItem.MatClass = clsCommon.ToInt32(dr["matClass"]);
                                    dataTableMobItem.Discount1 = clsCommon.ToDouble(dr["Discount1"]);
                                    dataTableMobItem.Discount2 = clsCommon.ToDouble(dr["Discount2"]);
                                    dataTableMobItem.Discount3 = clsCommon.ToDouble(dr["Discount3"]);
                                    dataTableMobItem.Discount4 = clsCommon.ToDouble(dr["Discount4"]);
                                    dataTableMobItem.XCenter = clsDbase.ToString(dr["XCenter"]);
                                    dataTableMobItem.XCenterList = clsDbase.ToString(dr["XCenterList"]);
                                    dataList.Add(dataTableMobItem);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Certain connection-related text in the exception message is swapped for
                    // generic labels before the message is shown to the user.
                    var matches = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                    // The alert is awaited before returning, so the caller gets its result only
                    // after the user dismisses it.
                    await Application.Current.MainPage.DisplayAlert("Error saving", matches, "Ok");
                    // Any rows read before the failure are dropped, and the caller receives null
                    // rather than a partial list.
                    dataList = null;
                }
                // Returns the list, which may be empty when no rows matched, or null after a
                // reported failure.
                return await Task.FromResult(dataList);

            }
            catch (Exception ex)
            {
                // Reached only if something throws outside the database block, for example while
                // showing the alert; no alert is shown on this path.
                return null;
            }

        }



        /// <summary>
        /// Loads every stored item image as Mid/Image pairs, using the same settings and connection
        /// steps as LoadItemsWithImagesList. The result is the list, or null after an alert when
        /// the database work throws.
        /// </summary>
        public async Task<List<VisMobileMatImages>> LoadItemsImageList()
        {
            try
            {
                List<VisMobileMatImages> dataList = new List<VisMobileMatImages>();

                var Server_Name = "";
                var ServerData_Name = "";
                var SQL_User = "";
                var SQL_Password = "";
                try
                {
                    Server_Name = Preferences.Get("visServerName", "");
                    ServerData_Name = Preferences.Get("visServerDataName", "");
                    SQL_User = Preferences.Get("visSqlName", "");
                    SQL_Password = Preferences.Get("visSqlPassword", "");


                    int lid = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));


                }
                catch (Exception ex)
                {

                }


                // Same rule as the item query: Integrated Security is added only when the flag is
                // "1".
                var IntSecurity = (Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "");

                try
                {
                    // May replace the server name, user and password before the connection string
                    // is built, just as in the item loader.
                    clsDbase.GetConnectionData(ref Server_Name, ref SQL_User, ref SQL_Password);
                    var connectionString = ("Data Source=" + Server_Name + ";Initial Catalog = " + ServerData_Name + ";User Id =" + SQL_User + ";Password =" + SQL_Password + ";Connection Timeout=" + GetTimeOut() + IntSecurity);

                    using (SqlConnection cn = new SqlConnection(connectionString))
                    {
                        cn.Open();

                        // Skips rows whose Image is NULL or has zero length once cast to
                        // VARCHAR(MAX). Every returned entry therefore has image text, and rows
                        // come back in no set order.
                        string strSql = @"SELECT Mid, [Image] FROM tblMatImage WHERE NOT Image IS NULL AND LEN(CAST(Image AS VARCHAR(MAX))) > 0;";

                        using (SqlCommand command = new SqlCommand(strSql, cn))
                        {
                            using (SqlDataReader dr = command.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    VisMobileMatImages dataTableMobItem;
                                    dataTableMobItem = new VisMobileMatImages();
                                    // Mid is the item id that matches VisMobileItem.Id from the
                                    // item query.
                                    dataTableMobItem.Mid = clsDbase.ToInt32(dr["Mid"]);
                                    // The image column is read as text through clsDbase.ToString
                                    // and stored unchanged.
                                    dataTableMobItem.Image = clsDbase.ToString(dr["Image"]);
                                    dataList.Add(dataTableMobItem);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Same message rewrite and alert as the item loader before the list is
                    // discarded.
                    var matches = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("SQL_USER_PLACEHOLDER", "User").Replace("SQL_PASSWORD_PLACEHOLDER", "Pass");
                    await Application.Current.MainPage.DisplayAlert("Error saving", matches, "Ok");
                    dataList = null;
                }
                // Returns all images found, an empty list when none qualify, or null after a
                // reported failure.
                return await Task.FromResult(dataList);

            }
            catch (Exception ex)
            {
                // Covers failures outside the database block; the caller gets null with no alert.
                return null;
            }

        }
    }
}

/*
 * Loads the items offered on a sale invoice. GetItems reads the branch and sale-property ids from
 * preferences, looks up the property's price option and the branch's price approval, and builds
 * the item query with GetItemsQuery. The local DatabaseManager is tried first. Only when it yields
 * no table, or throws, does GetItems open a SQL Server connection from stored preferences and
 * repeat the lookups there. Both paths map each row through ReadItem, which also picks the item's
 * price column. Errors are shown in an alert, and whatever was collected so far is returned.
 */
namespace lanreTor.ServicesDB
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using Acr.UserDialogs;

    using SQLite;
    using System.Data.SqlClient;

    using lanreTor.Services;
    using System.Data;
    using System.Data.Common;
    using lanreTor.Models;

    /// <summary>
    /// Visual database.
    /// </summary>
    public partial class VisDatabase : IVisDatabase
    {
        #region Sale invoice #################################
        /// <summary>
        /// The result is never null; on error it holds only the rows read before the failure.
        /// </summary>
        public async Task<List<VisMobileItem>> GetItems()
        {
            List<VisMobileItem> result = new List<VisMobileItem>();

            // Zero values mean no branch, no price approval and the default price column.
            int oldBId = 0;
            int priceApproval = 0;
            int prop = 0;
            int propOption = 0;

            string serverName = "";
            string dataName = "";
            string sqlName = "";
            string sqlPassword = "";
            string strSQL = "";

            try
            {
                // If either conversion throws, both ids stay 0 and the general price list is used.
                oldBId = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
                prop = clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("SalePropId", "0"));
            }
            catch (Exception) { }

            DataTable dt = new DataTable();
            // done becomes true as soon as the local query returns a table, even an empty one. An
            // empty local item table therefore does not trigger the online fallback.
            bool done = false;

            try
            {
                // step 1 Try the local database first
                strSQL = "SELECT TOP(1) Opt2 FROM  tblPropInvoice WHERE ZPRID =" + prop;
                DatabaseManager dSet = DatabaseManager.Instance;
                dt = dSet.GetData(strSQL);
                if (dt != null && dt.Rows.Count > 0)
                {
                    propOption = clsDbase.ToInt32(dt.Rows[0]["Opt2"]);
                }

                if (dt != null)
                {
                    // The table is cleared before the branch lookup reuses dt.
                    dt.Clear();
                }

                // Price approval is looked up only for a known branch. Otherwise it stays 0 and
                // the general list is used.
                if (oldBId > 0)
                {
                    strSQL = "SELECT TOP(1) PriceApproval FROM tblBranch WHERE Bid =" + oldBId;
                    dt = dSet.GetData(strSQL);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        priceApproval = clsDbase.ToInt32(dt.Rows[0]["PriceApproval"]);
                    }
                }

                strSQL = GetItemsQuery(oldBId, priceApproval);

                try
                {
                    dt = dSet.GetData(strSQL);
                    if (dt != null)
                    {
                        done = true;
                        foreach (DataRow row in dt.Rows)
                        {
                            // The row indexer is passed as a lambda, so the local DataRow path and
                            // the online SqlDataReader path share one mapping.
                            VisMobileItem item = ReadItem(name => row[name], propOption);

                            if (result == null)
                            {
                                result = new List<VisMobileItem>();
                            }

                            result.Add(item);
                        }
                    }
                }
                catch (Exception) { }

                // The online step runs only when the local step produced no table, whether it
                // returned null or threw inside the inner try.
                if (!done)
                {
                    // step 2 Check the ONLINE connection if it is setup
                    serverName = Xamarin.Essentials.Preferences.Get("visServerName", "");
                    dataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
                    sqlName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
                    sqlPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
                    // Integrated security is added to the connection string only when the stored
                    // preference is "1".
                    string isIntS = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

                    // The server, user and password are passed by ref, so GetConnectionData can
                    // replace the stored values before they go into the connection string.
                    clsDbase.GetConnectionData(ref serverName, ref sqlName, ref sqlPassword);

                    using (var conn3 = new SqlConnection($"Data Source={serverName};Initial Catalog = {dataName};User Id ={sqlName};Password ={sqlPassword};Connection Timeout={this.GetTimeOut()}{isIntS}"))
                    {
                        // A failed Open goes to the outer catch, which shows the alert and returns
                        // the empty list.
                        conn3.Open();

                        // Each lookup has its own try, so a failure keeps the earlier propOption
                        // or priceApproval, which may be the value already read from the local
                        // database.
                        try
                        {
                            if (prop > 0)
                            {
                                strSQL = "SELECT TOP(1) Opt2 FROM  tblPropInvoice WHERE ZPRID =" + prop;

                                using (SqlCommand cmd = new SqlCommand(strSQL, conn3))
                                {
                                    using (SqlDataReader reader = cmd.ExecuteReader())
                                    {
                                        if (reader.Read())
                                        {
                                            propOption = clsDbase.ToInt32(reader["Opt2"]);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }

                        try
                        {
                            if (oldBId > 0)
                            {
                                strSQL = "SELECT TOP(1) PriceApproval FROM tblBranch WHERE Bid =" + oldBId;

                                using (SqlCommand cmd = new SqlCommand(strSQL, conn3))
                                {
                                    using (SqlDataReader reader = cmd.ExecuteReader())
                                    {
                                        if (reader.Read())
                                        {
                                            priceApproval = clsDbase.ToInt32(reader["PriceApproval"]);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception) { }

                        strSQL = GetItemsQuery(oldBId, priceApproval);

                        // The item query has no inner try. A failure midway goes to the outer
                        // catch, and the rows added before it stay in result.
                        using (SqlCommand cmd = new SqlCommand(strSQL, conn3))
                        {
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    result.Add(ReadItem(name => reader[name], propOption));
                                }
                            }
                        }
                    }
                }

                // No real asynchronous work is done on this path; the list is wrapped in a
                // completed task.
                return await Task.FromResult<List<VisMobileItem>>(result);
            }
            catch (Exception cmd)
            {
                // Fixed fragments of the exception text are replaced with generic labels before
                // the message is shown.
                string message = cmd.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER_PLACEHOLDER>", "User").Replace("<SQL_PASSWORD_PLACEHOLDER>", "Pass");
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", message, "Ok");

                return await Task.FromResult<List<VisMobileItem>>(result);
            }
        }

        /// <summary>
        /// Builds the sale items query for the branch price list, or the general list when the branch has no price approval.
        /// </summary>
        private static string GetItemsQuery(int oldBId, int priceApproval)
        {
            // A branch's own prices are used only when both a branch id and a non-zero price
            // approval are present. For example, oldBId 7 with approval 1 joins prices where
            // BranchId = 7, and oldBId 7 with approval 0 joins BranchId = 0. The inner join drops
            // items that have no price row for the chosen branch.
            if (oldBId == 0 || priceApproval == 0)
            {
                return @"SELECT DISTINCT i.Mid as Id, i.ANa as NameOther, i.ENa as NameEnglish, i.Note as Description, i.Code as ItemCode, i.CATID as CategoryId, 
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

            // The branch id is an int formatted into the query, so only a number goes into the
            // BranchId filter.
            return string.Format(@"SELECT DISTINCT i.Mid as Id, i.ANa as NameOther, i.ENa as NameEnglish, i.Note as Description, i.Code as ItemCode, i.CATID as CategoryId, 
                                      p.Price4 as Price, i.UID as UnitId, u.ANa as UnitNameOther, u.ENa as UnitNameEnglish, i.TaxRate as Tax, 
                                      i.Opt1 as TblMatsOpt1, i.Opt2 as TblMatsOpt2, p.Price1 as Price1, p.Price2 as Price2, p.Price3 as Price3, p.Price4 as Price4, 
                                      p.Price5 as Price5, p.Price6 as Price6, p.Price7 as Price7, p.Price8 as Price8, p.Price9 as Price9, p.Price10 as Price10,
                                      p.Price11 as Price11, p.Price12 as Price12, i.UID as UID, i.UID2 as UID2, i.TaxRate, i.TaxRate2, i.TaxKind, i.TaxKind2, i.CH, i.CU2, 
                                      i.WIDin, i.WIDout, i.SaleDis, c.Opt2 as matClass, i.Discount1, i.Discount2, i.Discount3, i.Discount4, p.PriceDn, p.PriceUp,
                                      i.XCenter, i.XCenterList  
                                FROM tblMats i INNER JOIN tblMatPrices p ON i.MID = p.MID AND p.BranchId={0} JOIN tblUnits u ON u.UID = i.UID INNER JOIN 
                                tblMatClass c ON i.CLAID = c.CLAID 
                                WHERE i.IsMat IN(1,2,15,50)
                                ORDER BY i.ANa, i.ENa", oldBId);
        }

        /// <summary>
        /// Reads one sale item from a query row, taking the price column chosen by the invoice property option.
        /// </summary>
        private static VisMobileItem ReadItem(Func<string, object> field, int propOption)
        {
            // Maps the invoice option to a price column. For example, 2 reads Price3 and 11 reads
            // Price9. Any other value, such as 0, 9 or 10, reads "Price", which both queries alias
            // from Price4, so option 1 and the default give the same value.
            string priceField;
            switch (propOption)
            {
                case 1:
                    priceField = "Price4";
                    break;
                case 2:
                    priceField = "Price3";
                    break;
                case 3:
                    priceField = "Price6";
                    break;
                case 4:
                    priceField = "Price7";
                    break;
                case 5:
                    priceField = "Price1";
                    break;
                case 6:
                    priceField = "Price5";
                    break;
                case 7:
                    priceField = "Price8";
                    break;
                case 8:
                    priceField = "Price2";
                    break;
                case 11:
                    priceField = "Price9";
                    break;
                default:
                    priceField = "Price";
                    break;
            }

            VisMobileItem item = new VisMobileItem();
            item.Id = clsDbase.ToInt32(field("Id"));
            item.NameEnglish = clsDbase.ToString(field("NameEnglish"));
            item.NameOther = clsDbase.ToString(field("NameOther"));
            // FullName follows the language flag at read time; it does not change if the language
            // is switched later.
            item.FullName = clsCommon.IsArabic ? item.NameOther : item.NameEnglish;
            item.Description = clsDbase.ToString(field("Description"));
            item.ItemCode = clsDbase.ToString(field("ItemCode"));
            item.CategoryId = clsDbase.ToInt32(field("CategoryId"));
            item.Price = clsCommon.ToDouble(field(priceField));
            // Image is always an empty string here; no image column is read.
            item.Image = "";
            item.UnitId = clsDbase.ToInt32(field("UnitId"));
            item.UnitNameEnglish = clsDbase.ToString(field("UnitNameEnglish"));
            item.UnitNameOther = clsDbase.ToString(field("UnitNameOther"));
            item.Tax = clsCommon.ToDouble(field("Tax"));
            item.TblMatsOpt1 = clsDbase.ToInt32(field("TblMatsOpt1"));
            item.TblMatsOpt2 = clsDbase.ToInt32(field("TblMatsOpt2"));
            item.Price1 = clsCommon.ToDouble(field("Price1"));
            item.Price2 = clsCommon.ToDouble(field("Price2"));
            item.Price3 = clsCommon.ToDouble(field("Price3"));
            item.Price4 = clsCommon.ToDouble(field("Price4"));
            item.Price5 = clsCommon.ToDouble(field("Price5"));
            item.Price6 = clsCommon.ToDouble(field("Price6"));
            item.Price7 = clsCommon.ToDouble(field("Price7"));
            item.Price8 = clsCommon.ToDouble(field("Price8"));
            item.Price9 = clsCommon.ToDouble(field("Price9"));
            item.Price10 = clsCommon.ToDouble(field("Price10"));
            item.Price11 = clsCommon.ToDouble(field("Price11"));
            item.Price12 = clsCommon.ToDouble(field("Price12"));
            item.PriceDn = clsCommon.ToDouble(field("PriceDn"));
            item.PriceUp = clsCommon.ToDouble(field("PriceUp"));
            item.UID = clsDbase.ToInt32(field("UID"));
            item.UID2 = clsDbase.ToInt32(field("UID2"));
            item.TaxRate = clsCommon.ToDouble(field("TaxRate"));
            item.TaxRate2 = clsCommon.ToDouble(field("TaxRate2"));
            item.TaxKind = clsDbase.ToInt32(field("TaxKind"));
            item.TaxKind2 = clsDbase.ToInt32(field("TaxKind2"));
            // The column name here differs in case from the CH column in the query. The lookup
            // relies on the row and reader indexers matching names without regard to case.
            item.GetCh = clsCommon.ToDouble(field("Ch"));
            item.GetCu = clsCommon.ToDouble(field("CU2"));
            item.GetWIDin = clsDbase.ToInt32(field("WIDin"));
            item.GetWIDout = clsDbase.ToInt32(field("WIDout"));
            item.GetSaleDis = clsCommon.ToDouble(field("SaleDis"));
            item.MatClass = clsCommon.ToInt32(field("matClass"));
            item.Discount1 = clsCommon.ToDouble(field("Discount1"));
            item.Discount2 = clsCommon.ToDouble(field("Discount2"));
            item.Discount3 = clsCommon.ToDouble(field("Discount3"));
            item.Discount4 = clsCommon.ToDouble(field("Discount4"));
            item.XCenter = clsDbase.ToString(field("XCenter"));
            item.XCenterList = clsDbase.ToString(field("XCenterList"));

            return item;
        }
        #endregion

        #region Purchase order


        #endregion
    }
}

/*
 * Collects per-session activity totals from a SQL Server database. LoadTransactionDataAsync reads
 * server, database and login settings from Preferences, passes three of them through
 * clsDbase.GetConnectionData, and builds a SqlClient connection string from the result. On one
 * open connection it runs eleven aggregate queries one after another, each filtered by SessionID.
 * Ten of them copy a count and a sum into a matching pair of fields on a VisTransactionsCount, and
 * the last copies only a count. On success the filled object is returned. On any exception an
 * alert is shown, and the object is returned holding only what the earlier queries had already
 * set.
 */
using Acr.UserDialogs;
using lanreTor.Models;
using System;
using System.Threading.Tasks;
using SQLite;
using System.Threading;
using Xamarin.Essentials;
using System.Data.SqlClient;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Each field pair on the result is filled by exactly one query, so the fields of any query
        /// that never ran keep their default values.
        /// </summary>
        public async Task<VisTransactionsCount> LoadTransactionDataAsync(int sid, int uid)
        {
            // The four VisMonthCount objects and the VisMonthSum are attached to the result but
            // never filled in this method, so callers get them exactly as their constructors left
            // them.
            VisTransactionsCount transactionCount = new VisTransactionsCount();
            VisMonthCount m1 = new VisMonthCount();
            VisMonthCount m2 = new VisMonthCount();
            VisMonthCount m3 = new VisMonthCount();
            VisMonthCount m4 = new VisMonthCount();
            VisMonthSum m5 = new VisMonthSum();
            transactionCount.SalesDetails = m1;
            transactionCount.SalesSumDetails = m5;
            transactionCount.RetSalesDetails = m2;
            transactionCount.PurchaseDetails = m3;
            transactionCount.RetPurchaseDetails = m4;
            int i;

            // i stays 0 on success and becomes 1 only in the catch block; the check after the
            // catch depends on it.
            i = 0;
            string comd, conString;

            conString = "";
            comd = "";


            String srvname, srvdataname, name, pass;
            srvname = "";
            srvdataname = "";
            name = "";
            pass = "";

            // Each setting falls back to an empty string when its key has never been stored.
            srvname = Preferences.Get("visServerName", "");
            srvdataname = Preferences.Get("visServerDataName", "");
            name = Preferences.Get("visSqlName", "");
            pass = Preferences.Get("visSqlPassword", "");
            try
            {
                clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception)
            {

            }
            String secur = "";
            // The suffix is added only when the stored value is exactly "1"; the default "0", or
            // any other value, gives an empty string. When Integrated Security=True is present,
            // SqlClient uses Windows authentication instead of the User Id and Password.
            secur = Preferences.Get("visIntSecurity", "0") == "1" == true ? ";Integrated Security=True" : "";
            try
            {
                // Only the server name, user and password are passed by reference, so whatever
                // this call leaves in them is what the connection string uses; the database name
                // is used as read from Preferences.
                clsDbase.GetConnectionData(ref srvname, ref name, ref pass);
                // For example, server S, database D, user u, password p and timeout T give "Data
                // Source=S;Initial Catalog = D;User Id =u;Password =p;Connection Timeout=T",
                // followed by the optional security suffix.
                conString = @"Data Source=" + srvname + ";Initial Catalog = " + srvdataname + ";User Id =" + name + ";Password =" + pass + ";Connection Timeout=" + GetTimeOut() + secur;
                using (SqlConnection cn = new SqlConnection(conString))
                {
                    // All queries share this one connection. Each reader is disposed by its using
                    // block before the next command runs, which matters because a connection
                    // without multiple active result sets allows only one open reader at a time.
                    await cn.OpenAsync();

                    comd = "SELECT COUNT(OID) AS Cnt, Sum(Total) as Tot FROM tblOrders WHERE IsDelete =0 AND OType = 36 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        // sid is sent as a parameter rather than concatenated into the SQL text.
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.BuyOrderCount = clsDbase.ToInt32(dr["Cnt"]);
                                transactionCount.BuyOrderCountTot = clsDbase.ToDouble(dr["Tot"]);

                            }
                        }
                    }

                    // Same shape as the query above, but OType 37 feeds the SaleOrder fields.
                    comd = "SELECT COUNT(OID) AS Cnt, Sum(Total) as Tot FROM tblOrders WHERE IsDelete =0 AND OType = 37 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.SaleOrderCount = clsDbase.ToInt32(dr["Cnt"]);
                                transactionCount.SaleOrderCountTot = clsDbase.ToDouble(dr["Tot"]);
                            }
                        }
                    }

                    // Transfers have no type filter, so every non-deleted transfer in the session
                    // counts toward the Trans1 fields.
                    comd = "SELECT COUNT(RID) AS Cnt, Sum(Total) as Tot FROM tblMatTransfer WHERE IsDelete =0 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.Trans1Count = clsDbase.ToInt32(dr["Cnt"]);
                                transactionCount.Trans1CountTot = clsDbase.ToDouble(dr["Tot"]);
                            }
                        }
                    }

                    // The total is computed per row as LTotal - Dis + TaxTotal and then summed.
                    // For example, LTotal 100, Dis 10 and TaxTotal 15 contribute 105, and two such
                    // rows give 210. A row in which any of the three columns is NULL yields NULL
                    // and is skipped by SUM. IType 20 feeds the Purchase fields.
                    comd = "SELECT COUNT(IID) AS Cnt, sum(LTotal - Dis + TaxTotal) AS Tot FROM tblBayInvoice WHERE IsDelete = 0 AND IType = 20 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.PurchaseCount = clsDbase.ToInt32(dr["Cnt"]);
                                transactionCount.PurchaseCountTot = clsDbase.ToDouble(dr["Tot"]);
                            }
                        }
                    }

                    // IType 21 in the same table feeds the RetPurchase fields.
                    comd = "SELECT COUNT(IID) AS Cnt, sum(LTotal - Dis + TaxTotal) AS Tot FROM tblBayInvoice WHERE IsDelete =0 AND IType = 21 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.RetPurchaseCount = clsDbase.ToInt32(dr["Cnt"]);
                                transactionCount.RetPurchaseCountTot = clsDbase.ToDouble(dr["Tot"]);
                            }
                        }
                    }

                    // Sale invoices use the same per-row total; IType 22 feeds the Sale fields and
                    // IType 23, below, feeds RetSale.
                    comd = "SELECT COUNT(IID) AS Cnt, sum(LTotal - Dis + TaxTotal) AS Tot FROM tblSaleInvoice WHERE IsDelete =0 AND IType = 22 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.SaleCount = clsDbase.ToInt32(dr["Cnt"]);
                                transactionCount.SaleCountTot = clsDbase.ToDouble(dr["Tot"]);
                            }
                        }
                    }

                    comd = "SELECT COUNT(IID) AS Cnt, sum(LTotal - Dis + TaxTotal) AS Tot FROM tblSaleInvoice WHERE IsDelete =0 AND IType = 23 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.RetSaleCount = clsDbase.ToInt32(dr["Cnt"]);
                                transactionCount.RetSaleCountTot = clsDbase.ToDouble(dr["Tot"]);
                            }
                        }
                    }
                    comd = "SELECT COUNT(EID) AS Cnt, sum(Total) AS Tot FROM tblEntry WHERE IsDelete =0 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.VEntryCount = clsDbase.ToInt32(dr["Cnt"]);
                                // The lowercase "tot" still finds the Tot column, because the
                                // reader's name lookup falls back to a case-insensitive match.
                                transactionCount.VEntryCountTot = clsDbase.ToDouble(dr["tot"]);
                            }
                        }
                    }

                    // PType 7 rows feed the VReceive fields and PType 8 rows, below, feed
                    // VPayment.
                    comd = "SELECT COUNT(PID) AS Cnt, sum(Total) AS Tot FROM tblTakePayment WHERE PType = 7 AND IsDelete =0 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.VReceiveCount = clsDbase.ToInt32(dr["Cnt"]);
                                transactionCount.VReceiveCountTot = clsDbase.ToDouble(dr["Tot"]);
                            }
                        }
                    }
                    comd = "SELECT COUNT(PID) AS Cnt, sum(Total) AS Tot FROM tblTakePayment WHERE PType = 8 AND IsDelete =0 AND SessionID= @sid ";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.VPaymentCount = clsDbase.ToInt32(dr["Cnt"]);
                                transactionCount.VPaymentCountTot = clsDbase.ToDouble(dr["Tot"]);
                            }
                        }
                    }
                    // Only a count is read here, with no IsDelete condition, so VVisitCount counts
                    // every visit row for the session and no total is set.
                    comd = "SELECT COUNT(VID) AS Cnt FROM tblDelegateVisits WHERE SessionID= @sid";
                    using (SqlCommand cmd = new SqlCommand(comd, cn))
                    {
                        cmd.Parameters.AddWithValue("@sid", sid);
                        using (SqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                transactionCount.VVisitCount = clsDbase.ToInt32(dr["Cnt"]);
                            }
                        }
                    }
                }
                // Reached only when every query has finished; the connection is already closed
                // because its using block has ended.
                return await Task.FromResult(transactionCount);
            }
            catch (Exception ex)
            {
                // Any exception from connecting or from a single query ends the whole run here;
                // the remaining queries are skipped, and the error is shown.
                i = 1;
                // Before display, the fixed server address and credential texts are replaced with
                // generic labels, and a message without them is shown unchanged. Awaiting the
                // alert keeps the method from returning until the user dismisses it.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass"), "Ok");
            }
            if (i == 1)
            {
                // After a failure the caller still gets a non-null object, with values from the
                // queries that completed before the exception and defaults for the rest, so a null
                // check cannot detect the failure.
                return await Task.FromResult(transactionCount);
            }
            else
            {
                transactionCount = null;
                return transactionCount;
            }
        }
    }
}

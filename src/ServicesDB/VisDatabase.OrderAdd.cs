/*
 * Saves one order to SQL Server as a header row plus its detail lines inside one transaction, and
 * returns the new order's identity or 0. AddOrderAsync first reads connection settings from
 * Preferences, gets an order number through NextOrderNumber, takes the main currency rate from
 * tblCList and checks the order GUID against existing orders. It then opens a connection and
 * inserts into tblOrders, reading back the identity. For each detail it inserts a tblOrderTaf row
 * and calls AddOrderQuant, SetOrderInternalQuant and SaveSerialData on that same connection and
 * transaction. AddSubCode runs once, and then the transaction commits.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Threading.Tasks;
using System.Resources;
using Xamarin.Essentials;
using System.Data.SqlClient;
using System.Data;
using lanreTor.Models;
using System.Text.Json;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Returns the tblOrders identity after a commit, or 0 when that identity is not positive
        /// or when either catch below runs. The caller's order is changed: GetONum and GetGUID are
        /// overwritten. The Preferences reads and NextOrderNumber run before the outer try, so
        /// exceptions raised there reach the caller instead of the alert.
        /// </summary>
        public async Task<int> AddOrderAsync(VisOrdersInfo order)
        {
            string StrConn = "";
            string strSelQuery = "";
            string tmpServer = "";
            string tmpServerData = "";
            string tmpSqlName = "";
            string tmpSqlPassword = "";
            string orderMaxNum;
            double FindPrice;
            int LastID = 0;
            List<VisAccounts> dataList = new List<VisAccounts>();
            // A missing preference yields an empty string, and that empty text goes into the
            // connection string unchanged.
            tmpServer = Preferences.Get("visServerName", "");
            tmpServerData = Preferences.Get("visServerDataName", "");
            tmpSqlName = Preferences.Get("visSqlName", "");
            tmpSqlPassword = Preferences.Get("visSqlPassword", "");
            try
            {
                int x = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception)
            {
            }
            string tmpIntSecurity = Preferences.Get("visIntSecurity", "0");
            // Only the stored value "1" appends Integrated Security. Any other value leaves only
            // the User Id and Password login.
            var strIntSecurity = tmpIntSecurity == "1" ? ";Integrated Security=True" : "";
            Guid t = Guid.NewGuid();
            DataTable r = new DataTable() { };
            // The number returned is stored back on the order and becomes the input to
            // getOrderMaxNum below. It receives GetBook as given, not the "A" default that the
            // header insert applies.
            order.GetONum = await NextOrderNumber(order.GetBook, order.GetTp, order.GetPropID, order.GetONum);
            // Only the first row returned is used, even if several rows are marked IsMain = 1.
            strSelQuery = "Select CID, Price, IsMain From tblCList Where IsMain = 1;";
            
            try
            {
                r = clsDbase.GetAnyDataTable(strSelQuery);
                if (r.Rows.Count >= 1)
                {
                    // When the order is already in the main currency, the divisor is the order's
                    // own rate. CValue / FindPrice is then 1, so MPrice equals Price.
                    if (clsDbase.ToInt32(r.Rows[0]["CID"]) == order.GetCID)
                    {
                        FindPrice = order.GetCValue;
                    }
                    else
                    {
                        // The main currency price is read as a double, so a stored rate keeps its
                        // fraction when it becomes the divisor.
                        FindPrice = r.Rows[0]["Price"] == DBNull.Value ? 0 : Convert.ToDouble(r.Rows[0]["Price"]);
                    }
                }
                else
                {
                    // With no main currency row, the order's own rate is used as the divisor, with
                    // the same effect as above.
                    FindPrice = order.GetCValue;
                }
                if (FindPrice <= 0)
                {
                    // A zero, negative or NULL rate becomes 1, so the division for MPrice never
                    // divides by zero. For example, a NULL price gives 0, which becomes 1, and
                    // MPrice then equals Price × CValue.
                    FindPrice = 1;
                }
                if (r != null)
                {
                    r.Clear();
                }
                // These locals capture the order's currency once; every detail line is priced with
                // the same CValue and FindPrice.
                var CID = order.GetCID;
                var CValue = order.GetCValue;
                if (FindPrice <= 0)
                {
                    FindPrice = 1;
                }


                // A caller-supplied GUID is kept so that a repeated save of the same order hits
                // the duplicate check. An empty GUID gets a fresh one.
                if (order.GetGUID != Guid.Empty)
                {
                    t = order.GetGUID;
                }
                else
                {
                    t = Guid.NewGuid();
                }
                // An order with this GUID already in the database stops the save here, before a
                // connection or transaction is opened; the outer catch shows the message and
                // returns 0.
                if (GetOrderFromGuid(t) > 0)
                {
                    throw new Exception("The transaction is exist ?");
                }
                // The GUID is written back before any connection opens, so the caller's object
                // carries it even when a later step fails.
                order.GetGUID = t;
                orderMaxNum = getOrderMaxNum(order.GetONum, order.GetBook, order.GetPropID, order.GetOtype);
                // A non-numeric result falls back to "1". This string is stored as @ONum and is
                // also handed to SaveSerialData for every line.
                if (!clsDbase.IsNumeric(orderMaxNum))
                {
                    orderMaxNum = "1";
                }
                //[[ فصل اسم البنك عن القاعدة ]]
                clsDbase.GetConnectionData(ref tmpServer, ref tmpSqlName, ref tmpSqlPassword);
                // Built from the server, user and password after GetConnectionData may have
                // rewritten them through its ref parameters. The database name comes straight from
                // Preferences, and the timeout comes from GetTimeOut.
                StrConn = "Data Source=" + tmpServer + ";Initial Catalog = "
                    + tmpServerData + ";User Id =" + tmpSqlName + ";"
                    + "Password =" + tmpSqlPassword + ";Connection Timeout=" + GetTimeOut() + strIntSecurity;
                using (SqlConnection con = new SqlConnection(StrConn))
                {
                    await con.OpenAsync();
                    // Every command below must set Transaction to tr, because SqlClient rejects a
                    // command on a connection with a pending local transaction when the command
                    // has no transaction. That shared transaction makes the header, lines and side
                    // records commit or fail together.
                    SqlTransaction tr = con.BeginTransaction();
                    try
                    {
                        using (SqlCommand command = con.CreateCommand())
                        {
                            command.Transaction = tr;
                            // Insert Master
                            strSelQuery = @"INSERT INTO tblOrders(
                                [GUID],[ONum],[AID],[OType],[ODate1],[ODate2],[Total],[LTotal],[MTotal],[TotQuant],[ODoc],[IsOrder],
                                [IsFinish],[Totweight],[IsStop],[IsReady],[Book],[MyNum],[CID],[DName],[SName],[CName],[PropID],[ProjID],
                                [DisTot],[Note],[Tag],[IsInternal],[MatTransID],[MatTransTg],[FUserID],[TUserID],[DState],[DRem],[BranchID],[Tp],
                                [SessionID],[DelegateID],[HowBill],[IsPending],[MyVersion],[IsBlocked],[AgentName],[Phone]
                            )VALUES(
                                @GUID ,@ONum ,@AID ,@OType ,@ODate1 ,@ODate2 ,@Total ,@LTotal ,@MTotal ,@TotQuant ,@ODoc ,@IsOrder, 
                                @IsFinish ,@Totweight ,@IsStop ,@IsReady ,@Book ,@MyNum ,@CID ,@DName ,@SName ,@CName ,@PropID ,@ProjID ,
                                @DisTot ,@Note ,@Tag ,@IsInternal ,@MatTransID ,@MatTransTg ,@FUserID ,@TUserID ,@DState ,@DRem ,@BranchID, @Tp,
                                @SessionID, @DelegateID,@HowBill,@IsPending,@MyVersion,@IsBlocked, @AgentName, @Phone );
                                SELECT CAST(SCOPE_IDENTITY() AS INT);
                                ";
                            // The batch runs the INSERT and then SELECT SCOPE_IDENTITY, so
                            // ExecuteScalarAsync returns the identity created by this insert only,
                            // not one created by another session.
                            command.CommandText = strSelQuery;
                            command.Parameters.AddWithValue("@GUID", order.GetGUID);
                            command.Parameters.AddWithValue("@ONum", orderMaxNum);
                            command.Parameters.AddWithValue("@AID", order.GetAID);
                            command.Parameters.AddWithValue("@OType", order.GetOtype);
                            command.Parameters.AddWithValue("@ODate1", Convert.ToDateTime(order.GetODate1));
                            command.Parameters.AddWithValue("@ODate2", Convert.ToDateTime(order.GetODate2));
                            command.Parameters.AddWithValue("@Total", order.GetTotal);
                            command.Parameters.AddWithValue("@Ltotal", order.GetLtotal);
                            command.Parameters.AddWithValue("@Mtotal", order.GetMtotal);
                            command.Parameters.AddWithValue("@TotQuant", order.GetTotQuant);
                            // A null or empty ODoc is stored as "A"; the Book parameter below does
                            // the same.
                            command.Parameters.AddWithValue("@ODoc", order.GetOdoc == string.Empty || order.GetOdoc == null ? "A" : order.GetOdoc);
                            command.Parameters.AddWithValue("@IsOrder", order.GetIsOrder);
                            command.Parameters.AddWithValue("@IsFinish", order.GetIsFinish);
                            command.Parameters.AddWithValue("@Totweight", order.GetTotWeight);
                            command.Parameters.AddWithValue("@IsStop", order.GetIsStop);
                            command.Parameters.AddWithValue("@IsReady", order.GetIsReady);
                            command.Parameters.AddWithValue("@Book", order.GetBook == string.Empty || order.GetBook == null ? "A" : order.GetBook);
                            command.Parameters.AddWithValue("@MyNum", order.GetMyNum);
                            command.Parameters.AddWithValue("@CID", order.GetCID);
                            // Empty or null names are stored as NULL rather than as empty strings;
                            // SName and CName follow the same rule.
                            command.Parameters.AddWithValue("@DName", (order.GetDName == string.Empty) || (order.GetDName == null) ? (object)DBNull.Value : order.GetDName);
                            command.Parameters.AddWithValue("@SName", (order.GetSName == string.Empty) || (order.GetSName == null) ? (object)DBNull.Value : order.GetSName);
                            command.Parameters.AddWithValue("@CName", (order.GetCName == string.Empty) || (order.GetCName == null) ? (object)DBNull.Value : order.GetCName);
                            command.Parameters.AddWithValue("@PropID", order.GetPropID);
                            command.Parameters.AddWithValue("@ProjID", order.GetProjId);
                            command.Parameters.AddWithValue("@DisTot", order.GetDis);
                            // The SqlDbType argument only becomes the parameter's first value and
                            // is overwritten at once by .Value. Null or empty text is sent as
                            // NULL, and the same pattern repeats for Tag, MatTransTg, DRem,
                            // MyVersion, Phone and AgentName.
                            command.Parameters.AddWithValue("@Note", System.Data.SqlDbType.VarChar).Value = order.GetNote != null && order.GetNote != string.Empty ? (object)order.GetNote : DBNull.Value;
                            command.Parameters.AddWithValue("@Tag", System.Data.SqlDbType.VarChar).Value = order.GetTag != null && order.GetTag != string.Empty ? (object)order.GetTag : DBNull.Value;
                            command.Parameters.AddWithValue("@IsInternal", order.GetIsInternal);
                            command.Parameters.AddWithValue("@MatTransID", order.GetMatTransId);
                            command.Parameters.AddWithValue("@MatTransTg", System.Data.SqlDbType.VarChar).Value = order.GetMatTransTg != null && order.GetMatTransTg != string.Empty ? (object)order.GetMatTransTg : DBNull.Value;
                            command.Parameters.AddWithValue("@FUserID", order.GetFUserID);
                            command.Parameters.AddWithValue("@TUserID", order.GetTUserID);
                            command.Parameters.AddWithValue("@DState", order.GetDState);
                            command.Parameters.AddWithValue("@DRem", System.Data.SqlDbType.VarChar).Value = order.GetDrem != null && order.GetDrem != string.Empty ? (object)order.GetDrem : DBNull.Value;
                            command.Parameters.AddWithValue("@BranchID", order.GetBranchID);
                            command.Parameters.AddWithValue("@Tp", order.GetTp);
                            command.Parameters.AddWithValue("@SessionID", order.GetSessionID);
                            command.Parameters.AddWithValue("@DelegateID", order.GetDelegateID);
                            command.Parameters.AddWithValue("@HowBill", order.howBill);
                            command.Parameters.AddWithValue("@IsPending", order.GetIsPending);
                            command.Parameters.AddWithValue("@MyVersion", System.Data.SqlDbType.VarChar).Value = order.MyVersion != null && order.MyVersion != string.Empty ? (object)order.MyVersion : DBNull.Value;
                            command.Parameters.AddWithValue("@IsBlocked", order.GetIsBlocked);
                            command.Parameters.AddWithValue("@Phone", System.Data.SqlDbType.VarChar).Value = order.Phone != null && order.Phone != string.Empty ? (object)order.Phone : DBNull.Value;
                            command.Parameters.AddWithValue("@AgentName", System.Data.SqlDbType.VarChar).Value = order.AgentName != null && order.AgentName != string.Empty ? (object)order.AgentName : DBNull.Value;


                            object scl = await command.ExecuteScalarAsync();
                            // A zero or negative result sends control to the rollback branch, so
                            // no line rows are written.
                            LastID = clsDbase.ToInt32(scl);
                        }

                        if (LastID > 0)
                        {
                            // 09/12/2019 بحذف القديم والبدا بجديد كل مرة
                            strSelQuery = "DELETE FROM tblMatMovesSerial WHERE IType=" + order.GetOtype + " and IID=" + LastID;
                            // This call runs at once on the transaction, so the loop starts only
                            // after it finishes, and an exception it raises reaches the catch below.
                            clsDbase.SaveAnyDataTableAsync(con, tr, strSelQuery);
                            /// البنود

                            string LnGuid;
                            // An empty Details list saves only the header and the sub-code step. A
                            // null list throws here, and the inner catch turns that into a return
                            // of 0 without a commit.
                            for (var i = 0; i < order.Details.Count; i++)
                            {
                                // The line GUID is kept when given, otherwise generated. The same
                                // value goes into tblOrderTaf and to SaveSerialData, which ties
                                // serial records to their line.
                                if (!string.IsNullOrEmpty(order.Details[i].LnGuid))
                                {
                                    LnGuid = order.Details[i].LnGuid;
                                }
                                else
                                {
                                    LnGuid = Guid.NewGuid().ToString();
                                }

                        // A fresh command is built for each line, because adding the same
                        // parameter names to one command again would duplicate them.
                        using (SqlCommand cmd = con.CreateCommand())
                                {
                                    cmd.Transaction = tr;
                                    cmd.CommandText = @"Insert Into tblOrderTaf(
                                                            [OID],[OGUID],[MID],[Price],[LPrice],[MPrice],[Quant1],[Quant2],[Quant3],[Weight],[WeightPrice],[WID],
                                                            [Ord],[UID],[Cu],[Opt1],[Opt2],[Note],[Tag],[Acc2],[Vol2],[Per2],[Acc3],[Vol3],[Per3],[Cn],[Sz],[MatG],
                                                            [PrnReport],[MatOp],[Length],[Width],[Height],[Volume],[Rdate],[SubCode],[CPrice],[OOid],[MatAcc],[CostAcc],
                                                            [PlanAcc],[ODate],[CostPrice],[Rem2],[Rem3],[Dis2],[ClassTax],[TaxRateLn],[LnGuid] 
                                                        )values(
                                                            @OID ,@OGUID ,@MID ,@Price ,@LPrice ,@MPrice ,@Quant1 ,@Quant2 ,@Quant3 ,@Weight ,@WeightPrice ,@WID ,
                                                            @Ord ,@UID ,@Cu ,@Opt1 ,@Opt2 ,@Note ,@Tag ,@Acc2 ,@Vol2 ,@Per2 ,@Acc3 ,@Vol3 ,@Per3 ,@Cn ,@Sz ,@MatG ,
                                                            @PrnReport ,@MatOp ,@Length ,@Width ,@Height ,@Volume ,@Rdate ,@SubCode ,@CPrice ,@OOid ,@MatAcc ,@CostAcc ,
                                                            @PlanAcc ,@ODate ,@CostPrice ,@Rem2 ,@Rem3 ,@Dis2 ,@ClassTax ,@TaxRateLn, @LnGuid) ";
                                    // Each line is linked to its header twice, by the new identity
                                    // and by the header GUID.
                                    cmd.Parameters.AddWithValue("@OID", LastID);
                                    cmd.Parameters.AddWithValue("@OGUID", order.GetGUID);
                                    cmd.Parameters.AddWithValue("@MID", order.Details[i].GetMID);
                                    // The stored price is unit price × Cu. For example, Price 10
                                    // with Cu 2 stores 20.
                                    cmd.Parameters.AddWithValue("@Price", order.Details[i].GetPrice * order.Details[i].GetCu);
                                    // The same 20 at CValue 1500 gives LPrice 30000.
                                    cmd.Parameters.AddWithValue("@LPrice", (order.Details[i].GetPrice * order.Details[i].GetCu) * CValue);
                                    // Continuing the example, a main currency rate of 3 gives
                                    // MPrice 20 × (1500 / 3) = 10000. When the order is in the
                                    // main currency, MPrice stays 20.
                                    cmd.Parameters.AddWithValue("@MPrice", (order.Details[i].GetPrice * order.Details[i].GetCu) * (CValue / FindPrice));
                                    cmd.Parameters.AddWithValue("@Quant1", order.Details[i].GetQuant1);
                                    cmd.Parameters.AddWithValue("@Quant2", order.Details[i].GetQuant2);
                                    cmd.Parameters.AddWithValue("@Quant3", order.Details[i].GetQuant3);
                                    cmd.Parameters.AddWithValue("@Weight", order.Details[i].GetWeight);
                                    cmd.Parameters.AddWithValue("@WeightPrice", order.Details[i].GetWeightPrice);
                                    cmd.Parameters.AddWithValue("@WID", order.Details[i].GetWID);
                                    cmd.Parameters.AddWithValue("@Ord", order.Details[i].GetOrd);
                                    cmd.Parameters.AddWithValue("@UID", order.Details[i].GetUID);
                                    cmd.Parameters.AddWithValue("@Cu", order.Details[i].GetCu);
                                    cmd.Parameters.AddWithValue("@Opt1", order.Details[i].GetOpt1);
                                    cmd.Parameters.AddWithValue("@Opt2", order.Details[i].GetOpt2);
                                    cmd.Parameters.AddWithValue("@Note", System.Data.SqlDbType.VarChar).Value = order.Details[i].GetNote != null && order.Details[i].GetNote != string.Empty ? (object)order.Details[i].GetNote : DBNull.Value;
                                    // Line Tag is always stored as NULL, whatever the detail
                                    // holds.
                                    cmd.Parameters.AddWithValue("@Tag", DBNull.Value);
                                    cmd.Parameters.AddWithValue("@Acc2", order.Details[i].GetAcc2);
                                    cmd.Parameters.AddWithValue("@Vol2", order.Details[i].GetVol2);
                                    cmd.Parameters.AddWithValue("@Per2", order.Details[i].GetPer2);
                                    cmd.Parameters.AddWithValue("@Acc3", order.Details[i].GetAcc3);
                                    cmd.Parameters.AddWithValue("@Vol3", order.Details[i].GetVol3);
                                    cmd.Parameters.AddWithValue("@Per3", order.Details[i].GetPer3);
                                    cmd.Parameters.AddWithValue("@Cn", order.Details[i].GetCn);
                                    cmd.Parameters.AddWithValue("@Sz", order.Details[i].GetSz);
                                    cmd.Parameters.AddWithValue("@MatG", order.Details[i].GetMatG);
                                    cmd.Parameters.AddWithValue("@PrnReport", System.Data.SqlDbType.VarChar).Value = order.Details[i].GetFPrnt != null && order.Details[i].GetFPrnt != string.Empty ? (object)order.Details[i].GetFPrnt : DBNull.Value;
                                    cmd.Parameters.AddWithValue("@MatOp", order.Details[i].GetMatOp);
                                    cmd.Parameters.AddWithValue("@Length", order.Details[i].GetLength);
                                    cmd.Parameters.AddWithValue("@Width", order.Details[i].GetWidth);
                                    cmd.Parameters.AddWithValue("@Height", order.Details[i].GetHeight);
                                    cmd.Parameters.AddWithValue("@Volume", order.Details[i].GetVolume);
                                    cmd.Parameters.AddWithValue("@Rdate", order.Details[i].GetRDate);
                                    cmd.Parameters.AddWithValue("@SubCode", System.Data.SqlDbType.VarChar).Value = order.Details[i].GetSubCode != null && order.Details[i].GetSubCode != string.Empty ? (object)order.Details[i].GetSubCode : DBNull.Value;
                                    cmd.Parameters.AddWithValue("@CPrice", order.Details[i].GetCPrice);
                                    cmd.Parameters.AddWithValue("@OOid", order.Details[i].GetOOid);
                                    cmd.Parameters.AddWithValue("@MatAcc", order.Details[i].GetMatAcc);
                                    cmd.Parameters.AddWithValue("@CostAcc", order.Details[i].GetCostAcc);
                                    cmd.Parameters.AddWithValue("@PlanAcc", order.Details[i].GetPlanAcc);
                                    // Every line takes the header's ODate1 as its date.
                                    cmd.Parameters.AddWithValue("@ODate", Convert.ToDateTime(order.GetODate1));
                                    cmd.Parameters.AddWithValue("@CostPrice", order.Details[i].GetCostPrice);
                                    cmd.Parameters.AddWithValue("@Rem2", System.Data.SqlDbType.VarChar).Value = order.Details[i].GetRem2 != null && order.Details[i].GetRem2 != string.Empty ? (object)order.Details[i].GetRem2 : DBNull.Value;
                                    cmd.Parameters.AddWithValue("@Rem3", System.Data.SqlDbType.VarChar).Value = order.Details[i].GetRem3 != null && order.Details[i].GetRem3 != string.Empty ? (object)order.Details[i].GetRem3 : DBNull.Value;
                                    cmd.Parameters.AddWithValue("@Dis2", order.Details[i].GetDis2);
                                    cmd.Parameters.AddWithValue("@ClassTax", order.Details[i].GetClassTax);
                                    cmd.Parameters.AddWithValue("@TaxRateLn", order.Details[i].GetTaxRateLn);
                                    cmd.Parameters.AddWithValue("@LnGuid", LnGuid);
                                    // Each line insert is awaited before the quantity and serial
                                    // calls for that line run.
                                    await cmd.ExecuteNonQueryAsync();
                                }
                                // كل شئ في سجل واحد
                                AddOrderQuant(con, tr, LastID, order.Details[i].GetQuant1, order.Details[i].GetMID, order.GetOtype, order.Details[i].GetWID);
                                // Only lines that reference another order through OOid > 0 call
                                // SetOrderInternalQuant. The remaining arguments are passed as 0.
                                if(order.Details[i].GetOOid > 0)
                                    SetOrderInternalQuant(con, tr, order.Details[i].GetOOid, order.Details[i].GetQuant1, 0, order.Details[i].GetMID, order.GetOtype, 0, 0);


                                //15/09/2019 بصمة
                                if (!string.IsNullOrEmpty(order.Details[i].SerialJSON))
                                {
                                    // Malformed JSON throws here. The inner catch then returns 0,
                                    // and the transaction is not committed.
                                    var serialList = System.Text.Json.JsonSerializer.Deserialize<List<clsMatSerial>>(order.Details[i].SerialJSON);
                                    SaveSerialData(serialList, order, LastID, orderMaxNum, order.Details[i].GetWID, LnGuid, con, tr, removeIt: false, order.GetOtype);
                                }
                            } //*********************************************** End Loop

                            if (LastID > 0)
                            {
                                // Runs once, after all lines, inside the same transaction. The
                                // date is passed as text in the current culture's short date
                                // format.
                                AddSubCode(con, tr, order, false, order.GetOtype, order.GetGUID, order.GetODate1.ToShortDateString(), LastID);
                            }

                            // This commit is the only point where the header, lines and side
                            // records become permanent.
                            tr.Commit();
                            return LastID;
                        }
                        else
                        {
                            // Reached when the insert gave no positive identity.
                            tr.Rollback();
                            return 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The alert is awaited before returning 0. Before display, the message has
                        // specific server and login text replaced with the generic labels "Server
                        // 3", "User" and "Pass".
                        LastID = 0;
                        await App.Current.MainPage.DisplayAlert("Error saving", ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("YOUR_SQL_USER", "User").Replace("YOUR_SQL_PASSWORD", "Pass"), "Ok");
                        return LastID;
                    }
                }
            }
            catch (Exception Ex)
            {
                // This catch handles exceptions raised outside the inner block, such as the
                // duplicate check, the currency lookup or OpenAsync.
                LastID = 0;
                // Same alert handling as the inner catch, so the caller sees 0 for failures caught
                // in either place.
                await App.Current.MainPage.DisplayAlert("Error saving", Ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("YOUR_SQL_USER", "User").Replace("YOUR_SQL_PASSWORD", "Pass"), "Ok");
                return LastID;
            }
        }
    }
}

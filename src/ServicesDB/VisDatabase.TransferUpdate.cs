/*
 * Saves edits to an existing material transfer inside one SQL transaction, on a connection built
 * from values kept in Preferences. It rewrites the tblMatTransfer header row, replaces its
 * tblMatTransferTaf line rows, refreshes linked order quantities and serial rows, and rebuilds its
 * tblMatMoves entries. The stored header is read first so that its RNo, GUID and PropID carry over
 * into the update, and that GUID is then stamped on every line as OGUID. The steps run in a fixed
 * order: header update, line delete and reinsert with per-line order and serial work, move delete,
 * then AddItemsToMatMoves. The transaction commits only after all of them succeed, and exceptions
 * during the save end in an alert and a return of 0.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Item must name an existing header through GetRID and carry its full line list in
        /// GetMats_LS, because the stored lines are replaced rather than merged. The method returns
        /// the RID after a commit, 0 after a failure or when GetRID is not positive, and the
        /// incoming GetRID unchanged when no header row has that RID.
        /// </summary>
        public async Task<int> UpdateTransferAsync(clsMatTransferInfo Item)
        {
            string sql = "";
            string sqlConn = "";
            // Connection settings come from Preferences with empty defaults, so an unset key
            // leaves that part of the connection string blank.
            string server = Preferences.Get("visServerName", "");
            string serverData = Preferences.Get("visServerDataName", "");
            string sUser = Preferences.Get("visSqlName", "");
            string sPass = Preferences.Get("visSqlPassword", "");



            var list = new List<VisAccounts>();

            try
            {
                int mbid = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception)
            {

            }

            // Integrated security is appended only when the stored flag is exactly "1"; any other
            // value, including the default "0", leaves SQL login only.
            string IntSec = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";
            string sDFrom = "1";
            int lRID = 0;
            string sMsg = "";

            try
            {
                string SDate = "";

                // The header date falls back to today when Item.GetRDate is not a valid date.
                // Either way it is sent as a month-first string built with the invariant culture,
                // so the device culture cannot change the order of day and month.
                if (!(clsDbase.IsDate(Item.GetRDate)))
                {
                    SDate = System.DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    SDate = (Item.GetRDate).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }

                // Conversion factor applied to every line price below.
                double cValue = Item.GetCValue;

                double cValue2 = 1;


                if (cValue2 <= 0)
                {
                    cValue2 = 1;
                }


                // GetConnectionData receives server, user and password by reference and may
                // replace them before the connection string is built from them.
                clsDbase.GetConnectionData(ref server, ref sUser, ref sPass);
                sqlConn = "Data Source=" + server + ";Initial Catalog = " + serverData + ";User Id =" + sUser + ";Password =" + sPass + ";Connection Timeout=" + GetTimeOut() + IntSec + "";

                using (SqlConnection cnn = new SqlConnection(sqlConn))
                {
                    cnn.Open();
                    // Every read and write below is enlisted in this transaction, so none of it
                    // becomes visible until the Commit further down.
                    var Trans = cnn.BeginTransaction();
                    // The existing header is read first because its RNo, GUID and PropID are
                    // written back unchanged by the update that follows.
                    sql = "Select * from tblMatTransfer  Where RID =" + Item.GetRID;

                    var dataSet = clsDbase.GetAnyDataTableAsync(cnn, Trans, sql);

                    lRID = Item.GetRID;

                    // Only the first matching row is used; an RID with no stored row skips every
                    // write.
                    if (dataSet.Rows.Count >= 1)
                    {
                        int IsPost = clsDbase.ToInt32(dataSet.Rows[0]["IsPost"]);
                        lRID = clsDbase.ToInt32(dataSet.Rows[0]["RID"]);
                        int GID = clsDbase.ToInt32(dataSet.Rows[0]["GID"]);
                        string sRNo = dataSet.Rows[0]["RNo"].ToString();

                        int AIDdebt = clsDbase.ToInt32(dataSet.Rows[0]["AIDDebt"]);
                        int AIDcredit = clsDbase.ToInt32(dataSet.Rows[0]["AIDCredit"]);
                        int AIDNum = clsDbase.ToInt32(dataSet.Rows[0]["AIDNum"]);
                        double sTotal = System.Convert.ToDouble(dataSet.Rows[0]["Total"]);
                        double sLTotal = System.Convert.ToDouble(dataSet.Rows[0]["LTotal"]);
                        double sMTotal = System.Convert.ToDouble(dataSet.Rows[0]["MTotal"]);



                        int orderId = clsDbase.ToInt32(dataSet.Rows[0]["OrderID"]);
                        // PropID keeps the stored value rather than any value from Item.
                        int projId1 = clsDbase.ToInt32(dataSet.Rows[0]["PropID"]);



                        // The parameter list rewrites every header column; values from Item
                        // replace the stored ones except where a parameter is fed from the row
                        // read above or from a constant.
                        sql = String.Format(@"Update tblMatTransfer  set 
                                   [GUID]=@GUID,[RNo]=@RNo,[RDoc]=@RDoc,[RDate]=@RDate,[Total]=@Total,[Ltotal]=@Ltotal,[Mtotal]=@Mtotal,
                                   [CID]=@CID,[IsDelete]=@IsDelete,[IsPost]=@IsPost,[Book]=@Book,[AIDDebt]=@AIDDebt,[AIDCredit]=@AIDCredit,
                                   [AIDNum]=@AIDNum,[MatTotal]=@MatTotal,[MatCnt]=@MatCnt,[OrderID]=@OrderID,[ProjID1]=@ProjID1,
                                   [ProjID2]=@ProjID2,[MyNum]=@MyNum,[Lic]=@Lic,[WithEntry]=@WithEntry,[Note]=@Note,[Tag]=@Tag,
                                   [PropID]=@PropID,[BranchID1]=@BranchID1,[BranchID2]=@BranchID2,[DState]=@DState,[DRem]=@DRem,[XCenter]=@XCenter,
                                   [IsPending]=@IsPending,[HowBill]=@HowBill,[TotDelivery]=@TotDelivery,[Wid]=@Wid,[ITime]=@ITime,[SessionID]=@SessionID,
                                   [TUserID]=@TUserID,[TUserID2]=@TUserID2
                               Where RID ={0}", Item.GetRID);

                        string getGuid = "";

                        using (SqlCommand cmd = cnn.CreateCommand())
                        {
                            cmd.CommandText = sql;
                            cmd.Transaction = Trans;
                            Guid guid = Guid.NewGuid();
                            string mGuid = guid.ToString("B");
                            // A stored GUID is reused so the header keeps its identity across
                            // edits; a new one is made only when the column is NULL.
                            getGuid = (dataSet.Rows[0]["GUID"] is DBNull) ? mGuid : dataSet.Rows[0]["GUID"].ToString();

                            if (!string.IsNullOrEmpty(getGuid))
                            {
                                // Braces are removed from either source, so a new GUID made with
                                // the "B" format and a stored braced value both end up as the
                                // plain hyphenated form.
                                getGuid = getGuid.Replace("{", "").Replace("}", "");
                            }


                            cmd.Parameters.AddWithValue("@GUID", getGuid);
                            cmd.Parameters.AddWithValue("@RNo", sRNo);
                            // Null or empty text fields are written as SQL NULL instead of an
                            // empty string; the same pattern repeats for Note, Tag, DRem and
                            // XCenter.
                            cmd.Parameters.AddWithValue("@RDoc", System.Data.SqlDbType.VarChar).Value = (Item.GetRDoc != null && Item.GetRDoc != string.Empty) ? (Object)(Item.GetRDoc) : DBNull.Value;



                            cmd.Parameters.AddWithValue("@RDate", SDate);
                            cmd.Parameters.AddWithValue("@Total", Item.GetTotal);
                            cmd.Parameters.AddWithValue("@Ltotal", Item.GetLtotal);
                            cmd.Parameters.AddWithValue("@Mtotal", Item.GetMtotal);
                            cmd.Parameters.AddWithValue("@CID", Item.GetCID);
                            // Saving an edit always resets the delete and post flags to 0.
                            cmd.Parameters.AddWithValue("@IsDelete", 0);
                            cmd.Parameters.AddWithValue("@IsPost", 0);
                            // Book defaults to "A" when Item gives none.
                            cmd.Parameters.AddWithValue("@Book", (Item.GetBook == string.Empty || Item.GetBook == null) ? "A" : Item.GetBook);
                            cmd.Parameters.AddWithValue("@AIDDebt", Item.GetAIDdebt);
                            cmd.Parameters.AddWithValue("@AIDCredit", Item.GetAIDcredit);
                            cmd.Parameters.AddWithValue("@AIDNum", Item.GetAIDNum);
                            cmd.Parameters.AddWithValue("@MatTotal", Item.GetMatTotal);
                            cmd.Parameters.AddWithValue("@MatCnt", Item.GetMatCnt);
                            cmd.Parameters.AddWithValue("@OrderID", Item.GetOrderID);
                            // ProjID1 and ProjID2 on the header are always written as 0.
                            cmd.Parameters.AddWithValue("@ProjID1", 0);
                            cmd.Parameters.AddWithValue("@ProjID2", 0);
                            cmd.Parameters.AddWithValue("@MyNum", Item.GetMyNum);
                            cmd.Parameters.AddWithValue("@Lic", Item.GetLic);
                            cmd.Parameters.AddWithValue("@WithEntry", Item.GetWithEntry);
                            cmd.Parameters.AddWithValue("@Note", System.Data.SqlDbType.VarChar).Value = (Item.GetNote != null && Item.GetNote != string.Empty) ? (Object)(Item.GetNote) : DBNull.Value;
                            cmd.Parameters.AddWithValue("@Tag", System.Data.SqlDbType.VarChar).Value = (Item.GetTag != null && Item.GetTag != string.Empty) ? (Object)(Item.GetTag) : DBNull.Value;

                            cmd.Parameters.AddWithValue("@PropID", projId1);
                            cmd.Parameters.AddWithValue("@BranchID1", Item.GetBranchID1);
                            cmd.Parameters.AddWithValue("@BranchID2", Item.GetBranchID2);

                            // TUserID and TUserID2 both take the receiving user, so a partly
                            // delivered transfer stays in the receiver's pending list.
                            cmd.Parameters.AddWithValue("@TUserID", Item.GetTUserID);
                            cmd.Parameters.AddWithValue("@TUserID2", Item.GetTUserID);


                            cmd.Parameters.AddWithValue("@DState", Item.GetDState);
                            cmd.Parameters.AddWithValue("@DRem", System.Data.SqlDbType.VarChar).Value = (Item.GetDrem != null && Item.GetDrem != string.Empty) ? (Object)(Item.GetDrem) : DBNull.Value;
                            cmd.Parameters.AddWithValue("@XCenter", (Item.XCenter != null && Item.XCenter != string.Empty) ? (Object)(Item.XCenter) : DBNull.Value);
                            cmd.Parameters.AddWithValue("@IsPending", Item.GetIsPending);
                            cmd.Parameters.AddWithValue("@HowBill", Item.howBill);

                            cmd.Parameters.AddWithValue("@TotDelivery", Item.TotDelivery);

                            cmd.Parameters.AddWithValue("@Wid", Item.GetWid);
                            cmd.Parameters.AddWithValue("@ITime", Item.GetITime);


                            cmd.Parameters.AddWithValue("@SessionID", Item.GetSessionID);




                            // The header update runs before the GetRID check, so when that check
                            // fails the rollback also undoes this update.
                            cmd.ExecuteNonQuery();
                        }


                        lRID = Item.GetRID;

                        // A non-positive RID takes the rollback branch and returns 0 even after a
                        // row was found.
                        if (Item.GetRID > 0)
                        {

                            // All stored lines for this RID are deleted and then reinserted from
                            // Item.GetMats_LS in list order; an empty list leaves the transfer
                            // with no lines.
                            clsDbase.SaveAnyDataTableAsync(cnn, Trans, "Delete from tblMatTransferTaf Where RID = " + Item.GetRID);

                            for (int i = 0; i < Item.GetMats_LS.Count; i++)
                            {
                                // A line keeps its LnGuid when it already has one; otherwise it
                                // gets a new GUID in the default hyphenated format.
                                var xlnGuid = string.IsNullOrEmpty(Item.GetMats_LS[i].LnGuid) ? Guid.NewGuid().ToString() : Item.GetMats_LS[i].LnGuid;


                                sql = @"Insert Into tblMatTransferTaf([RID],[OGUID],[Quant],[Price],[LPrice],[MPrice],[Ord],[WIDin],[WIDout],[MID],[VIDin],[VIDout],[Weight],[WeightPrice],[ProjID1],[ProjID2],[Opt1],[Opt2],[UID],[Unit],[Cu],[Lic],[Note],[Tag],[SupID],[Length],[Width],[Height],[Loc],[OOid],[TDate],[ExpDate],[SubCode],[SubCodeID],[Quant2],[XCenter],[LnGuid]) " +
                                "values(@RID ,@OGUID ,@Quant ,@Price ,@LPrice ,@MPrice ,@Ord ,@WIDin ,@WIDout ,@MID ,@VIDin ,@VIDout ,@Weight ,@WeightPrice ,@ProjID1 ,@ProjID2 ,@Opt1 ,@Opt2 ,@UID ,@Unit ,@Cu ,@Lic ,@Note ,@Tag ,@SupID ,@Length ,@Width ,@Height ,@Loc ,@OOid ,@TDate ,@ExpDate ,@SubCode ,@SubCodeID ,@Quant2 ,@XCenter,@LnGuid) ";

                                using (SqlCommand cmd = cnn.CreateCommand())
                                {
                                    cmd.CommandText = sql;
                                    cmd.Transaction = Trans;
                                    cmd.Parameters.AddWithValue("@RID", lRID);
                                    // OGUID ties each line to the header GUID resolved above, so
                                    // all lines of one transfer share it.
                                    cmd.Parameters.AddWithValue("@OGUID", getGuid);
                                    cmd.Parameters.AddWithValue("@Quant", Item.GetMats_LS[i].GetQuant);
                                    cmd.Parameters.AddWithValue("@Price", Item.GetMats_LS[i].GetPrice);
                                    // LPrice is the line price times cValue; for example, price 10
                                    // with cValue 3.5 gives 35.
                                    cmd.Parameters.AddWithValue("@LPrice", Item.GetMats_LS[i].GetPrice * cValue);
                                    // With cValue2 at 1, MPrice equals LPrice; in the same example
                                    // it is 35.
                                    cmd.Parameters.AddWithValue("@MPrice", Item.GetMats_LS[i].GetPrice * (cValue / cValue2));
                                    cmd.Parameters.AddWithValue("@Ord", Item.GetMats_LS[i].GetOrd);
                                    cmd.Parameters.AddWithValue("@WIDin", Item.GetMats_LS[i].GetWidIn);
                                    cmd.Parameters.AddWithValue("@WIDout", Item.GetMats_LS[i].GetWidOut);
                                    cmd.Parameters.AddWithValue("@MID", Item.GetMats_LS[i].GetMID);
                                    cmd.Parameters.AddWithValue("@VIDin", Item.GetMats_LS[i].GetVidIn);
                                    cmd.Parameters.AddWithValue("@VIDout", Item.GetMats_LS[i].GetVidOut);
                                    cmd.Parameters.AddWithValue("@Weight", Item.GetMats_LS[i].GetWeight);
                                    cmd.Parameters.AddWithValue("@WeightPrice", Item.GetMats_LS[i].GetWeightPrice);
                                    cmd.Parameters.AddWithValue("@ProjID1", Item.GetMats_LS[i].GetProjID1);
                                    cmd.Parameters.AddWithValue("@ProjID2", Item.GetMats_LS[i].GetProjID2);
                                    cmd.Parameters.AddWithValue("@Opt1", Item.GetMats_LS[i].GetOpt1);
                                    cmd.Parameters.AddWithValue("@Opt2", Item.GetMats_LS[i].GetOpt2);
                                    cmd.Parameters.AddWithValue("@UID", Item.GetMats_LS[i].GetUID);
                                    cmd.Parameters.AddWithValue("@Unit", Item.GetMats_LS[i].GetUnit);
                                    cmd.Parameters.AddWithValue("@Cu", Item.GetMats_LS[i].GetCu);
                                    cmd.Parameters.AddWithValue("@Lic", Item.GetMats_LS[i].GetLic);
                                    cmd.Parameters.AddWithValue("@Note", System.Data.SqlDbType.VarChar).Value = (Item.GetMats_LS[i].GetNote != null && Item.GetMats_LS[i].GetNote != string.Empty) ? (Object)(Item.GetMats_LS[i].GetNote) : DBNull.Value;
                                    // Line Tag is always written as NULL, whatever the line holds.
                                    cmd.Parameters.AddWithValue("@Tag", DBNull.Value);

                                    cmd.Parameters.AddWithValue("@SupID", Item.GetMats_LS[i].GetSupID);
                                    cmd.Parameters.AddWithValue("@Length", Item.GetMats_LS[i].GetLength);
                                    cmd.Parameters.AddWithValue("@Width", Item.GetMats_LS[i].GetWidth);
                                    cmd.Parameters.AddWithValue("@Height", Item.GetMats_LS[i].GetHeight);
                                    cmd.Parameters.AddWithValue("@Loc", System.Data.SqlDbType.VarChar).Value = (Item.GetMats_LS[i].GetLoc != null && Item.GetMats_LS[i].GetLoc != string.Empty) ? (Object)(Item.GetMats_LS[i].GetLoc) : DBNull.Value;

                                    cmd.Parameters.AddWithValue("@OOid", Item.GetMats_LS[i].GetOOid);
                                    // Every line takes the header date as TDate.
                                    cmd.Parameters.AddWithValue("@TDate", SDate);
                                    // A non-empty expiry string is parsed with Convert.ToDateTime
                                    // and reformatted month-first; text that cannot be parsed
                                    // throws, which aborts the whole save before commit.
                                    cmd.Parameters.AddWithValue("@ExpDate", System.Data.SqlDbType.VarChar).Value = (Item.GetMats_LS[i].GetExpDate != null && Item.GetMats_LS[i].GetExpDate != string.Empty) ? (Object)(System.Convert.ToDateTime(Item.GetMats_LS[i].GetExpDate).ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture)) : DBNull.Value;
                                    cmd.Parameters.AddWithValue("@SubCode", System.Data.SqlDbType.VarChar).Value = (Item.GetMats_LS[i].GetSubCode != null && Item.GetMats_LS[i].GetSubCode != string.Empty) ? (Object)(Item.GetMats_LS[i].GetSubCode) : DBNull.Value;

                                    cmd.Parameters.AddWithValue("@SubCodeID", Item.GetMats_LS[i].GetSubCodeID);
                                    // Quant2 stores the line's delivered quantity.
                                    cmd.Parameters.AddWithValue("@Quant2", Item.GetMats_LS[i].QtyDelivery);
                                    cmd.Parameters.AddWithValue("@XCenter", System.Data.SqlDbType.VarChar).Value = (Item.GetMats_LS[i].GetXCenter != null && Item.GetMats_LS[i].GetXCenter != string.Empty) ? (Object)(Item.GetMats_LS[i].GetXCenter) : DBNull.Value;

                                    cmd.Parameters.AddWithValue("@LnGuid", xlnGuid);

                                    cmd.ExecuteNonQuery();
                                }

                                // Lines linked to an order (GetOOid above 0) update that order's
                                // quantity and then check whether it is finished, in that order,
                                // so the check sees the new quantity.
                                if (Item.GetMats_LS[i].GetOOid > 0)
                                {
                                    this.SetOrderInternalQuant(cnn, Trans, Item.GetMats_LS[i].GetOOid, Item.GetMats_LS[i].GetQuant, 0, Item.GetMats_LS[i].GetMID, 36, 0, 0);
                                    this.CheckOrderIsFinish(Item.GetMats_LS[i].GetOOid, cnn, Trans);
                                }

                                // Serial rows linked to this transfer are released to TransId 0
                                // and given the line's GetWidIn. Because the first pass clears
                                // every match, later passes find no rows already cleared here, and
                                // those rows keep the first line's value.
                                sql = "Update tblMatSerial Set TransId=0, Wid=" + Item.GetMats_LS[i].GetWidIn + "  WHERE TransId=" + lRID;
                                clsDbase.SaveAnyDataTableAsync(cnn, Trans, sql);

                            }

                            // Move rows of these two types for this transfer are deleted so that
                            // AddItemsToMatMoves can rebuild them from the saved lines without
                            // duplicates.
                            clsDbase.SaveAnyDataTableAsync(cnn, Trans, "Delete from tblMatMoves Where IID = " + Item.GetRID + " AND IType IN(32,33)");

                            if (lRID > 0)
                            {
                                // A false result is turned into an exception carrying sMsg, so it
                                // goes through the same alert path and skips the commit.
                                if (!this.AddItemsToMatMoves(lRID, Item, cnn, Trans, false, ref sMsg))
                                {
                                    throw new Exception(sMsg);
                                }
                            }

                            // The commit happens only after the header, lines, orders, serials and
                            // moves have all been written.
                            Trans.Commit();
                            return lRID;
                        }
                        else
                        {
                            // The header update is rolled back here, and the caller gets 0.
                            Trans.Rollback();
                            return 0;
                        }

                    }
                    else
                    {
                        // No stored header matched, so nothing was written and the incoming RID
                        // goes back unchanged.
                        return await Task.FromResult(lRID);
                    }
                }
            }
            catch (Exception ex)
            {
                // Fixed substrings in the message are replaced with generic labels before the text
                // is shown.
                string s = ex.Message;
                s = s.Replace("203.0.113.10,1803", "Server 3");
                s = s.Replace("<SQL_USER>", "User");
                s = s.Replace("<SQL_PASSWORD>", "Pass");
                // The alert goes through the current main page, and 0 is returned so the caller
                // sees the same result as a failed save; the transaction was never committed.
                await Application.Current.MainPage.DisplayAlert("Error saving", s, "Ok");
                return 0;
            }

        }
    }
}

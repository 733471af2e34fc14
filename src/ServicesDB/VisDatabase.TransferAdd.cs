/*
 * Saves one material transfer document to SQL Server as a header row in tblMatTransfer plus one
 * tblMatTransferTaf row per line, all in one transaction. Connection settings come from
 * Xamarin.Essentials Preferences and pass through clsDbase.GetConnectionData, and the document
 * number comes from GetMaxTransferNumAsync before any connection opens. The header insert returns
 * its identity, which links every line row. Lines tied to an order then update that order through
 * SetOrderInternalQuant and CheckOrderIsFinish, and AddItemsToMatMoves writes the moves on the
 * same connection and transaction. The result is the new header id, or 0 on failure, with an alert
 * showing the error message.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor.ServicesDB {
    public partial class VisDatabase : IVisDatabase {
        /// <summary>
        /// Returns the new tblMatTransfer identity, or 0 if nothing was committed. It changes the
        /// caller's Item, whose GetRNo is overwritten with the assigned number. Item.GetMats_LS
        /// must not be null, because its Count is read once the header row exists.
        /// </summary>
        public async Task<int> AddTransferAsync(clsMatTransferInfo Item) {
            int res = 0;
            string conn = "", txt = "", guid = "", ha = "", HaServer = "", imp = "";

            // Each setting defaults to an empty string when missing. As the connection string
            // below shows, imp is used as the SQL user id and guid as its password.
            HaServer = Preferences.Get("visServerName", "");
            ha = Preferences.Get("visServerDataName", "");
            imp = Preferences.Get("visSqlName", "");
            guid = Preferences.Get("visSqlPassword", "");

            try {
                int bID = clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
            } catch { }
            // Only the stored value "1" appends Integrated Security=True. Any other value,
            // including the default "0", adds nothing, so the User Id and Password pair decides
            // the login.
            var intSec = Preferences.Get("visIntSecurity", "0");
            var IntSec = intSec == "1" ? ";Integrated Security=True" : "";

            string sNum = "", odate = "";
            sNum = "1";

            try {
                // The number is looked up by the raw Book, PropID and RNo and replaces the "1"
                // default. If the lookup throws, the outer catch shows the alert and returns 0
                // before any connection is opened.
                var rum = await GetMaxTransferNumAsync(Item.GetBook, Item.GetPropID, Item.GetRNo);
                sNum = rum;

                // An RDate that clsDbase.IsDate rejects is replaced by today. The invariant
                // culture with month-first order keeps the string independent of the device
                // culture. The same string is sent as the header RDate and as every line's TDate.
                odate = !clsDbase.IsDate(Item.GetRDate) ? DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : Item.GetRDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                _ = Item.GetCValue;
                var curDolar = 1.0;
                if (curDolar <= 0) curDolar = 1.0;

                // Server, user and password are passed by ref, so the values used below are
                // whatever this call leaves in them, not necessarily the stored preferences.
                clsDbase.GetConnectionData(ref HaServer, ref imp, ref guid);
                conn = "Data Source=" + HaServer + ";Initial Catalog = " + ha +
                       ";User Id =" + imp + ";Password =" + guid + ";Connection Timeout=" + GetTimeOut() + IntSec;
                using SqlConnection dataConnection = new SqlConnection(conn);
                // The using declaration above disposes the connection when the outer try block
                // ends, which is after the commit, a rollback, or the inner catch's alert.
                dataConnection.Open();
                {
                    // One transaction covers the header insert, every line insert, the order
                    // updates and AddItemsToMatMoves. Each command created on this connection must
                    // have it assigned, because SqlClient refuses to run a command without it
                    // while a local transaction is pending.
                    var transaction = dataConnection.BeginTransaction();
                    int pID = 0;
                    try {
                        using (SqlCommand sqlCmd = dataConnection.CreateCommand()) {
                            sqlCmd.Transaction = transaction;
                            // The batch ends with SELECT CAST(SCOPE_IDENTITY() AS INT), so
                            // ExecuteScalar below returns the identity just generated for this
                            // header row in this scope.
                            txt = "INSERT INTO tblMatTransfer(" +
                                  "[GUID],[RNo],[RDoc],[RDate],[Total],[Ltotal],[Mtotal],[CID],[IsDelete],[IsPost]," +
                                  "[Book],[AIDDebt],[AIDCredit],[AIDNum],[MatTotal],[MatCnt],[OrderID],[ProjID1],[ProjID2],[MyNum]," +
                                  "[Lic],[WithEntry],[Note],[Tag],[PropID],[BranchID1],[BranchID2],[FUserID],[TUserID],[DState],[DRem]," +
                                  "[IsPending],[HowBill],[TotDelivery],[Wid],[ITime],[SessionID],[MyVersion]) " +
                                  "VALUES(" +
                                  "@GUID ,@RNo ,@RDoc ,@RDate ,@Total ,@Ltotal ,@Mtotal ,@CID ,@IsDelete ,@IsPost ," +
                                  "@Book ,@AIDDebt ,@AIDCredit ,@AIDNum ,@MatTotal ,@MatCnt ,@OrderID ,@ProjID1 ,@ProjID2 ,@MyNum ," +
                                  "@Lic ,@WithEntry ,@Note ,@Tag ,@PropID ,@BranchID1 ,@BranchID2 ,@FUserID ,@TUserID ,@DState ,@DRem," +
                                  "@IsPending, @HowBill, @TotDelivery, @Wid, @ITime, @SessionID, @MyVersion);  SELECT CAST(SCOPE_IDENTITY() AS INT); ";

                            // Format "B" wraps the GUID in braces. The replacements strip braces
                            // from both a generated and a caller-supplied value, so "{x}" is
                            // stored as "x", and the same string later becomes each line's OGUID.
                            var g = Guid.NewGuid().ToString("B");
                            var gu = string.IsNullOrEmpty(Item.GetGUID) ? g : Item.GetGUID;
                            if (!string.IsNullOrEmpty(gu)) {
                                gu = gu.Replace("{", "").Replace("}", "");
                            }

                            // Written back before the insert, so the caller sees the number
                            // assigned even if the save later rolls back.
                            Item.GetRNo = sNum;
                            sqlCmd.CommandText = txt;

                            sqlCmd.Parameters.AddWithValue("@GUID", gu);
                            sqlCmd.Parameters.AddWithValue("@RNo", sNum);
                            // For RDoc and the other optional text columns (Note, Tag, DRem,
                            // MyVersion), an empty string is stored as NULL rather than as an
                            // empty string.
                            sqlCmd.Parameters.AddWithValue("@RDoc", !string.IsNullOrEmpty(Item.GetRDoc) ? Item.GetRDoc : (object)DBNull.Value);
                            sqlCmd.Parameters.AddWithValue("@RDate", odate);
                            sqlCmd.Parameters.AddWithValue("@Total", Item.GetTotal);
                            sqlCmd.Parameters.AddWithValue("@Ltotal", Item.GetLtotal);
                            sqlCmd.Parameters.AddWithValue("@Mtotal", Item.GetMtotal);
                            sqlCmd.Parameters.AddWithValue("@CID", Item.GetCID);
                            // A new document is always inserted with IsDelete and IsPost set to 0,
                            // and the header ProjID1 and ProjID2 set to 0, whatever Item holds.
                            sqlCmd.Parameters.AddWithValue("@IsDelete", 0);
                            sqlCmd.Parameters.AddWithValue("@IsPost", 0);
                            // A null or empty Book is stored as "A". The number lookup above
                            // received the raw, possibly empty, Book value.
                            sqlCmd.Parameters.AddWithValue("@Book",
                                Item.GetBook == string.Empty || Item.GetBook == null ? "A" : Item.GetBook);
                            sqlCmd.Parameters.AddWithValue("@AIDDebt", Item.GetAIDdebt);
                            sqlCmd.Parameters.AddWithValue("@AIDCredit", Item.GetAIDcredit);
                            sqlCmd.Parameters.AddWithValue("@AIDNum", Item.GetAIDNum);
                            sqlCmd.Parameters.AddWithValue("@MatTotal", Item.GetMatTotal);
                            sqlCmd.Parameters.AddWithValue("@MatCnt", Item.GetMatCnt);
                            sqlCmd.Parameters.AddWithValue("@OrderID", Item.GetOrderID);
                            sqlCmd.Parameters.AddWithValue("@ProjID1", 0);
                            sqlCmd.Parameters.AddWithValue("@ProjID2", 0);
                            sqlCmd.Parameters.AddWithValue("@MyNum", Item.GetMyNum);
                            sqlCmd.Parameters.AddWithValue("@Lic", Item.GetLic);
                            sqlCmd.Parameters.AddWithValue("@WithEntry", Item.GetWithEntry);
                            sqlCmd.Parameters.AddWithValue("@Note",
                                !string.IsNullOrEmpty(Item.GetNote) ? Item.GetNote : (object)DBNull.Value);
                            sqlCmd.Parameters.AddWithValue("@Tag",
                                !string.IsNullOrEmpty(Item.GetTag) ? Item.GetTag : (object)DBNull.Value);
                            sqlCmd.Parameters.AddWithValue("@PropID", Item.GetPropID);
                            sqlCmd.Parameters.AddWithValue("@BranchID1", Item.GetBranchID1);
                            sqlCmd.Parameters.AddWithValue("@BranchID2", Item.GetBranchID2);
                            sqlCmd.Parameters.AddWithValue("@FUserID", Item.GetFUserID);
                            sqlCmd.Parameters.AddWithValue("@TUserID", Item.GetTUserID);
                            sqlCmd.Parameters.AddWithValue("@DState", Item.GetDState);
                            sqlCmd.Parameters.AddWithValue("@DRem",
                                !string.IsNullOrEmpty(Item.GetDrem) ? Item.GetDrem : (object)DBNull.Value);
                            sqlCmd.Parameters.AddWithValue("@IsPending", Item.GetIsPending);
                            sqlCmd.Parameters.AddWithValue("@HowBill", Item.howBill);

                            sqlCmd.Parameters.AddWithValue("@TotDelivery", Item.TotDelivery);
                            sqlCmd.Parameters.AddWithValue("@Wid", Item.GetWid);
                            sqlCmd.Parameters.AddWithValue("@ITime", Item.GetITime);
                            sqlCmd.Parameters.AddWithValue("@SessionID", Item.GetSessionID);
                            sqlCmd.Parameters.AddWithValue("@MyVersion",
                                !string.IsNullOrEmpty(Item.MyVersion) ? Item.MyVersion : (object)DBNull.Value);

                            // A non-positive id means the header insert produced no identity. In
                            // that case the else branch rolls back and returns 0 without showing
                            // any alert.
                            pID = clsDbase.ToInt32(sqlCmd.ExecuteScalar());
                            if (pID > 0) {
                                // Lines are inserted in list order, each with its own command. An
                                // exception on any line jumps to the inner catch, which undoes the
                                // header and all earlier lines.
                                for (int i = 0; i < Item.GetMats_LS.Count; i++) {
                                    // An existing line GUID is kept. Otherwise a new one is made
                                    // in the default "D" format, which has hyphens and no braces.
                                    var lnguid = !string.IsNullOrEmpty(Item.GetMats_LS[i].LnGuid)
                                        ? Item.GetMats_LS[i].LnGuid
                                        : Guid.NewGuid().ToString();

                                    txt =
                                        "Insert Into tblMatTransferTaf([RID],[OGUID],[Quant],[Price],[LPrice],[MPrice],[Ord],[WIDin],[WIDout],[MID],[VIDin],[VIDout],[Weight],[WeightPrice],[ProjID1],[ProjID2],[Opt1],[Opt2],[UID],[Unit],[Cu],[Lic],[Note],[Tag],[SupID],[Length],[Width],[Height],[Loc],[OOid],[TDate],[ExpDate],[SubCode],[SubCodeID],[Quant2],[XCenter],[LnGuid]) values(" +
                                        "@RID ,@OGUID ,@Quant ,@Price ,@LPrice ,@MPrice ,@Ord ,@WIDin ,@WIDout ,@MID ,@VIDin ,@VIDout ,@Weight ,@WeightPrice ,@ProjID1 ,@ProjID2 ,@Opt1 ,@Opt2 ,@UID ,@Unit ,@Cu ,@Lic ,@Note ,@Tag ,@SupID ,@Length ,@Width ,@Height ,@Loc ,@OOid ,@TDate ,@ExpDate ,@SubCode ,@SubCodeID ,@Quant2 ,@XCenter,@LnGuid) ";
                                    using (var com = dataConnection.CreateCommand()) {
                                        com.CommandText = txt;
                                        com.Transaction = transaction;

                                        // RID ties the line to the header identity, and OGUID
                                        // repeats the header GUID without braces.
                                        com.Parameters.AddWithValue("@RID", pID);
                                        com.Parameters.AddWithValue("@OGUID", gu);
                                        com.Parameters.AddWithValue("@Quant", Item.GetMats_LS[i].GetQuant);
                                        com.Parameters.AddWithValue("@Price", Item.GetMats_LS[i].GetPrice);
                                        // LPrice is the price times the document rate. For
                                        // example, price 10 and GetCValue 3.5 give 35. MPrice
                                        // divides the rate by curDolar, which is set to 1.0 above,
                                        // so the same inputs also give 35.
                                        var pl = Item.GetMats_LS[i].GetPrice * Item.GetCValue;
                                        var pm = Item.GetMats_LS[i].GetPrice * (Item.GetCValue / curDolar);
                                        com.Parameters.AddWithValue("@LPrice", pl);
                                        com.Parameters.AddWithValue("@MPrice", pm);
                                        com.Parameters.AddWithValue("@Ord", Item.GetMats_LS[i].GetOrd);
                                        com.Parameters.AddWithValue("@WIDin", Item.GetMats_LS[i].GetWidIn);
                                        com.Parameters.AddWithValue("@WIDout", Item.GetMats_LS[i].GetWidOut);
                                        com.Parameters.AddWithValue("@MID", Item.GetMats_LS[i].GetMID);
                                        com.Parameters.AddWithValue("@VIDin", Item.GetMats_LS[i].GetVidIn);
                                        com.Parameters.AddWithValue("@VIDout", Item.GetMats_LS[i].GetVidOut);
                                        com.Parameters.AddWithValue("@Weight", Item.GetMats_LS[i].GetWeight);
                                        com.Parameters.AddWithValue("@WeightPrice", Item.GetMats_LS[i].GetWeightPrice);
                                        com.Parameters.AddWithValue("@ProjID1",
                                            Item.GetMats_LS[i].GetProjID1);
                                        com.Parameters.AddWithValue("@ProjID2",
                                            Item.GetMats_LS[i].GetProjID2);
                                        com.Parameters.AddWithValue("@Opt1", Item.GetMats_LS[i].GetOpt1);
                                        com.Parameters.AddWithValue("@Opt2", Item.GetMats_LS[i].GetOpt2);
                                        com.Parameters.AddWithValue("@UID", Item.GetMats_LS[i].GetUID);
                                        com.Parameters.AddWithValue("@Unit", Item.GetMats_LS[i].GetUnit);
                                        com.Parameters.AddWithValue("@Cu", Item.GetMats_LS[i].GetCu);
                                        com.Parameters.AddWithValue("@Lic", Item.GetMats_LS[i].GetLic);
                                        com.Parameters.AddWithValue("@Note",
                                            !string.IsNullOrEmpty(Item.GetMats_LS[i].GetNote)
                                                ? Item.GetMats_LS[i].GetNote
                                                : (object)DBNull.Value);
                                        // The line Tag is always stored as NULL, even when the
                                        // line object carries a tag.
                                        com.Parameters.AddWithValue("@Tag", (object)DBNull.Value);
                                        com.Parameters.AddWithValue("@SupID", Item.GetMats_LS[i].GetSupID);
                                        com.Parameters.AddWithValue("@Length", Item.GetMats_LS[i].GetLength);
                                        com.Parameters.AddWithValue("@Width", Item.GetMats_LS[i].GetWidth);
                                        com.Parameters.AddWithValue("@Height", Item.GetMats_LS[i].GetHeight);
                                        com.Parameters.AddWithValue("@Loc",
                                            !string.IsNullOrEmpty(Item.GetMats_LS[i].GetLoc)
                                                ? Item.GetMats_LS[i].GetLoc
                                                : (object)DBNull.Value);
                                        com.Parameters.AddWithValue("@OOid", Item.GetMats_LS[i].GetOOid);
                                        // Every line gets the header's resolved date as TDate, not
                                        // a per-line date.
                                        com.Parameters.AddWithValue("@TDate", odate);
                                        com.Parameters.AddWithValue("@ExpDate",
                                            !string.IsNullOrEmpty(Item.GetMats_LS[i].GetExpDate)
                                                ? Item.GetMats_LS[i].GetExpDate
                                                : (object)DBNull.Value);
                                        com.Parameters.AddWithValue("@SubCode",
                                            !string.IsNullOrEmpty(Item.GetMats_LS[i].GetSubCode)
                                                ? Item.GetMats_LS[i].GetSubCode
                                                : (object)DBNull.Value);
                                        com.Parameters.AddWithValue("@SubCodeID", Item.GetMats_LS[i].GetSubCodeID);
                                        // Quant2 receives the line's delivery quantity, not a
                                        // second copy of Quant.
                                        com.Parameters.AddWithValue("@Quant2",
                                            Item.GetMats_LS[i].QtyDelivery);
                                        com.Parameters.AddWithValue("@XCenter",
                                            !string.IsNullOrEmpty(Item.GetMats_LS[i].GetXCenter)
                                                ? Item.GetMats_LS[i].GetXCenter
                                                : (object)DBNull.Value);
                                        com.Parameters.AddWithValue("@LnGuid", lnguid);
                                        com.ExecuteNonQuery();
                                    } //using()

                                    // Only lines with a positive OOid touch an order. The order is
                                    // updated with the line quantity and MID, then checked for
                                    // completion. Both calls receive this transaction, so a later
                                    // rollback also covers whatever they write through it.
                                    if (Item.GetMats_LS[i].GetOOid > 0) {
                                        SetOrderInternalQuant(dataConnection, transaction, Item.GetMats_LS[i].GetOOid,
                                            Item.GetMats_LS[i].GetQuant, 0, Item.GetMats_LS[i].GetMID, 36, 0, 0);
                                        CheckOrderIsFinish(Item.GetMats_LS[i].GetOOid, dataConnection, transaction);
                                    }
                                } //for

                                // AddItemsToMatMoves reports failure by returning false and
                                // filling nn through ref. Throwing nn routes it to the inner
                                // catch, which rolls back and shows that text.
                                var nn = "";
                                if (pID > 0)
                                    if (!AddItemsToMatMoves(pID, Item, dataConnection, transaction, false, ref nn))
                                        throw new Exception(nn);

                                // Commit happens only after the header, every line, the order
                                // updates and the moves have all succeeded, and only then does res
                                // take the new id.
                                transaction.Commit();
                                res = pID;
                            }
                            else {
                                // Rolls back the empty header attempt so no partial document
                                // remains.
                                transaction.Rollback();
                                res = 0;
                            }
                        } //using()
                    }
                    catch (Exception ex) {
                        // Any failure after BeginTransaction, including one raised inside a line
                        // loop, rolls back the whole document. The scrubbed exception message is shown
                        // in the alert, and 0 is returned.
                        transaction.Rollback();
                        var isError = ex.Message.Replace("203.0.113.10,1803", "Server 3")
                            .Replace("YOUR_SQL_USER", "User").Replace("YOUR_SQL_PASSWORD", "Pass");
                        // The alert is awaited inside the connection's scope, so the connection is
                        // disposed only after the user dismisses it.
                        await Application.Current.MainPage.DisplayAlert("Error saving", isError, "Ok");
                        res = 0;
                    }
                }
            }
            catch (Exception ex) {
                // Handles failures outside the inner try, such as the number lookup,
                // GetConnectionData, Open and BeginTransaction. It applies the same text
                // substitutions as the inner handler before showing the alert.
                var isError = ex.Message.Replace("203.0.113.10,1803", "Server 3")
                    .Replace("YOUR_SQL_USER", "User").Replace("YOUR_SQL_PASSWORD", "Pass");
                await Application.Current.MainPage.DisplayAlert("Error saving", isError, "Ok");
                res = 0;
            }

            // The value is 0 for every failure path and for a non-positive identity, and the
            // header id only after a successful commit.
            return res;
        }
    }
}

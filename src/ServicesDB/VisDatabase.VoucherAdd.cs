/*
 * Saves a payment voucher and its detail lines to SQL Server in one transaction, and returns the
 * new header identity or 0 when saving fails. AddVoucherAsync first gives the voucher a GUID if it
 * has none and refuses a GUID that is already stored. It then refreshes the voucher number and
 * picks a conversion rate from the main-currency row of tblCList. Next it opens its own connection
 * from saved preferences, inserts the tblTakePayment header, and inserts one tblEntryDetails row
 * per detail, each linked back to the header by identity and GUID. Database errors after the
 * connection string is built are shown in an alert rather than thrown.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        #region Save Voucher

        /// <summary>
        /// Changes the voucher passed in: it may receive a new GUID, which is copied to every
        /// detail, and its Pnum is replaced before saving. Returns the header IID after a commit,
        /// or 0 after a rollback or a caught error.
        /// </summary>
        public async Task<int> AddVoucherAsync(VisTakePaymentInfo voucher)
        {
            int r = 0;
            string connectionString = "";
            string ServerName = "";
            string ServerDataName = "";
            string SqlName = "";
            string SqlPassword = "";
            string SqlIntSec = "";
            List<VisAccounts> lstAccounts = new List<VisAccounts>();
            string sql;
            // Server, catalog, login and password come from app preferences with empty defaults.
            // GetConnectionData may still change the server, login and password through its ref
            // parameters before the connection string is built.
            ServerName = Xamarin.Essentials.Preferences.Get("visServerName", "");
            ServerDataName = Xamarin.Essentials.Preferences.Get("visServerDataName", "");
            SqlName = Xamarin.Essentials.Preferences.Get("visSqlName", "");
            SqlPassword = Xamarin.Essentials.Preferences.Get("visSqlPassword", "");
            try
            {
                clsDbase.ToInt32(Xamarin.Essentials.Preferences.Get("UBranchPropId", ""));
            }
            catch (Exception ex) { }
            SqlIntSec = Xamarin.Essentials.Preferences.Get("visIntSecurity", "0");
            // Only a stored "1" appends Integrated Security to the connection string; any other
            // value appends nothing.
            SqlIntSec = SqlIntSec == "1" ? ";Integrated Security=True" : "";
            double rate = 1;                
            int i = 0;
            double total = 0;
            double Ltotal = 0;
            double Mtotal = 0;
            // An empty GUID marks an unsaved voucher. The new GUID is written into each detail
            // too, so the lines and the header share one key.
            if (voucher.GetGUID == Guid.Empty)
            {
                voucher.GetGUID = Guid.NewGuid();
                foreach (var item in voucher.Details)
                {
                    item.GetGUID = voucher.GetGUID;
                }
            }
            // This check, the number lookup and the currency query run before any try block. Their
            // exceptions, including this duplicate-GUID one, therefore reach the caller instead of
            // an alert.
            if (GetVoucherFromGuid(voucher.GetGUID) > 0)
            {
                throw new Exception("The transaction is exist ?");
            }
            // The header is saved with the number returned here, computed from the book, payment
            // type, PropID and current number.
            voucher.GetPnum = await GetMaxNumVoucher(voucher.GetBook, voucher.GetTp, voucher.GetPropID, voucher.GetPnum);
            sql = "Select CID, Price, IsMain From tblCList Where IsMain = 1;";
            System.Data.DataTable dtCurr = clsDbase.GetAnyDataTable(sql);
            // Only the first IsMain row counts. If the voucher is already in the main currency,
            // its own CValue is the rate; otherwise the main currency's stored Price is. With no
            // main row, CValue is used.
            if (dtCurr.Rows.Count >= 1)
            {
                if(clsDbase.ToInt32(dtCurr.Rows[0]["CID"]) == voucher.GetCID)
                {
                    rate = voucher.GetCValue;
                }
                else
                {
                    // The stored price keeps its fraction, so a price of 1480.75 stays
                    // 1480.75.
                    double.TryParse(Convert.ToString(dtCurr.Rows[0]["Price"]), out rate);
                }
            }
            else
            {
                rate = voucher.GetCValue;
            }                
            // A zero or negative rate, including the 0 left by a Price that fails to parse,
            // becomes 1. This keeps the division in Mtotal from dividing by zero.
            if (rate <= 0)
            {
                rate = 1;
            }
            if(dtCurr != null) { dtCurr.Clear(); }
            double cid = voucher.GetCID;
            double CValue = voucher.GetCValue;
            total = voucher.GetTotal;
            // Ltotal scales the total by the voucher's value and Mtotal converts it to the main
            // currency. Total 100 with CValue 1500 and rate 1500 gives Ltotal 150000 and Mtotal
            // 100; total 100 with CValue 1 and rate 1500 gives Ltotal 100 and Mtotal about 0.0667.
            Ltotal = total * CValue;
            Mtotal = total * (CValue / rate);
            if (rate <= 0)
            {
                rate = 1;
            }
            int IID = 0;
            string pdoc = voucher.GetPdoc;
            string Note = voucher.GetNote;
            string Book = voucher.GetBook;
            int lic = voucher.GetLic;
            int projID = voucher.GetProjId;
            int PropID = voucher.GetPropID;
            try
            {
                clsDbase.GetConnectionData(ref ServerName, ref SqlName, ref SqlPassword);
                // The timeout comes from GetTimeOut, and SqlIntSec is appended last, so it is
                // either empty or the Integrated Security setting.
                connectionString = "Data Source=" + ServerName + ";Initial Catalog = " + ServerDataName + ";User Id =" + SqlName + ";Password =" + SqlPassword + ";Connection Timeout=" + GetTimeOut() + SqlIntSec;

                using (System.Data.SqlClient.SqlConnection cn = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    await cn.OpenAsync();
                    // The header and every detail insert share this transaction, so either all
                    // rows are kept or none are.
                    var tran = cn.BeginTransaction();
                    try
                    {
                        using (System.Data.SqlClient.SqlCommand cmd = cn.CreateCommand())
                        {
                            cmd.Transaction = tran;
                            // The trailing SELECT returns the identity created by this insert in
                            // the same batch, so ExecuteScalar yields the new header id.
                            sql = @"INSERT INTO tblTakePayment(
                                        [GUID],[Total],[Ltotal],[Mtotal],[CID],[Pnum],[Pdoc],[Dis],[Pdate],[IsDelete],
                                        [IsPost],[Note],[Book],[AID181],[AIDdis],[Lic],[ProjID],[MyNum],[PropID],[BranchId],
                                        [FUserID],[TUserID],[DState],[DRem],[pType],[SessionID],[MyVersion]) 
                                  VALUES(
                                        @GUID,@Total,@Ltotal,@Mtotal,@CID,@Pnum,@Pdoc,@Dis,@Pdate,@IsDelete,@IsPost,
                                        @Note,@Book,@AID181,@AIDdis,@Lic,@ProjID,@MyNum,@PropID,@BranchId,@FUserID,@TUserID,
                                        @DState,@DRem,@pType,@SessionID,@MyVersion);
                                        SELECT CAST(SCOPE_IDENTITY() AS INT); ";
                            cmd.CommandText = sql;
                            cmd.Parameters.AddWithValue("@GUID", voucher.GetGUID);
                            cmd.Parameters.AddWithValue("@Total", voucher.GetTotal);
                            cmd.Parameters.AddWithValue("@Ltotal", Ltotal);
                            cmd.Parameters.AddWithValue("@Mtotal", Mtotal);
                            cmd.Parameters.AddWithValue("@CID", voucher.GetCID);
                            cmd.Parameters.AddWithValue("@Pnum", voucher.GetPnum);
                            // Empty or null Pdoc, Note, DRem and MyVersion are stored as database
                            // NULL rather than as empty strings.
                            cmd.Parameters.AddWithValue("@Pdoc", (voucher.GetPdoc != null && voucher.GetPdoc != string.Empty) ? voucher.GetPdoc : (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@Dis", voucher.GetDis);
                            cmd.Parameters.AddWithValue("@Pdate", voucher.GetPDate);
                            // New vouchers are always stored as not deleted and not posted.
                            cmd.Parameters.AddWithValue("@IsDelete", 0);
                            cmd.Parameters.AddWithValue("@IsPost", 0);
                            cmd.Parameters.AddWithValue("@Note", (voucher.GetNote != null && voucher.GetNote != string.Empty) ? voucher.GetNote : (object)DBNull.Value);
                            // A missing or empty book is saved as "A".
                            cmd.Parameters.AddWithValue("@Book", (voucher.GetBook == string.Empty || voucher.GetBook == null) ? "A" : (object)voucher.GetBook);
                            cmd.Parameters.AddWithValue("@AID181", voucher.GetAcc181);
                            cmd.Parameters.AddWithValue("@AIDdis", voucher.GetAccDis);
                            cmd.Parameters.AddWithValue("@Lic", voucher.GetLic);
                            cmd.Parameters.AddWithValue("@ProjID", projID);
                            cmd.Parameters.AddWithValue("@MyNum", voucher.GetMyNum);
                            // @PropID
                            cmd.Parameters.AddWithValue("@PropID", PropID);
                            cmd.Parameters.AddWithValue("@BranchId", voucher.GetBranchID);
                            cmd.Parameters.AddWithValue("@FUserID", voucher.GetFUserID);
                            cmd.Parameters.AddWithValue("@TUserID", voucher.GetTUserID);
                            cmd.Parameters.AddWithValue("@DState", voucher.GetDState);
                            cmd.Parameters.AddWithValue("@DRem", (voucher.GetDrem != null && voucher.GetDrem != string.Empty) ? voucher.GetDrem : (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@pType", voucher.GetTp);
                            cmd.Parameters.AddWithValue("@SessionID", voucher.GetSessionID);
                            cmd.Parameters.AddWithValue("@MyVersion", (voucher.MyVersion != null && voucher.MyVersion != string.Empty) ? voucher.MyVersion : (object)DBNull.Value);
                            IID = clsDbase.ToInt32(cmd.ExecuteScalar());
                            // The header is looked up by GUID on the same connection and
                            // transaction. A positive id from that lookup replaces the
                            // SCOPE_IDENTITY value when the two differ.
                            int tmpPid = Get_Ent_IID(cn, tran, voucher.GetGUID);
                            if (tmpPid > 0 && IID != tmpPid)
                            {
                                IID = tmpPid;
                            }
                        }
                        // Without a positive header id no details are written and the header
                        // insert is rolled back.
                        if (IID > 0)
                        {
                            i = 0;
                            for (int k = 0; k < voucher.Details.Count; k++)
                            {
                                // Each detail gets its own command enlisted in the shared
                                // transaction. The loop reuses CValue, Ltotal, Mtotal and Note,
                                // which the header insert has already consumed.
                                using (System.Data.SqlClient.SqlCommand cmd1 = cn.CreateCommand())
                                {
                                    double Total = voucher.Details[k].GetTotal;
                                    // A line's own rate is used when it is positive. Otherwise
                                    // the voucher's rate is used.
                                    CValue = (voucher.Details[k].GetCid_Rate <= 0) ? voucher.GetCValue : voucher.Details[k].GetCid_Rate;
                                    if (CValue <= 0)
                                    {
                                        CValue = 1;
                                    }
                                    // Line totals use the header's rate as the main-currency
                                    // divisor. Line total 50 with no own rate, voucher CValue 1500
                                    // and rate 1500 gives Ltotal 75000 and Mtotal 50.
                                    Ltotal = Total * CValue;
                                    Mtotal = Total * (CValue / rate);
                                    Note = voucher.Details[k].GetNote;
                                    int AEType = voucher.Details[k].GetEType;
                                    int AIDdebt = voucher.Details[k].GetAIDdebt;
                                    int AIDcredit = voucher.Details[k].GetAIDcredit;
                                    Note = voucher.Details[k].GetNote;
                                    int EDtype = voucher.Details[k].GetEDtype;
                                    lic = voucher.Details[k].GetLic;
                                    projID = voucher.Details[k].GetProjId;
                                    int PlanID = voucher.Details[k].GetPlanID;
                                    cmd1.Transaction = tran;
                                    cmd1.CommandText = @"Insert Into tblEntryDetails(
                                                            [AIDDebt],[AIDCredit],[Total],[Ltotal],[Mtotal],[CID],[Ord],[EID],[Etype],[EDtype],
                                                            [Edate],[Dis],[Note],[Lic],[ProjID],[PropID],[ASID],[Tag],[EEtype],[LColor],[GUID_ENT],
                                                            [PlanID],[Cid_Rate],[DelegateID],[AidDis],[InvNum],[InvBook],[InvType],[LastPay]
                                                          )values(
                                                            @AIDDebt, @AIDCredit, @Total, @Ltotal, @Mtotal, @CID, @Ord, @EID, @Etype, @EDtype, 
                                                            @Edate, @Dis, @Note, @Lic,@ProjID, @PropID, @ASID, @Tag, @EEtype, @LColor, @GUID_ENT,
                                                            @PlanID, @Cid_Rate, @DelegateID,@AidDis,@InvNum ,@InvBook ,@InvType ,@LastPay )";
                                    cmd1.Parameters.AddWithValue("@AIDDebt", AIDdebt);
                                    cmd1.Parameters.AddWithValue("@AIDCredit", AIDcredit);
                                    cmd1.Parameters.AddWithValue("@Total", Total);
                                    cmd1.Parameters.AddWithValue("@Ltotal", Ltotal);
                                    cmd1.Parameters.AddWithValue("@Mtotal", Mtotal);
                                    // A line keeps its own currency when CID2 is non-zero;
                                    // otherwise it inherits the voucher's currency.
                                    cmd1.Parameters.AddWithValue("@CID", (voucher.Details[k].GetCID2 == 0) ? voucher.GetCID : voucher.Details[k].GetCID2);
                                    cmd1.Parameters.AddWithValue("@Ord", voucher.Details[k].GetOrd);
                                    // EID ties the line to the header row's identity, and GUID_ENT
                                    // below ties it to the header's GUID.
                                    cmd1.Parameters.AddWithValue("@EID", IID);
                                    cmd1.Parameters.AddWithValue("@Etype", AEType);
                                    cmd1.Parameters.AddWithValue("@EDtype", EDtype);
                                    cmd1.Parameters.AddWithValue("@Edate", voucher.GetPDate);
                                    cmd1.Parameters.AddWithValue("@Dis", voucher.Details[k].GetDis);
                                    cmd1.Parameters.AddWithValue("@Note", (Note != null && Note != string.Empty) ? Note : (object)DBNull.Value);
                                    cmd1.Parameters.AddWithValue("@Lic", voucher.GetLic);
                                    cmd1.Parameters.AddWithValue("@ProjID", projID);
                                    cmd1.Parameters.AddWithValue("@PropID", PropID);
                                    cmd1.Parameters.AddWithValue("@ASID", voucher.Details[k].GetASID);
                                    cmd1.Parameters.AddWithValue("@Tag", !string.IsNullOrEmpty(voucher.Details[k].GetTag) ? voucher.Details[k].GetTag : (object)DBNull.Value);
                                    cmd1.Parameters.AddWithValue("@EEtype", voucher.Details[k].GetEType);
                                    cmd1.Parameters.AddWithValue("@LColor", voucher.Details[k].GetLColor);
                                    cmd1.Parameters.AddWithValue("@GUID_ENT", voucher.GetGUID);
                                    cmd1.Parameters.AddWithValue("@PlanID", voucher.Details[k].GetPlanID);
                                    // The raw line rate is stored, even when it is zero or
                                    // negative and the totals above used the voucher's value
                                    // instead.
                                    cmd1.Parameters.AddWithValue("@Cid_Rate", voucher.Details[k].GetCid_Rate);
                                    cmd1.Parameters.AddWithValue("@DelegateID", voucher.Details[k].GetDelegateID);
                                    cmd1.Parameters.AddWithValue("@AidDis", voucher.Details[k].GetAIDdis);
                                    cmd1.Parameters.AddWithValue("@InvNum", voucher.Details[k].GetInvNum);
                                    cmd1.Parameters.AddWithValue("@InvBook", !string.IsNullOrEmpty(voucher.Details[k].GetInvBook) ? voucher.Details[k].GetInvBook : (object)DBNull.Value);
                                    cmd1.Parameters.AddWithValue("@InvType", voucher.Details[k].GetInvType);
                                    cmd1.Parameters.AddWithValue("@LastPay", voucher.Details[k].GetLastPay);
                                    cmd1.ExecuteNonQuery();
                                    i = i + 1;
                                }
                            }
                            {
                                // The commit happens only after every detail has been inserted,
                                // and the header id is returned to the caller.
                                tran.Commit();
                                r = IID;
                                return r;
                            }
                        }
                        else
                        {
                            tran.Rollback();
                            r = 0;
                            return r;
                        }
                    }
                    catch (Exception e7)
                    {
                        // Any failure in the header or detail inserts undoes the whole voucher, so
                        // no header is left without its lines.
                        tran.Rollback();
                        // Before the message is shown, certain connection details in its text are
                        // replaced with generic words.
                        string msg7 = e7.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                        await App.Current.MainPage.DisplayAlert("Error saving", msg7, "Ok");
                        r = 0;
                        return r;
                    }
                }
            }
            catch (Exception ee)
            {
                // This catches failures outside the transaction, such as building the connection
                // or opening it, and reports them in the same alert form.
                string msg = ee.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<SQL_USER>", "User").Replace("<SQL_PASSWORD>", "Pass");
                await App.Current.MainPage.DisplayAlert("Error saving", msg, "Ok");
                r = 0;
                return r;
            }
            return r;
        }

        #endregion        
    }
}

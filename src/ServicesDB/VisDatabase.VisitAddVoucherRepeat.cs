/*
 * Saves two kinds of records to SQL Server: a payment voucher with its entry detail lines, and a
 * delegate visit. SaveTransactionAsync works inside the shared transaction that clsModule opens on
 * its connection. It writes one header row into tblTakePayment, then one tblEntryDetails row per
 * detail, linking each detail by the header id and the voucher GUID, and commits only when both
 * steps produced rows. AddVisitAsync builds its own connection string from stored preferences,
 * opens a separate connection and transaction, and inserts a single tblDelegateVisits row. It
 * returns the new identity, or 0 after showing an alert on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Xamarin.Essentials;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Save voucher
        /// </summary>
        /// <param name="voucher"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> SaveTransactionAsync(VisTakePaymentInfo voucher)
        {
            //*** Working with server only
            try
            {
                //***
                double Cvalue = 1; int Eid = 0, Ent_RecsCount = 0; Double Ltotal = 0, Mtotal = 0;
                // A voucher without a GUID gets a new one here. Every detail is given the same
                // value, so the GUID_ENT column of each detail row matches the header's GUID.
                if(voucher.GetGUID == Guid.Empty)
                {
                    voucher.GetGUID = Guid.NewGuid();
                    foreach(VisEntryDetailsInfo eDetail in voucher.Details)
                    {
                        eDetail.GetGUID = voucher.GetGUID;
                    }
                }

                // A GUID already on record means the voucher was saved before. The check runs
                // before the shared transaction begins, and the outer catch rethrows the exception
                // to the caller.
                if (GetVoucherFromGuid(voucher.GetGUID) > 0)
                {
                    throw new Exception("The transaction is exist ?");
                }
                // The voucher number is worked out from the book, type and property id before any
                // row is written, and it replaces the number the caller passed in.
                voucher.GetPnum = await GetMaxNumVoucher(voucher.GetBook, voucher.GetTp, voucher.GetPropID, voucher.GetPnum);
                // From here on, each insert uses clsModule.mySqlTrans on clsModule.DB_SQLConn, so
                // the header and all details commit or roll back together.
                clsModule.BeginTransaction_Database();

                DataTable DT = new DataTable();
                //***
                SqlCommand SqlCom = clsModule.DB_SQLConn.CreateCommand();

                // Cvalue ends up as the rate of the currency flagged IsMain. It is the divisor for
                // every Mtotal in this method, for the header and the details alike.
                string sqlQ = @"Select CID, Price, IsMain From tblCList Where IsMain = 1;";
                try
                {
                    DT = clsDbase.GetAnyDataTable(sqlQ);
                    // Only the first main-currency row is read.
                    if (DT.Rows.Count >= 1)
                    {
                        // If the voucher is already in the main currency, the voucher's own rate
                        // is used. Otherwise the main currency's Price is parsed. When no row
                        // exists, the voucher rate is used.
                        if (clsDbase.ToInt32(DT.Rows[0]["CID"]) == voucher.GetCID)
                        {
                            Cvalue = voucher.GetCValue;
                        }
                        else
                        {
                            // If Price does not parse, TryParse leaves Cvalue at 0, and the check
                            // below turns that into 1.
                            double.TryParse(Convert.ToString(DT.Rows[0]["Price"]), out Cvalue);
                        }
                    }
                    else
                    {
                        Cvalue = voucher.GetCValue;
                    }
                    // A zero or negative main rate becomes 1 so that the Mtotal division can't
                    // divide by zero.
                    if (Cvalue <= 0) Cvalue = 1;
                    DT?.Clear();
                    //***
                    int cid = voucher.GetCID;
                    double cValue = voucher.GetCValue;
                    double invTotal = voucher.GetTotal;
                    // Ltotal is the total times the voucher rate, and Mtotal rescales it to the
                    // main currency. For example, a total of 100 at a voucher rate of 1500 with a
                    // main rate of 1500 gives Ltotal 150000 and Mtotal 100. With a voucher rate of
                    // 1 and a main rate of 1500, Mtotal is 100 × (1/1500) ≈ 0.0667.
                    Ltotal = invTotal * cValue;
                    Mtotal = invTotal * (cValue / Cvalue);
                    if (Cvalue <= 0) Cvalue = 1;
                    string pdoc = voucher.GetPdoc;
                    string note = voucher.GetNote;
                    string book = voucher.GetBook;
                    int lic = voucher.GetLic;
                    int dClass = voucher.GetProjId;
                    int itemID = voucher.GetPropID;

                    //***
                    sqlQ = @"INSERT INTO tblTakePayment([GUID],[Total],[Ltotal],[Mtotal],[CID],[Pnum],[Pdoc],[Dis],[Pdate],[IsDelete],[IsPost],[Note],[Book],[AID181],[AIDdis],[Lic],[ProjID],[MyNum],[PropID],[BranchId],[FUserID],[TUserID],[DState],[DRem],[pType],[SessionID]) VALUES(@GUID,@Total,@Ltotal,@Mtotal,@CID,@Pnum,@Pdoc,@Dis,@Pdate,@IsDelete,@IsPost,@Note,@Book,@AID181,@AIDdis,@Lic,@ProjID,@MyNum,@PropID,@BranchId,@FUserID,@TUserID,@DState,@DRem,@pType,@SessionID) ";
                    //***
                    SqlCom = new SqlCommand(sqlQ, clsModule.DB_SQLConn, clsModule.mySqlTrans);
                    SqlCom.CommandType = CommandType.Text;
                    SqlCom.Parameters.AddWithValue("@GUID", voucher.GetGUID);
                    SqlCom.Parameters.AddWithValue("@Total", voucher.GetTotal);
                    SqlCom.Parameters.AddWithValue("@Ltotal", Ltotal);
                    SqlCom.Parameters.AddWithValue("@Mtotal", Mtotal);
                    SqlCom.Parameters.AddWithValue("@CID", voucher.GetCID);
                    SqlCom.Parameters.AddWithValue("@Pnum", voucher.GetPnum);
                    // The value set after AddWithValue replaces the parameter value. A null or
                    // empty Pdoc is stored as NULL, and otherwise the text is stored.
                    SqlCom.Parameters.AddWithValue("@Pdoc", SqlDbType.VarChar).Value = (voucher.GetPdoc == null || voucher.GetPdoc == string.Empty ? (object)DBNull.Value : voucher.GetPdoc);
                    SqlCom.Parameters.AddWithValue("@Dis", voucher.GetDis);
                    SqlCom.Parameters.AddWithValue("@Pdate", voucher.GetPDate);
                    // New vouchers are always written as not deleted and not posted.
                    SqlCom.Parameters.AddWithValue("@IsDelete", 0);
                    SqlCom.Parameters.AddWithValue("@IsPost", 0);
                    SqlCom.Parameters.AddWithValue("@Note", SqlDbType.VarChar).Value = (voucher.GetNote == null || voucher.GetNote == string.Empty ? (object)DBNull.Value : voucher.GetNote);
                    // An empty or null book is saved as "A".
                    SqlCom.Parameters.AddWithValue("@Book", (voucher.GetBook == string.Empty || voucher.GetBook == null ? "A" : voucher.GetBook));
                    SqlCom.Parameters.AddWithValue("@AID181", voucher.GetAcc181);
                    SqlCom.Parameters.AddWithValue("@AIDdis", voucher.GetAccDis);
                    SqlCom.Parameters.AddWithValue("@Lic", voucher.GetLic);
                    SqlCom.Parameters.AddWithValue("@ProjID", dClass);
                    SqlCom.Parameters.AddWithValue("@MyNum", voucher.GetMyNum);
                    SqlCom.Parameters.AddWithValue("@PropID", itemID);
                    SqlCom.Parameters.AddWithValue("@BranchId", voucher.GetBranchID);
                    SqlCom.Parameters.AddWithValue("@FUserID", voucher.GetFUserID);
                    SqlCom.Parameters.AddWithValue("@TUserID", voucher.GetTUserID);
                    //***
                    SqlCom.Parameters.AddWithValue("@DState", voucher.GetDState);
                    SqlCom.Parameters.AddWithValue("@DRem", SqlDbType.VarChar).Value = (voucher.GetDrem == null || voucher.GetDrem == string.Empty ? (object)DBNull.Value : voucher.GetDrem);
                    SqlCom.Parameters.AddWithValue("@pType", voucher.GetTp);
                    //***
                    SqlCom.Parameters.AddWithValue("@SessionID", voucher.GetSessionID);

                    // The header row has to exist before the details, because each detail row
                    // carries its id in EID.
                    SqlCom.ExecuteNonQuery();

                    // The header id is looked up by the voucher GUID. If that lookup gives 0 or
                    // less, Get_IID_Ent is used instead.
                    Eid = Get_Ent_IID(voucher.GetGUID);
                    if (Eid <= 0)
                    {
                        Eid = Get_IID_Ent();
                    }
                    // Parameters are cleared so that the command's names don't carry over. Each
                    // detail also gets a new SqlCommand below.
                    SqlCom.Parameters.Clear();

                    if (Eid > 0)
                    {
                        // Each detail becomes one row. Ent_RecsCount counts the rows written, and
                        // the commit check relies on that count.
                        for (int i = 0; i < voucher.Details.Count; i++)
                        {
                            invTotal = voucher.Details[i].GetTotal;
                            // A detail with no positive rate of its own uses the voucher rate.
                            cValue = voucher.Details[i].GetCid_Rate <= 0 ? voucher.GetCValue : voucher.Details[i].GetCid_Rate;
                            // If both the detail rate and the voucher rate are zero or negative,
                            // the rate falls back to 1. The detail's Mtotal still divides by the
                            // main-currency rate Cvalue.
                            if (cValue <= 0) cValue = 1;
                            Ltotal = invTotal * cValue;
                            Mtotal = invTotal * (cValue / Cvalue);
                            note = voucher.Details[i].GetNote;
                            int etype = voucher.Details[i].GetEType;
                            int AID181 = voucher.Details[i].GetAIDdebt;
                            int AIDKh = voucher.Details[i].GetAIDcredit;
                            note = voucher.Details[i].GetNote;
                            int dType = voucher.Details[i].GetEDtype;
                            lic = voucher.Details[i].GetLic;
                            dClass = voucher.Details[i].GetProjId;
                            int planId = voucher.Details[i].GetPlanID;
                            //***
                            sqlQ = @"Insert Into tblEntryDetails(
                            [AIDDebt],[AIDCredit],[Total],[Ltotal],[Mtotal],[CID],[Ord],[EID],[Etype],[EDtype],
                            [Edate],[Dis],[Note],[Lic],[ProjID],[PropID],[ASID],[Tag],[EEtype],[LColor],[GUID_ENT],
                            [PlanID],[Cid_Rate],[DelegateID],[AidDis],[InvNum],[InvBook],[InvType],[LastPay]
                            )values(
                            @AIDDebt, @AIDCredit, @Total, @Ltotal, @Mtotal, @CID, @Ord, @EID, @Etype, @EDtype, 
                            @Edate, @Dis, @Note, @Lic,@ProjID, @PropID, @ASID, @Tag, @EEtype, @LColor, @GUID_ENT,
                            @PlanID, @Cid_Rate, @DelegateID,@AidDis,@InvNum ,@InvBook ,@InvType ,@LastPay )";
                            //***
                            SqlCom = new SqlCommand(sqlQ, clsModule.DB_SQLConn, clsModule.mySqlTrans);
                            SqlCom.CommandType = CommandType.Text;
                            SqlCom.Parameters.AddWithValue("@AIDDebt", AID181);
                            SqlCom.Parameters.AddWithValue("@AIDCredit", AIDKh);
                            SqlCom.Parameters.AddWithValue("@Total", invTotal);
                            SqlCom.Parameters.AddWithValue("@Ltotal", Ltotal);
                            SqlCom.Parameters.AddWithValue("@Mtotal", Mtotal);
                            // A detail with CID2 equal to 0 takes the voucher's currency id.
                            SqlCom.Parameters.AddWithValue("@CID", (voucher.Details[i].GetCID2 == 0 ? voucher.GetCID : voucher.Details[i].GetCID2));
                            SqlCom.Parameters.AddWithValue("@Ord", voucher.Details[i].GetOrd);
                            // EID and GUID_ENT both tie this row to the header inserted above.
                            SqlCom.Parameters.AddWithValue("@EID", Eid);
                            SqlCom.Parameters.AddWithValue("@Etype", etype);
                            SqlCom.Parameters.AddWithValue("@EDtype", dType);
                            SqlCom.Parameters.AddWithValue("@Edate", voucher.GetPDate);
                            SqlCom.Parameters.AddWithValue("@Dis", voucher.Details[i].GetDis);
                            // A null or empty note is stored as NULL.
                            SqlCom.Parameters.AddWithValue("@Note", SqlDbType.VarChar).Value = (note == null || note == string.Empty ? (object)DBNull.Value : note);
                            // The Lic and PropID columns are taken from the voucher, not from the
                            // detail.
                            SqlCom.Parameters.AddWithValue("@Lic", voucher.GetLic);
                            SqlCom.Parameters.AddWithValue("@ProjID", dClass);
                            SqlCom.Parameters.AddWithValue("@PropID", itemID);
                            SqlCom.Parameters.AddWithValue("@ASID", voucher.Details[i].GetASID);
                            SqlCom.Parameters.AddWithValue("@Tag", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(voucher.Details[i].GetTag) ? (object)DBNull.Value : voucher.Details[i].GetTag);
                            SqlCom.Parameters.AddWithValue("@EEtype", voucher.Details[i].GetEType);
                            SqlCom.Parameters.AddWithValue("@LColor", voucher.Details[i].GetLColor);
                            SqlCom.Parameters.AddWithValue("@GUID_ENT", voucher.GetGUID);
                            SqlCom.Parameters.AddWithValue("@PlanID", voucher.Details[i].GetPlanID);
                            // The detail's own Cid_Rate is stored as given, even when the line
                            // above fell back to another rate for the totals.
                            SqlCom.Parameters.AddWithValue("@Cid_Rate", voucher.Details[i].GetCid_Rate);
                            SqlCom.Parameters.AddWithValue("@DelegateID", voucher.Details[i].GetDelegateID);
                            SqlCom.Parameters.AddWithValue("@AidDis", voucher.Details[i].GetAIDdis);
                            SqlCom.Parameters.AddWithValue("@InvNum", voucher.Details[i].GetInvNum);
                            // A null or empty invoice book is stored as NULL.
                            SqlCom.Parameters.AddWithValue("@InvBook", SqlDbType.VarChar).Value = string.IsNullOrEmpty(voucher.Details[i].GetInvBook) ? (object)DBNull.Value : voucher.Details[i].GetInvBook;
                            SqlCom.Parameters.AddWithValue("@InvType", voucher.Details[i].GetInvType);
                            SqlCom.Parameters.AddWithValue("@LastPay", voucher.Details[i].GetLastPay);

                            //***
                            SqlCom.ExecuteNonQuery();
                            // Parameters are cleared after each execute, before the next detail
                            // creates its command.
                            SqlCom.Parameters.Clear();
                            //***
                            Ent_RecsCount++;
                        }
                    }
                    //***
                    if (Eid > 0 && Ent_RecsCount > 0)
                    {
                        // The commit happens only when a header id was found and at least one
                        // detail row was written.
                        clsModule.CommitTransaction_Database();
                    }
                    else
                    {
                        // These exceptions are not SqlException, so the inner catch does not
                        // handle them. The finally block still runs before they reach the outer
                        // catch, which rethrows them.
                        if (Eid == 0)
                        {
                            throw new Exception("The transaction [ID] not defined ?");
                        }
                        if (Ent_RecsCount == 0)
                        {
                            throw new Exception("The transaction details not exist ?");
                        }
                    }
                }
                catch (SqlException E)
                {
                    // A SQL error rolls back the shared transaction, and the method returns 0
                    // instead of throwing.
                    Eid = 0;
                    string emsg = E.Message;
                    clsModule.RollbackTransaction_Database();
                }
                finally
                {
                    // The finally block runs on success and on every failure, so the shared
                    // transaction state is released and the command is disposed each time.
                    clsModule.DelTransaction_Database();
                    SqlCom.Dispose();
                }
                // The result is the header id after a commit, or 0 after a SQL error.
                return Eid;
            }
            catch (Exception)
            {
                // The exception is rethrown as it stands, so callers see the original exception
                // and its stack.
                throw;
            }
        }

        /// <summary>
        /// insert visit
        /// </summary>
        /// <param name="visit"></param>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<int> AddVisitAsync(VisVisitDataInfo visit)
        {
            // The result stays 0 unless the insert returns a positive identity.
            int VIsid = 0;
            string mySqlitePath, Qry = "", sqlQ = "";
            string serverName, serverDataName, sqlName, sqlPassword, intSec;
            string VDate, VTime;
            List<VisAccounts> visitList = new List<VisAccounts>();

            //*** get server data
            serverName = Preferences.Get("visServerName", "");
            // Preferences.Get returns an empty string for any setting that was never stored.
            serverDataName = Preferences.Get("visServerDataName", "");
            sqlName = Preferences.Get("visSqlName", "");
            sqlPassword = Preferences.Get("visSqlPassword", "");

            int uBranchPropId = 0;
            try
            {
                // A value that cannot be converted leaves uBranchPropId at 0, because the
                // exception is swallowed.
                uBranchPropId = clsDbase.ToInt32(Preferences.Get($"UBranchPropId", ""));
            }
            catch (Exception ex)
            {

            }

            //**** Integrated Security
            intSec = Preferences.Get("visIntSecurity", "0") == "1" ? ";Integrated Security=True" : "";

            //*** save active visit
            try
            {
                // The running app's version string is recorded with each visit.
                visit.MyVersion = AppInfo.VersionString;
                //***
                VDate = !clsDbase.IsDate(visit.VDate) ? DateTime.Today.ToString("MM/dd/yyyy") : visit.VDate.ToString("MM/dd/yyyy");//*** switch to US
                //***
                VTime = !string.IsNullOrEmpty(visit.VTime) ? visit.VTime : DateTime.Now.ToShortTimeString();
                //***
                clsDbase.GetConnectionData(ref serverName, ref sqlName, ref sqlPassword);
                // The server, user and password can be changed by GetConnectionData through its
                // ref arguments before they go into this string. If the integrated security
                // preference is "1", that option is appended at the end.
                string dbSQLLocal = @"Data Source=" + serverName +
               @";Initial Catalog = " + serverDataName +
               @";User Id =" + sqlName +
               @";Password =" + sqlPassword +
               @";Connection Timeout=" + GetTimeOut() + intSec;

                // This connection and transaction belong to this method alone. They are separate
                // from the clsModule transaction that SaveTransactionAsync uses.
                using (SqlConnection clientDB = new SqlConnection(dbSQLLocal))
                {
                    await clientDB.OpenAsync();
                    // The transaction is begun right after the connection opens, and the command
                    // joins it before it runs.
                    using (SqlTransaction sqlTran = clientDB.BeginTransaction())
                    {
                        try
                        {
                            using (SqlCommand SqlCom = clientDB.CreateCommand())
                            {
                                SqlCom.Transaction = sqlTran;
                                //***
                                sqlQ = @"INSERT INTO tblDelegateVisits(
                            [Did],[Aid],[Number],[Name],[VDate],[VTime],[Ord],[Note],[State],[BranchID],[Location],[vType],[DelegateID],[SessionID],[MyVersion]) 
                            VALUES(
                            @Did, @Aid, @Number, @Name, @VDate, @VTime, @Ord, @Note, @State, @BranchID, @Location, @vType, @DelegateID, @SessionID, @MyVersion );
                            SELECT CAST(SCOPE_IDENTITY() AS INT); 
                            ";
                                // The batch inserts the row and then selects SCOPE_IDENTITY as an
                                // int. ExecuteScalarAsync returns that value as the new visit id.
                                SqlCom.CommandText = sqlQ;
                                SqlCom.Parameters.AddWithValue("@Did", visit.Did);
                                SqlCom.Parameters.AddWithValue("@Aid", visit.Aid);
                                SqlCom.Parameters.AddWithValue("@Number", visit.Number);
                                // A null or empty name, note, location or version is stored as
                                // NULL instead of empty text.
                                SqlCom.Parameters.AddWithValue("@Name", SqlDbType.VarChar).Value = (visit.Name == null || visit.Name == string.Empty ? (object)DBNull.Value : visit.Name);
                                SqlCom.Parameters.AddWithValue("@VDate", VDate);
                                SqlCom.Parameters.AddWithValue("@VTime", VTime);
                                SqlCom.Parameters.AddWithValue("@Ord", visit.Ord);
                                SqlCom.Parameters.AddWithValue("@State", visit.State);
                                SqlCom.Parameters.AddWithValue("@Note", SqlDbType.VarChar).Value = (visit.Note == null || visit.Note == string.Empty ? (object)DBNull.Value : visit.Note);
                                SqlCom.Parameters.AddWithValue("@BranchID", visit.BranchID);
                                SqlCom.Parameters.AddWithValue("@Location", SqlDbType.VarChar).Value = (visit.Location == null || visit.Location == string.Empty ? (object)DBNull.Value : visit.Location);
                                SqlCom.Parameters.AddWithValue("@vType", visit.vType);
                                SqlCom.Parameters.AddWithValue("@DelegateID", visit.DelegateID);
                                SqlCom.Parameters.AddWithValue("@SessionID", visit.GetSessionID);
                                SqlCom.Parameters.AddWithValue("@MyVersion", SqlDbType.VarChar).Value = (visit.MyVersion == null || visit.MyVersion == string.Empty ? (object)DBNull.Value : visit.MyVersion);

                                object ob = await SqlCom.ExecuteScalarAsync();
                                // The scalar result is converted to an int. The commit check then
                                // uses it to decide between commit and rollback.
                                VIsid = clsDbase.ToInt32(ob);
                            }

                            if (VIsid > 0)
                            {
                                // The transaction commits only when a positive id came back.
                                // Otherwise it is rolled back and the method returns 0.
                                sqlTran.Commit();
                            }
                            else
                            {
                                sqlTran.Rollback();
                                return 0;
                            }
                        }
                        catch (Exception SQLerr)
                        {
                            // Any failure during the insert rolls back, shows an alert with
                            // connection details masked in the message, and returns 0.
                            sqlTran.Rollback();
                            string msg = SQLerr.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass");
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", msg, "Ok");
                            return 0;
                        }
                    }
                }
                //***
                if (VIsid <= 0)
                {
                    // Get_IID_Vis is a fallback lookup for the case where VIsid is still zero or
                    // negative after the connection block.
                    VIsid = Get_IID_Vis();
                }
            }
            catch (SqlException se)
            {
                // A SqlException outside the inner try, such as one from opening the connection,
                // is shown to the user with the same masking and gives 0.
                string message = se.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<sql-user>", "User").Replace("<sql-password>", "Pass");
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", message, "Ok");
                return 0;
            }
            // The method returns the identity of the new visit row.
            return VIsid;
        }
    }
}

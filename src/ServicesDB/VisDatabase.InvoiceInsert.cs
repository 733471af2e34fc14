/*
 * Saves one sales or purchase invoice to a SQL Server database and returns its new identity, or 0
 * when nothing was saved. Connection settings come from device preferences and the invoice number
 * from NextInvoiceNumber. The header row, a row in tblInfoInvoice and the item moves written by
 * AddItemsToMovesSQLAsync all run on one connection and one transaction. The transaction is
 * committed only after all three succeed. Errors raised inside the database work are shown to the
 * user as an alert instead of being rethrown, while a duplicate GUID check before the connection
 * opens throws to the caller.
 */
using Acr.UserDialogs;
using SQLite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using lanreTor.Services;
using Xamarin.Forms;
using System.Data.SqlClient;
using Xamarin.Essentials;
using System.Data;
using Application = Xamarin.Forms.Application;
using Newtonsoft.Json;

namespace lanreTor.ServicesDB {
    public partial class VisDatabase : IVisDatabase {

        /// <summary>
        /// Runs the whole save for one invoice and mutates the passed object: GetGUID, GetINum and
        /// GetIID are written back so the caller sees the stored values. Returns the identity of
        /// the header row on commit and 0 on rollback or failure. Exceptions from the duplicate
        /// check or from NextInvoiceNumber are not caught here and reach the caller.
        /// </summary>
        public async Task<int> InsertInvoiceSQL(VisInvoiceInfo invoice) {
            string ServerName, ServerData, Username, Password;
            List<VisAccounts> custlist=new();
            int iidOut = 0,budget=0, ret = 0, icredit = 0, IID = 0;
            bool curBill = false, isPay = false;

            // Every missing preference falls back to an empty string, so an unset server or
            // database name yields a connection string with empty values that fails at Open and
            // lands in the outer catch.
            ServerName = Preferences.Get("visServerName", "");
            ServerData = Preferences.Get("visServerDataName", "");
            Username = Preferences.Get("visSqlName", "");
            Password = Preferences.Get("visSqlPassword", "");
            int UserBranchPropId =0;

            // A value that ToInt32 cannot convert is ignored here and UserBranchPropId stays 0.
            try
            {
                UserBranchPropId =  clsDbase.ToInt32(Preferences.Get("UBranchPropId", ""));
           
            }
            catch (Exception)
            {
            }


            string IntegratedSecurity = Preferences.Get("visIntSecurity", "0");
            // Only the stored value "1" turns on integrated security; any other value, including
            // the default "0", appends nothing.
            string IntSecurity = IntegratedSecurity == "1" ? ";Integrated Security=True" : "";
            string TransTablePre = "";
            Guid InvoiceGUID = Guid.NewGuid();
           
            string InvNum = "",msg="";

            // A caller-supplied GUID is kept so a retried save can be detected; only Guid.Empty is
            // replaced with a fresh one.
            InvoiceGUID = invoice.GetGUID != Guid.Empty ? invoice.GetGUID : Guid.NewGuid();
            // Any positive result from GetInvoiceFromGuid means a row with this GUID already
            // exists, and the save stops before any number is taken or connection opened.
            if (GetInvoiceFromGuid(InvoiceGUID) > 0)
            {
                    msg = "The transaction is exist ?";
                throw new Exception(msg);

            }
            invoice.GetGUID = InvoiceGUID;

            // The number is computed from book, type, property and the current number, and
            // overwrites the invoice's own number before it is bound as @Inum.
            string docNum = await NextInvoiceNumber(invoice.GetBook, invoice.GetIType, invoice.GetPropID, invoice.GetINum);
            
            invoice.GetINum = docNum;

            InvNum = invoice.GetINum;
            
            int ivyptype = invoice.GetIType;
            // Types 20, 21 and 42 go to tblBayInvoice and types 22, 23 and 43 to tblSaleInvoice.
            // For any other type the prefix stays empty, the INSERT has no table name, the server
            // rejects it and the inner catch rolls back and returns 0.
            switch (ivyptype) {
                case 20:
                case 21:
                case 42: {
                        TransTablePre = "tblBayInvoice";
                        break;
                    }
                case 22:
                case 23:
                case 43: {
                        TransTablePre = "tblSaleInvoice";
                        break;
                    }
            } //End select case
            
            // Derives values for this invoice type and its debit and credit accounts and writes
            // them into the locals passed by ref.
            GetItemsInfo(ivyptype, invoice.GetDebt, invoice.GetCredit, ref budget, ref iidOut, ref isPay, ref curBill, ref icredit);

            try
            {
                //Connection
                string ConnURL;
                // Server name, user name and password are passed by ref and may be rewritten by
                // GetConnectionData; the database name is not passed and is used as read from
                // preferences.
                clsDbase.GetConnectionData(ref ServerName, ref Username, ref Password);
                // The timeout comes from GetTimeOut and the integrated-security suffix from above
                // is appended last.
                ConnURL = "Data Source=" + ServerName + ";Initial Catalog = " + ServerData + ";User Id =" + Username + ";Password =" + Password + ";Connection Timeout=" + GetTimeOut().ToString()  + IntSecurity;

                using (SqlConnection myconn = new SqlConnection(ConnURL))
                {
                    myconn.Open();
                    SqlTransaction myTrans;
                    // Every command below must set Transaction to this object, because SqlClient
                    // refuses to run a command on a connection that has an open transaction unless
                    // the command is enlisted in it.
                    myTrans = myconn.BeginTransaction();
                    try
                    {
                        using (SqlCommand myCommand = myconn.CreateCommand())
                        {
                            myCommand.Transaction = myTrans;
                            // The trailing SELECT returns SCOPE_IDENTITY cast to int, the identity
                            // generated by this INSERT in the current scope, so ExecuteScalar
                            // yields the new header id in the same round trip.
                            myCommand.CommandText = "INSERT INTO " + TransTablePre + @"(
                                                    [GUID],[Inum],[Idoc],[Idate],[Total],[Ltotal],[Mtotal],[Dis],[Dis2],[CID],[IsDelete],[IsPost],[Book],[Itype],[AIDDebt],
                                                    [AIDCredit],[AIDdis],[HowBill],[MatTotal],[MatCnt],[Rate],[Profit],[Payment],[AIDsnd],[OrderID],[DRNoteID],
                                                    [TaxID],[TaxTotal],[TaxLtotal],[TaxMtotal],[TaxRate],[AIDtax],[DueDate],[MyNum],[Card],[Note],[Tag],[PropID],
                                                    [ProjID],[UserName],[BranchID],[NoEntry],[FUserID],[TUserID],[DState],[DRem],[DelegateID],[RetInv_ID],
                                                    [Pos_Payment],[Pos_Returned],[Pos_Visa],[Pos_Bank],[SubNum],[InsuranceID],[InsuranceDis],[InsuranceTxt],
                                                    [InsuranceCompany],[CSAid],[Pos_Bonus],[SessionID],[PubNum],[Itime],[IsPending],[MobileNum],[VatPoBox],[VatBuildNo],
                                                    [VatBuildAddNo],[VatCRN],[VatStreetName],[VatCityName],[VatDistrictName],[VatIdentityNumber],[MyVersion]
                                                )VALUES(
                                                    @GUID,@Inum,@Idoc,@Idate,@Total,@Ltotal,@Mtotal,@Dis,@Dis2,@CID,@IsDelete,@IsPost,@Book,@Itype,@AIDDebt,
                                                    @AIDCredit,@AIDdis,@HowBill,@MatTotal,@MatCnt,@Rate,@Profit,@Payment,@AIDsnd,@OrderID,@DRNoteID,
                                                    @TaxID,@TaxTotal,@TaxLtotal,@TaxMtotal,@TaxRate,@AIDtax,@DueDate,@MyNum,@Card,@Note,@Tag,@PropID,
                                                    @ProjID,@UserName,@BranchID,@NoEntry,@FUserID,@TUserID,@DState,@DRem,@DelegateID,@RetInv_ID,
                                                    @Pos_Payment,@Pos_Returned,@Pos_Visa,@Pos_Bank,@SubNum,@InsuranceID,@InsuranceDis,@InsuranceTxt,
                                                    @InsuranceCompany,@CSAid,@Pos_Bonus,@SessionID,@PubNum,@Itime,@IsPending,@MobileNum,@VatPoBox,@VatBuildNo,
                                                    @VatBuildAddNo,@VatCRN,@VatStreetName,@VatCityName,@VatDistrictName,@VatIdentityNumber,@MyVersion
                                                ); SELECT CAST(SCOPE_IDENTITY() AS INT);";


                            
                            myCommand.Parameters.AddWithValue("@GUID", invoice.GetGUID);
                            myCommand.Parameters.AddWithValue("@Inum", InvNum);
                            myCommand.Parameters.AddWithValue("@PubNum", invoice.GetPubNum);
                            // Null or empty text is stored as database NULL rather than an empty
                            // string; the same pattern is used for each optional text column
                            // below.
                            myCommand.Parameters.Add("@Idoc", SqlDbType.VarChar).Value = invoice.GetIDoc != null && invoice.GetIDoc != string.Empty ? invoice.GetIDoc : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@Idate", invoice.GetIDate);
                            myCommand.Parameters.AddWithValue("@Total", invoice.GetTotal);
                            myCommand.Parameters.AddWithValue("@Ltotal", invoice.GetLTotal);
                            myCommand.Parameters.AddWithValue("@Mtotal", invoice.GetMTotal);
                            myCommand.Parameters.AddWithValue("@Dis", invoice.GetDis);
                            myCommand.Parameters.AddWithValue("@Dis2", invoice.GetTotDis2);
                            myCommand.Parameters.AddWithValue("@CID", invoice.GetCID);
                            myCommand.Parameters.AddWithValue("@IsDelete", invoice.GetIsDel);
                            myCommand.Parameters.AddWithValue("@IsPost", invoice.GetIsPost);

                            // A null or empty book is stored as "A".
                            myCommand.Parameters.Add("@Book", SqlDbType.VarChar).Value = invoice.GetBook == string.Empty || invoice.GetBook == null ? "A" : invoice.GetBook;
                            myCommand.Parameters.AddWithValue("@Itype", invoice.GetIType);
                            myCommand.Parameters.AddWithValue("@AIDDebt", invoice.GetDebt);
                            myCommand.Parameters.AddWithValue("@AIDCredit", invoice.GetCredit);
                            myCommand.Parameters.AddWithValue("@AIDdis", invoice.GetAccDis);
                            myCommand.Parameters.AddWithValue("@HowBill", invoice.GetHowBill);
                            myCommand.Parameters.AddWithValue("@MatTotal", invoice.GetMatTotal);
                            myCommand.Parameters.AddWithValue("@MatCnt", invoice.GetMatCnt);
                            myCommand.Parameters.AddWithValue("@Rate", invoice.GetRate);
                            myCommand.Parameters.AddWithValue("@Profit", invoice.GetProfit);
                            myCommand.Parameters.AddWithValue("@Payment", invoice.GetPayment);
                            myCommand.Parameters.AddWithValue("@AIDsnd", invoice.GetSnd);
                            myCommand.Parameters.AddWithValue("@OrderID", invoice.GetOrderID);
                            myCommand.Parameters.AddWithValue("@DRNoteID", invoice.GetDRNoteID);
                            myCommand.Parameters.AddWithValue("@TaxID", invoice.GetTaxID);
                            myCommand.Parameters.AddWithValue("@TaxTotal", invoice.GetTaxTotal);
                            myCommand.Parameters.AddWithValue("@TaxLtotal", invoice.GetTaxLtotal);
                            myCommand.Parameters.AddWithValue("@TaxMtotal", invoice.GetTaxMtotal);
                            myCommand.Parameters.AddWithValue("@TaxRate", invoice.GetTaxRate);
                            myCommand.Parameters.AddWithValue("@AIDtax", invoice.GetTaxID);
                            // When clsDbase.IsDate accepts the due date text it is converted to a
                            // DateTime; otherwise the invoice date is stored as the due date, so
                            // the column is always filled.
                            myCommand.Parameters.AddWithValue("@DueDate", clsDbase.IsDate(invoice.GetDueDate) ? Convert.ToDateTime(invoice.GetDueDate) : invoice.GetIDate);
                            myCommand.Parameters.AddWithValue("@MyNum", invoice.GetMyNum);

                            myCommand.Parameters.Add("@Card", SqlDbType.VarChar).Value = invoice.GetCard != null && invoice.GetCard != string.Empty ? invoice.GetCard : DBNull.Value;
                            myCommand.Parameters.Add("@Note", SqlDbType.VarChar).Value = invoice.GetNote != null && invoice.GetNote != string.Empty ? invoice.GetNote : DBNull.Value;
                            myCommand.Parameters.Add("@Tag", SqlDbType.VarChar).Value = invoice.GetTag != null && invoice.GetTag != string.Empty ? invoice.GetTag : DBNull.Value;

                            myCommand.Parameters.AddWithValue("@PropID", invoice.GetPropID);
                            myCommand.Parameters.AddWithValue("@ProjID", invoice.GetProjId);
                            myCommand.Parameters.AddWithValue("@UserName", invoice.GetUserInvName);
                            myCommand.Parameters.AddWithValue("@BranchID", invoice.GetBranchID);
                            myCommand.Parameters.AddWithValue("@NoEntry", invoice.GetNoEntry);
                            myCommand.Parameters.AddWithValue("@FUserID", invoice.GetFUserID);
                            myCommand.Parameters.AddWithValue("@TUserID", invoice.GetTUserID);
                            myCommand.Parameters.AddWithValue("@DState", invoice.GetDState);

                            myCommand.Parameters.Add("@DRem", SqlDbType.VarChar).Value = invoice.GetDrem != null && invoice.GetDrem != string.Empty ? invoice.GetDrem : DBNull.Value;

                            myCommand.Parameters.AddWithValue("@DelegateID", invoice.GetDelegateID);
                            myCommand.Parameters.AddWithValue("@RetInv_ID", invoice.GetRetInv_ID);


                            myCommand.Parameters.AddWithValue("@Pos_Payment", invoice.GetPOS_Payment);
                            myCommand.Parameters.AddWithValue("@Pos_Returned", invoice.GetPOS_Returned);
                            myCommand.Parameters.AddWithValue("@Pos_Visa", invoice.GetPOS_Visa);
                            myCommand.Parameters.AddWithValue("@Pos_Bank", invoice.GetPOS_Banks);
                            // Each invoice saved here is written with sub number 1.
                            myCommand.Parameters.AddWithValue("@SubNum", 1);
                            myCommand.Parameters.AddWithValue("@InsuranceID", invoice.GetInsuranceID);
                            myCommand.Parameters.AddWithValue("@InsuranceDis", invoice.GetInsuranceDis);
                            myCommand.Parameters.Add("@InsuranceTxt", SqlDbType.VarChar).Value = invoice.GetInsuranceTXT != null && invoice.GetInsuranceTXT != string.Empty ? invoice.GetInsuranceTXT : DBNull.Value;
                            myCommand.Parameters.Add("@InsuranceCompany", SqlDbType.VarChar).Value = invoice.GetInsuranceCompany != null && invoice.GetInsuranceCompany != string.Empty ? invoice.GetInsuranceCompany : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@CSAID", invoice.GetCSAID);
                            myCommand.Parameters.AddWithValue("@Pos_Bonus", invoice.GetPOS_Bonus);
                            myCommand.Parameters.AddWithValue("@SessionID", invoice.GetSessionID);
                            myCommand.Parameters.AddWithValue("@Itime", invoice.GetC_Time);
                            myCommand.Parameters.AddWithValue("@IsPending", invoice.GetIsPending);

                            // The assignment to Value replaces what AddWithValue was given, so
                            // each VAT parameter ends up holding either the invoice text or
                            // DBNull.
                            myCommand.Parameters.AddWithValue("@VatPoBox", SqlDbType.VarChar).Value = invoice.VatPoBox != null && invoice.VatPoBox != string.Empty ? invoice.VatPoBox : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@VatBuildNo", SqlDbType.VarChar).Value = invoice.VatBuildNo != null && invoice.VatBuildNo != string.Empty ? invoice.VatBuildNo : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@VatBuildAddNo", SqlDbType.VarChar).Value = invoice.VatBuildAddNo != null && invoice.VatBuildAddNo != string.Empty ? invoice.VatBuildAddNo : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@VatCRN", SqlDbType.VarChar).Value = invoice.VatCRN != null && invoice.VatCRN != string.Empty ? invoice.VatCRN : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@VatStreetName", SqlDbType.VarChar).Value = invoice.VatStreetName != null && invoice.VatStreetName != string.Empty ? invoice.VatStreetName : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@VatCityName", SqlDbType.VarChar).Value = invoice.VatCityName != null && invoice.VatCityName != string.Empty ? invoice.VatCityName : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@VatDistrictName", SqlDbType.VarChar).Value = invoice.VatDistrictName != null && invoice.VatDistrictName != string.Empty ? invoice.VatDistrictName : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@VatIdentityNumber", SqlDbType.VarChar).Value = invoice.VatIdentityNumber != null && invoice.VatIdentityNumber != string.Empty ? invoice.VatIdentityNumber : DBNull.Value;

                            myCommand.Parameters.AddWithValue("@MobileNum", SqlDbType.VarChar).Value = invoice.GetCSPhone1 != null && invoice.GetCSPhone1 != string.Empty ? invoice.GetCSPhone1 : DBNull.Value;
                            myCommand.Parameters.AddWithValue("@MyVersion", SqlDbType.VarChar).Value = invoice.MyVersion != null && invoice.MyVersion != string.Empty ? invoice.MyVersion : DBNull.Value;
                            // Runs the header INSERT inside the transaction and returns the
                            // identity selected by the batch.
                            object last_Out_ID = myCommand.ExecuteScalar();

                            IID = clsDbase.ToInt32(last_Out_ID);

                            // Looks the header up again by type and GUID on the same connection
                            // and transaction. A positive result wins over the scalar result; for
                            // example, a scalar of 0 with a lookup of 57 gives IID 57, while a
                            // lookup of 0 keeps the scalar value.
                            int iidGuid = Get_IID_Invoice_Guid(myconn, myTrans, invoice.GetIType, invoice.GetGUID);
                            if (iidGuid > 0)
                            {
                                if (IID != iidGuid)
                                    IID = iidGuid;
                            }
                            // Without a positive id there is nothing to attach detail rows to, so
                            // the header insert is rolled back and 0 is returned without an alert.
                            if (IID > 0)
                            {
                                using (SqlCommand myCommand2 = myconn.CreateCommand())
                                {
                                    myCommand2.Transaction = myTrans;
                                    // Adds one companion row keyed by the header id and invoice
                                    // type, holding order references and customer and delegate
                                    // details.
                                    myCommand2.CommandText = @"INSERT INTO tblInfoInvoice(
                                                            [IID],[IType],[OfficeOrder],[DateOrder],[NumOrder],[LocOrder],[CostOrder],[CSName],[CSID],[CSAID],
                                                            [CSAddress],[CSEmail],[SName],[DName]
                                                        )VALUES(
                                                            @IID,@IType,@OfficeOrder,@DateOrder,@NumOrder,@LocOrder,@CostOrder,@CSName,@CSID,@CSAID,
                                                            @CSAddress,@CSEmail,@SName,@DName);";
                                    myCommand2.Parameters.AddWithValue("@IID", IID);
                                    myCommand2.Parameters.AddWithValue("@IType", invoice.GetIType);
                                    myCommand2.Parameters.AddWithValue("@OfficeOrder", SqlDbType.VarChar).Value = invoice.GetOfficeOrder != null && invoice.GetOfficeOrder != string.Empty ? invoice.GetOfficeOrder : DBNull.Value;
                                    myCommand2.Parameters.AddWithValue("@DateOrder", SqlDbType.VarChar).Value = invoice.GetDateOrder != null && invoice.GetDateOrder != string.Empty ? invoice.GetDateOrder : DBNull.Value;
                                    myCommand2.Parameters.AddWithValue("@NumOrder", SqlDbType.VarChar).Value = invoice.GetNumOrder != null && invoice.GetNumOrder != string.Empty ? invoice.GetNumOrder : DBNull.Value;
                                    myCommand2.Parameters.AddWithValue("@LocOrder", SqlDbType.VarChar).Value = invoice.GetLocOrder != null && invoice.GetLocOrder != string.Empty ? invoice.GetLocOrder : DBNull.Value;
                                    // Cost and customer ids are bound as given; only the text
                                    // columns in this row are turned into NULL when empty.
                                    myCommand2.Parameters.AddWithValue("@CostOrder", invoice.GetCostOrder);
                                    myCommand2.Parameters.AddWithValue("@CSName", SqlDbType.VarChar).Value = invoice.GetCSName != null && invoice.GetCSName != string.Empty ? invoice.GetCSName : DBNull.Value;
                                    myCommand2.Parameters.AddWithValue("@CSID", invoice.GetCSID);
                                    myCommand2.Parameters.AddWithValue("@CSAID", invoice.GetCSAID);
                                    myCommand2.Parameters.AddWithValue("@CSAddress", SqlDbType.VarChar).Value = invoice.GetCSAddress != null && invoice.GetCSAddress != string.Empty ? invoice.GetCSAddress : DBNull.Value;
                                    myCommand2.Parameters.AddWithValue("@CSEmail", SqlDbType.VarChar).Value = invoice.GetCSEmail != null && invoice.GetCSEmail != string.Empty ? invoice.GetCSEmail : DBNull.Value;
                                    myCommand2.Parameters.AddWithValue("@SName", SqlDbType.VarChar).Value = invoice.GetSName != null && invoice.GetSName != string.Empty ? invoice.GetSName : DBNull.Value;
                                    myCommand2.Parameters.AddWithValue("@DName", SqlDbType.VarChar).Value = invoice.GetDName != null && invoice.GetDName != string.Empty ? invoice.GetDName : DBNull.Value;

                                    // Any failure here throws into the inner catch, which rolls
                                    // back the header insert as well.
                                    myCommand2.ExecuteNonQuery();
                                }


                                // Set before the item moves are written because
                                // AddItemsToMovesSQLAsync receives the invoice object along with
                                // the id.
                                invoice.GetIID = IID;
                                invoice.GetGUID = InvoiceGUID;
                                // AddItemsToMovesSQLAsync reports failure by returning false and
                                // filling msg by ref; throwing here moves control to the inner
                                // catch so the header and info rows are rolled back with the
                                // items.
                                if (IID > 0 && !AddItemsToMovesSQLAsync(myconn, myTrans, IID, invoice, false, invoice.GetDebt, ref msg))
                                {
                                    throw new Exception(msg);
                                }

                                // Commit happens only after the header, info row and item moves
                                // have all been written, so a saved invoice never exists without
                                // its details.
                                myTrans.Commit();
                                ret = IID;
                            }
                            else
                            {
                                // Rolling back here discards the header row that ExecuteScalar may
                                // have inserted.
                                myTrans.Rollback();
                                ret = 0;
                            }
                        }

                    }
                    catch (System.Exception ex)
                    {
                        // Undoes every statement run in this transaction; the using block then
                        // closes the connection.
                        myTrans.Rollback();
                       
                        // Certain server and credential substrings are replaced in the message
                        // before it is shown, so the alert does not display them verbatim.
                        string errText = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("YOUR_SQL_USER", "User").Replace("YOUR_SQL_PASSWORD", "Pass");
                       
                         // The alert is awaited on the current main page, so this method finishes
                         // only after the user dismisses it.
                         await Application.Current.MainPage.DisplayAlert("Error saving", errText, "Ok");
                        // Callers detect the failure only through the 0 return value, because the
                        // exception is not rethrown.
                        ret = 0;
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Catches failures outside the transaction block, such as a bad connection string,
                // a timeout in Open or a failed BeginTransaction; ret is still 0 here and the same
                // substring replacement is applied to the message.
                string errText = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("YOUR_SQL_USER", "User").Replace("YOUR_SQL_PASSWORD", "Pass");
               
                await Application.Current.MainPage.DisplayAlert("Error saving", errText, "Ok");
            }

            // Returns the committed header id, or 0 after a rollback or any caught error.
            return ret;
        }


 
    }
}

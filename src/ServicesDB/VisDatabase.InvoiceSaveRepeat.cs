/*
 * Saves an invoice to SQL Server inside a transaction held by clsModule: a header row goes to
 * tblBayInvoice or tblSaleInvoice depending on the invoice type, an order and customer row goes to
 * tblInfoInvoice, and AddItemsToMovesSQL writes the item lines. The GUID acts as a duplicate
 * guard, and a fresh invoice number comes from NextInvoiceNumber before the insert. The new row id
 * is read back by GUID and written into the invoice object, so later steps and the caller can link
 * to it. The commit happens only after all three writes succeed. A SqlException rolls back and
 * shows an alert, and the finally block always releases the transaction and disposes the command.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        /// <summary>
        /// Returns the new invoice id, or 0 when the database is not connected, the id cannot be
        /// found, or a SqlException occurs. Also sets GetGUID, GetINum and GetIID on the passed
        /// invoice.
        /// </summary>
        public async Task<int> SaveInvoice(VisInvoiceInfo invoice)
        {
            string sqlCommand = "";
            string strCN = "";
            Guid vGuid = Guid.NewGuid();

            string strErrorMsg = "";
            int icType2 = 0;
            int invoiceID = 0;
            int itmDebitCredit = 0, ICountInvoices = 0;
            bool itmIsRepalce = false;
            bool itmIsReBarcode = false;
            int itmSid = 0;

            // The transaction is opened before the duplicate check. Every exit path must therefore
            // call DelTransaction_Database, either directly as in the duplicate branch or through
            // the finally block further down.
            clsModule.BeginTransaction_Database();
            // Keeps a GUID the caller already assigned, so resubmitting the same invoice hits the
            // duplicate check below. A new GUID is made only when the invoice has none. The value
            // set at declaration is always replaced here.
            vGuid = (invoice.GetGUID != Guid.Empty ? invoice.GetGUID : Guid.NewGuid());

            // A positive result means a row with this GUID already exists. The transaction is
            // released and the save is refused with an exception, before any invoice number is
            // taken or any row is written.
            if (GetInvoiceFromGuid(vGuid) > 0)
            {
                strErrorMsg = "The transaction is exist ?";
                clsModule.DelTransaction_Database();
                throw new Exception(strErrorMsg);
            }

            // Stores the chosen GUID back on the invoice, so the header insert and the later id
            // lookup by GUID both use the same value.
            invoice.GetGUID = vGuid;
            // Trunsaction DB is okay to save data ?

            // Save Header
            // Add bill 
            invoice.GetINum = await NextInvoiceNumber(invoice.GetBook, invoice.GetIType, invoice.GetPropID, invoice.GetINum);
            // The number returned by NextInvoiceNumber, computed from book, type, PropID and the
            // current number, is kept here and used as @Inum in the header insert.
            var strNewInum = invoice.GetINum;

            // Nothing is saved when the server connection flag is false. The method then drops to
            // the final return and gives back 0.
            if (clsModule.ServerInterface.GetDbIsConnect)
            {
                icType2 = invoice.GetIType;
                // Picks the header table by invoice type. The three Bay types share tblBayInvoice
                // and the three Sale-side types share tblSaleInvoice. Any other type leaves strCN
                // as an empty string.
                switch (icType2)
                {
                    case InvoiceType.Bay:
                    case InvoiceType.PayTos:
                    case InvoiceType.BayTemplet:
                        strCN = "tblBayInvoice";
                        break;
                    case InvoiceType.Sale:
                    case InvoiceType.RecivedFrom:
                    case InvoiceType.SaleTemlete:
                        strCN = "tblSaleInvoice";
                        break;
                }
                double _cValue = invoice.GetCValue;
                int _HowBill = invoice.GetHowBill;

                // Gives SCMD a value before the try block so the finally block can dispose it. It
                // is replaced by the transaction-bound command before the first insert.
                SqlCommand SCMD = clsModule.DB_SQLConn.CreateCommand();

                // Fills the ref locals from the invoice type and the debit and credit accounts.
                GetItemsInfo(icType2, invoice.GetDebt, invoice.GetCredit, ref ICountInvoices, ref itmDebitCredit, ref itmIsRepalce, ref itmIsReBarcode, ref itmSid);
                try
                {
                    ///////////////////------------- Saving to tblBayInvoice or tblSaleInvoice

                    if (invoice.GetTp == InvoiceType.Sale && invoice.GetcBonus > 0 && invoice.GetCSAID > 0)
                    {
                        // Adds the net bonus to the customer or supplier row whose Aid equals
                        // CSAID. For example, cBonus 50 and rBonus2 20 add 30 to [Bonus]. This
                        // runs only for Sale invoices with a positive bonus and CSAID.
                        var itmBonus = invoice.GetcBonus - invoice.GetrBonus2;
                        clsDbase.SaveAnyDataTable("UPDATE tblCustSupp SET [Bonus]=[Bonus]+" + itmBonus + " Where (Aid =" + invoice.GetCSAID + ")");
                    }
                    // Same bonus update as above, for RecivedFrom invoices. Both checks use GetTp,
                    // not GetIType.
                    if (invoice.GetTp == InvoiceType.RecivedFrom && invoice.GetcBonus > 0 && invoice.GetCSAID > 0)
                    {
                        var itmBonus = invoice.GetcBonus - invoice.GetrBonus2;
                        clsDbase.SaveAnyDataTable("UPDATE tblCustSupp SET [Bonus]=[Bonus]+" + itmBonus + " Where (Aid =" + invoice.GetCSAID + ")");
                    }


                    var strSqlSabe3 = "";


                    // Column list and value list are in the same order and must stay aligned when
                    // a column is added or removed. The table name is joined in from strCN; every
                    // value goes in as a parameter.
                    strSqlSabe3 = @"INSERT INTO " + strCN + @"(
                            [GUID],[Inum],[Idoc],[Idate],[Total],[Ltotal],[Mtotal],[Dis],[Dis2],[CID],[IsDelete],[IsPost],[Book],[Itype],[AIDDebt],
                            [AIDCredit],[AIDdis],[HowBill],[MatTotal],[MatCnt],[Rate],[Profit],[Payment],[AIDsnd],[OrderID],[DRNoteID],
                            [TaxID],[TaxTotal],[TaxLtotal],[TaxMtotal],[TaxRate],[AIDtax],[DueDate],[MyNum],[Card],[Note],[Tag],[PropID],
                            [ProjID],[UserName],[BranchID],[NoEntry],[FUserID],[TUserID],[DState],[DRem],[DelegateID],[RetInv_ID],
                            [Pos_Payment],[Pos_Returned],[Pos_Visa],[Pos_Bank],[SubNum],[InsuranceID],[InsuranceDis],[InsuranceTxt],
                            [InsuranceCompany],[CSAid],[Pos_Bonus],[SessionID],[PubNum],[Itime],[IsPending],[MobileNum],
                            [VatPoBox],[VatBuildNo],[VatBuildAddNo],[VatCRN],[VatStreetName],[VatCityName],[VatDistrictName],[VatIdentityNumber]
                        )VALUES(
                            @GUID,@Inum,@Idoc,@Idate,@Total,@Ltotal,@Mtotal,@Dis,@Dis2,@CID,@IsDelete,@IsPost,@Book,@Itype,@AIDDebt,
                            @AIDCredit,@AIDdis,@HowBill,@MatTotal,@MatCnt,@Rate,@Profit,@Payment,@AIDsnd,@OrderID,@DRNoteID,
                            @TaxID,@TaxTotal,@TaxLtotal,@TaxMtotal,@TaxRate,@AIDtax,@DueDate,@MyNum,@Card,@Note,@Tag,@PropID,
                            @ProjID,@UserName,@BranchID,@NoEntry,@FUserID,@TUserID,@DState,@DRem,@DelegateID,@RetInv_ID,
                            @Pos_Payment,@Pos_Returned,@Pos_Visa,@Pos_Bank,@SubNum,@InsuranceID,@InsuranceDis,@InsuranceTxt,
                            @InsuranceCompany,@CSAid,@Pos_Bonus,@SessionID,@PubNum,@Itime,@IsPending,@MobileNum,
                            @VatPoBox,@VatBuildNo,@VatBuildAddNo,@VatCRN,@VatStreetName,@VatCityName,@VatDistrictName,@VatIdentityNumber
                        );";

                    sqlCommand = strSqlSabe3;
                    // Binding the command to clsModule.mySqlTrans puts the header insert into the
                    // open transaction, so a rollback removes it.
                    SCMD = new SqlCommand(sqlCommand, clsModule.DB_SQLConn, clsModule.mySqlTrans);
                    SCMD.CommandType = CommandType.Text;
                    SCMD.Parameters.AddWithValue("@GUID", invoice.GetGUID);
                    SCMD.Parameters.AddWithValue("@Inum", strNewInum);
                    SCMD.Parameters.AddWithValue("@PubNum", invoice.GetPubNum);
                    // Null or empty text is stored as DBNull rather than an empty string. The same
                    // pattern repeats for Card, Note, Tag, DRem and the insurance text columns.
                    SCMD.Parameters.Add("@Idoc", SqlDbType.VarChar).Value = (invoice.GetIDoc != null && invoice.GetIDoc != string.Empty) ? invoice.GetIDoc : (Object)DBNull.Value;
                    SCMD.Parameters.AddWithValue("@Idate", invoice.GetIDate);
                    SCMD.Parameters.AddWithValue("@Total", invoice.GetTotal);
                    SCMD.Parameters.AddWithValue("@Ltotal", invoice.GetLTotal);
                    SCMD.Parameters.AddWithValue("@Mtotal", invoice.GetMTotal);
                    SCMD.Parameters.AddWithValue("@Dis", invoice.GetDis);
                    SCMD.Parameters.AddWithValue("@Dis2", invoice.GetTotDis2);
                    SCMD.Parameters.AddWithValue("@CID", invoice.GetCID);
                    SCMD.Parameters.AddWithValue("@IsDelete", invoice.GetIsDel);
                    SCMD.Parameters.AddWithValue("@IsPost", invoice.GetIsPost);
                    // A missing book name is saved as "A".
                    SCMD.Parameters.Add("@Book", SqlDbType.VarChar).Value = (invoice.GetBook == String.Empty || invoice.GetBook == null ? "A" : invoice.GetBook);
                    SCMD.Parameters.AddWithValue("@Itype", invoice.GetIType);
                    SCMD.Parameters.AddWithValue("@AIDDebt", invoice.GetDebt);
                    SCMD.Parameters.AddWithValue("@AIDCredit", invoice.GetCredit);
                    SCMD.Parameters.AddWithValue("@AIDdis", invoice.GetAccDis);
                    SCMD.Parameters.AddWithValue("@HowBill", invoice.GetHowBill);
                    SCMD.Parameters.AddWithValue("@MatTotal", invoice.GetMatTotal);
                    SCMD.Parameters.AddWithValue("@MatCnt", invoice.GetMatCnt);
                    SCMD.Parameters.AddWithValue("@Rate", invoice.GetRate);
                    SCMD.Parameters.AddWithValue("@Profit", invoice.GetProfit);
                    SCMD.Parameters.AddWithValue("@Payment", invoice.GetPayment);
                    SCMD.Parameters.AddWithValue("@AIDsnd", invoice.GetSnd);
                    SCMD.Parameters.AddWithValue("@OrderID", invoice.GetOrderID);
                    SCMD.Parameters.AddWithValue("@DRNoteID", invoice.GetDRNoteID);
                    SCMD.Parameters.AddWithValue("@TaxID", invoice.GetTaxID);
                    SCMD.Parameters.AddWithValue("@TaxTotal", invoice.GetTaxTotal);
                    SCMD.Parameters.AddWithValue("@TaxLtotal", invoice.GetTaxLtotal);
                    SCMD.Parameters.AddWithValue("@TaxMtotal", invoice.GetTaxMtotal);
                    SCMD.Parameters.AddWithValue("@TaxRate", invoice.GetTaxRate);
                    SCMD.Parameters.AddWithValue("@AIDtax", invoice.GetTax);
                    // When clsDbase.IsDate rejects the due date text, the invoice date is used, so
                    // DueDate is never left empty.
                    SCMD.Parameters.AddWithValue("@DueDate", clsDbase.IsDate(invoice.GetDueDate) ? Convert.ToDateTime(invoice.GetDueDate) : invoice.GetIDate);
                    SCMD.Parameters.AddWithValue("@MyNum", invoice.GetMyNum);
                    SCMD.Parameters.Add("@Card", SqlDbType.VarChar).Value = (invoice.GetCard != null && invoice.GetCard != string.Empty) ? invoice.GetCard : (Object)DBNull.Value;
                    SCMD.Parameters.Add("@Note", SqlDbType.VarChar).Value = invoice.GetNote != null && invoice.GetNote != string.Empty ? invoice.GetNote : (Object)DBNull.Value;
                    SCMD.Parameters.Add("@Tag", SqlDbType.VarChar).Value = (invoice.GetTag != null && invoice.GetTag != string.Empty) ? invoice.GetTag : (Object)DBNull.Value;
                    SCMD.Parameters.AddWithValue("@PropID", invoice.GetPropID);
                    SCMD.Parameters.AddWithValue("@ProjID", invoice.GetProjId);
                    SCMD.Parameters.AddWithValue("@UserName", invoice.GetUserInvName);
                    SCMD.Parameters.AddWithValue("@BranchID", invoice.GetBranchID);
                    SCMD.Parameters.AddWithValue("@NoEntry", invoice.GetNoEntry);
                    SCMD.Parameters.AddWithValue("@FUserID", invoice.GetFUserID);
                    SCMD.Parameters.AddWithValue("@TUserID", invoice.GetTUserID);
                    SCMD.Parameters.AddWithValue("@DState", invoice.GetDState);
                    SCMD.Parameters.Add("@DRem", SqlDbType.VarChar).Value = (invoice.GetDrem != null && invoice.GetDrem != string.Empty) ? invoice.GetDrem : (Object)DBNull.Value;
                    SCMD.Parameters.AddWithValue("@DelegateID", invoice.GetDelegateID);
                    SCMD.Parameters.AddWithValue("@RetInv_ID", invoice.GetRetInv_ID);
                    SCMD.Parameters.AddWithValue("@Pos_Payment", invoice.GetPOS_Payment);
                    SCMD.Parameters.AddWithValue("@Pos_Returned", invoice.GetPOS_Returned);
                    SCMD.Parameters.AddWithValue("@Pos_Visa", invoice.GetPOS_Visa);
                    SCMD.Parameters.AddWithValue("@Pos_Bank", invoice.GetPOS_Banks);
                    // Every invoice saved here gets SubNum 1.
                    SCMD.Parameters.AddWithValue("@SubNum", 1);
                    SCMD.Parameters.AddWithValue("@InsuranceID", invoice.GetInsuranceID);
                    SCMD.Parameters.AddWithValue("@InsuranceDis", invoice.GetInsuranceDis);
                    SCMD.Parameters.Add("@InsuranceTxt", SqlDbType.VarChar).Value = (invoice.GetInsuranceTXT != null && invoice.GetInsuranceTXT != string.Empty ? invoice.GetInsuranceTXT : (Object)DBNull.Value);
                    SCMD.Parameters.Add("@InsuranceCompany", SqlDbType.VarChar).Value = (invoice.GetInsuranceCompany != null && invoice.GetInsuranceCompany != string.Empty ? invoice.GetInsuranceCompany : (Object)DBNull.Value);
                    SCMD.Parameters.AddWithValue("@CSAID", invoice.GetCSAID);
                    SCMD.Parameters.AddWithValue("@Pos_Bonus", invoice.GetPOS_Bonus);
                    SCMD.Parameters.AddWithValue("@SessionID", invoice.GetSessionID);
                    SCMD.Parameters.AddWithValue("@Itime", invoice.GetC_Time);
                    SCMD.Parameters.AddWithValue("@IsPending", invoice.GetIsPending);
                    // The SqlDbType.VarChar passed to AddWithValue is only the initial value. The
                    // .Value assignment replaces it, so the stored value is the VAT text or
                    // DBNull. The same applies to the following VAT and MobileNum lines.
                    SCMD.Parameters.AddWithValue("@VatPoBox", SqlDbType.VarChar).Value = (invoice.VatPoBox != null && invoice.VatPoBox != string.Empty ? invoice.VatPoBox : (Object)DBNull.Value);
                    SCMD.Parameters.AddWithValue("@VatBuildNo", SqlDbType.VarChar).Value = (invoice.VatBuildNo != null && invoice.VatBuildNo != string.Empty ? invoice.VatBuildNo : (Object)DBNull.Value);
                    SCMD.Parameters.AddWithValue("@VatBuildAddNo", SqlDbType.VarChar).Value = (invoice.VatBuildAddNo != null && invoice.VatBuildAddNo != string.Empty ? invoice.VatBuildAddNo : (Object)DBNull.Value);
                    SCMD.Parameters.AddWithValue("@VatCRN", SqlDbType.VarChar).Value = (invoice.VatCRN != null && invoice.VatCRN != string.Empty ? invoice.VatCRN : (Object)DBNull.Value);
                    SCMD.Parameters.AddWithValue("@VatStreetName", SqlDbType.VarChar).Value = (invoice.VatStreetName != null && invoice.VatStreetName != string.Empty ? invoice.VatStreetName : (Object)DBNull.Value);
                    SCMD.Parameters.AddWithValue("@VatCityName", SqlDbType.VarChar).Value = (invoice.VatCityName != null && invoice.VatCityName != string.Empty ? invoice.VatCityName : (Object)DBNull.Value);
                    SCMD.Parameters.AddWithValue("@VatDistrictName", SqlDbType.VarChar).Value = (invoice.VatDistrictName != null && invoice.VatDistrictName != string.Empty ? invoice.VatDistrictName : (Object)DBNull.Value);
                    SCMD.Parameters.AddWithValue("@VatIdentityNumber", SqlDbType.VarChar).Value = (invoice.VatIdentityNumber != null && invoice.VatIdentityNumber != string.Empty ? invoice.VatIdentityNumber : (Object)DBNull.Value);
                    // The mobile number column takes the customer's first phone value.
                    SCMD.Parameters.AddWithValue("@MobileNum", SqlDbType.VarChar).Value = (invoice.GetCSPhone1 != null && invoice.GetCSPhone1 != string.Empty ? invoice.GetCSPhone1 : (Object)DBNull.Value);

                    // Inserts the header row. Its generated id is not returned by this call, so it
                    // is looked up next.
                    SCMD.ExecuteNonQuery();

                    ////// Gets Invoice ID from Sql
                    invoiceID = Get_Invoice_IID(vGuid, icType2);
                    // When the lookup by GUID and type gives no positive id, Get_IID_Invoice is
                    // tried with the type alone.
                    if (invoiceID <= 0)
                    {
                        invoiceID = Get_IID_Invoice(icType2);
                    }
                    // Clears the old parameters before a new command is built for the info row.
                    SCMD.Parameters.Clear();


                    // The info row needs a valid header id for IID. With no id, the info row is
                    // skipped and nothing is committed later in this method.
                    if (invoiceID > 0)
                    {
                        //--------------------------------------------------------- Insert to tblInfoInvoice ( iType, CustSuppID )
                        sqlCommand =
                            @"INSERT INTO tblInfoInvoice(
                                [IID],[IType],[OfficeOrder],[DateOrder],[NumOrder],[LocOrder],[CostOrder],[CSName],[CSID],[CSAID],
                                [CSAddress],[CSEmail],[SName],[DName]
                            )VALUES(
                                @IID,@IType,@OfficeOrder,@DateOrder,@NumOrder,@LocOrder,@CostOrder,@CSName,@CSID,@CSAID,
                                @CSAddress,@CSEmail,@SName,@DName);";
                        // A new command on the same connection and transaction, so the info row
                        // commits or rolls back together with the header.
                        SCMD = new SqlCommand(sqlCommand, clsModule.DB_SQLConn, clsModule.mySqlTrans);
                        SCMD.CommandType = CommandType.Text;
                        SCMD.Parameters.AddWithValue("@IID", invoiceID);
                        SCMD.Parameters.AddWithValue("@IType", invoice.GetIType);
                        // Here AddWithValue takes DBNull directly for empty text, so SqlClient
                        // infers the parameter type from the value.
                        SCMD.Parameters.AddWithValue("@OfficeOrder", (invoice.GetOfficeOrder != null && invoice.GetOfficeOrder != string.Empty) ? invoice.GetOfficeOrder : (Object)DBNull.Value);
                        SCMD.Parameters.AddWithValue("@DateOrder", (invoice.GetDateOrder != null && invoice.GetDateOrder != string.Empty) ? invoice.GetDateOrder : (Object)DBNull.Value);
                        SCMD.Parameters.AddWithValue("@NumOrder", (invoice.GetNumOrder != null && invoice.GetNumOrder != string.Empty) ? invoice.GetNumOrder : (Object)DBNull.Value);
                        SCMD.Parameters.AddWithValue("@LocOrder", (invoice.GetLocOrder != null && invoice.GetLocOrder != string.Empty) ? invoice.GetLocOrder : (Object)DBNull.Value);
                        // CostOrder, CSID and CSAID are passed as they are; only the text columns
                        // are mapped to DBNull.
                        SCMD.Parameters.AddWithValue("@CostOrder", invoice.GetCostOrder);
                        SCMD.Parameters.AddWithValue("@CSName", (invoice.GetCSName != null && invoice.GetCSName != string.Empty) ? invoice.GetCSName : (Object)DBNull.Value);
                        SCMD.Parameters.AddWithValue("@CSID", invoice.GetCSID);
                        SCMD.Parameters.AddWithValue("@CSAID", invoice.GetCSAID);
                        SCMD.Parameters.AddWithValue("@CSAddress", (invoice.GetCSAddress != null && invoice.GetCSAddress != string.Empty) ? invoice.GetCSAddress : (Object)DBNull.Value);
                        SCMD.Parameters.AddWithValue("@CSEmail", (invoice.GetCSEmail != null && invoice.GetCSEmail != string.Empty) ? invoice.GetCSEmail : (Object)DBNull.Value);
                        SCMD.Parameters.AddWithValue("@SName", (invoice.GetSName != null && invoice.GetSName != string.Empty) ? invoice.GetSName : (Object)DBNull.Value);
                        SCMD.Parameters.AddWithValue("@DName", (invoice.GetDName != null && invoice.GetDName != string.Empty) ? invoice.GetDName : (Object)DBNull.Value);
                        //InvoiceOrder
                        var OfficeOrder = invoice.GetSName; // Office
                        var DateOrder = invoice.GetDName; // Date

                        SCMD.ExecuteNonQuery();
                        SCMD.Parameters.Clear();
                    }



                    // Writes the id and GUID back onto the invoice, so AddItemsToMovesSQL and the
                    // caller see the saved identity.
                    invoice.GetIID = invoiceID;
                    invoice.GetGUID = vGuid;

                    if (invoiceID > 0)
                    {
                        // Item moves are written with the debit account and the flag false. A
                        // false result throws with the message it filled in. That exception is not
                        // a SqlException, so the catch below skips it; the finally block still
                        // runs and the exception leaves the method.
                        if (!AddItemsToMovesSQL(invoice, false, invoice.GetDebt, ref strErrorMsg))
                        {
                            throw new Exception(strErrorMsg);
                        }


                        // Commit happens only after the header, the info row and the item moves
                        // are all written. With invoiceID 0, this is skipped and the finally block
                        // releases the uncommitted transaction.
                        clsModule.CommitTransaction_Database();
                    }


                    // Returns the id. This is 0 when neither lookup found the header row, even
                    // though the insert itself ran.
                    return invoiceID;
                }
                catch (SqlException ex)
                {
                    // The caller gets 0 on a database error, the same as on a failed lookup.
                    invoiceID = 0;
                    // Replaces the server, user and password text in the exception message with
                    // neutral words before the message is shown on screen.
                    var strSafeMsg = ex.Message.Replace("203.0.113.10,1803", "Server 3")
                        .Replace("DB_USER_PLACEHOLDER", "User")
                        .Replace("DB_PASSWORD_PLACEHOLDER", "Pass");
                    // Adds any message already collected to the end of the SQL error text.
                    strErrorMsg = strSafeMsg + " " + strErrorMsg;

                    // Rolls back the bonus-independent writes made through mySqlTrans: the header,
                    // the info row and any item moves.
                    clsModule.RollbackTransaction_Database();

                    // Shows the error on the app's main page and waits for the user to dismiss it
                    // before returning.
                    await Application.Current.MainPage.DisplayAlert("Error saving", strErrorMsg, "Ok");
                    return invoiceID;
                }
                finally
                {
                    // Runs after commit, rollback or an uncaught exception. It releases the
                    // transaction and disposes the last command built.
                    clsModule.DelTransaction_Database();
                    SCMD.Dispose();
                }
            }

            // Reached only when the connection flag was false. No invoice row is written, and the
            // transaction opened at the start is not committed here.
            return invoiceID;
        }
    }
}

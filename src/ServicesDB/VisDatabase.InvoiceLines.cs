/*
 * Saves an invoice's material lines to SQL Server and keeps the related stock tables in step.
 * AddInvoiceAsync is the entry point: it calls InsertInvoiceSQL and shows any error as an alert.
 * Get_IID_Invoice_Guid finds a header IID by GUID in the purchase or sale header table.
 * AddItemsToMovesSQLAsync walks item.Details and writes one tblMatMoves row per material line
 * through SaveInvRow, while adjusting tblMats and tblMatBalance totals, filling or draining expiry
 * batches in tblMatExpBalance, relinking serials and passing returned quantities to
 * Edit_Ret_Quant. The line-level statements all take the caller's connection and transaction, so a
 * false return with Err_Msg set is how failure reaches the caller.
 */
using System;
using System.Text.Json;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase:IVisDatabase
    {
        /// <summary>
        /// Saves one invoice whole through InsertInvoiceSQL: the header (tblSaleInvoice or
        /// tblBayInvoice) and its tblInfoInvoice row are written first, then, with the header's
        /// IID (looked up again by GUID), the lines through AddItemsToMovesSQLAsync, all in one
        /// transaction. Returns the header IID, 0 when nothing was committed, or -1 when the
        /// document is already on the server (same GUID).
        /// </summary>
        public async Task<int> AddInvoiceAsync(VisInvoiceInfo invoice)
        {
            // Starts at -1 so that, if InsertInvoiceSQL throws before the assignment, the catch
            // still returns -1 after the alert; the caller cannot tell that apart from the
            // duplicate-GUID result.
            int IID = -1;
            try
            {
                IID = await InsertInvoiceSQL(invoice);
                return IID;
            }
            catch (Exception ex)
            {
                // The message is shown on the current main page and awaited before returning, so
                // the caller resumes only after the user dismisses it.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", ex.Message, "Ok");
                return IID;
            }  
        }


        /// <summary>
        /// Returns the IID of the header row whose GUID matches, read from tblBayInvoice when Itp
        /// is Purchase and from tblSaleInvoice for every other type. It returns 0 both when no row
        /// matches and when the query fails for any reason, because the catch swallows the
        /// exception and returns Val, which is still 0. The query runs inside the given
        /// transaction, so a header inserted earlier in that transaction is visible here.
        /// </summary>
        int Get_IID_Invoice_Guid(SqlConnection conn, SqlTransaction trans, int Itp, Guid guid)
        {
            int Val = 0;

            try
            {
                // The GUID is formatted into the WHERE clause as text and compared with the GUID
                // column; the table name is the only thing Itp changes.
                using (SqlCommand cmd1 = new SqlCommand(string.Format("Select IID From {0} Where (GUID ='{1}')", (Itp == (int)VisMatMoves.MatInvType.Purchase ? "tblBayInvoice" : "tblSaleInvoice"), guid), conn, trans))
                {
                    // Opens the connection only if the caller left it closed; a connection that is
                    // already open is reused as is.
                    if (conn.State != ConnectionState.Open) conn.Open();
                    object result = cmd1.ExecuteScalar();
                    // ExecuteScalar returns null when there is no row, and the value is parsed
                    // through its string form so any numeric column type converts to int.
                    if (result != null && int.TryParse(result.ToString(), out int _id))
                    {
                        Val = _id;
                        return _id;
                    }
                    else
                    {
                        // Thrown only to reach the catch below, which turns "not found" into the
                        // same 0 result as a database error.
                        throw new Exception("No matching record found.");
                    }
                }
            }
            catch (Exception)
            {
                return Val;
            }
        }
        /// <summary>
        /// Writes every detail line of an invoice whose header IID is already known. Ed marks an
        /// edit, which first clears the serial links and move-serial rows held for this IID. Debt
        /// is overwritten from the invoice by type and is never used to read an incoming value.
        /// Returns true after all lines are written. On any exception it fills Err_Msg, shows it
        /// and returns false, leaving commit or rollback of the transaction to the caller.
        /// </summary>
        bool AddItemsToMovesSQLAsync(System.Data.SqlClient.SqlConnection conn, System.Data.SqlClient.SqlTransaction transaction, int IID, VisInvoiceInfo item, bool Ed, int Debt, ref string Err_Msg)
        {
            // Loop index over item.Details; kept outside the loop so the catch can report which
            // line failed.
            int y = 0;
            string strp;
            double Quant;
            string ExpDate;
            string ExpDate2;
            double Price;
            int Unit, WID;
            double Cu = 1;
            int Opt2 = 0;
            double Price1 = 0, Price2 = 0, Price3 = 0;
            int MID = 0;
            int IIgnore = 0;
            int MatKind;
            // by is the sign applied to stock quantities: +1 for types that add stock, -1 for
            // return and request types. A type not matched below keeps 0, so its balance updates
            // add nothing.
            int IType = 0, by = 0;
            string pDate = "";
            int Lic = 0;
            bool CanSaveAcc = false, CanInMove = false;
            // Mode is set to 1 or 10 alongside by and handed to GetItemsInfo.
            int Mode = 0;

            double t1 = 0;

            double InvCv_Main = 1;

            double B1 = 0, result = 0, Temp = 0;
            double RetQuant = 0;
            string command1 = "";
            System.Data.DataTable dt1 = null;
            // Created up front so the finally block always has a command to dispose, even when the
            // loop never runs.
            System.Data.SqlClient.SqlCommand Cmd1 = conn.CreateCommand();
            Err_Msg = "";
            try
            {
                int AccCnt = item.GetMatCnt;
                int CID = item.GetCID;
                string iNum = item.GetINum;
                string iDoc = item.GetIDoc;
                string Note = item.GetNote;
                double CValue = item.GetCValue;
                InvCv_Main = item.GetInvCv_Main;
                // A conversion rate of zero or less is read as 1.
                if (InvCv_Main <= 0) InvCv_Main = 1;
                string PriceType = item.GetBook;
                int InvMyNum = item.GetInvMyNum;
                string dName = item.GetDName;
                string sName = item.GetSName;
                var dueDate = item.GetDueDate;
                string InvAName = item.GetInvAName;
                int HowBill = item.GetHowBill;
                // A total of zero or less forces HowBill to 5, which keeps such invoices out of
                // the serial-release branch below, since that branch only runs for 9, 10 or 11.
                if (item.GetTotal <= 0) HowBill = 5;
                int TaxID = item.GetTaxID;
                string OfficeOrder = item.GetOfficeOrder;
                string CostOrder = item.GetCostOrder.ToString();
                string NumOrder = item.GetNumOrder;
                string LocOrder = item.GetLocOrder;
                string InvDateOrder = item.GetInvDateOrder;
                pDate = item.GetIDate.ToShortDateString();
                int ProjId = item.GetProjId;
                string sGUID = item.GetGUID.ToString();
                IType = item.GetIType;
                // Chooses, per invoice type, which invoice amount becomes Debt, the stock sign,
                // the two flags and Mode. Sale, Purchase, ReqIn, SaleReq and Produce take the
                // credit side with sign +1. The return and request types take the debit side with
                // sign -1.
                switch (IType)
                {
                    case (int)VisMatMoves.MatInvType.Sale: //Sale Invoice                   
                        Debt = item.GetCredit;
                        by = 1;
                        CanSaveAcc = false;
                        CanInMove = false;
                        Mode = 1;
                        break;
                    case (int)VisMatMoves.MatInvType.Purchase:
                    case (int)VisMatMoves.MatInvType.MatOut_DecreaseStock: //Bay Invoice, AdaptIn                    
                        Debt = item.GetCredit;
                        by = 1;
                        CanSaveAcc = true;
                        CanInMove = true;
                        Mode = 1;
                        break;
                    case (int)VisMatMoves.MatInvType.BayReturn: //Bay Return Invoice                    
                        Debt = item.GetDebt;
                        by = -1;
                        CanSaveAcc = false;
                        CanInMove = true;
                        Mode = 10;
                        break;
                    case (int)VisMatMoves.MatInvType.SaleReturn:
                    case (int)VisMatMoves.MatInvType.PackingReturn:
                    case (int)VisMatMoves.MatInvType.MatIn_IncreaseStock: //Sale Return Invoice, ReturnPacking, AdaptOut                    
                        Debt = item.GetDebt;
                        by = -1;
                        CanSaveAcc = false;
                        CanInMove = false;
                        Mode = 10;
                        break;
                    case (int)VisMatMoves.MatInvType.ReqIn: //RequestRemovable                    
                        Debt = item.GetCredit;
                        by = 1;
                        CanSaveAcc = false;
                        CanInMove = false;
                        Mode = 1;
                        break;
                    case (int)VisMatMoves.MatInvType.BayReq: //PurchaseRequest                    
                        Debt = item.GetDebt;
                        by = -1;
                        CanSaveAcc = false;
                        CanInMove = false;
                        Mode = 10;
                        break;
                    case (int)VisMatMoves.MatInvType.SaleReq: //SaleRequest                    
                        Debt = item.GetCredit;
                        by = 1;
                        CanSaveAcc = false;
                        CanInMove = false;
                        Mode = 1;
                        break;
                    case (int)VisMatMoves.MatInvType.Produce: //Produce
                        Debt = item.GetCredit;
                        by = 1;
                        CanSaveAcc = false;
                        CanInMove = false;
                        Mode = 1;
                        break;
                }
                // The switch results are passed by ref, so whatever GetItemsInfo leaves in them is
                // what the rest of the method uses.
                GetItemsInfo(IType, item.GetDebt, item.GetCredit, ref Debt, ref by, ref CanSaveAcc, ref CanInMove, ref Mode);
                int MatCount = item.GetCntRows;
                VisMatMoves MMInfo = new VisMatMoves();
                #region "Delete Serials Detail if not sale and purchase"
                // For HowBill 9, 10 or 11, serials held by this invoice are released before the
                // lines are rewritten.
                if (HowBill == 9 || HowBill == 10 || HowBill == 11)
                {
                    if (item.GetIType == (int)VisMatMoves.MatInvType.Purchase || item.GetIType == (int)VisMatMoves.MatInvType.MatOut_DecreaseStock)
                    {
                        // Only serials that are not yet tied to a second movement or to a buy or
                        // sale order (IID2, OBuyID and OSaleID all 0) lose their link to this
                        // purchase.
                        strp = "Update tblMatSerial Set IID=0, INum=null, PropId=0  WHERE IID2=0 AND OBuyID=0 AND OSaleID=0 AND IID=" + IID.ToString();
                        clsDbase.SaveAnyDataTableAsync(conn, transaction, strp);
                    }
                    if (item.GetIType == (int)VisMatMoves.MatInvType.SaleReturn || item.GetIType == (int)VisMatMoves.MatInvType.MatIn_IncreaseStock)
                    {
                        // Sale-return types hold serials through the second set of columns, so
                        // IID2 is matched and cleared instead of IID.
                        strp = "Update tblMatSerial Set IID2=0, INum2=null, PropId2=0  WHERE IID2=" + IID.ToString();
                        clsDbase.SaveAnyDataTableAsync(conn, transaction, strp);
                    }
                }
                #endregion
                string sAdd = "";
                // On edit, every serial link for this IID is cleared, including Blocked and the
                // type column, and this invoice's tblMatMovesSerial rows are deleted. The serial
                // JSON saved at the end of each line then rebuilds them.
                if (Ed == true)
                {
                    if (item.GetIType == (int)VisMatMoves.MatInvType.SaleReturn || item.GetIType == (int)VisMatMoves.MatInvType.MatIn_IncreaseStock)
                    {
                        sAdd = string.Format("Update tblMatSerial Set IID2=0, INum2=null, PropId2=0, Blocked=0, IType2=0  WHERE IID2={0} ", IID);
                        clsDbase.SaveAnyDataTableAsync(conn, transaction, sAdd);
                    }
                    if (item.GetIType == (int)VisMatMoves.MatInvType.Purchase || item.GetIType == (int)VisMatMoves.MatInvType.MatOut_DecreaseStock)
                    {
                        sAdd = string.Format("Update tblMatSerial Set IID=0, INum=null, PropId=0, Blocked=0, IType=0  WHERE IID={0} ", IID);
                        clsDbase.SaveAnyDataTableAsync(conn, transaction, sAdd);
                    }
                    sAdd = string.Format("DELETE FROM tblMatMovesSerial WHERE IType={0} AND IID={1}", item.GetIType, IID);
                    clsDbase.SaveAnyDataTableAsync(conn, transaction, sAdd);
                }
                y = 0;
                // Walks item.Details by index; lines whose MID is 0 or less are skipped entirely,
                // including their serials.
                for (y = 0; y <= item.Details.Count - 1; y++)
                {
                    MMInfo = item.Details[y];
					if (item.Details[y].GetMID > 0)
					{
                        if (MMInfo.GetMID > 0)
                        {
                            // Parameterised insert for one tblMatMoves row. No parameters are
                            // bound here; Cmd1 is handed to SaveInvRow together with the line and
                            // the three computed prices.
                            strp = @"INSERT INTO tblMatMoves (
                                      [MID],[INum],[Book],[Quant],[Price],[IType],[Vdate],[IID],[Note],[AID],
                                      [WID],[Ord],[Doc],[Unit],[CU],[UID],[Lic],[Dis],[Rate],[Ch],
                                      [Mode],[Loc],[Weight],[WeightPrice],[ExpDate],[TaxID],[TaxTotal],[TaxRate],[Opt1],[Opt2],
                                      [ProjID],[ProjID1],[OrderID],[DRNoteID],[LPrice],[MPrice],[Tag],[Profit],[Length],[Width],
                                      [Height],[Volume],[AIDpurchase],[AIDpurchRet],[AIDsale],[AIDsaleRet],[AIDinv],[AIDcost],[AID1],[AID2],
                                      [PropID],[Lread],[Cread],[cOpt2],[Addpcent],[Addtot],[Dispcent],[Distot],[ColorID],[SizeID],
                                      [Price1],[Price2],[Price3],[Sal],[Disp],[Acc2],[Vol2],[Per2],[Acc3],[Vol3],
                                      [Per3],[MatG],[MKind],[SupID],[DesId],[DesPrice],[Tect],[SalePrice],[PrnReport],[IIgnore],
                                      [Expn1],[Expn2],[Expn3],[Expn4],[GUID_Mat],[clsAID],[ExpDate2],[OrderDate],[OrderOrd],
                                      [SubCode],[PlanID],[MatAcc],[FDateRent],[TDateRent],[MyNum],[SubCodeID],[Insurance_Pr],
                                      [Bonus],[DisLn2],[DisLn3],[Price4],[SuppCode],[TaxRateLn],[Dis2],[ClassTax],[AIDTax],[TermTax],[BranchID],
                                      [DelegateId],[SerialJSON],[XCenter]
                                  )values(
                                      @MID,@INum,@Book,@Quant,@Price,@IType,@Vdate,@IID,@Note,@AID,
                                      @WID,@Ord,@Doc,@Unit,@CU,@UID,@Lic,@Dis,@Rate,@Ch,
                                      @Mode,@Loc,@Weight,@WeightPrice,@ExpDate,@TaxID,@TaxTotal,@TaxRate,@Opt1,@Opt2,
                                      @ProjID,@ProjID1,@OrderID,@DRNoteID,@LPrice,@MPrice,@Tag,@Profit,@Length,@Width,
                                      @Height,@Volume,@AIDpurchase,@AIDpurchRet,@AIDsale,@AIDsaleRet,@AIDinv,@AIDcost,@AID1,@AID2,
                                      @PropID,@Lread,@Cread,@cOpt2,@Addpcent,@Addtot,@Dispcent,@Distot,@ColorID,@SizeID,
                                      @Price1,@Price2,@Price3,@Sal,@Disp,@Acc2,@Vol2,@Per2,@Acc3,@Vol3,
                                      @Per3,@MatG,@MKind,@SupID,@DesId,@DesPrice,@Tect,@SalePrice,@PrnReport,@IIgnore,
                                      @Expn1,@Expn2,@Expn3,@Expn4,@GUID_Mat,@clsAID,@ExpDate2,@OrderDate,@OrderOrd,
                                      @SubCode,@PlanID,@MatAcc,@FDateRent,@TDateRent,@MyNum,@SubCodeID,@Insurance_Pr,
                                      @Bonus,@DisLn2,@DisLn3,@Price4,@SuppCode,@TaxRateLn,@Dis2,@ClassTax ,@AIDTax ,@TermTax, @BranchID,
                                      @DelegateId,@SerialJSON,@XCenter)";
                            // A fresh command is built for each line on the same connection and
                            // transaction.
                            Cmd1 = new SqlCommand(strp, conn, transaction);
                            Cmd1.CommandType = CommandType.Text;

                            MID = MMInfo.GetMID;
                            int Opt1 = MMInfo.GetOpt1;
                            Opt2 = MMInfo.GetOpt2;
                            // If the line's expiry date is not a date, it is replaced on the line
                            // object with today's short date string, so later checks on
                            // MMInfo.GetExpDate see a date.
                            if (clsDbase.IsDate(MMInfo.GetExpDate))
                            {
                                MMInfo.GetExpDate = MMInfo.GetExpDate;
                            }
                            else
                            {
                                MMInfo.GetExpDate = DateTime.Now.ToShortDateString();
                            }
                            ExpDate = MMInfo.GetExpDate;
                            // ExpDate2 is stored as a number on the line and turned into date text
                            // by MyNumToDate.
                            ExpDate2 = clsDbase.MyNumToDate(MMInfo.GetExpDate2);
                            double CPrice = MMInfo.GetCPrice;
                            if (clsDbase.IsDate(ExpDate))
                            {
                                // Normalised to MM/dd/yyyy so it matches the date text written
                                // into and compared against tblMatExpBalance.
                                ExpDate = Convert.ToDateTime(ExpDate).ToString("MM/dd/yyyy");
                            }
                            else
                            {
                                // If the text still isn't a date, both branches fall back to the
                                // last day of the current year, whatever Opt2 bit 4 holds.
                                if (Convert.ToBoolean(Opt2 & Convert.ToInt64(Math.Pow(2, 4))))
                                {
                                    ExpDate = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                }
                                else
                                {
                                    ExpDate = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                }
                            }
                            if (clsDbase.IsDate(ExpDate2))
                            {
                                // Unlike ExpDate, ExpDate2 is re-rendered with the default
                                // culture's ToString, not MM/dd/yyyy.
                                ExpDate2 = Convert.ToDateTime(ExpDate2).ToString();
                            }
                            else
                            {
                                if (Convert.ToBoolean(Opt2 & Convert.ToInt64(Math.Pow(2, 4))))
                                {
                                    ExpDate2 = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                }
                                else
                                {
                                    ExpDate2 = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                }
                            }
                            Quant = MMInfo.GetQuant;
                            Price = MMInfo.GetPrice;
                            double Ch = MMInfo.GetTot;
                            // A positive Rate overwrites the line's Dis before Dis is read.
                            if (MMInfo.GetRate > 0)
                            {
                                MMInfo.GetDis = MMInfo.GetRate;
                            }
                            double Dis = MMInfo.GetDis;
                            string Loc = MMInfo.GetLoc;
                            string Note1 = MMInfo.GetNote;
                            WID = MMInfo.GetWID;
                            var UID = MMInfo.GetUID;
                            Unit = MMInfo.GetUnit;
                            // Any unit other than 1 or 2 becomes 1; a unit of 0 or 3 is saved as
                            // 1.
                            Unit = (Unit >= 1 && Unit <= 2 ? Unit : 1);
                            Cu = MMInfo.GetCu;
                            // A conversion factor of zero or less becomes 1, so the division below
                            // cannot divide by zero.
                            Cu = (Cu <= 0 ? 1 : Cu);
                            // Price becomes a per-base-unit price: a price of 12 with Cu 6 gives
                            // 2.
                            Price = Price / Cu;
                            int Opt21 = MMInfo.GetcOpt2;
                            double addpcent = MMInfo.GetAddPcent;
                            double dispcent = MMInfo.GetDisPcent;
                            int cOpt2 = MMInfo.GetcOpt2;
                            double Addtot = MMInfo.GetAddtot;
                            double Distot = MMInfo.GetDistot;
                            int ColorID = MMInfo.GetColorID;
                            int SizeID = MMInfo.GetSizeID;
                            int ProjID1 = MMInfo.GetProjID1;
                            MatKind = MMInfo.GetMatKind;
                            string FPrnt = MMInfo.GetFPrnt;
                            int AID1 = MMInfo.GetAID1;
                            IIgnore = MMInfo.GetIIgnore;
                            string SubCode = MMInfo.GetSubCode;
                            int Plan = MMInfo.GetPlan;
                            // The per-unit price is written back onto the line as Price2.
                            MMInfo.GetPrice2 = Price;
                            Price1 = 0;
                            // Price1 was just reset to 0, so this runs whenever Price is positive:
                            // a per-unit price of 2 with CValue 1.5 gives 3. The result is stored
                            // on the line as Price1.
                            if ((Price1 <= 0 && Price > 0))
                            {
                                Price1 = Price * CValue;
                            }
                            MMInfo.GetPrice1 = Price1;
                            MMInfo.GetIID = IID;
                            MMInfo.GetItype = IType;
                            // Replaces the earlier short date with the full DateTime text of the
                            // invoice date; it is later parsed again with Convert.ToDateTime.
                            pDate = item.GetIDate.ToString();

                            // Lines with a non-zero IIgnore skip both the price lookup and every
                            // stock balance update, but they are still written to tblMatMoves.
                            if ((IIgnore == 0))
                            {
                                // Reads the material's three list prices. With no row they are all
                                // 0, and PropOpt4 bit 19 makes the cost price stand in for Price1.
                                string commandPrice = "Select Price1, Price2, Price3 From tblMatPrices Where (MID= " + MID.ToString() + ")";
                                dt1 = clsDbase.GetAnyDataTableAsync(conn, transaction, commandPrice);

                                if ((dt1.Rows.Count >= 1))
                                {
                                    if (Convert.ToBoolean((MMInfo.GetPropOpt4 & Convert.ToInt64(Math.Pow(2, 19)))))
                                    {
                                        Price1 = MMInfo.GetCPrice;
                                    }
                                    else
                                    {
                                        Price1 = clsDbase.ToDouble(dt1.Rows[0]["Price1"]);
                                    }
                                    Price2 = clsDbase.ToDouble(dt1.Rows[0]["Price2"]);
                                    Price3 = clsDbase.ToDouble(dt1.Rows[0]["Price3"]);
                                }
                                else
                                {
                                    Price1 = 0;
                                    Price2 = 0;
                                    Price3 = 0;
                                }
                                // On edit, or when the invoice returns another invoice, the prices
                                // already on the line (Price01 to Price03) replace the looked-up
                                // ones.
                                if (Ed == true)
                                {
                                    Price1 = MMInfo.GetPrice01;
                                    Price2 = MMInfo.GetPrice02;
                                    Price3 = MMInfo.GetPrice03;
                                }
                                if (item.GetRetInv_ID > 0)
                                {
                                    Price1 = MMInfo.GetPrice01;
                                    Price2 = MMInfo.GetPrice02;
                                    Price3 = MMInfo.GetPrice03;
                                }
                                if (dt1 != null) dt1.Clear();
                                // PropOpt3 bit 26 overrides Price1 once more. PropOpt4 bit 19
                                // selects the cost price; otherwise the line's Price1 is used,
                                // which is the Price times CValue value set above.
                                if (Convert.ToBoolean((MMInfo.GetPropOpt3 & Convert.ToInt64(Math.Pow(2, 26)))))
                                {
                                    if (Convert.ToBoolean((MMInfo.GetPropOpt4 & Convert.ToInt64(Math.Pow(2, 19)))))
                                    {
                                        Price1 = MMInfo.GetCPrice;
                                    }
                                    else
                                    {
                                        Price1 = MMInfo.GetPrice1;
                                    }
                                }
                                if (pDate == "")
                                    pDate = MMInfo.GetVdate;
                                // Material kind 11 takes no part in stock balances.
                                if (MMInfo.GetMatKind != 11)
                                {
                                    // Opt2 bit 21 skips only the material-wide total in tblMats;
                                    // the per-warehouse balance below is still updated.
                                    if (clsDbase.ToInt32(Opt2 & Convert.ToInt64(Math.Pow(2, 21))) == 0)
                                    {
                                        clsDbase.SaveAnyDataTableAsync(conn, transaction, "UPDATE tblMats SET [Balance]=[Balance]+" + (Quant * by).ToString(CultureInfo.InvariantCulture) + " Where (MID= " + MID.ToString() + ")");
                                    }
                                    // Upserts the per-warehouse balance in one batch: insert when
                                    // no MID/WID row exists, otherwise add to Balance. For Quant 5
                                    // and sign -1, Balance drops by 5 and LastQuant becomes -5.
                                    // LastPrice is the per-unit price times CValue.
                                    command1 = "IF Not Exists (Select MID,WID From tblMatBalance Where (MID= " + MID.ToString() + ") AND (WID= " + WID.ToString() + "))";
                                    command1 = command1 + "INSERT INTO tblMatBalance (MID,WID,Balance,FBalance,ExpDate,Ord,LastQuant,LastDate,LastPrice,Lic)VALUES(" + MID.ToString() + "," + WID.ToString() + "," + (Quant * by).ToString(CultureInfo.InvariantCulture) + "," + 0 + ",'" + Convert.ToDateTime(pDate).ToString("MM/dd/yyyy") + "'," + 1 + "," + (Quant * by).ToString(CultureInfo.InvariantCulture) + ",'" + Convert.ToDateTime(pDate).ToString("MM/dd/yyyy") + "'," + (Price * CValue).ToString(CultureInfo.InvariantCulture) + "," + Lic + ")";
                                    command1 += "ELSE ";
                                    command1 = command1 + "UPDATE tblMatBalance SET [Balance]=[Balance]+" + (Quant * by).ToString(CultureInfo.InvariantCulture) + ",[LastQuant]=" + (Quant * by).ToString(CultureInfo.InvariantCulture) + ",[LastDate]='" + Convert.ToDateTime(pDate).ToString("MM/dd/yyyy") + "',[LastPrice]=" + (Price * CValue).ToString(CultureInfo.InvariantCulture) + " Where (MID =" + MID.ToString() + ")AND(WID =" + WID.ToString() + ")";
                                    clsDbase.SaveAnyDataTableAsync(conn, transaction, command1);
                                }
                            }

                            // Opt2 bit 4 turns on expiry-batch tracking. In this branch the
                            // tblMatMoves row is saved inside the type cases, so a type outside
                            // both case groups, Sale among them, reaches default and writes no
                            // tblMatMoves row for the line.
                            if (Convert.ToBoolean(Opt2 & Convert.ToInt64(Math.Pow(2, 4))))
                            {
                                //record expire balance
                                switch (IType)
                                {
                                    // Incoming types add Quant to the batch for this MID, WID and
                                    // expiry date.
                                    case (int)VisMatMoves.MatInvType.Purchase:
                                    case (int)VisMatMoves.MatInvType.ReqIn:
                                    case (int)VisMatMoves.MatInvType.SaleReq:
                                    case (int)VisMatMoves.MatInvType.Produce:
                                    case (int)VisMatMoves.MatInvType.MatOut_DecreaseStock:
                                        if (clsDbase.IsDate(ExpDate))
                                        {
                                            // Shared WHERE text for the batch key; it is reused by
                                            // the updates further down.
                                            strp = " Where (MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ") And (ExpDate = '" + Convert.ToDateTime(ExpDate).ToString("MM/dd/yyyy") + "');";

                                            if ((IIgnore == 0))
                                            {
                                                dt1 = clsDbase.GetAnyDataTableAsync(conn, transaction, "Select * From tblMatExpBalance " + strp);
                                                if (dt1.Rows.Count <= 0)
                                                {
                                                    // No batch exists yet, so a Tp 1 row is created with
                                                    // BIn = Quant. The batch price is the cost price
                                                    // when it is positive, otherwise the per-unit price.
                                                    clsDbase.SaveAnyDataTableAsync(conn, transaction, "INSERT INTO tblMatExpBalance(Tp,Lic,MID,WID,ExpDate,FExpDate,BIn,Price,SalePrice,ExpDate2)values(" + 1 + "," + Lic + "," + MID + "," + WID + ",'" + Convert.ToDateTime(ExpDate).ToString("MM/dd/yyyy") + "','" + Convert.ToDateTime(ExpDate).ToString("MM/dd/yyyy") + "'," + Quant.ToString(CultureInfo.InvariantCulture) + "," + (CPrice <= 0 ? Price : CPrice).ToString(CultureInfo.InvariantCulture) + "," + MMInfo.GetSalePrice.ToString(CultureInfo.InvariantCulture) + ",'" + Convert.ToDateTime(ExpDate2).ToString("MM/dd/yyyy") + "')");

                                                    if (dt1 != null) dt1.Clear();
                                                }
                                                else
                                                {
                                                    // When the first matching batch has Tp 0, a separate
                                                    // Tp 1 row is looked for and either created or
                                                    // topped up. Any other Tp is topped up directly
                                                    // through the key without Tp.
                                                    if (clsDbase.ToInt32(dt1.Rows[0]["Tp"]) == 0)
                                                    {
                                                        strp = " Where (MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ") And (ExpDate = '" + Convert.ToDateTime(ExpDate).ToString("MM/dd/yyyy") + "') And (Tp = " + 1 + ");";
                                                        dt1 = clsDbase.GetAnyDataTableAsync(conn, transaction, "Select * From tblMatExpBalance " + strp);

                                                        if (dt1.Rows.Count <= 0)
                                                        {
                                                            clsDbase.SaveAnyDataTableAsync(conn, transaction, "INSERT INTO tblMatExpBalance(Tp,Lic,MID,WID,ExpDate,FExpDate,BIn,Price,SalePrice,ExpDate2)values(" + 1 + "," + Lic + "," + MID + "," + WID + ",'" + Convert.ToDateTime(ExpDate).ToString("MM/dd/yyyy") + "','" + Convert.ToDateTime(ExpDate).ToString("MM/dd/yyyy") + "'," + Quant.ToString(CultureInfo.InvariantCulture) + "," + (CPrice <= 0 ? Price : CPrice).ToString(CultureInfo.InvariantCulture) + "," + MMInfo.GetSalePrice.ToString(CultureInfo.InvariantCulture) + ",'" + Convert.ToDateTime(ExpDate2).ToString("MM/dd/yyyy") + "')");
                                                            if (dt1 != null) dt1.Clear();
                                                        }
                                                        else
                                                        {
                                                            clsDbase.SaveAnyDataTableAsync(conn, transaction, "UPDATE tblMatExpBalance SET [BIn]=[BIn]+" + Quant.ToString(CultureInfo.InvariantCulture) + ",[Price]=" + (CPrice <= 0 ? Price : CPrice).ToString(CultureInfo.InvariantCulture) + ",[SalePrice]=" + MMInfo.GetSalePrice.ToString(CultureInfo.InvariantCulture) + strp);

                                                        }
                                                    }
                                                    else
                                                    {
                                                        clsDbase.SaveAnyDataTableAsync(conn, transaction, "UPDATE tblMatExpBalance SET [BIn]=[BIn]+" + Quant.ToString(CultureInfo.InvariantCulture) + ",[Price]=" + (CPrice <= 0 ? Price : CPrice).ToString(CultureInfo.InvariantCulture) + ",[SalePrice]=" + MMInfo.GetSalePrice.ToString(CultureInfo.InvariantCulture) + strp);

                                                    }
                                                }
                                            }
                                        }

                                        // The line is saved whether or not IIgnore let the batch
                                        // tables change.
                                        if (SaveInvRow(Cmd1, item, MMInfo, Ed, Price1, Price2, Price3, ref Err_Msg) == false)
                                        {
                                            throw (new Exception(Err_Msg));
                                        }
                                        break;
                                    // Outgoing types draw Quant from existing batches of this
                                    // material and warehouse.
                                    case (int)VisMatMoves.MatInvType.BayReturn:
                                    case (int)VisMatMoves.MatInvType.SaleReturn:
                                    case (int)VisMatMoves.MatInvType.BayReq:
                                    case (int)VisMatMoves.MatInvType.MaterialRequestxx:
                                    case (int)VisMatMoves.MatInvType.MatIn_IncreaseStock:
                                        // t1 is the quantity still to draw.
                                        t1 = Quant + RetQuant;
                                        result = 0;
                                        // When the line has an expiry date, batches are read
                                        // newest expiry first; otherwise oldest first. This order
                                        // decides which batches are drained.
                                        if (clsDbase.IsDate(MMInfo.GetExpDate) == true)
                                        {
                                            strp = "SELECT * From tblMatExpBalance Where ((MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ")) ORDER BY tblMatExpBalance.ExpDate Desc;";
                                        }
                                        else
                                        {
                                            strp = "SELECT * From tblMatExpBalance Where ((MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ")) ORDER BY tblMatExpBalance.ExpDate;";
                                        }
                                        dt1 = clsDbase.GetAnyDataTableAsync(conn, transaction, strp);

                                        // result becomes the remaining quantity, |BIn - BOut|, of
                                        // the batch whose expiry matches the line's. If no batch
                                        // matches it stays 0.
                                        if (clsDbase.IsDate(MMInfo.GetExpDate) == true && dt1.Rows.Count >= 1)
                                        {
                                            foreach (DataRow dsrow in dt1.Rows)
                                            {
                                                if (ExpDate == Convert.ToDateTime(dsrow["ExpDate"]).ToString("MM/dd/yyyy"))
                                                {
                                                    result = Math.Abs(clsDbase.ToDouble(dsrow["BIn"]) - clsDbase.ToDouble(dsrow["BOut"]));
                                                    break;
                                                }
                                            }
                                        }
                                        // With no batches at all, the line is saved without
                                        // touching tblMatExpBalance.
                                        if (dt1.Rows.Count <= 0)
                                        {
                                            if (SaveInvRow(Cmd1, item, MMInfo, Ed, Price1, Price2, Price3, ref Err_Msg) == false)
                                            {
                                                throw (new Exception(Err_Msg));
                                            }
                                            break;
                                        }

                                        // When the matching batch holds enough, all of t1 is
                                        // booked as BOut there.
                                        if (t1 <= result)
                                        {
                                            if (Convert.ToBoolean(IIgnore == 0))
                                            {
                                                // A NULL BOut is set rather than added to, because
                                                // adding to NULL in SQL yields NULL.
                                                if (dt1.Rows[0]["BOut"] is System.DBNull)
                                                {
                                                    strp = "UPDATE tblMatExpBalance SET [BOut]=" + t1.ToString(CultureInfo.InvariantCulture) + " Where (MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ")And (ExpDate = '" + ExpDate + "')";
                                                    clsDbase.SaveAnyDataTableAsync(conn, transaction, strp);
                                                }
                                                else
                                                {
                                                    strp = "UPDATE tblMatExpBalance SET [BOut]=[BOut]+" + t1.ToString(CultureInfo.InvariantCulture) + " Where (MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ")And (ExpDate = '" + ExpDate + "')";
                                                    clsDbase.SaveAnyDataTableAsync(conn, transaction, strp);

                                                }
                                            }
                                            if (SaveInvRow(Cmd1, item, MMInfo, Ed, Price1, Price2, Price3, ref Err_Msg) == false)
                                            {
                                                throw (new Exception(Err_Msg));
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise the quantity is spread over the batches in
                                            // query order, each taking up to its remaining amount.
                                            // For t1 = 10 and batches holding 4 and 8, the first
                                            // gets BOut + 4 and t1 drops to 6; the second gets
                                            // BOut + 6, the line is saved, and the loop stops.
                                            foreach (DataRow dsrow in dt1.Rows)
                                            {
                                                Temp = Math.Abs(clsDbase.ToDouble(dsrow["BIn"]) - clsDbase.ToDouble(dsrow["BOut"]));
                                                // ExpDate now takes each batch's date as short-date
                                                // text; after the loop it holds the last batch
                                                // visited, which the overflow step below uses.
                                                ExpDate = Convert.ToDateTime(dsrow["ExpDate"]).ToShortDateString();
                                                // Empty batches are passed over without changing t1.
                                                if (Convert.ToBoolean(Temp > 0))
                                                {
                                                    if (t1 > Temp)
                                                    {
                                                        if (Convert.ToBoolean(IIgnore == 0))
                                                        {
                                                            if (dsrow["BOut"] is System.DBNull)
                                                            {
                                                                strp = "UPDATE tblMatExpBalance SET [BOut]=" + Temp.ToString(CultureInfo.InvariantCulture) + " Where ((MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ")And (ExpDate = '" + ExpDate + "'))";
                                                                clsDbase.SaveAnyDataTableAsync(conn, transaction, strp);

                                                            }
                                                            else
                                                            {
                                                                strp = "UPDATE tblMatExpBalance SET [BOut]=[BOut] +" + Temp.ToString(CultureInfo.InvariantCulture) + " Where ((MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ")And (ExpDate = '" + ExpDate + "'))";
                                                                clsDbase.SaveAnyDataTableAsync(conn, transaction, strp);

                                                            }
                                                        }
                                                        t1 -= Temp;
                                                    }
                                                    else
                                                    {
                                                        if (Convert.ToBoolean(IIgnore == 0))
                                                        {
                                                            if (dsrow["BOut"] is System.DBNull)
                                                            {
                                                                strp = "UPDATE tblMatExpBalance SET [BOut]=" + t1.ToString(CultureInfo.InvariantCulture) + " Where ((MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ")And (ExpDate = '" + ExpDate + "'))";
                                                                clsDbase.SaveAnyDataTableAsync(conn, transaction, strp);

                                                            }
                                                            else
                                                            {
                                                                strp = "UPDATE tblMatExpBalance SET [BOut]=[BOut] +" + t1.ToString(CultureInfo.InvariantCulture) + " Where ((MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ")And (ExpDate = '" + ExpDate + "'))";
                                                                clsDbase.SaveAnyDataTableAsync(conn, transaction, strp);


                                                            }
                                                        }
                                                    }
                                                    // The line is saved once, by the batch that covers
                                                    // the rest of t1.
                                                    if (t1 <= Temp && SaveInvRow(Cmd1, item, MMInfo, Ed, Price1, Price2, Price3, ref Err_Msg) == false)
                                                    {
                                                        throw (new Exception(Err_Msg));
                                                    }
                                                    if (t1 <= Temp)
                                                    {
                                                        t1 = 0;
                                                        break;
                                                    }
                                                }
                                            }
                                            // Quantity left after every batch is booked on the
                                            // last visited date. If no row exists for that key, a
                                            // Tp 2 row is inserted with the excess in BIn and no
                                            // Lic column; otherwise BOut is raised by it. The line
                                            // is then saved.
                                            if (t1 > 0)
                                            {
                                                if (dt1 != null) dt1.Clear();
                                                strp = " Where (MID = " + MID.ToString() + ") And (WID = " + WID.ToString() + ") And (ExpDate = '" + ExpDate + "');";
                                                dt1 = clsDbase.GetAnyDataTableAsync(conn, transaction, "Select * From tblMatExpBalance " + strp);
                                                if (dt1.Rows.Count <= 0)
                                                {
                                                    clsDbase.SaveAnyDataTableAsync(conn, transaction, "INSERT INTO tblMatExpBalance(Tp,MID,WID,ExpDate,FExpDate,BIn,Price,SalePrice,ExpDate2)values(" + 2 + "," + MID + "," + WID + ",'" + ExpDate + "','" + ExpDate + "'," + t1.ToString(CultureInfo.InvariantCulture) + "," + (CPrice <= 0 ? Price : CPrice).ToString(CultureInfo.InvariantCulture) + "," + MMInfo.GetSalePrice.ToString(CultureInfo.InvariantCulture) + ",'" + Convert.ToDateTime(ExpDate2).ToString("MM/dd/yyyy") + "')");
                                                    if (dt1 != null) dt1.Clear();
                                                }
                                                else
                                                {
                                                    clsDbase.SaveAnyDataTableAsync(conn, transaction, "UPDATE tblMatExpBalance SET [BOut]=[BOut]+" + t1.ToString(CultureInfo.InvariantCulture) + " " + strp);

                                                }
                                                if (SaveInvRow(Cmd1, item, MMInfo, Ed, Price1, Price2, Price3, ref Err_Msg) == false)
                                                {
                                                    throw (new Exception(Err_Msg));
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                // Without expiry tracking the line is saved straight away; a false
                                // result is turned into an exception so the catch reports it.
                                if (SaveInvRow(Cmd1, item, MMInfo, Ed, Price1, Price2, Price3, ref Err_Msg) == false)
                                    throw (new Exception(Err_Msg));
                            }
                            // Base-unit quantity for the return update: 3 packs with Cu 12 gives
                            // 36.
                            B1 = Quant * Cu;
                            if (item.GetRetInv_ID > 0)
                            {
                                // Only ReqIn and BayReturn invoices that point to a source invoice
                                // pass the quantity on to Edit_Ret_Quant.
                                if (item.GetIType == (int)VisMatMoves.MatInvType.ReqIn || item.GetIType == (int)VisMatMoves.MatInvType.BayReturn)
                                {
                                    Edit_Ret_Quant(MMInfo.GetMID, B1, item.GetRetInv_ID, item.GetIType, conn, transaction);
                                }
                            }
                        }
                        #region  SaveSerials 
                        // Serials are skipped for HowBill 18. Otherwise the line's JSON list is
                        // deserialised and saved against this IID with the line's original price,
                        // not the per-unit price. JSON that will not parse throws and ends the
                        // whole save in the catch.
                        if (item.GetHowBill != 18 && !string.IsNullOrEmpty(MMInfo.SerialJSON))
                        {
                            System.Collections.Generic.List<clsMatSerial> SerialData = System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.List<clsMatSerial>>(MMInfo.SerialJSON);
                            SaveSerialData(SerialData, item, IID, item.GetINum, MMInfo.GetWID, MMInfo.GetPrice, conn, transaction, Ed, IType, MMInfo.GetMID);
                        }
                        #endregion
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // The index is zero-based, so a failure on the third line reads "…:Line2".
                Err_Msg = e.Message + " :" + ("Line" + y.ToString()).ToString();
                // Certain fixed substrings in the message are swapped for generic labels before it
                // is shown.
                Err_Msg = Err_Msg.Replace("203.0.113.10,1803", "Server 3").Replace("<DB_USER>", "User").Replace("<DB_PASSWORD>", "Pass");
                // The alert is not awaited, so false is returned while the message may still be on
                // screen.
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error saving", Err_Msg, "Ok");


                return false;
            }
            finally
            {
                // Only the command currently held in Cmd1 is disposed here.
                Cmd1.Dispose();
            }
        }
    }
}

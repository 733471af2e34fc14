/*
 * Records a material transfer in tblMatMoves, using a SQL Server connection and transaction
 * supplied by the caller. For each material line with a positive MID, AddItemsToMatMoves inserts a
 * pair of rows: one with IType 33 against the line's GetWidIn warehouse, and one with IType 32
 * against GetWidWay. After each insert it calls SetItemBalanceData with sign -1 or 1 for that
 * warehouse. When the line also has a positive QtyDelivery, a second pair follows, with IType 33
 * against GetWidWay and IType 32 against GetWidOut, using the delivered quantity. Quantities are
 * scaled by the line's conversion factor before they are written or passed on. An exception stops
 * the loop, sets msg and returns false, leaving earlier inserts in the open transaction for the
 * caller to handle.
 */
using System;
using SQLite;
using lanreTor.Models;
using System.Data;
using lanreTor.Services;
using static lanreTor.clsMatTransferInfo;
using System.Data.SqlClient;
using System.Globalization;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        #region Add MatMoves

        /// <summary>
        /// Returns true once every line has been handled, including when GetMats_LS is empty. On
        /// the first exception it returns false with msg set to the exception text; a null
        /// GetMats_LS also ends there, because reading Count throws inside the try. iid is written
        /// to each row's IID column, while item.GetIID goes to SetItemBalanceData. Edit is
        /// forwarded unchanged to SetItemBalanceData. Every command is built on conObj with
        /// mySqlTrans, so the connection must be open and the transaction must belong to it. This
        /// method issues no commit or rollback of its own.
        /// </summary>
        private bool AddItemsToMatMoves(int iid, clsMatTransferInfo item, SqlConnection conObj,
            SqlTransaction mySqlTrans, bool Edit, ref string msg)
        {
            // Holds the INSERT text. It is assigned inside the loop, and all commands of a line
            // reuse it, so the column list and parameter names are shared by every row written
            // here.
            string strSql = string.Empty;
            // Receives the current line's Opt2 flags for the bit test made before the account
            // parameters are bound.
            int OPTIONS = 0;
            // Quantity in base units handed to SetItemBalanceData. Per line it is first GetQuant
            // times the guarded CU, then, for the delivery pair, QtyDelivery times the same CU.
            double quantPrSetBalance = 1;
            double quant = 1;
            int unit;
            // Conversion factor for the current line. It is read from GetCu, and values of 0 or
            // below are replaced by 1 before any multiplication, so quantities never collapse to
            // zero because of a missing factor.
            double CU;
            // Starts at 0 and is changed only by dividing it by CU, so every SetItemBalanceData
            // call here receives 0 for it; for example 0 / 12 stays 0.
            double DISCUNT = 0;
            // Set from the line's MID just before the first balance call, then reused by every
            // later balance call for that same line.
            int matID = 0;

            string mybill;
            // The voucher date is written as text in month/day/year order with the invariant
            // culture, so the layout does not depend on the machine's regional settings. If
            // clsDbase.IsDate rejects GetRDate, today's date is used instead, and all rows of
            // every line share this one value.
            mybill = clsDbase.IsDate(item.GetRDate) ? item.GetRDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) : DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

            DataTable result = new DataTable();
            SqlCommand myCMD = clsModule.DB_SQLConn.CreateCommand();
            SqlCommand myCMDout = clsModule.DB_SQLConn.CreateCommand();
            try
            {
                // Lines are processed in list order, and all rows for one line are inserted before
                // the next line starts. If line k throws, every row for earlier lines (and any
                // rows already written for line k) stays pending in the caller's transaction.
                for (int i = 0; i < item.GetMats_LS.Count; i++)
                {
                    // Lines whose MID is 0 or below produce no rows and no balance calls. They are
                    // passed over without any note in msg, and the method can still return true.
                    if (item.GetMats_LS[i].GetMID > 0)
                    {

                        // Only the bit with value 4 of this value is tested later, when
                        // @AIDpurchase and @AIDpurchRet are bound.
                        OPTIONS = item.GetMats_LS[i].GetOpt2;

                        // The expiry text defaults to the current date. It is computed once per
                        // line and reused by all of that line's rows.
                        string strDate = (DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                        // When the line's expiry passes clsDbase.IsDate, it is converted to
                        // DateTime and rewritten in month/day/year order with the invariant
                        // culture, so @ExpDate always has one layout whatever form the line held.
                        // The balance calls still receive the raw GetExpDate, not this text.
                        if (clsDbase.IsDate(item.GetMats_LS[i].GetExpDate))
                        {
                            strDate = (Convert.ToDateTime(item.GetMats_LS[i].GetExpDate).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                        }

                        quant = item.GetMats_LS[i].GetQuant;
                        unit = (item.GetMats_LS[i].GetUnit);
                        unit = unit >= 1 && unit <= 2 ? unit : 1;
                        CU = (item.GetMats_LS[i].GetCu);
                        // A conversion factor of zero or below is treated as 1. For example, Quant
                        // 5 with CU 12 gives 60 base units, while Quant 5 with CU 0 gives 5. The
                        // @Quant parameters and quantPrSetBalance use the same guarded CU.
                        CU = CU <= 0 ? 1 : CU;
                        quant = quant * CU;


                        // Every column in this list is paired with a parameter of the same name.
                        // Each of the commands below must bind every one of them before executing,
                        // or SQL Server rejects the statement for an undeclared variable. A new
                        // column must therefore be added to the list, to the VALUES list and to
                        // all four parameter blocks.
                        strSql = @"INSERT INTO tblMatMoves ([MID],[INum],[Book],[Quant],[Price],[IType],[Vdate],[IID],[Note],[AID],[WID],[Ord],[Doc],[Unit],[CU],[UID],[Lic],[Dis],[Rate],[Ch],[Mode],
[Loc],[Weight],[WeightPrice],[ExpDate],[TaxID],[TaxTotal],[TaxRate],[Opt1],[Opt2],[ProjID],[ProjID1],[OrderID],[DRNoteID],[LPrice],[MPrice],[Tag],[Profit],[Length],
[Width],[Height],[Volume],[AIDpurchase],[AIDpurchRet],[AIDsale],[AIDsaleRet],[AIDinv],[AIDcost],[AID1],[AID2],[PropID],[Lread],[Cread],[cOpt2],[Addpcent],[Addtot],[Dispcent],[Distot],[ColorID],
[SizeID],[Price1],[Price2],[Price3],[Sal],[Disp],[Acc2],[Vol2],[Per2],[Acc3],[Vol3],[Per3],[MatG],[MKind],[SupID],[DesId],[DesPrice],[Tect],[SalePrice],[PrnReport],[IIgnore],
[Expn1],[Expn2],[Expn3],[Expn4],[GUID_Mat],[clsAID],[ExpDate2],[OrderDate],[OrderOrd],[SubCode],[PlanID],[MatAcc],[FDateRent],[TDateRent],[MyNum],[SubCodeID],[Insurance_Pr],[Bonus],[DisLn2],
[DisLn3],[Price4],[SuppCode],[TaxRateLn],[Dis2],[ClassTax],[AIDTax],[TermTax],[DisBuy],[QrCode],[RsdSend],[SerialNum],[XCenter],[iLocation],[iLocationID],[LnGuid],[IsPending],[BranchID])values(@MID,@INum,@Book,@Quant,@Price,@IType,@Vdate,@IID,@Note,@AID,@WID,@Ord,@Doc,@Unit,@CU,@UID,@Lic,@Dis,@Rate,@Ch,@Mode,
@Loc,@Weight,@WeightPrice,@ExpDate,@TaxID,@TaxTotal,@TaxRate,@Opt1,@Opt2,@ProjID,@ProjID1,@OrderID,@DRNoteID,@LPrice,@MPrice,@Tag,@Profit,@Length,
@Width,@Height,@Volume,@AIDpurchase,@AIDpurchRet,@AIDsale,@AIDsaleRet,@AIDinv,@AIDcost,@AID1,@AID2,@PropID,@Lread,@Cread,@cOpt2,@Addpcent,@Addtot,@Dispcent,@Distot,@ColorID,
@SizeID,@Price1,@Price2,@Price3,@Sal,@Disp,@Acc2,@Vol2,@Per2,@Acc3,@Vol3,@Per3,@MatG,@MKind,@SupID,@DesId,@DesPrice,@Tect,@SalePrice,@PrnReport,@IIgnore,
@Expn1,@Expn2,@Expn3,@Expn4,@GUID_Mat,@clsAID,@ExpDate2,@OrderDate,@OrderOrd,@SubCode,@PlanID,@MatAcc,@FDateRent,@TDateRent,@MyNum,@SubCodeID,@Insurance_Pr,@Bonus,@DisLn2,
@DisLn3,@Price4,@SuppCode,@TaxRateLn,@Dis2,@ClassTax ,@AIDTax ,@TermTax,@DisBuy,@QrCode,@RsdSend,@SerialNum,@XCenter,@iLocation,@iLocationID,@LnGuid,@IsPending,@BranchID)";

                        // First row of the line's main pair: IType 33, Mode 1, warehouse GetWidIn,
                        // BranchID1, quantity GetQuant in base units.
                        myCMD = new SqlCommand(strSql, conObj, mySqlTrans);
                        myCMD.CommandType = CommandType.Text;
                        myCMD.Parameters.AddWithValue("@MID", item.GetMats_LS[i].GetMID);
                        myCMD.Parameters.AddWithValue("@INum", item.GetRNo);
                        // An empty or null book code is written as "A". The same rule is repeated
                        // on every row, so all rows of a transfer share one Book value.
                        myCMD.Parameters.AddWithValue("@Book", item.GetBook == string.Empty || item.GetBook == null ? "A" : item.GetBook);
                        // Uses the guarded CU. For example, GetQuant 5 with Cu 12 writes 60, and
                        // GetQuant 5 with Cu 0 writes 5.
                        myCMD.Parameters.AddWithValue("@Quant", item.GetMats_LS[i].GetQuant * CU);
                        // The price is reduced to a per-base-unit price only when both the unit is
                        // above 1 and the raw Cu is above 1. This check also keeps the division
                        // away from a Cu of 0. For example, price 120 with Unit 2 and Cu 12 writes
                        // 10, while price 120 with Unit 1 and Cu 12 writes 120 unchanged.
                        if (item.GetMats_LS[i].GetUnit > 1 && item.GetMats_LS[i].GetCu > 1)
                        {
                            myCMD.Parameters.AddWithValue("@Price", item.GetMats_LS[i].GetPrice / item.GetMats_LS[i].GetCu);
                        }
                        else
                        {
                            myCMD.Parameters.AddWithValue("@Price", item.GetMats_LS[i].GetPrice);
                        }
                        // Rows bound through myCMD carry IType 33, and their partner rows bound
                        // through myCMDout carry IType 32. Together with WID, this value tells the
                        // rows of a pair apart.
                        myCMD.Parameters.AddWithValue("@IType", 33);
                        // The date is passed as month/day/year text rather than as a DateTime, so
                        // SQL Server does the conversion to the column type.
                        myCMD.Parameters.AddWithValue("@Vdate", mybill);
                        // The caller's iid links every row to the header. It may differ from
                        // item.GetIID, which is what the balance calls receive.
                        myCMD.Parameters.AddWithValue("@IID", iid);
                        // AddWithValue first stores the enum member as the value. The assignment
                        // to Value then replaces it, so the parameter ends up holding either the
                        // note text or DBNull for a null or empty note.
                        myCMD.Parameters.AddWithValue("@Note", SqlDbType.VarChar).Value =
                            item.GetMats_LS[i].GetNote == null || item.GetMats_LS[i].GetNote == string.Empty ? (object)DBNull.Value : item.GetMats_LS[i].GetNote;
                        // The header's debt account goes into @AID on every row, whichever
                        // warehouse the row is for.
                        myCMD.Parameters.AddWithValue("@AID", item.GetAIDdebt);
                        // The main pair moves stock from GetWidIn to GetWidWay. This row carries
                        // GetWidIn, and its partner row carries GetWidWay.
                        myCMD.Parameters.AddWithValue("@WID", item.GetMats_LS[i].GetWidIn);
                        myCMD.Parameters.AddWithValue("@Ord", item.GetMats_LS[i].GetOrd);
                        myCMD.Parameters.AddWithValue("@Doc", DBNull.Value);
                        // @Unit and @CU store the line's raw values without the guard. A Cu of 0
                        // is therefore saved as 0, even though @Quant was computed with a factor
                        // of 1.
                        myCMD.Parameters.AddWithValue("@Unit", item.GetMats_LS[i].GetUnit);
                        myCMD.Parameters.AddWithValue("@CU", item.GetMats_LS[i].GetCu);
                        myCMD.Parameters.AddWithValue("@UID", item.GetMats_LS[i].GetUID);
                        myCMD.Parameters.AddWithValue("@Lic", item.GetMats_LS[i].GetLic);
                        myCMD.Parameters.AddWithValue("@Dis", 0);
                        myCMD.Parameters.AddWithValue("@Rate", 0);
                        myCMD.Parameters.AddWithValue("@Ch", 0); //ตั้งราคา
                        myCMD.Parameters.AddWithValue("@Mode", 1); //แค็ตตาล็อค 1 = ซื้อ
                        myCMD.Parameters.AddWithValue("@Loc", DBNull.Value);
                        myCMD.Parameters.AddWithValue("@Weight", 0);
                        myCMD.Parameters.AddWithValue("@WeightPrice", 1);
                        // All rows of the line carry the same formatted expiry text prepared at
                        // the top of the loop body.
                        myCMD.Parameters.AddWithValue("@ExpDate", strDate);
                        myCMD.Parameters.AddWithValue("@TaxID", 0);
                        myCMD.Parameters.AddWithValue("@TaxTotal", 0);
                        myCMD.Parameters.AddWithValue("@TaxRate", 0);
                        // Both option fields are copied straight from the line and are written
                        // identically on all of that line's rows.
                        myCMD.Parameters.AddWithValue("@Opt1", item.GetMats_LS[i].GetOpt1);
                        myCMD.Parameters.AddWithValue("@Opt2", item.GetMats_LS[i].GetOpt2);
                        myCMD.Parameters.AddWithValue("@ProjID", item.GetMats_LS[i].GetProjID1);
                        myCMD.Parameters.AddWithValue("@ProjID1", item.GetMats_LS[i].GetProjID1);
                        myCMD.Parameters.AddWithValue("@OrderID", 0);
                        myCMD.Parameters.AddWithValue("@DRNoteID", 0);
                        myCMD.Parameters.AddWithValue("@LPrice", item.GetMats_LS[i].GetLPrice);
                        myCMD.Parameters.AddWithValue("@MPrice", item.GetMats_LS[i].GetMPrice);
                        myCMD.Parameters.AddWithValue("@Tag", DBNull.Value);
                        myCMD.Parameters.AddWithValue("@Profit", 0);
                        myCMD.Parameters.AddWithValue("@Length", 0);
                        myCMD.Parameters.AddWithValue("@Width", 0);
                        myCMD.Parameters.AddWithValue("@Height", 0);
                        myCMD.Parameters.AddWithValue("@Volume", 1);
                        // Math.Pow(2, 2) gives 4, so this tests the bit with value 4 in Opt2. For
                        // example, Opt2 5 (binary 101) has it set, and Opt2 3 (binary 011) does
                        // not.
                        if (Convert.ToBoolean(OPTIONS & Convert.ToInt64(Math.Pow(2, 2))))
                        {
                            // The header's debt account is bound to @AIDpurchase and its credit
                            // account to @AIDpurchRet.
                            myCMD.Parameters.AddWithValue("@AIDpurchase", item.GetAIDdebt);
                            myCMD.Parameters.AddWithValue("@AIDpurchRet", item.GetAIDcredit);
                        }
                        else
                        {
                            myCMD.Parameters.AddWithValue("@AIDpurchase", item.GetAIDdebt);
                            myCMD.Parameters.AddWithValue("@AIDpurchRet", item.GetAIDcredit);
                        }
                        myCMD.Parameters.AddWithValue("@AIDsale", 0);
                        myCMD.Parameters.AddWithValue("@AIDsaleRet", 0);
                        myCMD.Parameters.AddWithValue("@AIDinv", 0);
                        myCMD.Parameters.AddWithValue("@AIDcost", 0);
                        myCMD.Parameters.AddWithValue("@AID1", 0);
                        myCMD.Parameters.AddWithValue("@AID2", 0);
                        // PropID comes from the transfer header, not the line, so all rows of all
                        // lines share it.
                        myCMD.Parameters.AddWithValue("@PropID", (item.GetPropID));
                        myCMD.Parameters.AddWithValue("@Lread", (0));
                        myCMD.Parameters.AddWithValue("@Cread", (0));
                        myCMD.Parameters.AddWithValue("@cOpt2", (item.GetMats_LS[i].GetcOpt2));
                        myCMD.Parameters.AddWithValue("@Addpcent", (0));
                        myCMD.Parameters.AddWithValue("@Addtot", (0));
                        myCMD.Parameters.AddWithValue("@Dispcent", (0));
                        myCMD.Parameters.AddWithValue("@Distot", (0));
                        myCMD.Parameters.AddWithValue("@ColorID", (0));
                        myCMD.Parameters.AddWithValue("@SizeID", (0));
                        myCMD.Parameters.AddWithValue("@Price1", (0));
                        myCMD.Parameters.AddWithValue("@Price2", (0));
                        myCMD.Parameters.AddWithValue("@Price3", (0));
                        myCMD.Parameters.AddWithValue("@Price4", (0));
                        myCMD.Parameters.AddWithValue("@Sal", DBNull.Value);
                        myCMD.Parameters.AddWithValue("@Disp", (DBNull.Value));
                        myCMD.Parameters.AddWithValue("@Acc2", (0));
                        myCMD.Parameters.AddWithValue("@Vol2", (0));
                        myCMD.Parameters.AddWithValue("@Per2", (0));
                        myCMD.Parameters.AddWithValue("@Acc3", (0));
                        myCMD.Parameters.AddWithValue("@Vol3", (0));
                        myCMD.Parameters.AddWithValue("@Per3", (0));
                        myCMD.Parameters.AddWithValue("@MatG", (0));
                        myCMD.Parameters.AddWithValue("@MKind", (0));
                        myCMD.Parameters.AddWithValue("@SupID", (0));
                        myCMD.Parameters.AddWithValue("@DesId", (0));
                        myCMD.Parameters.AddWithValue("@DesPrice", (0));
                        myCMD.Parameters.AddWithValue("@Tect", DBNull.Value);
                        myCMD.Parameters.AddWithValue("@SalePrice", (0));
                        myCMD.Parameters.AddWithValue("@PrnReport", DBNull.Value);
                        myCMD.Parameters.AddWithValue("@IIgnore", (0));
                        myCMD.Parameters.AddWithValue("@Expn1", (0));
                        myCMD.Parameters.AddWithValue("@Expn2", (0));
                        myCMD.Parameters.AddWithValue("@Expn3", (0));
                        myCMD.Parameters.AddWithValue("@Expn4", (0));
                        myCMD.Parameters.AddWithValue("@GUID_Mat", (DBNull.Value));
                        myCMD.Parameters.AddWithValue("@clsAID", (0));
                        myCMD.Parameters.AddWithValue("@ExpDate2", (0));
                        myCMD.Parameters.AddWithValue("@OrderDate", (0));
                        myCMD.Parameters.AddWithValue("@OrderOrd", (0));
                        myCMD.Parameters.AddWithValue("@SubCode", (DBNull.Value));
                        myCMD.Parameters.AddWithValue("@PlanID", (0));
                        myCMD.Parameters.AddWithValue("@MatAcc", (0));
                        myCMD.Parameters.AddWithValue("@FDateRent", DBNull.Value);
                        myCMD.Parameters.AddWithValue("@TDateRent", DBNull.Value);
                        // MyNum also comes from the header and is repeated on every row written by
                        // this method.
                        myCMD.Parameters.AddWithValue("@MyNum", item.GetMyNum);
                        myCMD.Parameters.AddWithValue("@SubCodeID", (0));
                        myCMD.Parameters.AddWithValue("@Insurance_Pr", (0));
                        myCMD.Parameters.AddWithValue("@Bonus", (0));
                        myCMD.Parameters.AddWithValue("@DisLn2", (2));
                        myCMD.Parameters.AddWithValue("@DisLn3", (0));

                        myCMD.Parameters.AddWithValue("@SuppCode", DBNull.Value);
                        myCMD.Parameters.AddWithValue("@TaxRateLn", (0));
                        myCMD.Parameters.AddWithValue("@Dis2", (0));
                        myCMD.Parameters.AddWithValue("@ClassTax", (0));
                        myCMD.Parameters.AddWithValue("@AIDTax", (0));
                        myCMD.Parameters.AddWithValue("@TermTax", 0);
                        myCMD.Parameters.AddWithValue("@DisBuy", (0));
                        myCMD.Parameters.AddWithValue("@QrCode", (DBNull.Value));
                        myCMD.Parameters.AddWithValue("@RsdSend", (0));
                        myCMD.Parameters.AddWithValue("@SerialNum", DBNull.Value);
                        // A null or empty cost-centre text becomes DBNull, using the same
                        // replace-the-value pattern as @Note.
                        myCMD.Parameters.AddWithValue("@XCenter", SqlDbType.VarChar).Value =
                            item.GetMats_LS[i].GetXCenter == null || item.GetMats_LS[i].GetXCenter == string.Empty ? (object)DBNull.Value : item.GetMats_LS[i].GetXCenter;
                        myCMD.Parameters.AddWithValue("@iLocation", (0));
                        myCMD.Parameters.AddWithValue("@iLocationID", (0));
                        // A null or empty LnGuid is replaced with a fresh GUID for this command
                        // only. In that case the rows for one line do not share a GUID with each
                        // other, and the balance calls receive the original empty or null LnGuid.
                        myCMD.Parameters.AddWithValue("@LnGuid", (SqlDbType.VarChar)).Value =
                            item.GetMats_LS[i].LnGuid == null || item.GetMats_LS[i].LnGuid == string.Empty ? (Guid.NewGuid().ToString()) : item.GetMats_LS[i].LnGuid;
                        // The pending flag comes from the header and is applied to every row, so a
                        // whole transfer is written either pending or not.
                        myCMD.Parameters.AddWithValue("@IsPending", item.GetIsPending);
                        // Rows with IType 33 carry the header's first branch, and rows with IType
                        // 32 carry the second.
                        myCMD.Parameters.AddWithValue("@BranchID", item.GetBranchID1);
                        // A database error here throws straight to the catch, so neither the
                        // balance call nor the partner row for this line is attempted.
                        myCMD.ExecuteNonQuery();
                        // The parameters are cleared before this command object is replaced, so a
                        // leftover binding cannot reach another statement.
                        myCMD.Parameters.Clear();

                        // CU is read and guarded again from the same source, giving the same value
                        // as above. For example, Cu -1 becomes 1 here as well.
                        CU = item.GetMats_LS[i].GetCu;
                        CU = CU <= 0 ? 1 : CU;
                        DISCUNT /= CU;
                        matID = item.GetMats_LS[i].GetMID;
                        // For example, GetQuant 5 with Cu 12 gives 60. This equals the @Quant
                        // written to both rows of the main pair.
                        quantPrSetBalance = item.GetMats_LS[i].GetQuant * CU;
                        // Balance update for GetWidIn with sign -1, the base-unit quantity, the
                        // raw expiry and the raw LnGuid. It runs after the IType 33 insert and
                        // before its partner row, inside the same transaction.
                        SetItemBalanceData(conObj, mySqlTrans, item.GetMats_LS[i].GetWidIn, quantPrSetBalance, DISCUNT, item.GetCValue,
                            matID, -1, item.GetMats_LS[i].GetExpDate, 0, item.GetMats_LS[i].LnGuid, item.GetIID, Edit);

                        // Partner row of the main pair: same SQL and nearly the same bindings, but
                        // with IType 32, Mode 10, warehouse GetWidWay and BranchID2.
                        myCMDout = new SqlCommand(strSql, conObj, mySqlTrans);
                        myCMDout.CommandType = CommandType.Text;
                        myCMDout.CommandType = CommandType.Text;
                        myCMDout.Parameters.AddWithValue("@MID", item.GetMats_LS[i].GetMID);
                        myCMDout.Parameters.AddWithValue("@INum", item.GetRNo);
                        myCMDout.Parameters.AddWithValue("@Book", item.GetBook == string.Empty || item.GetBook == null ? "A" : item.GetBook);
                        // CU here is the value guarded just above, so the quantity matches the
                        // first row of the pair.
                        myCMDout.Parameters.AddWithValue("@Quant", item.GetMats_LS[i].GetQuant * CU);
                        if (item.GetMats_LS[i].GetUnit > 1 && item.GetMats_LS[i].GetCu > 1)
                        {
                            myCMDout.Parameters.AddWithValue("@Price", item.GetMats_LS[i].GetPrice / item.GetMats_LS[i].GetCu);
                        }
                        else
                        {
                            myCMDout.Parameters.AddWithValue("@Price", item.GetMats_LS[i].GetPrice);
                        }
                        // IType 32 marks this row as the second half of the pair.
                        myCMDout.Parameters.AddWithValue("@IType", 32);
                        myCMDout.Parameters.AddWithValue("@Vdate", mybill);
                        myCMDout.Parameters.AddWithValue("@IID", iid);
                        myCMDout.Parameters.AddWithValue("@Note", SqlDbType.VarChar).Value =
                            item.GetMats_LS[i].GetNote == null || item.GetMats_LS[i].GetNote == string.Empty ? (object)DBNull.Value : item.GetMats_LS[i].GetNote;
                        myCMDout.Parameters.AddWithValue("@AID", item.GetAIDdebt);
                        // The partner row is written against the intermediate warehouse GetWidWay
                        // instead of GetWidIn.
                        myCMDout.Parameters.AddWithValue("@WID", item.GetMats_LS[i].GetWidWay);
                        myCMDout.Parameters.AddWithValue("@Ord", item.GetMats_LS[i].GetOrd);
                        myCMDout.Parameters.AddWithValue("@Doc", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@Unit", item.GetMats_LS[i].GetUnit);
                        myCMDout.Parameters.AddWithValue("@CU", item.GetMats_LS[i].GetCu);
                        myCMDout.Parameters.AddWithValue("@UID", item.GetMats_LS[i].GetUID);
                        myCMDout.Parameters.AddWithValue("@Lic", item.GetMats_LS[i].GetLic);
                        myCMDout.Parameters.AddWithValue("@Dis", 0);
                        myCMDout.Parameters.AddWithValue("@Rate", 0);
                        myCMDout.Parameters.AddWithValue("@Ch", 0); //ตั้งราคา
                        // Mode is 10 on every IType 32 row, against 1 on the IType 33 rows.
                        myCMDout.Parameters.AddWithValue("@Mode", 10);
                        myCMDout.Parameters.AddWithValue("@Loc", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@Weight", 0);
                        myCMDout.Parameters.AddWithValue("@WeightPrice", 1);
                        // The same expiry text as the first row keeps both halves of the pair in
                        // step.
                        myCMDout.Parameters.AddWithValue("@ExpDate", strDate);
                        myCMDout.Parameters.AddWithValue("@TaxID", 0);
                        myCMDout.Parameters.AddWithValue("@TaxTotal", 0);
                        myCMDout.Parameters.AddWithValue("@TaxRate", 0);
                        myCMDout.Parameters.AddWithValue("@Opt1", item.GetMats_LS[i].GetOpt1);
                        myCMDout.Parameters.AddWithValue("@Opt2", item.GetMats_LS[i].GetOpt2);
                        myCMDout.Parameters.AddWithValue("@ProjID", item.GetMats_LS[i].GetProjID1);
                        myCMDout.Parameters.AddWithValue("@ProjID1", item.GetMats_LS[i].GetProjID1);
                        myCMDout.Parameters.AddWithValue("@OrderID", 0);
                        myCMDout.Parameters.AddWithValue("@DRNoteID", 0);
                        myCMDout.Parameters.AddWithValue("@LPrice", item.GetMats_LS[i].GetLPrice);
                        myCMDout.Parameters.AddWithValue("@MPrice", item.GetMats_LS[i].GetMPrice);
                        myCMDout.Parameters.AddWithValue("@Tag", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@Profit", 0);
                        myCMDout.Parameters.AddWithValue("@Length", 0);
                        myCMDout.Parameters.AddWithValue("@Width", 0);
                        myCMDout.Parameters.AddWithValue("@Height", 0);
                        myCMDout.Parameters.AddWithValue("@Volume", 1);
                        if (Convert.ToBoolean(OPTIONS & Convert.ToInt64(Math.Pow(2, 2))))
                        {
                            myCMDout.Parameters.AddWithValue("@AIDpurchase", item.GetAIDdebt);
                            myCMDout.Parameters.AddWithValue("@AIDpurchRet", item.GetAIDcredit);
                        }
                        else
                        {
                            myCMDout.Parameters.AddWithValue("@AIDpurchase", item.GetAIDdebt);
                            myCMDout.Parameters.AddWithValue("@AIDpurchRet", item.GetAIDcredit);
                        }
                        myCMDout.Parameters.AddWithValue("@AIDsale", 0);
                        myCMDout.Parameters.AddWithValue("@AIDsaleRet", 0);
                        myCMDout.Parameters.AddWithValue("@AIDinv", 0);
                        myCMDout.Parameters.AddWithValue("@AIDcost", 0);
                        myCMDout.Parameters.AddWithValue("@AID1", 0);
                        myCMDout.Parameters.AddWithValue("@AID2", 0);
                        myCMDout.Parameters.AddWithValue("@PropID", (item.GetPropID));
                        myCMDout.Parameters.AddWithValue("@Lread", (0));
                        myCMDout.Parameters.AddWithValue("@Cread", (0));
                        myCMDout.Parameters.AddWithValue("@cOpt2", (item.GetMats_LS[i].GetcOpt2));
                        myCMDout.Parameters.AddWithValue("@Addpcent", (0));
                        myCMDout.Parameters.AddWithValue("@Addtot", (0));
                        myCMDout.Parameters.AddWithValue("@Dispcent", (0));
                        myCMDout.Parameters.AddWithValue("@Distot", (0));
                        myCMDout.Parameters.AddWithValue("@ColorID", (0));
                        myCMDout.Parameters.AddWithValue("@SizeID", (0));
                        myCMDout.Parameters.AddWithValue("@Price1", (0));
                        myCMDout.Parameters.AddWithValue("@Price2", (0));
                        myCMDout.Parameters.AddWithValue("@Price3", (0));
                        myCMDout.Parameters.AddWithValue("@Price4", (0));
                        myCMDout.Parameters.AddWithValue("@Sal", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@Disp", (DBNull.Value));
                        myCMDout.Parameters.AddWithValue("@Acc2", (0));
                        myCMDout.Parameters.AddWithValue("@Vol2", (0));
                        myCMDout.Parameters.AddWithValue("@Per2", (0));
                        myCMDout.Parameters.AddWithValue("@Acc3", (0));
                        myCMDout.Parameters.AddWithValue("@Vol3", (0));
                        myCMDout.Parameters.AddWithValue("@Per3", (0));
                        myCMDout.Parameters.AddWithValue("@MatG", (0));
                        myCMDout.Parameters.AddWithValue("@MKind", (0));
                        myCMDout.Parameters.AddWithValue("@SupID", (0));
                        myCMDout.Parameters.AddWithValue("@DesId", (0));
                        myCMDout.Parameters.AddWithValue("@DesPrice", (0));
                        myCMDout.Parameters.AddWithValue("@Tect", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@SalePrice", (0));
                        myCMDout.Parameters.AddWithValue("@PrnReport", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@IIgnore", (0));
                        myCMDout.Parameters.AddWithValue("@Expn1", (0));
                        myCMDout.Parameters.AddWithValue("@Expn2", (0));
                        myCMDout.Parameters.AddWithValue("@Expn3", (0));
                        myCMDout.Parameters.AddWithValue("@Expn4", (0));
                        myCMDout.Parameters.AddWithValue("@GUID_Mat", (DBNull.Value));
                        myCMDout.Parameters.AddWithValue("@clsAID", (0));
                        myCMDout.Parameters.AddWithValue("@ExpDate2", (0));
                        myCMDout.Parameters.AddWithValue("@OrderDate", (0));
                        myCMDout.Parameters.AddWithValue("@OrderOrd", (0));
                        myCMDout.Parameters.AddWithValue("@SubCode", (DBNull.Value));
                        myCMDout.Parameters.AddWithValue("@PlanID", (0));
                        myCMDout.Parameters.AddWithValue("@MatAcc", (0));
                        myCMDout.Parameters.AddWithValue("@FDateRent", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@TDateRent", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@MyNum", item.GetMyNum);
                        myCMDout.Parameters.AddWithValue("@SubCodeID", (0));
                        myCMDout.Parameters.AddWithValue("@Insurance_Pr", (0));
                        myCMDout.Parameters.AddWithValue("@Bonus", (0));
                        myCMDout.Parameters.AddWithValue("@DisLn2", (2));
                        myCMDout.Parameters.AddWithValue("@DisLn3", (0));

                        myCMDout.Parameters.AddWithValue("@SuppCode", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@TaxRateLn", (0));
                        myCMDout.Parameters.AddWithValue("@Dis2", (0));
                        myCMDout.Parameters.AddWithValue("@ClassTax", (0));
                        myCMDout.Parameters.AddWithValue("@AIDTax", (0));
                        myCMDout.Parameters.AddWithValue("@TermTax", 0);
                        myCMDout.Parameters.AddWithValue("@DisBuy", (0));
                        myCMDout.Parameters.AddWithValue("@QrCode", (DBNull.Value));
                        myCMDout.Parameters.AddWithValue("@RsdSend", (0));
                        myCMDout.Parameters.AddWithValue("@SerialNum", DBNull.Value);
                        myCMDout.Parameters.AddWithValue("@XCenter", SqlDbType.VarChar).Value =
                            item.GetMats_LS[i].GetXCenter == null || item.GetMats_LS[i].GetXCenter == string.Empty ? (object)DBNull.Value : item.GetMats_LS[i].GetXCenter;
                        myCMDout.Parameters.AddWithValue("@iLocation", (0));
                        myCMDout.Parameters.AddWithValue("@iLocationID", (0));
                        myCMDout.Parameters.AddWithValue("@LnGuid", (SqlDbType.VarChar)).Value =
                            item.GetMats_LS[i].LnGuid == null || item.GetMats_LS[i].LnGuid == string.Empty ? (Guid.NewGuid().ToString()) : item.GetMats_LS[i].LnGuid;
                        myCMDout.Parameters.AddWithValue("@IsPending", item.GetIsPending);
                        // The second branch goes on the IType 32 rows.
                        myCMDout.Parameters.AddWithValue("@BranchID", item.GetBranchID2);
                        myCMDout.ExecuteNonQuery();

                        // Balance update for GetWidWay with sign 1 and the same quantity as the
                        // GetWidIn call, so both warehouses of the pair receive equal amounts.
                        SetItemBalanceData(conObj, mySqlTrans, item.GetMats_LS[i].GetWidWay, quantPrSetBalance, DISCUNT, item.GetCValue,
                            matID, 1, item.GetMats_LS[i].GetExpDate, 0, item.GetMats_LS[i].LnGuid, item.GetIID, Edit);

                        // A positive QtyDelivery adds a second pair moving that amount from
                        // GetWidWay to GetWidOut. For example, with GetQuant 5, QtyDelivery 3 and
                        // Cu 12, the balance calls are GetWidIn -1 with 60, GetWidWay 1 with 60,
                        // GetWidWay -1 with 36, and GetWidOut 1 with 36. A QtyDelivery of 0 or
                        // below skips this block.
                        if (item.GetMats_LS[i].QtyDelivery > 0)
                        {
                            // Third row: IType 33, Mode 1, warehouse GetWidWay, BranchID1,
                            // quantity QtyDelivery in base units.
                            myCMD = new SqlCommand(strSql, conObj, mySqlTrans);
                            myCMD.CommandType = CommandType.Text;
                            myCMD.Parameters.AddWithValue("@MID", item.GetMats_LS[i].GetMID);
                            myCMD.Parameters.AddWithValue("@INum", item.GetRNo);
                            myCMD.Parameters.AddWithValue("@Book", item.GetBook == string.Empty || item.GetBook == null ? "A" : item.GetBook);
                            // For example, QtyDelivery 3 with Cu 12 writes 36. CU is the guarded
                            // value set before the main pair's balance call.
                            myCMD.Parameters.AddWithValue("@Quant", item.GetMats_LS[i].QtyDelivery * CU);
                            if (item.GetMats_LS[i].GetUnit > 1 && item.GetMats_LS[i].GetCu > 1)
                            {
                                myCMD.Parameters.AddWithValue("@Price", item.GetMats_LS[i].GetPrice / item.GetMats_LS[i].GetCu);
                            }
                            else
                            {
                                myCMD.Parameters.AddWithValue("@Price", item.GetMats_LS[i].GetPrice);
                            }
                            myCMD.Parameters.AddWithValue("@IType", 33);
                            myCMD.Parameters.AddWithValue("@Vdate", mybill);
                            myCMD.Parameters.AddWithValue("@IID", iid);
                            myCMD.Parameters.AddWithValue("@Note", SqlDbType.VarChar).Value =
                                item.GetMats_LS[i].GetNote == null || item.GetMats_LS[i].GetNote == string.Empty ? (object)DBNull.Value : item.GetMats_LS[i].GetNote;
                            myCMD.Parameters.AddWithValue("@AID", item.GetAIDdebt);
                            // The delivery pair starts from GetWidWay, the warehouse the main
                            // pair's partner row was written against.
                            myCMD.Parameters.AddWithValue("@WID", item.GetMats_LS[i].GetWidWay);
                            myCMD.Parameters.AddWithValue("@Ord", item.GetMats_LS[i].GetOrd);
                            myCMD.Parameters.AddWithValue("@Doc", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@Unit", item.GetMats_LS[i].GetUnit);
                            myCMD.Parameters.AddWithValue("@CU", item.GetMats_LS[i].GetCu);
                            myCMD.Parameters.AddWithValue("@UID", item.GetMats_LS[i].GetUID);
                            myCMD.Parameters.AddWithValue("@Lic", item.GetMats_LS[i].GetLic);
                            myCMD.Parameters.AddWithValue("@Dis", 0);
                            myCMD.Parameters.AddWithValue("@Rate", 0);
                            myCMD.Parameters.AddWithValue("@Ch", 0); //ตั้งราคา
                            myCMD.Parameters.AddWithValue("@Mode", 1); //แค็ตตาล็อค 1 = ซื้อ
                            myCMD.Parameters.AddWithValue("@Loc", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@Weight", 0);
                            myCMD.Parameters.AddWithValue("@WeightPrice", 1);
                            myCMD.Parameters.AddWithValue("@ExpDate", strDate);
                            myCMD.Parameters.AddWithValue("@TaxID", 0);
                            myCMD.Parameters.AddWithValue("@TaxTotal", 0);
                            myCMD.Parameters.AddWithValue("@TaxRate", 0);
                            myCMD.Parameters.AddWithValue("@Opt1", item.GetMats_LS[i].GetOpt1);
                            myCMD.Parameters.AddWithValue("@Opt2", item.GetMats_LS[i].GetOpt2);
                            myCMD.Parameters.AddWithValue("@ProjID", item.GetMats_LS[i].GetProjID1);
                            myCMD.Parameters.AddWithValue("@ProjID1", item.GetMats_LS[i].GetProjID1);
                            myCMD.Parameters.AddWithValue("@OrderID", 0);
                            myCMD.Parameters.AddWithValue("@DRNoteID", 0);
                            myCMD.Parameters.AddWithValue("@LPrice", item.GetMats_LS[i].GetLPrice);
                            myCMD.Parameters.AddWithValue("@MPrice", item.GetMats_LS[i].GetMPrice);
                            myCMD.Parameters.AddWithValue("@Tag", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@Profit", 0);
                            myCMD.Parameters.AddWithValue("@Length", 0);
                            myCMD.Parameters.AddWithValue("@Width", 0);
                            myCMD.Parameters.AddWithValue("@Height", 0);
                            myCMD.Parameters.AddWithValue("@Volume", 1);
                            if (Convert.ToBoolean(OPTIONS & Convert.ToInt64(Math.Pow(2, 2))))
                            {
                                myCMD.Parameters.AddWithValue("@AIDpurchase", item.GetAIDdebt);
                                myCMD.Parameters.AddWithValue("@AIDpurchRet", item.GetAIDcredit);
                            }
                            else
                            {
                                myCMD.Parameters.AddWithValue("@AIDpurchase", item.GetAIDdebt);
                                myCMD.Parameters.AddWithValue("@AIDpurchRet", item.GetAIDcredit);
                            }
                            myCMD.Parameters.AddWithValue("@AIDsale", 0);
                            myCMD.Parameters.AddWithValue("@AIDsaleRet", 0);
                            myCMD.Parameters.AddWithValue("@AIDinv", 0);
                            myCMD.Parameters.AddWithValue("@AIDcost", 0);
                            myCMD.Parameters.AddWithValue("@AID1", 0);
                            myCMD.Parameters.AddWithValue("@AID2", 0);
                            myCMD.Parameters.AddWithValue("@PropID", (item.GetPropID));
                            myCMD.Parameters.AddWithValue("@Lread", (0));
                            myCMD.Parameters.AddWithValue("@Cread", (0));
                            myCMD.Parameters.AddWithValue("@cOpt2", (item.GetMats_LS[i].GetcOpt2));
                            myCMD.Parameters.AddWithValue("@Addpcent", (0));
                            myCMD.Parameters.AddWithValue("@Addtot", (0));
                            myCMD.Parameters.AddWithValue("@Dispcent", (0));
                            myCMD.Parameters.AddWithValue("@Distot", (0));
                            myCMD.Parameters.AddWithValue("@ColorID", (0));
                            myCMD.Parameters.AddWithValue("@SizeID", (0));
                            myCMD.Parameters.AddWithValue("@Price1", (0));
                            myCMD.Parameters.AddWithValue("@Price2", (0));
                            myCMD.Parameters.AddWithValue("@Price3", (0));
                            myCMD.Parameters.AddWithValue("@Price4", (0));
                            myCMD.Parameters.AddWithValue("@Sal", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@Disp", (DBNull.Value));
                            myCMD.Parameters.AddWithValue("@Acc2", (0));
                            myCMD.Parameters.AddWithValue("@Vol2", (0));
                            myCMD.Parameters.AddWithValue("@Per2", (0));
                            myCMD.Parameters.AddWithValue("@Acc3", (0));
                            myCMD.Parameters.AddWithValue("@Vol3", (0));
                            myCMD.Parameters.AddWithValue("@Per3", (0));
                            myCMD.Parameters.AddWithValue("@MatG", (0));
                            myCMD.Parameters.AddWithValue("@MKind", (0));
                            myCMD.Parameters.AddWithValue("@SupID", (0));
                            myCMD.Parameters.AddWithValue("@DesId", (0));
                            myCMD.Parameters.AddWithValue("@DesPrice", (0));
                            myCMD.Parameters.AddWithValue("@Tect", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@SalePrice", (0));
                            myCMD.Parameters.AddWithValue("@PrnReport", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@IIgnore", (0));
                            myCMD.Parameters.AddWithValue("@Expn1", (0));
                            myCMD.Parameters.AddWithValue("@Expn2", (0));
                            myCMD.Parameters.AddWithValue("@Expn3", (0));
                            myCMD.Parameters.AddWithValue("@Expn4", (0));
                            myCMD.Parameters.AddWithValue("@GUID_Mat", (DBNull.Value));
                            myCMD.Parameters.AddWithValue("@clsAID", (0));
                            myCMD.Parameters.AddWithValue("@ExpDate2", (0));
                            myCMD.Parameters.AddWithValue("@OrderDate", (0));
                            myCMD.Parameters.AddWithValue("@OrderOrd", (0));
                            myCMD.Parameters.AddWithValue("@SubCode", (DBNull.Value));
                            myCMD.Parameters.AddWithValue("@PlanID", (0));
                            myCMD.Parameters.AddWithValue("@MatAcc", (0));
                            myCMD.Parameters.AddWithValue("@FDateRent", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@TDateRent", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@MyNum", item.GetMyNum);
                            myCMD.Parameters.AddWithValue("@SubCodeID", (0));
                            myCMD.Parameters.AddWithValue("@Insurance_Pr", (0));
                            myCMD.Parameters.AddWithValue("@Bonus", (0));
                            myCMD.Parameters.AddWithValue("@DisLn2", (2));
                            myCMD.Parameters.AddWithValue("@DisLn3", (0));

                            myCMD.Parameters.AddWithValue("@SuppCode", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@TaxRateLn", (0));
                            myCMD.Parameters.AddWithValue("@Dis2", (0));
                            myCMD.Parameters.AddWithValue("@ClassTax", (0));
                            myCMD.Parameters.AddWithValue("@AIDTax", (0));
                            myCMD.Parameters.AddWithValue("@TermTax", 0);
                            myCMD.Parameters.AddWithValue("@DisBuy", (0));
                            myCMD.Parameters.AddWithValue("@QrCode", (DBNull.Value));
                            myCMD.Parameters.AddWithValue("@RsdSend", (0));
                            myCMD.Parameters.AddWithValue("@SerialNum", DBNull.Value);
                            myCMD.Parameters.AddWithValue("@XCenter", SqlDbType.VarChar).Value =
                                item.GetMats_LS[i].GetXCenter == null || item.GetMats_LS[i].GetXCenter == string.Empty ? (object)DBNull.Value : item.GetMats_LS[i].GetXCenter;
                            myCMD.Parameters.AddWithValue("@iLocation", (0));
                            myCMD.Parameters.AddWithValue("@iLocationID", (0));
                            myCMD.Parameters.AddWithValue("@LnGuid", (SqlDbType.VarChar)).Value =
                                item.GetMats_LS[i].LnGuid == null || item.GetMats_LS[i].LnGuid == string.Empty ? (Guid.NewGuid().ToString()) : item.GetMats_LS[i].LnGuid;
                            myCMD.Parameters.AddWithValue("@IsPending", item.GetIsPending);
                            // As in the main pair, the IType 33 row of the delivery pair carries
                            // BranchID1.
                            myCMD.Parameters.AddWithValue("@BranchID", item.GetBranchID1);
                            myCMD.ExecuteNonQuery();
                            myCMD.Parameters.Clear();

                            // The quantity is recomputed from QtyDelivery before the balance
                            // calls. Without this, the delivery calls would reuse the main pair's
                            // GetQuant figure.
                            quantPrSetBalance = item.GetMats_LS[i].QtyDelivery * CU;
                            // Balance update for GetWidWay with sign -1 and the delivered
                            // base-unit quantity.
                            SetItemBalanceData(conObj, mySqlTrans, item.GetMats_LS[i].GetWidWay, quantPrSetBalance, DISCUNT, item.GetCValue,
                                    matID, -1, item.GetMats_LS[i].GetExpDate, 0, item.GetMats_LS[i].LnGuid, item.GetIID, Edit);

                            // Fourth row: IType 32, Mode 10, warehouse GetWidOut, BranchID2,
                            // delivered quantity.
                            myCMDout = new SqlCommand(strSql, conObj, mySqlTrans);
                            myCMDout.CommandType = CommandType.Text;
                            myCMDout.CommandType = CommandType.Text;
                            myCMDout.Parameters.AddWithValue("@MID", item.GetMats_LS[i].GetMID);
                            myCMDout.Parameters.AddWithValue("@INum", item.GetRNo);
                            myCMDout.Parameters.AddWithValue("@Book", item.GetBook == string.Empty || item.GetBook == null ? "A" : item.GetBook);
                            // Uses the same delivered quantity as the third row, so the two halves
                            // of the delivery pair match.
                            myCMDout.Parameters.AddWithValue("@Quant", item.GetMats_LS[i].QtyDelivery * CU);
                            if (item.GetMats_LS[i].GetUnit > 1 && item.GetMats_LS[i].GetCu > 1)
                            {
                                myCMDout.Parameters.AddWithValue("@Price", item.GetMats_LS[i].GetPrice / item.GetMats_LS[i].GetCu);
                            }
                            else
                            {
                                myCMDout.Parameters.AddWithValue("@Price", item.GetMats_LS[i].GetPrice);
                            }
                            myCMDout.Parameters.AddWithValue("@IType", 32);
                            myCMDout.Parameters.AddWithValue("@Vdate", mybill);
                            myCMDout.Parameters.AddWithValue("@IID", iid);
                            myCMDout.Parameters.AddWithValue("@Note", SqlDbType.VarChar).Value =
                                item.GetMats_LS[i].GetNote == null || item.GetMats_LS[i].GetNote == string.Empty ? (object)DBNull.Value : item.GetMats_LS[i].GetNote;
                            myCMDout.Parameters.AddWithValue("@AID", item.GetAIDdebt);
                            // GetWidOut appears only on this row and in the last balance call.
                            myCMDout.Parameters.AddWithValue("@WID", item.GetMats_LS[i].GetWidOut);
                            myCMDout.Parameters.AddWithValue("@Ord", item.GetMats_LS[i].GetOrd);
                            myCMDout.Parameters.AddWithValue("@Doc", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@Unit", item.GetMats_LS[i].GetUnit);
                            myCMDout.Parameters.AddWithValue("@CU", item.GetMats_LS[i].GetCu);
                            myCMDout.Parameters.AddWithValue("@UID", item.GetMats_LS[i].GetUID);
                            myCMDout.Parameters.AddWithValue("@Lic", item.GetMats_LS[i].GetLic);
                            myCMDout.Parameters.AddWithValue("@Dis", 0);
                            myCMDout.Parameters.AddWithValue("@Rate", 0);
                            myCMDout.Parameters.AddWithValue("@Ch", 0); //ตั้งราคา
                            myCMDout.Parameters.AddWithValue("@Mode", 10);
                            myCMDout.Parameters.AddWithValue("@Loc", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@Weight", 0);
                            myCMDout.Parameters.AddWithValue("@WeightPrice", 1);
                            myCMDout.Parameters.AddWithValue("@ExpDate", strDate);
                            myCMDout.Parameters.AddWithValue("@TaxID", 0);
                            myCMDout.Parameters.AddWithValue("@TaxTotal", 0);
                            myCMDout.Parameters.AddWithValue("@TaxRate", 0);
                            myCMDout.Parameters.AddWithValue("@Opt1", item.GetMats_LS[i].GetOpt1);
                            myCMDout.Parameters.AddWithValue("@Opt2", item.GetMats_LS[i].GetOpt2);
                            myCMDout.Parameters.AddWithValue("@ProjID", item.GetMats_LS[i].GetProjID1);
                            myCMDout.Parameters.AddWithValue("@ProjID1", item.GetMats_LS[i].GetProjID1);
                            myCMDout.Parameters.AddWithValue("@OrderID", 0);
                            myCMDout.Parameters.AddWithValue("@DRNoteID", 0);
                            myCMDout.Parameters.AddWithValue("@LPrice", item.GetMats_LS[i].GetLPrice);
                            myCMDout.Parameters.AddWithValue("@MPrice", item.GetMats_LS[i].GetMPrice);
                            myCMDout.Parameters.AddWithValue("@Tag", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@Profit", 0);
                            myCMDout.Parameters.AddWithValue("@Length", 0);
                            myCMDout.Parameters.AddWithValue("@Width", 0);
                            myCMDout.Parameters.AddWithValue("@Height", 0);
                            myCMDout.Parameters.AddWithValue("@Volume", 1);
                            if (Convert.ToBoolean(OPTIONS & Convert.ToInt64(Math.Pow(2, 2))))
                            {
                                myCMDout.Parameters.AddWithValue("@AIDpurchase", item.GetAIDdebt);
                                myCMDout.Parameters.AddWithValue("@AIDpurchRet", item.GetAIDcredit);
                            }
                            else
                            {
                                myCMDout.Parameters.AddWithValue("@AIDpurchase", item.GetAIDdebt);
                                myCMDout.Parameters.AddWithValue("@AIDpurchRet", item.GetAIDcredit);
                            }
                            myCMDout.Parameters.AddWithValue("@AIDsale", 0);
                            myCMDout.Parameters.AddWithValue("@AIDsaleRet", 0);
                            myCMDout.Parameters.AddWithValue("@AIDinv", 0);
                            myCMDout.Parameters.AddWithValue("@AIDcost", 0);
                            myCMDout.Parameters.AddWithValue("@AID1", 0);
                            myCMDout.Parameters.AddWithValue("@AID2", 0);
                            myCMDout.Parameters.AddWithValue("@PropID", (item.GetPropID));
                            myCMDout.Parameters.AddWithValue("@Lread", (0));
                            myCMDout.Parameters.AddWithValue("@Cread", (0));
                            myCMDout.Parameters.AddWithValue("@cOpt2", (item.GetMats_LS[i].GetcOpt2));
                            myCMDout.Parameters.AddWithValue("@Addpcent", (0));
                            myCMDout.Parameters.AddWithValue("@Addtot", (0));
                            myCMDout.Parameters.AddWithValue("@Dispcent", (0));
                            myCMDout.Parameters.AddWithValue("@Distot", (0));
                            myCMDout.Parameters.AddWithValue("@ColorID", (0));
                            myCMDout.Parameters.AddWithValue("@SizeID", (0));
                            myCMDout.Parameters.AddWithValue("@Price1", (0));
                            myCMDout.Parameters.AddWithValue("@Price2", (0));
                            myCMDout.Parameters.AddWithValue("@Price3", (0));
                            myCMDout.Parameters.AddWithValue("@Price4", (0));
                            myCMDout.Parameters.AddWithValue("@Sal", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@Disp", (DBNull.Value));
                            myCMDout.Parameters.AddWithValue("@Acc2", (0));
                            myCMDout.Parameters.AddWithValue("@Vol2", (0));
                            myCMDout.Parameters.AddWithValue("@Per2", (0));
                            myCMDout.Parameters.AddWithValue("@Acc3", (0));
                            myCMDout.Parameters.AddWithValue("@Vol3", (0));
                            myCMDout.Parameters.AddWithValue("@Per3", (0));
                            myCMDout.Parameters.AddWithValue("@MatG", (0));
                            myCMDout.Parameters.AddWithValue("@MKind", (0));
                            myCMDout.Parameters.AddWithValue("@SupID", (0));
                            myCMDout.Parameters.AddWithValue("@DesId", (0));
                            myCMDout.Parameters.AddWithValue("@DesPrice", (0));
                            myCMDout.Parameters.AddWithValue("@Tect", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@SalePrice", (0));
                            myCMDout.Parameters.AddWithValue("@PrnReport", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@IIgnore", (0));
                            myCMDout.Parameters.AddWithValue("@Expn1", (0));
                            myCMDout.Parameters.AddWithValue("@Expn2", (0));
                            myCMDout.Parameters.AddWithValue("@Expn3", (0));
                            myCMDout.Parameters.AddWithValue("@Expn4", (0));
                            myCMDout.Parameters.AddWithValue("@GUID_Mat", (DBNull.Value));
                            myCMDout.Parameters.AddWithValue("@clsAID", (0));
                            myCMDout.Parameters.AddWithValue("@ExpDate2", (0));
                            myCMDout.Parameters.AddWithValue("@OrderDate", (0));
                            myCMDout.Parameters.AddWithValue("@OrderOrd", (0));
                            myCMDout.Parameters.AddWithValue("@SubCode", (DBNull.Value));
                            myCMDout.Parameters.AddWithValue("@PlanID", (0));
                            myCMDout.Parameters.AddWithValue("@MatAcc", (0));
                            myCMDout.Parameters.AddWithValue("@FDateRent", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@TDateRent", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@MyNum", item.GetMyNum);
                            myCMDout.Parameters.AddWithValue("@SubCodeID", (0));
                            myCMDout.Parameters.AddWithValue("@Insurance_Pr", (0));
                            myCMDout.Parameters.AddWithValue("@Bonus", (0));
                            myCMDout.Parameters.AddWithValue("@DisLn2", (2));
                            myCMDout.Parameters.AddWithValue("@DisLn3", (0));

                            myCMDout.Parameters.AddWithValue("@SuppCode", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@TaxRateLn", (0));
                            myCMDout.Parameters.AddWithValue("@Dis2", (0));
                            myCMDout.Parameters.AddWithValue("@ClassTax", (0));
                            myCMDout.Parameters.AddWithValue("@AIDTax", (0));
                            myCMDout.Parameters.AddWithValue("@TermTax", 0);
                            myCMDout.Parameters.AddWithValue("@DisBuy", (0));
                            myCMDout.Parameters.AddWithValue("@QrCode", (DBNull.Value));
                            myCMDout.Parameters.AddWithValue("@RsdSend", (0));
                            myCMDout.Parameters.AddWithValue("@SerialNum", DBNull.Value);
                            myCMDout.Parameters.AddWithValue("@XCenter", SqlDbType.VarChar).Value =
                                item.GetMats_LS[i].GetXCenter == null || item.GetMats_LS[i].GetXCenter == string.Empty ? (object)DBNull.Value : item.GetMats_LS[i].GetXCenter;
                            myCMDout.Parameters.AddWithValue("@iLocation", (0));
                            myCMDout.Parameters.AddWithValue("@iLocationID", (0));
                            myCMDout.Parameters.AddWithValue("@LnGuid", (SqlDbType.VarChar)).Value =
                                item.GetMats_LS[i].LnGuid == null || item.GetMats_LS[i].LnGuid == string.Empty ? (Guid.NewGuid().ToString()) : item.GetMats_LS[i].LnGuid;
                            myCMDout.Parameters.AddWithValue("@IsPending", item.GetIsPending);
                            // The second branch, matching the other IType 32 row.
                            myCMDout.Parameters.AddWithValue("@BranchID", item.GetBranchID2);
                            myCMDout.ExecuteNonQuery();
                            myCMDout.Parameters.Clear();

                            // The last balance call for the line uses GetWidOut with sign 1 and
                            // the same delivered quantity passed for GetWidWay just before.
                            SetItemBalanceData(conObj, mySqlTrans, item.GetMats_LS[i].GetWidOut, quantPrSetBalance, DISCUNT, item.GetCValue,
                                matID, 1, item.GetMats_LS[i].GetExpDate, 0, item.GetMats_LS[i].LnGuid, item.GetIID, Edit);
                        }
                    }
                }
                // Reached only when every line has gone through without an exception, including
                // the case where there are no lines or every MID is 0 or below.
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is kept. The caller decides, from the false result,
                // whether to roll back the rows already inserted in the transaction.
                msg = ex.Message;
                return false;
            }
        }

        #endregion



    }
}

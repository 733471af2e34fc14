/*
 * Writes each stock line of an invoice into the material moves table and keeps the stock balance
 * tables in step with it. AddItemsToMovesSQL first turns the invoice type code into a direction
 * sign and flags. Then, for each detail line with a positive MID, it normalises expiry dates, unit
 * and price, and adds quantity times sign to tblMats and tblMatBalance. When the line's
 * expiry-tracking bit is set, it also spreads the quantity over expiry batch rows in
 * tblMatExpBalance, and it hands each line to SaveInvRow. The line insert goes through a command
 * bound to the shared connection and transaction in clsModule, while balance changes go through
 * clsDbase helpers as SQL text. Any exception is caught, shown in an alert and reported as false
 * with Err_Msg.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Net.Http;
using lanreTor.Services;
using lanreTor.Views;
using Xamarin.Forms;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase {

        /// <summary>
        /// Saves every detail line of item as a material move and adjusts stock balances, returning
        /// true only when all lines get through. Ed and a positive GetRetInv_ID make each line's
        /// own Price01..Price03 replace the prices read from tblMatPrices. Err_Msg is cleared on
        /// entry; on failure it holds the exception text and the zero-based index of the line being
        /// processed.
        /// </summary>
        private bool AddItemsToMovesSQL(VisInvoiceInfo item, bool Ed, int Debt, ref string Err_Msg)
        {
            int mnCnt = 0;
            string the_SQL = null;
            int myOpt2;
            string myExpD, myExpD2;
            double MyPr;
            double MyCPrice;
            int myWID;
            double my_pv;
            int mv = 0;
            bool mhist = false, mehist = false;
            int nMID = 0, nLic = 0, nInv = 0;
            int mLic = 0;
            double dQ = 0, dTot = 0, dDis = 0;
            int mnOrder = 0, nTp = 0;
            double MyPr2 = 0, dPrice01 = 0, dPrice02 = 0, dPrice03 = 0;
            int BFlag = 0;

            double dCur = 0;
            string nd, Folder, WName, Fname;
            int MBr, MStat, mErr, nmbsjsys;
            string mType_Name, mPayM = "", spw_str;
            int IsDMoveOk = 0;
            int nIRow = 0, nIIgnore;
            int mnInsert = 0;
            bool mBue = false;
            int itmBalNum = 0, valNum = 0;
            bool mHasDMove = false;
            bool BVald = false;
            int valExp = 0;
            int mSCnt = 0, m_First = 0, m_Sec = 0, m_Third = 0, m_Fourth = 0;
            int m_Squr = 1, j = 0;
            float m_Perc = 0;

            bool mSubDesc = false;
            int nType = 0;
            bool blnIsCardNeg = false;
            bool rec29 = false;
            bool blnIsCard = false;
            int cntInRows = 0;
            int mMatsCount = 0;
            int ItemsWID;
            double dMatBalance = 0;
            string SID;
            double dAllRowsLCost = 0,Cost_Rate=0;
            VisSearchResult nSRes;
            double _NetVal = 0, _SD1 = 0, _SD2 = 0;
            double PRet;

            double MyWeightPrice = 0;
            double mQRem = 0;
            double myBalQ = 0;
            string MyExpDate = "";
            int RetInv_ID = 0, RetInv_MID = 0, MyID = 0, RetInv_Note = 0;
            double new_Quant = 0, new_MPrice = 0;

            bool bLock = false; 

            DataTable tp = null;
            // Creating a command up front gives the finally block something to dispose even when
            // item has no detail lines and the loop never assigns a new one.
            SqlCommand cmd = clsModule.DB_SQLConn.CreateCommand();

            Err_Msg = "";



            #region Make Items Code to work on it

            try
            {
                int nMatCnt = item.GetMatCnt;
                nLic = item.GetCID;
                nInv = clsDbase.ToInt32(item.GetINum);
                Fname = item.GetIDoc;
                nd = item.GetNote;
                my_pv = item.GetCValue;
                dCur = item.GetInvCv_Main;

                // A zero or negative invoice currency value is forced to 1, so the ratio my_pv /
                // dCur taken per line never divides by zero.
                if (dCur <= 0) dCur = 1;

                Folder = item.GetBook;
                nIRow = item.GetInvMyNum;
                mType_Name = item.GetDName;
                string mSName = item.GetSName;
                string DueDateInv = item.GetDueDate;
                spw_str = item.GetInvAName;
                mPayM = item.GetHowBill.ToString();
                dTot = item.GetTotal;
                int mTaxID = item.GetTaxID;
                string Or_Office = item.GetOfficeOrder;
                string Or_Cost = item.GetCostOrder.ToString();
                string Or_Num = item.GetNumOrder;
                string Or_Loc = item.GetLocOrder;
                string Or_Date;
                Or_Date = item.GetInvDateOrder;
                nd = item.GetIDate.ToShortDateString();

                int nProjID = item.GetProjId;
                string nGUID = item.GetGUID.ToString();
                // nInv is reassigned from GetIID, replacing the value parsed from GetINum above.
                // This id is written back onto each line and passed to MatINMoves.
                nInv = item.GetIID;
                nType = item.GetIType;

                #region Old Code
                // Maps the type code to mnOrder (the credit or debit account), mv (+1 for stock
                // coming in, -1 for stock going out), the two history flags and BFlag (1 or 10).
                // For example, code 21 gives mnOrder = GetDebt, mv = -1, mehist = true and BFlag =
                // 10. A code not listed keeps mv at 0, so the balance updates below would add
                // zero.
                if ((nType == 38))// Cash Sale
                {
                    mnOrder = item.GetCredit;
                    mv = 1;
                    mhist = false;
                    mehist = false;
                    BFlag = 1;

                }
                else
                {
                    if ((nType == 20)// Invoice Buy
                        || (nType == 42)) // Del Note Buy
                    {
                        mnOrder = item.GetCredit;
                        mv = 1;
                        mhist = true;
                        mehist = true;
                        BFlag = 1;

                    }
                    else
                    {
                        if ((nType == 21))// Invoice Sale
                        {
                            mnOrder = item.GetDebt;
                            mv = -1;
                            mhist = false;
                            mehist = true;
                            BFlag = 10;
                        }
                        else
                        {
                            if ((nType == 22)     //Invoice Sale
                                || (nType == 39)   //Sales Return
                                || (nType == 43))   //Sale Del Note
                            {
                                mnOrder = item.GetDebt;
                                mv = -1;
                                mhist = false;
                                mehist = false;
                                BFlag = 10;

                            }
                            else
                            {
                                if ((nType == 23) // Invoice Return Purch
                                    )
                                {
                                    mnOrder = item.GetCredit;
                                    mv = 1;
                                    mhist = false;
                                    mehist = false;
                                    BFlag = 1;

                                }
                                else
                                {
                                    if ((nType == 33)) // Sale Return
                                    {
                                        mnOrder = item.GetDebt;
                                        mv = -1;
                                        mhist = false;
                                        mehist = false;
                                        BFlag = 10;

                                    }
                                    else
                                    {
                                        if ((nType == 32))// Buy Return
                                        {
                                            mnOrder = item.GetCredit;
                                            mv = 1;
                                            mhist = false;
                                            mehist = false;
                                            BFlag = 1;

                                        }
                                        else
                                        {
                                            if ((nType == 34))// Stock entry
                                            {
                                                mnOrder = item.GetCredit;
                                                mv = 1;
                                                mhist = false;
                                                mehist = false;
                                                BFlag = 1;

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion



                // GetItemsInfo gets the same five outputs by ref after the chain, so any value it
                // assigns replaces the one set above; the chain's result survives only where the
                // call leaves a value alone.
                GetItemsInfo(nType, item.GetDebt, item.GetCredit, ref mnOrder, ref mv, ref mhist, ref mehist, ref BFlag);


                string mID;
                cntInRows = item.GetCntRows;

                #endregion

                VisMatMoves mymat = new VisMatMoves();

                // Walks item.Details by index so that mnCnt can name the failing line in Err_Msg.
                // Lines whose MID is 0 or negative are skipped silently.
                for (mnCnt = 0; mnCnt < item.Details.Count; mnCnt++)
                {
                    mymat = item.Details[mnCnt];
                    if ((item.Details[mnCnt].GetMID > 0) && (mymat.GetMID > 0))
                    {
                        #region SQL Query Text
                        // The INSERT uses parameters for every column. No values are bound here;
                        // cmd is handed to SaveInvRow together with the line and the three prices
                        // chosen below.
                        the_SQL = @"INSERT INTO tblMatMoves (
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
                                      [DelegateId]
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
                                      @DelegateId)";
                        // Builds a fresh command for each line on the shared connection and
                        // transaction clsModule.mySqlTrans, so that each line insert joins that
                        // transaction.
                        cmd = new SqlCommand(the_SQL, clsModule.DB_SQLConn, clsModule.mySqlTrans);
                        cmd.CommandType = System.Data.CommandType.Text;
                        #endregion
                        nMID = mymat.GetMID;
                        string myWeight = mymat.GetOpt1.ToString();
                        myOpt2 = mymat.GetOpt2;

                        // An ExpDate that IsDate rejects is replaced on the line object itself
                        // with today's short date, so later reads of GetExpDate, including the
                        // batch query order below, see that value.
                        if (clsDbase.IsDate(mymat.GetExpDate))
                            mymat.GetExpDate = mymat.GetExpDate;
                        else
                            mymat.GetExpDate = DateTime.Now.ToShortDateString();

                        myExpD = mymat.GetExpDate;
                        // ExpDate2 is stored on the line as a number and turned into date text by
                        // MyNumToDate before the same validity test is applied to it.
                        myExpD2 = clsDbase.MyNumToDate(mymat.GetExpDate2);

                        MyCPrice = mymat.GetCPrice;

                        // A valid date is rendered as MM/dd/yyyy, the form used in the
                        // tblMatExpBalance filters. Otherwise every branch below yields 31
                        // December of the current year, whatever bit 4 (value 16) of Opt2 and
                        // nType are.
                        if (clsDbase.IsDate(myExpD))
                            myExpD = Convert.ToDateTime(myExpD).ToString("MM/dd/yyyy");
                        else
                        {
                            if (Convert.ToBoolean((myOpt2 & Convert.ToInt64(Math.Pow(2, 4)))))
                            {
                                switch (nType)
                                {
                                    case 20:
                                        myExpD = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                        break;
                                    case 21:
                                        myExpD = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                        break;
                                    case 23:
                                        myExpD = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                        break;

                                    default:
                                        myExpD = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                        break;
                                }
                            }
                            else
                            {
                                myExpD = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                            }
                        }
                        // Gives the second expiry date the same year-end fallback. A valid value
                        // is re-rendered with the default DateTime.ToString and then parsed again
                        // and formatted as MM/dd/yyyy where it is written into tblMatExpBalance.
                        if (clsDbase.IsDate(myExpD2))
                        {
                            myExpD2 = Convert.ToDateTime(myExpD2).ToString();
                        }
                        else
                        {
                            if (Convert.ToBoolean((myOpt2 & Convert.ToInt64(Math.Pow(2, 4)))))
                            {
                                switch (nType)
                                {
                                    case 20:
                                        myExpD2 = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                        break;
                                    case 21:
                                        myExpD2 = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                        break;
                                    case 23:
                                        myExpD2 = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                        break;

                                    default:
                                        myExpD2 = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                                        break;
                                }
                            }
                            else
                            {
                                myExpD2 = Convert.ToString(new DateTime(DateTime.Now.Year, 12, 31));
                            }
                        }


                        nMID = mymat.GetMID;
                        dQ = mymat.GetQuant;
                        MyPr = mymat.GetPrice;


                        dTot = mymat.GetTot;

                        // A positive Rate is copied over Dis on the line. For example, Rate 5 with
                        // Dis 2 leaves dDis at 5.
                        if (mymat.GetRate > 0)
                            mymat.GetDis = mymat.GetRate;

                        dDis = mymat.GetDis;

                        string Loc = mymat.GetLoc;

                        mID = mymat.GetNote;

                        myWID = mymat.GetWID;
                        string m_uid = mymat.GetUID.ToString();

                        int MyUnit = mymat.GetUnit;
                        // Unit is kept to 1 or 2; any other value, including 0, becomes 1.
                        MyUnit = MyUnit >= 1 && MyUnit <= 2 ? MyUnit : 1;

                        double m_MyCu = mymat.GetCu;
                        // A conversion factor of zero or less is treated as 1, so the division
                        // below cannot fail or flip the sign of the price.
                        m_MyCu = m_MyCu <= 0 ? 1 : m_MyCu;

                        // Converts the price to a per-unit figure; for example, a price of 12 with
                        // CU 4 gives 3. This MyPr feeds LastPrice, the batch Price fallback and
                        // MatINMoves.
                        MyPr /= m_MyCu;

                        int m_Opt22 = mymat.GetcOpt2;

                        double m_APc = mymat.GetAddPcent;
                        double m_DPc = mymat.GetDisPcent;
                        int getcOpt2 = mymat.GetcOpt2;

                        double m_Axt = mymat.GetAddtot;
                        double m_Dst = mymat.GetDistot;
                        int myColorID = mymat.GetColorID;
                        int mySizeID = mymat.GetSizeID;
                        int ProjID1 = mymat.GetProjID1;
                        int MatKind = mymat.GetMatKind;
                        int fprnt = clsDbase.ToInt32(mymat.GetFPrnt);
                        int AID1 = mymat.GetAID1;
                        nIIgnore = mymat.GetIIgnore;
                        string Sub_Code = mymat.GetSubCode;
                        int Plan = mymat.GetPlan;

                        // The per-unit price is copied to Price2, and when it is positive it is
                        // multiplied by my_pv into Price1. For example, MyPr 3 and my_pv 2 give
                        // Price1 6. dPrice01 is reset to 0 just before the test, so any positive
                        // price passes it.
                        MyPr2 = MyPr;
                        mymat.GetPrice2 = MyPr2;
                        dPrice01 = 0;
                        if ((dPrice01 <= 0) && (MyPr2 > 0))
                            dPrice01 = MyPr2 * my_pv;

                        mymat.GetPrice1 = dPrice01;

                        double myfact = my_pv / dCur;
                        mymat.GetIID = nInv;
                        mymat.GetItype = nType;
                        // nd now holds the invoice date with its time as text. Convert.ToDateTime
                        // parses it for the balance dates and for MatINMoves, and the line's Vdate
                        // is used only when nd is empty.
                        nd = item.GetIDate.ToString();

                        mErr = 0;

                        // When IIgnore is nonzero, the price lookup and every balance write in
                        // this block are skipped. dPrice01 then keeps the value computed above,
                        // while dPrice02 and dPrice03 keep what the previous line left them (0 for
                        // the first line).
                        if (nIIgnore == 0)
                        {
                            // The first matching row in tblMatPrices supplies the three prices,
                            // except that Price1 comes from the line's cost price when bit 19 of
                            // PropOpt4 is set. With no row, all three are 0.
                            tp = clsDbase.GetAnyDataTable(@"Select Price1, Price2, Price3 From tblMatPrices Where (MID= " + nMID + @")");
                            if (tp.Rows.Count >= 1)
                            {
                                if ((mymat.GetPropOpt4 & Convert.ToInt64(Math.Pow(2, 19))) == Convert.ToInt64(Math.Pow(2, 19)))
                                {
                                    dPrice01 = mymat.GetCPrice;
                                }
                                else
                                {
                                    dPrice01 = clsDbase.ToDouble(tp.Rows[0]["Price1"]);
                                }
                                dPrice02 = clsDbase.ToDouble(tp.Rows[0]["Price2"]);
                                dPrice03 = clsDbase.ToDouble(tp.Rows[0]["Price3"]);
                            }
                            else
                            {
                                dPrice01 = 0;
                                dPrice02 = 0;
                                dPrice03 = 0;
                            }


                            // These overrides come after the lookup so that, in edit mode or for
                            // an invoice tied to a return, the line's own stored prices win. The
                            // bit 26 test further down comes last and can still replace dPrice01.
                            if (Ed)
                            {
                                dPrice01 = mymat.GetPrice01;
                                dPrice02 = mymat.GetPrice02;
                                dPrice03 = mymat.GetPrice03;
                            }
                            if (item.GetRetInv_ID > 0)
                            {
                                dPrice01 = mymat.GetPrice01;
                                dPrice02 = mymat.GetPrice02;
                                dPrice03 = mymat.GetPrice03;

                            }

                            if (tp != null) tp.Clear();

                            // With bit 26 of PropOpt3 set, dPrice01 becomes either the cost price
                            // (when bit 19 of PropOpt4 is set) or the Price1 computed earlier as
                            // MyPr * my_pv.
                            if ((mymat.GetPropOpt3 & Convert.ToInt64(Math.Pow(2, 26))) == Convert.ToInt64(Math.Pow(2, 26)))
                            {
                                if ((mymat.GetPropOpt4 & Convert.ToInt64(Math.Pow(2, 19))) == Convert.ToInt64(Math.Pow(2, 19)))
                                {
                                    dPrice01 = mymat.GetCPrice;

                                }
                                else
                                {
                                    dPrice01 = mymat.GetPrice1;
                                }

                            }

                            if (nd == "") nd = mymat.GetVdate;

                            // A line with MatKind 11 changes neither tblMats nor tblMatBalance,
                            // and the same kind is kept out of expiry tracking further down.
                            if (mymat.GetMatKind != 11)
                            {
                                // The item's overall Balance moves by dQ * mv unless bit 21 of
                                // Opt2 is set; for example, an outgoing line of 5 units subtracts
                                // 5. The invariant culture keeps the decimal separator a dot
                                // inside the SQL text.
                                if (clsDbase.ToInt32(myOpt2 & Convert.ToInt64(Math.Pow(2, 21))) == 0)
                                {
                                    clsDbase.SaveAnyDataTable(@"UPDATE tblMats SET [Balance]=[Balance]+" + (dQ * mv).ToString(CultureInfo.InvariantCulture) + " Where (MID= " + nMID + ")");

                                }

                                the_SQL = "";
                                // A single batch either inserts a warehouse balance row for this
                                // MID and WID, starting Balance and LastQuant at dQ * mv with
                                // FBalance 0 and Ord 1, or adds dQ * mv to the existing Balance
                                // and overwrites LastQuant, LastDate and LastPrice (MyPr * my_pv).
                                // mLic stays 0 in this method, so new rows get Lic 0.
                                the_SQL = @"IF Not Exists (Select MID,WID From tblMatBalance Where (MID= " + nMID + ") AND (WID= " + myWID + "))";
                                the_SQL += "INSERT INTO tblMatBalance (MID,WID,Balance,FBalance,ExpDate,Ord,LastQuant,LastDate,LastPrice,Lic)" +
                                    @"VALUES(" + nMID + "," + myWID + "," + (dQ * mv).ToString(CultureInfo.InvariantCulture) + "," + 0 + ",'" +
                                    Convert.ToDateTime(nd).ToString("MM/dd/yyyy") + "'," + 1 + "," + (dQ * mv).ToString(CultureInfo.InvariantCulture) + ",'" +
                                    Convert.ToDateTime(nd).ToString("MM/dd/yyyy") + "'," + (MyPr * my_pv).ToString(CultureInfo.InvariantCulture) + "," + mLic + ")";
                                the_SQL += "ELSE ";
                                the_SQL += @"UPDATE tblMatBalance SET [Balance]=[Balance]+" + (dQ * mv).ToString(CultureInfo.InvariantCulture) + ",[LastQuant]=" + (dQ * mv).ToString(CultureInfo.InvariantCulture) + ",[LastDate]='" +
                                    Convert.ToDateTime(nd).ToString("MM/dd/yyyy") + "',[LastPrice]=" + (MyPr * my_pv).ToString(CultureInfo.InvariantCulture) + " " +
                                    @"Where (MID =" + nMID + ")AND(WID =" + myWID + ")";
                                clsDbase.SaveAnyDataTable(the_SQL);
                            } // Mat kind code

                            if (mErr != 0) throw new System.Exception();



                        }

                        // Batch tracking runs only when bit 4 of Opt2 is set and MatKind is not
                        // 11. Any other line goes straight to the plain save at the end of the
                        // loop body.
                        if ((myOpt2 & Convert.ToInt64(Math.Pow(2, 4))) == Convert.ToInt64(Math.Pow(2, 4))
                            && (MatKind != 11))
                        {
                            // Update Expired Table
                            switch (nType)
                            {
                                // Incoming codes add dQ to BIn of the batch row keyed by MID, WID
                                // and expiry date. Price is the line's cost price when positive,
                                // otherwise MyPr.
                                case 20:
                                case 23:
                                case 32:
                                case 34:// Store Entry Mat
                                case 42:// Bill Purchase
                                    if (clsDbase.IsDate(myExpD))
                                    {
                                        the_SQL = @" Where (MID = " + nMID + ") And (WID = " + myWID + ") And (ExpDate = '" + Convert.ToDateTime(myExpD).ToString("MM/dd/yyyy") + "');";
                                        if (nIIgnore == 0)
                                        {
                                            tp = clsDbase.GetAnyDataTable("Select * From tblMatExpBalance " + the_SQL);
                                            // When no row exists for that date, a Tp 1 row is
                                            // inserted. When the first row found has Tp 0, a Tp 1
                                            // row for the same date is looked up and then inserted
                                            // or increased. Any other Tp updates every row of that
                                            // date, because its filter has no Tp condition.
                                            if (tp.Rows.Count <= 0)
                                            {
                                                the_SQL = "INSERT INTO " +
                                                "tblMatExpBalance(Tp,Lic,MID,WID,ExpDate,FExpDate,BIn,Price,SalePrice,ExpDate2)" +
                                               @"values(" + 1 + "," + mLic + "," + nMID + "," + myWID +
                                               ",'" + Convert.ToDateTime(myExpD).ToString("MM/dd/yyyy") + "','" + Convert.ToDateTime(myExpD).ToString("MM/dd/yyyy") + "'," +
                                               dQ + "," + (MyCPrice <= 0 ? MyPr : MyCPrice) + "," + mymat.GetSalePrice +
                                               ",'" + Convert.ToDateTime(myExpD2).ToString("MM/dd/yyyy") + "')";
                                                clsDbase.SaveAnyDataTable(the_SQL);
                                                if (tp != null) tp.Clear();
                                            }
                                            else
                                            {
                                                if (clsDbase.ToInt32(tp.Rows[0]["Tp"]) == 0)
                                                {

                                                    the_SQL = @" Where (MID = " + nMID + ") And (WID = " + myWID + ") And (ExpDate = '" + Convert.ToDateTime(myExpD).ToString("MM/dd/yyyy") + "') And (Tp = " + 1 + ");";
                                                    tp = clsDbase.GetAnyDataTable("Select * From tblMatExpBalance " + the_SQL);
                                                    if (tp.Rows.Count <= 0)
                                                    {
                                                        the_SQL = "INSERT INTO " +
                                                                    "tblMatExpBalance(Tp,Lic,MID,WID,ExpDate,FExpDate,BIn,Price,SalePrice,ExpDate2)" +
                                                                    @"values(" + 1 + "," + mLic + "," + nMID + "," + myWID +
                                                                    ",'" + Convert.ToDateTime(myExpD).ToString("MM/dd/yyyy") +
                                                                    "','" + Convert.ToDateTime(myExpD).ToString("MM/dd/yyyy") + "'," +
                                                                    dQ + "," + (MyCPrice <= 0 ? MyPr : MyCPrice) + "," + mymat.GetSalePrice +
                                                                    ",'" + Convert.ToDateTime(myExpD2).ToString("MM/dd/yyyy") + "')";
                                                        clsDbase.SaveAnyDataTable(the_SQL);
                                                        if (tp != null) tp.Clear();
                                                    }
                                                    else
                                                    {
                                                        clsDbase.SaveAnyDataTable("UPDATE tblMatExpBalance SET [BIn]=[BIn]+" + dQ + ",[Price]=" +
                                                            (MyCPrice <= 0 ? MyPr : MyCPrice) + ",[SalePrice]=" + mymat.GetSalePrice + the_SQL);
                                                    }
                                                }
                                                else
                                                {

                                                    clsDbase.SaveAnyDataTable(
                                                    "UPDATE tblMatExpBalance SET [BIn]=[BIn]+" + dQ + ",[Price]=" +
                                                    (MyCPrice <= 0 ? MyPr : MyCPrice) + ",[SalePrice]=" + mymat.GetSalePrice + the_SQL);
                                                }
                                            }
                                        }
                                    }


                                    // An incoming line is saved exactly once here, even when its
                                    // expiry date failed IsDate or IIgnore skipped the batch
                                    // writes.
                                    mnInsert++;

                                    if (!SaveInvRow(cmd, item, mymat, Ed,
                                        dPrice01, dPrice02, dPrice03, ref Err_Msg)) throw new System.Exception(Err_Msg);

                                    break;
                                // Outgoing codes draw dQ out of the batches. MyBalQs is the
                                // quantity still to allocate; myBalQ stays 0 in this method, so
                                // MyBalQs starts at dQ.
                                case 21:
                                case 22:
                                case 33:
                                case 35:
                                case 43: // move is out and a serie
                                    double MyBalQs = dQ + myBalQ;
                                    double X = 0;
                                    double myBal;

                                    // For a dated line the batches are read newest expiry first;
                                    // otherwise they are read oldest first, so an undated outgoing
                                    // line uses up the earliest-expiring stock first.
                                    if (clsDbase.IsDate(mymat.GetExpDate))
                                        the_SQL = @"SELECT * From tblMatExpBalance Where ((MID = " + nMID + ") And (WID = " + myWID + ")) ORDER BY tblMatExpBalance.ExpDate Desc;";
                                    else
                                        the_SQL = @"SELECT * From tblMatExpBalance Where ((MID = " + nMID + ") And (WID = " + myWID + ")) ORDER BY tblMatExpBalance.ExpDate;";

                                    tp = clsDbase.GetAnyDataTable(the_SQL);

                                    // X becomes what is left (|BIn - BOut|) in the batch whose
                                    // date matches the line's MM/dd/yyyy expiry. It stays 0 when
                                    // no row matches or the line has no date.
                                    if (clsDbase.IsDate(mymat.GetExpDate) && tp.Rows.Count >= 1)
                                    {
                                        foreach (DataRow dr in tp.Rows)
                                        {
                                            if (myExpD == Convert.ToDateTime(dr["ExpDate"]).ToString("MM/dd/yyyy"))
                                            {
                                                X = Math.Abs(clsDbase.ToDouble(dr["BIn"]) - clsDbase.ToDouble(dr["BOut"]));
                                                break;
                                            }
                                        }
                                    }

                                    // With no batch rows for this item and warehouse, the line is
                                    // saved without touching tblMatExpBalance, and break leaves
                                    // the switch.
                                    if (tp.Rows.Count < 1)
                                    {
                                        mnInsert++;

                                        if (!SaveInvRow(cmd, item, mymat, Ed,
                                            dPrice01, dPrice02, dPrice03, ref Err_Msg)) throw new System.Exception(Err_Msg);
                                        break;
                                    }

                                    // When the whole quantity fits in the line's own batch, that
                                    // date's BOut is increased. For example, dQ 3 with X 5 adds 3.
                                    // The test also passes when dQ is 0 or less and X is 0.
                                    if (MyBalQs <= X)
                                    {
                                        if (nIIgnore == 0)
                                        {
                                            // BOut is assigned outright when it is NULL, because
                                            // adding a number to NULL in SQL leaves NULL.
                                            if (tp.Rows[0]["BOut"] is DBNull)
                                            {
                                                the_SQL = @"UPDATE tblMatExpBalance SET [BOut]=" + MyBalQs + @" Where (MID = " + nMID + ") And (WID = " + myWID + ")And (ExpDate = '" + myExpD + @"')";
                                                clsDbase.SaveAnyDataTable(the_SQL);

                                            }
                                            else
                                            {
                                                the_SQL = @"UPDATE tblMatExpBalance SET [BOut]=[BOut]+" + MyBalQs + @" Where (MID = " + nMID + ") And (WID = " + myWID + ")And (ExpDate = '" + myExpD + @"')";
                                                clsDbase.SaveAnyDataTable(the_SQL);
                                            }
                                        }


                                        mnInsert++;

                                        if (!SaveInvRow(cmd, item, mymat, Ed,
                                            dPrice01, dPrice02, dPrice03, ref Err_Msg)) throw new System.Exception(Err_Msg);
                                    }
                                    else
                                    {

                                        // Otherwise the batches are consumed in query order. For
                                        // example, with 10 needed and batches holding 4 then 8,
                                        // the first gets BOut += 4, leaving 6; the second gets
                                        // BOut += 6, the line is saved and the loop stops.
                                        foreach (DataRow dr in tp.Rows)
                                        {
                                            double CurQ = Math.Abs(clsDbase.ToDouble(dr["BIn"]) - clsDbase.ToDouble(dr["BOut"]));

                                            // myExpD takes each visited row's date in short-date
                                            // form. It is used as the UPDATE filter here and,
                                            // after the loop, to place any leftover on the last
                                            // batch visited.
                                            myExpD = Convert.ToDateTime(dr["ExpDate"]).ToShortDateString();

                                            if (CurQ > 0)
                                            {
                                                // This batch is smaller than what remains, so it is
                                                // drained completely and the remainder carries on to
                                                // the next row.
                                                if ((MyBalQs - CurQ) > 0)
                                                {
                                                    if (nIIgnore == 0)
                                                    {
                                                        if (dr["BOut"] is DBNull)
                                                        {
                                                            the_SQL = "UPDATE tblMatExpBalance SET [BOut]=" + CurQ + " Where ((MID = " + nMID + ") And (WID = " + myWID + ")And (ExpDate = '" + myExpD + "'))";
                                                            clsDbase.SaveAnyDataTable(the_SQL);

                                                        }
                                                        else
                                                        {
                                                            the_SQL = "UPDATE tblMatExpBalance SET [BOut]=[BOut] +" + CurQ + " Where ((MID = " + nMID + ") And (WID = " + myWID + ")And (ExpDate = '" + myExpD + "'))";
                                                            clsDbase.SaveAnyDataTable(the_SQL);
                                                        }
                                                    }
                                                    MyBalQs -= CurQ;
                                                }
                                                else
                                                {
                                                    // This batch covers the rest, so only MyBalQs is
                                                    // added to its BOut.
                                                    if (nIIgnore == 0)
                                                    {
                                                        if (dr["BOut"] is DBNull)
                                                        {
                                                            the_SQL = "UPDATE tblMatExpBalance SET [BOut]=" + MyBalQs + " Where ((MID = " + nMID + ") And (WID = " + myWID + ")And (ExpDate = '" + myExpD + "'))";
                                                            clsDbase.SaveAnyDataTable(the_SQL);

                                                        }
                                                        else
                                                        {
                                                            the_SQL = "UPDATE tblMatExpBalance SET [BOut]=[BOut] +" + MyBalQs + " Where ((MID = " + nMID + ") And (WID = " + myWID + ")And (ExpDate = '" + myExpD + "'))";
                                                            clsDbase.SaveAnyDataTable(the_SQL);
                                                        }
                                                    }
                                                }

                                                // mnInsert counts each batch touched, while the line
                                                // row itself is inserted only by the save just
                                                // below.
                                                mnInsert++;

                                                // The line is saved once, with the batch that covers the rest of it.
                                                if (MyBalQs <= CurQ && !SaveInvRow(cmd, item, mymat, Ed,
                                                    dPrice01, dPrice02, dPrice03, ref Err_Msg)) throw new System.Exception(Err_Msg);

                                                // Zeroing MyBalQs tells the leftover block below
                                                // that nothing remains, which keeps the line from
                                                // being saved twice.
                                                if (MyBalQs <= CurQ)
                                                {
                                                    MyBalQs = 0;
                                                    break;
                                                }

                                            }

                                        }

                                        // Quantity left after every batch goes to the last date
                                        // visited. For example, with 10 needed and only 4 in
                                        // stock, 6 is added to that row's BOut, or, if no row
                                        // matches the date text, a Tp 2 row with BIn 6 is
                                        // inserted. The line is then saved.
                                        if (MyBalQs > 0)
                                        {
                                            X = MyBalQs;
                                            if (tp != null) tp.Clear();
                                            the_SQL = @" Where (MID = " + nMID + ") And (WID = " + myWID + ") And (ExpDate = '" + myExpD + @"');";
                                            tp = clsDbase.GetAnyDataTable("Select * From tblMatExpBalance " + the_SQL);
                                            if (tp.Rows.Count <= 0)
                                            {
                                                the_SQL = "INSERT INTO " +
                                                        "tblMatExpBalance(Tp,MID,WID,ExpDate,FExpDate,BIn,Price,SalePrice,ExpDate2)" +
                                                        @"values(" + 2 + "," + nMID + "," + myWID +
                                                        ",'" + myExpD + "','" + myExpD + "'," + X + "," + (MyCPrice <= 0 ? MyPr : MyCPrice) + "," +
                                                        mymat.GetSalePrice + ",'" + Convert.ToDateTime(myExpD2).ToString("MM/dd/yyyy") + "')";
                                                clsDbase.SaveAnyDataTable(the_SQL);
                                                if (tp != null) tp.Clear();
                                            }
                                            else
                                            {
                                                clsDbase.SaveAnyDataTable("UPDATE tblMatExpBalance SET [BOut]=[BOut]+" + X + " " + the_SQL);
                                            }

                                            mnInsert++;

                                            if (!SaveInvRow(cmd, item, mymat, Ed,
                                                dPrice01, dPrice02, dPrice03, ref Err_Msg)) throw new System.Exception(Err_Msg);

                                        }
                                    }


                                    break;

                                // Other type codes write no batch changes and save no line while
                                // expiry tracking applies to the line.
                                default:
                                    break;
                            }
                        }
                        else
                        {

                            // Lines without expiry tracking are saved directly. mSubDesc stays
                            // false in this method, so the MatINMoves branch, which saves only
                            // when that call returns 0 or less, is not reached from here.
                            mnInsert++;

                            if (!mSubDesc)
                            {
                                if (!SaveInvRow(cmd, item, mymat, Ed, dPrice01,
                                    dPrice02, dPrice03, ref Err_Msg)) throw new System.Exception(Err_Msg);
                            }
                            else
                            {
                                if (MatINMoves(nMID, nInv, nType, Convert.ToDateTime(nd), MyPr, dQ) <= 0)
                                {
                                    if (!SaveInvRow(cmd, item, mymat, Ed, dPrice01,
                                        dPrice02, dPrice03, ref Err_Msg)) throw new System.Exception(Err_Msg);
                                }

                            }

                        }
                    }
                }


                // Reached only after every detail line has been processed without an exception.
                return true;
            }
            catch (Exception ex)
            {
                // The zero-based loop index is appended to the message; for example, a failure on
                // the third line ends with " :Line2".
                Err_Msg = ex.Message + " :Line" + mnCnt.ToString();
                // Fixed text in the exception message is replaced with generic labels before it is
                // shown, while Err_Msg keeps the unaltered message for the caller.
                string safeMsg = ex.Message.Replace("203.0.113.10,1803", "Server 3").Replace("<DB_USER>", "User").Replace("<DB_PASSWORD>", "Pass");
                // The alert is shown on the current main page, and the method returns false
                // without waiting for it to close.
                App.Current.MainPage.DisplayAlert("Error saving", safeMsg, "Ok");
                return false;
            }
            finally
            {
                // Disposes whichever command cmd holds when the method exits, whether it succeeded
                // or failed.
                cmd.Dispose();
            }
        }

    }
}

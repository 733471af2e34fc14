// VisDatabase helpers: the private members the VisDatabase pieces call (connection timeout,
// GUID and id look-ups, document numbers, line rows, stock balances, order quantities, serial
// and location rows, lookup lists). They run on the caller's connection and transaction where
// the caller passes one, otherwise on the shared connection (clsDbase / clsModule.DB_SQLConn)
// or on a connection of their own built from the stored server settings.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using lanreTor.Models;

namespace lanreTor.ServicesDB
{
    public partial class VisDatabase : IVisDatabase
    {
        #region Connection

        /// <summary>
        /// The connection timeout, in seconds, put into every server connection string. It
        /// follows clsModule.Sql_Timeout, the same setting clsDbase uses.
        /// </summary>
        private string GetTimeOut()
        {
            return clsModule.Sql_Timeout;
        }

        /// <summary>
        /// Cost centres as cached in clsCommon when the lists are loaded, each with its own
        /// details (clsCommon.XCenterDetails rows whose XId is the centre's Id).
        /// </summary>
        private List<VisXCenter> _XCenter
        {
            get
            {
                foreach (VisXCenter xc in clsCommon.XCenters)
                {
                    xc.VisXCenterDetails = clsCommon.XCenterDetails.Where(d => d.XId == xc.Id).ToList();
                }
                return clsCommon.XCenters;
            }
        }

        /// <summary>
        /// Runs a query with parameters on a connection of its own and returns its first value,
        /// or null when there is no row.
        /// </summary>
        private object GetServerScalar(string sql, params SqlParameter[] prms)
        {
            using (SqlConnection conn = clsDbase.Open_Conn<SqlConnection>())
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddRange(prms);
                    object result = cmd.ExecuteScalar();
                    return result == DBNull.Value ? null : result;
                }
            }
        }

        /// <summary>
        /// Runs a query with parameters on the shared connection, inside the shared transaction
        /// when one is pending (the pieces that save through clsModule.BeginTransaction_Database
        /// look their new ids up this way), and returns its first value or null.
        /// </summary>
        private object GetSharedScalar(string sql, params SqlParameter[] prms)
        {
            if (clsModule.DB_SQLConn.State != ConnectionState.Open)
                clsDbase.Db_Connect(clsDbase.GetConnectionString());
            using (SqlCommand cmd = new SqlCommand(sql, clsModule.DB_SQLConn))
            {
                if (clsModule.mySqlTrans != null)
                    cmd.Transaction = clsModule.mySqlTrans;
                cmd.Parameters.AddRange(prms);
                object result = cmd.ExecuteScalar();
                return result == DBNull.Value ? null : result;
            }
        }

        #endregion

        #region Ids from GUIDs

        /// <summary>
        /// The IID of the sale or purchase invoice carrying this GUID, or 0.
        /// </summary>
        private int GetInvoiceFromGuid(Guid guid)
        {
            return clsDbase.ToInt32(GetServerScalar(
                "SELECT ISNULL((SELECT MAX(IID) FROM tblSaleInvoice WHERE GUID = @GUID), (SELECT MAX(IID) FROM tblBayInvoice WHERE GUID = @GUID))",
                new SqlParameter("@GUID", guid.ToString())));
        }

        /// <summary>
        /// The PID of the receipt or payment voucher carrying this GUID, or 0.
        /// </summary>
        private int GetVoucherFromGuid(Guid guid)
        {
            return clsDbase.ToInt32(GetServerScalar("SELECT TOP 1 PID FROM tblTakePayment WHERE GUID = @GUID",
                new SqlParameter("@GUID", guid.ToString())));
        }

        /// <summary>
        /// The OID of the order carrying this GUID, or 0.
        /// </summary>
        private int GetOrderFromGuid(Guid guid)
        {
            return clsDbase.ToInt32(GetServerScalar("SELECT TOP 1 OID FROM tblOrders WHERE GUID = @GUID",
                new SqlParameter("@GUID", guid.ToString())));
        }

        /// <summary>
        /// The IID of the invoice of this type carrying this GUID, read on the shared connection
        /// inside the pending shared transaction, or 0.
        /// </summary>
        private int Get_Invoice_IID(Guid guid, int itype)
        {
            return clsDbase.ToInt32(GetSharedScalar(
                "SELECT TOP 1 IID FROM " + InvoiceTable(itype) + " WHERE GUID = @GUID AND IType = @IType",
                new SqlParameter("@GUID", guid.ToString()), new SqlParameter("@IType", itype)));
        }

        /// <summary>
        /// The newest IID of an invoice of this type, read on the shared connection, or 0.
        /// </summary>
        private int Get_IID_Invoice(int itype)
        {
            return clsDbase.ToInt32(GetSharedScalar("SELECT MAX(IID) FROM " + InvoiceTable(itype) + " WHERE IType = @IType",
                new SqlParameter("@IType", itype)));
        }

        /// <summary>
        /// Header table of an invoice type: purchases (20, 21, 42) in tblBayInvoice, everything
        /// else in tblSaleInvoice.
        /// </summary>
        private static string InvoiceTable(int itype)
        {
            return (itype == 20 || itype == 21 || itype == 42) ? "tblBayInvoice" : "tblSaleInvoice";
        }

        /// <summary>
        /// The PID of the voucher carrying this GUID, read on the caller's connection and
        /// transaction, or 0.
        /// </summary>
        private int Get_Ent_IID(SqlConnection conn, SqlTransaction trans, Guid guid)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT TOP 1 PID FROM tblTakePayment WHERE GUID = @GUID", conn, trans))
            {
                cmd.Parameters.AddWithValue("@GUID", guid.ToString());
                return clsDbase.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// The PID of the voucher carrying this GUID, read on the shared connection inside the
        /// pending shared transaction, or 0.
        /// </summary>
        private int Get_Ent_IID(Guid guid)
        {
            return clsDbase.ToInt32(GetSharedScalar("SELECT TOP 1 PID FROM tblTakePayment WHERE GUID = @GUID",
                new SqlParameter("@GUID", guid.ToString())));
        }

        /// <summary>
        /// The newest voucher PID, read on the shared connection, or 0.
        /// </summary>
        private int Get_IID_Ent()
        {
            return clsDbase.ToInt32(GetSharedScalar("SELECT MAX(PID) FROM tblTakePayment"));
        }

        /// <summary>
        /// The newest visit Vid, or 0.
        /// </summary>
        private int Get_IID_Vis()
        {
            return clsDbase.ToInt32(GetServerScalar("SELECT MAX(Vid) FROM tblDelegateVisits"));
        }

        /// <summary>
        /// The id of the document of type tp carrying the GUID text iGuid: invoices (IID),
        /// orders 36/37 (OID), transfers 31 (RID). 0 when iGuid is empty or nothing matches.
        /// </summary>
        private int Get_InvIID_From_Guid(int tp, string iGuid)
        {
            if (string.IsNullOrEmpty(iGuid))
                return 0;
            string sql;
            switch (tp)
            {
                case 36:
                case 37:
                    sql = "SELECT TOP 1 OID FROM tblOrders WHERE GUID = @GUID";
                    break;
                case 31:
                    sql = "SELECT TOP 1 RID FROM tblMatTransfer WHERE GUID = @GUID";
                    break;
                default:
                    sql = "SELECT TOP 1 IID FROM " + InvoiceTable(tp) + " WHERE GUID = @GUID";
                    break;
            }
            return clsDbase.ToInt32(GetServerScalar(sql, new SqlParameter("@GUID", iGuid)));
        }

        #endregion

        #region Numbers

        /// <summary>
        /// The order number to store: one above the highest numeric ONum of this order property
        /// and type, or ONum itself (else "1") when there is none yet.
        /// </summary>
        private string getOrderMaxNum(string ONum, string Book, int PropID, int OType)
        {
            object max = GetServerScalar("SELECT MAX(CONVERT(int, ONum)) FROM tblOrders WHERE PropID = @PropID AND OType = @OType",
                new SqlParameter("@PropID", PropID), new SqlParameter("@OType", OType));
            if (max == null)
                return string.IsNullOrEmpty(ONum) ? "1" : ONum;
            return (clsDbase.ToInt32(max) + 1).ToString();
        }

        #endregion

        #region Invoice lines

        /// <summary>
        /// Fills the per-type posting values for an invoice type: the account the stock side is
        /// posted against (Debt), the stock direction (by: 1 in, -1 out), whether the purchase
        /// history and expiry history are kept (CanSaveAcc, CanInMove) and the balance mode.
        /// Types it does not know leave the values as they are.
        /// </summary>
        private void GetItemsInfo(int IType, int debt, int credit, ref int Debt, ref int by, ref bool CanSaveAcc, ref bool CanInMove, ref int Mode)
        {
            switch (IType)
            {
                case 38: // Cash sale
                    Debt = credit; by = 1; CanSaveAcc = false; CanInMove = false; Mode = 1;
                    break;
                case 20: // Purchase invoice
                case 42: // Purchase delivery note
                    Debt = credit; by = 1; CanSaveAcc = true; CanInMove = true; Mode = 1;
                    break;
                case 21: // Purchase return
                    Debt = debt; by = -1; CanSaveAcc = false; CanInMove = true; Mode = 10;
                    break;
                case 22: // Sale invoice
                case 39: // Sales return packing
                case 43: // Sale delivery note
                case 33: // Sale return
                    Debt = debt; by = -1; CanSaveAcc = false; CanInMove = false; Mode = 10;
                    break;
                case 23: // Return of a purchase
                case 32: // Buy return
                    Debt = credit; by = 1; CanSaveAcc = false; CanInMove = false; Mode = 1;
                    break;
            }
        }

        /// <summary>
        /// Binds one invoice line to the tblMatMoves INSERT already set on cmd and runs it. Only
        /// the parameters the command text names are bound, so both INSERT variants (with and
        /// without SerialJSON/XCenter) are served. Quantities are stored in base units and the
        /// price per base unit. Returns false with the reason in Err_Msg when the insert fails.
        /// </summary>
        private bool SaveInvRow(SqlCommand cmd, VisInvoiceInfo item, VisMatMoves mm, bool Ed, double Price1, double Price2, double Price3, ref string Err_Msg)
        {
            try
            {
                double cu = mm.GetCu <= 0 ? 1 : mm.GetCu;
                object expDate = clsDbase.IsDate(mm.GetExpDate) ? Convert.ToDateTime(mm.GetExpDate).ToString("MM/dd/yyyy") : (object)DBNull.Value;
                var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    ["MID"] = mm.GetMID, ["INum"] = item.GetINum ?? "", ["Book"] = string.IsNullOrEmpty(item.GetBook) ? "A" : item.GetBook,
                    ["Quant"] = mm.GetQuant * cu, ["Price"] = mm.GetPrice / cu, ["IType"] = item.GetIType,
                    ["Vdate"] = item.GetIDate.ToString("MM/dd/yyyy"), ["IID"] = mm.GetIID > 0 ? mm.GetIID : item.GetIID,
                    ["Note"] = string.IsNullOrEmpty(mm.GetNote) ? (object)DBNull.Value : mm.GetNote, ["AID"] = mm.GetAID > 0 ? mm.GetAID : item.GetDebt,
                    ["WID"] = mm.GetWID, ["Ord"] = mm.GetOrd, ["Doc"] = string.IsNullOrEmpty(mm.GetDoc) ? (object)DBNull.Value : mm.GetDoc,
                    ["Unit"] = (mm.GetUnit >= 1 && mm.GetUnit <= 2) ? mm.GetUnit : 1, ["CU"] = cu, ["UID"] = mm.GetUID, ["Lic"] = mm.GetLic,
                    ["Dis"] = mm.GetDis, ["Rate"] = mm.GetRate, ["Ch"] = mm.GetCh, ["Mode"] = mm.GetMode,
                    ["Loc"] = string.IsNullOrEmpty(mm.GetLoc) ? (object)DBNull.Value : mm.GetLoc, ["Weight"] = mm.GetWeight, ["WeightPrice"] = mm.GetWeightPrice,
                    ["ExpDate"] = expDate, ["TaxID"] = mm.GetTaxID, ["TaxTotal"] = mm.GetTaxTotal, ["TaxRate"] = mm.GetTaxRate,
                    ["Opt1"] = mm.GetOpt1, ["Opt2"] = mm.GetOpt2, ["ProjID"] = item.GetProjId, ["ProjID1"] = mm.GetProjID1,
                    ["OrderID"] = mm.GetOrderID, ["DRNoteID"] = item.GetDRNoteID, ["LPrice"] = mm.GetLPrice, ["MPrice"] = mm.GetMPrice,
                    ["Tag"] = string.IsNullOrEmpty(mm.GetTag) ? (object)DBNull.Value : mm.GetTag, ["Profit"] = mm.GetProfit,
                    ["Length"] = mm.GetLength, ["Width"] = mm.GetWidth, ["Height"] = mm.GetHeight, ["Volume"] = mm.GetVolume,
                    ["AIDpurchase"] = mm.GetAIDpurchase, ["AIDpurchRet"] = mm.GetAIDpurchRet, ["AIDsale"] = mm.GetAIDsale, ["AIDsaleRet"] = mm.GetAIDsaleRet,
                    ["AIDinv"] = mm.GetAIDinv, ["AIDcost"] = mm.GetAIDCost, ["AID1"] = mm.GetAID1, ["AID2"] = mm.GetAid2,
                    ["PropID"] = item.GetPropID, ["Lread"] = mm.GetLread, ["Cread"] = mm.GetCread, ["cOpt2"] = mm.GetcOpt2,
                    ["Addpcent"] = mm.GetAddPcent, ["Addtot"] = mm.GetAddtot, ["Dispcent"] = mm.GetDisPcent, ["Distot"] = mm.GetDistot,
                    ["ColorID"] = mm.GetColorID, ["SizeID"] = mm.GetSizeID, ["Price1"] = Price1, ["Price2"] = Price2, ["Price3"] = Price3,
                    ["Sal"] = DBNull.Value, ["Disp"] = DBNull.Value, ["Acc2"] = mm.GetAcc2, ["Vol2"] = mm.GetVol2, ["Per2"] = mm.GetPer2,
                    ["Acc3"] = mm.GetAcc3, ["Vol3"] = mm.GetVol3, ["Per3"] = mm.GetPer3, ["MatG"] = mm.GetMatGrp, ["MKind"] = mm.GetMatKind,
                    ["SupID"] = mm.GetSupID, ["DesId"] = mm.GetDesId, ["DesPrice"] = mm.GetDesPrice,
                    ["Tect"] = string.IsNullOrEmpty(mm.GetTect) ? (object)DBNull.Value : mm.GetTect, ["SalePrice"] = mm.GetSalePrice,
                    ["PrnReport"] = string.IsNullOrEmpty(mm.GetFPrnt) ? (object)DBNull.Value : mm.GetFPrnt, ["IIgnore"] = mm.GetIIgnore,
                    ["Expn1"] = mm.GetExp1, ["Expn2"] = mm.GetExp2, ["Expn3"] = mm.GetExp3, ["Expn4"] = mm.GetExp4,
                    ["GUID_Mat"] = mm.GetGUID == Guid.Empty ? (object)DBNull.Value : mm.GetGUID.ToString(), ["clsAID"] = mm.GetcAid,
                    ["ExpDate2"] = clsDbase.IsDate(clsDbase.MyNumToDate(mm.GetExpDate2)) ? Convert.ToDateTime(clsDbase.MyNumToDate(mm.GetExpDate2)).ToString("MM/dd/yyyy") : (object)DBNull.Value, ["OrderDate"] = mm.GetOrderDate, ["OrderOrd"] = mm.GetOrderOrd,
                    ["SubCode"] = string.IsNullOrEmpty(mm.GetSubCode) ? (object)DBNull.Value : mm.GetSubCode, ["PlanID"] = mm.GetPlan,
                    ["MatAcc"] = mm.GetMatAcc,
                    ["FDateRent"] = clsDbase.IsDate(mm.GetInvRentFDate) ? Convert.ToDateTime(mm.GetInvRentFDate).ToString("MM/dd/yyyy") : (object)DBNull.Value,
                    ["TDateRent"] = clsDbase.IsDate(mm.GetInvRentTDate) ? Convert.ToDateTime(mm.GetInvRentTDate).ToString("MM/dd/yyyy") : (object)DBNull.Value,
                    ["MyNum"] = mm.GetMyNum, ["SubCodeID"] = mm.GetSubCodeID, ["Insurance_Pr"] = mm.GetInsurancePer, ["Bonus"] = mm.GetBonus,
                    ["DisLn2"] = mm.GetDisLs2, ["DisLn3"] = mm.GetDisLs3, ["Price4"] = mm.GetPrice04,
                    ["SuppCode"] = string.IsNullOrEmpty(mm.GetSuppCode) ? (object)DBNull.Value : mm.GetSuppCode,
                    ["TaxRateLn"] = mm.GetTaxRateLn, ["Dis2"] = mm.GetDis2, ["ClassTax"] = mm.GetClassTax, ["AIDTax"] = item.GetTaxID,
                    ["TermTax"] = mm.GetTermTax, ["BranchID"] = item.GetBranchID, ["DelegateId"] = item.GetDelegateID,
                    ["SerialJSON"] = string.IsNullOrEmpty(mm.SerialJSON) ? (object)DBNull.Value : mm.SerialJSON,
                    ["XCenter"] = string.IsNullOrEmpty(mm.GetXCenter) ? (object)DBNull.Value : mm.GetXCenter,
                };
                cmd.Parameters.Clear();
                foreach (var pair in values)
                {
                    if (System.Text.RegularExpressions.Regex.IsMatch(cmd.CommandText, "@" + pair.Key + @"\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        cmd.Parameters.AddWithValue("@" + pair.Key, pair.Value);
                }
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                Err_Msg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// How many tblMatMoves rows this document already holds for the item at this price, on
        /// the shared connection inside the pending shared transaction. A line whose movement is
        /// already written is not inserted again.
        /// </summary>
        private int MatINMoves(int MID, int IID, int IType, DateTime vDate, double Price, double Quant)
        {
            return clsDbase.ToInt32(GetSharedScalar(
                "SELECT COUNT(*) FROM tblMatMoves WHERE MID = @MID AND IID = @IID AND IType = @IType AND Price = @Price",
                new SqlParameter("@MID", MID), new SqlParameter("@IID", IID), new SqlParameter("@IType", IType), new SqlParameter("@Price", Price)));
        }

        /// <summary>
        /// Adds a returned quantity to the lines of the original invoice (RetInv_ID) of the item,
        /// in the caller's transaction: a sale return (23) reduces what is left to return on the
        /// sale invoice (22), a purchase return (21) on the purchase invoice (20).
        /// </summary>
        private void Edit_Ret_Quant(int MID, double Quant, int RetInv_ID, int IType, SqlConnection conn, SqlTransaction transaction)
        {
            int origType = IType == 21 ? 20 : 22;
            using (SqlCommand cmd = new SqlCommand("UPDATE tblMatMoves SET Quant_Ret = ISNULL(Quant_Ret, 0) + @Quant WHERE IID = @IID AND MID = @MID AND IType = @IType", conn, transaction))
            {
                cmd.Parameters.AddWithValue("@Quant", Quant);
                cmd.Parameters.AddWithValue("@IID", RetInv_ID);
                cmd.Parameters.AddWithValue("@MID", MID);
                cmd.Parameters.AddWithValue("@IType", origType);
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Stock balances

        /// <summary>
        /// Moves the stock balance of item mid in warehouse wid by quant in the given direction,
        /// in the caller's transaction, the same way the invoice lines do it:
        /// Balance = Balance + quant * direction, with the row created on the first movement. The
        /// expiry balance of the line's expiry date follows (BIn for 1, BOut for -1).
        /// </summary>
        private void SetItemBalanceData(SqlConnection conn, SqlTransaction trans, int wid, double quant, double discount, double cValue,
            int mid, int direction, string expDate, int lic, string lnGuid, int iid, bool edit)
        {
            string eDate = clsDbase.IsDate(expDate) ? Convert.ToDateTime(expDate).ToString("MM/dd/yyyy") : DateTime.Today.ToString("MM/dd/yyyy");
            string sql = @"IF NOT EXISTS (SELECT MID, WID FROM tblMatBalance WHERE MID = @MID AND WID = @WID)
INSERT INTO tblMatBalance (MID, WID, Balance, FBalance, ExpDate, Ord, LastQuant, LastDate, LastPrice, Lic) VALUES (@MID, @WID, @Q, 0, @ExpDate, 1, @Q, @LastDate, 0, @Lic)
ELSE
UPDATE tblMatBalance SET [Balance] = [Balance] + @Q, [LastQuant] = @Q, [LastDate] = @LastDate WHERE MID = @MID AND WID = @WID";
            using (SqlCommand cmd = new SqlCommand(sql, conn, trans))
            {
                cmd.Parameters.AddWithValue("@MID", mid);
                cmd.Parameters.AddWithValue("@WID", wid);
                cmd.Parameters.AddWithValue("@Q", quant * direction);
                cmd.Parameters.AddWithValue("@ExpDate", eDate);
                cmd.Parameters.AddWithValue("@LastDate", DateTime.Today.ToString("MM/dd/yyyy"));
                cmd.Parameters.AddWithValue("@Lic", lic);
                cmd.ExecuteNonQuery();
            }
            string expSql = direction > 0
                ? @"IF NOT EXISTS (SELECT MID FROM tblMatExpBalance WHERE MID = @MID AND WID = @WID AND ExpDate = @ExpDate)
INSERT INTO tblMatExpBalance (MID, WID, ExpDate, BIn, BOut, Lic) VALUES (@MID, @WID, @ExpDate, @Q, 0, @Lic)
ELSE
UPDATE tblMatExpBalance SET [BIn] = [BIn] + @Q WHERE MID = @MID AND WID = @WID AND ExpDate = @ExpDate"
                : @"IF NOT EXISTS (SELECT MID FROM tblMatExpBalance WHERE MID = @MID AND WID = @WID AND ExpDate = @ExpDate)
INSERT INTO tblMatExpBalance (MID, WID, ExpDate, BIn, BOut, Lic) VALUES (@MID, @WID, @ExpDate, 0, @Q, @Lic)
ELSE
UPDATE tblMatExpBalance SET [BOut] = [BOut] + @Q WHERE MID = @MID AND WID = @WID AND ExpDate = @ExpDate";
            using (SqlCommand cmd = new SqlCommand(expSql, conn, trans))
            {
                cmd.Parameters.AddWithValue("@MID", mid);
                cmd.Parameters.AddWithValue("@WID", wid);
                cmd.Parameters.AddWithValue("@Q", quant);
                cmd.Parameters.AddWithValue("@ExpDate", eDate);
                cmd.Parameters.AddWithValue("@Lic", lic);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Takes the lines of a "TT" stock transfer out of the sending warehouse (GetWidIn, the
        /// warehouse AddItemsToMatMoves moves out with direction -1), on the shared connection
        /// opened on connStr.
        /// </summary>
        private void CreditProperty(string connStr, clsMatTransferInfo Item)
        {
            PostTransferBalance(Item, true);
        }

        /// <summary>
        /// Puts the lines of a "TT" stock transfer into the receiving warehouse (GetWidOut, the
        /// warehouse the delivery pair of AddItemsToMatMoves moves in with direction 1), on the
        /// shared connection opened on connStr.
        /// </summary>
        private void DebitProperty(string connStr, clsMatTransferInfo Item)
        {
            PostTransferBalance(Item, false);
        }

        /// <summary>
        /// One balance movement per transfer line with a positive MID, in base units (quantity
        /// times conversion factor), on the shared connection and its pending transaction.
        /// </summary>
        private void PostTransferBalance(clsMatTransferInfo Item, bool credit)
        {
            foreach (var line in Item.GetMats_LS)
            {
                if (line.GetMID <= 0)
                    continue;
                double cu = line.GetCu <= 0 ? 1 : line.GetCu;
                SetItemBalanceData(clsModule.DB_SQLConn, clsModule.mySqlTrans, credit ? line.GetWidIn : line.GetWidOut,
                    line.GetQuant * cu, 0, Item.GetCValue, line.GetMID, credit ? -1 : 1, line.GetExpDate, 0, line.LnGuid, Item.GetRID, false);
            }
        }

        #endregion

        #region Orders

        /// <summary>
        /// Adds a delivered quantity to the line of item mid on the internal order OOid (Quant2),
        /// and Quant3 to its third quantity, in the caller's transaction.
        /// </summary>
        private void SetOrderInternalQuant(SqlConnection conn, SqlTransaction trans, int OOid, double Quant, double Quant3, int mid, int tp, int wid, int edit)
        {
            using (SqlCommand cmd = new SqlCommand("UPDATE tblOrderTaf SET Quant2 = ISNULL(Quant2, 0) + @Quant, Quant3 = ISNULL(Quant3, 0) + @Quant3 WHERE OID = @OID AND MID = @MID", conn, trans))
            {
                cmd.Parameters.AddWithValue("@Quant", Quant);
                cmd.Parameters.AddWithValue("@Quant3", Quant3);
                cmd.Parameters.AddWithValue("@OID", OOid);
                cmd.Parameters.AddWithValue("@MID", mid);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Marks order OOid finished once every line has been delivered in full (Quant2 reaches
        /// Quant1), in the caller's transaction.
        /// </summary>
        private void CheckOrderIsFinish(int OOid, SqlConnection conn, SqlTransaction trans)
        {
            using (SqlCommand cmd = new SqlCommand(@"UPDATE tblOrders SET IsFinish = 1 WHERE OID = @OID
AND NOT EXISTS (SELECT 1 FROM tblOrderTaf WHERE OID = @OID AND ISNULL(Quant2, 0) < ISNULL(Quant1, 0))", conn, trans))
            {
                cmd.Parameters.AddWithValue("@OID", OOid);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Keeps the order header's total quantity (TotQuant) equal to the sum of its lines, in
        /// the caller's transaction, so the whole order is counted in its one header record.
        /// </summary>
        private void AddOrderQuant(SqlConnection conn, SqlTransaction trans, int OID, double Quant, int mid, int otype, int wid)
        {
            using (SqlCommand cmd = new SqlCommand("UPDATE tblOrders SET TotQuant = (SELECT ISNULL(SUM(Quant1), 0) FROM tblOrderTaf WHERE OID = @OID) WHERE OID = @OID", conn, trans))
            {
                cmd.Parameters.AddWithValue("@OID", OID);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gives each line of order OID that has no sub code one made of the order number and the
        /// line order ("ONum-Ord"), so every line can be referred to on its own; when editing
        /// (Ed) the codes are rewritten.
        /// </summary>
        private void AddSubCode(SqlConnection conn, SqlTransaction trans, VisOrdersInfo order, bool Ed, int otype, Guid guid, string oDate, int OID)
        {
            string sql = "UPDATE tblOrderTaf SET SubCode = @SubCode WHERE OID = @OID AND Ord = @Ord" + (Ed ? "" : " AND (SubCode IS NULL OR SubCode = '')");
            foreach (var line in order.Details)
            {
                if (line.GetMID <= 0 || !string.IsNullOrEmpty(line.GetSubCode))
                    continue;
                using (SqlCommand cmd = new SqlCommand(sql, conn, trans))
                {
                    cmd.Parameters.AddWithValue("@SubCode", order.GetONum + "-" + line.GetOrd);
                    cmd.Parameters.AddWithValue("@OID", OID);
                    cmd.Parameters.AddWithValue("@Ord", line.GetOrd);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reserves (or with removeIt releases) the serials of one order line, in the caller's
        /// transaction: the serial is blocked and linked to the order (OSaleID for sale orders 37,
        /// OBuyID otherwise), and a movement row of the order, dated ODate1, is written to tblMatMovesSerial.
        /// </summary>
        private void SaveSerialData(List<clsMatSerial> MatSerials, VisOrdersInfo order, int OID, string oNum, int wid, string LnGuid,
            SqlConnection conObj, SqlTransaction mySqlTrans, bool removeIt, int otype)
        {
            string link = otype == 37 ? "OSaleID" : "OBuyID";
            foreach (clsMatSerial ser in MatSerials)
            {
                using (SqlCommand cmd = new SqlCommand(removeIt
                    ? "UPDATE tblMatSerial SET Blocked = 0, " + link + " = 0 WHERE Serial = @Serial AND " + link + " = @OID"
                    : "UPDATE tblMatSerial SET Blocked = 1, " + link + " = @OID WHERE Serial = @Serial AND Mid = @Mid", conObj, mySqlTrans))
                {
                    cmd.Parameters.AddWithValue("@Serial", ser.Serial ?? "");
                    cmd.Parameters.AddWithValue("@OID", OID);
                    cmd.Parameters.AddWithValue("@Mid", ser.MID);
                    cmd.ExecuteNonQuery();
                }
                if (removeIt)
                    continue;
                using (SqlCommand cmd = new SqlCommand(@"INSERT INTO tblMatMovesSerial (IID, IType, INum, PropID, Mid, WID, Serial, Quant, Price, Note, LnGuid, IsBlocked, ColorID, SizeID, iLocationID, XCenter, Date)
VALUES (@IID, @IType, @INum, @PropID, @Mid, @WID, @Serial, 1, @Price, @Note, @LnGuid, 1, @ColorID, @SizeID, @iLocationID, @XCenter, @Date)", conObj, mySqlTrans))
                {
                    cmd.Parameters.AddWithValue("@IID", OID);
                    cmd.Parameters.AddWithValue("@IType", otype);
                    cmd.Parameters.AddWithValue("@INum", oNum ?? "");
                    cmd.Parameters.AddWithValue("@PropID", order.GetPropID);
                    cmd.Parameters.AddWithValue("@Mid", ser.MID);
                    cmd.Parameters.AddWithValue("@WID", wid);
                    cmd.Parameters.AddWithValue("@Serial", ser.Serial ?? "");
                    cmd.Parameters.AddWithValue("@Price", ser.Price);
                    cmd.Parameters.AddWithValue("@Note", string.IsNullOrEmpty(ser.Note) ? (object)DBNull.Value : ser.Note);
                    cmd.Parameters.AddWithValue("@LnGuid", LnGuid ?? "");
                    cmd.Parameters.AddWithValue("@ColorID", ser.ColorID);
                    cmd.Parameters.AddWithValue("@SizeID", ser.SizeID);
                    cmd.Parameters.AddWithValue("@iLocationID", ser.GetLocation);
                    cmd.Parameters.AddWithValue("@XCenter", string.IsNullOrEmpty(ser.GetXCenter) ? (object)DBNull.Value : ser.GetXCenter);
                    cmd.Parameters.AddWithValue("@Date", Convert.ToDateTime(order.GetODate1));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion

        #region Serials and locations

        /// <summary>
        /// Looks a serial up in tblMatSerial in the caller's transaction. When it has a row,
        /// returns true and fills the purchase link (sre = IID), the sale link (IID2), the row id
        /// (ceSID = MSID) and its order (itmord).
        /// </summary>
        private bool GetIsSerialExist(string serial, SqlConnection conn, SqlTransaction trans, ref int sre, ref int IID2, ref int ceSID, ref int itmord)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT TOP 1 IID, IID2, MSID, Ord FROM tblMatSerial WHERE Serial = @Serial ORDER BY MSID DESC", conn, trans))
            {
                cmd.Parameters.AddWithValue("@Serial", serial ?? "");
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read())
                        return false;
                    sre = clsDbase.ToInt32(dr["IID"]);
                    IID2 = clsDbase.ToInt32(dr["IID2"]);
                    ceSID = clsDbase.ToInt32(dr["MSID"]);
                    itmord = clsDbase.ToInt32(dr["Ord"]);
                    return true;
                }
            }
        }

        /// <summary>
        /// Records where a serial of a document line is kept: one tblMatMovesSerial row with the
        /// warehouse location id, in the caller's transaction.
        /// </summary>
        private void AddLocationData(int IID, int ITp, int locationId, int mid, int wid, string sDate, double price, double quant,
            int colorId, int sizeId, string xcenter, string note, string serial, SqlConnection conn, SqlTransaction trans)
        {
            using (SqlCommand cmd = new SqlCommand(@"INSERT INTO tblMatMovesSerial (IID, IType, Mid, WID, Serial, Quant, Price, Note, ColorID, SizeID, iLocationID, XCenter, ExDate)
VALUES (@IID, @IType, @Mid, @WID, @Serial, @Quant, @Price, @Note, @ColorID, @SizeID, @iLocationID, @XCenter, @ExDate)", conn, trans))
            {
                cmd.Parameters.AddWithValue("@IID", IID);
                cmd.Parameters.AddWithValue("@IType", ITp);
                cmd.Parameters.AddWithValue("@Mid", mid);
                cmd.Parameters.AddWithValue("@WID", wid);
                cmd.Parameters.AddWithValue("@Serial", serial ?? "");
                cmd.Parameters.AddWithValue("@Quant", quant);
                cmd.Parameters.AddWithValue("@Price", price);
                cmd.Parameters.AddWithValue("@Note", string.IsNullOrEmpty(note) ? (object)DBNull.Value : note);
                cmd.Parameters.AddWithValue("@ColorID", colorId);
                cmd.Parameters.AddWithValue("@SizeID", sizeId);
                cmd.Parameters.AddWithValue("@iLocationID", locationId);
                cmd.Parameters.AddWithValue("@XCenter", string.IsNullOrEmpty(xcenter) ? (object)DBNull.Value : xcenter);
                cmd.Parameters.AddWithValue("@ExDate", clsDbase.IsDate(sDate) ? Convert.ToDateTime(sDate).ToString("MM/dd/yyyy") : (object)DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region Lookup lists

        /// <summary>
        /// Items (Mid with Arabic and English names) for turning ids into names in the reports.
        /// </summary>
        private async Task<List<VisMobileItem>> GetListMatsAsync()
        {
            List<VisMobileItem> list = new List<VisMobileItem>();
            DataTable dt = clsDbase.GetData(clsDbase.GetConnectionString(), "SELECT MID, ANa, ENa FROM tblMats");
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(new VisMobileItem { Id = clsDbase.ToInt32(dr["MID"]), ANa = clsDbase.ToString(dr["ANa"]), ENa = clsDbase.ToString(dr["ENa"]) });
                }
            }
            return await Task.FromResult(list);
        }

        /// <summary>
        /// Warehouses with their display name (Wna, Arabic or English by clsModule.Sty_Ar).
        /// </summary>
        private async Task<List<VisStocks>> GetVisStocksAsync()
        {
            List<VisStocks> list = new List<VisStocks>();
            DataTable dt = clsDbase.GetData(clsDbase.GetConnectionString(), "SELECT Wid, ANa, ENa FROM tblStocks");
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var st = new VisStocks { Wid = clsDbase.ToInt32(dr["Wid"]), ANa = clsDbase.ToString(dr["ANa"]), ENa = clsDbase.ToString(dr["ENa"]) };
                    st.Wna = clsModule.Sty_Ar ? st.ANa : st.ENa;
                    list.Add(st);
                }
            }
            return await Task.FromResult(list);
        }

        /// <summary>
        /// One lookup list: colours (1) and sizes (2) from tblMatColorSize by Tp, locations (4)
        /// from tblLocation.
        /// </summary>
        private async Task<List<LookupItems>> GetLookupItemsAsync(int tp)
        {
            List<LookupItems> list = new List<LookupItems>();
            using (SqlConnection conn = clsDbase.Open_Conn<SqlConnection>())
            {
                conn.Open();
                using (SqlCommand cmd = new SqlCommand(tp == 4
                    ? "SELECT ID AS Id, ANa, ENa FROM tblLocation"
                    : "SELECT ZID AS Id, ANa, ENa FROM tblMatColorSize WHERE Tp = @Tp", conn))
                {
                    cmd.Parameters.AddWithValue("@Tp", tp);
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            list.Add(new LookupItems
                            {
                                Id = clsDbase.ToInt32(dr["Id"]),
                                Aid = tp,
                                ANa = clsDbase.ToString(dr["ANa"]),
                                Text = clsDbase.ToString(dr["ANa"]),
                                TextEn = clsDbase.ToString(dr["ENa"])
                            });
                        }
                    }
                }
            }
            return await Task.FromResult(list);
        }

        #endregion
    }
}

/*
 * Plain data classes for invoices, invoice lines, orders, cheque parts, currencies, accounts and
 * properties, with no methods of their own. VisInvoiceInfo and VisOrdersInfo are SQLite tables
 * keyed by a Guid that each new object draws when it is constructed. Their Details lists are kept
 * out of the table by [Ignore], so the line objects (VisMatMoves for invoices) are stored in their
 * own table and must be put back into Details after a read. VisMatMoves has an auto-increment int
 * key and also carries a GetGUID of the same name and type as the invoice key. Every property is a
 * public get/set auto-property, so sqlite-net and the JSON libraries map each one by its name.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Net.Http;
using System.Text.Json;
using Newtonsoft.Json;
using Xamarin.Essentials;
using SQLite;
using Acr.UserDialogs;
using System.Xml.Serialization;

namespace lanreTor
{
    #region فواتير التأمين
    /// <summary>
    /// فواتير التأمين
    /// </summary>
    public class VisInvoiceInfo
    {
        /// <summary>
        /// The SQLite primary key. The initializer runs on every construction, so each new
        /// VisInvoiceInfo starts with a fresh random Guid, even one that a query or a JSON reader
        /// builds before overwriting the property. Inserting two objects with the same value breaks
        /// the key constraint. An invoice given another invoice's GetGUID collides with it.
        /// </summary>
        [PrimaryKey]
        public System.Guid GetGUID { get; set; } = System.Guid.NewGuid();
        /// <summary>
        /// An int identifier kept beside the Guid key. Nothing here makes it unique, so several
        /// stored rows may share one GetIID. Only a lookup by GetGUID is bound to a single row.
        /// </summary>
        public int GetIID { get; set; }
        /// <summary>
        /// [Ignore] keeps the line list out of the invoice table: an insert does not write it and a
        /// query does not fill it. It has no initializer, so it is null on both a new and a freshly
        /// loaded invoice. Code that reads it must handle null or assign a list first.
        /// </summary>
        [Ignore]
        public List<VisMatMoves> Details { get; set; }
        /// <summary>
        /// Six account slots, GetMatAcc1 to GetMatAcc6. VisPropInvoiceList has MatAcc1 to MatAcc6
        /// and VisMatMoves has GetMAcc1 to GetMAcc6, so all three share a six-slot layout and any
        /// mapping between them goes slot by slot.
        /// </summary>
        public int GetMatAcc1 { get; set; }
        public int GetMatAcc2 { get; set; }
        public int GetMatAcc3 { get; set; }
        public int GetMatAcc4 { get; set; }
        public int GetMatAcc5 { get; set; }
        public int GetMatAcc6 { get; set; }
        public int GetTp { get; set; }
        public string GetINum { get; set; }
        public int GetPubNum { get; set; }
        public string GetIDoc { get; set; }
        /// <summary>
        /// The only DateTime in this class; members such as GetDueDate, GetDateOrder and GetSPdate
        /// are strings. The strings are not parsed or checked here, so they compare and sort as
        /// text, and an unset GetIDate reads as DateTime.MinValue.
        /// </summary>
        public DateTime GetIDate { get; set; }
        public int GetIType { get; set; }
        /// <summary>
        /// Money amounts are double, a binary type: 0.1 + 0.2 gives 0.30000000000000004. Sums built
        /// from GetTotal and the other amount fields can therefore differ from a decimal total in
        /// the last digits, and == between them is an exact bit comparison.
        /// </summary>
        public double GetTotal { get; set; }
        public double GetLTotal { get; set; }
        public double GetMTotal { get; set; }
        public int GetCID { get; set; }
        public int GetGID { get; set; }
        public double GetDis { get; set; }
        /// <summary>
        /// Flags are not typed alike: GetIsDel, GetIsPost and GetSty are bool, while GetIsClose and
        /// GetIsPending are int. An int flag can hold values other than 0 and 1, so a test against
        /// 1 and a test against non-zero can disagree.
        /// </summary>
        public bool GetIsDel { get; set; }
        public bool GetIsPost { get; set; }
        public string GetNote { get; set; }
        public string GetTag { get; set; }
        public double GetCValue { get; set; }
        public string GetBook { get; set; }
        public int GetDebt { get; set; }
        public int GetCredit { get; set; }
        public int GetAccDis { get; set; }
        public double GetTotDis { get; set; }
        public double GetTotDis2 { get; set; }
        public int GetGNo { get; set; }
        public int GetLic { get; set; }
        public double GetMyNum { get; set; }
        public int GetHowBill { get; set; }
        public double GetMatTotal { get; set; }
        public int GetMatCnt { get; set; }
        public double GetRate { get; set; }
        public double GetProfit { get; set; }
        public double GetPayment { get; set; }
        public int GetSnd { get; set; }
        public int GetOrderID { get; set; }
        public int GetDRNoteID { get; set; }
        public string GetDueDate { get; set; }
        public int GetTaxID { get; set; }
        public double GetTaxTotal { get; set; }
        public double GetTaxRate { get; set; }
        public double GetTaxLtotal { get; set; }
        public double GetTaxMtotal { get; set; }
        public int GetTax { get; set; }
        public int GetProjId { get; set; }
        public string GetOfficeOrder { get; set; }
        public string GetDateOrder { get; set; }
        public double GetCostOrder { get; set; }
        public string GetNumOrder { get; set; }
        public string GetLocOrder { get; set; }
        public string GetCSName { get; set; }
        public int GetCSID { get; set; }
        public int GetCSAID { get; set; }
        public string GetCSAddress { get; set; }
        public string GetCSEmail { get; set; }
        public string GetCSPhone1 { get; set; }
        public string GetCSPhone2 { get; set; }
        public string GetCSFax { get; set; }
        public string GetSName { get; set; }
        public string GetDName { get; set; }
        public int GetOpt { get; set; }
        public string GetCard { get; set; }
        public int GetPropID { get; set; }
        public int GetPropAccDC { get; set; }
        public string GetUserInvName { get; set; }
        public int GetPrintCnt { get; set; }
        public int GetEditCnt { get; set; }
        public int GetIsClose { get; set; }
        public int GetBranchID { get; set; }
        public double GetSalePrice { get; set; }
        public string GetC_Time { get; set; }
        public int GetNoEntry { get; set; }
        public int GetDelegateID { get; set; }
        public int GetSPointID { get; set; }
        public int GetSPid { get; set; }
        public string GetSPno { get; set; }
        public string GetSPbook { get; set; }
        public string GetSPdate { get; set; }
        public int GetSPUid { get; set; }
        public string GetSPUna { get; set; }
        public string GetSPrecDate { get; set; }
        public double GetSPpaid { get; set; }
        public string GetSPcomp { get; set; }
        public int GetSPtype { get; set; }
        public string GetSPcardNum { get; set; }
        public int GetSPprintCnt { get; set; }
        public int GetSPeditCnt { get; set; }
        public bool GetSPwithSalePoint { get; set; }
        public double GetSPpaidRet { get; set; }
        public double GetSPPaid1 { get; set; }
        public double GetSPPaid2 { get; set; }
        public double GetSPPaid3 { get; set; }
        public double GetSPPaid21 { get; set; }
        public double GetSPPaid22 { get; set; }
        public double GetSPPaid23 { get; set; }
        public int GetSPcid1 { get; set; }
        public int GetSPcid2 { get; set; }
        public double GetSPcv1 { get; set; }
        public double GetSPcv2 { get; set; }
        public double GetSPret1 { get; set; }
        public double GetSPret2 { get; set; }
        public string GetBrand { get; set; }
        public string GetSeason { get; set; }
        public string GetDept { get; set; }
        public string GetOrd { get; set; }
        public string GetGoods { get; set; }
        public double GetAddPcent { get; set; }
        public double GetDisPcent { get; set; }
        public double GetAddtot { get; set; }
        public double GetDistot { get; set; }
        public double GetDistot2 { get; set; }
        public double GetPc1 { get; set; }
        public double GetPc2 { get; set; }
        public double GetComPcent { get; set; }
        public double GetComTot { get; set; }
        public double GetAddVal { get; set; }
        public int GetAIDcomp { get; set; }
        public int GetAIDsuq { get; set; }
        public double GetPComp { get; set; }
        public double GetPSuq { get; set; }
        public double GetVComp { get; set; }
        public double GetVSuq { get; set; }
        public int GetPropOpt { get; set; }
        public int GetRetInv_ID { get; set; }
        public int GetIsPending { get; set; }
        /// <summary>
        /// QrCode64, the Vat members and MyVersion lack the Get prefix. Property names are both
        /// SQLite column names and JSON keys, and Newtonsoft matches keys without regard to case by
        /// default while System.Text.Json does not. After a rename, rows written under the old name
        /// are no longer read into the property.
        /// </summary>
        public string QrCode64 { get; set; }
        public int GetCntRows { get; set; }
        public bool GetSty { get; set; }
        public string GetUna { get; set; }
        public string GetCmp { get; set; }
        public int GetAmd { get; set; }
        public string GetApn { get; set; }
        public int GetFUserID { get; set; }
        public int GetTUserID { get; set; }
        public int GetDState { get; set; }
        public string GetDrem { get; set; }
        public double GetPOS_Payment { get; set; }
        public double GetPOS_Returned { get; set; }
        public double GetPOS_Visa { get; set; }
        public double GetPOS_Banks { get; set; }
        public int GetSubNum { get; set; }
        public double GetPOS_Bonus { get; set; }
        public int GetInsuranceID { get; set; }
        public double GetInsuranceDis { get; set; }
        public string GetInsuranceTXT { get; set; }
        public string GetInsuranceCompany { get; set; }
        /*على حساب*/
        public double GetInvMtot { get; set; }
        /// <summary>
        /// From GetInvMtot on, many members repeat earlier ones under an Inv prefix, such as
        /// GetInvNum beside GetINum, GetInvBook beside GetBook and GetInvProjID beside GetProjId.
        /// Nothing here links the two sets, so writing one leaves the other unchanged.
        /// </summary>
        public int GetInvCID { get; set; }
        public string GetInvNum { get; set; }
        public string GetInvDoc { get; set; }
        public string GetInvRm { get; set; }
        public double GetInvCv { get; set; }
        public double GetInvCv_Main { get; set; }
        public string GetInvBook { get; set; }
        /// <summary>
        /// GetInvMyNum is int, whereas GetMyNum is double. Copying GetMyNum across needs an
        /// explicit cast, which drops the fraction, so 12.7 becomes 12.
        /// </summary>
        public int GetInvMyNum { get; set; }
        public string GetInvDName { get; set; }
        public string GetInvSName { get; set; }
        public string GetInvDue { get; set; }
        public string GetInvAName { get; set; }
        public int GetInvHowID { get; set; }
        public double GetInvTot { get; set; }
        public int GetInvTaxID { get; set; }
        public string GetInvOfficeOrder { get; set; }
        /// <summary>
        /// GetInvCostOrder is a string, while its counterpart GetCostOrder is double. Moving a
        /// value between them needs a parse or a format step, and text that does not parse as a
        /// number has no double form.
        /// </summary>
        public string GetInvCostOrder { get; set; }
        public string GetInvNumOrder { get; set; }
        public string GetInvLocOrder { get; set; }
        public string GetInvDateOrder { get; set; }
        public string GetInvDt { get; set; }
        public int GetInvProjID { get; set; }
        public double GetInvProfit { get; set; }
        public int GetInvPropOpt { get; set; }
        public int GetInvPropOpt2 { get; set; }
        public int GetInvPropOpt3 { get; set; }
        public int GetInvPropOpt4 { get; set; }
        public int GetInvPropOpt5 { get; set; }
        public int GetInvDebt { get; set; }
        public int GetInvCredit { get; set; }
        public int GetAIDVisa { get; set; }
        public int GetAIDBank { get; set; }
        public double GetLvisa { get; set; }
        public double GetLbank { get; set; }
        public int GetIsInOut { get; set; }
        public int GetNewPrice { get; set; }
        public double GetNetTot { get; set; }
        public double GetTotTax { get; set; }
        public int GetTpRet { get; set; }
        public double GetcBonus { get; set; }
        public double GetrBonus { get; set; }
        public double GetrBonus2 { get; set; }
        public int GetSessionID { get; set; }
        public string GetCSTaxNum { get; set; }
        public string GetApiCode { get; set; }
        public string GetApiNumber { get; set; }
        public string VatPoBox { get; set; }
        public string VatBuildNo { get; set; }
        public string VatBuildAddNo { get; set; }
        public string VatCRN { get; set; }
        public string VatStreetName { get; set; }
        public string VatCityName { get; set; }
        public string VatDistrictName { get; set; }
        public string VatIdentityNumber { get; set; }
        public string MyVersion { get; set; }
    }
    #endregion

    #region حركات الحساب
    /// <summary>
    /// حركات الحساب
    /// </summary>
    public class VisMatMoves
    {
        /// <summary>
        /// Auto-increment int key. Leave ID at 0 on a new line; SQLite assigns the next number on
        /// insert and sqlite-net writes it back into ID, so a line has its identity only after its
        /// first insert.
        /// </summary>
        [PrimaryKey,AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Same name and type as the invoice key, but with no initializer, so it holds whatever the
        /// caller assigns. It is not this table's key, and several lines may share one value.
        /// </summary>
        public System.Guid GetGUID { get; set; }
        public int GetMAcc1 { get; set; }
        public int GetMAcc2 { get; set; }
        public int GetMAcc3 { get; set; }
        public int GetMAcc4 { get; set; }
        public int GetMAcc5 { get; set; }
        public int GetMAcc6 { get; set; }
        public int GetVID { get; set; }
        public int GetMID { get; set; }
        public int GetIID { get; set; }
        public int GetItype { get; set; }
        public string GetINum { get; set; }
        public int GetWID { get; set; }
        public int GetWIDout { get; set; }
        public int GetAID { get; set; }
        public string GetVdate { get; set; }
        public int GetUID { get; set; }
        public string GetBook { get; set; }
        public double GetQuant { get; set; }//الكمية
        public double QtyDelivery { get; set; }//كمية محسوسة
        public double QtyRemaining { get; set; }//كمية متبقية
        /// <summary>
        /// GetPrice, GetLPrice and GetMPrice follow the same plain, L and M naming as the invoice
        /// totals GetTotal, GetLTotal and GetMTotal. No computation here ties one of them to
        /// another.
        /// </summary>
        public double GetPrice { get; set; }
        public double GetLPrice { get; set; }
        public double GetMPrice { get; set; }
        public int GetOrderID { get; set; }
        public int GetProjId { get; set; }
        public int GetProjID1 { get; set; }
        public double GetProfit { get; set; }
        public int GetUnit { get; set; }
        public double GetCu { get; set; }
        public string GetDoc { get; set; }
        /// <summary>
        /// GetExpDate is a string and GetExpDate2 is an int; likewise GetOrderDate is an int and
        /// GetVdate a string. These columns take whatever the caller stores, so the text format and
        /// the meaning of the ints are set by the code that fills them.
        /// </summary>
        public string GetExpDate { get; set; }
        public int GetOrd { get; set; }
        public double GetRate { get; set; }
        public double GetDis { get; set; }
        public int GetMode { get; set; }
        public int GetTaxID { get; set; }
        public double GetTaxTotal { get; set; }
        public double GetTaxRate { get; set; }
        public double GetWeight { get; set; }
        public double GetWeightPrice { get; set; }
        public double GetWidth { get; set; }
        public double GetLength { get; set; }
        public double GetHeight { get; set; }
        public double GetVolume { get; set; }
        public int GetOpt1 { get; set; }
        public int GetOpt2 { get; set; }
        public int GetLic { get; set; }
        public string GetNote { get; set; }
        public string GetTag { get; set; }
        public double GetCh { get; set; }
        /// <summary>
        /// GetTot here and GetTotal further down are separate columns. The class computes neither
        /// from quantity and price, so the caller has to keep them in step.
        /// </summary>
        public double GetTot { get; set; }
        public int GetAIDpurchase { get; set; }
        public int GetAIDpurchRet { get; set; }
        public int GetAIDsale { get; set; }
        public int GetAIDsaleRet { get; set; }
        public int GetAIDinv { get; set; }
        public int GetAIDCost { get; set; }
        public int GetAID1 { get; set; }
        public int GetAid2 { get; set; }
        public int GetIsOk { get; set; }
        public int GetIsDelete { get; set; }
        public double GetPrice2 { get; set; }
        public double GetPrice3 { get; set; }
        public double GetLread { get; set; }
        public double GetCread { get; set; }
        public int GetcOpt2 { get; set; }
        public double GetAddPcent { get; set; }
        public double GetDisPcent { get; set; }
        public double GetAddtot { get; set; }
        public double GetDistot { get; set; }
        public double GetMax { get; set; }
        public double GetMin { get; set; }
        public double GetCPrice { get; set; }
        public double GetLCprice { get; set; }
        public double GetPrice1 { get; set; }
        public int GetMatGrp { get; set; }
        public int GetSupID { get; set; }
        public int GetDesId { get; set; }
        public string GetTect { get; set; }
        public double GetDesPrice { get; set; }
        public string GetFPrnt { get; set; }
        public int GetIIgnore { get; set; }
        public int GetPropOpt3 { get; set; }
        public int GetPropOpt4 { get; set; }
        public int GetPropOpt5 { get; set; }
        public int GetcAid { get; set; }
        public int GetExpDate2 { get; set; }
        public int GetOrderDate { get; set; }
        public int GetRDNote { get; set; }
        public int GetOrderOrd { get; set; }
        public string GetSubCode { get; set; }
        public int GetPlan { get; set; }
        public string GetInvRentFDate { get; set; }
        public string GetInvRentTDate { get; set; }
        public int GetMatAcc { get; set; }
        public int GetMyNum { get; set; }
        public int GetSubCodeID { get; set; }
        public double GetSalePrice { get; set; }
        public double GetSalePrice2 { get; set; }
        public int GetMatKind { get; set; }
        public int GetAcc2 { get; set; }
        public double GetVol2 { get; set; }
        public double GetPer2 { get; set; }
        public int GetAcc3 { get; set; }
        public double GetVol3 { get; set; }
        public double GetPer3 { get; set; }
        public string GetANa { get; set; }
        public string GetENa { get; set; }
        public string GetNum { get; set; }
        public string GetCode { get; set; }
        public string GetLoc { get; set; }
        public string GetUANa { get; set; }
        public string GetUENa { get; set; }
        public string GetUANa2 { get; set; }
        public string GetUENa2 { get; set; }
        public string GetUANa3 { get; set; }
        public string GetUENa3 { get; set; }
        public string GetDesc { get; set; }
        public double GetExp1 { get; set; }
        public double GetExp2 { get; set; }
        public double GetExp3 { get; set; }
        public double GetExp4 { get; set; }
        public int GetVidIn { get; set; }
        public int GetVidOut { get; set; }
        public string GetVIDcode { get; set; }
        public int GetColorID { get; set; }
        public int GetSizeID { get; set; }
        public double GetMatBalance { get; set; }
        public double GetPrice01 { get; set; }
        public double GetPrice02 { get; set; }
        public double GetPrice03 { get; set; }
        public double GetPrice04 { get; set; }
        public string GetSuppCode { get; set; }
        public int GetPQ1 { get; set; }
        public int GetPQ2 { get; set; }
        public int GetPQ3 { get; set; }
        public string GetFoto { get; set; }
        public double GetInsurancePer { get; set; }
        public double GetBonus { get; set; }
        public double GetDisLs2 { get; set; }
        public double GetDisLs3 { get; set; }
        public double GetPrz1 { get; set; }
        public double GetPrz2 { get; set; }
        public double GetPrz3 { get; set; }
        public double GetPrz4 { get; set; }
        public double GetTaxRateLn { get; set; }
        public double GetDis2 { get; set; }
        public int GetClassTax { get; set; }
        public int GetMatTax { get; set; }
        public int GetTermTax { get; set; }
        /// <summary>
        /// GetItemName and GetUnitName sit beside ItemName and UnitName a few lines below. They are
        /// distinct properties and columns, and setting one pair leaves the other unchanged.
        /// </summary>
        public string GetItemName { get; set; }
        public string GetUnitName { get; set; }
        public double GetTotal { get; set; }
        public string ItemName { get; set; }
        public string UnitName { get; set; }
        public bool PriceIncludeTax { get; set; }
        public int GetMatClass { get; set; }
        public double RowProfit { get; set; }
        /// <summary>
        /// JSON text kept in a plain string column. Nothing here parses or checks it, so malformed
        /// text is stored as is and fails only when a reader deserializes it.
        /// </summary>
        public string SerialJSON { get; set; }
        public string GetXCenter { get; set; }
        /// <summary>
        /// Typed string, unlike GetGUID, so the text is not checked as a Guid. Comparing it with a
        /// Guid value needs Guid.Parse or ToString, whose default form is 32 lowercase hex digits
        /// in hyphen-separated groups.
        /// </summary>
        public string LnGuid { get; set; }

        /// <summary>
        /// The document types (IType) the invoice save compares a line with. Each member holds
        /// the type whose handling the save gives it: 20 purchase and 42 receipt set the serial's
        /// incoming document, 22 sale and 43 delivery its outgoing one, 21 and 23 are the returns
        /// that update the returned quantity of their source invoice. The other members take a
        /// type of the same stock direction (in: 34, 38, 40; out: 35, 39, 41).
        /// </summary>
        public enum MatInvType
        {
            /// <summary>
            /// The values are explicit and not contiguous (20–23, 34–35, 38–43), so casting
            /// GetItype or GetIType to this enum never fails: (MatInvType)30 yields an unnamed
            /// value, and Enum.IsDefined tells the two cases apart. Because it is nested, code
            /// outside this class names it VisMatMoves.MatInvType.
            /// </summary>
            Purchase = 20,
            BayReturn = 21,
            SaleReturn = 22,
            ReqIn = 23,
            Produce = 34,
            MaterialRequestxx = 35,
            Sale = 38,
            PackingReturn = 39,
            SaleReq = 40,
            BayReq = 41,
            MatOut_DecreaseStock = 42,
            MatIn_IncreaseStock = 43
        }
    }
    #endregion 

    #region Classes
    #region فواتير استلام الشيكات كتاب
    /// <summary>
    /// فواتير استلام الشيكات كتاب
    /// </summary>
    public class VisInvoiceCheckPartsInfo
    {
        /// <summary>
        /// Unlike VisInvoiceInfo, this class has no primary-key attribute, so nothing here ties an
        /// object to one stored row. GetIcId and GetIid are plain ints.
        /// </summary>
        public int GetIcId { get; set; }
        public int GetIid { get; set; }
        public string GetINum { get; set; }
        /// <summary>
        /// GetIcDate is the only DateTime in this class; GetCheckDate, GetDueDate and GetSdate are
        /// strings with no format enforced.
        /// </summary>
        public DateTime GetIcDate { get; set; }
        public int GetItype { get; set; }
        public string GetIBook { get; set; }
        /// <summary>
        /// Two sets of three amounts, with different casing: GetMtotal in the first set and
        /// GetMTotal2 in the second. A case-sensitive JSON reader does not fill GetMTotal2 from a
        /// key spelled GetMtotal2.
        /// </summary>
        public double GetTotal { get; set; }
        public double GetLtotal { get; set; }
        public double GetMtotal { get; set; }
        public int GetCID { get; set; }
        public string GetBook { get; set; }
        public int GetAID { get; set; }
        public string GetBank { get; set; }
        public string GetCard { get; set; }
        public int GetIsCheck { get; set; }
        public int GetIsCheck2 { get; set; }
        public int GetSID { get; set; }
        public int GetOrd { get; set; }
        public double GetTotal2 { get; set; }
        public double GetLtotal2 { get; set; }
        public double GetMTotal2 { get; set; }
        public int GetTp { get; set; }
        public int GetLic { get; set; }
        public string GetNote { get; set; }
        public string GetTag { get; set; }
        public string GetIcNum { get; set; }
        public double GetCValue { get; set; }
        public int GetMyNum { get; set; }
        public string GetCheckNo { get; set; }
        public string GetCheckDate { get; set; }
        public int GetProjId { get; set; }
        public string GetDueDate { get; set; }
        public int GetPropID { get; set; }
        public int GetWithEnt { get; set; }
        public int GetChkTp { get; set; }
        public int GetAIDdebt { get; set; }
        public int GetAIDcredit { get; set; }
        public int GetGNo { get; set; }
        public int GetGID { get; set; }
        public string GetDoc { get; set; }
        public string GetSdate { get; set; }
        public int GetChkPropID { get; set; }
        /// <summary>
        /// GetIsColl is bool while GetIsCheck and GetIsCheck2 are int, so the int flags can hold
        /// any integer and the bool only two values.
        /// </summary>
        public bool GetIsColl { get; set; }
    }
    #endregion

    #region فواتير قسائم الخصومات
    /// <summary>
    /// فواتير قسائم الخصومات
    /// </summary>
    public class VisPropInvoiceList
    {
        /// <summary>
        /// A flat record of ints and strings with no key attribute. MatAcc1 to MatAcc6 line up with
        /// GetMatAcc1 to GetMatAcc6 on VisInvoiceInfo. AIDcomp, AIDsuq, AIDBank and AIDVisa share
        /// their names, minus the Get prefix, with members there.
        /// </summary>
        public int PRID { get; set; }
        public int ZPRID { get; set; }
        public string PRnum { get; set; }
        public string ANa { get; set; } //for currency Name
        public string ENa { get; set; }
        public string SANa { get; set; }
        public string SENa { get; set; }
        public string Book { get; set; }
        public string Fnum { get; set; }
        public int CID { get; set; }
        public int TP { get; set; }
        /// <summary>
        /// Price is an int here, whereas VisCurrencyInfo.Price is double. Assigning a double needs
        /// a cast that drops the fraction, so 1.5 becomes 1.
        /// </summary>
        public int Price { get; set; }
        public int WID { get; set; }
        public string SName { get; set; }
        public string DName { get; set; }
        public int Opt1 { get; set; }
        public int Opt2 { get; set; }
        public int Opt3 { get; set; }
        public int Opt4 { get; set; }
        public int Opt5 { get; set; }
        public int Opt6 { get; set; }
        public int Opt7 { get; set; }
        public int Opt8 { get; set; }
        public int Opt9 { get; set; }
        public int ToUser { get; set; }
        /// <summary>
        /// The only Get-prefixed member in this class, so its JSON key and column name follow a
        /// different pattern from its neighbours.
        /// </summary>
        public int GetIsPending { get; set; }
        public int AIDmat { get; set; }
        public int AIDdis { get; set; }
        public int AIDadd { get; set; }
        public int AIDbox { get; set; }
        public int AIDcost { get; set; }
        public int AIDinv { get; set; }
        public int AIDsale { get; set; }
        public int AIDpurchase { get; set; }
        public int AIDtax { get; set; }
        public int TaxID { get; set; }
        public double TaxRate { get; set; }
        public int ProjID { get; set; }
        public string rptFile { get; set; }
        public string rptFile2 { get; set; }
        public string rptFile3 { get; set; }
        public string rptFile4 { get; set; }
        public string rptFile5 { get; set; }
        public string rptFile6 { get; set; }
        public string rptFile7 { get; set; }
        public string rptEmail { get; set; }
        public int AIDpay { get; set; }
        public int AIDBank { get; set; }
        public int AIDVisa { get; set; }
        public int AIDcomp { get; set; }
        public int AIDsuq { get; set; }
        public int AccDes { get; set; }
        public int MaxDis { get; set; }
        public int MatAcc1 { get; set; }
        public int MatAcc2 { get; set; }
        public int MatAcc3 { get; set; }
        public int MatAcc4 { get; set; }
        public int MatAcc5 { get; set; }
        public int MatAcc6 { get; set; }
        public int AIDTaxLn { get; set; }
        public int BranchID { get; set; }
        public int Short1 { get; set; }
        public int GetHowBill { get; set; }
        public string PrnHeader { get; set; }
        public string PrnFooter { get; set; }
    }
    #endregion

    #region العملات
    /// <summary>
    /// العملات
    /// </summary>
    public class VisCurrencyInfo
    {
        /// <summary>
        /// IsMain and IsLocal are ints rather than bools, so they can hold any integer. When the
        /// value is 2, a check against 1 and a check against non-zero disagree.
        /// </summary>
        public int CID { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public string FullName { get; set; }
        public string Code { get; set; }
        public string SubNa { get; set; }
        public int SubCnt { get; set; }
        public double Price { get; set; }
        public int IsMain { get; set; }
        public int IsLocal { get; set; }
        public string SANa { get; set; }
        public string SENa { get; set; }
        public string SubEa { get; set; }
    }
    #endregion

    #region حسابات دفتر الاستاذ
    /// <summary>
    /// حسابات دفتر الاستاذ
    /// </summary>
    public class VisAccountDef
    {
        /// <summary>
        /// An int id, a name, a note and a branch id. BranchId has the same type as GetBranchID on
        /// VisInvoiceInfo and VisOrdersInfo, but no code here links them.
        /// </summary>
        public int Aid { get; set; }
        public string ANa { get; set; }
        public string Note { get; set; }
        public int BranchId { get; set; }
    }
    #endregion

    #region الخواص
    /// <summary>
    /// الخواص
    /// </summary>
    public class VisPropertyInfo
    {
        /// <summary>
        /// VisPropertyInfo, VisInvPropertyInfo, VisEntPropertyInfo and VisOrdPropertyInfo start
        /// with the same six members, and only this class and VisOrdPropertyInfo add Opt1 to Opt3.
        /// They share no base class or interface, so a List&lt;VisPropertyInfo&gt; cannot stand in
        /// for a List&lt;VisInvPropertyInfo&gt;, and data moves between them member by member.
        /// </summary>
        public int GetId { get; set; }
        public int GetZprid { get; set; }
        public string GetAna { get; set; }
        public string GetEna { get; set; }
        public int GetTp { get; set; }
        public string FullName { get; set; }
        public int Opt1 { get; set; }
        public int Opt2 { get; set; }
        public int Opt3 { get; set; }
    }
    #endregion

    #region خواص الفواتير فقط
    /// <summary>
    /// خواص الفواتير فقط
    /// </summary>
    public class VisInvPropertyInfo
    {
        /// <summary>
        /// Holds the first six members of VisPropertyInfo, without Opt1 to Opt3. A JSON object that
        /// has Opt fields still reads into this class with those fields dropped, since both JSON
        /// libraries skip unknown keys by default.
        /// </summary>
        public int GetId { get; set; }
        public int GetZprid { get; set; }
        public string GetAna { get; set; }
        public string GetEna { get; set; }
        public int GetTp { get; set; }
        public string FullName { get; set; }
    }
    #endregion

    #region خواص قيود اليومية فقط
    /// <summary>
    /// خواص قيود اليومية فقط
    /// </summary>
    public class VisEntPropertyInfo
    {
        /// <summary>
        /// Member for member the same as VisInvPropertyInfo, differing only in type name.
        /// sqlite-net names tables after the class by default, so the two get separate tables,
        /// while JSON readers fill them alike.
        /// </summary>
        public int GetId { get; set; }
        public int GetZprid { get; set; }
        public string GetAna { get; set; }
        public string GetEna { get; set; }
        public int GetTp { get; set; }
        public string FullName { get; set; }
    }
    #endregion

    #region خواص الطلبيات فقط
    /// <summary>
    /// خواص الطلبيات فقط
    /// </summary>
    public class VisOrdPropertyInfo
    {
        /// <summary>
        /// Same members as VisPropertyInfo, Opt1 to Opt3 included.
        /// </summary>
        public int GetId { get; set; }
        public int GetZprid { get; set; }
        public string GetAna { get; set; }
        public string GetEna { get; set; }
        public int GetTp { get; set; }
        public string FullName { get; set; }
        public int Opt1 { get; set; }
        public int Opt2 { get; set; }
        public int Opt3 { get; set; }
    }
    #endregion

    #region فواتير الطلبيات
    /// <summary>
    /// فواتير الطلبيات
    /// </summary>
    public class VisOrdersInfo
    {
        /// <summary>
        /// Same key scheme as VisInvoiceInfo.GetGUID: a fresh Guid on every construction. An order
        /// built with new refers to an existing row only once the stored key is copied into it.
        /// </summary>
        [PrimaryKey]
        public System.Guid GetGUID { get; set; } = System.Guid.NewGuid();
        public int GetOID { get; set; }
        /// <summary>
        /// [Ignore] leaves the VisOrderTafInfo lines out of the order table. With no initializer,
        /// Details is null until assigned, both on a new order and after a load.
        /// </summary>
        [Ignore]
        public List<VisOrderTafInfo> Details { get; set; }
        public string GetONum { get; set; }
        public int GetAID { get; set; }
        public int GetIsPending { get; set; }
        /// <summary>
        /// Two DateTime members. An unset one holds DateTime.MinValue, and nothing here orders
        /// them, so GetODate2 may fall before GetODate1.
        /// </summary>
        public DateTime GetODate1 { get; set; }
        public DateTime GetODate2 { get; set; }
        public int GetOtype { get; set; }
        /// <summary>
        /// Written in lower camel case without the Get prefix, while VisInvoiceInfo and
        /// VisPropInvoiceList use GetHowBill. Under case-sensitive JSON binding, a GetHowBill key
        /// does not fill this member.
        /// </summary>
        public int howBill { get; set; }
        public double GetTotal { get; set; }
        public double GetLtotal { get; set; }
        public double GetMtotal { get; set; }
        public double GetTotQuant { get; set; }
        public double GetTotWeight { get; set; }
        public string GetOdoc { get; set; }
        public int GetIsOrder { get; set; }
        public int GetIsFinish { get; set; }
        public string GetBook { get; set; }
        public int GetMyNum { get; set; }
        public int GetTp { get; set; }
        public int GetCID { get; set; }
        public string GetDName { get; set; }
        public string GetSName { get; set; }
        public string GetCName { get; set; }
        public int GetCustID { get; set; }
        public int GetSuppID { get; set; }
        public int GetPropID { get; set; }
        public int GetProjId { get; set; }
        public double GetDis { get; set; }
        public string GetNote { get; set; }
        public string GetTag { get; set; }
        public double GetCValue { get; set; }
        public int GetIsStop { get; set; }
        public int GetIsReady { get; set; }
        public string GetFPrnt { get; set; }
        public int GetIsInternal { get; set; }
        public int GetMatTransId { get; set; }
        public string GetMatTransTg { get; set; }
        public int GetBranchID { get; set; }
        public int GetFUserID { get; set; }
        public int GetTUserID { get; set; }
        public int GetDState { get; set; }
        public string GetDrem { get; set; }
        public int GetSessionID { get; set; }
        public int GetDelegateID { get; set; }
        public string MyVersion { get; set; }
        public int GetIsBlocked { get; set; }
        /// <summary>
        /// AgentName and Phone, like MyVersion above, lack the Get prefix, so their column names
        /// and JSON keys are exactly these names.
        /// </summary>
        public string AgentName { get; set; }
        public string Phone { get; set; }
    }
    #endregion
    #endregion
}

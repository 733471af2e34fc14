/*
 * Data shapes for a Xamarin.Forms client: order lines, payment vouchers with their entry lines,
 * voucher property settings, login and permission records, lookups, report rows, customer
 * locations and stock transfers. All are data holders with no methods apart from one constructor.
 * The classes that carry sqlite-net attributes can be stored through a SQLite connection:
 * [PrimaryKey] picks the row key and [Ignore] keeps list-valued properties out of the table.
 * Parent records hold child lists only in those ignored properties, so the children have to be
 * saved and reloaded on their own.
 */
using Acr.UserDialogs;
using SQLite;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;
using System.Text.Json;
using Newtonsoft.Json;
using lanreTor.Models;

namespace lanreTor
{
    #region Operations         
    /// <summary>
    /// One order line as a SQLite row: quantity, price, weight, dimension, account and tax fields
    /// for a single item, plus text fields. The row key is the integer ID. GetGUID is an ordinary
    /// column, and nothing on it makes it unique, so several rows can carry the same value.
    /// </summary>
    public class VisOrderTafInfo
    {
        /// <summary>
        /// With AutoIncrement, inserting a row whose ID is 0 lets SQLite assign the next number,
        /// and sqlite-net copies that number back into ID after Insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID  { get; set; }
        /// <summary>
        /// A plain Guid column, not the key. No attribute indexes it or makes it unique.
        /// </summary>
        public Guid GetGUID { get; set; }
        public int GetOTID { get; set; }
        public int GetOID { get; set; }
        public int GetMID { get; set; }
        public double GetQuant1 { get; set; }
        public double GetQuant2 { get; set;}
        public double GetQuant3 { get; set; }
        public double GetPrice { get; set; }
        public double GetLPrice { get; set; }
        public double GetMPrice { get; set; }
        public double GetWeight { get; set; }
        public double GetWeightPrice { get; set; }
        public int GetWID { get; set; }
        public int GetUID { get; set;}
        public double GetCu { get; set; }
        public int GetOrd { get; set; }
        public int GetLic { get; set;}
        public int GetProjId { get; set; }
        public int GetVID { get; set; }
        public int GetOpt1 { get; set; }
        public int GetOpt2 { get; set; }
        public string? GetNote { get; set; }
        public string? GetTag { get; set; }
        public int GetAcc2 { get; set; }
        public double GetVol2 { get; set; }
        public double GetPer2 { get; set; }
        public int GetAcc3 { get; set; }
        public double GetVol3 { get; set; }
        public double GetPer3 { get; set; }
        public int GetCn { get; set; }
        public int GetSz { get; set; }
        public string? GetFPrnt { get; set; }
        public int GetMatG { get; set; }
        public int GetMatOp { get; set; }
        public double GetWidth { get; set; }
        public double GetLength { get; set; }
        public double GetHeight { get; set; }
        public double GetVolume { get; set; }      
        public int GetRDate { get; set; }
        public string? GetSubCode { get; set; }
        public double GetCPrice { get; set; }
        public int GetOOid { get; set; }
        public int GetCostAcc { get; set; }
        public int GetPlanAcc { get; set; }
        public double GetCostPrice { get; set; }
        public string? GetRem2 { get; set; }
        public string? GetRem3 { get; set; }
        public string? GetNum { get; set; }
        public string? GetNa { get; set; }
        public string? GetNe { get; set; }
        public string? GetUna { get; set; }
        public string? GetCode { get; set; }
        public double GetPriceUp { get; set; }
        public double GetPriceDn { get; set; }
        public double GetPerUp { get; set; }
        public double GetPerDn { get; set; }
        public int GetMatAcc { get; set; }
        public double GetDis2 { get; set; }
        public int GetClassTax { get; set; }
        public double GetTaxRateLn { get; set; }
        /// <summary>
        /// A single text column. Any structured data has to be flattened into this string first,
        /// because the table stores it as one value.
        /// </summary>
        public string? SerialJSON { get; set; }
        /// <summary>
        /// Held as a string, while GetGUID above is a Guid, so comparing the two needs a
        /// conversion.
        /// </summary>
        public string? LnGuid { get; set; }
    }
    /// <summary>
    /// Header of a payment voucher: totals, discounts, cheque fields, invoice link, branch, plan,
    /// users, state and session. Its key is a Guid, not an auto-number, so a new instance already
    /// has a key before it is inserted. Its entry lines travel in Details, which is not a column.
    /// </summary>
    public class VisTakePaymentInfo
    {
        /// <summary>
        /// [Ignore] keeps Details out of the table. The list has no initializer, so it is null on a
        /// new object and after a row is loaded, until code assigns it. VisEntryDetailsInfo carries
        /// a Guid GetGUID column of its own.
        /// </summary>
        [Ignore]
        public List<VisEntryDetailsInfo> Details { get; set; }

        /// <summary>
        /// Guid.NewGuid() runs for every new instance, including ones that sqlite-net or a JSON
        /// reader create before setting stored values. A loaded key therefore replaces the
        /// generated one, and an object built by hand gets a fresh key each time.
        /// </summary>
        [PrimaryKey]
        public Guid GetGUID { get; set; } = Guid.NewGuid();
        public int GetPID { get; set; }
        public double GetTotal { get; set; }
        public double GetLtotal { get; set; }
        public double GetMtotal { get; set; }
        public int GetCID { get; set; }
        public string? GetPnum { get; set; }
        public string? GetPdoc { get; set; }
        /// <summary>
        /// The voucher date is a DateTime, but GetCheckDate further down is free text, so no date
        /// check is made on the cheque date here.
        /// </summary>
        public DateTime GetPDate { get; set; }
        public int GetGID { get; set; }
        public double GetDis { get; set; }
        /// <summary>
        /// sqlite-net stores bool columns such as this one and GetIsTrans as integers.
        /// </summary>
        public bool GetIsDel { get; set; }
        public bool GetIsTrans { get; set; }
        public string? GetNote { get; set; }
        public string? GetTag { get; set; }
        public double GetCValue { get; set; }
        public string? GetBook { get; set; }
        public int GetTp { get; set; }
        public int GetAcc181 { get; set; }
        public int GetAccDis { get; set; }
        public double GetTotDis { get; set; }
        public int GetGNo { get; set; }
        public int GetLic { get; set; }
        public int GetMyNum { get; set; }
        public int GetPropID { get; set; }
        public int GetProjId { get; set; }
        public string? GetCheckNo { get; set; }
        public string? GetCheckDate { get; set; }
        public string? GetBank { get; set; }
        public int GetInvID { get; set; }
        public int GetInvType { get; set; }
        public string? GetInvNum { get; set; }
        public string? GetInvBook { get; set; }
        public double GetLastPay { get; set; }
        public int GetBranchID { get; set; }
        public int GetPlanID { get; set; }
        public int GetFUserID { get; set; }
        public int GetTUserID { get; set; }
        public int GetDState { get; set; }
        public string? GetDrem { get; set; }
        public int GetSessionID { get; set; }
        public string? MyVersion { get; set; }
    }
    /// <summary>
    /// One accounting entry line: debit, credit and discount account ids, three total fields,
    /// currency and rate, invoice reference, plan, tax and term ids. Its key is its own auto-number
    /// ID, and GetGUID is a plain Guid column of the same type as VisTakePaymentInfo's key.
    /// VisTakePaymentInfo.Details holds a list of these lines.
    /// </summary>
    public class VisEntryDetailsInfo
    {   
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public Guid GetGUID { get; set; }
        public int GetEDID { get; set; }
        public int GetAIDdebt { get; set; }
        public int GetAIDcredit { get; set; }
        public int GetAIDdis { get; set; }
        public double GetTotal { get; set;}
        public double GetLtotal { get; set; }
        public double GetMtotal { get; set; }
        public int GetCID { get; set; }
        public int GetOrd { get; set; }
        public int GetEID { get; set; }
        public int GetEType { get; set; }
        public int GetEDtype { get; set; }
        public double GetDis { get; set; }
        public string? GetNote { get; set; }
        public string? GetTag { get; set; }
        public int GetLic { get; set; }
        public string? GetANo { get; set; }
        public string? GetANa { get; set; }
        public string? GetENa { get; set; }
        public string? GetdisAno { get; set; }
        public string? GetdisANa { get; set; }
        public string? GetdisENa { get; set; }
        public int GetIsFinal { get; set; }
        public int GetProjId { get; set; }
        public int GetASID { get; set; }
        public int GetInvType { get; set; }
        public string? GetInvNum { get; set; }
        public string? GetInvBook { get; set; }
        public double GetLastPay { get; set; }
        public int GetLColor { get; set; }
        public int GetPlanID { get; set;}
        /// <summary>
        /// If never set, this holds default(DateTime), which is DateTime.MinValue, and it is stored
        /// like any other date.
        /// </summary>
        public DateTime GetDt2 { get; set;}
        public int GetCID2 { get; set; }
        public double GetCid_Rate { get; set; }
        public int GetDelegateID { get; set; }
        public int GetMt { get; set; }
        public int GetAccount2 { get; set; }
        public int GetTaxID { get; set; }
        public int GetTermID { get; set; }
    }
    /// <summary>
    /// Settings record for one voucher property: number, names, book, option and field values,
    /// several account ids, report file names, print header and footer. The VisPropGridInfo rows
    /// that belong to it are kept in GetFldCol. It has no SQLite attributes.
    /// </summary>
    public class VisPropVoucherList
    {
        public int GetPRID { get; set; }
        public int GetZPRID { get; set; }
        public string? GetPRnum { get; set; }
        public string? GetANa { get; set;}
        public string? GetENa { get; set; }
        public string? GetSANa { get; set; }
        public string? GetSENa { get; set; }
        public string? GetBook { get; set; }
        public int GetTp { get; set; }
        public int GetOrd { get; set; }
        public int GetOpt1 { get; set; }
        public int GetOpt2 { get; set; }
        public int GetFld1 { get; set; }
        public int GetFld2 { get; set; }
        public int GetAIDdis { get; set; }
        public int GetAIDadd { get; set; }
        public int GetAIDbox { get; set; }
        public int GetAIDCost { get; set; }
        public string? GetFNum { get; set; }
        public int GetCID { get; set; }
        public int GetIsMain { get; set; }
        public int GetLic { get; set; }
        public string? GetNote { get; set; }
        public string? GetTag { get; set; }
        public int GetUserId { get; set; }
        public int GetProjId { get; set; }
        public int GetAIDEx { get; set; }
        public int GetAIDExCom { get; set; }
        public string? GetRptFile { get; set; }
        public string? GetRptFile1 { get; set; }
        public int GetProp_Hi { get; set; }
        public int GetBranchID { get; set; }
        public string? PrnHeader { get; set; }
        public string? PrnFooter { get; set; }
        /// <summary>
        /// A public field, not a property, and it is initialized, so it is non-null on a fresh
        /// object. Tools that read only properties skip it. System.Text.Json also ignores public
        /// fields unless IncludeFields is set, while Newtonsoft.Json includes them by default.
        /// </summary>
        public List<VisPropGridInfo> GetFldCol = new List<VisPropGridInfo>();
    }
    /// <summary>
    /// One entry of VisPropVoucherList.GetFldCol. GetPRID has the same name and type as the owning
    /// record's GetPRID, and GetIsShow is an int, not a bool.
    /// </summary>
    public class VisPropGridInfo
    {
        public int GetPGID { get; set; }
        public int GetPRID { get; set; }
        public int GetTp { get; set; }
        public int GetFld { get; set; }
        public int GetOrd { get; set; }
        public string? GetANa { get; set; }
        public string? GetENa { get; set; }
        public int GetOpt { get; set; }
        public int GetIsShow { get; set;}
        public string? GetTag { get; set;}
        public int GetWID { get; set;}
    }
    /// <summary>
    /// Flat voucher record with separate debit and credit account ids, cheque fields, a due date
    /// and an invoice link. Unlike VisTakePaymentInfo it has no SQLite attributes, no detail list,
    /// and a string GetGuid instead of a Guid key.
    /// </summary>
    public class VisTakePaySndInfo
    {
        public bool Style { get; set; }
        public string? GetGuid { get; set; }
        public int GetSID { get; set; }
        public double GetTotal { get; set; }
        public double GetLtotal { get; set; }
        public double GetMtotal { get; set; }
        public int GetCID { get; set; }
        public string? GetSNum { get; set; }
        public string? GetSdoc { get; set; }
        /// <summary>
        /// A DateTime, while GetCheckDate and GetDueDate below are strings.
        /// </summary>
        public DateTime GetSdate { get; set;}
        public int GetGID { get; set; }
        public double GetDis { get; set; }
        public bool GetIsDel { get; set;}
        public bool GetIsTrans { get; set; }
        public string? GetNote { get; set; }
        public string? GetTag { get; set; }
        public double GetCValue { get; set; }
        public string? GetBook { get; set; }
        public int GetTp { get; set; }
        public int GetAccDebt { get; set; }
        public int GetAccCredit { get; set; }
        public int GetAccDis { get; set; }
        public double GetTotDis { get; set;}
        public string? GetCheckNo { get; set; }
        public string? GetCheckDate { get; set; }
        public string? GetBank { get; set; }
        public int GetGNo { get; set; }
        public int GetLic { get; set; }
        public string? GetDueDate { get; set; }
        public int GetInvID { get; set; }
        public int GetInvType { get; set; }
        public string? GetInvNum { get; set; }
        public string? GetInvBook { get; set; }
        public int GetMyNum { get; set; }
        public int GetInvCRID { get; set; }
        public int GetProjId { get; set; }
        public int GetPropID { get; set; }
        public bool GetIsParts { get; set; }
        public bool GetIsExchange { get; set; }
        public int GetBranchID { get; set; }
        public int GetFUserID { get; set; }
        public int GetTUserID { get; set; }
        public int GetDState { get; set; }
        public string? GetDrem { get; set; }
        public int GetConID { get; set; }

    }
    /// <summary>
    /// Settings for an entry voucher property: account ids from GetAIDpay through GetAIDcost,
    /// options, invoice type and book, bank and card ids, and project, user and branch. It shares
    /// GetPRID, GetZPRID and the name fields with VisPropVoucherList but has no column list.
    /// </summary>
    public class VisPropEntryInfo
    {
        public int GetPRID { get; set; }
        public int GetZPRID { get; set; }
        public string? GetPRnum { get; set; }
        public string? GetANa { get; set; }
        public string? GetENa { get; set; }
        public string? GetSANa { get; set; }
        public string? GetSENa { get; set; }
        public string? GetBook { get; set; }
        public int GetTp { get; set; }
        public int GetAIDpay { get; set; }
        public int GetAIDtake { get; set; }
        public int GetAIDdis { get; set; }
        public int GetAIDadd { get; set; }
        public int GetAIDbox { get; set; }
        public int GetAIDcost { get; set; }
        public int GetOpt1 { get; set; }
        public int GetOpt2 { get; set; }
        public string? GetFNum { get; set; }
        public int GetCID { get; set; }
        public int GetIsMain { get; set; }
        public int GetInvTp { get; set; }
        public string? GetInvBook { get; set; }
        /// <summary>
        /// An int here, while the voucher classes keep GetBank as a string, so values cannot be
        /// copied across without a conversion.
        /// </summary>
        public int GetBank { get; set; }
        public int GetCard { get; set; }
        public int GetProjID { get; set; }
        public int GetUserID { get; set; }
        public int GetBranchID { get; set; }
    }
    /// <summary>
    /// State of the signed-in user: names, password, language, login time, one property id for each
    /// voucher kind, five option values, branch, company details, online mode, delegate id and
    /// client distance.
    /// </summary>
    public class VisLoginInfo
    {
        public int UID { get;set; }
        public string? ANa { get; set; }
        public string? ENa { get; set; }
        public string? Password { get; set; }
        public string? Language { get; set; }
        public DateTime LoginDate { get; set; }
        public int PaymentPropId { get; set; }
        public int ReceivePropId { get; set; }
        public int SalePropId { get; set; }
        public int RetSalePropId { get; set; }
        public int PurchasePropId { get; set; }
        public int OrderSalePropId { get; set; }
        public int OrderBuyPropId { get; set; }
        public int TransPropId { get; set; }
        public int BuyPropId { get; set; }
        public int RetBuyPropId { get; set; }
        public int RequistPropId { get; set; }
        /// <summary>
        /// Opt1 to Opt5 are 64-bit, unlike the int option fields elsewhere, so copying one into an
        /// int needs a range check first.
        /// </summary>
        public long Opt1 { get; set; }
        public long Opt2 { get; set; }
        public long Opt3 { get; set; }
        public long Opt4 { get; set; }
        public long Opt5 { get; set; }
        public bool IsLogin { get; set; }
        public int IsMain { get; set; }
        public int BranchID { get; set; }
        public string? MyCompany { get; set; }
        public string? MyVatNumber { get; set; }
        public string? MyAddress { get; set; }
        public int UserWorkOnline { get; set; }
        public int PropDelegateID { get; set; }
        public string? ClientDistance { get; set; }
    }
    /// <summary>
    /// Generic record with an id, a number, two dates, a face value, two text and two numeric
    /// slots, a location, a tag and a note.
    /// </summary>
    public class clsXXInfo
    {
        public int Id { get; set; }
        public int No { get; set; }
        public DateTime CloseDate { get; set; }
        public int Face { get; set; }
        public string? N_Txt1 { get; set; }
        public string? N_Txt2 { get; set; }
        public double N_Id1 { get; set; }
        public double N_Id2 { get; set; }
        public DateTime SetDate { get; set; }
        public int Loc { get; set; }
        public string? Tag { get; set; }
        public string? Note { get; set; }
        
    }
    /// <summary>
    /// Account lookup row: id, number, names, a display FullName, debit and credit amounts, type,
    /// paid flag and tax number. FullName is an ordinary property, and nothing here builds it from
    /// ANo or ANa.
    /// </summary>
    public class VisAccounts
    {
        public int Aid { get; set; }
        public string? ANo { get; set; }
        public string? ANa { get; set; }
        public string? ENa { get; set; }
        public string? FullName { get; set; }
        public double Debt { get; set; }
        public double Credit { get; set; }
        public int AType { get; set; }
        public int Paid { get; set; }
        public string? TaxNum { get; set; }
    }
    /// <summary>
    /// Links an item id Mid to a unit id Uid, with Cu, a price Prz, names and an order value Ord.
    /// </summary>
    public class VisMatUnits
    {
        public int Mid { get; set; }
        public int Uid { get; set; }
        public double Cu { get; set; }
        public string? uANa { get; set; }
        public string? uENa { get; set; }
        public string? FullName { get; set; }
        public double Prz { get; set; }
        public int Ord { get; set; }
    }
    public class VisUnits
    { 
        public int Uid { get; set; }
        public string? ANa { get; set; }
        public string? ENa { get; set; }
        public string? FullName { get; set; }
    }
    /// <summary>
    /// Warehouse row that ties a warehouse id Wid to an account id Aid, with names, branch and
    /// user.
    /// </summary>
    public class VisStocks
    {
        public int Wid { get; set; }
        public int Aid { get; set; }
        public string? ANo { get; set; }
        public string? ANa { get; set; }
        public string? ENa { get; set; }
        public string? FullName { get; set; }
        public string? Wna { get; set; }
        public int BranchID { get; set; }
        public int Uid { get; set; }
    }
    /// <summary>
    /// Settings for an order voucher property: names, book, warehouse, options, many account ids,
    /// billing mode, user, order type and branch.
    /// </summary>
    public class VisPropOrderList
    {
        public int PRID { get; set; }
        public int ZPRID { get; set; }
        public string? PRnum { get; set; }
        public string? ANa { get; set; }
        public string? ENa { get; set; }
        public string? SANa { get; set; }
        public string? SENa { get; set; }
        public string? Book { get; set; }
        public string? Fnum { get; set; }
        public int IsMain { get; set; }
        public int CID { get; set; }
        public int TP { get; set; }
        /// <summary>
        /// An int, so it can hold a setting or code but not a fractional amount.
        /// </summary>
        public int Price { get; set; }
        public int WID { get; set; }
        public string? SName { get; set; }
        public string? DName { get; set; }
        public int Opt1 { get; set; }
        public int Opt2 { get; set; }
        public int Opt3 { get; set; }
        public int AIDmat { get; set; }
        public int AIDdis { get; set; }
        public int AIDadd { get; set; }
        public int AIDbox { get; set; }
        public int AIDcost { get; set; }
        public int AIDinv { get; set; }
        public int AIDsale { get; set; }
        public int AIDpurchase { get; set; }
        public int AIDpay { get; set; }
        public int ProjID { get; set; }
        public int HowBill { get; set; }
        public int UserID { get; set; }
        public int OrderType { get; set; }
        public int BranchID { get; set; }
    }
    /// <summary>
    /// Version record: active flag, name, date, Guid, expiry date, and company, device and country
    /// names.
    /// </summary>
    public class VisVersionInfo
    {
        public int Id { get; set; }
        public int MyActive { get; set; }
        public string? MyName { get; set; }
        public DateTime MyDate { get; set; }
        public Guid GetGuid { get; set; }
        /// <summary>
        /// If never set, this is DateTime.MinValue, which compares earlier than any real date.
        /// </summary>
        public DateTime ExpDate { get; set; }
        public string? Company { get; set; }
        public string? DevName { get; set; }
        public string? CountryName { get; set; }
    }
    /// <summary>
    /// Links a user UID to an account AID, with the account type and an order.
    /// </summary>
    public class VisUsersAccounts
    {
        public int UAID { get; set; }
        public int UID { get; set; }
        public int AID { get; set; }
        public int AType { get; set; }
        public int Ord { get; set; }
    }
    /// <summary>
    /// Links a user UID to a TID, with an option value and a permission type.
    /// </summary>
    public class VisUsersPermission
    {
        public int PUID { get; set; }
        public int UID { get; set; }
        public int TID { get; set; }
        public int Opt { get; set; }
        public int PType { get; set; }
    }
    /// <summary>
    /// Minimal id and text pair.
    /// </summary>
    public class VisLookup
    {
        public int Id { get; set; }
        public string? Text { get; set; }
    }
    /// <summary>
    /// Id and text pair extended with delegate, stock, requisition and branch ids. It does not
    /// derive from VisLookup.
    /// </summary>
    public class VisLookupUser
    {
        public int Id { get; set; }
        public string? Text { get; set; }
        public int DelegateID { get; set; }
        public int StockID { get; set; }
        public int RequistID { get; set; }
        public int BranchID { get; set; }
    }
    public class VisBranchPerm
    {
        public int Cid { get; set; }
        public int Tp { get; set; }
        public int Com { get; set; }
        public int Kind { get; set; }
        public int Lic { get; set; }
    }
    /// <summary>
    /// Report row: number and date as text, account, amount, discount and a Guid.
    /// </summary>
    public class VisReportData
    {
        public int Id { get; set; }
        public string? GetNumber { get; set; }
        /// <summary>
        /// Text, so sorting rows by this value orders them as strings, not as dates.
        /// </summary>
        public string? GetDate { get; set; }
        public string? GetAccount { get; set; }
        public double GetAmount { get; set; }
        public double GetDis { get; set; }
        public Guid GetGUID { get;set; }
    }
    /// <summary>
    /// Current figures for one customer: balance, discount and credit limits, contact and tax data,
    /// day count, coordinates, and unposted and remaining amounts.
    /// </summary>
    public class VisCurrentCustomerData
    {
        public int Id { get; set; }
        public double Balance { get; set; }
        public double MaxDiscount { get; set; }
        public double MaxCredit { get; set; }
        public string? Mobile { get; set; }
        public string? TaxNumber { get; set; }
        public int cDays { get; set; }
        /// <summary>
        /// Latitude and Longitude are strings here, while VisLocationPoint and
        /// VisCustomerLocationList hold doubles. Moving coordinates between them needs parsing, and
        /// parsing can fail on empty or badly formed text.
        /// </summary>
        public string? Latitude { get; set; }
        public string? Longitude { get; set; }
        public double Unposted { get; set; }
        public double ReMaining { get; set; }
    }
    /// <summary>
    /// One visit record: visit and delegate ids, customer id, number and name, date, time text,
    /// order, note, state, branch, location text, visit type and session.
    /// </summary>
    public class VisVisitDataInfo
    {
        public int Vid { get; set; }
        public int Did { get; set; }
        public int Aid { get; set; }
        public string? Number { get; set; }
        public string? Name { get; set; }
        public DateTime VDate { get; set; }
        public string? VTime { get; set; }
        public int Ord { get; set; }
        public string? Note { get; set; }
        public int State { get; set; }
        public int BranchID { get; set; }
        public string? Location { get; set; }
        public int vType { get; set; }


        public int DelegateID { get; set; }
        public int GetSessionID { get; set; }
        public string? MyVersion { get; set; }
    }
    #endregion

    #region Reports
    /// <summary>
    /// One ledger line for display. Balance, debit and credit are held as strings, along with a
    /// background colour string, so any arithmetic on them needs parsing first.
    /// </summary>
    public class clsLedger
    {
        public Guid IGuid { get; set; }
        public int GetIID { get; set; }
        public int GetID { get; set; }
        public string? GetBGColor { get; set; }
        public int GetTP { get; set; }
        public int GetAID { get; set; }
        public int GetPropId { get; set; }
        public string? GetBalance { get; set; }
        public string? GetDebit { get; set; }
        public string? GetCredit { get; set; }
        public string? GetDate { get; set; }
        public string? GetStatment { get; set; }
        public string? GetNumber { get; set; }
        public string? GetTransType { get; set; }
        public string? GetAccOpposite { get; set; }
        public string? GetNote { get; set; }
        public string? GetBranch { get; set; }
        public string? GetVat { get; set; }
        public string? GetCostCenter { get; set; }
        public string? GetPlan { get; set; }
        public string? MyNum { get; set; }
        public int cAid { get; set; }
    }
    /// <summary>
    /// Stock balance row for one item: id, code, number, name, unit name and a numeric balance.
    /// </summary>
    public class clsStockData
    {
        public int Mid { get; set; }
        public string? Code { get; set; }
        public string? Number { get; set; }
        public string? Name { get; set; }
        public string? UnitName { get; set; }
        public double Balance { get; set; }
    }
    /// <summary>
    /// Balance of one item in one warehouse, keyed by Wid.
    /// </summary>
    public class clsItemStockBalanceData
    {
        public int Wid { get; set; }
        public string? Name { get; set; }
        public string? Stock { get; set; }
        public double Balance { get; set; }
    }
    #endregion

    #region location 
    /// <summary>
    /// Numeric coordinates for one account id.
    /// </summary>
    public class VisLocationPoint
    {
        public int Aid { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
    /// <summary>
    /// Immutable: the get-only properties can only be set in the constructor, so each instance
    /// keeps the name and coordinates it was built with. There is no parameterless constructor, so
    /// generic code with a new() constraint cannot create it.
    /// </summary>
    public class VisLocationNamesPoint
    {
        public string Name { get; }
        public double Latitude { get; }
        public double Longitude { get; }

        /// <summary>
        /// Nothing here checks the range: values are stored as given, so a latitude such as 120
        /// passes through unchanged.
        /// </summary>
        public VisLocationNamesPoint(string name, double latitude, double longitude)
        {
            this.Name = name;
            Latitude = latitude;
            Longitude = longitude;
        }
    }
    /// <summary>
    /// A customer row for location lists: id, name, balance, distance text and coordinates.
    /// </summary>
    public class VisCustomerLocationList
    {
        public int GetCid { get; set; }
        public string? GetName { get; set; }
        public double GetBalance { get; set; }
        /// <summary>
        /// Text, so sorting the list by it compares strings: "10" sorts before "9".
        /// </summary>
        public string? GetDistance { get; set; }
        public double GetLatitude { get; set; }
        public double GetLongitude { get; set; }
    }
    #endregion

    #region clsMatTransferInO
    /// <summary>
    /// Header of a stock transfer: totals, number and document, dates, account ids, two project
    /// fields, two branch fields, users, delivery state and pending flag. Its lines and serials are
    /// held in GetMats_LS and GetMatSerials. Both are [Ignore], so neither is a column, and both
    /// stay null until assigned.
    /// </summary>
    public class clsMatTransferInfo
    {
        public int GetRID { get; set; }
        public double GetTotal { get; set; }
        public double GetLtotal { get; set; }
        public double GetMtotal { get; set; }
        public double TotDelivery { get; set; }
        public string? GetRNo { get; set; }
        public string? GetRDoc { get; set; }
        public int GetCID { get; set; }
        public double GetMatTotal { get; set; }
        public DateTime GetRDate { get; set; }
        public DateTime GetITime { get; set; }
        public int GetMatCnt { get; set; }
        public int GetAIDNum { get; set; }
        public int GetAIDdebt { get; set; }
        public int GetAIDcredit { get; set; }
        public string? GetBook { get; set; }
        public double GetPayment { get; set; }
        public int GetIID { get; set; }
        public int GetItype { get; set; }
        public int GetOrderID { get; set; }
        public int GetProjID1 { get; set; }
        public int GetProjID2 { get; set; }
        public int GetGID { get; set; }
        public int GetGNo { get; set; }
        public int GetWithEntry { get; set; }
        public int GetIsDelete { get; set; }
        public int GetIsPost { get; set; }
        public int GetMyNum { get; set; }
        public double GetCValue { get; set; }
        public int GetLic { get; set; }
        public string? GetNote { get; set; }
        public string? GetTag { get; set; }
        public int GetPropID { get; set; }
        /// <summary>
        /// The kind of property movement; "TT" is a stock transfer.
        /// </summary>
        public string? TypeCode { get; set; }
        public int GetOpt1 { get; set; }
        public int GetBranchID1 { get; set; }
        public int GetBranchID2 { get; set; }
        public int GetFUserID { get; set; }
        public int GetTUserID { get; set; }
        public int GetTUserID2 { get; set; }
        public int GetDState { get; set; }
        public string? GetDrem { get; set; }
        /// <summary>
        /// A string, unlike the Guid keys of VisTakePaymentInfo and VisOrderTafInfo.
        /// </summary>
        public string? GetGUID { get; set; }
        public string? XCenter { get; set; }
        public int GetIsPending { get; set; }
        public int howBill { get; set; }
        public int GetWid { get; set; }
        [Ignore]
        public List<clsMatTransferDetailsInfo> GetMats_LS { get; set; }
        [Ignore]
        public List<clsMatSerial> GetMatSerials { get; set; }

        public int GetSessionID { get; set; }
        public string? MyVersion { get; set; }
    }

    /// <summary>
    /// A stock transfer line: a VisMatMoves line with the transfer's own fields (tblMatTransferTaf).
    /// </summary>
    public class clsMatTransferDetailsInfo : VisMatMoves
    {
        /// <summary>
        /// Same name and type as clsMatTransferInfo.GetRID, and the header keeps these lines in
        /// GetMats_LS.
        /// </summary>
        public int GetRID { get; set; }
        public int GetTtid { get; set; }
        public int GetWidIn { get; set; }
        public int GetWidOut { get; set; }
        public int GetWidWay { get; set; }
        public int GetProjID2 { get; set; }
        public int GetOOid { get; set; }
    }
    #endregion
}

// VisMobileCustomer.cs: the customer (account) master as the app keeps it locally and in its
// lists, with the address fields the e-invoice QR and print need.
using System;
using SQLite;

namespace lanreTor.Models
{
    #region العملاء
    /// <summary>
    /// A customer account (tblCustSupp joined to tblAccounts). Stored in the local SQLite copy;
    /// Id is the row id the local store looks up by, Aid the account the documents post to.
    /// </summary>
    public class VisMobileCustomer
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int Aid { get; set; }
        public int CID { get; set; }
        public string Code { get; set; }
        public string Number { get; set; }
        public string NameEnglish { get; set; }
        public string NameOther { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public string ZNa { get; set; }
        public string FullName { get; set; }
        public string Person_Name { get; set; }
        public string FatCoName { get; set; }
        public string Mobile { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        [Column("ZEMail")]
        public string EMail { get; set; }
        public string Address { get; set; }
        public string Notes { get; set; }
        public string Cword { get; set; }
        public string SCo { get; set; }
        public int GCo { get; set; }
        /// <summary>
        /// Tax and identity data of the customer.
        /// </summary>
        public string TaxIdNumber { get; set; }
        public string TaxFileNumber { get; set; }
        public int TaxExist { get; set; }
        public double AddTaxRate { get; set; }
        public string IdentityNumber { get; set; }
        public string IdentityType { get; set; }
        public string IdNumber { get; set; }
        public int IsFatora { get; set; }
        /// <summary>
        /// The national address (ZATCA) fields.
        /// </summary>
        public string PostalCode { get; set; }
        public string StreetName { get; set; }
        public string AddStreetNumber { get; set; }
        public string BuildingNumber { get; set; }
        public string CityName { get; set; }
        public string DistrictName { get; set; }
        public int ZCity { get; set; }
        public int ZCountry { get; set; }
        public int AreaID { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Account settings: kind, category, credit, balances and price level.
        /// </summary>
        public int Type { get; set; }
        public int Kind { get; set; }
        public int Category { get; set; }
        public int State { get; set; }
        public int ActiveStatus { get; set; }
        public int UseIt { get; set; }
        public int IsLocal { get; set; }
        public int Morq { get; set; }
        public int Bomo9ia { get; set; }
        public int Customing { get; set; }
        public int CustomerCode { get; set; }
        public int CustomerCode2 { get; set; }
        public int ID_TRA { get; set; }
        public int Opt1 { get; set; }
        public int Payment_Class { get; set; }
        public int PBB { get; set; }
        public double PBal { get; set; }
        public double FormerBalance { get; set; }
        public double ZCreditValue { get; set; }
        public string OPrice { get; set; }
        public int SystemID { get; set; }
        public int UserId { get; set; }
        public string ExDate { get; set; }
        public string RecordDate { get; set; }
        public string LatestTransactionDate { get; set; }
    }
    #endregion
}

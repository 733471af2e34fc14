// Serials.cs: serial-number rows (tblMatSerial, tblMatMovesSerial), the serial dashboard and
// serial movement report rows, and the small lookup rows their screens pick from.
using System;
using System.Collections.Generic;

namespace lanreTor.Models
{
    #region السيريالات
    /// <summary>
    /// A serial number of an item with the documents it came in (IID, purchase side) and went
    /// out with (IID2, sale side). Also the serial line of a document (SerialJSON of a line).
    /// </summary>
    public class clsMatSerial
    {
        public int MSID { get; set; }
        public int SerID { get; set; }
        public int MovID { get; set; }
        public int MID { get; set; }
        public int MatID { get; set; }
        public int MUID { get; set; }
        public int UID { get; set; }
        public int WID { get; set; }
        public int WHID { get; set; }
        public string Serial { get; set; }
        public string SerialJSON { get; set; }
        public string LnGuid { get; set; }
        public int Ord { get; set; }
        public int rLine { get; set; }
        public double Quant { get; set; }
        public double QuantS { get; set; }
        public double QIn { get; set; }
        public double QOut { get; set; }
        public double Price { get; set; }
        public double SaleVal { get; set; }
        public double Expense { get; set; }
        public double Rate { get; set; }
        public int ColorID { get; set; }
        public int SizeID { get; set; }
        public int GetLocation { get; set; }
        public string ColorTxt { get; set; }
        public string SizeTxt { get; set; }
        public string Location { get; set; }
        public string GetXCenter { get; set; }
        public string Note { get; set; }
        public string Sdate1 { get; set; }
        public string Sdate2 { get; set; }
        public int WDays { get; set; }
        public int WDays2 { get; set; }
        /// <summary>
        /// The incoming document (IID, Itype, INum, PropID) and the outgoing one (IID2, IType2,
        /// INum2, PropID2), with their type names for display.
        /// </summary>
        public int Tp { get; set; }
        public int IType { get; set; }
        public int Itype { get; set; }
        public int IID { get; set; }
        public string INum { get; set; }
        public int PropID { get; set; }
        public string InvoiceType { get; set; }
        public int IType2 { get; set; }
        public int IID2 { get; set; }
        public string INum2 { get; set; }
        public int PropID2 { get; set; }
        public string InvoiceType2 { get; set; }
        public int RetBuyID { get; set; }
        public int RetSaleID { get; set; }
        public int OBuyID { get; set; }
        public int OSaleID { get; set; }
        public int TransID { get; set; }
        public int OnOrder { get; set; }
        public int Blocked { get; set; }
        public bool Selected { get; set; }
    }

    /// <summary>
    /// A serial on the serial dashboard: the serial with its item, price and the order that holds
    /// it (Oid, OType 37 for a sale order).
    /// </summary>
    public class visMatSerialListForm
    {
        public int Id { get; set; }
        public int Oid { get; set; }
        public int OType { get; set; }
        public int Mid { get; set; }
        public string Serial { get; set; }
        public double Price { get; set; }
        public double Cost { get; set; }
        public int ColorId { get; set; }
        public int SizeId { get; set; }
        public string XCenter { get; set; }
        public string JsonXCenter { get; set; }
        public string Image { get; set; }
        public int IsBlocked { get; set; }
        public bool IsStop { get; set; }
        public int IsHide { get; set; }
        /// <summary>
        /// The item, colour and size names, the serial's note, and the reserving order's customer,
        /// phone and document, as SerialFormPage shows them.
        /// </summary>
        public string Name { get; set; }
        public string Color { get; set; }
        public string Size { get; set; }
        public string Note { get; set; }
        public string AgentName { get; set; }
        public string Phone { get; set; }
        public string Odoc { get; set; }
    }

    /// <summary>
    /// The filter of the serial dashboard and serial list.
    /// </summary>
    public class visMatSerialListFormInfo
    {
        public int Mid { get; set; }
        public int Wid { get; set; }
        public int iType { get; set; }
        public string Serial { get; set; }
        public bool IsAdmin { get; set; }
        public int ShowStop { get; set; }
        public string fDate { get; set; }
        public string tDate { get; set; }
        public double fPrice { get; set; }
        public double tPrice { get; set; }
        public List<ComboBoxItemsWithCheck> cmbInvTypes { get; set; }
    }

    /// <summary>
    /// A line of the serial movement report. Price is text because it is masked as "*****"
    /// without the price permission.
    /// </summary>
    public class visMatMovesSerialReport2
    {
        public int Id { get; set; }
        public int Mid { get; set; }
        public string MidTxt { get; set; }
        public string MatName { get; set; }
        public string Serial { get; set; }
        public string TNo { get; set; }
        public string Date { get; set; }
        public DateTime Dte { get; set; }
        public string BDate { get; set; }
        public string EDate { get; set; }
        public int Tp { get; set; }
        public int iType { get; set; }
        public string iTypeTxt { get; set; }
        public int cType { get; set; }
        public int Doc { get; set; }
        public int DTy { get; set; }
        public string ANa { get; set; }
        public string PID { get; set; }
        public int IID { get; set; }
        public string iNum { get; set; }
        public int PropId { get; set; }
        public int Wid { get; set; }
        public int Wid2 { get; set; }
        public string WidTxt { get; set; }
        public string Wid2Txt { get; set; }
        public string WareHouse { get; set; }
        public string BranchProfile { get; set; }
        public string StockName { get; set; }
        public string ColorId { get; set; }
        public string SizeId { get; set; }
        public string iLocation { get; set; }
        public string ColorName { get; set; }
        public string sizeName { get; set; }
        public double Quant { get; set; }
        public double QtyIn { get; set; }
        public double QtyOut { get; set; }
        public double Balance { get; set; }
        public double Qty1 { get; set; }
        public double Qty2 { get; set; }
        public double Qty3 { get; set; }
        public string Price { get; set; }
        public int IsBlocked { get; set; }
        public string XCenter { get; set; }
        public string Note { get; set; }
        public string Image { get; set; }
    }
    #endregion

    #region القوائم
    /// <summary>
    /// A document type check box of the serial list filter.
    /// </summary>
    public class ComboBoxItemsWithCheck
    {
        public int ComboID { get; set; }
        public string ComboTxt { get; set; }
    }

    /// <summary>
    /// A lookup row (colour, size, location …) with its Arabic (Text) and English (TextEn) name.
    /// </summary>
    public class LookupItems
    {
        public int Id { get; set; }
        public int Aid { get; set; }
        public string ANa { get; set; }
        public string Text { get; set; }
        public string TextEn { get; set; }
    }

    /// <summary>
    /// A picker row: id and the text shown.
    /// </summary>
    public class LookupData
    {
        public int Id { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// An id kept while a cost-centre row is read.
    /// </summary>
    public class LookupItemId
    {
        public int Id { get; set; }
    }
    #endregion
}

// Enums.cs: the document-type numbers, print/report option bits and parameter kinds the app
// compares with. Every value is the number its callers test against (document types 20-43,
// voucher types 7/8, bit positions tested as 2 to the power of the value).
using System;

namespace lanreTor.Models
{
    #region انواع المستندات
    /// <summary>
    /// Invoice document types (tblBayInvoice for the purchase side, tblSaleInvoice for the sale
    /// side). Compared with the int GetTp/GetIType of an invoice, so these are int constants.
    /// </summary>
    public static class InvoiceType
    {
        public const int Bay = 20;
        public const int PayTos = 21;
        public const int Sale = 22;
        public const int RecivedFrom = 23;
        public const int BayTemplet = 42;
        public const int SaleTemlete = 43;
    }

    /// <summary>
    /// Material invoice types as stored in IType.
    /// </summary>
    public enum MatInvoiceType
    {
        Sale = 22
    }

    /// <summary>
    /// Voucher types: 7 receipt (سند قبض), 8 payment (سند دفع), the PType of tblTakePayment.
    /// </summary>
    public enum enmTrans
    {
        RecInvoice = 7,
        PayInvoice = 8
    }

    /// <summary>
    /// Source type of the order property list; 37 is the sale order.
    /// </summary>
    public enum SourceTypeCls
    {
        VisPos = 37
    }
    #endregion

    #region خيارات الطباعة
    /// <summary>
    /// Bit positions in the saved SLSSettingsOptions value: bit 5 prints the HTML invoice, bit 3
    /// the text layout on the Bluetooth printer.
    /// </summary>
    public enum SLSSettingsOptions
    {
        BluetoothPrinter = 3,
        HTMLInvoice = 5
    }

    /// <summary>
    /// The same SLSSettingsOptions bits as seen by the ledger: bit 5 the HTML (restaurant) print,
    /// bit 3 the normal text print.
    /// </summary>
    public enum PrintingOptions
    {
        BkNormalPrint = 3,
        RestaurantPrint = 5
    }

    /// <summary>
    /// Bit positions in a report's ReportOptions value (VisMobileReportData.ReportOptions).
    /// </summary>
    public enum ReportOptions
    {
        rptItemCode = 1,
        rptItemName = 2,
        rptItemQuantity = 3,
        rptItemUnitPrice = 4,
        rptItemPrice = 5,
        rptItemTotal = 6,
        rptShowQRCode = 7,
        rptNewPage = 12,
        rptPrintFooterImage = 13,
        rptPrintHeaderImage = 15,
        rptItemBorder = 16
    }

    /// <summary>
    /// Positions of the column titles in a report's '~' separated ColumnsTitle.
    /// </summary>
    public enum GridColumns
    {
        clsRmvCD = 1,
        clsRmvRName = 2,
        clsRmvRQty = 3,
        clsRmvRUnit = 4,
        clsRmvRPrice = 5,
        clsRmvRTotal = 6
    }

    /// <summary>
    /// Parts of an invoice screen: 1 items grid, 3 payment summary, 4 print area, 5 item list.
    /// </summary>
    public enum InvoicePart
    {
        iItems = 1,
        iSummary = 3,
        iApproveBtns = 4,
        iItemList = 5
    }
    #endregion

    #region الصلاحيات
    /// <summary>
    /// Bit positions in the user's GetOp1 permission mask: User_Pr3 shows purchase-side prices,
    /// User_Pr4 sale-side prices.
    /// </summary>
    public static class AccConst
    {
        public const int User_Pr3 = 3;
        public const int User_Pr4 = 4;
    }
    #endregion

    #region مراكز التكلفة
    /// <summary>
    /// Kind of a cost-centre parameter (VisXCenterData.Type, XCenterJson.Type); 6 is the picker.
    /// </summary>
    public enum VisXParamType
    {
        XMatrix = 0,
        Radio = 1,
        CheckBox = 2,
        Text = 3,
        Numeric = 4,
        Date = 5
    }
    #endregion
}

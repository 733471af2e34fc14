// ReportData.cs: the print layouts of the offline reports and the counters the dashboard and
// task screens show.
using System;
using SQLite;

namespace lanreTor.Models
{
    #region نماذج الطباعة
    /// <summary>
    /// The print layout of a document (tblReportsOffline with its column titles from
    /// tblReportOfflineDetail). Stored locally; Id is the report's Guid the property points to.
    /// Header and footer texts hold '~' separated lines; ReportOptions is a bit mask (ReportOptions).
    /// </summary>
    public class VisMobileReportData
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public int Rid { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public string HeaderImage { get; set; }
        public string FooterImage { get; set; }
        public int ReportOptions { get; set; }
        public string HeaderLeft { get; set; }
        public string HeaderCenter { get; set; }
        public string HeaderRight { get; set; }
        public string FooterLeft { get; set; }
        public string FooterCenter { get; set; }
        public string FooterRight { get; set; }
        public string ColumnsTitle { get; set; }
        public string ColumnsName { get; set; }
        public int HeaderHi { get; set; }
        public int FooterHi { get; set; }
    }
    #endregion

    #region احصائيات الحركات
    /// <summary>
    /// Counts (Cnt) and totals (Tot) of the documents of a POS session, shown on the dashboard.
    /// </summary>
    public class VisTransactionsCount
    {
        public int ItemMovesCnt { get; set; }
        public int ItemSalesCnt { get; set; }
        public int ItemSalesRetCnt { get; set; }
        public int ItemOrderBuysCnt { get; set; }
        public int ItemOrderSalesCnt { get; set; }
        public VisMonthCount SalesDetails { get; set; }
        public VisMonthSum SalesSumDetails { get; set; }
        public VisMonthCount RetSalesDetails { get; set; }
        public VisMonthCount PurchaseDetails { get; set; }
        public VisMonthCount RetPurchaseDetails { get; set; }
        public int SaleCount { get; set; }
        public double SaleCountTot { get; set; }
        public int RetSaleCount { get; set; }
        public double RetSaleCountTot { get; set; }
        public int PurchaseCount { get; set; }
        public double PurchaseCountTot { get; set; }
        public int RetPurchaseCount { get; set; }
        public double RetPurchaseCountTot { get; set; }
        public int SaleOrderCount { get; set; }
        public double SaleOrderCountTot { get; set; }
        public int BuyOrderCount { get; set; }
        public double BuyOrderCountTot { get; set; }
        public int Trans1Count { get; set; }
        public double Trans1CountTot { get; set; }
        public int VEntryCount { get; set; }
        public double VEntryCountTot { get; set; }
        public int VReceiveCount { get; set; }
        public double VReceiveCountTot { get; set; }
        public int VPaymentCount { get; set; }
        public double VPaymentCountTot { get; set; }
        public int VVisitCount { get; set; }
    }

    /// <summary>
    /// Per-month document counts of a kind (sales, returns, purchases).
    /// </summary>
    public class VisMonthCount
    {
    }

    /// <summary>
    /// Per-month sale totals.
    /// </summary>
    public class VisMonthSum
    {
    }

    /// <summary>
    /// Document counts of the user by type: Inv20/21/22/23/33/36/37 and entries Ent1/7/8.
    /// </summary>
    public class UserTasksData
    {
        public int ItemMovesCnt { get; set; }
        public int ItemBuysCnt { get; set; }
        public int ItemBuysRetCnt { get; set; }
        public int ItemSalesCnt { get; set; }
        public int ItemSalesRetCnt { get; set; }
        public int ItemOrderBuysCnt { get; set; }
        public int ItemOrderSalesCnt { get; set; }
        public int ItemEntriesCnt { get; set; }
        public int ItemPaysCnt { get; set; }
        public int ItemTakesCnt { get; set; }
    }

    /// <summary>
    /// A pending transfer of the user: its id, Guid and number.
    /// </summary>
    public class UserTasksItem
    {
        public int Id { get; set; }
        public string iGuid { get; set; }
        public string RNo { get; set; }
    }
    #endregion
}

// Users.cs: the user row read at login with its permissions and document properties, the
// POS session, the saved server settings, the warehouses and the transfer properties.
using System;

namespace lanreTor.Models
{
    #region المستخدمين
    /// <summary>
    /// A user (tblUsers) with the option masks (Opt1-Opt5) and the document properties the
    /// login copies into clsModule and VisLoginInfo.
    /// </summary>
    public class VisUser
    {
        public int UID { get; set; }
        public int Aid { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public int BranchID { get; set; }
        public short IsMain { get; set; }
        public string ExpDate { get; set; }
        public int Opt1 { get; set; }
        public int Opt2 { get; set; }
        public int Opt3 { get; set; }
        public int Opt4 { get; set; }
        public long Opt5 { get; set; }
        public int PropWork { get; set; }
        public int PropDelegateID { get; set; }
        public int PropStock { get; set; }
        public int PropRequist { get; set; }
        public int PropSaleID { get; set; }
        public int PropSaleRetID { get; set; }
        public int PropSaleOrderID { get; set; }
        public int PropReceiveID { get; set; }
        public int PropPaymentID { get; set; }
        public int PropTransID { get; set; }
        public string ClientDistance { get; set; }
    }

    /// <summary>
    /// The open POS session of the user.
    /// </summary>
    public class VisMobileSession
    {
        public int GetSessionId { get; set; }
        public string GetSessionName { get; set; }
        public DateTime GetSessionDate { get; set; }
    }

    /// <summary>
    /// The server settings saved to and restored from the settings file.
    /// </summary>
    public class clsVisSettingsXML
    {
        public string visServerName { get; set; }
        public string visServerDataName { get; set; }
        public string visSqlName { get; set; }
        public string visSqlPassword { get; set; }
        public string visIntSecurity { get; set; }
        public string visUserName { get; set; }
    }
    #endregion

    #region المستودعات
    /// <summary>
    /// A warehouse (tblStocks).
    /// </summary>
    public class clsStocksInfo
    {
        public int WID { get; set; }
        public string WNo { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public int PWID { get; set; }
        public int IsMain { get; set; }
        public int BranchID { get; set; }
        public int StockAcc { get; set; }
        public int Lic { get; set; }
        public int IsStock { get; set; }
    }

    /// <summary>
    /// A stock transfer property: its book, warehouse, counter account and options.
    /// </summary>
    public class VisPropMatTransList
    {
        public int ZPRID { get; set; }
        public string Book { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public int CID { get; set; }
        public int WID { get; set; }
        public int BranchID { get; set; }
        public int Opt1 { get; set; }
        public int Opt2 { get; set; }
    }
    #endregion
}

// XCenter.cs: cost centres (tblXCenter definitions and details), the parameters of a document
// line's cost centre and the rows of the cost-centre quantity report.
using System;
using System.Collections.Generic;

namespace lanreTor.Models
{
    #region مراكز التكلفة
    /// <summary>
    /// A cost-centre parameter; Type is a VisXParamType.
    /// </summary>
    public class VisXCenter
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public int Category { get; set; }
        public int Opt1 { get; set; }
        public int Lic { get; set; }
        public string Tag { get; set; }
        public string Note { get; set; }
        // The matrix report's view of a parameter: its options, its caption in each language and
        // the report row and column it is placed at.
        public List<VisXCenterDetails> VisXCenterDetails { get; set; } = new List<VisXCenterDetails>();
        public string Text => ANa;
        public string TextEn => ENa;
        public int LocationIndex { get; set; }
        public int RowIndex { get; set; }
    }

    /// <summary>
    /// An option of a cost-centre parameter; XId is the parameter (VisXCenter.Id).
    /// </summary>
    public class VisXCenterDetails
    {
        public int Id { get; set; }
        public int XId { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
        public string ANa { get; set; }
        public string ENa { get; set; }
        public string Name { get; set; }
        public double Qty { get; set; }
        public int Lic { get; set; }
        public string Tag { get; set; }
        public string Note { get; set; }
    }

    /// <summary>
    /// A parameter row of the cost-centre control; ValueText holds the chosen values as the
    /// JSON list of XCenterJson.
    /// </summary>
    public class VisXCenterData
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public string ValueText { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>
    /// One chosen value as stored in a line's XCenter JSON: Row is the parameter
    /// (VisXCenter.Id), Id the option number, Type the VisXParamType, Text a typed value.
    /// </summary>
    public class XCenterJson
    {
        public int Id { get; set; }
        public int Row { get; set; }
        public int Type { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// A parameter-option pair "Row-Id".
    /// </summary>
    public class clsXCenterFull
    {
        public string Xcr { get; set; }
    }
    #endregion

    #region تقرير مراكز التكلفة
    /// <summary>
    /// A line read for the cost-centre report: quantities and prices of a document line with
    /// its cost-centre JSON, and the grid cell it falls in.
    /// </summary>
    public class clsXCenterRows
    {
        public int CID { get; set; }
        public int CIID { get; set; }
        public int iid { get; set; }
        public int Mid { get; set; }
        public int Tp { get; set; }
        public int ITYPE { get; set; }
        public string CDATE { get; set; }
        public string XCenter { get; set; }
        public int ColorId { get; set; }
        public int SizeId { get; set; }
        public int LocationId { get; set; }
        public int selVal { get; set; }
        public string selTxt { get; set; }
        public int ROW { get; set; }
        public int COL0 { get; set; }
        public string COL { get; set; }
        public double Quant { get; set; }
        public double Price { get; set; }
        public double Price1 { get; set; }
        public double Price2 { get; set; }
        public double Price3 { get; set; }
        public double Price4 { get; set; }
        public double Total { get; set; }
        public double Total1 { get; set; }
        public double Total2 { get; set; }
        public double Total3 { get; set; }
        public double Total4 { get; set; }
    }

    /// <summary>
    /// A line of the cost-centre report: the cost centre, its names (Info) and the net quantity.
    /// </summary>
    public class clsXCenterReport
    {
        public int CID { get; set; }
        public int CIID { get; set; }
        public int TYPE { get; set; }
        public string CC { get; set; }
        public string vRow { get; set; }
        public string vDate { get; set; }
        public string DD { get; set; }
        public string WW { get; set; }
        public string XCenter { get; set; }
        public string Info { get; set; }
        public double Qty { get; set; }
    }
    #endregion
}

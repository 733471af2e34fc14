using System;
using System.Data;
using AppInfo = lanreTor.Helpers.AppInfo;

namespace lanreTor
{
    /// <summary>
    /// Master data of the start-up: the running parameters (tblCore), the application version and
    /// settings (tblSettings), and the rebuild of the posted journal totals.
    /// </summary>
    public class CMasters
    {
        #region Parameters

        /// <summary>
        /// Running parameters of the core: the print and label printer settings.
        /// </summary>
        public class clsPrm
        {
            public int PrintType;
            public string PrintTypeText;
            public string PrinterName;
            public int PrintDefaultCopiesNo;
            public int PrintBackType;
            public string PrintBackground;
            public string PrintFilePath;
            public string PrintFileName;
            public bool PrintPreview;
            public double PrintPageWidthSale;
            public double PrintPageWidthRep;
            public double PrintPageWidthBarCode;
            public double PrintPageHieghtSale;
            public double PrintPageHieghtRep;
            public double PrintPageHieghtBarCode;
            public double PrintMarginLeft;
            public double PrintMarginRight;
            public double PrintMarginTop;
            public double PrintMarginBottom;
            public bool PrintAllInOne;
            public bool PrintBarcodeLogo;
            public int BarcodeDesign;
            public string LabelPrinterName;
            public int LabelPrintType;
            public string LabelPrintFilePath;
            public string LabelPrintFileName;
        }

        /// <summary>
        /// Reads the running parameters from the first tblCore row. Returns null when there is no
        /// row or it cannot be read.
        /// </summary>
        public clsPrm GetParams()
        {
            try
            {
                DataTable dt = clsDbase.GetAnyDataTable("SELECT TOP 1 * FROM tblCore");
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                DataRow r = dt.Rows[0];
                return new clsPrm()
                {
                    PrintType = clsDbase.ToInt32(r["PrintType"]),
                    PrintTypeText = clsDbase.ToString(r["PrintTypeText"]),
                    PrinterName = clsDbase.ToString(r["PrinterName"]),
                    PrintDefaultCopiesNo = clsDbase.ToInt32(r["PrintDefaultCopiesNo"]),
                    PrintBackType = clsDbase.ToInt32(r["PrintBackType"]),
                    PrintBackground = clsDbase.ToString(r["PrintBackground"]),
                    PrintFilePath = clsDbase.ToString(r["PrintFilePath"]),
                    PrintFileName = clsDbase.ToString(r["PrintFileName"]),
                    PrintPreview = clsDbase.ToInt32(r["PrintPreview"]) != 0,
                    PrintPageWidthSale = clsDbase.ToDouble(r["PrintPageWidthSale"]),
                    PrintPageWidthRep = clsDbase.ToDouble(r["PrintPageWidthRep"]),
                    PrintPageWidthBarCode = clsDbase.ToDouble(r["PrintPageWidthBarCode"]),
                    PrintPageHieghtSale = clsDbase.ToDouble(r["PrintPageHieghtSale"]),
                    PrintPageHieghtRep = clsDbase.ToDouble(r["PrintPageHieghtRep"]),
                    PrintPageHieghtBarCode = clsDbase.ToDouble(r["PrintPageHieghtBarCode"]),
                    PrintMarginLeft = clsDbase.ToDouble(r["PrintMarginLeft"]),
                    PrintMarginRight = clsDbase.ToDouble(r["PrintMarginRight"]),
                    PrintMarginTop = clsDbase.ToDouble(r["PrintMarginTop"]),
                    PrintMarginBottom = clsDbase.ToDouble(r["PrintMarginBottom"]),
                    PrintAllInOne = clsDbase.ToInt32(r["PrintAllInOne"]) != 0,
                    PrintBarcodeLogo = clsDbase.ToInt32(r["PrintBarcodeLogo"]) != 0,
                    BarcodeDesign = clsDbase.ToInt32(r["BarcodeDesign"]),
                    LabelPrinterName = clsDbase.ToString(r["LabelPrinterName"]),
                    LabelPrintType = clsDbase.ToInt32(r["LabelPrintType"]),
                    LabelPrintFilePath = clsDbase.ToString(r["LabelPrintFilePath"]),
                    LabelPrintFileName = clsDbase.ToString(r["LabelPrintFileName"]),
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the application version and route number from tblSettings. Returns null when
        /// there is no row or it cannot be read.
        /// </summary>
        public AppInfo GetVersion()
        {
            try
            {
                DataTable dt = clsDbase.GetAnyDataTable("SELECT TOP 1 Version, RouteNo FROM tblSettings");
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }

                return new AppInfo()
                {
                    Version = clsDbase.ToString(dt.Rows[0]["Version"]),
                    RouteNo = clsDbase.ToString(dt.Rows[0]["RouteNo"]),
                };
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a flag column of tblSettings; a missing row or a 0 gives false.
        /// </summary>
        public bool GetSettingsField(string field)
        {
            try
            {
                DataTable dt = clsDbase.GetAnyDataTable("SELECT TOP 1 " + field + " FROM tblSettings");
                if (dt == null || dt.Rows.Count == 0)
                {
                    return false;
                }

                return clsDbase.ToInt32(dt.Rows[0][0]) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Journals

        // In tblTeacher (the posted general-ledger lines) Ttype 1 is a debit line and any other
        // type a credit line; Ltotal holds the amount and Total the amount in the line currency.

        /// <summary>
        /// Rebuilds tblAccPeriods: the posted debit and credit of each account per year and month.
        /// </summary>
        public void RefreshToAccPeriods()
        {
            clsDbase.Execute("DELETE FROM tblAccPeriods");
            clsDbase.Execute("INSERT INTO tblAccPeriods (AID, PYear, PMonth, Debit, Credit) " +
                "SELECT AID, YEAR(Tdate), MONTH(Tdate), " +
                "SUM(CASE WHEN Ttype = 1 THEN Ltotal ELSE 0 END), SUM(CASE WHEN Ttype = 1 THEN 0 ELSE Ltotal END) " +
                "FROM tblTeacher GROUP BY AID, YEAR(Tdate), MONTH(Tdate)");
        }

        /// <summary>
        /// Sets each account's posted debit and credit (debt, Credit) from its ledger lines.
        /// </summary>
        public void RefreshAccountJournalPostedTotals()
        {
            clsDbase.Execute("UPDATE tblAccounts SET " +
                "debt = ISNULL((SELECT SUM(t.Total) FROM tblTeacher t WHERE t.AID = tblAccounts.AID AND t.Ttype = 1), 0), " +
                "Credit = ISNULL((SELECT SUM(t.Total) FROM tblTeacher t WHERE t.AID = tblAccounts.AID AND t.Ttype <> 1), 0)");
        }

        /// <summary>
        /// Sets each account's local-currency totals (LDebt, LCredit) from its periods of the
        /// current year.
        /// </summary>
        public void RefreshToAccountsPeriod()
        {
            clsDbase.Execute("UPDATE tblAccounts SET " +
                "LDebt = ISNULL((SELECT SUM(p.Debit) FROM tblAccPeriods p WHERE p.AID = tblAccounts.AID AND p.PYear = YEAR(GETDATE())), 0), " +
                "LCredit = ISNULL((SELECT SUM(p.Credit) FROM tblAccPeriods p WHERE p.AID = tblAccounts.AID AND p.PYear = YEAR(GETDATE())), 0)");
        }

        /// <summary>
        /// Rolls the posted totals up the account tree: an account whose number (Ano) starts the
        /// number of other accounts gets the posted lines of all of them.
        /// </summary>
        public void RefreshTreeJournalPostedTotals()
        {
            clsDbase.Execute("UPDATE tblAccounts SET " +
                "debt = ISNULL((SELECT SUM(t.Total) FROM tblTeacher t INNER JOIN tblAccounts c ON t.AID = c.AID WHERE c.Ano LIKE tblAccounts.Ano + '%' AND t.Ttype = 1), 0), " +
                "Credit = ISNULL((SELECT SUM(t.Total) FROM tblTeacher t INNER JOIN tblAccounts c ON t.AID = c.AID WHERE c.Ano LIKE tblAccounts.Ano + '%' AND t.Ttype <> 1), 0) " +
                "WHERE EXISTS (SELECT 1 FROM tblAccounts c WHERE c.Ano LIKE tblAccounts.Ano + '%' AND c.AID <> tblAccounts.AID)");
        }

        /// <summary>
        /// Rebuilds tblCenterTotals: the posted debit and credit per cost centre (ProjID).
        /// </summary>
        public void RefreshCenterJournalPostedTotals()
        {
            clsDbase.Execute("DELETE FROM tblCenterTotals");
            clsDbase.Execute("INSERT INTO tblCenterTotals (ProjID, Debit, Credit) " +
                "SELECT ProjID, SUM(CASE WHEN Ttype = 1 THEN Ltotal ELSE 0 END), SUM(CASE WHEN Ttype = 1 THEN 0 ELSE Ltotal END) " +
                "FROM tblTeacher WHERE ProjID > 0 GROUP BY ProjID");
        }

        /// <summary>
        /// Sets each item's balance from its posted (not deleted, not pending) movements:
        /// purchases (20), sale returns (23) and receipts (42) add, purchase returns (21), sales
        /// (22) and deliveries (43) subtract.
        /// </summary>
        public void RefreshMatJournalPosted()
        {
            clsDbase.Execute("UPDATE tblMats SET Balance = ISNULL((SELECT SUM(CASE WHEN m.IType IN (20, 23, 42) THEN m.Quant " +
                "WHEN m.IType IN (21, 22, 43) THEN -m.Quant ELSE 0 END) FROM tblMatMoves m " +
                "WHERE m.MID = tblMats.MID AND ISNULL(m.IsDelete, 0) = 0 AND ISNULL(m.IsPending, 0) = 0), 0)");
        }

        /// <summary>
        /// Sets each customer's posted balance (R2NPBalance) in the sub-ledger from the ledger
        /// lines of the customer's account: debits less credits.
        /// </summary>
        public void RefreshSubLedJournalPosted()
        {
            clsDbase.Execute("UPDATE tblCus SET R2NPBalance = ISNULL((SELECT SUM(CASE WHEN t.Ttype = 1 THEN t.Ltotal ELSE -t.Ltotal END) " +
                "FROM tblTeacher t WHERE t.AID = tblCus.Aid), 0)");
        }

        /// <summary>
        /// Sets the used amount of each account budget (tblBudgets) of the current year from the
        /// account's posted lines of that year.
        /// </summary>
        public void GetBudgets()
        {
            clsDbase.Execute("UPDATE tblBudgets SET Used = ISNULL((SELECT SUM(CASE WHEN t.Ttype = 1 THEN t.Ltotal ELSE -t.Ltotal END) " +
                "FROM tblTeacher t WHERE t.AID = tblBudgets.AID AND YEAR(t.Tdate) = tblBudgets.PYear), 0) " +
                "WHERE PYear = YEAR(GETDATE())");
        }

        #endregion
    }
}

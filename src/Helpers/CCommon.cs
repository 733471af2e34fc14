namespace lanreTor
{
    /// <summary>
    /// Print and upload settings shared by the app; the start-up copies them from the running
    /// parameters (CMasters.GetParams).
    /// </summary>
    public static class CCommon
    {
        #region Print

        public static int PrintTypeInt;
        public static string PrintType;
        public static string PrinterName;
        public static int PrintDefaultCopiesNo;
        public static int PrintBackType;
        public static string PrintBackground;
        public static string PrintFilePath;
        public static string PrintFileName;
        public static bool PrintPreview;
        public static double PrintPageWidthSale;
        public static double PrintPageWidthRep;
        public static double PrintPageWidthBarCode;
        public static double PrintPageHieghtSale;
        public static double PrintPageHieghtRep;
        public static double PrintPageHieghtBarCode;
        public static double PrintMarginLeft;
        public static double PrintMarginRight;
        public static double PrintMarginTop;
        public static double PrintMarginBottom;
        public static bool PrintAllInOne;
        public static bool PrintBarcodeLogo;
        public static int BarcodeDesign;
        public static string QRTxtValue;

        #endregion

        #region Label printer

        public static string LablePrinterName;
        public static int LablePrintType;
        public static string LablePrintFilePath;
        public static string LablePrintFileName;

        #endregion

        /// <summary>
        /// Minutes that must pass after the last upload before the start-up uploads again.
        /// </summary>
        public static int UploadPeriod;
    }
}

using System;

namespace lanreTor
{
    /// <summary>
    /// What the logged-in user may open, read from the user's Opt5 bits as the menu reads them
    /// (a set bit hides the screen). Without a login nothing is allowed.
    /// </summary>
    public static class CRequest
    {
        private static bool Allowed(int bit)
        {
            if (clsCommon.loginInfo == null)
            {
                return false;
            }

            return !Convert.ToBoolean(clsCommon.loginInfo.Opt5 & Convert.ToInt64(Math.Pow(2, bit)));
        }

        public static bool Is_Receipts => Allowed(7);
        public static bool Is_CreditNote => Allowed(6);
        public static bool Is_MovesReports => Allowed(13);
        public static bool Is_AccountsReports => Allowed(14);
        public static bool Is_Accounts => Allowed(3);
        public static bool Is_Settings => Allowed(16);
        public static bool Is_Filters => Allowed(2);
        public static bool Is_Goals => Allowed(15);
        public static bool Is_Invoice => Allowed(5);
        public static bool Is_InvoiceView => Allowed(17);

        public static string UserName => clsModule.GetUserName;
    }
}

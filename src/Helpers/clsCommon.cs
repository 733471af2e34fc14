// clsCommon: the app's shared state. It holds the service the pages use, the logged-in user,
// the lists cached once and reused by the pages (items, customers, accounts, properties …),
// the page sizes, the language flag, the connectivity checks and the online user lookup of login.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xamarin.Essentials;
using lanreTor.Models;
using lanreTor.Services;

namespace lanreTor
{
    public static class clsCommon
    {
        #region Application state

        /// <summary>The data service the pages call (server or local store).</summary>
        public static IMainService appService;
        /// <summary>The logged-in user.</summary>
        public static VisLoginInfo loginInfo;
        /// <summary>Balance and credit of the customer selected on the current document.</summary>
        public static VisCurrentCustomerData CurrentCustomerInfo;
        /// <summary>Arabic texts and layout (device language "ar").</summary>
        public static bool IsArabic = false;

        /// <summary>Size of the main page at login, and the font size picked from it.</summary>
        public static double Page_Width = 0;
        public static double Page_Height = 0;
        public static double Font_Size = 16;

        /// <summary>Route number of the app version read at start.</summary>
        public static string Routeno = "";
        /// <summary>Transaction type code of the voucher page.</summary>
        public static int TransactionTypeCode = 0;

        /// <summary>Bluetooth printers found on the device.</summary>
        public static List<string> DeviceList = new List<string>();

        #endregion

        #region Cached lists

        public static List<VisMobileItem> ItemList = new List<VisMobileItem>();
        public static List<VisMobileItem> Items = new List<VisMobileItem>();
        public static List<VisMobileItem> ItemsWithImagesList = new List<VisMobileItem>();
        public static List<VisMobileMatImages> ItemImagesList = new List<VisMobileMatImages>();
        public static List<VisMobileItemCategory> CategoryList = new List<VisMobileItemCategory>();
        public static List<VisMatUnits> ItemUnitsList = new List<VisMatUnits>();
        public static List<VisMatUnits> ItemUnitsTempList = new List<VisMatUnits>();
        public static List<clsItemPriceList> AccItemPricesList = new List<clsItemPriceList>();
        public static List<VisMobileCustomer> CustomerList = new List<VisMobileCustomer>();
        public static List<VisMobileCustomer> DelegateCustomerList = new List<VisMobileCustomer>();
        public static List<VisAccounts> AccountsList = new List<VisAccounts>();
        public static List<VisAccounts> AccountCreditsList = new List<VisAccounts>();
        public static List<VisAccountDef> AccountDefList = new List<VisAccountDef>();
        public static List<VisCurrencyInfo> CurrencyList = new List<VisCurrencyInfo>();
        public static List<VisStocks> StocksList = new List<VisStocks>();
        public static List<VisPropInvoiceList> InvoicePropertyList = new List<VisPropInvoiceList>();
        public static List<VisPropVoucherList> VoucherPropertyList = new List<VisPropVoucherList>();
        public static List<VisPropOrderList> OrderPropertiesList = new List<VisPropOrderList>();
        public static List<VisOrdPropertyInfo> OrderPropertyList = new List<VisOrdPropertyInfo>();
        public static List<VisPropMatTransList> TransferPropertyList = new List<VisPropMatTransList>();
        public static List<VisBranchPerm> BranchsPermissionList = new List<VisBranchPerm>();
        public static List<VisUsersAccounts> UsersAccountsList = new List<VisUsersAccounts>();
        public static List<VisUsersAccounts> UsersDenyAccountsList = new List<VisUsersAccounts>();
        public static List<VisUsersPermission> UsersPermissionList = new List<VisUsersPermission>();
        public static List<VisLookupUser> UsersList = new List<VisLookupUser>();
        public static List<UserTasksItem> UserTransferList = new List<UserTasksItem>();
        public static List<VisXCenter> XCenters = new List<VisXCenter>();
        public static List<VisXCenterDetails> XCenterDetails = new List<VisXCenterDetails>();
        public static List<VisReportData> visReportData = new List<VisReportData>();
        public static List<VisLookup> CountryList = new List<VisLookup>();

        /// <summary>
        /// Users read from the server by the last online login (LoadUserData); null when the
        /// server could not be read.
        /// </summary>
        public static List<VisUser> UserList;

        #endregion

        #region Converters

        /// <summary>Same converter as clsDbase.ToDouble.</summary>
        public static double ToDouble(object value)
        {
            return clsDbase.ToDouble(value);
        }

        /// <summary>Same converter as clsDbase.ToInt32.</summary>
        public static int ToInt32(object value)
        {
            return clsDbase.ToInt32(value);
        }

        #endregion

        #region Connectivity

        /// <summary>
        /// True when the device has internet access, whatever the offline setting says (jobs that
        /// always need the server: device registration, settings download, sending documents).
        /// </summary>
        public static bool WorkOnLine()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// True when the app works against the server: it is not set to work offline and the
        /// device has internet access.
        /// </summary>
        public static bool IsOnLine()
        {
            if (clsModule.GetIsOffline == 1)
                return false;
            return WorkOnLine();
        }

        #endregion

        #region Login and reports

        /// <summary>
        /// Online user lookup of login: reads the users of tblUsers on the stored server into
        /// UserList and returns the one whose Arabic or English name (any case) and password match,
        /// or null. UserList stays null when the server can't be read.
        /// </summary>
        public static async Task<VisUser> LoadUserData(string userName, string password)
        {
            UserList = null;
            string connStr = clsDbase.GetConnectionString();
            DataTable data = await Task.Run(() =>
            {
                clsDbase.Db_Connect(connStr);
                if (clsModule.DB_SQLConn.State != ConnectionState.Open)
                    return null;
                return clsDbase.GetData(connStr, "SELECT * FROM tblUsers");
            });
            if (data == null)
                return null;

            List<VisUser> users = new List<VisUser>();
            foreach (DataRow row in data.Rows)
            {
                VisUser user = new VisUser();
                user.UID = clsDbase.ToInt32(row["UID"]);
                user.ANa = clsDbase.ToString(row["ANa"]);
                user.ENa = clsDbase.ToString(row["ENa"]);
                user.Password = clsDbase.ToString(row["Password"]);
                user.BranchID = clsDbase.ToInt32(row["BranchID"]);
                user.ExpDate = clsDbase.ToString(row["ExpDate"]);
                user.IsMain = (short)clsDbase.ToInt32(row["IsMain"]);
                user.Opt1 = clsDbase.ToInt32(row["Opt1"]);
                user.Opt2 = clsDbase.ToInt32(row["Opt2"]);
                user.Opt3 = clsDbase.ToInt32(row["Opt3"]);
                user.Opt4 = clsDbase.ToInt32(row["Opt4"]);
                user.Opt5 = clsDbase.ToInt32(row["Opt5"]);
                user.Aid = clsDbase.ToInt32(row["Aid"]);
                user.Email = clsDbase.ToString(row["Email"]);
                user.Phone = clsDbase.ToString(row["Phone"]);
                user.PropDelegateID = clsDbase.ToInt32(row["PropDelegateID"]);
                user.PropStock = clsDbase.ToInt32(row["PropStock"]);
                user.PropRequist = clsDbase.ToInt32(row["PropRequist"]);
                user.PropSaleID = clsDbase.ToInt32(row["PropSaleID"]);
                user.PropSaleRetID = clsDbase.ToInt32(row["PropSaleRetID"]);
                user.PropSaleOrderID = clsDbase.ToInt32(row["PropSaleOrderID"]);
                user.PropReceiveID = clsDbase.ToInt32(row["PropReceiveID"]);
                user.PropPaymentID = clsDbase.ToInt32(row["PropPaymentID"]);
                user.PropTransID = clsDbase.ToInt32(row["PropTransID"]);
                user.PropWork = clsDbase.ToInt32(row["PropWork"]);
                user.ClientDistance = clsDbase.ToString(row["ClientDistance"]);
                users.Add(user);
            }
            UserList = users;

            string name = (userName ?? "").ToLower();
            return users.FirstOrDefault(u => (u.ANa.ToLower() == name || u.ENa.ToLower() == name) && u.Password == password);
        }

        /// <summary>
        /// The form the login password is kept in on the device for the offline login: a random
        /// salt and the PBKDF2 hash of the password, in Base64.
        /// </summary>
        public static string HashPassword(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 100000, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(salt.Concat(hash).ToArray());
        }

        /// <summary>True when password matches the form HashPassword kept.</summary>
        public static bool CheckPassword(string password, string stored)
        {
            byte[] data = new byte[48];
            if (!Convert.TryFromBase64String(stored ?? "", data, out int length) || length != 48)
                return false;
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password ?? "", data.Take(16).ToArray(), 100000, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, data.Skip(16).ToArray());
        }

        /// <summary>
        /// Layout (header, footer, options, column titles) of the sale invoice report chosen in the
        /// settings (Preferences SLSSaleReportPropId); null when none is chosen.
        /// </summary>
        public static async Task<VisMobileReportData> GetReportDataAsync()
        {
            string reportId = Preferences.Get("SLSSaleReportPropId", "");
            if (string.IsNullOrEmpty(reportId))
                return null;
            return await appService.GetReportDataAsync(new Guid(reportId));
        }

        #endregion
    }
}

// clsModule: the app's shared session and connection state. Login fills the user, branch,
// delegate and session values; the data layer reads them and runs its writes on the shared
// connection DB_SQLConn inside the shared transaction opened by BeginTransaction_Database.
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using Xamarin.Essentials;
using lanreTor.Models;

namespace lanreTor
{
    public static class clsModule
    {
        #region Session

        /// <summary>Arabic layout and texts (set from the device language at login).</summary>
        public static bool Sty_Ar = false;

        /// <summary>Same flag as Sty_Ar, under the name the serial views read.</summary>
        public static bool Arab_Style
        {
            get { return Sty_Ar; }
        }

        /// <summary>1 when the logged-in user must always work against the server.</summary>
        public static int UserOnlyOnline = 0;
        /// <summary>True when the user logged in against the server.</summary>
        public static bool UserLoginOnline = false;
        /// <summary>True after a successful login.</summary>
        public static bool UserIsLogin = false;
        /// <summary>True once a database (server or local) answered at login.</summary>
        public static bool Db_IsConnection = false;
        /// <summary>1 when the app is set to work offline (Preferences WorkOffline).</summary>
        public static int GetIsOffline = 0;
        /// <summary>IsMain flag of the logged-in user.</summary>
        public static int GetIsMain = 0;

        public static int GetUID = 0;
        public static string GetUserName = "";
        public static int GetBranchId = 0;
        public static int PropDelegateID = 0;
        public static int PropStock = 0;
        public static int PropRequist = 0;
        /// <summary>True when the user may not print a new (unsaved) document (Opt1 bit 12).</summary>
        public static bool PropUserBlockNewPrint = false;

        /// <summary>The open POS session of the user (tblPOSsession).</summary>
        public static int GetSessionId = 0;
        public static string GetSessionName = "";
        public static DateTime GetSessionDate;

        /// <summary>Last document number worked out by the numbering methods.</summary>
        public static string GetInvoiceNumber = "";

        /// <summary>Item categories read at login.</summary>
        public static ObservableCollection<VisMobileItemCategory> ItemCategoryData = new ObservableCollection<VisMobileItemCategory>();

        /// <summary>Captions of error alerts.</summary>
        public static string mCaptionError
        {
            get { return Sty_Ar ? "خطأ" : "Error"; }
        }

        public static string mCaptionOK
        {
            get { return Sty_Ar ? "موافق" : "Ok"; }
        }

        /// <summary>The server side of the session, as the data layer asks for it.</summary>
        public static clsServerInterface ServerInterface = new clsServerInterface();

        /// <summary>
        /// Connection flag and the logged-in user's id and rights bit mask, as the data layer reads
        /// them. The user id and rights are those login stored in GetUID and loginInfo.Opt1.
        /// </summary>
        public class clsServerInterface
        {
            public bool GetDbIsConnect { get; set; }

            public int GetUID
            {
                get { return clsModule.GetUID; }
            }

            public long GetOp1
            {
                get { return clsCommon.loginInfo == null ? 0 : clsCommon.loginInfo.Opt1; }
            }
        }

        #endregion

        #region Connection settings

        /// <summary>Server, SQL login and security of the stored settings.</summary>
        public static string ServerName
        {
            get { return Preferences.Get("visServerName", ""); }
        }

        public static string Sql_UserName
        {
            get { return Preferences.Get("visSqlName", ""); }
        }

        public static string Sql_Password
        {
            get { return Preferences.Get("visSqlPassword", ""); }
        }

        /// <summary>0 for Windows (integrated) authentication, 1 for a SQL login.</summary>
        public static int Sql_Auth
        {
            get { return Preferences.Get("visIntSecurity", "0") == "1" ? 0 : 1; }
        }

        /// <summary>1 when the connection is trusted (integrated security).</summary>
        public static int Sql_Trs
        {
            get { return Preferences.Get("visIntSecurity", "0") == "1" ? 1 : 0; }
        }

        /// <summary>Connection timeout in seconds.</summary>
        public static string Sql_Timeout = "160";

        #endregion

        #region Shared connection and transaction

        /// <summary>The shared server connection (opened by clsDbase.Db_Connect).</summary>
        public static SqlConnection DB_SQLConn = new SqlConnection();
        /// <summary>Connection string the shared connection was opened on.</summary>
        public static string DB_ConnString = "";
        /// <summary>The shared transaction on DB_SQLConn.</summary>
        public static SqlTransaction mySqlTrans;
        public static SqlTransaction trans;

        /// <summary>
        /// Opens the shared connection on the stored settings when needed and starts the shared
        /// transaction, unless one is already pending (it is then carried on).
        /// </summary>
        public static void BeginTransaction_Database()
        {
            if (DB_SQLConn.State != ConnectionState.Open)
                clsDbase.Db_Connect(clsDbase.GetConnectionString());
            if (DB_SQLConn.State == ConnectionState.Open && mySqlTrans == null)
                mySqlTrans = DB_SQLConn.BeginTransaction();
        }

        /// <summary>Commits the shared transaction.</summary>
        public static void CommitTransaction_Database()
        {
            if (mySqlTrans != null)
                mySqlTrans.Commit();
        }

        /// <summary>Rolls the shared transaction back.</summary>
        public static void RollbackTransaction_Database()
        {
            if (mySqlTrans != null)
                mySqlTrans.Rollback();
        }

        /// <summary>Discards the shared transaction, so the next save begins a new one.</summary>
        public static void DelTransaction_Database()
        {
            if (mySqlTrans != null)
            {
                mySqlTrans.Dispose();
                mySqlTrans = null;
            }
        }

        #endregion
    }
}

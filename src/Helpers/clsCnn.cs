namespace lanreTor
{
    /// <summary>
    /// Builds and opens the shared SQL Server connection (clsModule.DB_SQLConn) from the stored
    /// login settings. Each step is reported to TrcHandler.
    /// </summary>
    public static class clsCnn
    {
        #region  Objects

        public delegate void TrcEventHandler(string sTrc);

        /// <summary>
        /// Receives a trace line for each connection step.
        /// </summary>
        public static event TrcEventHandler TrcHandler;

        /// <summary>
        /// True when the data is reached through a cloud service instead of a direct connection;
        /// the direct connection is then not opened.
        /// </summary>
        public static bool IsCloud;

        private static string cnnString = "";

        #endregion

        private static void Trace(string sTrc)
        {
            TrcHandler?.Invoke(sTrc);
        }

        /// <summary>
        /// Fills the connection string from the login settings: server, database, SQL login,
        /// integrated security and time-out.
        /// </summary>
        public static void LoginFillCnn()
        {
            cnnString = clsDbase.GetConnectionString();
            Trace("Connection filled: " + clsModule.ServerName);
        }

        /// <summary>
        /// Opens clsModule.DB_SQLConn on the filled connection string and reports its state.
        /// </summary>
        public static void GetConnection()
        {
            clsDbase.Db_Connect(cnnString);
            Trace("Connection state: " + clsModule.DB_SQLConn.State.ToString());
        }
    }
}

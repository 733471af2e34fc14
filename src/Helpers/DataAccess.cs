using System.IO;
using SQLite;
using Xamarin.Essentials;

namespace lanreTor
{
    /// <summary>
    /// The local SQLite file that mirrors server tables on the device (visData.db in the app data
    /// folder). One connection is opened on first use and shared by every caller.
    /// </summary>
    public static class DataAccess
    {
        #region  Objects

        private static readonly object connLock = new object();
        private static SQLiteConnection sqlite;

        #endregion

        /// <summary>
        /// Opens the local mirror on first call and returns the same connection afterwards.
        /// </summary>
        public static SQLiteConnection GetSQLite()
        {
            lock (connLock)
            {
                if (sqlite == null)
                {
                    string path = Path.Combine(FileSystem.AppDataDirectory, "visData.db");
                    sqlite = new SQLiteConnection(path);
                }

                return sqlite;
            }
        }
    }
}

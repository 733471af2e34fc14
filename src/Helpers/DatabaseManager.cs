using System;
using System.Data;
using System.Threading.Tasks;
using SQLite;

namespace lanreTor
{
    /// <summary>
    /// Visual data set: the local SQLite mirror (DataAccess.GetSQLite) that the data layer asks
    /// before the server. GetData answers only for tables the mirror holds; for anything else it
    /// returns null, and the caller goes to the server.
    /// </summary>
    public class DatabaseManager
    {
        #region  Objects

        private static readonly object instLock = new object();
        private static DatabaseManager instance;

        #endregion

        /// <summary>
        /// The shared manager used by the data layer.
        /// </summary>
        public static DatabaseManager Instance
        {
            get
            {
                lock (instLock)
                {
                    if (instance == null)
                    {
                        instance = new DatabaseManager();
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Creates the local tables the start-up reads and writes: the upload requests and the
        /// journal and invoice rows waiting to be uploaded, with the date they were last uploaded.
        /// </summary>
        public async Task CreateTables()
        {
            SQLiteConnection db = DataAccess.GetSQLite();

            db.CreateTable<CMastersDataUp>();
            db.Execute("CREATE TABLE IF NOT EXISTS tblproJarchsLastUpdated (lastupdated datetime)");
            db.Execute("CREATE TABLE IF NOT EXISTS tblproJDet (ID integer PRIMARY KEY AUTOINCREMENT, Ins_date datetime, Uploaded integer DEFAULT 0)");
            db.Execute("CREATE TABLE IF NOT EXISTS tblproJVou (ID integer PRIMARY KEY AUTOINCREMENT, Inv_date datetime, Uploaded integer DEFAULT 0)");
            db.Execute("CREATE TABLE IF NOT EXISTS tblProInvHead (ID integer PRIMARY KEY AUTOINCREMENT, Inv_date datetime, Uploaded integer DEFAULT 0)");
            db.Execute("CREATE TABLE IF NOT EXISTS tblProInvDetail (ID integer PRIMARY KEY AUTOINCREMENT, Inv_date datetime, Uploaded integer DEFAULT 0)");
        }

        /// <summary>
        /// Runs the query on the local mirror and returns its rows. Returns null when the text is
        /// empty or the mirror cannot answer it (a table it does not hold, or SQL it cannot run).
        /// </summary>
        public DataTable GetData(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
            {
                return null;
            }

            SQLiteConnection db = DataAccess.GetSQLite();
            lock (db)
            {
                SQLitePCL.sqlite3_stmt stmt;
                try
                {
                    stmt = SQLite3.Prepare2(db.Handle, sql);
                }
                catch (SQLiteException)
                {
                    return null;
                }

                try
                {
                    var table = new DataTable();
                    int cols = SQLite3.ColumnCount(stmt);
                    for (int i = 0; i < cols; i++)
                    {
                        table.Columns.Add(SQLite3.ColumnName16(stmt, i), typeof(object));
                    }

                    while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                    {
                        var row = table.NewRow();
                        for (int i = 0; i < cols; i++)
                        {
                            switch (SQLite3.ColumnType(stmt, i))
                            {
                                case SQLite3.ColType.Integer:
                                    row[i] = SQLite3.ColumnInt64(stmt, i);
                                    break;
                                case SQLite3.ColType.Float:
                                    row[i] = SQLite3.ColumnDouble(stmt, i);
                                    break;
                                case SQLite3.ColType.Text:
                                    row[i] = SQLite3.ColumnString(stmt, i);
                                    break;
                                case SQLite3.ColType.Blob:
                                    row[i] = SQLite3.ColumnByteArray(stmt, i);
                                    break;
                                default:
                                    row[i] = DBNull.Value;
                                    break;
                            }
                        }
                        table.Rows.Add(row);
                    }

                    return table;
                }
                finally
                {
                    SQLite3.Finalize(stmt);
                }
            }
        }
    }
}

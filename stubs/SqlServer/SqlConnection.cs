// Stand-in for System.Data.SqlClient.SqlConnection (the company's SQL Server): a connection string's
// Data Source + Initial Catalog select a SQLite file in the stand-in's data folder
// (VISMOBILE_SQLSERVER_DATA, default ~/.visMobile/sqlserver). No network address is ever contacted.
// A catalog opened for the first time is created from the schema script (src/Schema/visMobile.sql).
using System.Collections.Concurrent;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : DbConnection, ICloneable
    {
        private static readonly object s_createLock = new object();
        private static readonly ConcurrentDictionary<string, TSqlCatalog> s_catalogs =
            new ConcurrentDictionary<string, TSqlCatalog>(StringComparer.OrdinalIgnoreCase);
        private static int s_batteriesDone;

        private string _connectionString = "";
        private string _dataSource = "";
        private string _database = "";
        private int _timeout = 15;
        private ConnectionState _state = ConnectionState.Closed;

        internal SqliteConnection Inner;
        internal SqlTransaction CurrentTransaction;
        internal TSqlCatalog Catalog;

        public SqlConnection() { }

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>The folder holding the stand-in's catalogs.</summary>
        internal static string DataFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("VISMOBILE_SQLSERVER_DATA");
                if (string.IsNullOrWhiteSpace(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".visMobile", "sqlserver");
                return dir;
            }
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                if (_state != ConnectionState.Closed)
                    throw new InvalidOperationException("The ConnectionString property has not been initialized or the connection is open.");
                _connectionString = value ?? "";
                ParseConnectionString();
            }
        }

        public override int ConnectionTimeout => _timeout;
        public override string Database => _database;
        public override string DataSource => _dataSource;
        /// <summary>
        /// This is a fixed version string; SqlClient reports the connected server's version and
        /// throws while the connection is closed.
        /// </summary>
        public override string ServerVersion => "12.00.2000";
        public override ConnectionState State => _state;
        /// <summary>
        /// This is always the machine name; SqlClient returns the connection string's Workstation
        /// ID when one is given.
        /// </summary>
        public string WorkstationId => Environment.MachineName;

        private void ParseConnectionString()
        {
            _dataSource = "";
            _database = "";
            _timeout = 15;
            if (_connectionString.Trim().Length == 0) return;
            var b = new DbConnectionStringBuilder();
            try
            {
                b.ConnectionString = _connectionString;
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException("Format of the initialization string does not conform to specification.", ex);
            }
            // Keys other than those below are ignored here, while SqlClient throws
            // ArgumentException for a keyword it does not support.
            foreach (string key in b.Keys)
            {
                string k = key.Trim().ToLowerInvariant().Replace(" ", "");
                string v = Convert.ToString(b[key])?.Trim() ?? "";
                switch (k)
                {
                    case "datasource":
                    case "server":
                    case "address":
                    case "addr":
                    case "networkaddress":
                        _dataSource = v;
                        break;
                    case "initialcatalog":
                    case "database":
                        _database = v;
                        break;
                    case "connecttimeout":
                    case "connectiontimeout":
                    case "timeout":
                        int t;
                        if (int.TryParse(v, out t)) _timeout = t;
                        break;
                }
            }
        }

        private static string Sanitise(string s, string fallback)
        {
            var sb = new StringBuilder();
            foreach (char c in (s ?? "").Trim())
                sb.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' ? c : '_');
            string r = sb.ToString().Trim('.');
            return r.Length == 0 ? fallback : r;
        }

        /// <summary>The SQLite file that holds this connection's catalog.</summary>
        internal string FilePath =>
            Path.Combine(DataFolder, Sanitise(_dataSource, "local"), Sanitise(_database, "master") + ".sqlite");

        public override void Open()
        {
            if (_state == ConnectionState.Open)
                throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            if (_connectionString.Trim().Length == 0)
                throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            // A real server refuses a connection that names no server or no database the login can open.
            if (string.IsNullOrWhiteSpace(_dataSource))
                throw new SqlException("A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found or was not accessible.", 53);
            if (string.IsNullOrWhiteSpace(_database))
                throw new SqlException("Cannot open database \"\" requested by the login. The login failed.", 4060);
            if (Interlocked.Exchange(ref s_batteriesDone, 1) == 0)
                SQLitePCL.Batteries_V2.Init();
            string path = FilePath;
            try
            {
                EnsureCatalog(path);
                var csb = new SqliteConnectionStringBuilder
                {
                    DataSource = path,
                    Mode = SqliteOpenMode.ReadWrite,
                    Pooling = false, // a catalog file removed and made again is never served by an old handle
                    DefaultTimeout = Math.Max(_timeout, 30)
                };
                var conn = new SqliteConnection(csb.ToString());
                conn.Open();
                TSqlFunctions.Register(conn);
                using (var c = conn.CreateCommand())
                {
                    c.CommandText = "PRAGMA busy_timeout=30000;";
                    c.ExecuteNonQuery();
                }
                Inner = conn;
                Catalog = s_catalogs.GetOrAdd(path, p => TSqlCatalog.Load(conn));
                _state = ConnectionState.Open;
            }
            catch (SqliteException ex)
            {
                throw new SqlException(ex.Message, ex.SqliteErrorCode, ex);
            }
        }

        /// <summary>
        /// This opens synchronously and ignores the cancellation token, whereas SqlClient opens
        /// asynchronously and honours the token.
        /// </summary>
        public override Threading.Tasks.Task OpenAsync(CancellationToken cancellationToken)
        {
            Open();
            return Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>Creates a catalog from the embedded schema script the first time it is opened.</summary>
        private static void EnsureCatalog(string path)
        {
            if (File.Exists(path)) return;
            lock (s_createLock)
            {
                if (File.Exists(path)) return;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string tmp = path + ".creating";
                if (File.Exists(tmp)) File.Delete(tmp);
                var csb = new SqliteConnectionStringBuilder { DataSource = tmp, Mode = SqliteOpenMode.ReadWriteCreate, Pooling = false };
                using (var conn = new SqliteConnection(csb.ToString()))
                {
                    conn.Open();
                    TSqlFunctions.Register(conn);
                    TSqlCatalog.CreateFromScript(conn, TSqlCatalog.ReadSchemaScript());
                    using (var c = conn.CreateCommand())
                    {
                        c.CommandText = "PRAGMA journal_mode=WAL;";
                        c.ExecuteNonQuery();
                    }
                }
                File.Move(tmp, path);
                s_catalogs.TryRemove(path, out _);
            }
        }

        public override void Close()
        {
            if (_state == ConnectionState.Closed) return;
            if (CurrentTransaction != null)
            {
                try { CurrentTransaction.Rollback(); } catch { }
                CurrentTransaction = null;
            }
            Inner?.Dispose();
            Inner = null;
            _state = ConnectionState.Closed;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        /// <summary>
        /// SqlClient throws unless the connection is open, and it switches database without
        /// closing. Here a closed connection just takes the new name, and an open one is closed and
        /// reopened, which rolls back its transaction.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            bool wasOpen = _state == ConnectionState.Open;
            Close();
            _database = databaseName ?? "";
            if (wasOpen) Open();
        }

        public new SqlTransaction BeginTransaction() => BeginTransaction(IsolationLevel.Unspecified, null);
        public new SqlTransaction BeginTransaction(IsolationLevel iso) => BeginTransaction(iso, null);
        public SqlTransaction BeginTransaction(string transactionName) => BeginTransaction(IsolationLevel.Unspecified, transactionName);

        public SqlTransaction BeginTransaction(IsolationLevel iso, string transactionName)
        {
            if (_state != ConnectionState.Open)
                throw new InvalidOperationException("BeginTransaction requires an open and available Connection. The connection's current state is closed.");
            if (CurrentTransaction != null)
                throw new InvalidOperationException("SqlConnection does not support parallel transactions.");
            // SqlClient applies the requested isolation level, but here neither the level nor the
            // transaction name reaches the SQLite transaction.
            SqliteTransaction tx;
            try
            {
                // BEGIN IMMEDIATE: the transaction holds the file's write lock from the start, so its own
                // writes never fail on a snapshot another connection moved; other writers wait for it.
                tx = Inner.BeginTransaction(deferred: false);
            }
            catch (SqliteException ex)
            {
                throw new SqlException(ex.Message, ex.SqliteErrorCode, ex);
            }
            CurrentTransaction = new SqlTransaction(this, tx, iso);
            return CurrentTransaction;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction(isolationLevel, null);

        /// <summary>
        /// The command starts with the connection's open transaction already set. SqlClient's
        /// CreateCommand leaves Transaction null, and executing without it while a transaction is
        /// open throws.
        /// </summary>
        public new SqlCommand CreateCommand() => new SqlCommand(null, this, CurrentTransaction);

        protected override DbCommand CreateDbCommand() => CreateCommand();

        public object Clone() => new SqlConnection(_connectionString);

        /// <summary>SqlClient's pool clearing: nothing is pooled here beyond SQLite's own pool.</summary>
        public static void ClearAllPools() => SqliteConnection.ClearAllPools();
        /// <summary>
        /// This clears every SQLite pool, not just this connection's pool as SqlClient does.
        /// </summary>
        public static void ClearPool(SqlConnection connection) => SqliteConnection.ClearAllPools();
    }
}

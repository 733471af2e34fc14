// Stand-in for System.Data.SqlClient.SqlCommand: the T-SQL text is translated (TSqlTranslator) and
// run on the connection's SQLite file, inside the connection's open transaction when there is one.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : DbCommand, ICloneable
    {
        private string _text = "";
        private SqlConnection _connection;
        private SqlTransaction _transaction;
        private readonly SqlParameterCollection _parameters = new SqlParameterCollection();

        public SqlCommand() { }
        public SqlCommand(string cmdText) { CommandText = cmdText; }
        public SqlCommand(string cmdText, SqlConnection connection) { CommandText = cmdText; _connection = connection; }

        public SqlCommand(string cmdText, SqlConnection connection, SqlTransaction transaction)
        {
            CommandText = cmdText;
            _connection = connection;
            _transaction = transaction;
        }

        public override string CommandText { get => _text; set => _text = value ?? ""; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;

        public new SqlConnection Connection { get => _connection; set => _connection = value; }
        protected override DbConnection DbConnection { get => _connection; set => _connection = (SqlConnection)value; }

        public new SqlTransaction Transaction { get => _transaction; set => _transaction = value; }
        protected override DbTransaction DbTransaction { get => _transaction; set => _transaction = (SqlTransaction)value; }

        public new SqlParameterCollection Parameters => _parameters;
        protected override DbParameterCollection DbParameterCollection => _parameters;

        public new SqlParameter CreateParameter() => new SqlParameter();
        protected override DbParameter CreateDbParameter() => CreateParameter();

        /// <summary>
        /// Cancel and Prepare do nothing here; SqlClient's Cancel asks the server to stop the
        /// running command, and Prepare compiles the command on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        public object Clone()
        {
            var c = new SqlCommand(_text, _connection, _transaction) { CommandType = CommandType, CommandTimeout = CommandTimeout };
            foreach (var p in _parameters.Items) c.Parameters.Add((SqlParameter)p.Clone());
            return c;
        }

        #region Execution

        /// <summary>
        /// Only the connection is checked here; SqlClient also throws InvalidOperationException
        /// when CommandText is empty, and this stub does not.
        /// </summary>
        private SqlConnection OpenConnection(string method)
        {
            if (_connection == null)
                throw new InvalidOperationException(method + ": Connection property has not been initialized.");
            if (_connection.State != ConnectionState.Open)
                throw new InvalidOperationException(method + " requires an open and available Connection. The connection's current state is closed.");
            return _connection;
        }

        private static readonly Regex s_paramName = new Regex(@"(?<![\w@])@[A-Za-z_#$][\w#$]*", RegexOptions.Compiled);

        private SqliteCommand NewInner(SqlConnection conn, string sql, IDictionary<string, object> extra)
        {
            var c = conn.Inner.CreateCommand();
            c.CommandText = sql;
            c.CommandTimeout = CommandTimeout;
            // The command joins the connection's open transaction, as the server's session does.
            c.Transaction = conn.CurrentTransaction?.Inner;
            // Parameter names are case-insensitive on the server: each is bound under every spelling the text uses.
            var spellings = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in s_paramName.Matches(sql))
            {
                List<string> l;
                if (!spellings.TryGetValue(m.Value, out l)) spellings[m.Value] = l = new List<string>();
                if (!l.Contains(m.Value)) l.Add(m.Value);
            }
            foreach (var p in _parameters.Items)
            {
                List<string> names;
                if (!spellings.TryGetValue("@" + SqlParameterCollection.Bare(p.ParameterName), out names)) continue;
                object v = TSqlValues.ToStored(p);
                foreach (string n in names)
                    if (!c.Parameters.Contains(n)) c.Parameters.AddWithValue(n, v);
            }
            if (extra != null)
                foreach (var kv in extra)
                {
                    List<string> names;
                    if (!spellings.TryGetValue(kv.Key, out names)) continue;
                    foreach (string n in names)
                        if (!c.Parameters.Contains(n)) c.Parameters.AddWithValue(n, kv.Value);
                }
            return c;
        }

        private static SqlException Wrap(Exception ex)
        {
            if (ex is SqlException se) return se;
            var sq = ex as SqliteException;
            string msg = ex.Message;
            if (sq != null && msg.StartsWith("SQLite Error ", StringComparison.Ordinal))
            {
                int k = msg.IndexOf(": ", StringComparison.Ordinal);
                if (k > 0) msg = msg.Substring(k + 2);
            }
            // The exception's number is SQLite's result code, or 50000 when there is none, and not
            // the SQL Server error number SqlClient reports.
            return new SqlException(msg, sq?.SqliteErrorCode ?? 50000, ex);
        }

        /// <summary>Runs all steps but the last SQL text, which is returned to run in the caller's mode.</summary>
        private string RunSteps(SqlConnection conn, out int affected, out Dictionary<string, object> extra)
        {
            List<TStep> steps;
            extra = null;
            if (CommandType == CommandType.StoredProcedure)
            {
                TSqlFunctionDef def;
                steps = conn.Catalog.ProcedureSteps(_text, out def);
                // procedure parameters not sent take NULL
                extra = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                // SQL Server rejects a call that leaves out a parameter with no declared default,
                // but this stub binds every omitted parameter as NULL.
                foreach (string p in def.Params)
                    if (_parameters.IndexOf(p) < 0) extra[p] = DBNull.Value;
            }
            else steps = conn.Catalog.Translate(_text);
            var pending = new List<string>();
            int count = 0;
            var ex2 = extra;
            void Flush()
            {
                if (pending.Count == 0) return;
                using (var c = NewInner(conn, string.Join(";\n", pending), ex2)) count += Math.Max(0, c.ExecuteNonQuery());
                pending.Clear();
            }
            void Run(List<TStep> list)
            {
                foreach (var s in list)
                {
                    if (s.Sql != null) { pending.Add(s.Sql); continue; }
                    Flush();
                    object v;
                    using (var c = NewInner(conn, s.Condition, ex2)) v = c.ExecuteScalar();
                    bool cond = v != null && !(v is DBNull) && Convert.ToInt64(v) != 0;
                    Run(cond ? s.Then : s.Else);
                }
            }
            Run(steps);
            affected = count;
            return string.Join(";\n", pending);
        }

        /// <summary>
        /// Counts are summed with negative ones taken as zero, so this never returns -1. SqlClient
        /// returns -1 for statements other than INSERT, UPDATE and DELETE, such as a SELECT.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            var conn = OpenConnection("ExecuteNonQuery");
            try
            {
                int affected;
                Dictionary<string, object> extra;
                string last = RunSteps(conn, out affected, out extra);
                if (last.Length > 0)
                    using (var c = NewInner(conn, last, extra)) affected += Math.Max(0, c.ExecuteNonQuery());
                return affected;
            }
            catch (SqliteException ex)
            {
                throw Wrap(ex);
            }
        }

        public override object ExecuteScalar()
        {
            using (var r = ExecuteReader())
            {
                if (!r.Read()) return null;
                return r.FieldCount > 0 ? r.GetValue(0) : null;
            }
        }

        public new SqlDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

        public new SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            var conn = OpenConnection("ExecuteReader");
            SqliteCommand c = null;
            try
            {
                int affected;
                Dictionary<string, object> extra;
                string last = RunSteps(conn, out affected, out extra);
                if (last.Length == 0) last = "SELECT NULL WHERE 0";
                c = NewInner(conn, last, extra);
                var inner = c.ExecuteReader();
                return new SqlDataReader(inner, c, behavior.HasFlag(CommandBehavior.CloseConnection) ? conn : null);
            }
            catch (SqliteException ex)
            {
                c?.Dispose();
                throw Wrap(ex);
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

        public new Task<SqlDataReader> ExecuteReaderAsync() => ExecuteReaderAsync(CommandBehavior.Default, CancellationToken.None);
        public new Task<SqlDataReader> ExecuteReaderAsync(CancellationToken cancellationToken) => ExecuteReaderAsync(CommandBehavior.Default, cancellationToken);
        public new Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior) => ExecuteReaderAsync(behavior, CancellationToken.None);

        /// <summary>
        /// This runs synchronously on the calling thread and ignores the cancellation token, unlike
        /// SqlClient, which runs the command asynchronously and can cancel it.
        /// </summary>
        public new Task<SqlDataReader> ExecuteReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        {
            try
            {
                return Task.FromResult(ExecuteReader(behavior));
            }
            catch (Exception ex)
            {
                return Task.FromException<SqlDataReader>(ex);
            }
        }

        /// <summary>
        /// This is also synchronous, and the token is ignored.
        /// </summary>
        protected override Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
        {
            try
            {
                return Task.FromResult<DbDataReader>(ExecuteReader(behavior));
            }
            catch (Exception ex)
            {
                return Task.FromException<DbDataReader>(ex);
            }
        }

        #endregion
    }
}

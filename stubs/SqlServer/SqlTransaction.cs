// Stand-in for System.Data.SqlClient.SqlTransaction: a transaction on the connection's SQLite file.
// Every command run on the connection while it is open joins it; Commit/Rollback end it.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlTransaction : DbTransaction
    {
        private SqlConnection _connection;
        private readonly IsolationLevel _iso;
        internal SqliteTransaction Inner;

        internal SqlTransaction(SqlConnection connection, SqliteTransaction inner, IsolationLevel iso)
        {
            _connection = connection;
            Inner = inner;
            _iso = iso;
        }

        public new SqlConnection Connection => _connection;
        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => _iso == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : _iso;

        private void CheckActive()
        {
            if (Inner == null)
                throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
        }

        public override void Commit()
        {
            CheckActive();
            try
            {
                Inner.Commit();
            }
            catch (SqliteException ex)
            {
                throw new SqlException(ex.Message, ex.SqliteErrorCode, ex);
            }
            finally
            {
                Finish();
            }
        }

        public override void Rollback()
        {
            CheckActive();
            try
            {
                Inner.Rollback();
            }
            catch (SqliteException ex)
            {
                throw new SqlException(ex.Message, ex.SqliteErrorCode, ex);
            }
            finally
            {
                Finish();
            }
        }

        /// <summary>
        /// The name is ignored and the whole transaction rolls back, while SqlClient rolls back
        /// only to the savepoint of that name.
        /// </summary>
        public void Rollback(string transactionName) => Rollback();

        private void Finish()
        {
            Inner?.Dispose();
            Inner = null;
            if (_connection != null && _connection.CurrentTransaction == this)
                _connection.CurrentTransaction = null;
            _connection = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null)
            {
                try { Inner.Rollback(); } catch { }
                Finish();
            }
            base.Dispose(disposing);
        }
    }
}

// Stand-in for System.Data.SqlClient.SqlDataReader: reads SQLite rows and gives each value the CLR
// type SQL Server gives for the column's declared type (int, smallint, bit -> bool, float -> double,
// datetime -> DateTime from the stored ISO text, uniqueidentifier -> Guid). Expression columns give
// int/long/double/string, and DateTime for ISO date text.
using System.Collections;
using System.Data.Common;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlDataReader : DbDataReader
    {
        private SqliteDataReader _inner;
        private SqliteCommand _command;
        private SqlConnection _closeConnection;
        private Type[] _declared;
        private bool _closed;

        internal SqlDataReader(SqliteDataReader inner, SqliteCommand command, SqlConnection closeConnection)
        {
            _inner = inner;
            _command = command;
            _closeConnection = closeConnection;
        }

        private Type Declared(int i)
        {
            if (_declared == null || _declared.Length != _inner.FieldCount)
            {
                _declared = new Type[_inner.FieldCount];
                for (int k = 0; k < _declared.Length; k++)
                {
                    string decl;
                    try { decl = _inner.GetDataTypeName(k); } catch (InvalidOperationException) { decl = null; }
                    _declared[k] = TSqlValues.ClrTypeOfDeclared(decl);
                }
            }
            return _declared[i];
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => 0;
        public override int FieldCount => _inner.FieldCount;
        public override bool HasRows => _inner.HasRows;
        public override bool IsClosed => _closed;
        public override int RecordsAffected => _inner.RecordsAffected;
        public override int VisibleFieldCount => _inner.FieldCount;

        public override bool Read()
        {
            try
            {
                return _inner.Read();
            }
            catch (SqliteException ex)
            {
                throw new SqlException(ex.Message, ex.SqliteErrorCode, ex);
            }
        }

        public override bool NextResult()
        {
            _declared = null;
            try
            {
                return _inner.NextResult();
            }
            catch (SqliteException ex)
            {
                throw new SqlException(ex.Message, ex.SqliteErrorCode, ex);
            }
        }

        public override string GetName(int ordinal) => _inner.GetName(ordinal);

        public override int GetOrdinal(string name)
        {
            try
            {
                return _inner.GetOrdinal(name);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new IndexOutOfRangeException(name);
            }
            catch (InvalidOperationException)
            {
                throw new IndexOutOfRangeException(name);
            }
        }

        public override string GetDataTypeName(int ordinal)
        {
            var t = Declared(ordinal);
            // A column with no declared type gives sql_variant, and any other gives the SQLite
            // column's declared name in lower case, while SqlClient names the server's own type
            // for every column.
            if (t == null) return "sql_variant";
            return _inner.GetDataTypeName(ordinal).ToLowerInvariant();
        }

        /// <summary>
        /// An expression column with no declared type reports object here, while SqlClient reports
        /// the CLR type of the expression's result.
        /// </summary>
        public override Type GetFieldType(int ordinal) => Declared(ordinal) ?? typeof(object);

        public override object GetValue(int ordinal)
        {
            object raw = _inner.IsDBNull(ordinal) ? DBNull.Value : _inner.GetValue(ordinal);
            return TSqlValues.FromStored(raw, Declared(ordinal));
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);

        private T Get<T>(int ordinal)
        {
            object v = GetValue(ordinal);
            // SqlClient throws SqlNullValueException for a null value; this stub throws
            // InvalidCastException instead.
            if (v is DBNull) throw new InvalidCastException("Data is Null. This method or property cannot be called on Null values.");
            if (v is T t) return t;
            if (typeof(T) == typeof(Guid)) return (T)(object)Guid.Parse(Convert.ToString(v, CultureInfo.InvariantCulture));
            if (typeof(T) == typeof(DateTime))
            {
                DateTime d;
                if (TSqlValues.TryToDate(v, 0, out d)) return (T)(object)d;
            }
            // Values of another type are converted here, so GetInt32 on a bigint or text column
            // can succeed; SqlClient's typed getters do not convert and throw
            // InvalidCastException.
            return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }

        public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);
        public override byte GetByte(int ordinal) => Get<byte>(ordinal);
        public override char GetChar(int ordinal) => Get<string>(ordinal)[0];
        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);
        public override double GetDouble(int ordinal) => Get<double>(ordinal);
        public override float GetFloat(int ordinal) => Get<float>(ordinal);
        public override Guid GetGuid(int ordinal) => Get<Guid>(ordinal);
        public override short GetInt16(int ordinal) => Get<short>(ordinal);
        public override int GetInt32(int ordinal) => Get<int>(ordinal);
        public override long GetInt64(int ordinal) => Get<long>(ordinal);
        public override string GetString(int ordinal) => Get<string>(ordinal);
        public TimeSpan GetTimeSpan(int ordinal) => TimeSpan.Parse(Get<string>(ordinal), CultureInfo.InvariantCulture);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
            => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
            => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override Stream GetStream(int ordinal) => _inner.GetStream(ordinal);

        public override IEnumerator GetEnumerator() => new DbEnumerator(this, false);

        /// <summary>Column information without key flags, as SqlClient gives it without CommandBehavior.KeyInfo.</summary>
        public override DataTable GetSchemaTable()
        {
            var t = new DataTable("SchemaTable");
            t.Columns.Add("ColumnName", typeof(string));
            t.Columns.Add("ColumnOrdinal", typeof(int));
            t.Columns.Add("ColumnSize", typeof(int));
            t.Columns.Add("NumericPrecision", typeof(short));
            t.Columns.Add("NumericScale", typeof(short));
            t.Columns.Add("DataType", typeof(Type));
            t.Columns.Add("ProviderType", typeof(int));
            t.Columns.Add("IsLong", typeof(bool));
            t.Columns.Add("AllowDBNull", typeof(bool));
            t.Columns.Add("IsReadOnly", typeof(bool));
            t.Columns.Add("IsRowVersion", typeof(bool));
            t.Columns.Add("IsUnique", typeof(bool));
            t.Columns.Add("IsKey", typeof(bool));
            t.Columns.Add("IsAutoIncrement", typeof(bool));
            t.Columns.Add("BaseSchemaName", typeof(string));
            t.Columns.Add("BaseCatalogName", typeof(string));
            t.Columns.Add("BaseTableName", typeof(string));
            t.Columns.Add("BaseColumnName", typeof(string));
            t.Columns.Add("DataTypeName", typeof(string));
            for (int i = 0; i < FieldCount; i++)
            {
                var r = t.NewRow();
                r["ColumnName"] = GetName(i);
                r["ColumnOrdinal"] = i;
                // Size, precision, scale, provider type and nullability are fixed values here,
                // while SqlClient fills them from the column's real definition.
                r["ColumnSize"] = -1;
                r["NumericPrecision"] = DBNull.Value;
                r["NumericScale"] = DBNull.Value;
                r["DataType"] = GetFieldType(i);
                r["ProviderType"] = 0;
                r["IsLong"] = false;
                r["AllowDBNull"] = true;
                r["IsReadOnly"] = false;
                r["IsRowVersion"] = false;
                r["IsUnique"] = false;
                r["IsKey"] = false;
                r["IsAutoIncrement"] = false;
                r["BaseColumnName"] = GetName(i);
                r["DataTypeName"] = GetDataTypeName(i);
                t.Rows.Add(r);
            }
            return t;
        }

        public override void Close()
        {
            if (_closed) return;
            _closed = true;
            _inner?.Dispose();
            _command?.Dispose();
            _inner = null;
            _command = null;
            _closeConnection?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}

// Stand-in for System.Data.SqlClient.SqlParameter and SqlParameterCollection. Values reach the
// SQLite file the way the server would store them (see TSqlValues.ToStored): dates as ISO text,
// Guids as text, bools as 0/1, decimals as numbers.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SqlClient
{
    public sealed class SqlParameter : DbParameter, ICloneable
    {
        private string _name = "";
        private object _value;
        private SqlDbType _sqlDbType = SqlDbType.NVarChar;
        private bool _typeSet;
        private ParameterDirection _direction = ParameterDirection.Input;

        public SqlParameter() { }

        public SqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public SqlParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public SqlParameter(string parameterName, SqlDbType dbType, int size)
            : this(parameterName, dbType)
        {
            Size = size;
        }

        public SqlParameter(string parameterName, SqlDbType dbType, int size, string sourceColumn)
            : this(parameterName, dbType, size)
        {
            SourceColumn = sourceColumn;
        }

        /// <summary>True when the type was given (Add(name, SqlDbType)); the value is then converted to it.</summary>
        internal bool TypeSet => _typeSet;

        public SqlDbType SqlDbType
        {
            get { return _typeSet ? _sqlDbType : TSqlValues.InferSqlDbType(_value); }
            set { _sqlDbType = value; _typeSet = true; }
        }

        public override DbType DbType
        {
            get { return TSqlValues.ToDbType(SqlDbType); }
            set { _sqlDbType = TSqlValues.FromDbType(value); _typeSet = true; }
        }

        public override void ResetDbType() { _typeSet = false; }

        public override ParameterDirection Direction { get => _direction; set => _direction = value; }
        public override bool IsNullable { get; set; }
        public override string ParameterName { get => _name; set => _name = value ?? ""; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get => _value; set => _value = value; }
        /// <summary>
        /// This gives the plain CLR value, while SqlClient's SqlValue gives it as a
        /// System.Data.SqlTypes value such as SqlInt32.
        /// </summary>
        public object SqlValue { get => _value; set => _value = value; }

        public object Clone()
        {
            var p = new SqlParameter { _name = _name, _value = _value, _sqlDbType = _sqlDbType, _typeSet = _typeSet, _direction = _direction };
            p.Size = Size;
            p.IsNullable = IsNullable;
            p.SourceColumn = SourceColumn;
            return p;
        }

        public override string ToString() => _name;
    }

    public sealed class SqlParameterCollection : DbParameterCollection
    {
        private readonly List<SqlParameter> _items = new List<SqlParameter>();

        internal SqlParameterCollection() { }

        internal List<SqlParameter> Items => _items;

        public override int Count => _items.Count;
        public override object SyncRoot => ((ICollection)_items).SyncRoot;

        public new SqlParameter this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public new SqlParameter this[string parameterName]
        {
            get
            {
                int i = IndexOf(parameterName);
                if (i < 0) throw new IndexOutOfRangeException("An SqlParameter with ParameterName '" + parameterName + "' is not contained by this SqlParameterCollection.");
                return _items[i];
            }
            set
            {
                int i = IndexOf(parameterName);
                if (i < 0) throw new IndexOutOfRangeException("An SqlParameter with ParameterName '" + parameterName + "' is not contained by this SqlParameterCollection.");
                _items[i] = value;
            }
        }

        public SqlParameter Add(SqlParameter value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // A parameter that already belongs to another collection is added anyway here;
            // SqlClient throws ArgumentException for that.
            _items.Add(value);
            return value;
        }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => Add(new SqlParameter(parameterName, sqlDbType));
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size) => Add(new SqlParameter(parameterName, sqlDbType, size));
        public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size, string sourceColumn) => Add(new SqlParameter(parameterName, sqlDbType, size, sourceColumn));

        public override int Add(object value)
        {
            Add((SqlParameter)value);
            return _items.Count - 1;
        }

        public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter(parameterName, value));

        public void AddRange(SqlParameter[] values)
        {
            foreach (var p in values) Add(p);
        }

        public override void AddRange(Array values)
        {
            foreach (object p in values) Add((SqlParameter)p);
        }

        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as SqlParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as SqlParameter);

        public override int IndexOf(string parameterName)
        {
            // Names match case-insensitively after leading @, : and $ are dropped, so "@id" finds
            // a parameter named "id"; SqlClient does not drop the prefix.
            string n = Bare(parameterName);
            for (int i = 0; i < _items.Count; i++)
                if (string.Equals(Bare(_items[i].ParameterName), n, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        internal static string Bare(string name) => (name ?? "").TrimStart('@', ':', '$');

        public override void Insert(int index, object value) => _items.Insert(index, (SqlParameter)value);
        /// <summary>
        /// Removing a parameter that is not in the collection does nothing here; SqlClient throws
        /// ArgumentException.
        /// </summary>
        public override void Remove(object value) => _items.Remove(value as SqlParameter);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        /// <summary>
        /// A missing name gives IndexOf -1, so List.RemoveAt throws ArgumentOutOfRangeException,
        /// while SqlClient throws IndexOutOfRangeException.
        /// </summary>
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => this[parameterName];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (SqlParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => this[parameterName] = (SqlParameter)value;
    }
}

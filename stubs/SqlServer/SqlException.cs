// Stand-in for System.Data.SqlClient.SqlException: an error reported by the stand-in server
// (a SQLite error, a T-SQL text it cannot translate, or a conversion error).
using System.Data.Common;

namespace System.Data.SqlClient
{
    [Serializable]
    public sealed class SqlException : DbException
    {
        private readonly int _number;

        internal SqlException(string message, int number, Exception inner = null)
            : base(message, inner)
        {
            _number = number;
            HResult = unchecked((int)0x80131904);
        }

        public int Number => _number;
        public override int ErrorCode => HResult;
        public byte Class => 16;
        public byte State => 1;
        public int LineNumber => 1;
        public string Server => "";
        public string Procedure => "";
        public override string Source => "Core .Net SqlClient Data Provider";
    }
}

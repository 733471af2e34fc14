// Part of the SQL Server stand-in: how values are stored in and read back from the SQLite file.
// One storage form for dates: ISO text 'yyyy-MM-dd HH:mm:ss'. Reading gives the CLR types SQL Server
// would give for the column's declared type (int, smallint, bit, float, datetime, uniqueidentifier …).
using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    /// <summary>
    /// Converts values on their way into and out of the SQLite file. Parameter values are coerced
    /// to their declared SqlDbType and then reduced to SQLite forms: dates and Guids become text,
    /// bools become 0/1, and numbers become long or double. On the way back, FromStored uses the
    /// type from ClrTypeOfDeclared to return raw values as the CLR type of the column's declared
    /// type. TryParseDate is the shared date reader, reached through ToStoredValue and, through
    /// TryToDate, from CoerceTo and FromStored.
    /// </summary>
    internal static class TSqlValues
    {
        internal const string IsoFormat = "yyyy-MM-dd HH:mm:ss";
        private static readonly DateTime s_base = new DateTime(1900, 1, 1);

        private static readonly Regex s_dateText = new Regex(
            @"^\s*(?:(?<y>\d{4})[-/.](?<m>\d{1,2})[-/.](?<d>\d{1,2})|(?<a>\d{1,2})[-/.](?<b>\d{1,2})[-/.](?<c>\d{2,4})|(?<y2>\d{4})(?<m2>\d{2})(?<d2>\d{2}))" +
            @"(?:(?:\s+|T)(?<H>\d{1,2}):(?<M>\d{1,2})(?::(?<S>\d{1,2})(?:[.,:](?<F>\d{1,7}))?)?\s*(?<ampm>[AaPp][Mm])?)?\s*(?<z>Z|[+-]\d{2}:?\d{2})?\s*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex s_isoStored = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", RegexOptions.Compiled);

        internal static string ToIso(DateTime d) => d.ToString(IsoFormat, CultureInfo.InvariantCulture);

        internal static bool LooksStoredDate(string s) => s != null && s.Length == 19 && s_isoStored.IsMatch(s);

        /// <summary>Parses date text the way CONVERT(DATETIME, text, style) does. style 0/null = the server's
        /// default (us_english, mdy); 103/104/105 … = day first; 101/110 … = month first; ISO forms always.</summary>
        internal static bool TryParseDate(string text, int style, out DateTime result)
        {
            result = default(DateTime);
            if (text == null) return false;
            var m = s_dateText.Match(text);
            if (m.Success)
            {
                int y, mo, d;
                if (m.Groups["y"].Success)
                {
                    y = int.Parse(m.Groups["y"].Value); mo = int.Parse(m.Groups["m"].Value); d = int.Parse(m.Groups["d"].Value);
                }
                else if (m.Groups["y2"].Success)
                {
                    y = int.Parse(m.Groups["y2"].Value); mo = int.Parse(m.Groups["m2"].Value); d = int.Parse(m.Groups["d2"].Value);
                }
                else
                {
                    int a = int.Parse(m.Groups["a"].Value), b = int.Parse(m.Groups["b"].Value);
                    y = int.Parse(m.Groups["c"].Value);
                    if (m.Groups["c"].Value.Length == 2) y += y < 50 ? 2000 : 1900;
                    bool dayFirst = IsDayFirst(style);
                    // With style 0, a first number above 12 is taken as the day here, so
                    // '13/01/2024' gives 13 January; SQL Server under mdy rejects such text as out
                    // of range.
                    if (!dayFirst && a > 12 && style == 0) dayFirst = true;
                    if (dayFirst) { d = a; mo = b; } else { mo = a; d = b; }
                }
                int hh = 0, mi = 0, ss = 0; double frac = 0;
                if (m.Groups["H"].Success)
                {
                    hh = int.Parse(m.Groups["H"].Value); mi = int.Parse(m.Groups["M"].Value);
                    if (m.Groups["S"].Success) ss = int.Parse(m.Groups["S"].Value);
                    if (m.Groups["F"].Success) frac = double.Parse("0." + m.Groups["F"].Value, CultureInfo.InvariantCulture);
                    if (m.Groups["ampm"].Success)
                    {
                        bool pm = char.ToUpperInvariant(m.Groups["ampm"].Value[0]) == 'P';
                        if (hh == 12) hh = pm ? 12 : 0; else if (pm) hh += 12;
                    }
                }
                // Any year from 1 up is accepted here, while SQL Server's datetime starts at 1753.
                // The fraction added next is kept to the tick rather than rounded to datetime's
                // steps of about 1/300 second.
                if (y < 1 || y > 9999 || mo < 1 || mo > 12 || d < 1 || d > DateTime.DaysInMonth(y, mo) || hh > 23 || mi > 59 || ss > 59)
                    return false;
                result = new DateTime(y, mo, d, hh, mi, ss).AddTicks((long)Math.Round(frac * TimeSpan.TicksPerSecond));
                return true;
            }
            // Month names ('Jan  5 2024 10:00AM', '5 January 2024') as the server accepts them.
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result);
        }

        internal static bool IsDayFirst(int style)
        {
            switch (style % 100)
            {
                case 3: case 4: case 5: case 6: case 13: case 31: return true;
                default: return false;
            }
        }

        /// <summary>Any value as a date, as SQL Server's implicit conversion: numbers are days since 1900-01-01.</summary>
        internal static bool TryToDate(object v, int style, out DateTime d)
        {
            d = default(DateTime);
            switch (v)
            {
                case null: return false;
                case DBNull _: return false;
                case DateTime dt: d = dt; return true;
                case DateTimeOffset dto: d = dto.DateTime; return true;
                case long l: d = s_base.AddDays(l); return true;
                case int i: d = s_base.AddDays(i); return true;
                case double f: d = s_base.AddDays(f); return true;
                case string s: return TryParseDate(s, style, out d);
                default: return TryParseDate(Convert.ToString(v, CultureInfo.InvariantCulture), style, out d);
            }
        }

        /// <summary>A parameter's value as it is bound to SQLite.</summary>
        internal static object ToStored(SqlParameter p)
        {
            object v = p.Value;
            if (v == null || v is DBNull) return DBNull.Value;
            if (p.TypeSet) v = CoerceTo(p.SqlDbType, v);
            return ToStoredValue(v);
        }

        internal static object ToStoredValue(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case DBNull _: return DBNull.Value;
                case DateTime d: return ToIso(d);
                case DateTimeOffset o: return ToIso(o.DateTime);
                case Guid g: return g.ToString("D");
                case bool b: return b ? 1L : 0L;
                // Decimals are stored as double, so digits past double precision are lost; SQL
                // Server keeps decimal and money values exact.
                case decimal m: return (double)m;
                case float f: return (double)f;
                case char c: return c.ToString();
                case TimeSpan t: return t.ToString("c", CultureInfo.InvariantCulture);
                case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case string s:
                    DateTime dt;
                    // Text that looks like a date is rewritten to ISO form even when bound as a
                    // string, so an nvarchar column receives '2024-01-05 00:00:00' for
                    // '01/05/2024'; SQL Server stores the string as given.
                    if (LooksLikeDateText(s) && TryParseDate(s, 0, out dt)) return ToIso(dt);
                    return s;
                case byte[] bytes: return bytes;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    return Convert.ToInt64(v, CultureInfo.InvariantCulture);
                case ulong u: return (long)u;
                case double _: return v;
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        private static readonly Regex s_dateLike = new Regex(
            @"^\s*(\d{1,2}/\d{1,2}/\d{4}|\d{4}-\d{1,2}-\d{1,2})(\s+\d{1,2}:\d{2}(:\d{2}([.,]\d{1,7})?)?(\s*[AaPp][Mm])?|T\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?\s*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>Text that a datetime column would take as a date ('MM/dd/yyyy[ time]', ISO forms).</summary>
        internal static bool LooksLikeDateText(string s) => s != null && s.Length >= 8 && s.Length <= 40 && s_dateLike.IsMatch(s);

        /// <summary>The conversion SqlClient makes to a parameter's declared type.</summary>
        private static object CoerceTo(SqlDbType t, object v)
        {
            if (v is Enum) v = Convert.ToInt64(v, CultureInfo.InvariantCulture);
            var inv = CultureInfo.InvariantCulture;
            switch (t)
            {
                case SqlDbType.Int: case SqlDbType.BigInt: case SqlDbType.SmallInt: case SqlDbType.TinyInt:
                    return v is string si ? (object)long.Parse(si.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture) : Convert.ToInt64(v, inv);
                case SqlDbType.Bit:
                    return v is string sb ? (object)(sb.Trim() == "1" || bool.Parse(sb.Trim())) : Convert.ToBoolean(v, inv);
                case SqlDbType.Float: case SqlDbType.Real: case SqlDbType.Decimal: case SqlDbType.Money: case SqlDbType.SmallMoney:
                    return v is string sf ? (object)double.Parse(sf.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture) : Convert.ToDouble(v, inv);
                case SqlDbType.DateTime: case SqlDbType.Date: case SqlDbType.SmallDateTime: case SqlDbType.DateTime2:
                    DateTime d;
                    // A number given for a date parameter is accepted here as days after
                    // 1900-01-01 through TryToDate; SqlClient cannot convert a number to DateTime
                    // and fails.
                    if (TryToDate(v, 0, out d)) return t == SqlDbType.Date ? d.Date : d;
                    throw new FormatException("Failed to convert parameter value from a " + v.GetType().Name + " to a DateTime.");
                case SqlDbType.UniqueIdentifier:
                    return v is Guid ? v : Guid.Parse(Convert.ToString(v, inv));
                case SqlDbType.VarChar: case SqlDbType.NVarChar: case SqlDbType.Char: case SqlDbType.NChar:
                case SqlDbType.Text: case SqlDbType.NText:
                    if (v is DateTime || v is Guid || v is bool || v is byte[]) return v;
                    return Convert.ToString(v, CultureInfo.CurrentCulture);
                default:
                    return v;
            }
        }

        internal static SqlDbType InferSqlDbType(object v)
        {
            switch (v)
            {
                case null: case DBNull _: return SqlDbType.NVarChar;
                case int _: case Enum _: return SqlDbType.Int;
                case long _: return SqlDbType.BigInt;
                case short _: return SqlDbType.SmallInt;
                case byte _: return SqlDbType.TinyInt;
                case bool _: return SqlDbType.Bit;
                case double _: return SqlDbType.Float;
                case float _: return SqlDbType.Real;
                case decimal _: return SqlDbType.Decimal;
                case DateTime _: return SqlDbType.DateTime;
                case Guid _: return SqlDbType.UniqueIdentifier;
                case byte[] _: return SqlDbType.VarBinary;
                default: return SqlDbType.NVarChar;
            }
        }

        internal static DbType ToDbType(SqlDbType t)
        {
            switch (t)
            {
                case SqlDbType.BigInt: return DbType.Int64;
                case SqlDbType.Int: return DbType.Int32;
                case SqlDbType.SmallInt: return DbType.Int16;
                case SqlDbType.TinyInt: return DbType.Byte;
                case SqlDbType.Bit: return DbType.Boolean;
                case SqlDbType.Float: return DbType.Double;
                case SqlDbType.Real: return DbType.Single;
                case SqlDbType.Decimal: return DbType.Decimal;
                case SqlDbType.Money: case SqlDbType.SmallMoney: return DbType.Currency;
                case SqlDbType.DateTime: case SqlDbType.SmallDateTime: return DbType.DateTime;
                case SqlDbType.DateTime2: return DbType.DateTime2;
                case SqlDbType.Date: return DbType.Date;
                case SqlDbType.UniqueIdentifier: return DbType.Guid;
                case SqlDbType.VarChar: case SqlDbType.Char: case SqlDbType.Text: return DbType.AnsiString;
                case SqlDbType.Binary: case SqlDbType.VarBinary: case SqlDbType.Image: return DbType.Binary;
                default: return DbType.String;
            }
        }

        internal static SqlDbType FromDbType(DbType t)
        {
            switch (t)
            {
                case DbType.Int64: return SqlDbType.BigInt;
                case DbType.Int32: return SqlDbType.Int;
                case DbType.Int16: return SqlDbType.SmallInt;
                case DbType.Byte: return SqlDbType.TinyInt;
                case DbType.Boolean: return SqlDbType.Bit;
                case DbType.Double: return SqlDbType.Float;
                case DbType.Single: return SqlDbType.Real;
                case DbType.Decimal: case DbType.VarNumeric: return SqlDbType.Decimal;
                case DbType.Currency: return SqlDbType.Money;
                case DbType.DateTime: return SqlDbType.DateTime;
                case DbType.DateTime2: return SqlDbType.DateTime2;
                case DbType.Date: return SqlDbType.Date;
                case DbType.Guid: return SqlDbType.UniqueIdentifier;
                case DbType.AnsiString: case DbType.AnsiStringFixedLength: return SqlDbType.VarChar;
                case DbType.Binary: return SqlDbType.VarBinary;
                default: return SqlDbType.NVarChar;
            }
        }

        /// <summary>The CLR type SQL Server gives for a declared column type; null for expressions.</summary>
        internal static Type ClrTypeOfDeclared(string decl)
        {
            if (string.IsNullOrEmpty(decl)) return null;
            string t = decl.ToUpperInvariant();
            int p = t.IndexOf('(');
            if (p >= 0) t = t.Substring(0, p);
            t = t.Trim();
            switch (t)
            {
                // REAL yields null here, so its values come back as raw doubles, while SQL
                // Server's real column gives System.Single.
                case "INTEGER": case "REAL": case "TEXT": case "BLOB":
                    return null; // storage classes: an expression, typed by its value
                case "INT": return typeof(int);
                case "BIGINT": return typeof(long);
                case "SMALLINT": return typeof(short);
                case "TINYINT": return typeof(byte);
                case "BIT": return typeof(bool);
                case "FLOAT": case "DOUBLE": return typeof(double);
                case "DECIMAL": case "NUMERIC": case "MONEY": case "SMALLMONEY": return typeof(decimal);
                // DATETIMEOFFSET columns give DateTime here, with the offset dropped; SQL Server
                // gives DateTimeOffset.
                case "DATETIME": case "DATE": case "SMALLDATETIME": case "DATETIME2": case "DATETIMEOFFSET": return typeof(DateTime);
                case "UNIQUEIDENTIFIER": return typeof(Guid);
                case "VARBINARY": case "BINARY": case "IMAGE": return typeof(byte[]);
                // TIME columns give string here; SQL Server gives TimeSpan.
                case "CHAR": case "VARCHAR": case "NCHAR": case "NVARCHAR": case "NTEXT": case "XML": case "SYSNAME": case "TIME":
                    return typeof(string);
                default: return null;
            }
        }

        /// <summary>A raw SQLite value as the CLR type of the column; falls back to the raw value when it does not fit.</summary>
        internal static object FromStored(object raw, Type t)
        {
            if (raw == null || raw is DBNull) return DBNull.Value;
            var inv = CultureInfo.InvariantCulture;
            try
            {
                if (t == null)
                {
                    if (raw is long l) return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    if (raw is string s && LooksStoredDate(s)) return DateTime.ParseExact(s, IsoFormat, inv);
                    return raw;
                }
                if (t == typeof(string)) return raw is byte[] ? raw : Convert.ToString(raw, inv);
                if (t == typeof(int))
                {
                    if (raw is long l && (l < int.MinValue || l > int.MaxValue)) return l;
                    return raw is string si ? int.Parse(si, NumberStyles.Any, inv) : Convert.ToInt32(raw, inv);
                }
                if (t == typeof(long)) return raw is string sl ? long.Parse(sl, NumberStyles.Any, inv) : Convert.ToInt64(raw, inv);
                if (t == typeof(short)) return raw is string ss ? short.Parse(ss, NumberStyles.Any, inv) : Convert.ToInt16(raw, inv);
                if (t == typeof(byte)) return raw is string sb ? byte.Parse(sb, NumberStyles.Any, inv) : Convert.ToByte(raw, inv);
                if (t == typeof(bool)) return raw is string sbo ? (sbo == "1" || string.Equals(sbo, "true", StringComparison.OrdinalIgnoreCase)) : Convert.ToInt64(raw, inv) != 0;
                if (t == typeof(double)) return raw is string sd ? double.Parse(sd, NumberStyles.Float, inv) : Convert.ToDouble(raw, inv);
                if (t == typeof(decimal)) return raw is string sm ? decimal.Parse(sm, NumberStyles.Float, inv) : Convert.ToDecimal(raw, inv);
                if (t == typeof(DateTime))
                {
                    DateTime d;
                    if (TryToDate(raw, 0, out d)) return d;
                    return raw;
                }
                if (t == typeof(Guid))
                {
                    if (raw is byte[] gb && gb.Length == 16) return new Guid(gb);
                    Guid g;
                    if (Guid.TryParse(Convert.ToString(raw, inv), out g)) return g;
                    return raw;
                }
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidCastException) { }
            return raw;
        }
    }
}

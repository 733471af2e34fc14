// Part of the SQL Server stand-in: the T-SQL built-in functions SQLite lacks, registered on every
// connection (dates in and out as ISO text, DATEADD/DATEDIFF/DATEPART, CONVERT styles, LEN, CHARINDEX …).
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal static class TSqlFunctions
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static void Register(SqliteConnection c)
        {
            c.CreateFunction("mssql_todate", (object[] a) => ToDate(a), false);
            c.CreateFunction("mssql_tostr", (object[] a) => ToStr(a), false);
            c.CreateFunction("mssql_dateadd", (object[] a) => DateAdd(a), false);
            c.CreateFunction("mssql_datediff", (object[] a) => DateDiff(a), false);
            c.CreateFunction("mssql_datepart", (object[] a) => DatePart(Convert.ToString(a[0], Inv), a[1]), false);
            c.CreateFunction("year", (object[] a) => DatePart("year", a[0]), false);
            c.CreateFunction("month", (object[] a) => DatePart("month", a[0]), false);
            c.CreateFunction("day", (object[] a) => DatePart("day", a[0]), false);
            c.CreateFunction("datefromparts", (object[] a) => DateFromParts(a), false);
            c.CreateFunction("getdate", (object[] a) => (object)TSqlValues.ToIso(DateTime.Now), false);
            c.CreateFunction("sysdatetime", (object[] a) => (object)TSqlValues.ToIso(DateTime.Now), false);
            c.CreateFunction("getutcdate", (object[] a) => (object)TSqlValues.ToIso(DateTime.UtcNow), false);
            c.CreateFunction("newid", (object[] a) => (object)Guid.NewGuid().ToString("D"), false);
            c.CreateFunction("len", (object[] a) => a[0] == null || a[0] is DBNull ? (object)DBNull.Value : (long)Text(a[0]).TrimEnd(' ').Length, true);
            // Text counts two bytes a character and numbers count by the length of their text,
            // e.g. 12345 gives 10; SQL Server counts one byte a character for varchar and the
            // type's storage size for numbers, 4 for an int.
            c.CreateFunction("datalength", (object[] a) => a[0] == null || a[0] is DBNull ? (object)DBNull.Value : (long)(a[0] is byte[] b ? b.Length : Text(a[0]).Length * 2), true);
            c.CreateFunction("charindex", (object[] a) => CharIndex(a), true);
            c.CreateFunction("mssql_left", (object[] a) => LeftRight(a, true), true);
            c.CreateFunction("mssql_right", (object[] a) => LeftRight(a, false), true);
            c.CreateFunction("replicate", (object[] a) => Replicate(a), true);
            // A negative count gives an empty string here, while SQL Server's SPACE returns NULL
            // for it.
            c.CreateFunction("space", (object[] a) => a[0] == null || a[0] is DBNull ? (object)DBNull.Value : new string(' ', Math.Max(0, Convert.ToInt32(a[0], Inv))), true);
            c.CreateFunction("isnumeric", (object[] a) => (object)(IsNumeric(a[0]) ? 1L : 0L), true);
            c.CreateFunction("mssql_raise", (object[] a) => Raise(a), false);
        }

        private static string Text(object v) => v is string s ? s : Convert.ToString(v, Inv);
        private static bool IsNull(object v) => v == null || v is DBNull;

        private static int Style(object[] a, int i) => a.Length > i && !IsNull(a[i]) ? Convert.ToInt32(a[i], Inv) : 0;

        /// <summary>CONVERT(DATETIME, v, style) / CAST(v AS DATE…): ISO text; a[2] = 1 truncates to the date.</summary>
        internal static object ToDate(object[] a)
        {
            object v = a[0];
            if (IsNull(v)) return DBNull.Value;
            if (v is string s && s.Trim().Length == 0) return "1900-01-01 00:00:00";
            DateTime d;
            if (!TSqlValues.TryToDate(v, Style(a, 1), out d))
                throw new InvalidOperationException("Conversion failed when converting date and/or time from character string.");
            if (a.Length > 2 && !IsNull(a[2]) && Convert.ToInt64(a[2], Inv) != 0) d = d.Date;
            return TSqlValues.ToIso(d);
        }

        /// <summary>CONVERT(VARCHAR, v, style): dates are written in the style's layout.</summary>
        private static object ToStr(object[] a)
        {
            object v = a[0];
            if (IsNull(v)) return DBNull.Value;
            int style = Style(a, 1);
            DateTime d;
            if (v is string s && TSqlValues.LooksStoredDate(s) && TSqlValues.TryParseDate(s, 0, out d))
            {
                string r;
                switch (style)
                {
                    case 1: r = d.ToString("MM/dd/yy", Inv); break;
                    case 101: r = d.ToString("MM/dd/yyyy", Inv); break;
                    case 3: r = d.ToString("dd/MM/yy", Inv); break;
                    case 103: r = d.ToString("dd/MM/yyyy", Inv); break;
                    case 104: r = d.ToString("dd.MM.yyyy", Inv); break;
                    case 105: r = d.ToString("dd-MM-yyyy", Inv); break;
                    case 110: r = d.ToString("MM-dd-yyyy", Inv); break;
                    case 111: r = d.ToString("yyyy/MM/dd", Inv); break;
                    case 112: r = d.ToString("yyyyMMdd", Inv); break;
                    case 108: case 8: r = d.ToString("HH:mm:ss", Inv); break;
                    case 23: r = d.ToString("yyyy-MM-dd", Inv); break;
                    case 120: case 20: r = d.ToString("yyyy-MM-dd HH:mm:ss", Inv); break;
                    case 121: case 21: r = d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv); break;
                    case 126: case 127: r = d.ToString("yyyy-MM-ddTHH:mm:ss", Inv); break;
                    case 100: r = d.ToString("MMM d yyyy h:mmtt", Inv); break;
                    default: r = s; break; // no style: the stored form, so the text goes back into SQL as a date
                }
                return r;
            }
            if (v is double f) return f.ToString("0.######", Inv);
            if (v is byte[]) return Encoding.UTF8.GetString((byte[])v);
            return Text(v);
        }

        private static DateTime Date(object v)
        {
            DateTime d;
            if (!TSqlValues.TryToDate(v, 0, out d))
                throw new InvalidOperationException("Conversion failed when converting date and/or time from character string.");
            return d;
        }

        private static string Part(string p)
        {
            switch ((p ?? "").Trim().Trim('[', ']', '\'').ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                default: throw new InvalidOperationException("'" + p + "' is not a recognized datepart option.");
            }
        }

        private static object DateAdd(object[] a)
        {
            if (IsNull(a[1]) || IsNull(a[2])) return DBNull.Value;
            string part = Part(Text(a[0]));
            double n = Convert.ToDouble(a[1], Inv);
            int k = (int)Math.Truncate(n);
            DateTime d = Date(a[2]);
            switch (part)
            {
                case "year": d = d.AddYears(k); break;
                case "quarter": d = d.AddMonths(3 * k); break;
                case "month": d = d.AddMonths(k); break;
                case "dayofyear": case "day": case "weekday": d = d.AddDays(k); break;
                case "week": d = d.AddDays(7 * k); break;
                case "hour": d = d.AddHours(k); break;
                case "minute": d = d.AddMinutes(k); break;
                case "second": d = d.AddSeconds(k); break;
                case "millisecond": d = d.AddMilliseconds(k); break;
            }
            return TSqlValues.ToIso(d);
        }

        /// <summary>DATEDIFF counts the boundaries of the part crossed between the two dates.</summary>
        private static object DateDiff(object[] a)
        {
            if (IsNull(a[1]) || IsNull(a[2])) return DBNull.Value;
            string part = Part(Text(a[0]));
            DateTime x = Date(a[1]), y = Date(a[2]);
            switch (part)
            {
                case "year": return (long)(y.Year - x.Year);
                case "quarter": return (long)((y.Year * 4 + (y.Month - 1) / 3) - (x.Year * 4 + (x.Month - 1) / 3));
                case "month": return (long)((y.Year * 12 + y.Month) - (x.Year * 12 + x.Month));
                case "dayofyear": case "day": case "weekday": return (long)(y.Date - x.Date).TotalDays;
                case "week":
                    DateTime xs = x.Date.AddDays(-(int)x.DayOfWeek), ys = y.Date.AddDays(-(int)y.DayOfWeek);
                    return (long)((ys - xs).TotalDays / 7);
                case "hour": return (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
                case "minute": return (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
                case "second": return (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                default: return (long)(y - x).TotalMilliseconds;
            }
        }

        private static long Trunc(DateTime d, long unit) => d.Ticks - d.Ticks % unit;

        private static object DatePart(string p, object v)
        {
            if (IsNull(v)) return DBNull.Value;
            DateTime d = Date(v);
            switch (Part(p))
            {
                case "year": return (long)d.Year;
                case "quarter": return (long)((d.Month - 1) / 3 + 1);
                case "month": return (long)d.Month;
                case "dayofyear": return (long)d.DayOfYear;
                case "day": return (long)d.Day;
                case "week": return (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                // Week and weekday take Sunday as the first day, as SQL Server does under SET
                // DATEFIRST 7; no other DATEFIRST setting is followed.
                case "weekday": return (long)d.DayOfWeek + 1;
                case "hour": return (long)d.Hour;
                case "minute": return (long)d.Minute;
                case "second": return (long)d.Second;
                default: return (long)d.Millisecond;
            }
        }

        private static object DateFromParts(object[] a)
        {
            if (IsNull(a[0]) || IsNull(a[1]) || IsNull(a[2])) return DBNull.Value;
            try
            {
                return TSqlValues.ToIso(new DateTime(Convert.ToInt32(a[0], Inv), Convert.ToInt32(a[1], Inv), Convert.ToInt32(a[2], Inv)));
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new InvalidOperationException("Cannot construct data type date, some of the arguments have values which are not valid.");
            }
        }

        private static object CharIndex(object[] a)
        {
            if (IsNull(a[0]) || IsNull(a[1])) return DBNull.Value;
            string needle = Text(a[0]), hay = Text(a[1]);
            int start = a.Length > 2 && !IsNull(a[2]) ? Math.Max(1, Convert.ToInt32(a[2], Inv)) : 1;
            if (start > hay.Length) return 0L;
            // Matching ignores case whatever the collation, and an empty search text gives the
            // start position, e.g. 1 for CHARINDEX('', 'abc'), where SQL Server gives 0.
            return (long)(hay.IndexOf(needle, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
        }

        private static object LeftRight(object[] a, bool left)
        {
            if (IsNull(a[0]) || IsNull(a[1])) return DBNull.Value;
            string s = Text(a[0]);
            // A negative length is clamped to 0 and gives an empty string, while SQL Server raises
            // an invalid length error for LEFT and RIGHT.
            int n = Math.Max(0, Math.Min(s.Length, Convert.ToInt32(a[1], Inv)));
            return left ? s.Substring(0, n) : s.Substring(s.Length - n);
        }

        private static object Replicate(object[] a)
        {
            if (IsNull(a[0]) || IsNull(a[1])) return DBNull.Value;
            var sb = new StringBuilder();
            // A count of zero or less gives an empty string here, while SQL Server's REPLICATE
            // returns NULL for a negative count.
            for (int i = 0, n = Convert.ToInt32(a[1], Inv); i < n; i++) sb.Append(Text(a[0]));
            return sb.ToString();
        }

        private static bool IsNumeric(object v)
        {
            if (IsNull(v)) return false;
            if (v is long || v is double) return true;
            double d;
            // Text such as '$', '.' or '-' gives 0 here because it does not parse as a number,
            // while SQL Server's ISNUMERIC returns 1 for it.
            return double.TryParse(Text(v), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol, Inv, out d);
        }

        private static object Raise(object[] a) => throw new InvalidOperationException(Text(a[0]));
    }
}

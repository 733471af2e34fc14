// Part of the SQL Server stand-in: translates the T-SQL text a command sends into SQLite at execute
// time. A small tokenizer that respects '…' literals and […] names builds a tree of parenthesised
// groups; each group (one query level) is rewritten: TOP n -> LIMIT n, ISNULL -> IFNULL, CONVERT/CAST
// with styles, DATEADD/DATEDIFF/DATEPART, SCOPE_IDENTITY/@@IDENTITY, `SELECT alias = expr`, string +,
// FOR XML PATH(''), CROSS APPLY (VALUES …), dbo. prefixes, WITH (NOLOCK), N'…', 'MM/dd/yyyy' literals,
// the schema's own functions (inlined), IDENTITY columns in CREATE TABLE. IF [NOT] EXISTS … ELSE and
// BEGIN … END become steps the command runs one after another.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace System.Data.SqlClient
{
    internal enum TK { Space, Word, Str, Brk, Num, Sym, Grp }

    internal sealed class Tok
    {
        public TK Kind;
        public string Text;
        public List<Tok> Kids;
        public bool Done;

        public Tok(TK kind, string text) { Kind = kind; Text = text; }
        public static Tok Group(List<Tok> kids) => new Tok(TK.Grp, null) { Kids = kids };
        public static Tok W(string s) => new Tok(TK.Word, s);
        public static Tok S(string s) => new Tok(TK.Sym, s);
        public static readonly Tok Sp = new Tok(TK.Space, " ");

        public bool IsWord(string w) => Kind == TK.Word && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
        public bool IsName => Kind == TK.Word || Kind == TK.Brk;
        public string Name => Kind == TK.Brk ? Text.Substring(1, Text.Length - 2).Replace("]]", "]") : Text;
        public bool IsSym(string s) => Kind == TK.Sym && Text == s;

        public Tok Clone()
        {
            var t = new Tok(Kind, Text) { Done = Done };
            if (Kids != null) t.Kids = Kids.Select(k => k.Clone()).ToList();
            return t;
        }
    }

    /// <summary>One step of a translated batch: SQLite text, or an IF with its two branches.</summary>
    internal sealed class TStep
    {
        public string Sql;
        public string Condition;
        public List<TStep> Then;
        public List<TStep> Else;
    }

    internal sealed class TSqlFunctionDef
    {
        public string Name;
        public bool IsTable;
        public bool IsProcedure;
        public List<string> Params = new List<string>();
        public List<Tok> Body;
        public List<TStep> Steps;
    }

    internal sealed class TSqlTranslator
    {
        private readonly Dictionary<string, TSqlFunctionDef> _objects;

        public TSqlTranslator(Dictionary<string, TSqlFunctionDef> objects)
        {
            _objects = objects ?? new Dictionary<string, TSqlFunctionDef>(StringComparer.OrdinalIgnoreCase);
        }

        #region Tokenizer

        internal static List<Tok> Tokenize(string s)
        {
            var list = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    int j = i;
                    while (j < n && char.IsWhiteSpace(s[j])) j++;
                    list.Add(new Tok(TK.Space, " "));
                    i = j;
                }
                else if (c == '-' && i + 1 < n && s[i + 1] == '-')
                {
                    while (i < n && s[i] != '\n') i++;
                    list.Add(new Tok(TK.Space, " "));
                }
                else if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    int j = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = j < 0 ? n : j + 2;
                    list.Add(new Tok(TK.Space, " "));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'' && (i == 0 || !IsWordChar(s[i - 1]))))
                {
                    int j = c == '\'' ? i + 1 : i + 2;
                    var sb = new StringBuilder("'");
                    while (true)
                    {
                        if (j >= n) throw new SqlException("Unclosed quotation mark after the character string '" + sb.ToString().Substring(1) + "'.", 105);
                        if (s[j] == '\'')
                        {
                            if (j + 1 < n && s[j + 1] == '\'') { sb.Append("''"); j += 2; continue; }
                            j++;
                            break;
                        }
                        sb.Append(s[j]);
                        j++;
                    }
                    sb.Append('\'');
                    list.Add(new Tok(TK.Str, sb.ToString()));
                    i = j;
                }
                else if (c == '[')
                {
                    int j = i + 1;
                    while (j < n && !(s[j] == ']' && !(j + 1 < n && s[j + 1] == ']'))) j += s[j] == ']' ? 2 : 1;
                    list.Add(new Tok(TK.Brk, s.Substring(i, Math.Min(n, j + 1) - i)));
                    i = j + 1;
                }
                else if (c == '"')
                {
                    int j = s.IndexOf('"', i + 1);
                    if (j < 0) j = n - 1;
                    // Double-quoted text always becomes a bracketed name. SQL Server does this
                    // only while QUOTED_IDENTIFIER is ON, and the SET that turns it OFF is dropped
                    // by TranslateStatement.
                    list.Add(new Tok(TK.Brk, "[" + s.Substring(i + 1, j - i - 1) + "]"));
                    i = j + 1;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    int j = i;
                    while (j < n && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                    if (j < n && (s[j] == 'e' || s[j] == 'E') && j + 1 < n && (char.IsDigit(s[j + 1]) || ((s[j + 1] == '-' || s[j + 1] == '+') && j + 2 < n && char.IsDigit(s[j + 2]))))
                    {
                        j += 2;
                        while (j < n && char.IsDigit(s[j])) j++;
                    }
                    list.Add(new Tok(TK.Num, s.Substring(i, j - i)));
                    i = j;
                }
                else if (IsWordChar(c))
                {
                    int j = i;
                    while (j < n && IsWordChar(s[j])) j++;
                    list.Add(new Tok(TK.Word, s.Substring(i, j - i)));
                    i = j;
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : null;
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "!<" || two == "!>" || two == "||" || two == "==")
                    {
                        list.Add(new Tok(TK.Sym, two));
                        i += 2;
                    }
                    else
                    {
                        list.Add(new Tok(TK.Sym, c.ToString()));
                        i++;
                    }
                }
            }
            return BuildTree(list);
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';

        private static List<Tok> BuildTree(List<Tok> flat)
        {
            var stack = new Stack<List<Tok>>();
            var cur = new List<Tok>();
            foreach (var t in flat)
            {
                if (t.IsSym("("))
                {
                    stack.Push(cur);
                    cur = new List<Tok>();
                }
                else if (t.IsSym(")"))
                {
                    if (stack.Count == 0) throw new SqlException("Incorrect syntax near ')'.", 102);
                    var g = Tok.Group(cur);
                    cur = stack.Pop();
                    cur.Add(g);
                }
                else cur.Add(t);
            }
            if (stack.Count != 0) throw new SqlException("Incorrect syntax near '('.", 102);
            return cur;
        }

        internal static string Print(List<Tok> toks)
        {
            var sb = new StringBuilder();
            Print(toks, sb);
            return sb.ToString();
        }

        private static bool Wordish(Tok t) => t.Kind == TK.Word || t.Kind == TK.Str || t.Kind == TK.Num || t.Kind == TK.Brk;

        private static void Print(List<Tok> toks, StringBuilder sb)
        {
            Tok prev = null;
            foreach (var t in toks)
            {
                if (prev != null && Wordish(prev) && Wordish(t)) sb.Append(' ');
                if (t.Kind == TK.Grp)
                {
                    sb.Append('(');
                    Print(t.Kids, sb);
                    sb.Append(')');
                }
                else sb.Append(t.Text);
                prev = t.Kind == TK.Space ? null : t;
            }
        }

        #endregion

        #region Helpers

        private static int Next(List<Tok> l, int i)
        {
            for (int j = i + 1; j < l.Count; j++) if (l[j].Kind != TK.Space) return j;
            return -1;
        }

        private static int Prev(List<Tok> l, int i)
        {
            for (int j = i - 1; j >= 0; j--) if (l[j].Kind != TK.Space) return j;
            return -1;
        }

        private static List<List<Tok>> SplitCommas(List<Tok> l)
        {
            var r = new List<List<Tok>>();
            var cur = new List<Tok>();
            foreach (var t in l)
            {
                if (t.IsSym(",")) { r.Add(cur); cur = new List<Tok>(); }
                else cur.Add(t);
            }
            r.Add(cur);
            return r;
        }

        private static List<Tok> Trim(List<Tok> l)
        {
            int a = 0, b = l.Count;
            while (a < b && l[a].Kind == TK.Space) a++;
            while (b > a && l[b - 1].Kind == TK.Space) b--;
            return l.GetRange(a, b - a);
        }

        private static List<Tok> Join(params object[] parts)
        {
            var r = new List<Tok>();
            foreach (var p in parts)
            {
                if (p is Tok t) r.Add(t);
                else if (p is IEnumerable<Tok> e) r.AddRange(e);
                else if (p is string s) r.Add(Tok.W(s));
            }
            return r;
        }

        private static string TypeName(List<Tok> typeToks)
        {
            var t = Trim(typeToks);
            return t.Count == 0 ? "" : t[0].Name.ToUpperInvariant();
        }

        private static bool IsDateType(string t) => t == "DATETIME" || t == "DATE" || t == "SMALLDATETIME" || t == "DATETIME2" || t == "DATETIMEOFFSET";
        private static bool IsIntType(string t) => t == "INT" || t == "BIGINT" || t == "SMALLINT" || t == "TINYINT" || t == "BIT" || t == "INTEGER";
        private static bool IsRealType(string t) => t == "FLOAT" || t == "REAL" || t == "DECIMAL" || t == "NUMERIC" || t == "MONEY" || t == "SMALLMONEY";
        private static bool IsCharType(string t) => t == "VARCHAR" || t == "NVARCHAR" || t == "CHAR" || t == "NCHAR" || t == "TEXT" || t == "NTEXT" || t == "SYSNAME";

        private static readonly HashSet<string> s_stringFns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "LTRIM", "RTRIM", "SUBSTRING", "LEFT", "RIGHT", "REPLACE", "UPPER", "LOWER", "STR", "REPLICATE", "SPACE", "NEWID" };

        private static readonly HashSet<string> s_runBreak = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AS", "FROM", "WHERE", "AND", "OR", "ON", "THEN", "ELSE", "WHEN", "END", "SELECT", "BY", "SET", "CASE", "IS", "NOT",
            "LIKE", "IN", "BETWEEN", "HAVING", "VALUES", "JOIN", "UNION", "ORDER", "GROUP", "INTO", "DISTINCT", "TOP", "EXISTS"
        };

        #endregion

        #region Batches and statements

        /// <summary>Translates a whole command text into steps.</summary>
        public List<TStep> TranslateBatch(string text)
        {
            var toks = Tokenize(text ?? "");
            int i = 0;
            return ParseStatements(toks, ref i, StopAt.None);
        }

        private enum StopAt { None, End }

        private List<TStep> ParseStatements(List<Tok> l, ref int i, StopAt stop)
        {
            var steps = new List<TStep>();
            while (true)
            {
                while (i < l.Count && (l[i].Kind == TK.Space || l[i].IsSym(";"))) i++;
                if (i >= l.Count) break;
                if (stop == StopAt.End && l[i].IsWord("END")) { i++; break; }
                steps.AddRange(ParseOne(l, ref i, false));
            }
            return steps;
        }

        /// <summary>One statement (or IF … ELSE …, or BEGIN … END) starting at i.</summary>
        private List<TStep> ParseOne(List<Tok> l, ref int i, bool inIf)
        {
            while (i < l.Count && (l[i].Kind == TK.Space || l[i].IsSym(";"))) i++;
            if (i >= l.Count) return new List<TStep>();
            var t = l[i];
            if (t.IsWord("BEGIN"))
            {
                int n = Next(l, i);
                if (n < 0 || !(l[n].IsWord("TRAN") || l[n].IsWord("TRANSACTION")))
                {
                    i++;
                    return ParseStatements(l, ref i, StopAt.End);
                }
            }
            if (t.IsWord("IF"))
            {
                int j = Next(l, i);
                bool not = false;
                if (j >= 0 && l[j].IsWord("NOT")) { not = true; j = Next(l, j); }
                string cond;
                if (j >= 0 && l[j].IsWord("EXISTS"))
                {
                    int g = Next(l, j);
                    if (g < 0 || l[g].Kind != TK.Grp) throw new SqlException("Incorrect syntax near 'EXISTS'.", 156);
                    cond = "SELECT " + (not ? "NOT " : "") + "EXISTS(" + Print(Rewrite(l[g].Kids)) + ")";
                    i = g + 1;
                }
                else if (j >= 0 && l[j].Kind == TK.Grp)
                {
                    cond = "SELECT " + (not ? "NOT " : "") + "(CASE WHEN (" + Print(Rewrite(l[j].Kids)) + ") THEN 1 ELSE 0 END)";
                    i = j + 1;
                }
                else throw new SqlException("The stand-in server supports IF [NOT] EXISTS (…) and IF (…) only.", 156);
                var step = new TStep { Condition = cond, Then = ParseOne(l, ref i, true), Else = new List<TStep>() };
                int k = i;
                while (k < l.Count && (l[k].Kind == TK.Space || l[k].IsSym(";"))) k++;
                if (k < l.Count && l[k].IsWord("ELSE"))
                {
                    i = k + 1;
                    step.Else = ParseOne(l, ref i, true);
                }
                return new List<TStep> { step };
            }
            // A plain statement: up to ';', or ELSE / END that do not belong to a CASE.
            int start = i, caseDepth = 0;
            for (; i < l.Count; i++)
            {
                var x = l[i];
                if (x.IsSym(";")) break;
                if (x.IsWord("CASE")) caseDepth++;
                else if (x.IsWord("END"))
                {
                    if (caseDepth > 0) caseDepth--;
                    else break;
                }
                else if (x.IsWord("ELSE") && caseDepth == 0 && inIf) break;
                else if (x.IsWord("IF") && i > start) break;
            }
            var stmt = Trim(l.GetRange(start, i - start));
            var r = new List<TStep>();
            string sql = TranslateStatement(stmt);
            if (sql != null) r.Add(new TStep { Sql = sql });
            return r;
        }

        private static readonly HashSet<string> s_setOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOCOUNT", "ANSI_NULLS", "ANSI_PADDING", "ANSI_WARNINGS", "QUOTED_IDENTIFIER", "ARITHABORT", "XACT_ABORT",
            "CONCAT_NULL_YIELDS_NULL", "NUMERIC_ROUNDABORT", "DATEFORMAT", "LANGUAGE", "TRANSACTION", "DEADLOCK_PRIORITY", "LOCK_TIMEOUT"
        };

        private string TranslateStatement(List<Tok> stmt)
        {
            if (stmt.Count == 0) return null;
            var first = stmt[0];
            if (first.IsWord("SET"))
            {
                int n = Next(stmt, 0);
                // SET statements for any option in s_setOptions produce no step at all. They
                // therefore have no effect on what follows, unlike SQL Server, where options such
                // as DATEFORMAT, LANGUAGE, XACT_ABORT or TRANSACTION ISOLATION LEVEL change how
                // later statements behave.
                if (n >= 0 && stmt[n].Kind == TK.Word && s_setOptions.Contains(stmt[n].Text)) return null;
            }
            if (first.IsWord("CREATE"))
            {
                int n = Next(stmt, 0);
                if (n >= 0 && stmt[n].IsWord("TABLE")) return TranslateCreateTable(stmt);
                var rest = stmt.Where(t => !(t.IsWord("CLUSTERED") || t.IsWord("NONCLUSTERED"))).ToList();
                return Print(Rewrite(rest));
            }
            return Print(Rewrite(stmt));
        }

        #endregion

        #region CREATE TABLE

        private string TranslateCreateTable(List<Tok> stmt)
        {
            stmt = StripDbo(stmt);
            int g = stmt.FindIndex(t => t.Kind == TK.Grp);
            if (g < 0) throw new SqlException("Incorrect syntax near 'TABLE'.", 102);
            var defs = SplitCommas(stmt[g].Kids).Select(Trim).Where(d => d.Count > 0).ToList();
            var outDefs = new List<List<Tok>>();
            foreach (var d in defs)
            {
                var h = d[0];
                if (h.IsWord("CONSTRAINT") || h.IsWord("PRIMARY") || h.IsWord("UNIQUE") || h.IsWord("FOREIGN") || h.IsWord("CHECK"))
                {
                    outDefs.Add(d.Where(t => !(t.IsWord("CLUSTERED") || t.IsWord("NONCLUSTERED"))).ToList());
                    continue;
                }
                // column: name type[(n)] constraints…
                int ti = Next(d, 0);
                var col = new List<Tok> { h };
                if (ti < 0) { outDefs.Add(col); continue; }
                string type = d[ti].Name.ToUpperInvariant();
                var typeToks = new List<Tok> { Tok.W(type) };
                int k = ti + 1;
                int tg = Next(d, ti);
                if (tg >= 0 && d[tg].Kind == TK.Grp)
                {
                    if (!d[tg].Kids.Any(x => x.IsWord("MAX"))) typeToks.Add(d[tg]);
                    k = tg + 1;
                }
                bool identity = false, hasCollate = false;
                var cons = new List<Tok>();
                for (; k < d.Count; k++)
                {
                    var x = d[k];
                    if (x.IsWord("IDENTITY"))
                    {
                        identity = true;
                        int n = Next(d, k);
                        // The IDENTITY(seed, increment) group is skipped, so the seed and
                        // increment are ignored. SQLite's AUTOINCREMENT key starts at 1 and steps
                        // by 1, whereas SQL Server honours, for example, IDENTITY(100, 10).
                        if (n >= 0 && d[n].Kind == TK.Grp) k = n;
                        continue;
                    }
                    if (x.IsWord("CLUSTERED") || x.IsWord("NONCLUSTERED") || x.IsWord("ROWGUIDCOL")) continue;
                    if (x.IsWord("COLLATE"))
                    {
                        int n = Next(d, k);
                        cons.Add(Tok.W("COLLATE"));
                        cons.Add(Tok.Sp);
                        // Only a collation name containing _CS_ maps to BINARY; every other
                        // collation becomes NOCASE. That includes _BIN and _BIN2 collations, which
                        // compare case-sensitively in SQL Server.
                        cons.Add(Tok.W(n >= 0 && d[n].Text.IndexOf("_CS_", StringComparison.OrdinalIgnoreCase) >= 0 ? "BINARY" : "NOCASE"));
                        hasCollate = true;
                        k = n;
                        continue;
                    }
                    if (x.IsWord("DEFAULT"))
                    {
                        int n = Next(d, k);
                        cons.Add(x);
                        cons.Add(Tok.Sp);
                        if (n >= 0 && d[n].Kind == TK.Word && Next(d, n) >= 0 && d[Next(d, n)].Kind == TK.Grp)
                        {
                            int gg = Next(d, n);
                            cons.Add(Tok.Group(Rewrite(new List<Tok> { d[n], d[gg] })));
                            k = gg;
                        }
                        else if (n >= 0)
                        {
                            cons.Add(Tok.Group(Rewrite(new List<Tok> { d[n] })));
                            k = n;
                        }
                        continue;
                    }
                    cons.Add(x);
                }
                if (identity)
                {
                    // An IDENTITY key: SQLite's rowid alias keeps counting like the server's identity.
                    var kept = new List<Tok>();
                    for (int m = 0; m < cons.Count; m++)
                    {
                        var x = cons[m];
                        if (x.IsWord("PRIMARY") || x.IsWord("KEY") || x.IsWord("NULL")) continue;
                        if (x.IsWord("NOT") && Next(cons, m) >= 0 && cons[Next(cons, m)].IsWord("NULL")) continue;
                        kept.Add(x);
                    }
                    col.AddRange(Join(Tok.Sp, "INTEGER", Tok.Sp, "PRIMARY", Tok.Sp, "KEY", Tok.Sp, "AUTOINCREMENT", Tok.Sp));
                    col.AddRange(kept);
                }
                else
                {
                    col.Add(Tok.Sp);
                    col.AddRange(typeToks);
                    col.Add(Tok.Sp);
                    col.AddRange(cons);
                    if (!hasCollate && (IsCharType(type) || type == "UNIQUEIDENTIFIER"))
                        col.AddRange(Join(Tok.Sp, "COLLATE", Tok.Sp, "NOCASE"));
                }
                outDefs.Add(col);
            }
            var kids = new List<Tok>();
            for (int m = 0; m < outDefs.Count; m++)
            {
                if (m > 0) kids.Add(Tok.S(","));
                kids.AddRange(outDefs[m]);
            }
            var head = stmt.GetRange(0, g);
            return Print(head) + "(" + Print(kids) + ")";
        }

        #endregion

        #region Level rewriting

        private static List<Tok> StripDbo(List<Tok> l)
        {
            var r = new List<Tok>();
            for (int i = 0; i < l.Count; i++)
            {
                var t = l[i];
                if (t.IsName && string.Equals(t.Name, "dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < l.Count && l[i + 1].IsSym(".")) { i++; continue; }
                r.Add(t);
            }
            return r;
        }

        /// <summary>Rewrites one query level (the tokens of one parenthesised group or a statement).</summary>
        internal List<Tok> Rewrite(List<Tok> src)
        {
            var l = StripDbo(src);
            l = ForXmlPath(l);
            l = CrossApplyValues(l);
            StringConcat(l);
            l = Hints(l);
            l = Top(l);
            AliasEquals(l);
            l = Functions(l);
            for (int i = 0; i < l.Count; i++)
            {
                var t = l[i];
                if (t.Kind == TK.Grp && !t.Done) l[i] = Tok.Group(Rewrite(t.Kids));
                else if (t.Kind == TK.Str && !t.Done) l[i] = DateLiteral(t);
            }
            return l;
        }

        private static Tok DateLiteral(Tok t)
        {
            string s = t.Text.Substring(1, t.Text.Length - 2);
            DateTime d;
            if (TSqlValues.LooksLikeDateText(s) && TSqlValues.TryParseDate(s, 0, out d))
                return new Tok(TK.Str, "'" + TSqlValues.ToIso(d) + "'") { Done = true };
            return t;
        }

        private static List<Tok> Hints(List<Tok> l)
        {
            var r = new List<Tok>();
            for (int i = 0; i < l.Count; i++)
            {
                var t = l[i];
                if (t.IsWord("WITH"))
                {
                    int n = Next(l, i);
                    // WITH (NOLOCK, …) and bare table hint groups are removed outright, so the
                    // locking behaviour that SQL Server attaches to these hints does not happen.
                    if (n >= 0 && l[n].Kind == TK.Grp && IsHint(l[n])) { i = n; continue; }
                }
                if (t.Kind == TK.Grp && IsHint(t) && r.Count > 0 && Prev(l, i) >= 0 && l[Prev(l, i)].IsName) continue;
                if (t.Kind == TK.Word && t.Text.StartsWith("@@", StringComparison.Ordinal))
                {
                    if (string.Equals(t.Text, "@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                    {
                        r.Add(Tok.W("last_insert_rowid"));
                        r.Add(Tok.Group(new List<Tok>()));
                        continue;
                    }
                    if (string.Equals(t.Text, "@@ROWCOUNT", StringComparison.OrdinalIgnoreCase))
                    {
                        // SQLite's changes() counts only rows changed by the last INSERT, UPDATE
                        // or DELETE. SQL Server's @@ROWCOUNT is also set by a SELECT, to the
                        // number of rows it returned.
                        r.Add(Tok.W("changes"));
                        r.Add(Tok.Group(new List<Tok>()));
                        continue;
                    }
                }
                if (t.IsWord("CURRENT_TIMESTAMP"))
                {
                    r.Add(Tok.W("getdate"));
                    r.Add(Tok.Group(new List<Tok>()));
                    continue;
                }
                r.Add(t);
            }
            return r;
        }

        private static readonly HashSet<string> s_hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "NOLOCK", "ROWLOCK", "UPDLOCK", "READPAST", "HOLDLOCK", "TABLOCK", "TABLOCKX", "READUNCOMMITTED", "PAGLOCK", "XLOCK", "NOWAIT" };

        private static bool IsHint(Tok g)
        {
            var k = Trim(g.Kids);
            return k.Count > 0 && k.All(x => x.Kind == TK.Space || x.IsSym(",") || (x.Kind == TK.Word && s_hints.Contains(x.Text)));
        }

        /// <summary>SELECT [DISTINCT] TOP n / TOP (n) … -> … LIMIT n at the end of the same level.</summary>
        private static List<Tok> Top(List<Tok> l)
        {
            int s = l.FindIndex(t => t.IsWord("SELECT"));
            if (s < 0) return l;
            int j = Next(l, s);
            if (j >= 0 && (l[j].IsWord("DISTINCT") || l[j].IsWord("ALL"))) j = Next(l, j);
            if (j < 0 || !l[j].IsWord("TOP")) return l;
            int v = Next(l, j);
            if (v < 0) return l;
            var n = l[v];
            int end = v;
            int p = Next(l, v);
            if (p >= 0 && l[p].IsWord("PERCENT")) throw new SqlException("TOP … PERCENT is not supported by the stand-in server.", 102);
            // WITH TIES is removed together with TOP, and the result gets a plain LIMIT n. SQL
            // Server would also return rows that tie with the last row on the ORDER BY values, so
            // results here can be shorter.
            if (p >= 0 && l[p].IsWord("WITH") && Next(l, p) >= 0 && l[Next(l, p)].IsWord("TIES")) end = Next(l, p);
            var r = new List<Tok>(l);
            r.RemoveRange(j, end - j + 1);
            r.Add(Tok.Sp);
            r.Add(Tok.W("LIMIT"));
            r.Add(Tok.Sp);
            r.Add(n);
            return r;
        }

        /// <summary>The select list of the level: index range [a, b) after SELECT [DISTINCT] up to FROM/INTO/end.</summary>
        private static bool SelectList(List<Tok> l, out int a, out int b)
        {
            a = b = -1;
            int s = l.FindIndex(t => t.IsWord("SELECT"));
            if (s < 0) return false;
            a = s + 1;
            int j = Next(l, s);
            if (j >= 0 && (l[j].IsWord("DISTINCT") || l[j].IsWord("ALL"))) a = j + 1;
            b = l.Count;
            for (int i = a; i < l.Count; i++)
                if (l[i].IsWord("FROM") || l[i].IsWord("INTO") || l[i].IsWord("UNION") || l[i].IsWord("FOR") || l[i].IsWord("EXCEPT") || l[i].IsWord("INTERSECT"))
                { b = i; break; }
            return true;
        }

        /// <summary>SELECT name = expr -> SELECT expr AS name.</summary>
        private static void AliasEquals(List<Tok> l)
        {
            int a, b;
            if (!SelectList(l, out a, out b)) return;
            var items = new List<List<Tok>>();
            var cur = new List<Tok>();
            for (int i = a; i < b; i++)
            {
                if (l[i].IsSym(",")) { items.Add(cur); cur = new List<Tok>(); }
                else cur.Add(l[i]);
            }
            items.Add(cur);
            bool changed = false;
            for (int k = 0; k < items.Count; k++)
            {
                var it = Trim(items[k]);
                if (it.Count < 3) continue;
                int eq = Next(it, 0);
                if (it[0].IsName && !it[0].Text.StartsWith("@", StringComparison.Ordinal) && eq >= 0 && it[eq].IsSym("="))
                {
                    var expr = it.GetRange(eq + 1, it.Count - eq - 1);
                    items[k] = Join(Tok.Sp, expr, Tok.Sp, "AS", Tok.Sp, it[0], Tok.Sp);
                    changed = true;
                }
            }
            if (!changed) return;
            var repl = new List<Tok>();
            for (int k = 0; k < items.Count; k++)
            {
                if (k > 0) repl.Add(Tok.S(","));
                repl.AddRange(items[k]);
            }
            l.RemoveRange(a, b - a);
            l.InsertRange(a, repl);
        }

        /// <summary>(SELECT expr FROM … FOR XML PATH('')) -> (SELECT group_concat(expr, '') FROM …).</summary>
        private static List<Tok> ForXmlPath(List<Tok> l)
        {
            int f = -1;
            for (int i = 0; i < l.Count; i++)
                if (l[i].IsWord("FOR") && Next(l, i) >= 0 && l[Next(l, i)].IsWord("XML")) { f = i; break; }
            if (f < 0) return l;
            int x = Next(l, f), p = Next(l, x);
            if (p < 0 || !l[p].IsWord("PATH")) throw new SqlException("Only FOR XML PATH('') is supported by the stand-in server.", 102);
            int g = Next(l, p);
            // When PATH has no parenthesised argument, it is accepted and treated like PATH('').
            // SQL Server instead wraps each row in a <row> element.
            if (g >= 0 && l[g].Kind == TK.Grp)
            {
                var arg = Trim(l[g].Kids);
                if (!(arg.Count == 1 && arg[0].Text == "''")) throw new SqlException("Only FOR XML PATH('') is supported by the stand-in server.", 102);
            }
            var r = l.GetRange(0, f);
            int a, b;
            if (!SelectList(r, out a, out b)) return r;
            var item = r.GetRange(a, b - a);
            // group_concat joins the values as they are. SQL Server's FOR XML PATH('') escapes
            // characters such as &, < and > as XML entities in the text it builds, so results
            // differ whenever values contain them.
            var gc = Join(Tok.Sp, "group_concat", Tok.Group(Join(item, Tok.S(","), new Tok(TK.Str, "''"))), Tok.Sp);
            r.RemoveRange(a, b - a);
            r.InsertRange(a, gc);
            return r;
        }

        /// <summary>FROM src CROSS APPLY (VALUES (…), (…)) t(c1, …) -> FROM (SELECT … FROM src UNION ALL …) t.</summary>
        private static List<Tok> CrossApplyValues(List<Tok> l)
        {
            for (int i = 0; i < l.Count; i++)
            {
                if (!l[i].IsWord("CROSS")) continue;
                int ap = Next(l, i);
                if (ap < 0 || !l[ap].IsWord("APPLY")) continue;
                int g = Next(l, ap);
                if (g < 0 || l[g].Kind != TK.Grp) continue;
                var inner = Trim(l[g].Kids);
                if (inner.Count == 0 || !inner[0].IsWord("VALUES"))
                    throw new SqlException("CROSS APPLY is supported with (VALUES …) only by the stand-in server.", 102);
                int al = Next(l, g);
                int cg = al >= 0 ? Next(l, al) : -1;
                if (al < 0 || cg < 0 || l[cg].Kind != TK.Grp) throw new SqlException("Incorrect syntax near 'APPLY'.", 102);
                int from = -1;
                for (int k = i - 1; k >= 0; k--) if (l[k].IsWord("FROM")) { from = k; break; }
                if (from < 0) throw new SqlException("Incorrect syntax near 'CROSS'.", 102);
                var src = Trim(l.GetRange(from + 1, i - from - 1));
                var cols = SplitCommas(l[cg].Kids).Select(Trim).ToList();
                var rows = inner.Skip(1).Where(x => x.Kind == TK.Grp).ToList();
                var union = new List<Tok>();
                foreach (var row in rows)
                {
                    if (union.Count > 0) union.AddRange(Join(Tok.Sp, "UNION", Tok.Sp, "ALL", Tok.Sp));
                    var vals = SplitCommas(row.Kids);
                    union.Add(Tok.W("SELECT"));
                    union.Add(Tok.Sp);
                    for (int c = 0; c < vals.Count; c++)
                    {
                        if (c > 0) union.Add(Tok.S(","));
                        union.AddRange(Trim(vals[c]).Select(x => x.Clone()));
                        if (c < cols.Count) union.AddRange(Join(Tok.Sp, "AS", Tok.Sp, cols[c]));
                    }
                    union.AddRange(Join(Tok.Sp, "FROM", Tok.Sp, src.Select(x => x.Clone())));
                }
                var r = l.GetRange(0, from + 1);
                r.Add(Tok.Sp);
                r.Add(Tok.Group(union));
                r.Add(Tok.Sp);
                r.Add(l[al]);
                r.AddRange(l.Skip(cg + 1));
                return CrossApplyValues(r);
            }
            return l;
        }

        /// <summary>String + -> ||: a run of + joined operands where one is text (a literal, a text CAST/CONVERT,
        /// a text function) is a concatenation.</summary>
        private static void StringConcat(List<Tok> l)
        {
            int i = 0;
            while (i < l.Count)
            {
                // a run: tokens up to a breaking symbol/keyword
                int a = i;
                while (i < l.Count && !Breaks(l[i])) i++;
                int b = i;
                bool isText = false;
                var plus = new List<int>();
                for (int k = a; k < b; k++)
                {
                    if (l[k].IsSym("+")) plus.Add(k);
                    else if (IsTextOperand(l, k)) isText = true;
                }
                // The choice between concatenation and addition is made from the tokens alone, not
                // from column types. For example, a + b with two varchar columns keeps +, which
                // SQLite evaluates as numeric addition, whereas SQL Server concatenates the two
                // strings.
                if (isText) foreach (int k in plus) l[k] = Tok.S("||");
                i++;
            }
        }

        private static bool Breaks(Tok t)
        {
            if (t.Kind == TK.Sym) return !(t.Text == "+" || t.Text == ".");
            if (t.Kind == TK.Word) return s_runBreak.Contains(t.Text);
            return false;
        }

        private static bool IsTextOperand(List<Tok> l, int k)
        {
            var t = l[k];
            if (t.Kind == TK.Str) return true;
            if (t.Kind == TK.Word)
            {
                int n = Next(l, k);
                if (n < 0 || l[n].Kind != TK.Grp) return false;
                if (s_stringFns.Contains(t.Text)) return true;
                if (t.IsWord("CAST"))
                {
                    var kids = l[n].Kids;
                    int asI = kids.FindLastIndex(x => x.IsWord("AS"));
                    return asI >= 0 && IsCharType(TypeName(kids.Skip(asI + 1).ToList()));
                }
                if (t.IsWord("CONVERT")) return IsCharType(TypeName(SplitCommas(l[n].Kids)[0]));
            }
            return false;
        }

        /// <summary>Function calls: renamed, restructured, or (the schema's own functions) inlined.</summary>
        private List<Tok> Functions(List<Tok> l)
        {
            var r = new List<Tok>();
            for (int i = 0; i < l.Count; i++)
            {
                var t = l[i];
                int g = Next(l, i);
                if (t.Kind != TK.Word || g < 0 || l[g].Kind != TK.Grp || g != i + 1 && g != i + 2)
                {
                    r.Add(t);
                    continue;
                }
                var grp = l[g];
                var args = SplitCommas(grp.Kids).Select(Trim).ToList();
                string name = t.Text.ToUpperInvariant();
                TSqlFunctionDef def;
                bool prevIsDot = Prev(l, i) >= 0 && l[Prev(l, i)].IsSym(".");
                if (!prevIsDot && _objects.TryGetValue(t.Text, out def) && !def.IsProcedure)
                {
                    r.Add(Inline(def, args));
                    i = g;
                    continue;
                }
                switch (name)
                {
                    case "ISNULL":
                        r.Add(Tok.W("IFNULL"));
                        break;
                    // Both calls become last_insert_rowid(). SQLite's last_insert_rowid() also
                    // reflects inserts made by triggers, which SCOPE_IDENTITY excludes.
                    // IDENT_CURRENT's table-name argument is dropped, so this returns the
                    // connection's last insert rather than that table's current identity.
                    case "SCOPE_IDENTITY":
                    case "IDENT_CURRENT":
                        r.Add(Tok.W("last_insert_rowid"));
                        r.Add(Tok.Group(new List<Tok>()));
                        i = g;
                        continue;
                    case "LEFT":
                    case "RIGHT":
                        r.Add(Tok.W(name == "LEFT" ? "mssql_left" : "mssql_right"));
                        break;
                    case "DATEADD":
                    case "DATEDIFF":
                    case "DATEPART":
                        if (args.Count > 0 && args[0].Count == 1 && args[0][0].IsName)
                        {
                            args[0] = new List<Tok> { new Tok(TK.Str, "'" + args[0][0].Name + "'") { Done = true } };
                        }
                        r.Add(Tok.W("mssql_" + name.ToLowerInvariant()));
                        r.Add(Tok.Group(JoinArgs(args)));
                        i = g;
                        continue;
                    case "CONVERT":
                        if (args.Count >= 2)
                        {
                            r.AddRange(Convert(args[0], args[1], args.Count > 2 ? args[2] : null));
                            i = g;
                            continue;
                        }
                        break;
                    case "TRY_CONVERT":
                        if (args.Count >= 2)
                        {
                            // TRY_CONVERT goes through the same Convert path as CONVERT, with no
                            // separate step that yields NULL when the conversion fails.
                            r.AddRange(Convert(args[0], args[1], args.Count > 2 ? args[2] : null));
                            i = g;
                            continue;
                        }
                        break;
                    case "CAST":
                    case "TRY_CAST":
                        {
                            var kids = grp.Kids;
                            int asI = kids.FindLastIndex(x => x.IsWord("AS"));
                            if (asI > 0)
                            {
                                r.AddRange(Convert(Trim(kids.Skip(asI + 1).ToList()), Trim(kids.Take(asI).ToList()), null));
                                i = g;
                                continue;
                            }
                        }
                        break;
                    default:
                        break;
                }
                if (name != "ISNULL" && name != "LEFT" && name != "RIGHT") r.Add(t);
                // the group itself is rewritten by the caller's recursion
                if (g == i + 2) r.Add(l[i + 1]);
                r.Add(grp);
                i = g;
            }
            return r;
        }

        private static List<Tok> JoinArgs(List<List<Tok>> args)
        {
            var r = new List<Tok>();
            for (int k = 0; k < args.Count; k++)
            {
                if (k > 0) r.Add(Tok.S(","));
                r.AddRange(args[k]);
            }
            return r;
        }

        /// <summary>CONVERT(type, expr[, style]) and CAST(expr AS type).</summary>
        private static List<Tok> Convert(List<Tok> typeToks, List<Tok> expr, List<Tok> styleToks)
        {
            string type = TypeName(typeToks);
            string style = styleToks != null && styleToks.Count > 0 ? Print(styleToks).Trim() : "0";
            var tg = typeToks.FirstOrDefault(x => x.Kind == TK.Grp);
            if (IsDateType(type))
            {
                bool dateOnly = type == "DATE";
                int st;
                DateTime d;
                if (expr.Count == 1 && expr[0].Kind == TK.Str && int.TryParse(style, out st)
                    && TSqlValues.TryParseDate(expr[0].Text.Substring(1, expr[0].Text.Length - 2).Replace("''", "'"), st, out d))
                {
                    if (dateOnly) d = d.Date;
                    return new List<Tok> { new Tok(TK.Str, "'" + TSqlValues.ToIso(d) + "'") { Done = true } };
                }
                var e = new List<Tok>(expr);
                if (e.Count == 1 && e[0].Kind == TK.Str) e[0] = new Tok(TK.Str, e[0].Text) { Done = true };
                return Join("mssql_todate", Tok.Group(Join(e, Tok.S(","), Tokenize(style), Tok.S(","), new Tok(TK.Num, dateOnly ? "1" : "0"))));
            }
            // Every integer type, BIT included, becomes CAST(… AS INTEGER) with no range check.
            // SQL Server gives 1 for CONVERT(bit, 5) and an overflow error for CONVERT(tinyint,
            // 300); here the results are 5 and 300.
            if (IsIntType(type))
                return Join("CAST", Tok.Group(Join(expr, Tok.Sp, "AS", Tok.Sp, "INTEGER")));
            if (IsRealType(type))
            {
                var cast = Join("CAST", Tok.Group(Join(expr, Tok.Sp, "AS", Tok.Sp, "REAL")));
                if ((type == "DECIMAL" || type == "NUMERIC") && tg != null)
                {
                    var ps = SplitCommas(tg.Kids);
                    string scale = ps.Count > 1 ? Print(ps[1]).Trim() : "0";
                    // DECIMAL and NUMERIC keep only the scale, as in round(CAST(x AS REAL), 2) for
                    // DECIMAL(10,2). The precision is ignored and the value stays floating point,
                    // unlike SQL Server's exact decimal with overflow checks.
                    return Join("round", Tok.Group(Join(cast, Tok.S(","), new Tok(TK.Num, scale))));
                }
                // MONEY becomes a floating-point REAL rounded to 4 places, while SQL Server stores
                // money as an exact fixed-point value.
                if (type == "MONEY" || type == "SMALLMONEY")
                    return Join("round", Tok.Group(Join(cast, Tok.S(","), new Tok(TK.Num, "4"))));
                return cast;
            }
            if (IsCharType(type))
            {
                var call = Join("mssql_tostr", Tok.Group(Join(expr, Tok.S(","), Tokenize(style))));
                if (tg != null && !tg.Kids.Any(x => x.IsWord("MAX")))
                    return Join("substr", Tok.Group(Join(call, Tok.S(","), new Tok(TK.Num, "1"), Tok.S(","), tg.Kids)));
                return call;
            }
            if (type == "UNIQUEIDENTIFIER")
                return Join("lower", Tok.Group(Join("CAST", Tok.Group(Join(expr, Tok.Sp, "AS", Tok.Sp, "TEXT")))));
            return Join("CAST", Tok.Group(Join(expr, Tok.Sp, "AS", Tok.Sp, "BLOB")));
        }

        /// <summary>A function of the schema script, inlined: its parameters replaced by the call's arguments.</summary>
        private static Tok Inline(TSqlFunctionDef def, List<List<Tok>> args)
        {
            if (args.Count == 1 && args[0].Count == 0) args = new List<List<Tok>>();
            if (args.Count != def.Params.Count)
                throw new SqlException("Procedure or function " + def.Name + " has too many or too few arguments specified.", 8144);
            var map = new Dictionary<string, List<Tok>>(StringComparer.OrdinalIgnoreCase);
            for (int k = 0; k < args.Count; k++) map[def.Params[k]] = args[k];
            var body = Substitute(def.Body, map);
            if (def.IsTable) return Tok.Group(body);
            return Tok.Group(Join("SELECT", Tok.Sp, body));
        }

        private static List<Tok> Substitute(List<Tok> body, Dictionary<string, List<Tok>> map)
        {
            var r = new List<Tok>();
            foreach (var t in body)
            {
                List<Tok> a;
                if (t.Kind == TK.Word && map.TryGetValue(t.Text, out a)) r.Add(Tok.Group(a.Select(x => x.Clone()).ToList()));
                else if (t.Kind == TK.Grp) r.Add(Tok.Group(Substitute(t.Kids, map)));
                else r.Add(t.Clone());
            }
            return r;
        }

        #endregion

        #region CREATE FUNCTION / PROCEDURE

        /// <summary>Reads CREATE FUNCTION / CREATE PROCEDURE text into a definition (inlined or run at call time).</summary>
        internal static TSqlFunctionDef ParseDefinition(string text)
        {
            var l = StripDbo(Tokenize(text)).Where(t => t.Kind != TK.Space).ToList();
            if (l.Count < 3 || !l[0].IsWord("CREATE")) return null;
            var def = new TSqlFunctionDef();
            if (l[1].IsWord("FUNCTION"))
            {
                def.Name = l[2].Name;
                var pg = l[3];
                foreach (var p in SplitCommas(pg.Kids).Select(Trim))
                    if (p.Count > 0) def.Params.Add(p[0].Text);
                // CREATE FUNCTION name (params) RETURNS TABLE: an inline table-valued function
                def.IsTable = l.Count > 5 && l[4].IsWord("RETURNS") && l[5].IsWord("TABLE");
                var full = Tokenize(text);
                int asFull = full.FindIndex(t => t.IsWord("RETURNS"));
                int startFull = full.FindIndex(asFull, t => t.IsWord("RETURN"));
                var body = Trim(full.Skip(startFull + 1).ToList());
                while (body.Count > 0 && body[body.Count - 1].IsSym(";")) body = Trim(body.Take(body.Count - 1).ToList());
                if (body.Count > 0 && body[body.Count - 1].IsWord("END")) body = Trim(body.Take(body.Count - 1).ToList());
                while (body.Count > 0 && body[body.Count - 1].IsSym(";")) body = Trim(body.Take(body.Count - 1).ToList());
                if (def.IsTable && body.Count == 1 && body[0].Kind == TK.Grp) body = Trim(body[0].Kids);
                def.Body = StripDbo(body);
                return def;
            }
            if (l[1].IsWord("PROCEDURE") || l[1].IsWord("PROC"))
            {
                def.IsProcedure = true;
                def.Name = l[2].Name;
                for (int k = 3; k < l.Count && !l[k].IsWord("AS"); k++)
                    if (l[k].Kind == TK.Word && l[k].Text.StartsWith("@", StringComparison.Ordinal)) def.Params.Add(l[k].Text);
                var full = Tokenize(text);
                int asFull = full.FindIndex(t => t.IsWord("AS"));
                def.Body = Trim(full.Skip(asFull + 1).ToList());
                return def;
            }
            return null;
        }

        /// <summary>The steps of a procedure body.</summary>
        internal List<TStep> ProcedureSteps(TSqlFunctionDef def)
        {
            int i = 0;
            return ParseStatements(def.Body, ref i, StopAt.None);
        }

        #endregion
    }
}

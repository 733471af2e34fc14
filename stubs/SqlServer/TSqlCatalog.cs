// Part of the SQL Server stand-in: one catalog (SQLite file) with the server objects its schema
// script defined (functions and procedures, kept as T-SQL in __tsql_objects) and a cache of translated
// command texts. Creates a new catalog from the embedded schema script src/Schema/visMobile.sql.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    internal sealed class TSqlCatalog
    {
        private const string ObjectsTable = "__tsql_objects";
        private readonly ConcurrentDictionary<string, List<TStep>> _cache = new ConcurrentDictionary<string, List<TStep>>();

        internal readonly Dictionary<string, TSqlFunctionDef> Objects;
        internal readonly TSqlTranslator Translator;

        private TSqlCatalog(Dictionary<string, TSqlFunctionDef> objects)
        {
            Objects = objects;
            Translator = new TSqlTranslator(objects);
        }

        internal static string ReadSchemaScript()
        {
            var asm = typeof(TSqlCatalog).Assembly;
            string name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("visMobile.sql", StringComparison.OrdinalIgnoreCase));
            if (name == null) throw new InvalidOperationException("The schema script visMobile.sql is not embedded in " + asm.GetName().Name + ".");
            using (var s = asm.GetManifestResourceStream(name))
            using (var r = new StreamReader(s))
                return r.ReadToEnd();
        }

        internal static TSqlCatalog Load(SqliteConnection conn)
        {
            var objects = new Dictionary<string, TSqlFunctionDef>(StringComparer.OrdinalIgnoreCase);
            using (var c = conn.CreateCommand())
            {
                c.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='" + ObjectsTable + "'";
                if (c.ExecuteScalar() != null)
                {
                    c.CommandText = "SELECT body FROM " + ObjectsTable + " ORDER BY rowid";
                    using (var r = c.ExecuteReader())
                        while (r.Read())
                        {
                            var def = TSqlTranslator.ParseDefinition(r.GetString(0));
                            if (def != null) objects[def.Name] = def;
                        }
                }
            }
            return new TSqlCatalog(objects);
        }

        /// <summary>Runs the schema script (batches split at GO) on a new catalog.</summary>
        internal static void CreateFromScript(SqliteConnection conn, string script)
        {
            var objects = new Dictionary<string, TSqlFunctionDef>(StringComparer.OrdinalIgnoreCase);
            var tr = new TSqlTranslator(objects);
            // All batches share one transaction, so a failing batch also undoes the batches before
            // it. SQL Server runs GO batches separately and keeps the ones that succeeded.
            using (var tx = conn.BeginTransaction())
            {
                Exec(conn, tx, "CREATE TABLE " + ObjectsTable + " (name TEXT PRIMARY KEY COLLATE NOCASE, kind TEXT, body TEXT)");
                foreach (string batch in Regex.Split(script, @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length == 0) continue;
                    if (Regex.IsMatch(batch, @"^\s*(--[^\n]*\n\s*)*CREATE\s+(FUNCTION|PROC|PROCEDURE)\b", RegexOptions.IgnoreCase))
                    {
                        string body = Regex.Replace(batch, @"^\s*(--[^\n]*\n\s*)*", "");
                        var def = TSqlTranslator.ParseDefinition(body);
                        objects[def.Name] = def;
                        using (var c = conn.CreateCommand())
                        {
                            c.Transaction = tx;
                            c.CommandText = "INSERT INTO " + ObjectsTable + " (name, kind, body) VALUES (@n, @k, @b)";
                            c.Parameters.AddWithValue("@n", def.Name);
                            c.Parameters.AddWithValue("@k", def.IsProcedure ? "P" : def.IsTable ? "IF" : "FN");
                            c.Parameters.AddWithValue("@b", body);
                            c.ExecuteNonQuery();
                        }
                        continue;
                    }
                    foreach (var step in tr.TranslateBatch(batch)) RunScriptStep(conn, tx, step);
                }
                tx.Commit();
            }
        }

        private static void RunScriptStep(SqliteConnection conn, SqliteTransaction tx, TStep step)
        {
            if (step.Sql != null)
            {
                try
                {
                    Exec(conn, tx, step.Sql);
                }
                catch (SqliteException ex)
                {
                    throw new InvalidOperationException("Schema script: " + ex.Message + " in: " + step.Sql, ex);
                }
                return;
            }
            bool cond;
            using (var c = conn.CreateCommand())
            {
                c.Transaction = tx;
                c.CommandText = step.Condition;
                cond = Convert.ToInt64(c.ExecuteScalar() ?? 0L) != 0;
            }
            foreach (var s in cond ? step.Then : step.Else) RunScriptStep(conn, tx, s);
        }

        private static void Exec(SqliteConnection conn, SqliteTransaction tx, string sql)
        {
            using (var c = conn.CreateCommand())
            {
                c.Transaction = tx;
                c.CommandText = sql;
                c.ExecuteNonQuery();
            }
        }

        /// <summary>The translated steps of a command text (cached per catalog).</summary>
        internal List<TStep> Translate(string text)
        {
            List<TStep> steps;
            if (_cache.TryGetValue(text, out steps)) return steps;
            steps = Translator.TranslateBatch(text);
            if (_cache.Count > 4000) _cache.Clear();
            _cache[text] = steps;
            return steps;
        }

        internal List<TStep> ProcedureSteps(string name, out TSqlFunctionDef def)
        {
            string n = (name ?? "").Trim();
            if (n.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) n = n.Substring(4);
            n = n.Trim('[', ']');
            if (!Objects.TryGetValue(n, out def) || !def.IsProcedure)
                throw new SqlException("Could not find stored procedure '" + name + "'.", 2812);
            if (def.Steps == null) def.Steps = Translator.ProcedureSteps(def);
            return def.Steps;
        }
    }
}

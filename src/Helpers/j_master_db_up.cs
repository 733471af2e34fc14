using System;
using System.Data;
using System.IO;
using Newtonsoft.Json;

namespace lanreTor
{
    /// <summary>
    /// Writes server tables as JSON files for upload: one file per table, named after the table
    /// and the date (or date range) it covers.
    /// </summary>
    public class j_master_db_up
    {
        /// <summary>
        /// Writes each table of tables ("tblA|tblB") to folder as &lt;table&gt;_&lt;yyyyMMdd&gt;.json,
        /// stamped with dateTo.
        /// </summary>
        public void GenerateJson(string folder, string tables, DateTime dateTo)
        {
            foreach (string table in tables.Split('|'))
            {
                WriteTable(folder, table, table + "_" + dateTo.ToString("yyyyMMdd") + ".json");
            }
        }

        /// <summary>
        /// As above, for the range dateFrom to dateTo: files are named
        /// &lt;table&gt;_&lt;yyyyMMdd&gt;_&lt;yyyyMMdd&gt;.json.
        /// </summary>
        public void GenerateJson(string folder, string tables, DateTime dateFrom, DateTime dateTo)
        {
            foreach (string table in tables.Split('|'))
            {
                WriteTable(folder, table, table + "_" + dateFrom.ToString("yyyyMMdd") + "_" + dateTo.ToString("yyyyMMdd") + ".json");
            }
        }

        private void WriteTable(string folder, string table, string fileName)
        {
            DataTable dt = clsDbase.GetAnyDataTable("SELECT * FROM " + table);
            if (dt == null)
            {
                return;
            }

            dt.TableName = table;
            File.WriteAllText(Path.Combine(folder, fileName), JsonConvert.SerializeObject(dt, Formatting.Indented));
        }
    }
}

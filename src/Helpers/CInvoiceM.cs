using System;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace lanreTor
{
    /// <summary>
    /// Upload of the journal and invoice rows kept in the local mirror (tblproJDet, tblproJVou,
    /// tblProInvHead, tblProInvDetail) when the server asks for it in tblUploadInfo.
    /// </summary>
    public class CInvoiceM
    {
        private static readonly string[] upTables = { "tblproJDet", "tblproJVou", "tblProInvHead", "tblProInvDetail" };

        /// <summary>
        /// Copies the server's pending upload requests (tblUploadInfo) into the local mirror, in
        /// place of the ones copied before.
        /// </summary>
        public void PrepareHrsData()
        {
            SQLiteConnection db = DataAccess.GetSQLite();
            DataTable dt = clsDbase.GetAnyDataTable("SELECT ID, TheTime FROM tblUploadInfo");

            db.DeleteAll<CMastersDataUp>();
            if (dt == null)
            {
                return;
            }

            foreach (DataRow r in dt.Rows)
            {
                db.InsertOrReplace(new CMastersDataUp()
                {
                    Id = clsDbase.ToInt32(r["ID"]),
                    TheTime = Convert.ToDateTime(r["TheTime"]),
                });
            }
        }

        /// <summary>
        /// Writes the local rows to upload as JSON files in the export folder (IFileLocator), one
        /// file per table, and marks them uploaded. With all false only rows not yet uploaded
        /// are written.
        /// </summary>
        public void UploadData(bool all)
        {
            string folder = DependencyService.Get<IFileLocator>().FilesLocation();
            string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            SQLiteConnection db = DataAccess.GetSQLite();

            foreach (string table in upTables)
            {
                DataTable dt = DatabaseManager.Instance.GetData("SELECT * FROM " + table + (all ? "" : " WHERE Uploaded = 0"));
                if (dt == null || dt.Rows.Count == 0)
                {
                    continue;
                }

                dt.TableName = table;
                File.WriteAllText(Path.Combine(folder, table + "_" + stamp + ".json"), JsonConvert.SerializeObject(dt, Formatting.Indented));
                db.Execute("UPDATE " + table + " SET Uploaded = 1 WHERE Uploaded = 0");
            }
        }
    }
}

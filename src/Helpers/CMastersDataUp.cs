using System;
using SQLite;

namespace lanreTor
{
    /// <summary>
    /// One row of tblUploadInfo: an upload request and the time it was made.
    /// </summary>
    [Table("tblUploadInfo")]
    public class CMastersDataUp
    {
        [PrimaryKey, Column("ID")]
        public int Id { get; set; }

        public DateTime TheTime { get; set; }
    }
}

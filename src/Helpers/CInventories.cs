using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace lanreTor
{
    /// <summary>
    /// Inventory lists read from tblMats on the server.
    /// </summary>
    public class CInventories
    {
        private List<CMastersTopic> filteredM;

        /// <summary>
        /// Loads the items of a class: catId limits them to one category (0 for all), isMat picks
        /// stock materials (1) or services (0), rec is the most rows to read (0 for all). A failed
        /// read leaves the list null.
        /// </summary>
        public void FillList(int catId, int classId, int isMat, int rec)
        {
            filteredM = null;
            try
            {
                string sql = "SELECT " + (rec > 0 ? "TOP (@rec) " : "") + "MID, Code, ANa, ENa FROM tblMats " +
                    "WHERE CLAID = @classId AND IsMat = @isMat AND (@catId = 0 OR CATID = @catId) ORDER BY ANa, ENa";
                using (var cn = new SqlConnection(clsModule.DB_ConnString))
                {
                    cn.Open();
                    using (var cmd = new SqlCommand(sql, cn))
                    {
                        cmd.Parameters.AddWithValue("@rec", rec);
                        cmd.Parameters.AddWithValue("@classId", classId);
                        cmd.Parameters.AddWithValue("@isMat", isMat);
                        cmd.Parameters.AddWithValue("@catId", catId);
                        using (var dr = cmd.ExecuteReader())
                        {
                            var list = new List<CMastersTopic>();
                            while (dr.Read())
                            {
                                list.Add(new CMastersTopic()
                                {
                                    Id = clsDbase.ToInt32(dr["MID"]),
                                    Code = clsDbase.ToString(dr["Code"]),
                                    Name = clsCommon.IsArabic ? clsDbase.ToString(dr["ANa"]) : clsDbase.ToString(dr["ENa"]),
                                });
                            }
                            filteredM = list;
                        }
                    }
                }
            }
            catch (Exception)
            {
                filteredM = null;
            }
        }

        /// <summary>
        /// The materials FillList found, or null when it could not read them.
        /// </summary>
        public List<CMastersTopic> GetFilteredM()
        {
            return filteredM;
        }
    }
}

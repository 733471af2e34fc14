using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace lanreTor
{
    /// <summary>
    /// Reads the master lists (topics) from the server: debtor, creditor and customer accounts,
    /// branches, services and banks. Each method returns null when the list cannot be read.
    /// </summary>
    public class TopicsProvider
    {
        /// <summary>
        /// Returns the accounts of a topic (CTopics). head is an entry to put first, written as
        /// "&lt;Name=Id&gt;" (e.g. "&lt;All=0&gt;"), or empty for none; filter keeps only names that
        /// contain it, or everything when empty.
        /// </summary>
        public List<CMastersTopic> Get(int topic, string head, string filter)
        {
            string sql;
            switch (topic)
            {
                case CTopics.TOPIC_DEBITOR:
                    sql = "SELECT AID AS Id, Ano AS Code, ANa, ENa FROM tblAccounts WHERE debt > Credit ORDER BY ANa, ENa";
                    break;
                case CTopics.TOPIC_CREDITOR:
                    sql = "SELECT AID AS Id, Ano AS Code, ANa, ENa FROM tblAccounts WHERE Credit > debt ORDER BY ANa, ENa";
                    break;
                case CTopics.TOPIC_CUSTOMER:
                    sql = "SELECT AID AS Id, Code, ANa, ENa FROM tblCustSupp WHERE MType = 1 ORDER BY ANa, ENa";
                    break;
                default:
                    return null;
            }

            List<CMastersTopic> list = ReadTopics(sql);
            if (list == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(filter))
            {
                list = list.Where(t => t.Name != null && t.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }

            // "<All=0>" gives a first entry named All with Id 0.
            string h = (head ?? "").Trim().TrimStart('<').TrimEnd('>');
            int eq = h.LastIndexOf('=');
            if (eq > 0)
            {
                list.Insert(0, new CMastersTopic() { Id = clsDbase.ToInt32(h.Substring(eq + 1)), Code = "", Name = h.Substring(0, eq) });
            }

            return list;
        }

        public List<CMastersTopic> GetBranches()
        {
            return ReadTopics("SELECT Bid AS Id, Bid AS Code, ANa, ENa FROM tblBranch ORDER BY Bid");
        }

        /// <summary>
        /// Services are the items that are not stock materials (IsMat = 0).
        /// </summary>
        public List<CMastersTopic> GetServices()
        {
            return ReadTopics("SELECT MID AS Id, Code, ANa, ENa FROM tblMats WHERE IsMat = 0 ORDER BY ANa, ENa");
        }

        /// <summary>
        /// Banks are the accounts the invoice properties use as bank account (AIDBank).
        /// </summary>
        public List<CMastersTopic> GetBanks()
        {
            return ReadTopics("SELECT DISTINCT a.AID AS Id, a.Ano AS Code, a.ANa, a.ENa FROM tblAccounts a INNER JOIN tblPropInvoice p ON a.AID = p.AIDBank ORDER BY a.ANa, a.ENa");
        }

        private List<CMastersTopic> ReadTopics(string sql)
        {
            try
            {
                DataTable dt = clsDbase.GetAnyDataTable(sql);
                if (dt == null)
                {
                    return null;
                }

                var list = new List<CMastersTopic>();
                foreach (DataRow r in dt.Rows)
                {
                    list.Add(new CMastersTopic()
                    {
                        Id = clsDbase.ToInt32(r["Id"]),
                        Code = clsDbase.ToString(r["Code"]),
                        Name = clsCommon.IsArabic ? clsDbase.ToString(r["ANa"]) : clsDbase.ToString(r["ENa"]),
                    });
                }
                return list;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

using System.Collections.Generic;

namespace lanreTor
{
    /// <summary>
    /// Product list request: the item class to list, how many rows at most (Rec, 0 for all) and
    /// the items found.
    /// </summary>
    public class CMastersProducts
    {
        public int ClassId { get; set; }
        public int Rec { get; set; }
        public List<CMastersTopic> Items { get; set; }
    }
}

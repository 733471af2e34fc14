using System.Collections.Generic;

namespace lanreTor
{
    /// <summary>
    /// The master lists the start-up loads (App.VisualData). Each list starts empty and is
    /// replaced when its load returns a list.
    /// </summary>
    public class EntityData
    {
        public List<CMastersTopic> Debitors { get; set; } = new List<CMastersTopic>();
        public List<CMastersTopic> Creditors { get; set; } = new List<CMastersTopic>();
        public List<CMastersTopic> Branches { get; set; } = new List<CMastersTopic>();
        public List<CMastersTopic> Services { get; set; } = new List<CMastersTopic>();
        public List<CMastersTopic> Banks { get; set; } = new List<CMastersTopic>();
        public List<CMastersTopic> Clients { get; set; } = new List<CMastersTopic>();
        public List<CMastersTopic> Products { get; set; } = new List<CMastersTopic>();
    }
}

namespace lanreTor
{
    /// <summary>
    /// One entry of a master list (account, branch, service, bank, customer or product).
    /// </summary>
    public class CMastersTopic
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }
}

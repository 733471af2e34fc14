namespace lanreTor
{
    /// <summary>
    /// Product name and version the start-up reads from the database.
    /// </summary>
    public static class Constants
    {
        public static string ProductName;
        public static string ProductVersion;
    }
}

namespace lanreTor
{
    /// <summary>
    /// Platform service (DependencyService) that tells where the app may write its export files.
    /// </summary>
    public interface IFileLocator
    {
        /// <summary>
        /// Folder path for the JSON export files.
        /// </summary>
        string FilesLocation();
    }
}

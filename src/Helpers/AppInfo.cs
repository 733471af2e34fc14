namespace lanreTor.Helpers
{
    /// <summary>
    /// The application's own version record read from the database (CMasters.GetVersion). Kept
    /// apart from Xamarin.Essentials.AppInfo, which the pages use for the installed version.
    /// </summary>
    public class AppInfo
    {
        public string Version { get; set; }
        public string RouteNo { get; set; }
    }
}

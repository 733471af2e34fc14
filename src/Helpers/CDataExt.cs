using lanreTor.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace lanreTor
{
    /// <summary>
    /// Start-up data extension: makes sure the server settings the connection is built from are
    /// in place before the first query runs.
    /// </summary>
    public static class CDataExt
    {
        /// <summary>
        /// Fills each empty server setting (visServerName, visServerDataName, visSqlName,
        /// visSqlPassword, visIntSecurity) from the settings file the device keeps
        /// (IWebPrintService), the same file the login page restores them from.
        /// </summary>
        public static void Run()
        {
            string str = DependencyService.Get<IWebPrintService>().GetVisSettingsXMLDataAsync().GetAwaiter().GetResult();
            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            clsVisSettingsXML cardData = JsonConvert.DeserializeObject<clsVisSettingsXML>(str);
            if (string.IsNullOrEmpty(Preferences.Get("visServerName", "")))
                Preferences.Set("visServerName", cardData.visServerName);
            if (string.IsNullOrEmpty(Preferences.Get("visServerDataName", "")))
                Preferences.Set("visServerDataName", cardData.visServerDataName);
            if (string.IsNullOrEmpty(Preferences.Get("visSqlName", "")))
                Preferences.Set("visSqlName", cardData.visSqlName);
            if (string.IsNullOrEmpty(Preferences.Get("visSqlPassword", "")))
                Preferences.Set("visSqlPassword", cardData.visSqlPassword);
            if (string.IsNullOrEmpty(Preferences.Get("visIntSecurity", "")))
                Preferences.Set("visIntSecurity", cardData.visIntSecurity);
        }
    }
}

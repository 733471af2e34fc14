/*
 * Implements the app's main service on top of MainService. The constructor opens a database file
 * named visDataP2.db in the app data directory. Print and GetDeviceSerial both forward to the
 * platform IPrint implementation that DependencyService resolves. ShowAlert shows a message in a
 * dialog on the current main page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using lanreTor.Services.Interfaces;
using Xamarin.Essentials;

using lanreTor.Models;

using lanreTor.Services;
using Acr.UserDialogs;

namespace lanreTor.Services
{
    public class AppService : MainService, IMainService
    {
        lanreTor.ServicesDB.Database database;
        public AppService()
        {
            database = new lanreTor.ServicesDB.Database();
            // The file lives under FileSystem.AppDataDirectory, which is per-app storage, and
            // Initialize finishes before the constructor returns.
            database.Initialize(Path.Combine(FileSystem.AppDataDirectory, "visDataP2.db"));
        }
        public override async Task<int> Print()
        {

            return await DependencyService.Get<lanreTor.Services.Interfaces.IPrint>().Print();

        }
        public override void ShowAlert(string caption, string message, string buttton)
        {
            string zz = message;
            // Fixed substrings in the message are swapped for generic labels before the dialog
            // shows it; Replace matches exact, case-sensitive text, so any variation of them
            // passes through unchanged.
            zz = zz.Replace(@"203.0.113.10,1803", "Server 3").Replace(@"<db-user>", "User").Replace(@"<db-password>", "Pass");

            // DisplayAlert is run on the UI thread, and ShowAlert returns before the user
            // dismisses the alert.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(caption, zz, buttton);
            });

        }
        public async Task<VisMobileReportData> GetReportDataAsync()
        {
            return null;
        }
        public override async Task<string> GetDeviceSerial()
        {
            return await DependencyService.Get<lanreTor.Services.Interfaces.IPrint>().GetDeviceSerial();
        }
    }
}

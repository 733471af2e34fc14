// The login job (issue 8.5): the app started as FormsHost starts it, driven through LoginPage on the
// text screen against a fresh stand-in database. The device-registration check stays in force; the
// tests that go behind it store, by their own call, the local record an activated device has (as
// DevicePageModel stores it).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using FormsHost;
using lanreTor.Services;
using lanreTor.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace lanreTor.Tests
{
    [Collection("App")]
    public class LoginTests : IDisposable
    {
        const string Serial = "TEST-DEVICE-0001";
        const string Catalog = "visLoginTest";
        readonly string data;
        Host host;

        public LoginTests()
        {
            data = Path.Combine(Path.GetTempPath(), "visMobile-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("VISMOBILE_DATA", data);
            Environment.SetEnvironmentVariable("VISMOBILE_SQLSERVER_DATA", Path.Combine(data, "sqlserver"));
            new HostSettings { DeviceSerial = Serial, Printers = new List<string> { "InnerPrinter" } }.Save();
            // The server settings as ServerPage saves them: the stand-in server on this machine.
            Preferences.Set("visServerName", "localhost");
            Preferences.Set("visServerDataName", Catalog);
            Preferences.Set("visSqlName", "sa");
            Preferences.Set("visSqlPassword", "stand-in");
        }

        public void Dispose()
        {
            host?.Stop();
        }

        void StartApp()
        {
            host?.Stop();
            host = new Host(Program.CreateApp, TextWriter.Null);
            host.Start();
            Assert.IsType<LoginPage>(host.CurrentPage);
        }

        void Login(string user, string password)
        {
            host.Execute("type loginText1 " + user);
            host.Execute("type loginText2 " + password);
            host.Execute("tap btnLogin");
        }

        /// <summary>
        /// A user of the company's server (tblUsers), added by the test's own call.
        /// </summary>
        static void AddServerUser(int uid, string name, string password, long opt5)
        {
            using (var connection = new SqlConnection("Data Source=localhost;Initial Catalog=" + Catalog + ";User Id=sa;Password=stand-in"))
            {
                connection.Open();
                using (var command = new SqlCommand("INSERT INTO tblUsers (UID, ANa, ENa, Password, BranchID, IsMain, Opt1, Opt2, Opt3, Opt4, Opt5) " +
                    "VALUES (@UID, @ANa, @ENa, @Password, 1, 1, 0, 0, 0, 0, @Opt5)", connection))
                {
                    command.Parameters.AddWithValue("@UID", uid);
                    command.Parameters.AddWithValue("@ANa", name);
                    command.Parameters.AddWithValue("@ENa", name);
                    command.Parameters.AddWithValue("@Password", password);
                    command.Parameters.AddWithValue("@Opt5", opt5);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The local record of an activated device, stored the way DevicePageModel stores the
        /// server's active record: in the local database and in the settings JSON.
        /// </summary>
        void StoreActivatedDevice()
        {
            var info = new VisVersionInfo
            {
                MyName = Serial,
                MyActive = 1,
                MyDate = DateTime.Now,
                ExpDate = DateTime.Now.AddDays(30),
                GetGuid = Guid.NewGuid(),
                Company = "Test company",
                DevName = "Test device",
                CountryName = "Test"
            };
            DependencyService.Get<IMainService>().ReLoadDeviceIsRegisterAsync(info).GetAwaiter().GetResult();
            DependencyService.Get<IWebPrintService>().SetVisSettingsData(JsonConvert.SerializeObject(info)).GetAwaiter().GetResult();
        }

        [Fact]
        public void UnregisteredDeviceIsRefused()
        {
            StartApp();
            Login("admin", "1234");
            Assert.Contains(host.Alerts, a => a.Contains("This device not register ?"));
            Assert.IsType<LoginPage>(host.CurrentPage);
        }

        [Fact]
        public void OnlineLoginOpensTheMenu()
        {
            StartApp();
            StoreActivatedDevice();
            // Opt5 bit 1 chooses TasksPage.
            AddServerUser(7, "seller", "pass7", 2);
            Login("seller", "pass7");
            Assert.DoesNotContain(host.Alerts, a => a.Contains("not register") || a.Contains("incorrect"));
            Assert.IsType<TasksPage>(host.CurrentPage);
            Assert.True(clsModule.UserLoginOnline);
            Assert.Equal(7, clsModule.GetUID);
            Assert.Equal(7, clsCommon.loginInfo.UID);
            Assert.Equal("seller", Preferences.Get("visUserName", ""));
        }

        [Fact]
        public void OnlineLoginWithoutOpt5Bit1OpensTheTabs()
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(8, "tabs", "pass8", 0);
            Login("tabs", "pass8");
            Assert.IsType<TabsTasks>(host.CurrentPage is TabbedPage ? host.CurrentPage : host.Loop.Invoke(() => host.PageChain().OfType<TabbedPage>().FirstOrDefault()));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(7, "seller", "pass7", 2);
            Login("seller", "wrong");
            Assert.Contains(host.Alerts, a => a.Contains("Username or Password is incorrect !"));
            Assert.IsType<LoginPage>(host.CurrentPage);
        }

        [Fact]
        public void OfflineLoginUsesTheStoredLogin()
        {
            StartApp();
            StoreActivatedDevice();
            AddServerUser(9, "field", "pass9", 2);
            // The online login stores the login row the offline login reads.
            Login("field", "pass9");
            Assert.IsType<TasksPage>(host.CurrentPage);

            StartApp();
            host.Execute("check check#1 on");
            Login("field", "pass9");
            Assert.IsType<TasksPage>(host.CurrentPage);
            Assert.False(clsModule.UserLoginOnline);
            Assert.Equal(9, clsModule.GetUID);
        }
    }
}
